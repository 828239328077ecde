/*
 * Shows a relic element through two Animator triggers, Extract and Collect.
 * InternalFactoryCreation caches the Animator and CustomDispose clears it, so the Trigger methods
 * work only between those two calls.
 */
using UnityEngine;
using static Quavinix.MatchThreeGame.Match3;

namespace Quavinix.MatchThreeGame
{
    [RequireComponent( typeof( Animator ) )]
    public class RelicElementView : BaseElementView
    {
		public GameObject CodeAnchor;

        public Animator Animator { get; private set; }

		/// <summary>
		/// Null when Element is not a RelicElement, because of the as cast.
		/// </summary>
		public RelicElement Relic
        {
            get
            {
                return Element as RelicElement;
            }
        }

		static int TRIGGER_EXTRACT = Animator.StringToHash( "Extract" );
		static int TRIGGER_COLLECT = Animator.StringToHash( "Collect" );

        protected override void CustomDispose()
        {
            Animator = null;
        }

        protected override void InternalFactoryCreation()
        {
            Animator = GetComponent<Animator>();
        }

        public void TriggerExtract()
        {
            Animator.SetTrigger( TRIGGER_EXTRACT );
        }

        public void TriggerCollect()
        {
            Animator.SetTrigger( TRIGGER_COLLECT );
        }
    }
}
