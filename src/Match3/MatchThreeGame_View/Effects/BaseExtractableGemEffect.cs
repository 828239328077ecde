/*
 * Base for effects that take the gem at their element's cell and work on it once ready.
 * StartEffect pulls the gem out and runs CustomStart, then waits either for a matching
 * RuidUnblockedEvent or for the given delay. After that it also waits until the gem has no
 * blockers, then runs CustomProcess. On return to the factory the gem is removed from the gem
 * layer and handed back to the factory.
 */
using Quavinix.MatchThreeGame;
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
    public abstract class BaseExtractableGemEffect : BaseEffect
    {
        protected GemView _gem;
        protected bool _triggered;

        protected abstract void CustomStart();
        protected abstract void CustomProcess();

        protected BaseExtractableGemEffect()
        {

        }

        /// <summary>
        /// The subclass hook runs first, while _gem is still set.
        /// </summary>
        protected override void OnReturnToFactory()
        {
            CustomOnReturnToFactory();

            // return gem
            GemLayer.RemoveGemView(_gem);
            Parent.Parent.Factory.ReturnGemView(_gem);
            _gem = null;

            transform.localScale = Vector3.one;

            if (Parent != null)
            {
                Parent.RuidUnblockedEvent -= OnTriggered;
            }
        }

        protected virtual void CustomOnReturnToFactory() { }

        /// <summary>
        /// The delay argument applies only without a trigger; with a trigger, Element.Delay applies
        /// after it fires.
        /// </summary>
        public override void StartEffect(ElementalAction action, float delay)
        {
            _triggered = false;
            _gem = ExtractElementGem(Element.Row, Element.Col);
            CustomStart();

            if (Element.HasTrigger)
            {
                Parent.RuidUnblockedEvent += OnTriggered;
            }
            else
            {
                Updater.ExecuteDelayed(CheckReadyToProcess, delay);
            }
        }

        /// <summary>
        /// Events for other ruids are ignored; a match unsubscribes at once, so the trigger is
        /// handled a single time.
        /// </summary>
        protected void OnTriggered(int ruid)
        {
            if (ruid != Element.TriggerRuid)
                return;

            Parent.RuidUnblockedEvent -= OnTriggered;
            _triggered = true;
            if (Element.Delay > 0)
            {
                Updater.ExecuteDelayed(CheckReadyToProcess, Element.Delay);
            }
            else
            {
                CheckReadyToProcess();
            }
        }

        /// <summary>
        /// While blockers remain, it subscribes to AllBlockersRemovedEvent and checks again when
        /// that fires, so CustomProcess runs only on a blocker-free gem.
        /// </summary>
        protected void CheckReadyToProcess()
        {
            if (_gem.Gem.HasBlockers)
            {
                _gem.Gem.AllBlockersRemovedEvent += OnBlockersRemoved;
            }
            else
            {
                CustomProcess();
            }
        }

        private void OnBlockersRemoved(GemElement element)
        {
            _gem.Gem.AllBlockersRemovedEvent -= OnBlockersRemoved;
            CheckReadyToProcess();
        }
    }
}
