/*
 * Confirm-or-close dialog that reports the choice through the optional OnConfirm and OnClose
 * actions. Each press removes its own button listener, asks the manager to close the dialog, then
 * runs its action.
 */
using UnityEngine.Events;
using UnityEngine.UI;
using System;

public class FTUEDialog : OverlayUIDialog
{
    public Button CloseButton;
    public Button ConfirmButton;
    public Action OnConfirm;
    public Action OnClose;
    public override void Construct()
    {
    }
    protected override void InternalShowDialog()
    {
        if (CloseButton)
        {
            CloseButton.onClick.AddListener(OnClosePressed);
        }

        if (ConfirmButton)
        {
            ConfirmButton.onClick.AddListener(OnConfirmPressed);
        }
    }

    //Button events
    public void OnClosePressed()
    {
        if (CloseButton)
        {
            CloseButton.onClick.RemoveListener(OnClosePressed);
        }

        // The close is requested before OnClose runs.
        UIDialogManager.CloseDialog(DialogKey);
        if (OnClose != null)
        {
            OnClose();
        }
    }

    public void OnConfirmPressed()
    {
        if (ConfirmButton)
        {
            ConfirmButton.onClick.RemoveListener(OnConfirmPressed);
        }

        UIDialogManager.CloseDialog(DialogKey);
        if (OnConfirm != null)
        {
            // Runs the action only if a caller assigned one; with none set, confirming just
            // closes.
            OnConfirm();
        }
    }
}
