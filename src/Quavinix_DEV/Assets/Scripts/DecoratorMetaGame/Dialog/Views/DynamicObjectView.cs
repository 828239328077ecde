using System.Collections.Generic;
using UnityEngine;

namespace Quavinix.DecoratorMetaGame
{
    public class DynamicObjectView : ZoneObjectView
    {
        #region ZoneObjectView

        public override void Internal_Initialize(ZoneObjectModel model)
        {
            // no logic to be added atm
        }

        protected override void Internal_Setup(HugoPlayerModel model)
        {
            // LoadAnimation builds the same owner key, so both must stay matched.
            string ownerAssetKey = "DynamicObjects/" + Model.AssetFolder;

            // Handle animator controller
            AnimatorOverrideController anmOverride = DecoratorMetaPlayer.Instance.View.Factory.RequestAnimatorOverrideController(Model.AnimatorController, ownerAssetKey);
            RuntimeAnimatorController controller = anmOverride;
            Animator.runtimeAnimatorController = controller;
            UpdateAnimator();
        }

        protected override void Internal_Reset(HugoPlayerModel model)
        {
            UpdateAnimator();
            // Fired after the clips are swapped, so the animator restarts on the new clips.
            Animator.SetTrigger("Reset");
        }

        private void UpdateAnimator()
        {
            // sort animations to ensure that we can rely on the band indices to find the eligible animation
            Model.SortAnimInfoAscending();

            Dictionary <string, string> animation = Model.GetCurrentStateTransitionAnimations();

            // A null map leaves the current controller untouched.
            if (animation != null)
            {
                // Uses the first Animator on this object or its children.
                Animator anm = GetComponentInChildren<Animator>();
                if (anm)
                {
                    // We override the controller clips rather than changing the controller runtime clips because for unknown reasons
                    // overriding the animators runtime clips only causes the animator to break
                    AnimatorOverrideController baseOverrideController = new AnimatorOverrideController(anm.runtimeAnimatorController);
                    if (baseOverrideController)
                    {
                        System.Collections.Generic.List<string> originalClipNames = new System.Collections.Generic.List<string>();
                        foreach (var keyPair in baseOverrideController.animationClips)
                        {
                            originalClipNames.Add(keyPair.name);
                        }

                        // Create an array of the original names for mapping purposes
                        string[] originalNames = originalClipNames.ToArray();

                        // Copies by index, which needs both animationClips arrays to have the same
                        // order and length.
                        for (int i = 0; i < anm.runtimeAnimatorController.animationClips.Length; ++i)
                        {
                            AnimationClip origClip = anm.runtimeAnimatorController.animationClips[i];
                            baseOverrideController[originalNames[i]] = origClip;
                        }

                        // handle loading the clips from the AssetBundle
                        foreach(KeyValuePair<string, string> keyPair in  animation)
                        {
                            LoadAnimation(keyPair.Value, keyPair.Key, baseOverrideController);
                        }

                        anm.runtimeAnimatorController = baseOverrideController;
                    }
                }
            }
        }
        public override bool LoadAnimation(string assetKey, string animationKey, AnimatorOverrideController controller)
        {
            string ownerAssetKey = "DynamicObjects/" + Model.AssetFolder;

            // The requested clip is assigned even when null. The return value reports whether one
            // was found.
            return (controller[animationKey] = DecoratorMetaPlayer.Instance.View.Factory.RequestAnimationClip(assetKey, ownerAssetKey)) != null;
        }
        #endregion ZoneObjectView    
    }
}
