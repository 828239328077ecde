// Stand-in for Unity's asset loading: TextAsset, Resources (files under Application.dataPath/Resources) and
// AssetBundle (a bundle is the folder streamingAssetsPath/<bundle id>; an asset is a file in it named as asked, with
// any extension, case-insensitive). A <name>.prefab asset loads as the stand-in prefab (see Prefab.cs), any other file
// as a TextAsset; asked for another asset type (Sprite, AnimationClip...), an existing file gives a blank placeholder.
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
        public long dataSize { get { return _bytes.Length; } }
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
            if (type == null) return isPrefab ? (Object)Prefab.Build(path) : ReadText(path);
            if (type == typeof(TextAsset)) return isPrefab ? null : ReadText(path);
            if (type == typeof(GameObject)) return Prefab.Build(path);
            if (typeof(Component).IsAssignableFrom(type)) return Prefab.Build(path).GetComponent(type);
            if (type.IsAbstract) return null;
            var placeholder = (Object)Cloner.New(type);
            placeholder.name = Path.GetFileNameWithoutExtension(path);
            return placeholder;
        }

        static TextAsset ReadText(string path) { return new TextAsset(File.ReadAllBytes(path), Path.GetFileNameWithoutExtension(path)); }

        internal string[] AllNames()
        {
            if (!Directory.Exists(Root)) return new string[0];
            return Directory.GetFiles(Root, "*", SearchOption.AllDirectories)
                .Where(f => !f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                .Select(f => Path.GetRelativePath(Root, f).Replace('\\', '/').ToLowerInvariant()).ToArray();
        }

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
        public static Object Load(string path, Type systemTypeInstance) { return Folder.Load(path, systemTypeInstance); }
        public static T Load<T>(string path) where T : Object { return Folder.Load(path, typeof(T)) as T; }
        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var req = new ResourceRequest();
            req._work = () => req.asset = Folder.Load(path, type);
            req._dueFrame = Engine.Frame + 1;
            Engine.PendingOps.Add(req);
            return req;
        }
        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets() { return AsyncOperation.Schedule(null); }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
        public Object[] allAssets { get { return asset == null ? new Object[0] : new[] { asset }; } }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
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

        public bool isStreamedSceneAssetBundle { get { return false; } }

        /// <summary>The folder at that path is the bundle (null, with an error, if it is missing or already open).</summary>
        public static AssetBundle LoadFromFile(string path) { return LoadFromFile(path, 0u, 0ul); }
        public static AssetBundle LoadFromFile(string path, uint crc) { return LoadFromFile(path, crc, 0ul); }
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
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
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return LoadFromFileAsync(path, 0u, 0ul); }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc) { return LoadFromFileAsync(path, crc, 0ul); }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc, ulong offset)
        {
            var req = new AssetBundleCreateRequest();
            req._work = () => req.assetBundle = LoadFromFile(path, crc, offset);
            req._dueFrame = Engine.Frame + 1;
            Engine.PendingOps.Add(req);
            return req;
        }
        public static AssetBundle[] GetAllLoadedAssetBundles() { return _open.Values.ToArray(); }

        public bool Contains(string name) { return _folder.Contains(name); }
        public string[] GetAllAssetNames() { return _folder.AllNames(); }
        public Object LoadAsset(string name) { return _folder.Load(name, null); }
        public Object LoadAsset(string name, Type type) { return _folder.Load(name, type); }
        public T LoadAsset<T>(string name) where T : Object { return _folder.Load(name, typeof(T)) as T; }
        public AssetBundleRequest LoadAssetAsync(string name) { return LoadAssetAsync(name, typeof(Object)); }
        public AssetBundleRequest LoadAssetAsync<T>(string name) { return LoadAssetAsync(name, typeof(T)); }
        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            var req = new AssetBundleRequest();
            req._work = () => req.asset = _folder.Load(name, type);
            req._dueFrame = Engine.Frame + 1;
            Engine.PendingOps.Add(req);
            return req;
        }
        public Object[] LoadAllAssets() { return GetAllAssetNames().Select(n => LoadAsset(n)).Where(a => a != null).ToArray(); }
        public T[] LoadAllAssets<T>() where T : Object { return GetAllAssetNames().Select(n => LoadAsset<T>(n)).Where(a => a != null).ToArray(); }

        /// <summary>Closes the bundle; with true its loaded assets are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            _folder.Forget(unloadAllLoadedObjects);
            _open.Remove(_path);
            _destroyed = true;
        }
        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            foreach (AssetBundle b in _open.Values.ToArray()) b.Unload(unloadAllObjects);
        }
    }
}
