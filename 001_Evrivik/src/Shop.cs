/*
 * Keeps the player's shop state: the list of bought packs and the start times of the timed offers
 * (progression, coaster, level and rotating theme). It also decides which catalog packs are listed
 * right now. Initialize loads static catalog tables from the game database, filters them by park
 * mode and indexes them by id. GetShopPacks then walks the catalog and applies level, season,
 * one-time, timer and color-count rules, and may advance the theme rotation and progression timers
 * as it goes. State changes go through SaveShop, which batches writes into one save on the next
 * frame and stops the game if called before LoadShop. GivePack delivers a bought pack under a
 * shared ceremony lock, and DelayedRewards animates the HUD and releases the lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Evrivik.RCTM.IAP;
using Copper.Utils;
using UnityEngine.Purchasing;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.DataManager;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.DeLorean;

public class  Shop
{
	/// <summary>
	/// Table names passed to GameDataManager.GetListFromDatabase by the Load...Database methods.
	/// </summary>
	private static readonly String SHOP_CATEGORY = "ShopCategory";
	private static readonly String SHOP_BANNER = "ShopBanner";
	private static readonly String SHOP_PACK = "ShopPack";
	private static readonly String SHOP_PACK_ARTICLE_BY_LEVEL = "ShopPackArticleByLevel";
	private static readonly String SHOP_PACK_ARTICLE_BY_PARK_VALUE = "ShopPackArticleByParkValue";
	/// <summary>
	/// Pack identification names that GetShopPacks, the timer methods and GivePack compare against
	/// ShopPack.identificationtName.
	/// </summary>
	private static readonly String CARD_PACK_COASTERS = "CardPack_Coasters";
	private static readonly String CARD_PACK_COASTERS_50OFF = "CardPack_Coasters_50Off";
	private static readonly String CARD_PACK_LEVEL = "CardPack_Levelup";
	private static readonly String PACK_COLORS = "Pack_Colors";
	private static readonly String PACK_COLORS_50OFF = "Pack_Colors_50Off";
	private static readonly String PACK_COLORS_QUARTER = "Pack_Colors_Quarter";
	private static readonly String SUBSCRIPTION_VIP = "Subscription_VIP";
	private static readonly String SUBSCRIPTION_VIP_599 = "Subscription_VIP_599";
	/// <summary>
	/// Identification name given to the pack that LoadShop builds to re-grant colors after a color
	/// pack purchase.
	/// </summary>
	private static readonly String ownFutureColors = "ownFutureColors";
	/// <summary>
	/// A purchase record that triggers the same color re-grant in LoadShop as the two color packs
	/// do.
	/// </summary>
	private static readonly String Gift_Admin_Colors_Pack = "Gift_Admin_Colors_Pack";

	/// <summary>
	/// Localization key for the message shown when SaveShop runs before LoadShop; the next field is
	/// the caller tag passed to CloseGame with it.
	/// </summary>
	private static readonly String error_save_before_load = "error_save_before_load";
	private static readonly String Shop_SaveShop = "Shop:SaveShop";

	/// <summary>
	/// Key and values of the analytics purchase-error events sent by GivePack's catch blocks, one
	/// value per kind of grant.
	/// </summary>
	private static readonly string errorPurchase = "errorPurchase";
	private static readonly string errorPurchasePack = "Problem while adding purchased pack";
	private static readonly string errorPurchaseCards = "Problem while adding cards pack";
	private static readonly string errorPurchaseCoins = "Problem while adding coins";
	private static readonly string errorPurchaseTickets = "Problem while adding tickets";
	private static readonly string errorPurchaseHearts = "Problem while adding hearts";
	private static readonly string errorPurchaseFame = "Problem while adding fame";
	private static readonly string errorPurchaseSubscription = "Problem while adding a subscription";

	/// <summary>
	/// Announcement id shown after a VIP grant, PlayerPrefs key cleared when a subscription is
	/// bought from a shop button, and receipt field read as transaction context.
	/// </summary>
	private static readonly string VIP = "VIP";
	private static readonly string VIPPopupKey = "VIPPopup";
	private static readonly string PayloadKey = "Payload";
	/// <summary>
	/// Ordered progression pack ids. The array index is the slot used by progressionPackStart, and
	/// a higher index counts as a later pack that suppresses earlier ones in
	/// IsProgressionPackAllowed.
	/// </summary>
	public static readonly string[] CARD_PACK_PROGRESSION = new string[]
	{
		"CardPack_Welcome",
		"CardPack_Progression_01",
		"CardPack_Progression_02",
		"CardPack_Progression_03",
		"CardPack_Progression_04",
		"CardPack_Progression_05",
		"CardPack_Progression_06",
		"CardPack_Progression_07",
		"CardPack_Progression_08",
		"CardPack_Progression_09"
	};
	/// <summary>
	/// Loops use both this constant and CARD_PACK_PROGRESSION.Length, so the two must match. The
	/// same value 10 also serves as the color-count threshold in IsColorPackAllowed and for the
	/// quarter color pack.
	/// </summary>
	public const int ProgressionPackCount = 10;

	/// <summary>
	/// Start time of each progression offer, null while that slot has not started.
	/// </summary>
	private DateTime?[] progressionPackStart = new DateTime?[ProgressionPackCount];
	public DateTime? GetProgressionPackStart(int idx)
	{
		// No bounds check: an idx outside 0..9 throws IndexOutOfRangeException.
		return progressionPackStart[idx];
	}
	public void SetProgressionPackStart(int idx, DateTime? value)
	{
		// Nullable comparison, so setting the same value again schedules no save.
		if (progressionPackStart[idx] != value)
		{
			progressionPackStart[idx] = value;
			SaveShop();
		}
	}
	private DateTime? coasterPackStart;
	/// <summary>
	/// Start of the discounted coaster offer. StartCoasterPack sets it; it is cleared by
	/// IsCoasterPackAllowed during a coaster seasonal event and by GivePack after the discounted
	/// coaster pack is delivered.
	/// </summary>
	public DateTime? CoasterPackStart {
		get
		{
			return coasterPackStart;
		}
		set {
			if (coasterPackStart != value)
			{
				coasterPackStart = value;
				SaveShop();
			}
		}
	}

	private DateTime? levelPackStart;
	/// <summary>
	/// Start of the level-up pack offer. StartLevelPack sets it, and GivePack clears it once
	/// CARD_PACK_LEVEL is delivered.
	/// </summary>
	public DateTime? LevelPackStart {
		get
		{
			return levelPackStart;
		}
		set
		{
			if (levelPackStart != value)
			{
				levelPackStart = value;
				SaveShop();
			}
		}
	}

	private DateTime? themePackStart;
	/// <summary>
	/// Read-only; it is written only through SetThemePack or by LoadShop.
	/// </summary>
	public DateTime? ThemePackStart {
		get
		{
			return themePackStart;
		}
	}

	private String currentThemePack;
	/// <summary>
	/// Id of the theme pack currently in rotation. GetShopPacks lists only the theme pack whose id
	/// matches it.
	/// </summary>
	public String CurrentThemePack {
		get
		{
			return currentThemePack;
		}
	}

	/// <summary>
	/// Stores the id and start time together and saves. themePack must not be null because it is
	/// dereferenced.
	/// </summary>
	public void SetThemePack(ShopPack themePack, DateTime? start)
	{
		currentThemePack = themePack.identificationtName;
		themePackStart = start;
		SaveShop();	
	}

	private List<String> purchasedPack;
	/// <summary>
	/// Returns the live list, so callers that modify it bypass SaveShop.
	/// </summary>
	public List<String> PurchasedPack {
		get
		{
			return purchasedPack;
		}
	}
	/// <summary>
	/// Appends without a duplicate check, so a pack delivered twice is recorded twice.
	/// </summary>
	public void AddPurchasedPack(String p)
	{
		purchasedPack.Add(p);
		SaveShop ();
	}

	#region SINGLETON
	static Shop instance;
	/// <summary>
	/// The instance is created on first access. After Dispose, the next access builds a fresh
	/// instance whose isLoaded is false until LoadShop runs.
	/// </summary>
	public static Shop Instance
	{
		get
		{
			if( instance == null )
			{
				instance = new Shop();
			}
			return instance;
		}
	}
	#endregion

	/// <summary>
	/// Drops only the singleton reference; the static catalog tables below stay loaded.
	/// </summary>
	public void Dispose()
	{
		instance = null;
	}

	[NonSerialized]
	public static List<ShopCategory> shopCategoryDatabase;
	[NonSerialized]
	public static List<ShopPack> shopPackDatabase;
	[NonSerialized]
	public static Dictionary<string, ShopPack> shopPackDictionary;
	[NonSerialized]
	public static Dictionary<string, ShopPack> extraShopPackDictionary;
	[NonSerialized]
	public static List<ShopBannerData> shopShopBannerDatabase;
	[NonSerialized]
	public static Dictionary<string, List<ShopPackArticleByLevel>> shopPackArticleByLevelDatabase;
	[NonSerialized]
	public static Dictionary<int, List<ShopPackArticleByParkValue>> shopPackArticleByParkValueDatabase;

	private Shop()
	{
		// Keeps purchasedPack non-null before LoadShop runs or when there is no save data.
		purchasedPack = new List<string>();
	}

	/// <summary>
	/// The catalog tables must load first, because LoadShop looks up PACK_COLORS through
	/// shopPackDictionary.
	/// </summary>
	public void Initialize()
	{
		LoadShopCategoryDatabase();
		LoadShopPackDatabase();
		LoadShopPackArticleByLevelDatabase();
		LoadShopPackArticleByParkValueDatabase();
		LoadShopBannerDatabase();
		LoadShop();
	}

	public static void LoadShopCategoryDatabase()
	{
		shopCategoryDatabase = GameDataManager.GetListFromDatabase<ShopCategory>(SHOP_CATEGORY, true, GameStatus.MainPark);
	}

	public static void LoadShopPackDatabase()
	{
		shopPackDatabase = GameDataManager.GetListFromDatabase<ShopPack>(SHOP_PACK, true, GameStatus.MainPark);

		// Scenario mode drops main park and water park packs and keeps every other context.
		if (SystemManager.IsPlayingScenario())
		{
			// Iterates backwards so that RemoveAt does not shift elements not yet visited.
			for (int i = shopPackDatabase.Count - 1; i >= 0; i--)
			{
				ShopPack shopPack = shopPackDatabase[i];
				if (shopPack.parkContext == ShopParkContextEnum.MainPark || shopPack.parkContext == ShopParkContextEnum.WaterPark)
				{
					shopPackDatabase.RemoveAt(i);
				}
			}
		}
		else if (SystemManager.IsPlayingWaterPark())
		{
			for (int i = shopPackDatabase.Count - 1; i >= 0; i--)
			{
				ShopPack shopPack = shopPackDatabase[i];
				// Water park mode keeps only WaterPark and All packs.
				if (shopPack.parkContext != ShopParkContextEnum.WaterPark && shopPack.parkContext != ShopParkContextEnum.All)
				{
					shopPackDatabase.RemoveAt(i);
				}
			}
		}
		else
		{
			// Main park mode moves scenario and water park packs into extraShopPackDictionary. Add
			// throws ArgumentException if two of them share an id.
			extraShopPackDictionary = new Dictionary<string, ShopPack>();
			for (int i = shopPackDatabase.Count - 1; i >= 0; i--)
			{
				ShopPack shopPack = shopPackDatabase[i];
				if (shopPack.parkContext == ShopParkContextEnum.ScenarioPark || shopPack.parkContext == ShopParkContextEnum.WaterPark)
				{
					extraShopPackDictionary.Add(shopPack.identificationtName, shopPack);
					shopPackDatabase.RemoveAt(i);
				}
			}
		}

		// Indexes the remaining packs. Add throws if two of them share an identification name, so
		// ids must be unique within the filtered list.
		shopPackDictionary = new Dictionary<string, ShopPack>();
		for (int i = 0, l = shopPackDatabase.Count; i < l; i++)
		{
			ShopPack shopPack = shopPackDatabase[i];
			shopPackDictionary.Add(shopPack.identificationtName, shopPack);
		}
	}

	public static void LoadShopBannerDatabase()
	{
		shopShopBannerDatabase = GameDataManager.GetListFromDatabase<ShopBannerData>(SHOP_BANNER, true, GameStatus.MainPark);
	}

	/// <summary>
	/// Linear search that returns the first banner whose relatedShopItem equals the id, or null.
	/// </summary>
	public static ShopBannerData GetShopBannerDataByShopPack(String shopPackIdentificationName)
	{
		foreach (ShopBannerData shopBanner in shopShopBannerDatabase)
		{
			if (shopBanner.relatedShopItem == shopPackIdentificationName)
			{
				return shopBanner;
			}
		}
		return null;
	}

	public static ShopPack GetShopPackOfId(String id)
	{
		ShopPack shopPack;
		// Returns null when the id is unknown.
		shopPackDictionary.TryGetValue(id, out shopPack);
		return shopPack;
	}

	/// <summary>
	/// Returns the first active pack whose seasonal value equals season. None is excluded, so
	/// passing None returns null.
	/// </summary>
	public static ShopPack GetShopPackOfSeason(FilterEnum season)
	{
		foreach (ShopPack shopPack in shopPackDatabase)
		{
			if (shopPack.isActive && shopPack.seasonal != FilterEnum.None && shopPack.seasonal == season)
			{
				return shopPack;
			}
		}
		return null;
	}

	/// <summary>
	/// Finds only packs moved out of the catalog in main park mode.
	/// </summary>
	public static ShopPack GetExtraShopPackOfId(string id)
	{
		ShopPack shopPack;
		extraShopPackDictionary.TryGetValue(id, out shopPack);
		return shopPack;
	}

	/// <summary>
	/// Returns the first active pack that matches the filter, either by its seasonal value or by
	/// its card pack's theme, name or filter string. It reads the singleton's field directly
	/// instead of through Instance, so it does not create the singleton.
	/// </summary>
	public static ShopPack GetShopPackOfFilter(FilterEnum filter)
	{
		CardPack cardPack = null;
		foreach (ShopPack shopPack in shopPackDatabase)
		{
			if (shopPack.isActive)
			{
				if (shopPack.seasonal != FilterEnum.None && shopPack.seasonal == filter)
				{
					return shopPack;
				}

				cardPack = CardPack.GetCardPackOfPackId(shopPack.articlePack);
				// && binds tighter than ||, so three alternatives are OR'd. The first is a themed
				// card pack that is the current theme and whose theme equals filter. The second is
				// a card pack id containing "Color" when filter is Color. The third is
				// cardPack.filter equal to the filter's name.
				if (cardPack != null && (cardPack.theme != FilterEnum.None && !String.IsNullOrEmpty(instance.currentThemePack) && instance.currentThemePack == cardPack.identificationName && cardPack.theme == filter || (cardPack.identificationName.Contains(FilterEnum.Color.ToString()) && filter == FilterEnum.Color || cardPack.filter == filter.ToString())))
				{
					return shopPack;
				}
			}
		}
		return null;
	}

	public static void LoadShopPackArticleByLevelDatabase()
	{
		// Several rows may share a name; each goes into that name's list.
		var rawList = GameDataManager.GetListFromDatabase<ShopPackArticleByLevel>(SHOP_PACK_ARTICLE_BY_LEVEL, true, GameStatus.MainPark);
		shopPackArticleByLevelDatabase = new Dictionary<string, List<ShopPackArticleByLevel>>();
		for (int i = 0, l = rawList.Count; i < l; i++)
		{
			ShopPackArticleByLevel elem = rawList[i];
			List<ShopPackArticleByLevel> list;
			shopPackArticleByLevelDatabase.TryGetValue(elem.identificationtName, out list);
			if (list == null)
			{
				list = new List<ShopPackArticleByLevel>();
				shopPackArticleByLevelDatabase[elem.identificationtName] = list;
			}
			list.Add(elem);
		}
	}

	public static void LoadShopPackArticleByParkValueDatabase()
	{
		var rawList = GameDataManager.GetListFromDatabase<ShopPackArticleByParkValue>(SHOP_PACK_ARTICLE_BY_PARK_VALUE, true, GameStatus.MainPark);
		shopPackArticleByParkValueDatabase = new Dictionary<int, List<ShopPackArticleByParkValue>>();
		for (int i = 0, l = rawList.Count; i < l; i++)
		{
			ShopPackArticleByParkValue elem = rawList[i];
			List<ShopPackArticleByParkValue> list;
			// Two different names with the same hash would share one list.
			int hash = elem.identificationtName.GetHashCode();
			if (!shopPackArticleByParkValueDatabase.TryGetValue(hash, out list))
			{
				list = new List<ShopPackArticleByParkValue>();
				shopPackArticleByParkValueDatabase[hash] = list;
			}
			list.Add(elem);
		}
	}

	/// <summary>
	/// Builds the list of packs currently offered. Each active pack at or below the player's level,
	/// and in the current season or non-seasonal, goes through per-id rules and then card-content
	/// rules. Some checks have side effects: IsCoasterPackAllowed can clear the coaster timer,
	/// UpdateProgressionPack can start or renew a timer, and the theme rotation can advance and
	/// save.
	/// </summary>
	public List<ShopPack> GetShopPacks()
	{
		List<ShopPack> shopPacks = new List<ShopPack>();

		// Returns an empty list when the catalog is not loaded.
		if (shopPackDatabase != null)
		{
			for (int i = 0, l = shopPackDatabase.Count; i < l; i++)
			{
				ShopPack shopPack = shopPackDatabase[i];
				if (shopPack.isActive && shopPack.levelUnlock <= Account.Instance.PlayerLevel)
				{
					if (shopPack.seasonal == FilterEnum.None || shopPack.seasonal == SeasonalManager.Instance.SeasonEnum)
					{
						// One-time packs disappear once bought.
						if (shopPack.oneTime && PurchasedPack.Contains(shopPack.identificationtName))
						{
							continue;
						}
						else if (shopPack.identificationtName == CARD_PACK_COASTERS)
						{
							if (IsCoasterPackAllowed())
							{
								continue;
							}
						}
						else if (shopPack.identificationtName == CARD_PACK_COASTERS_50OFF)
						{
							if (!IsCoasterPackAllowed())
							{
								continue;
							}
						}
						else if (shopPack.identificationtName == PACK_COLORS)
						{
							if (IsColorPackAllowed(true))
							{
								continue;
							}
						}
						else if (shopPack.identificationtName == CARD_PACK_LEVEL)
						{
							if (!IsLevelPackAllowed())
							{
								continue;
							}
						}
						else if (shopPack.identificationtName == SUBSCRIPTION_VIP)
						{
							// The base VIP subscription is never listed; the 599 variant below
							// passes without a check.
							continue;
						}
						else if (shopPack.identificationtName == SUBSCRIPTION_VIP_599)
						{
							// no check
						}
						else
						{
							// For a progression id, its timer may first be started or renewed, and
							// then the pack is skipped unless that slot is allowed.
							// Non-progression ids leave the flag false and fall through.
							bool isProgressionPack = false;
							for (int j = 0; j < ProgressionPackCount; ++j)
							{
								if (shopPack.identificationtName == CARD_PACK_PROGRESSION[j])
								{
									this.UpdateProgressionPack(j);
									if (!IsProgressionPackAllowed(j))
									{
										isProgressionPack = true;
									}
									break;
								}
							}

							if (isProgressionPack)
							{
								continue;
							}
						}

						// The second stage filters on the contents of the pack's card pack. Packs
						// with no card pack skip this stage and are listed.
						CardPack pack = CardPack.GetCardPackOfPackId(shopPack.articlePack);
						if (pack != null)
						{
							if (pack.theme != FilterEnum.None)
							{
								// With a known time, the first theme pack seen starts the
								// rotation. Otherwise the rotation advances once the minutes since
								// ThemePackStart exceed this pack's duration. For example, with
								// duration 1440 and 1441 minutes elapsed, the next theme starts
								// now.
								var dateTime = TimeManager.Instance.GetDateTime();
								if (dateTime != null)
								{
									if (themePackStart == null)
									{
										this.SetThemePack(shopPack, dateTime);
									}
									else
									{
										var localtime = dateTime.Value;
										if (localtime.Subtract(ThemePackStart.Value).TotalMinutes > shopPack.duration)
										{
											var nextTheme = GetNextThemePack();
											if (nextTheme != null)
											{
												this.SetThemePack(nextTheme, dateTime);
											}
											else
											{
												// Clears the current theme in memory only; there is
												// no SaveShop call and themePackStart is unchanged.
												currentThemePack = null;
											}
										}
									}
								}
								// Only the current theme pack is listed. This check also applies
								// when no time was available and the rotation was not updated.
								if (shopPack.identificationtName != currentThemePack)
								{
									continue;
								}
							}
							else if (pack.forcedColor > 0)
							{
								// Forced-color packs whose card pack id contains "Color" go
								// through color-count checks.
								if (pack.identificationName.Contains(FilterEnum.Color.ToString()))
								{
									if (shopPack.identificationtName == PACK_COLORS)
									{
										// Combined with the earlier check, PACK_COLORS shows only
										// when its own check passes and the discounted one fails.
										if (!IsColorPackAllowed())
										{
											continue;
										}
									}
									else if (shopPack.identificationtName == PACK_COLORS_50OFF)
									{
										if (!IsColorPackAllowed(true))
										{
											continue;
										}
									}
									else
									{
										// Other color packs count the colors that
										// CardDatabase.IsInclude accepts for the pack. For
										// example, with forcedColor 4 and 3 such colors, the pack
										// is hidden. The quarter pack is also hidden once the
										// count reaches 10.
										List<BaseCardData> availableColors = new List<BaseCardData>();
										List<ColorData> colors = CardDatabase.ColorDatabase;
										if (colors != null)
										{
											for (int j = 0, jL = colors.Count; j < jL; ++j)
											{
												var colorData = colors[j];
												if (!CardDatabase.IsInclude(colorData, pack))
												{
													continue;
												}

												availableColors.Add(colorData);
											}
										}
										if (availableColors.Count < pack.forcedColor)
										{
											continue;
										}
										else if (shopPack.identificationtName == PACK_COLORS_QUARTER && availableColors.Count >= ProgressionPackCount)
										{
											continue;
										}
									}
								}
							}
						}

						shopPacks.Add(shopPack);
					}
				}
			}
		}
		return shopPacks;
	}

	/// <summary>
	/// Walks eligible theme packs in catalog order and returns the one after the current theme,
	/// wrapping to the first when the current one is last or not found. With themes A, B and C and
	/// current B it returns C, and with current C it returns A. With a single theme it returns that
	/// same theme, and with no theme it returns null.
	/// </summary>
	private ShopPack GetNextThemePack()
	{
		ShopPack result = null;
		var foundCurrent = false;
		for (int i = 0, l = shopPackDatabase.Count; i < l; i++)
		{
			ShopPack shopPack = shopPackDatabase[i];
			if (shopPack.isActive && shopPack.levelUnlock <= Account.Instance.PlayerLevel)
			{
				if (shopPack.seasonal == FilterEnum.None || shopPack.seasonal == SeasonalManager.Instance.SeasonEnum)
				{
					CardPack pack = CardPack.GetCardPackOfPackId(shopPack.articlePack);
					if (pack != null && pack.theme != FilterEnum.None)
					{
						if (foundCurrent)
						{
							return shopPack;
						}
						if (result == null)
						{
							result = shopPack;
						}
						if (this.CurrentThemePack == shopPack.identificationtName)
						{
							foundCurrent = true;
						}
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Calls made before LoadShop close the game with a localized error. Otherwise it schedules a
	/// single LateSave, so several changes in one frame, such as SetThemePack and AddPurchasedPack,
	/// produce one write.
	/// </summary>
	public void SaveShop()
	{
		if (!isLoaded)
		{
			SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString(error_save_before_load), Shop_SaveShop);
			return;
		}
		if (!needLateSave)
		{
			needLateSave = true;
			CoroutineRunner.RunCoroutine(LateSave());
		}
	}

	/// <summary>
	/// True while a save is scheduled but not yet written.
	/// </summary>
	bool needLateSave;
	IEnumerator LateSave()
	{
		// Waits one frame so every change made this frame goes into the single save.
		yield return null;
		if (needLateSave)
		{
			needLateSave = false;
			// Serializes the whole shop state through SaveData.
			SaveData<Shop, ShopSaveData>.CreateSaveDataObject(this).Save();
		}
	}

	bool isLoaded;
	public void LoadShop()
	{
		// Set before the data is read, so SaveShop works for new players with no save data.
		isLoaded = true;
		ShopSaveData data = SaveData<Shop, ShopSaveData>.LoadSaveData();
		// Without save data, the constructor defaults stay: an empty purchase list and null start
		// times.
		if (data == null) return;

		purchasedPack = new List<string>();
		if (data.purchasedPack != null) purchasedPack.AddRange(data.purchasedPack);

		// The saved progressionPackStart array must hold at least ProgressionPackCount entries.
		for (int i = 0; i < ProgressionPackCount; ++i)
		{
			progressionPackStart[i] = JsonUtilityX.String2DateTime(data.progressionPackStart[i]);
		}

		// The separate fields starterPackStart and progressionPack1..3Start fill slots 0 to 3 only
		// where the array gave null.
		if (progressionPackStart[0] == null) progressionPackStart[0] = JsonUtilityX.String2DateTime(data.starterPackStart);
		if (progressionPackStart[1] == null) progressionPackStart[1] = JsonUtilityX.String2DateTime(data.progressionPack1Start);
		if (progressionPackStart[2] == null) progressionPackStart[2] = JsonUtilityX.String2DateTime(data.progressionPack2Start);
		if (progressionPackStart[3] == null) progressionPackStart[3] = JsonUtilityX.String2DateTime(data.progressionPack3Start);
		// Assigns the backing fields directly, so loading does not trigger the setters' saves.
		coasterPackStart = JsonUtilityX.String2DateTime(data.coasterPackStart);
		levelPackStart = JsonUtilityX.String2DateTime(data.levelPackStart);
		themePackStart = JsonUtilityX.String2DateTime(data.themePackStart);
		currentThemePack = data.currentThemePack;

		// Each time LoadShop runs with any color-pack purchase recorded, it builds a pack holding
		// one of each color that IsInclude accepts for PACK_COLORS's card pack and opens it. This
		// uses PACK_COLORS's contents even when the record is the discounted or gift pack.
		if (purchasedPack.Contains(PACK_COLORS) || purchasedPack.Contains(PACK_COLORS_50OFF) || purchasedPack.Contains(Gift_Admin_Colors_Pack))
		{
			var shopPack = GetShopPackOfId(PACK_COLORS);
			if (shopPack != null)
			{
				var pack = CardPack.GetCardPackOfPackId(shopPack.articlePack);
				if (pack != null)
				{
					List<BaseCardData> colorsOwned = new List<BaseCardData>();
					var colors = CardDatabase.ColorDatabase;
					if (colors != null)
					{
						for (int j = 0, jL = colors.Count; j < jL; ++j)
						{
							var color = colors[j];
							if (!CardDatabase.IsInclude(color, pack))
							{
								continue;
							}
							colorsOwned.Add(color);
						}
					}

					if (colorsOwned.Count > 0)
					{
						var cardPack = new CardPack();
						for (int j = 0, jL = colorsOwned.Count; j < jL; ++j)
						{
							var colorOwned = colorsOwned[j];
							cardPack.AddCard(colorOwned, 1);
						}
						cardPack.identificationName = ownFutureColors;
						cardPack.OpenPack(true);
					}
				}
			}
		}
	}

	/// <summary>
	/// Clears the HUD, switches the main HUD to info-only and removes the currency and filter
	/// views. It then adds ShopView with the category and origin pack as arguments, in that order,
	/// and switches to the clean UI state.
	/// </summary>
	public void OpenShopUi(ShopCategoryEnum defaultCategory = ShopCategoryEnum.None, ShopPack fromPack = null)
	{
		MainHUDView.ClearScreen();

		ViewManager viewManager = ViewManager.Instance;
		viewManager.UpdateView(ViewEnum.MainHUDView, MainHUDView.UpdateViewCommand.ChangeToOnlyInfoUIView);
		viewManager.RemoveView((ushort)ViewEnum.CurrencyHUDView);
		viewManager.RemoveView((ushort)ViewEnum.FilterView);

		viewManager.AddView((ushort)ViewEnum.ShopView, new object[] { defaultCategory, fromPack });

		EventSystem.Dispatch(GameStateEvent.CleanUIGameState);
	}

	/// <summary>
	/// Removes the shop, restores navigation, the currency HUD and the play menu, and returns to
	/// the normal game state.
	/// </summary>
	public void CloseShopUi()
	{
		ViewManager viewManager = ViewManager.Instance;
		viewManager.RemoveView((ushort)ViewEnum.ShopView);
		viewManager.AddView((ushort)ViewEnum.NavigationView);
		viewManager.AddView((ushort)ViewEnum.CurrencyHUDView);
		viewManager.AddView((ushort)ViewEnum.PlayMenuView);

		EventSystem.Dispatch(GameStateEvent.NormalGameState);
	}

	/// <summary>
	/// May start or renew the timer of progression slot idx. It does nothing before load, after
	/// that slot is bought, without a known time, or while any later slot is allowed. Otherwise it
	/// starts the timer if the slot has no start yet, or renews it under the weekend, seven-day and
	/// purchase-order rules below.
	/// </summary>
	public void UpdateProgressionPack(int idx)
	{
		if (!isLoaded) return;

		var identificationtName = CARD_PACK_PROGRESSION[idx];
		if (purchasedPack.Contains(identificationtName))
			return;
		
		// The timer changes only while no later progression slot is currently allowed.
		var killSwitch = true;
		for (int i = CARD_PACK_PROGRESSION.Length - 1; i > idx; --i)
		{
			if (this.IsProgressionPackAllowed(i))
			{
				killSwitch = false;
				break;
			}
		}

		if (!killSwitch) return;
		
		DateTime? dateTime = TimeManager.Instance.GetDateTime();
		if (dateTime == null) return;

		ShopPack shopPack = GetShopPackOfId(identificationtName);
		if (shopPack != null && shopPack.isActive && shopPack.levelUnlock <= Account.Instance.PlayerLevel)
		{
			if (shopPack.seasonal == FilterEnum.None || shopPack.seasonal == SeasonalManager.Instance.SeasonEnum)
			{
				if (this.GetProgressionPackStart(idx) == null)
				{
					// The first start writes the field directly without SaveShop, so it is saved
					// only with a later change.
					this.progressionPackStart[idx] = dateTime;
					return;
				}
				// Renewal happens only on a Friday, Saturday or Sunday in local time.
				if (dateTime.Value.ToLocalTime().DayOfWeek == DayOfWeek.Friday || dateTime.Value.ToLocalTime().DayOfWeek == DayOfWeek.Saturday || dateTime.Value.ToLocalTime().DayOfWeek == DayOfWeek.Sunday)
				{
					var allowNewStart = true;
					// Blocks renewal if any slot started within the last 7 days. For example, a
					// slot started 8 days ago does not block it, but one started 7 days ago does.
					for (int i = 0; i < ProgressionPackCount; ++i)
					{
						var someStart = this.GetProgressionPackStart(i);
						if (someStart != null)
						{
							if (dateTime.Value.Subtract(someStart.Value).TotalDays <= 7)
							{
								allowNewStart = false;
								break;
							}
						}
					}
					if (allowNewStart)
					{
						var renewIt = true;
						for (int i = 0; i < ProgressionPackCount; ++i)
						{
							var someStart = this.GetProgressionPackStart(i);
							// A lifted nullable comparison: it is true only when this slot started
							// strictly after someStart, so i equal to idx never blocks. Any
							// unbought slot that started earlier than this one prevents renewal.
							if (someStart != null && this.progressionPackStart[idx] > someStart)
							{
								if (!purchasedPack.Contains(CARD_PACK_PROGRESSION[i]))
								{
									renewIt = false;
								}
							}
						}
						if (renewIt)
						{
							this.progressionPackStart[idx] = dateTime;
							SaveShop();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// True only when the slot's pack is eligible, started, not bought and not past its duration,
	/// and no later eligible slot is running unbought within its own duration. So if slots 1 and 4
	/// are both running, only slot 4 is allowed.
	/// </summary>
	public Boolean IsProgressionPackAllowed(int idx)
	{
		// This local shadows the array field with the single start time of slot idx.
		var progressionPackStart = this.GetProgressionPackStart(idx);
		var identificationtName = CARD_PACK_PROGRESSION[idx];

		ShopPack shopPack = GetShopPackOfId(identificationtName);
		if (shopPack != null && shopPack.isActive && shopPack.levelUnlock <= Account.Instance.PlayerLevel)
		{
			if (shopPack.seasonal == FilterEnum.None || shopPack.seasonal == SeasonalManager.Instance.SeasonEnum)
			{
				for (int i = CARD_PACK_PROGRESSION.Length - 1; i > idx; --i)
				{
					var someStart = this.GetProgressionPackStart(i);
					var someIdentificationtName = CARD_PACK_PROGRESSION[i];

					ShopPack laterShopPack = GetShopPackOfId(someIdentificationtName);
					if (laterShopPack != null && laterShopPack.isActive && laterShopPack.levelUnlock <= Account.Instance.PlayerLevel)
					{
						if (laterShopPack.seasonal == FilterEnum.None || laterShopPack.seasonal == SeasonalManager.Instance.SeasonEnum)
						{
							if (someStart != null && !PurchasedPack.Contains(someIdentificationtName) && !TimeManager.Instance.IsTimeOver(laterShopPack.duration, someStart))
							{
								return false;
							}
						}
					}
				}
				return progressionPackStart != null && !PurchasedPack.Contains(identificationtName) && !TimeManager.Instance.IsTimeOver(shopPack.duration, progressionPackStart);
			}
		}

		return false;
	}

	/// <summary>
	/// Starts or restarts the discounted coaster timer if that pack is eligible and neither coaster
	/// pack's seasonal event is live. A running timer is reset to now.
	/// </summary>
	public void StartCoasterPack()
	{
		ShopPack shopPack = GetShopPackOfId(CARD_PACK_COASTERS_50OFF);
		if (shopPack != null && shopPack.isActive && Account.Instance.PlayerLevel >= shopPack.levelUnlock && !IsDuringEvent(CARD_PACK_COASTERS) && !IsDuringEvent(CARD_PACK_COASTERS_50OFF))
		{
			var dateTime = TimeManager.Instance.GetDateTime();
			if (dateTime != null)
			{
				CoasterPackStart = dateTime;
			}
		}
	}

	public Boolean IsCoasterPackAllowed()
	{

		// During a coaster event it clears the timer, which saves if the timer changed, and
		// returns true. As a result, GetShopPacks shows the discounted pack and hides the
		// full-price one.
		if (IsDuringEvent(CARD_PACK_COASTERS) || IsDuringEvent(CARD_PACK_COASTERS_50OFF))
		{
			CoasterPackStart = null;
			return true;
		}

		ShopPack shopPack = GetShopPackOfId(CARD_PACK_COASTERS_50OFF);
		if (shopPack != null)
		{
			// Outside events it is true only while the timer runs within the discounted pack's
			// duration, and false when that pack is missing.
			return CoasterPackStart != null && !TimeManager.Instance.IsTimeOver(shopPack.duration, CoasterPackStart);
		}

		return false;
	}

	/// <summary>
	/// True when the pack exists, is seasonal and its season is the current one.
	/// </summary>
	public static Boolean IsDuringEvent(string pack)
	{
		ShopPack others = GetShopPackOfId(pack);
		if (others != null && others.seasonal != FilterEnum.None && SeasonalManager.Instance.SeasonEnum == others.seasonal){
			return true;
		}
		return false;
	}

	/// <summary>
	/// Counts the colors that IsInclude accepts for the chosen pack's card pack and returns true
	/// once there are at least 10. For example, 9 colors give false. A missing, inactive or
	/// level-locked pack also gives false.
	/// </summary>
	public Boolean IsColorPackAllowed(Boolean discount = false)
	{
		ShopPack shopPack;
		if (discount)
		{
			shopPack = GetShopPackOfId(PACK_COLORS_50OFF);
		}
		else
		{
			shopPack = GetShopPackOfId(PACK_COLORS);
		}

		if (shopPack != null && shopPack.isActive && Account.Instance.PlayerLevel >= shopPack.levelUnlock) 
		{
			var pack = CardPack.GetCardPackOfPackId(shopPack.articlePack);
			if (pack != null)
			{
				int colorCount = 0;
				var colors = CardDatabase.ColorDatabase;
				if (colors != null)
				{
					for (int i = 0, l = colors.Count; i < l; ++i)
					{
						var color = colors[i];
						if (!CardDatabase.IsInclude(color, pack))
						{
							continue;
						}
						colorCount++;
					}
				}

				if (colorCount >= ProgressionPackCount)
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Starts or restarts the level pack timer; a running timer is reset to now.
	/// </summary>
	public void StartLevelPack()
	{
		ShopPack shopPack = GetShopPackOfId(CARD_PACK_LEVEL);
		if (shopPack != null && shopPack.isActive && Account.Instance.PlayerLevel >= shopPack.levelUnlock)
		{
			var dateTime = TimeManager.Instance.GetDateTime();
			if (dateTime != null)
			{
				LevelPackStart = dateTime;
			}
		}
	}

	/// <summary>
	/// True only while the level pack exists and its timer runs within the pack's duration.
	/// </summary>
	public Boolean IsLevelPackAllowed()
	{
		ShopPack shopPack = GetShopPackOfId(CARD_PACK_LEVEL);
		if (shopPack != null)
		{
			return LevelPackStart != null && !TimeManager.Instance.IsTimeOver(shopPack.duration, LevelPackStart);
		}

		return false;
	}

	/// <summary>
	/// Coroutine that delivers a bought pack. It waits for and takes the shared ceremony lock, and
	/// resolves the card pack. It records the purchase and credits each currency in its own try
	/// block, so one failure is logged to analytics without blocking the rest. It then opens the
	/// cards, handles subscriptions and starts the matching recap.
	/// </summary>
	public static IEnumerator GivePack(ShopPack shopPack, CardPack cardPack = null, CardPack earlyPack = null, ShopView shopView = null, ShopButton shopButton = null)
	{
		while (MainHUDView.triggerOpenPackCeremonyLock)
		{
			yield return null;
		}

		MainHUDView.triggerOpenPackCeremonyLock = true;
		if (!String.IsNullOrEmpty(shopPack.articlePack))
		{
			if (cardPack == null)
			{
				cardPack = CardPack.GetCardPackOfPackId(shopPack.articlePack);
				if (cardPack == null)
				{
					// An unknown article pack id falls back to a random Reward card pack.
					cardPack = CardPack.GetRandomCardPackOfPackType(PackTypeEnum.Reward);
				}
			}
			if (cardPack != null && earlyPack != null)
			{
				// Waits for a pre-generated pack to finish so that it can be reused below.
				while (!earlyPack.generated)
				{
					yield return null;
				}
			}
		}

		try
		{
			Shop.Instance.AddPurchasedPack(shopPack.identificationtName);
		}
		catch
		{
			AnalyticsWrapper.SendEvent(AnalyticsConstants.PurchaseErrorEventName, new Dictionary<string, object>{
				{ errorPurchase, errorPurchasePack }
			});
		}

		// Balances taken before each grant let DelayedRewards lerp the HUD from the old value to
		// the new one.
		ulong lastSoftCurrency = Wallet.Instance.SoftCurrency;
		ulong addedCoins = 0;
		try
		{
			if (shopPack.articleAmountCoins > 0)
			{
				// Bundles take coins from GetArticleAmount and fall back to articleAmountCoins
				// when that gives 0; the value is unsigned, so <= 0 means 0. Other packs use
				// GetArticleAmount only.
				if (shopPack.shopCategory == ShopCategoryEnum.Bundle)
				{
					shopPack.GetArticleAmount(out addedCoins);
					if (addedCoins <= 0)
						addedCoins = shopPack.articleAmountCoins;
				}
				else
				{
					shopPack.GetArticleAmount(out addedCoins);
				}
				Wallet.Instance.AddSoftCurrency(addedCoins, true);
			}
		}
		catch
		{
			AnalyticsWrapper.SendEvent(AnalyticsConstants.PurchaseErrorEventName, new Dictionary<string, object>{
				{ errorPurchase, errorPurchaseCoins }
			});
		}

		ulong lastHardCurrency = Wallet.Instance.HardCurrency;
		int addedTickets = 0;
		try
		{
			if (shopPack.articleAmountTickets > 0)
			{
				// Bundles use the stored ticket amount; other packs take GetArticleAmount cast to
				// int.
				if (shopPack.shopCategory == ShopCategoryEnum.Bundle)
				{
					addedTickets = shopPack.articleAmountTickets;
				}
				else
				{
					ulong articleAmountTickets;
					shopPack.GetArticleAmount(out articleAmountTickets);
					addedTickets = (int)articleAmountTickets;
				}
				Wallet.Instance.AddHardCurrency(addedTickets, true, true);
			}
		}
		catch
		{
			AnalyticsWrapper.SendEvent(AnalyticsConstants.PurchaseErrorEventName, new Dictionary<string, object>{
				{ errorPurchase, errorPurchaseTickets }
			});
		}

		int lastHeartCurrency = Wallet.Instance.HeartCurrency;
		int addedHearts = 0;
		try
		{
			if (shopPack.articleAmountHearts > 0)
			{
				if (shopPack.shopCategory == ShopCategoryEnum.Bundle)
				{
					addedHearts = shopPack.articleAmountHearts;
				}
				else
				{
					ulong articleAmountHearts;
					shopPack.GetArticleAmount(out articleAmountHearts);
					addedHearts = (int)articleAmountHearts;
				}
				Wallet.Instance.AddHeartCurrency(addedHearts, true);
			}
		}
		catch
		{
			AnalyticsWrapper.SendEvent(AnalyticsConstants.PurchaseErrorEventName, new Dictionary<string, object>{
				{ errorPurchase, errorPurchaseHearts }
			});
		}

		ulong lastFameCurrency = Wallet.Instance.FameCurrency;
		ulong addedFame = 0;
		try
		{
			if (shopPack.articleAmountFame > 0)
			{
				if (shopPack.shopCategory == ShopCategoryEnum.Bundle)
				{
					addedFame = shopPack.articleAmountFame;
				}
				else
				{
					shopPack.GetArticleAmount(out addedFame);
				}
				Wallet.Instance.AddFameCurrency(addedFame);
			}

		}
		catch
		{
			AnalyticsWrapper.SendEvent(AnalyticsConstants.PurchaseErrorEventName, new Dictionary<string, object>{
				{ errorPurchase, errorPurchaseFame }
			});
		}

		CardPack outpack = null;
		try
		{
			// Uses the pre-generated pack if it finished, otherwise stops its generation and
			// generates a new one from cardPack. Delivering the coaster or level pack ends its
			// timer.
			if (shopPack.articlePack != String.Empty && cardPack != null)
			{
				if (earlyPack != null)
				{
					if (earlyPack.generated)
					{
						outpack = earlyPack;
					}
					else
					{
						CoroutineRunner.StopCoroutine(earlyPack.generateCoroutine);
						earlyPack.generateCoroutine = null;
					}
				}
				if (outpack == null)
				{
					outpack = new CardPack();
					outpack.Generate(cardPack);
				}
				outpack.OpenPack(true);
				if (shopPack.identificationtName == CARD_PACK_COASTERS_50OFF)
				{
					Shop.Instance.CoasterPackStart = null;
				}
				else if (shopPack.identificationtName == CARD_PACK_LEVEL)
				{
					Shop.Instance.LevelPackStart = null;
				}
			}
		}
		catch
		{
			AnalyticsWrapper.SendEvent(AnalyticsConstants.PurchaseErrorEventName, new Dictionary<string, object>{
				{errorPurchase, errorPurchaseCards}
			});
		}

		Boolean isVIP = false;

		Product product = InAppPurchaseManager.Instance.GetProduct(shopPack.identificationtName);
		if (product != null && product.definition.type == ProductType.Subscription)
		{
			// For a subscription product, it waits for the VIP status refresh before reading
			// isVIP.
			yield return CoroutineRunner.RunCoroutine(InAppPurchaseManager.Instance.RefreshVIPStatusCoroutine(true, false, false));

			isVIP = InAppPurchaseManager.Instance.isVIP;
			try
			{
				// Unity's bool conversion makes this false when the button was destroyed; a
				// purchase from a live button clears the pending VIP popup.
				if (shopButton)
				{
					Account.Instance.VipPopup = null;
					PlayerPrefs.DeleteKey(VIPPopupKey);
				}

				if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
				{
					// On Android and iOS, a VIP grant sends a transaction event with the receipt's
					// Payload field as context, or an empty string when that field is absent.
					if (isVIP)
					{
						Dictionary<string, object> result = (Dictionary<string, object>)MiniJson.JsonDecode(product.receipt);
						if (result == null)
						{
							result = new Dictionary<string, object>();
						}
						string transactionContext = string.Empty;
						object value;
						if (result.TryGetValue(PayloadKey, out value))
						{
							transactionContext = (string)value;
						}

						AnalyticsWrapper.SendTransactionEvent(product.definition.id, product.metadata.localizedPrice, product.metadata.isoCurrencyCode, transactionContext, null, product.transactionID);
					}
				}

				if (isVIP)
				{
					// Reports VIP, or previous VIP when a VIP subscription is on record, or not
					// VIP.
					string VIPStatus = AnalyticsWrapper.NotVIPStatus;
					if (InAppPurchaseManager.Instance.isVIP)
					{
						VIPStatus = AnalyticsWrapper.VIPStatus;
					}
					else if (Shop.Instance.PurchasedPack.Contains(SUBSCRIPTION_VIP) || Shop.Instance.PurchasedPack.Contains(SUBSCRIPTION_VIP_599))
					{
						VIPStatus = AnalyticsWrapper.PreviousVIPStatus;
					}

					AnalyticsWrapper.SendEvent(AnalyticsConstants.SubscribeToVIPEventName, new Dictionary<string, object>{
					{ "subscribeVIPStatus", VIPStatus },
					{ "subscribePlayerLevel", Account.Instance.PlayerLevel }
					});
				}
			}
			catch
			{
				AnalyticsWrapper.SendEvent(AnalyticsConstants.PurchaseErrorEventName, new Dictionary<string, object>{
					{ errorPurchase, errorPurchaseSubscription }
				});
			}
		}

		// The recap appears only when something was granted; otherwise the lock is released at
		// once.
		Boolean displayRecap = outpack != null || addedCoins > 0 || addedTickets > 0 || addedHearts > 0 || addedFame > 0 || isVIP;
		if (displayRecap)
		{
			// A VIP grant gives the monthly VIP pack, waits for its ceremony, shows the VIP
			// announcement and releases the lock.
			if (isVIP)
			{
				if (shopButton)
				{
					Account.Instance.VipPopup = null;
					PlayerPrefs.DeleteKey(VIPPopupKey);
				}

				CardInventory.GiveMonthlyVIPPack(false);
				while (CardInventory.ceremonyLock)
				{
					yield return null;
				}
				MainHUDView.ClearScreen();
				AnnouncementManager.giveVIP = false;
				AnnouncementManager.Instance.ShowAnnouncement(VIP);
				MainHUDView.triggerOpenPackCeremonyLock = false;
			}
			else if (outpack != null && addedCoins == 0 && addedTickets == 0 && addedHearts == 0 && addedFame == 0)
			{
				EventSystem.Dispatch(UIEvent.OpenPackPressed, outpack, false, false);
			}
			else
			{
				CardInventory.RecapCeremonyParameters parameters = new CardInventory.RecapCeremonyParameters
				{
					cardPack = outpack,
					coins = addedCoins,
					tickets = addedTickets,
					hearts = addedHearts,
					fame = addedFame
				};
				EventSystem.Dispatch(UIEvent.PurchaseRecapStarted, parameters);
			}
		}
		else
		{
			MainHUDView.triggerOpenPackCeremonyLock = false;
		}

		SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.ClaimReward);

		// With both a view and a button, the HUD animation runs afterwards. Otherwise the lock is
		// released and the recap view removed immediately.
		if (shopView != null && shopButton != null)
		{
			CoroutineRunner.RunCoroutine(DelayedRewards(shopPack, outpack, lastSoftCurrency, lastHardCurrency, lastHeartCurrency, lastFameCurrency, shopView, shopButton));
		}
		else
		{
			MainHUDView.triggerOpenPackCeremonyLock = false;
			ViewManager.Instance.RemoveView((ushort)ViewEnum.PurchaseRecapView);
		}
	}

	/// <summary>
	/// Waits for the lock to clear, then animates each granted currency from the shop button to its
	/// HUD counter and lerps the counter from the old balance. After the effects end, it refreshes
	/// the shop view, releases the lock and removes the recap view. A destroyed button skips
	/// straight to the release.
	/// </summary>
	private static IEnumerator DelayedRewards(ShopPack shopPack, CardPack pack, ulong lastSoftCurrency, ulong lastHardCurrency, int lastHeartCurrency, ulong lastFameCurrency, ShopView shopView, ShopButton shopButton)
	{
		while (MainHUDView.triggerOpenPackCeremonyLock)
		{
			yield return null;
		}

		if (!shopButton)
		{
			MainHUDView.triggerOpenPackCeremonyLock = false;
			ViewManager.Instance.RemoveView((ushort)ViewEnum.PurchaseRecapView);
			yield break;
		}

		MainHUDView mainHUDView = ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView);

		// Coins are also animated when the opened pack reports a nonzero totalConvertedCoins.
		Boolean displayCoins = shopPack.articleAmountCoins > 0 || (pack != null && pack.totalConvertedCoins != 0);
		Boolean displayTickets = shopPack.articleAmountTickets > 0;
		Boolean displayHearts = shopPack.articleAmountHearts > 0;
		Boolean displayFame = shopPack.articleAmountFame > 0;

		if (displayCoins || displayTickets || displayHearts || displayFame)
		{
			if (displayCoins && mainHUDView)
			{
				Transform shopButtonTransform = shopButton.transform;
				Transform fromTransform = shopView != null ? shopView.transform : shopButtonTransform;

				CelebrationManager.celebrationFXManager.PlayShopItemCoinsVFX(shopButtonTransform.position, mainHUDView.GetSoftCurrencyHUDPos(), fromTransform, mainHUDView);
				mainHUDView.StartRefreshLerpSoftCurrency(lastSoftCurrency, Wallet.Instance.SoftCurrency, true, false, false);
			}

			if (displayTickets && mainHUDView)
			{
				Transform shopButtonTransform = shopButton.transform;
				Transform fromTransform = shopView != null ? shopView.transform : shopButtonTransform;
				CelebrationManager.celebrationFXManager.PlayShopItemTicketsVFX(shopButtonTransform.position, mainHUDView.GetHardCurrencyHUDPos(), fromTransform, mainHUDView);
				mainHUDView.StartRefreshLerpHardCurrency(lastHardCurrency, Wallet.Instance.HardCurrency, true, false, false);
			}

			if (displayHearts && mainHUDView)
			{
				Transform shopButtonTransform = shopButton.transform;
				Transform fromTransform = shopView != null ? shopView.transform : shopButtonTransform;
				CelebrationManager.celebrationFXManager.PlayShopItemHeartsVFX(shopButtonTransform.position, mainHUDView.GetHeartHUDPos(), fromTransform, mainHUDView);
				mainHUDView.StartRefreshLerpHeartCurrency(lastHeartCurrency, Wallet.Instance.HeartCurrency, true, false, false);
			}

			if (displayFame && mainHUDView)
			{
				Transform shopButtonTransform = shopButton.transform;
				Transform fromTransform = shopView != null ? shopView.transform : shopButtonTransform;
				CelebrationManager.celebrationFXManager.PlayShopItemFameVFX(shopButtonTransform.position, mainHUDView.GetFameHUDPos(), fromTransform, mainHUDView);
				mainHUDView.StartRefreshLerpFameCurrency(lastFameCurrency, Wallet.Instance.FameCurrency, true, false, false);
			}

			// Yields one frame before polling IsPlayingVFX, then waits until no effect is reported
			// playing.
			yield return null;

			while (CelebrationManager.celebrationFXManager.IsPlayingVFX())
			{
				yield return null;
			}
		}

		// The button can be destroyed while the effects play, so it is checked again before the
		// view is refreshed.
		if (!shopButton)
		{
			MainHUDView.triggerOpenPackCeremonyLock = false;
			ViewManager.Instance.RemoveView((ushort)ViewEnum.PurchaseRecapView);
			yield break;
		}

		if (shopView != null)
		{
			shopView.Refresh();
		}

		MainHUDView.triggerOpenPackCeremonyLock = false;
		ViewManager.Instance.RemoveView((ushort)ViewEnum.PurchaseRecapView);
	}
}
