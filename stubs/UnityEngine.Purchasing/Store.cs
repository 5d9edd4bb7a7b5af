// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that knows the products it is given, at their catalog prices, and answers every purchase unpaid.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }

    public enum InitializationFailureReason { NoProductsAvailable }

    public enum PurchaseFailureReason { PaymentDeclined, UserCancelled }

    public enum PurchaseProcessingResult { Complete, Pending }

    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = string.IsNullOrEmpty(storeSpecificId) ? id : storeSpecificId;
            this.type = type;
        }

        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
    }

    // The price that the catalog gives the product, in US dollars, shown as a US store shows it ("$1.99"); none for a
    // product that the catalog doesn't price.
    public class ProductMetadata
    {
        internal ProductMetadata(decimal price)
        {
            localizedPrice = price;
        }

        public string localizedPriceString { get { return localizedPrice > 0 ? "$" + localizedPrice.ToString("0.00", CultureInfo.InvariantCulture) : string.Empty; } }
        public decimal localizedPrice { get; private set; }
        public string isoCurrencyCode { get { return localizedPrice > 0 ? "USD" : string.Empty; } }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, decimal price)
        {
            this.definition = definition;
            metadata = new ProductMetadata(price);
        }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        /// <summary>
        /// Always true in this stub; in Unity IAP it tells whether the store offered the product.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
        public string receipt { get; private set; }
        public string transactionID { get; private set; }
    }

    public class ProductCollection
    {
        readonly List<Product> all = new List<Product>();

        internal ProductCollection(IEnumerable<ProductDefinition> definitions, ProductCatalog catalog)
        {
            foreach (var d in definitions)
            {
                var item = catalog.products.Find(p => p.id == d.id);
                all.Add(new Product(d, item != null && item.googlePrice != null ? (decimal)item.googlePrice.num : 0m));
            }
        }

        public Product WithID(string id)
        {
            return all.Find(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }
    }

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
        void RefreshAppReceipt(Action<string> successCallback, Action errorCallback);
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public class StandardPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance() { return instance; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            // The module is ignored here; in Unity IAP it chooses the store that the builder sets
            // up.
            return new ConfigurationBuilder();
        }

        internal void Add(ProductDefinition definition)
        {
            definitions.RemoveAll(d => d.id == definition.id);
            definitions.Add(definition);
        }
    }

    public static class UnityPurchasing
    {
        // Answers at once through the listener: the products the game asked for, or a failure when it asked for none.
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.definitions.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            var store = new StandInStore(listener, builder.definitions);
            // Unlike Unity IAP, which calls back only after the store replies, OnInitialized runs
            // here before Initialize returns.
            listener.OnInitialized(store, store);
        }
    }

    // The stand-in store itself: its products priced as the catalog in the Resources folder prices them. Every purchase
    // fails as unpaid.
    public sealed class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        readonly IStoreListener listener;
        readonly ProductCollection collection;

        internal StandInStore(IStoreListener listener, IEnumerable<ProductDefinition> definitions)
        {
            this.listener = listener;
            collection = new ProductCollection(definitions, ProductCatalog.LoadDefaultCatalog());
        }

        public ProductCollection products { get { return collection; } }

        public void InitiatePurchase(Product product)
        {
            // OnPurchaseFailed runs before InitiatePurchase returns, unlike Unity IAP, where the
            // result comes back later from the store; the listener's ProcessPurchase is never
            // called by this stub.
            listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
        }

        // No purchase goes through, so none is pending.
        public void ConfirmPendingPurchase(Product product)
        {
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            return this is T ? (T)(object)this : default(T);
        }

        // No store account here: nothing to refresh or restore.
        public void RefreshAppReceipt(Action<string> successCallback, Action errorCallback)
        {
            if (errorCallback != null) errorCallback();
        }

        public void RestoreTransactions(Action<bool> callback)
        {
            if (callback != null) callback(false);
        }
    }
}
