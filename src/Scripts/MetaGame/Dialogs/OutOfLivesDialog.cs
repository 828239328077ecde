/*
 * Shown when the player is out of lives. Each frame it counts down to the next life. It offers
 * three ways out: buying a fixed hearts product with coins, opening the hearts store, or opening
 * the inbox through a Facebook login. It listens for finalized store purchases only while shown,
 * and closes itself once a successful purchase leaves the player with at least one life.
 */
using System;
using Quavinix;
using TMPro;

public class OutOfLivesDialog : OverlayUIDialog
{
    public TextMeshProUGUI NextLifeTimerText;
    private StoreProductModel _heartsModel;

    public OutOfLivesDialog()
    {
    }

    protected override void InternalShowDialog()
    {
        // This subscription is removed again in InternalCloseDialog, so a closed dialog stops
        // reacting to purchases. The two lines must stay paired, or a later showing adds a second
        // handler.
        HugoStoreManager.OnAnyPurchaseFinalized += OnAnyPurchaseFinalized;
    }

    protected override void InternalCloseDialog()
    {
        HugoStoreManager.OnAnyPurchaseFinalized -= OnAnyPurchaseFinalized;
    }

    public void Update()
    {
        if (NextLifeTimerText != null)
        {
            HugoPlayerDataManager hugoPlayerDataManager = BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager;

            if (hugoPlayerDataManager != null)
            {
                HugoPlayerModel hugoPlayerModel = hugoPlayerDataManager.GetPlayerModel();
                if (hugoPlayerModel != null)
                {
                    TimeSpan timeRemainingLivesRefresh = hugoPlayerDataManager.GetTimeRemainingLivesRefresh();
                    // Only the Minutes and Seconds parts are formatted, and only seconds are
                    // zero-padded. For example, 4m 3s shows as 4:03, and 1h 5m 9s shows as 5:09.
                    NextLifeTimerText.text = string.Format("TIME TO NEXT LIFE: {0}:{1}", timeRemainingLivesRefresh.Minutes,
                        timeRemainingLivesRefresh.Seconds.ToString("00"));
                }
            }
        }
    }

    public void OnClosePressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
        UIDialogManager.CloseDialog(DialogKey);
    }

    public void OnBuyLivesPressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
        // The product is looked up again on every press, and its Cost is compared with the
        // player's coin total before anything is bought.
        _heartsModel = BaseManager<StoreManager>.Instance.GetProductFromId("heart_store_05");
        
        ulong coinTotalAmount =
            (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel()
            .TotalAmount(InventoryDataModel.InventoryItemType.Coins);
        
        // With too few coins the coin store opens instead of a purchase. For example, 900 coins
        // against a cost of 1000 opens the store, while 1000 or more requests the purchase.
        if (coinTotalAmount < (ulong) _heartsModel.Cost)
        {
            HugoStoreManager.Show(HugoStoreManager.Context.Coins, "out_of_lives");
        }
        else
        {
            StoreManager.RequestPurchase(_heartsModel.ProductId, "out_of_lives", true);
        }
    }

    public void OnStorePressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
        HugoStoreManager.Show(HugoStoreManager.Context.Hearts, "out_of_lives");
    }

    public void OnOpenInboxPressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
        // There are three cases. If already logged in, the inbox opens. If no Facebook ID is
        // stored, the connect dialog opens. Otherwise a login is attempted, and the inbox opens
        // only if OnFacebookLoggedIn receives true.
        if (BaseManager<FacebookManager>.Instance.IsLoggedIn)
        {
            UIDialogManager.ShowDialog("InboxDialog");
        }
        else if (string.IsNullOrEmpty(PlayerDataManager.PlayerModel.FacebookID))
        {
            UIDialogManager.ShowDialog("ConnectToFacebookDialog");
        }
        else
        {
            BaseManager<FacebookManager>.Instance.LogIn(OnFacebookLoggedIn);
        }
    }

    private void OnFacebookLoggedIn(bool loggedIn)
    {
        if (loggedIn)
            UIDialogManager.ShowDialog("InboxDialog");
    }

    private void OnAnyPurchaseFinalized(StoreProductModel argProduct,
        HugoStoreManager.StorePurchasedFinalizedResult argResult)
    {
        // Any successful purchase triggers the lives check, not only the hearts product. A
        // successful purchase that still leaves zero lives keeps the dialog open.
        if (argResult != HugoStoreManager.StorePurchasedFinalizedResult.SUCCESS) return;

        HugoPlayerDataManager hugoPlayerDataManager = BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager;

        if (hugoPlayerDataManager.GetPlayerModel().TotalAmount(InventoryDataModel.InventoryItemType.Lives) > 0UL)
        {
            UIDialogManager.CloseDialog(DialogKey);
        }
    }
}
