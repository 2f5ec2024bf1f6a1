// Stand-in for Unity IAP (UnityEngine.Purchasing) that answers unpaid: products are listed with prices, and a purchase fails as declined unless a test sets StandInStore.Paid.
// A paid purchase not yet confirmed is handed on again at the next initialize, as the stores do after a restart.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing {
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum PurchaseProcessingResult { Complete, Pending }

    public class ProductDefinition {
        public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
        public string id { get; private set; }
        public ProductType type { get; private set; }
    }

    /// <summary>
    /// Only the price string, currency and price exist here; Unity IAP's ProductMetadata also
    /// carries the localized title and description.
    /// </summary>
    public class ProductMetadata {
        public ProductMetadata(string priceString, string currencyCode, decimal localizedPrice) {
            localizedPriceString = priceString;
            isoCurrencyCode = currencyCode;
            this.localizedPrice = localizedPrice;
        }
        public string localizedPriceString { get; private set; }
        public string isoCurrencyCode { get; private set; }
        public decimal localizedPrice { get; private set; }
    }

    public class Product {
        internal Product(ProductDefinition definition, ProductMetadata metadata) { this.definition = definition; this.metadata = metadata; availableToPurchase = true; }
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get; internal set; }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
    }

    public class ProductCollection {
        readonly List<Product> products;
        internal ProductCollection(List<Product> products) { this.products = products; }
        public Product[] all { get { return products.ToArray(); } }
        public Product WithID(string id) { return products.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs {
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
        public Product purchasedProduct { get; private set; }
    }

    /// <summary>
    /// Only these members exist here; Unity IAP's IStoreController also offers purchases by product
    /// id string and fetching additional products.
    /// </summary>
    public interface IStoreController {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    /// <summary>
    /// Has no members in this stub, unlike Unity IAP, where GetExtension&lt;T&gt;() returns a
    /// store-specific extension.
    /// </summary>
    public interface IExtensionProvider { }

    public interface IStoreListener {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() { return instance; }
    }

    public class ConfigurationBuilder {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();
        /// <summary>
        /// The modules passed in are ignored here; in Unity IAP the module decides which store
        /// backs the purchases.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }
        public ConfigurationBuilder AddProduct(string id, ProductType type) {
            if (definitions.All(d => d.id != id)) definitions.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing {
        /// <summary>Answers the listener in the next frame, as the store would, with every product listed, then hands on the unfinished purchases.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) {
            var store = new StandInStore(listener, builder.definitions);
            Debug.Log("UnityPurchasing: initialize " + builder.definitions.Count + " products");
            Engine.Post(() => {
                // Every added definition becomes an available product, so this fails only when no
                // product was added at all, whereas Unity IAP fails this way when the store knows
                // none of them.
                if (store.products.all.Length == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                else {
                    listener.OnInitialized(store, store);
                    store.HandOnUnfinished();
                }
            });
        }
    }

    /// <summary>
    /// The store: every product costs Price in US dollars. A purchase is declined (PaymentDeclined)
    /// unless a test sets Paid; a paid one goes to ProcessPurchase with a receipt and stays unfinished until it is
    /// confirmed, kept with the player's store account (past the app's end) by product id with its receipt.
    /// </summary>
    public class StandInStore : IStoreController, IExtensionProvider {
        public static bool Paid;
        const decimal Price = 0.99m;

        static StandInStore() { Engine.Resetting += () => { Paid = false; }; }

        readonly IStoreListener listener;
        readonly ProductCollection collection;
        static readonly Dictionary<string, string> unfinished = new Dictionary<string, string>();

        internal StandInStore(IStoreListener listener, List<ProductDefinition> definitions) {
            this.listener = listener;
            collection = new ProductCollection(definitions.Select(d => new Product(d, new ProductMetadata("$0.99", "USD", Price))).ToList());
        }

        public ProductCollection products { get { return collection; } }

        public void InitiatePurchase(Product product) {
            Engine.Post(() => {
                if (product == null || !product.availableToPurchase) {
                    Debug.Log("UnityPurchasing: product unavailable");
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                }
                else if (unfinished.ContainsKey(product.definition.id)) {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending);
                }
                else if (!Paid) {
                    Debug.Log("UnityPurchasing: purchase of " + product.definition.id + " declined");
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                }
                else {
                    product.transactionID = Guid.NewGuid().ToString("N");
                    product.receipt = "{\"Store\":\"StandInStore\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"paid\"}";
                    Debug.Log("UnityPurchasing: purchase of " + product.definition.id + " paid");
                    unfinished[product.definition.id] = product.receipt;
                    Process(product);
                }
            });
        }

        internal void HandOnUnfinished() {
            foreach (Product product in collection.all.Where(p => unfinished.ContainsKey(p.definition.id))) {
                product.receipt = unfinished[product.definition.id];
                Debug.Log("UnityPurchasing: unfinished purchase of " + product.definition.id);
                Process(product);
            }
        }

        void Process(Product product) {
            if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete) unfinished.Remove(product.definition.id);
        }

        public void ConfirmPendingPurchase(Product product) {
            if (unfinished.Remove(product.definition.id)) Debug.Log("UnityPurchasing: purchase of " + product.definition.id + " confirmed");
        }
    }
}
