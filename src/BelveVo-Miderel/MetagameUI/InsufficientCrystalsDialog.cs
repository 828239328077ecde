/*
 * Overlay dialog whose play button opens LevelEntryDialog for the player's current active board in
 * Meta context, and whose close button closes this dialog.
 */
using Quavinix;
using UnityEngine;

public class InsufficientCrystalsDialog : OverlayUIDialog
{
    #region Public
    public void OnPlayPressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");

        HugoPlayerDataManager playerManager = BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager;
        // LevelEntryDialogView.Construct reads these arguments as data[0], the board index, and
        // data[1], the context.
        int boardIndex = GlobalGameDataManager.M3GlobalData.FindBoardIndex(playerManager.GetPlayerModel().CurrentActiveBoardGUID);
        UIDialogManager.ShowDialog<LevelEntryDialogView>("LevelEntryDialog", boardIndex, LevelEntryDialogView.Context.Meta, null);
    }

    public void OnClosePressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");

        UIDialogManager.CloseDialog(DialogKey);
    }
    #endregion
}
