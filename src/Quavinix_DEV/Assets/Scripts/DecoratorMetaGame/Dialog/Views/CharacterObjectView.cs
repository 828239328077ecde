/*
 * Builds a zone character. It adds locomotion, a kinematic rigidbody and a trigger capsule sized
 * from the character data, then installs the character's animator override controller and replaces
 * the base idle clip with the current state's idle animation. Internal_Setup does the full build,
 * while Internal_Reset only reapplies the idle override. Clips are looked up first in a
 * scene-specific bundle and then in the shared "meta" bundle.
 */
using UnityEngine;
using UnityEngine.AI;

namespace Quavinix.DecoratorMetaGame
{
    public class CharacterObjectView : ZoneObjectView
    {
        private NavMeshAgent _navAgent = null;
        private CapsuleCollider _collider = null;
        private Rigidbody _rigidbody = null;

        #region ZoneObjectView

        public override void Internal_Initialize(ZoneObjectModel model)
        {
            // no logic to be added atm
        }

        protected override void Internal_Setup(HugoPlayerModel model)
        {
            if (Animator)
            {
                // LocomotionPlayer requires a NavMeshAgent and an Animator, so adding it also adds
                // the agent fetched on the next line.
                Animator.gameObject.AddComponent<LocomotionPlayer>();
                _navAgent = Animator.gameObject.GetComponent<NavMeshAgent>();
                _collider = Animator.gameObject.AddComponent<CapsuleCollider>();
                _rigidbody = Animator.gameObject.AddComponent<Rigidbody>();
                _rigidbody.isKinematic = true;
            }

            // With no Animator these stay null, and agent and collider sizing is skipped.
            if (_navAgent != null && _collider != null)
            {
                _navAgent.radius = Model.CharacterData.AgentRadius;
                _navAgent.height = Model.CharacterData.AgentHeight;
                _navAgent.speed = Model.CharacterData.AgentSpeed;
                // With a radius of 0.4 the agent stops within 0.2 of its goal; LocomotionPlayer's
                // OnAnimatorMove then snaps the character onto the destination.
                _navAgent.stoppingDistance = _navAgent.radius * 0.5f;
                _navAgent.agentTypeID = Model.CharacterData.AgentTypeIndex;

                _collider.radius = _navAgent.radius;
                _collider.height = _navAgent.height;
                // Centring at half height puts the capsule's base at the object's origin; a height
                // of 2 gives a centre y of 1.
                _collider.center = new Vector3(0, _collider.height / 2, 0);
                _collider.isTrigger = true;
            }

            string ownerAssetKey = "Characters/" + Model.AssetFolder;

            // Handle animator controller
            AnimatorOverrideController anmOverride = DecoratorMetaPlayer.Instance.View.Factory.RequestAnimatorOverrideController(Model.AnimatorController, ownerAssetKey);
            RuntimeAnimatorController controller = anmOverride;
            Animator.runtimeAnimatorController = controller;
            // The idle override is built on top of this controller, so the controller must be
            // assigned first.
            TryOverrideBaseIdle();

            if (!string.IsNullOrEmpty(Model.CharacterData.AudioController))
            {
                GameObject audioController = DecoratorMetaPlayer.Instance.View.Factory.RequestAudioControllerPrefab(Model.CharacterData.AudioController, ownerAssetKey);
                if (audioController != null)
                {
                    // setup prefab
                    GameObject instance = Instantiate(audioController, transform);
                    AudioController aComp = instance.GetComponent<AudioController>();
                }
            }
        }

        protected override void Internal_Reset(HugoPlayerModel model)
        {
            TryOverrideBaseIdle();
        }

        public override bool LoadAnimation(string assetKey, string animationKey, AnimatorOverrideController controller)
        {
            AnimationClip anmClip = null;

            // The scene key "Beach_Day" would give the bundle id "metabeachday".
            string sceneBundleId = "meta" + DecoratorMetaPlayer.Instance.Scene.Key.Replace("_", string.Empty).ToLower();
            // The scene bundle is used only if it holds the asset. An empty assetKey skips both
            // loads and assigns null to the slot.
            if (anmClip == null && assetKey != string.Empty && AssetManager.DoesBundleContainAsset(sceneBundleId, assetKey))
            {
                anmClip = AssetManager.LoadAsset<AnimationClip>(sceneBundleId, assetKey);
            }

            if (anmClip == null && assetKey != string.Empty)
            {
                anmClip = AssetManager.LoadAsset<AnimationClip>("meta", assetKey);
            }

            controller[animationKey] = anmClip;

            // The clip converts to bool through Unity's object test, so true means a clip was
            // found.
            return anmClip;
        }

        private void TryOverrideBaseIdle()
        {
            // If the current state has no idle animation, the controller is left as it is.
            string idleAnim = Model.GetCurrentStateIdleAnimation();

            if (!string.IsNullOrEmpty(idleAnim))
            {
                // Each call wraps whatever controller is currently assigned in a new override.
                AnimatorOverrideController baseOverrideController = new AnimatorOverrideController(Animator.runtimeAnimatorController);
                if (baseOverrideController)
                {
                    System.Collections.Generic.List<string> originalClipNames = new System.Collections.Generic.List<string>();
                    foreach (var keyPair in baseOverrideController.animationClips)
                    {
                        originalClipNames.Add(keyPair.name);
                    }

                    // Create an array of the original names for mapping purposes
                    string[] originalNames = originalClipNames.ToArray();

                    // Slots are mapped back to clips by index, which relies on both animationClips
                    // arrays having the same length and order.
                    for (int i = 0; i < Animator.runtimeAnimatorController.animationClips.Length; ++i)
                    {
                        AnimationClip origClip = Animator.runtimeAnimatorController.animationClips[i];
                        baseOverrideController[originalNames[i]] = origClip;
                    }

                    // The Base_Idle_Anim slot takes the state's idle clip before the new
                    // controller is assigned.
                    LoadAnimation(idleAnim, "Base_Idle_Anim", baseOverrideController);
                    Animator.runtimeAnimatorController = baseOverrideController;
                }
            }
        }
        #endregion ZoneObjectView    
    }
}
