// G11, the store: StoreManager.Show (as MetaUI's coins and lives buttons call it) opens CombinedStoreDialog with a tab
// per store context and the products of the store data; a coin product asks PurchaseConfirmDialog (a new one for each
// purchase, naming its product) and OK spends the coins and grants the product; a cash product goes through
// UnityIAPStoreBridge to the billing stand-in, which answers unpaid, and PurchaseErrorDialog shows.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Quavinix;
using UnityEngine;
using Xunit;
using static Quavinix.InventoryDataModel;

namespace Game.Tests
{
    /// A player booted to the intro (managers, data, dialogs and session ready), and the host's click and screen.
    sealed class BootedGame : IDisposable
    {
        /// <summary>
        /// A folder of its own per game, so one test's save never reaches another.
        /// </summary>
        public readonly string Persistent = Path.Combine(Path.GetTempPath(), "dialog-tests-" + Guid.NewGuid().ToString("N"));
        public readonly GameServer Server;

        public BootedGame(Action<string> beforeStart = null)
        {
            // The server starts first because StartGame needs its Url.
            Server = new GameServer();
            Directory.CreateDirectory(Persistent);
            // Runs after the folder exists and before the boot, so a test can seed files the boot
            // will read.
            beforeStart?.Invoke(Persistent);
            Start();
        }

