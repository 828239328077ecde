/*
 * Shows one coin package's amount and price. A click plays a sound and requests a purchase of its
 * package ID in the coins category.
 */
using Quavinix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CoinPackageView : MonoBehaviour
{
    public TextMeshProUGUI _coinText;
    public TextMeshProUGUI _priceText;
    public Image _image;
    public Button _packageButton;

    private string _packageID = string.Empty;

    public void Setup(int coin, float price, string packageID)
    {
        _coinText.SetText(coin.ToString());
        // For example, a price of 2.99 is shown as $2.99.
        _priceText.SetText("$" + price.ToString());
        _packageID = packageID;
        _packageButton.onClick.AddListener(OnPackageClicked);
    }

    public void OnPackageClicked()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
        StoreManager.RequestPurchase(_packageID, "coins", false);
    }
}
