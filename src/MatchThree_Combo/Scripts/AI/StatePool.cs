/*
 * Recycles MCState objects so repeated move simulation does not build a fresh state each time.
 * Request pops a pooled state or constructs one from the stored model, difficulty and gem list.
 * Return pushes a state back for reuse, and clearPool disposes whatever is still pooled.
 */
using System.Collections.Generic;

namespace Quavinix.MatchThreeGame.Monte
{
    public class StatePool
    {
        public StatePool(BoardModel model, Match3.Difficulty difficulty, GemList gemList, int relicSet = -1, int initialCapacity = 10)
        {
            // initialCapacity only presizes the stack; the pool starts empty and grows only
            // through Return.
            _pool = new Stack<MCState>(initialCapacity);
            Model = model;
            Difficulty = difficulty;
            GemList = gemList;
        }

        public BoardModel Model
        {
            get; private set;
        }

        public Match3.Difficulty Difficulty
        {
            get; private set;
        }

        public GemList GemList
        {
            get; private set;
        }

        /// <summary>
        /// A reused state keeps the data it last held and its own relic set, so callers overwrite
        /// it first, as Strat's playAndEvaluate does with CopyData.
        /// </summary>
        public MCState Request(int relicSet)
        {
            if (_pool.Count > 0)
            {
                return _pool.Pop();
            }

            return new MCState(Model, Difficulty, GemList, relicSet);
        }

        public void Return(MCState state)
        {
            _pool.Push(state);
        }

        /// <summary>
        /// Only states currently in the pool are disposed; states handed out by Request and not yet
        /// returned are untouched.
        /// </summary>
        public void clearPool(){
            while(_pool.Count > 0){
                MCState currentState = _pool.Pop();
                currentState.Dispose();
            }
        }
        private Stack<MCState> _pool;
    }
}
