/*
 * Sends an extracted gem to the HUD goal of its colour along a bezier path. Two flags gate
 * completion: one is set when the timed unblock fires and one when the flight lands. Whichever
 * comes second credits the goal and finishes the effect, so their order does not matter.
 */
namespace Quavinix.MatchThreeGame
{
    public class GemCollectHudEffect : BaseExtractableGemEffect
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

            // The gem colour is cast to int to index the goal table, picking the goal view for
            // that colour.
            _hudGoal = Parent.Parent.Hud.GoalByColor[(int)_gem.Data.Color];
            _hudGoal.NotifyCollectionStarted();
        }

        protected override void CustomProcess()
        {
            _bezier = BezierEffect.CreateCollectToHud(Parent, Element.Row, Element.Col, OnComplete);
            Parent.StartVisualEffect(_bezier);
            // The board unblocks after CollectUnblockTime, however long the flight takes.
            Updater.ExecuteDelayed(Unblock, Match3Data.Global.CollectUnblockTime);
        }

        private void Unblock()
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
