/*
 * Implements the store platform bridge without a real store: initialization succeeds or fails at
 * once according to one flag, and a purchase resolves ten seconds later as success or failure
 * according to another. Only one purchase can be pending at a time. Its ids are cached while it
 * waits and cleared just before the result event fires.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using Quavinix;

/// <summary>
/// A class to inherit from to make different types of debug store methods.
/// </summary>
public class DebugStoreBridge : IStorePlatformBridge
{
    /// <summary>
    /// Public fields, so the outcome can be changed between calls as well as at construction.
    /// </summary>
    public bool shouldAlwaysFailInit;
    public bool shouldAlwaysFailPurchase;

    /// <summary>
    /// Non-empty while a purchase is pending; BuyProduct uses it as the busy flag.
    /// </summary>
    private string cachedID = string.Empty;

    private string cachedOriginalPurchaseId = string.Empty;

    public DebugStoreBridge()
    {
        this.shouldAlwaysFailInit = false;
        this.shouldAlwaysFailPurchase = false;
    }

    public DebugStoreBridge(bool argShouldAlwaysFailInit, bool argShouldAlwaysFailPurchase)
    {
        this.shouldAlwaysFailInit = argShouldAlwaysFailInit;
        this.shouldAlwaysFailPurchase = argShouldAlwaysFailPurchase;
    }

    #region OnStoreInitializationSuccess
    public event Action OnStoreInitializationSuccess;

    private void FireStoreInitializationSuccess()
    {
        if (OnStoreInitializationSuccess != null)
        {
            OnStoreInitializationSuccess();
        }
    }
    #endregion OnStoreInitializationSuccess

    #region OnStoreInitializationFailed
    public event Action<QuavinixIAPStoreInitFailureReason> OnStoreInitializationFailed;

    private void FireStoreInitializationFailed(QuavinixIAPStoreInitFailureReason argFailReason)
    {
        if (OnStoreInitializationFailed != null)
        {
            OnStoreInitializationFailed(argFailReason);
        }
    }
    #endregion OnStoreInitializationFailed

    #region OnStorePurcahseSuccess
    public event Action<QuavinixIAPProduct> OnStorePurcahseSuccess;

    private void FireStorePurchaseSuccess(QuavinixIAPProduct argPurchaseEventArgs)
    {
        if (OnStorePurcahseSuccess != null)
        {
            OnStorePurcahseSuccess(argPurchaseEventArgs);
        }
    }
    #endregion OnStorePurcahseSuccess

    #region OnStorePurchaseFailed
    public event Action<QuavinixIAPProduct, QuavinixIAPPurchaseFailureReason> OnStorePurchaseFailed;

    private void FireStorePurchaseFailed(QuavinixIAPProduct argProduct, QuavinixIAPPurchaseFailureReason argFailureReason)
    {
        if (OnStorePurchaseFailed != null)
        {
            OnStorePurchaseFailed(argProduct, argFailureReason);
        }
    }
    #endregion OnStorePurchaseFailed

    #region PublicMethods
    /// <summary>
    /// The product lists are ignored, and the result event fires synchronously inside Initialize,
    /// so handlers must be attached beforehand.
    /// </summary>
    public void Initialize(List<string> consumableProductIds, List<ProductDefinition> additionalProducts)
    {
        if (shouldAlwaysFailInit)
        {
            FireStoreInitializationFailed(QuavinixIAPStoreInitFailureReason.Unkown);
        }
        else
        {
            FireStoreInitializationSuccess();
        }
    }

    public void BuyProduct(string argFinalIAPId, string argOriginalPurchaseId)
    {
        // A call while another purchase is pending is dropped without any event; an empty
        // argFinalIAPId leaves cachedID empty, so a later call is still accepted.
        if (string.IsNullOrEmpty(cachedID))
        {
            this.cachedID = argFinalIAPId;
            this.cachedOriginalPurchaseId = argOriginalPurchaseId;
            Updater.ExecuteDelayed(DelayedBuyProduct, 10f);
        }
    }

    public void DelayedBuyProduct()
    {
        QuavinixIAPProduct resultProduct = new QuavinixIAPProduct();
        resultProduct.definition.id = cachedID;
        resultProduct.definition.originalPurchaseProductId = cachedOriginalPurchaseId;
        // The cache is cleared before the events fire, so a handler can start the next purchase at
        // once.
        cachedID = string.Empty;
        cachedOriginalPurchaseId = string.Empty;

        if (shouldAlwaysFailPurchase)
        {
            FireStorePurchaseFailed(resultProduct, QuavinixIAPPurchaseFailureReason.Unknown);
        }
        else
        {
            FireStorePurchaseSuccess(resultProduct);
        }
    }
    #endregion PublicMethods
}
