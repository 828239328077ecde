/*
 * Delays match checks for gems that have just settled or swapped. Each candidate is keyed by Ruid
 * and gets a countdown from the global DynamicCheckDelay; when it runs out, the board checks that
 * gem for a match. BoardState calls UpdateSimulation every frame and AddCandidate when a gem
 * settles. Matches reported through the board's DynamicMatchEvent take their gems off the queue.
 */
namespace Quavinix.MatchThreeGame
{
    using System.Collections.Generic;

    public class DynamicMatchChecker : DisposableObject
    {
        private const int INITIAL_CAPACITY = 16;

        protected Dictionary<int, GemElement> _candidates = new Dictionary<int, GemElement>(INITIAL_CAPACITY);
        protected List<GemElement> _retired = new List<GemElement>(INITIAL_CAPACITY);

        public BoardState State { get; private set; }
        public bool HasPendingCandidates => _candidates.Count > 0;

        public DynamicMatchChecker(BoardState state)
        {
            State = state;
            State.DynamicMatchEvent += OnDynamicMatch;
        }

        protected override void CustomDispose()
        {
            State.DynamicMatchEvent -= OnDynamicMatch;
            State = null;
            _candidates.Clear();
        }

        /// <summary>
        /// Expired gems are first copied into _retired, because the dictionary cannot change while
        /// its values are enumerated. The checks then run in a separate loop, so a match event that
        /// removes candidates does not break the enumeration. A gem pending destruction, without a
        /// cell, or in a locked cell is dropped without a check.
        /// </summary>
        public void UpdateSimulation(float timeDelta)
        {
            foreach (GemElement candidate in _candidates.Values)
            {
                candidate.DynamicCheckTime -= timeDelta;
                if (candidate.DynamicCheckTime <= 0.0f)
                {
                    _retired.Add(candidate);
                }
            }

            foreach (GemElement gem in _retired)
            {
                if (!gem.IsPendingDestruction && gem.Cell != null && !gem.Cell.IsLocked)
                {
                    State.NotifyCheckForDynamicMatch(gem);
                }
                if (_candidates.ContainsKey(gem.Ruid))
                {
                    _candidates.Remove(gem.Ruid);
                }
            }

            _retired.Clear();
        }

        /// <summary>
        /// A gem being swapped leaves the queue; ProcessEndSwap queues it again unless it is
        /// pending destruction.
        /// </summary>
        public void ProcessStartSwap(GemElement gem)
        {
            if (_candidates.ContainsKey(gem.Ruid))
            {
                _candidates.Remove(gem.Ruid);
            }
        }

        public void ProcessEndSwap(GemElement gem)
        {
            if (!gem.IsPendingDestruction)
            {
                AddCandidate(gem);
            }
        }

        /// <summary>
        /// Re-adding a queued gem only resets its timer, so a gem that keeps settling is checked
        /// once, DynamicCheckDelay after its last settle.
        /// </summary>
        public void AddCandidate(GemElement gem)
        {
            gem.DynamicCheckTime = Match3Data.Global.DynamicCheckDelay;
            if (!_candidates.ContainsKey(gem.Ruid))
            {
                _candidates.Add(gem.Ruid, gem);
            }
        }

        /// <summary>
        /// Gems already in a reported match are removed, so they are not checked a second time.
        /// </summary>
        private void OnDynamicMatch(MoveResult result)
        {
            for (int i = 0; i < result.TargetCount; i++)
            {
                GemElement gem = State.TryGetGemAt(result.Targets[i].Row, result.Targets[i].Col);

                if (gem != null)
                {
                    if (_candidates.ContainsKey(gem.Ruid))
                    {
                        _candidates.Remove(gem.Ruid);
                    }
                }
            }
        }
    }
}
