/*
 * Shows the level's goals briefly when the banner opens, then closes itself and reports that it
 * has finished. Construct takes the HUD state as data[0] and fills the goal slots from the board
 * model's goal list. Opening the banner schedules Dismiss after TimeOnScreen seconds. Closing it
 * raises the static FinishedEvent for any subscribers.
 */
using UnityEngine.SceneManagement;
using System;

namespace Quavinix
{
    public class M3IntroBanner : OverlayUIDialog
    {
        public static event Action FinishedEvent;
        public LevelEntryGoalView Goal1;
        public LevelEntryGoalView Goal2;
        public float TimeOnScreen = 0.5f;

        public M3IntroBanner()
        {

        }

        public override void Construct(params object[] data)
        {
            LevelEntryGoalView[] all = new LevelEntryGoalView[]
            {
                Goal1,
                Goal2,
            };
            MatchThreeGame.HudState state = data[0] as MatchThreeGame.HudState;
            MatchThreeGame.BoardModel model = state.Model;
            int index = 0;
            // The index carries over into the next loop: slots with a goal are shown and
            // initialised, and any slots left over are hidden. The board may list at most two
            // goals, since there are only two slots.
            for (; index < model.Goals.Count; index++)
            {
                all[index].gameObject.SetActive(true);
                all[index].Initialize(model.Goals[index]);
            }
            for (; index < all.Length; index++)
            {
                all[index].gameObject.SetActive(false);
            }
        }


        protected override void InternalShowDialog()
        {
            // Closing is delayed by TimeOnScreen seconds; the close then reaches
            // InternalCloseDialog, which raises FinishedEvent.
            Updater.ExecuteDelayed(Dismiss, TimeOnScreen);
        }

        protected override void InternalCloseDialog()
        {
            if (FinishedEvent != null)
                FinishedEvent();
        }

        protected void Dismiss()
        {
            UIDialogManager.CloseDialog("M3IntroBanner");
        }

    }
}
