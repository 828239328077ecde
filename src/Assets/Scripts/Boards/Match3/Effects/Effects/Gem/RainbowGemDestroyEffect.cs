/*
 * Destroys a gem hit by rainbow beams. It plays the hit animation, then, on the parent's
 * synchronisation event for its trigger RUID, plays the rainbow destroy and starts the
 * DestroyUnblockTime timer. When both have fired, the HUD goal for the gem's colour is credited if
 * the element records a collected colour, and the effect finishes.
 */
namespace Quavinix.MatchThreeGame
{
    public class RainbowGemDestroyEffect : BaseExtractableGemEffect
    {
        protected bool _unblockProcessed = false;
        protected bool _destroyProcessed = false;

       

        protected override void CustomStart()
        {
            _unblockProcessed = false;
            _destroyProcessed = false;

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

            _gem.TriggerDestroyViaRainbow(OnDestroyCompleted);          
            // The unblock timer and the destroy animation start in the same call, so either may
            // finish first.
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
                if (Element.CollectedColor != -1)
                {
                    Parent.Parent.Hud.GoalByColor[(int)_gem.Data.Color].NotifyCollected();
                }

                Parent.FinishEffect(this);
            }
        }        
    }
}
