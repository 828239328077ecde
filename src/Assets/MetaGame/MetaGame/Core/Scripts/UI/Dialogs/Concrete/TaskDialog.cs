/*
 * Shows the active quest and its tasks. On show it reads the player model's current quest, fills
 * the zone and quest names, and sets or animates the progress bar. It spawns optional left and
 * right quest prefabs and builds one TaskChunk per key from the pending-completed and current task
 * lists, sorted by zone then index. Each chunk's state and completion callback depend on which
 * pending-UI list holds its key; the callback removes the key from that list and saves, so each
 * animation plays once. When a chunk starts a sequence, the dialog triggers "SeqOutro" and, when
 * the animation completes, resets the scene's dynamic objects, plays the next task and closes.
 */
using Quavinix;
using Quavinix.DecoratorMetaGame;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Task Dialog
/// </summary>
public class TaskDialog : OverlayUIDialog
{
    public TextMeshProUGUI ZoneName;
    public TextMeshProUGUI QuestName;
    public Transform QuestLeftContainer;
    public Transform QuestRightContainer;
    public Image QuestProgressBar;

    /// <summary>
    /// Set only when the quest names a left or right prefab; otherwise these keep whatever value
    /// they already had.
    /// </summary>
    private GameObject _questLeftObject;
    private GameObject _questRightObject;

    public GameObject TaskPrefab;
    public GameObject WatchToEarnPrefab;
    public GameObject TaskContainer;
    /// <summary>
    /// ProgressFillDuration is the length of the LeanTween fill in FillQuestProgress;
    /// ProgressFillDelay is how long Updater waits before starting it.
    /// </summary>
    public float ProgressFillDuration;
    public float ProgressFillDelay;
    public Animator ProgressBarAnimator;

    public string ProgressAnimTrigger;

    /// <summary>
    /// Holds every spawned task chunk and the watch-to-earn view, so InternalCloseDialog can
    /// destroy them all.
    /// </summary>
    private readonly List<GameObject> _taskChunks = new List<GameObject>();
    private Animator _animator;

    private const string CRYSTAL_FTUE = "Crystals";

    /// <summary>
    /// Construct
    /// </summary>
    public override void Construct()
    {
        // The dialog's own Animator drives "SeqOutro" and carries the AnimationCallback behaviour
        // that leads to OnFadedToBlack.
        _animator = GetComponent<Animator>();
    }

    protected override void InternalShowDialog()
    {
        var playerModel = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel();

        QuestModel quest = GlobalGameDataManager.MetaQuestsModel.FindQuest(playerModel.CurrentActiveQuestGUID);

        ZoneName.text = DecoratorMetaPlayer.Instance.Scene.DisplayName;
        QuestName.text = quest.DisplayName;

        // Pending completions mean progress has just grown, so the bar is animated after a delay;
        // otherwise it is set straight to the current value.
        if (playerModel.PendingCompletedTaskUI.Count > 0)
        {
            Updater.ExecuteDelayed(FillQuestProgress, ProgressFillDelay);
        }
        else
        {
            QuestProgressBar.fillAmount = quest.GetQuestProgress();
        }

        if (quest.UIPrefabAssetLeft != string.Empty)
        {
            var questLeftPrefab = AssetManager.LoadAsset<GameObject>("meta", quest.UIPrefabAssetLeft);
            _questLeftObject = Instantiate(questLeftPrefab, QuestLeftContainer);
        }

        if (quest.UIPrefabAssetRight != string.Empty)
        {
            var questRightPrefab = AssetManager.LoadAsset<GameObject>("meta", quest.UIPrefabAssetRight);
            _questRightObject = Instantiate(questRightPrefab, QuestRightContainer);
        }

        // With no completions pending, the unlock list is emptied before any chunk is built.
        // GetChunkState then returns Add for no key, so unlock animations play only alongside
        // completions.
        if (playerModel.PendingCompletedTaskUI.Count == 0)
        {
            playerModel.PendingUnlockTaskUI.Clear();
        }

        // Completed keys go first and current tasks second, then SortTasks orders the combined
        // list by zone and index.
        List<string> taskKeys = new List<string>();
        taskKeys.AddRange(playerModel.PendingCompletedTaskUI);
        taskKeys.AddRange(playerModel.CurrentTasks);
        taskKeys.Sort(SortTasks);

        foreach (var taskKey in taskKeys)
        {
            DecoratorMetaTaskModel taskModel = GlobalGameDataManager.MetaTasksModel.FindTask(taskKey);
            GameObject newTask = Instantiate(TaskPrefab, TaskContainer.transform);
            newTask.name = string.Format("TaskChunk: {0}", taskKey);
            _taskChunks.Add(newTask);
            TaskChunk taskChunk = newTask.GetComponent<TaskChunk>();
            // Each chunk gets its state and matching completion callback, plus OnSequenceStarted
            // for when its action button starts a sequence.
            taskChunk.Initialize(taskModel, GetChunkState(taskKey), GetChunkCallback(taskKey), OnSequenceStarted);
        }

        GlobalGameDataManager.PlayNextStepFTUEDialog(CRYSTAL_FTUE, null);

        var adsManager = BaseManager<AdsManager>.Instance;
        // The watch-to-earn view is added after all task chunks, so it sits last in the container.
        // It is tracked in _taskChunks so closing destroys it too.
        if (adsManager.CanShowAd(playerModel.AdsWatched, playerModel.AdWatchTimestamp))
        {
            WatchToEarnView newView = Instantiate(WatchToEarnPrefab, TaskContainer.transform).GetComponent<WatchToEarnView>();
            _taskChunks.Add(newView.gameObject);
            newView.Initialize();
        }
    }

