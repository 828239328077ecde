/*
 * Finds every move the board offers, and evaluates single swaps, taps and cascades as they happen,
 * turning matching rules into pooled MoveResult and ValidMove objects. FindMoves marks cells that
 * cannot swap and records double-tap detonations. It then tries each horizontal and then each
 * vertical neighbour pair: a bomb merge wins, otherwise the two colors are swapped in the board's
 * ColorGrid, each cell is tested for a run, and the colors are swapped back. CheckForMatch
 * measures the same-colored unlocked run in four directions, clamps it, picks a rule by width and
 * height, and lists the target cells. Rules come from Match3Data.Rules and are matched on
 * overlapping color bits, and for cascades any spawned bomb is placed inside the run rather than
 * at a swapped cell.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Quavinix.MatchThreeGame {
    public class Match3Evaluator : IMatch3Evaluator {
        public Match3Evaluator() {
        }

        /// <summary>
        /// Rebuilds the list from scratch, so the three resets must come first: Reset returns the
        /// previous search's pooled moves, ColorGrid must mirror the current board before colors
        /// are swapped in it, and old marks would otherwise hide cells that can now move.
        /// </summary>
        public void FindMoves(BoardState state, ValidMoveList list) {
            list.Reset();
            state.ResetColorGrid();
            state.SweepMarks();

            MoveResult result = null;
            MoveResult comboResult = null;

            // First we look for compatible GEM Type in the rows
            for (int row = 0; row < state.Rows; row++) {
                for (int col = 0; col < state.Columns; col++) {
                    // A swappable gem can also be a double-tap bomb; such cells get a DoubleTap
                    // move and are not marked, so they still take part in the pair checks below.
                    if (state.HasSwappableGem(row, col)) {
                        MoveResult doubleTapResult = CheckForDoubleTap(state, row, col);
                        if (doubleTapResult != null) {
                            list.AddMove(ValidMove.CreateWithDoubleTap(doubleTapResult));
                        }
                    }
                    else if (!state.Cells[row, col].IsEmptyContainer()) {
                        // Cells that are not swappable but hold something other than an empty
                        // container are marked, and every pair touching a marked cell is skipped;
                        // empty containers stay unmarked.
                        state.Mark(row, col, true);
                    }
                }
            }
            for (int row = 0; row < state.Rows; row++) {
                for (int col = 0; col < state.Columns - 1; col++) {
                    if (state.Marked[row, col] || state.Marked[row, col + 1]) continue;

                    // A bomb merge, or a rainbow swapped with a compatible gem, is a move even
                    // when the two colors are equal, so it is checked before the color test.
                    ValidMove bombMoveResult = CheckForBombMerge(state, row, col, row, col + 1);

                    if (bombMoveResult != null) {
                        list.AddMove(bombMoveResult);
                    }
                    else if (state.ColorGrid[row, col] != state.ColorGrid[row, col + 1]) {
                        // The swap exists only in ColorGrid and is undone right after both checks;
                        // leaving it in place would corrupt every later pair that reads the grid.
                        // After the swap, (row, col) holds the right-hand cell's color, so each
                        // cell is tested in its new position.
                        ColorSwap(state, row, col, row, col + 1);
                        result = CheckForMatch(state, row, col, false);
                        comboResult = CheckForMatch(state, row, col + 1, false);
                        ColorSwap(state, row, col, row, col + 1);

                        // A swap can complete a run at either end; when both ends match, the move
                        // becomes a Combo holding both results, and AddResult decides their order.
                        if (result != null || comboResult != null) {
                            ValidMove move = ValidMove.Create(row, col, row, col + 1);
                            if (result != null) {
                                move.AddResult(result);
                            }
                            if (comboResult != null) {
                                move.AddResult(comboResult);
                            }

                            list.AddMove(move);
                        }
                    }
                }
            }

            // Next, repeat for the columns
            for (int col = 0; col < state.Columns; col++) {
                // Same scan for vertically adjacent pairs, pairing each cell with the one in the
                // next row.
                for (int row = 0; row < state.Rows - 1; row++) {
                    if (state.Marked[row, col] || state.Marked[row + 1, col]) continue;

                    ValidMove bombMoveResult = CheckForBombMerge(state, row, col, row + 1, col);

                    if (bombMoveResult != null) {
                        list.AddMove(bombMoveResult);
                    }
                    else if (state.ColorGrid[row, col] != state.ColorGrid[row + 1, col]) {
                        ColorSwap(state, row, col, row + 1, col);
                        result = CheckForMatch(state, row, col, false);
                        comboResult = CheckForMatch(state, row + 1, col, false);
                        ColorSwap(state, row, col, row + 1, col);

                        if (result != null || comboResult != null) {
                            ValidMove move = ValidMove.Create(row, col, row + 1, col);
                            if (result != null) {
                                move.AddResult(result);
                            }
                            if (comboResult != null) {
                                move.AddResult(comboResult);
                            }

                            list.AddMove(move);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks one tapped cell on demand, outside the full scan; null means the cell holds no
        /// tappable, unlocked gem with a matching Singleton rule.
        /// </summary>
        public ValidMove EvaluateDynamicDoubleTap(BoardState state, int row, int col) {
            MoveResult doubleTapResult = CheckForDoubleTap(state, row, col);
            if (doubleTapResult != null) {
                return ValidMove.CreateWithDoubleTap(doubleTapResult);
            }
            return null;
        }

        /// <summary>
        /// Evaluates one requested swap against the current board. A bomb merge is returned as it
        /// is; otherwise ColorGrid is rebuilt through ResetDynamicColorGrid, swapped, tested at
        /// both cells and swapped back.
        /// </summary>
        public ValidMove EvaluateDynamicSwap(BoardState state, CellCoord coord1, CellCoord coord2) {
            ValidMove move = CheckForBombMerge(state, coord1.Row, coord1.Col, coord2.Row, coord2.Col);

            if (move == null) {
                state.ResetDynamicColorGrid();
                ColorSwap(state, coord1.Row, coord1.Col, coord2.Row, coord2.Col);
                MoveResult result = CheckForMatch(state, coord1.Row, coord1.Col, false);
                MoveResult comboResult = CheckForMatch(state, coord2.Row, coord2.Col, false);
                ColorSwap(state, coord1.Row, coord1.Col, coord2.Row, coord2.Col);

                // Equal colors give no move even if a run is found, matching the color test in
                // FindMoves; the comparison reads the grid after the swap has been undone.
                if ((result != null || comboResult != null) && state.ColorGrid[coord1.Row, coord1.Col] != state.ColorGrid[coord2.Row, coord2.Col]) {
                    move = ValidMove.Create(coord1.Row, coord1.Col, coord2.Row, coord2.Col);
                    if (result != null) {
                        move.AddResult(result);
                    }
                    if (comboResult != null) {
                        move.AddResult(comboResult);
                    }
                }
            }
            return move;
        }

        /// <summary>
        /// Checks whether a cell forms a run after the board has changed, with no swap involved.
        /// Passing isCascade true makes bomb colors yield nothing and places any spawn inside the
        /// run.
        /// </summary>
        public MoveResult CheckForDynamicMatch(BoardState state, int row, int col) {
            state.ResetDynamicColorGrid();
            if (state.Cells[row, col].IsLocked) return null;

            return CheckForMatch(state, row, col, true);
        }

        #region Colors ..............................
        /// <summary>
        /// Exchanges two color values in place; calling it twice with the same cells restores the
        /// grid, which every caller relies on.
        /// </summary>
        private void ColorSwap(BoardState state, int row1, int col1, int row2, int col2) {
            int temp = state.ColorGrid[row1, col1];
            state.ColorGrid[row1, col1] = state.ColorGrid[row2, col2];
            state.ColorGrid[row2, col2] = temp;
        }

        #endregion ...........................

        #region Double Taps
        /// <summary>
        /// Requires a double-tappable gem in an unlocked cell. The Singleton rule whose color bits
        /// overlap the gem's color supplies the point multiplier, and the gem's own effect becomes
        /// the detonation effect.
        /// </summary>
        private MoveResult CheckForDoubleTap(BoardState state, int row, int col) {
            GemElement gem = state.TryGetGemAt(row, col);
            if ((gem != null) && gem.IsDoubleTappable() && (!state.Cells[row, col].IsLocked)) {
                RuleData rule = FindRule(Match3.RulePattern.Singleton, (int)gem.Color);
                if (rule != null) {
                    return MoveResult.CreateBombDetonation(row, col, gem.Effect, rule.PointMultiplier);
                }
            }
            return null;
        }

        #endregion

        #region Bomb Merges
        /// <summary>
        /// Returns a ready move holding one result, or null when either cell is empty, neither gem
        /// is a bomb, or no rainbow or merge case applies.
        /// </summary>
        private ValidMove CheckForBombMerge(BoardState state, int row1, int col1, int row2, int col2) {
            GemElement gem1 = state.TryGetGemAt(row1, col1);
            GemElement gem2 = state.TryGetGemAt(row2, col2);

            if ((gem1 == null) || (gem2 == null)) return null;

            if (!gem1.IsBomb)
                if (!gem2.IsBomb) return null;

            MoveResult result = null;

            // A rainbow swapped with a compatible non-rainbow gem detonates at the other gem's
            // cell, records that gem's name as the rainbow target, and uses the rainbow's Points
            // as the multiplier. The two branches are this same case with the gems in either
            // order.
            if (gem1.Data.IsRainbowBomb && !gem2.Data.IsRainbowBomb && gem2.Data.IsCompatibleWithRainbow) {
                result = MoveResult.CreateRainbowDetonation(gem2.Name, row2, col2, gem1.Data.Points);
            }
            else if (gem2.Data.IsRainbowBomb && !gem1.Data.IsRainbowBomb && gem1.Data.IsCompatibleWithRainbow) {
                result = MoveResult.CreateRainbowDetonation(gem1.Name, row1, col1, gem2.Data.Points);
            }
            else if (gem1.IsBomb && gem2.IsBomb) {
                RuleData rule = FindMergeRule(gem1.Color, gem2.Color);
                if (rule != null) {
                    result = MoveResult.CreateBombMerge(row1, col1, row2, col2, rule.Model);
                }
            }

            if (result != null) {
                ValidMove validMove = ValidMove.Create(row1, col1, row2, col2);
                validMove.AddResult(result);

                return validMove;
            }
            return null;
        }
        #endregion

        #region Match Searches

        /// <summary>
        /// Returns null for color 0 or when no rule fits. Bomb colors are not matched as runs: on a
        /// swap they detonate through CheckForBomb, on a cascade they yield nothing.
        /// </summary>
        private MoveResult CheckForMatch(BoardState state, int row, int col, bool isCascade) {
            int color = state.ColorGrid[row, col];
            if (color == 0) return null;

            if ((color & Match3.BombColors) != 0) {
                if (isCascade) return null;
                return CheckForBomb(state, row, col, color);
            }

            MoveResult result = null;
            RuleData rule = null;
            bool specialCaseCross = false;
            // Each Check returns the index of the farthest cell in that direction that continues
            // the run. With no matching neighbour it returns row or col itself, so width and
            // height are at least 1.
            int left = CheckLeft(state, row, col, color);
            int right = CheckRight(state, row, col, color);
            int up = CheckUp(state, row, col, color);
            int down = CheckDown(state, row, col, color);
            int width = (right - left + 1);
            int height = (down - up + 1);

            // Unity games are often restricted to the 10 gem maximum allowed by legacy Match 3 games... except when 
            // they aren't. As such we need to handle the extreme cases uniquely, while allowing the long accepted 
            // functionality to be addressed by data (not necessarily the case in all legacy Match 3 games)
            if (width > 5) {
                // Runs longer than five are cut to a five-cell window that contains col. The
                // window starts at left unless col is five or more cells past it. Example: left 0,
                // right 7, col 6 gives left 2, right 6, while col 3 gives left 0, right 4.
                if (col - left >= 5) {
                    left = col - 4;
                }
                right = left + 4;
            }
            else if (width < 3) {
                // A horizontal run shorter than three does not count, so only the center cell
                // remains on that axis.
                left = col;
                right = col;
            }

            if (height > 5) {
                // Vertical runs are clamped to a window ending at down unless down is five or more
                // rows past row. Example: up 0, down 6, row 1 gives down 5, up 1.
                if (down - row >= 5) {
                    down = row + 4;
                }
                up = down - 4;
            }
            else if (height < 3) {
                up = row;
                down = row;
            }

            // True only when the center lies strictly inside both spans, a plus shape; in an L or
            // T shape the center sits at the end of one span.
            specialCaseCross = ((up < row) && (down > row) && (left < col) && (right > col));
            // Width and height are the unclamped lengths, so a run of seven still selects Linear5,
            // and the first matching branch wins. Example: a three-wide row through the center
            // plus a three-tall column whose top is the center gives width 3, height 3 and no
            // cross, so TShape5.
            if ((width > 2) || (height > 2)) {
                if (width >= 5) {
                    rule = FindRule(Match3.RulePattern.Linear5, color);
                }
                else if (height >= 5) {
                    rule = FindRule(Match3.RulePattern.Linear5, color);
                }
                else if (((width == 5) && (height == 3)) || ((width == 3) && (height == 5))) {
                    rule = FindRule(Match3.RulePattern.TShape7, color);
                }
                else if (((width == 5) && (height < 3)) || ((width < 3) && (height == 5))) {
                    rule = FindRule(Match3.RulePattern.Linear5, color);
                }
                else if (((width == 4) && (height == 4))) {
                    rule = FindRule(Match3.RulePattern.TShape7, color);
                }
                else if (((width == 4) && (height == 3)) || ((width == 3) && (height == 4))) {
                    rule = FindRule(Match3.RulePattern.TShape6, color);
                }
                else if (((width == 4) && (height < 3)) || ((width < 3) && (height == 4))) {
                    rule = FindRule(Match3.RulePattern.Linear4, color);
                }
                else if (((width == 3) && (height == 3)) || ((width == 3) && (height == 3))) {
                    if (specialCaseCross) {
                        rule = FindRule(Match3.RulePattern.Cross5, color);
                    }
                    else {
                        rule = FindRule(Match3.RulePattern.TShape5, color);
                    }
                }
                else if (((width == 3) && (height < 3)) || ((width < 3) && (height == 3))) {
                    rule = FindRule(Match3.RulePattern.Linear3, color);
                }
            }

            if (rule != null) {
                switch (rule.Effect) {
                    case Match3.RuleEffect.Clear: {
                            result = MoveResult.Create(color, rule.PointMultiplier);
                            break;
                        }

                    case Match3.RuleEffect.SpawnLinearBomb: {
                            string name = rule.Spawn.Name;
                            // A linear bomb uses AltSpawn when the clamped run is wider than it is
                            // tall. Example: left 2, right 5, up and down both 4 gives 3 > 0, so
                            // AltSpawn.
                            if ((right - left) > (down - up)) name = rule.AltSpawn.Name;
                            result = MoveResult.CreateWithSpawn(color, name, rule.PointMultiplier);
                            break;
                        }

                    case Match3.RuleEffect.SpawnRadialBomb: {
                            result = MoveResult.CreateWithSpawn(color, rule.Spawn.Name, rule.PointMultiplier);
                            break;
                        }

                    case Match3.RuleEffect.SpawnRainbowBomb: {
                            result = MoveResult.CreateWithSpawn(color, rule.Spawn.Name, rule.PointMultiplier);
                            break;
                        }
                }
                // Targets are the clamped horizontal span, then the vertical span, with the center
                // added once at the end. With both spans at five cells this is 4 + 4 + 1 = 9
                // targets, which fits MoveResult's ten-slot array.
                for (int i = left; i < col; i++) {
                    result.AddTarget(row, i);
                }

                for (int i = col + 1; i <= right; i++) {
                    result.AddTarget(row, i);
                }

                for (int i = up; i < row; i++) {
                    result.AddTarget(i, col);
                }

                for (int i = row + 1; i <= down; i++) {
                    result.AddTarget(i, col);
                }

                result.AddTarget(row, col);

                // On a swap the new bomb appears where the moved gem landed; on a cascade the spot
                // is computed from the run's shape.
                if (result.Type == Match3.MatchType.Spawn) {
                    if (isCascade) {
                        CalcDynamicSpawnPoint(state, result, left, right, up, down);
                    }
                    else {
                        result.SetSpawnCoord(row, col);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Walks left while the neighbour has the same color and is unlocked; a locked cell ends
        /// the run even when its color matches. The other three walks follow the same rule toward
        /// the last column, the first row and the last row.
        /// </summary>
        private int CheckLeft(BoardState state, int row, int col, int color) {
            int start = col;
            while (start > 0) {
                if (!((state.ColorGrid[row, start - 1] == color) && (!state.Cells[row, start - 1].IsLocked)))
                    break;
                start--;
            }
            return start;
        }

        private int CheckRight(BoardState state, int row, int col, int color) {
            int start = col;
            while (start < state.Columns - 1) {
                if (!((state.ColorGrid[row, start + 1] == color) && (!state.Cells[row, start + 1].IsLocked)))
                    break;
                start++;
            }
            return start;
        }

        private int CheckUp(BoardState state, int row, int col, int color) {
            int start = row;
            while (start > 0) {
                if (!((state.ColorGrid[start - 1, col] == color) && (!state.Cells[start - 1, col].IsLocked)))
                    break;
                start--;
            }
            return start;
        }

        private int CheckDown(BoardState state, int row, int col, int color) {
            int start = row;
            while (start < state.Rows - 1) {
                if (!((state.ColorGrid[start + 1, col] == color) && (!state.Cells[start + 1, col].IsLocked)))
                    break;
                start++;
            }
            return start;
        }

        /// <summary>
        /// Chooses where a cascade's spawned bomb appears. A single-row run takes its middle
        /// column: left 2, right 5 gives (2 + 5) / 2 = 3, because integer division rounds down. A
        /// single-column run takes its middle row the same way.
        /// </summary>
        private void CalcDynamicSpawnPoint(BoardState state, MoveResult result, int left, int right, int up, int down) {
            int spawnRow = 0;
            int spawnCol = 0;

            // Special Cases
            if (up == down) {
                spawnRow = up;
                spawnCol = (left + right) / 2;
            }
            else if (left == right) {
                spawnRow = (up + down) / 2;
                spawnCol = left;
            }
            else {
                // For L, T and cross shapes the spawn goes to the first target that has another
                // target beside it in its row and in its column, which is where the spans meet.
                for (int i = 0; i < result.TargetCount; i++) {
                    if (HasDoubleAxesNeighbors(result, i)) {
                        spawnRow = result.Targets[i].Row;
                        spawnCol = result.Targets[i].Col;
                        break;
                    }
                }
            }

            // If the gem at the chosen cell has blockers, the nearest blocker-free target by
            // squared distance is used instead. If there is none, the result becomes a plain
            // removal and no spawn coordinate is set.
            if (state.Cells[spawnRow, spawnCol].Gem.HasBlockers) {
                CellCoord spawnCoord = CellCoord.Create(spawnRow, spawnCol);
                List<CellCoord> orderedList = new List<CellCoord>();

                for (int i = 0; i < result.TargetCount; i++) {
                    CellElement cell = state.Cells[result.Targets[i].Row, result.Targets[i].Col];
                    if (!cell.Gem.HasBlockers) orderedList.Add(cell.Coord);
                }

                if (orderedList.Count == 0) {
                    result.ConvertSpawnResultToNormal();
                    return;
                }

                orderedList.Sort(delegate (CellCoord a, CellCoord b) {
                    return (DistSquared(a, spawnCoord).CompareTo(DistSquared(b, spawnCoord)));
                });

                spawnRow = orderedList[0].Row;
                spawnCol = orderedList[0].Col;
            }

            result.SetSpawnCoord(spawnRow, spawnCol);
        }

        /// <summary>
        /// Squared distance keeps the same ordering as true distance without a square root.
        /// </summary>
        private float DistSquared(CellCoord a, CellCoord b) {
            float dRow = a.Row - b.Row;
            float dCol = a.Col - b.Col;
            return (dRow * dRow) + (dCol * dCol);
        }

        /// <summary>
        /// True when the target at index has a target next to it in its row and another in its
        /// column. Each axis passes if either of its two neighbours is present.
        /// </summary>
        private bool HasDoubleAxesNeighbors(MoveResult result, int index) {
            CellCoord current = result.Targets[index];
            CellCoord left = CellCoord.Create(current.Row, current.Col - 1);
            CellCoord right = CellCoord.Create(current.Row, current.Col + 1);
            CellCoord up = CellCoord.Create(current.Row + 1, current.Col);
            CellCoord down = CellCoord.Create(current.Row - 1, current.Col);
            return (HasAxesNeighbor(result, left, right) && HasAxesNeighbor(result, up, down));
        }

        /// <summary>
        /// Linear search over the current targets; true if either coordinate is among them.
        /// </summary>
        private bool HasAxesNeighbor(MoveResult result, CellCoord first, CellCoord second) {
            for (int i = 0; i < result.TargetCount; i++) {
                if ((result.Targets[i] == first) || (result.Targets[i] == second)) return true;
            }
            return false;
        }
        #endregion Matches .............................

        #region Specials ................................

        /// <summary>
        /// Maps a bomb color to its detonation effect when a Singleton rule covers that color.
        /// Rainbow bombs return null here, so they act only through a swap, and a color the switch
        /// does not list keeps GemEffect.None.
        /// </summary>
        private MoveResult CheckForBomb(BoardState state, int row, int col, int color) {
            MoveResult result = null;
            RuleData rule = FindRule(Match3.RulePattern.Singleton, color);
            if (rule != null) {
                Match3.GemEffect effect = Match3.GemEffect.None;
                switch (color) {
                    case (int)Match3.Color.HorzBomb:
                        effect = Match3.GemEffect.HorzBomb;
                        break;
                    case (int)Match3.Color.VertBomb:
                        effect = Match3.GemEffect.VertBomb;
                        break;
                    case (int)Match3.Color.RadialBomb:
                        effect = Match3.GemEffect.RadialBomb;
                        break;
                    case (int)Match3.Color.RainbowBomb:
                        return null;
                }
                result = MoveResult.CreateBombDetonation(row, col, effect, rule.PointMultiplier);
            }
            return result;
        }

        #endregion

        #region Search for Rules ............................

        /// <summary>
        /// Colors are bit flags, so a rule applies when its color bits overlap the requested ones.
        /// The first such rule in the pattern's list wins, so list order decides between
        /// overlapping rules.
        /// </summary>
        private RuleData FindRule(Match3.RulePattern pattern, int color) {
            List<RuleData> list = Match3Data.Rules[pattern];
            for (int i = 0; i < list.Count; i++) {
                if (((int)list[i].Color & color) != 0)
                    return list[i];
            }
            return null;
        }

        /// <summary>
        /// The pair lookup ignores order: a rule for (A, B) also matches a swap of B onto A.
        /// </summary>
        private RuleData FindMergeRule(Match3.Color color1, Match3.Color color2) {
            List<RuleData> list = Match3Data.Rules[Match3.RulePattern.Merge];
            for (int i = 0; i < list.Count; i++) {
                RuleData r = list[i];
                if ((r.Model.Merge1 == color1 && r.Model.Merge2 == color2) || (r.Model.Merge1 == color2 && r.Model.Merge2 == color1)) {
                    return list[i];
                }
            }
            return null;
        }
        #endregion Search for Rule .......................
    }
}
