/*
 * Runs the story sequences that play when the player enters the meta scene. OnStartGame picks one
 * path: the intro sequence for a new player, a pending quest-complete dialog, the pending task
 * queues, or straight to the final step. Each queued sequence runs through the ActionHandler and
 * ends in OnSequenceComplete, which pops the queue head and calls PlayNextTask again until both
 * queues are empty. Then a camera glide, or a direct call, reaches OnFinalSequenceComplete, which
 * restores the meta UI and shows entry dialogs. The UI transition callback shows at most one FTUE
 * dialog and re-enables touch. Initialize must run first because every sequence uses the handler
 * it stores.
 */
using UnityEngine;
using Quavinix;
using System;
using System.Collections.Generic;
using Quavinix.DecoratorMetaGame;

public class TaskManager : BaseManager<TaskManager>
{
	public DecoratorMetaSceneTasksModel Tasks { get; private set; }
	/// <summary>
	/// Set only by Initialize; sequences, the intro and the camera glide all play through it.
	/// </summary>
	private ActionHandler _sequenceHandler;
	/// <summary>
	/// True from the first sequence of a chain until OnFinalSequenceComplete. It keeps the
	/// letterbox from being shown again mid-chain and blocks FTUE dialogs while a chain runs.
	/// </summary>
	public bool IsPlayingSequence { get; private set;}

	/// <summary>
	/// FTUE step keys that OnUITransitionComplete checks in priority order: crystals, tasks, daily
	/// bonus, then all levels complete.
	/// </summary>
	private static string _tasksFTUEStep = "Tasks";
	private static string _crystalFTUEStep = "Crystals";
	private static string _dailyBonusFTUEStep = "DailyBonus";
	private static string _completeAllLevelsStep = "CompletedAllLevels_Dialog";
	/// <summary>
	/// Set at start when the player model has a positive OnUpdateCoinReward; consumed once in
	/// OnFinalSequenceComplete.
	/// </summary>
	private bool _showAwardCoinDialog;
	/// <summary>
	/// When true, OnFinalSequenceComplete skips the "meta_entry_with_sequence" and "meta_entry_any"
	/// touchpoints, because the entry path already fired them or was the intro.
	/// </summary>
	private bool hasPlayedFTUEInSequence;

	public void Initialize (GameObject parent, HugoPlayerModel playerData, DecoratorMetaSceneTasksModel allTasks, ActionHandler handler)
	{
		this.transform.parent = parent.transform;
		Tasks = allTasks;
		_sequenceHandler = handler;
	}

	protected override void CustomDispose ()
	{

	}

	/// <summary>
	/// Starts the intro only when the player has no current tasks and the active board GUID matches
	/// no known board (index -1). Its callback is FTUEComplete, not OnSequenceComplete, so the
	/// intro never touches the pending queues. Returns true when the intro started.
	/// </summary>
	private bool HandleFTUE()
	{
		HugoPlayerDataManager dataManager = BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager;
		HugoPlayerModel model = dataManager.GetPlayerModel();

		int boardIndex = GlobalGameDataManager.M3GlobalData.FindBoardIndex(model.CurrentActiveBoardGUID);
		if(model.CurrentTasks.Count == 0 && boardIndex == -1)
		{
			DecoratorMetaTaskModel initialTask = GlobalGameDataManager.MetaTasksModel.FindTask(model.InitialTask);
			if(!IsPlayingSequence)
			{
				ShowLetterbox();
			}

			FunnelAnalyticsManager.FireFunnelEvent("00800_intro_sequence_start");
			SequenceTimelineDebugger.FlagNewSequenceStartTimestamp();
			
			_sequenceHandler.PlaySequence(initialTask.TaskStartSequenceKey, FTUEComplete);
			IsPlayingSequence = true;

			return true;
		}

		return false;
	}

