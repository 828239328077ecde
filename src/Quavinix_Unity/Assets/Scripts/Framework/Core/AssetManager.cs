using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Quavinix.Core;

namespace Quavinix
{
    /// <summary> Provides an interface for querying assets.
    public class AssetManager : BaseManager<AssetManager>
    {        
        /// <summary> Cache for currently loaded bundles.
        private Dictionary<string, LoadedBundleStack> LoadedStacks = new Dictionary<string, LoadedBundleStack>();
        /// <summary> Cache subpath for remote bundles on device. This is set when AssetManager initializes.
        private static string RemoteAssetBundleCacheRoot;
        /// <summary> The asset manifest that the AssetManager has currently loaded.
        public static InternalManifest Manifest
        {
            get
            {
                // Reads through to ManifestManager on every access; nothing is cached here, so
                // this always reflects the manifest ManifestManager currently holds.
                return ManifestManager.Manifest;
            }
        }
        /// <summary> Initializes the Asset manager. Gets called when the game has started.
        /// <param name="argRemoteAssetBundleCacheRootFolder">The folder, where cache holds bundles, relative to app path. This argument is passed and this folder cannot be hard coded since platform path is dynamic for iOs.</param>
        public static void Initialize(string argRemoteAssetBundleCacheRootFolder)
        {
            // Set this before any bundle loads, because LoadBundleStack builds the on-disk cache
            // path from this root.
            RemoteAssetBundleCacheRoot = argRemoteAssetBundleCacheRootFolder;
            // Overrides run before campaign data is loaded, and LoadBundle consults CampaignData,
            // so bundles must not be loaded from CustomInitialize.
            Instance.CustomInitialize();
            GlobalGameDataManager.LoadCampaignData();
        }
        protected virtual void CustomInitialize() { }

        /// <summary>
        /// Cleans up the Asset Manager, executed when the app has terminated.
        /// </summary>
        protected override void CustomDispose() { }


        /// <summary>
        /// Loads a Scene.
        /// </summary>
        /// <param name="assetID">The Scene to load. Straight name.</param>
        /// <param name="completionCallback">The callback to pass when loaded.</param>
        public static void LoadSceneAsync(string bundleID, string assetID, LoadSceneMode mode, Action completionCallback = null)
        {
            // assetID is used as the scene name. The coroutine runs on the singleton, so Instance
            // must exist and be active.
            Instance.StartCoroutine(LoadInternalScene(assetID, mode, completionCallback));
        }


        /// <summary>
        /// Unloads a Scene.
        /// </summary>
        /// <param name="sceneName">The Scene to unload. Straight name.</param>
        /// <param name="completionCallback">The callback to pass when unloaded.</param>
        public static void UnloadSceneAsync(string sceneName, Action completionCallback = null)
        {
            string sceneToUnload = sceneName;
            // Contains is a substring match and the loop keeps the last match, e.g. "Map" resolves
            // to "WorldMap" if that scene sits later in the list. With no match the given name is
            // used as is.
            for (int sceneIndex = 0; sceneIndex < SceneManager.sceneCount; sceneIndex++)
            {
                Scene loadedScene = SceneManager.GetSceneAt(sceneIndex);
                if (loadedScene.name.Contains(sceneName))
                {
                    sceneToUnload = loadedScene.name;
                }
            }
            // If the resolved scene is not loaded, the coroutine only invokes the callback.
            Instance.StartCoroutine(UnloadInternalScene(sceneToUnload, completionCallback));
        }

        /// <summary>
        /// Loads all assets for a bundle.
        /// </summary>
        /// <param name="bundleID">The Bundle ID.</param>
        public static void LoadBundle(string bundleID)
        {
            // The expiry check comes before reference counting, so an expired bundle never gets a
            // count and a later UnloadBundle for it only logs a warning.
            if (GlobalGameDataManager.CampaignData.IsBundleExpired(bundleID))
            {
                // Do not load an expired bundle.
                return;
            }

            // Each LoadBundle must be paired with one UnloadBundle. A repeat load only bumps the
            // count; dependencies were counted once, when the stack was first built.
            if (Instance.LoadedStacks.ContainsKey(bundleID))
            {
                Instance.LoadedStacks[bundleID].ReferenceCount++;
            }
            else
            {
                Instance.LoadBundleStack(bundleID);
            }
        }


