/// <summary>
/// Holds the string keys used for analytics: event names, a few payload parameter names and some
/// fixed payload values. AnalyticsWrapper looks each event name up in EventDatabase.TrackingEvents
/// before sending, so a name only produces events when the trackingEvents data lists it under the
/// same exact, case-sensitive string and marks it active. The strings themselves are what Unity
/// Analytics and DeltaDNA record. Renaming a value changes the reported event, while renaming only
/// a field does not.
/// </summary>
public class AnalyticsConstants
{
	// Standard events -- Those events are generic standard used events
	public static readonly string PurchaseEventName = "purchase";
	/// <summary>
	/// PurchaseEventName is also the gate for SendTransactionEvent: if "purchase" is inactive or
	/// the player falls outside the sample, that method skips the DeltaDNA transaction, the
	/// AppsFlyer purchase and the purchase event together.
	/// </summary>
	public static readonly string PurchaseLookEventName = "purchaseLook";
	public static readonly string PurchaseClickEventName = "purchaseClick";
	public static readonly string PurchaseFailEventName = "purchaseFail";
	public static readonly string PurchaseErrorEventName = "purchaseError";
	
	/// <summary>
	/// TransactionEventName and TransactionTypeEventValue are the first two arguments of the
	/// DeltaDNA Transaction built in SendTransactionEvent. That transaction is gated by
	/// PurchaseEventName, not by this name.
	/// </summary>
	public static readonly string TransactionEventName = "transaction";
	public static readonly string ProductIdEventParameter = "productID";
	public static readonly string ReceiptEventParameter = "transactionReceipt";
	public static readonly string SignatureEventParameter = "transactionReceiptSignature";
	public static readonly string TransactionTypeEventValue = "PURCHASE";
	/// <summary>
	/// SendTransactionEvent picks GOOGLE when running on Android and APPLE on every other platform,
	/// including the editor.
	/// </summary>
	public static readonly string TransactionServerEventApple = "APPLE";
	public static readonly string TransactionServerEventGoogle = "GOOGLE";
	
	public static readonly string CheckStoreEventName = "checkStore";
	public static readonly string InsufficientFundsEventName = "insufficientFunds";
	/// <summary>
	/// ParkGenerationEventName is sent only on the first SendParkLaunchEvents call after IsFirstRun
	/// is set true. ParkLaunchEventName is sent on every call, with wallet, park, level, VIP status
	/// and game context fields.
	/// </summary>
	public static readonly string ParkGenerationEventName = "parkGeneration";
	public static readonly string ParkLaunchEventName = "parkLaunch";
	
	/// <summary>
	/// Like the other names here, these are filtered by the same sampling on the PlayFab id unless
	/// the caller passes forceSendEvent to SendEvent.
	/// </summary>
	public static readonly string AchievementCompleteEventName = "achievementComplete";
	public static readonly string CoasterChallengeStartedEventName = "coasterChallengeStarted";
	public static readonly string CoasterChallengeEventName = "coasterChallenge";
	public static readonly string MissionCompletedEventName = "missionIsCompleted";
	public static readonly string MissionStatusUpdatedEventName = "missionStatusUpdated";
	
	public static readonly string TutoSkipEventName = "tutoSkip";
	public static readonly string TutoSequenceStartedEventName = "tutoSequenceStarted";
	public static readonly string TutoSequenceCompletedEventName = "tutoSequenceCompleted";
	
	public static readonly string UserAcceptsNotificationsEventName = "userAcceptsNotifications";
	public static readonly string CardPackOpeningEventName = "cardPackOpening";
	public static readonly string VisualQualitySettingsEventName = "visualQualitySettings";
	public static readonly string CheckHeatmapsEventName = "checkHeatmaps";
	public static readonly string CoasterCompletedEventName = "coasterCompleted";
	public static readonly string BuildingRepairEventName = "buildingRepair";
	public static readonly string ParkExpansionEventName = "parkExpansion";
	public static readonly string CardLevelUpEventName = "cardLevelUp";
	public static readonly string PlayerLevelUpEventName = "playerLevelUp";
	
	public static readonly string VideoAdSeenEventName = "videoAdSeen";
	public static readonly string UserAcceptVideoAdEventName = "userAcceptVideoAd";
	public static readonly string VideoAdErrorEventName = "videoAdError";
	public static readonly string NoVideoAdAvailableEventName = "noVideoAdAvailable";
	
	public static readonly string GamingCenterConnectedEventName = "gamingCenterConnected";
	public static readonly string GooglePlayConnectedEventName = "googlePlayConnected";
	public static readonly string FacebookConnectedEventName = "facebookConnected";
	public static readonly string SocialFriendsEventName = "socialFriends";
	public static readonly string UserAcceptFacebookEventName = "userAcceptFacebook";
	
