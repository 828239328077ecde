/*
 * Drives one goal counter on the HUD: its icon, its remaining count and its progress and complete
 * animations. Populate binds it to a parent HudView and a goal index, and later reads of HudState
 * and Model go through that parent. Two counters are kept apart: Amount drops as soon as a
 * collection begins, while AmountShowing and the text drop only when NotifyCollected reports that
 * the item arrived. CollectionWorldPosition gives the world point to send collected items to.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Serialization;

namespace Quavinix.MatchThreeGame
{
    public class HudGoalView : DisposableBehaviour
    {
        public HudView Parent   { get; private set; }
        public int GoalIndex    { get; private set; }
        public HudState HudState { get { return Parent.HudState; } }
        public GoalModel Model  { get { return Parent.Model.Goals[GoalIndex]; } }
        public int Amount       { get; private set; }
        public int AmountShowing { get; private set; }
        /// <summary>
        /// The gem goal's colour as an int, used as the key in HudView.GoalByColor. Relic goals
        /// leave it unset.
        /// </summary>
        public int Color        { get; private set; }
        public float GemScale   { get; private set; }
		public Image gemIcon;

        private bool _worldCollectionCalculated = false;
        private Vector3 _collectionWorldPosition = Vector3.zero;

        public Vector3 CollectionWorldPosition 
        { 
            get 
            {
                // Computed on the first read and cached, so later movement of the icon is not
                // reflected.
                if( !_worldCollectionCalculated )
                {
                    _collectionWorldPosition = gemIcon.GetComponent<RectTransform>().TransformPoint(Vector3.zero);
                    _worldCollectionCalculated = true;
                }
                return _collectionWorldPosition;
            } 
        }

        public Animator Animator           { get; private set; }

		public TextMeshProUGUI CountText;
        private static int TRIGGER_GOAL_PROGRESS= Animator.StringToHash("GoalProgress");
        private static int TRIGGER_GOAL_COMPLETE = Animator.StringToHash("GoalComplete"); 

        public void Populate(HudView parent, int goalIndex)
        {
            Parent = parent;
            GoalIndex = goalIndex;
            // Both counters start from the goal's current value in the HUD state.
            AmountShowing = HudState.GoalAmounts[GoalIndex].Value;
            Amount        = AmountShowing;
            Animator = GetComponent<Animator>();

            gameObject.SetActive(true);
            CountText.text = AmountShowing.ToString();


            var sprite = Parent.Parent.Factory.CreateGoalSprite(Model);
            gemIcon.GetComponent<Image>().overrideSprite = sprite;
            // The icon's rect width multiplied by the global HUD gem scale.
            GemScale = gemIcon.rectTransform.rect.width * Match3Data.Global.HudGemScale;

            switch (Model.Type)
            {
                case Match3.GoalType.CollectGems:
                case Match3.GoalType.DropGems:
                case Match3.GoalType.DestroyGems:
                    Color = (int) (Match3Data.Gems[Model.Name].Model.Color);
                    break;
                case Match3.GoalType.CollectRelics:
                    break;
            }
        }

        protected override void CustomDispose()
        {
            Parent = null;
            Animator = null;
        }

        public void NotifyCollectionStarted()
        {
            Amount--;
        }

        public void NotifyCollected()
        {
            // Clamped so that extra notifications cannot show a negative count. Reaching 0 sets
            // the complete flag instead of firing the progress trigger.
            AmountShowing = Mathf.Max(0, AmountShowing - 1);
            CountText.text = AmountShowing.ToString();
            if (AmountShowing == 0)
            {
                Animator.SetBool(TRIGGER_GOAL_COMPLETE, true);
            }
            else
            {
                Animator.SetTrigger(TRIGGER_GOAL_PROGRESS);
            }
            
            AudioController.Play(Match3Data.Global.AudioItemNames[Match3Data.Global.CollectSFX]);
        }

        public void _HudProgressComplete()
        {
            // Animator triggers stay set until they are consumed, so this clears any pending
            // progress trigger.
            Animator.ResetTrigger(TRIGGER_GOAL_PROGRESS);
        }


    }
}
