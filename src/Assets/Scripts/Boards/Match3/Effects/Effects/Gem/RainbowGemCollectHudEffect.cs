/*
 * Collects a gem hit by rainbow beams into its colour's HUD goal. The gem plays its rainbow-hit
 * animation, then the effect waits for the parent's synchronisation event with the element's
 * trigger RUID. Only then does it launch the bezier flight and the timed unblock. The goal is
 * credited and the effect finishes once both have fired, in either order.
 */
namespace Quavinix.MatchThreeGame
{
    // Almost identical to GemCollectHudEffect except we sync the effect with the rainbow beams
    public class RainbowGemCollectHudEffect : BaseExtractableGemEffect
    {
        private BezierEffect _bezier;
        private HudGoalView _hudGoal;

        protected bool _unblockProcessed = false;
        protected bool _collectProcessed = false;

       

        protected override void CustomOnReturnToFactory()
        {
            _bezier = null;
            _hudGoal = null;            
        }

        protected override void CustomStart()
        {
            _unblockProcessed = false;
            _collectProcessed = false;

            _hudGoal = Parent.Parent.Hud.GoalByColor[(int)_gem.Data.Color];
            _hudGoal.NotifyCollectionStarted();

            // Removed again on the first matching RUID; other RUIDs leave the handler in place.
            Parent.RuidSynchronizationEvent += OnRainbowSync;
        }

        protected override void CustomProcess()
        {
            // Only the hit animation plays here; nothing further happens until the synchronisation
            // event.
            _gem.TriggerHitByRainbow();                                    
        }

        protected void OnRainbowSync(int ruid)
        {
            if (ruid != Element.TriggerRuid) return;

            Parent.RuidSynchronizationEvent -= OnRainbowSync;

            _bezier = BezierEffect.CreateCollectToHud(Parent, Element.Row, Element.Col, OnComplete);
            Parent.StartVisualEffect(_bezier);

            // The unblock timer starts from the sync, not from the rainbow hit.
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
                _hudGoal.NotifyCollected();
                Parent.FinishEffect(this);
            }            
        }      
    }
}
