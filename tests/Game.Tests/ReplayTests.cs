// G12: the replay dialog lists the playable levels with the stars earned, the current one playable and the later
// ones locked; a playable row opens the level entry of its level.
using System;
using System.Linq;
using Quavinix;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Shares the engine collection, so it never runs in parallel with the other engine tests.
    /// </summary>
    [Collection("engine")]
    public class ReplayTests : IDisposable
    {
        readonly Match3Game _game = new Match3Game();

        public void Dispose() { _game.Dispose(); }

        static ReplayLevelChunk[] Rows()
        {
            // The rows sort by level number text as strings, which follows numeric order only
            // while each number has one digit: "10" would sort before "2".
            return UnityEngine.Object.FindObjectsOfType<ReplayLevelChunk>().OrderBy(r => r.LevelNumber.text).ToArray();
        }

        [Fact]
        public void RowsShowStarsOrLockedAndOpenTheLevelEntry()
        {
            // With the first board active and none completed, row 2 is locked, and clicking it
            // must open nothing.
            Match3Game.Player.CurrentActiveBoardGUID = "zone01-level01";
            UIDialogManager.ShowDialog("ReplayDialog");
            EngineHost.RunFrames(2);
            ReplayLevelChunk[] rows = Rows();
            Assert.Equal(new[] { "1", "2", "3", "4" }, rows.Select(r => r.LevelNumber.text));
            Assert.True(rows[1].StateAnimator.GetCurrentAnimatorStateInfo(0).IsName("Locked"));
            rows[1].GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.False(UIDialogManager.IsDialogShowing("LevelEntryDialog"));
            // The dialog is closed before the player changes and the dialog is shown again.
            Match3Game.Click("ReplayCloseButton");

            // Two stars for the first board: row 1 must then show exactly two active star objects
            // and the Completed state.
            Match3Game.Player.CompleteBoard("zone01-level01", 2, 3500);
            Match3Game.Player.CurrentActiveBoardGUID = "zone01-level02";
            UIDialogManager.ShowDialog("ReplayDialog");
            // The rows are read only after two frames have run on the shown dialog.
            EngineHost.RunFrames(2);
            rows = Rows();
            Assert.Equal(2, rows[0].Stars.Count(s => s.activeSelf));
            Assert.True(rows[0].StateAnimator.GetCurrentAnimatorStateInfo(0).IsName("Completed"));
            Assert.True(rows[1].StateAnimator.GetCurrentAnimatorStateInfo(0).IsName("Active"));

            rows[0].GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.True(UIDialogManager.IsDialogShowing("LevelEntryDialog"));
            Assert.Contains("LevelNumber: 1", _game.Screen());
        }
    }
}
