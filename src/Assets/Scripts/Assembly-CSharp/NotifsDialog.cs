/*
 * Shows a notification prompt with close, enable and cancel buttons, wired on each show; each of
 * them closes the dialog by name.
 */
using Quavinix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NotifsDialog : OverlayUIDialog
{

  [Header("UI")]
  public Button _closeButton;
  public Button _enableButton;
  public Button _cancelButton;

  public override void Construct()
  {

  }

  protected override void InternalShowDialog()
  {
    if (_closeButton)
    {
      _closeButton.onClick.AddListener(OnClosePressed);
    }
    if (_enableButton)
    {
      _enableButton.onClick.AddListener(OnEnablePressed);
    }
    if (_cancelButton)
    {
      _cancelButton.onClick.AddListener(OnClosePressed);
    }
  }

  public void OnClosePressed()
  {
    GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
    if (_closeButton)
    {
      _closeButton.onClick.RemoveListener(OnClosePressed);
    }
    UIDialogManager.CloseDialog("NotifsDialog");
  }

  /// <summary>
  /// Enable plays the confirmation sound and closes the dialog, the same as close apart from the
  /// sound.
  /// </summary>
  public void OnEnablePressed()
  {
    GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
    if (_closeButton)
    {
      _closeButton.onClick.RemoveListener(OnClosePressed);
    }
    UIDialogManager.CloseDialog("NotifsDialog");
  }

}
