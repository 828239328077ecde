/*
 * Shows a coin payout passed in on construction. Pressing either the claim button or the close
 * button clears the player's pending update reward, credits the coins and closes the dialog.
 * Button listeners are added on show and removed on close, so reopening the dialog does not stack
 * handlers.
 */
using System;
using Quavinix;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using TMPro;

public class UpdateRewardDialog : OverlayUIDialog
{
    public Button ClaimCoinsButton;
    public Button CloseButton;
    public TextMeshProUGUI CoinText;
    private ulong _coinPayout;


    public override void Construct(params object[] data)
    {
        // data[0] must exist and convert to an unsigned 64-bit value; Convert.ToUInt64 throws on
        // negative or non-numeric input.
        _coinPayout = System.Convert.ToUInt64(data[0]);

        CoinText.text = _coinPayout.ToString() + " Coins";

    }

    protected override void InternalShowDialog()
    {
        if (ClaimCoinsButton)
        {
            ClaimCoinsButton.onClick.AddListener(OnButtonPressed);
        }

        if (CloseButton)
        {
            CloseButton.onClick.AddListener(OnButtonPressed);
        }
    }

    protected override void InternalCloseDialog()
    {
        if (ClaimCoinsButton)
        {
            ClaimCoinsButton.onClick.RemoveListener(OnButtonPressed);
        }

        if (CloseButton)
        {
            CloseButton.onClick.RemoveListener(OnButtonPressed);
        }
    }
    private void OnButtonPressed()
    {
        HugoPlayerDataManager inst = PlayerDataManager.Instance as HugoPlayerDataManager;
        HugoPlayerModel model = inst.GetPlayerModel();

        // Because both buttons route here, closing the dialog also pays out the reward.
        model.OnUpdateCoinReward = 0;

        inst.AddCoins(_coinPayout);

        UIDialogManager.CloseDialog(DialogKey);
    }
}
