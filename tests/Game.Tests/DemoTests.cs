// D1: the match-3 demo (HOST_APP=MatchThreeDemo): its root shows the board slots; a slot's button plays that board;
// game over returns to the splash.
using System;
using System.Linq;
using Quavinix.MatchThreeGame;
using UnityEngine;
using Xunit;
using IOPath = System.IO.Path;
using IODirectory = System.IO.Directory;

namespace Game.Tests
{
    [Collection("engine")]
    public class DemoTests : IDisposable
    {
        readonly string _temp = IOPath.Combine(IOPath.GetTempPath(), "demo-tests-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Match3Player.DestroyPlayer();
            // Deleting is best effort, so a leftover file does not turn a passing test into a
            // failure.
            try { IODirectory.Delete(_temp, true); } catch (Exception) { }
        }

        // game over by quitting through the quit confirmation, by a loss (play on: no player to pay; close) or by a win
        // (replay): each ends back at the splash, and nothing throws in the seconds after (the lose dialog's level entry
        // of a playable board would come 3 s after its close)
        [Theory]
        [InlineData("quit")]
        [InlineData("lost")]
        [InlineData("won")]
        public void SlotPlaysItsBoardAndGameOverReturnsToTheSplash(string end)
        {
            // The repo's Assets folder as the data path and a fresh temp folder as the persistent
            // one.
            EngineHost.Reset(IOPath.Combine(Repo(), "Assets"), _temp);
            GameObject root = EngineHost.CreateSceneObjectFromPrefab(IOPath.Combine(Application.dataPath, "MatchThreeDemo.prefab"));
            // Two frames for the prefab's start to fill the slot texts.
            EngineHost.RunFrames(2);
            MatchThreeDemo demo = root.GetComponent<MatchThreeDemo>();
            Assert.Equal("Demo_Quick", demo.Text8.text);

            // Slot8 is the slot whose text was checked as Demo_Quick.
            Match3Game.Click("Slot8");
            Assert.True(EngineHost.RunUntil(() => Match3Player.Instance != null
                && Match3Player.Instance.State.Phase.Value == Match3State.PlayPhase.WaitingForStaticMove, 600));
            Assert.Equal("Demo_Quick", Match3Player.Instance.State.Model.Name);
            Assert.False(demo.SplashRoot.activeSelf);

            if (end == "quit")
            {
                Match3Game.Click("OptionsButton");
                // Sixty frames for the options panel to open before its restart button is clicked.
                EngineHost.RunFrames(60);
                Match3Game.Click("RestartLevelButton");
                Assert.True(UIDialogManager.IsDialogShowing("QuitConfirmationDialog"));
                Match3Game.Click("ConfirmButton");
            }
            else if (end == "lost")
            {
                Match3Player.Instance.State.DevOnlyForceLose();
                Assert.True(EngineHost.RunUntil(() => UIDialogManager.IsDialogShowing("M3LoseDialog"), 600));
                Match3Game.Click("PlayOnButton");
                Match3Game.Click("LoseCloseButton");
            }
            else
            {
                Match3Player.Instance.State.DevOnlyForceWin();
                Assert.True(EngineHost.RunUntil(() => UIDialogManager.IsDialogShowing("M3WinDialog"), 1200));
                Match3Game.Click("ReplayButton");
            }
            // 300 frames let delayed actions run, so their errors reach ErrorLog before it is
            // checked.
            EngineHost.RunFrames(300);
            Assert.Empty(EngineHost.ErrorLog);
            // No board is left after game over; Dispose also destroys it for runs that fail
            // earlier.
            Assert.Null(Match3Player.Instance);
            Assert.True(demo.SplashRoot.activeSelf);
            Assert.True(demo.MainCamera.enabled);
        }

        /// <summary>
        /// Two folders up from this file's folder, e.g. tests/Game.Tests/DemoTests.cs gives the
        /// repo root.
        /// </summary>
        static string Repo([System.Runtime.CompilerServices.CallerFilePath] string source = "")
        {
            return IOPath.GetFullPath(IOPath.Combine(IOPath.GetDirectoryName(source), "..", ".."));
        }
    }
}
