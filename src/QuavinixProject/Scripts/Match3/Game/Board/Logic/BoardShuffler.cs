/*
 * Rearranges the movable gems on the board without creating ready-made matches, and can also
 * replace every gem with a fresh random one. Shuffle lifts each gem that has no blockers and no
 * NotShuffled property out of its cell, resets the colour grid, then retries a randomized greedy
 * placement up to 20 times. TestPlacement checks each candidate colour against the colour grid so
 * that no placement completes a run of three. RandomizeBoard swaps each gem for a new factory gem
 * and writes its colour into the colour grid.
 */
namespace Quavinix.MatchThreeGame
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class BoardShuffler
    {
        public static bool Shuffle(BoardState state)
        {
            // Find all the cells to be shuffled and remove their elements
            List<CellCoord> shuffles = new List<CellCoord>();
            List<GemElement> gems = new List<GemElement>();

            CellElement cell;
            CellElement[,] cells = state.Cells;
            int rows = cells.GetLength(0);
            int cols = cells.GetLength(1);

            for (int row = 0; row < rows; row++)
            {
                for (int col = 0; col < cols; col++)
                {
                    cell = cells[row, col];

                    // Identify the cells to shuffle by gem not having blockers
                    // and also not marked as not-shuffled
                    if (cell.HasGem())
                    {
                        if (cell.Gem.HasBlockers == false && 
                            cell.Gem.Data.HasProperty(Match3.GemProperties.NotShuffled) == false)
                        {
                            // WasShuffled is set on every gem visited, true for moved gems and
                            // false for blocked or excluded ones, so the flag always reflects the
                            // latest shuffle.
                            cell.Gem.WasShuffled = true;

                            shuffles.Add(cell.Coord);
                            gems.Add(cell.Gem);
                            cell.ClearForShuffle();
                        }
                        else
                        {
                            cell.Gem.WasShuffled = false;
                        }
                    }
                }
            }

            // Reset the color grid prior to the re-placing of gems, otherwise, we
            // will get unwanted match results when re-placing gems.
            state.ResetColorGrid();

            bool ok = false;
            // After each failed attempt the shuffled cells are emptied and the colour grid is
            // reset before retrying; if all 20 attempts fail, those cells are left empty and false
            // is returned.
            int attempts = 20;
            for (; attempts > 0; attempts--)
            {
                if (InternalShuffle(state, shuffles, gems))
                {
                    ok = true;
                    break;
                }

                // Upon failure we have to clear the elements back out again, or else you
                // get ghost actions... bad.
                foreach (CellCoord coord in shuffles)
                {
                    state.Cells[coord.Row, coord.Col].ClearForShuffle();
                }

                state.ResetColorGrid();
            }

            return ok;
        }

        public static void RandomizeBoard(BoardState board)
        {
            for (int row = 0; row < board.Rows; row++)
            {
                for (int col = 0; col < board.Columns; col++)
                {
                    CellElement cell = board.Cells[row, col];
                    if (cell.HasGem())
                    {
                        cell.NotifyDestroyed(cell.Gem);

                        // The old gem is reported destroyed before its replacement is snapped in;
                        // new gems come from NextGemNoDroppers, and this pass does not test for
                        // matches.
                        GemElement gem = new GemElement(board, board.Factory.NextGemNoDroppers().Name);
                        gem.SnapGem(row, col);
                        board.ColorGrid[row, col] = (int) gem.Data.Color;
                    }
                }
            }
        }

        private static bool InternalShuffle(
            BoardState state, 
            List<CellCoord> coords, 
            List<GemElement> gems)
        {
            // Works on a copy, so the caller's gem list keeps its order across retries.
            List<GemElement> testGems = new List<GemElement>(gems);
            testGems.Shuffle();

            int i = 0;
            int j = 0;
            for (; i < testGems.Count; i++)
            {
                // For cell i, scans the unplaced gems from i onward for the first whose colour
                // fits; if none fits, the attempt fails. The chosen gem is placed and gem i moves
                // into its slot, so the indices after i always hold the gems still to place.
                j = i;
                for (; j < testGems.Count && !TestPlacement(state, coords[i], (int) testGems[j].Color); j++)
                {
                }

                if (j == testGems.Count)
                {
                    return false;
                }

                state.ShuffleGemTo(testGems[j], coords[i].Row, coords[i].Col);
                if (j != i)
                {
                    testGems[j] = testGems[i];
                }
            }

            return true;
        }

        /// <summary>
        /// Rejects a colour that would join same-coloured neighbours into a line of three or more.
        /// left and right extend over equal colours beside the cell: with that colour already at
        /// columns 1 and 2, placing at column 3 gives left 1 and right 3, a span of 2, so it fails.
        /// One matching neighbour on each side fails the same way, while a single neighbour passes.
        /// </summary>
        private static bool TestPlacement(BoardState state, CellCoord coord, int color)
        {
            // Check adjacent horizontals
            int left = coord.Col;
            for (; left > 0 && state.ColorGrid[coord.Row, left - 1] == color; left--)
            {
                // NOOP
            }

            int right = coord.Col;
            for (; right < (state.Columns - 1) && state.ColorGrid[coord.Row, right + 1] == color; right++)
            {
                // NOOP
            }

            if (right - left >= 2) { return false; }

            // Check adjacent verticals
            int top = coord.Row;
            for (; top > 0 && state.ColorGrid[top - 1, coord.Col] == color; top--)
            {
                // NOOP
            }

            int bottom = coord.Row;
            for (; bottom < (state.Rows - 1) && state.ColorGrid[bottom + 1, coord.Col] == color; bottom++)
            {
                // NOOP
            }

            if (bottom - top >= 2) { return false; }

            // Catch-all OK
            return true;
        }

        private static void ShuffleCell(BoardState state, int row, int col)
        {
        }
    }
}
