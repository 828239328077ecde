/*
 * Turns one MoveResult into the elements for a match, a bomb trigger or a merge. Evaluate copies
 * the result's type and effect and branches: regular and spawning matches destroy or fatigue each
 * target, hit digs and carpets, optionally create a spawned gem and then fatigue neighbours; bombs
 * add a single explosion; merges add a single merge element. Spawn exposes the gem created by a
 * spawn or merge, and RainbowTargetGemName the gem name a rainbow effect uses. Board marks set
 * during a regular match decide which neighbours may still be fatigued.
 */
namespace Quavinix.MatchThreeGame
{
    using Quavinix.MatchThreeGame;
    using UnityEngine;

    /// <summary>Groups together result components that should occur in the same tick.</summary>
    public class MatchAction : ElementalAction
    {
        private const int INITIAL_POOL_SIZE = 8;
        private const int MAX_ELEMENTS = 32;

        /// <summary>
        /// Gem produced by a spawning match or a merge; cleared on ReturnToPool and left null for
        /// other match types.
        /// </summary>
        private GemElement _spawn;

        public MatchAction()
            : base(MAX_ELEMENTS)
        {
        }

        public Match3.MatchType MatchType { get; private set; }

        public Match3.GemEffect GemEffect { get; private set; }

        public GemElement Spawn
        {
            get
            {
                return _spawn;
            }
        }

        public string RainbowTargetGemName { get; private set; }

        private static SimpleObjectPool<MatchAction> _pool
            = new SimpleObjectPool<MatchAction>(INITIAL_POOL_SIZE);

        public static MatchAction Request()
        {
            return _pool.Request();
        }

        public override void ReturnToPool()
        {
            base.ReturnToPool();
            _spawn = null;
            _pool.Return(this);
        }

        public void Evaluate(
            BoardState state,
            MoveResult result)
        {
            MatchType = result.Type;
            GemEffect = result.Effect;

            
            switch (MatchType)
            {
                case Match3.MatchType.Spawn:
                case Match3.MatchType.Removal:
                    {
                        ProcessRegularMatch(state, result);
                        break;
                    }

                case Match3.MatchType.Bomb:
                    {
                        // Only the first target is used: it is the bomb's cell, and its gem's
                        // points go to the explosion.
                        CellElement cell = state.Cells[result.Targets[0].Row, result.Targets[0].Col];
                        GemElement gem = cell.Gem;
                        int points = gem.Data.Points;

                        if (GemEffect == Match3.GemEffect.RainbowBomb)
                        {
                            // set the correct rainbow to pop from the bomb based on result & board state 
                            if (result.RainbowTargetGemName == string.Empty)
                            {
                                // When the result carries no name, the rainbow uses the colour
                                // FindMaxUnblockedColor picks on the board, mapped to its gem
                                // through GemByColor.
                                Match3.Color rainbowColor = state.FindMaxUnblockedColor();
                                RainbowTargetGemName = Match3Data.GemByColor[rainbowColor].Name;
                            }
                            else
                            {
                                RainbowTargetGemName = result.RainbowTargetGemName;
                            }

                            AddElement(
                                ActionElement.CreateExplodeRainbow(
                                    state,
                                    result.Targets[0].Row,
                                    result.Targets[0].Col,
                                    points,
                                    0f,
                                    -1));
                        }
                        else
                        {
                            AddElement(
                                ActionElement.CreateExplodeStandard(
                                    state,
                                    result.Targets[0].Row,
                                    result.Targets[0].Col,
                                    points,
                                    0f,
                                    -1));
                        }

                        // Marking it pending destruction right away makes the adjacent-fatigue
                        // checks in these actions skip this gem.
                        gem.MarkAsPendingDestruction();

                        break;
                    }

                case Match3.MatchType.Merge:
                    {
                        // A merge reads exactly the first two targets.
                        GemElement first = state.Cells[result.Targets[0].Row, result.Targets[0].Col].Gem;
                        GemElement second = state.Cells[result.Targets[1].Row, result.Targets[1].Col].Gem;
                        ActionElement mergeElement = null;

                        if (GemEffect == Match3.GemEffect.RainbowLinear
                            || GemEffect == Match3.GemEffect.RainbowRadial)
                        {
                            // set the correct rainbow to pop from the bomb based on board state 
                            Match3.Color rainbowColor = state.FindMaxUnblockedColor();
                            // Unlike the bomb case, both rainbow merge effects always take the
                            // colour from the board and never from the result.
                            RainbowTargetGemName = Match3Data.GemByColor[rainbowColor].Name;
                            mergeElement = ActionElement.CreateMergeWithRainbow(state, result);
                        }
                        else
                        {
                            mergeElement = ActionElement.CreateMerge(state, result);
                        }

                        AddElement(mergeElement);

                        // Spawn is taken from the merge element's gem.
                        _spawn = mergeElement.Gem;
                        break;
                    }
            }
        }

