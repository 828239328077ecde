/*
 * Fires beams from a rainbow bomb's cell at each of its targets once a trigger ruid is reported
 * unblocked. The number of beams in flight at once is capped. Each hit frees room to launch
 * another beam, and the last hit schedules the finish. On finish the beams are told the sequence
 * is complete, the origin cell is announced, and the effect unblocks and finishes through
 * EffectsView.
 */
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
    public class RainbowSequenceEffect : BaseEffect
    {
        /// <summary>
        /// Hits still outstanding. It starts at the target count and counts down once per beam hit.
        /// </summary>
        protected int _hitCount;
        /// <summary>
        /// Index of the next target to launch a beam at.
        /// </summary>
        protected int _index;
        protected int _pending; // count of beams pending launch

        // Beam effect pool
        protected BeamEffect[] _beams;

        public RainbowSequenceEffect() : base()
        {
        }
        #region Factory
        protected override void OnReturnToFactory()
        {
            _beams = null;

            // Removing a handler that is not attached does nothing, so this is harmless when the
            // trigger already fired.
            Parent.RuidUnblockedEvent -= this.OnRuidTriggered;  // may still be attached due to sync
        }
        #endregion


        public override void StartEffect(ElementalAction action, float delay)
        {
            // A null target list counts as zero targets.
            _hitCount = (Element.RainbowTargets == null ? 0 : Element.RainbowTargets.Count);
            _index = 0;
            _pending = 0;

            // Create the beams
            _beams = new BeamEffect[_hitCount];

            Parent.RuidUnblockedEvent += this.OnRuidTriggered;
        }

        private void OnRuidTriggered(int ruid)
        {
            // Every unblocked ruid reaches this handler; only the element's TriggerRuid starts the
            // sequence.
            if(ruid != Element.TriggerRuid)
            {
                return;
            }
            Parent.RuidUnblockedEvent -= this.OnRuidTriggered;

            // Create the beams
            if(_hitCount == 0)
            {
                // With no targets, max below is 0, so no beams launch and only the delayed finish
                // runs.
                Updater.ExecuteDelayed(OnFinished, Match3Data.Global.RainbowEndDelay);
            }
            // First wave: up to MaxRainbowBeams launches, spaced RainbowBeamSpacing apart. With 5
            // targets and a cap of 3, launches go out at 0, s and 2s.
            int max = System.Math.Min(Match3Data.Global.MaxRainbowBeams, _hitCount);
            for (int i = 0; i < max; ++i)
            {
                Updater.ExecuteDelayed(LaunchBeam, i * Match3Data.Global.RainbowBeamSpacing);
                ++_pending;
            }
        }

        private void LaunchBeam()
        {
            _beams[_index] = BeamEffect.CreateRainbowBeam(Parent, Element.Row, Element.Col,  Element.RainbowTargets[_index], this.OnBeamHit);
            Parent.StartVisualEffect(_beams[_index]);
            ++_index;
            --_pending;
        }

        private void OnBeamHit(BeamEffect effect)
        {
            _hitCount--;

            // Launches another beam while targets remain that are neither launched nor queued. In
            // the 5-target case, the first two hits queue beams 4 and 5; after that index plus
            // pending reaches 5, and the finish waits for hitCount to reach 0.
            if (_index + _pending < Element.RainbowTargets.Count)
            {
                Updater.ExecuteDelayed(LaunchBeam, Match3Data.Global.RainbowBeamSpacing);
                ++_pending;
            }
            else if (_hitCount == 0)
            {
                Updater.ExecuteDelayed(OnFinished, Match3Data.Global.RainbowEndDelay);
            }
        }

        private void OnFinished()
        {
            // Every slot is filled by this point, because the finish runs only after all beams
            // have launched and hit.
            foreach (var b in _beams)
            {
                b.NotifySequenceComplete();
            }

            Parent.NotifyRainbowSequenceComplete(Element.Row, Element.Col);

            Parent.UnblockEffect(this);
            Parent.FinishEffect(this);
        }
    }
}
