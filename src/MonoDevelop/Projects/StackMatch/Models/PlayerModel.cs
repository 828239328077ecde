/*
 * Holds one player's saved progress: task and quest keys, pending UI and sequence queues, board
 * results, FTUE steps, counters, timers and an inventory keyed by item type. The constructor fills
 * every collection and seeds starting lives and coins, so most methods use the lists and
 * dictionaries without null checks. Task lookups go through GlobalGameDataManager.MetaTasksModel,
 * and saving is delegated to PlayerDataManager.Instance. Inventory methods forward to the
 * InventoryDataModel stored for a type and do nothing for types with no entry.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Quavinix.DecoratorMetaGame;
using Quavinix.MatchThreeGame;

namespace Quavinix
{
    public class HugoPlayerModel : BasePlayerModel
    {
        public const int NUM_MAX_LIVES = 5;
        public const int LIFE_REFRESH_MINUTES = 30;
        /// <summary>
        /// Equals LIFE_REFRESH_MINUTES times 60 (30 × 60 = 1800), so the two must be changed
        /// together.
        /// </summary>
        public const int LIFE_REFRESH_SECONDS = 1800;

        public Dictionary<string, bool> FunnelAnalyticsSeen;
        public bool HasPendingDailyBonusToConsume;
        public bool MigratedToLinear;

        public HugoPlayerModel()
        {
            this.CurrentTasks = new List<string>();
            this.CompletedTasks = new Dictionary<string, int>();
            this.PendingCompletedTaskSequences = new List<string>();
            this.PendingUnlockTaskSequences = new List<string>();
            this.PendingCompletedTaskUI = new List<string>();
            this.PendingSubTaskProgressUI = new List<string>();
            this.PendingUnlockTaskUI = new List<string>();
            this.CompletedBoards = new Dictionary<string, BoardCompleteModel>();
            this.CurrentActiveBoardGUID = string.Empty;
            this.CurrentActiveQuestGUID = string.Empty;
            this.PendingCompletedQuestGUID = string.Empty;
            this.lastGameResults = new Match3Player.GameResults();
            this.LastLoadedZone = "Zone_1";
            this.CompletedFTUESteps = new List<string>();
            this.InitialTask = "1.0";
            this.PlayerName = string.Empty;
            this.DailyBonusStreak = 0;
            this.FullLivesETA = string.Empty;
            this.MoneySpent = 0f;
            this.NumberOfPurchases = 0;
            this.PaidCoinsObtained = 0;
            this.FreeCoinsObtained = 0;
            this.NumberOfRedemptions = 0;
            this.CoinsPaid = 0;
            this.LevelsCompleted = 0;
            this.LevelsAttempted = 0;
            this.LevelReplays = 0;
            this.StarsCollected = 0;
            this.CurrentZone = 0;
            this.MigratedToLinear = false;
            // The first life refresh is due 30 minutes after construction, measured in UTC.
            LivesRefreshTimestamp = DateTime.UtcNow.AddMinutes(HugoPlayerModel.LIFE_REFRESH_MINUTES);
            OnUpdateCoinReward = 0;
            this.AdsWatched = 0;
            this.FunnelAnalyticsSeen = new Dictionary<string, bool>();


            // Eight entries are created, one per item type except Misc, so Misc lookups return 0
            // and changes to Misc are dropped.
            InventoryData = new Dictionary<InventoryDataModel.InventoryItemType, InventoryDataModel>();

            InventoryDataModel lives = new InventoryDataModel();
            // New players start with 5 lives, the same as NUM_MAX_LIVES, and 1200 coins; every
            // other item starts at 0 with no paid amount.
            lives._amount = 5;
            lives._type = InventoryDataModel.InventoryItemType.Lives;
            InventoryData.Add(InventoryDataModel.InventoryItemType.Lives, lives);

            InventoryDataModel coins = new InventoryDataModel();
            coins._amount = 1200;
            coins._type = InventoryDataModel.InventoryItemType.Coins;
            InventoryData.Add(InventoryDataModel.InventoryItemType.Coins, coins);

            InventoryDataModel crystals = new InventoryDataModel();
            crystals._type = InventoryDataModel.InventoryItemType.Crystals;
            InventoryData.Add(InventoryDataModel.InventoryItemType.Crystals, crystals);

            InventoryDataModel radialBoosts = new InventoryDataModel();
            radialBoosts._type = InventoryDataModel.InventoryItemType.Radial_Boost;
            InventoryData.Add(InventoryDataModel.InventoryItemType.Radial_Boost, radialBoosts);

            InventoryDataModel rainbowBoosts = new InventoryDataModel();
            rainbowBoosts._type = InventoryDataModel.InventoryItemType.Rainbow_Boost;
            InventoryData.Add(InventoryDataModel.InventoryItemType.Rainbow_Boost, rainbowBoosts);

            InventoryDataModel linearBoosts = new InventoryDataModel();
            linearBoosts._type = InventoryDataModel.InventoryItemType.Linear_Boost;
            InventoryData.Add(InventoryDataModel.InventoryItemType.Linear_Boost, linearBoosts);

            InventoryDataModel slingshotBoosts = new InventoryDataModel();
            slingshotBoosts._type = InventoryDataModel.InventoryItemType.Slingshot_Boost;
            InventoryData.Add(InventoryDataModel.InventoryItemType.Slingshot_Boost, slingshotBoosts);

            InventoryDataModel shuffleBoosts = new InventoryDataModel();
            shuffleBoosts._type = InventoryDataModel.InventoryItemType.Shuffle_Boost;
            InventoryData.Add(InventoryDataModel.InventoryItemType.Shuffle_Boost, shuffleBoosts);
        }

        /// <summary>
        /// The JSON form of each task list is decided by the converter named on it rather than by
        /// the default list serializer.
        /// </summary>
        [JsonConverter(typeof(TaskSubtaskConverter))]
        public List<string> CurrentTasks
        {
            get; set;
        }
        [JsonConverter(typeof(TaskCompleteModelConverter))]
        public Dictionary<string, int> CompletedTasks
        {
            get; set;
        }
        [JsonConverter(typeof(PendingCompletedTaskUIModelConverter))]
        public List<string> PendingCompletedTaskSequences
        {
            get; set;
        }
        [JsonConverter(typeof(TaskModelConverter))]
        public List<string> PendingUnlockTaskSequences
        {
            get; set;
        }
        [JsonConverter(typeof(PendingCompletedTaskUIModelConverter))]
        public List<string> PendingCompletedTaskUI
        {
            get; set;
        }
        [JsonConverter(typeof(TaskModelConverter))]
        public List<string> PendingSubTaskProgressUI
        {
            get; set;
        }
        [JsonConverter(typeof(TaskModelConverter))]
        public List<string> PendingUnlockTaskUI
        {
            get; set;
        }
        /// <summary>
        /// Private setter: outside code can change the entries but cannot replace the dictionary
        /// itself.
        /// </summary>
        public Dictionary<string, BoardCompleteModel> CompletedBoards
        {
            get; private set;
        }
        public string CurrentActiveBoardGUID
        {
            get; set;
        }
        public string CurrentActiveQuestGUID
        {
            get; set;
        }
        public string PendingCompletedQuestGUID
        {
            get; set;
        }
        public Dictionary<InventoryDataModel.InventoryItemType, InventoryDataModel> InventoryData
        {
            get; private set;
        }
        public string LastCompletedTaskCached{ get; set; }
        public string LastCompletedSubtaskCached{ get; set; }
        public Match3Player.GameResults lastGameResults{ get; set; }
        public string LastLoadedZone{ get; set; }
        public List<string> CompletedFTUESteps{ get; set; }
        public string InitialTask{ get; set; }
        public string PlayerName { get; set; }
        public int DailyBonusStreak { get; set; }
        public string FullLivesETA { get; set; }
        public float MoneySpent { get; set; }
        public int NumberOfPurchases { get; set; }
        public ulong PaidCoinsObtained { get; set; }
        public ulong FreeCoinsObtained { get; set; }
        public int NumberOfRedemptions { get; set; }
        public ulong CoinsPaid { get; set; }
        public int LevelsCompleted { get; set; }
        public int LevelsAttempted { get; set; }
        public int LevelReplays { get; set; }
        public int StarsCollected { get; set; }
        public int CurrentZone { get; set; }
        public DateTime LivesRefreshTimestamp { get; set; }
        public DateTime LastDailyBonusRewardTimestamp { get; set; }
        public int NumConsecutiveDailyBonusCheckIns { get; set; }
        public ulong OnUpdateCoinReward{ get; set; }
        public int AdsWatched { get; set; }
        public DateTime AdWatchTimestamp { get; set; }

        public string GetZoneForPendingOrCurrentTask()
        {
            // Priority is pending completed sequences, then current tasks, then LastLoadedZone.
            // Within a list the last non-empty key wins and its first dot-separated part becomes
            // the zone, so "3.2" gives "Zone_3".
            string result =  "Zone_1";
            // If a list has entries but none yields a key, the result stays "Zone_1" instead of
            // falling back to LastLoadedZone.
            if(PendingCompletedTaskSequences != null && PendingCompletedTaskSequences.Count > 0)
            {
                foreach(string pendingSeq in PendingCompletedTaskSequences)
                {
                    if(!string.IsNullOrEmpty(pendingSeq))
                    {
                        string[] indices = pendingSeq.Split('.');
                        if(indices.Length > 0)
                        {
                            result = "Zone_" + indices[0];
                        }
                    }
                }
            }
            else if(CurrentTasks != null && CurrentTasks.Count > 0)
            {
                foreach(string currentTaskKey in CurrentTasks)
                {
                    // Current task keys are resolved through the meta task model and its Key is
                    // split, whereas the pending branch splits the stored string directly.
                    DecoratorMetaTaskModel task = GlobalGameDataManager.MetaTasksModel.FindTask(currentTaskKey);
                    if(!string.IsNullOrEmpty( task.Key))
                    {
                        string[] indices = task.Key.Split('.');
                        if(indices.Length > 0)
                        {
                            result = "Zone_" + indices[0];
                        }
                    }
                }
            }
            else
            {
                result = LastLoadedZone;
            }

            return result;
        }
        //savelocal
        public override void SaveToLocal()
        {
            PlayerDataManager.Instance.SaveToLocal();
        }

        public ulong Amount(InventoryDataModel.InventoryItemType type)
        {
            // Each lookup wrapper returns 0 for a type with no inventory entry.
            if(InventoryData.ContainsKey(type))
            {
                return InventoryData[type].Amount();
            }
            return 0;
        }

        public ulong PaidAmount(InventoryDataModel.InventoryItemType type)
        {
            if(InventoryData.ContainsKey(type))
            {
                return InventoryData[type].PaidAmount();
            }
            return 0;
        }

        public ulong TotalAmount(InventoryDataModel.InventoryItemType type)
        {
            if(InventoryData.ContainsKey(type))
            {
                return InventoryData[type].TotalAmount();
            }
            return 0;
        }

        public ulong UsedAmount(InventoryDataModel.InventoryItemType type)
        {
            if(InventoryData.ContainsKey(type))
            {
                return InventoryData[type].UsedAmount();
            }
            return 0;
        }

        public ulong UsedPaidAmount(InventoryDataModel.InventoryItemType type)
        {
            if(InventoryData.ContainsKey(type))
            {
                return InventoryData[type].UsedPaidAmount();
            }
            return 0;
        }

        public ulong TotalUsedAmount(InventoryDataModel.InventoryItemType type)
        {
            if(InventoryData.ContainsKey(type))
            {
                return InventoryData[type].TotalUsedAmount();
            }
            return 0;
        }

        public void IncreaseAmount(InventoryDataModel.InventoryItemType type, ulong amount)
        {
            // Increase and decrease calls on a type with no entry do nothing.
            if(InventoryData.ContainsKey(type))
            {
                InventoryData[type].IncreaseAmount(amount);
            }
        }

        public void IncreasePaidAmount(InventoryDataModel.InventoryItemType type, ulong amount)
        {
            if(InventoryData.ContainsKey(type))
            {
                InventoryData[type].IncreasePaidAmount(amount);
            }
        }

        public void DecreaseAmount(InventoryDataModel.InventoryItemType type, ulong amount)
        {
            if(InventoryData.ContainsKey(type))
            {
                InventoryData[type].DecreaseAmount(amount);
            }
        }

        public bool IsPendingUITasks()
        {
            // Only the unlock and completed-task UI queues count here; PendingSubTaskProgressUI
            // does not.
            if(this.PendingUnlockTaskUI.Count > 0 || this.PendingCompletedTaskUI.Count > 0)
            {
                return true;
            }
            return false;
        }

        public void CompleteFTUEStep(string stepKey)
        {
            // Keeps the step list free of duplicates.
            if(!this.CompletedFTUESteps.Contains(stepKey))
            {
                this.CompletedFTUESteps.Add(stepKey);
            }
        }

        public bool IsFTUEStepCompleted(string stepKey)
        {
            // A null or empty key counts as already completed.
            if(string.IsNullOrEmpty(stepKey))
            {
                return true;
            }
            return this.CompletedFTUESteps.Contains(stepKey);
        }

        public void SavePlayerName(string playerName)
        {
            this.PlayerName = playerName;
        }

        public void SaveGameResults(Match3Player.GameResults results)
        {
            this.lastGameResults = results;
        }

        public void SaveLastLoadedZone(string zoneName)
        {
            this.LastLoadedZone = zoneName;
        }

        public void AddToCurrentTasks(string taskKey)
        {
            // Duplicates are ignored here, unlike the pending-queue methods below, which add on
            // every call.
            if(!this.CurrentTasks.Contains(taskKey))
            {
                this.CurrentTasks.Add(taskKey);
            }
        }

        public void AddToCompletedTasks(string taskKey, int subtaskIndex)
        {
            // Stores the count of subtasks done as index + 1 and never lowers it: with 2 stored,
            // index 1 leaves 2 and index 2 raises it to 3.
            if(!this.CompletedTasks.ContainsKey(taskKey) || this.CompletedTasks[taskKey] <= subtaskIndex)
            {
                this.CompletedTasks[taskKey] = subtaskIndex + 1;
            }
        }

        public void AddTaskToPendingUnlockSequences(string taskKey)
        {
            PendingUnlockTaskSequences.Add(taskKey);
        }

        public void MarkUnlockedSequenceComplete(string taskKey)
        {
            // List.Remove drops only the first matching key, so a key queued twice needs two
            // calls.
            PendingUnlockTaskSequences.Remove(taskKey);
        }

        public void AddTaskToPendingCompletedTaskUI(string taskKey)
        {
            PendingCompletedTaskUI.Add(taskKey);
        }

        public void AddTaskToPendingSubTaskProgressUI(string taskKey)
        {
            PendingSubTaskProgressUI.Add(taskKey);
        }

        public void AddTaskToPendingUnlockTaskUI(string taskKey)
        {
            PendingUnlockTaskUI.Add(taskKey);
        }

        public void AddTaskToPendingCompletedSequences(string taskKey)
        {
            PendingCompletedTaskSequences.Add(taskKey);
        }

        public void CompleteBoard(string boardGUID, int stars, int score)
        {
            // A first completion stores the result; later ones raise Score and Stars on the stored
            // model each on its own, so the best score and the best stars may come from different
            // runs.
            if(!CompletedBoards.ContainsKey(boardGUID))
            {
                CompletedBoards.Add(boardGUID, new BoardCompleteModel(stars, score));
            }
            else
            {
                BoardCompleteModel model = CompletedBoards[boardGUID];
                if(model.Score < score)
                {
                    model.Score = score;
                }
                if(model.Stars < stars)
                {
                    model.Stars = stars;
                }
            }
        }

        public bool HasCompletedBoard(string boardGUID)
        {
            return CompletedBoards.ContainsKey(boardGUID);
        }

        public bool HasEnoughCrystalsForAllActiveTasks()
        {
            ulong crystalsNeeded = 0;
            // With no current task list, the need stays 0 and the check passes.
            if(CurrentTasks != null)
            {
                foreach(string taskKey in CurrentTasks)
                {
                    DecoratorMetaTaskModel model = GlobalGameDataManager.MetaTasksModel.FindTask(taskKey);
                    // Sums the cost of each task's active subtask and compares it with free plus
                    // paid crystals; costs 3 and 5 against 6 free and 2 paid give 8 >= 8, so the
                    // result is true.
                    crystalsNeeded += (ulong)model.GetActiveSubTask().Cost;
                }
            }
            return TotalAmount(InventoryDataModel.InventoryItemType.Crystals) >= crystalsNeeded;
        }
    }
}//end namespace
