// G2: a match-3 level played in the game, from CreateBoardTask (the board from its level JSON in the zone bundle)
// through Match3Player, Match3State and Match3View, to the win dialog and to the lose dialog; then the rules seen
// on the board: an invalid swap swaps back, a 4-match makes a bomb.
using System;
using System.Collections.Generic;
using System.Linq;
using Quavinix;
using Quavinix.DecoratorMetaGame;
using Quavinix.MatchThreeGame;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using IOPath = System.IO.Path;
using IODirectory = System.IO.Directory;

namespace Game.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, since they share the engine's static
    /// state.
    /// </summary>
    [Collection("engine")]
    public class Match3GameTests : IDisposable
    {
        readonly Match3Game _game = new Match3Game();

        public void Dispose() { _game.Dispose(); }

        // A swap of the Red at row 2, col 2 with the Yellow above it lines up three Reds on row 1.
        static readonly string[] ThreeReds = { "RRYGBY", "GBRYGB", "YGBGYG", "BYGBGY" };

        [Fact]
        public void LevelFromCreateBoardTaskIsWon()
        {
            // Goal of 3 Reds: the single swap of ThreeReds meets it within the 5 moves.
            _game.Start(Match3Game.Level(5, "Red:3", ThreeReds));
            Match3State state = Match3Player.Instance.State;
            Assert.Contains("MovesText: 5", _game.Screen());

            // Board rows count from the emitter row, so row 1 is the first string "RRYGBY" and row
            // 2 is "GBRYGB".
            _game.Drag(2, 2, 1, 2);
            _game.RunUntil(() => UIDialogManager.IsDialogShowing("M3WinDialog"));
            Assert.Equal(HudState.PlayState.Winner, state.Board.Hud.State);
            string screen = _game.Screen();
            Assert.Contains("PlayerScore: " + state.Board.Hud.Score.Value, screen);
            Assert.Contains("LevelNumber: 1", screen);
            Assert.True(state.Board.Hud.Stars.Value > 0);
        }

        [Fact]
        public void LevelRunsOutOfMovesAndIsLost()
        {
            // One move, 30 Reds: the one swap ends the moves with the goal unmet.
            _game.Start(Match3Game.Level(1, "Red:30", ThreeReds));
            _game.Drag(2, 2, 1, 2);
            _game.RunUntil(() => UIDialogManager.IsDialogShowing("M3LoseDialog"));
            Assert.Equal(HudState.PlayState.OutOfMoves, Match3Player.Instance.State.Board.Hud.State);
            string screen = _game.Screen();
            Assert.Contains("OutOfText: Out of Moves", screen);
            Assert.Contains("AddMovesText: +5", screen);

            // play on: the extra moves bought with coins, and the game goes on
            ulong coins = Match3Game.Player.TotalAmount(InventoryDataModel.InventoryItemType.Coins);
            // Play on costs 900 coins and adds the 5 moves shown as "+5".
            Match3Game.Click("PlayOnButton");
            _game.Settle();
            Assert.Equal(coins - 900, Match3Game.Player.TotalAmount(InventoryDataModel.InventoryItemType.Coins));
            // 0 moves left plus the 5 added.
            Assert.Equal(5, Match3Player.Instance.State.Board.Hud.Moves.Value);
            Assert.Equal(Match3State.PlayPhase.WaitingForStaticMove, Match3Player.Instance.State.Phase.Value);
        }

        [Fact]
        public void InvalidSwapSwapsBack()
        {
            _game.Start(Match3Game.Level(5, "Red:30", ThreeReds));
            Match3State state = Match3Player.Instance.State;
            // Row 4 is "BYGBGY": Blue and Yellow swapped give no three in a row or column, so they
            // swap back and no move is spent.
            _game.Drag(4, 0, 4, 1);
            Assert.Equal("Blue", state.Board.GetGemAt(4, 0).Name);
            Assert.Equal("Yellow", state.Board.GetGemAt(4, 1).Name);
            Assert.Equal(5, state.Board.Hud.Moves.Value);
        }

        [Fact]
        public void MatchedGemUnderIceDamagesTheIce()
        {
            BoardModel level = Match3Game.Level(5, "Red:30", ThreeReds);
            level.Cells[1, 0].Ice = new BlockerInstanceModel { Name = "Ice", HP = 2 };   // the first Red of row 1
            _game.Start(level);
            Match3State state = Match3Player.Instance.State;
            _game.Drag(2, 2, 1, 2);
            GemElement gem = state.Board.GetGemAt(1, 0);
            Assert.Equal("Red", gem.Name);                      // the ice took the hit, the gem stayed
            Assert.True(gem.Ice == null || gem.Ice.HitPoints < 2);  // (a bomb from the cascade may finish the ice)
        }

        [Fact]
        public void FourInARowMakesABomb()
        {
            // the Red at row 2, col 3 moved up completes R R R R on row 1
            _game.Start(Match3Game.Level(5, "Red:30", "RRRGBY", "GBYRGB", "YGBGYG", "BYGBGY"));
            // Row 2 is "GBYRGB": its Red at column 3 swapped with the Green above makes row 1
            // "RRRRBY".
            _game.Drag(2, 3, 1, 3);
            Match3State state = Match3Player.Instance.State;
            // The bomb's column is not fixed, so any column of row 1 passes.
            Assert.Contains(Enumerable.Range(0, state.Board.Columns), c => state.Board.GetGemAt(1, c).Data.IsBomb);
        }

        [Fact]
        public void FourInARowOnAnIcedSpawnPointDoesNotHangTheBoard()
        {
            // the iced Red moved up completes R R R R on row 1; the ice takes the hit, the gem stays: no bomb
            BoardModel level = Match3Game.Level(5, "Red:30", "RRRGBY", "GBYRGB", "YGBGYG", "BYGBGY");
            // The Red that the swap moves up.
            level.Cells[2, 3].Ice = new BlockerInstanceModel { Name = "Ice", HP = 2 };
            _game.Start(level);
            _game.Drag(2, 3, 1, 3);
            // Drag settles before this, so a hung board fails there on timeout; the count is 5
            // less the one swap.
            Assert.Equal(4, Match3Player.Instance.State.Board.Hud.Moves.Value);
        }

        [Fact]
        public void SwapOfTwoAlikeGemsInAStandingMatchDuringACascadeDoesNotHangTheBoard()
        {
            // the Reds of row 3 go; the Yellows of column 0 fall onto the one at row 4: Y Y Y stands until its dynamic check
            _game.Start(Match3Game.Level(5, "Red:30", "YGBOP", "YOGBO", "RRBGP", "YORGB"));
            Match3State state = Match3Player.Instance.State;
            // Without settling, the next swap lands while the cascade is still running.
            _game.Drag(4, 2, 3, 2, false);
            // Waits for the three Yellows to be in place, static and unlocked, before their match
            // is cleared.
            _game.RunUntil(() => Enumerable.Range(2, 3).All(r => state.Board.GetGemAt(r, 0) != null && state.Board.GetGemAt(r, 0).Name == "Yellow"
                && state.Board.GetGemAt(r, 0).IsStatic && !state.Board.Cells[r, 0].IsLocked));
            _game.Drag(3, 0, 4, 0);          // two Yellows of that match swapped: no move of its own, it swaps back
            Assert.Equal(Match3State.PlayPhase.WaitingForStaticMove, state.Phase.Value);
            // Only the first swap spent a move.
            Assert.Equal(4, state.Board.Hud.Moves.Value);
        }
    }

    /// <summary>G2 in the booted game: from the meta zone the level entry's Play loads level 1 in the Match3 scene; it is
    /// played, won, and the win dialog's Next goes back to the meta zone with the level recorded.</summary>
    [Collection("engine")]
    public class Match3GameBootTests : IDisposable
    {
        /// <summary>
        /// A directory per test instance, so runs do not share saved data.
        /// </summary>
        readonly string _persistent = IOPath.Combine(IOPath.GetTempPath(), "m3boot-tests-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // The game is stopped before its data directory is removed; a failed delete does not
            // fail the test.
            TestHost.Quit();
            Match3Player.DestroyPlayer();
            try { IODirectory.Delete(_persistent, true); } catch (Exception) { }
        }

        [Fact]
        public void LevelFromTheMetaIsPlayedWonAndNextGoesBackToTheMeta()
        {
            using (var server = new GameServer())
            {
                TestHost.StartGame(_persistent, server.Url);
                Assert.True(TestHost.RunUntil(TestHost.AtIntro));
                TestHost.Player.CurrentActiveBoardGUID = "zone01-level01";     // past the first run's intro sequence
                TestHost.FindObject<IntroSceneHandler>().PlayButton.onClick.Invoke();
                // The meta zone is ready once its init funnel event is recorded and the
                // interstitial scene has gone.
                Assert.True(TestHost.RunUntil(() => TestHost.Player.FunnelAnalyticsSeen.ContainsKey("00700_meta_init")
                    && !TestHost.SceneLoaded("InterstitialLoadScene")));

                // the meta's Play: the level entry of the current level
                UIDialogManager.ShowDialog<LevelEntryDialogView>("LevelEntryDialog", 0, LevelEntryDialogView.Context.Meta, null);
                Match3Game.Click("LevelEntryPlayButton");
                Assert.True(TestHost.RunUntil(() => Match3Player.Instance != null && Match3Player.Instance.State != null
                    && Match3Player.Instance.State.Phase.Value == Match3State.PlayPhase.WaitingForStaticMove));
                Match3State state = Match3Player.Instance.State;
                Assert.Equal("zone01-level01", state.Model.GUID);
                ulong coins = TestHost.Player.TotalAmount(InventoryDataModel.InventoryItemType.Coins);

                ValidMove hint = state.MoveList.FindHint();
                // With setUp false this object only drives input; it does not reset the engine the
                // host started.
                new Match3Game(false).Drag(hint.First.Row, hint.First.Col, hint.Second.Row, hint.Second.Col);
                Assert.Equal(state.Model.Moves - 1, state.Board.Hud.Moves.Value);

                // Forces the win instead of playing the level out.
                state.DevOnlyForceWin();
                Assert.True(TestHost.RunUntil(() => TestHost.Showing("M3WinDialog")));
                Match3Game.Click("NextButton");
                Assert.True(TestHost.RunUntil(() => Match3Player.Instance == null && DecoratorMetaPlayer.Instance != null));
                Assert.True(TestHost.SceneLoaded("Zone_1"));
                Assert.True(TestHost.Player.CompletedBoards.ContainsKey("zone01-level01"));
                Assert.Equal("zone01-level02", TestHost.Player.CurrentActiveBoardGUID);
                // Winning pays coins.
                Assert.True(TestHost.Player.TotalAmount(InventoryDataModel.InventoryItemType.Coins) > coins);
            }
        }
    }

    /// <summary>The game's managers as the app sets them up, the Match3 scene as the host's table builds it, and a
    /// board created by CreateBoardTask and started as GlobalGameDataManager starts it.</summary>
    public sealed class Match3Game : IDisposable
    {
        readonly string _temp = IOPath.Combine(IOPath.GetTempPath(), "m3game-tests-" + Guid.NewGuid().ToString("N"));

        public Match3Game() : this(true) { }

        /// <summary>With setUp false only the helpers (for a game the host's start has set up).</summary>
        public Match3Game(bool setUp)
        {
            // Skips EngineHost.Reset, which would discard the game the host set up.
            if (!setUp) return;
            string repo = Repo();
            EngineHost.Reset(IOPath.Combine(repo, "Assets"), IOPath.Combine(_temp, "persistent"));
            // the scenes as the host's table builds them: a root from Assets/<Type>.prefab
            SceneManager.SceneBuilders["Match3"] = () => EngineHost.CreateSceneObjectFromPrefab(IOPath.Combine(Application.dataPath, "Match3Player.prefab"));
            SceneManager.SceneBuilders["InterstitialLoadScene"] = () => EngineHost.CreateSceneObjectFromPrefab(IOPath.Combine(Application.dataPath, "InterstitialLoadScreen.prefab"));
            // All managers sit on one App object; they are initialized before any global data
            // loads.
            GameObject app = EngineHost.CreateSceneObject("App", typeof(QuavinixApp), typeof(GlobalGameDataManager),
                typeof(HugoPlayerDataManager), typeof(HugoNetworkManager), typeof(HugoStoreManager), typeof(UIDialogManager));
            PlayerDataManager.Initialize();
            NetworkManager.Initialize();
            StoreManager.Initialize(app.AddComponent<UnityIAPStoreBridge>());
            GlobalGameDataManager.LoadCommonGlobalData();
            GlobalGameDataManager.LoadMetaGlobalData();
            GlobalGameDataManager.LoadMatch3GlobalData();
            UIDialogManager.Initialize();
            // Needs UIDialogManager.Initialize first.
            UIDialogManager.LoadBundlePreLoad(GlobalGameDataManager.MetaGlobalData.DialogModels);
            // The first frame runs the components' start-up before any test acts.
            EngineHost.RunFrame();
        }

        /// <summary>
        /// A letter missing here throws KeyNotFoundException when a level is built.
        /// </summary>
        static readonly Dictionary<char, string> Gems = new Dictionary<char, string>
        {
            { 'R', "Red" }, { 'O', "Orange" }, { 'Y', "Yellow" }, { 'G', "Green" }, { 'B', "Blue" }, { 'P', "Purple" }
        };

        /// <summary>A level as the level JSON gives it: a row of emitters over the rows of gems (four colours, no Red or Blue,
        /// fall in: with fewer the finale cascades on and on), the moves and one goal "Gem:amount"; the first playable board's GUID.</summary>
        public static BoardModel Level(int moves, string goal, params string[] rows)
        {
            // One row more than the strings for the emitters; every string must be as long as the
            // first.
            var model = new BoardModel
            {
                GUID = "zone01-level01", Name = "Level01", Zone = 1, Rows = rows.Length + 1, Columns = rows[0].Length, Moves = moves,
                BronzeScore = 10, SilverScore = 2000, GoldScore = 4000,
                Visuals = new BoardVisualsModel { UseScale = true, Scale = 1f },
                GemWeights = new[] { "Orange", "Yellow", "Green", "Purple" }.Select(WeightedGemModel.Create).ToList(),
                Goals = new List<GoalModel> { new GoalModel { Type = Match3.GoalType.CollectGems, Name = goal.Split(':')[0], Amount = int.Parse(goal.Split(':')[1]) } },
            };
            model.Cells = new CellContentModel[model.Rows, model.Columns];
            for (int c = 0; c < model.Columns; c++)
                model.Cells[0, c] = new CellContentModel { Name = "Emitter" };
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < model.Columns; c++)
                {
                    string gem = Gems[rows[r][c]];
                    model.Cells[r + 1, c] = new CellContentModel { Name = "Container", Gem = new[] { gem, gem, gem } };
                }
            return model;
        }

        /// <summary>The board of a level of the zone bundle, as the level entry and the quick play load it.</summary>
        public void Start(string level)
        {
            Start(null, level);
        }

        public void Start(BoardModel model)
        {
            Start(model, null);
        }

        void Start(BoardModel model, string level)
        {
            // The scene loads first; the board is created only once a Match3Player exists.
            new LoadSceneTask("Load Scene", "Match3", "match3scene", LoadSceneMode.Additive).Start();
            RunUntil(() => UnityEngine.Object.FindObjectOfType<Match3Player>() != null);
            GlobalGameDataManager.SetPendingBoard(model);
            // A level name loads from the "m3bzone01" bundle; otherwise the given model is used.
            var create = level != null ? new CreateBoardTask("Create Board", "m3bzone01", level) : new CreateBoardTask("Create Board", model);
            create.Start();
            RunUntil(() => create.Status == TaskUtil.Status.Finished);
            GlobalGameDataManager.OnBoardLoaded();
            GlobalGameDataManager.OnStartBoard();
            RunUntil(() => Match3Player.Instance.State.Phase.Value == Match3State.PlayPhase.WaitingForStaticMove);
            EngineHost.RunFrames(5);
        }

        static string Repo([System.Runtime.CompilerServices.CallerFilePath] string source = "")
        {
            // CallerFilePath is this file's path at compile time; two levels up from
            // tests/Game.Tests is the repo root.
            return IOPath.GetFullPath(IOPath.Combine(IOPath.GetDirectoryName(source), "..", ".."));
        }

        public void RunUntil(Func<bool> cond, int frames = 3000)
        {
            // Fails with the engine's error log if the condition is not met within the frame
            // limit.
            Assert.True(EngineHost.RunUntil(cond, frames), "timed out; errors: " + string.Join("\n", EngineHost.ErrorLog));
        }

        GameObject GemAt(int row, int col)
        {
            // Both cells of a drag need a gem view.
            return Match3Player.Instance.View.Board.GemLayerView.TryGetGemAt(row, col).gameObject;
        }

        /// <summary>A touch dragged from one gem to the other, as the host's drag does it; then the board settles.</summary>
        public void Drag(int row1, int col1, int row2, int col2, bool settle = true)
        {
            // Pressed at the first gem and held two frames, then moved in four frames at 1/4, 1/2,
            // 3/4 and the whole way, then released on the second gem.
            Vector3 p0 = GemAt(row1, col1).transform.position, p1 = GemAt(row2, col2).transform.position;
            Input.SetMouse(p0, true);
            EngineHost.RunFrames(2);
            for (int i = 1; i <= 4; i++)
            {
                Input.SetMouse(Vector3.Lerp(p0, p1, i / 4f), true);
                EngineHost.RunFrame();
            }
            Input.SetMouse(p1, false);
            if (!settle) return;
            // Frames first so the swap has started; otherwise Settle could see the waiting phase
            // from before it.
            EngineHost.RunFrames(30);
            Settle();
        }

        /// <summary>Frames until the board waits for the next move (or the game ends).</summary>
        public void Settle()
        {
            // A move that ends the game never returns to waiting, so the end of game also stops
            // the wait.
            RunUntil(() => Match3Player.Instance.State.Phase.Value == Match3State.PlayPhase.WaitingForStaticMove
                || Match3Player.Instance.State.IsEndOfGameInProcess);
            EngineHost.RunFrames(5);
        }

        public static HugoPlayerModel Player { get { return (PlayerDataManager.Instance as HugoPlayerDataManager).GetPlayerModel(); } }

        /// <summary>Presses the Button on the active object of that name, as the host's click does.</summary>
        public static void Click(string name)
        {
            // Only active objects count; First throws if none has the name.
            GameObject go = UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).First(g => g.name == name && g.activeInHierarchy);
            go.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            EngineHost.RunFrame();
        }

        public string Screen()
        {
            // One "name: text" line per active text, which the tests match with Contains.
            return string.Join("\n", UnityEngine.Object.FindObjectsOfType<TMPro.TMP_Text>().Where(t => t.gameObject.activeInHierarchy)
                .Select(t => t.gameObject.name + ": " + t.text));
        }

        public void Dispose()
        {
            // the player's static state (its effect pools, the game-over subscriptions) outlives the engine's reset
            Match3Player.GameOverEvent -= GlobalGameDataManager.Instance.RecordMatch3Results;
            Match3Player.ExitEvent -= GlobalGameDataManager.Instance.OnMatch3Complete;
            Match3Player.DestroyPlayer();
            try { IODirectory.Delete(_temp, true); } catch (Exception) { }
        }
    }
}
