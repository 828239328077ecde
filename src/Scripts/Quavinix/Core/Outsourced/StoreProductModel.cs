namespace Quavinix {
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

// Fields for the documents in the 'storeproductinformation' collection on CouchDb.
[Serializable]
public class StoreProductModel
{
    [Serializable]
    public class InventoryQuantity
    {
        public string InventoryID = string.Empty;        // $COINS
        public int Amount;                               // 175
    }

    public const string CURRENCY_CASH =         "Cash";
    public const string CURRENCY_COIN =         "Coins";

    public string ProductId =                   string.Empty;         // setone, dragon, mithrilmage, merc, fiveslots, 175
    public string DisplayName =                 "(missing)";          // Great Value, Great Service (if IsRealCashPurchase is true then the Cost is formated with a dollar sign "$0.99")
    public string Currency =                    CURRENCY_CASH;        // "Cash" or "Coins" - how we identify which store items are actual products and which are just accompanying items of another purchase
    public int Cost;                                                  // in THE BASE UNIT (i.e. 99 Cents instead of "0.99") OR in COINS. (i.e. 175)
    public InventoryQuantity[] Items;                                 // Items within the product package. ie a PAck of 7 contains 5 slots and 2 silver. $COINS, 175, SLOTS, 5 (all arrays for some reason)

    public string GetDisplayNameIncludingCurrencyName()
    {
        string displayNameWithCurrencyIfApplicable = DisplayName;

        // Items must not be null. Only the first item is checked, by exact, case-sensitive match
        // against CURRENCY_COIN.
        if (this.Items.Length > 0 && this.Items[0].InventoryID.Equals(CURRENCY_COIN))
        {
            displayNameWithCurrencyIfApplicable += " Coins";
        }
        return displayNameWithCurrencyIfApplicable;
    }
      
    /// <summary>
    /// If IsRealCashPurchase is true then the Cost is formated with a dollar sign "$0.99"
    /// </summary>
    /// <returns></returns>
    public string GetDisplayStringForCost()
    {
        // Case-sensitive: any Currency other than exactly "Cash" is formatted as a coin count.
        // Cost 99 gives "$0.99", and 1750 coins gives "1,750". Both formats use the current
        // culture, so separators follow the device locale.
        if (this.Currency.Equals(CURRENCY_CASH))
        {
            return "$" + ((float)this.Cost / 100).ToString("F2");
        }
        else
        {
            return this.Cost.ToString("N0"); // with comma divisions
        }
    }

    public bool IsRealCashPurchase()
    {
        return this.Currency.Equals(CURRENCY_CASH);
    }
}

// Fields for the documents in the 'storeproductlayout' collection on CouchDb.
[Serializable]
public class StoreProductLayoutModel
{
    /// <summary>
    /// No StringEnumConverter is applied, so Json.NET stores this as its number. The assigned
    /// values must therefore stay stable.
    /// </summary>
    public enum PanelSize
    {
        _1x1 = 1,
        _1x2 = 2,
        _2x2 = 4,
        FullPage = 6
    }

    public string ProductId =                   string.Empty;       // Must be 'StoreUIEnums.HEADER' for the a single data entry for the first Store panel.  Should correspond to the StoreProductModel's product Id
    public PanelSize Size =                     PanelSize._1x2;     // 1x1 = sticks, 1x2 = normal " _2x2",  'f' = full
    public string RibbonAssetName =             string.Empty;       // ('sale')  -- a label (a ribbon on the panel: "BEST VALUE")
    public string PanelIcon =                   string.Empty;       // ('leftbottom')  
    public string PanelAssetName =              string.Empty;       // ('visual.png')
    public bool Highlighted;                                        // for the 'special' date-sensitive campaign products that appear below everything else on the store - dont know if this is still used though
    public double PercentageOff;                                    // 5 = '%25'  -- a label on the panel: "5% OFF"
}

// Fields for the storefront's Sale products - populates a 'sale' panel at the top of the 
//  storefront under the IAP products
// The backend is in place to use this for pulling (filtering) an item from the normal storefront
// products and displaying it on the top. For now the products are grabbed by their Prouct Ids, which
// work off the top of my head for coins packages and IAP purchases
[Serializable]
public class StoreSaleCriteriaModel
{
    public enum SaleEnablement
    {
        Enabled,
        DateRange,
        Campaign
    }

    public const string CONTEXT_NAME_SALE1 = "Sale1";
    public const string CONTEXT_NAME_SALE2 = "Sale2";
    public const string CONTEXT_NAME_SALE3 = "Sale3";

    /// <summary>
    /// Stored as the member name, so renaming a member breaks existing documents.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public SaleEnablement Enablement;           // Enablement is how long this sale will last: No Expiration, Date Range, or Marketing Campaign
    public int EpochStart;                      // if DateRange
    public int EpochEnd;                        // if DateRange
    public string CampaignName;                 // if Campaign;
}
}
