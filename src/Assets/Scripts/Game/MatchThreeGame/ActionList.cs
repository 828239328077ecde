/*
 * Turns one player move, or one trigger from outside the module, into an ordered list of pooled
 * actions against a board state. Each public Evaluate method stores the state, clears the previous
 * list through Reset and requests actions from their pools. For moves, the stored MoveResults
 * become MatchActions first. Bomb or merge matches then add BombActions, and any bombs those
 * blasts set off are drained from two shared lists that keep growing while they are read. The list
 * holds its actions until the next Reset returns them to their pools.
 */
using System.Collections.Generic;

namespace Quavinix.MatchThreeGame
{
    public class ActionList
    {
        public ActionList()
        {
            State = null;
            Actions = new List<IAction>();
            _results = new MoveResult[MAX_MATCHES];
        }

        public BoardState State { get; private set; }
        public List<IAction> Actions { get; private set; }

        /// <summary>
        /// Actions are handed back to their pools before the list is cleared, because after Clear
        /// the references are gone. Only the first _resultCount slots are nulled; AddResult never
        /// writes past that count, so later slots are already null.
        /// </summary>
        public void Reset()
        {
            // return all actions to their given pool before clearing out the list
            for (int i = 0; i < Actions.Count; i++)
            {
                Actions[i].ReturnToPool();
            }

            Actions.Clear();

            for (int i = 0; i < _resultCount; i++)
            {
                _results[i] = null;
            }

            _resultCount = 0;
            // Resetting the read index along with clearing both chained lists makes
            // ProcessChainedBombs start from the first bomb queued by the next evaluation.
            _chainedBombIndex = 0;

            _chainedBombs.Clear();
            _chainedBombTypes.Clear();
        }

        /// <summary>
        /// Evaluate the resulting actions from a valid move.
        /// </summary>
        public void Evaluate(BoardState state, ValidMove move)
        {
            State = state;
            Reset();
            // The main match always comes first; a combo move adds its second result so that both
            // produce MatchActions.
            AddResult(move.Result);

            if (move.Style == ValidMove.MatchStyle.Combo)
            {
                AddResult(move.Combo);
            }

            ProcessMatchRemovals();
            // Order matters: ProcessBombs scans the MatchActions that ProcessMatchRemovals has
            // just added.
            ProcessBombs();
        }

        /// <summary>
        /// Evaluate the resulting actions from the dynamic match.
        /// </summary>
        public void EvaluateDynamicMatch(BoardState state, MoveResult match)
        {
            State = state;
            Reset();
            AddResult(match);
            ProcessMatchRemovals();
        }

        /// <summary>
        /// Evaluate the resulting actions from the monte carlo dynamic match.
        /// NOT POOLED.  USE SPARINGLY.
        /// </summary>
        public void MCEvaluateDynamicMatch(BoardState state, MoveResult match)
        {
            State = state;
            // Unlike the other entry points this does not call Reset. Results and actions from
            // earlier calls stay, the new match is appended after them, and each call takes
            // another slot of the results array.
            AddResult(match);

            ProcessMatchRemovals();
        }

        /// <summary>
        /// Evaluate the actions from an element consumption.
        /// </summary>
        public void EvaluateConsumption(BoardState state, CellElement cell)
        {
            State = state;
            Reset();

            var action = ConsumptionAction.Request();
            action.Evaluate(state, cell);
            Actions.Add(action);
        }

        /// <summary>
        /// Evaluate the actions from using a bomb from outside the MatchThreeGame module.
        /// </summary>
        public void EvaluateSlingshot(BoardState state, GemElement gem)
        {
            State = state;
            Reset();

            var action = SlingshotAction.Request();
            action.Evaluate(state, gem);
            Actions.Add(action);

            // Only a slingshot that hit a bomb creates a BombAction, and its blast may queue more
            // bombs. Without one, the chained lists are still empty after Reset and
            // ProcessChainedBombs does nothing.
            if (action.IsBomb)
            {
                var bomb = BombAction.Request();
                bomb.EvaluateSlingShot(State, action);
                Actions.Add(bomb);
                bomb.AppendChained(_chainedBombs, _chainedBombTypes);
            }

            ProcessChainedBombs();
        }

        /// <summary>
        /// Evaluate the actions from using a widget from outside the MatchThreeGame module.
        /// </summary>
        public void EvaluateWidgetTrigger(BoardState state, WidgetElement widget)
        {
            State = state;
            Reset();

            var action = WidgetAction.Request();
            action.Evaluate(state, widget);
            Actions.Add(action);
        }

