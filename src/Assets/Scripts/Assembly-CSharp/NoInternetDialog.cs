/*
 * Shows a no-connection dialog whose only action is closing it. The close listener is added on
 * each show and removed on close, so repeated shows do not stack handlers.
 */
using Quavinix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NoInternetDialog : OverlayUIDialog
{

  [Header("UI")]
  public Button _closeButton;

  public override void Construct()
  {

  }

  protected override void InternalShowDialog()
  {
    if (_closeButton)
    {
      _closeButton.onClick.AddListener(OnClosePressed);
    }
  }

  public void OnClosePressed()
  {
    GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
    if (_closeButton)
    {
      _closeButton.onClick.RemoveListener(OnClosePressed);
    }
    UIDialogManager.CloseDialog("NoInternetDialog");
  }

}
