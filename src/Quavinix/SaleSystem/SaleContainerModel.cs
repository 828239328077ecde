/*
 * Stores sales keyed by sale id and, for a product, picks the entry from the highest-priority sale
 * whose window contains the estimated server time. No sale data is returned until the network
 * manager has a server time estimate. GenerateDebugSaleData adds one sample sale holding a
 * percentage-discount entry and a replacement entry, logs the container as JSON and returns the
 * sale.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Quavinix;

[System.Serializable]
public class SaleContainerModel
{
    public Dictionary<string, SaleModel> Sales = new Dictionary<string, SaleModel>();

    public SaleContainerModel()
    {

    }

    #region PublicMethods
    /// <summary>
    /// The sample sale starts now and lasts thirty days at priority 1; a second call throws because
    /// Sales.Add rejects the repeated id.
    /// </summary>
    public SaleModel GenerateDebugSaleData()
    {
        SaleModel newSaleData = new SaleModel();
        newSaleData.SaleId = "TestSale";
        newSaleData.saleStartDate = DateTime.UtcNow;
        newSaleData.saleEndDate = DateTime.UtcNow + TimeSpan.FromDays(30);
        newSaleData.salePrioriry = 1;

        SaleProductEntryModel legitSale = new SaleProductEntryModel();
        legitSale.TargetProductId = "heart_store_05";
        legitSale.PercentDiscount = 0.30f;
        legitSale.FlagText = "30%";
        legitSale.ReplacementProductId = string.Empty;
        legitSale.BundleIdSaleAssetBundle = "storesale";
        legitSale.AssetIdSaleFlag = "sale_flag";
        legitSale.AssetIdSaleButtonUp = "sale_button_up";
        legitSale.AssetIdSaleButtonDown = "sale_button_down";
        legitSale.AssetIdSaleButtonFrame = "sale_button_frame";
        legitSale.AssetIdSaleBaking = "sale_backing";

        SaleProductEntryModel replaceSale = new SaleProductEntryModel();
        replaceSale.TargetProductId = "coin_store_004.99";
        // This entry has zero discount: its shown price comes from the replacement product, while
        // FlagText only labels it.
        replaceSale.PercentDiscount = 0.0f;
        replaceSale.FlagText = "80%";
        replaceSale.ReplacementProductId = "coin_store_000.99";
        replaceSale.BundleIdSaleAssetBundle = "storesale";
        replaceSale.AssetIdSaleFlag = "sale_flag";
        replaceSale.AssetIdSaleButtonUp = "sale_button_up";
        replaceSale.AssetIdSaleButtonDown = "sale_button_down";
        replaceSale.AssetIdSaleButtonFrame = "sale_button_frame";
        replaceSale.AssetIdSaleBaking = "sale_backing";


        // Entries are keyed by TargetProductId, the key GetSaleDataForProduct looks up.
        newSaleData.ProductsOnSale.Add(replaceSale.TargetProductId, replaceSale);
        newSaleData.ProductsOnSale.Add(legitSale.TargetProductId, legitSale);

        this.Sales.Add(newSaleData.SaleId, newSaleData);

        Debug.Log(JsonConvert.SerializeObject(this, Formatting.Indented, new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto
        }));

        return newSaleData;
    }

    public SaleProductEntryModel GetSaleDataForProduct(StoreProductModel argModel)
    {
        return GetSaleDataForProduct(argModel.ProductId);
    }

    public SaleProductEntryModel GetSaleDataForProduct(string argProductId)
    {
        SaleProductEntryModel result = null;
        // Prevent Sales with equal priority from effecting each other.
        int highestPriority = int.MinValue;
        SaleModel resultSaleData = null;

        // Without a server time estimate the result stays null, so no sale applies.
        if (BaseManager<NetworkManager>.Instance.ServerTimeEstimator.HasAppropriateTimeEstimate())
        {
            DateTime estimatedServerTimestamp = BaseManager<NetworkManager>.Instance.ServerTimeEstimator.GetEstimatedServerTime();
            foreach (SaleModel saleData in Sales.Values)
            {
                // Start and end bounds are exclusive, and strict > keeps the first sale seen at a
                // priority: with A(2), B(2) and C(1) all listing the product, whichever of A or B
                // is enumerated first wins. A priority of int.MinValue can never win.
                if (saleData.saleStartDate < estimatedServerTimestamp && saleData.saleEndDate > estimatedServerTimestamp && saleData.ProductsOnSale.ContainsKey(argProductId) && saleData.salePrioriry > highestPriority)
                {
                    resultSaleData = saleData;
                    highestPriority = saleData.salePrioriry;
                }
            }
            if (resultSaleData != null)
            {
                // Returns the entry from the winning sale; null when no active sale lists the
                // product.
                result = resultSaleData.ProductsOnSale[argProductId];
            }
        }
        return result;
    }
    #endregion PublicMethods
}
