/*
 * Defines a sale, with its id, time window, priority and per-product entries, and the entry that
 * says how one product is discounted or replaced and which assets decorate it. GetSaleDisplayCost
 * turns a store product's cost into display text. It applies the percentage discount, or shows the
 * replacement product's price when a replacement id is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Quavinix;

[System.Serializable]
public class SaleModel
{
    public string SaleId;
    public DateTime saleStartDate;
    public DateTime saleEndDate;
    public int salePrioriry;
    /// <summary>
    /// Keyed by target product id, which SaleContainerModel looks up.
    /// </summary>
    public Dictionary<string, SaleProductEntryModel> ProductsOnSale = new Dictionary<string, SaleProductEntryModel>();

    public SaleModel()
    {

    }
}

[System.Serializable]
public class SaleProductEntryModel
{
    /// <summary>
    /// A fraction of the cost, e.g. 0.30 for thirty percent off; 0 leaves the cost unchanged.
    /// </summary>
    public float PercentDiscount;
    public string TargetProductId = string.Empty;
    public string ReplacementProductId = string.Empty;
    public string FlagText = string.Empty;
    public string BundleIdSaleAssetBundle = string.Empty;
    public string AssetIdSaleFlag = string.Empty;
    public string AssetIdSaleButtonUp = string.Empty;
    public string AssetIdSaleButtonDown = string.Empty;
    public string AssetIdSaleButtonFrame = string.Empty;
    public string AssetIdSaleBaking = string.Empty;

    public SaleProductEntryModel()
    {

    }

    public string GetSaleDisplayCost(StoreProductModel argProductmodel)
    {
        string displayCost = argProductmodel.GetDisplayStringForCost();
        // Products other than the target keep their normal display cost.
        if (argProductmodel.ProductId.Equals(TargetProductId))
        {
            if (string.IsNullOrEmpty(ReplacementProductId))
            {
                // Example: Cost 499 at 0.30 takes RoundToInt(149.7) = 150 off, leaving 349; a Cash
                // cost is read as cents and shown as $3.49, any other currency as 349 with group
                // separators.
                int discountedCost = argProductmodel.Cost - Mathf.RoundToInt(argProductmodel.Cost * PercentDiscount);
                if (argProductmodel.Currency.Equals("Cash"))
                {
                    displayCost = "$" + (discountedCost / 100f).ToString("F2");
                }
                else
                {
                    displayCost = discountedCost.ToString("N0");
                }
            }
            else
            {
                // If the replacement id is not found, the original display cost is kept.
                StoreProductModel replacementProductModel = BaseManager<StoreManager>.Instance.GetProductFromId(ReplacementProductId);
                if (replacementProductModel != null)
                {
                    displayCost = replacementProductModel.GetDisplayStringForCost();
                }
            }
        }

        return displayCost;
    }
}
