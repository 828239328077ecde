/*
 * Keeps the game's global config and models in static properties, loaded from asset bundles by the
 * Load methods. It also drives every move between meta zones, the match-3 board and a blank scene.
 * Each move stores pending state in instance fields and additively loads an interstitial scene.
 * Its finish handler finds the InterstitialLoadScreen and gives it an ordered task list. Those
 * tasks call back into OnBoardLoaded and OnStartBoard, or UpdateMetaSequenceData,
 * OnMetaSceneLoaded and OnPlayMetaScene, which use the pending state and clear it. Match-3 results
 * arrive through Match3Player events, update the player model and reload the last meta zone. FTUE
 * dialogs are shown only when the player's progress and prerequisites allow it.
 */
using Quavinix;
using Quavinix.DecoratorMetaGame;
using Quavinix.MatchThreeGame;
using static Quavinix.MatchThreeGame.Match3;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using UnityEngine.SceneManagement;

/// <summary>
/// A singleton through BaseManager. The static entry points all reach per-transition state through
/// Instance, so they need the manager to exist.
/// </summary>
public class GlobalGameDataManager : BaseManager<GlobalGameDataManager>
{
    #region properties

    public static DecoratorMetaConfig MetaConfigData { get; private set; }
    public static DecoratorMetaGlobalModel MetaGlobalData { get; private set; }
    public static DecoratorMetaSceneTasksModel MetaTasksModel { get; private set; }
    public static DecoratorMetaSceneQuestsModel MetaQuestsModel { get; private set; }
    public static Dictionary<string, SceneModel> MetaZoneModels { get; private set; }
    public static Match3GlobalModel M3GlobalData { get; private set; }
    public static Dictionary<string, BoardModel> M3BoardModels { get; private set; }
    public static CommonDataModel GlobalCommonData { get; private set; }

    #endregion

    #region Loading Utilities

    /// <summary>
    /// GlobalCommonData is read by all the FTUE methods below, so this must run before any of them.
    /// </summary>
    public static void LoadCommonGlobalData()
    {
        AssetManager.LoadBundle("commondata");
        AssetManager.LoadBundle("commondialogs");
        GlobalCommonData = AssetManager.LoadJson<CommonDataModel>("commondata", "CommonGlobalData");
    }

    /// <summary>
    /// Starts as an empty model so readers get an object even when the commondata bundle has no
    /// CampaignData asset. In that case LoadCampaignData leaves this value unchanged.
    /// </summary>
    public static CampaignContainerModel CampaignData = new CampaignContainerModel();
    public static void LoadCampaignData()
    {
        AssetManager.LoadBundle("commondata");
        if (AssetManager.DoesBundleContainAsset("commondata", "CampaignData"))
        {
            CampaignData = AssetManager.LoadJson<CampaignContainerModel>("commondata", "CampaignData");
        }
    }

    /// <summary>
    /// MetaGlobalData must be loaded before SetupMetaLoad or LoadMeta, which read its DialogModels.
    /// </summary>
    public static void LoadMetaGlobalData()
    {
        AssetManager.LoadBundle("metaglobal");
        MetaGlobalData = AssetManager.LoadJson<DecoratorMetaGlobalModel>("metaglobal", "DecorateMetaGameGlobal");
    }

    /// <summary>
    /// M3GlobalData is used to find the next board after a first win and a player's board index for
    /// FTUE level checks.
    /// </summary>
    public static void LoadMatch3GlobalData()
    {
        AssetManager.LoadBundle("m3global");
        M3GlobalData = AssetManager.LoadJson<Match3GlobalModel>("m3global", "M3Global");
    }

    /// <summary>
    /// Tasks and quests come from the same metaglobal bundle, so one bundle load serves both
    /// assets.
    /// </summary>
    public static void LoadMetaTasksData()
    {
        AssetManager.LoadBundle("metaglobal");
        MetaTasksModel = AssetManager.LoadJson<DecoratorMetaSceneTasksModel>("metaglobal", "DecorateMetaTasksData");
        MetaQuestsModel = AssetManager.LoadJson<DecoratorMetaSceneQuestsModel>("metaglobal", "DecorateMetaQuestsData");
    }

    /// <summary>
    /// Needs Instance and its Debug field to be set before it is called.
    /// </summary>
    public static void SetupDebugMenu()
    {
        Instance.Debug.Initialize();
    }

    public DebugMenu Debug;

    #endregion
    protected override void CustomDispose()
    {

    }

    #region Board Loading

