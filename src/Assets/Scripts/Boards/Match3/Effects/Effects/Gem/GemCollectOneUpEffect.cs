/*
 * Flies an extracted gem to the HUD as a one-up along a bezier path. Once both the timed unblock
 * and the end of the flight have fired, in either order, the HUD is told moves were awarded and
 * the effect finishes.
 */
namespace Quavinix.MatchThreeGame
{
    public class GemCollectOneUpEffect : BaseExtractableGemEffect
    {
        private BezierEffect _bezier;

        protected bool _unblockProcessed = false;
        protected bool _collectProcessed = false;

        

        protected override void CustomOnReturnToFactory()
        {
            _bezier = null;           
        }

        protected override void CustomStart()
        {
            // Reset on every start, since the field initialisers run only once per instance.
            _unblockProcessed = false;
            _collectProcessed = false;            
        }

        protected override void CustomProcess()
        {
            _bezier = BezierEffect.CreateOneUpToHud(Parent, Element.Row, Element.Col, OnComplete);
            Parent.StartVisualEffect(_bezier);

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
                // No goal view is credited here; only the moves award is signalled to the HUD.
                Parent.Parent.Hud.NotifyMovesAwarded();
                Parent.FinishEffect(this);
            }            
        }      
    }
}
