// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that answers unpaid unless a test pays; prices from the host's catalogue.
namespace UnityEngine.Purchasing
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text.Json;

    public enum ProductType
    {
        Consumable,
        NonConsumable,
    }

    public enum FakeStoreUIMode
    {
        StandardUser = 1,
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown,
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined = 5,
    }

    public enum PurchaseProcessingResult
    {
        Complete,
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController _controller, IExtensionProvider _extensions);
        void OnInitializeFailed(InitializationFailureReason _error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs _event);
        void OnPurchaseFailed(Product _product, PurchaseFailureReason _reason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product _product);
    }

    public interface IStoreExtension
    {
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RegisterPurchaseDeferredListener(Action<Product> _callback);
    }

    public class ProductDefinition
    {
        public ProductDefinition(string _id, ProductType _type)
        {
            id = _id;
            type = _type;
        }

        public string id { get; }
        public ProductType type { get; }
    }

    public class ProductMetadata
    {
        public ProductMetadata(string _priceString, string _title, string _currencyCode, decimal _localizedPrice)
        {
            localizedPriceString = _priceString;
            localizedTitle = _title;
            isoCurrencyCode = _currencyCode;
            localizedPrice = _localizedPrice;
        }

        public string localizedPriceString { get; }
        public string localizedTitle { get; }
        public string isoCurrencyCode { get; }
        public decimal localizedPrice { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition _definition, ProductMetadata _metadata, string _receipt, string _transactionID)
        {
            definition = _definition;
            metadata = _metadata;
            receipt = _receipt;
            transactionID = _transactionID;
        }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        /// <summary>
        /// Always true here; in Unity IAP it tells whether the store currently offers the product.
        /// </summary>
        public bool availableToPurchase => true;
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
        public bool hasReceipt => receipt != null;
    }

    public class ProductCollection
    {
        internal ProductCollection(Product[] _all)
        {
            all = _all;
        }

        public Product[] all { get; }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product _purchasedProduct)
        {
            purchasedProduct = _purchasedProduct;
        }

        public Product purchasedProduct { get; }
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }

        /// <summary>
        /// Set but never read: no fake-store UI is shown, whatever the mode.
        /// </summary>
        public FakeStoreUIMode useFakeStoreUIMode { get; set; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();

        /// <summary>
        /// The module is not used; the catalogue is only what AddProduct collects.
        /// </summary>
        public static ConfigurationBuilder Instance(StandardPurchasingModule _module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string _id, ProductType _type)
        {
            Products.Add(new ProductDefinition(_id, _type));
            return this;
        }
    }

    /// <summary>
    /// The store. It answers on a later frame. Nobody pays here: a purchase ends in
    /// OnPurchaseFailed, unless a test called TestPaysNextPurchase; then ProcessPurchase gets the
    /// product with a receipt. Non-consumables paid for keep their receipt in later
    /// initialisations (what a restore finds) until Engine.Reset.
    /// </summary>
    public static class UnityPurchasing
    {
        private static readonly Dictionary<string, (string Receipt, string TransactionID)> s_owned = new Dictionary<string, (string, string)>();
        private static bool s_payNext;
        private static int s_transactions;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void HookEngine()
        {
            Engine.Resetting += () =>
            {
                s_owned.Clear();
                s_payNext = false;
                s_transactions = 0;
                Prices.Clear();
                CurrencyCode = "USD";
            };
        }

        /// <summary>Host side: the store's price of each product id; products not listed cost DefaultPrice.</summary>
        public static readonly Dictionary<string, decimal> Prices = new Dictionary<string, decimal>();

        public const decimal DefaultPrice = 0.99m;

        /// <summary>Host side: the currency of the prices.</summary>
        public static string CurrencyCode { get; set; } = "USD";

        /// <summary>Test side only: the next purchase is paid.</summary>
        public static void TestPaysNextPurchase()
        {
            s_payNext = true;
        }

        public static void Initialize(IStoreListener _listener, ConfigurationBuilder _builder)
        {
            ProductDefinition[] definitions = _builder.Products.ToArray();
            Action answer = null;
            answer = () =>
            {
                // As the real one, no connection is no failure: the product list comes once it is back.
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    ServiceAnswers.Later(answer);
                    return;
                }

                if (definitions.Length == 0)
                {
                    _listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                    return;
                }

                Product[] products = definitions.Select(MakeProduct).ToArray();
                _listener.OnInitialized(new StoreController(_listener, products), new ExtensionProvider());
            };
            ServiceAnswers.Later(answer);
        }

        private static Product MakeProduct(ProductDefinition _definition)
        {
            decimal price = Prices.GetValueOrDefault(_definition.id, DefaultPrice);
            // The title is the product id and the price string is invariant, with two decimals and
            // then the code, so a price of 1.5 in EUR reads "1.50 EUR"; Unity IAP takes both,
            // localised, from the store.
            var metadata = new ProductMetadata(price.ToString("0.00", CultureInfo.InvariantCulture) + " " + CurrencyCode, _definition.id, CurrencyCode, price);
            s_owned.TryGetValue(_definition.id, out (string Receipt, string TransactionID) owned);
            return new Product(_definition, metadata, owned.Receipt, owned.TransactionID);
        }

        private static void Purchase(IStoreListener _listener, Product _product)
        {
            bool paid = s_payNext;
            s_payNext = false;
            ServiceAnswers.Later(() =>
            {
                if (!paid)
                {
                    _listener.OnPurchaseFailed(_product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }

                _product.transactionID = "STANDIN." + ++s_transactions;
                _product.receipt = JsonSerializer.Serialize(new Dictionary<string, string>
                {
                    ["Store"] = "StandInStore",
                    ["BundleId"] = Application.bundleIdentifier,
                    ["ProductID"] = _product.definition.id,
                    ["TransactionID"] = _product.transactionID,
                });
                if (_product.definition.type != ProductType.Consumable)
                    s_owned[_product.definition.id] = (_product.receipt, _product.transactionID);
                // The returned result is ignored here; in Unity IAP a Pending result keeps the
                // transaction open until ConfirmPendingPurchase.
                _listener.ProcessPurchase(new PurchaseEventArgs(_product));
            });
        }

        private sealed class StoreController : IStoreController
        {
            private readonly IStoreListener m_listener;

            public StoreController(IStoreListener _listener, Product[] _products)
            {
                m_listener = _listener;
                products = new ProductCollection(_products);
            }

            public ProductCollection products { get; }

            public void InitiatePurchase(Product _product)
            {
                // There is no check for a purchase in progress: each call gets its own answer, and
                // only the first call after TestPaysNextPurchase is paid; Unity IAP fails an
                // overlapping purchase with ExistingPurchasePending.
                Purchase(m_listener, _product);
            }
        }

        private sealed class ExtensionProvider : IExtensionProvider
        {
            private readonly IStoreExtension[] m_extensions = { new AppleExtensions() };

            public T GetExtension<T>() where T : IStoreExtension
            {
                return m_extensions.OfType<T>().First();
            }
        }

        /// <summary>Apple's extension on this store: no purchase is ever deferred, so the listener is only kept.</summary>
        private sealed class AppleExtensions : IAppleExtensions
        {
            public Action<Product> DeferredListener { get; private set; }

            public void RegisterPurchaseDeferredListener(Action<Product> _callback)
            {
                DeferredListener = _callback;
            }
        }
    }
}
