/*
 * Flies an extracted gem to its colour's HUD goal along a bezier path. The goal is told a
 * collection has started, then the bezier is launched and the board is unblocked at once. The goal
 * is credited when the flight ends.
 */
namespace Quavinix.MatchThreeGame
{
    public class GemCollectConsumeEffect : BaseExtractableGemEffect
    {
        private BezierEffect _bezier;
        private HudGoalView _hudGoal;

       

        protected override void CustomOnReturnToFactory()
        {
            _bezier = null;
            _hudGoal = null;            
        }

        protected override void CustomStart()
        {
            _hudGoal = Parent.Parent.Hud.GoalByColor[(int)_gem.Data.Color];
            _hudGoal.NotifyCollectionStarted();
        }

        protected override void CustomProcess()
        {
            _bezier = BezierEffect.CreateConsumeToHud(Parent, Element.Row, Element.Col, OnComplete);
            Parent.StartVisualEffect(_bezier);

            // Unblocks in the same call that starts the flight, with no timer, so the board does
            // not wait on the bezier at all.
            Parent.UnblockEffect(this);
        }

        private void OnComplete(BezierEffect effect)
        {
            _hudGoal.NotifyCollected();
            Parent.FinishEffect(this);
        }    
    }
}
