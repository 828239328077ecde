// G15, analytics: the session start, funnel and level events are buffered and POSTed in batches to the server's
// events route; the AppsFlyer events reach its stand-in.
using System;
using System.IO;
using Newtonsoft.Json;
using Quavinix;
using Quavinix.MatchThreeGame;
using Xunit;

namespace Game.Tests
{
    [Collection("engine")]
    public class AnalyticsTests : IDisposable
    {
        readonly string _persistent = Path.Combine(Path.GetTempPath(), "analytics-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Kept so Dispose can restore the console even when an assertion fails while output is
        /// redirected.
        /// </summary>
        readonly TextWriter _console = Console.Out;
        readonly StringWriter _output = new StringWriter();

        public void Dispose()
        {
            Console.SetOut(_console);
            TestHost.Quit();
            Directory.Delete(_persistent, true);
        }

        [Fact]
        public void BootAndLevelEventsReachTheEventsRouteAndAppsFlyer()
        {
            using (var server = new GameServer())
            {
                TestHost.StartGame(_persistent, server.Url);
                Assert.True(TestHost.RunUntil(TestHost.AtIntro));

                // one batch: the funnel (misc), install and session start events of the first start
                Assert.True(TestHost.WaitFor(() => server.Count("POST /v1/events") > 0));
                // The first start's funnel, install and session events must arrive together in a
                // single events POST.
                Assert.Contains(server.Log, l => l.Contains("POST /v1/events") && l.Contains("misc") && l.Contains("install") && l.Contains("session"));

                BoardModel board = JsonConvert.DeserializeObject<BoardModel>(
                    File.ReadAllText(Path.Combine(TestHost.Repo, "Assets", "StreamingAssets", "m3bzone01", "Level01.json")));
                HugoAnalyticsHelper.LogLevelStart(board, TestHost.Player, null);
                // Exactly one levelStart: the call must log once and not repeat.
                Assert.True(TestHost.WaitFor(() => server.Count("event(s): levelStart") == 1));

                // The level end event is checked through console output, so it is captured only
                // around this call.
                Console.SetOut(_output);
                HugoAppsFlyerManager.LogLevelEnd(1, 3);
                Console.SetOut(_console);
                Assert.Contains("[AppsFlyer] trackRichEvent: af_level_achieved", _output.ToString());
            }
        }
    }
}