        void Start()
        {
            // what a new process holds fresh: no platform store connection yet (UnityIAPStoreBridge keeps it static),
            // no listeners of the session start (the last start's daily bonus checker)
            foreach (FieldInfo f in typeof(UnityIAPStoreBridge).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
                f.SetValue(null, null);
            typeof(SessionEndpointModel).GetField("OnAnyUserSessionStarted", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            TestHost.StartGame(Persistent, Server.Url);
            // A boot that never reaches the intro fails the constructor, and so the test.
            Assert.True(TestHost.RunUntil(TestHost.AtIntro));
            // The session depends on the server process answering, so this waits by the clock
            // (WaitFor) rather than by a frame count.
            Assert.True(TestHost.WaitFor(() => NetworkManager.Session == NetworkManager.SessionType.Online));
        }

        /// The player quits (the save is written) and starts again on the same device and server; edit changes the
        /// saved player data in between.
        public void Restart(Action<Newtonsoft.Json.Linq.JObject> edit = null)
        {
            // Quitting writes the save, which edit then reads.
            TestHost.Quit();
            string file = Path.Combine(Persistent, "PlayerData.json");
            if (edit != null)
            {
                var data = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(file));
                edit(data);
                File.WriteAllText(file, data.ToString());
            }
            Start();
        }

        /// <summary>
        /// LoadFrom with the same path returns the assembly already loaded, so repeated gets do not
        /// load it again.
        /// </summary>
        static Type Host { get { return Assembly.LoadFrom(TestHost.Built("host", "Host")).GetType("Host"); } }

        /// As the host's "click <name>": presses the Button (or Toggle) of the active object of that name.
        public void Click(string name)
        {
            // A missing or inactive name fails here, with a clear assertion, before the host's
            // Click is reached.
            Assert.NotNull(UnityEngine.Object.FindObjectsOfType<Transform>().FirstOrDefault(t => t.name == name && t.gameObject.activeInHierarchy));
            Host.GetMethod("Click").Invoke(null, new object[] { name });
            // One frame runs after every press, so callers may assert at once.
            EngineHost.RunFrame();
        }

        public string Screen() { return (string)Host.GetMethod("Screen").Invoke(null, null); }

        public void Frames(int n) { EngineHost.RunFrames(n); }

        public bool RunUntil(Func<bool> cond, int frames = 3000) { return TestHost.RunUntil(cond, frames); }

        public static HugoPlayerModel Player { get { return TestHost.Player; } }

        /// The player data as saved on the device (after the 5 s the game waits before it saves).
        public string SavedData()
        {
            // 330 frames cover the 5 s wait at 66 frames a second.
            EngineHost.RunFrames(330);
            return File.ReadAllText(Path.Combine(Persistent, "PlayerData.json"));
        }

        /// A value of the saved player data, by its JSON path (e.g. "InventoryData.Coins._amount").
        public string Saved(string path) { return (string)Newtonsoft.Json.Linq.JObject.Parse(SavedData()).SelectToken(path); }

        public void Dispose()
        {
            TestHost.Quit();
            foreach (FieldInfo f in typeof(FunnelAnalyticsManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
                (f.GetValue(null) as System.Collections.IDictionary)?.Clear();   // leave no timed funnel event begun
            Server.Dispose();
            // A folder still held open is left behind rather than failing the test.
            try { Directory.Delete(Persistent, true); } catch (IOException) { }
        }
    }

    [Collection("engine")]
    public class StoreTests : IDisposable
    {
        readonly BootedGame _game = new BootedGame();

        public void Dispose() { _game.Dispose(); }

        [Fact]
        public void StoreShowsTheContextTabsAndProducts()
        {
            HugoStoreManager.Show(HugoStoreManager.Context.Coins, "meta_coins");
            _game.Frames(2);

            Assert.True(TestHost.Showing("CombinedStoreDialog"));
            Assert.Contains("Title: COINS", _game.Screen());
            Assert.Contains("Purchase: 500", _game.Screen());
            Assert.Contains("Cost: $0.99", _game.Screen());

            _game.Click("Hearts");
            Assert.Contains("Title: LIVES", _game.Screen());
            Assert.Contains("Purchase: 5 Lives", _game.Screen());
            Assert.DoesNotContain("Purchase: 500", _game.Screen());

            _game.Click("StoreCloseButton");
            Assert.False(TestHost.Showing("CombinedStoreDialog"));
        }

        [Fact]
        public void CoinProductAsksToConfirmThenSpendsCoinsAndGrantsIt()
        {
            ulong coins = BootedGame.Player.TotalAmount(InventoryItemType.Coins);
            HugoStoreManager.Show(HugoStoreManager.Context.Linears, "pregame_dialog");
            _game.Frames(2);

            // The name is the product's button.
            _game.Click("linear_boost_03(_1x2)");
            Assert.True(TestHost.Showing("PurchaseConfirmDialog"));
            Assert.Contains("Buy 3 Linear Boosts?", _game.Screen());
            Assert.Equal(coins, BootedGame.Player.TotalAmount(InventoryItemType.Coins));

            _game.Click("PurchaseOkButton");
            Assert.False(TestHost.Showing("PurchaseConfirmDialog"));
            // Three linear boosts cost 300 coins.
            Assert.Equal(coins - 300, BootedGame.Player.TotalAmount(InventoryItemType.Coins));
            Assert.Equal(3UL, BootedGame.Player.TotalAmount(InventoryItemType.Linear_Boost));

            _game.Click("Radials");          // a second purchase asks about its own product, and buys it once
            _game.Click("radial_boost_03(_1x2)");
            Assert.Contains("Buy 3 Radial Boosts?", _game.Screen());
            _game.Click("PurchaseOkButton");
            Assert.Equal(3UL, BootedGame.Player.TotalAmount(InventoryItemType.Radial_Boost));
            // Still 3: the second OK bought only the radial boosts, not the earlier product again.
            Assert.Equal(3UL, BootedGame.Player.TotalAmount(InventoryItemType.Linear_Boost));
            // The saved number comes back as the string "3".
            Assert.Equal("3", _game.Saved("InventoryData.Linear_Boost._amount"));
        }

        [Fact]
        public void CashProductIsDeclinedByTheBillingStandInAndTheErrorShows()
        {
            ulong coins = BootedGame.Player.TotalAmount(InventoryItemType.Coins);
            HugoStoreManager.Show(HugoStoreManager.Context.Coins, "meta_coins");
            _game.Frames(2);

            _game.Click("coin_store_000.99(_1x2)");
            Assert.True(TestHost.Showing("PurchaseErrorDialog"));
            Assert.Contains("confirmationLabel: IN-APP PURCHASE FAILED", _game.Screen());
            // The scrim is gone, so the declined answer ends the wait.
            Assert.False(TestHost.Showing("WaitingScrim"));
            Assert.Equal(coins, BootedGame.Player.TotalAmount(InventoryItemType.Coins));

            _game.Click("PurchaseErrorCloseButton");
            Assert.False(TestHost.Showing("PurchaseErrorDialog"));
        }

        [Fact]
        public void CoinProductWithTooFewCoinsShowsTheError()
        {
            // Subtracting the total less 100 leaves exactly 100 coins.
            BootedGame.Player.DecreaseAmount(InventoryItemType.Coins, BootedGame.Player.TotalAmount(InventoryItemType.Coins) - 100);
            HugoStoreManager.Show(HugoStoreManager.Context.Hearts, "meta_hearts");
            _game.Frames(2);

            _game.Click("heart_store_05(_1x2)");
            // With too few coins, no confirmation is asked at all.
            Assert.False(TestHost.Showing("PurchaseConfirmDialog"));
            Assert.True(TestHost.Showing("PurchaseErrorDialog"));
            Assert.Contains("confirmationLabel: NOT ENOUGH COINS FOR PURCHASE", _game.Screen());
            Assert.Equal(100UL, BootedGame.Player.TotalAmount(InventoryItemType.Coins));
        }

        [Fact]
        public void PaidCashProductGrantsItsCoins()
        {
            ulong paid = BootedGame.Player.PaidAmount(InventoryItemType.Coins);
            HugoStoreManager.Show(HugoStoreManager.Context.Coins, "meta_coins");
            _game.Frames(2);

            UnityEngine.Purchasing.UnityPurchasing.TestPurchasesPay = true;     // a paying account: tests only
            try { _game.Click("coin_store_004.99(_1x2)"); }
            finally { UnityEngine.Purchasing.UnityPurchasing.TestPurchasesPay = false; }

            // The 4.99 product grants 3000 coins, counted as paid.
            Assert.Equal(paid + 3000, BootedGame.Player.PaidAmount(InventoryItemType.Coins));
            Assert.True(TestHost.Showing("PurchaseSuccessDialog"));
            Assert.False(TestHost.Showing("PurchaseErrorDialog"));
            Assert.False(TestHost.Showing("WaitingScrim"));
        }

        [Fact]
        public void CrystalsDialogPlayOpensTheLevelEntry()
        {
            // the meta zone's dialogs (LevelEntryDialog), as DecoratorMetaPlayer registers them on entering the zone
            UIDialogManager.LoadBundlePreLoad(GlobalGameDataManager.MetaGlobalData.DialogModels);
            // past the first run: the first board is the active one (as the first-run sequence sets it)
            BootedGame.Player.CurrentActiveBoardGUID = GlobalGameDataManager.M3GlobalData.PlayableBoards[0];
            UIDialogManager.ShowDialog("CrystalsDialog");              // as MetaUI's crystals button opens it
            Assert.True(TestHost.Showing("CrystalsDialog"));

            _game.Click("CrystalsPlayButton");
            Assert.True(TestHost.Showing("LevelEntryDialog"));
            Assert.False(TestHost.Showing("CrystalsDialog"));
        }
    }
}
