// Stands in for Unity IAP (UnityEngine.Purchasing): a store holding the configured products; a purchase answers unpaid unless a test sets the next one paid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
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

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() => instance;
    }

    /// <summary>Stand-in-only switches and records of the store; only tests set them.</summary>
    public static class PurchasingStandIn
    {
        /// <summary>The catalog the game's IAPProductCatalog asset would hold (the asset is not in the repo); the host or a test fills it.</summary>
        public static readonly List<ProductCatalogItem> Catalog = new List<ProductCatalogItem>();
        /// <summary>When true, the next InitiatePurchase is paid (and the switch goes back to false).</summary>
        public static bool NextPurchasePaid;
        /// <summary>Transaction IDs confirmed through ConfirmPendingPurchase (or completed at once).</summary>
        public static readonly List<string> ConfirmedTransactions = new List<string>();

        public static void Reset()
        {
            Catalog.Clear();
            ConfirmedTransactions.Clear();
            NextPurchasePaid = false;
        }
    }

    public class StoreID
    {
        public StoreID(string store, string id) { this.store = store; this.id = id; }
        public string store;
        public string id;
    }

    public class ProductCatalogItem
    {
        public string id;
        public ProductType type;
        public List<StoreID> storeIDs = new List<StoreID>();
        /// <summary>Title and price the store reports for the product.</summary>
        public string title;
        public decimal price;
        public ICollection<StoreID> allStoreIDs => storeIDs;
    }

    public class ProductCatalog
    {
        public List<ProductCatalogItem> products = new List<ProductCatalogItem>();
        public ICollection<ProductCatalogItem> allProducts => products;

        /// <summary>
        /// Copies the list, but not its items, from PurchasingStandIn.Catalog, where Unity IAP
        /// reads the catalog asset from Resources.
        /// </summary>
        public static ProductCatalog LoadDefaultCatalog() => new ProductCatalog { products = new List<ProductCatalogItem>(PurchasingStandIn.Catalog) };
    }

    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        readonly Dictionary<string, string> byStore = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (var store in stores) byStore[store] = id;
        }

        internal string For(string store) => byStore.TryGetValue(store, out var id) ? id : null;
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => byStore.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }

        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
    }

    public class ProductMetadata
    {
        public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString;
            localizedTitle = title;
            localizedDescription = description;
            isoCurrencyCode = currencyCode;
            this.localizedPrice = localizedPrice;
        }

        public string localizedPriceString { get; }
        public string localizedTitle { get; }
        public string localizedDescription { get; }
        public string isoCurrencyCode { get; }
        public decimal localizedPrice { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        /// <summary>
        /// Always true in this stub; in Unity IAP the store sets it from the products it retrieved.
        /// </summary>
        public bool availableToPurchase { get; internal set; } = true;
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        internal ProductCollection(Product[] products) { all = products; }

        public Product[] all { get; }
        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
        public Product purchasedProduct { get; }
    }

    public class ConfigurationBuilder
    {
        /// <summary>
        /// Store-specific IDs are always taken for Google Play here, whereas Unity IAP uses the ID
        /// given for the store in use.
        /// </summary>
        const string Store = "GooglePlay";
        readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        ConfigurationBuilder() { }

        /// <summary>
        /// The modules are ignored, while in Unity IAP they choose and configure the store.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();

        public HashSet<ProductDefinition> products => new HashSet<ProductDefinition>(definitions);

        public ConfigurationBuilder AddProduct(string id, ProductType type) => AddProduct(id, type, null);

        /// <summary>A later product with the same id replaces the earlier one.</summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            definitions.RemoveAll(d => d.id == id);
            definitions.Add(new ProductDefinition(id, storeIDs?.For(Store) ?? id, type));
            return this;
        }

        internal List<ProductDefinition> Definitions => definitions;
    }

    public static class UnityPurchasing
    {
        /// <summary>Answers on a later frame: OnInitialized with the configured products, or OnInitializeFailed(NoProductsAvailable) when there are none.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var definitions = builder.Definitions.ToList();
            StandInLater.Run(() =>
            {
                if (definitions.Count == 0)
                {
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                    return;
                }
                var store = new StandInStore(listener, definitions);
                listener.OnInitialized(store, store);
            });
        }
    }

    class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        readonly IStoreListener listener;
        readonly List<Product> pending = new List<Product>();

        public StandInStore(IStoreListener listener, List<ProductDefinition> definitions)
        {
            this.listener = listener;
            products = new ProductCollection(definitions.Select(d => new Product(d, MetadataFor(d.id))).ToArray());
        }

        public ProductCollection products { get; }

        /// <summary>
        /// Unlike a real store, which sends localized metadata, this always gives USD with a "$"
        /// string and uses the title as the description too. A catalog price of 4.5 shows as
        /// "$4.50", and a product missing from the catalog gets price 0 and its id as title.
        /// </summary>
        static ProductMetadata MetadataFor(string id)
        {
            var item = PurchasingStandIn.Catalog.FirstOrDefault(i => i.id == id);
            decimal price = item?.price ?? 0m;
            string title = item?.title ?? id;
            return new ProductMetadata("$" + price.ToString("0.00", CultureInfo.InvariantCulture), title, title, "USD", price);
        }

        /// <summary>On a later frame: unpaid → OnPurchaseFailed(PaymentDeclined); paid → ProcessPurchase with a receipt holding a fresh TransactionID.</summary>
        public void InitiatePurchase(Product product)
        {
            bool paid = PurchasingStandIn.NextPurchasePaid;
            PurchasingStandIn.NextPurchasePaid = false;
            StandInLater.Run(() =>
            {
                if (product == null || !products.all.Contains(product))
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                    return;
                }
                if (!paid)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                string transactionId = "GPA." + Guid.NewGuid().ToString("N");
                product.transactionID = transactionId;
                // The Payload holds the order fields directly, while a Google Play receipt's
                // Payload wraps the purchase JSON together with its signature.
                product.receipt = JsonConvert.SerializeObject(new
                {
                    Store = "GooglePlay",
                    TransactionID = transactionId,
                    Payload = JsonConvert.SerializeObject(new { orderId = transactionId, productId = product.definition.storeSpecificId, purchaseState = 0 }),
                });
                if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete)
                    PurchasingStandIn.ConfirmedTransactions.Add(transactionId);
                else
                    pending.Add(product);
            });
        }

        public void ConfirmPendingPurchase(Product product)
        {
            if (pending.Remove(product))
                PurchasingStandIn.ConfirmedTransactions.Add(product.transactionID);
        }

        public T GetExtension<T>() where T : IStoreExtension => this is T extension ? extension : default;

        /// <summary>Nothing was bought before, so nothing is restored.</summary>
        public void RestoreTransactions(Action<bool> callback) => StandInLater.Run(() => callback(true));
    }
}

namespace UnityEngine.Purchasing.Security
{
    /// <summary>Receipt validation types live here; the game imports the namespace without validating locally.</summary>
    public interface IPurchaseReceipt { }
}
