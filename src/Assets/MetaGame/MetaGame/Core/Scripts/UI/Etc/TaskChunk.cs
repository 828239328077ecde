/*
 * Renders one task row in TaskDialog. Initialize shows the name and the active subtask's cost,
 * creates one toggle per subtask when there is more than one, and starts the animation for its
 * ChunkState. Add and Complete wait for the AnimationCallback and then report through the remove
 * callback; SubtaskProgress reports through the checkmark toggle that animates. Pressing the
 * action button checks crystals against the cost and plays the click animation. When that ends, it
 * subtracts crystals, queues the subtask's sequences in TaskManager, logs the start and calls the
 * start callback.
 */
using Quavinix;
using Quavinix.DecoratorMetaGame;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TaskChunk : MonoBehaviour
{
    public enum ChunkState
    {
        Complete,
        Active,
        SubtaskProgress,
        Add,
    }

    public Image TaskImage; 
    public TextMeshProUGUI TaskName;
    public TextMeshProUGUI TaskCost;
    public TextMeshProUGUI AnimatedTaskCost;

    public GameObject SubtaskTogglePrefab;
    public GameObject SubtaskContainer;

    public Animator TaskChunkAnimator;
    public string AddTrigger; // Animation when chunk gets added to quest
    public string IdleTrigger;
    public string RemoveTrigger; // Animation when chunk gets removed from quest
    public string ButtonClickTrigger; // Animation when action button is presed

    [HideInInspector]
    public DecoratorMetaTaskModel TaskModel;

    /// <summary>
    /// Called with this chunk for any completion the dialog passed in, whether add, remove or
    /// subtask progress, not only removal.
    /// </summary>
    private Action<TaskChunk> _removeAnimCallback;
    private Action _startSequenceCallback;

    private const string CRYSTAL_FTUE = "Crystals";
    /// <summary>
    /// Blocks repeat presses while the click animation runs. It is reset by Initialize and when
    /// crystals are short.
    /// </summary>
    private bool hasHandledActionPress = false;

    public void Initialize(DecoratorMetaTaskModel taskModel, ChunkState state, Action<TaskChunk> removeAnimComplete, Action startCallback)
    {
        hasHandledActionPress = false;
        TaskModel = taskModel;
        _removeAnimCallback = removeAnimComplete;
        _startSequenceCallback = startCallback;

        TaskName.text = TaskModel.TaskName;
        TaskCost.text = TaskModel.GetActiveSubTask().Cost.ToString();
        AnimatedTaskCost.text = string.Format("-{0}", TaskModel.GetActiveSubTask().Cost.ToString());

        var dataManager = BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager;
        var model = dataManager.GetPlayerModel();

        int currentSubtask;
        // TryGetValue leaves currentSubtask at 0 for a task with no entry, so no toggle shows
        // checked.
        model.CompletedTasks.TryGetValue(TaskModel.Key, out currentSubtask);

        if (TaskModel.SubTasks.Count > 1)
        {
            foreach (var subtask in TaskModel.SubTasks)
            {
                GameObject newSubtask = Instantiate(SubtaskTogglePrefab, SubtaskContainer.transform);
                SubtaskToggle behavior = newSubtask.GetComponentInChildren<SubtaskToggle>();
                // With currentSubtask 2, toggles whose SubTask value is 0 or 1 show checked. Only
                // the one equal to 1 animates, and only in the SubtaskProgress state; that toggle
                // calls back into TriggerRemoveCallback.
                behavior.Initialize(subtask.SubTask.SubTask < currentSubtask,
                    state == ChunkState.SubtaskProgress && subtask.SubTask.SubTask == (currentSubtask - 1), TriggerRemoveCallback);
            }
        }

        switch (state)
        {
            case ChunkState.Complete:
                // The listener is attached before the trigger, so the end of the add or remove
                // animation reaches OnAddRemoveAnimComplete.
                ConnectAnimCallback(OnAddRemoveAnimComplete);
                TaskChunkAnimator.SetTrigger(RemoveTrigger);
                break;
            case ChunkState.Active:
                TaskChunkAnimator.SetTrigger(IdleTrigger);
                break;
            case ChunkState.SubtaskProgress:
                TaskChunkAnimator.SetTrigger(IdleTrigger);
                break;
            case ChunkState.Add:
                ConnectAnimCallback(OnAddRemoveAnimComplete);
                TaskChunkAnimator.SetTrigger(AddTrigger);
                break;
        }
    }

    #region Button References

    public void OnActionButtonPressed()
    {
        if (hasHandledActionPress) return;

        FunnelAnalyticsManager.FireFunnelEvent("02000_task_click");
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");

        hasHandledActionPress = true;
        
        HugoPlayerDataManager dataManager = BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager;
        HugoPlayerModel playerModel = dataManager.GetPlayerModel();
        // Cost is cast to ulong to compare with the crystal amount. Crystals are only taken later,
        // in OnButtonAnimComplete.
        ulong cost = (ulong)TaskModel.GetActiveSubTask().Cost;

        if (playerModel.Amount(InventoryDataModel.InventoryItemType.Crystals) >= cost)
        {
            // Disabling the child Button and keeping the flag set stops a second purchase while
            // the click animation plays.
            gameObject.GetComponentInChildren<Button>().enabled = false;
            GlobalGameDataManager.PlayNextStepFTUEDialog(CRYSTAL_FTUE, null);

            TaskChunkAnimator.SetTrigger(ButtonClickTrigger);
            ConnectAnimCallback(OnButtonAnimComplete);
        }
        else
        {
            // The flag is cleared so the player can press again after getting more crystals.
            hasHandledActionPress = false;
            UIDialogManager.ShowDialog("InsufficientCrystalsDialog");
        }
    }

    #endregion

    private void ConnectAnimCallback(Action callback)
    {
        AnimationCallback cb = TaskChunkAnimator.GetBehaviour<AnimationCallback>();
        if (cb != null)
        {
            cb.OnAnimationComplete += callback;
        }
    }

    private void DisconnectAnimCallback(Action callback)
    {
        AnimationCallback cb = TaskChunkAnimator.GetBehaviour<AnimationCallback>();
        if (cb != null)
        {
            cb.OnAnimationComplete -= callback;
        }
    }

    private void OnButtonAnimComplete()
    {
        // Detaching first keeps this handler from running on the chunk's next animation
        // completion.
        DisconnectAnimCallback(OnButtonAnimComplete);

        // Remove crystals for sequence
        HugoPlayerDataManager dataManager = BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager;
        HugoPlayerModel playerModel = dataManager.GetPlayerModel();
        // The charge uses the active subtask's cost at animation end, read again from TaskModel
        // rather than the value checked on press.
        dataManager.SubtractCrystals((ulong)TaskModel.GetActiveSubTask().Cost);

        DecoratorMetaSubTaskModel subTaskModel = TaskModel.GetActiveSubTask();
        TaskManager taskMgr = BaseManager<TaskManager>.Instance;
        taskMgr.AddSequences(TaskModel, subTaskModel);

        HugoAnalyticsHelper.LogTaskStart(TaskModel.Key, subTaskModel.SubTask.SubTask, playerModel);

        if (_startSequenceCallback != null)
        {
            _startSequenceCallback();
        }
    }

    private void OnAddRemoveAnimComplete()
    {
        DisconnectAnimCallback(OnAddRemoveAnimComplete);
        TriggerRemoveCallback();
    }

    private void TriggerRemoveCallback()
    {
        if (_removeAnimCallback != null)
        {
            // Passes this chunk so the dialog can read TaskModel.Key and, for removals, destroy
            // the row.
            _removeAnimCallback(this);
        }
    }
}
