/*
 * Spawns a new gem with the match animation and adds it to the gem layer only after two things
 * have happened: the spawn animation has ended, and the parent has raised the element's trigger
 * RUID. Unblock and finish are reported together at that point. The trigger subscription is made
 * before spawning and is dropped only in OnReturnToFactory.
 */
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
    public class GemMatchSpawnEffect : BaseEffect
    {
        protected GemView _gem;

        private bool _triggered;
        private bool _visualComplete;

       

        protected override void OnReturnToFactory()
        {
            _gem = null;
            transform.localScale = Vector3.one;

            if (Parent != null)
            {
                Parent.RuidUnblockedEvent -= OnTriggered;
            }
        }

        public override void StartEffect(ElementalAction action, float delay)
        {
            Parent.RuidUnblockedEvent += OnTriggered;

            _triggered = false;
            _visualComplete = false;

            _gem = SpawnElementGem(OnSpawnComplete, Match3.SpawnVisualEffect.Match);
            // Sets z to -0.2, with x and y copied from the local position.
            transform.position = new Vector3(transform.localPosition.x, transform.localPosition.y, -0.2f);
        }

        private void OnSpawnComplete(GemView gem)
        {
            _visualComplete = true;
            CheckCompletion();
        }

        private void OnTriggered(int ruid)
        {
            // Only this element's trigger RUID counts; the handler stays subscribed until the
            // effect returns to the factory.
            if (ruid != Element.TriggerRuid) return;
            _triggered = true;
            CheckCompletion();
        }

        private void CheckCompletion()
        {
            if (_triggered && _visualComplete)
            {
                _gem.AssignToGemLayer(GemView.CreationMethod.Spawn, null);
                GemLayer.AddGemView(_gem);

                Parent.UnblockEffect(this);
                Parent.FinishEffect(this);
            }
        }
    }
}