        /// <summary>
        /// Unloads all assets for a bundle.
        /// </summary>
        /// <param name="bundleID">The Bundle ID.</param>
        public static void UnloadBundle(string bundleID)
        {
            LoadedBundleStack loadedStack = null;
            if (Instance.LoadedStacks.TryGetValue(bundleID, out loadedStack))
            {
                loadedStack.ReferenceCount--;

                // Release happens only when the count reaches exactly zero.
                if (loadedStack.ReferenceCount == 0)
                {
                    // Each dependency loses the single reference LoadBundleStack gave it, so
                    // dependencies shared with other loaded stacks stay loaded.
                    UnloadDependencies(loadedStack.Stack.Dependencies);
                    loadedStack.Stack = null;
                    foreach (AssetBundle assetBundle in loadedStack.AssetBundles)
                    {
                        // With false, objects already loaded from the bundle stay alive and only
                        // the bundle itself is released.
                        assetBundle.Unload(false); // Set to false to mitigate any potential pink-shader issues.
                    }
                    Instance.LoadedStacks.Remove(bundleID);
                }
            }
            else
            {
                Debug.LogWarningFormat("[AssetManager] Cannot unload bundle {0}. It is not currently loaded.", bundleID);
            }
        }


        /// <summary>
        /// Loads an asset, typed as a UnityEngine.GameObject.
        /// </summary>
        /// <param name="bundleID">The bundle to look into.</param>
        /// <param name="assetID">The asset to load.</param>
        public static GameObject LoadAsset(string bundleID, string assetID)
        {
            return LoadAsset<GameObject>(bundleID, assetID);
        }

        public static bool DoesBundleContainAsset(string bundleID, string assetID)
        {
            // The indexer throws KeyNotFoundException when bundleID is not loaded. The search
            // covers every bundle in the stack.
            return Instance.LoadedStacks[bundleID].ContainsAsset(bundleID, assetID);
        }

        /// <summary>
        /// Loads an asset, typed to T.
        /// </summary>
        /// <typeparam name="T">Any class that inherits from UnityEngine.Object.</typeparam>
        /// <param name="bundleID">The bundle to look into.</param>
        /// <param name="assetID">The asset to load.</param>
        public static T LoadAsset<T>(string bundleID, string assetID) where T : class
        {
            UnityEngine.Object asset = null;

            // This throws if the bundle is not loaded and gives null if no bundle in the stack has
            // the asset.
            asset = Instance.LoadedStacks[bundleID].LoadAsset(assetID);

            // A Sprite request loads the named asset and wraps it, so the asset is expected to be
            // a Texture2D, not a Sprite.
            if (typeof(T) == typeof(Sprite))
            {
                return ConvertTexture2DToSprite(asset) as T;
            }

            return asset as T;
        }

