// G1, the game's boot (HugoApp as the host starts it): the managers, the loading screen's tasks, a session with the
// server stand-in, the intro waiting for Play, Play into the meta zone; and the branches it rests on (offline, an
// expired token).
using System;
using System.IO;
using System.Linq;
using Quavinix;
using Quavinix.DecoratorMetaGame;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Tests in the "engine" xUnit collection run one at a time, not in parallel, which matters
    /// because they share static game state such as QuavinixApp.Status and NetworkManager.Session.
    /// </summary>
    [Collection("engine")]
    public class BootTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own empty save folder,
        /// and Dispose deletes it with everything written into it.
        /// </summary>
        readonly string _persistent = Path.Combine(Path.GetTempPath(), "boot-tests-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            TestHost.Quit();
            Directory.Delete(_persistent, true);
        }

        [Fact]
        public void NewPlayerGetsUserAndSessionThenPlayEntersZone1()
        {
            using (var server = new GameServer())
            {
                TestHost.StartGame(_persistent, server.Url);

                // The intro is reached while QuavinixApp is still Loading, with Zone_1 already
                // loaded behind it.
                Assert.True(TestHost.RunUntil(TestHost.AtIntro));
                Assert.True(TestHost.SceneLoaded("Zone_1"));
                // The session request is waited for rather than asserted at once.
                Assert.True(TestHost.WaitFor(() => server.Count("POST /v1/session") == 1));
                // With no save on disk, a fresh GameServer creates exactly one user, and that
                // first user's ID is "1".
                Assert.Equal(1, server.Count("POST /v1/users"));
                Assert.Equal(NetworkManager.SessionType.Online, NetworkManager.Session);
                Assert.Equal("1", TestHost.Player.PlayerID);
                Assert.Equal(QuavinixApp.AppStatus.Loading, QuavinixApp.Status);

                // Invoking onClick directly stands in for tapping Play.
                TestHost.FindObject<IntroSceneHandler>().PlayButton.onClick.Invoke();

                // The funnel event "00700_meta_init" marks the meta game as started; only after it
                // is the app Running in Zone_1.
                Assert.True(TestHost.RunUntil(() => TestHost.Player.FunnelAnalyticsSeen.ContainsKey("00700_meta_init")));
                Assert.Equal(QuavinixApp.AppStatus.Running, QuavinixApp.Status);
                Assert.Equal("Zone_1", DecoratorMetaPlayer.Instance.Scene.Key);
                Assert.True(TestHost.SceneLoaded("Zone_1"));
            }
        }

        [Fact]
        public void OfflineNewPlayerWaitsOnNoInternetDialogAndRetries()
        {
            // No server listens on this port, so every request fails as if offline; the port is
            // kept so that the server started on it later receives the retry.
            int port = TestHost.FreePort();
            TestHost.StartGame(_persistent, "http://127.0.0.1:" + port);

            Assert.True(TestHost.RunUntil(() => TestHost.Showing("NoInternetDialog")));
            // Sixty more frames show that the boot stays on the dialog: there is no intro, and
            // PlayerID is empty because no user was created.
            EngineHost.RunFrames(60);
            Assert.False(TestHost.AtIntro());
            Assert.Equal(string.Empty, TestHost.Player.PlayerID);

            using (var server = new GameServer(port))
            {
                // Closing the dialog retries the boot, now against the server on the same port.
                UIDialogManager.GetLoadedDialog<NoInternetDialog>()._closeButton.onClick.Invoke();

                Assert.True(TestHost.RunUntil(TestHost.AtIntro));
                Assert.True(TestHost.WaitFor(() => server.Count("POST /v1/users") == 1));
                Assert.Equal(NetworkManager.SessionType.Online, NetworkManager.Session);
            }
        }

        [Fact]
        public void OfflineReturningPlayerStartsAnOfflineSession()
        {
            Directory.CreateDirectory(_persistent);
            // A save with an ID and an access token makes a returning player, who, unlike a new
            // one, reaches the intro with no server at all.
            File.WriteAllText(Path.Combine(_persistent, "PlayerData.json"),
                "{ \"PlayerID\": \"7\", \"quavinixAccessToken\": \"token-of-user-7\", \"ClientSaveDataVersion\": \"1.0.0\" }");

            TestHost.StartGame(_persistent, "http://127.0.0.1:" + TestHost.FreePort());

            Assert.True(TestHost.RunUntil(TestHost.AtIntro));
            Assert.Equal(NetworkManager.SessionType.Offline, NetworkManager.Session);
            Assert.False(TestHost.Showing("NoInternetDialog"));
            Assert.Equal("7", TestHost.Player.PlayerID);
        }

        [Fact]
        public void ExpiredSessionTokenIsAnsweredWithANewSession()
        {
            using (var server = new GameServer())
            {
                TestHost.StartGame(_persistent, server.Url);
                Assert.True(TestHost.RunUntil(TestHost.AtIntro));
                Assert.True(TestHost.WaitFor(() => server.Count("POST /v1/session") == 1));

                BaseManager<NetworkManager>.Instance.SetSessionToken("a-token-the-server-no-longer-knows");
                FunnelAnalyticsManager.FireFunnelEvent("test_expired_token");

                Assert.True(TestHost.WaitFor(() => server.Count("POST /v1/session") == 2));
                Assert.Contains(server.Log, l => l.Contains("POST /v1/events") && l.Contains("EXPIRED_TOKEN"));
                // Only log lines after the last EXPIRED_TOKEN answer count, which proves the event
                // fired next was accepted under the new session.
                int expired = Array.FindLastIndex(server.Log, l => l.Contains("EXPIRED_TOKEN"));
                FunnelAnalyticsManager.FireFunnelEvent("test_after_new_session");
                Assert.True(TestHost.WaitFor(() => server.Log.Skip(expired + 1).Any(l => l.Contains("POST /v1/events") && l.Contains("event(s)"))));
            }
        }
    }
}
