/*
 * Overlay dialog with optional close and confirm buttons, whose listeners are attached each time
 * it is shown. Either press plays its own sound, drops its own listener and closes the dialog, so
 * the two buttons differ only in the sound they play.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class GenericDialog : OverlayUIDialog
{
    public Button _closeButton;
    public Button _confirmButton;

    public Image _image;
    public TextMeshProUGUI _title;
    public TextMeshProUGUI _subTitle;
    public TextMeshProUGUI _text;

    public override void Construct()
    {
    }
    protected override void InternalShowDialog()
    {
        if(_closeButton)
        {
            _closeButton.onClick.AddListener(OnClosePressed);
        }
        if (_confirmButton)
        {
            _confirmButton.onClick.AddListener(OnConfirmPressed);
        }
    }

    public void OnClosePressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
        if (_closeButton)
        {
            // Balances the AddListener in InternalShowDialog; without it, each reshow would add
            // one more call to this handler.
            _closeButton.onClick.RemoveListener(OnClosePressed);
        }
        UIDialogManager.CloseDialog(DialogKey);
    }

    public void OnConfirmPressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
        if (_confirmButton)
        {
            _confirmButton.onClick.RemoveListener(OnConfirmPressed);
        }
        UIDialogManager.CloseDialog(DialogKey);
    }
}
