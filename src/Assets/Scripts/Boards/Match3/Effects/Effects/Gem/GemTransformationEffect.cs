/*
 * Replaces the gem at the element's cell with a newly spawned one. After a trigger RUID or a
 * delay, and once the source gem has no blockers, the source plays the destroy animation chosen by
 * the element. When that ends, the destination gem is spawned with the element's spawn effect.
 * Once the spawn callback has also fired, the source view is removed and returned to the factory,
 * the destination joins the gem layer, and the effect unblocks and finishes in one step. A finale
 * transform also takes one move off the HUD counter.
 */
using System;

namespace Quavinix.MatchThreeGame
{
    public class GemTransformationEffect : BaseEffect
    {
        private GemView _source;
        private GemView _dest;

        private bool _sourceUnblocked;
        private bool _destUnblocked;

       

        protected override void OnReturnToFactory()
        {
            _source = null;
            _dest = null;
            
            transform.localScale = UnityEngine.Vector3.one;

            if (Parent != null)
            {
                Parent.RuidUnblockedEvent -= OnRuidTriggered;
            }
        }

        public override void StartEffect(ElementalAction action, float delay)
        {
            _source = ExtractElementGem(Element.Row, Element.Col);

            _sourceUnblocked = false;
            _destUnblocked = false;

            // Without a trigger, the wait is the passed delay plus the element's own delay, so 0.2
            // plus 0.3 gives a wait of 0.5. With a trigger, Element.Delay is not added.
            if (Element.HasTrigger)
            {                
                // Delay is a trigger to start play
                Parent.RuidUnblockedEvent += OnRuidTriggered;
            }
            else
            {                
                // Delay is a hard delay until the effect starts             
                Updater.ExecuteDelayed(ProcessDelayed, delay + Element.Delay);
            }
        }

        private void OnRuidTriggered(int ruid)
        {
            if (ruid != Element.TriggerRuid) return;

            Parent.RuidUnblockedEvent -= OnRuidTriggered;
            ProcessDelayed();
        }

        private void ProcessDelayed()
        {
            if (_source.Gem.HasBlockers)
            {
                _source.Gem.AllBlockersRemovedEvent += OnBlockersRemoved;
            }
            else
            {
                switch (Element.DestroyEffect)
                {
                    case Match3.DestroyVisualEffect.Match:
                        _source.TriggerDestroyViaMatch(OnSourceDestroyed);
                        break;

                    case Match3.DestroyVisualEffect.Bomb:
                        _source.TriggerDestroyViaBomb(OnSourceDestroyed);
                        break;

                    case Match3.DestroyVisualEffect.Flame:
                        _source.TriggerDestroyViaFlame(OnSourceDestroyed);
                        break;

                    case Match3.DestroyVisualEffect.Rainbow:
                        _source.TriggerDestroyViaRainbow(OnSourceDestroyed);
                        break;
                }
                
                if (Element.Action == ActionElement.ActionType.FinaleTransform)
                {
                    // The move is taken off when the source starts its destroy animation, not when
                    // the effect finishes.
                    State.Board.Hud.Moves.Value--;
                }
            }            
        }

        private void OnBlockersRemoved(GemElement element)
        {
            _source.Gem.AllBlockersRemovedEvent -= OnBlockersRemoved;
            ProcessDelayed();
        }

        private void OnSourceDestroyed(GemView gem)
        {
            _sourceUnblocked = true;
            // The destination is created only once the source's destroy animation has called back,
            // so its spawn follows the destroy.
            _dest = SpawnElementGem(OnSpawnUnblocked, Element.SpawnEffect);
            // Keeps x and y and sets the spawned gem's local z to -0.2.
            _dest.transform.localPosition = new UnityEngine.Vector3(_dest.transform.localPosition.x, _dest.transform.localPosition.y, -0.2f);
            CheckCompletion();
        }

        private void OnSpawnUnblocked(GemView gem)
        {
            _destUnblocked = true;
            CheckCompletion();
        }

        private void NotifyUnblocked()
        {
            _sourceUnblocked = true;
            CheckCompletion();
        }

        private void CheckCompletion()
        {
            // Both flags are set only after the source's destroy callback, because the spawn that
            // sets the second flag is started there.
            if (_sourceUnblocked && _destUnblocked)
            {
                GemLayer.RemoveGemView(_source);
                Parent.Parent.Factory.ReturnGemView(_source);

                _dest.AssignToGemLayer(GemView.CreationMethod.Spawn, null);
                GemLayer.AddGemView(_dest);
                
                Parent.UnblockEffect(this);
                Parent.FinishEffect(this);
            }
        }        
    }
}
