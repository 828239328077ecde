/*
 * Flies the gem at the element's cell to the board widget that matches its colour. Start waits
 * either for a trigger RUID from the parent or for a plain delay. ProcessDelayed then waits for
 * the gem's blockers to clear and starts a timed unblock and the bezier flight. When both have
 * fired, the widget is credited, the gem view is removed from the gem layer and returned to the
 * factory, and the effect finishes. OnReturnToFactory clears state and drops any trigger
 * subscription still pending.
 */
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
    public class GemCollectWidgetEffect : BaseEffect
    {
        private GemView _gem;
        private BezierEffect _bezier;
        private WidgetView _widgetView;

        private bool _unblocked;
        private bool _collected;

       

        protected override void OnReturnToFactory()
        {
            _gem = null;
            _bezier = null;
            _widgetView = null;

            _unblocked = false;
            _collected = false;

            transform.localScale = Vector3.one;

            if (Parent != null)
            {
                Parent.RuidUnblockedEvent -= OnRuidTriggered;
            }
        }

        public override void StartEffect(ElementalAction action, float delay)
        {
            // The gem is looked up, not extracted, so it stays in the gem layer until
            // CheckCompletion removes it.
            _gem = GemLayer.TryGetGemAt(Element.Row, Element.Col);
            _widgetView = Board.FindWidgetByColor((int)_gem.Gem.Color);
            // The widget is told at start, before any trigger or delay, that a collection is on
            // the way.
            _widgetView.NotifyCollectionStarted();

            if (Element.HasTrigger)
            {
                // Delay is a trigger to start play
                Parent.RuidUnblockedEvent += OnRuidTriggered;
            }
            else
            {
                // Delay is a hard delay until the effect starts             
                Updater.ExecuteDelayed(ProcessDelayed, delay);
            }
        }

        private void OnRuidTriggered(int ruid)
        {
            if (ruid != Element.TriggerRuid) return;

            Parent.RuidUnblockedEvent -= OnRuidTriggered;
            
            // Delay is a hard delay which counts from time last trigger fired
            if (Element.Delay > 0f)
            {
                Updater.ExecuteDelayed(ProcessDelayed, Element.Delay);
            }
            else
            {
                // With Element.Delay at 0 or below, the effect proceeds in the same call as the
                // trigger.
                ProcessDelayed();
            }
        }

        private void ProcessDelayed()
        {
            if (_gem.Gem.HasBlockers)
            {               
                // OnBlockersRemoved re-runs ProcessDelayed once every blocker is gone, so the
                // blocker check is made again.
                _gem.Gem.AllBlockersRemovedEvent += OnBlockersRemoved;
            }
            else
            {                
                // Start a delayed call back to notify this effect has unblocked
                Updater.ExecuteDelayed(NotifyUnblocked, Match3Data.Global.CollectUnblockTime);

                _bezier = BezierEffect.CreateCollectToWidget(Parent, Element.Row, Element.Col, OnComplete);
                Parent.StartVisualEffect(_bezier);
            }            
        }

        private void OnBlockersRemoved(GemElement element)
        {
            _gem.Gem.AllBlockersRemovedEvent -= OnBlockersRemoved;
            ProcessDelayed();
        }

        private void NotifyUnblocked()
        {
            Parent.UnblockEffect(this);
            _unblocked = true;
            CheckCompletion();
        }

        private void OnComplete(BezierEffect effect)
        {
            _collected = true;
            CheckCompletion();
        }

        private void CheckCompletion()
        {
            if (_unblocked && _collected)
            {
                _widgetView.NotifyCollected();

                GemLayer.RemoveGemView(_gem);
                Parent.Parent.Factory.ReturnGemView(_gem);
                Parent.FinishEffect(this);
            }
        }       
    }
}
