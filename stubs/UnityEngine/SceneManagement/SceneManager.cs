// Stand-in for UnityEngine.SceneManagement: Scene, SceneManager, LoadSceneMode. No scene files: a scene is a name
// and its root objects. The HOST HOOK SceneManager.SceneBuilders[name] fills a scene when it loads: the engine makes
// that scene the one being built, calls the builder, and every root GameObject made during the call belongs to it.
// LoadScene and LoadSceneAsync both complete at the start of the next frame (as Unity's do); Single mode first
// unloads every loaded scene (their objects are destroyed) except the DontDestroyOnLoad one.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal sealed class SceneData
    {
        internal static int _nextHandle;
        internal readonly int handle = ++_nextHandle;
        internal string name;
        internal bool isLoaded;
    }

    public struct Scene
    {
        readonly SceneData _data;
        internal Scene(SceneData data) { _data = data; }
        internal SceneData Data { get { return _data; } }

        public string name { get { return _data == null ? null : _data.name; } }
        public bool isLoaded { get { return _data != null && _data.isLoaded; } }
        public bool IsValid() { return _data != null && _data.isLoaded; }

        public GameObject[] GetRootGameObjects()
        {
            if (_data == null) return new GameObject[0];
            SceneData d = _data;
            return Engine.LiveObjects().Where(g => g._transform.parent == null && g._sceneData == d).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) { return ReferenceEquals(a._data, b._data); }
        public static bool operator !=(Scene a, Scene b) { return !(a == b); }
        public override bool Equals(object o) { return o is Scene s && s == this; }
        public override int GetHashCode() { return _data == null ? 0 : _data.handle; }
    }

    public static class SceneManager
    {
        /// <summary>The host hook: what a scene of that name holds is made by this action when it loads.</summary>
        public static Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();

        static readonly List<SceneData> _loaded = new List<SceneData>();
        static SceneData _active, _building;
        internal static SceneData DontDestroyScene;


        internal static void Reset()
        {
            _loaded.Clear();
            _building = null;
            DontDestroyScene = new SceneData { name = "DontDestroyOnLoad", isLoaded = true };
            _active = new SceneData { name = "Main", isLoaded = true };
            _loaded.Add(_active);
        }

        /// <summary>The scene a new root object goes to: the one being built, else the active one.</summary>
        internal static SceneData SceneForNewObjects { get { return _building ?? _active; } }

        public static int sceneCount { get { return _loaded.Count; } }
        public static Scene GetActiveScene() { return new Scene(_active); }
        public static Scene GetSceneAt(int index) { return new Scene(_loaded[index]); }
        public static Scene GetSceneByName(string name)
        {
            return new Scene(_loaded.FirstOrDefault(s => s.name == name || (s.name != null && s.name.Equals(name, StringComparison.OrdinalIgnoreCase))));
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadSceneAsync(sceneName, mode); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            return AsyncOperation.Schedule(() => Load(sceneName, mode));
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.IsValid()) return null;
            SceneData d = scene.Data;
            return AsyncOperation.Schedule(() => Unload(d));
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (SceneData s in _loaded.ToArray()) Unload(s);
            var data = new SceneData { name = sceneName, isLoaded = true };
            _loaded.Add(data);
            if (mode == LoadSceneMode.Single || _active == null) _active = data;
            if (SceneBuilders.TryGetValue(sceneName, out Action build) && build != null)
            {
                SceneData before = _building;
                _building = data;
                try { build(); }
                finally { _building = before; }
            }
            else
            {
                Debug.LogWarning("Scene '" + sceneName + "' has no builder: it loads empty");
            }
        }

        static void Unload(SceneData d)
        {
            if (!d.isLoaded) return;
            foreach (GameObject root in new Scene(d).GetRootGameObjects()) Engine.DestroyNow(root);
            d.isLoaded = false;
            _loaded.Remove(d);
            if (_active == d) _active = _loaded.FirstOrDefault();
        }
    }
}
