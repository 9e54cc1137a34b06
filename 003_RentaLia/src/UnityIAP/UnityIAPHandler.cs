/*
 * Connects the game to Unity IAP and routes each purchase through an external verification step
 * before any reward is granted. InitializePurchasing registers every product from the default
 * catalog, and the store reports back through OnInitialized, which stores the controller.
 * BuyProductID starts a purchase. ProcessPurchase then leaves it pending and starts a
 * LambdaIAPVerifier coroutine, whose static events come back to OnPurchaseValidSuccess (confirm,
 * then reward) or OnPurchaseValidFailure (treated as a failure). Rewards and failures go to every
 * Bundle whose productID matches, and each outcome is logged as an analytics event. The
 * RestoringPurchase flag, shared across these calls, records whether the latest delivery comes
 * from startup or restore rather than a user tap.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using System;
namespace UnityIAP
{
    public class UnityIAPHandler : MonoBehaviour, IStoreListener
    {
        // Unity IAP objects
        private IStoreController storeController;
        /// <summary>
        /// Purchasing counts as initialized only once both this and storeController are set in
        /// OnInitialized.
        /// </summary>
        private IExtensionProvider storeExtensionProvider;

        /// <summary>
        /// Set true during initialization and Apple restores, and false by BuyProductID.
        /// ProcessPurchase passes it, negated, to the verifier.
        /// </summary>
        private bool RestoringPurchase;

        /// <summary>
        /// Matching is by product id, and every bundle whose productID matches is notified,
        /// including duplicates.
        /// </summary>
        public List<Bundle> bundles;

        private static UnityIAPHandler instance = null;

        public static UnityIAPHandler Instance
        {
            get { return instance; }
        }

        void Awake()
        {
            // Each Awake overwrites the static instance, and OnDestroy does not clear it.
            instance = this;

            // The verifier events are static, so every live handler reacts to every verification
            // result. Unsubscribing in OnDestroy keeps a destroyed handler from receiving them.
            LambdaIAPVerifier.onPurchaseValid += OnPurchaseValidSuccess;
            LambdaIAPVerifier.onPurchaseInvalid += OnPurchaseValidFailure;
        }

        void OnDestroy()
        {
            LambdaIAPVerifier.onPurchaseValid -= OnPurchaseValidSuccess;
            LambdaIAPVerifier.onPurchaseInvalid -= OnPurchaseValidFailure;  
        }

        void Start() { }

        // --- IAP

        public void InitializePurchasing()
        {
            // If we have already connected to Purchasing ...
            if (IsInitialized())
            {
                // The early return relies on OnInitialized having already run.
                return;
            }

            // Purchases the store redelivers while starting up reach ProcessPurchase with this
            // flag still true.
            RestoringPurchase = true;

            // Create a builder, first passing in a suite of Unity provided stores.
            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            // Catalog Method

            var catalog = ProductCatalog.LoadDefaultCatalog();

            foreach (var product in catalog.allProducts)
            {
                // Products with store-specific ids register each id under its store name.
                // Otherwise the catalog id is used for every store.
                if (product.allStoreIDs.Count > 0)
                {
                    var ids = new IDs();
                    foreach (var storeID in product.allStoreIDs)
                    {
                        ids.Add(storeID.id, storeID.store);
                    }
                    builder.AddProduct(product.id, product.type, ids);
                }
                else
                {
                    builder.AddProduct(product.id, product.type);
                }
            }

            Debug.Log("UnityIAP: Initialized - " + catalog.allProducts.Count);

            // Initialization is asynchronous, and its result arrives at OnInitialized or
            // OnInitializeFailed.
            UnityPurchasing.Initialize(this, builder);
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            Debug.Log("UnityIAP: OnInitialized PASS");

            // Purchasing has succeeded initializing. Collect our Purchasing references.
            this.storeController = controller;
            this.storeExtensionProvider = extensions;
        }

        public Product GetProduct(string id)
        {
            // Returns null before initialization instead of throwing.
            if (storeController == null || storeController.products == null)
                return null;

            return storeController.products.WithID(id);
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            // Only logs, so the handler stays uninitialized and InitializePurchasing may be called
            // again.
            Debug.Log("UnityIAP: OnInitializeFailed InitializationFailureReason - " + error);
        }

        private bool IsInitialized()
        {
            return storeController != null && storeExtensionProvider != null;
        }

        // Click
        public void BuyProductID(string productId)
        {
            // The flag is cleared before the initialization check, so even a rejected attempt
            // marks later deliveries as user-initiated.
            RestoringPurchase = false;

            if (IsInitialized())
            {
                Product product = storeController.products.WithID(productId);
                if (product != null && product.availableToPurchase)
                {
                    Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                    storeController.InitiatePurchase(product);
                }
                else
                {
                    // The two logged booleans show whether the product was found and whether it
                    // can be bought.
                    Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase. " + 
                        (product != null) + " " + (product != null && product.availableToPurchase));
                }
            }
            else
            {
                Debug.Log("BuyProductID FAIL. Not initialized.");
            }

        }

        // Click
        public void RestorePurchases()
        {
            // If Purchasing has not yet been set up ...
            if (!IsInitialized())
            {
                // ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
                Debug.Log("RestorePurchases FAIL. Not initialized.");
                return;
            }

            // If we are running on an Apple device ... 
            if (Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.OSXPlayer)
            {
                // ... begin restoring purchases
                Debug.Log("RestorePurchases started ...");
                // Deliveries produced by the restore are then flagged like startup deliveries.
                RestoringPurchase = true;
                // Fetch the Apple store-specific subsystem.
                var apple = storeExtensionProvider.GetExtension<IAppleExtensions>();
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
                // We are not running on an Apple device. No work is necessary to restore purchases.
                Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            }
        }
        
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            // Returning Pending keeps the transaction unacknowledged until the verifier succeeds
            // and OnPurchaseValidSuccess confirms it. The coroutine runs on this MonoBehaviour, so
            // it stops if this object is destroyed. The numeric first argument is passed through
            // unchanged.
            StartCoroutine(LambdaIAPVerifier.VerifyWithLambda(16,
                                args, !RestoringPurchase));
            return PurchaseProcessingResult.Pending;
        }

        public void OnPurchaseFailed(UnityEngine.Purchasing.Product product, PurchaseFailureReason failureReason)
        {
            // The enum name becomes the reason string, matching the string-based path used for
            // verification failures.
            PurchaseFailed(product, failureReason, failureReason.ToString());
        }

        void RewardPurchase(PurchaseEventArgs args)
        {
            // The balance is read before the bundles grant their rewards, so the event can report
            // the amounts before and after.
            int prevDiamonds = Diamonds.GetDiamonds();

            foreach (Bundle bundle in bundles)
            {
                if (args.purchasedProduct.definition.id == bundle.productID)
                {
                    // Grant the reward for the successful purchase.
                    bundle.OnPuchase(new PurchaseArgs { product = args.purchasedProduct });
                }
            }
            // The counter goes up once per verified purchase, whether or not any bundle matched. A
            // GameOptions item is required in PlayerInventory.
            PlayerInventory.Instance.FindItemDataByType<GameOptions>().iap_count++;

            AdDataRequester.requestMediationData(true);

            // The JTokenWriter fills properties in the order written, so each property name must
            // be followed by exactly one value.
            JObject properties = new JObject();
            var writer = new Newtonsoft.Json.Linq.JTokenWriter(properties);
            writer.WritePropertyName("item_id");
            writer.WriteValue(args.purchasedProduct.definition.id);
            writer.WritePropertyName("item_name");
            writer.WriteValue(args.purchasedProduct.metadata.localizedTitle);
            writer.WritePropertyName("transaction_id");
            writer.WriteValue(args.purchasedProduct.transactionID);
            writer.WritePropertyName("store_product_id");
            writer.WriteValue(args.purchasedProduct.definition.storeSpecificId);
            writer.WritePropertyName("currency_code");
            writer.WriteValue(args.purchasedProduct.metadata.isoCurrencyCode);
            writer.WritePropertyName("localized_price");
            writer.WriteValue(args.purchasedProduct.metadata.localizedPrice.ToString());
            writer.WritePropertyName("localized_price_string");
            writer.WriteValue(args.purchasedProduct.metadata.localizedPriceString.ToString());
            writer.WritePropertyName("diamond_balance_before_purchase");
            writer.WriteValue(prevDiamonds);
            writer.WritePropertyName("source");
            writer.WriteValue("store");
            writer.WritePropertyName("max_level");
            // The call is expected to write the value for the max_level name just written.
            GameMetrics.Instance.getHighestLevelUnlocked(writer);
            writer.WritePropertyName("remaining_diamonds");
            writer.WriteValue(Diamonds.GetDiamonds());
            writer.WritePropertyName("remaining_energy");
            writer.WriteValue(Energy.GetEnergy());
            GameMetrics.Instance.LogEvent("iap_success", properties);
        }

        void PurchaseFailed(UnityEngine.Purchasing.Product product, PurchaseFailureReason reason, string reasonString)
        {
            // A product purchase attempt did not succeed. Check failureReason for more detail. 
            // Consider sharing this reason with the user to aid in resolving the issue.
            Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
                product.definition.storeSpecificId, reasonString));

            foreach (Bundle bundle in bundles)
            {
                if (product.definition.id == bundle.productID)
                {
                    // Bundles receive the same PurchaseArgs type as on success, with failure set
                    // and the store reason attached.
                    bundle.OnPuchase(new PurchaseArgs { product = product, failure = true, reasonForFailure = reason });
                }
            }

            // The failure event includes the reason string and the coin balance, where the success
            // event includes diamond balances.
            JObject properties = new JObject();
            var writer = new Newtonsoft.Json.Linq.JTokenWriter(properties);
            writer.WritePropertyName("item_id");
            writer.WriteValue(product.definition.id);
            writer.WritePropertyName("item_name");
            writer.WriteValue(product.metadata.localizedTitle);
            writer.WritePropertyName("transaction_id");
            writer.WriteValue(product.transactionID);
            writer.WritePropertyName("store_product_id");
            writer.WriteValue(product.definition.storeSpecificId);
            writer.WritePropertyName("currency_code");
            writer.WriteValue(product.metadata.isoCurrencyCode);
            writer.WritePropertyName("localized_price");
            writer.WriteValue(product.metadata.localizedPrice.ToString());
            writer.WritePropertyName("localized_price_string");
            writer.WriteValue(product.metadata.localizedPriceString.ToString());
            writer.WritePropertyName("source");
            writer.WriteValue("store");
            writer.WritePropertyName("reason");
            writer.WriteValue(reasonString);
            writer.WritePropertyName("max_level");
            GameMetrics.Instance.getHighestLevelUnlocked(writer);
            writer.WritePropertyName("remaining_coins");
            writer.WriteValue(Coins.GetCoins());
            writer.WritePropertyName("remaining_energy");
            writer.WriteValue(Energy.GetEnergy());
            GameMetrics.Instance.LogEvent("iap_failed", properties);

        }

        void OnPurchaseValidSuccess(PurchaseEventArgs args, string time,
                bool attemptingPurchase)
        {
            // Confirm the purchase, otherwise the store will continue to re-deliver
            // an unacknowledged purchase.
            storeController.ConfirmPendingPurchase(args.purchasedProduct);
            // The reward runs only after confirmation, so a purchase can be confirmed once and
            // rewarded once per verified delivery.
            RewardPurchase(args);
        }

        void OnPurchaseValidFailure(PurchaseEventArgs args, string reason,
            string time)
        {
            // A verification failure is reported with reason Unknown and the verifier's text. No
            // ConfirmPendingPurchase is issued on this path, so the store still sees the purchase
            // as pending.
            PurchaseFailed(args.purchasedProduct, PurchaseFailureReason.Unknown, reason);
   
        }
    }
}
