/*
 * Dialog whose play button opens level entry for the player's current active board, and whose
 * close button only dismisses it; each button plays its own sound.
 */
using UnityEngine;

public class CrystalsDialog : OverlayUIDialog
{
    public void OnPlayPressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");

        var playerDataManager = Quavinix.BaseManager<Quavinix.PlayerDataManager>.Instance as Quavinix.HugoPlayerDataManager;
        var playerModel = playerDataManager.GetPlayerModel();
        // Turns the active board's GUID into the index that the level entry dialog takes.
        var boardIndex = GlobalGameDataManager.M3GlobalData.FindBoardIndex(playerModel.CurrentActiveBoardGUID);
        
        UIDialogManager.ShowDialog<LevelEntryDialogView>("LevelEntryDialog", boardIndex, LevelEntryDialogView.Context.Meta, null);
        // This dialog is closed after the level entry dialog has been asked to show.
        UIDialogManager.CloseDialog(DialogKey);
    }
    
    public void OnClosePressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
        UIDialogManager.CloseDialog(DialogKey);
    }
}
