using Quavinix;
using Quavinix.DecoratorMetaGame;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Task Banner Dialog
/// </summary>
public class TaskBannerDialog : OverlayUIDialog
{
    public TextMeshProUGUI taskName;
    public Image taskIcon;

    /// <summary>
    /// Construct
    /// </summary>
    /// <param name="data">Any dialog Data</param>
    public override void Construct(params object[] data)
    {
        // Ensure dialog is not fullscreen
        _isFullscreen = false;

        // data[0] must be a DecoratorMetaTaskKeyModel. A missing or different first element throws
        // here.
        DecoratorMetaTaskKeyModel taskKey = (DecoratorMetaTaskKeyModel)data[0];

        DecoratorMetaTaskModel task = GlobalGameDataManager.MetaTasksModel.FindTask(taskKey.Key);

        // Load icon
        if (task.TaskImageDirectory != string.Empty && task.TaskImageAssetName != string.Empty)
        {
            // Both fields must be non-empty, but the sprite is loaded from "meta" by asset name
            // alone. TaskImageDirectory is only checked.
            taskIcon.sprite = AssetManager.LoadAsset<Sprite>("meta", task.TaskImageAssetName);
        }

        // Set Name
        taskName.text = task.TaskName;
    }

    protected override void InternalShowDialog()
    {
    }

    protected override void InternalCloseDialog()
    {
    }
}