    protected override void InternalCloseDialog()
    {
        // Destroying every spawned row and clearing the list means the next show rebuilds from an
        // empty container.
        foreach (var task in _taskChunks)
        {
            Destroy(task);
        }

        _taskChunks.Clear();
        
        DestroyObject(_questLeftObject);
        DestroyObject(_questRightObject);
    }

    #region Button References

    // Button action called from the close button
    public void OnClosePressed()
    {
        HugoPlayerDataManager dataManager = BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager;
        var playerModel = dataManager.GetPlayerModel();
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
        UIDialogManager.CloseDialog(DialogKey);
    }

    #endregion

    private void OnSequenceStarted()
    {
        var playerModel = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel();
        QuestModel quest = GlobalGameDataManager.MetaQuestsModel.FindQuest(playerModel.CurrentActiveQuestGUID);

        // A completed quest is recorded as pending before the outro plays, so it is set before
        // TaskManager.PlayNextTask runs in OnFadedToBlack.
        if (quest.GetQuestComplete())
        {
            playerModel.PendingCompletedQuestGUID = playerModel.CurrentActiveQuestGUID;
        }

        // The handler is attached before the trigger is set, so the completion of "SeqOutro"
        // reaches OnFadedToBlack.
        ConnectAnimCallback();
        _animator.SetTrigger("SeqOutro");
    }

