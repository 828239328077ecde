/*
 * Tracks one off-board widget's progress toward a gem-collection goal in two stages.
 * ReserveColorCollected counts gems promised to the widget, and NotifyColorCollected counts gems
 * that actually arrive. When arrivals reach the goal amount, the target is subtracted from both
 * counters and the widget stays in process until NotifyProcessComplete is called. IsAcceptingGems
 * gates further gems on that state, on the pending count and on single-trigger widgets, while the
 * pending, triggered and finished events report each stage.
 */
using static Quavinix.MatchThreeGame.Match3;

namespace Quavinix.MatchThreeGame
{
    public class WidgetElement : BoardElement
    {
        #region Properties and Fields

        public WidgetData Widget { get; private set; }
        public WidgetInstanceModel InstanceData { get; private set; }
        public GemData CollectionGem { get; private set; }
        public int TargetAmount { get { return InstanceData.Goal.Amount; } }
        public int CurrentAmount { get; private set; }
        public int PendingAmount { get; private set; }
        public bool HasBeenTriggered { get; private set; }
        public bool IsInProcess { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// The widget and its goal gem are looked up by name in the shared data tables, so both
        /// names must be registered there.
        /// </summary>
        public WidgetElement(BoardState state, WidgetInstanceModel widget) : base(state)
        {
            InstanceData = widget;
            Widget = Match3Data.Widgets[widget.Name];
            CollectionGem = Match3Data.Gems[InstanceData.Goal.Name];

            CurrentAmount = 0;
            PendingAmount = 0;
            HasBeenTriggered = false;
            IsInProcess = false;
        }

        #endregion

        #region BoardElement Methods

        public void CopyData(WidgetElement that)
        {
            base.CopyData(that);

            CurrentAmount = that.CurrentAmount;
            PendingAmount = that.PendingAmount;
            HasBeenTriggered = that.HasBeenTriggered;
        }

        protected override void CustomDispose()
        {
            Widget = null;
            InstanceData = null;
            CollectionGem = null;
        }

        #endregion

        #region OnboardElement Methods

        public override TypeOfElement ElementType { get { return TypeOfElement.Widget; } }

        public override bool IsOnboard { get { return false; } }

        #endregion

        #region Events

        public event System.Action<WidgetElement> WidgetPendingEvent;
        public event System.Action<WidgetElement> WidgetTriggeredEvent;
        public event System.Action<WidgetElement> WidgetFinishedEvent;

        #endregion

        #region Methods

        /// <summary>
        /// The check is &gt;=, so once reservations reach the target every further reservation
        /// raises the pending event again; with a target of 5, the fifth and sixth calls both raise
        /// it.
        /// </summary>
        public void ReserveColorCollected()
        {
            PendingAmount += 1;
            if (PendingAmount >= TargetAmount)
            {
                if (WidgetPendingEvent != null) { WidgetPendingEvent(this); }
            }
        }

        public void NotifyColorCollected()
        {
            CurrentAmount += 1;
            if (CurrentAmount >= TargetAmount)
            {
                // Subtracting instead of zeroing carries any surplus into the next cycle: with
                // target 5 and 6 pending, 1 stays pending after the trigger.
                CurrentAmount -= TargetAmount;
                PendingAmount -= TargetAmount;
                HasBeenTriggered = true;
                IsInProcess = true;
                if (WidgetTriggeredEvent != null) { WidgetTriggeredEvent(this); }
            }
        }

        public void NotifyProcessComplete()
        {
            IsInProcess = false;
            if (WidgetFinishedEvent != null) { WidgetFinishedEvent(this); }
        }

        /// <summary>
        /// Refuses gems after a single-trigger widget has fired, while a trigger is being
        /// processed, and once enough gems are reserved to fill it.
        /// </summary>
        public bool IsAcceptingGems()
        {
            if (InstanceData.TriggerOnce && HasBeenTriggered) { return false; }
            if (IsInProcess) { return false; }
            if (PendingAmount >= TargetAmount) { return false; }
            return true;
        }
        #endregion
    }
}