	/// <summary>
	/// Entry paths in priority order: intro, pending quest completion, pending completed-task
	/// sequences, pending unlock sequences, otherwise no sequence at all.
	/// </summary>
	public void OnStartGame ()
	{
		HugoPlayerDataManager dataManager = BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager;

		if(dataManager.GetPlayerModel().OnUpdateCoinReward > 0)
		{
			_showAwardCoinDialog = true;
		}
		// Reset on every entry, because the flag from the previous visit would otherwise suppress
		// this visit's touchpoints.
		hasPlayedFTUEInSequence = false;
		if(!HandleFTUE() )
		{
			if(dataManager.GetPlayerModel().PendingCompletedQuestGUID != string.Empty)
			{
				// The empty zone id is passed through to the quest or chapter dialog.
				// IsPlayingSequence is left unchanged here.
				ShowQuestComplete( string.Empty );
			}
			else if(dataManager.GetPlayerModel().PendingCompletedTaskSequences.Count > 0)
			{
				// PlayNextTask drains the completed queue before the unlock queue, so both pending
				// branches enter the same chain.
				PlayNextTask();
			}
			else if(dataManager.GetPlayerModel().PendingUnlockTaskSequences.Count > 0)
			{
				PlayNextTask();
			}
			else
			{
				GlobalGameDataManager.CampaignData.TryToShowDialogForTouchpoint( "meta_entry_with_no_sequence", dataManager.GetPlayerModel() );
				GlobalGameDataManager.CampaignData.TryToShowDialogForTouchpoint( "meta_entry_any", dataManager.GetPlayerModel() );
				// Both touchpoints have already fired here, so the flag stops
				// OnFinalSequenceComplete from firing "meta_entry_any" a second time.
				hasPlayedFTUEInSequence = true;
				OnFinalSequenceComplete();
			}
		}
		else
		{
			// On the intro path the entry touchpoints are skipped later as well.
			hasPlayedFTUEInSequence = true;
		}
	}

	/// <summary>
	/// Records progress on one subtask. When it is the task's final subtask, the task is completed
	/// and each task it unlocks is unlocked, but only if all of that task's dependencies are
	/// complete. It then caches the last task and subtask keys, saves, and disables touch;
	/// OnUITransitionComplete turns multi-touch back on later.
	/// </summary>
	public void AddSequences (DecoratorMetaTaskModel task, DecoratorMetaSubTaskModel subtask)
	{
		HugoPlayerDataManager dataManager = BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager;
		HugoPlayerModel model = dataManager.GetPlayerModel();

		bool taskComplete = true;

		if(task.IsFinalSubTask(subtask.SubTask.SubTask))
		{
			dataManager.OnTaskComplete(task, subtask);
		}
		else
		{
			dataManager.OnTaskProgress(task, subtask);
			taskComplete = false;
		}

		if(taskComplete)
		{
			foreach(DecoratorMetaTaskKeyModel nextTaskKey in task.UnlockTasks)
			{
				DecoratorMetaTaskModel nextTask = GlobalGameDataManager.MetaTasksModel.FindTask(nextTaskKey.Key);
				// A next task with unmet dependencies stays locked; a later completion of another
				// dependency can unlock it through this same loop.
				if(nextTask.AllDependenciesComplete())
				{
					dataManager.OnTaskUnlock(nextTask);
				}
			}
		}

		model.LastCompletedTaskCached = task.Key;
		model.LastCompletedSubtaskCached = subtask.Key;

		// The save happens after the queues and caches are updated, so the persisted state
		// includes them.
		dataManager.SaveData(true);

		SimpleTouchManager.Disable();
	}

