// G14, save data: PlayerData.json under persistentDataPath and the server's copy (PUT, then brought back with the next
// session); an older save migrated at boot; a server copy that conflicts asks SaveGameConflictDialog.
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Quavinix;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Shares the engine collection, so it never runs in parallel with the other engine tests.
    /// </summary>
    [Collection("engine")]
    public class SaveTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder, so no save file carries over from another test;
        /// Dispose deletes it.
        /// </summary>
        readonly string _persistent = Path.Combine(Path.GetTempPath(), "save-tests-" + Guid.NewGuid().ToString("N"));
        string SaveFile { get { return Path.Combine(_persistent, "PlayerData.json"); } }

        public void Dispose()
        {
            TestHost.Quit();
            Directory.Delete(_persistent, true);
        }

        /// <summary>
        /// Reads the coins of whatever player TestHost holds at the time of the call, so it follows
        /// each new start.
        /// </summary>
        static ulong Coins { get { return TestHost.Player.TotalAmount(InventoryDataModel.InventoryItemType.Coins); } }

        // First start: a new user; 100 coins earned are saved (after the game's 5 s wait) to the device and the server.
        string FirstStartEarning100Coins(GameServer server)
        {
            TestHost.StartGame(_persistent, server.Url);
            Assert.True(TestHost.RunUntil(TestHost.AtIntro));
            ulong before = Coins;
            (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).AddCoins(100);
            // The save file is read below only after the server has logged exactly one store of
            // player data.
            Assert.True(TestHost.WaitFor(() => server.Count("stored player data") == 1));
            Assert.Equal(before + 100, Coins);
            Assert.Equal(before + 100, (ulong)JObject.Parse(File.ReadAllText(SaveFile))["InventoryData"]["Coins"]["_amount"]);
            // The ID is read before Quit, while TestHost.Player still holds this player.
            string id = TestHost.Player.PlayerID;
            TestHost.Quit();
            return id;
        }

        [Fact]
        public void SaveRoundTripKeepsThePlayerOnTheNextStart()
        {
            using (var server = new GameServer())
            {
                string id = FirstStartEarning100Coins(server);
                // The coins as the first start saved them, which the server also received.
                ulong coins = (ulong)JObject.Parse(File.ReadAllText(SaveFile))["InventoryData"]["Coins"]["_amount"];

                TestHost.StartGame(_persistent, server.Url);
                Assert.True(TestHost.RunUntil(TestHost.AtIntro));
                // Two sessions in all, one per start, while only the first start created a user.
                Assert.True(TestHost.WaitFor(() => server.Count("POST /v1/session") == 2));
                Assert.Equal(1, server.Count("POST /v1/users"));
                // FindLast takes the second start's session line, which must show that the stored
                // data came back with it.
                Assert.Contains("playerData=stored", Array.FindLast(server.Log, l => l.Contains("POST /v1/session")));
                Assert.Equal(id, TestHost.Player.PlayerID);
                Assert.Equal(coins, Coins);
                Assert.False(TestHost.Showing("SaveGameConflictDialog"));
            }
        }

        [Fact]
        public void ConflictingServerSaveAsksAndKeepsTheChosenCopy()
        {
            using (var server = new GameServer())
            {
                FirstStartEarning100Coins(server);
                // After the first start the file matches what was put to the server, so its coins
                // stand for the server's copy.
                ulong serverCoins = (ulong)JObject.Parse(File.ReadAllText(SaveFile))["InventoryData"]["Coins"]["_amount"];

                // the device's copy moved on alone (the player had played past the intro)
                JObject save = JObject.Parse(File.ReadAllText(SaveFile));
                // Coins and the intro funnel flag change only on the device, so the two copies
                // differ and the device's copy is further on.
                save["InventoryData"]["Coins"]["_amount"] = 5000;
                save["FunnelAnalyticsSeen"]["00600_intro_click"] = true;
                File.WriteAllText(SaveFile, save.ToString());

                TestHost.StartGame(_persistent, server.Url);
                Assert.True(TestHost.RunUntil(() => TestHost.Showing("SaveGameConflictDialog")));
                // The conflict has to be settled before the intro shows.
                Assert.False(TestHost.AtIntro());
                SaveGameConflictDialog dialog = UIDialogManager.GetLoadedDialog<SaveGameConflictDialog>();
                Assert.Equal("Coins: 5000", dialog.clientDataCoinsText.text);
                Assert.Equal("Coins: " + serverCoins, dialog.serverDataCoinsText.text);

                // Picks the server's copy; both the running player and the rewritten file must
                // then hold the server's coin count.
                dialog.chooseServerDataRightBtn.onClick.Invoke();

                Assert.True(TestHost.RunUntil(TestHost.AtIntro));
                Assert.Equal(serverCoins, Coins);
                Assert.Equal(serverCoins, (ulong)JObject.Parse(File.ReadAllText(SaveFile))["InventoryData"]["Coins"]["_amount"]);
            }
        }

        // the device's save as an older client left it; the server has no copy yet
        void MigrateAtBoot(string version, JObject completedTasks)
        {
            // A new server for each migration, so it holds no copy and the device's save is the
            // only one.
            using (var server = new GameServer())
            {
                TestHost.StartGame(_persistent, server.Url);
                Assert.True(TestHost.RunUntil(TestHost.AtIntro));
                // The first start writes the save file, and quitting lets the test edit it.
                TestHost.Quit();
                JObject save = JObject.Parse(File.ReadAllText(SaveFile));
                save["ClientSaveDataVersion"] = version;
                // Every migration starts from the same current task, 1.1; only the version and the
                // completed tasks vary.
                save["CurrentTasks"] = new JArray("1.1");
                save["CompletedTasks"] = completedTasks;
                File.WriteAllText(SaveFile, save.ToString());

                TestHost.StartGame(_persistent, server.Url);
                Assert.True(TestHost.RunUntil(TestHost.AtIntro));
            }
        }

        [Fact]
        public void OlderSaveIsMigratedAtBoot()
        {
            // Version 0.5 with task 1.0 done twice; the assertions below check what the boot makes
            // of it.
            MigrateAtBoot("0.5", new JObject { ["1.0"] = 2 });

            HugoPlayerModel player = TestHost.Player;
            Assert.Equal(UnityEngine.Application.version, player.ClientSaveDataVersion);
            Assert.True(player.CompletedBoards.ContainsKey("zone01-level01"));        // the first board counts as beaten
            Assert.Equal("zone01-level01", player.CurrentActiveBoardGUID);
            Assert.Equal(2, player.CompletedTasks["1.0"]);                            // 2 crystals paid for both subtasks (cost 1 each)
            Assert.Equal(0UL, player.TotalAmount(InventoryDataModel.InventoryItemType.Crystals));  // none left over
            Assert.Equal("quest_zone1_1", player.CurrentActiveQuestGUID);
        }

        [Fact]
        public void V04SaveCountsEverySubtaskBeforeItsFurthestTask()
        {
            MigrateAtBoot("0.4", new JObject { ["1.1"] = 1 });      // 1.1 done: both subtasks of 1.0 come before it
            // Only 1.1 was given, so the count of 2 for 1.0 comes from the migration.
            Assert.Equal(2, TestHost.Player.CompletedTasks["1.0"]);
            Assert.Equal(1, TestHost.Player.CompletedTasks["1.1"]);
        }
    }
}
