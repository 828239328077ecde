/*
 * Shows the player-name dialog without its close button and completes when the dialog reports that
 * it closed. If the dialog cannot be shown, the action completes immediately.
 */
using Quavinix.DecoratorMetaGame;
using UnityEngine;

public class PlayerNameAction : BaseAction
{
    private PlayerNameDialog _dialog;

    public PlayerNameAction(DecoratorMetaSceneSequencePlayerNameActionModel data)
    {
        _data = data;
    }

    public override void Internal_PlayAction()
    {
        _dialog = UIDialogManager.ShowDialog("PlayerNameDialog", false) as PlayerNameDialog;

        if (_dialog != null)
        {
            _dialog.OnDialogClosed += OnActionComplete;
            _dialog.HideCloseButton();
        }
        else
        {
            OnActionComplete();
        }
    }

    public override void OnActionComplete()
    {
        // Unsubscribes and drops the dialog, so a later close does not complete this action a
        // second time.
        if (_dialog != null)
        {
            _dialog.OnDialogClosed -= OnActionComplete;
            _dialog = null;
        }

        base.OnActionComplete();
    }
}