        private static Sprite ConvertTexture2DToSprite(UnityEngine.Object asset)
        {
            Texture2D tex = asset as Texture2D;
            if (tex == null)
            {
                // A missing or non-texture asset yields a white sprite instead of null.
                tex = Texture2D.whiteTexture;
            }

            // The rect covers the whole texture with a centred pivot, e.g. a 64x32 texture gives
            // Rect(0,0,64,32). A new Sprite is created on every call.
            return Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// Loads an asset, typed to T, but deserializes into JSON.
        /// </summary>
        /// <typeparam name="T">Any class.</typeparam>
        /// <param name="bundleID">The bundle to look into.</param>
        /// <param name="assetID">The asset to load.</param>
        public static T LoadJson<T>(string bundleID, string assetID) where T : class
        {
            // If the asset is missing or is not a TextAsset, jsonAsset is null and reading text
            // below throws.
            TextAsset jsonAsset = LoadAsset<TextAsset>(bundleID, assetID);

            // TypeNameHandling.Auto lets a "$type" entry in the JSON select a derived type.
            T asset = JsonConvert.DeserializeObject<T>(jsonAsset.text, JSON_AUTO);
            return asset;
        }

        protected static JsonSerializerSettings JSON_AUTO = new JsonSerializerSettings {TypeNameHandling = TypeNameHandling.Auto};

        /// <summary>
        /// Loads an asset, expected to be of a type of prefab and then instantiates it into the scene hierarchy.
        /// </summary>
        /// <param name="bundleID">The bundle to look into.</param>
        /// <param name="assetID">The asset to load.</param>
        /// <param name="instanceName">The name of the instance. </param>
        public static GameObject CreateInstanceFromPrefab(string bundleID, string assetID, string instanceName = null)
        {
            var asset = LoadAsset<GameObject>(bundleID, assetID);
            // A missing asset gives null here, which throws when the prefab is accessed.
            var prefabInstance = GameObject.Instantiate(asset.gameObject);

            // Defaulting to assetID replaces Unity's "(Clone)" suffix on the instance name.
            prefabInstance.name = (instanceName == null) ? assetID : instanceName;

            return prefabInstance;
        }

        /// <summary>
        /// Loads an asset, expected to be of a type of prefab and then instantiates it into the scene hierarchy and then looks for a component of T type.
        /// </summary>
        /// <typeparam name="T">Any script that derives from MonoBehavoir.</typeparam>
        /// <param name="bundleID">The bundle to look into.</param>
        /// <param name="assetID">The asset to load.</param>
        /// <param name="instanceName">The name of the instance. </param>
        public static T CreateInstanceFromPrefabWithComponent<T>(string bundleID, string assetID, string instanceName = null) where T : class
        {
            var prefabInstance = CreateInstanceFromPrefab(bundleID, assetID, instanceName);
            // Returns null when the instance has no component of type T. The instance stays in the
            // scene either way.
            T component = prefabInstance.GetComponent<T>();

            return component;
        }

        /// <summary>
        /// Loads an asset, expected to be of type JSON and contains a class of type T, used for overriding parts of a sheets objet. Only for sheets.
        /// </summary>
        /// <typeparam name="T">Any class serialized from JSON.</typeparam>
        /// <param name="bundleID">The bundle to look into.</param>
        /// <param name="assetID">The asset to load.</param>
        public static T LoadAssetAugmentation<T>(string bundleID, string assetID) where T : class
        {
            // The augmentation lives beside the base asset with an "_AUG" suffix, e.g. "Hero"
            // becomes "Hero_AUG". It is loaded as a plain asset, not deserialized from JSON.
            return LoadAsset<T>(bundleID, assetID + "_AUG");
        }
        /// <summary>
        /// Loads dependencies of a bundle in the priority order given by the list.
        /// </summary>
        /// <param name="bundleIDs">The list of bundle IDs.</param>
        private static void LoadDependencies(List<string> bundleIDs)
        {
            // Each dependency goes through LoadBundle, so shared dependencies are reference
            // counted and expired ones skipped. A stack is registered only after its dependencies
            // load, so dependency lists must not form a cycle.
            foreach (string bundleID in bundleIDs)
                LoadBundle(bundleID);
        }
        /// <summary>
        /// Unloads dependencies of a bundle in the priority order given by the list.
        /// </summary>
        /// <param name="bundleIDs">The list of bundle IDs.</param>
        private static void UnloadDependencies(List<string> bundleIDs)
        {
            // Releases follow the same list order as loading; they are not reversed.
            foreach (string bundleID in bundleIDs)
                UnloadBundle(bundleID);
        }

        /// <summary>
        /// Loads a new scene asynchronously. Called by LoadSceneAsync()
        /// </summary>
        /// <param name="url">The url of the asset bundle.</param>
        /// <param name="mode">Whether it is additive/single.</param>
        /// <param name="completionCallback">The callback when loaded.</param>
        private static System.Collections.IEnumerator LoadInternalScene(string url, LoadSceneMode mode, System.Action completionCallback = null)
        {
            AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(url, mode);

            // Polled once per frame until the load completes. The callback runs only after that.
            while (!asyncLoad.isDone)
            {
                yield return null;
            }

            if (completionCallback != null)
            {
                completionCallback();
            }
        }

        /// <summary>
        /// Unloads an existing scene. Called by UnloadSceneAsync()
        /// </summary>
        /// <param name="sceneName">The scene to unload.</param>
        /// <param name="completionCallback">The callback when unloaded.</param>
        private static System.Collections.IEnumerator UnloadInternalScene(string sceneName, System.Action completionCallback = null)
        {
            // When the scene is not loaded or not valid, no unload is requested and the callback
            // fires on the coroutine's first step.
            if (!SceneManager.GetSceneByName(sceneName).isLoaded || !SceneManager.GetSceneByName(sceneName).IsValid())
            {
                if (completionCallback != null)
                {
                    completionCallback();
                }

                yield break;
            }

            AsyncOperation asyncLoad = SceneManager.UnloadSceneAsync(sceneName);

            while (!asyncLoad.isDone)
            {
                yield return null;
            }

            if (completionCallback != null)
            {
                completionCallback();
            }
        }

        /// <summary>
        /// Loads a bundle, and all associated dependencies.
        /// </summary>
        /// <param name="bundleID">The bundle ID to load.</param>
        private void LoadBundleStack(string bundleID)
        {
            // Dependencies load before this stack's own bundles, so their assets exist first.
            InternalManifest.BundleStack stack = Manifest.TryGetBundle(bundleID);

            LoadDependencies(stack.Dependencies);

            LoadedBundleStack loadedStack = new LoadedBundleStack(stack);

            foreach (InternalManifest.BundleEntry entry in stack.Stack)
            {
                // Expiry is checked per entry. Expired entries are skipped but the rest of the
                // stack still loads.
                if (!GlobalGameDataManager.CampaignData.IsBundleExpired(entry.FullBundleID))
                {
                    // This particular asset bundle exists on disk, add it to our list of stuff to load and then check if we support remote caching.
                    AssetBundle internalBundle = null;
                    // Lookup order is the remote cache, then the on-disk cache path for
                    // non-internal entries, then StreamingAssets.
                    if (RemoteAssetBundleCache.HasBundle(entry.FullBundleID))
                    {
                        internalBundle = RemoteAssetBundleCache.TryGetBundle(entry.FullBundleID);
                    }
                    else if (!entry.IsInternal)
                    {
                        // WORKAROUND: When an application launches, we will have cached bundles but the OTF will not be initalized yet. Try to load the bundle anyways after a failed attempt.
                        internalBundle = AssetBundle.LoadFromFile(RemoteAssetBundleCacheRoot + "/" + entry.FullBundleID + "/" + entry.Hash + "/__data");
                    }

                    if (internalBundle == null)
                    {
                        // We didn't find the bundle on the disk, just try the streaming assets folder.
                        internalBundle = AssetBundle.LoadFromFile(Path.Combine(Application.streamingAssetsPath, entry.FullBundleID));
                    }

                    // An entry not found in any source is left out. The stack is still registered,
                    // with fewer bundles.
                    if (internalBundle != null)
                    {
                        loadedStack.AssetBundles.Add(internalBundle);
                    }
                }
            }

            // Keyed by stack.BundleID, not the argument. Dictionary.Add throws if that key is
            // already present.
            Instance.LoadedStacks.Add(stack.BundleID, loadedStack);
            Debug.Log("BUNDLE LOADED >>> " + bundleID);
        }

        /// <summary>
        /// Checks if the assetbundle is already loaded in the device.
        /// </summary>
        /// <param name="fullBundleId">The bundle entry Id. It is the full Id of the bundle entry.</param>
        /// <returns>True if it is loaded.</returns>
        public bool IsBundleLoaded(string fullBundleId)
        {
            bool loaded = false;
            string _, bundleID;
            // Only the bundle ID part of the full ID selects the stack; the second output is
            // discarded.
            DeviceManifestModel.BundleEntry.GetIdsForBundleEntry(fullBundleId, out bundleID, out _);
            if (LoadedStacks.ContainsKey(bundleID))
            {
                // Only bundles in an already loaded stack count; an unloaded stack gives false.
                loaded = LoadedStacks[bundleID].HasAssetBundle(fullBundleId);
            }
            return loaded;
        }

        /// <summary>
        /// Tracks a stack of bundles which are currently loaded.
        /// </summary>
        public class LoadedBundleStack
        {
            public int ReferenceCount;
            public InternalManifest.BundleStack Stack;
            public List<AssetBundle> AssetBundles = new List<AssetBundle>();
            public LoadedBundleStack(InternalManifest.BundleStack stack)
            {
                this.Stack = stack;
                // Starts at 1 for the LoadBundle call that created the stack.
                this.ReferenceCount = 1;
            }

            public bool HasAssetBundle(string fullBundleId)
            {
                bool ret = false;
                for (int i = 0; i < AssetBundles.Count; i++)
                {
                    // Matches on AssetBundle.name, which must equal the full bundle ID for this to
                    // find it.
                    if (AssetBundles[i].name == fullBundleId)
                    {
                        ret = true;
                        break;
                    }
                }
                return ret;
            }
            public UnityEngine.Object LoadAsset(string assetID)
            {
                // Searches in stack entry order and returns the first hit, so an earlier bundle
                // shadows later ones that hold the same asset name.
                foreach (var assetBundle in AssetBundles)
                {
                    if (assetBundle.Contains(assetID))
                    {
                        return assetBundle.LoadAsset(assetID);
                    }
                }
                return null;
            }

            public bool ContainsAsset(string bundleID, string assetID)
            {
                foreach (var assetBundle in AssetBundles)
                {
                    if (assetBundle.Contains(assetID))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
