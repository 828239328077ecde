/*
 * Computes the board effects of one bomb detonation, or of a batch of them, as a list of action
 * elements. An entry point packs position, effect and triggering gem id into a BombData.
 * ProcessBomb adds the centre blast wave and dispatches on the effect, and each shape routine
 * calls ProcessBlast per affected cell, which adds destroy, dig, blocker fatigue and carpet spread
 * elements with a delay based on distance. Basic bombs caught in a blast are exploded, marked
 * pending destruction and recorded in _chained; ActionList copies them out through AppendChained
 * and detonates each with EvaluateChained.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
    public class BombAction : ElementalAction
    {
        public BombAction()
            : base(MAX_ELEMENTS)
        {
        }

        /// <summary>
        /// Pooled: every instance obtained here is handed back through ReturnToPool, which
        /// ActionList.Reset calls for each action it holds.
        /// </summary>
        public static BombAction Request()
        {
            return _pool.Request();
        }

        public override void ReturnToPool()
        {
            base.ReturnToPool();
            // The chained lists are emptied before the instance goes back so that a reused
            // BombAction does not hand stale bombs to the next AppendChained.
            _chained.Clear();
            _chainedType.Clear();
            _pool.Return(this);
        }

        public void Evaluate(BoardState state, MatchAction action)
        {
            // The bomb goes off at the first element of the match action. For basic and single
            // rainbow bombs the trigger id is the gem in that cell, while merge effects use the id
            // of the gem the match spawned. Effects not listed in the switch add nothing.
            int row = action.Elements[0].Row;
            int col = action.Elements[0].Col;
            CellElement cell = state.Cells[row, col];
            BombData bomb;

            switch (action.GemEffect)
            {
                case Match3.GemEffect.HorzBomb:
                case Match3.GemEffect.VertBomb:
                case Match3.GemEffect.RadialBomb:
                    bomb = new BombData(state, action.GemEffect, row, col, cell.Gem.Ruid);
                    ProcessBomb(bomb);
                    break;

                case Match3.GemEffect.RainbowBomb:
                    // Rainbow variants carry the target gem name chosen by the match, which later
                    // decides which gems are hit.
                    bomb = new BombData(state, action.GemEffect, row, col, cell.Gem.Ruid, action.RainbowTargetGemName);
                    ProcessBomb(bomb);
                    break;

                case Match3.GemEffect.LinearLinear:
                case Match3.GemEffect.LinearRadial:
                case Match3.GemEffect.RadialRadial:
                    bomb = new BombData(state, action.GemEffect, row, col, action.Spawn.Ruid);
                    ProcessBomb(bomb);
                    break;

                case Match3.GemEffect.RainbowLinear:
                    bomb = new BombData(state, Match3.GemEffect.RainbowLinear, row, col, action.Spawn.Ruid, action.RainbowTargetGemName);
                    ProcessBomb(bomb);
                    break;

                case Match3.GemEffect.RainbowRadial:
                    bomb = new BombData(state, Match3.GemEffect.RainbowRadial, row, col, action.Spawn.Ruid, action.RainbowTargetGemName);
                    ProcessBomb(bomb);
                    break;

                case Match3.GemEffect.SuperBomb:
                    bomb = new BombData(state, Match3.GemEffect.SuperBomb, row, col, action.Spawn.Ruid);
                    ProcessBomb(bomb);
                    break;
            }
        }

        public void EvaluateSlingShot(BoardState state, SlingshotAction action)
        {
            // A basic bomb explodes in its own shape. A rainbow bomb targets the colour returned
            // by FindMaxUnblockedColor, turned into a gem name through Match3Data.GemByColor. Any
            // other gem adds nothing.
            var bombGem = state.TryGetGemAt(action.BombCoord.Row, action.BombCoord.Col);

            if (bombGem.Data.IsBasicBomb)
            {
                BombData bomb = new BombData(state, bombGem.Data.Effect, action.BombCoord.Row, action.BombCoord.Col, bombGem.Ruid);
                ProcessBomb(bomb);
            }
            else if (bombGem.Data.IsRainbowBomb)
            {
                Match3.Color targetColor = state.FindMaxUnblockedColor();
                BombData bomb = new BombData(state, bombGem.Data.Effect, action.BombCoord.Row, action.BombCoord.Col, bombGem.Ruid, Match3Data.GemByColor[targetColor].Name);
                ProcessBomb(bomb);
            }
        }

        public void EvaluateChained(BoardState state, ActionElement element, Match3.GemEffect effect)
        {
            // Chained detonations reuse the position and target id of the queued explosion
            // element, with audio suppressed so a cascade does not play one sound per bomb.
            BombData bomb = new BombData(state, effect, element.Row, element.Col, element.TargetRuid);
            ProcessBomb(bomb, true);
        }

        /// <summary>
        /// Runs in one of two modes. With processRainbows it takes at most one unblocked rainbow
        /// bomb, the first met in row-major order; otherwise it takes every unblocked non-rainbow
        /// bomb.
        /// </summary>
        public void EvaluateFinaleBombs(BoardState state, bool processRainbows, bool collectBombCoins)
        {
            List<GemElement> finaleBombs = new List<GemElement>();

            for (int r = 0; r < state.Rows; r++)
            {
                for (int c = 0; c < state.Columns; c++)
                {
                    GemElement gem = state.TryGetGemAt(r, c);

                    if (gem == null)
                    {
                        continue;
                    }

                    // don't MarkForDestruction here since the bombs should be activated after Rainbow Bombs.
                    if (gem.Data.IsBomb && (gem.TryGetNextBlocker() == null))
                    {
                        if (gem.Data.IsRainbowBomb && processRainbows && finaleBombs.Count == 0) // check count to guard against multiple rainbow bombs on the board at once
                        {
                            finaleBombs.Add(gem);
                        }
                        else if (!gem.Data.IsRainbowBomb && !processRainbows)
                        {
                            finaleBombs.Add(gem);
                        }
                    }
                }
            }

            // first for all the bombs we can prepare destroy information and mark them for destruction
            foreach (GemElement gem in finaleBombs)
            {
                if (gem.Data.IsRainbowBomb)
                {
                    // Rainbow finale bombs get a rainbow explosion element and the others a
                    // standard one; with collectBombCoins each bomb also spawns coins at its cell.
                    AddElement(ActionElement.CreateExplodeRainbow(state, gem.Row, gem.Col, gem.Data.Points, gem.Ruid));
                }
                else
                {
                    AddElement(ActionElement.CreateExplodeStandard(state, gem.Row, gem.Col, gem.Data.Points, gem.Ruid));
                }

                // Bomb coins
                if (collectBombCoins)
                {
                    AddElement(ActionElement.CreateSpawnCoins(state, gem.Row, gem.Col, gem.Ruid));
                }

                // Marking every finale bomb before any blast runs makes ProcessBlast treat their
                // cells as already claimed. One finale bomb hitting another therefore adds no
                // second explosion and no chained entry.
                gem.MarkAsPendingDestruction();
            }

            // This single finale sound plays even when no bombs were found; each bomb below is
            // processed with its own audio suppressed.
            GenericAudioPlayer.PlaySFX("SFX_bomb_finale");
            // then we go back through each bomb and apply its logic to destroying other cells
            foreach (GemElement gem in finaleBombs)
            {
                if (gem.Data.IsBasicBomb)
                {
                    BombData bomb = new BombData(state, gem.Data.Effect, gem.Row, gem.Col, gem.Ruid);
                    ProcessBomb(bomb, true);
                }
                else if (gem.Data.IsRainbowBomb)
                {
                    Match3.Color targetColor = state.FindMaxUnblockedColor();
                    BombData bomb = new BombData(state, gem.Data.Effect, gem.Row, gem.Col, gem.Ruid, Match3Data.GemByColor[targetColor].Name);
                    // A rainbow finale bomb goes straight to ProcessRainbowBomb and so skips the
                    // centre blast wave and dig that ProcessBomb adds for basic bombs.
                    ProcessRainbowBomb(bomb, true);
                }
            }
        }

        /// <summary>
        /// Appends rather than replaces, so the caller's lists accumulate across bombs; ActionList
        /// reads them from its own index onward.
        /// </summary>
        public void AppendChained(List<ActionElement> chained, List<Match3.GemEffect> types)
        {
            chained.AddRange(_chained);
            types.AddRange(_chainedType);
        }

        private void ProcessBomb(BombData bomb, bool suppressAudio = false)
        {
            // Every detonation starts with a zero-delay blast wave at the bomb's own cell, and the
            // returned wave id is passed to the dig at that cell.
            int wave = AddBlastWave(bomb.State, bomb.Row, bomb.Col, 0.0f, bomb.Trigger);
            TryAddDig(bomb.State, bomb.Row, bomb.Col, 0.0f, wave);

            // Effects without a case here still get the centre wave and dig, but no shape.
            switch (bomb.Effect)
            {
                case Match3.GemEffect.HorzBomb:
                    ProcessHorzBomb(bomb, suppressAudio);
                    break;

                case Match3.GemEffect.VertBomb:
                    ProcessVertBomb(bomb, suppressAudio);
                    break;

                case Match3.GemEffect.RadialBomb:
                    ProcessRadialBomb(bomb, suppressAudio);
                    break;

                case Match3.GemEffect.RainbowBomb:
                    ProcessRainbowBomb(bomb, suppressAudio);
                    break;

                case Match3.GemEffect.LinearLinear:
                    ProcessLinearLinear(bomb);
                    break;

                case Match3.GemEffect.LinearRadial:
                    ProcessLinearRadial(bomb);
                    break;

                case Match3.GemEffect.RadialRadial:
                    ProcessRadialRadial(bomb);
                    break;

                case Match3.GemEffect.RainbowLinear:
                    ProcessRainbowBombMerger(bomb);
                    break;

                case Match3.GemEffect.RainbowRadial:
                    ProcessRainbowBombMerger(bomb);
                    break;

                case Match3.GemEffect.SuperBomb:
                    ProcessSuperBomb(bomb);
                    break;

            }
        }

        private void ProcessHorzBomb(BombData bomb, bool suppressAudio = false)
        {
            if (suppressAudio == false)
            {
                GenericAudioPlayer.PlaySFX("SFX_bomb_linear_generic");
            }

            // The two line walks cover the row to the left and to the right; neither blasts the
            // bomb's own cell.
            ProcessLine(bomb, bomb.Row, bomb.Col, 0, -1);
            ProcessLine(bomb, bomb.Row, bomb.Col, 0, 1);
        }

        private void ProcessVertBomb(BombData bomb, bool suppressAudio = false)
        {
            if (suppressAudio == false)
            {
                GenericAudioPlayer.PlaySFX("SFX_bomb_linear_generic");
            }

            ProcessLine(bomb, bomb.Row, bomb.Col, -1, 0);
            ProcessLine(bomb, bomb.Row, bomb.Col, 1, 0);
        }

        private void ProcessRadialBomb(BombData bomb, bool suppressAudio = false)
        {
            if (suppressAudio == false)
            {
                GenericAudioPlayer.PlaySFX("SFX_bomb_radial");
            }

            // The 3x3 ring plus three cells beyond each side at distance 2 forms a 5x5 square
            // without its four corners, which is 8 + 12 = 20 cells around the centre.
            Process3x3(bomb);

            // Covered carpet under the bomb cell decides whether every blasted cell of this shape
            // spreads carpet.
            bool hasCarpet = HasCarpet(bomb, bomb.Row, bomb.Col);

            // up and down
            for (int c = bomb.Col - 1; c <= bomb.Col + 1; c++)
            {
                ProcessBlast(bomb, bomb.Trigger, bomb.Row - 2, c, hasCarpet);
                ProcessBlast(bomb, bomb.Trigger, bomb.Row + 2, c, hasCarpet);
            }

            // left and right
            for (int r = bomb.Row - 1; r <= bomb.Row + 1; r++)
            {
                ProcessBlast(bomb, bomb.Trigger, r, bomb.Col - 2, hasCarpet);
                ProcessBlast(bomb, bomb.Trigger, r, bomb.Col + 2, hasCarpet);
            }
        }

        private void ProcessRainbowBomb(BombData bomb, bool suppressAudio = false)
        {
            if (suppressAudio == false)
            {
                GenericAudioPlayer.PlaySFX("SFX_bomb_rainbow");
            }

            // Collects only gems that turn pending destruction during this bomb's own blasts, so
            // adjacent fatigue is added around each of those and not around gems an earlier action
            // had already claimed.
            List<CellCoord> pendingDestroyCoords = new List<CellCoord>();

            // this is used to find unique gems
            bomb.State.SweepMarks();

            bool hasCarpet = HasCarpet(bomb, bomb.Row, bomb.Col);

            // The sequence element is added before any target is blasted, and targets are then
            // appended to it as the scan finds them.
            ActionElement sequence = ActionElement.CreateRainbowSequence(bomb.State, bomb.Row, bomb.Col, 0.0f, bomb.Trigger);
            AddElement(sequence);

            for (int r = 0; r < bomb.State.Rows; r++)
            {
                for (int c = 0; c < bomb.State.Columns; c++)
                {
                    CellElement cell = bomb.State.Cells[r, c];

                    // A target must be in a container cell that is not locked and holds a gem
                    // whose name equals the target name. Gems whose next blocker is a Box are
                    // skipped, while gems under other blockers are still blasted.
                    if (!cell.IsContainer || cell.IsLocked || !cell.HasGem())
                    {
                        continue;
                    }

                    if (cell.Gem.Name == bomb.RainbowTargetName)
                    {
                        BlockerElement blocker = cell.Gem.TryGetNextBlocker();

                        if ((blocker != null) && (blocker.Type == Match3.BlockerType.Box))
                        {
                            continue;
                        }

                        // The index returned for the new target is passed to ProcessBlast as its
                        // trigger id in place of the bomb's trigger.
                        var index = sequence.AddRainbowTarget(r, c);

                        bool wasPendingDestruction = cell.Gem.IsPendingDestruction;

                        // With isRainbow set, a plain gem is destroyed through
                        // CreateRainbowDestroyGem; a basic bomb of the target colour still
                        // explodes and is queued for chaining.
                        ProcessBlast(bomb, index, r, c, hasCarpet, Match3.DestroyVisualEffect.Rainbow, true);

                        if (cell.Gem.IsPendingDestruction && !wasPendingDestruction)
                        {
                            pendingDestroyCoords.Add(cell.Gem.Coord);
                        }

                        // mark the cell to let the system know that it's already acquired element actions
                        bomb.State.Mark(cell.Gem.Coord, true);
                    }
                }
            }

            // sort the sequence by proximity
            SortRainbowTargetsByDistance(sequence.RainbowTargets);

            foreach (CellCoord coord in pendingDestroyCoords)
            {
                // Fatigue around each newly destroyed gem uses that gem's own id as the trigger.
                TryAddAdjacentFatigue(bomb.State, coord.Row, coord.Col, bomb.State.Cells[coord.Row, coord.Col].Gem.Ruid);
            }

            // Fatigue around the bomb's own cell uses the bomb's trigger id.
            TryAddAdjacentFatigue(bomb.State, bomb.Row, bomb.Col, bomb.Trigger);
        }

        private void SortRainbowTargetsByDistance(List<ActionElement.RainbowTarget> targets)
        {
            if (targets != null)
            {
                // Sorts in place, ascending by Dist; a null list is left alone.
                targets.Sort((x, y) => x.Dist.CompareTo(y.Dist));
            }
        }

        private void SortRainbowTargetsTopToBottom(List<ActionElement.RainbowTarget> targets)
        {
            if (targets != null)
            {
                // The key row*100+col orders by row, then by column, while columns stay below 100:
                // (2,5) gives 205 and sorts before (3,0) at 300.
                targets.Sort((x, y) => (x.Row * 100 + x.Col).CompareTo(y.Row * 100 + y.Col));
            }
        }

        /// <summary>
        /// Implements the logic of bombing a horizonal line and a vertical line through the position of the bomb.
        /// </summary>
        private void ProcessLinearLinear(BombData bomb)
        {
            GenericAudioPlayer.PlaySFX("SFX_bomb_linear_to_linear");
            // The combined sound replaces the two linear sounds, and the result is the full row
            // plus the full column through the bomb.
            ProcessHorzBomb(bomb, true);
            ProcessVertBomb(bomb, true);
        }

        /// <summary>
        /// Implements the logic of bombing the 3x3 area and three horizonal lines and three vertical lines around the position of the bomb.
        /// </summary>
        private void ProcessLinearRadial(BombData bomb)
        {
            GenericAudioPlayer.PlaySFX("SFX_bomb_linear_to_radial");
            // After the 3x3, each ProcessLine starts on an edge cell of that square and blasts
            // from the next cell outward, so three-wide bands of rows and columns are hit.
            // Example: with the bomb at (4,4), the first call starts at (3,3) and blasts (2,3),
            // (1,3) and (0,3). If a start cell is off the board, that line is skipped entirely.
            Process3x3(bomb);

            // vertical lines
            ProcessLine(bomb, bomb.Row - 1, bomb.Col - 1, -1, 0);
            ProcessLine(bomb, bomb.Row - 1, bomb.Col, -1, 0);
            ProcessLine(bomb, bomb.Row - 1, bomb.Col + 1, -1, 0);
            ProcessLine(bomb, bomb.Row + 1, bomb.Col - 1, 1, 0);
            ProcessLine(bomb, bomb.Row + 1, bomb.Col, 1, 0);
            ProcessLine(bomb, bomb.Row + 1, bomb.Col + 1, 1, 0);

            // horizontal lines
            ProcessLine(bomb, bomb.Row - 1, bomb.Col - 1, 0, -1);
            ProcessLine(bomb, bomb.Row, bomb.Col - 1, 0, -1);
            ProcessLine(bomb, bomb.Row + 1, bomb.Col - 1, 0, -1);
            ProcessLine(bomb, bomb.Row - 1, bomb.Col + 1, 0, 1);
            ProcessLine(bomb, bomb.Row, bomb.Col + 1, 0, 1);
            ProcessLine(bomb, bomb.Row + 1, bomb.Col + 1, 0, 1);
        }

        /// <summary>
        /// Implements the logic of bombing a radial area twice as wide as a radial bomb around the position of the bomb.
        /// </summary>
        private void ProcessRadialRadial(BombData bomb)
        {
            GenericAudioPlayer.PlaySFX("SFX_bomb_radial_to_radial");
            // The radial pattern comes first; the four corners at distance 2 then complete a full
            // 5x5, and the five-cell strips at distance 3 extend it to a 7x7 square without its
            // corners.
            ProcessRadialBomb(bomb, true);
            bool hasCarpet = HasCarpet(bomb, bomb.Row, bomb.Col);

            // the four corners
            ProcessBlast(bomb, bomb.Trigger, bomb.Row - 2, bomb.Col - 2, hasCarpet);
            ProcessBlast(bomb, bomb.Trigger, bomb.Row - 2, bomb.Col + 2, hasCarpet);
            ProcessBlast(bomb, bomb.Trigger, bomb.Row + 2, bomb.Col - 2, hasCarpet);
            ProcessBlast(bomb, bomb.Trigger, bomb.Row + 2, bomb.Col + 2, hasCarpet);

            // up and down
            for (int c = bomb.Col - 2; c <= bomb.Col + 2; c++)
            {
                ProcessBlast(bomb, bomb.Trigger, bomb.Row - 3, c, hasCarpet);
                ProcessBlast(bomb, bomb.Trigger, bomb.Row + 3, c, hasCarpet);
            }

            // left and right
            for (int r = bomb.Row - 2; r <= bomb.Row + 2; r++)
            {
                ProcessBlast(bomb, bomb.Trigger, r, bomb.Col - 3, hasCarpet);
                ProcessBlast(bomb, bomb.Trigger, r, bomb.Col + 3, hasCarpet);
            }
        }

        /// <summary>
        /// Implements the logic of someone swapping a rainbow bomb into a basic bomb.  The result is that every
        /// gem of the target color is transformed into the basic bomb and detonated.
        /// </summary>
        private void ProcessRainbowBombMerger(BombData bomb)
        {
            GenericAudioPlayer.PlaySFX("SFX_bomb_rainbow_merge_generic");
            // Gathers targets the same way as ProcessRainbowBomb, but each target is turned into a
            // bomb of the merged effect and detonated in place, with its explosion staggered by
            // RainbowBombSpacing.
            bool hasCarpet = HasCarpet(bomb, bomb.Row, bomb.Col);

            // this is used to find unique gems
            bomb.State.SweepMarks();
            ActionElement sequence = ActionElement.CreateRainbowSequence(bomb.State, bomb.Row, bomb.Col, 0.0f, bomb.Trigger);
            AddElement(sequence);

            for (int r = 0; r < bomb.State.Rows; r++)
            {
                for (int c = 0; c < bomb.State.Columns; c++)
                {
                    CellElement cell = bomb.State.Cells[r, c];

                    if (cell.IsContainer && !cell.IsLocked && cell.HasGem())
                    {
                        if (cell.Gem.Name == bomb.RainbowTargetName)
                        {
                            BlockerElement blocker = cell.Gem.TryGetNextBlocker();

                            if ((blocker == null) || (blocker.Type != Match3.BlockerType.Box))
                            {
                                sequence.AddRainbowTarget(r, c);
                            }
                        }
                    }
                }
            }

            // With no targets, only fatigue around the bomb cell is added; the empty sequence
            // element stays in the list.
            if ((sequence.RainbowTargets == null) || (sequence.RainbowTargets.Count == 0))
            {
                TryAddAdjacentFatigue(bomb.State, bomb.Row, bomb.Col, bomb.Trigger);
                return;
            }

            bool[] boxed = new bool[sequence.RainbowTargets.Count];

            for (int i = 0; i < sequence.RainbowTargets.Count; i++)
            {
                var cell = sequence.RainbowTargets[i];
                var gem = bomb.State.Cells[cell.Row, cell.Col].Gem;
                var blocker = gem.TryGetNextBlocker();

                boxed[i] = false;

                if (blocker == null)
                {
                    // Unblocked targets are marked pending before any explosion, so blasts from
                    // neighbouring transformed bombs treat those cells as claimed and do not
                    // destroy them first.
                    gem.MarkAsPendingDestruction();
                }
                else if (blocker.Type != Match3.BlockerType.Box)
                {
                    boxed[i] = true;
                }
            }

            // Each explosion's delay is its position after this sort times RainbowBombSpacing;
            // with a spacing of 0.1, the target at index 2 waits 0.2.
            SortRainbowTargetsTopToBottom(sequence.RainbowTargets);

            // Targets flagged in boxed are processed in this first pass and the rest in the
            // second; in both passes the delay follows the position i.
            for (int i = 0; i < sequence.RainbowTargets.Count; i++)
            {
                if (boxed[i])
                {
                    var target = sequence.RainbowTargets[i];
                    ProcessRainbowMergeTarget(bomb, target.EffectRuid, target.Row, target.Col, i * Match3Data.Global.RainbowBombSpacing, hasCarpet);
                }
            }

            for (int i = 0; i < sequence.RainbowTargets.Count; i++)
            {
                if (!boxed[i])
                {
                    var target = sequence.RainbowTargets[i];
                    ProcessRainbowMergeTarget(bomb, target.EffectRuid, target.Row, target.Col, i * Match3Data.Global.RainbowBombSpacing, hasCarpet);
                }
            }

            // finally sort the sequence by distance so that it matches the visual effect
            SortRainbowTargetsByDistance(sequence.RainbowTargets);
            TryAddAdjacentFatigue(bomb.State, bomb.Row, bomb.Col, bomb.Trigger);
        }

        /// <summary>
        /// Implements the logic of a player swapping a rainbow bomb into another rainbow bomb, which results
        /// in bombing everything on the board not counting the originating gem..
        /// </summary>
        private void ProcessSuperBomb(BombData bomb)
        {
            GenericAudioPlayer.PlaySFX("SFX_bomb_rainbow_to_rainbow");
            bool hasCarpet = HasCarpet(bomb, bomb.Row, bomb.Col);

            for (int r = 0; r < bomb.State.Rows; r++)
            {
                for (int c = 0; c < bomb.State.Columns; c++)
                {
                    // Every on-board cell except the bomb's own is blasted; ProcessBlast still
                    // drops cells that are not containers.
                    if ((r != bomb.Row) || (c != bomb.Col))
                    {
                        ProcessBlast(bomb, bomb.Trigger, r, c, hasCarpet);
                    }
                }

            }
        }

        private void Process3x3(BombData bomb)
        {
            // Only the eight neighbours are blasted; the centre belongs to the bomb and gets its
            // wave and dig from ProcessBomb.
            bool hasCarpet = HasCarpet(bomb, bomb.Row, bomb.Col);

            // center ring of the shockwave
            ProcessBlast(bomb, bomb.Trigger, bomb.Row - 1, bomb.Col - 1, hasCarpet);
            ProcessBlast(bomb, bomb.Trigger, bomb.Row - 1, bomb.Col, hasCarpet);
            ProcessBlast(bomb, bomb.Trigger, bomb.Row - 1, bomb.Col + 1, hasCarpet);
            ProcessBlast(bomb, bomb.Trigger, bomb.Row, bomb.Col - 1, hasCarpet);
            ProcessBlast(bomb, bomb.Trigger, bomb.Row, bomb.Col + 1, hasCarpet);
            ProcessBlast(bomb, bomb.Trigger, bomb.Row + 1, bomb.Col - 1, hasCarpet);
            ProcessBlast(bomb, bomb.Trigger, bomb.Row + 1, bomb.Col, hasCarpet);
            ProcessBlast(bomb, bomb.Trigger, bomb.Row + 1, bomb.Col + 1, hasCarpet);
        }

        /// <summary>
        /// Walks from (row, col) in steps of (deltaRow, deltaCol) until it leaves the board,
        /// blasting each step but never the start cell.
        /// </summary>
        private void ProcessLine(BombData bomb, int row, int col, int deltaRow, int deltaCol)
        {
            if (!bomb.State.IsOnBoard(row, col))
            {
                return;
            }

            int iRow = row;
            int iCol = col;
            bool continueRefresh = true;
            bool hasCarpet = HasCarpet(bomb, row, col);

            do
            {
                row += deltaRow;
                col += deltaCol;
                continueRefresh = bomb.State.IsOnBoard(row, col);

                if (continueRefresh)
                {
                    // The carpet flag accumulates along the line: it starts from the start cell
                    // and ORs in the previous cell before each blast. Example: with the start
                    // uncovered and step 1 covered, step 1 blasts without carpet and every step
                    // from 2 onward with it.
                    hasCarpet |= HasCarpet(bomb, iRow, iCol);
                    ProcessBlast(bomb, bomb.Trigger, row, col, hasCarpet);

                    iRow = row;
                    iCol = col;
                }
            }
            while (continueRefresh);
        }

        private void ProcessBlast(BombData bomb, int triggerRuid, int row, int col, bool sourceHasCarpet, Match3.DestroyVisualEffect dfx = Match3.DestroyVisualEffect.Bomb, bool isRainbow = false)
        {
            if (!bomb.State.IsOnBoard(row, col))
                return;

            CellElement cell = bomb.State.Cells[row, col];

            if (!cell.IsContainer)
            {
                return;
            }

            // Delay grows with distance from the bomb. Along its row or column it is the step
            // count times BombPropogation; off both axes the larger offset counts fully and the
            // smaller at 0.4. Example: dr 2 and dc 1 give (2 + 0.4) units, earlier than the 3
            // units of a cell three steps along the row.
            float propagationDelay = 0.0f;

            if (row == bomb.Row)
            {
                propagationDelay = Mathf.Abs(col - bomb.Col) * Match3Data.Global.BombPropogation;
            }
            else if (col == bomb.Col)
            {
                propagationDelay = Mathf.Abs(row - bomb.Row) * Match3Data.Global.BombPropogation;
            }
            else
            {
                float dr = Mathf.Abs(row - bomb.Row);
                float dc = Mathf.Abs(col - bomb.Col);

                if (dr > dc)
                {
                    propagationDelay = (dr + 0.4f * dc) * Match3Data.Global.BombPropogation;
                }
                else
                {
                    propagationDelay = (dr * 0.4f + dc) * Match3Data.Global.BombPropogation;
                }
            }

            // Every container cell in range gets a blast wave, even one whose gem turns out immune
            // or covered by a blocker.
            int wave = AddBlastWave(bomb.State, row, col, propagationDelay, triggerRuid);

            GemElement gem = cell.Gem;
            ActionElement action = null;

            // An empty cell, or one already claimed by an earlier action, gets only a dig and,
            // from a carpeted source, carpet. This check also keeps bombs that are already queued
            // from being queued twice.
            if ((gem == null) || (gem.IsPendingDestruction))
            {
                TryAddDig(bomb.State, row, col, 0.0f, wave);

                if (sourceHasCarpet)
                {
                    TryAddCarpet(bomb.State, row, col, propagationDelay, bomb.Trigger);
                }
                return;
            }

            BlockerElement blocker = gem.TryGetNextBlocker();

            if (blocker != null)
            {
                // Only a blocker the bomb can wear down is fatigued, and the gem under it stays.
                // Carpet spreads here only when such a blocker exists and is not a Box.
                blocker = gem.GetBlockerFatiguableByBomb();

                if (blocker != null)
                {
                    action = ActionElement.CreateFatigueBlocker(bomb.State, blocker, row, col, 0.0f, wave);
                    AddElement(action);
                }

                if ((blocker != null) && (blocker.Type != Match3.BlockerType.Box) && sourceHasCarpet)
                {
                    TryAddCarpet(bomb.State, row, col, propagationDelay, bomb.Trigger);
                }
                return;
            }

            // Gems with ImmuneToBombs get nothing beyond the blast wave, not even carpet spread.
            if (gem.Data.HasProperty(Match3.GemProperties.ImmuneToBombs))
            {
                return;
            }

            if (gem.Data.IsBasicBomb)
            {
                // A basic bomb caught in the blast becomes an explosion element and is queued with
                // its effect in _chained for ActionList to detonate later. It is also marked
                // pending so that no later blast in this evaluation queues it again.
                action = ActionElement.CreateExplodeStandard(bomb.State, row, col, gem.Data.Points, 0.0f, wave);
                AddElement(action);
                _chained.Add(action);
                _chainedType.Add(action.Gem.Data.Effect);
                gem.MarkAsPendingDestruction();
            }
            else
            {
                // Rainbow blasts destroy the gem using the target index as trigger; ordinary
                // blasts use the dfx visual effect and the wave id. Both add a dig.
                if (isRainbow)
                {
                    action = ActionElement.CreateRainbowDestroyGem(bomb.State, row, col, gem.Data.Points, 0.0f, triggerRuid);
                }
                else
                {
                    action = ActionElement.CreateRemoveBombedGem(bomb.State, row, col, gem.Data.Points, dfx, 0.0f, wave);
                }

                AddElement(action);
                TryAddDig(bomb.State, row, col, 0.0f, wave);
            }

            if (sourceHasCarpet)
            {
                TryAddCarpet(bomb.State, row, col, propagationDelay, bomb.Trigger);
            }
        }

        private void TryAddCarpet(BoardState state, int row, int col, float delay, int triggerRuid)
        {
            // Carpet spreads only onto cells that have a carpet element not yet covered; covered
            // cells and cells without a carpet element are left as they are.
            CarpetElement ce = state.Carpets[row, col];

            if ((ce != null) && (!ce.IsCovered))
            {
                AddElement(ActionElement.CreateSpreadCarpet(state, row, col, delay, triggerRuid));
            }
        }

        /// <summary>
        /// A blocked target only has its bomb-fatiguable blocker worn down, and an immune gem is
        /// left alone. Any other gem is transformed into a bomb of the merger's effect, given the
        /// staggered delay and detonated at once through ProcessBomb with audio off, which may
        /// queue further chained bombs.
        /// </summary>
        private void ProcessRainbowMergeTarget(BombData bomb, int triggerRuid, int row, int col, float delay, bool sourceHasCarpet)
        {
            if (!bomb.State.IsOnBoard(row, col))
                return;

            CellElement cell = bomb.State.Cells[row, col];

            if (!cell.IsContainer)
            {
                return;
            }

            int wave = AddBlastWave(bomb.State, row, col, 0.0f, triggerRuid);

            GemElement gem = cell.Gem;
            ActionElement action = null;

            BlockerElement blocker = gem.TryGetNextBlocker();

            if (blocker != null)
            {
                blocker = gem.GetBlockerFatiguableByBomb();

                if (blocker != null)
                {
                    action = ActionElement.CreateFatigueBlocker(bomb.State, blocker, row, col, 0.0f, wave);
                    AddElement(action);
                }
            }
            else if (gem.Data.HasProperty(Match3.GemProperties.ImmuneToBombs))
            {
                return;
            }
            else
            {
                action = ActionElement.CreateRainbowTransformBomb(bomb.State, row, col, bomb.Effect, wave);
                action.RainbowExplodeDelay = delay;
                AddElement(action);
                ProcessBomb(new BombData(bomb.State, action.Gem.Effect, row, col, action.Gem.Ruid), true);
            }
        }

        /// <summary>
        /// Bundles the inputs of one detonation for all shape routines; RainbowTargetName is
        /// supplied only on the rainbow paths.
        /// </summary>
        protected class BombData
        {
            public BoardState State;
            public Match3.GemEffect Effect;
            public int Row = -1;
            public int Col = -1;
            public int Trigger = -1;
            public string RainbowTargetName = string.Empty;

            public BombData(BoardState state, Match3.GemEffect effect, int row, int col, int triggerRuid, string rainbowTargetName = "")
            {
                this.State = state;
                this.Effect = effect;
                this.Row = row;
                this.Col = col;
                this.Trigger = triggerRuid;
                this.RainbowTargetName = rainbowTargetName;
            }
        }

        /// <summary>
        /// Explosion elements of the basic bombs this action set off, together with their effects
        /// at matching indexes, kept until AppendChained copies them out.
        /// </summary>
        private List<ActionElement> _chained = new List<ActionElement>();
        private List<Match3.GemEffect> _chainedType = new List<Match3.GemEffect>();

        private bool HasCarpet(BombData bomb, int row, int col)
        {
            // Reports no carpet when the board model has carpets turned off or the cell is off the
            // board; otherwise only a carpet element that is already covered counts.
            if (!bomb.State.Model.UseCarpet || !bomb.State.IsOnBoard(row, col))
            {
                return false;
            }

            CarpetElement ce = bomb.State.Carpets[row, col];
            return (ce != null && ce.IsCovered);
        }

        private const int INITIAL_POOL_SIZE = 20;
        private const int MAX_ELEMENTS = 1024;

        /// <summary>
        /// Shared by all BombActions and created with INITIAL_POOL_SIZE; Request takes from it and
        /// ReturnToPool puts instances back.
        /// </summary>
        private static SimpleObjectPool<BombAction> _pool = new SimpleObjectPool<BombAction>(INITIAL_POOL_SIZE);
    }
}
