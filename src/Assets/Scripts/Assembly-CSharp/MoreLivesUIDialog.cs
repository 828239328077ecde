/*
 * Shows the lives popup. Construct wires its four buttons, and each show picks the full-lives or
 * lives-needed layout by comparing the player's current lives against
 * HugoPlayerModel.NUM_MAX_LIVES. Update rewrites a countdown line every frame, counting down a
 * five-minute window held in _endTime that restarts when it runs out.
 */
using Quavinix;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MoreLivesUIDialog : OverlayUIDialog
{

  [Header("UI")]
  public Button _closeButton;
  public Button _purchaseButton;
  public Button _sendLivesButton;
  public Button _askForLivesButton;
  public TextMeshProUGUI _header;
  public TextMeshProUGUI _subtext1;
  public TextMeshProUGUI _subtext2;
  public TextMeshProUGUI _coinAmount;
  public GameObject _fullLivesObject;
  public GameObject _livesNeededObject;


  private DateTime _endTime;
  private double _interval = 5.0;
  public override void Construct()
  {
    if (_closeButton)
    {
      _closeButton.onClick.AddListener(OnClosePressed);
    }
    if (_purchaseButton)
    {
      _purchaseButton.onClick.AddListener(OnPurchasePressed);
    }
    if (_sendLivesButton)
    {
      _sendLivesButton.onClick.AddListener(OnSendLivesPressed);
    }
    if (_askForLivesButton)
    {
      _askForLivesButton.onClick.AddListener(OnAskForLivesPressed);
    }
    UpdateLivesTimer();

  }

  protected override void InternalShowDialog()
  {
    _endTime = DateTime.Now.AddMinutes(_interval);
    // The ulong total is cast to int for the comparison, and exactly one of the two layout objects
    // is active afterward.
    int lives = (int) (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel().TotalAmount(InventoryDataModel.InventoryItemType.Lives);
    int maxLives = HugoPlayerModel.NUM_MAX_LIVES;
    _livesNeededObject.SetActive(lives < maxLives);
    _fullLivesObject.SetActive(lives >= maxLives);
    if (lives < maxLives)
    {
      _header.SetText("Get More Lives!");
    }
    else
    {
      // With full lives only the header and second subtext change; the first subtext keeps showing
      // the countdown.
      _header.SetText("Lives Refilled");
      _subtext2.SetText("You have a full set of lives.  It's time to play!");
    }
  }

  public void Update()
  {
    // TotalSeconds covers the whole remaining span, so the window restarts only once it has fully
    // elapsed.
    if (_endTime.Subtract(DateTime.Now).TotalSeconds <= 0)
    {
      _endTime = DateTime.Now.AddMinutes(_interval);
    }
    UpdateLivesTimer();
  }

  public void UpdateLivesTimer()
  {
    if (_subtext1)
    {
      TimeSpan diff = _endTime.Subtract(DateTime.Now);

      // The seconds value is written unpadded, so 4 minutes 5 seconds gives 4:5.
      string data = string.Format("Time to next life:D {0}", string.Format("{0}:{1}", diff.Minutes, diff.Seconds));
      _subtext1.SetText(data);
    }
  }

  public void OnClosePressed()
  {
    GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
    Debug.Log("OnClosePressed");
    UIDialogManager.CloseDialog("MoreLivesDialog");
  }

  /// <summary>
  /// Only plays the confirmation sound; no purchase is started here.
  /// </summary>
  public void OnPurchasePressed()
  {
    GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
  }

  public void OnSendLivesPressed()
  {
    GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
    Debug.Log("OnSendLivesPressed");
  }

  public void OnAskForLivesPressed()
  {
    GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
    Debug.Log("OnAskForLivesPressed");
  }

}
