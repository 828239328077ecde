/*
 * Flies a gem from a widget to a board cell and swaps it in for the gem that was there. The effect
 * starts either when a trigger ruid is unblocked or after a delay. It then waits until the target
 * gem has no blockers. After that it starts a bezier visual, destroys the old gem and removes it
 * from the gem layer. When the bezier lands, the new gem is snapped into the gem layer and the
 * effect unblocks and finishes.
 */
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
    public class WidgetSpawnGemEffect : BaseEffect
    {
        // Target gem before explode
        private GemView _target;
        // Spawned bomb after explode.
        private GemView _bomb;

        private BezierEffect _bezier;

        public WidgetSpawnGemEffect() : base()
        {
        }

        #region Factory
        protected override void OnReturnToFactory()
        {
            _target = null;
            _bomb = null;
            this.transform.localScale = Vector3.one;
            if (Parent != null)
            {
                // The handler may still be attached if the trigger never fired; removing an
                // unattached handler does nothing.
                Parent.RuidUnblockedEvent -= this.OnRuidTriggered;  // may still be attached due to sync
            }
        }
        #endregion
        public override void StartEffect(ElementalAction action, float delay)
        {
            // The target gem view is taken at start, before any delay or trigger wait.
            _target = ExtractElementGem(Element.Row, Element.Col);

            if (Element.HasTrigger)
            {
                Parent.RuidUnblockedEvent += this.OnRuidTriggered;
            }
            else
            {
                // Without a trigger, the wait is the caller's accumulated delay plus the element's
                // own delay.
                Updater.ExecuteDelayed(ProcessDelayed, delay + Element.Delay);
            }
        }

        private void OnRuidTriggered(int ruid)
        {
            // Only the element's TriggerRuid starts the effect; the handler detaches itself after
            // that.
            if(ruid != Element.TriggerRuid)
            {
                return;
            }
            Parent.RuidUnblockedEvent -= this.OnRuidTriggered;

            ProcessDelayed();
        }

        // Start bezier
        private void ProcessDelayed()
        {
            // While blockers remain, nothing flies yet; OnBlockersRemoved calls back here once the
            // last blocker is gone.
            if (_target.Gem.HasBlockers)
            {
                _target.Gem.AllBlockersRemovedEvent += OnBlockersRemoved;
            }
            else
            {
                // The bezier runs as its own registered effect and calls OnComplete when it lands.
                _bezier = BezierEffect.CreateWidgetSpawnGem(Parent, Element.Gem, Element.Widget, this.OnComplete);
                Parent.StartVisualEffect(_bezier);

                // The old gem is destroyed while the bezier is still in flight, and its view goes
                // back to the pool in OnTargetDestroyed.
                _target.TriggerDestroyViaMatch(OnTargetDestroyed);

                // Moves are decremented only when the element's action type is FinaleTransform.
                if (Element.Action == ActionElement.ActionType.FinaleTransform)
                {
                    // Finale Gems don't automatically decrement the counter, so we need to do it here.
                    State.Board.Hud.Moves.Value--;
                }
            }
        }

        private void OnBlockersRemoved(GemElement element)
        {
            _target.Gem.AllBlockersRemovedEvent -= OnBlockersRemoved;

            ProcessDelayed();
        }

        private void OnTargetDestroyed(GemView gem)
        {
            GemLayer.RemoveGemView(_target);
            Parent.Parent.Factory.ReturnGemView(_target);
        }

        private void OnComplete(BezierEffect bezier)
        {
            // Takes the gem carried by the bezier and makes it the cell's new view, snapped into
            // place without a spawn animation.
            _bomb = _bezier.Gem;
            _bomb.AssignToGemLayer(GemView.CreationMethod.Snap, null);
            GemLayer.AddGemView(_bomb);

            Parent.UnblockEffect(this);
            Parent.FinishEffect(this);
        }
    }
}
