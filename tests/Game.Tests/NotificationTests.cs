// G16, local push notifications: the startup notifications are scheduled at boot through the bridge the factory
// returns (its stand-in prints them); turning notifications off in settings cancels them, and they stay off.
using System;
using System.IO;
using Quavinix;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, and this one redirects Console and
    /// boots the shared TestHost, so it must not overlap the other engine tests.
    /// </summary>
    [Collection("engine")]
    public class NotificationTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each run gets its own folder name; the
        /// test creates the folder, and Dispose deletes it together with the save the game writes.
        /// </summary>
        readonly string _persistent = Path.Combine(Path.GetTempPath(), "notification-tests-" + Guid.NewGuid().ToString("N"));
        readonly TextWriter _console = Console.Out;
        readonly StringWriter _output = new StringWriter();

        public void Dispose()
        {
            // The console goes back first, because a failed assertion inside Boot or the test
            // leaves the writer redirected until here.
            Console.SetOut(_console);
            TestHost.Quit();
            Directory.Delete(_persistent, true);
        }

        string Boot()
        {
            // Cleared so the returned text holds only this boot's output, and the second boot's
            // checks can't pass on lines printed by the first.
            _output.GetStringBuilder().Clear();
            Console.SetOut(_output);
            TestHost.StartGame(_persistent, "http://127.0.0.1:" + TestHost.FreePort());
            Assert.True(TestHost.RunUntil(TestHost.AtIntro));
            Console.SetOut(_console);
            return _output.ToString();
        }

        [Fact]
        public void StartupNotificationsAreScheduledAndSettingsTurnThemOff()
        {
            Directory.CreateDirectory(_persistent);
            File.WriteAllText(Path.Combine(_persistent, "PlayerData.json"), "{ \"PlayerID\": \"5\", \"quavinixAccessToken\": \"t\" }");

            string boot = Boot();
            Assert.IsType<AndroidPushNotificationBridge>(QuavinixApp.Instance.localPushNotificationProvider);
            Assert.Contains("[NotificationManager] CancelAll", boot);
            // Each notification to schedule must appear as "Title - Message" in the boot output;
            // an empty list would pass without any check.
            foreach (LocalPushNotificationModel n in GlobalGameDataManager.GlobalCommonData.PushNotificationsToSchedule)
                Assert.Contains(n.Title + " - " + n.Message, boot);

            // the settings dialog's notification button, as its InitEvent/onClick wire it
            SettingsDialog settings = new GameObject("SettingsDialog").AddComponent<SettingsDialog>();
            GameObject button = new GameObject("NotificationsButton");
            button.AddComponent<SettingsButton>();
            Console.SetOut(_output);
            // Clearing after the redirect leaves only what the button press prints.
            _output.GetStringBuilder().Clear();
            settings.OnNotifButtonPressed(button);
            Console.SetOut(_console);
            Assert.False(TestHost.Player.NotifsEnabled);
            Assert.Contains("[NotificationManager] CancelAll", _output.ToString());
            // Writes the player data before quitting, so the next boot reads NotifsEnabled as
            // false.
            BaseManager<PlayerDataManager>.Instance.SaveData(false);
            TestHost.Quit();

            string again = Boot();
            Assert.False(TestHost.Player.NotifsEnabled);
            Assert.Contains("[NotificationManager] CancelAll", again);
            // Without a SendWithAppIcon line, nothing was scheduled on the second boot.
            Assert.DoesNotContain("SendWithAppIcon", again);
        }
    }
}
