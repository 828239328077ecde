// G10, lives: they refill over time as HugoPlayerDataManager computes it (one every 30 minutes after the refresh
// time, up to 5; shown by OutOfLivesDialog's timer, as by MetaUI's); OutOfLivesDialog buys lives with coins: enough
// coins, lives up and coins down; too few, the coin store opens.
using System;
using Quavinix;
using Xunit;
using static Quavinix.InventoryDataModel;

namespace Game.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, since they share the engine's static
    /// state.
    /// </summary>
    [Collection("engine")]
    public class LivesTests : IDisposable
    {
        readonly BootedGame _game = new BootedGame();

        public LivesTests()
        {
            // the meta zone's dialogs (OutOfLivesDialog), as DecoratorMetaPlayer registers them on entering the zone
            UIDialogManager.LoadBundlePreLoad(GlobalGameDataManager.MetaGlobalData.DialogModels);
            // the player plays five boards: no lives left, the first one due in 30 minutes
            (PlayerDataManager.Instance as HugoPlayerDataManager).SubtractLives(5);
        }

        public void Dispose() { _game.Dispose(); }

        static HugoPlayerModel Player { get { return BootedGame.Player; } }
        static ulong Lives { get { return Player.TotalAmount(InventoryItemType.Lives); } }

        /// <summary>
        /// One frame so the dialog is built before it is checked; every test reads lives only after
        /// this.
        /// </summary>
        void OutOfLives()
        {
            UIDialogManager.ShowDialog("OutOfLivesDialog");
            _game.Frames(1);
            Assert.True(TestHost.Showing("OutOfLivesDialog"));
        }

        [Fact]
        public void NoLifeBeforeTheRefreshTime()
        {
            Assert.Equal(0UL, Lives);
            // The constructor's SubtractLives(5) set the refresh 30 minutes ahead; 29.9 allows for
            // the time since.
            Assert.InRange((Player.LivesRefreshTimestamp - DateTime.UtcNow).TotalMinutes, 29.9, 30);
            OutOfLives();
            Assert.Equal(0UL, Lives);
            // The timer may have ticked a few seconds, so anything from 29:50 to 30:00 passes.
            Assert.Matches("NextLifeTimerText: TIME TO NEXT LIFE: (29:5[0-9]|30:00)", _game.Screen());
        }

        [Fact]
        public void ALifeAtTheRefreshTimeAndOneEveryHalfHourAfter()
        {
            Player.LivesRefreshTimestamp = DateTime.UtcNow.AddMinutes(-45);   // due 45 minutes ago: two lives since
            OutOfLives();
            Assert.Equal(2UL, Lives);
            // Lives fell due 45 and 15 minutes ago (2 lives); the next is due 30 minutes after the
            // last, so in 15.
            Assert.Matches("NextLifeTimerText: TIME TO NEXT LIFE: (14:5[0-9]|15:00)", _game.Screen());
            Assert.InRange((Player.LivesRefreshTimestamp - DateTime.UtcNow).TotalMinutes, 14.9, 15);

            // One second past due: the next frame adds the third life without reopening the
            // dialog.
            Player.LivesRefreshTimestamp = DateTime.UtcNow.AddSeconds(-1);
            _game.Frames(1);
            Assert.Equal(3UL, Lives);
            // The saved inventory must hold the new amount too, not only the model in memory.
            Assert.Equal("3", _game.Saved("InventoryData.Lives._amount"));
        }

        [Fact]
        public void LivesRefillToFiveAtMost()
        {
            // Ten hours would give 20 lives; the cap holds it at 5.
            Player.LivesRefreshTimestamp = DateTime.UtcNow.AddHours(-10);
            OutOfLives();
            Assert.Equal(5UL, Lives);
        }

        [Fact]
        public void BuyingLivesWithCoinsFillsThemAndSpendsTheCoins()
        {
            ulong coins = Player.TotalAmount(InventoryItemType.Coins);
            OutOfLives();

            _game.Click("BuyLivesButton");
            Assert.Equal(5UL, Lives);
            // A refill from 0 to 5 costs 900 coins.
            Assert.Equal(coins - 900, Player.TotalAmount(InventoryItemType.Coins));
            Assert.True(_game.RunUntil(() => !TestHost.Showing("OutOfLivesDialog"), 120));
            Assert.Equal("5", _game.Saved("InventoryData.Lives._amount"));
            Assert.Equal((coins - 900).ToString(), _game.Saved("InventoryData.Coins._amount"));
        }

        [Fact]
        public void WithTooFewCoinsTheCoinStoreOpens()
        {
            // Leaves exactly 500 coins; this needs the player to start with at least 500.
            Player.DecreaseAmount(InventoryItemType.Coins, Player.TotalAmount(InventoryItemType.Coins) - 500);
            OutOfLives();

            _game.Click("BuyLivesButton");
            // 500 is below the 900 price, so nothing is bought or spent.
            Assert.Equal(0UL, Lives);
            Assert.Equal(500UL, Player.TotalAmount(InventoryItemType.Coins));
            Assert.True(TestHost.Showing("CombinedStoreDialog"));
            Assert.Contains("Title: COINS", _game.Screen());
        }
    }
}
