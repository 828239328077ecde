/*
 * Represents one playable action: a swap of First and Second, or a double tap on First, with one
 * or two MoveResults. A swap that completes runs at both cells holds a Result and a Combo, and
 * AddResult keeps any bomb result in Result with First as its cell. Moves are pooled, and Return
 * hands both results back to MoveResult's pool before pooling the move itself.
 */
namespace Quavinix.MatchThreeGame {
    public class ValidMove
    {
        public enum MatchStyle { None, Single, Combo, DoubleTap }
        private const int INITIAL_POOL_SIZE = 5;

        public CellCoord First;
        public CellCoord Second;
        public MatchStyle Style;

        public ValidMove() {
            Style = MatchStyle.None;
            Result = null;
            Combo = null;
        }

        public ValidMove(ValidMove that) {
            Style = that.Style;
            First.Row = that.First.Row;
            First.Col = that.First.Col;
            Second.Row = that.Second.Row;
            Second.Col = that.Second.Col;
            if (that.Result != null) {
                Result = new MoveResult(that.Result);
            }
            if (that.Combo != null) {
                Combo = new MoveResult(that.Combo);
            }
        }

        public MoveResult Result { get; private set; }
        public MoveResult Combo { get; private set; }

        /// <summary>
        /// The first call sets Style to Single; the second makes it Combo. If only the combo is a
        /// bomb, the results and the two cells trade places, so Result is the bomb and First stays
        /// paired with it.
        /// </summary>
        public void AddResult(MoveResult result) {
            if (Style == MatchStyle.None) {
                Style = MatchStyle.Single;
                Result = result;
            }
            else {
                Style = MatchStyle.Combo;
                Combo = result;
                if (Combo.IsBomb && !Result.IsBomb) {
                    // Keep All bomb results in 'Result' for simplified processing
                    CellCoord tempCell = First;
                    First = Second;
                    Second = tempCell;

                    MoveResult tempResult = Result;
                    Result = Combo;
                    Combo = tempResult;
                }
            }
        }

        /// <summary>
        /// Result must be set. A Single or DoubleTap move is judged on Result alone, and a Combo
        /// needs both results to be bombs.
        /// </summary>
        public bool ContainsOnlyBombResults() {
            return Result.IsBomb && (Style != MatchStyle.Combo || Combo.IsBomb);
        }

        #region Factory and Object Pool ................
        static SimpleObjectPool<ValidMove> _pool = new SimpleObjectPool<ValidMove>(INITIAL_POOL_SIZE);

        /// <summary>
        /// Result and Combo are not set here; Return clears them before pooling, so a requested
        /// move starts with neither.
        /// </summary>
        public static ValidMove Create(int row1, int col1, int row2, int col2) {
            ValidMove move = _pool.Request();
            move.First.Row = row1;
            move.First.Col = col1;
            move.Second.Row = row2;
            move.Second.Col = col2;
            move.Style = MatchStyle.None;
            return move;
        }

        /// <summary>
        /// First is the tapped cell, taken from the detonation's only target; Second at (-1, -1)
        /// means there is no partner cell.
        /// </summary>
        public static ValidMove CreateWithDoubleTap(MoveResult result) {
            ValidMove move = _pool.Request();
            move.First = result.Targets[0];
            move.Second.Row = -1;
            move.Second.Col = -1;
            move.Result = result;
            move.Combo = null;
            move.Style = MatchStyle.DoubleTap;
            return move;
        }

        /// <summary>
        /// Both results go back to their own pool, so Result and Combo must not be used through
        /// other references after this.
        /// </summary>
        public static void Return(ValidMove move) {
            if (move.Result != null) {
                MoveResult.ReturnToPool(move.Result);
            }
            if (move.Combo != null) {
                MoveResult.ReturnToPool(move.Combo);
            }
            move.Result = null;
            move.Combo = null;
            _pool.Return(move);
        }
        #endregion

        /// <summary>
        /// Result must be non-null; Combo is optional.
        /// </summary>
        public void LockForSwap(BoardState board) {
            Result.LockForSwap(board);
            if (Combo != null) {
                Combo.LockForSwap(board);
            }
        }

        public void UnlockForSwap(BoardState board) {
            Result.UnlockForSwap(board);
            if (Combo != null) {
                Combo.UnlockForSwap(board);
            }
        }

        public override string ToString() {
            return string.Format("ValidMove [{0},{1}]->[{2},{3}]: {4}", First.Row, First.Col, Second.Row, Second.Col, Style.ToString());
        }
    }
}
