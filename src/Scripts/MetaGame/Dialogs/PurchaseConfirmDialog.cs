/*
 * Asks the player to confirm the store product passed as data[0], putting its display name into
 * the label's #PRODUCT_NAME# placeholder. It neither buys nor closes anything itself. Callers
 * subscribe to OnPurchaseConfirmed or OnPurchaseCanceled and receive the product.
 */
using System;
using Quavinix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PurchaseConfirmDialog : OverlayUIDialog
{
	public event Action<StoreProductModel> OnPurchaseConfirmed;
	public event Action<StoreProductModel> OnPurchaseCanceled;

	private const string PRODUCT_NAME_REPLACEMENT_ID = "#PRODUCT_NAME#";

	public Button okayButton;
    public Button closeButton;
    public TextMeshProUGUI confirmationLabel;

	private StoreProductModel productForConfirmation;

    public override void Construct(params object[] data)
	{
        if (data.Length > 0)
        {
	        productForConfirmation = data[0] as StoreProductModel;
        }

		// The replacement works on the label's current text. Once the placeholder has been
		// replaced, a later Construct on the same label finds nothing left to replace.
		if(confirmationLabel != null && productForConfirmation != null)
        {
            string confirmText = confirmationLabel.text;
            string productName = productForConfirmation.GetDisplayNameIncludingCurrencyName();
            confirmText = confirmText.Replace(PRODUCT_NAME_REPLACEMENT_ID, productName);
            confirmationLabel.text = confirmText;
        }

		if(okayButton)
        {
			okayButton.onClick.AddListener(OnOkPressed);
        }

        if(closeButton)
        {
            closeButton.onClick.AddListener(OnClosePressed);
        }
    }

    public void OnClosePressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
        
        OnPurchaseCanceled?.Invoke(productForConfirmation);
    }

    public void OnOkPressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
        
        // The confirm funnel event fires only when a handler is subscribed. With none, OK only
        // plays the sound.
        if (OnPurchaseConfirmed != null)
        {
            OnPurchaseConfirmed(productForConfirmation);

            FunnelAnalyticsManager.FirePurchaseFunnelEvent("00300_iap_confirm", "package", productForConfirmation.ProductId);
        }
    }
}
