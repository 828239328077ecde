/*
 * Drives a pooled beam's animation and relays its timing back to the caller. Trigger stores a hit
 * callback and a completion callback and fires the "Activated" animator trigger. Animation clip
 * events then call _HitTarget and _BeamFinished, which invoke those callbacks.
 */
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
    [RequireComponent(typeof(Animator))]
    public class BeamView : BaseElementView
    {
        public float BeamLength;
        public GameObject CodeAnchor;

        public Animator Animator;

        private System.Action _onHitCallback;
        private System.Action _onCompleteCallback;

        public BeamView() : base()
        {
        }

        protected override void CustomDispose()
        {

        }

        /// <summary>
        /// Resets the anchor to the world origin with no rotation and unit local scale, so a pooled
        /// beam starts from a clean transform.
        /// </summary>
        protected override void InternalFactoryCreation()
        {
            CodeAnchor.transform.position = Vector3.zero;
            CodeAnchor.transform.eulerAngles = Vector3.zero;
            CodeAnchor.transform.localScale = Vector3.one;
        }

        public void Trigger(System.Action onHit, System.Action onComplete)
        {
            // Each call replaces the previous callbacks; a clip event that arrives before the
            // first Trigger would invoke null.
            _onHitCallback = onHit;
            _onCompleteCallback = onComplete;
            Animator.SetTrigger("Activated");
        }

        // Called via animation clip
        public void _HitTarget()
        {
            _onHitCallback();
        }

        // Called via animation clip
        public void _BeamFinished()
        {
            _onCompleteCallback();
        }
    }
}
