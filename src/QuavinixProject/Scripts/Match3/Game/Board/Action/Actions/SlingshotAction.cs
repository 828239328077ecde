/*
 * Applies a slingshot hit to one gem. A blocked gem loses its next blocker layer; an unblocked
 * ordinary gem is destroyed and its dig hit; an unblocked bomb explodes as a rainbow or standard
 * bomb and is marked pending destruction. IsBomb and BombCoord report the bomb case to whoever
 * reads the action after Evaluate.
 */
namespace Quavinix.MatchThreeGame
{
    using Quavinix.MatchThreeGame;
    using UnityEngine;

    public class SlingshotAction : ElementalAction
    {
        private const int INITIAL_POOL_SIZE = 1;
        private const int MAX_ELEMENTS = 8;

        public SlingshotAction()
            : base(MAX_ELEMENTS)
        {
        }

        public bool IsBomb { get; private set; }

        public CellCoord BombCoord { get; private set; }

        private static SimpleObjectPool<SlingshotAction> _pool
            = new SimpleObjectPool<SlingshotAction>(INITIAL_POOL_SIZE);

        public static SlingshotAction Request()
        {
            return _pool.Request();
        }

        public override void ReturnToPool()
        {
            base.ReturnToPool();
            _pool.Return(this);
        }

        public void Evaluate(BoardState state, GemElement gem)
        {
            BlockerElement nextBlocker = gem.TryGetNextBlocker();
            // IsBomb is cleared on every call, so a reused action never reports a previous bomb;
            // BombCoord is only meaningful while IsBomb is true.
            IsBomb = false;

            // Only the top blocker is fatigued; the gem itself and any dig beneath it are left
            // untouched by this hit.
            if (nextBlocker != null)
            {
                AddElement(
                    ActionElement.CreateFatigueBlocker(
                        state,
                        nextBlocker,
                        gem.Row,
                        gem.Col,
                        0f,
                        -1));
            }
            else
            {
                if (gem.Data.IsBomb == false)
                {
                    AddElement(
                        ActionElement.CreateRemoveGemDestroy(
                            state,
                            gem.Row,
                            gem.Col,
                            gem.Data.Points,
                            Match3.DestroyVisualEffect.Match,
                            -1));

                    // The dig uses the gem's own ruid as its trigger, while the destroy element
                    // has none (-1).
                    TryAddDig(
                        state,
                        gem.Row,
                        gem.Col,
                        0f,
                        gem.Ruid);
                }
                else
                {
                    if (gem.Data.IsRainbowBomb)
                    {
                        AddElement(
                            ActionElement.CreateExplodeRainbow(
                            state,
                            gem.Row,
                            gem.Col,
                            gem.Data.Points,
                            0f,
                            -1));
                    }
                    else
                    {
                        AddElement(
                            ActionElement.CreateExplodeStandard(
                                state,
                                gem.Row,
                                gem.Col,
                                gem.Data.Points,
                                0f,
                                -1));
                    }

                    // Marking it pending destruction makes the adjacent-fatigue checks in these
                    // actions skip the bomb's cell.
                    gem.MarkAsPendingDestruction();

                    IsBomb = true;
                    BombCoord = gem.Coord;
                }
            }
        }
    }
}