	/// <summary>
	/// Starts at most one queued sequence per call. Each while loop returns after its first pass,
	/// so it acts like an if. The queue head is not removed here; OnSequenceComplete removes it and
	/// calls back in, which forms the chain. wasPlayingSequence is read before the flag is set, so
	/// only the first sequence of a chain shows the letterbox and hides the meta UI.
	/// </summary>
	public void PlayNextTask ()
	{
		HugoPlayerDataManager dataManager = BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager;
		HugoPlayerModel model = dataManager.GetPlayerModel();
		bool wasPlayingSequence = IsPlayingSequence;

		IsPlayingSequence = true;

		while(model.PendingCompletedTaskSequences.Count > 0)
		{
			string pendingTask = model.PendingCompletedTaskSequences[0];
			DecoratorMetaTaskModel task = GlobalGameDataManager.MetaTasksModel.FindTask(pendingTask);

			// With no completed subtask or an empty sequence key, the entry completes at once. For
			// example, two completed tasks with no sequences go PlayNextTask → OnSequenceComplete
			// → PlayNextTask → OnSequenceComplete, recursing until both queues are empty.
			DecoratorMetaSubTaskModel subTask = task.GetLastCompletedSubTask();
			string sequenceKey = string.Empty;
			if(subTask != null)
			{
				sequenceKey = subTask.TaskCompleteSequenceKey;
			}

			if(string.IsNullOrEmpty(sequenceKey))
			{
				OnSequenceComplete();
			}
			else
			{
				PlaySequence(wasPlayingSequence, sequenceKey);
			}
			return;
		}
		while(model.PendingUnlockTaskSequences.Count > 0)
		{
			string pendingTask = model.PendingUnlockTaskSequences[0];
			DecoratorMetaTaskModel task = GlobalGameDataManager.MetaTasksModel.FindTask(pendingTask);
			// An empty start key skips straight to OnSequenceComplete, which pops the entry.
			if(task.TaskStartSequenceKey != string.Empty)
			{
				PlaySequence(wasPlayingSequence, task.TaskStartSequenceKey);
			}
			else
			{
				OnSequenceComplete();
			}
			return;
		}

		//We don't do this unless we were playing a sequence. If we are not playing any sequence then we are safe to update the UI instantly. 
		if(DecoratorMetaPlayer.Instance != null)
		{
			// A chain that played leaves the camera away from its default view, so the camera
			// glides back before the final step. Otherwise the UI is finished at once. If
			// DecoratorMetaPlayer.Instance is null, neither runs and IsPlayingSequence stays true.
			if(wasPlayingSequence)
			{
				StartCameraTransition();
			}
			else
			{
				OnFinalSequenceComplete();
			}
		}

	}

	/// <summary>
	/// The letterbox is shown and the meta UI closed only at the start of a chain. Later sequences
	/// reuse them.
	/// </summary>
	private void PlaySequence(bool wasPlayingSequence, string sequenceKey)
	{
		if(!wasPlayingSequence)
		{
			ShowLetterbox();
			HideMetaUI();
		}

		SequenceTimelineDebugger.FlagNewSequenceStartTimestamp();
		
		_sequenceHandler.PlaySequence(sequenceKey, OnSequenceComplete);
	}

	/// <summary>
	/// Moves and rotates the camera prefab to the current preset's default checkpoint over 2
	/// seconds with InOutQuad easing, then calls OnFinalSequenceComplete. With no CameraController
	/// or no preset, nothing plays and the final step is not reached from here.
	/// </summary>
	public void StartCameraTransition()
	{
		CameraController cameraController = DecoratorMetaPlayer.Instance.View.GameCamera.GetComponent<CameraController>();

		if(cameraController != null)
		{
			CameraController.CameraPreset preset = cameraController.CurrentPreset;
			
			if(preset != null)
			{
				string key = DecoratorMetaPlayer.Instance.Scene.CameraPrefabKey;

				DecoratorMetaSceneSequenceMoveScaleRotateActionModel model = new DecoratorMetaSceneSequenceMoveScaleRotateActionModel()
				{
					AssetKey = key,
					Duration = 2f,
					ShouldMove = true,
					ShouldRotate = true,
					TargetObjectKey = key,
					EaseType = EasingUtil.Type.InOutQuad
				};


				MoveScaleRotateAction action = new MoveScaleRotateAction(model);
				action.SetEndTargetObject(preset.DefaultCameraCheckpoint);
				_sequenceHandler.PlayAction(action, OnFinalSequenceComplete);
			}
		}
	}

