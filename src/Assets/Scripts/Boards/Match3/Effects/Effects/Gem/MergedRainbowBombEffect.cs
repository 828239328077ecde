/*
 * Merges two gems into a rainbow bomb. The merge gems go back to the factory and the bomb plays
 * its extract animation, which unblocks the board when the beams start. It then waits for the
 * parent's rainbow-sequence event for its own cell and plays the explode. It finishes once both
 * the cell-unlock synchronisation and the destroy callback have fired. The bomb view is returned
 * to the factory only in OnReturnToFactory.
 */
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
    public class MergedRainbowBombEffect : BaseEffect
    {
        private GemView _gem = null;

        protected bool _syncProcessed = false;
        protected bool _destroyProcessed = false;

       

        protected override void OnReturnToFactory()
        {
            Parent.Parent.Factory.ReturnGemView(_gem);
            _gem = null;            

            transform.localScale = Vector3.one;
        }

        public override void StartEffect(ElementalAction action, float delay)
        {
            _syncProcessed = false;
            _destroyProcessed = false;

            // Subscribed before the bomb is spawned; only an event carrying this element's row and
            // column is acted on.
            Parent.RainbowSequenceCompleteEvent += Parent_RainbowSequenceCompleteEvent;

            DestroyGem(Element.Merge1);
            DestroyGem(Element.Merge2);
            _gem = SpawnGemElementWithoutAnim();

            _gem.TriggerRainbowExtract(OnStartBeams);
        }

        protected void DestroyGem(GemElement gem)
        {
            GemView obj = GemLayer.TryGetGemAt(gem.Row, gem.Col);
            obj.ExtractFromGemLayer(transform);
            GemLayer.RemoveGemView(obj);
            Parent.Parent.Factory.ReturnGemView(obj);
        }

        private void OnStartBeams(GemView gem)
        {
            Parent.UnblockEffect(this);
        }

        private void Parent_RainbowSequenceCompleteEvent(int row, int col)
        {
            if (Element.Row != row || Element.Col != col) return;

            Parent.RainbowSequenceCompleteEvent -= Parent_RainbowSequenceCompleteEvent;
            _gem.TriggerRainbowExplode(OnUnlockCell, OnDestroyCompleted);
        }

        protected void OnUnlockCell(GemView gem)
        {
            // Reported to the parent as soon as the explode unlocks the cell.
            Parent.SynchronizeEffect(this);
            _syncProcessed = true;
            CheckFinished();
        }

        protected void OnDestroyCompleted(GemView gem)
        {
            _destroyProcessed = true;
            CheckFinished();
        }

        protected void CheckFinished()
        {
            if(_syncProcessed && _destroyProcessed)
            {
                Parent.FinishEffect(this);
            }
        }
    }
}
