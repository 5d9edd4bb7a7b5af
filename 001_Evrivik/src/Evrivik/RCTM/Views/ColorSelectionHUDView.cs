/*
 * Drives the HUD where the player recolors a selected park building or, for flat rides in the main
 * park, swaps its skin. TransitionIn must run first because it creates the card collections.
 * UpdateView with InitializeView then receives the entity, decides whether it is a coaster, builds
 * the tabs, the default card and the sorted cards, and pauses the train. Tab, part and card clicks
 * change shared selection fields and write colors straight onto the entity's component, and
 * Refresh replays the part-button layout as a coroutine. TransitionOut unsubscribes, leaves color
 * variation mode and saves the park.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
    public class ColorSelectionHUDView : BaseView
    {
        #region Ui Generic Methods

        /// <summary>
        /// Analytics go out only if a real color card was applied during this session. They carry
        /// the building's identification name and the count of owned color cards. The view is
        /// removed before the quit-state event and the HUD restoration.
        /// </summary>
        public void UI_CancelButton()
        {
            if (shouldSendEvent)
            {
                var analyticsEventData = new Dictionary<string, object>()
                {
                    {"customizationBuilding", currentParkEntity.parkEntityData.identificationName},
                    {"customizationColors", GetTotalOwnedColorCards()}
                };
                AnalyticsWrapper.SendEvent(AnalyticsConstants.ColorCustomizationEventName, analyticsEventData, false);
            }

            ViewManager.Instance.RemoveView(ViewEnum.ColorSelectionHUD);

            EventSystem.Dispatch(GameStateEvent.QuitColorVariationState);

            // Outside the regular park mode the tutorial HUD comes back instead of the full main HUD.
            if (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.RegularMode)
            {
                ViewManager.Instance.UpdateView(ViewEnum.MainHUD, MainHUDView.UpdateViewCommand.ChangeToFullView);
                ViewManager.Instance.AddView(ViewEnum.RepairButtonStay, null);
                ViewManager.Instance.AddView(ViewEnum.SideButtonListStay, null);
                ViewManager.Instance.AddView(ViewEnum.UpgradeButtonStay, null);
                EventSystem.Dispatch(GameStateEvent.NormalGameState);
            }
            else
            {
                ViewManager.Instance.AddView(ViewEnum.TutorialHUD, null);
            }
        }

        /// <summary>
        /// Counts owned cards across the whole color database, ignoring the seasonal filtering used
        /// to build the list; returns 0 when the database is null.
        /// </summary>
        private int GetTotalOwnedColorCards()
        {
            int totalCards = 0;
            if (CardDatabase.ColorDatabase != null)
            {
                for (int i = 0, count = CardDatabase.ColorDatabase.Count; i < count; ++i)
                {
                    ColorData data = CardDatabase.ColorDatabase[i];
                    if (data.IsCardOwned())
                    {
                        totalCards++;
                    }
                }
            }
            return totalCards;
        }

        /// <summary>
        /// Receives an EntityColorParts value as an int; the tab sound is skipped whenever any
        /// sound effect is already playing.
        /// </summary>
        public void UI_SelectColorPart(int filter)
        {
            if (!SoundManager.Instance.IsSoundFXPlaying())
            {
                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TabSelect);
            }
            RefreshSelectedColorPart(filter);
        }

        /// <summary>
        /// The same tab buttons carry two meanings: for coasters the int is a
        /// CoasterColorPartFilters value, otherwise a CustomizationMode value, matching how
        /// InitCoasterFilters and InitCustomizationFilters label tabs by index. Re-selecting the
        /// active tab returns early.
        /// </summary>
        public void UI_SelectFilter(int filter)
        {
            if (isCoaster)
            {
                if (currentFilter == (CoasterColorPartFilters)filter)
                {
                    return;
                }

                currentFilter = (CoasterColorPartFilters)filter;
                SetSelectedFilterUI(currentFilter);

                if (currentParkEntity != null && defaultDataButton != null)
                {
                    defaultDataButton.RefreshDefaultColorIcon(currentParkEntity, currentFilter);
                }
                // A new coaster part group resets the selection to Main and forces a layout with
                // replayed pops, and all three swatches reload the colors stored under the new
                // filter.
                currentSelectedPart = EntityColorParts.Main;
                RefreshSelectedColorPart((int)currentSelectedPart, true);
                SetColorFeedback(EntityColorParts.Main);
                SetColorFeedback(EntityColorParts.Secondary);
                SetColorFeedback(EntityColorParts.Detail);
            }
            else
            {
                if (currentCustomizationMode == (CustomizationMode)filter)
                {
                    return;
                }

                currentCustomizationMode = (CustomizationMode)filter;
                SetSelectedCustomizationFilterUI(currentCustomizationMode);
                // The default card's click must follow the mode; otherwise clicking it in skin
                // mode would reset a color instead of removing the skin.
                AssignDefaultCardCallback(currentCustomizationMode);

                if (currentParkEntity != null && defaultDataButton != null)
                {
                    // Swatches are not updated in skin mode, where ShowCategory hides the part
                    // buttons.
                    if (currentCustomizationMode == CustomizationMode.Skin)
                    {
                        defaultDataButton.RefreshDefaultSkinIcon(currentParkEntity);
                    }
                    else
                    {
                        defaultDataButton.RefreshDefaultColorIcon(currentParkEntity, currentFilter);
                        SetColorFeedback(EntityColorParts.Main);
                        SetColorFeedback(EntityColorParts.Secondary);
                        SetColorFeedback(EntityColorParts.Detail);
                    }
                }
                currentSelectedPart = EntityColorParts.Main;

                // redoAnimation makes the next ShowCategory replay every pop; SetCardsVisibility
                // then shows only the cards of the new mode.
                redoAnimation = true;
                Refresh();
                SetCardsVisibility();
                SetSelectedCardCheckmark(currentSelectedPart);
            }
        }

        /// <summary>
        /// The tutorial flag is set even when the part is unchanged. Without force, clicking the
        /// selected part again does nothing. With force, the layout reruns with replayed pops,
        /// while a plain part change moves the buttons without replaying pops once a part has been
        /// shown.
        /// </summary>
        private void RefreshSelectedColorPart(int filter, bool force = false)
        {
            TutorialView.FilterColorSelected = true;

            EntityColorParts part = (EntityColorParts)filter;
            if (!force && currentSelectedPart == part)
            {
                return;
            }

            currentSelectedPart = part;
            redoAnimation = force;
            Refresh();
            SetSelectedCardCheckmark(currentSelectedPart);
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Builds one card per shown color in a fixed order: owned, then unowned but
        /// level-unlocked, then level-locked. Example: at player level 5, an unowned card with
        /// levelUnlock 7 goes last and one with levelUnlock 5 goes in the middle.
        /// </summary>
        private void InitializeColorCards()
        {
            List<ColorData> ownedCards = new List<ColorData>();
            List<ColorData> unblockedCards = new List<ColorData>();
            List<ColorData> lockedCards = new List<ColorData>();

            if (CardDatabase.ColorDatabase != null)
            {
                for (int i = 0, count = CardDatabase.ColorDatabase.Count; i < count; ++i)
                {
                    ColorData data = CardDatabase.ColorDatabase[i];

                    // If the card is seasonal and that is not the current season and the player doesn't own it: don't show it.
                    if (data.seasonal != FilterEnum.None && data.seasonal != SeasonalManager.Instance.SeasonEnum && !data.IsCardOwned())
                        continue;

                    if (data.IsCardOwned())
                        ownedCards.Add(data);
                    else if (data.levelUnlock > Account.Instance.PlayerLevel)
                        lockedCards.Add(data);
                    else
                        unblockedCards.Add(data);
                }
            }

            reorderedColorCards.AddRange(ownedCards);
            reorderedColorCards.AddRange(unblockedCards);
            reorderedColorCards.AddRange(lockedCards);

            // SetParent appends each card as the last child of contentList, so the children follow
            // the bucket order.
            for (int i = 0, count = reorderedColorCards.Count; i < count; ++i)
            {
                ColorData data = reorderedColorCards[i];

                var dataButton = Object.Instantiate(buildMenuCardUIPrefab);
                dataButton.isDraggable = true;
                dataButton.Initialize(data);
                dataButton.transform.SetParent(contentList, false);
                dataButton.ClickCallback = SelectColorCard;
                dataButton.GetComponent<LayoutElement>().minWidth = 325f;

                // Only the first card of each color is registered; this map is what
                // SetSelectedCardCheckmark and SetCardsVisibility use.
                if (!colorCards.ContainsKey(data.GetCardColor()))
                {
                    colorCards.Add(data.GetCardColor(), dataButton);
                }
            }
        }

        /// <summary>
        /// Same ordering as the color cards, limited to skins whose rideIdName equals the current
        /// entity's identification name; needs currentParkEntity set.
        /// </summary>
        private void InitializeSkinCards()
        {
            List<SkinData> ownedCards = new List<SkinData>();
            List<SkinData> unblockedCards = new List<SkinData>();
            List<SkinData> lockedCards = new List<SkinData>();

            if (CardDatabase.SkinDatabase != null)
            {
                for (int i = 0, count = CardDatabase.SkinDatabase.Count; i < count; ++i)
                {
                    SkinData data = CardDatabase.SkinDatabase[i];
                    if (data.rideIdName != currentParkEntity.parkEntityData.identificationName)
                        continue;

                    // If the card is seasonal and that is not the current season and the player doesn't own it: don't show it.
                    if (data.seasonal != FilterEnum.None && data.seasonal != SeasonalManager.Instance.SeasonEnum && !data.IsCardOwned())
                        continue;

                    if (data.IsCardOwned())
                        ownedCards.Add(data);
                    else if (data.levelUnlock > Account.Instance.PlayerLevel)
                        lockedCards.Add(data);
                    else
                        unblockedCards.Add(data);
                }
            }

            reorderedSkinCards.AddRange(ownedCards);
            reorderedSkinCards.AddRange(unblockedCards);
            reorderedSkinCards.AddRange(lockedCards);

            for (int i = 0, count = reorderedSkinCards.Count; i < count; ++i)
            {
                SkinData data = reorderedSkinCards[i];

                var dataButton = Object.Instantiate(buildMenuCardUIPrefab);
                dataButton.isDraggable = true;
                dataButton.Initialize(data);
                dataButton.transform.SetParent(contentList, false);
                dataButton.ClickCallback = SelectSkinCard;
                dataButton.GetComponent<LayoutElement>().minWidth = 325f;

                // Keyed by identificationName, the same value SetSelectedCardCheckmark compares
                // with AppliedSkinId.
                if (!skinCards.ContainsKey(data.identificationName))
                {
                    skinCards.Add(data.identificationName, dataButton);
                }
            }
        }

        /// <summary>
        /// Creates the single default card in its own container, first wired to SelectColorCard and
        /// rewired by AssignDefaultCardCallback. Without an entity nothing is created and
        /// defaultDataButton stays null, which several callers check.
        /// </summary>
        private void InitializeDefaultCard()
        {
            if (currentParkEntity != null)
            {
                var dataButton = Object.Instantiate(buildMenuCardUIPrefab);
                dataButton.isDraggable = true;
                dataButton.InitializeDefaultColor(currentParkEntity, currentFilter);
                dataButton.transform.SetParent(defaultContent, false);
                dataButton.ClickCallback = SelectColorCard;
                dataButton.GetComponent<LayoutElement>().minWidth = 325f;
                defaultDataButton = dataButton;
            }
        }

        private void AssignDefaultCardCallback(CustomizationMode mode)
        {
            if (mode == CustomizationMode.Skin)
                defaultDataButton.ClickCallback = SelectSkinCard;
            else
                defaultDataButton.ClickCallback = SelectColorCard;
        }

        /// <summary>
        /// Applies a clicked card to the selected part under the current filter. A non-Color card
        /// resets the part to its default, and a Color card stores its color and id. The Color
        /// objective fires only on a change: custom to default, default to custom, or custom to a
        /// different color. Example: Main is custom red, clicking red again fires nothing, while
        /// clicking blue fires it.
        /// </summary>
        private void SelectColorCard(BaseCardData data)
        {
            if (currentParkEntityComponent != null)
            {
                TutorialView.ColorChanged = true;

                if (data.cardType != CardTypeEnum.Color)
                {
                    if (!currentParkEntityComponent.IsDefaultColor(currentSelectedPart, currentFilter))
                    {
                        EventSystem.Dispatch(ObjectiveEnum.Color, currentParkEntityComponent.ParkEntity.UniqueId.ToString());
                    }

                    currentParkEntityComponent.SetDefaultColor(currentSelectedPart, currentFilter);
                    // A reset clears the custom id with an empty string.
                    currentParkEntityComponent.SetCustomColorId(currentSelectedPart, currentFilter,string.Empty);
                    currentParkEntityComponent.SetIsDefaultColor(currentSelectedPart, currentFilter, true);
                }
                else
                {
                    ColorData colorData = data as ColorData;

                    if (currentParkEntityComponent.IsDefaultColor(currentSelectedPart, currentFilter))
                    {
                        EventSystem.Dispatch(ObjectiveEnum.Color, currentParkEntityComponent.ParkEntity.UniqueId.ToString());
                    }
                    else
                    {
                        var color = currentParkEntityComponent.GetCustomColor(currentSelectedPart, currentFilter);
                        if (color != null && color != colorData.GetCardColor())
                        {
                            EventSystem.Dispatch(ObjectiveEnum.Color, currentParkEntityComponent.ParkEntity.UniqueId.ToString());
                        }
                    }

                    currentParkEntityComponent.SetCustomColor(currentSelectedPart, colorData.GetCardColor(), currentFilter);
                    currentParkEntityComponent.SetCustomColorId(currentSelectedPart, currentFilter, colorData.identificationName);
                    currentParkEntityComponent.SetIsDefaultColor(currentSelectedPart, currentFilter, false);

                    // Only real color picks enable the cancel analytics; hasChangedColor is also
                    // set by resets and triggers the achievement check in TransitionOut.
                    shouldSendEvent = true;
                }

                hasChangedColor = true;
                SetColorFeedback(currentSelectedPart);
            }
        }

        /// <summary>
        /// A non-skin card removes the entity's skin; a skin card applies it by identificationName.
        /// </summary>
        private void SelectSkinCard(BaseCardData data)
        {
            if (currentParkEntity != null)
            {
                if (data.cardType != CardTypeEnum.Skin)
                {
                    currentParkEntity.RemoveSkin();
                }
                else
                {
                    currentParkEntity.ApplySkin(data.identificationName);
                }
            }
        }

        /// <summary>
        /// Updates the swatch on the part button whose array index equals the part's int value,
        /// showing the default or custom color with the matching icon for the current filter.
        /// </summary>
        private void SetColorFeedback(EntityColorParts type)
        {
            if (currentParkEntityComponent != null)
            {
                Color? color;
                Sprite icon;
                if (currentParkEntityComponent.IsDefaultColor(type,currentFilter))
                {
                    color = currentParkEntityComponent.GetDefaultColor(type, currentFilter);
                    icon = defaultFeedbackSprite;
                }
                else
                {
                    color = currentParkEntityComponent.GetCustomColor(type, currentFilter);
                    icon = customFeedbackSprite;
                }

                categoryButtons[(int)type].SetColorFeedback(icon, color);
            }
        }

        /// <summary>
        /// Marks the card matching the part's stored state. In color mode it is the default card or
        /// the card registered for the custom color. In skin mode it is the default card when no
        /// skin id is applied, else that skin's card. Nothing is marked when the color or skin is
        /// not in the maps.
        /// </summary>
        private void SetSelectedCardCheckmark(EntityColorParts type)
        {
            if (currentCustomizationMode == CustomizationMode.Color)
            {
                if (currentParkEntityComponent.IsDefaultColor(type, currentFilter))
                {
                    defaultDataButton.SetGreenCheckmarkVisibility();
                }
                else
                {
                    var color = currentParkEntityComponent.GetCustomColor(type, currentFilter);
                    BuildMenuCardUI card;
                    if (color != null && colorCards.TryGetValue((Color)color, out card))
                    {
                        card.SetGreenCheckmarkVisibility();
                    }
                }
            }
            else
            {
                if(currentParkEntity.AppliedSkinId == null)
                {
                    defaultDataButton.SetGreenCheckmarkVisibility();
                }
                else
                {
                    BuildMenuCardUI card;
                    if (skinCards.TryGetValue(currentParkEntity.AppliedSkinId, out card))
                    {
                        card.SetGreenCheckmarkVisibility();
                    }
                }
            }
        }

        /// <summary>
        /// Acts only on open coasters that have a CoasterBrick and are connected to the entrance;
        /// for anything else it does nothing.
        /// </summary>
        private void PauseCoasterTrain(bool isPaused, bool forceEnableTrain)
        {
            if (currentParkEntity != null)
            {
                CoasterBrick brick = currentParkEntity.construction.GetBrick<CoasterBrick>();
                if (currentParkEntity.IsOpen && currentParkEntity.ConnectedToEntrance && brick != null)
                {
                    brick.SetTrainPaused(isPaused, forceEnableTrain);
                }
            }
        }

        /// <summary>
        /// Stops the highlight animation, hides a RestoBrick's area of influence if there is one,
        /// and enters color variation mode, which TransitionOut exits; it works on
        /// currentParkEntity.
        /// </summary>
        private void HighlightSelectedEntity(ParkEntity entity)
        {
            currentParkEntity.construction.GetBrick<BasicBrick>().StopHighlightAnimation();
            var restoBrick = currentParkEntity.construction.GetBrick<RestoBrick>();
            if (restoBrick != null)
            {
                restoBrick.HideAreaOfInfluence();
            }
            currentParkEntity.StartColorVariationMode();
        }

        /// <summary>
        /// A CoasterBrick marks the entity as a coaster. Open coasters start on Track and closed
        /// ones on Station, the only tab InitCoasterFilters shows when closed. Other entities use
        /// filter None and start in Color mode.
        /// </summary>
        private void ShowColorPartButtons()
        {
            if (currentParkEntity != null)
            {
                isCoaster = currentParkEntity.construction.GetBrick<CoasterBrick>() != null;

                if (isCoaster)
                {
                    if (currentParkEntity.IsOpen)
                        currentFilter = CoasterColorPartFilters.Track;
                    else
                        currentFilter = CoasterColorPartFilters.Station;
                    InitCoasterFilters();
                    SetSelectedFilterUI(currentFilter);
                }
                else
                {
                    currentFilter = CoasterColorPartFilters.None;
                    currentCustomizationMode = CustomizationMode.Color;
                    InitCustomizationFilters();
                    SetSelectedCustomizationFilterUI(currentCustomizationMode);
                }

                Refresh();
            }
        }

        /// <summary>
        /// Tab i is labeled with CoasterColorPartFilters value i. Station is always shown, Track
        /// needs the coaster open, and Train needs it open and connected to the entrance. Example:
        /// an open, unconnected coaster shows Track and Station.
        /// </summary>
        private void InitCoasterFilters()
        {
            for (int i = 0; i < categoryFilters.Length; i++)
            {
                BuildMenuFilter data = categoryFilters[i].buildMenuCategory = new BuildMenuFilter();
                data.filterString = ((CoasterColorPartFilters)i).ToString();
                data.displayName = filtersName[i];

                CoasterColorPartFilters type = (CoasterColorPartFilters)i;

                categoryFilters[i].gameObject.SetActive((currentParkEntity.IsOpen &&
                                                         ((type == CoasterColorPartFilters.Track) ||
                                                          (currentParkEntity.ConnectedToEntrance && type == CoasterColorPartFilters.Train))) ||
                    type == CoasterColorPartFilters.Station);
            }
        }

        /// <summary>
        /// Tab i is labeled with CustomizationMode value i. A tab valued None stays hidden, Color
        /// is always shown, and other modes appear only for flat rides in the main park.
        /// </summary>
        private void InitCustomizationFilters()
        {
            for (int i = 0; i < categoryFilters.Length; i++)
            {
                BuildMenuFilter data = categoryFilters[i].buildMenuCategory = new BuildMenuFilter();
                data.filterString = ((CustomizationMode)i).ToString();
                data.displayName = filtersCustomizationName[i];

                CustomizationMode type = (CustomizationMode)i;

                categoryFilters[i].gameObject.SetActive(type != CustomizationMode.None && (type == CustomizationMode.Color ||
                                                        (SystemManager.IsPlayingMainPark() && currentParkEntity.parkEntityData.cardType == CardTypeEnum.FlatRide)));
            }
        }

        /// <summary>
        /// Selects the tab whose filterString equals the enum's name, so the tabs must have been
        /// labeled by the matching Init method first.
        /// </summary>
        private void SetSelectedFilterUI(CoasterColorPartFilters filter)
        {
            foreach (var item in categoryFilters)
            {
                item.isEmpty = false;
                item.Refresh(item.buildMenuCategory.filterString == filter.ToString());
            }
        }

        private void SetSelectedCustomizationFilterUI(CustomizationMode filter)
        {
            foreach (var item in categoryFilters)
            {
                item.isEmpty = false;
                item.Refresh(item.buildMenuCategory.filterString == filter.ToString());
            }
        }

        private void SetCardsVisibility()
        {
            foreach (KeyValuePair<Color, BuildMenuCardUI> item in colorCards)
            {
                item.Value.gameObject.SetActive(currentCustomizationMode == CustomizationMode.Color);
            }

            foreach (KeyValuePair<string, BuildMenuCardUI> item in skinCards)
            {
                item.Value.gameObject.SetActive(currentCustomizationMode == CustomizationMode.Skin);
            }
        }

        /// <summary>
        /// Starts a new ShowCategory coroutine and keeps its handle in showCategoryCoroutine, which
        /// the coroutine clears when it ends.
        /// </summary>
        private void Refresh()
        {
            showCategoryCoroutine = ShowCategory();
            StartCoroutine(showCategoryCoroutine);
        }

        /// <summary>
        /// Lays out the part buttons bottom-up. On first show they first jump to the hidden
        /// position and their pops replay. Each button from last index to first sits 155 units
        /// above the previous, with 30 extra below and above the selected one, waiting at least
        /// 0.025 s between buttons. Example with three buttons, no side offset, Main selected:
        /// index 2 at y -190, index 1 at -35, index 0 at 150. Skin mode hides them all.
        /// </summary>
        private IEnumerator ShowCategory()
        {
            // The side offset moves buttons right only when the offset side is the left.
            float offsetNotch = isLandscapeLeftSide ? distanceNotchValue : 0;

            Vector3 pos = offsetNotch * Vector3.right - 190 * Vector3.up;

            // The hidden position is the start position moved 15500 units to the right.
            Vector3 posHided = pos + 15500 * Vector3.right;

            if (currentCustomizationMode == CustomizationMode.Color)
            {
                contentSkin.SetActive(false);

                if (!previousSelectedPart.HasValue || previousSelectedPart.Value == EntityColorParts.None)
                {
                    for (int i = 0, count = categoryButtons.Length; i < count; ++i)
                    {
                        PopAnim popAnim = categoryButtons[i].PopAnim;
                        if (popAnim)
                            popAnim.Stop();

                        categoryButtons[i].transform.localPosition = posHided;
                    }
                }

                for (int i = categoryButtons.Length - 1; i >= 0; --i)
                {
                    ColorPartButton categoryButton = categoryButtons[i];

                    // Sprite arrays are indexed by button index and need at least three entries;
                    // with fewer, the button keeps its previous information. Track uses the
                    // coaster-specific part names.
                    switch (currentFilter)
                    {
                        case CoasterColorPartFilters.Track:
                            if (coasterTrackColorSprites != null && coasterTrackColorSprites.Length > 2)
                                categoryButton.SetColorPartInformation(categoryCoasterNames[i], (EntityColorParts)i, coasterTrackColorSprites[i]);
                            break;
                        case CoasterColorPartFilters.Train:
                            if (coasterTrainColorSprites != null && coasterTrainColorSprites.Length > 2)
                                categoryButton.SetColorPartInformation(categoryNames[i], (EntityColorParts)i, coasterTrainColorSprites[i]);
                            break;
                        case CoasterColorPartFilters.Station:
                            if (coasterStationColorSprites != null && coasterStationColorSprites.Length > 2)
                                categoryButton.SetColorPartInformation(categoryNames[i], (EntityColorParts)i, coasterStationColorSprites[i]);
                            break;
                        default:
                            categoryButton.SetColorPartInformation(categoryNames[i], (EntityColorParts)i);
                            break;
                    }

                    // Animate un-folding
                    if (categoryButton.ColorPart == currentSelectedPart)
                        pos += 30 * Vector3.up;

                    categoryButton.transform.localPosition = pos;
                    pos += 155 * Vector3.up;

                    if (categoryButton.ColorPart == currentSelectedPart)
                        pos += 30 * Vector3.up;

                    PopAnim popAnim = categoryButton.PopAnim;
                    if (popAnim)
                    {
                        popAnim.UpdatePosition(true);

                        if (redoAnimation || !previousSelectedPart.HasValue || previousSelectedPart.Value == EntityColorParts.None)
                            popAnim.Replay();
                    }

                    categoryButton.Refresh(categoryButton.ColorPart == currentSelectedPart);

                    // Waiting at least 0.025 seconds of frame time per button staggers their
                    // appearance.
                    float delta = 0f;
                    while (delta < 0.025f)
                    {
                        yield return null;
                        delta += Time.deltaTime;
                    }
                }

                // previousSelectedPart is set only here, so a skin-mode run leaves it unchanged.
                previousSelectedPart = currentSelectedPart;
            }
            else if (currentCustomizationMode == CustomizationMode.Skin)
            {
                contentSkin.SetActive(true);

                for (int i = 0, count = categoryButtons.Length; i < count; ++i)
                {
                    PopAnim popAnim = categoryButtons[i].PopAnim;
                    if (popAnim)
                        popAnim.Stop();

                    categoryButtons[i].transform.localPosition = posHided;
                }
            }

            // The replay request lasts for one layout only.
            redoAnimation = false;

            showCategoryCoroutine = null;
        }

        /// <summary>
        /// Reads the side offset and side. A positive offset shrinks the scroll list by that
        /// offset, and the list moves right by it only when the side is the left. Example: 80 on
        /// the left gives width 1430 and x 357. Buttons are laid out again only once an entity is
        /// set, and a zero offset changes nothing.
        /// </summary>
        private void OnOrientationChange()
        {
            UILayoutUtils.GetSideDistanceValue(out distanceNotchValue, out isLandscapeLeftSide);

            if (distanceNotchValue > 0)
            {
                scrollList.SetWidth(SCROLL_WIDTH - distanceNotchValue);
                Vector2 prevPosition = contentListParent.anchoredPosition;
                prevPosition.x = isLandscapeLeftSide ? LIST_POSITION_X + distanceNotchValue : LIST_POSITION_X;
                contentListParent.anchoredPosition = prevPosition;

                if (currentParkEntity != null)
                    Refresh();
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Reduces the main HUD to its info view and reads the orientation so ShowCategory has
        /// offset values. It creates empty card collections that must exist before InitializeView
        /// fills them. The orientation subscription is undone in TransitionOut.
        /// </summary>
        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuOpen);

            ViewManager.Instance.UpdateView(ViewEnum.MainHUD, MainHUDView.UpdateViewCommand.ChangeToOnlyInfoUIView);
            ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUD).ViewLostFocus();

            OnOrientationChange();

            reorderedColorCards = new List<ColorData>();
            colorCards = new Dictionary<Color, BuildMenuCardUI>();

            reorderedSkinCards = new List<SkinData>();
            skinCards = new Dictionary<string, BuildMenuCardUI>();

            currentSelectedPart = EntityColorParts.Main;

            UILayoutUtils.OnOrientationChange += OnOrientationChange;

            base.TransitionIn(onInComplete);
        }

        /// <summary>
        /// PauseCoasterTrain acts only on entities connected to the entrance, so whenever it acts
        /// here the argument is false and the train resumes. The park is saved on every exit.
        /// </summary>
        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            UILayoutUtils.OnOrientationChange -= OnOrientationChange;

            if (currentParkEntity != null)
            {
                currentParkEntity.ExitColorVariationMode();
                PauseCoasterTrain(!currentParkEntity.ConnectedToEntrance, false);
            }

            if (hasChangedColor)
            {
                Achievements.AchievementManager.Instance.CheckCustomizedBuildings();
            }

            ParkManager.currentPark.SavePark();

            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuClose);

            ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUD).ViewGainedFocus();

            base.TransitionOut(onOutComplete);
        }

        /// <summary>
        /// The back button behaves like the cancel button.
        /// </summary>
        public override void OnBackButtonPressedCallBack()
        {
            base.OnBackButtonPressedCallBack();
            UI_CancelButton();
        }

        public override void UpdateView(object data)
        {
            base.UpdateView(data);

            // Check if we received a data object
            if (!(data is ColorSelectionViewCommandObject))
                return;

            dataObj = (ColorSelectionViewCommandObject)data;
            switch (dataObj.type)
            {
                // Order matters: ShowColorPartButtons sets isCoaster and the filter, the component
                // must be stored before SetColorFeedback can show anything, and the default card
                // must exist before SetSelectedCardCheckmark. Skin cards are built only for
                // main-park flat rides, and the train is paused with forced enabling.
                case ColorSelectionViewCommand.InitializeView:
                    currentParkEntity = dataObj.parkEntity;
                    if (currentParkEntity != null)
                    {
                        ShowColorPartButtons();
                        currentParkEntityComponent = currentParkEntity.ParkEntityComponentInstance;
                        HighlightSelectedEntity(currentParkEntity);
                        InitializeDefaultCard();
                        SetColorFeedback(EntityColorParts.Main);
                        SetColorFeedback(EntityColorParts.Secondary);
                        SetColorFeedback(EntityColorParts.Detail);
                    }
                    InitializeColorCards();
                    if(SystemManager.IsPlayingMainPark() && currentParkEntity.parkEntityData.cardType == CardTypeEnum.FlatRide)
                    {
                        InitializeSkinCards();
                    }

                    SetCardsVisibility();
                    SetSelectedCardCheckmark(currentSelectedPart);
                    PauseCoasterTrain(true, true);
                    break;

                // Applies only to the entity already shown. ShowColorPartButtons resets
                // non-coasters to Color mode, so the default card's callback is reassigned to
                // match; pops replay.
                case ColorSelectionViewCommand.UpdateViewUI:
                    if (currentParkEntity != dataObj.parkEntity)
                        return;
                    redoAnimation = true;
                    ShowColorPartButtons();
                    if (currentParkEntity != null && defaultDataButton != null)
                    {
                        AssignDefaultCardCallback(currentCustomizationMode);
                        defaultDataButton.RefreshDefaultColorIcon(currentParkEntity, currentFilter);
                    }
                    SetColorFeedback(EntityColorParts.Main);
                    SetColorFeedback(EntityColorParts.Secondary);
                    SetColorFeedback(EntityColorParts.Detail);
                    SetCardsVisibility();
                    if (currentParkEntityComponent != null && defaultDataButton != null)
                    {
                        SetSelectedCardCheckmark(currentSelectedPart);
                    }
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Payload for UpdateView: which command to run and for which entity.
        /// </summary>
        public struct ColorSelectionViewCommandObject
        {
            public ColorSelectionViewCommand type;
            public ParkEntity parkEntity;
        }

        #region Ui Fields
        [SerializeField] private GameObject contentSkin;
        [SerializeField] private ColorPartButton[] categoryButtons;
        [SerializeField] private CategoryButton[] categoryFilters;

        [Space]
        [SerializeField] private Sprite[] coasterStationColorSprites;
        [SerializeField] private Sprite[] coasterTrackColorSprites;
        [SerializeField] private Sprite[] coasterTrainColorSprites;

        [Space]
        [SerializeField] private Sprite defaultFeedbackSprite;
        [SerializeField] private Sprite customFeedbackSprite;

        [Space]
        [SerializeField] private RectTransform defaultContent;
        [SerializeField] private RectTransform contentList;

        [SerializeField] private RectTransform scrollList;
        [SerializeField] private RectTransform contentListParent;

        [Space]
        [SerializeField] private BuildMenuCardUI buildMenuCardUIPrefab;

        /// <summary>
        /// Display names for the tabs and part buttons, read by filter or part int value.
        /// </summary>
        private static readonly string[] filtersName = {"enum__card_type__track_modifier", "enum__card_type__train", "enum__card_type__station"};
        private static readonly string[] filtersCustomizationName = { "enum__card_type__color", "enum__card_type__skin", "enum__card_type__skin" };
        private static readonly string[] categoryNames = { "enum__color_part__Main", "enum__color_part__Secondairy", "enum__color_part__Detail" };
        private static readonly string[] categoryCoasterNames = { "enum__color_part__Spine", "enum__color_part__Rails", "enum__color_part__Support" };

        private ColorSelectionViewCommandObject dataObj;
        private ParkEntity currentParkEntity;
        private ParkEntityComponent currentParkEntityComponent;

        private BuildMenuCardUI defaultDataButton;
        private List<ColorData> reorderedColorCards;
        /// <summary>
        /// Cards by color, used to find the card holding a part's custom color.
        /// </summary>
        private Dictionary<Color, BuildMenuCardUI> colorCards;
        private List<SkinData> reorderedSkinCards;
        private Dictionary<string, BuildMenuCardUI> skinCards;

        /// <summary>
        /// Null until the first color-mode layout; null or None makes the next layout start from
        /// the hidden position.
        /// </summary>
        private EntityColorParts? previousSelectedPart;
        private EntityColorParts currentSelectedPart;
        private CoasterColorPartFilters currentFilter;
        private CustomizationMode currentCustomizationMode;

        private bool redoAnimation;
        private bool isCoaster;
        /// <summary>
        /// True once a color card was applied; gates the cancel analytics.
        /// </summary>
        private bool shouldSendEvent;
        /// <summary>
        /// True after any color pick or reset; gates the achievement check on exit.
        /// </summary>
        private bool hasChangedColor;

        /// <summary>
        /// Side offset from UILayoutUtils; 0 leaves the layout unshifted.
        /// </summary>
        private int distanceNotchValue;
        private bool isLandscapeLeftSide = true;

        private IEnumerator showCategoryCoroutine;
        /// <summary>
        /// Base x of the card list and full scroll width, before the side offset is applied.
        /// </summary>
        private const float LIST_POSITION_X = 277f;
        private const float SCROLL_WIDTH = 1510f;
        #endregion
    }
}
