using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;

#region IAPModels
/// <summary>
/// Snapshot of a Unity IAP Product. Both constructors leave definition and metadata non-null, so
/// callers can set ids on them without null checks.
/// </summary>
public class QuavinixIAPProduct
{
    public QuavinixIAPProduct()
    {
        this.definition = new QuavinixIAPProductDefinition();
        this.metadata = new QuavinixIAPProductMetaData();
    }

    /// <summary>
    /// A null product yields empty definition and metadata rather than throwing, so the failure
    /// paths can still attach originalPurchaseProductId.
    /// </summary>
    public QuavinixIAPProduct(UnityEngine.Purchasing.Product argUnityProduct)
    {
        if (argUnityProduct != null)
        {
            this.availableToPurchase = argUnityProduct.availableToPurchase;
            this.definition = new QuavinixIAPProductDefinition(argUnityProduct.definition);
            this.metadata = new QuavinixIAPProductMetaData(argUnityProduct.metadata);
            this.hasReceipt = argUnityProduct.hasReceipt;
            this.receipt = argUnityProduct.receipt;
            this.transactionID = argUnityProduct.transactionID;
        }
        else
        {
            this.definition = new QuavinixIAPProductDefinition();
            this.metadata = new QuavinixIAPProductMetaData();
        }
    }

    public bool availableToPurchase { get; set; }

    public QuavinixIAPProductDefinition definition { get; set; }

    /// <summary>
    /// Only the Unity-product constructor sets this; it stays false otherwise.
    /// </summary>
    public bool hasReceipt { get; private set; }            // do not bother setting this in constructor. Client layer never needs write access to this

    public QuavinixIAPProductMetaData metadata { get; set; }

    public string receipt { get; set; }

    public string transactionID { get; set; }
}

public class QuavinixStoreEnumFactory
{
    /// <summary>
    /// Maps each Unity purchase failure to the same-named Quavinix reason. Any value not listed
    /// falls back to Unknown.
    /// </summary>
    public static QuavinixIAPPurchaseFailureReason ConvertEnum(PurchaseFailureReason argUntiyFailure)
    {
        switch (argUntiyFailure)
        {
            case PurchaseFailureReason.DuplicateTransaction:
                return QuavinixIAPPurchaseFailureReason.DuplicateTransaction;
            case PurchaseFailureReason.ExistingPurchasePending:
                return QuavinixIAPPurchaseFailureReason.ExistingPurchasePending;
            case PurchaseFailureReason.PaymentDeclined:
                return QuavinixIAPPurchaseFailureReason.PaymentDeclined;
            case PurchaseFailureReason.ProductUnavailable:
                return QuavinixIAPPurchaseFailureReason.ProductUnavailable;
            case PurchaseFailureReason.PurchasingUnavailable:
                return QuavinixIAPPurchaseFailureReason.PurchasingUnavailable;
            case PurchaseFailureReason.SignatureInvalid:
                return QuavinixIAPPurchaseFailureReason.SignatureInvalid;
            case PurchaseFailureReason.Unknown:
                return QuavinixIAPPurchaseFailureReason.Unknown;
            case PurchaseFailureReason.UserCancelled:
                return QuavinixIAPPurchaseFailureReason.UserCancelled;
            default:
                return QuavinixIAPPurchaseFailureReason.Unknown;
        }
    }

    /// <summary>
    /// Only three reasons are mapped; every other Unity reason becomes Unkown.
    /// </summary>
    public static QuavinixIAPStoreInitFailureReason ConvertEnum(InitializationFailureReason argUnityFailure)
    {
        switch (argUnityFailure)
        {
            case InitializationFailureReason.AppNotKnown:
                return QuavinixIAPStoreInitFailureReason.AppNotKnown;
            case InitializationFailureReason.NoProductsAvailable:
                return QuavinixIAPStoreInitFailureReason.NoProductsAvailable;
            case InitializationFailureReason.PurchasingUnavailable:
                return QuavinixIAPStoreInitFailureReason.PurchasingUnavailable;
            default:
               return QuavinixIAPStoreInitFailureReason.Unkown;
        }
    }
}

/// <summary>
/// Factory class for Storefront Manager to create requests for IStoreProcessor
/// </summary>
public class QuavinixIAPProductInitData
{
    /// <summary>
    /// Products built from an id alone are treated as Consumable.
    /// </summary>
    public QuavinixIAPProductInitData(string argid)
    {
        this.id = argid;
        this.type = ProductType.Consumable; // default
    }

