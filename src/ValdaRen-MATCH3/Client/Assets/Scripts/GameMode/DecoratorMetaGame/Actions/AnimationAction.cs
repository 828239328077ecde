/*
 * Plays an animation on a scene object's Animator by loading a clip from a bundle into a new
 * override controller and firing a trigger. Internal_PlayAction clears the action toggle, finds
 * the target's view and Animator, rebuilds an override controller from the current clips, and asks
 * the view to load the bundle clip into it. If the action is blocking, it arms the Animator's
 * AnimationCallback. Blocking actions complete when that callback calls OnAnimationComplete;
 * non-blocking actions, a missing target or Animator, and failed loads complete at once. The base
 * class defers the completion itself by a frame.
 */
using System.Collections.Generic;
using Quavinix.DecoratorMetaGame;
using UnityEngine;
using System;

public class AnimationAction: BaseAction
{
    /// <summary>
    /// Count of animation callbacks still awaited; zero at the end of Internal_PlayAction means the
    /// action completes immediately.
    /// </summary>
    private int _pendingAnimCount;
    /// <summary>
    /// Animator layer index for the model's layer name; it stays -1 when no layer matches, which
    /// skips every layer weight change.
    /// </summary>
    private int _layerIndex = -1;

    public AnimationAction(DecoratorMetaSceneSequenceAnimationActionModel data)
    {
        _data = data;
    }

    public override void Internal_PlayAction()
    {
        base.Internal_PlayAction();

        DecoratorMetaSceneSequenceAnimationActionModel actionData = _data as DecoratorMetaSceneSequenceAnimationActionModel;
        // Resetting the toggle lets the base class fire ActionComplete again when this instance is
        // played.
        GetToggle().SetValue(false);

        _pendingAnimCount = 0;
        GameObject target = DecoratorMetaPlayer.Instance.View.Factory.RequestAsset(actionData.TargetObjectKey);
        if (!target)
        {
            OnActionComplete();
            return;
        }

        ZoneObjectView view = target.GetComponent<ZoneObjectView>();
        Animator animator = view != null ? view.Animator : null;

        if (animator != null)
        {
            // Built on the Animator's current controller, so clips not replaced by the bundle load
            // keep their mapping.
            AnimatorOverrideController controller = new AnimatorOverrideController(animator.runtimeAnimatorController);

            _layerIndex = animator.GetLayerIndex(actionData.AnimationLayer);

            //Setup clips for preplaced objects
            List<string> fileNames = new List<string>();
            // Collects the clip names in the order the override controller lists them; they are
            // paired by index with the runtime controller's clips below.
            foreach (AnimationClip clip in controller.animationClips)
            {
                fileNames.Add(clip.name);
            }

            string[] fileArray = fileNames.ToArray();

            // Maps each original clip to itself by index. For example, names [Idle, Walk] give
            // controller["Idle"] = Idle and controller["Walk"] = Walk.
            for (int i = 0; i < animator.runtimeAnimatorController.animationClips.Length; i++)
            {
                AnimationClip newClip = animator.runtimeAnimatorController.animationClips[i];
                controller[((string)fileArray.GetValue(i))] = newClip;
            }

            bool bundleLoadSuccess = false;

            var zoneView = target.GetComponent<Quavinix.DecoratorMetaGame.ZoneObjectView>();
            if (zoneView != null)
            {
                bundleLoadSuccess = zoneView.LoadAnimation(actionData.AssetKey, actionData.AnimationKey, controller);

                //Unable to assign new asset bundle clips unless the animator controller is updated
                animator.runtimeAnimatorController = controller;
            }
            
            if (bundleLoadSuccess)
            {
                AnimationCallback callback = animator.GetBehaviour<AnimationCallback>();
                // Only blocking actions wait. The callback is matched by state name and its
                // function is overwritten, so the behaviour serves one action at a time.
                if (callback != null && actionData.isBlocking)
                {
                    _pendingAnimCount++;
                    //Potential issue - If two actions use the same behavior, it will mistrigger based on state name
                    callback.CallbackRequested = true;
                    callback.CallbackFunc = OnAnimationComplete;
                    callback.StateName = actionData.AnimationStateName;
                }

                // Full weight lets the chosen layer drive the pose; OnAnimationComplete may set it
                // back to 0.
                if (_layerIndex != -1)
                {
                    animator.SetLayerWeight(_layerIndex, 1);
                }

                // An empty trigger key loads the clip without firing any trigger.
                if (actionData.TriggerKey != string.Empty)
                {
                    animator.SetTrigger(actionData.TriggerKey);
                }
            }
        }
        else
        {
            OnActionComplete();
        }

        if (_pendingAnimCount == 0)
        {
            OnActionComplete();
        }
    }

    public void OnAnimationClipComplete(GameObject go)
    {
        go.GetComponent<AnimationCompleteEvent>().OnComplete -= OnAnimationClipComplete;
        UnityEngine.Object.Destroy(go.GetComponent<Animation>());
        UnityEngine.Object.Destroy(go.GetComponent<AnimationCompleteEvent>());
        OnActionComplete();
    }

    public void OnAnimationComplete(Animator animator)
    {
        DecoratorMetaSceneSequenceAnimationActionModel actionData = _data as DecoratorMetaSceneSequenceAnimationActionModel;

        // The weight returns to 0 only when a layer was found and the model asks for the reset.
        if (_layerIndex != -1 &&  actionData.ResetLayerWeight)
        {
            animator.SetLayerWeight(_layerIndex, 0);
        }

        // Disarms the shared behaviour, so a later pass through the state does not call back into
        // this action.
        AnimationCallback callback = animator.GetBehaviour<AnimationCallback>();
        if (callback != null)
        {
            _pendingAnimCount--;
            callback.CallbackRequested = false;
            callback.CallbackFunc = null;
            callback.StateName = string.Empty;
        }

        OnActionComplete();
    }

    public override void OnActionComplete()
    {
        base.OnActionComplete();
    }
}
