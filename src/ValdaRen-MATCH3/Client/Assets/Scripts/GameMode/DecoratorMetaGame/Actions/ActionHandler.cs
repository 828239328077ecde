/*
 * Builds and runs scripted scene actions for one loaded scene. CreateAction looks up a model by
 * key, first among the scene's single actions and then among its sequences, and wraps it in the
 * concrete action class for its type. PlaySequence or PlayAction then starts that action and
 * subscribes OnActionComplete to its ActionComplete delegate. On finish, OnActionComplete
 * unsubscribes, disposes the action and calls either the per-action callback or the sequence
 * callback. Initialize must run before any lookup, since GetActionModel reads Scene, and only one
 * action reference is held at a time.
 */
using Quavinix;
using Quavinix.DecoratorMetaGame;
using UnityEngine;

public class ActionHandler: MonoBehaviour
{
    public SceneModel Scene { get; private set; }
    /// <summary>
    /// The action last passed to PlayAction; OnActionComplete and StopCurrentAction act on this one
    /// only, so playing another replaces it.
    /// </summary>
    private BaseAction _currentAction;
    /// <summary>
    /// Set by PlaySequence and fired when the played action completes, unless a per-action callback
    /// is also set.
    /// </summary>
    private System.Action _SequenceComplete;
    /// <summary>
    /// Set by PlayAction when it gets a callback; it takes priority over the sequence callback in
    /// OnActionComplete.
    /// </summary>
    private System.Action _ActionComplete;

    public void Initialize(SceneModel scene)
    {
        Scene = scene;
    }

    public BaseAction CreateAction(string actionKey)
    {
        // Stays null when the key is unknown or the type has no case below; PlayAction then does
        // nothing with it.
        BaseAction action = null;

        DecoratorMetaSceneSequenceBaseActionModel actionModel = GetActionModel(actionKey);

        if (actionModel == null)
            return action;

        switch (actionModel.ActionType)
        {
            // Each `as` cast yields null if the model's runtime class does not match its
            // ActionType.
            case DecoratorMetaSceneSequenceBaseActionModel.ActionTypes.Animation:
                action = new AnimationAction(actionModel as DecoratorMetaSceneSequenceAnimationActionModel);
                break;
            case DecoratorMetaSceneSequenceBaseActionModel.ActionTypes.MoveScaleRotate:
                action = new MoveScaleRotateAction(actionModel as DecoratorMetaSceneSequenceMoveScaleRotateActionModel);
                break;
            case DecoratorMetaSceneSequenceBaseActionModel.ActionTypes.NavMesh:
                action = new NavMeshAction(actionModel as DecoratorMetaSceneSequenceNavMeshActionModel);
                break;
            case DecoratorMetaSceneSequenceBaseActionModel.ActionTypes.None:
                action = new BaseAction();
                break;
            case DecoratorMetaSceneSequenceBaseActionModel.ActionTypes.Sequence:
                // The sequence case is the only one that passes this handler to the new action.
                action = new SequenceAction(actionModel as DecoratorMetaSceneSequenceActionModel, this);
                break;
            case DecoratorMetaSceneSequenceBaseActionModel.ActionTypes.Timeline:
                action = new TimelineAction(actionModel as DecoratorMetaSceneSequenceTimelineActionModel);
                break;
            case DecoratorMetaSceneSequenceBaseActionModel.ActionTypes.SFX:
                action = new SFXAction(actionModel as DecoratorMetaSceneSequenceSFXActionModel);
                break;
            case DecoratorMetaSceneSequenceBaseActionModel.ActionTypes.VFX:
                action = new VFXAction(actionModel as DecoratorMetaSceneSequenceVFXActionModel);
                break;
            case DecoratorMetaSceneSequenceBaseActionModel.ActionTypes.PlayerName:
                action = new PlayerNameAction(actionModel as DecoratorMetaSceneSequencePlayerNameActionModel);
                break;
            case DecoratorMetaSceneSequenceBaseActionModel.ActionTypes.UIDialog:
                action = new UIDialogAction(actionModel as DecoratorMetaSceneSequenceUIDialogActionModel);
                break;
            case DecoratorMetaSceneSequenceBaseActionModel.ActionTypes.Conversation:
                action = new ConversationAction(actionModel as DecoratorMetaSceneSequenceConversationActionModel);
                break;
        }

        return action;
    }

    /// <summary>
    /// Linear search of both lists: a key present in both resolves to the single action, since
    /// Scene.Actions is searched first; returns null when neither list matches.
    /// </summary>
    public DecoratorMetaSceneSequenceBaseActionModel GetActionModel(string actionKey)
    {
        foreach (DecoratorMetaSceneSequenceBaseActionModel action in Scene.Actions)
        {
            if (action.Key == actionKey)
            {
                return action;
            }
        }

        foreach (DecoratorMetaSceneSequenceActionModel sequenceAction in Scene.Sequences)
        {
            if (sequenceAction.Key == actionKey)
            {
                return sequenceAction;
            }
        }

        return null;
    }

    public void PlaySequence(string actionKey, System.Action   completionCallback)
    {
        // Clearing _ActionComplete makes the sequence callback the one OnActionComplete fires,
        // unless a later PlayAction call supplies its own.
        _SequenceComplete = completionCallback;
        _ActionComplete = null;
        // An empty key means there is no sequence to play, so the callback fires at once, inside
        // this call.
        if (actionKey == string.Empty)
        {
            _SequenceComplete();
            return;
        }

        // For an unknown key CreateAction returns null and PlayAction does nothing, so the
        // completion callback is not called.
        PlayAction(CreateAction(actionKey));
    }

    public void PlayAction(BaseAction action, System.Action actionComplete = null)
    {
        _currentAction = action;
        if (_currentAction != null)
        {
            // Both branches subscribe the same handler; a supplied callback is stored, and a null
            // one leaves any earlier _ActionComplete in place.
            if (actionComplete != null)
            {
                _ActionComplete = actionComplete;
                _currentAction.ActionComplete += OnActionComplete;
            }
            else
            {
                _currentAction.ActionComplete += OnActionComplete;
            }

            _currentAction.PlayAction();
        }
    }

    public void StopCurrentAction()
    {
        // Stop clears the action's ActionComplete delegate, so no completion callback fires for it
        // afterwards.
        if (_currentAction != null)
        {
            _currentAction.Stop();
            _currentAction = null;
        }
    }

    public void OnActionComplete()
    {
        Log.Show(Log.SEQUENCE_ACTION_CHANNEL, "Overall Action Done", null);

        // The per-action callback wins over the sequence callback. Neither is cleared here, so a
        // later completion with no new callback fires the same one again.
        if (_ActionComplete != null)
        {
            _currentAction.ActionComplete -= OnActionComplete;
            _currentAction.Dispose();
            _ActionComplete();
        }
        else if (_SequenceComplete != null)
        {
            _currentAction.ActionComplete -= OnActionComplete;
            _currentAction.Dispose();
            _SequenceComplete();
            
        }
    }
}
