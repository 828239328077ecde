/*
 * Shows an update prompt that either suggests or forces an app update. Construct reads the type,
 * message and coin payout and shows or hides the close button, banner and texts to match that
 * type. The button listeners are added on show and removed on close. Opening the store records the
 * payout on the player model and saves it before the store opens.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

using Quavinix;

public class ClientUpdateDialog : OverlayUIDialog
{
    const string STORE_URL = "https://play.google.com/store/apps/details?id=com.example.match3";

    /// <summary>
    /// Construct casts data[0] to this enum, so the caller must pass one of these values.
    /// </summary>
    public enum DialogType : int
    {
        SuggestUpdate = 0,
        ForceUpdate = 1
    }

    public Button OpenStoreButton;
    public Button CloseButton;
    public Image WarningBanner;
    public TextMeshProUGUI ForceUpdateText;
    public TextMeshProUGUI SuggestUpdateText;
    public TextMeshProUGUI CoinText;

    ulong _coinPayout;

    /// <summary>
    /// Expects data as [DialogType, message string, payout convertible to ulong]. The forced type
    /// hides the close button, so the store button is the only way out.
    /// </summary>
    public override void Construct(params object[] data)
    {
        ClientUpdateDialog.DialogType type = (ClientUpdateDialog.DialogType)data[0];
        string message = data[1] as string;

        _coinPayout = Convert.ToUInt64(data[2]);

        ForceUpdateText.text = message;
        SuggestUpdateText.text = message;
        CoinText.text = _coinPayout.ToString() + " Coins";

        CloseButton.gameObject.SetActive(type == DialogType.SuggestUpdate);
        SuggestUpdateText.gameObject.SetActive(type == DialogType.SuggestUpdate);

        WarningBanner.gameObject.SetActive(type == DialogType.ForceUpdate);
        ForceUpdateText.gameObject.SetActive(type == DialogType.ForceUpdate);
    }

    protected override void InternalShowDialog()
    {
        if (OpenStoreButton)
        {
            OpenStoreButton.onClick.AddListener(OnShowStorePressed);
        }

        if (CloseButton)
        {
            CloseButton.onClick.AddListener(OnClosePressed);
        }
    }

    protected override void InternalCloseDialog()
    {
        if (OpenStoreButton)
        {
            OpenStoreButton.onClick.RemoveListener(OnShowStorePressed);
        }

        if (CloseButton)
        {
            CloseButton.onClick.RemoveListener(OnClosePressed);
        }
    }

    void OnShowStorePressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");

        var playerDataManager = PlayerDataManager.Instance as HugoPlayerDataManager;
        var playerModel = playerDataManager.GetPlayerModel();
        // The reward is stored and saved with a forced save before the store URL opens.
        playerModel.OnUpdateCoinReward = _coinPayout;

        playerDataManager.SaveData(true);

        Application.OpenURL(STORE_URL);
    }

    void OnClosePressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");

        UIDialogManager.CloseDialog(DialogKey);
    }
}
