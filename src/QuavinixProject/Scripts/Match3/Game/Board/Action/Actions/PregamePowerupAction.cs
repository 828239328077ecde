/*
 * Turns each chosen pregame powerup colour into a gem transform on a randomly picked unblocked
 * basic gem, using the first gem of that colour in Match3Data and the pregame spawn effect.
 */
namespace Quavinix.MatchThreeGame
{
    using System.Collections.Generic;
    using System.Linq;
    using Quavinix.MatchThreeGame;
    using UnityEngine;

    public class PregamePowerupAction : ElementalAction
    {
        private const int INITIAL_POOL_SIZE = 1;
        /// <summary>
        /// Up to eight powerups fit in one action.
        /// </summary>
        private const int MAX_ELEMENTS = 8;

        public PregamePowerupAction()
            : base(MAX_ELEMENTS)
        {
        }

        public Match3.MatchType MatchType { get; private set; }

        private static SimpleObjectPool<PregamePowerupAction> _pool
            = new SimpleObjectPool<PregamePowerupAction>(INITIAL_POOL_SIZE);

        public static PregamePowerupAction Request()
        {
            return _pool.Request();
        }

        public override void ReturnToPool()
        {
            base.ReturnToPool();
            _pool.Return(this);
        }

        public void Evaluate(BoardState state, List<Match3.Color> pregamePowerups)
        {
            List<CellCoord> basicGems = state.FindAllBasicUnblockedGems();
            // Shuffling spreads the transforms over random cells; powerup i goes to cell i, so the
            // list needs at least as many cells as there are powerups.
            basicGems.Shuffle();

            for (int i = 0; i < pregamePowerups.Count; i++)
            {
                string gemName = Match3Data.FindFirstGemOfColor(pregamePowerups[i]).Name;

                AddElement(
                    ActionElement.CreateGemTransform(
                        state,
                        gemName,
                        basicGems[i].Row,
                        basicGems[i].Col,
                        Match3.DestroyVisualEffect.Match,
                        Match3.SpawnVisualEffect.Pregame, 
                        -1));
            }
        }
    }
}
