/*
 * The Mall keeps five card slots the player can buy from. Slots 0–3 are regenerated at each local
 * midnight or by a paid reroll, and slot 4 is regenerated when the weekend deadline from
 * DoubleReward passes. LoadMall fills the state from the landmark save data, first moving a
 * separate mall save file into it if one exists, and it must run before SaveMall. Refresh compares
 * both deadlines with TimeManager's clock and calls Generate for expired slots. Generate rolls a
 * rarity, then asks CardDatabase for a card of that rarity, passing previousCards, which is
 * rebuilt from the cards array before each batch. Purchase and Reroll spend wallet currency, raise
 * the matching cost counters and save through LandmarksManager.
 */
using System;
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.UI;
using UnityEngine;

public class Mall
{
	/// <summary>
	/// Context string passed to CloseGame when SaveMall runs before LoadMall; the other strings are
	/// localization keys or the pack name used by GiveCard.
	/// </summary>
	static readonly string Mall_SaveMall = "Mall:SaveMall";
	static readonly string error_save_before_load = "error_save_before_load";
	static readonly string view__mall_landmark__appreciation__error = "view__mall_landmark__appreciation__error";
	static readonly string view__mall_landmark__weekend__error = "view__mall_landmark__week-end__error";
	static readonly string view__mall_landmark__maxed_out__error = "view__mall_landmark__maxed_out__error";
	static readonly string view__mall_landmark__confirm_purchase__white_error = "view__mall_landmark__confirm_purchase__white_error";
	static readonly string view__mall_landmark__confirm_reroll_message = "view__mall_landmark__confirm_reroll_message";
	static readonly string view__mall_landmark__confirm_reroll_title = "view__mall_landmark__confirm_reroll_title";
	static readonly string view__mall_landmark__refresh__button = "view__mall_landmark__refresh__button";
	static readonly string MallCard = "MallCard";

	/// <summary>
	/// Used by RerollConfirmation and Reroll; it receives true only when tickets were spent and
	/// slots 0–3 were regenerated.
	/// </summary>
	public delegate void RerollCallback (bool success);

	/// <summary>
	/// Slots below this index are the ones GenerateDay and Reroll regenerate; GenerateWeek writes
	/// index 4 directly, which equals BULK_DEAL_WEEKEND_INDEX.
	/// </summary>
	const int numRerollableCard = 4;
	/// <summary>
	/// The slot after the rerollable ones holds the weekend bulk deal.
	/// </summary>
	public const int BULK_DEAL_WEEKEND_INDEX = numRerollableCard;

	/// <summary>
	/// Card identification names per slot, with null meaning an empty slot; after LoadMall it has
	/// at least five entries.
	/// </summary>
	public string[] cards;
	/// <summary>
	/// Purchase count per slot, which GetCost multiplies by the price increment; Generate sets it
	/// back to 0 when the slot gets a new card.
	/// </summary>
	public int[] costIndexes;
	/// <summary>
	/// Local-time midnight after which Refresh regenerates slots 0–3; null also triggers
	/// generation.
	/// </summary>
	public DateTime? dayEndsInTime;
	/// <summary>
	/// Deadline for the weekend slot; null also triggers GenerateWeek.
	/// </summary>
	public DateTime? weekEndsInTime;

	/// <summary>
	/// Per-slot flags set when a slot gets a new card or a card is given; allocated lazily with
	/// cards.Length, and nothing here clears them.
	/// </summary>
	public bool[] animCards;

	//Dont save any state about previous Cards, we can generate it according to state of Mall class
	CardPack previousCards;

	/// <summary>
	/// Set by LoadMall; until then SaveMall closes the game instead of saving.
	/// </summary>
	bool isSaveLoaded;

	/// <summary>
	/// GetRerollEnding cache: the clock reading when it last computed, and the midnight it
	/// computed.
	/// </summary>
	DateTime? bufferedRerollEndingTime;
	DateTime? bufferedRerollEnding;
	/// <summary>
	/// GetRerollEndsIn cache: the clock reading when it last computed, and the remaining time it
	/// computed.
	/// </summary>
	DateTime? bufferedRerollEndsInTime;
	TimeSpan? bufferedRerollEndsIn;