    /// <summary>
    /// Pending board state is written by LoadBoard, RestartBoard or SetPendingBoard and read by the
    /// queued task callbacks. OnStartBoard clears the board and powerups and resets the completion
    /// flag to false and the stars to 0. The meta scene model is built by UpdateMetaSequenceData
    /// and cleared by OnPlayMetaScene.
    /// </summary>
    private BoardModel _pendingBoardModel = null;
    private SceneModel _pendingMetaSceneModel = null;
    private List<Quavinix.MatchThreeGame.Match3.Color> _pendingPreGamePowerups = null;
    private bool _pendingBoardCompleted;
    private int _pendingBoardStars;

    /// <summary>
    /// All four pending fields are overwritten even when board is null. A null board starts no load
    /// and fires no analytics. The 01200 timestamp is only registered here; nothing in this class
    /// finalizes it.
    /// </summary>
    public static void LoadBoard(BoardModel board, List<Quavinix.MatchThreeGame.Match3.Color> preGamePowerups, bool previouslyCompleted, int previousStars)
    {
        Instance._pendingBoardModel = board;
        Instance._pendingPreGamePowerups = preGamePowerups;
        Instance._pendingBoardCompleted = previouslyCompleted;
        Instance._pendingBoardStars = previousStars;
        if (Instance._pendingBoardModel != null)
        {
            FunnelAnalyticsManager.FireFunnelEvent("01100_match_load_start");
            FunnelAnalyticsManager.RegisterStartTimestampForTimedFunnelEvent("01200_match_load_finish");
            // Loaded additively, so the current scene stays up while the interstitial loading
            // screen appears.
            LoadSceneTask loadInterstitialSceneTask = new LoadSceneTask("Interstitial Load Scene", "InterstitialLoadScene", "interstitialloadscene", LoadSceneMode.Additive);
            loadInterstitialSceneTask.FinishedEvent += Instance.OnInterstitialMatchSceneLoaded;
            loadInterstitialSceneTask.Start();
        }
    }

    /// <summary>
    /// Only the powerups and board model are replaced; the previous completion flag and star count
    /// are left as they are. The restart runs through RestartMatch3Task, not through OnStartBoard,
    /// so the Match3Player events are not subscribed again on this path.
    /// </summary>
    public static void RestartBoard(List<Quavinix.MatchThreeGame.Match3.Color> powerups, BoardModel boardModel)
    {
		LoadSceneTask loadInterstitialSceneTask = new LoadSceneTask("Interstitial Load Scene", "InterstitialLoadScene", "interstitialloadscene", LoadSceneMode.Additive);
        loadInterstitialSceneTask.FinishedEvent += Instance.OnInterstitialRestartSceneLoaded;
        loadInterstitialSceneTask.Start();
        
        Instance._pendingPreGamePowerups = powerups;
        Instance._pendingBoardModel = boardModel;
    }

    /// <summary>
    /// Stores the board without starting any load, and does nothing if the manager does not exist
    /// yet.
    /// </summary>
    public static void SetPendingBoard( BoardModel board)
    {
        if (Instance != null)
        {
            Instance._pendingBoardModel = board;
        }
    }

    /// <summary>
    /// Looks for the interstitial scene the same way as the other handlers, then restarts in place
    /// without changing scenes. The level start is logged first, while the pending board and
    /// powerups still hold the restart values.
    /// </summary>
    private void OnInterstitialRestartSceneLoaded(ITask task)
    {
        LoadSceneTask loadSceneTask = task as LoadSceneTask;
        // Falls back to the active scene when no loaded scene's name contains the task's
        // SceneName. The first scene that matches wins.
        Scene interstitialScene = SceneManager.GetActiveScene();
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            Scene checkScene = SceneManager.GetSceneAt(i);
            if (checkScene.name.Contains(loadSceneTask.SceneName))
            {
                interstitialScene = checkScene;
                break;
            }
        }

        InterstitialLoadScreen loadScreen = null;
        // Takes the first InterstitialLoadScreen found under any root object, checking the roots
        // in order.
        GameObject[] rootObjects = interstitialScene.GetRootGameObjects();
        foreach (var rootObject in rootObjects)
        {
            loadScreen = rootObject.GetComponentInChildren<InterstitialLoadScreen>();
            if (loadScreen != null)
            {
                break;
            }
        }

        List<ITask> tasks = new List<ITask>();
        // Each ActionTask lambda calls ExecutionComplete(true, ...) itself so the load screen can
        // move on to the next task.
        ActionTask loggingLevelStartTask = new ActionTask("Log Level Start Event", obj => { LogLevelStart(); obj.ExecutionComplete(true, string.Empty); }, true);
        tasks.Add(loggingLevelStartTask);
        RestartMatch3Task restartTask = new RestartMatch3Task("Restart Match 3", _pendingPreGamePowerups);
        tasks.Add(restartTask);

