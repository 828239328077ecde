/*
 * Shows a blocker's remaining hit points by firing one of seven animator triggers, HP0 to HP6. It
 * also relays the blocker's animation events as C# events. The shown HP comes from VisualHP, which
 * starts at the blocker's hit points and then changes only through ApplyFatigue, independent of
 * later model changes.
 */
using UnityEngine;
using System;

namespace Quavinix.MatchThreeGame
{
    [RequireComponent(typeof(Animator))]
    public class BlockerView : BaseElementView
    {
        public Animator Animator
        {
            get; private set;
        }

        public BlockerElement Blocker
        {
            get
            {
                return Element as BlockerElement;
            }
        }
        
        // Because blockers may have events, constantly changing hit value can have negative events. Better to just track the VisualHp of the view and transition as needed.
        public int VisualHP
        {
            get; private set; 
        }
        public event Action<BlockerView> BoxRevealContentsEvent;
        public event Action<BlockerView> BoxMobilizeContentsEvent;
        public event Action<BlockerView> FatigueCompleteEvent;
        public event Action<BlockerView> DestroyedEvent;

        /// <summary>
        /// Hashed once per class so SetTrigger does not re-hash the name on each call.
        /// </summary>
        private static int TRIGGER_HP6 = Animator.StringToHash("HP6");
        private static int TRIGGER_HP5 = Animator.StringToHash("HP5");
        private static int TRIGGER_HP4 = Animator.StringToHash("HP4");
        private static int TRIGGER_HP3 = Animator.StringToHash("HP3");
        private static int TRIGGER_HP2 = Animator.StringToHash("HP2");
        private static int TRIGGER_HP1 = Animator.StringToHash("HP1");
        private static int TRIGGER_HP0 = Animator.StringToHash("HP0");

        public BlockerView() : base()
        {
        }

        /// <summary>
        /// Destroys the whole GameObject, not just this component.
        /// </summary>
        protected override void CustomDispose()
        {
            Animator = null;
            Destroy(this.gameObject);
        }

        /// <summary>
        /// VisualHP is seeded from the model here, on each factory creation.
        /// </summary>
        protected override void InternalFactoryCreation()
        {
            Animator = GetComponent<Animator>();
            VisualHP = Blocker.HitPoints;
            SetVisualHP();
        }

        /// <summary>
        /// Reactivates the GameObject and shows the current VisualHP, with the trigger deferred to
        /// the next frame.
        /// </summary>
        public void UnboxBlocker()
        {
            Debug.LogFormat("Gemview Unbox for {0} at [{1},{2}]", Blocker.Type, Blocker.Gem.Row, Blocker.Gem.Col);
            this.gameObject.SetActive(true);
            Updater.ExecuteNextFrame(SetVisualHP);
        }

        /// <summary>
        /// Lowers the shown HP by one. For example, 3 becomes 2 and fires HP2.
        /// </summary>
        public void ApplyFatigue()
        {
            VisualHP--;
            SetVisualHP();
        }

        /// <summary>
        /// Only values 0 through 6 fire a trigger; any other VisualHP leaves the animator
        /// unchanged.
        /// </summary>
        protected void SetVisualHP()
        {
            switch (VisualHP)
            {
                case 0:
                    Animator.SetTrigger(TRIGGER_HP0);
                    break;

                case 1:
                    Animator.SetTrigger(TRIGGER_HP1);
                    break;

                case 2:
                    Animator.SetTrigger(TRIGGER_HP2);
                    break;

                case 3:
                    Animator.SetTrigger(TRIGGER_HP3);
                    break;

                case 4:
                    Animator.SetTrigger(TRIGGER_HP4);
                    break;

                case 5:
                    Animator.SetTrigger(TRIGGER_HP5);
                    break;

                case 6:
                    Animator.SetTrigger(TRIGGER_HP6);
                    break;
            }
        }

        // Animation event... sloppy.
        public void _RevealBoxedContents()
        {
            // The four methods below are animation events; each raises its event with this view if
            // anyone is subscribed.
            if(BoxRevealContentsEvent != null)
            {
                BoxRevealContentsEvent(this);
            }
        }

        public void _MobilizeContents()
        {
            if(BoxMobilizeContentsEvent != null)
            {
                BoxMobilizeContentsEvent(this);
            }
        }

        public void _FatigueComplete()
        {
            if(FatigueCompleteEvent != null)
            {
                FatigueCompleteEvent(this);
            }
        }

        public void _DestructionComplete()
        {
            if(DestroyedEvent != null)
            {
                DestroyedEvent(this);
            }
        }
    }
}
