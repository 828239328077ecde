// G9, the daily bonus: at the session start DailyBonusTimeChecker (on the server's time) caches a reward; the chest
// (as MetaUI's daily bonus button opens it) shows DailyBonusDialog; picking a chest grants the reward (in the player
// data) and closes; the next start on the same day offers none. The rules: the streak goes on a day later, starts
// over when a day was missed, and at its end (the last day of DailyBonusData) starts over only on the next day.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Quavinix;
using UnityEngine;
using Xunit;
using static Quavinix.InventoryDataModel;

namespace Game.Tests
{
    [Collection("engine")]
    public class DailyBonusTests : IDisposable
    {
        readonly BootedGame _game = new BootedGame();

        public void Dispose() { _game.Dispose(); }

        static HugoPlayerModel Player { get { return BootedGame.Player; } }

        /// The saved last reward time moved back by the given hours, and the streak set.
        static Action<JObject> Streak(int checkIns, double hoursAgo)
        {
            return data =>
            {
                data["NumConsecutiveDailyBonusCheckIns"] = checkIns;
                // Hours back from now: 30 is the next day, 72 misses a day, 2 is the same day.
                data["LastDailyBonusRewardTimestamp"] = DateTime.UtcNow.AddHours(-hoursAgo);
                // No reward left pending, so the restart alone decides whether one is offered.
                data["HasPendingDailyBonusToConsume"] = false;
            };
        }

        [Fact]
        public void NewPlayersRewardIsCachedAndAChestGrantsItThenNoneTheSameDay()
        {
            Assert.True(Player.HasPendingDailyBonusToConsume);
            Assert.True(HugoApp.dailyBonusRewardCache.HasRewardToDisply());
            Assert.Equal(0, HugoApp.dailyBonusRewardCache.GetRewardIndex());
            ulong coins = Player.TotalAmount(InventoryItemType.Coins);

            UIDialogManager.ShowDialog("DailyBonusDialog", HugoApp.dailyBonusRewardCache);
            Assert.True(TestHost.Showing("DailyBonusDialog"));
            DailyBonusChestButton[] chests = UIDialogManager.GetLoadedDialog<DailyBonusDialog>().GetComponentsInChildren<DailyBonusChestButton>();
            Assert.Equal(2, chests.Length);                                   // day 1: two chests
            Assert.True(_game.RunUntil(() => chests.All(c => c.button.interactable)));   // shown, hidden, shuffled

            _game.Click("1");
            ulong granted = Player.TotalAmount(InventoryItemType.Coins) - coins;
            // Either chest's amount: which holds which is shuffled.
            Assert.Contains(granted, new[] { 100UL, 200UL });
            Assert.False(Player.HasPendingDailyBonusToConsume);
            // The dialog closes by itself after the pick, within 600 frames.
            Assert.True(_game.RunUntil(() => !TestHost.Showing("DailyBonusDialog"), 600));
            Assert.Equal((coins + granted).ToString(), _game.Saved("InventoryData.Coins._amount"));
            Assert.Equal("False", _game.Saved("HasPendingDailyBonusToConsume"));

            _game.Restart();
            Assert.False(HugoApp.dailyBonusRewardCache.HasRewardToDisply());
            // The first day's reward leaves a streak of 1.
            Assert.Equal(1, Player.NumConsecutiveDailyBonusCheckIns);
        }

        [Fact]
        public void ADayLaterTheStreakGoesOnToTheNextDaysChests()
        {
            _game.Restart(Streak(1, 30));
            Assert.True(HugoApp.dailyBonusRewardCache.HasRewardToDisply());
            // A streak of 1 taken 30 hours ago goes on to day 2, which has three chests.
            Assert.Equal(2, Player.NumConsecutiveDailyBonusCheckIns);

            UIDialogManager.ShowDialog("DailyBonusDialog", HugoApp.dailyBonusRewardCache);
            Assert.Equal(3, UIDialogManager.GetLoadedDialog<DailyBonusDialog>().GetComponentsInChildren<DailyBonusChestButton>().Length);
        }

        [Fact]
        public void AMissedDayStartsTheStreakOver()
        {
            _game.Restart(Streak(1, 24 * 3));
            Assert.True(HugoApp.dailyBonusRewardCache.HasRewardToDisply());
            // After 72 hours the streak is back to 1, not 2.
            Assert.Equal(1, Player.NumConsecutiveDailyBonusCheckIns);
        }

        [Fact]
        public void AtTheLastDayTheStreakStartsOverOnlyOnTheNextDay()
        {
            // With two days in DailyBonusData, two check-ins is the last day.
            _game.Restart(Streak(2, 2));                   // the last day's reward was taken two hours ago
            Assert.False(HugoApp.dailyBonusRewardCache.HasRewardToDisply());
            Assert.Equal(2, Player.NumConsecutiveDailyBonusCheckIns);

            _game.Restart(Streak(2, 30));                  // the next day
            Assert.True(HugoApp.dailyBonusRewardCache.HasRewardToDisply());
            // The next day starts over at 1 instead of going on to 3.
            Assert.Equal(1, Player.NumConsecutiveDailyBonusCheckIns);
        }
    }
}
