/*
 * Boots the game client in two stages. First it loads an additive app-load scene, then initializes
 * the manager components and loads global data. It then builds an ordered task list that the app
 * load screen runs while moving to the intro scene. ShouldPlayQuickplay picks the list: a player
 * on the first board gets the match-3 scene and board data, and anyone else gets the bundles and
 * scene of their current zone. When the intro scene raises its play action, an interstitial scene
 * is loaded and its load screen runs a second, shorter list for the same path; Dispose saves
 * player data and shuts down networking.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Quavinix
{
    public class HugoApp : QuavinixApp
    {
        /// <summary>
        /// Found by type only after AppLoadScene has loaded; it is null before that and is reset to
        /// null at the start of each load.
        /// </summary>
        public AppLoadScreen LoadingScreen { get; private set; }
        /// <summary>
        /// Funnel analytics reads this flag: with false, firing an event when no player model
        /// exists logs an error instead of passing silently.
        /// </summary>
        public override bool IsUtilityApplication { get{return false;} }

        public GameObject DebugMenuCanvas = null;

        /// <summary>
        /// Static so other code can reach it without this instance; it is set by
        /// LoadDailyBonusRewards inside the Init Global Data task and stays null until that task
        /// runs.
        /// </summary>
        public static DailyBonusRewardCache dailyBonusRewardCache = null;

        /// <summary>
        /// Nothing else happens in this stage: the rest of startup waits for the app-load scene
        /// task to raise FinishedEvent.
        /// </summary>
        protected override void CustomStartLoading()
        {
            LoadingScreen = null;

            LoadSceneTask task = new LoadSceneTask(
                "App Load Scene Task", 
                sceneName: "AppLoadScene", 
                bundleId: "apploadscene", 
                mode: LoadSceneMode.Additive);
            // Subscribing before Start means the handler is in place however soon the task
            // finishes.
            task.FinishedEvent += OnAppSceneLoadedComplete;
            task.Start();
        }

        /// <summary>
        /// InitializeManagers must run before InitializeGlobalData, which reads the player model
        /// and the push provider those managers create. The tasks are added to the list in the
        /// order they appear below, and GetReadyToPlay is the last task added on both paths.
        /// </summary>
        private void OnAppSceneLoadedComplete(ITask task)
        {
            // Initialize managers in the scene
            InitializeManagers(false);

            // Setup the loading screen
            LoadingScreen = FindObjectOfType<AppLoadScreen>();

            // Load bundles needed at the start
            InitializeGlobalData();

            // Handle the loading tasks here
            List<ITask> loadingTasks = new List<ITask>();

            // Each ActionTask body in this file does its work synchronously and then reports
            // success through ExecutionComplete with an empty message.
            ActionTask initGlobalData = new ActionTask("Init Global Data", 
                (ActionTask obj) => { 
                    LoadDailyBonusRewards();
                    LoadWatchToEarnData();
                    obj.ExecutionComplete(true, string.Empty); 
                }, 
                true,
                progressWeight: 1.0f);
            loadingTasks.Add(initGlobalData);

            LoadBundlesTask startSessionBundles = new LoadBundlesTask("Start Session Bundles", "load_start_session");
            loadingTasks.Add(startSessionBundles);


            // create dialog manager
            ActionTask initDialogManager = new ActionTask("Init Dialog Manager", 
                (ActionTask obj) => { 
                    UIDialogManager.Initialize();
                    // The dialog models come from the common data that InitializeGlobalData loaded
                    // before this list was built.
                    UIDialogManager.LoadBundlePreLoad(GlobalGameDataManager.GlobalCommonData.DialogModels);
                    obj.ExecutionComplete(true, string.Empty); 
                }, 
                true,
                progressWeight: 1.0f);
            loadingTasks.Add(initDialogManager);            

            // Start session
            StartSessionTask sessionTask = new StartSessionTask("SessionTask");
            loadingTasks.Add(sessionTask);

            // This is decided once for this list; OnReadyToPlay asks again later to choose the
            // matching second stage.
            bool playQuickplay = ShouldPlayQuickplay();

            // Setup the things needed for each type of loads
            if (playQuickplay)
            {
                // load match board scene
                Quavinix.AssetManager.LoadBundle("match3scene");
                Quavinix.AssetManager.LoadSceneAsync("match3scene", "Match3", LoadSceneMode.Additive);

                // Read only in quickplay
                LoadBundlesTask matchSceneBundles = new LoadBundlesTask("Match Bundles Load", "Match3Intro");
                loadingTasks.Add(matchSceneBundles);

                // Load the match board data
                CreateBoardTask createBoardTask = new CreateBoardTask("Create Board", "m3bzone01", "QuickPlay");
                loadingTasks.Add(createBoardTask);
            }
            else
            {
                // Meta load scene
                HugoPlayerModel player = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel();
                // The zone key names the bundle group to load and, after the reshaping below, the
                // scene as well.
                string zoneKey = player.GetZoneForPendingOrCurrentTask();

                // The scene name is the zone key without underscores and in lower case, so a key
                // such as "Zone_A" becomes "zonea".
                string sceneName = zoneKey.Replace("_", string.Empty).ToLower();

                // this will load the board bundles up for the current Zone
                LoadBundlesTask metaBundles = new LoadBundlesTask("Meta Bundles Load", zoneKey);
                loadingTasks.Add(metaBundles);

                // Queued after the zone bundles and before the zone scene, with IntroLoadScene
                // given as the source scene key.
                ActionTask metaSetup = new ActionTask("Meta Data Update",
                (ActionTask obj) => { 
                    // Before load, update the current player's original zone
                    GlobalGameDataManager.SetupMetaLoad(zoneKey, sourceSceneKey: "IntroLoadScene"); 

                    obj.ExecutionComplete(true, string.Empty);                    
                }, true);
                loadingTasks.Add(metaSetup);

                // Loads the zone scene additively from the bundle named by the zone key, alongside
                // the scenes already open.
                LoadSceneTask metaSceneTask = new LoadSceneTask("Load Scene", zoneKey, sceneName, LoadSceneMode.Additive);
                loadingTasks.Add(metaSceneTask);

                ActionTask newBoardUpdate = new ActionTask("Meta Data Update",
                (ActionTask obj) => { 
                    GlobalGameDataManager.Instance.UpdateMetaSequenceData(); 
                    obj.ExecutionComplete(true, string.Empty);  

                }, true);
                loadingTasks.Add(newBoardUpdate);

                ActionTask metaLoaded = new ActionTask("Meta Loaded", 
                (ActionTask obj) => { 
                    GlobalGameDataManager.OnMetaSceneLoaded();

                    obj.ExecutionComplete(true, string.Empty); 
                }, true);
                loadingTasks.Add(metaLoaded);
            }

            // Added last on both paths, so the intro scene's play action is hooked only after
            // every other task in the list.
            ActionTask readyToPlay = new ActionTask("Get Ready To Play", 
                (ActionTask obj) => { 
                    GetReadyToPlay();
                    obj.ExecutionComplete(true, string.Empty);                     
                }, 
                true);
            loadingTasks.Add(readyToPlay);

            // Hands the task list to the load screen found in AppLoadScene; this method then
            // returns without waiting for those tasks.
            LoadingScreen.TransitionScene(
                "app_load", 
                "introloadscene", 
                "IntroLoadScene", 
                string.Empty, 
                "AppLoadScene", 
                loadingTasks);

            return;
        }


        /// <summary>
        /// Runs synchronously before any task is queued, so the common data that the tasks read is
        /// already in memory. This includes dialog models and daily bonus wait times.
        /// </summary>
        void InitializeGlobalData()
        {
            // load the global common data here           
            GlobalGameDataManager.LoadCommonGlobalData();
            GlobalGameDataManager.LoadMetaGlobalData();
            GlobalGameDataManager.LoadMatch3GlobalData();

            // We need to load up these board completion data here to figure out what to play when
            GlobalGameDataManager.LoadMetaTasksData();
            GlobalGameDataManager.SetupDebugMenu();

            HugoPlayerDataManager dataManager = BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager;
            HugoPlayerModel playerModel = dataManager.GetPlayerModel();
            // The model is passed by ref, so the migration may replace it; the session-start log
            // and the notification schedule below use the migrated result.
            BaseManager<HugoSaveDataMigrationManager>.Instance.MigratePlayerData(ref playerModel);

            HugoAnalyticsHelper.TryLogSessionStart(playerModel, NetworkManager.InternetConnected.Value);

            // Potentially register tops notifications for when this session ends, but 
            // don't fire until app closes (removed as side-effect of ScheduleLocalNotification)
            PushNotificationScheduler.ScheduleStartupNotifications(
                playerModel,
                localPushNotificationProvider,
                GlobalGameDataManager.GlobalCommonData.PushNotificationsToSchedule);
        }

        /// <summary>
        /// Each manager component is added to this GameObject only when it is missing, so calling
        /// this again reuses the components already attached. The save-migration manager is set up
        /// first, followed by the player data manager and then the rest.
        /// </summary>
        protected override void InitializeManagers(bool isReload)
        {
            if(DebugMenuCanvas)
            {
                // hugo specific, tweak
                DebugMenuCanvas.SetActive(false);
            }
            
            // Setup save handlers first
            if (gameObject.GetComponent<HugoSaveDataMigrationManager>() == null)
            {
                gameObject.AddComponent<HugoSaveDataMigrationManager>();
            }
            HugoSaveDataMigrationManager.Initialize();

            // Initialize Data Manager
            if (gameObject.GetComponent<HugoPlayerDataManager>() == null)
            {
                gameObject.AddComponent<HugoPlayerDataManager>();
            }
            PlayerDataManager.Initialize();

            // Initialize Network Manager
            if (gameObject.GetComponent<NetworkManager>() == null)
                gameObject.AddComponent<HugoNetworkManager>();
            // The presence check above accepts any NetworkManager, while the component it adds is
            // HugoNetworkManager. HugoNetworkManager.LogEvent casts the singleton to that type.
            NetworkManager.Initialize();

            // Setup facebook manager
            if (gameObject.GetComponent<FacebookManager>() == null)
                gameObject.AddComponent<FacebookManager>();
            BaseManager<FacebookManager>.Instance.Initialize();

            if (gameObject.GetComponent<HugoStoreManager>() == null)
            {
                gameObject.AddComponent<HugoStoreManager>();
            }

            IStorePlatformBridge bridge = gameObject.AddComponent<UnityIAPStoreBridge>();
            StoreManager.Initialize(bridge);

            if (gameObject.GetComponent<UIDialogManager>() == null)
                gameObject.AddComponent<UIDialogManager>();

            // Setup local push notifications
            localPushNotificationProvider = PushNotificationFactory.CreateBridge();

            // Setup our specific helpshift manager
            if (gameObject.GetComponent<HugoHelpshiftManager>() == null)
                gameObject.AddComponent<HugoHelpshiftManager>();
            
            // Initialize Helpshift Manager
            HelpshiftManager.Initialize();

            // Setup our specific AppsFlyer manager
            if (gameObject.GetComponent<HugoAppsFlyerManager>() == null)
            {
                gameObject.AddComponent<HugoAppsFlyerManager>();
            }
            
            // Initialize the AppsFlyer manager
            AppsFlyerManager.Initialize();

            // Create the gift manager
            if (gameObject.GetComponent<HugoGiftingManager>() == null)
                gameObject.AddComponent<HugoGiftingManager>();

            // Create the ad manager
            if (gameObject.GetComponent<AdsManager>() == null)
                gameObject.AddComponent<AdsManager>();
            AdsManager.Initialize();
        }

        /// <summary>
        /// Both wait-time bounds come from the common data. The same rewards model feeds the time
        /// checker and the static cache.
        /// </summary>
        void LoadDailyBonusRewards()
        {
            double waitTimeMin = GlobalGameDataManager.GlobalCommonData.DailyBonusMinWaitTimeForReward;
            double waitTimeMax = GlobalGameDataManager.GlobalCommonData.DailyBonusMaxWaitTimeForReward;

            DailyBonusRewardModel rewards = DailyBonusRewardModel.BuildRewardsFromData();
            DailyBonusTimeChecker checker = new DailyBonusTimeChecker(waitTimeMin, waitTimeMax, rewards);
            dailyBonusRewardCache = new DailyBonusRewardCache(checker, rewards);
        }

        void LoadWatchToEarnData()
        {
            BaseManager<AdsManager>.Instance.LoadData();
        }

        /// <summary>
        /// Looks for a loaded scene whose name contains "IntroLoadScene" and falls back to the
        /// active scene if none matches. It then wires up only the first IntroSceneHandler found
        /// under that scene's root objects: OnPlayAction will call OnReadyToPlay, and
        /// OnLoadComplete is called on it. If no handler is found, nothing is hooked.
        /// </summary>
        protected void GetReadyToPlay()
        {
            Scene introScene = SceneManager.GetActiveScene();
            for (int sceneIndex = 0; sceneIndex < SceneManager.sceneCount; sceneIndex++)
            {
                Scene currentScene = SceneManager.GetSceneAt(sceneIndex);
                if (currentScene.name.Contains("IntroLoadScene"))
                {
                    introScene = currentScene;
                    break;
                }
            }

            foreach(GameObject rootObject in introScene.GetRootGameObjects())
            {            
                IntroSceneHandler introSceneHandler = rootObject.GetComponentInChildren<IntroSceneHandler>();
                if(introSceneHandler != null)
                {
                    introSceneHandler.OnPlayAction += OnReadyToPlay;
                    introSceneHandler.OnLoadComplete();
                    break;
                }
            }
        }

        /// <summary>
        /// Repeats GetReadyToPlay's scene search so it can detach the handler; after that, a
        /// repeated play action no longer reaches this method. It then loads InterstitialLoadScene
        /// additively and continues with PlayMatchBoardClicked or PlayMetaClicked once that load
        /// finishes. The client-version update and the base handler run right away, without waiting
        /// for the load.
        /// </summary>
        protected override void OnReadyToPlay()
        {
            Scene introScene = SceneManager.GetActiveScene();
            for (int sceneIndex = 0; sceneIndex < SceneManager.sceneCount; sceneIndex++)
            {
                Scene currentScene = SceneManager.GetSceneAt(sceneIndex);
                if (currentScene.name.Contains("IntroLoadScene"))
                {
                    introScene = currentScene;
                    break;
                }
            }

            foreach(GameObject rootObject in introScene.GetRootGameObjects())
            {            
                IntroSceneHandler introSceneHandler = rootObject.GetComponentInChildren<IntroSceneHandler>();
                if(introSceneHandler != null)
                {
                    introSceneHandler.OnPlayAction -= OnReadyToPlay;
                    break;
                }
            }

            LoadSceneTask task = new LoadSceneTask(
                        "Interstitial Load Scene", 
                        "InterstitialLoadScene", 
                        "interstitialloadscene", 
                        LoadSceneMode.Additive);

            bool playQuickplay = ShouldPlayQuickplay();

            if(playQuickplay)
            {
                task.FinishedEvent += PlayMatchBoardClicked;
            }
            else
            {
                task.FinishedEvent += PlayMetaClicked;
            }

            task.Start();

            BaseManager<PlayerDataManager>.Instance.UpdateClientVersion();
            base.OnReadyToPlay();
        }

        /// <summary>
        /// Second stage for quickplay: it unloads the Match3Intro bundles and then queues
        /// OnBoardLoaded followed by OnStartBoard for the interstitial load screen, with
        /// IntroLoadScene passed along.
        /// </summary>
        void PlayMatchBoardClicked(ITask task)
        {
            InterstitialLoadScreen loadScreen = GetLoadScreen(task, PlayMatchBoardClicked);
            
            // Releases the match3scene bundle that OnAppSceneLoadedComplete loaded on the
            // quickplay path.
            AssetManager.UnloadBundle("match3scene");

            List<ITask> loadingTasks = new List<ITask>();

            UnloadBundlesTask matchSceneBundles = new UnloadBundlesTask("Unload Bundles", "Match3Intro");
            loadingTasks.Add(matchSceneBundles);

            // write here to update the all the variables needed match things to be started
            ActionTask metaSequenceDataUpdate = new ActionTask("Meta Data Update",
            (ActionTask obj) => { 
                GlobalGameDataManager.OnBoardLoaded();

                obj.ExecutionComplete(true, string.Empty);                    
            }, true);
            loadingTasks.Add(metaSequenceDataUpdate);
                      
            ActionTask checkResumeBoard = new ActionTask("Meta Data Update",
            (ActionTask obj) => { 
                GlobalGameDataManager.OnStartBoard();

                obj.ExecutionComplete(true, string.Empty);                    
            }, true);
            loadingTasks.Add(checkResumeBoard);            

            loadScreen.TransitionScene(
                    string.Empty, 
                    string.Empty, 
                    string.Empty, 
                    string.Empty,
                    "IntroLoadScene", 
                    loadingTasks);

            // Asks Unity to free assets that are no longer referenced; this is issued right after
            // the transition starts, not after it completes.
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Second stage for the meta path: a single task calls OnPlayMetaScene, and the task list
        /// goes to the interstitial load screen with IntroLoadScene passed along.
        /// </summary>
        void PlayMetaClicked(ITask task)
        {
            InterstitialLoadScreen loadScreen = GetLoadScreen(task, PlayMetaClicked);

            AssetManager.UnloadBundle("match3scene");

            List<ITask> loadingTasks = new List<ITask>();

            ActionTask checkPlayBoard = new ActionTask("Meta Start",
            (ActionTask obj) => { 
                GlobalGameDataManager.OnPlayMetaScene();

                obj.ExecutionComplete(true, string.Empty);                    
            }, true);
            loadingTasks.Add(checkPlayBoard);

            loadScreen.TransitionScene(
                    string.Empty, 
                    string.Empty, 
                    string.Empty, 
                    string.Empty,
                    "IntroLoadScene", 
                    loadingTasks);
            
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Shared by both second-stage handlers. It detaches the given handler so it runs once for
        /// this task, then searches for a scene whose name contains the task's SceneName, falling
        /// back to the active scene. It returns the first InterstitialLoadScreen under that scene's
        /// root objects, or null if there is none.
        /// </summary>
        InterstitialLoadScreen GetLoadScreen(ITask task, System.Action<ITask> action)
        {
            LoadSceneTask sceneTask = task as LoadSceneTask;
            sceneTask.FinishedEvent -= action;

            Scene interScene = SceneManager.GetActiveScene();
            for (int sceneIndex = 0; sceneIndex < SceneManager.sceneCount; sceneIndex++)
            {
                Scene currentScene = SceneManager.GetSceneAt(sceneIndex);
                if (currentScene.name.Contains(sceneTask.SceneName))
                {
                    interScene = currentScene;
                    break;
                }
            }

            InterstitialLoadScreen loadScreen = null;

            foreach (GameObject rootObject in interScene.GetRootGameObjects())
            {
                loadScreen = rootObject.GetComponentInChildren<InterstitialLoadScreen>();
                if (loadScreen != null)
                {
                    break;
                }
            }
            
            return loadScreen;
        }

        /// <summary>
        /// Preloads the dialog bundles from the common data again whenever the app runs.
        /// </summary>
        protected override void CustomRun()
        {
            UIDialogManager.LoadBundlePreLoad(GlobalGameDataManager.GlobalCommonData.DialogModels);
        }

        protected void OnComplete()
        {
            Log.Show(Log.HUGO_APP_CHANNEL, ">>>>>>>>>>>>>>>>>>>> LOADED");
        }

        protected override void CustomPrepForReload() { }

        /// <summary>
        /// Player data is saved before the network manager is disposed and before the base class
        /// cleanup runs.
        /// </summary>
        protected override void Dispose()
        {
            if (BaseManager<PlayerDataManager>.Instance != null)
                BaseManager<PlayerDataManager>.Instance.SaveData(false);

            // This uses Unity's object truth test, which is false for a destroyed component as
            // well as for a null reference.
            if (BaseManager<NetworkManager>.Instance)
                BaseManager<NetworkManager>.Instance.Dispose();

            base.Dispose();
        }


        /// <summary>
        /// Quickplay is chosen only when the player has pending unlock-task UI entries and either
        /// has no active board or has an active board that is uncompleted and at index 0 of the
        /// match-3 board data. For example, one pending entry with an empty board GUID gives true,
        /// while one pending entry with an uncompleted board at index 2 gives false. With no
        /// pending entries the result is false whatever the board state.
        /// </summary>
        bool ShouldPlayQuickplay()
        {
            HugoPlayerModel player = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel();
            // Means the intial state, we just want to play first board first
            int boardIndex = GlobalGameDataManager.M3GlobalData.FindBoardIndex(player.CurrentActiveBoardGUID);

            if(player.PendingUnlockTaskUI.Count > 0)
            {
                if( string.IsNullOrEmpty(player.CurrentActiveBoardGUID) ||
                   (!string.IsNullOrEmpty(player.CurrentActiveBoardGUID) && !player.HasCompletedBoard(player.CurrentActiveBoardGUID) && boardIndex == 0))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
