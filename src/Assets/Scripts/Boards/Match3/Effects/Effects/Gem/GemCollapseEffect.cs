using System;
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
    /// <summary>
    /// Moves a gem from its cell to the spawn anchor. It finishes only once both the travel-time
    /// unblock and the easing have completed, and either may arrive first.
    /// </summary>
    public class GemCollapseEffect : BaseEffect
    {
        private BoolToggle _startAnimation = new BoolToggle(false);

        private GemView _gem = null;
        private bool _unblocked;
        private bool _visualComplete;
        private CellCoord _spawnPoint;

        private TransformEasingToggle _easement;
        protected ActionToggle _animationAction;

       

        /// <summary>
        /// The trigger handler is removed in case the effect is pooled before its ruid fired, so a
        /// later broadcast cannot reach a recycled instance.
        /// </summary>
        protected override void OnReturnToFactory()
        {
            _gem = null;
            transform.localScale = Vector3.one;            

            if (Parent != null)
            {
                Parent.RuidUnblockedEvent -= OnRuidTriggered;
            }
        }

        public override void StartEffect(ElementalAction action, float delay)
        {
            // The gem is taken at start, before any trigger or delay, so it stays held while the
            // effect waits.
            _gem = ExtractElementGem(Element.Row, Element.Col);
            _spawnPoint = ((MatchAction)action).Spawn.Coord;

            // Pooled instances keep state from the previous run. The start toggle must be false
            // here so the easing created later does not begin before its target is set.
            _startAnimation.SetValue(false);
            _unblocked = false;
            _visualComplete = false;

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
            // Every unblocked ruid is broadcast to all listeners; only this element's trigger may
            // start it.
            if (ruid != Element.TriggerRuid) return;

            Parent.RuidUnblockedEvent -= OnRuidTriggered;
            ProcessDelayed();
        }

        private void ProcessDelayed()
        {
            // Only start an animation if the gem is not blocked in any way
            if (_gem.Gem.HasBlockers)
            {               
                // Processing is retried once the gem's blockers are gone. The handler unsubscribes
                // itself, so it runs only once.
                _gem.Gem.AllBlockersRemovedEvent += OnBlockersRemoved;
            }
            else
            {
                Board.CellObjects[_gem.Row, _gem.Col].GetComponent<ContainerView>().TriggerHighlight();
                _gem.TriggerCollapse();                

                // Create a transform easement so we can modify the position over time
                _easement = new TransformEasingToggle(this.transform, Match3Data.Global.CollapseTravelTime, Match3Data.Global.CollapseEasing, _startAnimation);
                // The unblock timer below uses the same CollapseTravelTime as this easing, so
                // unblocking lines up with the end of travel.
                _easement.EaseWorldPosition(GemLayer.AnchorsWorldCoords[_spawnPoint.Row, _spawnPoint.Col]);

                // Create the action with the easement as its dependancy.  The action will wait for the easement before firing its completion.
                _animationAction = new ActionToggle(OnCollapseCompleted, _easement);

                // Now start the animation
                _startAnimation.SetValue(true);

                // Start a delayed call back to notify this effect has unblocked
                Updater.ExecuteDelayed(NotifyUnblocked, Match3Data.Global.CollapseTravelTime);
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

        private void OnCollapseCompleted(Action actionCompleteCallback)
        {
            // Let the easement know we are done.. had we not called this the action would not fire its completion
            actionCompleteCallback();

            // We can return to factory now           
            _visualComplete = true;
            CheckCompletion();
        }

        private void CheckCompletion()
        {
            // Called from both the timer and the easing completion. The gem view is removed and
            // returned only when the second of the two arrives.
            if (_unblocked && _visualComplete)
            {
                GemLayer.RemoveGemView(_gem);
                Parent.Parent.Factory.ReturnGemView(_gem);
                Parent.FinishEffect(this);
            }
        }
    }
}
