/*
 * Decides which popups appear after the player enters their own park, and in what order.
 * Initialize registers for GameStateEvent, restores popup dates from PlayerPrefs and, in the main
 * park, loads the catalog and then the inventory into itemsInInventory. On the first ParkEntered
 * event, OnParkEntered opens the social gift view if a gift item is held, and otherwise starts
 * DisplayNextPopupCoroutine. That coroutine shows at most one of several ranked popups or an
 * announcement, then queues a reward popup once the others close. Announcement prefabs are loaded
 * lazily from Resources into a dictionary keyed by type, and ShowValidAnnouncement limits each
 * type using dates kept in PlayerPrefs and on the account.
 */
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.IAP;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Views;
using UnityEngine;
using PlayFab.ClientModels;
using Evrivik.RCTM.ScenarioSystem;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.AI;

/// <summary>
/// A lazily created singleton reached through Instance. Initialize must run before the ParkEntered
/// event for any popup to be triggered from here.
/// </summary>
public class AnnouncementManager : IEventObserver
{
	/// <summary>
	/// Filled by OnSuccessAction and read once by OnParkEntered, which hands the whole list to the
	/// gift view.
	/// </summary>
	private List<ItemInstance> itemsInInventory = new List<ItemInstance>();
	/// <summary>
	/// Used for both Register and Unregister, so the same event set is added and removed.
	/// </summary>
	private System.Type[] eventsToListen = new System.Type[]
	{
		typeof(GameStateEvent)
	};

	/// <summary>
	/// Joined with ANNOUNCEMENT_VIEW_LIST to form the Resources path of the prefab that lists every
	/// announcement.
	/// </summary>
	private static readonly string ANNOUNCEMENT_PREFABS_PATH = "Announcements/";
	private static readonly string ANNOUNCEMENT_VIEW_LIST = "AnnouncementViewList";

	private static readonly string ParkEditCrashTitle = "view__park_editor__crash_recovery_popup__title";
	private static readonly string ParkEditCrashMessage = "view__park_editor__crash_recovery__message";
	private static readonly string SkinCardPopupTitle = "view__earn_skins__confirmation__title";
	private static readonly string SkinCardPopupMessage = "view__earn_skins__confirmation__desc";
	private static readonly string SimChangeGiftPopupTitle = "view__simulation__compensation__gift__title";
	private static readonly string SimChangeGiftPopupMessage = "view__simulation__compensation__gift__message";

	/// <summary>
	/// These amounts are both displayed in the compensation popup and granted by
	/// GiveSimulationChangeGiftCoroutine, so what is shown matches what is given.
	/// </summary>
	private const int SimChangeGiftPackAmount = 1;
	private const int SimChangeGiftHeartAmount = 200;
	private static readonly string SimChangeGiftPackId = "Pack_Special_Rides_Mini";
	
	/// <summary>
	/// These IDs are compared with Announcement.GetAnnouncementType() to pick a validation branch
	/// in ShowValidAnnouncement; the two PopupKey strings are PlayerPrefs keys.
	/// </summary>
	private static readonly string StarterPack = "SP";
	private static readonly string CoasterChallenge = "CC";
	private static readonly string DoubleRewardID = "X2";
	private static readonly string DoubleRewardPopupKey = "DoubleRewardPopup";
	private static readonly string VIPPopupKey = "VIPPopup";
	private static readonly string VIP = "VIP";
	private static readonly string SUBSCRIPTION_VIP = "Subscription_VIP";
	private static readonly string SUBSCRIPTION_VIP_599 = "Subscription_VIP_599";
	
	private static readonly string SeasonPopupDateKey = "SeasonPopup";
	private static readonly string SeasonPopupStringKey = "SeasonPopupString";
	/// <summary>
	/// Days between season popups. For example, a popup shown at noon on day 1 is allowed again
	/// once noon on day 4 is no longer in the future.
	/// </summary>
	private const int SeasonPopupRecurrence = 3;
	
	/// <summary>
	/// Public static switch checked before the monthly VIP pack is granted during the VIP
	/// announcement check.
	/// </summary>
	public static bool giveVIP = true;
	
	private DateTime? doubleRewardPopupDate;
	private DateTime? vipPopupDate;
	private DateTime? seasonPopupDate;
	/// <summary>
	/// Season name saved with the last season popup. SetSettingsFromPrefs uses it to tell whether
	/// the stored season date still applies.
	/// </summary>
	private string lastSeasonPopupKey;
	