	//rerollCostindexes = -1, hasn't generated mall before
	public int  rerollCostIndexes = -1;
	/// <summary>
	/// Set by Reroll and Purchase; nothing in this class reads these flags back.
	/// </summary>
	public bool hasReroll;
	public bool[] hasPurchase;

	/// <summary>
	/// Loads the mall
	/// </summary>
	/// <returns><c>true</c>, if mall was loaded, <c>false</c> otherwise.</returns>
	/// <param name="saveData">Save data.</param>
	public bool LoadMall (LandmarksSaveData saveData)
	{
		// Set before anything else, even when saveData is null, so a mall built from nothing can
		// still be saved.
		isSaveLoaded = true;

		/// migration
		bool updated = false;
		// Refresh passes null here; in that case only the empty-array setup below runs.
		if (saveData != null) {
			// Migration: when a separate mall file exists, its fields are copied into the landmark
			// data and Delete is called on it, and the method returns true. If it loads as null,
			// Delete is called through a new MallSaveData instance instead.
			if (SaveManager.DoesFileExist (SaveManager.FILENAME_MALL)) {
				MallSaveData tempSaveData = SaveData<Mall, MallSaveData>.LoadSaveData (false, null);
				if (tempSaveData != null) {
					saveData.mallCards = tempSaveData.cards;
					saveData.mallCostIndexes = tempSaveData.costIndexes;
					saveData.mallRerollCostIndexes = tempSaveData.rerollCostIndexes;
					saveData.mallDayEndsInTime = tempSaveData.dayEndsInTime;
					saveData.mallWeekEndsInTime = tempSaveData.weekEndsInTime;

					updated = true;
					tempSaveData.Delete ();
				} else {
					MallSaveData tempClassSaveData = new MallSaveData ();
					tempClassSaveData.Delete ();
				}
			}
			
			/// normal load

			cards = saveData.mallCards;
			costIndexes = saveData.mallCostIndexes;
			rerollCostIndexes = saveData.mallRerollCostIndexes;
			// The dates are kept as strings in the save data and converted to nullable DateTime
			// here.
			dayEndsInTime = JsonUtilityX.String2DateTime (saveData.mallDayEndsInTime);
			weekEndsInTime = JsonUtilityX.String2DateTime (saveData.mallWeekEndsInTime);
		}

		// Missing arrays, or cards with fewer than five entries, become five empty slots with zero
		// cost counters; costIndexes from the save is kept only when cards has five or more
		// entries.
		if (cards == null || cards.Length < 5) {
			//Create null cards
			cards = new string[5];
			costIndexes = new int[5];
		}

		// True only when legacy data was migrated, so the caller knows the landmark data changed.
		return updated;
	}

	public void SaveMall ()
	{
		// Saving before loading would overwrite stored mall data with empty state, so the game is
		// closed with a localized error instead.
		if (!isSaveLoaded) {
			SystemManager.Instance.CloseGame (Localization.Instance.GetLocalizedString (error_save_before_load), Mall_SaveMall);
			return;
		}

		// Mall fields are part of the landmark save data, so saving goes through LandmarksManager.
		LandmarksManager.Instance.SaveLandmarks ();
	}

