/*
 * Sends game analytics to Unity Analytics and DeltaDNA, and purchase revenue to AppsFlyer, after
 * InitializeSDKs has loaded the tracking settings and started the SDKs. Every event passes
 * ShouldSendEvent first. That check needs the SDKs started, the name active in EventDatabase, and
 * a PlayFab id whose last two hex digits fall within the sampling rate. Accepted events are
 * recorded one frame later by a coroutine. All events recorded in the same frame then share a
 * single DeltaDNA upload one frame after that. Corrupted-save reports made before initialization
 * are held in a dictionary and sent by SendParkLaunchEvents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Analytics;
using DeltaDNA;
using UnityEngine;
using Copper.Utils;
using Evrivik.RCTM.IAP;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.GameSystem;

namespace Evrivik.RCTM.Analytic
{
    public static class AnalyticsWrapper
    {
        // We collect a sampling of our players to send events to deltaDNA based on their playfabId
        private const int IdSamplingDigits = 2;
        /// <summary>
        /// Set true only at the end of InitializeSDKs and never reset, so SDK setup runs once.
        /// Until then ShouldSendEvent drops every event and SendCorruptedSaveEvent queues its
        /// reports.
        /// </summary>
        private static bool canSendEvents = false;
        private static bool isFirstRun = false;

        //UPDATE this with your deltaDNA environment key
        private static readonly string EnvironnementKey = "YOUR_DELTADNA_ENVIRONMENT_KEY";
        private static readonly string CollectURL = "https://collect.example/collect/api";
        private static readonly string EngageURL = "https://engage.example";

        private static readonly string AppsFlyerKey = "YOUR_APPSFLYER_DEV_KEY";
        private static readonly string iOSAppId = "YOUR_IOS_APP_ID";
        private static readonly string AndroidAppId = "YOUR_ANDROID_APP_ID";
        /// <summary>
        /// Filled asynchronously by the advertising id callback. Purchases reported before it
        /// answers, or when it answers empty, carry an empty purchaseAdvertisingId.
        /// </summary>
        private static string advertisingID = string.Empty;

        public static readonly string Subscription_VIP = "Subscription_VIP";
		public static readonly string Subscription_VIP_599 = "Subscription_VIP_599";
		public static readonly string NotVIPStatus = "Not VIP";
		public static readonly string VIPStatus = "VIP";
		public static readonly string PreviousVIPStatus = "Previous VIP";

		/// <summary>
		/// Keyed by file id, so only the first case reported for a file before initialization is
		/// kept.
		/// </summary>
		private static Dictionary<string, string> corruptedSaveEvents = new Dictionary<string, string>();
		/// <summary>
		/// True while a LateUpload coroutine is pending, so NeedUpload starts at most one at a
		/// time.
		/// </summary>
		private static bool needLateUpload = false;

        public static bool IsFirstRun
        {
            set { isFirstRun = value; }
        }

        public static void InitializeSDKs()
        {
            if (!canSendEvents)
            {
                advertisingID = string.Empty;
                Application.RequestAdvertisingIdentifierAsync(delegate (string advertisingId, bool trackingEnabled, string error)
                {
                    if (!string.IsNullOrEmpty(advertisingId))
                    {
                        advertisingID = advertisingId;
                    }
                }
                );
                // EventDatabase is filled before canSendEvents is set, because ShouldSendEvent
                // reads TrackingEvents as soon as the flag is true.
                EventDatabase.InitializeEventDatabase();

                AppsFlyer.setAppsFlyerKey(AppsFlyerKey);
                AppsFlyer.setAppID(Application.platform == RuntimePlatform.IPhonePlayer ? iOSAppId : AndroidAppId);
                AppsFlyer.init(AppsFlyerKey);

                DDNA.Instance.ClientVersion = Application.version;
                // The PlayFab id becomes the DeltaDNA user id, which is the same id
                // ShouldSendEvent samples on.
                DDNA.Instance.StartSDK(EnvironnementKey, CollectURL, EngageURL, TrackingId());
                canSendEvents = true;
            }
        }

        public static void SendParkLaunchEvents()
        {
            if (isFirstRun)
            {
				isFirstRun = false;
                SendEvent(AnalyticsConstants.ParkGenerationEventName);
            }

			// A current subscription reports VIP. Otherwise, any past purchase of either VIP
			// product reports Previous VIP.
			string isVip = NotVIPStatus;
			if (InAppPurchaseManager.Instance.isVIP)
			{
				isVip = VIPStatus;
			}
			else if (Shop.Instance.PurchasedPack.Contains(Subscription_VIP) || Shop.Instance.PurchasedPack.Contains(Subscription_VIP_599))
			{
				isVip = PreviousVIPStatus;
			}

			SendEvent(AnalyticsConstants.ParkLaunchEventName, new Dictionary<string, object>()
			{
				{ "softCurrency", Wallet.Instance.SoftCurrency },
				{ "hardCurrency", Wallet.Instance.HardCurrency },
				{ "heartCurrency", Wallet.Instance.HeartCurrency },
				{ "happiness", Mathf.FloorToInt(SimulationManager.Instance.GetPeepsSatisfaction()) },
				{ "parkValue", SimulationManager.Instance.ParkValue },
				{ "peepCount", SimulationManager.Instance.GetPeepsInThePark() },
				{ "parkItemCount", ParkManager.currentPark.GetTotalParkEntitiesAmount() },
				{ "emptySpace", ParkManager.currentParkManager.GetWorld().EmptyTilesAmount() },
				{ "parkLaunchPlayerLevel", Account.Instance.PlayerLevel },
				{ "parkLaunchVIPStatus", isVip },
				{ "fameCurrency", Wallet.Instance.FameCurrency },
				{ "parkLaunchParkContext", SystemManager.Instance.CurrentGameStatus.ToString() }
			});

			// Queued corrupted-save reports go through SendEvent and its filtering. The queue is
			// cleared even when those events are dropped.
			foreach (KeyValuePair<string, string> pair in corruptedSaveEvents)
			{
				SendEvent(AnalyticsConstants.CorruptedSaveEventName, new Dictionary<string, object>()
				{
					{ "corruptedFileName", pair.Key },
					{ "corruptedPlayerLevel", Account.Instance.PlayerLevel },
					{ "corruptedCase", pair.Value }
				});
			}
			corruptedSaveEvents.Clear();
		}

		public static void SendEvent(string eventName, Dictionary<string, object> payload = null, bool forceSendEvent = false)
		{
			if (ShouldSendEvent(eventName, forceSendEvent))
			{
				CoroutineRunner.RunCoroutine(SendEventAsync(eventName, payload));
			}
		}

		private static IEnumerator SendEventAsync(string eventName, Dictionary<string, object> payload)
		{
			// Waiting one frame moves the SDK calls out of the caller's frame. The payload
			// dictionary is read only then, so changes the caller makes to it before the next
			// frame are sent.
			yield return null;
			if (payload == null)
			{
				Analytics.CustomEvent(eventName);
				DDNA.Instance.RecordEvent(eventName);
				NeedUpload();
			}
			else
			{
				Analytics.CustomEvent(eventName, payload);
				DDNA.Instance.RecordEvent(eventName, payload);
				NeedUpload();
			}
		}

		private static void NeedUpload()
		{
			if (!needLateUpload)
			{
				needLateUpload = true;
				CoroutineRunner.RunCoroutine(LateUpload());
			}
		}

		private static IEnumerator LateUpload()
		{
			// The extra frame lets every event recorded in the same frame share one Upload. If
			// DeltaDNA is already uploading, no new upload is started here.
			yield return null;
			if (needLateUpload)
			{
				needLateUpload = false;
				if (!DDNA.Instance.IsUploading)
				{
					DDNA.Instance.Upload();
				}
			}
		}

		public static void SendTransactionEvent(string productId, decimal price, string currency, string receipt, string signature, string transactionId)
		{
			// The whole purchase report depends on PurchaseEventName passing ShouldSendEvent,
			// including the AppsFlyer call.
			if (ShouldSendEvent(AnalyticsConstants.PurchaseEventName))
			{
				Transaction transaction = new Transaction(
					AnalyticsConstants.TransactionEventName,
					AnalyticsConstants.TransactionTypeEventValue,
					new Product(),
					new Product().SetRealCurrency(currency, Product.ConvertCurrency(currency, price)));

				transaction.SetProductId(productId);
				transaction.SetReceipt(receipt);
				transaction.SetServer(Application.platform == RuntimePlatform.Android ? AnalyticsConstants.TransactionServerEventGoogle : AnalyticsConstants.TransactionServerEventApple);

				// The receipt signature is attached only on Android and the transaction id only on
				// iOS, each only when non-empty.
				if (Application.platform == RuntimePlatform.Android && !string.IsNullOrEmpty(signature))
				{
					transaction.SetReceiptSignature(signature);
				}
				else if (Application.platform == RuntimePlatform.IPhonePlayer && !string.IsNullOrEmpty(transactionId))
				{
					transaction.SetTransactionId(transactionId);
				}

				DDNA.Instance.RecordEvent(transaction);
				NeedUpload();

				Dictionary<string, string> appsflyerPayload = new Dictionary<string, string>()
				{
					{"af_revenue", price.ToString(CultureInfo.InvariantCulture) },
					{"af_content_id", productId },
					{"af_currency", currency }
				};
				SendAppsFlyerEvent("af_purchase", appsflyerPayload);

				// Started directly rather than through SendEvent because ShouldSendEvent has
				// already passed above. The decimal price is narrowed to float for this payload.
				CoroutineRunner.RunCoroutine(SendEventAsync(AnalyticsConstants.PurchaseEventName, new Dictionary<string, object>()
				{
					{ "purchaseProductID", productId },
					{ "purchaseCurrency", currency },
					{ "purchasePrice", (float)price },
					{ "purchasePlayerLevel", Player.Account.Instance.PlayerLevel },
					{ "purchaseAdvertisingId", advertisingID },
					{ "purchaseParkContext", SystemManager.Instance.CurrentGameStatus.ToString() }
				}));
			}
		}

		public static void SendAppsFlyerEvent(string eventName, Dictionary<string, string> payload)
		{
			if (payload == null)
			{
				payload = new Dictionary<string, string>();
			}
			AppsFlyer.trackRichEvent(eventName, payload);
		}

		public static void SendCorruptedSaveEvent(string fileId, string corruptedCase)
		{
			// After initialization the report goes out now. Before it, the report is queued for
			// SendParkLaunchEvents.
			if (canSendEvents)
			{
				SendEvent(AnalyticsConstants.CorruptedSaveEventName, new Dictionary<string, object>()
				{
					{ "corruptedFileName", fileId },
					{ "corruptedPlayerLevel", Player.Account.Instance.PlayerLevel },
					{ "corruptedCase", corruptedCase }
				});
			}
			else if (!corruptedSaveEvents.ContainsKey(fileId))
			{
				corruptedSaveEvents.Add(fileId, corruptedCase);
			}
		}

		public static bool IsDeltaDNAUploading()
		{
			return DDNA.Instance.IsUploading;
		}

		private static string TrackingId()
		{
			return Social.SocialPlatformsManager.Instance.PlayerBasicInfo.PlayfabId;
		}

		private static bool ShouldSendEvent(string eventName, bool forceSendEvent = false)
		{
			if (!canSendEvents)
				return false;

			bool shouldSendEvent;
			// A name missing from TrackingEvents counts the same as one switched off.
			if (!EventDatabase.TrackingEvents.TryGetValue(eventName, out shouldSendEvent) || !shouldSendEvent)
				return false;

			float samplingRate = EventDatabase.SamplingRate;
			string trackingId = TrackingId();
			// Empty ids and ids shorter than two characters are never sent, even with
			// forceSendEvent, which skips only the sampling step.
			if (string.IsNullOrEmpty(trackingId) || trackingId.Length < IdSamplingDigits)
				return false;

			if (forceSendEvent)
				return true;

			// The last two characters are parsed as hex and divided by 16^2 = 256. An id ending
			// "3f" gives 63/256 ≈ 0.246 and is sent when SamplingRate is at least that. An ending
			// of "00" gives 0, which passes even at rate 0, while a non-hex ending such as "zz" is
			// never sent.
			string lastDigits = trackingId.Substring(trackingId.Length - IdSamplingDigits);
			int idLastDigits;
			if (int.TryParse(lastDigits, NumberStyles.HexNumber, null, out idLastDigits))
			{
				return (((float)idLastDigits) / Mathf.Pow(16, IdSamplingDigits)) <= samplingRate;
			}

			return false;
		}
    }
}