    public QuavinixIAPProductInitData(string argId, ProductType argType)
    {
        this.id = argId;
        this.type = argType;
    }

    public string id { get; private set; }

    public ProductType type { get; private set; }
}
#endregion

/// <summary>
/// This is used by QuavinixEngine (factory) to build consrete classes of the IStorePlatformBridge class
/// </summary>
public class UnityIAPStoreBridge : MonoBehaviour, IStoreListener, IStorePlatformBridge
{
    /// <summary>
    /// These are static, so they are shared by every bridge instance. Once one instance receives
    /// OnInitialized, Initialize on any instance does nothing.
    /// </summary>
    private static IStoreController m_StoreController;          // The Unity Purchasing system//
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems

    public event Action OnStoreInitializationSuccess;
    public event Action<QuavinixIAPStoreInitFailureReason> OnStoreInitializationFailed;

    public event Action<QuavinixIAPProduct> OnStorePurcahseSuccess;
    public event Action<QuavinixIAPProduct, QuavinixIAPPurchaseFailureReason> OnStorePurchaseFailed;

    /// <summary>
    /// Holds only the id from the most recent BuyProduct call. Every later success or failure
    /// callback reports this id, so a second BuyProduct before the first resolves makes both
    /// results carry the later id.
    /// </summary>
    string cachedOriginalIAPPurchaseId;

    #region Public Methods
    
    /// <summary>
    /// Does nothing once a controller has been received. Before that, each call starts a new
    /// configuration.
    /// </summary>
    public void Initialize(List<string> consumableIdsToAdd, List<ProductDefinition> storeProducts)
    {
        // If we haven't set up the Unity Purchasing reference
        if (m_StoreController == null)
        {
            // Begin to configure our connection to Purchasing
            ConfigurePurchaseAPI(consumableIdsToAdd, storeProducts);
        }
    }

    // For connecting with the Google/Apple stores
    public void ConfigurePurchaseAPI(List<string> consumableIdsToAdd, List<ProductDefinition> storeProducts)
    {
        // If we have already connected to Purchasing ...
        if (IsInitialized())
        {
            // ... we are done here.
            return;
        }

        // Create a builder, first passing in a suite of Unity provided stores.
        var builder = UnityEngine.Purchasing.ConfigurationBuilder.Instance(UnityEngine.Purchasing.StandardPurchasingModule.Instance());

        // Use this to add all (currently) available IAP products from the Store profiles.
        var catalog = ProductCatalog.LoadDefaultCatalog();
        // Products are added in three passes: the default catalog, then storeProducts, then
        // consumableIdsToAdd.
        UnityEngine.Purchasing.IAPConfigurationHelper.PopulateConfigurationBuilder(ref builder, catalog);

        // Now add the IStoreBridge's IAP productds, not necessarily in the IAP Store profile as dynamic products
        builder.AddProducts(storeProducts);

        // Now add the IStoreBridge's 'consumable' products. these are dynamic, not given in the IAP Store profile
        for (int i = 0; i < consumableIdsToAdd.Count; i++)
        {
            builder.AddProduct(consumableIdsToAdd[i], ProductType.Consumable);
        }

        // Asynchronous. The result arrives later through OnInitialized or OnInitializeFailed on
        // this instance.
        UnityPurchasing.Initialize(this, builder);
    }

