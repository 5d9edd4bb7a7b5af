/*
 * Fills a reusable card view from a BaseCardData and sets the state of every widget on it. It may
 * first hand the work to the InitializeMallCard coroutine when a mall slot animation is pending.
 * Otherwise it resets the widgets to a buildable default, then branches on ownership, card
 * subtype, level, rarity, season and the current park editor state. Last, it may permanently
 * destroy child objects that ended up hidden. Fields written here, such as ownedCard, entity,
 * amountInBox, intialized, resized and updateCoroutine, carry state between calls, and several
 * late steps read the enabled flags set by earlier ones, so the order of the sections matters.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using DG.Tweening;
using CarbonCore.Utils.Unity.Runtime.MathUtilities;
using CarbonCore.Utils.Unity.Runtime.Coroutines;
using CarbonCore.Utils.Unity;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.Views.FragmentViewStructure;
using Evrivik.RCTM;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.GeneratedEnums;
using Copper.Module.ViewManagerSystem;

public partial class ParkEntityDataButton : BaseView
{
	/// <summary>
	/// The same object is initialized many times, so most widgets are set on every call rather than
	/// only when they change. showLevel goes to AddStats. isOpeningCard goes to GetPlacingCost, to
	/// CanDestroy and to the blueprint coaster setup. afterAnim marks a call that must not be
	/// deferred to the mall coroutine again.
	/// </summary>
	public void InitializePEButtonData(BaseCardData entityData, int showLevel = 0, bool isOpeningCard = false, bool afterAnim = false)
	{
		// Unity overloads == so that a destroyed component compares equal to null; a call that
		// arrives after this card was destroyed therefore returns before touching any child
		// object.
		if (this == null)
			return;

		// A mall slot animation flag is consumed here, so it triggers only once. If the card was
		// already initialized and this is not the post-animation call, the data goes to
		// InitializeMallCard and nothing below runs; on an inactive object the call returns with
		// no update at all. On a first initialization the flag is still cleared, but the method
		// falls through and fills the card normally.
		if (reopenMallOnClose || ViewManager.Instance.IsActiveView(ViewId.Mall))
		{
			Mall mall = LandmarksManager.Instance.Mall;
			// The length check keeps mallCardIndex inside animCards, and a null array skips the
			// deferral completely.
			if (mall.animCards != null && mall.animCards.Length > mallCardIndex && mall.animCards[mallCardIndex])
			{
				mall.animCards[mallCardIndex] = false;
				if (intialized && !afterAnim)
				{
					if (gameObject.activeSelf)
						StartCoroutine(InitializeMallCard(entityData));
					return;
				}
			}
		}

		// Set before anything else, so later mall-animation calls on this object take the deferred
		// path above.
		intialized = true;

		// Unity refuses to start a coroutine on an inactive or disabled object, so the stats
		// animation reset is only started when both checks pass.
		if (enabled && gameObject.activeSelf) StartCoroutine(ShowStatsAnimReset());

		CardInventory cardInventory = CardInventory.Instance;

		// A null ownedCard means the card is not owned. This one test selects the owned or unowned
		// branch below and guards many later checks.
		ownedCard = entityData.ownedCard;

		// The count available from the box decides, in the cost section, between showing the box
		// button, showing the free label or neither.
		amountInBox = cardInventory.GetParkEntityAmountAvailableFromBox(entityData.identificationName);
		entity = entityData;

		cardName.text = Localization.Instance.GetLocalizedString(entityData.locNameId);

		// Index 0 of this array is used throughout as the current placing cap compared with
		// GetPlacingNumber, and index 1 is compared against it when picking the cap message. The
		// next-level array is only used for the same message choice, so both arrays must hold at
		// least two entries.
		int[] placingLimitations = GetPlacingLimitations();
		int[] nextLevelPlacingLimitations = GetPlacingLimitations(entityData.GetLevel() + 1);

		// The blueprint marker is shown only when the identification name contains string_Custom.
		if (blueprintMarker != null) blueprintMarker.gameObject.SetActive(entityData.identificationName.Contains(string_Custom));

		Sprite sprite = entityData.GetImage();
		isBlueprint = false;

		// The material is cleared so that desaturation from an earlier call does not persist. The
		// sprite is replaced only when the data provides one; a null image keeps the previous
		// sprite.
		if (parkEntityIcon)
		{
			if (sprite)
				parkEntityIcon.sprite = sprite;

			parkEntityIcon.material = null;
		}

		// The secondary icon is hidden by default and shown below only for ColorData that has a
		// secondary image, tinted with that card's color.
		if (secondaryParkEntityIcon != null)
		{
			secondaryParkEntityIcon.material = null;
			secondaryParkEntityIcon.gameObject.SetActive(false);
		}

		Sprite secondarySprite = entityData.GetSecondaryImage();
		if (entityData is ColorData && secondarySprite != null)
		{
			var colorData = entityData as ColorData;
			if (secondaryParkEntityIcon != null)
			{
				secondaryParkEntityIcon.sprite = secondarySprite;
				secondaryParkEntityIcon.color = colorData.GetCardColor();
				secondaryParkEntityIcon.gameObject.SetActive(true);
			}
		}

		// Baseline reset: the card starts as a buildable, priced card with the box, trade and
		// heliport parts hidden. Later sections only switch on the parts they need, so anything
		// set by a previous call must be undone here.
		if (levelGroup)
			levelGroup.SetActive(true);

		if (addLabel)
			addLabel.enabled = false;

		if (buildLabel)
			buildLabel.enabled = true;

		if (maxCountLabel)
			maxCountLabel.enabled = false;

		if (buildButtonParent)
			buildButtonParent.SetActive(true);

		if (boxButtonParent)
			boxButtonParent.SetActive(false);

		if (costGroup)
			costGroup.SetActive(true);

		if (miniUpgradeIcon)
			miniUpgradeIcon.gameObject.SetActive(true);

		if (maxLevelIcon)
			maxLevelIcon.gameObject.SetActive(false);


		if (footerBlueprintText) footerBlueprintText.SetActive(false);
		if (blueprintText) blueprintText.enabled = false;
		if (creationTime) creationTime.enabled = false;
		if (tradeButtonParent) tradeButtonParent.SetActive(false);
		if (heliportContentParent) heliportContentParent.SetActive(false);

		if (cost)
		{
			if (maxCountLabel && buildButton)
			{
				// The parent may have been hidden by the last else of this block on an earlier
				// call, so it is re-enabled before the price is decided.
				buildButton.transform.parent.gameObject.SetActive(true);

			}

			// The cached ShowTextOnButtonClick receives the error message when the build button is
			// disabled for an incomplete coaster.
			if (buildButton != null)
				buildButtonDisabler = buildButton.GetComponent<ShowTextOnButtonClick>();

			// The price cases are tried in order: a nonzero placing cost shows currency; else an
			// owned card with box stock shows the box button when one exists; else box stock, an
			// achievement unlock or a photo booth shows the free label; else the price is blank
			// and, when there is a max count label, the build button's parent is hidden.
			int buildcost = GetPlacingCost(isOpeningCard);
			if (buildcost != 0)
			{
				cost.text = Localization.Instance.StringFormatGameCurrency(buildcost);
			}
			else if (boxButtonParent && ownedCard != null && amountInBox > 0)
			{
				// The box button replaces the price. When there is no build button parent, the
				// whole cost group is hidden instead. For example, a cost of 0, an owned card and
				// amountInBox 3 show the box button labelled with 3.
				if (buildButtonParent)
					buildButtonParent.SetActive(false);
				else
					costGroup.SetActive(false);

				boxButtonParent.SetActive(true);
				boxLabel.text = string.Format(x_0_2, amountInBox);
			}
			else if ((ownedCard != null && amountInBox > 0) ||
				(entity.achievementUnlock != null && entity.achievementUnlock != string.Empty) ||
				entityData is PhotoBoothData)
			{
				cost.text = Localization.Instance.GetLocalizedString(generic_free);
			}
			else
			{
				cost.text = string.Empty;
				if (maxCountLabel && buildButton)
				{
					buildButton.transform.parent.gameObject.SetActive(false);

				}
			}
		}

		if (magnifyingGlass)
		{
			// The magnifier appears only outside editor mode, when at least one copy is placed,
			// and not for special insert or blueprint subcards.
			magnifyingGlass.SetActive(ParkEditor.GetCurrentParkState() != ParkEditor.ParkState.EditorMode
				&& GetPlacingNumber() > 0
				&& !(entity is CoasterSpecialInsertData) && !isBlueprintSubcard);
		}

		if (placingLimitationLabel)
		{
			// A cap of 0 or less hides the counter. Otherwise it shows the placed count and the
			// cap separated by newline. For example, 3 placed with a cap of 3 turns red, unless
			// the card is greyed out, in which case it stays white.
			if (placingLimitations[0] > 0 && ownedCard != null)
			{
				int placingNum = GetPlacingNumber();
				placingLimitationLabel.text = placingNum + newline + placingLimitations[0];
				if (placingNum >= placingLimitations[0])
					placingLimitationLabel.color = shouldGreyedOutCard ? Color.white : PlacingLimitationRed;
				else
					placingLimitationLabel.color = Color.white;

				placingLimitationLabel.enabled = true;
				placingLimitationLabel.transform.parent.gameObject.SetActive(true);
			}
			else
			{
				placingLimitationLabel.enabled = false;
				placingLimitationLabel.transform.parent.gameObject.SetActive(false);
			}
		}

		if (LvlXReq)
		{
			// The level requirement text is prepared here but hidden; only the unowned,
			// level-locked branch turns it on. It is moved onto the collection label so the two
			// share one slot.
			LvlXReq.text = string.Format(levelRequiredString, entityData.levelUnlock);
			LvlXReq.enabled = false;
			if (collection)
			{
				LvlXReq.transform.position = collection.transform.position;
			}
		}

		if (collection)
			collection.enabled = false;

		if (incomplete)
			incomplete.enabled = false;

		// The mini upgrade arrow is hidden and reset to green; the upgrade button section near the
		// end decides whether it shows and which arrow it uses.
		if (allowUpgrade && miniUpgradeIcon)
		{
			miniUpgradeIcon.enabled = false;
			miniUpgradeIcon.color = Color.white;
			miniUpgradeIcon.sprite = arrowGreen;
		}

		if (bar)
			bar.gameObject.SetActive(true);

		if (badge)
		{
			// The badge is hidden but all its child images and texts are re-enabled, so that a
			// later SetActive(true) for a new card shows it complete.
			badge.SetActive(false);
			Image[] images = badge.GetComponentsInChildren<Image>();
			for (int i = 0, length = images.Length; i < length; i++)
			{
				images[i].enabled = true;
			}
			Text[] texts = badge.GetComponentsInChildren<Text>();
			for (int j = 0, length = texts.Length; j < length; j++)
			{
				texts[j].enabled = true;
			}
		}

		if (parkEntityIcon)
		{
			parkEntityIcon.color = Color.white;
		}

		if (subCardIcon)
			subCardIcon.gameObject.SetActive(false);

		if (subCardLabel)
			subCardLabel.enabled = false;

		if (description)
		{
			description.gameObject.SetActive(false);
			description.text = Localization.Instance.GetLocalizedString(entityData.locDescId);
		}

		if (closeButton)
			closeButton.interactable = true;

		if (buildButton)
		{
			buildButton.gameObject.SetActive(true);

			// When coaster part building is not allowed, an incomplete coaster gets a disabled,
			// grey build button. The message depends on the train's unlock level: with train
			// unlock 12 and player level 10 it reads level too low, and with player level 12 or
			// more it reads collection incomplete.
			if (entityData is BaseCoasterData && entityData is BaseCoasterData && ((BaseCoasterData)entityData).IsCoasterIncompleted() && !allowBuildCoasterPart)
			{
				BaseCoasterData baseCoasterData = entityData as BaseCoasterData;
				int trainLevelUnlock = baseCoasterData.Train.levelUnlock;

				if (trainLevelUnlock <= Account.Instance.PlayerLevel)
				{
					if (buildButtonDisabler != null)
						buildButtonDisabler.Message = PARK_ENTITY_ERROR_COLLECTION_INCOMPLETE;
				}
				else
				{
					if (buildButtonDisabler != null)
						buildButtonDisabler.Message = PARK_ERROR_LEVEL_TOO_LOW;
				}

				MakeBuildButtonNotInteractable(entityData);
				Image[] images = buildButton.GetComponentsInChildren<Image>();
				for (int i = 0, length = images.Length; i < length; i++)
				{
					var image = images[i];
					image.color = lightGray;
				}
				Text[] texts = buildButton.GetComponentsInChildren<Text>();
				for (int i = 0, length = texts.Length; i < length; i++)
				{
					var text = texts[i];
					text.color = lightGray;
				}
			}
			else
			{
				// Every other case gets an interactable button and white children, which undoes
				// any grey tint left from a previous call.
				MakeBuildButtonInteractable(entityData);
				Image[] images = buildButton.GetComponentsInChildren<Image>();
				for (int i = 0, length = images.Length; i < length; i++)
				{
					var image = images[i];
					image.color = Color.white;
				}
				Text[] texts = buildButton.GetComponentsInChildren<Text>();
				for (int i = 0, length = texts.Length; i < length; i++)
				{
					var text = texts[i];
					text.color = Color.white;
				}
			}
		}

		if (ownedCard != null)
		{
			Button button = GetComponent<Button>();
			if (button) button.interactable = true;

			UpdateLevelRelatedValues();

			if (barHandle)
			{
				// The color swapper is turned off and the handle color restored before the amount
				// refresh, so that a swap effect from an earlier state does not remain.
				barHandle.GetComponent<ColorSwapper>().enabled = false;
				barHandle.color = barHandleBaseColor;
				RefreshCardAmount(ownedCard.amount);
			}

			// The new-card badge is kept off for blueprint subcards and in the fair and heliport
			// landmark modes.
			if (badge && ownedCard.IsNewCard() && !isBlueprintSubcard && ParkEditor.GetCurrentParkState() != ParkEditor.ParkState.FairLandmarkMode && ParkEditor.GetCurrentParkState() != ParkEditor.ParkState.HeliportLandmarkMode)
				badge.SetActive(true);

			if (lockImage)
				lockImage.enabled = false;

			if (findTheCard)
				findTheCard.enabled = false;

			if (subCardLabel)
			{
				// Coaster parts and stations label their card type. For other cards the subcard
				// group is destroyed when CanDestroy allows it, which removes it from this
				// instance for good, so no later call can show it again.
				if (entityData is BaseCoasterPartData || entityData is CoasterStationData)
				{
					subCardLabel.enabled = true;
					subCardLabel.text = EnumToStringConverter.GetStringValueForCardType(entityData.cardType);
				}
				else if (subCardGroup && CanDestroy(isOpeningCard))
					GameObject.Destroy(subCardGroup);
			}

			if (cost)
			{
				// Owned price section, first matching case wins: stations, trains and their
				// modifiers when parts may be built; other parts and stations; colors; draggable
				// incomplete coasters; then all remaining cards with the generic cap check.
				if (((entityData is CoasterStationModifierData ||
					entityData is CoasterTrainModifierData) ||
					(entityData is CoasterStationData ||
					entityData is CoasterTrainData)) && allowBuildCoasterPart)
				{


					cost.enabled = false;
					costIcon.enabled = false;
					if (buildButton)
					{
						buildButton.transform.parent.gameObject.SetActive(true);
						buildButton.gameObject.SetActive(true);
						addLabel.enabled = true;
						buildLabel.enabled = false;
					}

					// Station and train cards here show the add label with no price. Whether the
					// button is interactable depends only on modifierCanBeAdded.
					if (modifierCanBeAdded)
					{
						if (buildButton)
						{
							MakeBuildButtonInteractable(entityData);
						}
					}
					else
					{
						if (buildButton)
						{
							MakeBuildButtonNotInteractable(entityData);
						}
					}
				}
				else if ((entityData is BaseCoasterPartData || entityData is CoasterStationData))
				{
					// A CoasterStationData reaches this case only when allowBuildCoasterPart is
					// false, because the case above catches it otherwise, so it always takes the
					// else below.
					if (maxCountLabel && allowBuildCoasterPart)
					{
						cost.enabled = false;
						costIcon.enabled = false;

						if (maxCountLabel && buildButton)
							buildButton.transform.parent.gameObject.SetActive(true);

						// At or over the cap the build button is hidden and a message explains
						// why. Below the cap the add label replaces the build label.
						if (maxCountLabel && GetPlacingNumber() >= placingLimitations[0])
						{
							if (entityData.HasLevel() && !ownedCard.IsMaxLevel())
							{
								// Message choice for a levelled card below max level: if index 1
								// is not above index 0 the limit is reached; else if the next
								// level keeps the same cap a boost upgrade is suggested; else an
								// upgrade is needed. For example, a cap of 2, an index 1 of 4 and
								// a next-level cap of 3 give the needs-upgrade message.
								if (placingLimitations[1] <= placingLimitations[0])
								{
									maxCountLabel.text = Localization.Instance.GetLocalizedString(PARK_ENTITY_LIMIT_REACHED_MESSAGE_ID);
								}
								else if (nextLevelPlacingLimitations[0] == placingLimitations[0])
								{
									maxCountLabel.text = Localization.Instance.GetLocalizedString(PARK_ENTITY_BOOST_UPGRADE_MESSAGE_ID);
								}
								else
								{
									maxCountLabel.text = Localization.Instance.GetLocalizedString(PARK_ENTITY_NEEDS_UPGRADE_MESSAGE_ID);
								}
								maxCountLabel.enabled = true;
							}
							else
							{
								maxCountLabel.text = Localization.Instance.GetLocalizedString(PARK_ENTITY_COASTER_MAX_LEVEL_MESSAGE_ID);
								maxCountLabel.enabled = true;
							}
							if (buildButton)
								buildButton.gameObject.SetActive(false);

						}
						else
						{
							if (buildButton)
								buildButton.gameObject.SetActive(true);

							if (buildLabel) buildLabel.enabled = false;
							if (addLabel) addLabel.enabled = true;
						}
					}
					else
					{
						cost.enabled = false;
						costIcon.enabled = false;

						if (buildButton)
							buildButton.gameObject.SetActive(false);

						if (maxCountLabel && buildButton)
							buildButton.transform.parent.gameObject.SetActive(false);
					}

				}
				else if (entityData is ColorData)
				{
					cost.enabled = false;
					costIcon.enabled = false;
				}
				else if (isDraggable && entityData is BaseCoasterData && entityData is BaseCoasterData && ((BaseCoasterData)entityData).IsCoasterIncompleted())
				{
					if (incomplete)
						incomplete.enabled = true;
					cost.enabled = false;
					costIcon.enabled = false;

					if (maxCountLabel && buildButton)
						buildButton.transform.parent.gameObject.SetActive(false);
				}
				else
				{
					// The generic cap check uses the same three-way message choice. At max level,
					// or with no level, BYO and blueprint coasters show the coaster max-level
					// text, while other cards show the placing max-level text.
					if (maxCountLabel && GetPlacingNumber() >= placingLimitations[0])
					{
						if (entityData is BYOCoasterData || entityData is BlueprintCoasterData)
						{
							if (entityData.HasLevel() && !ownedCard.IsMaxLevel())
							{
								if (placingLimitations[1] <= placingLimitations[0])
								{
									maxCountLabel.text = Localization.Instance.GetLocalizedString(PARK_ENTITY_LIMIT_REACHED_MESSAGE_ID);
								}
								else if (nextLevelPlacingLimitations[0] == placingLimitations[0])
								{
									maxCountLabel.text = Localization.Instance.GetLocalizedString(PARK_ENTITY_BOOST_UPGRADE_MESSAGE_ID);
								}
								else
								{
									maxCountLabel.text = Localization.Instance.GetLocalizedString(PARK_ENTITY_NEEDS_UPGRADE_MESSAGE_ID);
								}
								maxCountLabel.enabled = true;
							}
							else
							{
								maxCountLabel.text = Localization.Instance.GetLocalizedString(PARK_ENTITY_COASTER_MAX_LEVEL_MESSAGE_ID);
								maxCountLabel.enabled = true;
							}
						}
						else if (entityData.HasLevel() && !ownedCard.IsMaxLevel())
						{
							if (placingLimitations[1] <= placingLimitations[0])
							{
								maxCountLabel.text = Localization.Instance.GetLocalizedString(PARK_ENTITY_LIMIT_REACHED_MESSAGE_ID);
							}
							else if (nextLevelPlacingLimitations[0] == placingLimitations[0])
							{
								maxCountLabel.text = Localization.Instance.GetLocalizedString(PARK_ENTITY_BOOST_UPGRADE_MESSAGE_ID);
							}
							else
							{
								maxCountLabel.text = Localization.Instance.GetLocalizedString(PARK_ENTITY_NEEDS_UPGRADE_MESSAGE_ID);
							}
							maxCountLabel.enabled = true;
						}
						else
						{
							maxCountLabel.text = Localization.Instance.GetLocalizedString(PARK_ENTITY_ERROR_PLACING_MAX_LEVEL_MESSAGE_ID);
							maxCountLabel.enabled = true;
						}
						if (buildButton)
							buildButton.gameObject.SetActive(false);

					}
					else if (entityData is BlueprintCoasterData)
					{
						cost.enabled = false;
						costIcon.enabled = false;
					}
					else if (isBlueprintSubcard)
					{
						cost.enabled = false;
						costIcon.enabled = false;
					}
					else
					{
						cost.enabled = true;
						costIcon.enabled = true;
					}

					// Photo booth cards replace the description with the photo booth text, show
					// it, and hide the info button.
					if (entityData is PhotoBoothData && description)
					{
						description.text = Localization.Instance.GetLocalizedString(ParkEntityPhotoBoothBigCard);
						description.gameObject.SetActive(true);
						if (infoButton)
							infoButton.SetActive(false);
					}
				}
			}
			// The icon returns to full color, since an unowned pass on this object may have left
			// it black.
			parkEntityIcon.color = Color.white;
		}
		else
		{
			// Unowned branch: the card stays clickable. Levelled cards show an empty progress bar
			// reading 0 of the amount needed to merge.
			Button button = GetComponent<Button>();
			if (button) button.interactable = true;

			if (level)
				level.enabled = false;

			if (bar)
			{
				barHandle.color = barHandleBaseColor;
				if (entityData.HasLevel())
				{
					amount.enabled = true;
					SetAmountText(0, entityData.GetAmountToMerge(), false);
					bar.size = 0f;
					barHandle.enabled = false;
				}
			}

			if (cost)
			{
				if (maxCountLabel && buildButton)
				{
					buildButton.transform.parent.gameObject.SetActive(false);

				}

				cost.enabled = false;
				costIcon.enabled = false;

			}

			// An unowned card the player is high enough to unlock shows find-the-card with a
			// desaturated icon. Above the player's level it shows a lock, the level requirement
			// (except for blueprint coasters) and a black silhouette.
			if (entityData.levelUnlock <= Account.Instance.PlayerLevel)
			{
				//Shows how to unlock by FTC
				if (LvlXReq)
					LvlXReq.enabled = false;
				if (lockImage)
					lockImage.enabled = false;
				if (findTheCard)
					findTheCard.enabled = true;

				if (bar)
				{
					bar.gameObject.SetActive(false);
				}

				parkEntityIcon.material = desaturateMaterial;
				if (secondaryParkEntityIcon != null)
				{
					secondaryParkEntityIcon.material = desaturateMaterial;
					secondaryParkEntityIcon.color = Color.white;
				}
			}
			else
			{
				if (LvlXReq)
					LvlXReq.enabled = !(entityData is BlueprintCoasterData);
				if (lockImage)
					lockImage.enabled = true;
				if (findTheCard)
					findTheCard.enabled = false;

				if (bar)
					bar.gameObject.SetActive(false);

				parkEntityIcon.color = Color.black;
				if (secondaryParkEntityIcon != null)
					secondaryParkEntityIcon.color = Color.black;
			}
		}

		// Default label texts. The incomplete text can be overwritten with the owned-to-recipe
		// count in the collection section below.
		if (incomplete)
		{
			incomplete.text = Localization.Instance.GetLocalizedString(card__incomple_collection);
		}
		if (collection)
		{
			collection.text = Localization.Instance.GetLocalizedString(card__collection);
		}

		// Any earlier shrink is undone before deciding again, so repeated calls do not compound.
		// For example, a scale of 1 becomes 0.85 on the first call and goes back to 1 on the next
		// before it may shrink again. Each child is shifted by 15 times the current y scale, taken
		// before the scale changes.
		if (canBeResized)
		{
			if (resized)
			{
				resized = false;
				for (int i = 0, length = transform.childCount; i < length; i++)
				{
					transform.GetChild(i).Translate(0f, 15 * transform.localScale.y, 0f);
				}
				transform.localScale /= 0.85f;
				LayoutElement layout = GetComponent<LayoutElement>();
				if (layout != null)
				{
					layout.minWidth /= 0.85f;
				}
			}
			if (forceResized || entityData is BaseCoasterPartData || entityData is CoasterStationData ||
				entityData is CoasterStationModifierData || entityData is CoasterTrainModifierData)
			{

				// Only base-set cards of the coaster part, station and modifier types are shrunk,
				// unless forceResized asks for it on any card.
				if (forceResized || entityData.cardType == CardTypeEnum.BaseSet)
				{
					resized = true;
					for (int i = 0, length = transform.childCount; i < length; i++)
					{
						transform.GetChild(i).Translate(0f, -15 * transform.localScale.y, 0f);
					}
					transform.localScale *= 0.85f;
					LayoutElement layout = GetComponent<LayoutElement>();
					if (layout != null)
					{
						layout.minWidth *= 0.85f;
					}
				}
			}
		}


		// Non-levelled cards use the collection label to say how the card is obtained. The first
		// test groups as (not a color and has an achievement unlock) or is a photo booth.
		if (!entityData.HasLevel())
		{
			if (collection)
			{
				//Shows how to unlock by achievement
				if (entityData.cardType != CardTypeEnum.Color && entityData.achievementUnlock != string.Empty || entityData is PhotoBoothData)
				{

					bool photoBooth = entityData is PhotoBoothData;

					if (findTheCard)
						findTheCard.enabled = false;
					collection.enabled = true;

					if (ownedCard != null)
					{
						collection.text = photoBooth ?
							Localization.Instance.GetLocalizedString(ParkEntityPhotoBoothName) :
							Localization.Instance.GetLocalizedString(ParkEntityAchievementName);
					}
					else
					{
						collection.text = photoBooth ?
							Localization.Instance.GetLocalizedString(ParkEntityPhotoBoothLocked) :
							Localization.Instance.GetLocalizedString(ParkEntityAchievementLocked);

						// Unowned achievement and photo booth cards show a lock and a black
						// silhouette with the desaturation cleared.
						if (lockImage)
							lockImage.enabled = true;

						if (parkEntityIcon)
						{
							parkEntityIcon.material = null;
							parkEntityIcon.color = Color.black;
						}
					}

				}
				else if (entityData.cardType == CardTypeEnum.Color)
				{
					// For colors the collection label appears only when find-the-card and the
					// level requirement are both absent or both hidden, so the labels never
					// overlap.
					if ((!findTheCard && !LvlXReq) || (!findTheCard.enabled && !LvlXReq.enabled))
					{
						collection.enabled = true;
					}
					if (ownedCard != null)
					{
						collection.text = Localization.Instance.GetLocalizedString(ColorCardName);
					}
				}
				else
				{
					collection.enabled = true;

					// The level requirement is moved onto the incomplete label so that the two
					// share a slot.
					if (LvlXReq && incomplete) LvlXReq.transform.position = incomplete.transform.position;

					if (incomplete)
					{
						// The incomplete text shows owned subcards against recipe size through the
						// card__collection format; for example, 3 of 5 owned gives count 3 and
						// size 5. The jump skips the completed or owned text below and keeps the
						// desaturated icon.
						if (incomplete.enabled || (entityData is BaseCoasterData && entityData is BaseCoasterData && ((BaseCoasterData)entityData).IsCoasterIncompleted()))
						{
							incomplete.enabled = true;
							collection.text = Localization.Instance.GetLocalizedString(card__incomple_collection);

							int count = 0;
							int size = 0;

							BaseCoasterData baseCoasterData = (BaseCoasterData)entityData;
							count = baseCoasterData.GetOwnedSubCards();
							size = baseCoasterData.Recipe.Count;

							incomplete.text = string.Format(Localization.Instance.GetLocalizedString(card__collection), count, size);

							parkEntityIcon.material = desaturateMaterial;
							parkEntityIcon.color = Color.white;

							goto icons;
						}
					}
					if (isBlueprintSubcard) collection.text = Localization.Instance.GetLocalizedString(card__owned);
					else if (!isBlueprintSubcard) collection.text = Localization.Instance.GetLocalizedString(card__completed_collection);
				}
			}
			// Every non-levelled card ends with the level text, the amount and the bar hidden,
			// whichever path led here.
			icons:
			if (level)
				level.enabled = false;
			if (bar)
			{
				amount.enabled = false;
				bar.gameObject.SetActive(false);
			}
		}

		if (coasterTypeText)
		{
			if (entityData is BaseCoasterData && ((BaseCoasterData)entityData).coasterType != CoasterTypeEnum.None)
			{
				coasterTypeText.text = EnumToStringConverter.GetStringValueForCoasterType(((BaseCoasterData)entityData).coasterType);
				coasterTypeText.enabled = true;
			}
			else
			{
				coasterTypeText.enabled = false;
			}
		}

		if (coasterMarkers != null)
		{
			CoasterTypeEnum type = entityData.GetCoasterType();
			// Marker i is lit when the coaster type's value is i + 1. A type value of 0 gives
			// index -1 and lights no marker.
			int index = (int)type - 1;

			for (int i = 0, length = coasterMarkers.Length; i < length; i++)
			{
				var marker = coasterMarkers[i];

				if (marker)
				{
					marker.enabled = i == index;
				}
			}
		}

		// White is the default header color; the fallback rarity cases below switch it to blue.
		SetHeaderFont(Color.white);

		if (back)
		{
			back.gameObject.SetActive(true);
			backLegendary.gameObject.SetActive(false);
			back.enabled = true;
			// Legendary cards hide the main back and show backLegendary instead. Every rarity
			// without its own case uses backOther and the blue header.
			switch (entityData.cardRarity)
			{
				case CardRarityEnum.Common: back.sprite = backCommon; break;
				case CardRarityEnum.Epic: back.sprite = backEpic; break;
				case CardRarityEnum.Rare: back.sprite = backRare; break;
				// Legendaries use an extra Image compontent (backLegendary) for the gradient background purposes and the main back is disabled
				case CardRarityEnum.Legendary: back.gameObject.SetActive(false); backLegendary.gameObject.SetActive(true); break;
				default:
					back.sprite = backOther;
					SetHeaderFont(blueFontColor, false);
					break;
			}
		}
		if (topBackBig)
		{
			topBackBig.enabled = true;
			switch (entityData.cardRarity)
			{
				case CardRarityEnum.Common: topBackBig.sprite = topBackCommonBig; break;
				case CardRarityEnum.Epic: topBackBig.sprite = topBackEpicBig; break;
				case CardRarityEnum.Rare: topBackBig.sprite = topBackRareBig; break;
				case CardRarityEnum.Legendary: topBackBig.sprite = topBackLegendaryBig; break;
				default:
					// Without a fallback sprite, the top background is hidden for rarities that
					// have no case of their own.
					if (topBackOtherBig != null)
					{
						topBackBig.sprite = topBackOtherBig;
						SetHeaderFont(blueFontColor, false);
					}
					else
						topBackBig.enabled = false;
					break;
			}
		}
		if (rarityText)
		{
			// A rarity of None hides both the rarity value and its label; any other rarity shows
			// its converted name.
			if(entityData.cardRarity == CardRarityEnum.None)
			{
				rarityText.enabled = false;
				rarityText.gameObject.SetActive(false);
				if (rarityLabel)
				{
					rarityLabel.enabled = false;
					rarityLabel.gameObject.SetActive(false);
				}
			}
			else
			{
				rarityText.text = EnumToStringConverter.GetStringValueForCardRarity(entityData.cardRarity);
				rarityText.enabled = true;
				rarityText.gameObject.SetActive(true);
				if (rarityLabel)
				{
					rarityLabel.enabled = true;
					rarityLabel.gameObject.SetActive(true);
				}
			}
		}

		if (sizeText)
		{
			// The footprint shows width and length. Complete coasters use their station's size.
			// Stations and incomplete coasters hide it.
			if (entityData is BaseParkEntityData && !(entityData is CoasterStationData))
			{
				sizeText.text = "" + ((BaseParkEntityData)entityData).width + string_x + ((BaseParkEntityData)entityData).length;
				footprint.SetActive(true);
			}
			else if (entityData is BaseCoasterData && !((BaseCoasterData)entityData).IsCoasterIncompleted())
			{
				sizeText.text = "" + ((BaseCoasterData)entityData).Station.width + string_x + ((BaseCoasterData)entityData).Station.length;
				footprint.SetActive(true);
			}
			else
			{
				footprint.SetActive(false);
			}
		}
		if (cardTypeText)
		{
			cardTypeText.text = ParkEntityIdentityHelper.GetParkEntityTypeNameForDisplay(entityData);
			cardTypeText.enabled = true;
			cardTypeText.gameObject.SetActive(true);
			if (cardTypeLabel)
			{
				cardTypeLabel.enabled = true;
				cardTypeLabel.gameObject.SetActive(true);
			}
		}

		AddStats(showLevel);

		// When upgrades are allowed the upgrade group starts visible. At max level the cost slot
		// shows the max-level text and the button is hidden; otherwise the cost slot shows the
		// merge cost.
		if (allowUpgrade)
		{
			if (upgradeGroup)
				upgradeGroup.SetActive(true);

			if (upgradeButton)
			{
				upgradeButton.gameObject.SetActive(true);

				if (maxCountLabel)
					upgradeButton.transform.parent.gameObject.SetActive(true);
			}

			if (upgradeCostIcon != null)
				upgradeCostIcon.enabled = true;

			if (maxLevel)
				maxLevel.enabled = false;

			if (upgradeCost && ownedCard != null)
			{
				if (ownedCard.IsMaxLevel())
				{
					if (maxLevel && entityData.HasLevel())
					{
						maxLevel.text = Localization.Instance.GetLocalizedString(card__max_level);
						maxLevel.enabled = true;
					}
					upgradeCost.text = Localization.Instance.GetLocalizedString(card__max_level);

					if (upgradeCostIcon != null)
						upgradeCostIcon.enabled = false;

					if (upgradeButton)
						upgradeButton.gameObject.SetActive(false);
				}
				else
				{
					upgradeCost.text = Localization.Instance.StringFormatGameCurrency(ownedCard.entityData.GetCostToMerge());
				}
			}

			if (xpAdd)
			{
				xpAdd.text = entityData.GetXpGiven().ToString(plus_minus_zero_format);
			}
		}
		else if (upgradeGroup)
			upgradeGroup.SetActive(false);

		if (seeCardsButton)
			seeCardsButton.gameObject.SetActive(false);

		if (upgradeButton)
		{
			// An upgradable card gets the upgrade sprite, white children, a green arrow and
			// visible XP.
			if (ownedCard != null && ownedCard.IsUpgradable())
			{
				if (UpgradeSprite != null)
					upgradeButton.GetComponent<Image>().sprite = UpgradeSprite;

				Image[] images = upgradeButton.GetComponentsInChildren<Image>();
				for (int i = 0, length = images.Length; i < length; i++)
				{
					images[i].color = Color.white;
				}
				if (miniUpgradeIcon)
				{
					miniUpgradeIcon.enabled = true;
					miniUpgradeIcon.sprite = arrowGreen;
				}

				Text[] texts = upgradeButton.GetComponentsInChildren<Text>();
				for (int i = 0, length = texts.Length; i < length; i++)
				{
					texts[i].color = Color.white;
				}

				if (xpAdd)
					xpAdd.enabled = true;

				if (xpAddIcon)
					xpAddIcon.enabled = true;

				if (xpAddBack)
					xpAddBack.enabled = true;
			}
			else
			{
				// A card that cannot be upgraded is greyed and uses the black arrow, and XP is
				// shown only when the card gives some. Coasters swap the upgrade button for the
				// see-cards button. Achievement and special-rarity cards hide the button's parent.
				if (buttonDisabledSprite != null)
					upgradeButton.GetComponent<Image>().sprite = buttonDisabledSprite;

				Image[] images = upgradeButton.GetComponentsInChildren<Image>();
				for (int i = 0, length = images.Length; i < length; i++)
				{
					var image = images[i];
					image.color = lightGray;
				}
				if (miniUpgradeIcon)
				{
					miniUpgradeIcon.enabled = true;
					miniUpgradeIcon.sprite = arrowBlack;
				}
				Text[] texts = upgradeButton.GetComponentsInChildren<Text>();
				for (int i = 0, length = texts.Length; i < length; i++)
				{
					var text = texts[i];
					text.color = lightGray;
				}

				if (entityData.GetXpGiven() > 0)
				{
					if (xpAdd)
						xpAdd.enabled = true;

					if (xpAddIcon)
						xpAddIcon.enabled = true;

					if (xpAddBack)
						xpAddBack.enabled = true;
				}
				else
				{
					if (xpAdd)
						xpAdd.enabled = false;

					if (xpAddIcon)
						xpAddIcon.enabled = false;

					if (xpAddBack)
						xpAddBack.enabled = false;
				}

				if (entityData is BaseCoasterData)
				{
					upgradeButton.gameObject.SetActive(false);
					if (seeCardsButton)
						seeCardsButton.gameObject.SetActive(true);

					if (maxCountLabel)
						upgradeButton.transform.parent.gameObject.SetActive(false);
				}

				if ((entity.achievementUnlock != null && entity.achievementUnlock != string.Empty) || entityData.cardRarity == CardRarityEnum.Special)
				{
					if (maxCountLabel)
						upgradeButton.transform.parent.gameObject.SetActive(false);
				}
			}
		}

		// Shows how the cap changes at the next level. For example, a cap of 2 and a next-level
		// cap of 3 give a diff of 1 with the plus prefix. A diff of 0 hides both parts, and a
		// negative diff gets no plus.
		if (placingLimitationAddLabel && placingLimitationAddBack)
		{
			int entityLevel = entityData.GetLevel();
			int placingLimit = placingLimitations[0];
			int nextPlacingLimit = GetPlacingLimitations(entityLevel + 1)[0];

			int diff = nextPlacingLimit - placingLimit;
			if (diff != 0)
			{
				placingLimitationAddLabel.text = string.Format(zero_one, (diff > 0 ? plus : string.Empty), Localization.Instance.StringFormatGameCurrency(diff));
				placingLimitationAddLabel.enabled = true;
				placingLimitationAddBack.enabled = true;
			}
			else
			{
				placingLimitationAddLabel.enabled = false;
				placingLimitationAddBack.enabled = false;
			}
		}

		RefreshUpgradeIcon();

		if (mysteryCard)
		{
			// The mystery overlay covers unowned props that belong to a season other than the
			// current one. Its description copies whichever unlock hint is visible, so it must run
			// after those hints are set.
			if (entity.seasonal != string.Empty && entity.seasonal != SeasonalManager.Instance.Seasonal && !entity.IsCardOwned() && entity is PropData)
			{
				mysteryCard.SetActive(true);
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
				if (placingLimitationLabel)
				{
					placingLimitationLabel.transform.parent.gameObject.SetActive(false);
				}
			}
			else
			{
				mysteryCard.SetActive(false);
			}
		}

		// seasonal and seasonalIcon are read in parallel by index, bounded by seasonal.Length. An
		// icon is active when its entry matches the card's season or theme, and its material and
		// color follow the owned, unlockable or locked look.
		for (int i = 0; i < seasonal.Length; i++)
		{
			if (seasonalIcon[i] != null)
			{
				bool activeIcon = (seasonal[i] == entityData.seasonal || seasonal[i] == entityData.theme);
				seasonalIcon[i].SetActive(activeIcon);

				Image icon = seasonalIcon[i].GetComponentInChildren<Image>();
				if (icon)
				{
					icon.enabled = activeIcon;
					if (ownedCard != null)
					{
						icon.material = null;
						icon.color = Color.white;
					}
					else if (entityData.levelUnlock <= Account.Instance.PlayerLevel)
					{
						icon.material = desaturateMaterial;
						icon.color = Color.white;
					}
					else
					{
						icon.material = null;
						icon.color = Color.black;
					}

					if (shouldGreyedOutCard)
					{
						icon.material = desaturateMaterial;
					}
				}

				// Inactive icons are destroyed and their slots set to null, so later loops,
				// including the mall pass at the end, skip them.
				if (!activeIcon && CanDestroy(isOpeningCard))
				{
					GameObject.Destroy(seasonalIcon[i]);
					seasonalIcon[i] = null;
				}
			}
		}

		// Objects left hidden by the sections above are destroyed when CanDestroy allows it. This
		// pass reads their enabled state, so it must stay after every section that sets those
		// flags.
		if (CanDestroy(isOpeningCard))
		{
			if (seasonMarkers && seasonMarkers.transform.childCount == 0)
			{
				GameObject.Destroy(seasonMarkers);
			}
			if (lockImage && !lockImage.enabled)
			{
				GameObject.Destroy(lockImage.gameObject);
			}
			if (greenCheckmark && !(entity is CoasterTrainModifierData)
				&& !(entity is CoasterStationModifierData)
				&& !(entity is CoasterTrainData)
				&& !(entity is CoasterStationData)
				&& !(entity is ColorData))
			{
				GameObject.Destroy(greenCheckmark.gameObject);
			}
			if (markers && markers.transform.childCount == 0)
			{
				GameObject.Destroy(markers);
			}
			if (copyText && !copyText.enabled)
			{
				GameObject.Destroy(copyText.gameObject);
			}
			// The others group and the incomplete label are removed only when all four unlock
			// hints are present and hidden.
			if (others && findTheCard && incomplete && LvlXReq && collection && !findTheCard.enabled && !LvlXReq.enabled && !incomplete.enabled && !collection.enabled)
			{
				GameObject.Destroy(others);
				GameObject.Destroy(incomplete.gameObject);
			}
		}

		if (headerOwnedParent && yellowSashParent)
		{
			// An unfolded blueprint subcard shows an owned header. Unowned cards get an X. Owned
			// cards get an X and a required-level sash when subcardCopy exceeds a nonzero cap for
			// the owned level. Otherwise they get a check, which BYO coasters get only when
			// complete.
			if (isBlueprintSubcard && !isfolded)
			{
				headerOwnedParent.SetActive(true);
				if (ownedCard == null)
				{
					headerOwnedCheckmark.enabled = false;
					headerOwnedXmark.enabled = true;
					yellowSashParent.SetActive(false);
				}
				else
				{
					int ownedMaxLimit = ownedCard.GetPlacingLimitations(ownedCard.Level)[0];

					if (ownedMaxLimit != 0 && subcardCopy > ownedMaxLimit)
					{
						headerOwnedCheckmark.enabled = false;
						headerOwnedXmark.enabled = true;
						yellowSashParent.SetActive(true);
						int maxLevel = 1;

						// Keeps the lowest level up to the card's level count whose limit covers
						// subcardCopy. If none does, it stays 1. Example: the owned level is 2,
						// levels 3 and 4 allow 6 and 8, and subcardCopy is 5; the result is 3.
						for (int i = ownedCard.Level + 1; i <= entityData.GetLevelAmount(); i++)
						{

							int placingLimitationForLevel = ownedCard.GetPlacingLimitations(i)[0];
							if (subcardCopy <= placingLimitationForLevel)
							{
								maxLevel = i;
								break;
							}
						}

						yellowSashText.text = string.Format(Localization.Instance.GetLocalizedString(view__park_entity_selection__level_required), maxLevel);
					}
					else
					{
						if (entityData is BYOCoasterData)
						{
							headerOwnedCheckmark.enabled = !((BYOCoasterData)entityData).IsCoasterIncompleted();
							headerOwnedXmark.enabled = !headerOwnedCheckmark.enabled;
						}
						else
						{
							headerOwnedCheckmark.enabled = true;
							headerOwnedXmark.enabled = false;
						}
						yellowSashParent.SetActive(false);
					}
				}
			}
			else
			{
				headerOwnedParent.SetActive(false);
				yellowSashParent.SetActive(false);

			}
		}

		if (isBlueprintSubcard && buildButtonParent != null)
		{
			buildButtonParent.SetActive(false);
			boxButtonParent.SetActive(false);
		}

		// The blueprint coaster setup runs after everything else, so it can override what was set
		// above.
		if (entityData is BlueprintCoasterData)
			InitializeCoasterBlueprintPEButtonData(parkEntity, entityData, isOpeningCard);

		// The selection shop view never shows the build button, and it relabels a visible
		// find-the-card hint as a new card.
		if (ViewManager.Instance.IsActiveView(ViewId.ParkEntitySelectionShop))
		{
			if (buildButtonParent) buildButtonParent.SetActive(false);

			if (findTheCard && findTheCard.enabled) findTheCard.text = Localization.Instance.GetLocalizedString(view__mall_landmark__new_card);
		}

		if (ParkEditor.GetCurrentParkState() == ParkEditor.ParkState.FairLandmarkMode || ParkEditor.GetCurrentParkState() == ParkEditor.ParkState.HeliportLandmarkMode)
		{
			if (costGroup)
			{
				// In landmark modes the cost group shows only in the build menu in heliport mode
				// on a card that is not greyed out. The price then comes from the heliport data by
				// rarity in heart currency. Rarities with no case keep whatever text cost already
				// had.
				bool isHeliport = inBuildMenu && ParkEditor.GetCurrentParkState() == ParkEditor.ParkState.HeliportLandmarkMode && !shouldGreyedOutCard;
				costGroup.SetActive(isHeliport);

				if (isHeliport)
				{
					if (costIcon)
					{
						costIcon.sprite = costHeartSprite;
						costIcon.enabled = true;
					}
					if (cost)
					{
						switch (entity.cardRarity)
						{
							case CardRarityEnum.Common:
								cost.text = LandmarkDatabase.HeliportData.costCommon.ToString();
								break;
							case CardRarityEnum.Epic:
								cost.text = LandmarkDatabase.HeliportData.costEpic.ToString();
								break;
							case CardRarityEnum.Rare:
								cost.text = LandmarkDatabase.HeliportData.costRare.ToString();
								break;
						}
						cost.enabled = true;
					}
				}
			}
			if (boxButtonParent) boxButtonParent.SetActive(false);
			if (buildButtonParent) buildButtonParent.SetActive(false);
			if (subCardGroup) subCardGroup.SetActive(false);
			if (tradeButtonParent) tradeButtonParent.SetActive(ParkEditor.GetCurrentParkState() == ParkEditor.ParkState.FairLandmarkMode);
			if (heliportContentParent)
			{
				heliportContentParent.SetActive(ParkEditor.GetCurrentParkState() == ParkEditor.ParkState.HeliportLandmarkMode);
				if (ParkEditor.GetCurrentParkState() == ParkEditor.ParkState.HeliportLandmarkMode) InitializeHeliportBigCard();
			}

			// When shouldGreyedOutCard is set, every visual part is desaturated; otherwise the
			// materials are cleared back to normal.
			if (parkEntityIcon) parkEntityIcon.material = shouldGreyedOutCard ? desaturateMaterial : null;
			if (back) back.material = shouldGreyedOutCard ? desaturateMaterial : null;
			if (backLegendary) backLegendary.material = shouldGreyedOutCard ? desaturateMaterial : null;

			if (coasterMarkers != null)
			{
				foreach (Image image in coasterMarkers)
				{
					image.material = shouldGreyedOutCard ? desaturateMaterial : null;
				}
			}

			if (gauge && barHandle)
			{
				gauge.GetComponent<Image>().material = shouldGreyedOutCard ? desaturateMaterial : null;
				barHandle.material = shouldGreyedOutCard ? desaturateMaterial : null;
			}
			if (level) level.material = shouldGreyedOutCard ? desaturateMaterial : null;
			if (miniUpgradeIcon) miniUpgradeIcon.material = shouldGreyedOutCard ? desaturateMaterial : null;
			if (maxLevelIcon) maxLevelIcon.material = shouldGreyedOutCard ? desaturateMaterial : null;

			if (placingLimitationBackground)
			{
				placingLimitationBackground.material = shouldGreyedOutCard ? desaturateMaterial : null;
			}
		}

		if (reopenMallOnClose)
		{
			RefreshMallPurchase();

			// Mall slot 4 starts the weekend update coroutine once. The stored reference stops
			// later calls from starting a second copy.
			if (this.updateCoroutine == null && mallCardIndex == 4)
			{
				mallPurchaseWeekendParent.SetActive(true);
				this.updateCoroutine = this.UpdateCoroutine();
				this.StartCoroutine(this.updateCoroutine);
			}
		}

		if (reopenMallOnClose || ViewManager.Instance.IsActiveView(ViewId.Mall))
		{
			// In the mall, unowned findable cards are relabelled as new and all desaturation is
			// cleared, so they show in full color.
			if (parkEntityIcon && findTheCard && findTheCard.enabled)
			{
				findTheCard.text = Localization.Instance.GetLocalizedString(view__mall_landmark__new_card);
				parkEntityIcon.material = null;
				if (secondaryParkEntityIcon != null)
					secondaryParkEntityIcon.material = null;
				for (int i = 0; i < seasonal.Length; i++)
				{
					if (seasonalIcon[i] != null)
					{
						Image icon = seasonalIcon[i].GetComponentInChildren<Image>();
						icon.material = null;
					}
				}

				for (int i = 0; i < coasterMarkers.Length; i++)
				{
					if (coasterMarkers[i] != null)
					{
						Image icon = coasterMarkers[i];
						icon.material = null;
					}
				}
			}

			if (mallBadge != null && mallBadgeText != null)
			{
				// A remaining stored sum of zero or less shows the maxed-count badge.
				if (entity.GetRemainingStoredSum() <= 0)
				{
					mallBadge.SetActive(true);
					mallBadgeText.text = Localization.Instance.GetLocalizedString(achievement__title__maxed_cards_count_03);
				}
				else
				{
					mallBadge.SetActive(false);
				}
			}
		}
	}
}