	public bool Refresh ()
	{
		// Without a clock reading, nothing is generated and false is returned.
		DateTime? cDate = TimeManager.Instance.GetDateTime ();
		if (cDate != null) {

			bool needSave = false;

			// Ensures the arrays exist before Generate indexes into them.
			if (cards == null || costIndexes == null) {
				LoadMall (null);
			}

			// Generate needs previousCards to exist and to reflect the cards currently shown.
			RefreshPreviousCards ();

			// Deadlines are local midnights, so they are compared with local time. For example,
			// with a deadline of Tuesday 00:00, at Tuesday 00:00:01 GenerateDay runs and sets the
			// deadline to Wednesday 00:00.
			if (dayEndsInTime == null || (dayEndsInTime.Value < cDate.Value.ToLocalTime ())) {
				needSave |= GenerateDay ();
			}

			if (weekEndsInTime == null || (weekEndsInTime.Value < cDate.Value.ToLocalTime ())) {
				needSave |= GenerateWeek ();
			}

			// The sound and the save happen only when a generation ran; a return of true tells the
			// caller the slots changed.
			if (needSave) {
				SoundManager.Instance.PlaySoundFX (SoundManager.Instance.SoundBank.FlippedCardCommonNew);
				SaveMall ();
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Reads the Mall held by LandmarksManager, not this instance. It is ready only when both
	/// deadlines are set and not yet passed.
	/// </summary>
	public bool IsMallReady ()
	{
		DateTime? cDate = TimeManager.Instance.GetDateTime ();
		if (cDate != null) {
			Mall m = LandmarksManager.Instance.Mall;
			if (m.dayEndsInTime != null && (m.dayEndsInTime.Value >= cDate.Value.ToLocalTime ())) {
				if (m.weekEndsInTime != null && (m.weekEndsInTime.Value >= cDate.Value.ToLocalTime ())) {
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Forces a fresh midnight so a cached value cannot be reused. It also resets the reroll
	/// counter, so the first reroll of the day costs the base price.
	/// </summary>
	public bool GenerateDay ()
	{
		dayEndsInTime = GetRerollEnding (true);
		if (dayEndsInTime != null) {
			rerollCostIndexes = 0;
			for (int i = 0; i < numRerollableCard; i++) {
				Generate (i);
			}
			return true;
		}

		return false;
	}

	public bool GenerateWeek ()
	{
		// Forced like the day's ending, so a value buffered just before the week ended cannot set
		// the new deadline in the past.
		weekEndsInTime = DoubleReward.GetDoubleRewardWeekendEnding (true);
		if (weekEndsInTime != null) {
			// Only the weekend slot is regenerated here.
			Generate (4);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Clears the slot and its cost counter first, so the slot stays empty if no rarity or card is
	/// found; previousCards must already be built by RefreshPreviousCards.
	/// </summary>
	public void Generate (int pos)
	{
		costIndexes [pos] = 0;
		cards [pos] = null;

		int seasonal;
		CardRarityEnum rarity = GetRandomRarity (pos, out seasonal);

		if (rarity != CardRarityEnum.None) {
			BaseCardData card = null;
			// During a season, the first lookup uses the seasonal flag from the roll; if that
			// yields no card, a second lookup uses 0.
			if (SeasonalManager.Instance.SeasonEnum != FilterEnum.None) {
				card = CardDatabase.GetWeightedRandomCardOfRarity (rarity, null, previousCards, seasonal, true, false);
			}
			if (card == null) {
				card = CardDatabase.GetWeightedRandomCardOfRarity (rarity, null, previousCards, 0, true, false);
			}
			if (card != null) {
				cards [pos] = card.identificationName;
				// The new card is added to previousCards so the later slots in the same batch are
				// picked with it included.
				previousCards.AddCard (card, 1);

				if (animCards == null) {
					animCards = new bool[cards.Length];
				}
				animCards [pos] = true;
			}
		}
	}

	/// <summary>
	/// Weighted pick over ten buckets, five normal and five seasonal; a bucket counts only if its
	/// rarity has a MallCost. The roll falls in [0, chance) and the cumulative totals are walked in
	/// order. For example, with common 60, rare 30, epic 10 and seasonal weights of 0, chance is
	/// 100, and a roll of 75 passes 60 and stops at 90, giving Rare with seasonal 0.
	/// </summary>
	CardRarityEnum GetRandomRarity (int pos, out int seasonal)
	{
		MallDropChance mallDropChance = LandmarkDatabase.GetMallDropChance (pos);

		seasonal = 0;
		if (mallDropChance != null) {
			float total = 0.0f;
			float chance = 0.0f;

			if (LandmarkDatabase.GetMallCost (CardRarityEnum.Common) != null) {
				chance += mallDropChance.commonPercentage;
			}
			if (LandmarkDatabase.GetMallCost (CardRarityEnum.Rare) != null) {
				chance += mallDropChance.rarePercentage;
			}
			if (LandmarkDatabase.GetMallCost (CardRarityEnum.Epic) != null) {
				chance += mallDropChance.epicPercentage;
			}
			if (LandmarkDatabase.GetMallCost (CardRarityEnum.Legendary) != null) {
				chance += mallDropChance.legendaryPercentage;
			}
			if (LandmarkDatabase.GetMallCost (CardRarityEnum.Special) != null) {
				chance += mallDropChance.specialPercentage;
			}

			if (LandmarkDatabase.GetMallCost (CardRarityEnum.Common) != null) {
				chance += mallDropChance.seasonCommonPercentage;
			}
			if (LandmarkDatabase.GetMallCost (CardRarityEnum.Rare) != null) {
				chance += mallDropChance.seasonRarePercentage;
			}
			if (LandmarkDatabase.GetMallCost (CardRarityEnum.Epic) != null) {
				chance += mallDropChance.seasonEpicPercentage;
			}
			if (LandmarkDatabase.GetMallCost (CardRarityEnum.Legendary) != null) {
				chance += mallDropChance.seasonLegendaryPercentage;
			}
			if (LandmarkDatabase.GetMallCost (CardRarityEnum.Special) != null) {
				chance += mallDropChance.seasonSpecialPercentage;
			}

			// Unity's float Range can return chance itself; no bucket then matches, and the Common
			// fallback is used.
			float rng = UnityEngine.Random.Range (0, chance);

			seasonal = 0;
			if (LandmarkDatabase.GetMallCost (CardRarityEnum.Common) != null) {
				total += mallDropChance.commonPercentage;
				if (rng < total) {
					return CardRarityEnum.Common;
				}
			}

			if (LandmarkDatabase.GetMallCost (CardRarityEnum.Rare) != null) {
				total += mallDropChance.rarePercentage;
				if (rng < total) {
					return CardRarityEnum.Rare;
				}
			}

			if (LandmarkDatabase.GetMallCost (CardRarityEnum.Epic) != null) {
				total += mallDropChance.epicPercentage;
				if (rng < total) {
					return CardRarityEnum.Epic;
				}
			}

			if (LandmarkDatabase.GetMallCost (CardRarityEnum.Legendary) != null) {
				total += mallDropChance.legendaryPercentage;
				if (rng < total) {
					return CardRarityEnum.Legendary;
				}
			}

			if (LandmarkDatabase.GetMallCost (CardRarityEnum.Special) != null) {
				total += mallDropChance.specialPercentage;
				if (rng < total) {
					return CardRarityEnum.Special;
				}
			}

			// Any return from here on, including the final fallback, leaves seasonal at 1.
			seasonal = 1;
			if (LandmarkDatabase.GetMallCost (CardRarityEnum.Common) != null) {
				total += mallDropChance.seasonCommonPercentage;
				if (rng < total) {
					return CardRarityEnum.Common;
				}
			}

			if (LandmarkDatabase.GetMallCost (CardRarityEnum.Rare) != null) {
				total += mallDropChance.seasonRarePercentage;
				if (rng < total) {
					return CardRarityEnum.Rare;
				}
			}

			if (LandmarkDatabase.GetMallCost (CardRarityEnum.Epic) != null) {
				total += mallDropChance.seasonEpicPercentage;
				if (rng < total) {
					return CardRarityEnum.Epic;
				}
			}

			if (LandmarkDatabase.GetMallCost (CardRarityEnum.Legendary) != null) {
				total += mallDropChance.seasonLegendaryPercentage;
				if (rng < total) {
					return CardRarityEnum.Legendary;
				}
			}

			if (LandmarkDatabase.GetMallCost (CardRarityEnum.Special) != null) {
				total += mallDropChance.seasonSpecialPercentage;
				if (rng < total) {
					return CardRarityEnum.Special;
				}
			}
		}

		// Also reached when the slot has no drop-chance data or every weight is zero.
		return CardRarityEnum.Common;
	}

	/// <summary>
	/// Gets the reroll ending, and starts over that day
	/// </summary>
	/// <returns>The reroll ending.</returns>
	public DateTime? GetRerollEnding (bool force = false)
	{
		// The cache is recomputed only when forced, on first use, or once the clock is more than
		// 0.5 s past the last computation. The result is the next local midnight; for example,
		// 14:30 on the 3rd gives 00:00 on the 4th.
		DateTime? dateTime = TimeManager.Instance.GetDateTime ();
		if (dateTime != null) {
			if (force || bufferedRerollEndingTime == null || dateTime > bufferedRerollEndingTime.Value.AddSeconds (0.5f)) {
				bufferedRerollEndingTime = dateTime;
				bufferedRerollEnding = dateTime.Value.ToLocalTime ().Date.AddDays (1);
			}

			return bufferedRerollEnding;
		}

		return null;
	}

	public TimeSpan? GetRerollEndsIn (bool force = false)
	{
		DateTime? dateTime = TimeManager.Instance.GetDateTime ();
		if (dateTime != null) {
			// Uses the same 0.5 s cache as GetRerollEnding and returns the time left until the
			// next local midnight; for example, 14:30 gives 9 h 30 min.
			if (force || bufferedRerollEndsInTime == null || dateTime > bufferedRerollEndsInTime.Value.AddSeconds (0.5f)) {
				bufferedRerollEndsInTime = dateTime;
				DateTime endTime = dateTime.Value.ToLocalTime ().Date.AddDays (1);

				TimeSpan subtract = endTime - dateTime.Value.ToLocalTime ();
				if (subtract.TotalMinutes >= 0) {
					bufferedRerollEndsIn = subtract;
				} else {
					bufferedRerollEndsIn = null;
				}
			}

			return bufferedRerollEndsIn;
		}

		return null;
	}

	/// <summary>
	/// The slot's currency comes from its drop-chance data, or None when the slot has none.
	/// </summary>
	public CurrencyTypeEnum GetCostType (int pos)
	{
		MallDropChance data = LandmarkDatabase.GetMallDropChance (pos);
		if (data != null) {
			return data.cost;
		}
		return CurrencyTypeEnum.None;
	}

	/// <summary>
	/// The price is base plus purchases times increment in the slot's currency; for example, 100
	/// coins plus 2 × 50 gives 200. It returns -1 for an empty or out-of-range slot, missing cost
	/// or drop-chance data, or any currency other than Heart, Coin or Ticket.
	/// </summary>
	public int GetCost (int pos)
	{
		if (cards != null && pos < cards.Length) {
			BaseCardData data = CardDatabase.GetCardByIdentificationName (cards [pos]);
			if (data != null) {
				MallCost mallCost = LandmarkDatabase.GetMallCost (data.cardRarity);
				if (mallCost != null) {
					MallDropChance mallDropChance = LandmarkDatabase.GetMallDropChance (pos);

					if (mallDropChance != null) {
						if (mallDropChance.cost == CurrencyTypeEnum.Heart) {
							return mallCost.heart + costIndexes [pos] * mallCost.heartIncrement;
						} else if (mallDropChance.cost == CurrencyTypeEnum.Coin) {
							return mallCost.coins + costIndexes [pos] * mallCost.coinsIncrement;
						} else if (mallDropChance.cost == CurrencyTypeEnum.Ticket) {
							return mallCost.ticket + costIndexes [pos] * mallCost.ticketIncrement;
						}
					}
				}
			}
		}
		return -1;
	}

	/// <summary>
	/// For example, rerollTicketCost 10, increment 5 and two rerolls today give 20; the result is
	/// -1 before the first day generation.
	/// </summary>
	public int GetRerollCost ()
	{
		MallOtherVariables mov = LandmarkDatabase.GetMallOtherVariables ();
		if (mov != null) {
			if (rerollCostIndexes >= 0) {
				return mov.rerollTicketCost + rerollCostIndexes * mov.rerollIncrement;
			}
		}
		return -1;
	}

	#region Game Dialog Rules

	public static void OpenMall ()
	{
		EventSystem.Dispatch (UIEvent.MainHUDUIButtonPressed);
		ViewManager.Instance.AddView (ViewEnum.MALL_VIEW);
	}

	/// <summary>
	/// A cost of zero or less reports false at once, and too few tickets opens the shop and reports
	/// false. Otherwise a dialog opens whose accept button calls Reroll with the callback as its
	/// data; closing the dialog invokes nothing in this class.
	/// </summary>
	public void RerollConfirmation (RerollCallback callback)
	{
		int cost = GetRerollCost ();

		if (cost > 0) {
			if (!Wallet.Instance.HasEnoughHardCurrency (cost)) {
				Wallet.Instance.GotoShop (ShopCategoryEnum.Tickets, null);
				callback.Invoke (false);
				return;
			}

			Localization l = Localization.Instance;
			GameDialog dialog = new GameDialog (l.GetLocalizedString (view__mall_landmark__confirm_reroll_message));
			dialog.title = l.GetLocalizedString (view__mall_landmark__confirm_reroll_title);

			dialog.acceptButtonString = l.GetLocalizedString (view__mall_landmark__refresh__button);
			dialog.ticketIconEnabled = true;
			dialog.cost = l.StringFormatGameCurrency (GetRerollCost (), false);
			dialog.acceptButtonCallback = Reroll;
			dialog.acceptButtonCallbackData = callback;
			dialog.closeButtonEnabled = true;
			ViewManager.Instance.AddView (ViewEnum.GAME_DIALOG, dialog);
		} else {
			callback.Invoke (false);
			return;
		}
	}

	/// <summary>
	/// Checks and charges the cost again, because the balance may have changed while the dialog was
	/// open; data must be a RerollCallback.
	/// </summary>
	public void Reroll (object data)
	{
		int cost = GetRerollCost ();

		if (cost > 0) {
			if (Wallet.Instance.ConsumeHardCurrency (cost)) {
				hasReroll = true;

				// The counter rises before regenerating, so the next reroll today costs one
				// increment more.
				rerollCostIndexes++;

				// Rebuilt from the cards about to be replaced, so the analytics below describe the
				// old slots and their purchase counts.
				RefreshPreviousCards ();

				// Sent only when previousCards holds at least four entries, since GetCardsAt reads
				// indexes 0–3.
				if (previousCards.GetCardsCount () >= numRerollableCard && costIndexes.Length >= numRerollableCard) {
					AnalyticsWrapper.SendEvent (AnalyticsConstants.MallLandmarkRefreshedEventName, new Dictionary<string, object> {
						{
							"mallRefreshPlayerLevel",
							Account.Instance.PlayerLevel
						},
						{
							"mallRefreshCost",
							cost
						},
						{
							"mallFirstSlotRarity",
							previousCards.GetCardsAt (0).entityData.cardRarity.ToString ()
						},
						{
							"mallFirstSlotType",
							previousCards.GetCardsAt (0).entityData.cardType.ToString ()
						},
						{
							"mallFirstSlotBought",
							costIndexes [0]
						},
						{
							"mallSecondSlotRarity",
							previousCards.GetCardsAt (1).entityData.cardRarity.ToString ()
						},
						{
							"mallSecondSlotType",
							previousCards.GetCardsAt (1).entityData.cardType.ToString ()
						},
						{
							"mallSecondSlotBought",
							costIndexes [1]
						},
						{
							"mallThirdSlotRarity",
							previousCards.GetCardsAt (2).entityData.cardRarity.ToString ()
						},
						{
							"mallThirdSlotType",
							previousCards.GetCardsAt (2).entityData.cardType.ToString ()
						},
						{
							"mallThirdSlotBought",
							costIndexes [2]
						},
						{
							"mallFourthSlotRarity",
							previousCards.GetCardsAt (3).entityData.cardRarity.ToString ()
						},
						{
							"mallFourthSlotType",
							previousCards.GetCardsAt (3).entityData.cardType.ToString ()
						},
						{
							"mallFourthSlotBought",
							costIndexes [3]
						}
					});
				}

				// Only slots 0–3 change; Generate also resets their cost counters, while the
				// weekend slot keeps its card and price.
				for (int pos = 0; pos < numRerollableCard; pos++) {
					Generate (pos);
				}

				SoundManager.Instance.PlaySoundFX (SoundManager.Instance.SoundBank.FlippedCardCommonNew);

				SaveMall ();
				((RerollCallback)data).Invoke (true);
				return;
			} else {
				// On a failed charge the shop opens, then execution falls through to report false.
				Wallet.Instance.GotoShop (ShopCategoryEnum.Tickets, null);
			}
		}
		((RerollCallback)data).Invoke (false);
	}

	#endregion

	/// <summary>
	/// Builds a new pack from every slot, the weekend slot included, one copy per name, with each
	/// name looked up as it is.
	/// </summary>
	void RefreshPreviousCards ()
	{
		previousCards = new CardPack ();

		if (cards != null) {
			for (int i = 0, n = cards.Length; i < n; i++) {
				BaseCardData card = CardDatabase.GetCardByIdentificationName (cards [i]);
				previousCards.AddCard (card, 1);
			}
		}
	}

	/// <summary>
	/// First validates and then spends. The weekend slot can be bought only during a double-reward
	/// weekend, and a card with nothing left to store is rejected; each case shows a warning and
	/// returns false.
	/// </summary>
	public bool Purchase (int pos)
	{
		ViewManager vm = ViewManager.Instance;
		Localization l = Localization.Instance;

		if (cards != null && pos < cards.Length) {
			BaseCardData data = CardDatabase.GetCardByIdentificationName (cards [pos]);
			if (pos == numRerollableCard && !DoubleReward.IsDoubleRewardWeekend ()) {
				vm.RemoveView (ViewEnum.GAME_WARNING_MESSAGE);
				vm.AddView (ViewEnum.GAME_WARNING_MESSAGE, l.GetLocalizedString (view__mall_landmark__weekend__error));
				return false;
			}

			if (data != null && data.GetRemainingStoredSum () <= 0) {
				vm.RemoveView (ViewEnum.GAME_WARNING_MESSAGE);
				vm.AddView (ViewEnum.GAME_WARNING_MESSAGE, l.GetLocalizedString (view__mall_landmark__maxed_out__error));
				return false;
			}
		}


		if (cards != null && pos < cards.Length) {
			BaseCardData data = CardDatabase.GetCardByIdentificationName (cards [pos]);
			if (data != null) {
				int cost = GetCost (pos);
				// A cost of zero or less, such as the -1 from GetCost, returns false without any
				// message.
				if (cost > 0) {
					bool consumed = false;

					// Balances are captured before spending so the analytics event reports the
					// wallet as it was before the purchase.
					ulong prevSoft = Wallet.Instance.SoftCurrency;
					ulong prevHard = Wallet.Instance.HardCurrency;
					int prevHeart = Wallet.Instance.HeartCurrency;
					CurrencyTypeEnum currType = GetCostType (pos);

					// A failed charge shows a warning for hearts or opens the shop for coins and
					// tickets; the method then returns false.
					if (currType == CurrencyTypeEnum.Heart) {
						if (Wallet.Instance.ConsumeHeartCurrency (cost)) {
							consumed = true;
						} else {
							vm.RemoveView (ViewEnum.GAME_WARNING_MESSAGE);
							vm.AddView (ViewEnum.GAME_WARNING_MESSAGE, l.GetLocalizedString (view__mall_landmark__appreciation__error));
						}
					} else if (currType == CurrencyTypeEnum.Coin) {
						if (Wallet.Instance.ConsumeSoftCurrency ((uint)cost)) {
							consumed = true;
						} else {
							Wallet.Instance.GotoShop (ShopCategoryEnum.Coins, null);
						}
					} else if (currType == CurrencyTypeEnum.Ticket) {
						if (Wallet.Instance.ConsumeHardCurrency (cost)) {
							consumed = true;
						} else {
							Wallet.Instance.GotoShop (ShopCategoryEnum.Tickets, null);
						}
					}

					if (consumed) {
						// Raises this slot's price for the next purchase, for example from base to
						// base plus one increment.
						costIndexes [pos]++;
						if (hasPurchase == null) {
							hasPurchase = new bool[costIndexes.Length];
						}

						hasPurchase [pos] = true;

						EventSystem.Dispatch (ObjectiveEnum.Mall);

						// Read before GiveCard, so the values describe the card before this
						// purchase.
						int cardLevel = (data.ownedCard != null ? data.ownedCard.Level : 0);
						int cardPreviousCount = (data.ownedCard != null ? data.ownedCard.amount : 0);

						AnalyticsWrapper.SendEvent (AnalyticsConstants.MallLandmarkUsedEventName, new Dictionary<string, object> {
							{
								"mallPlayerLevel",
								Account.Instance.PlayerLevel
							},
							{
								"mallCost",
								cost
							},
							{
								"mallCurrency",
								currType.ToString()
							},
							{
								"mallSlotNumber",
								(pos + 1)
							},
							{
								"mallCardRarity",
								data.cardRarity.ToString()
							},
							{
								"mallCardType",
								data.cardType.ToString()
							},
							{
								"mallCardLevel",
								cardLevel
							},
							{
								"mallPreviousCardAmount",
								cardPreviousCount
							},
							{
								"mallCoinsWallet",
								prevSoft
							},
							{
								"mallTicketsWallet",
								prevHard
							},
							{
								"mallHeartsWallet",
								prevHeart
							}
						});

						// The card is given before saving, so the save includes the new purchase
						// count.
						GiveCard (pos);

						SaveMall ();

						vm.RemoveView (ViewEnum.GAME_WARNING_MESSAGE);
						GameWarningMessageView.GameWarningMessageObject gwmo = new GameWarningMessageView.GameWarningMessageObject ();
						gwmo.isWarning = false;
						// The success message is filled in with the card's localized name.
						gwmo.message = string.Format (l.GetLocalizedString (view__mall_landmark__confirm_purchase__white_error), l.GetLocalizedString (data.locNameId));
						vm.AddView (ViewEnum.GAME_WARNING_MESSAGE, gwmo);

						return true;
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Wraps the card in a one-card pack named by MallCard, opens it, plays a sound for its rarity
	/// and dispatches OnMallCardGiven; the slot's anim flag is set even when the card lookup fails.
	/// </summary>
	void GiveCard (int pos)
	{
		if (cards != null && pos < cards.Length) {
			BaseCardData data = CardDatabase.GetCardByIdentificationName (cards [pos]);
			if (data != null) {
				CardPack pack = new CardPack ();
				pack.identificationName = MallCard;
				pack.AddCard (data, 1);
				pack.OpenPack (false);

				if (data.cardRarity == CardRarityEnum.Common) {
					SoundManager.Instance.PlaySoundFX (SoundManager.Instance.SoundBank.FlippedCardCommon);
				} else if (data.cardRarity == CardRarityEnum.Rare) {
					SoundManager.Instance.PlaySoundFX (SoundManager.Instance.SoundBank.FlippedCardRare);
				} else if (data.cardRarity == CardRarityEnum.Epic) {
					SoundManager.Instance.PlaySoundFX (SoundManager.Instance.SoundBank.FlippedCardEpic);
				} else if (data.cardRarity == CardRarityEnum.Legendary || data.cardRarity == CardRarityEnum.Special)  {
					SoundManager.Instance.PlaySoundFX (SoundManager.Instance.SoundBank.FlippedCardLegendary);
				} else
					SoundManager.Instance.PlaySoundFX (SoundManager.Instance.SoundBank.FlippedCardCommon);

				EventSystem.Dispatch (LandmarksEvents.OnMallCardGiven);
			}

			if (animCards == null) {
				animCards = new bool[cards.Length];
			}
			animCards [pos] = true;
		}
	}
}
