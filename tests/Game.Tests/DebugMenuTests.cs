// G19, the debug menu (GlobalGameDataManager.Debug, set up at boot): DebugButton opens it on the General tab (the
// zone's tasks, the inventory, the test levels of m3global/TestLevels, shown only on that tab); a test level's toggle
// and PlayLevelButton load that board; SaveButton writes the inventory fields to the player data; the UI Dialogs tab
// (its rows are DebugMenuDialog objects) shows a dialog by its key and hides it again.
using System;
using System.Linq;
using Quavinix;
using Quavinix.MatchThreeGame;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Quavinix.InventoryDataModel;

namespace Game.Tests
{
    [Collection("engine")]
    public class DebugMenuTests : IDisposable
    {
        readonly BootedGame _game = new BootedGame();

        public void Dispose() { _game.Dispose(); }

        static bool MenuOpen { get { return GlobalGameDataManager.Instance.Debug.TabContainer.activeInHierarchy; } }

        [Fact]
        public void GeneralTabListsTheTasksAndATestLevelLoadsItsBoard()
        {
            Assert.False(MenuOpen);
            _game.Click("DebugButton");
            Assert.True(MenuOpen);
            string screen = _game.Screen();
            Assert.Contains("Label: 1.0 - ", screen);
            Assert.Contains("Level02: Level02 - BundleID 'm3bzone01'", screen);
            _game.Click("UIDialogsTabButton");
            Assert.DoesNotContain("Label: 1.0 - ", _game.Screen());      // the General tab's objects show only on their tab
            _game.Click("GeneralTabButton");

            _game.Click("Level02");
            _game.Click("PlayLevelButton");
            Assert.False(MenuOpen);
            Assert.True(_game.RunUntil(() => Match3Player.Instance != null && Match3Player.Instance.State != null
                && Match3Player.Instance.State.Phase.Value == Match3State.PlayPhase.WaitingForStaticMove));
            Assert.Equal(18, Match3Player.Instance.State.Board.Hud.Moves.Value);
            Assert.Contains("MovesText: 18", _game.Screen());
        }

        [Fact]
        public void GeneralTabSavesTheInventoryItShows()
        {
            GeneralDebugTab general = GlobalGameDataManager.Instance.Debug.MenuTabs.OfType<GeneralDebugTab>().Single();
            Assert.False(general.SaveButton.gameObject.activeInHierarchy);    // not before the menu shows the tab
            _game.Click("DebugButton");
            Assert.Equal(BootedGame.Player.TotalAmount(InventoryItemType.Coins).ToString(), general.Coins.text);

            general.Coins.text = "5000";                         // as typed into the field
            general.Lives.text = "2";
            _game.Click("SaveButton");
            Assert.Equal(5000UL, BootedGame.Player.TotalAmount(InventoryItemType.Coins));
            Assert.Equal(2UL, BootedGame.Player.TotalAmount(InventoryItemType.Lives));
            Assert.Equal("5000", _game.Saved("InventoryData.Coins._amount"));
            _game.Click("DebugButton");
            Assert.False(general.SaveButton.gameObject.activeInHierarchy);
        }

        [Fact]
        public void UiDialogsTabShowsADialogByItsKeyAndHidesIt()
        {
            _game.Click("DebugButton");
            _game.Click("UIDialogsTabButton");
            Assert.Contains("Label: SettingsDialog", _game.Screen());

            _game.Click("SettingsDialog");
            Assert.True(TestHost.Showing("SettingsDialog"));
            Assert.False(MenuOpen);

            _game.Click("DebugButton");
            UnityEngine.Object.FindObjectsOfType<DebugMenuDialog>().Single(d => d.name == "SettingsDialog").HideButton.onClick.Invoke();
            _game.Frames(1);
            Assert.False(TestHost.Showing("SettingsDialog"));
        }
    }
}
