/*
 * Keeps the player model in step between memory, a JSON file on the device and, when online, a
 * server endpoint. Most mutators change the model through GetPlayerModel and then call SaveData.
 * By default SaveData holds one coroutine that writes five seconds later, so a burst of changes
 * becomes a single save; SaveData(false) stops that coroutine, writes the local file and PUTs the
 * serialized model. Each load path replaces PlayerDataManager.PlayerModel and then reapplies the
 * music and SFX volumes. Lives refill on a 30 minute timer toward a cap of 5, kept in
 * LivesRefreshTimestamp.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using Quavinix;
using Quavinix.MatchThreeGame;
using Quavinix.DecoratorMetaGame;
using TMPro;

using UnityEngine.Networking;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

/**
	A wrapper class of the Quavinix.PlayerDataManager adding Hugo's specific playerdata management functionality. 
 */ 
namespace Quavinix
{
	public partial class HugoPlayerDataManager : PlayerDataManager
	{
		/// <summary>
		/// Handle of the pending delayed save, or null when none is scheduled, so at most one
		/// delayed save waits at a time.
		/// </summary>
		private Coroutine coroutine;

		public HugoPlayerDataManager()
		{
		}

		protected override void CustomInitialize ()
		{
			LoadFromLocal ();
		}

		public HugoPlayerModel GetPlayerModel()
		{
			return PlayerDataManager.PlayerModel as HugoPlayerModel;
		}

		#region IDataManager overrides

		/// <summary>
		/// With wait true it only schedules; with wait false it writes the device file at once and,
		/// if the network is up, also sends the model to the server.
		/// </summary>
		public override void SaveData( bool wait = true )
		{
			// cancel existing coroutine
			if (wait) 
			{
				// A save already pending is left alone, so the write happens five seconds after
				// the first call in a burst, not the last.
				if (coroutine == null) 
				{
					coroutine = StartCoroutine (WaitAndSaveData ());
				}

				return;
			}
			else
			{
				if (coroutine != null)
				{
					StopCoroutine (coroutine);
					// Clearing the handle lets the next waiting call schedule a new delayed save.
					coroutine = null;
				}

				SaveToLocal ();

				if (NetworkManager.InternetConnected)
				{
					// The model goes to the server wrapped in a UserDataEndpoint.Response under
					// its data field, with the session token, and the reply goes to
					// OnLogUserDataComplete.
					string userDataJson = JsonConvert.SerializeObject (new UserDataEndpoint.Response () { data = GetPlayerModel () });
					NetworkManager.PUT<GenericResponse> (NetworkManager.NetworkEndpoints.UserData (), NetworkManager.APITokenType.Session_Token, userDataJson, 0, OnLogUserDataComplete);
				}
			}
		}

		IEnumerator WaitAndSaveData() 
		{
			// After the delay the non-waiting branch runs, which saves and also clears the handle.
			yield return new WaitForSeconds (5.0f);

			SaveData (false);
		}

		/// <summary>
		/// HugoPlayerModel here names the method's type parameter, so the check is against the
		/// caller's type. Non-null data becomes the model; otherwise it falls back to the device
		/// file or to defaults.
		/// </summary>
		public override void LoadData<HugoPlayerModel>(HugoPlayerModel data) 
		{
			if( data != null && data is HugoPlayerModel )
			{
				PlayerDataManager.PlayerModel = data;
			}
			else
			{
				LoadFromLocal ();
			}

			// update settings
			UpdatePlayerSettings ();
		}

		public override void SaveToLocal() 
		{
			// Stamped with local time, not UTC, before writing.
			PlayerDataManager.PlayerModel.lastClientSaveTimestamp = DateTime.Now;

			DataManager.SaveJsonToDevice(PlayerDataManager.PlayerModel, FILENAME_PLAYER_DATA);
		}

