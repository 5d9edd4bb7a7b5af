/*
 * Runs the gift pickups placed on park entities while the player visits a friend's park. Gifts are
 * limited to nbOfGifts per friend and 25 in total until the gift timer expires. MakeGiftRain loads
 * giftingInfo and places currency gifts, at most one of them a card pack. CollectGift pays a gift
 * out, schedules a delayed Reassignation while bonus gifts remain, updates the counters and HUD,
 * and saves on the next frame. visitedFriendId must be set and MakeGiftRain run before
 * CollectGift, UpdateUI or the analytics call, because they all read giftingInfo.
 */
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.Debugging;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VisitingGiftManager
{
	private int nbOfGifts = 5; // number of possible gifts at a time during a visit

	/// <summary>
	/// A single WaitForSeconds instance is reused by every Reassignation coroutine.
	/// </summary>
	private WaitForSeconds reasignationDelay = new WaitForSeconds(2.0f);

	private List<FriendCollectData> collectData = new List<FriendCollectData>();
	private Dictionary<ParkEntity, FriendCollectData> gifts = new Dictionary<ParkEntity, FriendCollectData>();
	private List<ParkEntity> possibleGiftTargets;
	/// <summary>
	/// Gifts still owed after placement; each collection with a positive value spawns one
	/// reassigned gift.
	/// </summary>
	private int bonusGifts;
	private PlayerGiftingInfo giftingInfo = new PlayerGiftingInfo();
	private float cardChances;
	private ParkEntity[] chosenOnes;

	private const string PARK_ENTITY_MARKER_PATH = "Billboards/ParkEntityIconMarkerUI";
	private UnityEngine.GameObject cachedResourceMarker;

	/// <summary>
	/// The entity holding the card pack; it has no entry in gifts, which is how CollectGift tells
	/// it apart.
	/// </summary>
	private ParkEntity cardGiver;
	public string visitedFriendId;
	private int totalGiftWeight;
	/// <summary>
	/// Set once a card gift is placed; after that, Reassignation always uses a zero card chance.
	/// </summary>
	private bool cardsAreAssigned = false;

	public GameObject CachedResourceMarker
	{
		get
		{
			if (cachedResourceMarker == null)
			{
				cachedResourceMarker = Resources.Load<GameObject>(PARK_ENTITY_MARKER_PATH);
			}

			return cachedResourceMarker;
		}
	}

	private static VisitingGiftManager instance;

	public static VisitingGiftManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new VisitingGiftManager();
			}
			return instance;
		}
	}

	VisitingGiftManager()
	{
	}

	public void MakeGiftRain()
	{
		// Cleared first so that the gifts.Add calls in CreateGift do not collide with entries from
		// an earlier rain.
		gifts.Clear();

		int nbOfVisitGifts = 0;
		int total = 0;

		// Checks playerGiftingInfo to see how many visit gifts the player has collected today
		giftingInfo.Load();

		cardChances = 0f;

		bool shouldGiveCards = false;

		// The chance is indexed by how many friends have already given rewards; past the end of
		// the table it is 100, so cards are certain.
		if (giftingInfo.nbRewardReceivedByPlayerId.Count < SocialPlatformsManager.Instance.visitCardChances.Length)
		{
			cardChances = SocialPlatformsManager.Instance.visitCardChances[giftingInfo.nbRewardReceivedByPlayerId.Count];
		}
		else
		{
			cardChances = 100f;
		}

		if (!giftingInfo.hasReceivedVisitingCards)
		{
			float random = RandomNumberGenerator.Instance.Range(0f, 1f) * 100f;
			shouldGiveCards = random <= cardChances;
		}

		// Checks if last visit gift timer is done
		TimeSpan? difference = null;
		// Remaining time = reward stamp + giftTimer hours − now; with a 24-hour timer, a stamp at
		// 10:00 and now 11:00 the next day gives −1h, which resets the tracking.
		DateTime? now = TimeManager.Instance.GetDateTime();
		var visitGiftTimer = JsonUtilityX.String2DateTime(giftingInfo.visitRewardDateTime);
		if (now.HasValue && visitGiftTimer.HasValue)
		{
			difference = visitGiftTimer.Value.AddHours(SocialInventoryManager.Instance.giftingData.giftTimer).Subtract(now.Value);
		}

		if (difference.HasValue)
		{
			if (difference.Value.TotalSeconds <= 0)
			{
				giftingInfo.ResetVisitingRewards(); // resets visit gift tracking data
			}
		}

		int nbOfRewards;

		// Checks to see how many visit gifts were collected for this player
		if (giftingInfo.nbRewardReceivedByPlayerId != null && giftingInfo.nbRewardReceivedByPlayerId.TryGetValue(visitedFriendId, out nbOfRewards))
		{
			nbOfVisitGifts = nbOfRewards;
		}

		// Bail out if maximums have been reached
		if (giftingInfo.nbOfRewardsReceivedTotal >= 25 || nbOfVisitGifts >= nbOfGifts)
		{
			return;
		}

		// Gets list from playerDb
		collectData = GameDataManager.GetListFromDatabase<FriendCollectData>("FriendCollect", true, GameStatus.MainPark);
		// Heart gifts are left out of the weight until the first heart is received, matching the
		// skip in AssignGift.
		totalGiftWeight = 0;

		// Calculates total weight of each possible gift
		for (int i = 0, l = collectData.Count; i < l; ++i)
		{
			if(Account.Instance.HasReceivedFirstHeart == false && collectData[i].currencyType == CurrencyTypeEnum.Heart)
			{
				continue;
			}

			totalGiftWeight += collectData[i].weight;
		}

		// Calculates total number of possible gifts at the moment, limited by maximum allowed
		total = ((nbOfGifts - nbOfVisitGifts) < (25 - giftingInfo.nbOfRewardsReceivedTotal)) ? (nbOfGifts - nbOfVisitGifts) : (25 - giftingInfo.nbOfRewardsReceivedTotal);

		// Get all ParkEntities in the park, get the ones we are able to give a gift from
		possibleGiftTargets = ParkManager.currentPark.GetParkEntities();

		if (possibleGiftTargets != null)
		{
			chosenOnes = new ParkEntity[nbOfGifts];

			bonusGifts = total;

			int j = 0;

			// Creates the gifts and set which parkEntities are open and gift-giving-able
			foreach (ParkEntity parkEntity in possibleGiftTargets)
			{
				// Taking already opened BYO, FlatRides and Restos the player has a ride on
				if (parkEntity.parkEntityData.cardType == CardTypeEnum.BYO && parkEntity.IsOpen && parkEntity.ConnectedToEntrance ||
						(parkEntity.parkEntityData.cardType == CardTypeEnum.FlatRide || parkEntity.parkEntityData.cardType == CardTypeEnum.Resto || parkEntity.parkEntityData.cardType == CardTypeEnum.Shop) && parkEntity.ConnectedToEntrance)
				{
					chosenOnes[j] = parkEntity;

					CreateGift(shouldGiveCards, chosenOnes[j]);

					// Clearing the flag after the first gift means at most one card pack is placed
					// per rain.
					if (shouldGiveCards)
					{
						shouldGiveCards = false;
					}

					++j;
					--bonusGifts;

					// If fewer eligible entities exist than total, the loop ends first and
					// bonusGifts keeps the shortfall for later reassignment.
					if (j == total)
					{
						break;
					}
				}
			}
		}
	}

	private FriendCollectData AssignGift()
	{
		FriendCollectData giftData = new FriendCollectData();
		float lowLimit = 0f;

		float random = RandomNumberGenerator.Instance.Range(0f, 1f) * 100f;

		foreach (FriendCollectData item in collectData)
		{
			if(item.currencyType == CurrencyTypeEnum.Heart && Account.Instance.HasReceivedFirstHeart == false)
			{
				continue;
			}

			// The roll picks a cumulative slice: weights 30/50/20 give ranges (0,30], (30,80],
			// (80,100], so 65 selects the second; if no range matches, the empty FriendCollectData
			// made above is returned.
			float chances = ((float)item.weight / totalGiftWeight) * 100f;

			if (random > lowLimit && random <= (chances + lowLimit))
			{
				giftData = item;
				break;
			}
			lowLimit += chances;
		}
		return giftData;
	}

	private IEnumerator Reassignation(ParkEntity parkEntity)
	{
		yield return reasignationDelay;

		// Once a pack has been placed, or received (as saved), reassigned gifts use a 0 card chance.
		if (!cardsAreAssigned && !giftingInfo.hasReceivedVisitingCards)
		{
			// The counters already include the visited friend, because CollectGift updates them
			// before this delay ends; the table is indexed with Count − 1.
			if (giftingInfo.nbRewardReceivedByPlayerId.Count - 1 < SocialPlatformsManager.Instance.visitCardChances.Length)
			{
				cardChances = SocialPlatformsManager.Instance.visitCardChances[giftingInfo.nbRewardReceivedByPlayerId.Count - 1];
			}
			else
			{
				cardChances = 100f;
			}
		}
		else
		{
			cardChances = 0f;
		}

		float random = RandomNumberGenerator.Instance.Range(0f, 1f) * 100f;
		bool shouldGiveCards = random <= cardChances;

		CreateGift(shouldGiveCards, parkEntity);
	}

	private void CreateGift(bool cards, ParkEntity parkEntity)
	{
		// Enables marker on parkEntity
		ParkEntitiesIconMarkerManager.Instance.UpdateAndShowParkEntityIconMarker(parkEntity, ParkEntityIconMarker.Marker.Gift);

		if (cards)
		{
			cardsAreAssigned = true;
			cardGiver = parkEntity;
		}
		else
		{
			// Dictionary.Add requires that the entity holds no gift; CollectGift removes the entry
			// before any reassignment is scheduled.
			gifts.Add(parkEntity, AssignGift());
		}
	}

	public void CollectGift(ParkEntity parkEntity)
	{
		// The gift timer starts at the first collection, using the last known time when the
		// current time is unavailable.
		if (giftingInfo.visitRewardDateTime == null || giftingInfo.visitRewardDateTime == string.Empty)
		{
			var dateTime = TimeManager.Instance.GetDateTime();
			dateTime = dateTime == null ? TimeManager.Instance.GetLastKnownDateTime() : dateTime;
			giftingInfo.visitRewardDateTime = JsonUtilityX.DateTime2String(dateTime);
		}

		FriendCollectData friendCollectData;

		// An unknown entity that is neither a gift nor the card giver is logged and returns before
		// any counter, reassignment or save.
		if (gifts.TryGetValue(parkEntity, out friendCollectData))
		{
			int amount = friendCollectData.currencyAmount;
			CurrencyTypeEnum currencyType = gifts[parkEntity].currencyType;

			// Rewards the corresponding value
			switch (currencyType)
			{
				case CurrencyTypeEnum.Coin:
					// Coins are scaled by the player-level multiplier, e.g. 100 × 1.5 = 150.
					amount = (int)(amount * PlayerLevel.GetRewardAmountMultiplierForPlayerLevel());
					Wallet.Instance.AddSoftCurrency((ulong)amount);
					break;
				case CurrencyTypeEnum.Ticket:
					Wallet.Instance.AddHardCurrency(amount);
					break;
				case CurrencyTypeEnum.Heart:
					Wallet.Instance.AddHeartCurrency(amount, false);
					break;
			}

			// Removes gift from list
			gifts.Remove(parkEntity);

			parkEntity.PlayCollectVFX(currencyType);

			// UI Feedback
			UIFeedbackView.AddCoinsCollectedUIElement(parkEntity.gameObject.transform.position, (ulong)amount, true);
		}
		else if (parkEntity == cardGiver)
		{
			GenerateCollectedCardPack();
		}
		else
		{
			DebugTools.LogError("Visiting - Error - Trying to collect a non-existing gift.");
			return;
		}

		if (bonusGifts > 0)
		{
			CoroutineRunner.RunCoroutine(Reassignation(parkEntity));
			--bonusGifts;
		}

		// Disables marker on parkEntity
		ParkEntitiesIconMarkerManager.Instance.HideParkEntityIconMarker(parkEntity, false);

		// increments visit counters

		if (giftingInfo.nbRewardReceivedByPlayerId.ContainsKey(visitedFriendId))
		{
			++giftingInfo.nbRewardReceivedByPlayerId[visitedFriendId];
		}
		else
		{
			giftingInfo.nbRewardReceivedByPlayerId.Add(visitedFriendId, 1);
		}

		++giftingInfo.nbOfRewardsReceivedTotal;

		UpdateUI();

		// The flag merges several collections within one frame into a single save on the next
		// frame.
		if (!needLateSave)
		{
			needLateSave = true;
			CoroutineRunner.RunCoroutine(LateSave());
		}
	}

	private bool needLateSave = false;

	IEnumerator LateSave()
	{
		yield return null;
		if (needLateSave)
		{
			needLateSave = false;
			SaveData<PlayerGiftingInfo, PlayerGiftingInfoSaveData>.CreateSaveDataObject(giftingInfo).Save();
		}
	}

	/// <summary>
	/// Sets hasReceivedVisitingCards, which stops card chances in later rains and reassignments.
	/// </summary>
	void GenerateCollectedCardPack()
	{
		// Retrieve from playerDb CardPack data -> get packId -> generate CardPack -> add to CardInventory
		CardPack cardPrototype = CardPack.GetCardPackOfPackId(SocialPlatformsManager.Instance.packChance.packName);
		CardPack cardPack = new CardPack();
		cardPack.Generate(cardPrototype, false);
		cardPack.OpenPack(true);

		EventSystem.Dispatch<UIEvent>(UIEvent.OpenVisitGiftPack, null);
		CardInventory.Instance.StartOpenPackCeremony(cardPack, false);

		giftingInfo.hasReceivedVisitingCards = true;

		SocialInventoryManager.Instance.GiftCardPack(visitedFriendId);
	}

	public void UpdateUI()
	{
		var friendsHUDViewData = new FriendsHUDView.FriendsHUDViewData();

		int individualVisitGifts;

		// The HUD timer shows once this friend's cap is reached; for a friend with no entry, it
		// falls back to the overall cap of 25.
		if (giftingInfo.nbRewardReceivedByPlayerId.TryGetValue(visitedFriendId, out individualVisitGifts))
		{
			friendsHUDViewData.showTimer = individualVisitGifts >= nbOfGifts;
		}
		else
		{
			friendsHUDViewData.showTimer = giftingInfo.nbOfRewardsReceivedTotal >= 25;
		}

		TimeSpan? difference = null;
		DateTime? now = TimeManager.Instance.GetDateTime();
		var visitGiftTimer = JsonUtilityX.String2DateTime(giftingInfo.visitRewardDateTime);
		// deltaTime stays null when either the current time or the reward stamp is missing.
		if (now.HasValue && visitGiftTimer.HasValue)
		{
			difference = visitGiftTimer.Value.AddHours(SocialInventoryManager.Instance.giftingData.giftTimer).Subtract(now.Value);
		}

		friendsHUDViewData.deltaTime = difference;

		ViewManager.Instance.UpdateView(ViewEnum._FRIENDS_HUD_VIEW, friendsHUDViewData);
	}

	public void SendGiftingAnalyticsEvent()
	{
		int visitGiftsForVisitedFriend;

		// A friend with no entry is reported as 0.
		giftingInfo.nbRewardReceivedByPlayerId.TryGetValue(visitedFriendId, out visitGiftsForVisitedFriend);

		Dictionary<string, System.Object> formatedEventData = new Dictionary<string, System.Object>()
		{
			{"visitGifts", visitGiftsForVisitedFriend },
			{"visitGiftsTotal", giftingInfo.nbOfRewardsReceivedTotal }
		};

		AnalyticsWrapper.SendEvent(AnalyticsConstants.ParkVisitGiftEventName, formatedEventData);
	}
}
