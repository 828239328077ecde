/*
 * Plays the destroy animation chosen by the element on an extracted gem and unblocks the board
 * after DestroyUnblockTime. Completion waits for both that timer and the animation callback, in
 * either order. It then credits the HUD goal for the gem's colour when the element records a
 * collected colour.
 */
namespace Quavinix.MatchThreeGame
{
    public class GemDestroyEffect : BaseExtractableGemEffect
    {
        protected bool _unblockProcessed = false;
        protected bool _destroyProcessed = false;

       

        protected override void CustomStart()
        {
            _unblockProcessed = false;
            _destroyProcessed = false;
        }

        protected override void CustomProcess()
        {
            // Any kind not listed here, such as Rainbow, falls back to the match animation.
            switch (Element.DestroyEffect)
            {
                case Match3.DestroyVisualEffect.Match:
                    _gem.TriggerDestroyViaMatch(OnDestroyCompleted);
                    break;

                case Match3.DestroyVisualEffect.Bomb:
                    _gem.TriggerDestroyViaBomb(OnDestroyCompleted);
                    break;

                case Match3.DestroyVisualEffect.Flame:
                    _gem.TriggerDestroyViaFlame(OnDestroyCompleted);
                    break;

                default:
                    _gem.TriggerDestroyViaMatch(OnDestroyCompleted);
                    break;
            }
          
            Updater.ExecuteDelayed(Unblock, Match3Data.Global.DestroyUnblockTime);
        }

        protected void Unblock()
        {
            Parent.UnblockEffect(this);
            _unblockProcessed = true;
            CheckFinished();
        }

        protected void OnDestroyCompleted(GemView gem)
        {
            _destroyProcessed = true;
            CheckFinished();
        }

        protected void CheckFinished()
        {
            if (_unblockProcessed && _destroyProcessed)
            {
                // -1 marks an element with no collected colour. The goal is then indexed by the
                // gem's own colour, not by CollectedColor.
                if (Element.CollectedColor != -1)
                {
                    Parent.Parent.Hud.GoalByColor[(int)_gem.Data.Color].NotifyCollected();
                }

                Parent.FinishEffect(this);
            }
        }        
    }
}
