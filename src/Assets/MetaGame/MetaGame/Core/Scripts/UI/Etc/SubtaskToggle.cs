/*
 * Drives the checkmark for one subtask. Initialize sets an animated or idle on-state trigger only
 * when the toggle is enabled. When animating, it subscribes once to the Animator's
 * AnimationCallback and forwards its completion to the callback it was given.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SubtaskToggle : MonoBehaviour
{
    public Image Checkmark;
    public string CheckAnimOnTrigger; // Animation when toggle to on (animate to on)
    public string CheckIdleOnTrigger; // Animation when toggle to on (just on)

    private Animator _animator;
    private Action _animCallback;

    public void Initialize(bool enable, bool animate, Action animCallback)
    {
        _animator = GetComponent<Animator>();
        // A disabled toggle, or one without an Animator, sets no trigger and stays in the
        // Animator's default state.
        if (_animator && enable)
        {
            if (animate)
            {
                _animator.SetTrigger(CheckAnimOnTrigger);
                ConnectAnimCallback();
            }
            else
            {
                _animator.SetTrigger(CheckIdleOnTrigger);
            }
        }

        // The callback is stored after the subscription, which is fine because it can only run
        // once the animation ends. It runs only on the animated path.
        _animCallback = animCallback;
    }

    private void ConnectAnimCallback()
    {
        AnimationCallback cb = _animator.GetBehaviour<AnimationCallback>();
        if (cb != null)
        {
            cb.OnAnimationComplete += OnAnimComplete;
        }
    }

    private void DisconnectAnimCallback()
    {
        AnimationCallback cb = _animator.GetBehaviour<AnimationCallback>();
        if (cb != null)
        {
            cb.OnAnimationComplete -= OnAnimComplete;
        }
    }

    private void OnAnimComplete()
    {
        // Unsubscribing first makes this a one-shot, so a later animation completion does not call
        // the callback again.
        DisconnectAnimCallback();

        if (_animCallback != null)
        {
            _animCallback();
        }
    }
}
