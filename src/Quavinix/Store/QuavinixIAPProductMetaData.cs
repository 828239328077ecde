/*
 * Copies the five display fields of Unity's ProductMetadata, such as localized price and currency
 * code. With a null argument or the parameterless constructor the strings stay null and
 * localizedPrice is zero.
 */
using UnityEngine.Purchasing;

/// <summary>
/// Re-implementation that matches an IAPProductmetadata and allows us to target it in tests.
/// </summary>
public class QuavinixIAPProductMetaData
{
    public QuavinixIAPProductMetaData(ProductMetadata argUnityProductMetaData)
    {
        if (argUnityProductMetaData != null)
        {
            this.isoCurrencyCode = argUnityProductMetaData.isoCurrencyCode;
            this.localizedDescription = argUnityProductMetaData.localizedDescription;
            this.localizedPrice = argUnityProductMetaData.localizedPrice;
            this.localizedPriceString = argUnityProductMetaData.localizedPriceString;
            this.localizedTitle = argUnityProductMetaData.localizedTitle;
        }
    }

    public QuavinixIAPProductMetaData() { }

    public string isoCurrencyCode { get; set; }

    public string localizedDescription { get; set; }

    /// <summary>
    /// A decimal, as in Unity's metadata; localizedPriceString holds the store's formatted price
    /// text.
    /// </summary>
    public decimal localizedPrice { get; set; }

    public string localizedPriceString { get; set; }

    public string localizedTitle { get; set; }
}
