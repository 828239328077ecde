/*
 * Merges two gems into a non-rainbow bomb. Both merge gems are taken off the gem layer and
 * returned to the factory, and the result gem is spawned without animation. The board is unblocked
 * when it explodes, and the effect finishes when its destroy callback returns it to the factory.
 */
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
    public class MergedNonRainbowBombEffect : BaseEffect
    {
        private GemView _gem = null;
       

        protected override void OnReturnToFactory()
        {
            _gem = null;
            transform.localScale = Vector3.one;            
        }

        public override void StartEffect(ElementalAction action, float delay)
        {
            DestroyGem(Element.Merge1);
            DestroyGem(Element.Merge2);
            
            _gem = SpawnGemElementWithoutAnim();
            _gem.TriggerMergeNonRainbow(OnExplode, OnDestroyed);
        }

        protected void DestroyGem(GemElement gem)
        {
            GemView obj = GemLayer.TryGetGemAt(gem.Row, gem.Col);
            // Extracting the view under this transform detaches it from the gem layer before it is
            // removed and returned.
            obj.ExtractFromGemLayer(transform);
            GemLayer.RemoveGemView(obj);
            Parent.Parent.Factory.ReturnGemView(obj);
        }

        private void OnExplode(GemView gem)
        {
            Parent.UnblockEffect(this);
        }

        private void OnDestroyed(GemView gem)
        {
            Parent.Parent.Factory.ReturnGemView(_gem);
            Parent.FinishEffect(this);
        }        
    }
}
