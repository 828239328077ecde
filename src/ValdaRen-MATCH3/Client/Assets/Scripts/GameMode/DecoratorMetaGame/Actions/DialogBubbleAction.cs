/*
 * Looks up a bubble object by the model's target key at construction. When played, it clears the
 * action toggle and completes at once only if that object was not found.
 */
using UnityEngine;

using Quavinix.DecoratorMetaGame;

public class DialogBubbleAction : BaseAction
{
    private GameObject _bubble;
    public DialogBubbleAction(DecoratorMetaSceneSequenceDialogBubbleActionModel data)
    {
        _data = data;
        _bubble = DecoratorMetaPlayer.Instance.View.Factory.RequestAsset(data.TargetObjectKey);
    }

    public override void Internal_PlayAction()
    {
        GetToggle().SetValue(false);

        if(_bubble == null)
        {
            OnActionComplete();
        }
    }

    public override void OnActionComplete()
    {
        base.OnActionComplete();
    }
}
