/*
 * A state-machine behaviour that works with the other AnimationCallback instances on the same
 * Animator to deliver two kinds of notice. A one-shot CallbackFunc runs on the exit of a state
 * whose name was put in StateName. OnAnimationComplete comes from untracked exits: the first marks
 * every instance, the next entry stamps them all with the Animator's hash code, and the following
 * untracked exit with a matching stamp clears the marks and raises the event on every instance.
 */
using System;
using UnityEngine;

public class AnimationCallback : StateMachineBehaviour
{
    public event Action OnAnimationComplete;
    public Action<Animator> CallbackFunc;

    public string StateName = string.Empty;

    public bool CallbackRequested;

    private bool stateExitComplete = false;
    private int stateHash = 0;
    private bool hasStarted = false;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        AnimationCallback[] callbacks = animator.GetBehaviours<AnimationCallback>();

        foreach (AnimationCallback callback in callbacks)
        {
            // StateName is one-shot, cleared on a match; hasStarted is set on the instance
            // receiving this call, not on the matching one.
            if (callback.StateName != string.Empty && Animator.StringToHash(callback.StateName) == stateInfo.shortNameHash)
            {
                hasStarted = true;
                callback.StateName = string.Empty;
            }
        }
        
        if (stateExitComplete)
        {
            foreach (var callback in callbacks)
            {
                callback.stateHash = animator.GetHashCode();
            }
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (hasStarted)
        {
            hasStarted = false;
            AnimationCallback[] callbacks = animator.GetBehaviours<AnimationCallback>();

            foreach (AnimationCallback callback in callbacks)
            {
                // Only the first non-null CallbackFunc is invoked and cleared; any others wait for
                // a later named-state exit.
                if (callback.CallbackFunc != null)
                {
                    callback.CallbackFunc(animator);
                    callback.CallbackFunc = null;
                    break;
                }
            }
        }
        else
        {
            AnimationCallback[] callbacks = animator.GetBehaviours<AnimationCallback>();
            if (!stateExitComplete)
            {
                foreach (var callback in callbacks)
                {
                    callback.stateExitComplete = true;
                }
            }
            else
            {
                foreach (var callback in callbacks)
                {
                    // The inner loop resets every stateHash to zero, so later outer iterations no
                    // longer match a nonzero Animator hash code.
                    if (callback.stateHash == animator.GetHashCode())
                    {
                        foreach (var cb in callbacks)
                        {
                            cb.stateExitComplete = false;
                            cb.stateHash = 0;
                            if (cb.OnAnimationComplete != null) cb.OnAnimationComplete();
                        }
                    }
                }
            }
        }
    }

    // OnStateMachineEnter is called when entering a state machine via its Entry Node
    override public void OnStateMachineEnter(Animator animator, int stateMachinePathHash, UnityEngine.Animations.AnimatorControllerPlayable controller)
    {
        base.OnStateMachineEnter(animator, stateMachinePathHash, controller);
    }

    // OnStateMachineExit is called when exiting a state machine via its Exit Node
    override public void OnStateMachineExit(Animator animator, int stateMachinePathHash, UnityEngine.Animations.AnimatorControllerPlayable controller)
    {
        base.OnStateMachineExit(animator, stateMachinePathHash, controller);
    }
}