	public static readonly string PushNotePopupEventName = "pushNotePopup";
	public static readonly string UserRatesAppEventName = "userRatesApp";
	public static readonly string GiftSentEventName = "giftIsSent";
	public static readonly string GiftReceivedEventName = "giftIsReceived";
	
	public static readonly string ToggleSeasonEventName = "toggleSeason";
	public static readonly string CheckHelpEventName = "checkHelp";
	public static readonly string CheckCreditsEventName = "checkCredits";
	public static readonly string ChangeLanguageEventName = "changeLanguage";
	
	public static readonly string MarketingCampaignEventName = "marketingCampaign";
	public static readonly string PeepTrainEventName = "peepTrain";
	
	/// <summary>
	/// SendCorruptedSaveEvent sends this name at once when the SDKs are initialized. Otherwise it
	/// queues one report per file id, and SendParkLaunchEvents sends and clears the queue.
	/// </summary>
	public static readonly string CorruptedSaveEventName = "corruptedSave";
	/// <summary>
	/// Strings ending in EventValue are never looked up in TrackingEvents. Only the eventName given
	/// to SendEvent is, so payload values like these go out as they are written.
	/// </summary>
	public static readonly string NoBackupEventValue = "No Backup";
	public static readonly string BackupRecoveredEventValue = "Backup Recovered";
	public static readonly string BackupCorruptedEventValue = "Backup Corrupted";
	public static readonly string MergeMissingPartEventValue = "Merge Missing Part";

	// Leaderboards events
	public static readonly string LeaderboardCheckEventName = "leaderboardCheck";
	public static readonly string LeaderboardTopRankEventName = "leaderboardTopRank";

	public static readonly string ColorCustomizationEventName = "colorCustomization";
	public static readonly string PhotoBoothEventName = "photobooth";
	public static readonly string ParkVisitEventName = "parkVisit";
	public static readonly string ParkVisitGiftEventName = "parkVisitGift";
	public static readonly string StoreItemEventName = "storeItem";
	public static readonly string PlaceItemEventName = "placeItem";
	public static readonly string FenceAddedEventName = "fenceAdded";
	public static readonly string ParkEditModeEnteredEventName = "parkEditModeEntered";
	public static readonly string TerraformingMenuUsedEventName = "terraformingMenuUsed";

	public static readonly string LowMemoryPopupEventName = "lowMemoryPopup";

	public static readonly string OfficeLandmarkEventName = "officeLandmarkCollect";
	public static readonly string CollectorBuildingEventName = "collectorBuildingCollected";
	public static readonly string MallLandmarkUsedEventName = "mallLandmarkUsed";
	public static readonly string MallLandmarkRefreshedEventName = "mallLandmarkRefreshed";
	public static readonly string TradingFairLandmarkUsedEventName = "tradingFairLandmarkUsed";
	public static readonly string CasinoLandmarkUsedEventName = "casinoLandmarkUsed";
	public static readonly string HelicopterLandmarkUsedEventName = "helicopterLandmarkUsed";
	public static readonly string HelicopterTimeSkippedEventName = "helicopterLandmarkTimeSkipped";
	public static readonly string SubscribeToVIPEventName = "subscribeToVIP";
	public static readonly string UnsubscribeToVIPEventName = "unsubscribeToVIP";
	public static readonly string CoasterBlueprintSavedEventName = "coasterBlueprintSaved";
	public static readonly string PremadeBlueprintPlacedEventName = "premadeBlueprintPlaced";
	/// <summary>
	/// Announcement sends VIPPopupDisplayedEventName only when the VIP announcement opens for a
	/// player who is already subscribed. Its payload carries the player level as
	/// vipPopupPlayerLevel.
	/// </summary>
	public static readonly string VIPPopupDisplayedEventName = "vipPopupDisplayed";
	public static readonly string ItemLocatorUsedEventName = "itemLocatorUsed";

	// MiniGame Events
	public static readonly string MiniGameLaunchedEventName = "miniGameLaunched";
	public static readonly string MiniGameDoneEventName = "miniGameDone";
	public static readonly string ScenarioParkLaunchEventName = "scenarioParkLaunch";
	public static readonly string ScenarioEndEventName = "scenarioEnd";
	public static readonly string ScenarioGoalCompleteEventName = "scenarioGoalComplete";
	public static readonly string ScenarioResearchEventName = "scenarioResearch";
	public static readonly string ScenarioCancelEventName = "scenarioCancel";

    // Other Event
    public static readonly string goToHubPressedEventName = "goToHubPressed";
}