	/// <summary>
	/// Keyed by announcement type. An empty dictionary means nothing is loaded, and every reader
	/// then calls InitializeAnnouncementPrefabs first.
	/// </summary>
	private Dictionary<string, GameObject> announcementPrefabs = new Dictionary<string, GameObject>();

	public AnnouncementManager()
	{
	}

	~AnnouncementManager() 
	{
	}

	/// <summary>
	/// Returns early when visiting a friend's park, so no event registration happens there and no
	/// popups are driven from here.
	/// </summary>
	public void Initialize()
	{
		if (SystemManager.IsVisitingFriendPark())
		{
			return;
		}
		EventSystem.Register(this, eventsToListen);
		if (SystemManager.IsPlayingMainPark())
		{
			// The gift view reads each item's contents from the catalog, so it is fetched first.
			SocialInventoryManager.Instance.GetCatalog(() => SocialInventoryManager.Instance.GetUserInventory(OnSuccessAction));
		}

		DeltaDNAHelper.RequestEngagement(DeltaDNAHelper.EngagementType.ParkLaunch);
		
		// Must run before any announcement check, because ShowValidAnnouncement relies on the
		// restored doubleRewardPopupDate and seasonPopupDate.
		SetSettingsFromPrefs();
	}

	public void SetSettingsFromPrefs() {
		doubleRewardPopupDate = PlayerPrefsX.GetDate(DoubleRewardPopupKey);
		lastSeasonPopupKey = PlayerPrefsX.GetString(SeasonPopupStringKey);
		
		// The stored season date is restored only when no season is saved or the saved one equals
		// the current season. After a season change the date stays null, so the new season's popup
		// passes at once.
		if (lastSeasonPopupKey == null || lastSeasonPopupKey.Length == 0 || lastSeasonPopupKey == SeasonalManager.Instance.SeasonEnum.ToString())
		{
			seasonPopupDate = PlayerPrefsX.GetDate(SeasonPopupDateKey);
		}
	}

	/// <summary>
	/// The parameter shadows the field, hence the explicit this. The field is cleared first so a
	/// repeated callback replaces the list rather than appending to it.
	/// </summary>
	private void OnSuccessAction(List<ItemInstance> itemsInInventory)
	{
		this.itemsInInventory.Clear();
		
		// The synthetic "Gift_Admin_Cards" entry goes first, so OnParkEntered finds a "Gift" id
		// whenever CustomGift has items, even with an empty server inventory.
		if (CustomGift.Instance.Items.Count > 0)
        {
			var item = new ItemInstance();
			item.ItemId = "Gift_Admin_Cards";
			this.itemsInInventory.Add(item);
        }

		if (itemsInInventory != null && itemsInInventory.Count > 0)
		{
			this.itemsInInventory.AddRange(itemsInInventory);
		}
	}

	/// <summary>
	/// Rebuilds the type-to-prefab map from the AnnouncementViewList component. Dictionary.Add
	/// throws if two listed prefabs report the same type. A missing container leaves the map empty,
	/// so the next caller tries loading again.
	/// </summary>
	private void InitializeAnnouncementPrefabs()
	{
		if (SystemManager.IsVisitingFriendPark())
		{
			return;
		}

		announcementPrefabs.Clear();
		GameObject container = Resources.Load<GameObject>(ANNOUNCEMENT_PREFABS_PATH + ANNOUNCEMENT_VIEW_LIST);
		if (container != null)
		{
			AnnouncementViewList list = container.GetComponent<AnnouncementViewList>();
			for (int i = 0; i < list.AnnouncementPrefabs.Count; i++)
			{
				announcementPrefabs.Add(list.AnnouncementPrefabs[i].GetAnnouncementType(), list.AnnouncementPrefabs[i].gameObject);
			}
		}
	}

	/// <summary>
	/// Only asks MemoryCleaner to free memory. The announcementPrefabs entries are kept.
	/// </summary>
	public void UnloadAnnouncements()
	{
		MemoryCleaner.CleanMemory();
	}

