// Stand-in for Unity IAP (UnityEngine.Purchasing): a store with no paying account. UnityPurchasing.Initialize hands the
// listener the products added to the configuration; every InitiatePurchase answers OnPurchaseFailed (PaymentDeclined).
// Tests only: set UnityPurchasing.TestPurchasesPay = true to make InitiatePurchase pay (ProcessPurchase with a receipt).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }

    public enum PayoutType { Other, Currency, Item, Resource }

    public enum PurchaseProcessingResult { Complete, Pending }

    public enum PurchaseFailureReason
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

    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public class PayoutDefinition
    {
        public PayoutType type { get; private set; }
        public string typeString { get { return type.ToString(); } }
        public string subtype { get; private set; }
        public double quantity { get; private set; }
        public string data { get; private set; }
    }

    public class ProductDefinition
    {
        readonly List<PayoutDefinition> _payouts = new List<PayoutDefinition>();

        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
        public bool enabled { get; private set; }
        public IEnumerable<PayoutDefinition> payouts { get { return _payouts; } }
        public PayoutDefinition payout { get { return _payouts.Count > 0 ? _payouts[0] : null; } }

        public ProductDefinition(string id, ProductType type) : this(id, id, type) { }

        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
            this.enabled = true;
        }
    }

    // no store answered: nothing localized
    public class ProductMetadata
    {
        public string localizedPriceString { get; private set; }
        public string localizedTitle { get; private set; }
        public string localizedDescription { get; private set; }
        public string isoCurrencyCode { get; private set; }
        public decimal localizedPrice { get; private set; }

        public ProductMetadata()
        {
            localizedPriceString = string.Empty;
            localizedTitle = string.Empty;
            localizedDescription = string.Empty;
            isoCurrencyCode = string.Empty;
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get; private set; }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }

        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata();
            // Purchasable as soon as the definition is enabled; Unity IAP sets this only after the
            // store has returned the product.
            availableToPurchase = definition.enabled;
        }
    }

    public class ProductCollection
    {
        readonly List<Product> _products;

        internal ProductCollection(List<Product> products) { _products = products; }

        public Product WithID(string id)
        {
            return _products.FirstOrDefault(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }

        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
    }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static StandardPurchasingModule s_instance;

        public static StandardPurchasingModule Instance()
        {
            if (s_instance == null) s_instance = new StandardPurchasingModule();
            return s_instance;
        }
    }

    public class ConfigurationBuilder
    {
        readonly List<ProductDefinition> _products = new List<ProductDefinition>();

        ConfigurationBuilder() { }

        /// <summary>
        /// Any modules passed are ignored; in Unity IAP the module selects the platform store the
        /// configuration is built for.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            return AddProducts(new[] { new ProductDefinition(id, type) });
        }

        // a product id added again replaces the earlier definition
        public ConfigurationBuilder AddProducts(IEnumerable<ProductDefinition> products)
        {
            foreach (ProductDefinition definition in products)
            {
                _products.RemoveAll(p => p.id == definition.id);
                _products.Add(definition);
            }
            return this;
        }

        internal List<ProductDefinition> Definitions { get { return _products; } }
    }

    // the IAP catalog of the editor: none was made for this build, so it holds no products
    public class ProductCatalog
    {
        readonly List<ProductDefinition> _products = new List<ProductDefinition>();

        public ICollection<ProductDefinition> allProducts { get { return _products; } }

        public static ProductCatalog LoadDefaultCatalog()
        {
            return new ProductCatalog();
        }
    }

    public static class IAPConfigurationHelper
    {
        public static void PopulateConfigurationBuilder(ref ConfigurationBuilder builder, ProductCatalog catalog)
        {
            builder.AddProducts(catalog.allProducts);
        }
    }

    public interface IStoreExtension { }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public static class UnityPurchasing
    {
        // Tests only: true makes InitiatePurchase pay. Off, every purchase is declined (no paying account).
        public static bool TestPurchasesPay;

        /// <summary>
        /// The listener is answered before Initialize returns, while Unity IAP answers later, once
        /// the store has replied.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            Debug.Log("[UnityPurchasing] Initialize: " + builder.Definitions.Count + " products");
            if (builder.Definitions.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            var store = new StandInStore(listener, builder.Definitions.Select(d => new Product(d)).ToList());
            listener.OnInitialized(store, store);
        }

        class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
        {
            readonly IStoreListener _listener;
            readonly ProductCollection _products;
            int _transactions;

            public StandInStore(IStoreListener listener, List<Product> products)
            {
                _listener = listener;
                _products = new ProductCollection(products);
            }

            public ProductCollection products { get { return _products; } }

            public void InitiatePurchase(Product product)
            {
                Debug.Log("[UnityPurchasing] InitiatePurchase: " + product.definition.id);
                if (!TestPurchasesPay)
                {
                    _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                product.transactionID = "test-transaction-" + (++_transactions);
                product.receipt = "{\"Store\":\"fake\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"" + product.definition.id + "\"}";
                // ProcessPurchase runs before InitiatePurchase returns, and its result is dropped.
                // Unity IAP reports a purchase later and keeps a Pending one open until it is
                // confirmed.
                _listener.ProcessPurchase(new PurchaseEventArgs(product));
            }

            public T GetExtension<T>() where T : IStoreExtension
            {
                return this is T extension ? extension : default(T);
            }

            // nothing was ever bought here: nothing to restore
            public void RestoreTransactions(Action<bool> callback)
            {
                Debug.Log("[UnityPurchasing] RestoreTransactions");
                callback(true);
            }
        }
    }
}