        public void EvaluatePregamePowerups(BoardState state, List<Match3.Color> pregamePowerups)
        {
            State = state;
            Reset();

            var action = PregamePowerupAction.Request();
            action.Evaluate(state, pregamePowerups);
            Actions.Add(action);
        }

        public void EvaluateCarpetSpreadViaSwap(BoardState state, CellCoord coord, Match3.Direction dir)
        {
            State = state;
            Reset();

            var action = CarpetSwapAction.Request();
            action.Evaluate(state, coord.Row, coord.Col, dir);
            Actions.Add(action);
        }

        public void EvaluateFinaleExplodeBombs(BoardState state, bool processRainbows, bool collectBombCoins = false)
        {
            State = state;
            Reset();

            var bomb = BombAction.Request();
            bomb.EvaluateFinaleBombs(state, processRainbows, collectBombCoins);

            // When no finale bomb produced any element, no action is added and Actions stays
            // empty.
            if (bomb.ElementCount > 0)
            {
                Actions.Add(bomb);
            }
        }

        public void EvaluateFinaleGrantBombs(BoardState state)
        {
            State = state;
            Reset();

            var action = FinaleGrantBombsAction.Request();
            action.Evaluate(state);
            Actions.Add(action);
        }

        private void AddResult(MoveResult result)
        {
            // More than MAX_MATCHES (20) results without a Reset would index past the array and
            // throw IndexOutOfRangeException.
            _results[_resultCount] = result;
            _resultCount += 1;
        }

        private void ProcessAll()
        {
            ProcessMatchRemovals();
            ProcessBombs();
        }

        private void ProcessMatchRemovals()
        {
            for (int i = 0; i < _resultCount; i++)
            {
                // Each stored result yields exactly one MatchAction, in the order the results were
                // added.
                MoveResult result = _results[i];
                var action = MatchAction.Request();
                action.Evaluate(State, result);
                Actions.Add(action);
            }
        }

        private void ProcessBombs()
        {
            // Count is captured first so only the actions present on entry are scanned;
            // BombActions appended inside the loop are not revisited.
            int count = Actions.Count;

            for (int i = 0; i < count; i++)
            {
                var matchAction = Actions[i] as MatchAction;

                if (matchAction != null)
                {
                    // Plain bomb matches and merges of two special gems both detonate; other match
                    // types only remove gems.
                    if ((matchAction.MatchType == Match3.MatchType.Bomb) || (matchAction.MatchType == Match3.MatchType.Merge))
                    {
                        var bombAction = BombAction.Request();
                        bombAction.Evaluate(State, matchAction);
                        Actions.Add(bombAction);
                        bombAction.AppendChained(_chainedBombs, _chainedBombTypes);
                    }
                }
            }

            ProcessChainedBombs();
        }

        /// <summary>
        /// Works as a queue: _chainedBombIndex is the read position, and each new BombAction may
        /// append more entries to the same lists while they are drained. Example: a first bomb
        /// queues A and B, and evaluating A queues C; B and C then run, and the loop stops when the
        /// index reaches 3, equal to the count. The queue stops growing because BombAction marks
        /// each queued bomb pending destruction, so later blasts do not queue it again.
        /// </summary>
        private void ProcessChainedBombs()
        {
            bool processed = (_chainedBombs.Count == 0);

            while (!processed)
            {
                var bombAction = BombAction.Request();
                bombAction.EvaluateChained(State, _chainedBombs[_chainedBombIndex], _chainedBombTypes[_chainedBombIndex]);
                Actions.Add(bombAction);
                bombAction.AppendChained(_chainedBombs, _chainedBombTypes);

                _chainedBombIndex += 1;
                processed = (_chainedBombIndex == _chainedBombs.Count);
            }
        }

        private static readonly int MAX_MATCHES = 20;
        private MoveResult[] _results;
        private int _resultCount;
        private int _chainedBombIndex;
        /// <summary>
        /// Parallel lists: entry i of _chainedBombs is the explosion element of a bomb still to go
        /// off, and entry i of _chainedBombTypes is its gem effect.
        /// </summary>
        private List<ActionElement> _chainedBombs = new List<ActionElement>();
        private List<Match3.GemEffect> _chainedBombTypes = new List<Match3.GemEffect>();
    }
}