		public override void LoadFromLocal() 
		{
			// An existing file becomes the model; otherwise defaults are created and written at
			// once, so the next start finds a file.
			if( DataManager.DeviceFileExists(FILENAME_PLAYER_DATA) )
			{
				PlayerDataManager.PlayerModel = DataManager.LoadJsonFromDevice<HugoPlayerModel>(FILENAME_PLAYER_DATA);

				// update settings
				UpdatePlayerSettings();
			}
			else
			{
				// load default data from local resources
				LoadFromDefaultData ();
				// Saving here creates the device file from the fresh default model.
				SaveToLocal ();
			}
		}

		public override void LoadFromDefaultData() 
		{
			// create empty data
			PlayerDataManager.PlayerModel = new HugoPlayerModel ();
			// Without this, audio volumes would keep the previous model's settings.
			UpdatePlayerSettings ();
		}

		public override void LoadJsonData(string jsonData)
		{
			var jsonSerializerSettings = new JsonSerializerSettings ();
			// With TypeNameHandling.None, type names in the JSON are not used to choose the types
			// that get created.
			jsonSerializerSettings.TypeNameHandling = TypeNameHandling.None;

			HugoPlayerModel loadedData = JsonConvert.DeserializeObject<HugoPlayerModel>(jsonData,jsonSerializerSettings);
			// A null result keeps the current model, but settings are still reapplied.
			if (loadedData != null) 
			{
				PlayerDataManager.PlayerModel = loadedData;
			}

			UpdatePlayerSettings();
		}

		#endregion IDataManager overrides


		#region debug functions

		/// <summary>
		/// Sets lives and coins to exact values by first subtracting what Amount reports and then
		/// adding the requested count. If any task is current or completed, the five tutorial steps
		/// are marked done, and all pending task queues are emptied. Nothing is saved here.
		/// </summary>
		public void DebugSavePlayerData(ulong lives, ulong coins, string lastTask, string lastSubtask, string lastZone)
		{
			GetPlayerModel ().DecreaseAmount (InventoryDataModel.InventoryItemType.Lives, GetPlayerModel().Amount(InventoryDataModel.InventoryItemType.Lives));
			GetPlayerModel ().IncreaseAmount (InventoryDataModel.InventoryItemType.Lives, lives);
			GetPlayerModel ().DecreaseAmount (InventoryDataModel.InventoryItemType.Coins, GetPlayerModel().Amount(InventoryDataModel.InventoryItemType.Coins));
			GetPlayerModel ().IncreaseAmount (InventoryDataModel.InventoryItemType.Coins, coins);
			GetPlayerModel ().LastLoadedZone = lastZone;
			GetPlayerModel ().CompletedFTUESteps.Clear ();
			if (GetPlayerModel ().CurrentTasks.Count > 0 || GetPlayerModel ().CompletedTasks.Count > 0) { // this will need to change if we ever delete tasks
				GetPlayerModel ().CompletedFTUESteps.Add ("SkipStory");
				GetPlayerModel ().CompletedFTUESteps.Add ("Tasks");
				GetPlayerModel ().CompletedFTUESteps.Add ("Match3Intro");
				GetPlayerModel ().CompletedFTUESteps.Add ("Crystals");
				GetPlayerModel ().CompletedFTUESteps.Add ("DailyBonus");
			}
			GetPlayerModel ().PendingCompletedTaskSequences.Clear ();
			GetPlayerModel ().PendingCompletedTaskUI.Clear ();
			GetPlayerModel ().PendingUnlockTaskSequences.Clear ();
			GetPlayerModel ().PendingUnlockTaskUI.Clear ();
		}
		#endregion debug functions


		#region establish player data management

		public void SaveGameResults(Match3Player.GameResults results)
		{
			GetPlayerModel ().SaveGameResults (results);

			SaveData ();
		}

