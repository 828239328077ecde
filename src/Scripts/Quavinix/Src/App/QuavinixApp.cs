using System.IO;
using UnityEngine;

namespace Quavinix
{
    /// <summary>
    /// The root behaviour of a Quavinix application. On Awake it creates and initializes the framework managers
    /// (Updater, Log, DataManager, ManifestManager, AssetManager, SimpleTouchManager) on its own object and then starts
    /// the game's own loading; once the game is ready to play the application is Running.
    /// </summary>
    public class QuavinixApp : MonoBehaviour
    {
        public enum AppStatus
        {
            Uninitialized,
            Loading,
            Running
        }

        public static QuavinixApp Instance { get; private set; }

        public static AppStatus Status { get; protected set; }

        public IPushNotificationBridge localPushNotificationProvider;

        /// A utility application (a demo or tool root) runs without a player.
        public virtual bool IsUtilityApplication { get { return true; } }

        private void Awake()
        {
            // Instance and Status are set before any manager starts, so code run during
            // initialization already sees this app in the Loading state.
            Instance = this;
            Status = AppStatus.Loading;

            // The Updater comes first: tasks are run through it.
            GetOrAddComponent<Updater>().Initialize();

            // The seeded generators the match-3 board and the level entry draw from.
            RandomService.Inst.Initialize();

            GetOrAddComponent<Log>();
            Log.Initialize();

            GetOrAddComponent<DataManager>();
            DataManager.Initialize(Core.EditorServerConfig.Local, Core.EditorBundleConfig.Local);

            GetOrAddComponent<ManifestManager>();
            ManifestManager.Initialize();

            GetOrAddComponent<AssetManager>();
            // The bundle cache sits under persistentDataPath, which Unity keeps between runs.
            AssetManager.Initialize(Path.Combine(Application.persistentDataPath, RemoteAssetBundleCache.FOLDER_NAME_ASSET_BUNDLE_CACHE));

            GetOrAddComponent<SimpleTouchManager>();

            Log.Show(Log.QUAVINIX_APP_CHANNEL, "Framework initialized, loading " + GetType().Name);
            CustomStartLoading();
        }

        private void OnApplicationQuit()
        {
            Dispose();
        }

        /// <summary>
        /// Reuses a component already on the object, so a manager placed in the scene is not added
        /// a second time.
        /// </summary>
        private T GetOrAddComponent<T>() where T : Component
        {
            T component = gameObject.GetComponent<T>();
            if (component == null)
            {
                component = gameObject.AddComponent<T>();
            }
            return component;
        }

        /// Starts the application's own loading. With nothing to load the application is ready to play at once.
        protected virtual void CustomStartLoading()
        {
            OnReadyToPlay();
        }

        /// Creates and initializes the application's own managers.
        protected virtual void InitializeManagers(bool isReload)
        {
        }

        /// <summary>
        /// Status becomes Running before CustomRun, so overrides already see the running state.
        /// </summary>
        protected virtual void OnReadyToPlay()
        {
            Status = AppStatus.Running;
            CustomRun();
        }

        protected virtual void CustomRun()
        {
        }

        protected virtual void CustomPrepForReload()
        {
        }

        /// Releases the framework managers created on Awake.
        protected virtual void Dispose()
        {
            // Managers are released in reverse of their creation order; each null check skips one
            // that was never created.
            if (BaseManager<SimpleTouchManager>.Instance != null)
                BaseManager<SimpleTouchManager>.Instance.Dispose();
            if (BaseManager<AssetManager>.Instance != null)
                BaseManager<AssetManager>.Instance.Dispose();
            if (BaseManager<ManifestManager>.Instance != null)
                BaseManager<ManifestManager>.Instance.Dispose();
            if (BaseManager<DataManager>.Instance != null)
                BaseManager<DataManager>.Instance.Dispose();

            // The Updater goes after the managers because tasks are run through it.
            Updater updater = gameObject.GetComponent<Updater>();
            if (updater != null)
                updater.Uninitialize();

            Status = AppStatus.Uninitialized;
        }
    }
}
