/*
 * Plays a widget's trigger animation and finishes once it reports back. The widget view is looked
 * up by ruid. When the visual trigger calls back, the work moves to the next frame, where the
 * widget is told processing is complete and the effect unblocks and then finishes.
 */
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
    public class WidgetTriggerEffect : BaseEffect
    {
        private WidgetView _widgetView;

        public WidgetTriggerEffect() : base()
        {
        }

        #region Factory
        protected override void OnReturnToFactory()
        {
            _widgetView = null;
        }
        #endregion

        /// <summary>
        /// The delay passed in is not used; the effect starts immediately.
        /// </summary>
        public override void StartEffect(ElementalAction action, float delayIgnored)
        {
            _widgetView = Board.WidgetsByRuid[Element.Widget.Ruid];
            _widgetView.ProcessTrigger(OnWidgetVisualTrigger);
        }

        private void OnWidgetVisualTrigger()
        {
            BeginBeamVisuals();
        }

        private void BeginBeamVisuals()
        {
            // temp hack
            Updater.ExecuteNextFrame(TempHack);
        }

        /// <summary>
        /// Runs one frame after the widget's visual trigger. The widget is notified first, then the
        /// unblock and finish happen in that order.
        /// </summary>
        private void TempHack()
        {
            Element.Widget.NotifyProcessComplete();

            Parent.UnblockEffect(this);
            BeamEffectComplete();
        }

        private void BeamEffectComplete()
        {
            Parent.FinishEffect(this);
        }
    }
}
