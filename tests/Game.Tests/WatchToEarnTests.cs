// G17, watch to earn: TaskDialog (as MetaUI's tasks button opens it) shows the watch-to-earn chunk while an ad may be
// shown (WatchToEarnData: 3 ads, an hour apart); its Play button shows a rewarded ad through AdsManager and the ads
// stand-in, and grants the ad's coins, and the watched chunk hides; reopened, the dialog holds one chunk, and none
// within the hour; the coins are kept.
using System;
using System.Linq;
using Quavinix;
using UnityEngine;
using Xunit;
using static Quavinix.InventoryDataModel;

namespace Game.Tests
{
    [Collection("engine")]
    public class WatchToEarnTests : IDisposable
    {
        readonly BootedGame _game = new BootedGame();

        public void Dispose() { _game.Dispose(); }

        static bool ChunkShown
        {
            // A view can stay in the scene with its Play button hidden, so only an active button
            // counts as shown.
            get { return UnityEngine.Object.FindObjectsOfType<WatchToEarnView>().Any(v => v.PlayButton.gameObject.activeInHierarchy); }
        }

        // closed and opened again (the chunks of its last showing go as it closes)
        void Reopen()
        {
            UIDialogManager.CloseDialog("TaskDialog");
            _game.RunUntil(() => !TestHost.Showing("TaskDialog"), 120);
            UIDialogManager.ShowDialog("TaskDialog");
            _game.Frames(2);
        }

        [Fact]
        public void TheAdGrantsItsCoinsAndIsNotOfferedAgainWithinTheHour()
        {
            // the meta zone's dialogs (TaskDialog), as DecoratorMetaPlayer registers them on entering the zone
            UIDialogManager.LoadBundlePreLoad(GlobalGameDataManager.MetaGlobalData.DialogModels);
            // past the first run: the zone's first quest is active (as TaskManager sets it)
            BootedGame.Player.CurrentActiveQuestGUID = GlobalGameDataManager.MetaQuestsModel.Quests[0].GUID;
            ulong coins = BootedGame.Player.TotalAmount(InventoryItemType.Coins);

            UIDialogManager.ShowDialog("TaskDialog");
            _game.Frames(2);
            // Shown, closed and shown again; one view proves the first showing's chunk went on
            // close and none was doubled.
            Reopen();
            Assert.True(TestHost.Showing("TaskDialog"));
            Assert.Single(UnityEngine.Object.FindObjectsOfType<WatchToEarnView>());
            Assert.Contains("CoinRewardText: 50", _game.Screen());

            _game.Click("WatchToEarnPlayButton");
            // Read straight after the click, before any frame runs, so the 50 coins must be
            // granted within the click itself.
            Assert.Equal(coins + 50, BootedGame.Player.TotalAmount(InventoryItemType.Coins));
            Assert.Equal(1, BootedGame.Player.AdsWatched);
            _game.Frames(3);
            Assert.DoesNotContain("CoinRewardText", _game.Screen());      // the watched chunk's Outro hides it

            Reopen();
            // Within the hour no chunk is offered, though the 3-ad limit is not reached.
            Assert.False(ChunkShown);

            // Coins and the watch count must survive a restart.
            _game.Restart();
            Assert.Equal(coins + 50, BootedGame.Player.TotalAmount(InventoryItemType.Coins));
            Assert.Equal(1, BootedGame.Player.AdsWatched);
        }
    }
}
