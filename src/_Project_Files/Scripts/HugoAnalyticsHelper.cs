/*
 * Builds analytics event payloads from the player model and the current game state, and hands each
 * one to HugoNetworkManager.LogEvent. Each logging method creates its own payload type, stamps it
 * through PopulateGenericEventData with the platform string, the UTC time and the player id, then
 * copies counters such as lives, completed boards, tasks and currency balances. Several events
 * share GetLastCompleteZoneTaskSubtask, which derives zone, task and subtask numbers from cached
 * progress strings on the player model. Session starts are throttled by a timestamp stored on that
 * same player model, and purchases are also reported to FacebookManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using Quavinix;
using Quavinix.MatchThreeGame;

using Hashtable = System.Collections.Hashtable;
using Match3Player = Quavinix.MatchThreeGame.Match3Player;
using Match3Color = Quavinix.MatchThreeGame.Match3.Color;

/// <summary>
/// Holds only static methods and keeps no state of its own; the only persistent state it reads or
/// writes lives on the player model passed in or fetched from PlayerDataManager.
/// </summary>
public class HugoAnalyticsHelper
{
    /// <summary>
    /// 30 * 60 = 1800 seconds, the gap TryLogSessionStart requires since the last logged session
    /// start before it sends another.
    /// </summary>
    private const double SECONDS_NEEDED_FOR_NEW_SESSION = 30 * 60;

    #region daily bonus
    /// <summary>
    /// Uses the static PlayerDataManager.PlayerModel rather than taking a player argument, and logs
    /// an error and sends nothing when it is missing or not a HugoPlayerModel.
    /// </summary>
    public static void LogDailyBonus(RewardModel argReward)
    {
        HugoPlayerModel playerModel = PlayerDataManager.PlayerModel as HugoPlayerModel;
        if (playerModel == null)
        {
            Log.Error(Log.ANALYTICS_CHANNEL, "Can't log events with a null player");
            return;
        }
        DailyBonusEventPayload data = new DailyBonusEventPayload();
        PopulateGenericEventData(data, playerModel);
        data.nameMajor = "daily";
        // The minor name carries the check-in streak as text, so a fourth consecutive day is sent
        // as "4".
        data.nameMinor = playerModel.NumConsecutiveDailyBonusCheckIns.ToString();
        data.item = argReward.itemInventoryId;
        data.quantity = argReward.quantity;
        HugoNetworkManager.LogEvent(data);
    }
    #endregion

    #region level game start
    /// <summary>
    /// Sends nothing and logs an error when either the board or the player is null; a null powerup
    /// list is allowed and reports all boosts as unused.
    /// </summary>
    public static void LogLevelStart(BoardModel argBoardModel, HugoPlayerModel argHugoPlayerModel, List<Match3Color> pregamePowerups)
    {
        if (argBoardModel == null || argHugoPlayerModel == null)
        {
            Log.Error(Log.ANALYTICS_CHANNEL, "Level Start - Failed to send! board or user was null!");
            return;
        }

        LevelStartEventPayload data = new LevelStartEventPayload();
        PopulateGenericEventData(data, argHugoPlayerModel);
        string boardGuid = argBoardModel.GUID;

        data.lives = System.Convert.ToInt32(argHugoPlayerModel.TotalAmount(InventoryDataModel.InventoryItemType.Lives));
        data.completedLevels = argHugoPlayerModel.CompletedBoards.Count;
        // Sends the index from FindBoardIndex plus one, so an index of 4 is reported as
        // linearLevel 5; the same shift is used by the level end, redeem and purchase events.
        data.linearLevel = GlobalGameDataManager.M3GlobalData.FindBoardIndex(boardGuid) + 1;
        data.boardGuid = boardGuid.ToString();
        // Replay is decided before the result of this attempt exists, from whether the board is
        // already in the player's completed set.
        data.replay = argHugoPlayerModel.HasCompletedBoard(boardGuid);

        if (pregamePowerups != null)
        {
            data.boostRainbow = pregamePowerups.Contains(Match3Color.RainbowBomb);
            data.boostRadial = pregamePowerups.Contains(Match3Color.RadialBomb);
            // Horizontal and vertical bombs are not told apart; either one marks the linear boost
            // as used.
            data.boostLinear = pregamePowerups.Contains(Match3Color.HorzBomb) || pregamePowerups.Contains(Match3Color.VertBomb);
        }
        else
        {
            data.boostRainbow = false;
            data.boostRadial = false;
            data.boostLinear = false;
        }

        HugoNetworkManager.LogEvent(data);
    }
    #endregion

    #region tasks start/end
    /// <summary>
    /// Has no null check, so the player model must be present.
    /// </summary>
    public static void LogTaskStart(string taskKey, int subtaskIndex, HugoPlayerModel argHugoPlayerModel)
    {
        TaskStartEventPayload data = new TaskStartEventPayload();
        PopulateGenericEventData(data, argHugoPlayerModel);

        int zone, task, subtask;
        // Zone, task and subtask come from the player's cached last completed task, parsed by
        // GetLastCompleteZoneTaskSubtask.
        GetLastCompleteZoneTaskSubtask(argHugoPlayerModel, out zone, out task, out subtask);
        data.zone = zone;
        data.task = task;
        data.subTask = subtask;

        data.lives = System.Convert.ToInt32(argHugoPlayerModel.TotalAmount(InventoryDataModel.InventoryItemType.Lives));
        data.completedLevels = argHugoPlayerModel.CompletedBoards.Count;
        data.completedTasks = argHugoPlayerModel.CompletedTasks.Count;
        // The cast drops any fractional part of the crystal total.
        data.currencyRemaining = (int)argHugoPlayerModel.TotalAmount(InventoryDataModel.InventoryItemType.Crystals);

        HugoNetworkManager.LogEvent(data);
    }

    /// <summary>
    /// Sends the same fields as LogTaskStart under a different payload type, so the two events can
    /// be compared by their counters at the start and end of a task.
    /// </summary>
    public static void LogTaskEnd(string taskKey, int subtaskIndex, HugoPlayerModel argHugoPlayerModel)
    {
        TaskEndEventPayload data = new TaskEndEventPayload();
        PopulateGenericEventData(data, argHugoPlayerModel);

        string[] nameSplit = taskKey.Split(new char[] { '.' });

        int zone, task, subtask;
        GetLastCompleteZoneTaskSubtask(argHugoPlayerModel, out zone, out task, out subtask);
        data.zone = zone;
        data.task = task;
        data.subTask = subtask;

        data.lives = System.Convert.ToInt32(argHugoPlayerModel.TotalAmount(InventoryDataModel.InventoryItemType.Lives));
        data.completedLevels = argHugoPlayerModel.CompletedBoards.Count;
        data.completedTasks = argHugoPlayerModel.CompletedTasks.Count;
        data.currencyRemaining = (int)argHugoPlayerModel.TotalAmount(InventoryDataModel.InventoryItemType.Crystals);

        HugoNetworkManager.LogEvent(data);
    }

    /// <summary>
    /// The open and close dialog events carry identical fields; only the payload type tells them
    /// apart.
    /// </summary>
    public static void LogTaskDialogOpen(HugoPlayerModel argHugoPlayerModel)
    {
        TaskDialogOpenEventPayload data = new TaskDialogOpenEventPayload();
        PopulateGenericEventData(data, argHugoPlayerModel);

        data.activeTasks = argHugoPlayerModel.CurrentTasks.Count;
        data.completedLevels = argHugoPlayerModel.CompletedBoards.Count;
        data.completedTasks = argHugoPlayerModel.CompletedTasks.Count;
        data.currencyRemaining = (int)argHugoPlayerModel.TotalAmount(InventoryDataModel.InventoryItemType.Crystals);

        HugoNetworkManager.LogEvent(data);
    }

    public static void LogTaskDialogClose(HugoPlayerModel argHugoPlayerModel)
    {
        TaskDialogCloseEventPayload data = new TaskDialogCloseEventPayload();
        PopulateGenericEventData(data, argHugoPlayerModel);

        data.activeTasks = argHugoPlayerModel.CurrentTasks.Count;
        data.completedLevels = argHugoPlayerModel.CompletedBoards.Count;
        data.completedTasks = argHugoPlayerModel.CompletedTasks.Count;
        data.currencyRemaining = (int)argHugoPlayerModel.TotalAmount(InventoryDataModel.InventoryItemType.Crystals);

        HugoNetworkManager.LogEvent(data);
    }
    #endregion

    #region install
    /// <summary>
    /// Fetches the player through the HugoPlayerDataManager instance instead of the static
    /// PlayerModel used by the other lookups, and logs an error and returns when it yields null.
    /// </summary>
    public static void LogInstallEvent()
    {
        HugoPlayerModel playerModel = (PlayerDataManager.Instance as HugoPlayerDataManager).GetPlayerModel();
        if (playerModel == null)
        {
            Log.Error(Log.ANALYTICS_CHANNEL, "Install - Failed to send! user was null!");
            return;
        }
        InstallEventPayload data = new InstallEventPayload();
        PopulateGenericEventData(data, playerModel);
        data.platform = GetPlatformStringForAnalytics();
        data.appVersion = Application.version;
        
        data.deviceIp = UnityEngine.Network.player.ipAddress;
        data.deviceId = SystemInfo.deviceUniqueIdentifier;
        data.deviceModel = SystemInfo.deviceModel;
        data.deviceOs = SystemInfo.operatingSystem;
        // The SystemLanguage enum name is lowercased, so English is sent as "english".
        data.language = Application.systemLanguage.ToString().ToLower();

        HugoNetworkManager.LogEvent(data);
    }
    #endregion

    #region session
    /// <summary>
    /// Seconds since 1970-01-01 taken from DateTime.UtcNow; the subtraction ignores DateTimeKind,
    /// so the result is a UTC-based Unix time with a fractional part.
    /// </summary>
    private static double GetUNIXTimestampNow()
    {
        DateTime nowDT = DateTime.UtcNow;
        TimeSpan t = nowDT.Subtract(new DateTime(1970, 1, 1));

        double nowUTS = t.TotalSeconds;
        return nowUTS;
    }

    /// <summary>
    /// Call this whenever a session might begin; it decides on its own whether an event is due, so
    /// repeated calls are harmless.
    /// </summary>
    public static void TryLogSessionStart(HugoPlayerModel argPlayerModel, bool wasAnOfflineSession)
    {
        if (argPlayerModel == null)
        {
            Log.Error(Log.ANALYTICS_CHANNEL, "Session - Failed to send! user was null!");
            return;
        }
       
        bool logNewSession = false;

        // A negative stored timestamp means no session has been logged yet, so the first call
        // always sends.
        if (argPlayerModel.LastSessionLoggedTimestamp < 0)
        {
            logNewSession = true;
        }
        else
        {
            double nowUTS = GetUNIXTimestampNow();
            double diff = nowUTS - argPlayerModel.LastSessionLoggedTimestamp;

            // With a last logged start at 1000 and now at 2500, diff is 1500 and nothing is sent;
            // at 2800 diff reaches 1800 and a new session is logged.
            if (diff >= SECONDS_NEEDED_FOR_NEW_SESSION) logNewSession = true;
        }

        if (logNewSession)
        {
            // The timestamp is updated only when an event is sent, so the 30 minute gap is
            // measured from the last logged start, not from the last call.
            argPlayerModel.LastSessionLoggedTimestamp = GetUNIXTimestampNow();
            LogSessionStart(argPlayerModel, wasAnOfflineSession);
        }
    }

    /// <summary>
    /// Only reached through TryLogSessionStart, which has already checked the player for null and
    /// applied the throttle.
    /// </summary>
    private static void LogSessionStart(HugoPlayerModel argPlayerModel, bool wasAnOfflineSession)
    {
        SessionEventPayload data = new SessionEventPayload();
        PopulateGenericEventData(data, argPlayerModel);

        data.appVersion = Application.version;
        data.zone = argPlayerModel.CurrentZone;
        data.completedLevels = argPlayerModel.CompletedBoards.Count;

        // Free and paid coins are read separately through Amount and PaidAmount, while lives use
        // TotalAmount.
        data.freeCoins = System.Convert.ToInt32(argPlayerModel.Amount(InventoryDataModel.InventoryItemType.Coins));
        data.paidCoins = System.Convert.ToInt32(argPlayerModel.PaidAmount(InventoryDataModel.InventoryItemType.Coins));

        data.lives = System.Convert.ToInt32(argPlayerModel.TotalAmount(InventoryDataModel.InventoryItemType.Lives));

        // Country and timezone are always sent as an empty string and 0.
        data.country = string.Empty;

        data.deviceId = UnityEngine.SystemInfo.deviceUniqueIdentifier;
        data.deviceIp = UnityEngine.Network.player.ipAddress;
        data.deviceModel = UnityEngine.SystemInfo.deviceModel;
        data.deviceOs = UnityEngine.SystemInfo.operatingSystem;

        data.offline = wasAnOfflineSession;

        data.tz = 0;

        HugoNetworkManager.LogEvent(data);
    }
    #endregion

    #region level game end
    /// <summary>
    /// Returns early only when the match state or the player is null; the game results are used
    /// without a check.
    /// </summary>
    public static void LogLevelEnd(Match3State argMatch3State, HugoPlayerModel argPlayerModel, Match3Player.GameResults argGameResult)
    {
        if (argMatch3State == null || argPlayerModel == null)
        {
            Log.Error(Log.ANALYTICS_CHANNEL, "Level End - Failed to send!  Match3State, player, or game results were null!");
            return;
        }
        string boardGuid = argMatch3State.Board.Model.GUID;
        LevelEndEventPayload data = new LevelEndEventPayload();
        PopulateGenericEventData(data, argPlayerModel);

        data.lives = System.Convert.ToInt32(argPlayerModel.TotalAmount(InventoryDataModel.InventoryItemType.Lives));
        // Coins earned are the sum of coins from stars and coins from bombs, widened to ulong.
        data.coins = (ulong)(argGameResult.CoinsFromStars + argGameResult.CoinsFromBombs);

        data.completedLevels = argPlayerModel.CompletedBoards.Count;
        data.replay = argGameResult.PreviouslyBeaten;
        data.aborted = argGameResult.Result == Match3Player.GameResults.ResultType.Quit;
        data.score = argGameResult.Score;
        data.stars = argGameResult.Stars;
        data.linearLevel = GlobalGameDataManager.M3GlobalData.FindBoardIndex(boardGuid) + 1;
        data.boardGuid = boardGuid.ToString();
        data.timed = argMatch3State.Board.Model.UsesTimer;

        // Moves-based boards report moves made against the board's move limit; timed boards reuse
        // the same two fields for seconds played against the time allowed.
        if (!argMatch3State.Board.Model.UsesTimer)
        {
            data.movesUsed = argMatch3State.TotalMovesMade;
            data.movesAvailable = argMatch3State.Board.Model.Moves;
        }
        else
        {
            // Mathf.RoundToInt turns the played time into whole seconds, so 61.4 seconds becomes
            // 61.
            data.movesUsed = Mathf.RoundToInt(argGameResult.TotalTimePlayed);
            data.movesAvailable = argMatch3State.Board.Model.TimeSeconds;
        }

        data.win = argGameResult.Result == Match3Player.GameResults.ResultType.Winner;
        data.boostSlingshot = argGameResult.SlingshotBoostsUsed;
        data.boostShuffle = argGameResult.ShuffleBoostsUsed;

        // Extra moves is how far usage went past the limit, never negative: 28 used of 25 gives 3,
        // 20 used of 25 gives 0, and on a timed board 95 seconds of 90 gives 5.
        int diff = data.movesUsed - data.movesAvailable;
        data.extraMoves = diff > 0 ? diff : 0;

        HugoNetworkManager.LogEvent(data);
    }
    #endregion

    #region misc
    /// <summary>
    /// Every logging method calls this before setting its own fields; a null payload is ignored,
    /// and a null player leaves uid unset while platform and timestamp are still written.
    /// </summary>
    public static void PopulateGenericEventData(LogEventPayload argEventToPopulate, HugoPlayerModel argPlayerModel)
    {
        if (argEventToPopulate != null)
        {
            argEventToPopulate.platform = GetPlatformStringForAnalytics();
            argEventToPopulate.ts = System.DateTime.UtcNow;

            if (argPlayerModel != null)
            {
                argEventToPopulate.uid = argPlayerModel.PlayerID;
            }
        }
    }

    /// <summary>
    /// Needs coin balances captured before the redeem; the reported amounts are before minus after,
    /// so they show how many coins were spent.
    /// </summary>
    public static void LogRedeemCoinsEvent(ulong paidCoinsBeforePurchase, ulong freeCoinsBeforePurchase, HugoPlayerModel argPlayerModel, StoreProductModel argProductBought, string argTriggerGoName)
    {
        RedeemEventPayload data = new RedeemEventPayload();
        PopulateGenericEventData(data, argPlayerModel);

        int zone;
        int task;
        int subtask;
        GetLastCompleteZoneTaskSubtask(argPlayerModel, out zone, out task, out subtask);
        data.zone = zone;
        data.task = task;
        // The subtask number is stored in the field named level for this event and for purchases.
        data.level = subtask;

        data.completedLevels = argPlayerModel.CompletedBoards.Count;
        data.paidCoins = System.Convert.ToInt32(paidCoinsBeforePurchase - argPlayerModel.PaidAmount(InventoryDataModel.InventoryItemType.Coins));
        data.freeCoins = System.Convert.ToInt32(freeCoinsBeforePurchase - argPlayerModel.Amount(InventoryDataModel.InventoryItemType.Coins));
        data.trigger = argTriggerGoName;
        data.package = argProductBought.ProductId;

        data.lives = System.Convert.ToInt32(argPlayerModel.TotalAmount(InventoryDataModel.InventoryItemType.Lives));
        data.balance = System.Convert.ToInt32(argPlayerModel.TotalAmount(InventoryDataModel.InventoryItemType.Coins));
        data.linearLevel = GlobalGameDataManager.M3GlobalData.FindBoardIndex(argPlayerModel.CurrentActiveBoardGUID) + 1;
        // Level and board come from the board the player currently has active, not from a board
        // passed in.
        data.boardGuid = argPlayerModel.CurrentActiveBoardGUID.ToString();
        HugoNetworkManager.LogEvent(data);
    }

    /// <summary>
    /// Takes the same inputs as LogRedeemCoinsEvent, but the coin fields are after minus before, so
    /// they show how many coins were gained.
    /// </summary>
    public static void LogPurchaseEvent(ulong paidCoinsBeforePurchase, ulong freeCoinsBeforePurchase, HugoPlayerModel argPlayerModel, StoreProductModel argProductBought, string argTriggerGoName)
    {
        PurchaseEventPayload data = new PurchaseEventPayload();
        PopulateGenericEventData(data, argPlayerModel);

        int zone;
        int task;
        int subtask;
        GetLastCompleteZoneTaskSubtask(argPlayerModel, out zone, out task, out subtask);
        data.zone = zone;
        data.task = task;
        data.level = subtask;

        data.completedLevels = argPlayerModel.CompletedBoards.Count;
        data.freeCoins = System.Convert.ToInt32(argPlayerModel.Amount(InventoryDataModel.InventoryItemType.Coins) - freeCoinsBeforePurchase);
        data.paidCoins = System.Convert.ToInt32(argPlayerModel.PaidAmount(InventoryDataModel.InventoryItemType.Coins) - paidCoinsBeforePurchase);
        data.trigger = argTriggerGoName;
        data.package = argProductBought.ProductId;

        // Cost is divided by 100, so a stored cost of 499 is sent as a price of 4.99.
        data.price = (float)argProductBought.Cost / 100.0f;

        data.lives = System.Convert.ToInt32(argPlayerModel.TotalAmount(InventoryDataModel.InventoryItemType.Lives));
        data.balance = System.Convert.ToInt32(argPlayerModel.TotalAmount(InventoryDataModel.InventoryItemType.Coins));
        data.linearLevel = GlobalGameDataManager.M3GlobalData.FindBoardIndex(argPlayerModel.CurrentActiveBoardGUID) + 1;
        data.boardGuid = argPlayerModel.CurrentActiveBoardGUID.ToString();

        HugoNetworkManager.LogEvent(data);

        //Facebook Purchase Event
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters["ContentID"] = argProductBought.ProductId;
        // The level text joins zone, task and subtask with dots, for example "2.5.3".
        parameters["Level"] = string.Format("{0}.{1}.{2}", data.zone, data.task, data.level);
        // The same price goes to FacebookManager with the currency fixed as "USD" and the product
        // id as content.
        FacebookManager.Instance.LogPurchaseEvent(data.price, "USD", parameters);
    }

    /// <summary>
    /// Reads LastCompletedTaskCached as "zone.task", for example "3.7" gives zone 3 and task 7, and
    /// takes the subtask from the separate LastCompletedSubtaskCached value.
    /// </summary>
    private static void GetLastCompleteZoneTaskSubtask(HugoPlayerModel pm, out int zone, out int task, out int subtask)
    {
        zone = 0;
        task = 0;
        subtask = 0;

        // A null or empty cached task leaves all three outputs at 0.
        if (string.IsNullOrEmpty(pm.LastCompletedTaskCached))
        {
            zone = 0;
            task = 0;
            subtask = 0;
        }
        else
        {
            string[] split = pm.LastCompletedTaskCached.Split(new char[] { '.' });
            // A cached task without a dot makes split[1] throw IndexOutOfRangeException, and a
            // non-numeric part makes Convert.ToInt32 throw FormatException.
            zone = System.Convert.ToInt32(split[0]);
            task = System.Convert.ToInt32(split[1]);
            subtask = System.Convert.ToInt32(pm.LastCompletedSubtaskCached);
        }
    }

    /// <summary>
    /// Lowercases the RuntimePlatform name and renames only the iPhone player: IPhonePlayer becomes
    /// "ios", Android becomes "android", and any other platform passes through lowercased.
    /// </summary>
    public static string GetPlatformStringForAnalytics()
    {
        string platform = Application.platform.ToString().ToLower();
        platform = platform.Replace("iphoneplayer", "ios");
        return platform;
    }

    /// <summary>
    /// Sent under the "settings" major name, with the changed setting as minor name and its new
    /// value in a payload named "state".
    /// </summary>
    public static void LogSettingsEvent(HugoPlayerModel argPlayerModel, string minorName, string value)
    {
        MiscEventPayload data = new MiscEventPayload();
        PopulateGenericEventData(data, argPlayerModel);
        data.nameMajor = "settings";
        data.nameMinor = minorName;
        data.payloadName = "state";
        data.payloadValue = value;

        HugoNetworkManager.LogEvent(data);
    }

    public static void LogNameEntryEvent(HugoPlayerModel argPlayerModel, bool changed)
    {
        MiscEventPayload data = new MiscEventPayload();
        PopulateGenericEventData(data, argPlayerModel);
        data.nameMajor = "settings";
        // The minor name separates a first-time name entry ("set") from a later change
        // ("changed").
        data.nameMinor = changed ? "changed" : "set";
        data.payloadName = "player_name";
        data.payloadValue = argPlayerModel.PlayerName;

        HugoNetworkManager.LogEvent(data);
    }

    /// <summary>
    /// Returns silently without logging an error when no HugoPlayerModel is available.
    /// </summary>
    public static void LogFacebookInstallEvent(string fbid, string fullname, string email, string gender, int numFriends)
    {
        HugoPlayerModel playerModel = PlayerDataManager.PlayerModel as HugoPlayerModel;

        if (playerModel == null)
        {
            return;
        }
        FacebookEventPayload data = new FacebookEventPayload();
        PopulateGenericEventData(data, playerModel);

        string firstName = string.Empty;
        string lastName = string.Empty;
        if (!string.IsNullOrEmpty(fullname))
        {
            // The name is split on single spaces and only the first two pieces are kept: "Ana
            // Maria Silva" gives first name "Ana" and last name "Maria", and a single word leaves
            // the last name empty.
            string[] split = fullname.Split(' ');

            if (split.Length > 0)
            {
                firstName = split[0];
            }

            if (split.Length > 1)
            {
                lastName = split[1];
            }
        }

        data.fbid = fbid;
        data.first_name = firstName;
        data.last_name = lastName;
        data.email = email;
        data.gender = gender;
        data.numFriends = numFriends;

        HugoNetworkManager.LogEvent(data);
    }
    /// <summary>
    /// Leaves the payload name and value unset; use the four-argument overload when a value has to
    /// travel with the event.
    /// </summary>
    public static void LogGenericEvent(string majorName, string minorName)
    {
        HugoPlayerModel playerModel = PlayerDataManager.PlayerModel as HugoPlayerModel;

        if (playerModel == null)
        {
            return;
        }

        MiscEventPayload data = new MiscEventPayload();
        PopulateGenericEventData(data, playerModel);
        data.nameMajor = majorName;
        data.nameMinor = minorName;

        HugoNetworkManager.LogEvent(data);
    }

    public static void LogGenericEvent(string majorName, string minorName, string payloadName, string payloadValue)
    {
        HugoPlayerModel playerModel = PlayerDataManager.PlayerModel as HugoPlayerModel;

        if (playerModel == null)
        {
            return;
        }

        MiscEventPayload data = new MiscEventPayload();
        PopulateGenericEventData(data, playerModel);
        data.nameMajor = majorName;
        data.nameMinor = minorName;
        data.payloadName = payloadName;
        data.payloadValue = payloadValue;

        // This overload also writes the event to the Unity console before sending it.
        Debug.Log("MISC EVENT FIRED: " + majorName+" "+minorName+" "+payloadName+" "+payloadValue);

        HugoNetworkManager.LogEvent(data);
    }
    #endregion
}
