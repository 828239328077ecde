using UnityEngine;

namespace Quavinix.MatchThreeGame
{
    /// <summary>
    /// Replaces the gem with a bomb held in the rainbow state. The bomb explodes
    /// RainbowExplodeDelay after the next synchronization event. The effect finishes only after
    /// both the unblock callback and the destroy callback have arrived.
    /// </summary>
    public class RainbowTransformBombEffect : BaseExtractableGemEffect
    {
        private GemView _bomb;

        protected bool _unblockProcessed;
        protected bool _destroyProcessed;

        public RainbowTransformBombEffect() : base()
        {
        }

        #region Factory
        protected override void CustomOnReturnToFactory()
        {
            Parent.Parent.Factory.ReturnGemView(_bomb);
            _bomb = null;
        }
        #endregion

        protected override void CustomStart()
        {
            _unblockProcessed = false;
            _destroyProcessed = false;
            Parent.RuidSynchronizationEvent += this.OnRainbowSync;
        }

        protected override void CustomProcess()
        {
            // destroy the gem
            _gem.TriggerDestroyViaMatch(this.OnSourceDestroyed);

            // create the bomb
            _bomb = SpawnGemElementWithoutAnim();

            // hold it in the rainbow bomb state
            _bomb.TriggerRainbowBombHold();
        }

        protected void OnSourceDestroyed(GemView gem)
        {
            // do nothing
        }

        /// <summary>
        /// Unsubscribes on the first sync event whatever its ruid, so any sync raised after start
        /// sets off the explosion.
        /// </summary>
        protected void OnRainbowSync(int ruid)
        {
            Parent.RuidSynchronizationEvent -= this.OnRainbowSync;

            Updater.ExecuteDelayed(this.OnExplode, Element.RainbowExplodeDelay);
        }

        protected void OnExplode()
        {
            _bomb.TriggerBombExplode(Unblock, OnDestroyCompleted);

            // check if it was a challenge token bomb, because we probably need to give up on our turn, and move on
            Parent.NotifyRainbowSpawnedBombExploded(_bomb.Ruid);
        }

        /// <summary>
        /// Unblocks, then synchronizes, so sync listeners act after the unblocked step.
        /// </summary>
        protected void Unblock(GemView gem)
        {
            Parent.UnblockEffect(this);
            Parent.SynchronizeEffect(this);
            _unblockProcessed = true;
            CheckFinished();
        }

        protected void OnDestroyCompleted(GemView gem)
        {
            _destroyProcessed = true;
            CheckFinished();
        }

        /// <summary>
        /// The two flags let the callbacks arrive in either order. FinishEffect runs once both are
        /// set.
        /// </summary>
        protected void CheckFinished()
        {
            if(_unblockProcessed && _destroyProcessed)
            {
                if(Element.CollectedColor != -1)
                {
                    // Special Rainbow Goal notification for post bomb collection (many bombs were being collected in goals pre-gravity)
                    Parent.Parent.Hud.GoalByColor[(int)_gem.Data.Color].NotifyCollected();
                }
                Parent.FinishEffect(this);
            }
        }
    }
}
