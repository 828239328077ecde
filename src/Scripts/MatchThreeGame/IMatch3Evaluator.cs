namespace Quavinix.MatchThreeGame {
    /// <summary>
    /// Finds the valid moves on a board and checks swaps, double taps and dynamic matches (Match3Evaluator).
    /// </summary>
    public interface IMatch3Evaluator {
        void FindMoves(BoardState state, ValidMoveList list);
        ValidMove EvaluateDynamicDoubleTap(BoardState state, int row, int col);
        ValidMove EvaluateDynamicSwap(BoardState state, CellCoord coord1, CellCoord coord2);
        MoveResult CheckForDynamicMatch(BoardState state, int row, int col);
    }
}
