/*
 * Loads a scene from an asset bundle and finishes the task once the scene load reports back,
 * unloading the bundle at that point.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Quavinix
{
    public class LoadSceneTask : Task
    {
        public LoadSceneTask(string name, string sceneName, string bundleId = "", LoadSceneMode mode = LoadSceneMode.Additive) : base(name)
        {
            SceneName = sceneName;
            _bundleId = bundleId;
            _sceneLoadMode = mode;
        }

        // -------------------- PROPERTIES --------------------

        public string SceneName { get; private set; }

        protected override void CustomExecute()
        {
            // If either name is empty nothing loads, yet OnSceneLoaded still runs, so the task
            // logs and succeeds rather than failing.
            if (SceneName != string.Empty && _bundleId != string.Empty)
            {
                AssetManager.LoadBundle(_bundleId);
                AssetManager.LoadSceneAsync(_bundleId, SceneName, _sceneLoadMode, OnSceneLoaded);
            }
            else
            {
                Log.ShowFormat("LoadSceneTask", "Load Scene Task didn't load BundleName:{0}, SceneName{1}", _bundleId, SceneName);
                OnSceneLoaded();
            }
        }

        /// <summary>
        /// The Single initializer is always overwritten by the constructor, whose default mode is
        /// Additive.
        /// </summary>
        LoadSceneMode _sceneLoadMode = LoadSceneMode.Single;
        string _bundleId = string.Empty;
        
        private void OnSceneLoaded()
        {
            if (_bundleId != string.Empty)
            {
                AssetManager.UnloadBundle(_bundleId);
            }
            MarkAsFinished();
        }
    }
}
