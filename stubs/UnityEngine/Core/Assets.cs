// Stand-in for Unity's asset loading: TextAsset, Resources (files under Application.dataPath/Resources) and
// AssetBundle (a bundle is the folder streamingAssetsPath/<bundle id>; an asset is a file in it named as asked, with
// any extension, case-insensitive). A <name>.prefab asset loads as the stand-in prefab (see Prefab.cs), any other file
// as a TextAsset (untyped, a .anim, .controller/.overrideController, .playable or .png file as a blank clip, override
// controller, timeline or texture); asked for another asset type (Sprite, AnimationClip...), an existing file gives a
// blank placeholder.
// The same asset is handed out each time it is asked for, until its bundle is unloaded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] _bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { _bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes, string name) { _bytes = bytes; this.name = name; }
        public string text
        {
            get
            {
                int skip = _bytes.Length >= 3 && _bytes[0] == 0xEF && _bytes[1] == 0xBB && _bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(_bytes, skip, _bytes.Length - skip);
            }
        }
        public byte[] bytes { get { return _bytes; } }
        public override string ToString() { return text; }
    }

    /// <summary>Loads the assets of one folder (a bundle, or the Resources folder) as described at the top.</summary>
    internal sealed class AssetFolder
    {
        internal readonly string Root;
        readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        internal AssetFolder(string root) { Root = root; }

        /// <summary>The file for an asset name (a relative path without extension, or with one).</summary>
        internal string FindFile(string name, bool prefab)
        {
            if (!Directory.Exists(Root) || string.IsNullOrEmpty(name)) return null;
            string rel = name.Replace('\\', '/');
            string dir = Path.Combine(Root, Path.GetDirectoryName(rel) ?? "");
            string file = Path.GetFileName(rel);
            if (!Directory.Exists(dir)) return null;
            string[] all = Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)).ToArray();
            string exact = all.FirstOrDefault(f => string.Equals(Path.GetFileName(f), file, StringComparison.OrdinalIgnoreCase));
            if (exact != null && (!prefab || exact.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase))) return exact;
            var byStem = all.Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), file, StringComparison.OrdinalIgnoreCase)).ToArray();
            if (prefab) return byStem.FirstOrDefault(f => f.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase));
            return byStem.FirstOrDefault(f => f.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase)) ?? byStem.FirstOrDefault();
        }

        internal bool Contains(string name) { return FindFile(name, false) != null; }

        internal Object Load(string name, Type type)
        {
            if (type == null || type == typeof(Object)) type = null;
            string key = (type == null ? "" : type.FullName) + "|" + name;
            if (_loaded.TryGetValue(key, out Object cached) && cached != null) return cached;
            Object asset = LoadNew(name, type);
            if (asset != null) _loaded[key] = asset;
            return asset;
        }

        Object LoadNew(string name, Type type)
        {
            bool wantsObject = type != null && (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type));
            string path = FindFile(name, wantsObject);
            if (path == null) return null;
            bool isPrefab = path.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase);
            if (type == null && !isPrefab) ByExtension.TryGetValue(Path.GetExtension(path), out type);   // the file's kind
            if (type == null) return isPrefab ? (Object)Prefab.Build(path) : ReadText(path);
            if (type == typeof(TextAsset)) return isPrefab ? null : ReadText(path);
            if (type == typeof(GameObject)) return Prefab.Build(path);
            if (typeof(Component).IsAssignableFrom(type)) return Prefab.Build(path).GetComponent(type);
            if (type.IsAbstract) return null;
            var placeholder = (Object)Cloner.New(type);
            placeholder.name = Path.GetFileNameWithoutExtension(path);
            return placeholder;
        }

        // what an untyped load gives for these files (as Unity knows an asset's type from the asset itself)
        static readonly Dictionary<string, Type> ByExtension = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            { ".anim", typeof(AnimationClip) },
            { ".controller", typeof(AnimatorOverrideController) },
            { ".overrideController", typeof(AnimatorOverrideController) },
            { ".playable", typeof(Timeline.TimelineAsset) },
            { ".png", typeof(Texture2D) },
        };

        static TextAsset ReadText(string path) { return new TextAsset(File.ReadAllBytes(path), Path.GetFileNameWithoutExtension(path)); }

        internal void Forget(bool destroyLoaded)
        {
            if (destroyLoaded) foreach (Object o in _loaded.Values) Object.DestroyImmediate(o);
            _loaded.Clear();
        }
    }

    public static class Resources
    {
        static AssetFolder _folder;
        static AssetFolder Folder
        {
            get
            {
                string root = Path.Combine(Application.dataPath, "Resources");
                if (_folder == null || _folder.Root != root) _folder = new AssetFolder(root);
                return _folder;
            }
        }
        internal static void Reset() { _folder = null; }

        public static Object Load(string path) { return Folder.Load(path, null); }
        public static T Load<T>(string path) where T : Object { return Folder.Load(path, typeof(T)) as T; }
        public static AsyncOperation UnloadUnusedAssets() { return AsyncOperation.Schedule(null); }
    }

    public class AssetBundle : Object
    {
        static readonly Dictionary<string, AssetBundle> _open = new Dictionary<string, AssetBundle>();
        AssetFolder _folder;
        string _path;

        AssetBundle() { }

        internal static void Reset()
        {
            foreach (AssetBundle b in _open.Values.ToArray()) b._destroyed = true;
            _open.Clear();
            Resources.Reset();
        }

        /// <summary>The folder at that path is the bundle (null, with an error, if it is missing or already open).</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            string full = Path.GetFullPath(path);
            if (!Directory.Exists(full))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            if (_open.ContainsKey(full))
            {
                Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            var b = new AssetBundle { _folder = new AssetFolder(full), _path = full };
            b.name = Path.GetFileName(full.TrimEnd('/', '\\'));
            _open[full] = b;
            return b;
        }

        public bool Contains(string name) { return _folder.Contains(name); }
        public Object LoadAsset(string name) { return _folder.Load(name, null); }
        public T LoadAsset<T>(string name) where T : Object { return _folder.Load(name, typeof(T)) as T; }

        /// <summary>Closes the bundle; with true its loaded assets are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            _folder.Forget(unloadAllLoadedObjects);
            _open.Remove(_path);
            _destroyed = true;
        }
    }
}