		/// <summary>
		/// Each inventory mutator below changes the model and then schedules a delayed save.
		/// </summary>
		public void AddLives(ulong numLives)
		{
			GetPlayerModel ().IncreaseAmount (InventoryDataModel.InventoryItemType.Lives, numLives);

			SaveData ();
		}

		/// <summary>
		/// The 30 minute refill timer starts only when the count drops from 5 or more to below 5.
		/// For example, going from 5 to 4 sets the timer to now + 30 min, but going from 4 to 3
		/// leaves a running timer alone.
		/// </summary>
		public void SubtractLives( ulong numLives )
		{
			// first check if max reached
			ulong livesBeforeSubtract = GetPlayerModel ().TotalAmount (InventoryDataModel.InventoryItemType.Lives);

			GetPlayerModel ().DecreaseAmount (InventoryDataModel.InventoryItemType.Lives, numLives);

			// check if livesBeforeSubtract was MAX lives
			if( livesBeforeSubtract >= 5 && GetPlayerModel ().TotalAmount (InventoryDataModel.InventoryItemType.Lives) < 5)
			{
				(BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel ().LivesRefreshTimestamp = System.DateTime.UtcNow.AddMinutes (30);
			}

			SaveData ();
		}

		public void AddCoins(ulong numCoins)
		{
			GetPlayerModel ().IncreaseAmount (InventoryDataModel.InventoryItemType.Coins, numCoins);

			SaveData ();
		}

		public void SubtractCoins( ulong numCoins )
		{
			GetPlayerModel ().DecreaseAmount (InventoryDataModel.InventoryItemType.Coins, numCoins);

			SaveData ();
		}

		public void AddCrystals(ulong numCrystals)
		{
			GetPlayerModel ().IncreaseAmount (InventoryDataModel.InventoryItemType.Crystals, numCrystals);

			SaveData ();
		}

		public void SubtractCrystals( ulong numCrystals )
		{
			GetPlayerModel ().DecreaseAmount (InventoryDataModel.InventoryItemType.Crystals, numCrystals);

			SaveData ();
		}

		public void SaveLastLoadedZone (string zoneName)
		{
			GetPlayerModel ().SaveLastLoadedZone (zoneName);

			SaveData ();
		}

		public void MarkUnlockedSequenceComplete(string taskKey)
		{
			GetPlayerModel ().MarkUnlockedSequenceComplete (taskKey);

			SaveData ();
		}

		#endregion establish player data management


		#region tasks related

		/// <summary>
		/// Queues the task key for its completion sequence and completion UI, records the subtask
		/// as done, drops the task from CurrentTasks and schedules a save.
		/// </summary>
		public void OnTaskComplete(DecoratorMetaTaskModel taskModel, DecoratorMetaSubTaskModel subTaskModel)
		{
			HugoPlayerModel playerModel = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel ();

			KeyValuePair<DecoratorMetaTaskModel,DecoratorMetaSubTaskModel> taskAndSubTask = new KeyValuePair <DecoratorMetaTaskModel, DecoratorMetaSubTaskModel>(taskModel, subTaskModel);

			// these pending tasks allow us to know which tasks to play - UI sequences will be handled when view controller requests that they are launched
			playerModel.AddTaskToPendingCompletedSequences (taskModel.Key);
			playerModel.AddTaskToPendingCompletedTaskUI (taskModel.Key);
			playerModel.AddToCompletedTasks (taskModel.Key, subTaskModel.SubTask.SubTask);

			RemoveTaskFromActiveTasks (taskModel);

			(BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).SaveData ();
		}

		/// <summary>
		/// Same as OnTaskComplete, but it queues the progress UI and leaves the task in
		/// CurrentTasks.
		/// </summary>
		public void OnTaskProgress(DecoratorMetaTaskModel taskModel, DecoratorMetaSubTaskModel subTaskModel)
		{
			HugoPlayerModel playerModel = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel ();

			KeyValuePair<DecoratorMetaTaskModel,DecoratorMetaSubTaskModel> taskAndSubTask = new KeyValuePair <DecoratorMetaTaskModel, DecoratorMetaSubTaskModel>(taskModel, subTaskModel);

			playerModel.AddTaskToPendingCompletedSequences (taskModel.Key);
			playerModel.AddTaskToPendingSubTaskProgressUI(taskModel.Key);
			playerModel.AddToCompletedTasks (taskModel.Key, subTaskModel.SubTask.SubTask);

			(BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).SaveData ();
		}

		/// <summary>
		/// Queues the unlock sequence and UI and adds the task to CurrentTasks;
		/// AddTaskToActiveTasks does not save, so the save here covers it.
		/// </summary>
		public void OnTaskUnlock(DecoratorMetaTaskModel taskModel)
		{
			HugoPlayerModel playerModel = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel ();

			playerModel.AddTaskToPendingUnlockSequences (taskModel.Key);
			playerModel.AddTaskToPendingUnlockTaskUI (taskModel.Key);

			AddTaskToActiveTasks (taskModel);

			(BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).SaveData ();
		}

		public void MarkCompletedSequenceComplete(string taskKey)
		{
			HugoPlayerModel playerModel = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel ();

			// Called once a completed-task sequence has played, so it is not queued again.
			playerModel.PendingCompletedTaskSequences.Remove (taskKey);

			(BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).SaveData ();
		}

		public void AddTaskToActiveTasks(DecoratorMetaTaskModel taskModel)
		{
			HugoPlayerModel playerModel = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel ();

			playerModel.CurrentTasks.Add (taskModel.Key);
		}

		private void RemoveTaskFromActiveTasks(DecoratorMetaTaskModel taskModel)
		{
			HugoPlayerModel playerModel = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel ();

			playerModel.CurrentTasks.Remove (taskModel.Key);
		}

		#endregion tasks related

		#region ftue related
		/// <summary>
		/// Each boolean setting maps to a category volume of 1 when on and 0 when off.
		/// </summary>
		private void UpdatePlayerSettings()
		{
			BasePlayerModel playerModel = BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel ();
			AudioController.SetCategoryVolume ("Music", playerModel.MusicEnabled ? 1f : 0f);
			AudioController.SetCategoryVolume ("SFX", playerModel.SFXEnabled ? 1f : 0f);
		}

		/// <summary>
		/// Awards any refilled lives as a side effect before reporting the time left.
		/// </summary>
		public TimeSpan GetTimeRemainingLivesRefresh()
		{
			if (GetPlayerModel () == null) {
				// With no model loaded this returns a span of about zero.
				return DateTime.UtcNow - DateTime.UtcNow;
			}

			DateTime NowUTC = DateTime.UtcNow;
			DateTime livesRefreshTimestamp = GetPlayerModel ().LivesRefreshTimestamp;
			int totalSecondsRemaining = TimeUtil.GetTotalSecondsRemaining (livesRefreshTimestamp, NowUTC);
			int playerLives = (int) GetPlayerModel().TotalAmount(InventoryDataModel.InventoryItemType.Lives);

			// have to subtract to get time remaining
			if( totalSecondsRemaining >= 0 && playerLives < 5 )	// lives not at max
			{
				// Integer division gives one life plus one per whole 1800 s. For example, with
				// 4000 s and 2 lives: 1 + 2 = 3, and 3 + 2 ≤ 5, so 3 lives are awarded; with 4
				// lives the award is capped at 1.
				int numLivesToAdd = 1 + totalSecondsRemaining / 1800;

				int numLivesToAward = 0;
				if (numLivesToAdd + playerLives <= 5) {
					numLivesToAward = numLivesToAdd;
				} else {
					numLivesToAward = 5 - playerLives;
				}

				// add amount and reset refresh timer
				IncreaseLivesAmount (numLivesToAward);

				// For S seconds this equals 1800 − S % 1800, always between 1 and 1800. For 4000 s
				// it gives 5400 − 4000 = 1400, so the next life comes in 1400 s.
				int remainderSeconds = (numLivesToAdd * 1800) - totalSecondsRemaining;
				// take remainder and set new timestamp
				GetPlayerModel().LivesRefreshTimestamp = System.DateTime.UtcNow.AddSeconds (remainderSeconds > 0 ? remainderSeconds : 1800);
			}

			// Whole seconds between now and the (possibly reset) refresh timestamp.
			return new TimeSpan (0, 0, TimeUtil.GetTotalSecondsRemaining (NowUTC, GetPlayerModel ().LivesRefreshTimestamp));
		}

		/// <summary>
		/// Restarts the refill timer at 30 minutes from now and schedules a save.
		/// </summary>
		private void UpdateLivesRefresh()
		{
			HugoPlayerModel playerModel = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel ();

			playerModel.LivesRefreshTimestamp = System.DateTime.UtcNow.AddMinutes (30);

			SaveData ();
		}
		#endregion ftue related

		#region inventory related

		/// <summary>
		/// Uses the same threshold rule as SubtractLives, but saves through UpdateLivesRefresh as
		/// well.
		/// </summary>
		public void DecreaseLivesAmount(int numLives)
		{
			ulong totalNumInventoryBeforeDecrease = GetPlayerModel().TotalAmount (InventoryDataModel.InventoryItemType.Lives);

			// Convert.ToUInt64 throws OverflowException for a negative count.
			GetPlayerModel ().DecreaseAmount (InventoryDataModel.InventoryItemType.Lives, Convert.ToUInt64(numLives));	// remove the requested number of lives

			ulong totalNumInventoryAfterDecrease = GetPlayerModel().TotalAmount (InventoryDataModel.InventoryItemType.Lives);

			if( totalNumInventoryAfterDecrease < 5 && totalNumInventoryBeforeDecrease >= 5 )
			{
				UpdateLivesRefresh ();
			}



			SaveData ();
		}

		public void IncreaseLivesAmount(int numLives)
		{
			GetPlayerModel ().IncreaseAmount (InventoryDataModel.InventoryItemType.Lives, Convert.ToUInt64(numLives));

			SaveData ();
		}

		public void IncreasePaidLivesAmount(int numLives)
		{
			GetPlayerModel ().IncreasePaidAmount (InventoryDataModel.InventoryItemType.Lives, Convert.ToUInt64(numLives));

			SaveData ();
		}

		public void IncreaseCoinsAmount(int numCoins)
		{
			GetPlayerModel ().IncreaseAmount (InventoryDataModel.InventoryItemType.Coins, Convert.ToUInt64(numCoins));

			SaveData ();
		}

		public void IncreasePaidCoinsAmount(int numCoins)
		{
			GetPlayerModel ().IncreasePaidAmount (InventoryDataModel.InventoryItemType.Coins, Convert.ToUInt64(numCoins));

			SaveData ();
		}

		/// <summary>
		/// Does nothing unless the manager instance is a HugoPlayerDataManager with a model. No
		/// save is scheduled, so the used boost is stored only with the next save.
		/// </summary>
		public static void NotifySlingShotBoostUsed()
		{			
			HugoPlayerDataManager playerDataManager = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager);
			if (playerDataManager && playerDataManager.GetPlayerModel () != null) {
				playerDataManager.GetPlayerModel ().DecreaseAmount (InventoryDataModel.InventoryItemType.Slingshot_Boost, 1);
			}
		}

		public static void NotifyShuffleBoostUsed()
		{
			HugoPlayerDataManager playerDataManager = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager);
			if (playerDataManager && playerDataManager.GetPlayerModel () != null) {
				playerDataManager.GetPlayerModel ().DecreaseAmount (InventoryDataModel.InventoryItemType.Shuffle_Boost, 1);
			}
		}
		#endregion inventory related

	}
}