	/// <summary>
	/// Returns true once an AnnouncementView is queued for the given type. An unknown type or a
	/// rejected announcement returns false. Memory is released only when this call did the loading
	/// itself and the announcement was rejected.
	/// </summary>
	public bool ShowAnnouncement(string announcementStr, bool force = false)
	{
		if (SystemManager.IsVisitingFriendPark())
		{
			return false;
		}

		bool needToUnload = false;
		if (announcementPrefabs.Count == 0)
		{
			InitializeAnnouncementPrefabs();
			needToUnload = true;
		}
		GameObject temp;
		if (announcementPrefabs.TryGetValue(announcementStr, out temp))
		{
			Announcement a = temp.GetComponent<Announcement>();
			if (!ShowValidAnnouncement(a, force))
			{
				if (needToUnload)
				{
					UnloadAnnouncements();
				}
				return false;
			}
            
			ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.AnnouncementView, a);
			return true;
        }
		return false;
	}

	#region event callbacks
	private bool parkEntered = false;

	/// <summary>
	/// Acts only once. parkEntered is set before OnParkEntered runs, so later events, including any
	/// dispatched during that call, are ignored. The observer then unregisters.
	/// </summary>
	public void HandleEvent(System.IComparable gameEvent, object data)
	{
		if (parkEntered)
		{
			return;
		}
		if (gameEvent is GameStateEvent && (GameStateEvent)gameEvent == GameStateEvent.ParkEntered)
		{
			parkEntered = true;
			if (!SystemManager.IsVisitingFriendPark())
			{
				OnParkEntered();
			}
			EventSystem.Unregister(this, eventsToListen);
		}
	}

	#endregion

	#region utility

	/// <summary>
	/// Opens SocialGiftView at most once, triggered by the first item id containing "Gift", and
	/// passes the whole inventory list. When that view is active, the popup chain is not started
	/// here.
	/// </summary>
	private void OnParkEntered()
	{
		if (itemsInInventory != null && itemsInInventory.Count > 0)
		{
			for (int i = 0; i < itemsInInventory.Count; i++)
			{
				if (itemsInInventory[i].ItemId.Contains("Gift"))
				{
					SocialGiftView.SocialGiftUpdateViewData giftData = new SocialGiftView.SocialGiftUpdateViewData();
					giftData.command = SocialGiftView.SocialGiftUpdateViewCommand.InitializeSocialGiftView;
					giftData.data = itemsInInventory;
					ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.SocialGiftView, giftData);
					break;
				}
			}
		}
		
		if (!ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.SocialGiftView)) 
		{
			DisplayNextPopup();
		}

		// The photo booth card check runs whether or not the gift view opened.
		if (CardInventory.Instance.ShouldGivePhotoBoothCard())
		{
			CardInventory.Instance.GivePhotoBoothCard();
		}
	}

	/// <summary>
	/// A pending scenario level-up is celebrated first. The flag is cleared so the celebration does
	/// not replay, and the coroutine below waits until the ceremony ends.
	/// </summary>
	public void DisplayNextPopup()
	{
		if (Account.Instance.ScenarioPlayerLevelUp)
		{
			EventSystem.Dispatch<GameStateEvent>(GameStateEvent.NormalGameState);
			CelebrationManager.PlayLevelUpCelebration(Account.Instance.PlayerLevel);
			Account.Instance.ScenarioPlayerLevelUp = false;
		}

		CoroutineRunner.RunCoroutine(DisplayNextPopupCoroutine());
	}

	/// <summary>
	/// The first if/else chain shows at most one popup, in this order: title news, engagement
	/// dialog, park-editor crash recovery, new rank, then an announcement. NormalGameState is
	/// dispatched only when the chain reaches the announcement step and none is shown. The reward
	/// popups below are decided separately.
	/// </summary>
	private IEnumerator DisplayNextPopupCoroutine()
	{
		while (CelebrationManager.levelUpCeremonyOngoing)
		{
			yield return null;
		}

		if (SocialPlatformsManager.Instance.ShouldShowTitleNews())
        {
			ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.TitleNewsPopupView, SocialPlatformsManager.Instance.TitleNews);
		}
		else if (DeltaDNAHelper.ShouldShowEngagement)
        {
			DeltaDNAHelper.ShowEngagementDialog();
		}
		else if (Account.Instance.IsParkStateParkEditorMode)
        {
			ChristyMessagePopupView.MessageConfig crashRecoveryConfig = new ChristyMessagePopupView.MessageConfig();
			crashRecoveryConfig.titleId = ParkEditCrashTitle;
			crashRecoveryConfig.messageId = ParkEditCrashMessage;
			crashRecoveryConfig.OnOkPressedAction = null;
			ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.ChristyMessagePopupView, crashRecoveryConfig);
			// Cleared right after queuing so the crash recovery popup appears once.
			Account.Instance.IsParkStateParkEditorMode = false;
		}
		else if (LeaderboardsManager.Instance.ShouldShowNewRankPopup())
		{
			ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.NewRankPopupView, LeaderboardsManager.Instance.NewRankData);
		}
		else if (!ReadyToShowAnnouncement())
        {
			EventSystem.Dispatch<GameStateEvent>(GameStateEvent.NormalGameState);
		}
		
		// The simulation-change gift takes precedence over skin cards. Each branch waits, checking
		// once per frame, until none of the five listed views is active, so its popup does not
		// stack on the earlier one.
		if (Account.Instance.ShouldGiftPlayerForSimulationChange)
        {
            while (ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.AnnouncementView) ||
			       ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.CardRewardView) ||
		           ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.ChristyMessagePopupView) ||
		           ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.NewRankPopupView) ||
		           ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.TitleNewsPopupView))
            {
                yield return null;
            }

            ChristyMessagePopupView.MessageConfig config = new ChristyMessagePopupView.MessageConfig
            {
				titleId = SimChangeGiftPopupTitle,
				messageId = SimChangeGiftPopupMessage,
				OnOkPressedAction = GiveSimulationChangeGift,
				showReward = true,
				rewardHeartAmount = SimChangeGiftHeartAmount,
				rewardPackAmount = SimChangeGiftPackAmount
            };
            ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.ChristyMessagePopupView, config);
        }
        else if ((Account.Instance.ScenarioCardsToGive != null && Account.Instance.ScenarioCardsToGive.Count > 0) || ScenarioManager.Instance.ShouldGiveRewardSkin())
		{
			while (ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.AnnouncementView) ||
				   ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.CardRewardView) ||
				   ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.ChristyMessagePopupView) ||
				   ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.NewRankPopupView) ||
				   ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.TitleNewsPopupView))
			{
				yield return null;
			}
			
			ChristyMessagePopupView.MessageConfig skinCardsConfig = new ChristyMessagePopupView.MessageConfig
			{
				titleId = SkinCardPopupTitle,
				messageId = SkinCardPopupMessage,
				OnOkPressedAction = GiveSkinCards,
				showReward = true,
				rewardSkinAmount = Account.Instance.ScenarioCardsToGive.Count
			};
			ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.ChristyMessagePopupView, skinCardsConfig);
		}
	}

	private void GiveSkinCards()
	{
		CardInventory.Instance.GiveSkinCards();
	}

	private void GiveSimulationChangeGift()
	{
		CoroutineRunner.RunCoroutine(GiveSimulationChangeGiftCoroutine());
	}

	/// <summary>
	/// Opens the BigCard view, adds the hearts and plays a hearts effect from the screen centre to
	/// the HUD heart position. After two seconds it builds and opens a pack modelled on the
	/// configured pack and starts its opening ceremony.
	/// </summary>
	private IEnumerator GiveSimulationChangeGiftCoroutine()
	{
		var vManager = ViewManager.Instance;
		vManager.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.BigCard);
		
		var soundManager = SoundManager.Instance;
		soundManager.PlaySoundFX(soundManager.SoundBank.ClaimReward);
		int initialHearts = Wallet.Instance.HeartCurrency;
		Wallet.Instance.AddHeartCurrency(SimChangeGiftHeartAmount);
		var hud = ViewManager.Instance.GetActiveView<MainHUDView>(Evrivik.RCTM.GeneratedEnums.ViewEnum.ParkHUDView);
		CelebrationManager.celebrationFXManager.PlayHeartsVFX(CameraUtils.ScreenCenter, hud.GetHeartHUDPos(), hud);
		yield return new WaitForSeconds(2f);

		CardPack pack = CardPack.GetCardPackOfPackId(SimChangeGiftPackId);
		CardPack sampleCardPack = new CardPack();
		sampleCardPack.Generate(pack);
		sampleCardPack.OpenPack(true);
		CardInventory.Instance.StartOpenPackCeremony(sampleCardPack);
		// Set after StartOpenPackCeremony. The loop below ends only when other code sets this flag
		// to false, and then both HUD locks are released and BigCard is removed.
		MainHUDView.triggerOpenPackCeremonyLock = true;

		while (MainHUDView.triggerOpenPackCeremonyLock)
		{
			yield return null;
		}

		MainHUDView.triggerOpenPackCeremonyLock = false;
		MainHUDView.ceremonyLock = false;

		vManager.RemoveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.BigCard);
	}
	
	/// <summary>
	/// VIP is tried before every other type. The rest follow in dictionary enumeration order, and
	/// the first accepted announcement wins. If none is accepted, memory is released and false is
	/// returned.
	/// </summary>
	public bool ReadyToShowAnnouncement()
	{
		if (announcementPrefabs.Count == 0)
		{
			InitializeAnnouncementPrefabs();
		}

		if (ShowAnnouncement(VIP))
        {
			return true;
		}
		
		foreach (string announcementType in announcementPrefabs.Keys)
        {
			if (announcementType != VIP && ShowAnnouncement(announcementType))
			{
				return true;
			}
		}
		
		UnloadAnnouncements();
		return false;
	}

	/// <summary>
	/// force skips the onboarding tutorial check, the VIP level requirement and the VIP time limit.
	/// Each recognised type returns from its own branch. A null announcement, or a type matched by
	/// no branch, reaches the final check and is rejected.
	/// </summary>
	private bool ShowValidAnnouncement(Announcement announcement, bool force = false)
	{
		if (SystemManager.IsVisitingFriendPark())
		{
			return false;
		}

		if (!force && !TutorialManager.Instance.IsSequenceCompleted(Evrivik.RCTM.ScenarioSystem.TutorialSfsVariableId.CUTSCENE_1B_firstOnboarding))
		{
			return false;
		}

		if (announcement != null)
        {
			if (announcement.GetAnnouncementType() == CoasterChallenge)
			{
				if (!SystemManager.IsPlayingMainPark())
				{
					return false;
				}

				// The challenge popup flag is cleared whenever this branch runs, even when the
				// challenge state is not New and the announcement is rejected.
				PlayerNotificationPopupManager.needShowChallengePopup = false;
				return ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.New;
			}

			if (announcement.GetAnnouncementType() == DoubleRewardID)
            {
				if (!DoubleReward.IsDoubleRewardWeekend())
                {
					return false;
				}
				else
				{
					DateTime? currentTime = TimeManager.Instance.GetDateTime();
					DateTime? doubleRewardWeekendStarts = DoubleReward.GetDoubleRewardWeekendBeginning();
					if (currentTime != null)
					{
						DateTime popupTime = currentTime.Value.ToLocalTime();

						// The first double-reward popup ever is shown and its date saved. Later
						// popups pass only when TimeManager reports the weekend start as in the
						// future relative to the stored popup date. A missing current time or
						// weekend start rejects it.
						if (doubleRewardPopupDate == null)
						{
							PlayerPrefsX.SetDate(DoubleRewardPopupKey, popupTime);
							return true;
						}

						if (doubleRewardWeekendStarts != null)
						{
							if (TimeManager.Instance.IsDateTimeInTheFuture(doubleRewardWeekendStarts, doubleRewardPopupDate))
							{
								PlayerPrefsX.SetDate(DoubleRewardPopupKey, popupTime);
								return true;
							}
                            else
                            {
								return false;
                            }
						}
					}
				}
				return false;
			}

			if (announcement.GetAnnouncementType() == VIP)
            {
				// The Subscription_VIP pack is checked first and Subscription_VIP_599 only as a
				// fallback. Either must exist, be active and be unlocked at the player's level
				// unless force is set.
				ShopPack vipPack = Shop.GetShopPackOfId(SUBSCRIPTION_VIP);
				bool isVipPackActive = vipPack != null
					&& vipPack.isActive 
					&& (force || vipPack.levelUnlock <= Account.Instance.PlayerLevel);
				
				if (!isVipPackActive)
                {
					vipPack = Shop.GetShopPackOfId(SUBSCRIPTION_VIP_599);
					isVipPackActive = vipPack != null
									  && vipPack.isActive
									  && (force || vipPack.levelUnlock <= Account.Instance.PlayerLevel);
				}

				if (isVipPackActive)
                {
					DateTime? currentTime = TimeManager.Instance.GetDateTime();
					if (currentTime != null)
                    {
						DateTime popupTime = currentTime.Value.ToLocalTime();
						// The account's stored date is preferred over the PlayerPrefs copy.
						vipPopupDate = Account.Instance.VipPopup;

						if (vipPopupDate == null)
                        {
							vipPopupDate = PlayerPrefsX.GetDate(VIPPopupKey);
						}

						// The limit has expired when no date is known, or when the current time is
						// later than the stored date advanced by one subscription period.
						bool isLimitExpired = vipPopupDate == null ||
							TimeManager.Instance.IsDateTimeInTheFuture(
								popupTime,
								InAppPurchaseManager.AddSubscriptionDeltaDateTime(vipPopupDate, 1));

						if (isLimitExpired || force)
                        {
							if (InAppPurchaseManager.Instance.isVIP && giveVIP)
							{
								CardInventory.GiveMonthlyVIPPack();
							}
							
							// The new date is recorded on the account, and the old PlayerPrefs key
							// removed, only when the limit expired and the VIP pack was not given.
							if (isLimitExpired && !CardInventory.VIPGiven)
                            {
								Account.Instance.VipPopup = popupTime;
								PlayerPrefs.DeleteKey(VIPPopupKey);
                            }
							
							// Once the limit has expired or force is set, the popup is shown if
							// forced, if the player is VIP, if a previous date exists, or if
							// neither subscription was ever bought.
							if (force || 
								InAppPurchaseManager.Instance.isVIP || 
								vipPopupDate != null ||
								(!Shop.Instance.PurchasedPack.Contains(SUBSCRIPTION_VIP) &&
								 !Shop.Instance.PurchasedPack.Contains(SUBSCRIPTION_VIP_599)))
							{
                                return true;
							}
						}
					}
				}
				return false;
			}

			if (announcement.GetAnnouncementType() == StarterPack)
            {
				if (!SystemManager.IsPlayingMainPark())
				{
					return false;
				}
				
				// Scans progression packs 0 through 9 and accepts the first index at or after
				// NextProgressionPack that is allowed. For example, with NextProgressionPack 2 and
				// packs 1 and 3 allowed, pack 3 is chosen and NextProgressionPack becomes 4.
				for (int i = 0; i < 10; i++)
                {
					Shop.Instance.UpdateProgressionPack(i);
					if (Account.Instance.NextProgressionPack <= i && Shop.Instance.IsProgressionPackAllowed(i))
					{
						Account.Instance.NextProgressionPack = i + 1;
						return true;
					}
				}
				return false;
			}
			
			if (SeasonalManager.Instance.SeasonEnum.ToString() == announcement.GetAnnouncementType())
            {
				DateTime? currentTime = TimeManager.Instance.GetDateTime();
				if (currentTime == null)
				{
					return false;
				}

				// Shown when no date is stored, or when the stored date plus SeasonPopupRecurrence
				// days is no longer in the future. In both cases the current time and season name
				// are saved.
				if (seasonPopupDate != null)
				{
					DateTime seasonPopupExpiratedDate = seasonPopupDate.Value.AddDays(SeasonPopupRecurrence);
					if (!TimeManager.Instance.IsDateTimeInTheFuture(seasonPopupExpiratedDate))
					{
						PlayerPrefsX.SetDate(SeasonPopupDateKey, currentTime.Value);
						PlayerPrefsX.SetString(SeasonPopupStringKey, SeasonalManager.Instance.SeasonEnum.ToString());
						return true;
					}
					else
					{
						return false;
					}
				}
				else
				{
					PlayerPrefsX.SetDate(SeasonPopupDateKey, currentTime.Value);
					PlayerPrefsX.SetString(SeasonPopupStringKey, SeasonalManager.Instance.SeasonEnum.ToString());
					return true;
				}
			}
        }
		
		if (announcement == null || 
			SeasonalManager.Instance.SeasonEnum.ToString() != announcement.GetAnnouncementType() || 
			(Account.Instance.GetLastAnnouncementVersionSeen() >= announcement.GetAnnouncementVersionNumber() && 
			 Account.Instance.GetLastAnnouncementTypeSeen() == announcement.GetAnnouncementType()))
        {
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// Loads the prefab map if it is empty, then checks for an announcement keyed by the season
	/// string.
	/// </summary>
	public bool IsAnnouncementForSeasonPresent(string season) {
		if (announcementPrefabs.Count == 0) {
			InitializeAnnouncementPrefabs();
		}

		return announcementPrefabs.ContainsKey(season);
	}

	#endregion

	private static AnnouncementManager instance;

	/// <summary>
	/// Only drops the static reference, so the next Instance access builds a fresh manager that
	/// needs Initialize again.
	/// </summary>
	public void Dispose()
	{
		instance = null;
	}

	/// <summary>
	/// Creates the manager on first access and returns the same object until Dispose is called.
	/// </summary>
	public static AnnouncementManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new AnnouncementManager();
			}
			return instance;
		}
	}
}
