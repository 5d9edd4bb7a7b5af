/*
 * Fills in a card view for one card's data and keeps it in step as the amount the player owns
 * changes. Initialize first restores the sizes cached in Awake, then sets icon tint, labels,
 * badge, card back, seasonal icon and upgrade visuals. Blueprint coasters, scenario parks and
 * water parks then override parts of that layout, in that order. RefreshCardAmount and
 * UpdateLevelRelatedValues can be called later to redraw the amount text, gauge and level. Whether
 * ownedCard is null decides most branches: a card with no ownedCard is drawn as a preview, either
 * greyed out or as a black silhouette.
 */
using System;


using DG.Tweening;

using Evrivik.RCTM.Database;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.IAP;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class BaseCardUI : CardUI
{
	/// <summary>
	/// Horizontal offset given to the fame cost block when it is anchored to the left on small
	/// water park cards.
	/// </summary>
	private const float WPDefaultIconX = 52f;

	[Header("BaseCardUI")]
	[SerializeField] protected RectTransform cardContent;

	[SerializeField] protected Text cardName;

	[SerializeField] protected Image parkEntityIcon;

	[SerializeField] protected Image secondaryParkEntityIcon;

	[SerializeField] protected GameObject levelGroup;

	[SerializeField] protected Text level;

	[SerializeField] protected GameObject roundLevelGroup;

	[SerializeField] private Image roundLevelBack;

	[SerializeField] private Text roundLevel;

	[SerializeField] private Text amount;

	[SerializeField] protected GameObject gauge;

	[SerializeField] private Scrollbar bar;

	[SerializeField] protected Image barHandle;

	[SerializeField] private Sprite barHandleGreen;

	[SerializeField] private Sprite barHandleBlue;

	[SerializeField] private Sprite barHandleYellow;

	[SerializeField] protected Text collection;

	[SerializeField] protected Image back;

	[SerializeField] protected Image backLegendary;

	[SerializeField] protected GameObject badge;

	[SerializeField] private GameObject header;

	[SerializeField] protected Image miniUpgradeIcon;

	[SerializeField] protected Image maxLevelIcon;

	[SerializeField] private Sprite arrowGreen;

	[SerializeField] private Sprite arrowBlack;

	[SerializeField] protected GameObject subCardGroup;

	[SerializeField] private Text subCardLabel;

	[SerializeField] protected Material desaturateMaterial;

	[SerializeField] protected Image seasonalIcon;

	[SerializeField] protected Image[] coasterMarkers;

	[SerializeField] private Text blueprintText;

	[Header("Water Park")]
	[SerializeField] protected Image wpGauge;

	[SerializeField] protected GameObject wpRoundLevel;

	[SerializeField] protected Text wpRoundLevelText;

	[SerializeField] protected GameObject wpUpgradeArrow;

	[SerializeField] protected RectTransform wpFameCost;

	[SerializeField] protected Text wpCostText;

	[SerializeField] protected Image wpFameIcon;

	[SerializeField] protected GameObject wpBoxGroup;

	[SerializeField] protected Text wpBoxText;

	[SerializeField] protected GameObject wpVIPBackground;

	/// <summary>
	/// Set while RefreshResizableCard has shrunk this card, so the next call can undo that shrink
	/// before deciding again.
	/// </summary>
	[NonSerialized]
	protected bool resized;

	[NonSerialized]
	public bool canBeResized;

	[NonSerialized]
	public bool forceResized;

	protected readonly Color blueFontColor = new Color(0.02f, 0.36f, 0.45f, 1f);

	private readonly Color yellowFontColor = new Color(0.984f, 0.765f, 0.282f, 1f);

	private static readonly string ParkEntityPhotoBoothId = "Utilities_PhotoBooth";

	private static readonly string ColorCardName = "enum__card_type__color";

	protected static readonly string SkinCardName = "enum__card_type__skin_theme";

	private static readonly string ParkEntityPhotoBoothName = "park_entity__utilities__name__photo_booth";

	protected static readonly string ParkEntityPhotoBoothLocked = "view__card__locked_photo_booth";

	private static readonly string ParkEntityAchievementName = "card__achievement_statue__unlocked";

	private static readonly string ParkEntityAchievementLocked = "card__achievement_statue__locked";

	private static readonly string CoasterTrackLevelRequiredMessageID = "view__build_menu__error__missing_base_track_level";

	protected static readonly string card__collection = "card__collection";

	protected static readonly string card__completed_collection = "card__completed_collection";

	private static readonly string card__owned = "card__owned";

	private static readonly string card__level = "card__level";

	private static readonly string card__level_max = "card__level_max";

	protected static readonly string string_Custom = "Custom";

	private static readonly string curly_zero_one = "{0} / {1}";

	private static readonly string curly_zero = "{0}";

	/// <summary>
	/// Background of the round scenario level badge; it turns GreenLevel once enough copies are
	/// owned to merge.
	/// </summary>
	private static readonly Color GrayedLevel = new Color(0.367f, 0.367f, 0.367f);

	private static readonly Color GreenLevel = new Color(0.02f, 0.77f, 0.074f);

	private static readonly string generic_free = "generic_free";

	private static readonly string x_0_2 = "x{0,-2}";

	// The cardContent height defined in the UI editor
	private float cardContentHeight;

	// The card Image width and height defined in the UI editor
	private float cardImageHeight;
	private float cardImageWidth;

	/// <summary>
	/// Rect of parkEntityIcon, cached so its editor size can be restored and scaled; it stays null
	/// if the icon has no RectTransform.
	/// </summary>
	private RectTransform cardImageRectTransform;

	/// <summary>
	/// Indexed by GetCardBack; the three tables keep the same colour order so one index works in
	/// every park mode.
	/// </summary>
	private static readonly string[] CARD_BACKS = new string[]
	{
		"CardBack/Card_Blue",
		"CardBack/Card_Purple",
		"CardBack/Card_Legendary",
		"CardBack/Card_Orange",
		"CardBack/Card_LightBlue"
	};

	private static readonly string[] SCENARIO_CARD_BACKS = new string[]
	{
		"CardBack/Card_Scenario_DarkBlue",
		"CardBack/Card_Scenario_Violet",
		"CardBack/Card_Scenario_VIP",
		"CardBack/Card_Scenario_Orange",
		"CardBack/Card_Scenario_LightBlue"
	};

	private static readonly string[] WATER_PARK_CARD_BACKS = new string[]
	{
		"CardBack/Card_WP_DarkBlue",
		"CardBack/Card_WP_Violet",
		"CardBack/Card_WP_Legendary",
		"CardBack/Card_WP_Orange",
		"CardBack/Card_WP_LightBlue"
	};

	private static readonly Vector2 AnchoredCenter = new Vector2(0.5f, 0.5f);

	private static readonly Vector2 AnchoredLeft = new Vector2(0f, 0.5f);

	/// <summary>
	/// Caches the layout sizes before anything rescales them, so later scaling (1.15x content, 1.3x
	/// icon) can always start from the editor values.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		cardContentHeight = cardContent.GetHeight();
		cardImageRectTransform = parkEntityIcon.GetComponent<RectTransform>();
		if(cardImageRectTransform)
		{
			cardImageHeight = cardImageRectTransform.GetHeight();
			cardImageWidth = cardImageRectTransform.GetWidth();
		}
	}

	public override void Initialize(BaseCardData entityData, int showLevel = 0, bool isOpeningCard = false, bool afterAnim = false)
	{
		// Unity's overloaded equality makes a destroyed component compare equal to null, so a
		// stale reference returns here instead of throwing.
		if(this == null)
		{
			return;
		}

		// Restores the editor sizes first, so that scaling from an earlier scenario or water park
		// setup does not build up when the view is reused.
		if(cardContentHeight > 0)
		{
			cardContent.SetHeight(cardContentHeight);
		}
		if (cardImageRectTransform)
		{
			if(cardImageHeight > 0f)
			{
				cardImageRectTransform.SetHeight(cardImageHeight);
			}

			if(cardImageWidth > 0f)
			{
				cardImageRectTransform.SetWidth(cardImageWidth);
			}
		}

		base.Initialize(entityData, showLevel, isOpeningCard, afterAnim);

		cardName.text = Localization.Instance.GetLocalizedString(entityData.locNameId);

		Sprite img = entityData.GetImage();

		if (img)
		{
			parkEntityIcon.sprite = img;
		}

		// Icon tint has three states: owned shows full colour, not owned but unlocked shows a
		// desaturated grey, and not unlocked at the player's level shows a black silhouette.
		if (ownedCard != null)
		{
			parkEntityIcon.material = null;
			parkEntityIcon.color = Color.white;
		}
		else
		{
			//Level unlock point.
			//Any parkentity, including achievements and statues,
			//can only level up after  unlock level minus 1.
			if (entityData.levelUnlock <= Account.Instance.PlayerLevel)
			{
				parkEntityIcon.material = desaturateMaterial;
				parkEntityIcon.color = Color.white;
			}
			else
			{
				parkEntityIcon.material = null;
				parkEntityIcon.color = Color.black;
			}

			//Monuments cannot have duplicate copies, so the Op Card should be just zapped.
			//Containing only an icon and the label, "Monument UNLOCKED" or "Monument LOCKED".
			if (!entityData.HasLevel())
			{
				// A level-less achievement card (any non-Color card with an achievement id) or a
				// photo booth stays a silhouette until owned, even when the player level is high
				// enough.
				if ((entityData.cardType != CardTypeEnum.Color && entityData.achievementUnlock != string.Empty) ||
					entityData is PhotoBoothData)
				{
					parkEntityIcon.material = null;
					parkEntityIcon.color = Color.black;
				}
			}
		}

		if (secondaryParkEntityIcon != null)
        {
			// Only colour cards show a second image; its owned tint comes from the card's own
			// colour, not white.
			if (entityData is ColorData)
            {
				var secondaryImg = entityData.GetSecondaryImage("Items/ItemImages/");

				if (secondaryImg != null)
                {
					secondaryParkEntityIcon.sprite = secondaryImg;
					if (ownedCard == null)
					{
						//Level unlock point.
						//Any parkentity, including achievements and statues,
						//can only level up after  unlock level minus 1.
						if (entityData.levelUnlock <= Account.Instance.PlayerLevel)
						{
							secondaryParkEntityIcon.material = desaturateMaterial;
							secondaryParkEntityIcon.color = Color.white;
						}
						else
						{
							secondaryParkEntityIcon.material = null;
							secondaryParkEntityIcon.color = Color.black;
						}
					}
                    else
                    {
						secondaryParkEntityIcon.material = null;
						var cd = entityData as ColorData;
						secondaryParkEntityIcon.color = cd.GetCardColor();
					}

					secondaryParkEntityIcon.gameObject.SetActive(true);
				}
                else
                {
					secondaryParkEntityIcon.gameObject.SetActive(false);
				}
            }
            else
            {
				secondaryParkEntityIcon.gameObject.SetActive(false);
			}
		}

		if (levelGroup)
		{
			levelGroup.SetActive(true);
		}

		// Baseline for the upgrade and max icons; RefreshUpgradeIcon and RefreshCardAmount then
		// switch them as the state requires.
		miniUpgradeIcon.gameObject.SetActive(true);
		maxLevelIcon.gameObject.SetActive(false);

		if (blueprintText)
		{
			blueprintText.enabled = false;
		}

		// For an owned card the bar is made active before the level and amount refresh, because
		// RefreshUpgradeIcon only draws when the bar is active.
		if (ownedCard != null)
		{
			bar.gameObject.SetActive(true);

			UpdateLevelRelatedValues();

			barHandle.GetComponent<ColorSwapper>().enabled = false;

			RefreshCardAmount(ownedCard.amount);
		}
		else // Not owned
		{
			level.enabled = false;

			//Op Cards with no levels are either an achievement statue or photo booth.
			//They should display the amount: 0 / 1.
			if (entityData.HasLevel())
			{
				amount.enabled = true;
				// A preview shows zero copies out of the merge amount, for example "0 / 10".
				SetAmountText(0, entityData.GetAmountToMerge());
			}

			bar.gameObject.SetActive(false);
		}

		//The absence of ownedCard signifies deck preview.
		//Unlike ownedCard, it is fine that insertCard is null here.
		//Deck preview with insertCard can only be opened from the build menu.
		badge.SetActive(
			ownedCard != null &&
			ownedCard.IsNewCard() &&
			!isBlueprintSubcard &&
			ParkEditor.GetCurrentParkState() != ParkEditor.ParkState.FairLandmarkMode &&
			ParkEditor.GetCurrentParkState() != ParkEditor.ParkState.HeliportLandmarkMode
		);

		// Coaster parts and stations show their card-type label only when owned.
		if (ownedCard != null && (entityData is BaseCoasterPartData || entityData is CoasterStationData))
		{
			subCardLabel.enabled = true;
			subCardLabel.text = EnumToStringConverter.GetStringValueForCardType(entityData.cardType);

			if (subCardGroup)
			{
				subCardGroup.SetActive(true);
			}
		}
		else
		{
			subCardLabel.enabled = false;
			if (subCardGroup)
			{
				subCardGroup.SetActive(false);
			}
		}

		// Runs after base.Initialize, so it tests the entity set by this call.
		RefreshResizableCard();

		// Level-less cards use the collection line instead of level, amount and bar; the text
		// depends on kind and ownership, with the completed-collection text as fallback.
		if (!entityData.HasLevel())
		{
			if ((entityData.cardType != CardTypeEnum.Color && entityData.achievementUnlock != string.Empty) ||
				entityData is PhotoBoothData)
			{
				var isPhotoBooth = entityData is PhotoBoothData;
				if (ownedCard != null)
				{
					collection.text = isPhotoBooth ? Localization.Instance.GetLocalizedString(ParkEntityPhotoBoothName) : Localization.Instance.GetLocalizedString(ParkEntityAchievementName);
				}
				else
				{
					collection.text = isPhotoBooth ? Localization.Instance.GetLocalizedString(ParkEntityPhotoBoothLocked) : Localization.Instance.GetLocalizedString(ParkEntityAchievementLocked);
				}
			}
			else if (entityData.cardType == CardTypeEnum.Color)
			{
				if (ownedCard != null)
				{
					collection.text = Localization.Instance.GetLocalizedString(ColorCardName);
				}
				else
				{
					collection.text = Localization.Instance.GetLocalizedString(card__collection);
				}
			}
			else if (entityData.cardType == CardTypeEnum.Skin)
			{
				if (ownedCard != null)
				{
					collection.text = string.Format(Localization.Instance.GetLocalizedString(SkinCardName), EnumToStringConverter.GetStringForThemeType(entityData.theme));
				}
				else
				{
					collection.text = Localization.Instance.GetLocalizedString(card__collection);
				}
			}
			else if (isBlueprintSubcard)
			{
				collection.text = Localization.Instance.GetLocalizedString(card__owned);
			}
			else
			{
				collection.text = Localization.Instance.GetLocalizedString(card__completed_collection);
			}

			collection.enabled = true;

			level.enabled = false;
			amount.enabled = false;
			bar.gameObject.SetActive(false);
		}
		else
		{
			collection.enabled = false;
		}

		CoasterTypeEnum coasterType = entityData.GetCoasterType();
		// Coaster type value 1 lights marker 0, value 2 lights marker 1, and so on; a type of
		// value 0 gives -1, so no marker is lit.
		int num = (int)(coasterType - 1);
		for (int i = 0; i < coasterMarkers.Length; i++)
		{
			coasterMarkers[i].enabled = i == num;
		}

		// White text with outline is the default header; only rarities outside the four named ones
		// switch to blue text without outline.
		SetHeaderFont(Color.white, true);
		switch (entityData.cardRarity)
		{
			case CardRarityEnum.Common:
				back.sprite = GetCardBack(entityData.cardRarity);
				back.gameObject.SetActive(true);
				backLegendary.gameObject.SetActive(false);
				break;
			case CardRarityEnum.Epic:
				back.sprite = GetCardBack(entityData.cardRarity);
				back.gameObject.SetActive(true);
				backLegendary.gameObject.SetActive(false);
				break;
			case CardRarityEnum.Rare:
				back.sprite = GetCardBack(entityData.cardRarity);
				back.gameObject.SetActive(true);
				backLegendary.gameObject.SetActive(false);
				break;
			case CardRarityEnum.Legendary:

				// Fix Legendary Card VIP Background in Editor
				if (!SystemManager.IsPlayingMainPark())
				{
					back.sprite = GetCardBack(entityData.cardRarity);
					back.gameObject.SetActive(true);
					backLegendary.gameObject.SetActive(false);
				}
				else
				{
					back.gameObject.SetActive(false);
					backLegendary.gameObject.SetActive(true);
				}

				break;
			default:
				back.sprite = GetCardBack(entityData.cardRarity);
				back.gameObject.SetActive(true);
				backLegendary.gameObject.SetActive(false);
				SetHeaderFont(blueFontColor, false);
				break;
		}

		string seasonalIconResource = CardDatabase.GetSeasonalThemeIconPath(entityData.theme, entityData.seasonal);
		Sprite seasonalSprite = Resources.Load<Sprite>(seasonalIconResource);

		// A missing seasonal sprite hides the icon; when present it follows the same three-state
		// tint as the main icon.
		if (seasonalSprite != null)
		{
			seasonalIcon.sprite = seasonalSprite;
			seasonalIcon.enabled = true;
			if (ownedCard != null)
			{
				seasonalIcon.material = null;
				seasonalIcon.color = Color.white;
			}
			else
			{
				//Level unlock point.
				//Any parkentity, including achievements and statues,
				//can only level up after  unlock level minus 1.
				if (entityData.levelUnlock <= Account.Instance.PlayerLevel)
				{
					seasonalIcon.material = desaturateMaterial;
					seasonalIcon.color = Color.white;
				}
				else
				{
					seasonalIcon.material = null;
					seasonalIcon.color = Color.black;
				}
			}

			// A greyed-out card desaturates the seasonal icon whatever its ownership tint.
			if (shouldGreyedOutCard)
			{
				seasonalIcon.material = desaturateMaterial;
			}
		}
		else
		{
			seasonalIcon.enabled = false;
		}

		RefreshUpgradeIcon();

		// Only the exact BaseCardUI type runs this; subclasses skip it.
		if (entityData is BlueprintCoasterData && GetType() == typeof(BaseCardUI))
		{
			InitializeCoasterBlueprintPEButtonData(parkEntity, entityData, isOpeningCard);
		}

		// The scenario and water park passes run last because they override the level, gauge and
		// content height set above.
		InitializeScenarioCard();

		InitializeWaterParkCard();
	}

	/// <summary>
	/// Redraws a blueprint coaster card according to whether its base track is levelled enough for
	/// the saved coaster length. Then it replaces entity and ownedCard with the blueprint's data.
	/// The first parameter is the park entity stored in parkEntity, not card data.
	/// </summary>
	public virtual void InitializeCoasterBlueprintPEButtonData(ParkEntity entityData, BaseCardData cardData, bool isOpeningCard)
	{
		//  When we have the Coaster Blueprint card and the Coaster track needs more level with lenght/nb L used.
		BlueprintCoasterData coaster = (cardData as BlueprintCoasterData);
		bool isCustomCoaster = coaster.identificationName.Contains(string_Custom);
		CoasterSaveData saveData = coaster.CoasterSaveData;
		
		if (saveData != null)
		{
			// A custom coaster always shows its build-your-own image in full colour and skips the
			// level checks.
			if (isCustomCoaster)
			{
				collection.enabled = false;
				Sprite sprite = coaster.CoasterBYO.GetImage();
				parkEntityIcon.sprite = sprite;
				parkEntityIcon.material = null;
				parkEntityIcon.color = Color.white;
			}
			else
			{
				// entity still holds the card set before this call at this point; it is replaced
				// by cardData further down.
				Sprite img = entity.GetImage();

				if (img)
				{
					parkEntityIcon.sprite = img;
				}

				parkEntityIcon.material = null;
				parkEntityIcon.color = Color.white;

				// Level the base track needs for the saved length. It counts as reached only if
				// the base set is owned and its level is at least that value.
				int levelRequired = coaster.BaseSet.LevelRequiredForLength(saveData.lenght, coaster.MaxLength, coaster.BaseSet.GetLevel());
				bool requiredLevelReached = coaster.BaseSet.ownedCard != null && coaster.BaseSet.ownedCard.Level >= levelRequired;

				// Checks run in priority order. A player level below unlock, with the card not
				// owned, gives a silhouette with no text or bar. A base track level too low gives
				// a silhouette plus the required-level message. A card not owned is desaturated.
				// An opening card shows the blueprint text. Anything else shows the collection
				// line.
				if (coaster.levelUnlock > Account.Instance.PlayerLevel && !coaster.IsCardOwned())
				{
					collection.enabled = false;
					parkEntityIcon.color = Color.black;
					if(secondaryParkEntityIcon != null)
                    {
						secondaryParkEntityIcon.color = Color.black;
					}
					bar.gameObject.SetActive(false);
				}
				else if (!requiredLevelReached)
				{
					parkEntityIcon.color = Color.black;

					collection.enabled = true;
					collection.text = string.Format(Localization.Instance.GetLocalizedString(CoasterTrackLevelRequiredMessageID), levelRequired);
				}
				else if (coaster.ownedCard == null)
				{
					parkEntityIcon.material = desaturateMaterial;
					if (secondaryParkEntityIcon != null)
					{
						secondaryParkEntityIcon.material = desaturateMaterial;
					}
					collection.enabled = false;
				}
				else if (isOpeningCard && blueprintText != null)
				{
					blueprintText.enabled = true;
					collection.enabled = false;
				}
				else
				{
					collection.enabled = true;
				}
			}
		}

		// The level row and gauge are always hidden, and the markers are recomputed from the
		// blueprint's own coaster type.
		parkEntity = entityData;
		gauge.SetActive(false);
		if (levelGroup != null)
		{
			levelGroup.SetActive(false);
		}
		if (coaster != null)
		{
			cardName.text = Localization.Instance.GetLocalizedString(coaster.locNameId);
		}
		entity = cardData;
		ownedCard = entity.ownedCard;
		CoasterTypeEnum coasterType = entity.GetCoasterType();
		int num = (int)(coasterType - 1);
		for (int i = 0; i < coasterMarkers.Length; i++)
		{
			Image image = coasterMarkers[i];
			image.enabled = i == num;
		}
	}

	public Sprite GetCardBack(CardRarityEnum rarity)
	{
		// Rarity values map to table slots by subtracting one, so the first rarity after zero uses
		// slot 0; None is pinned to slot 4, the light blue back.
		// A value above 5 runs past the five-entry tables.
		int index = rarity == CardRarityEnum.None ? 4 : (int)rarity - 1;

		// Scenario is checked before water park, so if both report true the scenario back wins;
		// Resources.Load gives null when no sprite is found at the path.
		if (SystemManager.IsPlayingScenario())
		{
			return Resources.Load<Sprite>(SCENARIO_CARD_BACKS[index]);
		}

		if (SystemManager.IsPlayingWaterPark())
		{
			return Resources.Load<Sprite>(WATER_PARK_CARD_BACKS[index]);
		}

		return Resources.Load<Sprite>(CARD_BACKS[index]);
	}

	/// <summary>
	/// Shrinks coaster base-set cards (or any card when forceResized is set) to 85% and lowers
	/// their children. Any earlier shrink is undone first, so repeated Initialize calls do not
	/// compound. For example, at scale 1 each child moves down 15 units, scale becomes 0.85 and a
	/// minWidth of 200 becomes 170. The undo divides 170 back to 200.
	/// </summary>
	private void RefreshResizableCard()
	{
		if (canBeResized)
		{
			if (resized)
			{
				resized = false;
				for (int j = 0, childCount = transform.childCount; j < childCount; j++)
				{
					transform.GetChild(j).Translate(0f, 15f * transform.localScale.y, 0f);
				}
				// Undoing divides rather than resets, so other scale changes made while shrunk are
				// kept.
				transform.localScale /= 0.85f;
				var le = GetComponent<LayoutElement>();
				if(le != null)
                {
					le.minWidth /= 0.85f;
                }
			}

			if (forceResized ||
				entity is BaseCoasterPartData ||
				entity is CoasterStationData ||
				entity is CoasterStationModifierData ||
				entity is CoasterTrainModifierData)
			{
				if (forceResized || entity.cardType == CardTypeEnum.BaseSet)
				{
					resized = true;
					for (int i = 0, childCount = transform.childCount; i < childCount; i++)
					{
						transform.GetChild(i).Translate(0f, -15f * transform.localScale.y, 0f);
					}
					transform.localScale *= 0.85f;
					var le = GetComponent<LayoutElement>();
					if (le != null)
					{
						le.minWidth *= 0.85f;
					}
				}
			}
		}
	}

	/// <summary>
	/// Applies the colour to every Text under header and turns every Outline under it on or off.
	/// </summary>
	protected void SetHeaderFont(Color color, bool outline)
	{
		Text[] componentsInChildren = header.GetComponentsInChildren<Text>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			componentsInChildren[i].color = color;
		}

		Outline[] componentsInChildren2 = header.GetComponentsInChildren<Outline>();
		for (int j = 0; j < componentsInChildren2.Length; j++)
		{
			componentsInChildren2[j].enabled = outline;
		}
	}

	/// <summary>
	/// Redraws the level label for an owned card that has levels. Max level shows yellow text with
	/// an outline and the max-level format; otherwise blue text without outline. Pass true to also
	/// redraw the amount and gauge.
	/// </summary>
	public void UpdateLevelRelatedValues(bool shouldRefreshCardAmount = false)
	{
		if (ownedCard != null)
		{
			if (ownedCard.entityData.HasLevel())
			{
				bool maxLev = ownedCard.IsMaxLevel();

				level.color = maxLev ? yellowFontColor : blueFontColor;
				Outline outline = level.GetComponent<Outline>();
				if (outline)
				{
					outline.enabled = maxLev;
				}
				level.enabled = true;
				if (maxLev)
				{
					level.text = string.Format(Localization.Instance.GetLocalizedString(card__level_max), ownedCard.Level);
				}
				else
				{
					level.text = string.Format(Localization.Instance.GetLocalizedString(card__level), ownedCard.Level);
				}

				if (shouldRefreshCardAmount)
				{
					RefreshCardAmount(ownedCard.amount);
				}
			}
		}
	}

	/// <summary>
	/// In a scenario, an owned levelled card grows its content to 1.15x and shows the level in the
	/// round badge instead of the level row. Outside a scenario the badge is hidden. The sub-card
	/// label style also differs by mode.
	/// </summary>
	public virtual void InitializeScenarioCard()
	{
		if (SystemManager.IsPlayingScenario())
		{
			if (ownedCard != null && entity.HasLevel())
			{
				if (cardContentHeight > 0f)
				{
					cardContent.SetHeight(1.15f * cardContentHeight);
				}

				roundLevelGroup.SetActive(true);
				roundLevelBack.color = GrayedLevel;
				if (ownedCard != null)
				{
					roundLevel.text = ownedCard.Level.ToString();
					roundLevel.color = ownedCard.IsMaxLevel() ? yellowFontColor : Color.white;
					// The badge turns green when the owned amount reaches the merge amount and the
					// card is not maxed; for example 12 owned with 10 needed turns green, while 9
					// stays grey.
					if (ownedCard.amount >= 0 && entity.GetAmountToMerge() > 0 && !ownedCard.IsMaxLevel() && ownedCard.amount >= entity.GetAmountToMerge())
					{
						roundLevelBack.color = GreenLevel;
					}
				}
				level.text = string.Empty;
				if (levelGroup)
				{
					levelGroup.SetActive(false);
				}
			}
			else
			{
				roundLevelGroup.SetActive(false);
				if (ownedCard != null)
				{
					// This branch holds only level-less owned cards, so a photo booth is the one
					// that still grows.
					if ((entity.HasLevel() || entity.identificationName == ParkEntityPhotoBoothId) && cardContentHeight > 0f)
					{
						cardContent.SetHeight(1.15f * cardContentHeight);
					}
				}
			}
			subCardLabel.color = blueFontColor;
			// Expects an Outline on subCardLabel, since GetComponent's result is used directly.
			subCardLabel.GetComponent<Outline>().enabled = false;
		}
		else
		{
			roundLevelGroup.SetActive(false);
			subCardLabel.color = Color.white;
			subCardLabel.GetComponent<Outline>().enabled = true;
		}
	}

	/// <summary>
	/// In a water park, owned levelled or BYO cards get taller content, a round level, a fame cost
	/// and a box count in place of the classic level row and gauge. Other cards hide the water park
	/// gauge and show the collection line.
	/// </summary>
	public virtual void InitializeWaterParkCard()
	{
		if (SystemManager.IsPlayingWaterPark())
		{
			float scaleFactor = 1.15f;

			if (ownedCard != null && (entity.HasLevel() || entity.cardType == CardTypeEnum.BYO))
			{
				if (cardContentHeight > 0f)
				{
					cardContent.SetHeight(scaleFactor * cardContentHeight);

					// Only scale park entity icon card type.
					if (!BaseCoasterPartData.IsABaseCoasterPart(entity) && !BaseCoasterPartData.IsACoasterModifierPart(entity) && !(entity is CoasterSpecialInsertData) && !isBlueprintSubcard && cardImageRectTransform)
					{
						// Only ordinary park entity icons grow to 1.3x. Coaster parts, modifiers,
						// special inserts and blueprint subcards keep their editor size. This
						// happens only when a content height was cached.
						scaleFactor = 1.3f;
						if(cardImageHeight > 0f)
						{
							cardImageRectTransform.SetHeight(scaleFactor * cardImageHeight);
						}

						if (cardImageWidth > 0f)
						{
							cardImageRectTransform.SetWidth(scaleFactor * cardImageWidth);
						}
					}
				}

				wpRoundLevel.SetActive(true);
				wpGauge.gameObject.SetActive(true);
				wpGauge.enabled = true;

				wpRoundLevelText.text = ownedCard.Level.ToString();
				wpRoundLevelText.color = ownedCard.IsMaxLevel() ? yellowFontColor : Color.white;

				wpCostText.text = Localization.Instance.StringFormatGameCurrency(GetPlacingCost(false), false);
				// Big and upgrade card views keep their own cost anchoring; other views anchor the
				// cost left at WPDefaultIconX.
				if (!(this is BigCardUI) && !(this is UpgradeCardUI))
				{
					wpFameCost.anchorMin = AnchoredLeft;
					wpFameCost.anchorMax = AnchoredLeft;
					wpFameCost.pivot = AnchoredLeft;
					wpFameCost.anchoredPosition = Vector3.right * WPDefaultIconX;
				}

				if (wpUpgradeArrow != null)
				{
					wpUpgradeArrow.SetActive(ownedCard.IsUpgradable());
				}

				wpFameIcon.gameObject.SetActive(true);

				// Perma unlocked Base coaster parts or Cleanliness Station display free and hides icon.
				if (BaseCoasterPartData.IsABaseCoasterPart(entity)
					|| BaseCoasterPartData.IsACoasterModifierPart(entity)
					|| entity is CoasterSpecialInsertData)
				{
					wpFameIcon.gameObject.SetActive(false);

					if (isBlueprintSubcard)
					{
						wpCostText.text = string.Empty;
						wpGauge.enabled = false;
					}
					else
					{
						wpFameCost.anchorMin = AnchoredCenter;
						wpFameCost.anchorMax = AnchoredCenter;
						wpFameCost.pivot = AnchoredCenter;
						wpCostText.text = Localization.Instance.GetLocalizedString(generic_free);
						wpGauge.enabled = true;
						wpFameCost.anchoredPosition = Vector3.right * 0f;
					}
				}
				// Build Your Own Coaster Card don't show level or gauge.
				else if (entity.cardType == CardTypeEnum.BYO)
				{
					wpRoundLevel.SetActive(false);

					if (isBlueprintSubcard)
					{
						collection.text = Localization.Instance.GetLocalizedString(card__owned);
						collection.gameObject.SetActive(true);
						wpFameIcon.gameObject.SetActive(false);
						wpCostText.text = string.Empty;
						wpGauge.enabled = false;
					}
					else
					{
						collection.gameObject.SetActive(false);
						wpFameCost.anchorMin = AnchoredCenter;
						wpFameCost.anchorMax = AnchoredCenter;
						wpFameCost.pivot = AnchoredCenter;
						wpFameCost.anchoredPosition = Vector3.right * 0f;
					}
				}

				// A positive box count replaces the cost. "x{0,-2}" pads the number to width two
				// on the right, so 3 becomes "x3 " and 12 becomes "x12".
				wpBoxGroup.SetActive(amountInBox > 0);
				if (amountInBox > 0)
				{
					wpBoxText.text = string.Format(x_0_2, amountInBox);
					wpCostText.text = string.Empty;
					wpFameIcon.gameObject.SetActive(false);
				}

				if (gauge != null)
				{
					gauge.SetActive(false);
				}
				level.text = string.Empty;
				if (levelGroup)
				{
					levelGroup.SetActive(false);
				}
				if (wpVIPBackground != null)
				{
					// The VIP background appears only for legendary cards while the player is VIP.
					wpVIPBackground.SetActive(entity.cardRarity == CardRarityEnum.Legendary && InAppPurchaseManager.Instance.isVIP);
				}
			}
			else
			{
				wpGauge.gameObject.SetActive(false);
				collection.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Redraws the amount text, gauge fill and upgrade arrow for a given amount, which may differ
	/// from ownedCard.amount while a count animates. Icon and handle are first reset to a blue
	/// baseline, then raised to green when upgradable or yellow at max level. The float is
	/// truncated for display, so 2.7 shows as 2.
	/// </summary>
	public void RefreshCardAmount(float cardAmountValue, bool playTick = false)
	{
		RefreshUpgradeIcon(cardAmountValue);

		miniUpgradeIcon.enabled = false;
		SetUpgradeIconVisual(false);
		if (entity.HasLevel())
		{
			miniUpgradeIcon.enabled = true;
			// The case where a card does not have any cards yet
			miniUpgradeIcon.sprite = arrowBlack;
		}

		barHandle.enabled = false;
		if (entity.HasLevel())
		{
			//Have this card but don't have any actual duplicates.
			barHandle.sprite = barHandleBlue;
			barHandle.color = Color.white;
			barHandle.enabled = true;
			barHandle.GetComponent<ColorSwapper>().enabled = false;
		}

		if (ownedCard != null && entity.HasLevel())
		{
			amount.enabled = true;
			// At max level the denominator becomes the storage cap rather than the merge amount.
			if (ownedCard.IsMaxLevel())
			{
				SetAmountText((int)cardAmountValue, entity.GetMaxStored(), playTick);
			}
			else
			{
				SetAmountText((int)cardAmountValue, entity.GetAmountToMerge(), playTick);
			}

			//  Update Current card amount gauge.
			if (cardAmountValue >= 0f && entity.GetAmountToMerge() > 0)
			{
				// For example, 3 of 10 gives a fill of 0.3; Unity clamps Scrollbar.size to 0..1,
				// so 12 of 10 shows full.
				bar.size = cardAmountValue / (float)entity.GetAmountToMerge();

				barHandle.enabled = true;

				if (ownedCard.IsUpgradable())
				{
					//Pulsating scrollbar handle.
					barHandle.GetComponent<ColorSwapper>().enabled = true;
					miniUpgradeIcon.enabled = true;
					SetUpgradeIconVisual(true);
					miniUpgradeIcon.sprite = arrowGreen;
					barHandle.sprite = barHandleGreen;
					barHandle.color = Color.white;
					barHandle.enabled = true;
				}

				// Greyed-out cards lose the pulse and desaturate the handle even when upgradable.
				if (shouldGreyedOutCard)
				{
					barHandle.GetComponent<ColorSwapper>().enabled = false;
					barHandle.material = desaturateMaterial;
				}
			}
			else if (ownedCard.IsMaxLevel())
			{
				bar.size = 1f;
			}
			else
			{
				//This card can't be upgraded with this amount anyway.
				//Disable the arrow.
				barHandle.enabled = false;
				miniUpgradeIcon.enabled = false;
			}

			// At max level the fill is recomputed against the storage cap, overriding the value
			// above; a cap of 0 gives an empty bar.
			if (ownedCard.IsMaxLevel())
			{
				if (entity.GetMaxStored() > 0)
				{
					bar.size = cardAmountValue / (float)entity.GetMaxStored();
				}
				else
				{
					bar.size = 0f;
				}

				barHandle.enabled = true;
				barHandle.sprite = barHandleYellow;
				barHandle.color = Color.white;
			}
		}
	}

	/// <summary>
	/// Sets the mini upgrade arrow, the max-level icon and the bar handle sprite. It does nothing
	/// beyond hiding the arrow unless the bar is enabled and active. Whether the arrow animates
	/// depends on the handle's ColorSwapper state left by earlier code. The optional amount
	/// replaces ownedCard.amount when checking the storage cap.
	/// </summary>
	private void RefreshUpgradeIcon(float? cardAmountValue = null)
	{
		miniUpgradeIcon.enabled = false;
		SetUpgradeIconVisual(false);

		if (bar.enabled && bar.gameObject.activeSelf)
		{
			if (entity.HasLevel())
			{
				miniUpgradeIcon.enabled = true;
				if (barHandle.GetComponent<ColorSwapper>().enabled)
				{
					SetUpgradeIconVisual(true);
				}

				if (ownedCard != null && ownedCard.IsUpgradable())
				{
					miniUpgradeIcon.sprite = arrowGreen;
				}
				else
				{
					miniUpgradeIcon.sprite = arrowBlack;
				}

				// At max level the arrow is replaced by the max icon, shown in full colour once
				// the amount reaches the storage cap and desaturated below it.
				if (ownedCard != null && ownedCard.IsMaxLevel())
				{
					miniUpgradeIcon.gameObject.SetActive(false);
					maxLevelIcon.gameObject.SetActive(true);
					var amount = ownedCard.amount;
					if (cardAmountValue != null)
					{
						amount = (int)cardAmountValue.Value;
					}

					if (amount >= ownedCard.entityData.GetMaxStored())
					{
						maxLevelIcon.material = null;
					}
					else
						maxLevelIcon.material = desaturateMaterial;
				}
			}
			// The handle is reset, then shown yellow at max level, green when upgradable and blue
			// otherwise.
			barHandle.enabled = false;
			barHandle.sprite = barHandleBlue;
			barHandle.color = Color.white;

			if (bar.enabled && bar.gameObject.activeSelf && entity.HasLevel())
			{
				if (ownedCard != null && ownedCard.IsMaxLevel())
				{
					barHandle.enabled = true;
					barHandle.sprite = barHandleYellow;
					barHandle.color = Color.white;
				}
				else if (ownedCard != null && ownedCard.IsUpgradable())
				{
					barHandle.enabled = true;
					barHandle.sprite = barHandleGreen;
					barHandle.color = Color.white;
				}
				else
				{
					barHandle.enabled = true;
					barHandle.sprite = barHandleBlue;
					barHandle.color = Color.white;
				}
			}
		}
	}

	/// <summary>
	/// Turns the arrow's jumping and scaling feedback on or off; either component may be absent.
	/// </summary>
	private void SetUpgradeIconVisual(bool upgradable)
	{
		var j = miniUpgradeIcon.GetComponent<JumpingFeedback>();
		if (j != null)
		{
			j.enabled = upgradable;
		}

		var s = miniUpgradeIcon.GetComponent<ScaleFeedback>();
		if (s != null)
		{
			s.enabled = upgradable;
		}
	}

	/// <summary>
	/// Shows "current / needed" when needed is positive, otherwise only current, with both numbers
	/// formatted by the localization currency formatter. With playTick, the increment sound plays
	/// only when the text actually changes, so a repeated value stays silent.
	/// </summary>
	public void SetAmountText(int currentAmount, int amountNeeded, bool playTick = false)
	{
		string beforeText = amount.text;

		if (amountNeeded > 0)
		{
			amount.text = string.Format(curly_zero_one,
					Localization.Instance.StringFormatGameCurrency(currentAmount, false),
					Localization.Instance.StringFormatGameCurrency(amountNeeded, false)
			);
		}
		else
		{
			amount.text = string.Format(curly_zero, 
					Localization.Instance.StringFormatGameCurrency(currentAmount, false)
					);
		}

		if (playTick && amount.text != beforeText)
		{
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.NumberIncrement);
		}
	}

	/// <summary>
	/// Does nothing here; it is virtual so subclasses can react to taps.
	/// </summary>
	public virtual void UI_ButtonTapped()
	{
		
	}
}
