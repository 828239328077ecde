/*
 * Shows a fixed message for a failed store purchase, chosen from the StorePurchasedFinalizedResult
 * passed as data[0], and closes on its close button. Any result other than the three handled
 * leaves the label's authored text unchanged.
 */
using Quavinix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using static Quavinix.HugoStoreManager;

public class PurchaseErrorDialog : OverlayUIDialog
{
    public Button closeButton;
	public TextMeshProUGUI confirmationLabel;

	public override void Construct(params object[] data)
	{
        if (data.Length > 0)
        {
			StorePurchasedFinalizedResult error = StorePurchasedFinalizedResult.FAIL_INVALID_PLAYER_OR_PRODUCT;
            // data[0] must be a boxed StorePurchasedFinalizedResult. The unboxing cast throws
            // InvalidCastException for any other type.
            error = (StorePurchasedFinalizedResult) data[0];

			if (error == StorePurchasedFinalizedResult.FAIL_INSUFFICIENT_CURRENCY)
            {
                confirmationLabel.text = "NOT ENOUGH COINS FOR PURCHASE";
            }
            else if (error == StorePurchasedFinalizedResult.FAIL_IAP_STORE_FAILED)
            {
                confirmationLabel.text = "IN-APP PURCHASE FAILED";
            }
            else if (error == StorePurchasedFinalizedResult.FAIL_INVALID_PLAYER_OR_PRODUCT)
            {
                confirmationLabel.text = "THERE WAS AN UNEXPECTED ERROR WITH YOUR PURCHASE";
            }
        }

		if (closeButton)
		{
			closeButton.onClick.AddListener(OnClosePressed);
		}
    }

    public void OnClosePressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");

        // Removes the listener added in Construct before closing, so a later Construct starts
        // without the earlier handler.
        if (closeButton)
        {
            closeButton.onClick.RemoveListener(OnClosePressed);
        }

        UIDialogManager.CloseDialog("PurchaseErrorDialog");
    }
}