	/// <summary>
	/// Ends a chain. It extends the meta UI, whose transition callback is OnUITransitionComplete.
	/// The letterbox is retracted only if a chain was running, and then the flag is cleared.
	/// </summary>
	public void OnFinalSequenceComplete()
	{
		ShowMetaUI();

		HugoPlayerDataManager dataManager = BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager;
		HugoPlayerModel model = dataManager.GetPlayerModel();
		if(IsPlayingSequence)
		{
			HideLetterbox();
		}
		IsPlayingSequence = false;
		
		if(!hasPlayedFTUEInSequence)
		{
			GlobalGameDataManager.CampaignData.TryToShowDialogForTouchpoint( "meta_entry_with_sequence", model );
			GlobalGameDataManager.CampaignData.TryToShowDialogForTouchpoint( "meta_entry_any", model );
		}

		if(_showAwardCoinDialog)
		{
			UIDialogManager.ShowDialog("UpdateRewardDialog", model.OnUpdateCoinReward);
			_showAwardCoinDialog = false;
		}
	}

	/// <summary>
	/// Callback for the intro. It queues the initial task's unlock UI, makes the first quest
	/// active, adds the task to the active tasks and saves before leaving the scene. It then loads
	/// the task's zone, or, with no zone, a quick-play board.
	/// </summary>
	public void FTUEComplete()
	{
		FunnelAnalyticsManager.FireFunnelEvent("01000_intro_sequence_finish");
		HugoPlayerDataManager dataManager = BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager;

		HugoPlayerModel model = dataManager.GetPlayerModel();
		DecoratorMetaTaskModel task = GlobalGameDataManager.MetaTasksModel.FindTask(model.InitialTask);
		model.AddTaskToPendingUnlockTaskUI( task.Key );
		model.CurrentActiveQuestGUID = GlobalGameDataManager.MetaQuestsModel.Quests[0].GUID;
		dataManager.AddTaskToActiveTasks(task);
		dataManager.SaveData(true);

		if(task.ZoneLoadId != string.Empty)
		{
			GlobalGameDataManager.LoadMeta(task.ZoneLoadId, task.ZoneLoadId);
		}
		else
		{
			HugoPlayerModel playerModel = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel();
			if(string.IsNullOrEmpty(playerModel.CurrentActiveBoardGUID))
			{
				// A player with no active board is given the first playable board.
				playerModel.CurrentActiveBoardGUID = GlobalGameDataManager.M3GlobalData.PlayableBoards[0];
			}

			// The bundle is loaded only long enough to read the "QuickPlay" board JSON. The board
			// starts with an empty color list.
			AssetManager.LoadBundle("m3bzone01");
			Quavinix.MatchThreeGame.BoardModel tmp = 
				AssetManager.LoadJson<Quavinix.MatchThreeGame.BoardModel>("m3bzone01", "QuickPlay");
			GlobalGameDataManager.LoadBoard(tmp, new List<Quavinix.MatchThreeGame.Match3.Color>(), false , 0);
			AssetManager.UnloadBundle("m3bzone01");
		}
	}

