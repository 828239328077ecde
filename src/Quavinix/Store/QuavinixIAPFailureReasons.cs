/// <summary>
/// Why a purchase failed, independent of the billing SDK (QuavinixStoreEnumFactory converts Unity's reasons).
/// </summary>
public enum QuavinixIAPPurchaseFailureReason
{
    PurchasingUnavailable,
    ExistingPurchasePending,
    ProductUnavailable,
    SignatureInvalid,
    UserCancelled,
    PaymentDeclined,
    DuplicateTransaction,
    Unknown
}

/// <summary>
/// Why the store failed to initialize, independent of the billing SDK.
/// </summary>
public enum QuavinixIAPStoreInitFailureReason
{
    AppNotKnown,
    NoProductsAvailable,
    PurchasingUnavailable,
    Unkown
}
