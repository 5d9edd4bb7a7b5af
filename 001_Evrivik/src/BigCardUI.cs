/*
 * Adds big-card details on top of the main card setup: the placing-limit change at the next level,
 * a width-by-length footprint, a badge when nothing remains to store, and blueprint-specific
 * setup. Initialize runs the base setup first and stops when the base did not set intialized.
 * InitializeCoasterBlueprintBigCard fills a card straight from blueprint data without calling
 * Initialize. It hides the level, limit and gauge elements and ends with the scenario and
 * water-park passes. This class overrides the water-park pass to recentre the footprint.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using System;
using UnityEngine;
using UnityEngine.UI;

public class BigCardUI : MainCardUI
{
	private static readonly string achievement__title__maxed_cards_count_03 = "achievement__title__maxed_cards_count_03";

	private static readonly string zero_one = "{0}{1}";

	private static readonly string string_x = "x";

	private static readonly string plus = "+";

	[Header("BigCardUI")]
	[SerializeField]
	private Image placingLimitationAddBack;

	[SerializeField]
	private Text placingLimitationAddLabel;

	[SerializeField]
	private GameObject footprint;

	[SerializeField]
	private Text sizeText;

	[SerializeField]
	private GameObject mallBadge;

	[SerializeField]
	private Text mallBadgeText;

	public override void Initialize(BaseCardData entityData, int showLevel = 0, bool isOpeningCard = false, bool afterAnim = false)
	{
		if (!(this == null))
		{
			base.Initialize(entityData, showLevel, isOpeningCard, afterAnim);
			if (!intialized)
			{
				return;
			}
			int level = entityData.GetLevel();
			// The label shows the difference between the first limit returned for -1 and the first
			// for level + 1. For example, 5 and 8 give "+" and the formatted 3. A negative
			// difference gets no prefix, and a difference of 0 hides both label and background.
			int currentLimit = GetPlacingLimitations(-1)[0];
			int nextLimit = GetPlacingLimitations(level + 1)[0];
			int limitIncrease = nextLimit - currentLimit;
			if (limitIncrease != 0)
			{
				placingLimitationAddLabel.text = string.Format(zero_one, (limitIncrease > 0) ? plus : string.Empty, Localization.Instance.StringFormatGameCurrency(limitIncrease, false));
				placingLimitationAddLabel.enabled = true;
				placingLimitationAddBack.enabled = true;
			}
			else
			{
				placingLimitationAddLabel.enabled = false;
				placingLimitationAddBack.enabled = false;
			}
			// Station cards are excluded here, so only other park entities use their own size,
			// such as width 3 and length 4 giving "3x4". Complete coasters show their station's
			// size instead, and incomplete coasters or any other card hide the footprint.
			if (entityData is BaseParkEntityData && !(entityData is CoasterStationData))
			{
				sizeText.text = ((BaseParkEntityData)entityData).width + string_x + ((BaseParkEntityData)entityData).length;
				footprint.SetActive(value: true);
			}
			else if (entityData is BaseCoasterData && !((BaseCoasterData)entityData).IsCoasterIncompleted())
			{
				sizeText.text = ((BaseCoasterData)entityData).Station.width + string_x + ((BaseCoasterData)entityData).Station.length;
				footprint.SetActive(value: true);
			}
			else
			{
				footprint.SetActive(value: false);
			}
			// The badge is only touched in mall context. Elsewhere it keeps whatever state it
			// already had, and the null checks let card prefabs without a badge skip this.
			if (reopenMallOnClose || ViewManager.Instance.IsActiveView(140308217))
			{
				if (mallBadge != null && mallBadgeText != null)
				{
					if (entity.GetRemainingStoredSum() <= 0)
					{
						mallBadge.SetActive(value: true);
						mallBadgeText.text = Localization.Instance.GetLocalizedString(achievement__title__maxed_cards_count_03);
					}
					else
					{
						mallBadge.SetActive(value: false);
					}
				}
			}
			// GetType returns the runtime type, so only exact BigCardUI instances reach this call.
			// Subclasses do not.
			if (entityData is BlueprintCoasterData && base.GetType() == typeof(BigCardUI))
			{
				InitializeCoasterBlueprintPEButtonData(parkEntity, entityData, isOpeningCard);
			}
		}
	}

	public void InitializeCoasterBlueprintBigCard(BaseCardData entityData, ParkEntity parkEntity, bool inBuildMenu)
	{
		BlueprintCoasterData blueprintCoasterData = entityData as BlueprintCoasterData;
		// Custom blueprints take their image from CoasterBYO and show the blueprint marker. Other
		// blueprints use the card image, and a null image leaves the previous sprite in place.
		bool isCustom = blueprintCoasterData.identificationName.Contains(BaseCardUI.string_Custom);
		entity = entityData;
		this.parkEntity = parkEntity;
		gauge.SetActive(value: false);
		collection.enabled = true;
		if (blueprintCoasterData.IsCoasterIncompleted())
		{
			collection.text = Localization.Instance.GetLocalizedString(card__incomple_collection);
		}
		else
		{
			collection.text = Localization.Instance.GetLocalizedString(card__completed_collection);
		}
		cardName.text = Localization.Instance.GetLocalizedString(blueprintCoasterData.locNameId);
		placingLimitationLabel.transform.parent.gameObject.SetActive(value: false);
		placingLimitationAddBack.transform.parent.gameObject.SetActive(value: false);
		levelGroup.SetActive(value: false);
		incomplete.gameObject.SetActive(value: false);
		if (!isCustom)
		{
			Sprite image = entity.GetImage();
			if ((bool)image)
			{
				parkEntityIcon.sprite = image;
			}
			parkEntityIcon.material = null;
			blueprintMarker.gameObject.SetActive(value: false);
		}
		else
		{
			Sprite image = blueprintCoasterData.CoasterBYO.GetImage();
			parkEntityIcon.sprite = image;
			parkEntityIcon.material = null;
			blueprintMarker.gameObject.SetActive(value: true);
		}
		if (badge != null)
		{
			badge.SetActive(value: false);
		}
		CoasterTypeEnum coasterType = entity.GetCoasterType();
		// Enum value 1 maps to marker 0. A type whose index falls outside coasterMarkers leaves
		// every marker disabled.
		int markerIndex = (int)(coasterType - 1);
		for (int i = 0; i < coasterMarkers.Length; i++)
		{
			Image marker = coasterMarkers[i];
			marker.enabled = i == markerIndex;
		}
		back.sprite = GetCardBack(entityData.cardRarity);
		back.gameObject.SetActive(value: true);
		backLegendary.gameObject.SetActive(value: false);
		SetHeaderFont(blueFontColor, false);
		InitializeScenarioCard();
		InitializeWaterParkCard();
	}

	public override void InitializeWaterParkCard()
	{
		base.InitializeWaterParkCard();
		// The footprint is recentred only for cards that are not blueprint subcards, and only
		// while a water park is being played.
		if (SystemManager.IsPlayingWaterPark() && !isBlueprintSubcard)
		{
			RectTransform footprintRect = footprint.GetComponent<RectTransform>();
			footprintRect.anchoredPosition = Vector2.zero;
		}
	}
}
