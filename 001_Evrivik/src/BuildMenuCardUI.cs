/*
 * Drives a card in the build menu. Initialize layers build-menu states over the base setup, and
 * UI_ButtonTapped turns a tap into a callback, an error message, a shop redirect or the park
 * entity info view. During Initialize, incomplete draggable coasters are marked and unowned props
 * from another season become a mystery card. Blueprint subcards get owned and required-level
 * headers, and cards in the fair and heliport landmark modes are greyed according to
 * shouldGreyedOutCard. Blueprint coasters also get a creation-age label. InitializeDefaultColor
 * converts the card into a default-color entry, and the two Refresh methods pick its icon from a
 * coaster part, an applied skin or the entity itself.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Views;
using System;
using UnityEngine;
using UnityEngine.UI;

public class BuildMenuCardUI : MainCardUI
{
	private static readonly string blueprint_creation_time = "view__save_blueprint__created";

	private static readonly string view__trading_landmark__error__no_special = "view__trading_landmark__error__no_special";

	private static readonly string view__trading_landmark__error__no_card = "view__trading_landmark__error__no_card";

	private static readonly string view__helicopter_landmark__error_legendary = "view__helicopter_landmark__error_legendary";

	private static readonly string view__helicopter_landmark__card_seasonal = "view__helicopter_landmark__card_seasonal";

	private static readonly string ParkEntityDefaultColor = "view__color_menu__default_color";

	private static readonly string ParkEntityCannotPlaceColor = "card__build__error__cannot_place_color";

	[Header("BuildMenuCardUI")]
	[SerializeField]
	private GameObject headerOwnedParent;

	[SerializeField]
	private Image headerOwnedCheckmark;

	[SerializeField]
	private Image headerOwnedXmark;

	[SerializeField]
	private GameObject yellowSashParent;

	[SerializeField]
	private Text yellowSashText;

	[SerializeField]
	private Text creationTime;

	[SerializeField]
	protected GameObject mysteryCard;

	[SerializeField]
	private Text mysteryCardDesciption;

	public override void Initialize(BaseCardData entityData, int showLevel = 0, bool isOpeningCard = false, bool afterAnim = false)
	{
		if (!(this == null))
		{
			base.Initialize(entityData, showLevel, isOpeningCard, afterAnim);
			// Hidden on every Initialize so a reused card shows no stale time. Only the blueprint
			// override below enables it again, and only for custom blueprints.
			creationTime.enabled = false;
			if (ownedCard != null && isDraggable && entityData is BaseCoasterData && ((BaseCoasterData)entityData).IsCoasterIncompleted())
			{
				incomplete.enabled = true;
				findTheCard.enabled = false;
			}
			// Applies to unowned props whose nonzero seasonal value differs from the current
			// season. The description copies the level-requirement text if it is visible,
			// otherwise the find-the-card text, otherwise nothing, checked in that order.
			if (entity.seasonal != 0 && entity.seasonal != SeasonalManager.Instance.SeasonEnum && !entity.IsCardOwned() && entity is PropData)
			{
				mysteryCard.SetActive(value: true);
				if (LvlXReq.enabled && LvlXReq.gameObject.activeInHierarchy)
				{
					mysteryCardDesciption.text = LvlXReq.text;
				}
				else if (findTheCard.enabled && findTheCard.gameObject.activeInHierarchy)
				{
					mysteryCardDesciption.text = findTheCard.text;
				}
				else
				{
					mysteryCardDesciption.text = string.Empty;
				}
				placingLimitationLabel.transform.parent.gameObject.SetActive(value: false);
				if ((bool)seasonalIcon)
				{
					seasonalIcon.material = desaturateMaterial;
					seasonalIcon.color = Color.white;
				}
			}
			else
			{
				mysteryCard.SetActive(value: false);
			}
			// The owned header appears only on unfolded blueprint subcards. Every other card hides
			// both the header and the sash.
			if (isBlueprintSubcard && !isfolded)
			{
				headerOwnedParent.SetActive(value: true);
				if (ownedCard == null)
				{
					headerOwnedCheckmark.enabled = false;
					headerOwnedXmark.enabled = true;
					yellowSashParent.SetActive(value: false);
				}
				else
				{
					// A limit of 0 never enters the over-limit branch. With limit 2 and
					// subcardCopy 3, the card gets the X mark and a sash naming the level whose
					// limit first reaches 3.
					int ownedLimit = ownedCard.GetPlacingLimitations(ownedCard.Level)[0];
					if (ownedLimit != 0 && subcardCopy > ownedLimit)
					{
						headerOwnedCheckmark.enabled = false;
						headerOwnedXmark.enabled = true;
						yellowSashParent.SetActive(value: true);
						// The loop keeps the first level whose limit covers subcardCopy, and the
						// result stays 1 if no level does. For example, with limits 2, 4 and 6 at
						// levels 2 to 4 and subcardCopy 3, the result is 3, the lowest level
						// that qualifies.
						int requiredLevel = 1;
						int levelAmount = entityData.GetLevelAmount();
						for (int i = ownedCard.Level + 1; i <= levelAmount; i++)
						{
							int levelLimit = ownedCard.GetPlacingLimitations(i)[0];
							if (subcardCopy <= levelLimit)
							{
								requiredLevel = i;
								break;
							}
						}
						yellowSashText.text = string.Format(Localization.Instance.GetLocalizedString(view__park_entity_selection__level_required), requiredLevel);
					}
					else
					{
						if (entityData is BYOCoasterData)
						{
							// A BYO coaster gets the checkmark only when it is complete, and the X
							// mark otherwise.
							headerOwnedCheckmark.enabled = !((BYOCoasterData)entityData).IsCoasterIncompleted();
							headerOwnedXmark.enabled = !headerOwnedCheckmark.enabled;
						}
						else
						{
							headerOwnedCheckmark.enabled = true;
							headerOwnedXmark.enabled = false;
						}
						yellowSashParent.SetActive(value: false);
					}
				}
			}
			else
			{
				headerOwnedParent.SetActive(value: false);
				yellowSashParent.SetActive(value: false);
			}
			// Materials are switched only in the two landmark modes, and other modes keep what the
			// base set. maxLevelIcon is set only when greyed, so it is never cleared back here.
			if (ParkEditor.GetCurrentParkState() == ParkEditor.ParkState.FairLandmarkMode || ParkEditor.GetCurrentParkState() == ParkEditor.ParkState.HeliportLandmarkMode)
			{
				if ((bool)subCardGroup)
				{
					subCardGroup.SetActive(value: false);
				}
				parkEntityIcon.material = (shouldGreyedOutCard ? desaturateMaterial : null);
				back.material = (shouldGreyedOutCard ? desaturateMaterial : null);
				backLegendary.material = (shouldGreyedOutCard ? desaturateMaterial : null);
				foreach (Image image in coasterMarkers)
				{
					image.material = (shouldGreyedOutCard ? desaturateMaterial : null);
				}
				gauge.GetComponent<Image>().material = (shouldGreyedOutCard ? desaturateMaterial : null);
				barHandle.material = (shouldGreyedOutCard ? desaturateMaterial : null);
				level.material = (shouldGreyedOutCard ? desaturateMaterial : null);
				miniUpgradeIcon.material = (shouldGreyedOutCard ? desaturateMaterial : null);
				if (shouldGreyedOutCard)
				{
					maxLevelIcon.material = desaturateMaterial;
				}
				if ((bool)placingLimitationBackground)
				{
					placingLimitationBackground.material = (shouldGreyedOutCard ? desaturateMaterial : null);
				}
			}
			// The runtime type check keeps subclasses from running this blueprint setup.
			if (entityData is BlueprintCoasterData && base.GetType() == typeof(BuildMenuCardUI))
			{
				InitializeCoasterBlueprintPEButtonData(parkEntity, entityData, isOpeningCard);
			}
		}
	}

	public override void InitializeCoasterBlueprintPEButtonData(ParkEntity entityData, BaseCardData cardData, bool isOpeningCard)
	{
		base.InitializeCoasterBlueprintPEButtonData(entityData, cardData, isOpeningCard);
		BlueprintCoasterData blueprintCoasterData = cardData as BlueprintCoasterData;
		bool isCustom = blueprintCoasterData.identificationName.Contains(BaseCardUI.string_Custom);
		CoasterSaveData coasterSaveData = blueprintCoasterData.CoasterSaveData;
		// Only custom blueprints that have save data show a creation age.
		if (coasterSaveData != null && isCustom)
		{
			creationTime.enabled = true;
			DateTime? date = null;
			// If creationDate cannot be parsed, the current time from TimeManager is used, so the
			// label is still built instead of throwing.
			try
			{
				date = JsonUtilityX.String2DateTime(coasterSaveData.creationDate);
			}
			catch
			{
				date = TimeManager.Instance.GetDateTime();
			}
			double deltaTime = TimeManager.Instance.GetDeltaTime(ref date);
			// The delta returned from GetDeltaTime is multiplied by 60.0 before it is formatted
			// with StringFormatSeconds.
			creationTime.text = string.Format(Localization.Instance.GetLocalizedString(blueprint_creation_time), Localization.Instance.StringFormatSeconds(deltaTime * 60.0, false));
		}
	}

	public override void UI_ButtonTapped()
	{
		ViewManager viewManager = ViewManager.Instance;
		// When a click callback is set, a tap only invokes it if CanBuild passes. It then plays
		// the click sound and updates the green checkmark. The method returns either way, so the
		// branches below run only without a callback.
		if (ClickCallback != null)
		{
			if (CanBuild(false))
			{
				SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.ButtonClick, 1f);
				ClickCallback(entity);
				SetGreenCheckmarkVisibility();
			}
			return;
		}
		if (entity is BlueprintCoasterData)
		{
			BlueprintCoasterData blueprintCoasterData = (BlueprintCoasterData)entity;
			CoasterSaveData coasterSaveData = blueprintCoasterData.CoasterSaveData;
			// Custom blueprints open directly and skip the lock, level, ownership and completeness
			// checks.
			if (blueprintCoasterData.identificationName.Contains(BaseCardUI.string_Custom))
			{
				OpenBlueprintBigCard(allowBuildCoasterPart);
				return;
			}
			// The required base-set level comes from the saved track length against the
			// blueprint's MaxLength. If that level exceeds the base set's current level, the
			// track-level error shows it.
			int levelToUnlock = blueprintCoasterData.BaseSet.LevelRequiredForLength(coasterSaveData.lenght, blueprintCoasterData.MaxLength, blueprintCoasterData.BaseSet.GetLevel());
			// The checks run in order: locked by player level while unowned, track level too low,
			// not owned (shop), collection incomplete (shop with an error). Only a blueprint
			// passing all of them opens the big card. The view with id -1367863870 is removed
			// before either shop redirect.
			if (blueprintCoasterData.levelUnlock > Account.Instance.PlayerLevel && !blueprintCoasterData.IsCardOwned())
			{
				ShowErrorMessage(card__build__error__card_locked, true);
			}
			else if (blueprintCoasterData.BaseSet.GetLevel() < levelToUnlock)
			{
				ShowErrorMessage(string.Format(Localization.Instance.GetLocalizedString(card__build__error__track_level_too_low), levelToUnlock), false);
			}
			else if (!blueprintCoasterData.IsCardOwned())
			{
				if (viewManager.IsActiveView(-1367863870))
				{
					viewManager.RemoveView(-1367863870, null, false);
				}
				Wallet.Instance.GotoShop(ShopCategoryEnum.CardsPack, entity, null, null, true);
			}
			else if (blueprintCoasterData.IsCoasterIncompleted())
			{
				if (viewManager.IsActiveView(-1367863870))
				{
					viewManager.RemoveView(-1367863870, null, false);
				}
				Wallet.Instance.GotoShop(ShopCategoryEnum.CardsPack, entity, park_expansion__error__collection_incomplete, park_expansion__error__collection_incomplete_title, true);
			}
			else
			{
				OpenBlueprintBigCard(allowBuildCoasterPart);
			}
		}
		else if (CanBuild(false))
		{
			// Greyed cards in a landmark mode never open the info view. Each message is added only
			// while the view with id -1367863870 is not already active, so repeated taps do not
			// stack messages.
			if (shouldGreyedOutCard)
			{
				if (ParkEditor.GetCurrentParkState() == ParkEditor.ParkState.FairLandmarkMode)
				{
					// In fair mode a legendary card gets the no-special message when every special
					// card is owned. Every other greyed card gets the no-card message.
					if (entity.cardRarity == CardRarityEnum.Legendary && CardInventory.Instance.IsOwningAllCardsFromRarity(CardRarityEnum.Special, true))
					{
						if (!viewManager.IsActiveView(-1367863870))
						{
							viewManager.AddView(-1367863870, Localization.Instance.GetLocalizedString(view__trading_landmark__error__no_special));
						}
					}
					else if (!viewManager.IsActiveView(-1367863870))
					{
						viewManager.AddView(-1367863870, Localization.Instance.GetLocalizedString(view__trading_landmark__error__no_card));
					}
				}
				else if (ParkEditor.GetCurrentParkState() == ParkEditor.ParkState.HeliportLandmarkMode)
				{
					if (entity.cardRarity == CardRarityEnum.Legendary)
					{
						if (!viewManager.IsActiveView(-1367863870))
						{
							viewManager.AddView(-1367863870, Localization.Instance.GetLocalizedString(view__helicopter_landmark__error_legendary));
						}
					}
					else if (!viewManager.IsActiveView(-1367863870))
					{
						viewManager.AddView(-1367863870, Localization.Instance.GetLocalizedString(view__helicopter_landmark__card_seasonal));
					}
				}
			}
			else
			{
				if (entity.cardType == CardTypeEnum.Color || entity.cardType == CardTypeEnum.Skin)
				{
					// ClickCallback is always null here because of the early return above. As a
					// result, color and skin cards always show the cannot-place message and stop.
					if (ClickCallback == null)
					{
						viewManager.AddView(-1367863870, Localization.Instance.GetLocalizedString(ParkEntityCannotPlaceColor));
						return;
					}
				}
				ParkEntityInfoView.ParkEntityDataInitializeInfo parkEntityDataInitializeInfo = new ParkEntityInfoView.ParkEntityDataInitializeInfo();
				parkEntityDataInitializeInfo.cardData = entity;
				parkEntityDataInitializeInfo.allowBuildCoasterPart = allowBuildCoasterPart;
				// Upgrading from the info view is allowed only in the regular park state.
				parkEntityDataInitializeInfo.allowUpgrade = (ParkEditor.GetCurrentParkState() == ParkEditor.ParkState.RegularMode);
				if (entity is CoasterTrainModifierData || entity is CoasterStationModifierData || entity is CoasterTrainData || entity is CoasterStationData)
				{
					// Only trains, stations and their modifiers can request the green checkmark.
					// They request it when a greenCheckmark exists and is currently inactive.
					parkEntityDataInitializeInfo.showGreenCheckmark = ((bool)greenCheckmark && !greenCheckmark.gameObject.activeSelf);
				}
				else
				{
					parkEntityDataInitializeInfo.showGreenCheckmark = false;
				}
				parkEntityDataInitializeInfo.isBlueprintSubCard = isBlueprintSubcard;
				parkEntityDataInitializeInfo.parkEntity = parkEntity;
				viewManager.AddView(-1089172448, parkEntityDataInitializeInfo);
			}
		}
	}

	/// <summary>
	/// Opens the same info view as a normal card tap, but leaves showGreenCheckmark and
	/// isBlueprintSubCard unset.
	/// </summary>
	private void OpenBlueprintBigCard(bool allowBuildCoasterPart)
	{
		ParkEntityInfoView.ParkEntityDataInitializeInfo parkEntityDataInitializeInfo = new ParkEntityInfoView.ParkEntityDataInitializeInfo();
		parkEntityDataInitializeInfo.cardData = entity;
		parkEntityDataInitializeInfo.allowBuildCoasterPart = allowBuildCoasterPart;
		parkEntityDataInitializeInfo.allowUpgrade = (ParkEditor.GetCurrentParkState() == ParkEditor.ParkState.RegularMode);
		parkEntityDataInitializeInfo.parkEntity = parkEntity;
		ViewManager.Instance.AddView(-1089172448, parkEntityDataInitializeInfo);
	}

	/// <summary>
	/// Destroy defers removal to the end of the frame. The level, lock, badge, gauge, requirement
	/// and limit elements are removed for good, so this card cannot be reinitialized as a normal
	/// card afterwards. The cost group is only hidden, and only when a CardCostUI component is
	/// present.
	/// </summary>
	public void InitializeDefaultColor(ParkEntity entityData, CoasterColorPartFilters coasterPart)
	{
		isDefaultColorCard = true;
		entity = entityData.parkEntityData;
		cardName.text = entityData.ParkEntityName;
		RefreshDefaultColorIcon(entityData, coasterPart);
		UnityEngine.Object.Destroy(placingLimitationLabel.transform.parent.gameObject);
		back.enabled = true;
		back.sprite = GetCardBack(CardRarityEnum.Special);
		SetHeaderFont(blueFontColor, false);
		if ((bool)subCardGroup)
		{
			UnityEngine.Object.Destroy(subCardGroup);
		}
		UnityEngine.Object.Destroy(lockImage.gameObject);
		UnityEngine.Object.Destroy(badge);
		if ((bool)levelGroup)
		{
			UnityEngine.Object.Destroy(levelGroup);
		}
		UnityEngine.Object.Destroy(gauge);
		collection.enabled = true;
		collection.text = Localization.Instance.GetLocalizedString(ParkEntityDefaultColor);
		UnityEngine.Object.Destroy(incomplete.gameObject);
		UnityEngine.Object.Destroy(findTheCard.gameObject);
		UnityEngine.Object.Destroy(LvlXReq.gameObject);
		UnityEngine.Object.Destroy(roundLevelGroup);
		CardCostUI cardCost = GetComponent<CardCostUI>();
		if (cardCost != null)
		{
			cardCost.costGroup.SetActive(value: false);
		}
	}

	public void RefreshDefaultColorIcon(ParkEntity entityData, CoasterColorPartFilters coasterPart)
	{
		// With a coaster brick, the icon comes from the chosen part, and a train or station
		// modifier takes precedence over the base part. A filter value matching no case leaves
		// sprite null, so the icon is kept.
		CoasterBrick brick = entityData.construction.GetBrick<CoasterBrick>();
		Sprite sprite = null;
		if (brick != null)
		{
			switch (coasterPart)
			{
			case CoasterColorPartFilters.Track:
				sprite = brick.baseCoasterData.BaseSet.GetImage();
				break;
			case CoasterColorPartFilters.Train:
			{
				CoasterTrainModifierData coasterTrainModifierData = brick.GetCoasterTrainModifierData();
				sprite = ((coasterTrainModifierData != null) ? coasterTrainModifierData.GetImage() : brick.baseCoasterData.Train.GetImage());
				break;
			}
			case CoasterColorPartFilters.Station:
			{
				CoasterStationModifierData coasterStationModifierData = brick.GetCoasterStationModifierData();
				sprite = ((coasterStationModifierData != null) ? coasterStationModifierData.GetImage() : brick.baseCoasterData.Station.GetImage());
				break;
			}
			}
		}
		else
		{
			collection.text = Localization.Instance.GetLocalizedString(ParkEntityDefaultColor);
			// Without a brick, an applied skin's card image is used when AppliedSkinId names a
			// card. If no skin is applied, the entity's own image is used. An unknown skin id
			// leaves the icon unchanged.
			if (string.IsNullOrEmpty(entityData.AppliedSkinId))
			{
				sprite = entityData.parkEntityData.GetImage();
			}
			else
			{
				BaseCardData cardByIdentificationName = CardDatabase.GetCardByIdentificationName(entityData.AppliedSkinId);
				if (cardByIdentificationName != null)
				{
					sprite = cardByIdentificationName.GetImage();
				}
			}
			seasonalIcon.enabled = false;
		}
		if (sprite != null)
		{
			parkEntityIcon.sprite = sprite;
			parkEntityIcon.color = Color.white;
		}
	}

	/// <summary>
	/// A null entity changes nothing. The collection text is always rewritten from the theme, while
	/// the icon changes only when the entity has an image.
	/// </summary>
	public void RefreshDefaultSkinIcon(ParkEntity entityData)
	{
		if (entityData != null)
		{
			Sprite image = entityData.parkEntityData.GetImage();
			if (image != null)
			{
				parkEntityIcon.sprite = image;
				parkEntityIcon.color = Color.white;
			}
			collection.text = string.Format(Localization.Instance.GetLocalizedString(SkinCardName), EnumToStringConverter.GetStringForThemeType(entityData.parkEntityData.theme));
			string seasonalThemeIconPath = CardDatabase.GetSeasonalThemeIconPath(entityData.parkEntityData.theme, entityData.parkEntityData.seasonal);
			// Resources.Load returns null when nothing exists at the path, in which case the
			// seasonal icon is hidden instead of showing an old sprite.
			Sprite sprite = Resources.Load<Sprite>(seasonalThemeIconPath);
			if (sprite != null)
			{
				seasonalIcon.sprite = sprite;
				seasonalIcon.enabled = true;
			}
			else
			{
				seasonalIcon.enabled = false;
			}
		}
	}
}
