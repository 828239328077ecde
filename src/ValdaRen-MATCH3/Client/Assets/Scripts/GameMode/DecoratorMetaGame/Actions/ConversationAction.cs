/*
 * Drives the shared conversation dialog. The dialog is fetched once at construction and shown if
 * it is hidden. It then either continues the current conversation or loads this action's
 * conversation data, with OnActionComplete passed as the finish callback.
 */
using Quavinix.DecoratorMetaGame;
using UnityEngine;

public class ConversationAction: BaseAction
{
    private ConversationDialog _dialog;

    public ConversationAction(DecoratorMetaSceneSequenceConversationActionModel data)
    {
        _data = data;
        _dialog = UIDialogManager.GetLoadedDialog<ConversationDialog>("ConversationDialog");
    }

    public override void Internal_PlayAction()
    {
        DecoratorMetaSceneSequenceConversationActionModel actionData = _data as DecoratorMetaSceneSequenceConversationActionModel;

        if (!_dialog.IsDialogShowing())
            UIDialogManager.ShowDialog("ConversationDialog");

        // Manual advance with no conversation name resumes whatever conversation is already
        // loaded; a named conversation is always loaded fresh.
        if (actionData.ManualAdvance && string.IsNullOrEmpty(actionData.ConversationName))
        {
            _dialog.ContinueConversation(OnActionComplete);
        }
        else
        {
            _dialog.LoadConversationData(actionData, OnActionComplete);
        }
    }
}
