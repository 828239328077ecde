/*
 * Pooled action that turns one consumed cell into a single remove-gem-consume element carrying the
 * cell's position and its gem's point value. Instances come from Request and go back through
 * ReturnToPool, which releases the element before the action rejoins the static pool.
 */
namespace Quavinix.MatchThreeGame
{
    using Quavinix.MatchThreeGame;
    using UnityEngine;

    public class ConsumptionAction : ElementalAction
    {
        private const int INITIAL_POOL_SIZE = 8;
        /// <summary>
        /// One slot, so Evaluate may run only once per request; ReturnToPool resets ElementCount so
        /// the slot can be reused.
        /// </summary>
        private const int MAX_ELEMENTS = 1;

        public ConsumptionAction()
            : base(MAX_ELEMENTS)
        {
        }

        public Match3.MatchType MatchType { get; private set; }

        private static SimpleObjectPool<ConsumptionAction> _pool
            = new SimpleObjectPool<ConsumptionAction>(INITIAL_POOL_SIZE);

        public static ConsumptionAction Request()
        {
            return _pool.Request();
        }

        public override void ReturnToPool()
        {
            base.ReturnToPool();
            _pool.Return(this);
        }

        public void Evaluate(BoardState state, CellElement cell)
        {
            AddElement(
                ActionElement.CreateRemoveGemConsume(
                    state,
                    cell.Row,
                    cell.Col,
                    cell.Gem.Data.Points));
        }
    }
}
