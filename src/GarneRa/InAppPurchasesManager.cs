/*
 * Wraps Unity IAP as a singleton store listener. Awake registers the product ids set in the
 * inspector and starts initialization, and OnInitialized keeps the controller and the purchasable
 * products. SubmitPurchase starts one purchase at a time and remembers its callback. That callback
 * is answered later either by ProcessPurchase, after the receipt is validated locally and its
 * product id matched, or by OnPurchaseFailed, and both of these clear the in-progress flag.
 * Successful purchases are also reported to Google Analytics.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace GarneRa
{
    public class InAppPurchasesManager : Singleton<InAppPurchasesManager>, IStoreListener
    {
        /// <summary>
        /// Set by SubmitPurchase and cleared by ProcessPurchase or OnPurchaseFailed; while it is
        /// set, further purchases are refused.
        /// </summary>
        public bool PurchaseInProgress { get; private set; }

        public Action<Product, bool> NonConsumableRestoreCallback { get; set; }
        /// <summary>
        /// Null until OnInitialized runs, then it holds only the products the store reports as
        /// available to purchase.
        /// </summary>
        public List<Product> Products { get; private set; }

        public string[] ProductIdsConsumable;
        public string[] ProductIdsNonConsumable;
        private IStoreController m_controller;

        private IAppleExtensions m_appleExtensions;
        /// <summary>
        /// Kept after use; it is not reset once a result is reported.
        /// </summary>
        private Action<Product, bool> m_purchaseCallback;

        public bool SubmitPurchase(Product _product, [NotNull]Action<Product, bool> _callback)
        {
            // Returns false without starting anything for a null product or while another purchase
            // is pending; true only means the request was handed to the store. Must follow
            // OnInitialized, which sets the controller.
            if (_product == null)
                return false;

            if (PurchaseInProgress)
                return false;

            m_purchaseCallback = _callback;
            m_controller.InitiatePurchase(_product);
            PurchaseInProgress = true;

            return true;
        }

        public void OnInitialized(IStoreController _controller, IExtensionProvider _extensions)
        {
            m_controller = _controller;
            m_appleExtensions = _extensions.GetExtension<IAppleExtensions>();
            // Deferred Apple purchases are routed to OnDeferred, whose body is empty.
            m_appleExtensions.RegisterPurchaseDeferredListener(OnDeferred);

            Products = new List<Product>();

            if (Debug.isDebugBuild)
            {
                Debug.Log("IAP initialiased");
            }

            foreach (var item in _controller.products.all)
            {
                if (item.availableToPurchase)
                {
                    Products.Add(item);
                }
            }
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs _event)
        {
            IPurchaseReceipt[] result = null;
            var IAPSecurityExceptionCatched = false;

            try
            {
                // Validate throws IAPSecurityException when the receipt fails checking against the
                // GooglePlayTangle and AppleTangle data and the bundle identifier.
                var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.bundleIdentifier);
                result = validator.Validate(_event.purchasedProduct.receipt);
                // Despite its name, the flag is set only when Validate returns without throwing,
                // so it marks a receipt that passed validation.
                IAPSecurityExceptionCatched = true;
            }
            catch (IAPSecurityException)
            {
                Debug.Log("IAP Invalid receipt, not unlocking content");
            }

            // Success needs both a passed validation and at least one returned receipt whose
            // product id matches the purchased product.
            if (!IAPSecurityExceptionCatched || !VerifyReceipts(_event.purchasedProduct, result))
            {
                Debug.Log("Purchase Failed: " + _event.purchasedProduct.definition.id);

                if (m_purchaseCallback != null)
                    m_purchaseCallback(_event.purchasedProduct, false);
            }
            else
            {
                Debug.Log("Purchase OK: " + _event.purchasedProduct.definition.id);
                TrackPurchase(_event);

                if (m_purchaseCallback != null)
                    m_purchaseCallback(_event.purchasedProduct, true);
            }

            PurchaseInProgress = false;

            // Complete is returned on success and failure alike, so the store treats the
            // transaction as finished either way.
            return PurchaseProcessingResult.Complete;
        }

        public void TrackPurchase(PurchaseEventArgs _event)
        {
            var p = _event.purchasedProduct;

            GoogleAnalyticsV4.instance.LogTransaction(p.transactionID,
                                                          "IAPStore",
                    (double)(float)p.metadata.localizedPrice,
                    (double)((float)p.metadata.localizedPrice*.2f),
                    0,
                    p.metadata.isoCurrencyCode);

            GoogleAnalyticsV4.instance.LogItem(p.transactionID,
                                                p.metadata.localizedTitle,
                                                p.definition.id,
                                                "Consumable", 
                                                (double)(float)p.metadata.localizedPrice,
                                                1,
                                                p.metadata.isoCurrencyCode);

            GoogleAnalyticsV4.instance.LogEvent("GameEvent", "IAP_" + p.definition.id, p.definition.id, 1);
        }

        public Product GetProduct(string _productId)
        {
            // Linear search by product id; returns null when nothing matches or the product was
            // not available at initialization.
            for (var i = 0; i < Products.Count; i++)
            {
                if (Products[i].definition.id == _productId)
                    return Products[i];
            }

            return null;
        }

        public void OnPurchaseFailed(Product _product, PurchaseFailureReason _reason)
        {
            Debug.Log("Purchase failed: " + _product.definition.id + " " + _reason);

            GoogleAnalyticsV4.instance.LogEvent("GameEvent", "PurchaseFailed_" + _product.definition.id, _reason.ToString(), 1);

            // The flag is cleared before the callback runs, so the callback can start a new
            // purchase.
            PurchaseInProgress = false;

            if (m_purchaseCallback != null)
                m_purchaseCallback(_product, false);
        }

        private bool VerifyReceipts(Product _product, IPurchaseReceipt[] _result)
        {
            if (_product == null || _result == null)
                return false;

            // Null receipts in the array are skipped.
            foreach (var receipt in _result)
            {
                if (receipt != null && receipt.productID == _product.definition.id)
                    return true;
            }

            return false;
        }

        public void OnInitializeFailed(InitializationFailureReason _error)
        {
            Debug.Log("Billing failed to initialize!");
            // Only these three reasons get their own message; any other reason is logged only by
            // the line above.
            switch (_error)
            {

                case InitializationFailureReason.AppNotKnown:
                    Debug.LogError("Is your App correctly uploaded on the relevant publisher console?");
                    break;
                case InitializationFailureReason.PurchasingUnavailable:
                    Debug.Log("Billing disabled!");
                    break;
                case InitializationFailureReason.NoProductsAvailable:
                    Debug.Log("No products available for purchase!");
                    break;
            }
        }

        public void RestoreTransactions([NotNull]Action<bool> _callback)
        {
            // Reports failure at once without contacting the store.
            _callback(false);
        }

        void Awake()
        {
            var module = StandardPurchasingModule.Instance();
            module.useFakeStoreUIMode = FakeStoreUIMode.StandardUser;
            var builder = ConfigurationBuilder.Instance(module);

            for (var i = 0; i < ProductIdsConsumable.Length; i++)
            {
                builder.AddProduct(ProductIdsConsumable[i], ProductType.Consumable);
            }

            for (var i = 0; i < ProductIdsNonConsumable.Length; i++)
            {
                builder.AddProduct(ProductIdsNonConsumable[i], ProductType.NonConsumable);
            }

            // Initialization is asynchronous; this object later receives OnInitialized or
            // OnInitializeFailed.
            UnityPurchasing.Initialize(this, builder);
        }

        void OnDeferred(Product _product)
        {
        }
    }
}
