/*
 * Wraps Unity IAP for the game: a lazily created singleton loads the default product catalog,
 * starts purchases and receives the store callbacks as an IStoreListener. On iOS and Android,
 * non-subscription purchases are checked with PlayFab before the pack is granted. If the
 * ParkBeingEntered game-state event has not arrived yet, that check waits for it. Subscriptions
 * are checked on the device, from stored expiration dates and receipts passed through
 * CrossPlatformValidator, by a VIP refresh coroutine that waits for server time and the account
 * before writing the result back. Every purchase outcome ends in DispatchPurchaseSuccess, which
 * notifies listeners, consumes the matching PlayFab inventory item and confirms the pending store
 * purchase.
 */
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Debugging;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.GeneratedEnums;
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace Evrivik.RCTM.IAP
{
    /// <summary>
    /// Both the Unity IAP store listener and an event observer. The only game-state event it reacts
    /// to is ParkBeingEntered, which decides whether PlayFab validation runs at once and whether
    /// failed purchases get a retry dialog.
    /// </summary>
    public class InAppPurchaseManager : IStoreListener, IEventObserver
    {
        /// <summary>
        /// Keys read while unpacking a store receipt in ValidateReceiptWithPlayfab. PayloadKey is
        /// read from the top-level receipt JSON; the other two are read from the Android payload,
        /// which is itself JSON.
        /// </summary>
        private static readonly string PayloadKey = "Payload";
        private static readonly string JsonKey = "json";
        private static readonly string SignatureKey = "signature";

        /// <summary>
        /// Localization keys for the retry dialog that OnPurchaseFailed shows for non-cancelled
        /// failures of purchases started from PurchaseItem after the park was entered.
        /// </summary>
        private static readonly string RetryTitleLoc = "popup__purchase_canceled__title";
        private static readonly string RetryMessageLoc = "popup__purchase_canceled__message";
        private static readonly string RetryButtonLoc = "popup__purchase_canceled__button";

        public Action<bool> OnConnectedToStore;
        /// <summary>
        /// Invoked by DispatchPurchaseSuccess with the catalog product id and whether the purchase
        /// counts as successful. ProcessPurchase also subscribes OnPurchaseRestore to it for one
        /// call.
        /// </summary>
        public Action<string, bool> OnPurchaseSuccess;

        /// <summary>
        /// Set by the public PurchaseItem overload. Focus is taken from this view while a dialog is
        /// up and given back when the dialog is answered.
        /// </summary>
        private ShopView shopView;

        /// <summary>
        /// Static and assigned only in OnInitialized. The store counts as initialized only when
        /// both this field and storeExtensionProvider are non-null.
        /// </summary>
        private static IStoreController storeController;
        private static IExtensionProvider storeExtensionProvider;

        private ProductCatalog catalog;

        /// <summary>
        /// Becomes true on the first ParkBeingEntered event and is never reset in this class.
        /// ProcessPurchase validates at once only when it is true; otherwise DelayPlayfabValidation
        /// polls it. OnPurchaseFailed shows the retry dialog only when it is true.
        /// </summary>
        private bool hasBeingEnteredPark = false;
        /// <summary>
        /// isPurchasing is set just before InitiatePurchase and cleared in ProcessPurchase or
        /// OnPurchaseFailed. isRestoring is true only while an Apple restore is in flight, so
        /// ProcessPurchase can tell replayed subscription transactions apart.
        /// </summary>
        private bool isPurchasing;
        private bool isRestoring;

        /// <summary>
        /// Result of the last completed VIP refresh. The restore callback reads it to choose
        /// between the VIP announcement and the error dialog.
        /// </summary>
        public bool isVIP;
        
        /// <summary>
        /// The two subscription products are always checked in this order. Receipt and Expiration
        /// are prefixes joined to a product id to form PlayerPrefsX keys, for example Receipt +
        /// SUBSCRIPTION_VIP gives "ReceiptSubscription_VIP".
        /// </summary>
        private static readonly string SUBSCRIPTION_VIP = "Subscription_VIP";
        private static readonly string SUBSCRIPTION_VIP_599 = "Subscription_VIP_599";
        private static readonly string Receipt = "Receipt";
        private static readonly string Expiration = "Expiration";

        private static readonly string VIP = "VIP";

        
        /// <summary>
        /// PlayerPrefs key deleted by ResyncVipPopup after it moves the account's popup time.
        /// </summary>
        private static readonly string VIPPopupKey = "VIPPopup";

        /// <summary>
        /// A PlayFab error message equal to this string is handled like a successful validation.
        /// </summary>
        private static readonly string SubscriptionAlreadyTaken = "SubscriptionAlreadyTaken";

        private static readonly string subscription__vip = "subscription__vip";
        private static readonly string view__settings__restore_vip__error = "view__settings__restore_vip__error";
        private static readonly string shop__missing_purchase__message = "shop__missing_purchase__message";
        private static readonly string shop__missing_purchase__tittle = "shop__missing_purchase__tittle";
        private static readonly string generic__ok = "generic__ok";

        /// <summary>
        /// Holds the product between PlayfabConfirmPurchase and the later inventory and catalog
        /// callbacks. Each call replaces it, and PlayfabConfirmPurchaseItem reads it when the
        /// catalog request succeeds.
        /// </summary>
        private Product productToConfirm;

        private static InAppPurchaseManager instance = null;
        /// <summary>
        /// Private so that instances come only from Instance. Registering here is what routes
        /// ParkBeingEntered into HandleEvent.
        /// </summary>
        private InAppPurchaseManager()
        {
            EventSystem.Register(this, typeof(GameStateEvent));
        }

        /// <summary>
        /// Creates the single manager on first access and returns the same object afterwards.
        /// </summary>
        public static InAppPurchaseManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new InAppPurchaseManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// Unregisters from the event system and clears the static slot, so the next Instance
        /// access builds a fresh manager.
        /// </summary>
        ~InAppPurchaseManager()
        {
            EventSystem.Unregister(this, typeof(GameStateEvent));
            instance = null;
        }

        /// <summary>
        /// IsRefreshingVIP keeps more than one refresh coroutine from running at once, and
        /// AddPurchasedPack waits on it. IsWaitingForPurchaseRestore is true while a purchase made
        /// before entering the park waits for PlayFab. Refreshes stall until it clears.
        /// </summary>
        public static bool IsRefreshingVIP = false;
        public static bool IsWaitingForPurchaseRestore = false;

        public bool IsStoreInitialized()
        {
            return storeController != null && storeExtensionProvider != null;
        }

        /// <summary>
        /// Does nothing once the store is initialized. Otherwise the result arrives later through
        /// OnInitialized or OnInitializeFailed, not through a return value.
        /// </summary>
        public void ConnectToStore()
        {
            if (!IsStoreInitialized())
            {
                InitializePurchasing();
            }
        }

        private void InitializePurchasing()
        {
            if (IsStoreInitialized())
            {
                return;
            }

            // The catalog is loaded before the builder is filled, so the product ids the store
            // knows are exactly the ones in the default catalog.
            catalog = ProductCatalog.LoadDefaultCatalog();

            foreach (var product in catalog.allProducts)
            {
                DebugTools.Log("IAP InAppPurchaseManager -- InitializePurchasing -- Item: {0} = {1}", product.id, product.googlePlayProductId);
            }

            var module = StandardPurchasingModule.Instance();
            var builder = ConfigurationBuilder.Instance(module);

            IAPConfigurationHelper.PopulateConfigurationBuilder(ref builder, catalog);

            // Passes this object as the listener, so every later store callback (init, purchase,
            // failure) lands in the methods below.
            UnityPurchasing.Initialize(this, builder);
        }

        /// <summary>
        /// After the controller is stored, the first VIP refresh runs with allowRefresh true, so an
        /// expired Apple receipt can trigger one receipt refresh.
        /// </summary>
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            DebugTools.Log("IAP InAppPurchaseManager -- OnInitialized done");
            storeController = controller;
            storeExtensionProvider = extensions;

            RefreshVIPStatus(false, true, false);
        }

        /// <summary>
        /// Only logs. The controller stays null, so a later ConnectToStore call will try to
        /// initialize again.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason error)
        {
            DebugTools.LogError("IAP InAppPurchaseManager -- OnInitializeFailed error: {0}", error.ToString());
        }

        /// <summary>
        /// Returns null when the store is not initialized or when no product has the id, so callers
        /// must check for null.
        /// </summary>
        public Product GetProduct(string productId)
        {
            if (IsStoreInitialized())
            {
                return storeController.products.WithID(productId);
            }
            return null;
        }

        /// <summary>
        /// Remembers the shop view for the focus changes and retry dialog, then starts the
        /// purchase.
        /// </summary>
        public void PurchaseItem(string productID, ShopView shopView)
        {
            this.shopView = shopView;
            PurchaseItem(productID);
        }

        /// <summary>
        /// Only products the store reports as available are bought. Missing products or an
        /// uninitialized store are only logged, and no OnPurchaseSuccess call follows.
        /// </summary>
        private void PurchaseItem(string productId)
        {
            if (IsStoreInitialized())
            {
                var product = storeController.products.WithID(productId);
                if (product != null && product.availableToPurchase)
                {
                    // Set before InitiatePurchase because the store may call ProcessPurchase or
                    // OnPurchaseFailed, which read this flag, before this method returns.
                    isPurchasing = true;
                    DebugTools.Log("IAP InAppPurchaseManager -- PurchaseItem -- Item: {0} = {1}", product.definition.id, product.definition.storeSpecificId);
                    storeController.InitiatePurchase(product);
                }
                else
                {
                    DebugTools.LogError("IAP InAppPurchaseManager -- Error PurchaseItem -- Item Not Found: {0}", productId);
                }
            }
            else
            {
                DebugTools.LogError("IAP InAppPurchaseManager -- Error PurchaseItem -- Store Not Initialized");
            }
        }

        /// <summary>
        /// Reports whether the player has any trace of either subscription. The refresh and popup
        /// coroutines use it to skip all receipt work for players who never subscribed.
        /// </summary>
        public bool NeedVIPCheck()
        {
            if (NeedVIPCheckProduct(SUBSCRIPTION_VIP))
                return true;

            if (NeedVIPCheckProduct(SUBSCRIPTION_VIP_599))
                return true;

            return false;
        }

        /// <summary>
        /// True if any one of three sources exists: a live receipt on the store product, a receipt
        /// string saved by DispatchPurchaseSuccess, or a saved expiration date. The saved values
        /// still count when the store is not initialized and the product is null.
        /// </summary>
        private bool NeedVIPCheckProduct(string productId)
        {
            var product = GetProduct(productId);
            var prefReceiptString = PlayerPrefsX.GetString(Receipt + productId);
            var date = PlayerPrefsX.GetDate(Expiration + productId);

            if ((product != null && !string.IsNullOrEmpty(product.receipt)) || !string.IsNullOrEmpty(prefReceiptString) || date != null)
                return true;

            return false;
        }

        /// <summary>
        /// Starts the coroutine through CoroutineRunner and returns at once. Callers never see the
        /// VIP result directly; they see it only through isVIP and Account.
        /// </summary>
        public void RefreshVIPStatus(bool force = false, bool allowRefresh = false, bool allowTransfer = false)
        {
            CoroutineRunner.RunCoroutine(RefreshVIPStatusCoroutine(force, allowRefresh, allowTransfer));
        }

        public IEnumerator RefreshVIPStatusCoroutine(bool force = false, bool allowRefresh = false, bool allowTransfer = false)
        {
            if (!NeedVIPCheck())
            {
                yield break;
            }

            if (IsRefreshingVIP)
            {
                yield break;
            }
            // Set only after both early exits. Those exits therefore never leave the guard raised,
            // and a second caller arriving while this runs exits without doing anything.
            IsRefreshingVIP = true;

            // allowRefresh and allowTransfer are treated as exclusive, and refresh wins.
            if (allowRefresh && allowTransfer)
            {
                allowTransfer = false;
            }

            // Waits frame by frame until no pending purchase validation is in progress, server
            // time is known and the account is loaded. The subscription checks compare against
            // TimeManager time, and the result is written into Account.
            while (IsWaitingForPurchaseRestore || TimeManager.Instance.GetDateTime() == null || !Account.Instance.isLoaded)
                yield return null;
            // The second product is checked only when the first is not active, so a single active
            // subscription makes the player VIP.
            var isVIP = IsSubscriptionActive(SUBSCRIPTION_VIP, force, allowRefresh);

            if (!isVIP)
                isVIP = IsSubscriptionActive(SUBSCRIPTION_VIP_599, force, allowRefresh);

            this.isVIP = isVIP;

            if (Account.Instance.isLoaded)
            {
                // Writes to the account only when the result differs from PlayerLevel or Account.
                // Only then are the shop locker view refreshed and all coaster stats recomputed
                // with CoasterTypeEnum.None.
                if (isVIP != PlayerLevel.isVIP || isVIP != Account.Instance.VIP)
                {
                    Account.Instance.VIP = isVIP;
                    ViewManager.Instance.UpdateView(ViewEnum.ShopViewLocker);
                    BaseCoasterData.ComputeAllCoasterStats(CoasterTypeEnum.None);
                }
            }

            // Cleared last, so a refresh requested while this one ran must be requested again
            // after it finishes.
            IsRefreshingVIP = false;
        }

        /// <summary>
        /// Moves the account's VIP popup time so that it is never earlier than one month before the
        /// latest subscription date. Example: with current time T and latest date L later than T
        /// minus one month, a stored popup time earlier than L becomes L minus one month. The
        /// stored popup time is compared as UTC and written back as local time.
        /// </summary>
        public IEnumerator ResyncVipPopup()
        {
            if (!NeedVIPCheck())
            {
                yield break;
            }

            var currentSubscriberPopup = Account.Instance.VipPopup;

            if (currentSubscriberPopup != null)
            {
                var dateTime = TimeManager.Instance.GetDateTime();
                if (dateTime != null)
                {
                    var latestReceiptDateTime = GetLatestSubscriptionDate();
                    if (latestReceiptDateTime != null)
                    {
                        var latestMinusOneDay = AddSubscriptionDeltaDateTime(dateTime, -1);
                        // AddSubscriptionDeltaDateTime with -1 subtracts one month, so only
                        // subscriptions dated within the last month move the popup. Comparing two
                        // nullable values is false if either is null.
                        if (latestMinusOneDay != null && latestReceiptDateTime > latestMinusOneDay)
                        {
                            var dbDateTime = currentSubscriberPopup.Value.ToUniversalTime();
                            if (DateTime.Compare(dbDateTime, latestReceiptDateTime.Value) < 0)
                            {
                                var latestAccountDateTime = AddSubscriptionDeltaDateTime(latestReceiptDateTime, -1);
                                // Clearing VIPPopupKey after the account update stops any locally
                                // cached popup value from overriding the new account time.
                                Account.Instance.VipPopup = latestAccountDateTime.Value.ToLocalTime();
                                PlayerPrefs.DeleteKey(VIPPopupKey);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns whichever product's date is later, or null when neither has one. On a tie the
        /// SUBSCRIPTION_VIP_599 date is returned. Example: VIP at L1 and 599 at L2 later than L1
        /// gives L2.
        /// </summary>
        public DateTime? GetLatestSubscriptionDate(bool force = false, bool withReceipt = true)
        {
            var latestReceiptVip = GetLatestReceiptSubscriptionDate(SUBSCRIPTION_VIP);

            DateTime? latestReceipt999;
            latestReceipt999 = null;
            latestReceipt999 = GetLatestReceiptSubscriptionDate(SUBSCRIPTION_VIP_599);

            if (latestReceiptVip != null)
            {
                if (latestReceipt999 != null)
                {
                    if (latestReceipt999 >= latestReceiptVip)
                    {
                        return latestReceipt999;
                    }
                    else
                    {
                        return latestReceiptVip;
                    }
                }
                else
                {
                    return latestReceiptVip;
                }
            }
            else if (latestReceipt999 != null)
            {
                return latestReceipt999;
            }

            return null;

        }

        /// <summary>
        /// Looks for a date in three places, in order. First, a saved expiration that has not
        /// passed yet gives expiration minus one month, roughly the start of the current period.
        /// Second, the live product receipt is parsed, and third, the saved receipt string.
        /// Non-subscription or unknown products give null.
        /// </summary>
        public DateTime? GetLatestReceiptSubscriptionDate(string productId)
        {
            var product = GetProduct(productId);

            if (product != null && product.definition.type == ProductType.Subscription)
            {
                var receiptDate = PlayerPrefsX.GetDate(Expiration + productId);
                if (receiptDate != null)
                {
                    var dateTime = TimeManager.Instance.GetDateTime();
                    if (dateTime != null && DateTime.Compare(dateTime.Value, receiptDate.Value) <= 0)
                    {
                        // An expiration equal to the current time still counts as not passed,
                        // because the comparison uses less-than-or-equal.
                        return AddSubscriptionDeltaDateTime(receiptDate, -1);
                    }
                }

                var receipt = product.receipt;

                if (!string.IsNullOrEmpty(receipt))
                {
                    var latestReceipt = GetLatestDateTimeFromReceipt(product, receipt);
                    if (latestReceipt != null)
                    {
                        return latestReceipt;
                    }
                }

                // The saved receipt is reached only when the live receipt is empty or yields no
                // date. For example, it applies after a reinstall where the store has not handed a
                // receipt back yet.
                var receiptString = PlayerPrefsX.GetString(Receipt + product.definition.id);
                if (!string.IsNullOrEmpty(receiptString))
                {
                    var latestReceipt = GetLatestDateTimeFromReceipt(product, receiptString);
                    if (latestReceipt != null)
                    {
                        return latestReceipt;
                    }
                }

            }
            return null;

        }

        /// <summary>
        /// Validates the receipt on the device, then takes the matching entry with the latest
        /// purchase date. A Google Play receipt returns its purchase date only in the Purchased
        /// state. An Apple receipt returns it only while its expiration is not past server time.
        /// Invalid receipts are logged and give null.
        /// </summary>
        public DateTime? GetLatestDateTimeFromReceipt(Product product, string receipt)
        {
            if (!string.IsNullOrEmpty(receipt))
            {
                var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
                try
                {
                    var receipts = validator.Validate(receipt);
                    IPurchaseReceipt latestProductReceipt = null;
                    DateTime latestReceiptDate = DateTime.MinValue;
                    foreach (var productReceipt in receipts)
                    {
                        // Receipts list store-specific ids, so the match uses storeSpecificId
                        // rather than the catalog id.
                        if (productReceipt.productID == product.definition.storeSpecificId)
                        {
                            // Because the comparison uses less-than-or-equal, entries with equal
                            // purchase dates resolve to the one enumerated last.
                            if (DateTime.Compare(latestReceiptDate, productReceipt.purchaseDate) <= 0)
                            {
                                latestReceiptDate = productReceipt.purchaseDate;
                                latestProductReceipt = productReceipt;
                            }
                        }
                    }
                    if (latestProductReceipt != null)
                    {
                        var googlePlayReceipt = latestProductReceipt as GooglePlayReceipt;
                        if (googlePlayReceipt != null && googlePlayReceipt.purchaseState == GooglePurchaseState.Purchased)
                        {
                            return googlePlayReceipt.purchaseDate;
                        }

                        var appleProductReceipt = latestProductReceipt as AppleInAppPurchaseReceipt;
                        if (appleProductReceipt != null)
                        {
                            var expireDate = appleProductReceipt.subscriptionExpirationDate.ToUniversalTime();
                            var dateTime = TimeManager.Instance.GetDateTime();
                            if (dateTime != null && DateTime.Compare(dateTime.Value, expireDate) <= 0)
                            {
                                return appleProductReceipt.purchaseDate;
                            }
                        }
                    }
                }
                catch (IAPSecurityException)
                {
                    DebugTools.LogError("IAP GetLatestDateTimeFromReceipt: Invalid receipt");
                }
            }
            return null;
        }

        /// <summary>
        /// Answers in stages. A saved expiration not yet reached returns true without any
        /// validation. Otherwise the receipt is validated, but only when forced, when an expired
        /// saved date exists, or on Android. On iOS, an unforced check with no saved date returns
        /// false. An active Apple receipt saves its expiration so later checks return at the first
        /// stage.
        /// </summary>
        public bool IsSubscriptionActive(string productId, bool force = true, bool allowRefresh = true)
        {
            var product = GetProduct(productId);

            if (product != null && product.definition.type == ProductType.Subscription)
            {
                var receiptDate = PlayerPrefsX.GetDate(Expiration + productId);
                if (receiptDate != null)
                {
                    var dateTime = TimeManager.Instance.GetDateTime();
                    if (dateTime != null && DateTime.Compare(dateTime.Value, receiptDate.Value) <= 0)
                    {
                        return true;
                    }
                }

                // The live store receipt replaces the saved one when present, so the saved string
                // is used only as a fallback.
                var receiptString = PlayerPrefsX.GetString(Receipt + product.definition.id);

                if (!string.IsNullOrEmpty(product.receipt))
                {
                    receiptString = product.receipt;
                }

                if (!string.IsNullOrEmpty(receiptString))
                {
                    if (force || receiptDate != null || Application.platform == RuntimePlatform.Android)
                    {
                        var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
                        try
                        {
                            var receipts = validator.Validate(receiptString);
                            IPurchaseReceipt latestProductReceipt = null;
                            DateTime latestReceiptDate = DateTime.MinValue;
                            // Same latest-entry selection as GetLatestDateTimeFromReceipt: match
                            // on storeSpecificId, and ties go to the entry enumerated last.
                            foreach (var receipt in receipts)
                            {
                                if (receipt.productID == product.definition.storeSpecificId)
                                {
                                    if (DateTime.Compare(latestReceiptDate, receipt.purchaseDate) <= 0)
                                    {
                                        latestReceiptDate = receipt.purchaseDate;
                                        latestProductReceipt = receipt;
                                    }
                                }
                            }
                            if (latestProductReceipt != null)
                            {
                                var googlePlayReceipt = latestProductReceipt as GooglePlayReceipt;
                                // A Google Play receipt in the Purchased state counts as active
                                // with no date check, and nothing is saved for it.
                                if (googlePlayReceipt != null && googlePlayReceipt.purchaseState == GooglePurchaseState.Purchased)
                                {
                                    return true;
                                }

                                var appleProductReceipt = latestProductReceipt as AppleInAppPurchaseReceipt;
                                if (appleProductReceipt != null)
                                {
                                    var expireDate = appleProductReceipt.subscriptionExpirationDate.ToUniversalTime();
                                    var dateTime = TimeManager.Instance.GetDateTime();
                                    if (dateTime != null)
                                    {
                                        if (DateTime.Compare(dateTime.Value, expireDate) <= 0)
                                        {
                                            DebugTools.LogWholeObject("Apple Subscription is active until -> " + expireDate);
                                            // Caching the expiration lets the next call return
                                            // true from the first stage until that time passes,
                                            // skipping validation.
                                            PlayerPrefsX.SetDate(Expiration + productId, expireDate);
                                            return true;
                                        }
                                        else
                                        {
                                            // An expired Apple receipt can schedule one receipt
                                            // refresh. RefreshAppReceipt then calls
                                            // RefreshVIPStatus with allowRefresh false, so the
                                            // chain stops after that single refresh.
                                            if (allowRefresh)
                                            {
                                                CoroutineRunner.RunCoroutine(DelayRefreshAppReceipt());
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // No entry matched this product, which happens for example when
                                // the receipt lacks the subscription. A receipt refresh is
                                // scheduled under the same one-shot rule.
                                if (allowRefresh)
                                {
                                    CoroutineRunner.RunCoroutine(DelayRefreshAppReceipt());
                                }
                            }
                        }
                        catch (IAPSecurityException)
                        {
                            DebugTools.LogError("IAP Invalid receipt, not unlocking content");
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Shifts the date by the given number of months using AddMonths, and passes null through.
        /// AddMonths clamps the day, so the 31st minus one month lands on the last day of a shorter
        /// month.
        /// </summary>
        public static DateTime? AddSubscriptionDeltaDateTime(DateTime? dt, int positive = 1)
        {
            if (dt != null)
            {
                return dt.Value.AddMonths(positive);
            }
            return null;

        }

        /// <summary>
        /// Waits one frame before refreshing. The refresh coroutine that called
        /// IsSubscriptionActive has then finished and cleared IsRefreshingVIP. Without this wait,
        /// the immediate RefreshVIPStatus on non-Apple platforms would hit the guard and be
        /// dropped.
        /// </summary>
        public IEnumerator DelayRefreshAppReceipt()
        {
            yield return null;
            RefreshAppReceipt();
        }

        /// <summary>
        /// Requires an initialized store. On iPhone and macOS it asks the Apple extension for a
        /// fresh receipt. Whether a receipt comes back or not, a forced refresh with allowTransfer
        /// follows, and a failed request leads to a forced refresh without it. Other platforms
        /// refresh at once.
        /// </summary>
        public void RefreshAppReceipt()
        {
            if (!IsStoreInitialized())
            {
                DebugTools.LogError("IAP RefreshAppReceipt FAIL. Not initialized.");
                return;
            }

            if (Application.platform == RuntimePlatform.IPhonePlayer
                || Application.platform == RuntimePlatform.OSXPlayer
            )
            {
                var apple = storeExtensionProvider.GetExtension<IAppleExtensions>();
                apple.RefreshAppReceipt((receipt) =>
                {
                    if (!string.IsNullOrEmpty(receipt))
                    {
                        DebugTools.Log("IAP RefreshAppReceipt: Refresh done! " + receipt);
                        RefreshVIPStatus(true, false, true);
                    }
                    else
                    {
                        DebugTools.LogError("IAP RefreshAppReceipt: Refresh nothing.");
                        RefreshVIPStatus(true, false, true);
                    }
                }, () =>
                {
                    DebugTools.LogError("IAP RefreshAppReceipt: Refresh failed. Possibly network is unavailable or the user enters the wrong password.");
                    RefreshVIPStatus(true, false, false);
                });
            }
            else
            {
                RefreshVIPStatus(true, false, true);
            }
        }

        /// <summary>
        /// Restores purchases on Apple platforms only and logs elsewhere. While the restore runs,
        /// the loading circle is shown and isRestoring is set. Afterwards either the VIP
        /// announcement or a localized error dialog appears.
        /// </summary>
        public void RestorePurchases()
        {
            if (!IsStoreInitialized())
            {
                DebugTools.LogError("IAP RestorePurchases FAIL. Not initialized.");
                return;
            }

            if (Application.platform == RuntimePlatform.IPhonePlayer
                || Application.platform == RuntimePlatform.OSXPlayer)
            {
                var viewMan = ViewManager.Instance;

                // The loading circle is added only if not already active, so a purchase that
                // already opened it does not get a second one.
                if (!viewMan.IsActiveView(ViewEnum.LoadingCircle))
                {
                    viewMan.AddView(ViewEnum.LoadingCircle);
                }

                isRestoring = true;

                var appleExtensions = storeExtensionProvider.GetExtension<IAppleExtensions>();
                // The result flag of the callback is ignored. The dialog choice depends on isVIP
                // as it stands when the callback runs, which the restore's own subscription
                // ProcessPurchase calls feed through RefreshVIPStatus.
                appleExtensions.RestoreTransactions((result) =>
                {
                    isRestoring = false;

                    viewMan.RemoveView(ViewEnum.LoadingCircle, null, false);
                    viewMan.RemoveView(ViewEnum.LoadingView, null, false);

                    if (isVIP)
                    {
                        // giveVIP is cleared before the announcement is shown, because the VIP
                        // announcement here follows a restore and does not grant VIP.
                        AnnouncementManager.giveVIP = false;
                        AnnouncementManager.Instance.ShowAnnouncement(VIP);
                    }
                    else
                    {
                        var localization = Localization.Instance;
                        var dialog = new GameDialog(localization.GetLocalizedString(view__settings__restore_vip__error));
                        dialog.title = localization.GetLocalizedString(subscription__vip);
                        dialog.acceptButtonString = localization.GetLocalizedString(generic__ok);
                        dialog.closeButtonEnabled = true;
                        viewMan.AddView(ViewEnum.GenericGameViewLocker, dialog);
                    }
                });
            }
            else
            {
                DebugTools.LogError("IAP RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            }
        }

        /// <summary>
        /// Store callback for every purchase, including restored and redelivered ones. Returning
        /// Pending leaves the transaction open until DispatchPurchaseSuccess calls
        /// ConfirmPendingPurchase. Unity IAP delivers purchases that stay pending again on a later
        /// initialization.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs result)
        {
            bool startedFromShop = isPurchasing;

            // During an Apple restore, subscription transactions only trigger a forced VIP refresh
            // and are completed at once. They skip isPurchasing and all validation.
            if (isRestoring && result.purchasedProduct.definition.type == ProductType.Subscription)
            {
                RefreshVIPStatus(true);
                return PurchaseProcessingResult.Complete;
            }

            isPurchasing = false;

            // On iPhone and Android, non-subscription purchases go through PlayFab validation.
            // Subscriptions and other platforms take the branch below.
            if ((Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android) && result.purchasedProduct.definition.type != ProductType.Subscription)
            {
                // Validation runs at once after the park was entered. In the main park before that
                // event, the purchase is parked: refreshes wait on IsWaitingForPurchaseRestore,
                // and OnPurchaseRestore catches the result of the delayed validation. With neither
                // condition met, nothing happens and the purchase stays pending.
                if (hasBeingEnteredPark)
                {
                    ValidateWithPlayfab(result.purchasedProduct);
                }
                else if (SystemManager.IsPlayingMainPark())
                {
                    IsWaitingForPurchaseRestore = true;
                    OnPurchaseSuccess += OnPurchaseRestore;
                    CoroutineRunner.RunCoroutine(DelayPlayfabValidation(result.purchasedProduct));
                }
            }
            else if (Application.isEditor || SystemManager.IsPlayingMainPark())
            {
                // Subscriptions and non-mobile platforms are granted without PlayFab. This happens
                // only in the editor or the main park; elsewhere they fall through to Pending.
                DispatchPurchaseSuccess(result.purchasedProduct, true);
                RefreshVIPStatus(true);
                return PurchaseProcessingResult.Complete;
            }
            return PurchaseProcessingResult.Pending;
        }

        /// <summary>
        /// One-shot handler: it clears the waiting flag and unsubscribes itself before anything
        /// else, so only the next dispatched result reaches it. On success the purchased pack is
        /// found by catalog id and handed to AddPurchasedPack.
        /// </summary>
        private void OnPurchaseRestore(string productID, bool success)
        {
            IsWaitingForPurchaseRestore = false;
            OnPurchaseSuccess -= OnPurchaseRestore;

            if (success)
            {
                var shopPack = Shop.GetShopPackOfId(productID);
                if (shopPack != null)
                {
                    CoroutineRunner.RunCoroutine(AddPurchasedPack(shopPack));
                }
            }
        }

        /// <summary>
        /// Delays the "missing purchase" dialog until the game is quiet. It waits for any VIP
        /// refresh to end, then for at least 0.1 seconds with no events processing. After that it
        /// needs three consecutive frames without input, tutorial sequence, event processing or a
        /// blocked notification popup, and finally for the pack ceremony lock to release.
        /// </summary>
        private IEnumerator AddPurchasedPack(ShopPack shopPack)
        {
            while (IsRefreshingVIP)
            {
                yield return null;
            }

            bool haveAction = false;
            float lastTimeClick = Time.time;

            // Ends early on player input. Otherwise it ends once 0.1 seconds have passed and the
            // event system is idle.
            while (!haveAction && (Time.time < (lastTimeClick + 0.1f) || EventSystem.IsProcessingEvents()))
            {
                yield return null;
                haveAction = InputSystem.HaveInput();
            }

            int counter = 0;
            while (counter < 3)
            {
                // Any busy frame resets the counter to 0. For example, input on the second quiet
                // frame means three new quiet frames are needed.
                if (haveAction
                    || TutorialManager.Instance.IsInSequence
                    || EventSystem.IsProcessingEvents()
                    || !PlayerNotificationPopupManager.Instance.CanStartTuto())
                {
                    counter = 0;
                    yield return null;
                    haveAction = InputSystem.HaveInput();
                }
                else
                {
                    yield return null;
                    counter++;
                }
            }

            while (MainHUDView.triggerOpenPackCeremonyLock)
            {
                yield return null;
            }

            var viewManager = ViewManager.Instance;

            var localization = Localization.Instance;

            var dialog = new GameDialog(localization.GetLocalizedString(shop__missing_purchase__message));
            dialog.title = localization.GetLocalizedString(shop__missing_purchase__tittle);
            dialog.acceptButtonString = localization.GetLocalizedString(generic__ok);
            // Accept and close both grant the pack, so dismissing the dialog still delivers the
            // purchase.
            dialog.acceptButtonCallback = GivePack;
            dialog.acceptButtonCallbackData = shopPack;
            dialog.closeButtonCallback = GivePack;
            dialog.closeButtonCallbackData = shopPack;
            dialog.closeButtonEnabled = true;
            viewManager.AddView(ViewEnum.GenericGameViewLocker, dialog);
        }

        /// <summary>
        /// Runs Shop.GivePack as a coroutine; the payload is the ShopPack stored on the dialog.
        /// </summary>
        private void GivePack(object data)
        {
            CoroutineRunner.RunCoroutine(Shop.GivePack((ShopPack)data));
        }

        /// <summary>
        /// Store callback for failed purchases. Failures outside the park, or not started through
        /// PurchaseItem, and user cancellations are reported as unsuccessful at once. Other
        /// failures show a retry dialog, and the failure is reported only when that dialog is
        /// closed.
        /// </summary>
        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            DebugTools.LogError("IAP InAppPurchaseManager -- OnPurchaseFailed -- productID: {0}, reason: {1}", product.definition.id, failureReason.ToString());

            // This path returns before isPurchasing is cleared, so the flag keeps its value from
            // PurchaseItem.
            if (!hasBeingEnteredPark || !isPurchasing)
            {
                DispatchPurchaseSuccess(product, false);
                return;
            }

            isPurchasing = false;

            if (failureReason == PurchaseFailureReason.UserCancelled)
            {
                DispatchPurchaseSuccess(product, false);
                return;
            }

            var viewManager = ViewManager.Instance;

            viewManager.RemoveView(ViewEnum.LoadingCircle, null, false);

            var localization = Localization.Instance;
            // The dialog carries the product, so both buttons know what to retry or report.
            var dialog = new GameDialog(localization.GetLocalizedString(RetryMessageLoc));
            dialog.title = localization.GetLocalizedString(RetryTitleLoc);
            dialog.acceptButtonString = localization.GetLocalizedString(RetryButtonLoc);
            dialog.acceptButtonCallback = UI_RetryCallback;
            dialog.acceptButtonCallbackData = product;
            dialog.closeButtonCallback = UI_CloseCallback;
            dialog.closeButtonCallbackData = product;
            dialog.closeButtonEnabled = true;
            viewManager.AddView(ViewEnum.GenericGameViewLocker, dialog);

            if (shopView != null)
            {
                shopView.ViewLostFocus();
            }
        }

        /// <summary>
        /// Reacts only to ParkBeingEntered. All other game-state events and non-game-state events
        /// are ignored.
        /// </summary>
        public void HandleEvent(IComparable gameEvent, System.Object data)
        {
            if (gameEvent is GameStateEvent)
            {
                GameStateEvent castEvent = (GameStateEvent)gameEvent;
                switch (castEvent)
                {
                    case GameStateEvent.ParkBeingEntered:
                        hasBeingEnteredPark = true;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Polls once per frame until the park has been entered, then validates the purchase that
        /// ProcessPurchase held pending.
        /// </summary>
        private IEnumerator DelayPlayfabValidation(Product product)
        {
            while (!hasBeingEnteredPark)
            {
                yield return null;
            }
            ValidateWithPlayfab(product);
        }

        /// <summary>
        /// Returns the store's formatted price, or an empty string when the store is not
        /// initialized or the product is missing or unavailable.
        /// </summary>
        public string GetLocalizedPrice(string productID)
        {
            if (!IsStoreInitialized())
            {
                DebugTools.LogError("IAP InAppPurchaseManager -- GetLocalizedPrice -- Store Not Initialized");
                return string.Empty;
            }
            var product = storeController.products.WithID(productID);
            if (product != null && product.availableToPurchase)
            {
                return product.metadata.localizedPriceString;
            }
            else
            {
                DebugTools.LogError("IAP InAppPurchaseManager -- Error PurchaseItem -- Item Not Found: {0}", productID);
                return string.Empty;
            }
        }

        /// <summary>
        /// Retry button: shows the loading circle, returns focus to the shop and starts the same
        /// product again through the public overload. It then sends a purchase-fail analytics event
        /// with retry "Yes" and the current game status.
        /// </summary>
        public void UI_RetryCallback(System.Object data)
        {
            if (data is Product)
            {
                var viewManager = ViewManager.Instance;
                viewManager.AddView(ViewEnum.LoadingCircle);
                shopView.ViewGainedFocus();
                var product = (Product)data;
                PurchaseItem(product.definition.id, shopView);

                var purchaseContext = SystemManager.Instance.CurrentGameStatus.ToString();
                Dictionary<string, object> paramsAnalytics = new Dictionary<string, object>()
                {
                    {"purchaseFailProductID", product.definition.id},
                    {"purchaseRetry", "Yes"},
                    {"purchaseFailParkContext", purchaseContext}
                };
                AnalyticsWrapper.SendEvent(AnalyticsConstants.PurchaseFailEventName, paramsAnalytics);
            }
        }

        /// <summary>
        /// Close button: returns focus to the shop and reports the purchase as failed, which also
        /// confirms it with the store. It sends the same analytics event with retry "No".
        /// </summary>
        public void UI_CloseCallback(System.Object data)
        {
            if (data is Product)
            {
                shopView.ViewGainedFocus();
                var product = (Product)data;
                DispatchPurchaseSuccess(product, false);
                var purchaseContext = SystemManager.Instance.CurrentGameStatus.ToString();
                Dictionary<string, object> paramsAnalytics = new Dictionary<string, object>()
                {
                    {"purchaseFailProductID", product.definition.id},
                    {"purchaseRetry", "No"},
                    {"purchaseFailParkContext", purchaseContext}
                };
                AnalyticsWrapper.SendEvent(AnalyticsConstants.PurchaseFailEventName, paramsAnalytics);
            }
        }
        /// <summary>
        /// Asks the player, with fixed English text, whether to validate now. Yes runs
        /// ValidateWithPlayfab. No only gives focus back to the shop and leaves the purchase
        /// pending.
        /// </summary>
        private void ValidateWithPlayfabConfirmation(Product product)
        {
            var viewManager = ViewManager.Instance;
            viewManager.RemoveView(ViewEnum.LoadingCircle, null, false);

            var dialog = new GameDialog("Do you want to validate with playfab? if no, you will not receive your pack right away, you have to restart the game to restore the non-received purchase.");
            dialog.title = "Playfab validation";
            dialog.acceptButtonString = "Yes";
            dialog.acceptButtonCallback = ValidateWithPlayfabConfirmationYes;
            dialog.acceptButtonCallbackData = product;
            dialog.closeButtonCallback = ValidateWithPlayfabConfirmationNo;
            dialog.closeButtonCallbackData = product;
            dialog.closeButtonEnabled = true;
            viewManager.AddView(ViewEnum.GenericGameViewLocker, dialog);

            if (shopView != null)
            {
                shopView.ViewLostFocus();
            }
        }

        /// <summary>
        /// The loading circle and refocus happen only when a shop view is set. Validation runs
        /// either way.
        /// </summary>
        public void ValidateWithPlayfabConfirmationYes(System.Object data)
        {
            if (data is Product)
            {
                if(shopView != null)
                {
                    var viewManager = ViewManager.Instance;
                    viewManager.AddView(ViewEnum.LoadingCircle);
                    shopView.ViewGainedFocus();
                }
        
                var product = (Product)data;
                ValidateWithPlayfab(product);
            }
        }

        public void ValidateWithPlayfabConfirmationNo(System.Object data)
        {
            if (shopView != null)
            {
                shopView.ViewGainedFocus();
            }
        }

        /// <summary>
        /// Validates using the receipt currently attached to the product.
        /// </summary>
        private void ValidateWithPlayfab(Product product)
        {
            ValidateReceiptWithPlayfab(product, product.receipt);
        }

        /// <summary>
        /// Sends the store receipt to PlayFab for the current platform and reports the outcome
        /// through DispatchPurchaseSuccess. Every outcome is reported: success, a
        /// SubscriptionAlreadyTaken error, other errors, a thrown exception, an unsupported
        /// platform or no PlayFab connection. A failed outcome therefore also confirms the pending
        /// store purchase.
        /// </summary>
        private void ValidateReceiptWithPlayfab(Product product, string productReceipt)
        {
            var socialPlatformsManager = SocialPlatformsManager.Instance;
            if (socialPlatformsManager.IsPlayfabConnected())
            {
                object receiptPayload;

                // If the receipt does not decode to JSON, an empty dictionary is used, and the
                // payload sent is an empty string.
                var receiptDictionnary = (Dictionary<string, object>)MiniJson.JsonDecode(productReceipt);
                if (receiptDictionnary == null)
                {
                    receiptDictionnary = new Dictionary<string, object>();
                }

                string payload = string.Empty;
                if (receiptDictionnary.TryGetValue(PayloadKey, out receiptPayload))
                {
                    payload = (string)receiptPayload;
                }

                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    // The price is sent in hundredths, truncated to an int: a localized price of
                    // 4.99 becomes 499.
                    var iosvalidationRequest = new ValidateIOSReceiptRequest
                    {
                        ReceiptData = payload,
                        CurrencyCode = product.metadata.isoCurrencyCode,
                        PurchasePrice = (int)(product.metadata.localizedPrice * 100)
                    };

                    try
                    {
                        // The catch below covers only exceptions thrown while the request is sent.
                        // Server-side errors arrive in the error callback.
                        PlayFabClientAPI.ValidateIOSReceipt(
                            iosvalidationRequest
                          , result =>
                          {
                              DispatchPurchaseSuccess(product, true);

                              AnalyticsWrapper.SendTransactionEvent(product.definition.id, product.metadata.localizedPrice, product.metadata.isoCurrencyCode, payload, null, product.transactionID);
                          }
                          , error =>
                          {
                              DebugTools.LogError("IAP Playfab: Error failed to validateIOSReceipt:" + error.ErrorMessage);

                              // A SubscriptionAlreadyTaken error counts as a success, with the
                              // same dispatch and transaction analytics as the success callback.
                              if (error.ErrorMessage == SubscriptionAlreadyTaken)
                              {
                                  DispatchPurchaseSuccess(product, true);
                                  AnalyticsWrapper.SendTransactionEvent(product.definition.id, product.metadata.localizedPrice, product.metadata.isoCurrencyCode, payload, null, product.transactionID);
                              }
                              else
                              {
                                  SocialPlatformsUtil.displayPlayfabErrorMessage(error);
                                  Dictionary<string, object> paramsAnalytics = new Dictionary<string, object>()
                                  {
                                      {"errorPurchase", "Problem while validating with Playfab, validate ios receipt error : " + error.ErrorMessage}
                                  };
                                  AnalyticsWrapper.SendEvent(AnalyticsConstants.PurchaseErrorEventName, paramsAnalytics);

                                  DispatchPurchaseSuccess(product, false);
                              }
                          }
                        );
                    }
                    catch (Exception)
                    {
                        DebugTools.LogError("IAP Playfab exception");

                        Dictionary<string, object> paramsAnalytics = new Dictionary<string, object>()
                        {
                            {"errorPurchase", "Problem while validating with Playfab, Playfab exception on ios"}
                        };
                        AnalyticsWrapper.SendEvent(AnalyticsConstants.PurchaseErrorEventName, paramsAnalytics);

                        DispatchPurchaseSuccess(product, false);
                    }
                }
                else if (Application.platform == RuntimePlatform.Android)
                {
                    // On Android the payload is itself JSON holding the purchase JSON and its
                    // signature. A missing key leaves that field as an empty string.
                    var payloadDictionnary = (Dictionary<string, object>)MiniJson.JsonDecode(payload);
                    if (payloadDictionnary == null)
                    {
                        payloadDictionnary = new Dictionary<string, object>();
                    }
                    string googlePlayJson = string.Empty;
                    string googlePlaySignature = string.Empty;

                    if (payloadDictionnary.TryGetValue(JsonKey, out receiptPayload))
                    {
                        googlePlayJson = (string)receiptPayload;
                    }
                    if (payloadDictionnary.TryGetValue(SignatureKey, out receiptPayload))
                    {
                        googlePlaySignature = (string)receiptPayload;
                    }
                    // The same price rule applies as on iOS, but cast to uint: 4.99 becomes 499.
                    var gplayvalidationRequest = new ValidateGooglePlayPurchaseRequest
                    {
                        ReceiptJson = googlePlayJson,
                        Signature = googlePlaySignature,
                        CurrencyCode = product.metadata.isoCurrencyCode,
                        PurchasePrice = (uint)(product.metadata.localizedPrice * 100)
                    };

                    try
                    {
                        PlayFabClientAPI.ValidateGooglePlayPurchase(
                            gplayvalidationRequest
                           , result =>
                           {
                               DispatchPurchaseSuccess(product, true);

                               AnalyticsWrapper.SendTransactionEvent(product.definition.id, product.metadata.localizedPrice, product.metadata.isoCurrencyCode, googlePlayJson, googlePlaySignature, null);
                           }
                           , error =>
                           {
                               DebugTools.LogError("IAP Playfab: Error failed to ValidateGooglePlayPurchase:" + error.ErrorMessage);

                               if (error.ErrorMessage == SubscriptionAlreadyTaken)
                               {
                                   DispatchPurchaseSuccess(product, true);
                                   AnalyticsWrapper.SendTransactionEvent(product.definition.id, product.metadata.localizedPrice, product.metadata.isoCurrencyCode, googlePlayJson, googlePlaySignature, null);
                               }
                               else
                               {
                                   SocialPlatformsUtil.displayPlayfabErrorMessage(error);
                                   Dictionary<string, object> paramsAnalytics = new Dictionary<string, object>()
                                  {
                                      {"errorPurchase", "Problem while validating with Playfab, validate android receipt error : " + error.ErrorMessage}
                                  };
                                   AnalyticsWrapper.SendEvent(AnalyticsConstants.PurchaseErrorEventName, paramsAnalytics);

                                   DispatchPurchaseSuccess(product, false);
                               }
                           }
                        );
                    }
                    catch (Exception)
                    {
                        DebugTools.LogError("IAP Playfab exception");
                        Dictionary<string, object> paramsAnalytics = new Dictionary<string, object>()
                        {
                            {"errorPurchase", "Problem while validating with Playfab, Playfab exception on android"}
                        };
                        AnalyticsWrapper.SendEvent(AnalyticsConstants.PurchaseErrorEventName, paramsAnalytics);
                        DispatchPurchaseSuccess(product, false);
                    }
                }
                else
                {
                    DebugTools.LogError("IAP Playfab validation, wrong platform");
                    Dictionary<string, object> paramsAnalytics = new Dictionary<string, object>()
                        {
                            {"errorPurchase", "Problem while validating with Playfab, wrong platform"}
                        };
                    AnalyticsWrapper.SendEvent(AnalyticsConstants.PurchaseErrorEventName, paramsAnalytics);
                    DispatchPurchaseSuccess(product, false);
                }
            }
            else
            {
                DebugTools.LogError("IAP No Playfab Connection");
                Dictionary<string, object> paramsAnalytics = new Dictionary<string, object>()
                        {
                            {"errorPurchase", "Problem while validating with Playfab, Playfab not connected"}
                        };
                AnalyticsWrapper.SendEvent(AnalyticsConstants.PurchaseErrorEventName, paramsAnalytics);
                DispatchPurchaseSuccess(product, false);
            }
        }

        /// <summary>
        /// Single exit for purchase outcomes. It records subscription receipts, notifies
        /// OnPurchaseSuccess, starts the PlayFab inventory consumption and confirms the pending
        /// purchase with the store, whether or not the purchase succeeded.
        /// </summary>
        private void DispatchPurchaseSuccess(Product product, bool success)
        {
            if (product.definition.type == ProductType.Subscription)
            {
                // Success always overwrites the saved receipt. Failure saves it only when none is
                // stored, so NeedVIPCheck and the fallback receipt checks still find something to
                // validate later.
                if (success)
                {
                    PlayerPrefsX.SetString(Receipt + product.definition.id, product.receipt);
                }
                else
                {
                    var receipt = PlayerPrefsX.GetString(Receipt + product.definition.id);
                    if (string.IsNullOrEmpty(receipt))
                    {
                        PlayerPrefsX.SetString(Receipt + product.definition.id, product.receipt);
                    }
                }
            }

            // Listeners run before the store confirmation. OnPurchaseRestore removes itself here
            // during its first invocation.
            if (OnPurchaseSuccess != null)
            {
                OnPurchaseSuccess(product.definition.id, success);
            }

            PlayfabConfirmPurchase(product);

            // Needs an initialized store controller. That holds here because purchase callbacks
            // only arrive after OnInitialized.
            storeController.ConfirmPendingPurchase(product);
        }

        /// <summary>
        /// Starts an async chain: fetch the user inventory, then the catalog, then consume the
        /// matching item. Any failure in that chain goes to PlayfabConfirmPurchaseFailed.
        /// </summary>
        private void PlayfabConfirmPurchase(Product product)
        {
            productToConfirm = product;
            SocialInventoryManager.Instance.GetUserInventory(OnGetUserInventory, PlayfabConfirmPurchaseFailed);
        }

        /// <summary>
        /// The catalog is fetched only after the inventory arrives. The inventory list is captured
        /// in the closure for PlayfabConfirmPurchaseItem.
        /// </summary>
        private void OnGetUserInventory(List<ItemInstance> itemsInInventory)
        {

            Action getCatalogOnSuccess = () =>
            {
                PlayfabConfirmPurchaseItem(itemsInInventory);
            };
            SocialInventoryManager.Instance.GetCatalog(getCatalogOnSuccess, PlayfabConfirmPurchaseFailed);
        }

        /// <summary>
        /// Consumes only the first inventory item whose ItemId equals the product's store-specific
        /// id, passing 3 to ConsumeGift. If no item matches, nothing is consumed.
        /// </summary>
        private void PlayfabConfirmPurchaseItem(List<ItemInstance> itemsInInventory)
        {
            var product = productToConfirm;

            for (int i = 0, max = itemsInInventory.Count; i < max; i++)
            {
                var itemInstance = itemsInInventory[i];
                if (itemInstance.ItemId == product.definition.storeSpecificId)
                {
                    SocialInventoryManager.Instance.ConsumeGift(itemInstance.ItemInstanceId, 3);
                    break;
                }
            }
        }

        /// <summary>
        /// Inventory or catalog failures end the confirmation chain here, with no retry and no
        /// message to the player.
        /// </summary>
        private void PlayfabConfirmPurchaseFailed()
        {

        }
    }
}
