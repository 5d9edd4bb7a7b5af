/*
 * Fills an info panel grid of StatsBar rows for one of three cases: coaster editor results, the
 * park entrance when no park entity is set, or a park entity chosen by its card type.
 * InitializeBars hides every bar, shows only the ones that case uses, sets the grid's constraint
 * count and sometimes moves the panel. RefreshDetailedStatsValues then takes the same three-way
 * split and writes text into each visible bar. Callers set currentParkEntity, priceQuality and
 * coasterResultsInfo before both calls, because both read them. While the park entrance is shown,
 * Update rewrites its load bar every couple of seconds.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.IAP;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Views;
using System;
using UnityEngine;
using UnityEngine.UI;

public class InfoPanelStatsPanel : MonoBehaviour
{
	/// <summary>
	/// These constants hold localization keys, not display text; they are resolved through
	/// Localization.Instance.GetLocalizedString or passed to StatsBar.SetStatName and tooltips.
	/// </summary>
	private static readonly string view__coaster_builder__button__more_info = "view__coaster_builder__button__more_info";

	private static readonly string generic__meter = "generic__meter";

	private static readonly string generic__second = "generic__second";

	private static readonly string coaster_editor_view__km_speed_label = "coaster_editor_view__km_speed_label";

	private static readonly string coaster_editor_view__degrees_label = "coaster_editor_view__degrees_label";

	private static readonly string coaster_editor_view__units_label = "coaster_editor_view__units_label";

	private static readonly string view__stats__name__coaster_result__peep_capacity = "view__stats__name__coaster_result__peep_capacity";

	private static readonly string view__stats__desc__coaster_result__peep_capacity = "view__stats__desc__coaster_result__peep_capacity";

	private static readonly string view__stats__name__coaster_result__length = "view__stats__name__coaster_result__length";

	private static readonly string view__stats__desc__coaster_result__length = "view__stats__desc__coaster_result__length";

	private static readonly string view__stats__name__building__hourly_revenue = "view__stats__name__building__hourly_revenue";

	private static readonly string view__stats__desc__building__hourly_revenue__wp = "view__stats__desc__building__hourly_revenue__wp";

	/// <summary>
	/// The entrance load reads as current over capacity, e.g. 120 and 500 give "120 / 500"; editor
	/// values read as a rounded number, a space, then a localized unit.
	/// </summary>
	private static readonly string ParkEntranceLoadValueFormat = "{0} / {1}";

	private static readonly string CoasterEditorValueFormat = "{0} {1}";

	/// <summary>
	/// Appended after the base durability text when a durability bonus exists, giving "&lt;base&gt;
	/// + &lt;bonus&gt;".
	/// </summary>
	private static readonly string DurabilityValueFormat = " + {0}";

	private static readonly string GenericPlus = "+";

	/// <summary>
	/// Passed as the background color to SetExtra on revenue bars to highlight a gift tree's
	/// effect.
	/// </summary>
	private static readonly Color YELLOW = new Color(1f, 847f / 1000f, 0f);

	/// <summary>
	/// Anchored y values for the prop and coaster editor layouts; every other case leaves the
	/// panel's position as it was.
	/// </summary>
	private const int PositionPropPanelY = 275;

	private const int PositionCoasterEditorPanelY = 300;

	private const int TimeBetweenUpdates = 2;

	[SerializeField]
	private GridLayoutGroup layoutGroup;

	[SerializeField]
	private RectTransform rectTransform;

	[SerializeField]
	private Text title;

	[Header("Commun Stats")]
	[SerializeField]
	private StatsBar satisfactionStatBar;

	[SerializeField]
	private StatsBar qualityPriceStatBar;

	[SerializeField]
	private StatsBar loadStatBar;

	[SerializeField]
	private StatsBar hourlyRevenueStatBar;

	[SerializeField]
	private StatsBar excitementStatBar;

	[SerializeField]
	private StatsBar intensityStatBar;

	[SerializeField]
	private StatsBar nauseaStatBar;

	[SerializeField]
	private StatsBar decorationStatBar;

	[SerializeField]
	private StatsBar durabilityStatBar;

	[SerializeField]
	private StatsBar maxLengthStatBar;

	[SerializeField]
	private StatsBar foodStatBar;

	[SerializeField]
	private StatsBar hygieneStatBar;

	[SerializeField]
	private StatsBar funStatBar;

	[SerializeField]
	private StatsBar rangeStatBar;

	[SerializeField]
	private StatsBar revenueBonusStatBar;

	[SerializeField]
	private StatsBar legendaryStatBar;

	[SerializeField]
	private StatsBar doubleHeartBonus;

	[Header("Coaster Editor Stats")]
	[SerializeField]
	private StatsBar durationStatBar;

	[SerializeField]
	private StatsBar averageSpeedStatBar;

	[SerializeField]
	private StatsBar averageBankingStatBar;

	[SerializeField]
	private StatsBar dropCountStatBar;

	[SerializeField]
	private StatsBar airtimeCountStatBar;

	[SerializeField]
	private StatsBar inversionCountStatBar;

	[SerializeField]
	private StatsBar averageHighStatBar;

	[Space]
	[SerializeField]
	private Sprite bgStatBar;

	[SerializeField]
	private Sprite bgStatBarVIP;

	[SerializeField]
	private Sprite bgStatBarSeasonal;

	[SerializeField]
	private Color defaultTextColor;

	/// <summary>
	/// Null selects the park entrance case; otherwise parkEntityData.cardType decides which bars
	/// appear and get values.
	/// </summary>
	[NonSerialized]
	public ParkEntity currentParkEntity;

	/// <summary>
	/// Preformatted text that is copied unchanged into the quality/price bar.
	/// </summary>
	[NonSerialized]
	public string priceQuality;

	/// <summary>
	/// Read only while isCoasterEditor is true.
	/// </summary>
	[NonSerialized]
	public CoasterEditEINResultsView.CoasterEditEINResultsInfo coasterResultsInfo;

	private MainHUDView mainHudView;

	/// <summary>
	/// Captured once in InitializeBars; Update reuses it, so a capacity change shows only after
	/// InitializeBars runs again.
	/// </summary>
	private int parkCapacity;

	/// <summary>
	/// Non-null only in the park entrance case, which is what lets Update refresh the load bar.
	/// </summary>
	private ParkEntrance parkEntrance;

	private bool isCoasterEditor;

	/// <summary>
	/// Grows by frame time and is reset after each refresh; while parkEntrance is null it keeps
	/// growing, so the first frame after the entrance is shown again can refresh at once.
	/// </summary>
	private float timeToUpdate;

	private void Update()
	{
		timeToUpdate += Time.deltaTime;
		// The total must exceed 2 seconds: with 0.5 s frames the totals are 0.5, 1, 1.5, 2, 2.5,
		// and the refresh happens on the fifth frame because 2 is not greater than 2.
		if (base.gameObject.activeSelf && parkEntrance != null && timeToUpdate > 2f)
		{
			SetParkEntranceLoadStatBarValue();
			timeToUpdate = 0f;
		}
	}

	public void InitializeBars()
	{
		// Hiding everything first lets each branch below switch on only what it needs.
		ResetStatBarsVisibility();
		parkEntrance = null;
		// 5 stays for the coaster editor, ride and shop cases; the entrance, resto and prop
		// branches overwrite it.
		layoutGroup.constraintCount = 5;
		// The mode is decided here and reused by RefreshDetailedStatsValues, SetLoadStatBarValue
		// and SetMaxLengthStatBarValue, so InitializeBars must run before any refresh.
		isCoasterEditor = ViewManager.Instance.IsActiveView(1587015844);
		if (isCoasterEditor)
		{
			title.text = Localization.Instance.GetLocalizedString(view__coaster_builder__button__more_info);
			durationStatBar.gameObject.SetActive(value: true);
			averageSpeedStatBar.gameObject.SetActive(value: true);
			averageBankingStatBar.gameObject.SetActive(value: true);
			dropCountStatBar.gameObject.SetActive(value: true);
			airtimeCountStatBar.gameObject.SetActive(value: true);
			inversionCountStatBar.gameObject.SetActive(value: true);
			averageHighStatBar.gameObject.SetActive(value: true);
			loadStatBar.gameObject.SetActive(value: true);
			maxLengthStatBar.gameObject.SetActive(value: true);
			// anchoredPosition is a struct copy, so only y is changed on the copy and it is
			// assigned back.
			Vector2 anchoredPosition = rectTransform.anchoredPosition;
			anchoredPosition.y = 300f;
			rectTransform.anchoredPosition = anchoredPosition;
		}
		else if (currentParkEntity == null)
		{
			// parkEntrance is cleared for every other view, so Update only refreshes the load bar
			// for the park entrance.
			parkEntrance = ParkManager.currentPark.GetParkEntrance();
			// The HUD view is reused across calls and fetched again only when missing; Unity's
			// overloaded equality makes a destroyed view compare equal to null, so the second
			// check is never reached for one.
			if (mainHudView == null || mainHudView.gameObject == null)
			{
				mainHudView = ViewManager.Instance.GetStayAliveView<MainHUDView>(1092875299);
			}
			parkCapacity = SimulationManager.Instance.RealParkCapacity;
			qualityPriceStatBar.gameObject.SetActive(value: true);
			loadStatBar.gameObject.SetActive(value: true);
			hourlyRevenueStatBar.gameObject.SetActive(value: true);
			layoutGroup.constraintCount = 3;
		}
		else
		{
			// A card type not listed here leaves every bar hidden with the count at 5.
			switch (currentParkEntity.parkEntityData.cardType)
			{
			case CardTypeEnum.BYO:
			case CardTypeEnum.Station:
			case CardTypeEnum.FlatRide:
				satisfactionStatBar.gameObject.SetActive(value: true);
				qualityPriceStatBar.gameObject.SetActive(value: true);
				loadStatBar.gameObject.SetActive(value: true);
				hourlyRevenueStatBar.gameObject.SetActive(value: true);
				excitementStatBar.gameObject.SetActive(value: true);
				intensityStatBar.gameObject.SetActive(value: true);
				nauseaStatBar.gameObject.SetActive(value: true);
				decorationStatBar.gameObject.SetActive(value: true);
				durabilityStatBar.gameObject.SetActive(value: true);
				// Stations and flat rides share this set; only BYO adds the max length bar.
				if (currentParkEntity.parkEntityData.cardType == CardTypeEnum.BYO)
				{
					maxLengthStatBar.gameObject.SetActive(value: true);
				}
				break;
			case CardTypeEnum.Resto:
				satisfactionStatBar.gameObject.SetActive(value: true);
				foodStatBar.gameObject.SetActive(value: true);
				hygieneStatBar.gameObject.SetActive(value: true);
				qualityPriceStatBar.gameObject.SetActive(value: true);
				loadStatBar.gameObject.SetActive(value: true);
				hourlyRevenueStatBar.gameObject.SetActive(value: true);
				// Restaurants use 6, and food courts switch to 4 after adding the range bar.
				layoutGroup.constraintCount = 6;
				if (ParkEntityIdentityHelper.IsParkEntityFoodCourt(currentParkEntity))
				{
					rangeStatBar.gameObject.SetActive(value: true);
					if (ParkEntityIdentityHelper.IsParkEntityDataFoodgodCourt(currentParkEntity.parkEntityData))
					{
						legendaryStatBar.gameObject.SetActive(value: true);
						// This name key and empty value are the legendary bar's only text, because
						// RefreshDetailedStatsValues never writes to it.
						legendaryStatBar.SetStatName("view__stats__name__food_combo");
						legendaryStatBar.SetStatValue(string.Empty);
					}
					layoutGroup.constraintCount = 4;
				}
				break;
			case CardTypeEnum.Shop:
				funStatBar.gameObject.SetActive(value: true);
				satisfactionStatBar.gameObject.SetActive(value: true);
				qualityPriceStatBar.gameObject.SetActive(value: true);
				loadStatBar.gameObject.SetActive(value: true);
				hourlyRevenueStatBar.gameObject.SetActive(value: true);
				if (ParkEntityIdentityHelper.IsParkEntityLoveBirdShop(currentParkEntity))
				{
					doubleHeartBonus.gameObject.SetActive(value: true);
				}
				break;
			case CardTypeEnum.Prop:
				decorationStatBar.gameObject.SetActive(value: true);
				rangeStatBar.gameObject.SetActive(value: true);
				layoutGroup.constraintCount = 2;
				// A gift tree adds the revenue bonus bar, raising the count from 2 to 3.
				if (ParkEntityIdentityHelper.IsParkEntityGiftTreeDecoration(currentParkEntity))
				{
					revenueBonusStatBar.gameObject.SetActive(value: true);
					layoutGroup.constraintCount = 3;
				}
				{
					// Props move the panel to y 275, just below the editor's 300.
					Vector2 anchoredPosition2 = rectTransform.anchoredPosition;
					anchoredPosition2.y = 275f;
					rectTransform.anchoredPosition = anchoredPosition2;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Hides every bar, including legendaryStatBar, so nothing from a previous selection stays
	/// visible.
	/// </summary>
	private void ResetStatBarsVisibility()
	{
		satisfactionStatBar.gameObject.SetActive(value: false);
		qualityPriceStatBar.gameObject.SetActive(value: false);
		loadStatBar.gameObject.SetActive(value: false);
		hourlyRevenueStatBar.gameObject.SetActive(value: false);
		excitementStatBar.gameObject.SetActive(value: false);
		intensityStatBar.gameObject.SetActive(value: false);
		nauseaStatBar.gameObject.SetActive(value: false);
		decorationStatBar.gameObject.SetActive(value: false);
		durabilityStatBar.gameObject.SetActive(value: false);
		maxLengthStatBar.gameObject.SetActive(value: false);
		foodStatBar.gameObject.SetActive(value: false);
		hygieneStatBar.gameObject.SetActive(value: false);
		funStatBar.gameObject.SetActive(value: false);
		rangeStatBar.gameObject.SetActive(value: false);
		revenueBonusStatBar.gameObject.SetActive(value: false);
		legendaryStatBar.gameObject.SetActive(value: false);
		doubleHeartBonus.gameObject.SetActive(value: false);
		durationStatBar.gameObject.SetActive(value: false);
		averageSpeedStatBar.gameObject.SetActive(value: false);
		averageBankingStatBar.gameObject.SetActive(value: false);
		dropCountStatBar.gameObject.SetActive(value: false);
		airtimeCountStatBar.gameObject.SetActive(value: false);
		inversionCountStatBar.gameObject.SetActive(value: false);
		averageHighStatBar.gameObject.SetActive(value: false);
	}

	public void RefreshDetailedStatsValues()
	{
		// Follows the same split as InitializeBars, so each setter writes only to a bar that
		// branch made visible; unlisted card types get no values.
		if (isCoasterEditor)
		{
			SetDurationStatBarValue();
			SetAverageSpeedStatBarValue();
			SetAirtimeCountStatBarValue();
			SetAverageBankingStatBarValue();
			SetAverageHighStatBarValue();
			SetDropCountStatBarValue();
			SetInversionCountStatBarValue();
			SetLoadStatBarValue();
			SetMaxLengthStatBarValue();
		}
		else if (currentParkEntity == null)
		{
			SetQualityPriceStatBarValue();
			SetParkEntranceLoadStatBarValue();
			SetParkEntranceHourlyRevenueStatBarValue();
		}
		else
		{
			switch (currentParkEntity.parkEntityData.cardType)
			{
			case CardTypeEnum.Resto:
				SetSatisfactionStatBarValue();
				SetFoodStatBarValue();
				SetHygieneStatBarValue();
				SetQualityPriceStatBarValue();
				SetLoadStatBarValue();
				SetHourlyRevenueStatBarValue();
				if (ParkEntityIdentityHelper.IsParkEntityFoodCourt(currentParkEntity))
				{
					SetRangeStatBarValue();
				}
				break;
			case CardTypeEnum.BYO:
			case CardTypeEnum.Station:
			case CardTypeEnum.FlatRide:
				SetSatisfactionStatBarValue();
				SetQualityPriceStatBarValue();
				SetLoadStatBarValue();
				SetHourlyRevenueStatBarValue();
				SetExcitementStatBarValue();
				SetIntensityStatBarValue();
				SetNauseaStatBarValue();
				SetDecorationStatBarValue();
				SetDurabilityStarBarValue();
				if (currentParkEntity.parkEntityData.cardType == CardTypeEnum.BYO)
				{
					SetMaxLengthStatBarValue();
				}
				break;
			case CardTypeEnum.Prop:
				SetDecorationStatBarValue();
				SetRangeStatBarValue();
				if (ParkEntityIdentityHelper.IsParkEntityGiftTreeDecoration(currentParkEntity))
				{
					SetRevenueBonusStatBarValue();
				}
				break;
			case CardTypeEnum.Shop:
				SetFunStatBarValue();
				SetSatisfactionStatBarValue();
				SetQualityPriceStatBarValue();
				SetLoadStatBarValue();
				SetHourlyRevenueStatBarValue();
				// This setter checks for the love bird shop itself and does nothing for other
				// shops.
				SetDoubleHeartBonusStatBarValue();
				break;
			}
		}
	}

	private void SetSatisfactionStatBarValue()
	{
		// Without a BasicBrick the bar is blanked instead of showing a number.
		BasicBrick brick = currentParkEntity.construction.GetBrick<BasicBrick>();
		if (brick != null)
		{
			// An average of 0.4 passes through PercentageFormatting as 1, so the bar shows "+" and
			// 1 percent rather than 0.
			satisfactionStatBar.SetStatValue(GenericPlus + Localization.Instance.StringFormatIntPercentage(PercentageFormatting(brick.AvgSatisfaction)));
		}
		else
		{
			satisfactionStatBar.SetStatValue(string.Empty);
		}
	}

	private void SetFoodStatBarValue()
	{
		int value = 0;
		// Data that is not RestoData leaves the value at 0.
		if (currentParkEntity.parkEntityData is RestoData)
		{
			((RestoData)(currentParkEntity.parkEntityData)).Food(currentParkEntity.Level, out value);
		}
		foodStatBar.SetStatValue(value.ToString());
	}

	private void SetHygieneStatBarValue()
	{
		int value = 0;
		// Bathrooms also provide hygiene; any other data shows 0.
		if (currentParkEntity.parkEntityData is RestoData)
		{
			((RestoData)(currentParkEntity.parkEntityData)).Hygiene(currentParkEntity.Level, out value);
		}
		else if (currentParkEntity.parkEntityData is BathroomData)
		{
			((BathroomData)(currentParkEntity.parkEntityData)).Hygiene(currentParkEntity.Level, out value);
		}
		hygieneStatBar.SetStatValue(value.ToString());
	}

	private void SetQualityPriceStatBarValue()
	{
		qualityPriceStatBar.SetStatValue(priceQuality);
	}

	private void SetLoadStatBarValue()
	{
		// In the editor the bar shows the coaster's capacity and gets the capacity name and
		// tooltip keys instead of the load text.
		if (isCoasterEditor)
		{
			loadStatBar.SetStatValue(coasterResultsInfo.capacity.ToString());
			loadStatBar.SetStatName(view__stats__name__coaster_result__peep_capacity);
			loadStatBar.Tooltip.SetString(view__stats__name__coaster_result__peep_capacity, view__stats__desc__coaster_result__peep_capacity);
		}
		else
		{
			BasicBrick brick = currentParkEntity.construction.GetBrick<BasicBrick>();
			currentParkEntity.MaxCapacity(currentParkEntity.Level, out var capacity);
			if (brick != null)
			{
				// Load is capped at 1 and rounded up to whole percent: 0.473 gives ceil(47.3) =
				// 48, and 1.25 is capped to 100.
				float num = brick.GetRideLoad(true);
				num = Math.Min(1f, num);
				loadStatBar.SetStatValue(Localization.Instance.StringFormatPercentage(Mathf.CeilToInt(num * 100f)));
			}
			else
			{
				loadStatBar.SetStatValue(string.Empty);
			}
		}
	}

	private void SetHourlyRevenueStatBarValue()
	{
		// Revenue comes from the CollectableBrick and is formatted with a sign; without that brick
		// the bar is blanked.
		CollectableBrick brick = currentParkEntity.construction.GetBrick<CollectableBrick>();
		if (brick != null)
		{
			hourlyRevenueStatBar.SetStatValue(Localization.Instance.StringFormatGameCurrencyWithSign(brick.GetHourlyRevenue()));
			DecoratedBrick brick2 = currentParkEntity.construction.GetBrick<DecoratedBrick>();
			// When a gift tree influences the building, the bar gets the yellow background.
			if (brick2 != null && brick2.IsInfluencedByGiftTreeProp)
			{
				hourlyRevenueStatBar.SetExtra(isVIP: false, defaultTextColor, bgStatBar, YELLOW);
			}
		}
		else
		{
			hourlyRevenueStatBar.SetStatValue(string.Empty);
		}
		// In a water park the tooltip switches to the water park description key.
		if (SystemManager.IsPlayingWaterPark())
		{
			hourlyRevenueStatBar.Tooltip.SetString(view__stats__name__building__hourly_revenue, view__stats__desc__building__hourly_revenue__wp);
		}
	}

	private void SetExcitementStatBarValue()
	{
		// Excitement, intensity and nausea are read at the entity's current level and shown as
		// plain numbers.
		currentParkEntity.Excitement(currentParkEntity.Level, out var excitement);
		excitementStatBar.SetStatValue(excitement.ToString());
	}

	private void SetIntensityStatBarValue()
	{
		currentParkEntity.Intensity(currentParkEntity.Level, out var intensity);
		intensityStatBar.SetStatValue(intensity.ToString());
	}

	private void SetNauseaStatBarValue()
	{
		currentParkEntity.Nausea(currentParkEntity.Level, out var nausea);
		nauseaStatBar.SetStatValue(nausea.ToString());
	}

	private void SetDecorationStatBarValue()
	{
		DecoratedBrick brick = currentParkEntity.construction.GetBrick<DecoratedBrick>();
		// A DecoratedBrick's DecoValue is shown without a sign; props without one fall back to
		// their data's decoration, shown with "+".
		if (brick != null)
		{
			decorationStatBar.SetStatValue(Localization.Instance.StringFormatIntPercentage(brick.DecoValue));
		}
		else if (currentParkEntity.parkEntityData is PropData)
		{
			((PropData)(currentParkEntity.parkEntityData)).Decoration(currentParkEntity.Level, out var decoration).ToString();
			decorationStatBar.SetStatValue(GenericPlus + Localization.Instance.StringFormatIntPercentage(decoration));
		}
		else
		{
			decorationStatBar.SetStatValue(string.Empty);
		}
	}

	private void SetRevenueBonusStatBarValue()
	{
		// Any data other than GiftTreePropData blanks the bar.
		if (currentParkEntity.parkEntityData is GiftTreePropData)
		{
			((GiftTreePropData)(currentParkEntity.parkEntityData)).RevenueBonus(currentParkEntity.Level, out var revenueBonus).ToString();
			revenueBonusStatBar.SetStatValue(GenericPlus + Localization.Instance.StringFormatIntPercentage(revenueBonus));
			// The bonus is always styled with the yellow background.
			revenueBonusStatBar.SetExtra(isVIP: false, defaultTextColor, bgStatBar, YELLOW);
		}
		else
		{
			revenueBonusStatBar.SetStatValue(string.Empty);
		}
	}

	private void SetDurabilityStarBarValue()
	{
		currentParkEntity.Durability(currentParkEntity.Level, out var durability);
		// For example, a base of 30 and a bonus of 10 are both formatted as minutes and joined as
		// "<30> + <10>"; a bonus of 0 or less adds nothing.
		string text = Localization.Instance.StringFormatMinutes(durability, true, false);
		BreakableBrick brick = currentParkEntity.construction.GetBrick<BreakableBrick>();
		if (brick != null && brick.DurabilityBonusValue > 0)
		{
			text += string.Format(DurabilityValueFormat, Localization.Instance.StringFormatMinutes(brick.DurabilityBonusValue, true, false));
		}
		durabilityStatBar.SetStatValue(text);
		// VIP players get the VIP background and sparkles; everyone else gets the default styling.
		if (InAppPurchaseManager.Instance.isVIP)
		{
			durabilityStatBar.SetExtra(isVIP: true, Color.white, bgStatBarVIP, Color.white);
		}
		else
		{
			durabilityStatBar.SetExtra(isVIP: false, defaultTextColor, bgStatBar, Color.white);
		}
	}

	private void SetMaxLengthStatBarValue()
	{
		if (isCoasterEditor)
		{
			// The editor shows the built coaster's length, e.g. 152.7 rounds to 153 followed by
			// the localized meter unit, and renames the bar and tooltip to the coaster length
			// keys.
			maxLengthStatBar.SetStatValue(string.Format(CoasterEditorValueFormat, Mathf.RoundToInt(coasterResultsInfo.coasterLength), Localization.Instance.GetLocalizedString(generic__meter)));
			maxLengthStatBar.SetStatName(view__stats__name__coaster_result__length);
			maxLengthStatBar.Tooltip.SetString(view__stats__name__coaster_result__length, view__stats__desc__coaster_result__length);
		}
		else
		{
			currentParkEntity.MaxLength(currentParkEntity.Level, out var maxLength);
			// Outside the editor the entity's max length at its level is joined to the unit with a
			// space, matching the editor's shape.
			maxLengthStatBar.SetStatValue(maxLength.ToString() + " " + Localization.Instance.GetLocalizedString(generic__meter));
		}
	}

	private void SetFunStatBarValue()
	{
		int value = 0;
		((ShopData)(currentParkEntity.parkEntityData)).Fun(currentParkEntity.Level, out value);
		funStatBar.SetStatValue(value.ToString());
	}

	private void SetDoubleHeartBonusStatBarValue()
	{
		if (ParkEntityIdentityHelper.IsParkEntityLoveBirdShop(currentParkEntity))
		{
			doubleHeartBonus.SetStatValue(Localization.Instance.StringFormatIntPercentage(((LoveBirdShopData)(currentParkEntity.parkEntityData)).GetDoubleHeartBonus()));
		}
	}

	private void SetRangeStatBarValue()
	{
		int value = 0;
		// InfluenceablePEData is checked first, food courts fall back to RestoData's range, and
		// anything else shows 0.
		if (currentParkEntity.parkEntityData is InfluenceablePEData)
		{
			((InfluenceablePEData)(currentParkEntity.parkEntityData)).Range(currentParkEntity.Level, out value).ToString();
		}
		else if (ParkEntityIdentityHelper.IsParkEntityFoodCourt(currentParkEntity))
		{
			((RestoData)(currentParkEntity.parkEntityData)).Range(currentParkEntity.Level, out value).ToString();
		}
		rangeStatBar.SetStatValue(value.ToString());
	}

	private void SetParkEntranceLoadStatBarValue()
	{
		// mainHudView is only assigned in the entrance branch of InitializeBars; without it the
		// bar is blanked.
		if (mainHudView != null)
		{
			// For example, 120 peeps with a capacity of 500 shows "120 / 500".
			loadStatBar.SetStatValue(string.Format(ParkEntranceLoadValueFormat, mainHudView.GetCurrentPeepAmountValue(), parkCapacity));
			// Once a seasonal bracket has been claimed, the bar switches to the seasonal
			// background.
			if (SeasonalManager.Instance.GetSeasonalClaimedBracket() > 0)
			{
				loadStatBar.SetExtra(isVIP: false, defaultTextColor, bgStatBarSeasonal, Color.white);
			}
		}
		else
		{
			loadStatBar.SetStatValue(string.Empty);
		}
	}

	private void SetParkEntranceHourlyRevenueStatBarValue()
	{
		// Without an entrance the bar is blanked; the water park tooltip is still applied below.
		if (parkEntrance != null)
		{
			hourlyRevenueStatBar.SetStatValue(Localization.Instance.StringFormatGameCurrencyWithSign(parkEntrance.GetHourlyRevenue()));
			if (SeasonalManager.Instance.GetSeasonalClaimedBracket() > 0)
			{
				hourlyRevenueStatBar.SetExtra(isVIP: false, defaultTextColor, bgStatBarSeasonal, Color.white);
			}
		}
		else
		{
			hourlyRevenueStatBar.SetStatValue(string.Empty);
		}
		if (SystemManager.IsPlayingWaterPark())
		{
			hourlyRevenueStatBar.Tooltip.SetString(view__stats__name__building__hourly_revenue, view__stats__desc__building__hourly_revenue__wp);
		}
	}

	private void SetDurationStatBarValue()
	{
		// Editor values are rounded to whole numbers, e.g. a duration of 42.6 shows 43 followed by
		// the localized second unit.
		durationStatBar.SetStatValue(string.Format(CoasterEditorValueFormat, Mathf.RoundToInt(coasterResultsInfo.coasterDuration), Localization.Instance.GetLocalizedString(generic__second)));
	}

	private void SetAverageSpeedStatBarValue()
	{
		averageSpeedStatBar.SetStatValue(string.Format(CoasterEditorValueFormat, Mathf.RoundToInt(coasterResultsInfo.averageSpeed), Localization.Instance.GetLocalizedString(coaster_editor_view__km_speed_label)));
	}

	private void SetAverageBankingStatBarValue()
	{
		averageBankingStatBar.SetStatValue(string.Format(CoasterEditorValueFormat, Mathf.RoundToInt(coasterResultsInfo.averageBanking), Localization.Instance.GetLocalizedString(coaster_editor_view__degrees_label)));
	}

	private void SetDropCountStatBarValue()
	{
		// Drop and inversion counts are shown as they are, while airtime goes through RoundToInt
		// first.
		dropCountStatBar.SetStatValue(coasterResultsInfo.dropCount.ToString());
	}

	private void SetAirtimeCountStatBarValue()
	{
		airtimeCountStatBar.SetStatValue(Mathf.RoundToInt(coasterResultsInfo.airtimeCount).ToString());
	}

	private void SetInversionCountStatBarValue()
	{
		inversionCountStatBar.SetStatValue(coasterResultsInfo.inversionCount.ToString());
	}

	private void SetAverageHighStatBarValue()
	{
		averageHighStatBar.SetStatValue(string.Format(CoasterEditorValueFormat, Mathf.RoundToInt(coasterResultsInfo.averageHigh), Localization.Instance.GetLocalizedString(coaster_editor_view__units_label)));
	}

	/// <summary>
	/// Turns a float percent into a whole number: floor it, but make any nonzero value below 1 into
	/// 1 and cap it at 100. For example, 0.4 gives 1, 57.9 gives 57 and 130.2 gives 100; -0.5
	/// floors to -1 and is left as is.
	/// </summary>
	private int PercentageFormatting(float pFloat)
	{
		int num = Mathf.FloorToInt(pFloat);
		if (num == 0 && !Mathf.Approximately(pFloat, 0f))
		{
			num = 1;
		}
		else if (num > 100)
		{
			num = 100;
		}
		return num;
	}
}
