// D1: the match-3 demo (HOST_APP=MatchThreeDemo): its root shows the board slots; a slot's button plays that board;
// game over (here: quitting through the match-3 UI's quit confirmation) returns to the splash.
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
            try { IODirectory.Delete(_temp, true); } catch (Exception) { }
        }

        [Fact]
        public void SlotPlaysItsBoardAndGameOverReturnsToTheSplash()
        {
            EngineHost.Reset(IOPath.Combine(Repo(), "Assets"), _temp);
            GameObject root = EngineHost.CreateSceneObjectFromPrefab(IOPath.Combine(Application.dataPath, "MatchThreeDemo.prefab"));
            EngineHost.RunFrames(2);
            MatchThreeDemo demo = root.GetComponent<MatchThreeDemo>();
            Assert.Equal("Demo_Quick", demo.Text8.text);

            Match3Game.Click("Slot8");
            Assert.True(EngineHost.RunUntil(() => Match3Player.Instance != null
                && Match3Player.Instance.State.Phase.Value == Match3State.PlayPhase.WaitingForStaticMove, 600));
            Assert.Equal("Demo_Quick", Match3Player.Instance.State.Model.Name);
            Assert.False(demo.SplashRoot.activeSelf);

            Match3Game.Click("OptionsButton");
            EngineHost.RunFrames(60);
            Match3Game.Click("RestartLevelButton");
            Assert.True(UIDialogManager.IsDialogShowing("QuitConfirmationDialog"));
            Match3Game.Click("ConfirmButton");
            Assert.Null(Match3Player.Instance);
            Assert.True(demo.SplashRoot.activeSelf);
            Assert.True(demo.MainCamera.enabled);
        }

        static string Repo([System.Runtime.CompilerServices.CallerFilePath] string source = "")
        {
            return IOPath.GetFullPath(IOPath.Combine(IOPath.GetDirectoryName(source), "..", ".."));
        }
    }
}
