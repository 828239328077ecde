// G18, client update: a server that answers DEPRECATED_API_KEY makes the game show ClientUpdateDialog (the boot stops
// there); the dialog's store button promises the update reward, which UpdateRewardDialog grants at a later start.
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Quavinix;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("engine")]
    public class ClientUpdateTests : IDisposable
    {
        readonly string _persistent = Path.Combine(Path.GetTempPath(), "client-update-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The save is read and edited between the two game runs below.
        /// </summary>
        string SaveFile { get { return Path.Combine(_persistent, "PlayerData.json"); } }

        public void Dispose()
        {
            TestHost.Quit();
            Directory.Delete(_persistent, true);
        }

        [Fact]
        public void DeprecatedApiKeyShowsClientUpdateDialogAndTheRewardIsGrantedLater()
        {
            using (var server = new GameServer(deprecated: true))
            {
                TestHost.StartGame(_persistent, server.Url);
                Assert.True(TestHost.RunUntil(() => TestHost.Showing("ClientUpdateDialog")));
                Assert.True(BaseManager<NetworkManager>.Instance.DeprecatedAPI);
                ClientUpdateDialog dialog = UIDialogManager.GetLoadedDialog<ClientUpdateDialog>();
                // For the deprecated key, the dialog shows the force-update text and the 1000-coin
                // reward.
                Assert.True(dialog.ForceUpdateText.gameObject.activeSelf);
                Assert.Equal("1000 Coins", dialog.CoinText.text);
                // After 120 frames the boot is still held on the dialog and never reaches the
                // intro.
                EngineHost.RunFrames(120);
                Assert.False(TestHost.AtIntro());

                // The store button only records the reward as OnUpdateCoinReward; no coins are
                // added yet.
                dialog.OpenStoreButton.onClick.Invoke();
                Assert.Equal(1000UL, TestHost.Player.OnUpdateCoinReward);
                // The game is quit while the server is still up, and the file read after it must
                // already hold the promised reward.
                TestHost.Quit();
            }
            JObject save = JObject.Parse(File.ReadAllText(SaveFile));
            Assert.Equal(1000, (int)save["OnUpdateCoinReward"]);

            // the updated client, a player past the first-run intro (a task and the second board under way)
            save["CurrentTasks"] = new JArray("1.0");
            save["CurrentActiveBoardGUID"] = "zone01-level02";
            File.WriteAllText(SaveFile, save.ToString());

            // A server without the deprecated key stands for the updated client.
            using (var server = new GameServer())
            {
                TestHost.StartGame(_persistent, server.Url);
                Assert.True(TestHost.RunUntil(TestHost.AtIntro));
                // Coins are read before Play so the claim's gain can be checked as exactly 1000.
                ulong coins = TestHost.Player.TotalAmount(InventoryDataModel.InventoryItemType.Coins);
                TestHost.FindObject<IntroSceneHandler>().PlayButton.onClick.Invoke();

                // The reward dialog appears only after Play, not at the intro.
                Assert.True(TestHost.RunUntil(() => TestHost.Showing("UpdateRewardDialog")));
                UpdateRewardDialog reward = UIDialogManager.GetLoadedDialog<UpdateRewardDialog>();
                Assert.Equal("1000 Coins", reward.CoinText.text);
                reward.ClaimCoinsButton.onClick.Invoke();

                // Claiming closes the dialog at once, with no frames run, adds the coins and sets
                // OnUpdateCoinReward back to 0.
                Assert.False(TestHost.Showing("UpdateRewardDialog"));
                Assert.Equal(coins + 1000, TestHost.Player.TotalAmount(InventoryDataModel.InventoryItemType.Coins));
                Assert.Equal(0UL, TestHost.Player.OnUpdateCoinReward);
            }
        }
    }
}
