/*
 * Converts random unblocked basic-colour gems into weighted-random bombs, one per remaining move,
 * up to a global cap. Each transform is delayed by FinaleSpawnDelay times its index, so the
 * conversions appear one after another.
 */
namespace Quavinix.MatchThreeGame
{
    using System.Collections.Generic;
    using System.Linq;
    using Quavinix.MatchThreeGame;

    public class FinaleGrantBombsAction : ElementalAction
    {
        private const int INITIAL_POOL_SIZE = 2;
        /// <summary>
        /// Transforms beyond 32 would overflow the element array, since AddElement does not check
        /// its bound.
        /// </summary>
        private const int MAX_ELEMENTS = 32;

        public FinaleGrantBombsAction()
            : base(MAX_ELEMENTS)
        {
        }

        public Match3.MatchType MatchType { get; private set; }

        private static SimpleObjectPool<FinaleGrantBombsAction> _pool
            = new SimpleObjectPool<FinaleGrantBombsAction>(INITIAL_POOL_SIZE);

        public static FinaleGrantBombsAction Request()
        {
            return _pool.Request();
        }

        public override void ReturnToPool()
        {
            base.ReturnToPool();
            _pool.Return(this);
        }

        public void Evaluate(BoardState state)
        {
            List<GemElement> basicGems = FindBasicUnblockedGems(state);

            // The count is the smallest of remaining moves, eligible gems and FinaleMaxBombs: with
            // 5 moves, 12 gems and a cap of 3, three gems are transformed.
            int bombCount = System.Math.Min(state.Hud.Moves.Value, basicGems.Count);
            bombCount = System.Math.Min(bombCount, Match3Data.Global.FinaleMaxBombs);

            for (int i = 0; i < bombCount; i++)
            {
                // Each bomb type is drawn separately from the factory using FinaleBombWeights, so
                // one finale can grant mixed bombs.
                GemData gemData = state.Factory.NextWeightedBomb(Match3Data.Global.FinaleBombWeights);

                ActionElement transform =
                    ActionElement.CreateFinaleTransform(
                        state,
                        gemData.Name,
                        basicGems[i].Row,
                        basicGems[i].Col,
                        Match3Data.Global.FinaleSpawnDelay * i);

                AddElement(transform);
            }
        }

        private List<GemElement> FindBasicUnblockedGems(BoardState state)
        {
            List<GemElement> gems = new List<GemElement>();

            for (int row = 0; row < state.Rows; row++)
            {
                for (int col = 0; col < state.Columns; col++)
                {
                    GemElement gem = state.TryGetGemAt(row, col);
                    if (gem == null) { continue; }

                    if (gem.Data.IsBasicColor && gem.TryGetNextBlocker() == null)
                    {
                        gems.Add(gem);
                    }
                }
            }

            // Shuffling means that taking the first N entries picks N random gems.
            gems.Shuffle();

            return gems;
        }
    }
}