        loadScreen.TransitionInPlace(tasks);
    }

    private void OnInterstitialMatchSceneLoaded(ITask task)
    {
        LoadSceneTask loadSceneTask = task as LoadSceneTask;
        // Detaches itself, so this handler runs once per LoadSceneTask that LoadBoard starts.
        loadSceneTask.FinishedEvent -= Instance.OnInterstitialMatchSceneLoaded;

        Scene interstitialScene = SceneManager.GetActiveScene();
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            Scene checkScene = SceneManager.GetSceneAt(i);
            if (checkScene.name.Contains(loadSceneTask.SceneName))
            {
                interstitialScene = checkScene;
                break;
            }
        }

        InterstitialLoadScreen loadScreen = null;
        GameObject[] rootObjects = interstitialScene.GetRootGameObjects();
        foreach (var rootObject in rootObjects)
        {
            loadScreen = rootObject.GetComponentInChildren<InterstitialLoadScreen>();
            if (loadScreen != null)
            {
                break;
            }
        }

        // The order matters. The meta player is removed before the board is built. OnBoardLoaded
        // must run before OnStartBoard, because OnStartBoard nulls _pendingBoardModel and
        // OnBoardLoaded would then skip charging a life. CreateBoardTask receives the board
        // reference when the list is built.
        List<ITask> tasks = new List<ITask>();
        ActionTask deleteMetaPlayer = new ActionTask("Delete Meta Player", obj => { DeleteMetaPlayer(); obj.ExecutionComplete(true, string.Empty); }, true);
        tasks.Add(deleteMetaPlayer);
        CreateBoardTask createBoardTask = new CreateBoardTask("Create Board", _pendingBoardModel);
        tasks.Add(createBoardTask);
        ActionTask boardLoadedTask = new ActionTask("Match3 Loaded", obj => { OnBoardLoaded(); obj.ExecutionComplete(true, string.Empty); }, true);
        tasks.Add(boardLoadedTask);
        ActionTask startMatch3Task = new ActionTask("Start Match3 Game", obj => { OnStartBoard(); obj.ExecutionComplete(true, string.Empty); }, true);
        tasks.Add(startMatch3Task);
        // The last meta zone is passed as the source, so the loading screen has the zone to leave.
        // OnMatch3Complete later reloads that same zone.
        HugoPlayerDataManager playerDataManager = PlayerDataManager.Instance as HugoPlayerDataManager;
        string metaSceneKey = playerDataManager.GetPlayerModel().LastLoadedZone;

        loadScreen.TransitionScene(metaSceneKey, "match3scene", "Match3", string.Empty, metaSceneKey, tasks);
    }

    #region InGame Scene Loading

    /// <summary>
    /// Stops any running sequence action before destroying the meta player. Each step checks
    /// Instance on its own, so calling this with no meta player does nothing.
    /// </summary>
    private void DeleteMetaPlayer()
    {
        if (DecoratorMetaPlayer.Instance != null)
        {
            DecoratorMetaPlayer.Instance.SequenceHandler.StopCurrentAction();
        }

        if (DecoratorMetaPlayer.Instance != null)
        {
            DecoratorMetaPlayer.DestroyPlayer();
        }
    }

    /// <summary>
    /// Destroys the whole root hierarchy holding the match player, then lets Match3Player clean up
    /// its singleton.
    /// </summary>
    private void DeleteMatchPlayer()
    {
        if (Match3Player.Instance != null)
        {
            if (Match3Player.Instance.gameObject != null)
            {
                GameObject.Destroy(Match3Player.Instance.gameObject.transform.root.gameObject);
            }
            Match3Player.DestroyPlayer();
        }
    }
    /// <summary>
    /// Resources.UnloadUnusedAssets runs asynchronously; its AsyncOperation is not kept, so callers
    /// cannot wait on it.
    /// </summary>
    public static void UnloadUnusedAssets()
    {
        Resources.UnloadUnusedAssets();
    }
    #endregion

    #region Scene Loading

    /// <summary>
    /// _pendingMetaScene must look like prefix_number, because several methods split it on '_' and
    /// read token 1. _sourceScene is passed unchanged to TransitionScene.
    /// </summary>
    private string _pendingMetaScene = string.Empty;
    private string _sourceScene = string.Empty;

    /// <summary>
    /// Builds the full zone change: clear both players, swap bundles, load the zone, then build,
    /// create and start the meta player.
    /// </summary>
    private void OnInterstitialMetaSceneLoaded(ITask task)
    {
        LoadSceneTask loadSceneTask = task as LoadSceneTask;
        loadSceneTask.FinishedEvent -= Instance.OnInterstitialMetaSceneLoaded;

        Scene interstitialScene = SceneManager.GetActiveScene();
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            Scene checkScene = SceneManager.GetSceneAt(i);
            if (checkScene.name.Contains(loadSceneTask.SceneName))
            {
                interstitialScene = checkScene;
                break;
            }
        }

        InterstitialLoadScreen loadScreen = null;
        GameObject[] rootObjects = interstitialScene.GetRootGameObjects();
        foreach (var rootObject in rootObjects)
        {
            loadScreen = rootObject.GetComponentInChildren<InterstitialLoadScreen>();
            if (loadScreen != null)
            {
                break;
            }
        }

        List<ITask> tasks = new List<ITask>();

        string sceneKey = _pendingMetaScene;
        // Example: key Area_3 gives bundle key area3 and previous key Area_2; for Area_1 the
        // previous key is Area_0. A key without '_' throws an index error, and a non-numeric
        // second token throws a format error.
        string sceneBundleKey = _pendingMetaScene.Replace("_", string.Empty).ToLower();
        string[] keyTokens = sceneKey.Split('_');
        // The previous key keeps the underscore and the original case, as in Area_2, unlike
        // sceneBundleKey.
        string previousSceneBundleKey = string.Format("{0}_{1}", keyTokens[0], (Convert.ToInt32(keyTokens[1]) - 1));

        // Each step depends on the one before it. UpdateMetaSequenceData builds
        // _pendingMetaSceneModel, which OnMetaSceneLoaded needs to create DecoratorMetaPlayer.
        // OnPlayMetaScene then needs that player to exist, and it clears the pending state last.
        ActionTask deleteMatchPlayer = new ActionTask("Delete Match Player", obj => { DeleteMatchPlayer(); obj.ExecutionComplete(true, string.Empty); }, true);
        tasks.Add(deleteMatchPlayer);
        ActionTask deleteMetaPlayer = new ActionTask("Delete Meta Player", obj => { DeleteMetaPlayer(); obj.ExecutionComplete(true, string.Empty); }, true);
        tasks.Add(deleteMetaPlayer);
        UnloadBundlesTask unloadTask = new UnloadBundlesTask("Unload Meta Bundles Load", previousSceneBundleKey);
        tasks.Add(unloadTask);
        LoadBundlesTask loadBundlesTask = new LoadBundlesTask("Meta Bundles Load", sceneKey);
        tasks.Add(loadBundlesTask);
        LoadMetaZoneTask loadTask = new LoadMetaZoneTask("Meta Zone", sceneKey);
        tasks.Add(loadTask);
        ActionTask updateSequenceTask = new ActionTask("Meta Scene Loaded", obj => { UpdateMetaSequenceData(); obj.ExecutionComplete(true, string.Empty); }, true);
        tasks.Add(updateSequenceTask);
        ActionTask sceneLoadedTask = new ActionTask("Meta Scene Loaded", obj => { OnMetaSceneLoaded(); obj.ExecutionComplete(true, string.Empty); }, true);
        tasks.Add(sceneLoadedTask);
        ActionTask playMetaSceneTask = new ActionTask("Play Meta Scene", obj => { OnPlayMetaScene(); obj.ExecutionComplete(true, string.Empty); }, true);
        tasks.Add(playMetaSceneTask);

        loadScreen.TransitionScene(sceneKey, sceneBundleKey, sceneKey, string.Empty, _sourceScene, tasks);
    }

    /// <summary>
    /// Records the target and source keys and starts the 00500 timer, which OnMetaSceneLoaded
    /// finalizes. It needs MetaGlobalData to be loaded.
    /// </summary>
    public static void SetupMetaLoad(string sceneKey, string sourceSceneKey)
    {
        UIDialogManager.UnloadBundlePreLoad(MetaGlobalData.DialogModels);

        FunnelAnalyticsManager.FireFunnelEvent("00400_load_meta_start");
        FunnelAnalyticsManager.RegisterStartTimestampForTimedFunnelEvent("00500_load_meta_finish");
        Instance._pendingMetaScene = sceneKey;
        Instance._sourceScene = sourceSceneKey;
    }

    /// <summary>
    /// With no callback, the full interstitial flow runs. With a callback, the sequence data is
    /// built at once and the zone scene is loaded additively, with the callback run on completion.
    /// That path does not delete players, swap bundles, create the meta player or start it itself.
    /// The pending key and model stay set until OnPlayMetaScene runs.
    /// </summary>
    public static void LoadMeta(string sceneKey, string sourceSceneKey, Action completionCallback = null)
    {
        SetupMetaLoad(sceneKey, sourceSceneKey);
        if (completionCallback == null)
        {
            LoadSceneTask loadInterstitialSceneTask = new LoadSceneTask("Interstitial Load Scene", "InterstitialLoadScene", "interstitialloadscene", LoadSceneMode.Additive);
            loadInterstitialSceneTask.FinishedEvent += Instance.OnInterstitialMetaSceneLoaded;
            loadInterstitialSceneTask.Start();
        }
        else
        {
            string sceneBundleKey = sceneKey.Replace("_", string.Empty).ToLower();
            Instance.UpdateMetaSequenceData();
            AssetManager.LoadSceneAsync(sceneBundleKey, sceneKey, LoadSceneMode.Additive, completionCallback);
        }
    }

    /// <summary>
    /// Example: pending key Area_3 reads the SceneModel named Area_3 from bundle metascene3. That
    /// bundle must already be loaded, and the key must contain '_'.
    /// </summary>
    public void UpdateMetaSequenceData()
    {
        string metaSceneModelKey = _pendingMetaScene;
        string[] keyTokens = metaSceneModelKey.Split('_');
        string sceneIndexString = keyTokens[1];
        string bundleKey = string.Format("metascene{0}", sceneIndexString);
        Instance._pendingMetaSceneModel = AssetManager.LoadJson<SceneModel>(bundleKey, metaSceneModelKey);

        // Non-empty key lists replace the model's current sequences with the ones loaded by key,
        // skipping keys that load as null. An empty key list leaves whatever sequences the JSON
        // held.
        if (Instance._pendingMetaSceneModel.SequenceKeys.Count > 0)
        {
            Instance._pendingMetaSceneModel.Sequences.Clear();

            foreach (var sequenceKey in Instance._pendingMetaSceneModel.SequenceKeys)
            {
                DecoratorMetaSceneSequenceActionModel sequence = AssetManager.LoadJson<DecoratorMetaSceneSequenceActionModel>(bundleKey, sequenceKey);
                if (sequence != null)
                {
                    Instance._pendingMetaSceneModel.Sequences.Add(sequence);
                }
            }
        }

        // Conversations follow the same rule: replace when keys exist and skip entries that load
        // as null.
        if (Instance._pendingMetaSceneModel.ConversationKeys.Count > 0)
        {
            Instance._pendingMetaSceneModel.Conversations.Clear();
            foreach (var conversationKey in Instance._pendingMetaSceneModel.ConversationKeys)
            {
                ConversationModel conversation = AssetManager.LoadJson<ConversationModel>(bundleKey, conversationKey);
                if (conversation != null)
                {
                    Instance._pendingMetaSceneModel.Conversations.Add(conversation);
                }
            }
        }
    }

    /// <summary>
    /// Always finalizes the 00500 timer. The player is created only when a pending model exists.
    /// The meta scene is the first loaded scene whose name contains the model Key, or the active
    /// scene if none does.
    /// </summary>
    public static void OnMetaSceneLoaded()
    {
        FunnelAnalyticsManager.FinalizeTimedFunnelEvent("00500_load_meta_finish");
        if (Instance._pendingMetaSceneModel != null)
        {
            Scene metaScene = SceneManager.GetActiveScene();
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                Scene checkScene = SceneManager.GetSceneAt(i);
                if (checkScene.name.Contains(Instance._pendingMetaSceneModel.Key))
                {
                    metaScene = checkScene;
                    break;
                }
            }

            GameObject[] rootObjects = metaScene.GetRootGameObjects();
            // Uses the root object named World_Anchor if there is one, and otherwise the scene's
            // first root object. An empty scene would fail at index 0.
            Transform anchor = rootObjects[0].transform;
            foreach (var rootObject in rootObjects)
            {
                if (rootObject.name == "World_Anchor")
                {
                    anchor = rootObject.transform;
                    break;
                }
            }
            DecoratorMetaPlayer.Create(Instance._pendingMetaSceneModel, anchor);
            DecoratorMetaPlayer.Instance.LoadGame((PlayerDataManager.Instance as HugoPlayerDataManager).GetPlayerModel());
        }
    }

    /// <summary>
    /// LastLoadedZone saved here is the zone that later board loads, OnMatch3Complete and
    /// LoadBlankFromMeta read. Clearing the pending key and model last means the next meta load
    /// starts fresh.
    /// </summary>
    public static void OnPlayMetaScene()
    {
        DecoratorMetaPlayer.Instance.StartGame();
        (PlayerDataManager.Instance as HugoPlayerDataManager).SaveLastLoadedZone(Instance._pendingMetaScene);
        (PlayerDataManager.Instance as HugoPlayerDataManager).SaveData(true);
        Instance._pendingMetaSceneModel = null;
        Instance._pendingMetaScene = string.Empty;
    }

    /// <summary>
    /// Before play begins, this subtracts a life and saves and persists a Quit result.
    /// RecordMatch3Results adds a life back and saves the real result only on a win, so a loss or
    /// an exit keeps the life spent.
    /// </summary>
    public static void OnBoardLoaded()
    {
        if (Instance._pendingBoardModel != null)
        {
            HugoPlayerDataManager dataManager = PlayerDataManager.Instance as HugoPlayerDataManager;
            dataManager.SubtractLives(1);
            Match3Player.GameResults cancelResults = new Match3Player.GameResults();
            cancelResults.Result = Match3Player.GameResults.ResultType.Quit;
            dataManager.SaveGameResults(cancelResults);
            dataManager.SaveData(true);
        }
    }

    #endregion

    /// <summary>
    /// Needs _pendingBoardModel to be non-null. The powerups are copied, or an empty list is used
    /// when none are pending, before the pending fields are cleared.
    /// </summary>
    public static void OnStartBoard()
    {
        LogLevelStart();
        List<Quavinix.MatchThreeGame.Match3.Color> preGamePowerups = new List<Quavinix.MatchThreeGame.Match3.Color>();
        if (Instance._pendingPreGamePowerups != null)
        {
            preGamePowerups = new List<Quavinix.MatchThreeGame.Match3.Color>(Instance._pendingPreGamePowerups);
        }

        FunnelAnalyticsManager.FinalizeTimedFunnelEvent("01400_match_data_load_finish");

        // SkipFinale is read before the next lines null the board.
        bool skipFinale = Instance._pendingBoardModel.SkipFinale;

        Instance._pendingBoardModel = null;
        Instance._pendingPreGamePowerups = null;

        // Subscribed on every start and unsubscribed in OnMatch3Complete, which keeps exactly one
        // subscription per played board.
        Match3Player.GameOverEvent += Instance.RecordMatch3Results;
        Match3Player.ExitEvent += Instance.OnMatch3Complete;
        // The completion flag and stars are passed before being reset to false and 0 for the next
        // load.
        Match3Player.StartGame(Instance._pendingBoardCompleted, Instance._pendingBoardStars, preGamePowerups, skipFinale);
        Instance._pendingBoardCompleted = false;
        Instance._pendingBoardStars = 0;
    }

    /// <summary>
    /// Reads the pending board and powerups. OnStartBoard calls it before clearing them, and the
    /// restart task list calls it before RestartMatch3Task.
    /// </summary>
    public static void LogLevelStart()
    {
        List<Quavinix.MatchThreeGame.Match3.Color> preGamePowerups = new List<Quavinix.MatchThreeGame.Match3.Color>();
        if (Instance._pendingPreGamePowerups != null)
        {
            preGamePowerups = new List<Quavinix.MatchThreeGame.Match3.Color>(Instance._pendingPreGamePowerups);
        }

        HugoPlayerModel playerModel = (PlayerDataManager.Instance as HugoPlayerDataManager).GetPlayerModel();
        HugoAnalyticsHelper.LogLevelStart(Instance._pendingBoardModel, playerModel, preGamePowerups);
    }

    /// <summary>
    /// Only a Winner result changes the inventory or progress; every other result just persists
    /// data. A winner gets one life back. Example: a first win with 30 coins from bombs and 20 from
    /// stars gives 50 coins and 1 crystal, and moves CurrentActiveBoardGUID to the next playable
    /// board. Replaying that board gives only the 20 star coins.
    /// </summary>
    public void RecordMatch3Results(Match3Player.GameResults gameResults)
    {
        HugoPlayerDataManager dataManager = PlayerDataManager.Instance as HugoPlayerDataManager;
        HugoPlayerModel playerModel = dataManager.GetPlayerModel();
        if (gameResults.Result == Match3Player.GameResults.ResultType.Winner)
        {
            dataManager.AddLives(1);
            if (gameResults.PreviouslyBeaten == false)
            {
                dataManager.GetPlayerModel().IncreaseAmount(InventoryDataModel.InventoryItemType.Coins, (ulong)(gameResults.CoinsFromBombs + gameResults.CoinsFromStars));
                dataManager.GetPlayerModel().IncreaseAmount(InventoryDataModel.InventoryItemType.Crystals, 1);
                playerModel.CurrentActiveBoardGUID = M3GlobalData.FindNextPlayableBoardGuid(gameResults.BoardGuid);
            }
            else if (gameResults.CoinsFromStars > 0)
            {
                dataManager.GetPlayerModel().IncreaseAmount(InventoryDataModel.InventoryItemType.Coins, (ulong)gameResults.CoinsFromStars);
            }
            // Records the stars and score for every win, first or repeat.
            playerModel.CompleteBoard(gameResults.BoardGuid, gameResults.Stars, gameResults.Score);

            dataManager.SaveGameResults(gameResults);
        }

        dataManager.SaveData(true);
    }

    /// <summary>
    /// Unsubscribes both handlers first, so a later game does not call this one twice. It then
    /// reloads the last meta zone through the interstitial flow, with Match3 as the source.
    /// </summary>
    public void OnMatch3Complete()
    {
        Match3Player.GameOverEvent -= RecordMatch3Results;
        Match3Player.ExitEvent -= OnMatch3Complete;

        HugoPlayerDataManager dataManager = PlayerDataManager.Instance as HugoPlayerDataManager;
        HugoPlayerModel playerModel = dataManager.GetPlayerModel();
        string metaSceneModelKey = playerModel.LastLoadedZone;

        LoadMeta(metaSceneModelKey, "Match3");
    }

    #endregion

	#region FTUE

    /// <summary>
    /// Returns false when a manager or the player model is missing, or when the step is already
    /// done. A key with no FTUE model returns true, so ShowFTUEStepDialog can treat it as a plain
    /// dialog name. It needs GlobalCommonData to be loaded, and M3GlobalData whenever a model is
    /// found.
    /// </summary>
    public static bool CanShowFTUEDialog(string ftueModelKey)
    {
        if (Instance == null || PlayerDataManager.Instance == null)
        {
            return false;
        }
		
        HugoPlayerModel playerModel = (PlayerDataManager.Instance as HugoPlayerDataManager).GetPlayerModel();
        FTUEModel ftueModel = GlobalCommonData.GetFTUEModel(ftueModelKey);
        if (playerModel == null)
        {
            return false;
        }

        if (playerModel.IsFTUEStepCompleted(ftueModelKey))
        {
            // This particular FTUE is done. Forget about showing it.
            return false;
        }

        if (ftueModel != null)
        {
            int playerBoardLevel = M3GlobalData.FindBoardIndex(playerModel.CurrentActiveBoardGUID);
            // An empty board GUID returns true before the level and prerequisite checks run.
            if (string.IsNullOrEmpty(playerModel.CurrentActiveBoardGUID))
            {
                //new player probably, so show the dialog
                return true;
            }
            // Example: a LevelRequirement of 5 blocks a player at board index 3; at index 5 the
            // prerequisites are checked next. A negative requirement always blocks.
            if (playerBoardLevel < ftueModel.LevelRequirement || ftueModel.LevelRequirement < 0)
            {
                //player level requirement not met, so get out.
                return false;
            }
            foreach (string ftuePrereqKey in ftueModel.FTUEPrerequisites)
            {
                if (!playerModel.IsFTUEStepCompleted(ftuePrereqKey))
                {
                    // a prerequisite has not been met
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Returns true whenever a dialog was requested. With an FTUE model the shared FTUEStepDialog
    /// opens; otherwise the dialog named by the key opens.
    /// </summary>
    public static bool ShowFTUEStepDialog(string ftueModelKey)
    {
        if (CanShowFTUEDialog(ftueModelKey))
        {
            FTUEModel ftueModel = GlobalCommonData.GetFTUEModel(ftueModelKey);

            if (ftueModel != null)
            {
                UIDialogManager.ShowDialog<FTUEStepDialog>("FTUEStepDialog", ftueModel);
            }
            else
            {
                UIDialogManager.ShowDialog(ftueModelKey);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Works only when FTUEStepDialog is already showing. The dialog's own result is returned;
    /// otherwise the result is false.
    /// </summary>
    public static bool PlayNextStepFTUEDialog(string ftueModelKey, Action completionCallback = null)
    {
        if (UIDialogManager.IsDialogShowing("FTUEStepDialog"))
        {
            FTUEModel ftueModel = GlobalCommonData.GetFTUEModel(ftueModelKey);
            FTUEStepDialog dialog = UIDialogManager.GetLoadedDialog<FTUEStepDialog>();
            return dialog.PlayNextStep(ftueModel, completionCallback);
        }
        return false;
    }
	
    /// <summary>
    /// Returns true only when the step is newly marked. Unlike CanShowFTUEDialog, no level
    /// requirement is checked, only prerequisites. A key with no model can be marked with no checks
    /// beyond the null and completion guards.
    /// </summary>
    public static bool MarkFTUEComplete(string ftueModelKey)
    {
        if (Instance == null || PlayerDataManager.Instance == null)
        {
            return false;
        }
        HugoPlayerModel playerModel = (PlayerDataManager.Instance as HugoPlayerDataManager).GetPlayerModel();
        FTUEModel ftueModel = GlobalCommonData.GetFTUEModel(ftueModelKey);

        if (playerModel == null)
        {
            return false;
        }

        if (playerModel.IsFTUEStepCompleted(ftueModelKey))
        {
            // This particular FTUE is done. Forget about marking it complete.
            return false;
        }

        if (ftueModel != null)
        {
            foreach (string prereq in ftueModel.FTUEPrerequisites)
            {
                if (!playerModel.IsFTUEStepCompleted(prereq))
                {
                    // a prerequisite has not been met
                    return false;
                }
            }
        }

        playerModel.CompleteFTUEStep(ftueModelKey);
        return true;
    }

	#endregion

    #region Match3 to meta
    public static void LoadBlankFromMeta()
    {
		LoadSceneTask loadInterstitialSceneTask = new LoadSceneTask("Interstitial Load Scene", "InterstitialLoadScene", "interstitialloadscene", LoadSceneMode.Additive);
        loadInterstitialSceneTask.FinishedEvent += Instance.OnLoadBlankFromMeta;
        loadInterstitialSceneTask.Start();
    }

    /// <summary>
    /// Unloads the bundles keyed by the last meta zone, removes the meta player, then moves to
    /// BlankScene with that zone as the source.
    /// </summary>
    private void OnLoadBlankFromMeta(ITask task)
    {
        LoadSceneTask loadSceneTask = task as LoadSceneTask;
        Scene interstitialScene = SceneManager.GetActiveScene();
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            Scene checkScene = SceneManager.GetSceneAt(i);
            if (checkScene.name.Contains(loadSceneTask.SceneName))
            {
                interstitialScene = checkScene;
                break;
            }
        }

        InterstitialLoadScreen loadScreen = null;
        GameObject[] rootObjects = interstitialScene.GetRootGameObjects();
        foreach (var rootObject in rootObjects)
        {
            loadScreen = rootObject.GetComponentInChildren<InterstitialLoadScreen>();
            if (loadScreen != null)
            {
                break;
            }
        }

        List<ITask> tasks = new List<ITask>();
        HugoPlayerDataManager pdm = PlayerDataManager.Instance as HugoPlayerDataManager;
        string bundleToUnload = pdm.GetPlayerModel().LastLoadedZone;
        UnloadBundlesTask unloadTask = new UnloadBundlesTask("Unload Meta", bundleToUnload);
        tasks.Add(unloadTask);

        ActionTask deleteMetaPlayer = new ActionTask("Delete Meta Player", obj => { DeleteMetaPlayer(); obj.ExecutionComplete(true, string.Empty); }, true);
        tasks.Add(deleteMetaPlayer);
        HugoPlayerDataManager playerDataManager = PlayerDataManager.Instance as HugoPlayerDataManager;
        string metaSceneKey = playerDataManager.GetPlayerModel().LastLoadedZone;

        loadScreen.TransitionScene(metaSceneKey, string.Empty, "BlankScene", string.Empty, metaSceneKey, tasks);
    }

    public static void LoadBlankFromMatch()
    {
		LoadSceneTask loadInterstitialSceneTask = new LoadSceneTask("Interstitial Load Scene", "InterstitialLoadScene", "interstitialloadscene", LoadSceneMode.Additive);
        loadInterstitialSceneTask.FinishedEvent += Instance.OnLoadBlankFromMatch;
        loadInterstitialSceneTask.Start();
    }

    /// <summary>
    /// Removes the match player, then moves to BlankScene with Match3 as the source. BlankScene is
    /// passed in the second argument here, where OnLoadBlankFromMeta passes it third.
    /// </summary>
    private void OnLoadBlankFromMatch(ITask task)
    {
        LoadSceneTask loadSceneTask = task as LoadSceneTask;
        Scene interstitialScene = SceneManager.GetActiveScene();
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            Scene checkScene = SceneManager.GetSceneAt(i);
            if (checkScene.name.Contains(loadSceneTask.SceneName))
            {
                interstitialScene = checkScene;
                break;
            }
        }

        InterstitialLoadScreen loadScreen = null;
        GameObject[] rootObjects = interstitialScene.GetRootGameObjects();
        foreach (var rootObject in rootObjects)
        {
            loadScreen = rootObject.GetComponentInChildren<InterstitialLoadScreen>();
            if (loadScreen != null)
            {
                break;
            }
        }

        List<ITask> tasks = new List<ITask>();

        ActionTask deleteMatchPlayer = new ActionTask("Delete Match Player", obj => { DeleteMatchPlayer(); obj.ExecutionComplete(true, string.Empty); }, true);
        tasks.Add(deleteMatchPlayer);

        loadScreen.TransitionScene(string.Empty, "BlankScene", string.Empty, string.Empty, "Match3", tasks);
    }

    #endregion

}