    private void OnFadedToBlack()
    {
        DecoratorMetaPlayer.Instance.View.ResetDynamicObjects(
            (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel());

        TaskManager manager = BaseManager<TaskManager>.Instance;
        manager.PlayNextTask();

        // The handler is detached before closing, so a later animation completion on the same
        // Animator does not run it again.
        DisconnectAnimCallback();
        UIDialogManager.CloseDialog(DialogKey);
    }

    private void ConnectAnimCallback()
    {
        AnimationCallback cb = _animator.GetBehaviour<AnimationCallback>();
        if (cb != null)
        {
            // This adds one more subscription on each call. Each sequence start adds one, and
            // OnFadedToBlack removes it.
            cb.OnAnimationComplete += OnFadedToBlack;
        }
    }

    private void DisconnectAnimCallback()
    {
        AnimationCallback cb = _animator.GetBehaviour<AnimationCallback>();
        if (cb != null)
        {
            cb.OnAnimationComplete -= OnFadedToBlack;
        }
    }

    private void FillQuestProgress()
    {
        var playerModel = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel();
        QuestModel quest = GlobalGameDataManager.MetaQuestsModel.FindQuest(playerModel.CurrentActiveQuestGUID);
        
        ProgressBarAnimator.SetTrigger(ProgressAnimTrigger);
        // The tween runs from GetQuestProgress(-1) to GetQuestProgress() over ProgressFillDuration
        // with an ease-out-cubic curve, writing each value to the bar's fillAmount.
        LeanTween.value(quest.GetQuestProgress(-1), quest.GetQuestProgress(), ProgressFillDuration).setOnUpdate((float value) =>
        {
            QuestProgressBar.fillAmount = value;
        }).setEase(LeanTweenType.easeOutCubic);
    }

    private void OnTaskRemoveAnimComplete(TaskChunk taskChunk)
    {
        var playerModel = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel();
        // The key is removed and the data saved right away, so the removal animation does not
        // replay on the next open; then the row is untracked and destroyed.
        playerModel.PendingCompletedTaskUI.Remove(taskChunk.TaskModel.Key);
        BaseManager<PlayerDataManager>.Instance.SaveData(true);

        _taskChunks.Remove(taskChunk.gameObject);
        DestroyObject(taskChunk.gameObject);
    }

    private void OnTaskAddAnimComplete(TaskChunk taskChunk)
    {
        var playerModel = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel();
        // The key leaves the unlock list and the data is saved, so the add animation plays only
        // once. The row itself stays.
        playerModel.PendingUnlockTaskUI.Remove(taskChunk.TaskModel.Key);
        BaseManager<PlayerDataManager>.Instance.SaveData(true);
    }

    private void OnSubtaskProgressAnimComplete(TaskChunk taskChunk)
    {
        var playerModel = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel();
        // The key leaves the subtask-progress list and the data is saved; the row stays in place.
        playerModel.PendingSubTaskProgressUI.Remove(taskChunk.TaskModel.Key);
        BaseManager<PlayerDataManager>.Instance.SaveData(true);
    }

    private TaskChunk.ChunkState GetChunkState(string taskKey)
    {
        var playerModel = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel();
        // The order of checks sets the priority: a key in both the completed and unlock lists is
        // Complete, and one in no list is Active.
        if (playerModel.PendingCompletedTaskUI.Contains(taskKey))
        {
            return TaskChunk.ChunkState.Complete;
        }

        if (playerModel.PendingUnlockTaskUI.Contains(taskKey))
        {
            return TaskChunk.ChunkState.Add;
        }

        if (playerModel.PendingSubTaskProgressUI.Contains(taskKey))
        {
            return TaskChunk.ChunkState.SubtaskProgress;
        }

        return TaskChunk.ChunkState.Active;
    }

    /// <summary>
    /// Uses the same list order as GetChunkState, so each state gets its matching handler. Active
    /// chunks get null and report nothing back.
    /// </summary>
    private Action<TaskChunk> GetChunkCallback(string taskKey)
    {
        var playerModel = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel();
        if (playerModel.PendingCompletedTaskUI.Contains(taskKey))
        {
            return OnTaskRemoveAnimComplete;
        }

        if (playerModel.PendingUnlockTaskUI.Contains(taskKey))
        {
            return OnTaskAddAnimComplete;
        }

        if (playerModel.PendingSubTaskProgressUI.Contains(taskKey))
        {
            return OnSubtaskProgressAnimComplete;
        }

        return null;
    }

    /// <summary>
    /// Keys are parsed as "zone.index" integers, so "2.10" sorts after "2.9" (10 &gt; 9), unlike a
    /// string compare. A part that is not a number makes Convert.ToInt32 throw; a key without a dot
    /// throws IndexOutOfRangeException; parts after the second are ignored.
    /// </summary>
    private int SortTasks(string v1, string v2)
    {
        var task1 = v1.Split(new char[] { '.' });
        var zoneIdx1 = Convert.ToInt32(task1[0]);
        var idx1 = Convert.ToInt32(task1[1]);

        var task2 = v2.Split(new char[] { '.' });
        var zoneIdx2 = Convert.ToInt32(task2[0]);
        var idx2 = Convert.ToInt32(task2[1]);

        if (zoneIdx1 < zoneIdx2)
        {
            return -1;
        }

        if (zoneIdx1 == zoneIdx2)
        {
            if (idx1 < idx2)
            {
                return -1;
            }

            if (idx1 == idx2)
            {
                return 0;
            }
        }

        // Reached when the first zone is larger, or when the zones are equal and the first index
        // is larger.
        return 1;
    }
}