        private void ProcessRegularMatch(BoardState state, MoveResult result)
        {
            // Marks are swept before this match marks its targets; CheckAdjacentFatigue later
            // treats every marked cell as already handled.
            state.SweepMarks();

            bool spawnCarpet = false;
            // If any target sits on a covered carpet, carpet spreads to every other removed target
            // whose carpet exists but is uncovered; for example, a three-gem match with one
            // covered cell spreads to the other two.
            if (state.Model.UseCarpet)
            {
                for (int i = 0; i < result.TargetCount; i++)
                {
                    CarpetElement carpet =
                        state.Carpets[
                            result.Targets[i].Row,
                            result.Targets[i].Col];

                    if (carpet != null && carpet.IsCovered)
                    {
                        spawnCarpet = true;
                        break;
                    }
                }
            }

            for (int i = 0; i < result.TargetCount; i++)
            {
                int row = result.Targets[i].Row;
                int col = result.Targets[i].Col;
                GemElement gem = state.Cells[row, col].Gem;

                // Each target is marked even when only its blocker is fatigued, so no target is
                // later hit again as another target's neighbour.
                state.Mark(gem.Coord, true);

                ActionElement destroy = null;
                BlockerElement nextBlocker = gem.GetBlockerFatiguableByMatch();

                // A target with a blocker the match can fatigue loses that layer and stays; no
                // points, dig or carpet are produced for it.
                if (nextBlocker != null)
                {
                    destroy =
                        ActionElement.CreateFatigueBlockerViaMatch(
                            state,
                            nextBlocker,
                            row,
                            col);

                    AddElement(destroy);
                }
                else
                {
                    // Points scale with the result's multiplier: a 10-point gem at multiplier 3
                    // scores 30.
                    int points = gem.Data.Points * result.PointMultiplier;

                    destroy =
                        ActionElement.CreateRemoveMatchedGem(
                            state,
                            result,
                            row,
                            col,
                            points,
                            -1);

                    AddElement(destroy);

                    // The dig and carpet elements use the removal's target ruid as their trigger,
                    // tying them to that gem's removal.
                    TryAddDig(
                        state,
                        row,
                        col,
                        0f,
                        destroy.TargetRuid);

                    if (spawnCarpet)
                    {
                        CarpetElement carpet = state.Carpets[row, col];

                        if (carpet != null && !carpet.IsCovered)
                        {
                            AddElement(
                                ActionElement.CreateSpreadCarpet(
                                    state,
                                    row,
                                    col,
                                    0f,
                                    destroy.TargetRuid));
                        }
                    }
                }
            }

            if (result.Type == Match3.MatchType.Spawn)
            {
                // A spawn is made only when the gem at SpawnPoint is pending destruction;
                // otherwise no spawn element is added and Spawn stays null.
                ActionElement spawn = state.Cells[result.SpawnPoint.Row, result.SpawnPoint.Col].Gem.IsPendingDestruction ? ActionElement.CreateMatchSpawn(state, result) : null;
                if (spawn != null)
                {
                    _spawn = spawn.Gem;
                    AddElement(spawn);
                }
                else
                {
                    Debug.LogWarning("Please notify Dana if this error occurs again. (Spawn skipped)");
                }
            }

            for (int i = 0; i < result.TargetCount; i++)
            {
                GemElement target = state.Cells[result.Targets[i].Row, result.Targets[i].Col].Gem;

                // Neighbour fatigue radiates only from targets that are pending destruction, each
                // neighbour triggered by that target's ruid; other targets spread nothing.
                if (target.IsPendingDestruction)
                {
                    CheckAdjacentFatigue(
                        state,
                        target.Row,
                        target.Col + 1,
                        target.Ruid);
                    CheckAdjacentFatigue(
                        state,
                        target.Row,
                        target.Col - 1,
                        target.Ruid);
                    CheckAdjacentFatigue(
                        state,
                        target.Row + 1,
                        target.Col,
                        target.Ruid);
                    CheckAdjacentFatigue(
                        state,
                        target.Row - 1,
                        target.Col,
                        target.Ruid);
                }
            }
        }

        /// <summary>
        /// Differs from the base TryAddFatigueAt: the cell is marked only after a blocker is
        /// fatigued, and a destroyed neighbour gets no dig. An unblocked gem that adjacent fatigue
        /// cannot destroy still falls through to GetBlockerFatiguableByAdjacentMatch.
        /// </summary>
        private void CheckAdjacentFatigue(
            BoardState state,
            int row,
            int col,
            int triggerRuid)
        {
            if (state.IsOnBoard(row, col) == false || state.IsMarked(row, col)) { return; }

            GemElement gem = state.TryGetGemAt(row, col);
            if (gem == null || gem.IsPendingDestruction) { return; }

            BlockerElement nextBlocker = gem.TryGetNextBlocker();
            if (nextBlocker == null && gem.IsDestroyableByAdjacentFatigue())
            {
                AddElement(
                    ActionElement.CreateRemoveGemDestroy(
                        state,
                        row,
                        col,
                        gem.Data.Points,
                        Match3.DestroyVisualEffect.Match,
                        triggerRuid));
                return;
            }

            nextBlocker = gem.GetBlockerFatiguableByAdjacentMatch();
            if (nextBlocker == null) { return; }

            AddElement(
                ActionElement.CreateFatigueBlocker(
                    state,
                    nextBlocker,
                    row,
                    col,
                    0f,
                    triggerRuid));

            // The mark stops a second matched neighbour from fatiguing the same blocker again in
            // this match.
            state.Mark(row, col, true);
        }
    }
}