    private bool IsInitialized()
    {
        // Only say we are initialized if both the Purchasing references are set.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    /// <summary>
    /// argFinalIAPId is the store id that is looked up and bought. argOriginalPurchaseId is only
    /// carried through to the callbacks for reporting.
    /// </summary>
    public void BuyProduct(string argFinalIAPId, string argOriginalPurchaseId)
    {
        // Buy the consumable product using its general identifier. Expect a response either 
        // through ProcessPurchase or OnPurchaseFailed asynchronously.
        if (IsInitialized())
        {
            // Cached before the lookup so that both the immediate failure path and the
            // asynchronous callbacks report it.
            cachedOriginalIAPPurchaseId = argOriginalPurchaseId;

            Product product = m_StoreController.products.WithID(argFinalIAPId);

            if (product != null && product.availableToPurchase)
            {
                Debug.Log(String.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                m_StoreController.InitiatePurchase(product);
            }
            else
            {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                // product may be null here. In that case definition.id stays unset and only the
                // original purchase id is filled in.
                QuavinixIAPProduct failedProduct = new QuavinixIAPProduct(product);
                failedProduct.definition.originalPurchaseProductId = cachedOriginalIAPPurchaseId;
                FireStorePurchaseFailed(failedProduct, QuavinixIAPPurchaseFailureReason.ProductUnavailable);
            }
        }
        else
        {
            // Purchasing has not succeeded initializing yet. Maybe try this again later
            QuavinixIAPProduct failedProduct = new QuavinixIAPProduct();
            // The failure event fires synchronously, before BuyProduct returns. The ids come
            // straight from the arguments because there is no Unity product.
            failedProduct.definition.id = argFinalIAPId;
            failedProduct.definition.originalPurchaseProductId = argOriginalPurchaseId;
            FireStorePurchaseFailed(failedProduct, QuavinixIAPPurchaseFailureReason.PurchasingUnavailable);
        }
    }

    /// <summary>
    /// Only iPhone and OSX players restore explicitly; every other platform just logs.
    /// </summary>
    public void RestorePurchases()
    {
        // Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
        // Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
        if (!IsInitialized())
        {
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }
        // If we are running on an Apple device ... 
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("RestorePurchases started ...");

            // Fetch the Apple store-specific subsystem.
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();

            // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
            // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
            apple.RestoreTransactions((result) =>
            {
                // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                // no purchases are available to be restored.
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
        else
        {
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }
    #endregion

    // Called when Unity IAP is ready to make purchases.
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized: PASS");
	    
        // Overwrite the store controller and extentions that Unity IAP returns
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;

        // Fired after both references are stored, so handlers see IsInitialized as true and may
        // call BuyProduct straight away.
        FireStoreInitializationSuccess();
    }

    // Called when Unity IAP encounters an unrecoverable initialization error.
    //
    // Note that this will not be called if Internet is unavailable; Unity IAP
    // will attempt initialization until it becomes available.
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
        FireStoreInitializationFailed(QuavinixStoreEnumFactory.ConvertEnum(error));
    }

    // Called when a purchase completes.
    //
    // May be called at any time after OnInitialized().
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // cache the Unity product parameter as our own does not have information on "silver.optimium" for example
        // interop with the Unity API is onesided, we dont create QuavinixIAPProducts, but we contstuct QuavinixIAPProducts
        if (args.purchasedProduct.definition.type == ProductType.Consumable)
        {
            // Only consumables raise the success event; purchases of other types raise nothing
            // here.
            var k = new QuavinixIAPProduct(args.purchasedProduct);
            k.definition.originalPurchaseProductId = cachedOriginalIAPPurchaseId;
            FireStorePurchaseSuccess(k);
        }
        // Complete is returned for every product type, so Unity treats each transaction as
        // finished whether or not an event was raised.
        return PurchaseProcessingResult.Complete;
    }

    // Called when a purchase fails.
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // cache the Unity product parameter as our own does not have information on "silver.optimium "for example
        // interop with the Unity API is onesided, we dont create QuavinixIAPProducts, but we contstuct QuavinixIAPProducts
        var k = new QuavinixIAPProduct(product);
        // This is whatever the last BuyProduct cached, even if the failure belongs to a different
        // purchase.
        k.definition.originalPurchaseProductId = cachedOriginalIAPPurchaseId;

        Debug.Log(String.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        FireStorePurchaseFailed(k, QuavinixStoreEnumFactory.ConvertEnum(failureReason));
    }

    #region Dispatch Events
    /// <summary>
    /// Each Fire method drops the event silently when nobody is subscribed.
    /// </summary>
    void FireStoreInitializationSuccess()
    {
        if (OnStoreInitializationSuccess != null)
        {
            OnStoreInitializationSuccess();
        }
    }

    void FireStoreInitializationFailed(QuavinixIAPStoreInitFailureReason argFailReason)
    {
        if (OnStoreInitializationFailed != null)
        {
            OnStoreInitializationFailed(argFailReason);
        }
    }

    void FireStorePurchaseSuccess(QuavinixIAPProduct argPurchaseEventArgs)
    {
        if (OnStorePurcahseSuccess != null)
        {
            OnStorePurcahseSuccess(argPurchaseEventArgs);
        }
    }

        void FireStorePurchaseFailed(QuavinixIAPProduct argProduct, QuavinixIAPPurchaseFailureReason argFailureReason)
    {
        if (OnStorePurchaseFailed != null)
        {
            OnStorePurchaseFailed(argProduct, argFailureReason);
        }
    }
    #endregion Dispatch Events
}
