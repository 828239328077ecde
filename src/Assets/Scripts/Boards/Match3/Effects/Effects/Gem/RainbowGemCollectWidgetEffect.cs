/*
 * Collects a gem hit by rainbow beams into the board widget of its colour. After the rainbow-hit
 * animation, the effect waits for the parent's synchronisation event with the element's trigger
 * RUID. It then starts the bezier flight to the widget and the timed unblock. When both have
 * fired, in either order, the widget is credited and the effect finishes.
 */
namespace Quavinix.MatchThreeGame
{
    // Almost identical to GemCollectWidgetEffect except we sync the effect with the rainbow beams
    public class RainbowGemCollectWidgetEffect : BaseExtractableGemEffect
    {
        private BezierEffect _bezier;
        private WidgetView _widgetView;

        protected bool _unblockProcessed = false;
        protected bool _collectProcessed = false;

       

        protected override void CustomOnReturnToFactory()
        {
            _bezier = null;
            _widgetView = null;            
        }

        protected override void CustomStart()
        {
            _unblockProcessed = false;
            _collectProcessed = false;

            // The widget is found by the gem's colour cast to int, and is told at start that a
            // collection is coming.
            _widgetView = Board.FindWidgetByColor((int)_gem.Gem.Color);
            _widgetView.NotifyCollectionStarted();

            Parent.RuidSynchronizationEvent += OnRainbowSync;
        }

        protected override void CustomProcess()
        {
            _gem.TriggerHitByRainbow();
        }

        protected void OnRainbowSync(int ruid)
        {
            if (ruid != Element.TriggerRuid) return;

            Parent.RuidSynchronizationEvent -= OnRainbowSync;
            
            _bezier = BezierEffect.CreateCollectToWidget(Parent, Element.Row, Element.Col, OnComplete);
            Parent.StartVisualEffect(_bezier);

            // CollectUnblockTime counts from the sync, so the board unblocks however long the
            // flight takes.
            Updater.ExecuteDelayed(Unblock, Match3Data.Global.CollectUnblockTime);
        }

        protected void Unblock()
        {
            Parent.UnblockEffect(this);
            _unblockProcessed = true;
            CheckCompletion();
        }

        private void OnComplete(BezierEffect effect)
        {
            _collectProcessed = true;
            CheckCompletion();
        }

        private void CheckCompletion()
        {
            if (_unblockProcessed && _collectProcessed)
            {
                _widgetView.NotifyCollected();
                Parent.FinishEffect(this);
            }            
        }      
    }
}
