// The match-3 rules the solver rests on, played on small boards through the solver's own state (MCState: the
// engine's BoardState, Match3Evaluator, ActionList, HudState) with the shipped global rules (M3Global.json).
// New gems come from a gem list, so what falls in is known.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Quavinix;
using Quavinix.MatchThreeGame;
using Quavinix.MatchThreeGame.Monte;
using UnityEngine;
using Xunit;
using IOFile = System.IO.File;
using IOPath = System.IO.Path;
using IODirectory = System.IO.Directory;

namespace Game.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, so these tests and any others in
    /// the "engine" collection take turns with the engine's shared state that EngineHost.Reset and
    /// the static initializers below set up.
    /// </summary>
    [Collection("engine")]
    public class Match3RulesTests : IDisposable
    {
        /// <summary>
        /// Maps the one-letter codes in the board row strings to gem names; a letter other than
        /// these six makes Board throw KeyNotFoundException.
        /// </summary>
        static readonly Dictionary<char, string> Gems = new Dictionary<char, string>
        {
            { 'R', "Red" }, { 'O', "Orange" }, { 'Y', "Yellow" }, { 'G', "Green" }, { 'B', "Blue" }, { 'P', "Purple" }
        };

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own GUID-named folder,
        /// which holds the persistent data and the gem list and is deleted in Dispose.
        /// </summary>
        readonly string _temp = IOPath.Combine(IOPath.GetTempPath(), "rules-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Runs before every test: resets the engine onto the repository's Assets with a fresh
        /// persistent folder, then loads the shipped global rules from StreamingAssets into
        /// Match3Data after the random service is initialized.
        /// </summary>
        public Match3RulesTests()
        {
            string repo = TestHost.Repo;
            EngineHost.Reset(IOPath.Combine(repo, "Assets"), IOPath.Combine(_temp, "persistent"));
            string global = IOFile.ReadAllText(IOPath.Combine(repo, "Assets", "StreamingAssets", "m3global", "M3Global.json"));
            RandomService.Inst.Initialize();
            Match3Data.Initialize(JsonConvert.DeserializeObject<Match3GlobalModel>(global));
        }

        public void Dispose() { IODirectory.Delete(_temp, true); }

        // A board: a row of emitters over the given rows of gems; goals "Red:10"; emitters drop Orange/Yellow/Green/Purple.
        MCState Board(int moves, string[] goals, params string[] rows)
        {
            // Rows is one more than the rows given, because row 0 holds the emitters. Columns
            // comes from the first row string, so every row string should be as long. Each goal
            // "Name:Amount" is split on the colon, e.g. "Red:10" becomes a CollectGems goal for
            // Red of 10.
            var model = new BoardModel
            {
                Rows = rows.Length + 1,
                Columns = rows[0].Length,
                Moves = moves,
                GemWeights = new[] { "Orange", "Yellow", "Green", "Purple" }.Select(WeightedGemModel.Create).ToList(),
                Goals = goals.Select(g => new GoalModel { Type = Match3.GoalType.CollectGems, Name = g.Split(':')[0], Amount = int.Parse(g.Split(':')[1]) }).ToList(),
            };
            // The grid is indexed [row, column] with row 0 at the top.
            model.Cells = new CellContentModel[model.Rows, model.Columns];
            for (int c = 0; c < model.Columns; c++)
                model.Cells[0, c] = new CellContentModel { Name = "Emitter" };
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < model.Columns; c++)
                {
                    string gem = Gems[rows[r][c]];
                    // Each container cell is given its gem name three times.
                    model.Cells[r + 1, c] = new CellContentModel { Name = "Container", Gem = new[] { gem, gem, gem } };
                }
            IODirectory.CreateDirectory(_temp);
            string gemList = IOPath.Combine(_temp, "gems.txt");
            // The eight-name sequence is repeated 10 times, so the list holds 80 gems in a fixed
            // order, and every new gem that falls is known.
            IOFile.WriteAllText(gemList, string.Join(" ", Enumerable.Repeat("Orange Purple Yellow Green Purple Orange Green Yellow", 10)));
            return new MCState(model, Match3.Difficulty.Normal, new GemList(gemList));
        }

        /// <summary>
        /// Fails the test unless the swap between the two cells is among the state's current valid
        /// moves, then plays it and returns the move.
        /// </summary>
        static ValidMove Play(MCState state, int row1, int col1, int row2, int col2)
        {
            ValidMoveList moves = state.FindValidMoves();
            ValidMove move = moves.FindMove(CellCoord.Create(row1, col1), CellCoord.Create(row2, col2));
            Assert.NotNull(move);
            state.PlayMove(move);
            return move;
        }

        static int Goal(MCState state, Match3.Color color)
        {
            // The colour is mapped to its goal slot, and the slot's value is what remains to
            // collect: 10 reds less 3 matched leaves 7.
            return state.Board.Hud.GoalAmounts[state.Board.Hud.ColorToGoalIndex[(int)color]].Value;
        }

        // board rows 1..4 (row 0: emitters); swapping (3,0) with (4,0) lines up three reds on row 3
        static readonly string[] RedsAndBlues = { "YPGO", "GBBY", "PRRB", "RGYR" };

        [Fact]
        public void AMatchIsFoundItsGemsCountTowardTheGoalAndFallenGemsMatchInACascade()
        {
            // The Red goal is 10 and the Blue goal is 5.
            MCState state = Board(10, new[] { "Red:10", "Blue:5" }, RedsAndBlues);

            Play(state, 3, 0, 4, 0);

            // 10 reds less the 3 matched leaves 7.
            Assert.Equal(7, Goal(state, Match3.Color.Red));
            // once the reds go, row 2's blues fall beside the blue at (3,3): the only three blues on the board
            Assert.Equal(2, Goal(state, Match3.Color.Blue));
            Assert.True(state.Board.Hud.Score.Value > 0);
            // One move spent from 10 leaves 9.
            Assert.Equal(9, state.Board.Hud.Moves.Value);
            // After the cascade, every gem cell in rows 1 to 4 has a gem again.
            Assert.True(Enumerable.Range(1, 4).All(r => Enumerable.Range(0, 4).All(c => state.Board.Cells[r, c].Gem != null)));
        }

        [Fact]
        public void FourInARowSpawnsABombThatCanBeDetonated()
        {
            // Swapping the P at (3,2) with the R below it turns row 3 into RRRR, four in a row.
            MCState state = Board(10, new[] { "Red:10" }, "YPGO", "GOYP", "RRPR", "OGRY");

            Play(state, 3, 2, 4, 2);

            // 10 less the four reds leaves 6, and the four reds leave one VertBomb on the board.
            Assert.Equal(6, Goal(state, Match3.Color.Red));
            CellElement bombCell = state.Board.Cells.Cast<CellElement>().Single(c => c.Gem != null && c.Gem.IsBomb);
            Assert.Equal("VertBomb", bombCell.Gem.Name);
            // The bomb can be set off by a DoubleTap move whose first cell is the bomb's own cell.
            Assert.Contains(state.FindValidMoves().Moves, m => m.Style == ValidMove.MatchStyle.DoubleTap && m.First == bombCell.Coord);
        }

        [Fact]
        public void ADeadBoardIsShuffledToABoardWithAValidMove()
        {
            // Reinitializes the random service with explicit arguments before the board is built,
            // so the shuffle draws from it.
            RandomService.Inst.Initialize(null, 1);
            // In this alternating pattern no single swap makes three in a row, and the test
            // expects FindValidMoves to report that as null Moves, not an empty list.
            MCState state = Board(10, new[] { "Red:10" }, "RGBY", "BYRG", "RGBY", "BYRG");
            // Gives a snapshot of every cell's gem name, emitter row included, where cells without
            // a gem join in as empty entries.
            Func<string> gems = () => string.Join(" ", state.Board.Cells.Cast<CellElement>().Select(c => c.Gem?.Name));
            string before = gems();
            Assert.Null(state.FindValidMoves().Moves);

            state.Shuffle();

            // The shuffle must both move gems and leave at least one valid move.
            Assert.NotEqual(before, gems());
            Assert.NotNull(state.FindValidMoves().Moves);
        }
    }
}
