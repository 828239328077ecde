// G3: the level entry dialog shows the level's goals and the three powerups; Play spends a life and the chosen
// powerups and loads the board in the Match3 scene (an index with no playable board plays the fallback board);
// with no lives the out-of-lives dialog opens; Close closes.
using System;
using Quavinix;
using Quavinix.MatchThreeGame;
using Xunit;
using static Quavinix.InventoryDataModel;

namespace Game.Tests
{
    /// <summary>
    /// xUnit does not run tests of one collection in parallel, so tests that share engine
    /// singletons do not overlap.
    /// </summary>
    [Collection("engine")]
    public class LevelEntryTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets a fresh game that
        /// Dispose tears down.
        /// </summary>
        readonly Match3Game _game = new Match3Game();

        public void Dispose() { _game.Dispose(); }

        [Fact]
        public void PlaySpendsALifeAndThePowerupAndLoadsTheBoard()
        {
            (PlayerDataManager.Instance as HugoPlayerDataManager).SaveLastLoadedZone("Zone_1");
            // The test expects the Rainbow boost count to be 0 after play, which shows that
            // selecting the powerup spent it.
            Match3Game.Player.IncreaseAmount(InventoryItemType.Rainbow_Boost, 1);
            ulong lives = Match3Game.Player.TotalAmount(InventoryItemType.Lives);

            // Index 0 is expected to show as level number 1.
            UIDialogManager.ShowDialog<LevelEntryDialogView>("LevelEntryDialog", 0, LevelEntryDialogView.Context.Meta, null);
            string screen = _game.Screen();
            Assert.Contains("_goalText: 20", screen);       // Level01: 20 Red, 20 Blue
            Assert.Contains("LevelNumber: 1", screen);

            Match3Game.Click("RainbowPowerup");
            Match3Game.Click("LevelEntryPlayButton");
            _game.RunUntil(() => Match3Player.Instance != null && Match3Player.Instance.State != null
                && Match3Player.Instance.State.Phase.Value == Match3State.PlayPhase.WaitingForStaticMove);

            // Exactly one life is spent by starting the level.
            Assert.Equal(lives - 1, Match3Game.Player.TotalAmount(InventoryItemType.Lives));
            Assert.Equal(0UL, Match3Game.Player.TotalAmount(InventoryItemType.Rainbow_Boost));
            Assert.Equal("zone01-level01", Match3Player.Instance.State.Model.GUID);
            Assert.Contains(Match3Player.Instance.State.PregamePowerups, c => c == Match3.Color.RainbowBomb);
        }

        [Fact]
        public void AnIndexWithNoPlayableBoardPlaysTheFallbackBoard()
        {
            // MetaUIDialog passes -1 when the active board is not a playable board
            UIDialogManager.ShowDialog<LevelEntryDialogView>("LevelEntryDialog", -1, LevelEntryDialogView.Context.Meta, null);
            Match3Game.Click("LevelEntryPlayButton");
            _game.RunUntil(() => Match3Player.Instance != null && Match3Player.Instance.State != null
                && Match3Player.Instance.State.Phase.Value == Match3State.PlayPhase.WaitingForStaticMove);
            // An index of -1 loads the board named Demo_Amber.
            Assert.Equal("Demo_Amber", Match3Player.Instance.State.Model.Name);
        }

        [Fact]
        public void AfterALossTheLevelEntryPlaysTheBoardAgain()
        {
            // One move with 30 Red to collect, so the single drag below ends in a loss.
            _game.Start(Match3Game.Level(1, "Red:30", "RRYGBY", "GBRYGB", "YGBGYG", "BYGBGY"));
            _game.Drag(2, 2, 1, 2);
            _game.RunUntil(() => UIDialogManager.IsDialogShowing("M3LoseDialog"));
            // Lives are read after the loss, so the check below counts only what the replay costs.
            ulong lives = Match3Game.Player.TotalAmount(InventoryItemType.Lives);

            Match3Game.Click("LoseCloseButton");
            _game.RunUntil(() => UIDialogManager.IsDialogShowing("LevelEntryDialog"));
            Match3Game.Click("LevelEntryPlayButton");
            // Waiting for TotalMovesMade 0 makes sure the new board has loaded, not the lost one.
            _game.RunUntil(() => Match3Player.Instance.State != null && Match3Player.Instance.State.TotalMovesMade == 0
                && Match3Player.Instance.State.Phase.Value == Match3State.PlayPhase.WaitingForStaticMove);
            Assert.Equal(1, Match3Player.Instance.State.Board.Hud.Moves.Value);
            Assert.Equal(lives - 1, Match3Game.Player.TotalAmount(InventoryItemType.Lives));
            Assert.Contains("MovesText: 1", _game.Screen());
        }

        [Fact]
        public void WithoutLivesOutOfLivesOpensAndCloseCloses()
        {
            // Removes every life by subtracting the current total.
            Match3Game.Player.DecreaseAmount(InventoryItemType.Lives, Match3Game.Player.TotalAmount(InventoryItemType.Lives));
            UIDialogManager.ShowDialog<LevelEntryDialogView>("LevelEntryDialog", 1, LevelEntryDialogView.Context.Meta, null);
            Match3Game.Click("LevelEntryPlayButton");
            Assert.True(UIDialogManager.IsDialogShowing("OutOfLivesDialog"));
            // No board is started when the player is out of lives.
            Assert.Null(Match3Player.Instance);

            Match3Game.Click("OutOfLivesCloseButton");
            Match3Game.Click("LevelEntryCloseButton");
            // RunUntil lets the two dialogs finish closing before the test ends.
            _game.RunUntil(() => !UIDialogManager.IsDialogShowing("LevelEntryDialog") && !UIDialogManager.IsDialogShowing("OutOfLivesDialog"));
        }
    }
}
