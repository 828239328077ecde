/*
 * Downloads server asset bundles listed in a session's manifests, lets Unity keep them in a disk
 * cache, and optionally holds them loaded in a static in-memory map. In Server bundle mode,
 * RemoteAssetBundleCache joins one RemoteAssetBundleDownloader per manifest into a Future. When
 * all downloaders finish, it drops the server manifest bundle, saves the shared device manifest as
 * JSON and raises OnRemoteCacheFinishedDownloading. Each downloader HEAD-checks its URL, downloads
 * the bundle, records it in the shared DeviceManifestModel and signals the Future. The same file
 * also holds PlayerDataManager, which owns the static player model, saves it to the server and
 * reads a local copy.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using static Quavinix.Core;

/// <summary>
/// A class for downloading and caching remote (aka server) asset bundles for an app runtime.
/// 
/// This class will create a list of RemoteAssetBundleDownloader tasks that are downloaded via coroutines.
/// Individual tasks are managed by the RemoteAssetBundleDownloader class.
/// </summary>
/// 
public class RemoteAssetBundleCache
{
    public const string FOLDER_NAME_ASSET_BUNDLE_CACHE = "AssetBundleCache";

    private const string SERVER_BUNDLE_CONFIG = "BundleConfig.json";
    private const string BUNDLE_ID_SERVER_MANIFEST = "serverbundles";
    private const string REMOTE_BUNDLE_URL_BASE = "https://cdn.example";

    /// <summary>
    /// Index i in every array refers to the same bundle.
    /// </summary>
    private struct RemoteDownloaderData
    {
        // these arrays should all be the same size
        public bool[] cacheInRAM;
        public string[] remoteBundleUrl;
        public string[] remoteFullBundleId;
        public int[] remoteBundlePriority;
        public Hash128[] remoteBundleHash;

        public RemoteDownloaderData(int numEntries)
        {
            cacheInRAM = new bool[numEntries];
            remoteBundleUrl = new string[numEntries];
            remoteFullBundleId = new string[numEntries];
            remoteBundlePriority = new int[numEntries];
            remoteBundleHash = new Hash128[numEntries];
        }
    }


    public event Action OnRemoteCacheFinishedDownloading;

    #region public api
    /// <summary>
    /// Creating the directory is harmless if it already exists. AddCache registers the folder with
    /// Unity's Caching, and it becomes the write target only when the cache is valid; otherwise
    /// downloads keep writing to the current cache.
    /// </summary>
    public RemoteAssetBundleCache(String argAssetBundleCachePath, MonoBehaviour argCoroutineSource, Quavinix.Core.EditorBundleConfig argBundleConfig, Quavinix.DeviceManifestModel argDeviceManifestModel)
    {
        bundleConfig = argBundleConfig;
        deviceManifestToUpdate = argDeviceManifestModel;
        assetBundleCachePath = argAssetBundleCachePath;

        coroutineSource = argCoroutineSource;

        DirectoryInfo info = Directory.CreateDirectory(assetBundleCachePath);
        Cache cache = Caching.AddCache(assetBundleCachePath);
        if (cache.valid)
        {
            Caching.currentCacheForWriting = cache;
        }
    }

    /// <summary>
    /// Does nothing unless the config is Server. Each manifest's isRequiredForAppStart becomes the
    /// downloader's keep-in-RAM flag, and each URL is the base URL constant followed directly by
    /// remotePath.
    /// </summary>
    public void DownloadManifestsFromSessionList( SessionEndpointModel.SessionManifestModel [] manifests )
    {
        if (bundleConfig == Quavinix.Core.EditorBundleConfig.Server)
        {
            Future remoteDLers = new Future();

            for (int i = 0; i < manifests.Length; i++)
            {
                remoteDLers.Join(new RemoteAssetBundleDownloader(manifests[i].isRequiredForAppStart, manifests[i].bundleId, REMOTE_BUNDLE_URL_BASE + manifests[i].remotePath, manifests[i].hash, manifests[i].stackPriority, deviceManifestToUpdate, coroutineSource));
            }

            // The completion handler is attached before Run starts any downloader.
            remoteDLers.OnComplete(OnAllDownloadsComplete);
            remoteDLers.Run();
        }
    }


    private void OnAllDownloadsComplete()
    {
        // remote cache manifest will be rewritten with new contents
        TryUnloadFromRemoteCache(BUNDLE_ID_SERVER_MANIFEST);

        // All downloaders share deviceManifestToUpdate, so this single save writes every entry
        // they added or updated.
        Quavinix.DataManager.SaveJsonToDevice( deviceManifestToUpdate, "DeviceManifest.json" );

        if (OnRemoteCacheFinishedDownloading != null)
        {
            OnRemoteCacheFinishedDownloading();
        }
    }

    /// <summary>
    /// Adding an id that is already present is ignored, and so is removing one that is absent.
    /// </summary>
    public void FlagAssetBundleForCaching(String FullBundleId)
    {
        if (!assetBundlesToCacheOnDownload.ContainsKey(FullBundleId))
        {
            assetBundlesToCacheOnDownload.Add(FullBundleId, true);
        }
    }

    public void UnflagAssetBundleForCaching(String bundleId)
    {
        if (assetBundlesToCacheOnDownload.ContainsKey(bundleId))
        {
            assetBundlesToCacheOnDownload.Remove(bundleId);
        }
    }

    /// <summary>
    /// BundleCache is static, so lookups see bundles added by any cache or downloader instance.
    /// </summary>
    public static bool HasBundle(String FullBundleId)
    {
        return BundleCache.ContainsKey(FullBundleId);
    }

    /// <summary>
    /// Returns null when the id is not held in RAM.
    /// </summary>
    public static AssetBundle TryGetBundle(String FullBundleId)
    {
        AssetBundle result = null;
        
        if (BundleCache.ContainsKey(FullBundleId))
        {
            result = BundleCache[FullBundleId];
        }

        return result;
    }

    /// <summary>
    /// First add wins: a second bundle for the same id is not stored, and the caller still holds
    /// it.
    /// </summary>
    public static void TryAddToRemoteCache(String fullBundleId, AssetBundle ab)
    {
        if (!BundleCache.ContainsKey(fullBundleId))
        {
            BundleCache[fullBundleId] = ab;
        }
    }

    /// <summary>
    /// Unload(true) also destroys objects already loaded from the bundle, so callers must stop
    /// using them.
    /// </summary>
    public static void TryUnloadFromRemoteCache(String fullBundleId)
    {
        if (BundleCache.ContainsKey(fullBundleId))
        {
            BundleCache[fullBundleId].Unload(true);
            BundleCache.Remove(fullBundleId);
        }
    }

    #endregion
    #region Private
    /// <summary>
    /// Holds only bundles whose downloader was told to keep them in RAM.
    /// </summary>
    private static Dictionary<string,AssetBundle> BundleCache = new Dictionary<string, AssetBundle>();

    private MonoBehaviour coroutineSource;
    private Dictionary<String, bool> assetBundlesToCacheOnDownload = new Dictionary<string, bool>();
    private Quavinix.ServerBundleConfigModel ServerBundleData; 
    private EditorBundleConfig bundleConfig;
    private Quavinix.DeviceManifestModel deviceManifestToUpdate;
    private string assetBundleCachePath;
    #endregion
}



/// <summary>
/// Download job for one bundle within the Future. Run starts the work on the given MonoBehaviour's
/// coroutines, and OnTaskCompletedForFuture fires once the bundle has been handled or found
/// missing.
/// </summary>
public class RemoteAssetBundleDownloader : IFutureCompletable
{
    public event Action OnTaskCompletedForFuture;

    public RemoteAssetBundleDownloader(bool argKeepInRAM, string argFullBundleId, string argBundleUrl, string argBundleHash, int argBundlePriority, Quavinix.DeviceManifestModel argDeviceManifest, MonoBehaviour argCoroutineSrc)
    {
        shouldKeepInRAM = argKeepInRAM;
        fullBundleId = argFullBundleId;
        bundleUrl = argBundleUrl;
        bundleHash = argBundleHash;
        deviceManifest = argDeviceManifest;
        coroutineSource = argCoroutineSrc;
        bundlePriority = argBundlePriority;
    }

    public void Run()
    {
        coroutineSource.StartCoroutine(CheckForExistenceOfBundle(bundleUrl));
    }

    /// <summary>
    /// Sends a HEAD request only. Any network or HTTP error counts as a missing bundle, and the job
    /// then completes at once without downloading, so it does not hold up the Future.
    /// </summary>
    public IEnumerator CheckForExistenceOfBundle(String argURL)
    {
        Boolean doesBundleExist = false;

        using (UnityWebRequest webRequest = UnityWebRequest.Head(argURL))
        {
            yield return webRequest.SendWebRequest();

            if (!webRequest.isNetworkError && !webRequest.isHttpError)
            {
                doesBundleExist = true;
            }

            webRequest.Dispose();
        }

        if (doesBundleExist)
        {
            // Only this second coroutine is stored, so ShutdownDownloader can stop the download
            // but not the HEAD check.
            coroutine = coroutineSource.StartCoroutine(DownloadAndCacheAssetBundle(fullBundleId, bundleUrl, bundleHash));
        }
        else
        {
            if (OnTaskCompletedForFuture != null)
            {
                OnTaskCompletedForFuture();
            }
        }
    }

    /// <summary>
    /// Chooses a hash-keyed or a plain download. On success it either skips or loads the bundle
    /// content, and in both cases records the bundle in the device manifest.
    /// </summary>
    public IEnumerator DownloadAndCacheAssetBundle(String argFullBundleId, String argURL, String argBundleHashString)
    {
        UnityWebRequest webRequest = null;

        // if a hash is provided we use the hash based cache system, when we can provide a hash for each bundle this should always be used.
        //
        if (!String.IsNullOrEmpty(argBundleHashString))
        {
            Hash128 hashToSet;
            // Hash128.Parse turns the hash string into the version key. With a CachedAssetBundle,
            // Unity reuses its disk copy when name and hash match, and a CRC of 0 skips checksum
            // validation.
            hashToSet = Hash128.Parse(argBundleHashString);
            CachedAssetBundle cachedAB = new CachedAssetBundle(argFullBundleId, hashToSet);

            webRequest = UnityWebRequest.GetAssetBundle(argURL, cachedAB, 0);
        }
        else
        {
            // Without a hash, the bundle is fetched without version-keyed caching.
            webRequest = UnityWebRequest.GetAssetBundle(argURL);
        }

        yield return webRequest.SendWebRequest();

        if (!webRequest.isNetworkError && !webRequest.isHttpError)
        {
            // If the app already has this bundle loaded, its content is not loaded a second time;
            // only the manifest entry is recorded.
            Boolean isAppBundleLoaded = Quavinix.AssetManager.Instance.IsBundleLoaded(argFullBundleId);

            if (isAppBundleLoaded)
            {
                AddNewAssetBundleToManifest(argFullBundleId, argBundleHashString, argURL, this.deviceManifest );
            }
            else
            {
                AssetBundle ab = DownloadHandlerAssetBundle.GetContent(webRequest);

                if (ab != null)
                {
                    AddNewAssetBundleToManifest(argFullBundleId, argBundleHashString, argURL, this.deviceManifest);

                    // When more than five caches are registered, the cache at index 1 is removed.
                    if (Caching.cacheCount > 5)
                    {
                        Caching.RemoveCache(Caching.GetCacheAt(1));
                    }

                    // Bundles not kept in RAM are unloaded right after download; their manifest
                    // entry remains.
                    if (shouldKeepInRAM)
                    {
                        RemoteAssetBundleCache.TryAddToRemoteCache(argFullBundleId, ab);
                    }
                    else
                    {
                        ab.Unload(true);
                    }
                }
            }
        }

        if(webRequest != null)
            webRequest.Dispose();

        // Fires whether or not the download succeeded, so a failed bundle still lets the Future
        // complete.
        if (OnTaskCompletedForFuture != null)
        {
            OnTaskCompletedForFuture();
        }
    }

    /// <summary>
    /// Stopping the coroutine means OnTaskCompletedForFuture never fires for this job.
    /// </summary>
    public void ShutdownDownloader()
    {
        if (coroutineSource != null && coroutine != null)
        {
            coroutineSource.StopCoroutine(coroutine);
            coroutine = null;
            coroutineSource = null;
        }

    }

    /// <summary>
    /// Updates the entry for this id in place, or appends a new one. It then splits the full id
    /// into bundle and extension ids with GetIdsForBundleEntry and stores the priority, URL and
    /// hash.
    /// </summary>
    public void AddNewAssetBundleToManifest(String argFullBundleId, String bundleHash, String remoteBundleUrl, Quavinix.DeviceManifestModel DeviceManifest)
    {
        if (deviceManifest != null)
        {
            Quavinix.DeviceManifestModel.BundleEntry _manifestEntry = DeviceManifest.FindEntry(argFullBundleId);
            if (_manifestEntry == null)
            {
                _manifestEntry = new Quavinix.DeviceManifestModel.BundleEntry();
                DeviceManifest.Entries.Add(_manifestEntry);
            }

            string bundleId;
            string extensionId;

            Quavinix.DeviceManifestModel.BundleEntry.GetIdsForBundleEntry(argFullBundleId, out bundleId, out extensionId);

            _manifestEntry.FullBundleID = argFullBundleId;
            _manifestEntry.Priority = bundlePriority;
            _manifestEntry.ExtensionID = extensionId;
            _manifestEntry.BundleId = bundleId;
            _manifestEntry.Url = remoteBundleUrl;
            _manifestEntry.Hash = bundleHash;
        }
    }

    private bool shouldKeepInRAM;
    private String fullBundleId;
    private String bundleUrl;
    private String bundleHash;
    private int bundlePriority;
    private Quavinix.DeviceManifestModel deviceManifest;

    private MonoBehaviour coroutineSource;
    private Coroutine coroutine;
}

namespace Quavinix
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using UnityEngine;
    using UnityEngine.Networking;
    using Newtonsoft.Json;
    using System.Collections;

    /// <summary>
    /// Abstract singleton base; subclasses supply the loading and saving details through the
    /// virtual hooks.
    /// </summary>
    public abstract class PlayerDataManager : BaseManager<PlayerDataManager>
    {
        /// <summary>
        /// Static, so every caller reads the same model, including NetworkManager's user-token
        /// lookup and user requests.
        /// </summary>
        public static BasePlayerModel PlayerModel { get; protected set; }

        public const string FILENAME_PLAYER_DATA = "PlayerData.json";

        protected PlayerDataManager()
            : base()
        {
        }

        public static void Initialize()
        {
            BaseManager<PlayerDataManager>.Instance.CustomInitialize();
        }

        public void OverwritePlayerModel(BasePlayerModel argOtherPlayerModel)
        {
            PlayerModel = argOtherPlayerModel;
        }

        /// <summary>
        /// Sends the whole model as indented JSON with TypeNameHandling.Auto, which writes $type
        /// markers wherever a runtime type differs from the declared one. Offline it does nothing.
        /// With no session token, CreateRestTask fails the request and OnLogUserDataComplete logs
        /// the failure.
        /// </summary>
        public virtual void SaveData(bool wait = true)
        {
            if (NetworkManager.InternetConnected)
            {
                var response = new UserDataEndpoint.Response();
                response.data = PlayerModel as HugoPlayerModel;
                var json = JsonConvert.SerializeObject(PlayerModel, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings()
                {
                    TypeNameHandling = TypeNameHandling.Auto
                });
                NetworkManager.PUT<GenericResponse>(NetworkManager.NetworkEndpoints.UserData(), NetworkManager.APITokenType.Session_Token, json, 0, OnLogUserDataComplete);
            }
        }

        public void OnLogUserDataComplete(ITask task)
        {
            if (task.FinishingState == TaskUtil.FinishingState.Successful)
            {
                Log.Show(Log.PLAYER_DATA_CHANNEL, "Successfully saved Player Data");
            }
            else
            {
                Log.Show(Log.PLAYER_DATA_CHANNEL, "Failed saving Player Data");
            }
        }

        public virtual void LoadData<T>( T data) where T : BasePlayerModel
        {
            PlayerModel = data;
        }

        public BasePlayerModel GetBasePlayerModel()
        {
            return PlayerModel;
        }

        public virtual void LoadFromDefaultData()
        {
        }

        /// <summary>
        /// A missing file falls back to LoadFromDefaultData. A file that exists but fails to
        /// deserialize, or yields no string, loads nothing and does not fall back.
        /// </summary>
        public virtual void LoadFromLocal()
        {
            if (File.Exists(Application.persistentDataPath + FILENAME_PLAYER_DATA))
            {
                var bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                // The binder throws for every type lookup it receives; the catch below swallows
                // that exception and leaves storedPlayerData null.
                bf.Binder = new StringOnlySerializationBinder();
                var file = new FileStream(Application.persistentDataPath + FILENAME_PLAYER_DATA, FileMode.Open);
                string storedPlayerData = null;
                try
                {
                    storedPlayerData = bf.Deserialize(file) as string;
                }
                catch (System.Runtime.Serialization.SerializationException)
                {
                }
                file.Close();

                if (!string.IsNullOrEmpty(storedPlayerData))
                {
                    LoadJsonData(storedPlayerData);
                }
            }
            else
            {
                LoadFromDefaultData();
            }
        }

        public virtual void LoadJsonData(string jsonData)
        {
        }

        public virtual void SaveToLocal()
        {
        }

        /// <summary>
        /// Each toggle flips the setting, then tries a server save, which is skipped while offline.
        /// </summary>
        public void ToggleNotifsEnabled()
        {
            PlayerModel.ToggleNotifsEnabled();
            SaveData(true);
        }

        public void ToggleMusicEnabled()
        {
            PlayerModel.ToggleMusicEnabled();
            SaveData(true);
        }

        public void ToggleSFXEnabled()
        {
            PlayerModel.ToggleSFXEnabled();
            SaveData(true);
        }

        public void ToggleCinematicsEnabled()
        {
            PlayerModel.ToggleCinematicsEnabled();
            SaveData(true);
        }

        public void UpdateClientVersion()
        {
            PlayerModel.ClientSaveDataVersion = Application.version;
            SaveData(true);
        }

        /// <summary>
        /// Installs a plain BasePlayerModel; subclasses override this to install their own model
        /// type.
        /// </summary>
        protected virtual void CustomInitialize()
        {
            PlayerModel = new BasePlayerModel();
        }

        protected override void CustomDispose()
        {
        }

        private sealed class StringOnlySerializationBinder : System.Runtime.Serialization.SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                throw new System.Runtime.Serialization.SerializationException("Unexpected type in stored player data: " + typeName);
            }
        }
    }
}