	/// <summary>
	/// Runs when the meta UI "Extend" transition ends. It refreshes the task notification and then
	/// shows at most one FTUE dialog, and only when no chain is playing and boardIndex &gt; 0, so
	/// not on the first board or an unknown one (-1).
	/// </summary>
	private void OnUITransitionComplete()
	{
		FunnelAnalyticsManager.FireFunnelEvent("01800_meta_ui_anim_finish");
		MetaUIDialog metaUIDialog = UIDialogManager.GetLoadedDialog<MetaUIDialog>();
		if(metaUIDialog)
		{
			metaUIDialog.UpdateTaskNotif();
		}

		HugoPlayerDataManager dataManager = BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager;
		int boardIndex = GlobalGameDataManager.M3GlobalData.FindBoardIndex(dataManager.GetPlayerModel().CurrentActiveBoardGUID);

		HugoPlayerModel model = dataManager.GetPlayerModel();
		bool hasEnoughCrystalsForAllActiveTasks = false;
		bool hasDailyBonusToDisplay = false;
		bool hasCompletedAllLevels = false;
		bool hasShownCompleteAllLevelsFTUE = false;
		if (model != null)
		{
			hasEnoughCrystalsForAllActiveTasks = model.HasEnoughCrystalsForAllActiveTasks();
			// True when the active board is the last playable one; with 10 playable boards that
			// means index 9.
			hasCompletedAllLevels = boardIndex == GlobalGameDataManager.M3GlobalData.PlayableBoards.Count -1;
			hasShownCompleteAllLevelsFTUE = model.CompletedBoards.ContainsKey( model.CurrentActiveBoardGUID );
		}
		if(HugoApp.dailyBonusRewardCache != null)
		{
			hasDailyBonusToDisplay = HugoApp.dailyBonusRewardCache.HasRewardToDisply();
		}

		if( !IsPlayingSequence && boardIndex > 0 )
		{
			if( hasEnoughCrystalsForAllActiveTasks && GlobalGameDataManager.CanShowFTUEDialog(_crystalFTUEStep) )
			{
				GlobalGameDataManager.ShowFTUEStepDialog(_crystalFTUEStep);
			}
			else if( GlobalGameDataManager.CanShowFTUEDialog(_tasksFTUEStep) )
			{
				GlobalGameDataManager.ShowFTUEStepDialog(_tasksFTUEStep);
			}
			else if (hasDailyBonusToDisplay && GlobalGameDataManager.CanShowFTUEDialog(_dailyBonusFTUEStep))
			{
				GlobalGameDataManager.ShowFTUEStepDialog(_dailyBonusFTUEStep);
			}
			else if (hasCompletedAllLevels && hasShownCompleteAllLevelsFTUE && GlobalGameDataManager.CanShowFTUEDialog( _completeAllLevelsStep ))
			{
				// Unlike the other steps, this dialog is opened directly and its step is marked
				// complete here.
				UIDialogManager.ShowDialog( _completeAllLevelsStep );
				GlobalGameDataManager.MarkFTUEComplete( _completeAllLevelsStep );
			}
		}
		
		//Enable multi touch after animations have fully completed
		SimpleTouchManager.EnableMultiTouchMode(DecoratorMetaPlayer.Instance.View.GameCamera, LayerMask.NameToLayer("UI"), 0.2f);
	}

	/// <summary>
	/// Pops the head of the completed queue, or else the unlock queue. A pending quest completion
	/// or a zone load ends the chain there. Otherwise PlayNextTask continues it.
	/// </summary>
	public void OnSequenceComplete()
	{
		HugoPlayerDataManager dataManager = BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager;
		HugoPlayerModel model = dataManager.GetPlayerModel();
		string logKey = string.Empty;
		int subTaskId = 0;
		if(model.PendingCompletedTaskSequences.Count > 0)
		{
			string pendingTask = model.PendingCompletedTaskSequences[0];
			DecoratorMetaTaskModel task = GlobalGameDataManager.MetaTasksModel.FindTask(pendingTask);
			dataManager.MarkCompletedSequenceComplete(pendingTask);
			// logKey and subTaskId are set only when this pop emptied the completed queue.
			if(model.PendingCompletedTaskSequences.Count == 0)
			{
				DecoratorMetaSubTaskModel subTask = task.GetLastCompletedSubTask();

				logKey = pendingTask;
				subTaskId = subTask != null ? subTask.SubTask.SubTask : 0;
			}

			if(model.PendingCompletedQuestGUID != string.Empty)
			{
				if(task.ZoneLoadId != string.Empty)
				{
					dataManager.SaveLastLoadedZone(task.ZoneLoadId);
				}
				// PlayNextTask is not called, so the remaining entries wait for the next entry
				// into the scene.
				ShowQuestComplete(task.ZoneLoadId);
				return;
			}
			else if(task.ZoneLoadId != string.Empty)
			{
				GlobalGameDataManager.LoadMeta(task.ZoneLoadId, model.LastLoadedZone);
				return;
			}
		}
		else if(model.PendingUnlockTaskSequences.Count > 0)
		{
			string pendingTask = model.PendingUnlockTaskSequences[0];
			dataManager.MarkUnlockedSequenceComplete(pendingTask);
			// This branch is reached only when the completed queue is already empty, so the unlock
			// key always becomes logKey.
			if(model.PendingCompletedTaskSequences.Count == 0)
			{
				logKey = pendingTask;
			}
		}

		// Logged once per chain. With completed queue [A] and unlock queue [B], popping A logs
		// nothing because B remains; popping B logs B with subTaskId 0.
		if(model.PendingCompletedTaskSequences.Count == 0 &&
			model.PendingUnlockTaskSequences.Count == 0)
		{
			HugoAnalyticsHelper.LogTaskEnd(logKey, subTaskId, model);
		}

		PlayNextTask();
	}

