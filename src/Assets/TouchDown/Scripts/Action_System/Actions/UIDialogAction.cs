/*
 * Shows a dialog by name, loading it first through the UIDialogManager, and completes when that
 * dialog raises OnDialogClosed, or at once if no dialog is returned.
 */
using Quavinix;
using Quavinix.DecoratorMetaGame;

public class UIDialogAction : BaseAction
{
    #region Private Variables
    private OverlayUIDialog _dialog;
    #endregion

    #region Constructor
    public UIDialogAction(DecoratorMetaSceneSequenceUIDialogActionModel data)
    {
        _data = data;
    }
    #endregion

    #region Public Inherited Functions
    public override void Internal_PlayAction()
    {
        var dialogData = _data as DecoratorMetaSceneSequenceUIDialogActionModel;
        BaseManager<UIDialogManager>.Instance.LoadDialog(dialogData.DialogName);
        _dialog = UIDialogManager.ShowDialog(dialogData.DialogName);

        if (_dialog != null)
        {
            _dialog.OnDialogClosed += OnActionComplete;
        }
        else {
            OnActionComplete();
        }
    }
    #endregion

    #region Public Functions
    public override void OnActionComplete()
    {
        if (_dialog != null) {
            // Unhooking and clearing the dialog keeps a later close of the same dialog from
            // completing this action a second time.
            _dialog.OnDialogClosed -= OnActionComplete;
            _dialog = null;
        }
        base.OnActionComplete();
    }
    #endregion
}
