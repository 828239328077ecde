/*
 * Draws a rainbow beam from the element's cell to a target cell. CreateRainbowBeam builds the
 * ActionElement, requests the effect from the factory and attaches a new beam view. StartEffect
 * waits Element.Delay, then places, rotates and stretches the beam and triggers it. On hit, the
 * effect is unblocked and the caller's callback runs. The effect finishes only once both
 * NotifySequenceComplete and the beam's completion have happened, in either order.
 */
using Quavinix.MatchThreeGame;
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
    public class BeamEffect : BaseEffect
    {
        public delegate void CompletionCallback(BeamEffect effect);

        public enum EffectAction
        {
            Rainbow,
        }

        protected EffectAction _action;
        protected CompletionCallback _onHitCallback;
        private ActionElement.RainbowTarget _target;

        private BeamView _beam;

        private Vector3 _source;
        private Vector3 _dest;

        /// <summary>
        /// These two flags are cleared in StartEffect; CheckFinished needs both to be true.
        /// </summary>
        protected bool _syncProcessed;
        protected bool _destroyProcessed;

        public BeamEffect() { }

        public static BeamEffect CreateRainbowBeam(EffectsView view, int row, int col, ActionElement.RainbowTarget target, CompletionCallback onHitCallback)
        {
            ActionElement element = ActionElement.CreateRainbowBeam(view.State.Board, row, col, target.EffectRuid);
            BeamEffect fx =  view.Parent.Factory.RequestEffect(typeof(BeamEffect), view, element) as BeamEffect;
            fx._action = EffectAction.Rainbow;
            fx._target = target;
            fx._onHitCallback = onHitCallback;
            fx._beam = view.Parent.Factory.CreateRainbowBeam(view.transform);
            return fx;
        }

        /// <summary>
        /// The beam view is destroyed, not pooled; each CreateRainbowBeam call makes a new one.
        /// </summary>
        protected override void OnReturnToFactory()
        {
            Destroy(_beam.gameObject);
            _beam = null;

            transform.localScale = Vector3.one;
        }

        public override void StartEffect(ElementalAction action, float delay)
        {
            _syncProcessed = false;
            _destroyProcessed = false;

            if (Element.Delay > 0)
            {
                Updater.ExecuteDelayed(ProcessDelayed, Element.Delay);
            }
            else
            {
                ProcessDelayed();
            }
        }

        public void NotifySequenceComplete()
        {
            Parent.SynchronizeEffect(this);
            _syncProcessed = true;
            CheckFinished();
        }

        private void ProcessDelayed()
        {
            _source = GemLayer.AnchorsWorldCoords[Element.Row, Element.Col];
            _dest = GemLayer.AnchorsWorldCoords[_target.Row, _target.Col];

            _beam.transform.position = _source;
            _beam.transform.eulerAngles = new Vector3(0, 0, _target.Angle);
            // The x scale stretches the beam across the distance: Dist 3, BeamLength 1.5 and
            // BoardScale 0.5 give a scale of 1.
            _beam.transform.localScale = new Vector3(_target.Dist / _beam.BeamLength * Parent.Board.Layout.BoardScale, 1, 1);

            _beam.Trigger(OnHit, OnCompleted);
        }

        protected void OnHit()
        {
            Parent.UnblockEffect(this);
            _onHitCallback(this);
        }

        protected void OnCompleted()
        {
            _destroyProcessed = true;
            CheckFinished();
        }

        /// <summary>
        /// Called from both completion paths, so whichever comes second finishes the effect.
        /// </summary>
        protected void CheckFinished()
        {
            if (_syncProcessed && _destroyProcessed)
            {
                Parent.FinishEffect(this);
            }
        }
    }
}
