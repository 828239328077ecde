using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;

/// <summary>
/// The platform store the StoreManager buys through: initialized with the products, it reports initialization and purchase results.
/// </summary>
public interface IStorePlatformBridge
{
    event Action OnStoreInitializationSuccess;
    event Action<QuavinixIAPStoreInitFailureReason> OnStoreInitializationFailed;

    event Action<QuavinixIAPProduct> OnStorePurcahseSuccess;
    event Action<QuavinixIAPProduct, QuavinixIAPPurchaseFailureReason> OnStorePurchaseFailed;

    void Initialize(List<string> consumableProductIds, List<ProductDefinition> additionalProducts);

    void BuyProduct(string argFinalIAPId, string argOriginalPurchaseId);
}