	/// <summary>
	/// The dialog reference is taken before ShowDialog. Because of that, the letterbox slides in
	/// only if the dialog was already loaded at lookup.
	/// </summary>
	private void ShowLetterbox()
	{
		ConversationDialog d = UIDialogManager.GetLoadedDialog<ConversationDialog>("ConversationDialog");
		if(d == null || !d.IsDialogShowing())
		{
			UIDialogManager.ShowDialog("ConversationDialog");
		}
		if(d != null)
		{
			d.SlideInLetterBox();
		}
	}

	private void HideLetterbox()
	{
		ConversationDialog d = UIDialogManager.GetLoadedDialog<ConversationDialog>("ConversationDialog");
		if(d != null && d.IsDialogShowing())
		{
			d.RetractAllUI();
		}
	}

	/// <summary>
	/// Does nothing if MetaUI is not loaded, in which case OnUITransitionComplete is not reached
	/// from here.
	/// </summary>
	private void ShowMetaUI()
	{
		MetaUIDialog metaUIDialog = UIDialogManager.GetLoadedDialog<MetaUIDialog>("MetaUI");
		if(metaUIDialog)
		{
			if(!metaUIDialog.IsDialogShowing())
			{
				UIDialogManager.ShowDialog("MetaUI");
			}
			FunnelAnalyticsManager.FireFunnelEvent("01700_meta_ui_anim_start");
			metaUIDialog.TransitionUI("Extend", OnUITransitionComplete);
		}
	}
	private void HideMetaUI()
	{
		MetaUIDialog metaUIDialog = UIDialogManager.GetLoadedDialog<MetaUIDialog>("MetaUI");
		if(metaUIDialog && metaUIDialog.IsDialogShowing())
		{
			UIDialogManager.CloseDialog("MetaUI");
		}
	}

	/// <summary>
	/// Chooses the quest or chapter dialog by quest type and passes zoneLoadId through. An unknown
	/// GUID shows nothing.
	/// </summary>
	private void ShowQuestComplete(string zoneLoadId)
	{
		HugoPlayerDataManager dataManager = BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager;
		HugoPlayerModel playerModel = dataManager.GetPlayerModel();
		
		QuestModel quest = GlobalGameDataManager.MetaQuestsModel.FindQuest(playerModel.PendingCompletedQuestGUID);
		if(quest != null)
		{
			if(quest.Type == QuestModel.QuestType.Quest)
			{
				UIDialogManager.ShowDialog("QuestCompleteDialog", quest, zoneLoadId);
			}
			else
			{
				UIDialogManager.ShowDialog("ChapterCompleteDialog", quest, zoneLoadId);
			}
		}
	}
}
