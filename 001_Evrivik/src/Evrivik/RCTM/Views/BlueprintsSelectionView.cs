/*
 * Shows the blueprint cards available for one coaster and lets the player save its track as a
 * custom blueprint, accept a selected blueprint for construction, or cancel. The coaster arrives
 * through UpdateView as a ParkEntity, and Refresh dereferences it, so it must be set before
 * Refresh runs. Refresh lays out the scroll area, the save card and the empty custom slot around
 * any screen-side inset, then restarts the card-building coroutine from
 * ParkEntitySelectionView.ShowCards. Several static fields (scroll position, opened collections,
 * the change flag, the last selected blueprint) are shared across view instances and with other
 * code.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using System;
using System.Collections;
using System.Collections.Generic;
using Copper.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
    public class BlueprintsSelectionView : BaseView
    {
        /// <summary>
        /// Layout values used by Refresh: once a closed custom blueprint exists, the empty slot
        /// hides and the scroll area widens by NO_EMPTY_OFFSET and moves left by it, e.g. width
        /// 1416+315=1731 and x 632-315=317 with no inset.
        /// </summary>
        private const float SCROLL_POSITION_X = 632f;
        private const float SCROLL_WIDTH = 1416f;
        private const float NO_EMPTY_OFFSET = 315f;
        private const float SAVE_CARD_POSITION_X = 187f;
        private const float EMPTY_CARD_POSITION_X = 500f;
        /// <summary>
        /// Substring that marks a blueprint's identificationName as the player's custom slot rather
        /// than a premade design.
        /// </summary>
        private static readonly string CUSTOM = "Custom";
        /// <summary>
        /// Localization keys shown through ShowMessage or, for the invalid coaster case, through
        /// the error popup.
        /// </summary>
        private static readonly string emptyDesignToken = "view__save_blueprint__slot_incite";
        private static readonly string saveConfirmationToken = "view__save_blueprint_popup__saved";
        private static readonly string invalidcoasterToken = "view__save_blueprint_error_popup__message";
        private static readonly string saveErrorValidation = "view__save_blueprint_error_validate_to_save";

        [SerializeField]
        private Button saveButton;

        [SerializeField]
        private Button acceptButton;

        [SerializeField]
        private Button customSlot;

        [SerializeField]
        private Text suggestedActionText;

        [SerializeField]
        private Material desaturatedMat;

        [SerializeField]
        private Image saveBG;

        [SerializeField]
        private Image saveIcon;

        [SerializeField]
        private ScrollRect scrollRect;

        [SerializeField]
        private RectTransform cardListContent;

        [SerializeField]
        private CollectionButton collectionButton;

        [SerializeField]
        private BuildMenuCardUI peDataListElementPrefab;

        /// <summary>
        /// Static, so it survives between openings of this view; handed to ShowCards as the
        /// starting scroll position.
        /// </summary>
        [NonSerialized]
        private static float previousScrollPosition = 0f;
        [NonSerialized]
        private List<BuildMenuCardUI> cardButtons = new List<BuildMenuCardUI>();
        [NonSerialized]
        private List<CollectionButton> coasterCollectionButtons = new List<CollectionButton>();
        /// <summary>
        /// Static per-subcategory flags passed to ShowCards; UI_Accept and UI_Cancel clear it so
        /// the next opening starts with collections reset.
        /// </summary>
        private static Dictionary<SubCategoryEnum, List<bool>> collectionOpened = new Dictionary<SubCategoryEnum, List<bool>>();
        [NonSerialized]
        private CollectionButton currentlyOpenedCoasterCollection = null;

        /// <summary>
        /// Kept so Refresh can stop the running card coroutine before starting a new one.
        /// </summary>
        private IEnumerator ShowCardsCoroutine = null;
        /// <summary>
        /// Cached wait object reused by every HideMessage run.
        /// </summary>
        private WaitForSeconds messageDuration = new WaitForSeconds(3f);

        private ParkEntity coasterEntity = null;

        /// <summary>
        /// While true, saving is refused, the accept button is shown and cancelling resets the
        /// coaster track.
        /// </summary>
        public static bool hasMadeAChange = false;
        /// <summary>
        /// Read by UI_Accept to send analytics and achievement updates for premade blueprints only.
        /// </summary>
        public static BlueprintCoasterData lastSelectedBlueprint = null;

        /// <summary>
        /// Set to true by Refresh once a closed-track custom blueprint is found; nothing in this
        /// class sets it back to false.
        /// </summary>
        private bool hasCustomSaved = false;
        private bool isLandscapeLeftSide = true;
        /// <summary>
        /// Side inset reported by UILayoutUtils; zero means no inset, and Refresh then leaves the
        /// card positions as placed in the prefab.
        /// </summary>
        private int distanceNotchValue = 0;

        /// <summary>
        /// Takes focus from the HUD and removes the editor views while this view is open;
        /// TransitionOut re-adds the same three views.
        /// </summary>
        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHudView).ViewLostFocus();
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen, 1f);

            EventSystem.Dispatch(GameStateEvent.BlueprintSelectionState);

            var viewManager = ViewManager.Instance;
            viewManager.RemoveView(ViewEnum.ParkEntitiesUI, null, false);
            viewManager.RemoveView(ViewEnum.DrawerUIView, null, false);
            viewManager.RemoveView(ViewEnum.CatalogUIView, null, false);

            // Paired with the unsubscribe in TransitionOut so a closed view stops receiving
            // orientation callbacks.
            UILayoutUtils.OnOrientationChange += OnOrientationChange;

            base.TransitionIn(onInComplete);
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            UILayoutUtils.OnOrientationChange -= OnOrientationChange;

            EventSystem.Dispatch(GameStateEvent.QuitBlueprintSelectionState);

            var viewManager = ViewManager.Instance;
            viewManager.AddView(ViewEnum.ParkEntitiesUI, null);
            viewManager.AddView(ViewEnum.DrawerUIView, null);
            viewManager.AddView(ViewEnum.CatalogUIView, null);

            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose, 1f);
            base.TransitionOut(onOutComplete);
        }

        /// <summary>
        /// The hardware back button behaves like the cancel button.
        /// </summary>
        public override void OnBackButtonPressedCallBack()
        {
            base.OnBackButtonPressedCallBack();

            UI_Cancel();
        }

        private void Refresh(bool animate = false)
        {
            // Once a change exists, the save card is greyed out with the desaturated material;
            // this class never puts the original material back.
            if (hasMadeAChange && saveBG.material != null)
            {
                saveBG.material = desaturatedMat;
                saveIcon.material = desaturatedMat;
            }
            acceptButton.gameObject.SetActive(hasMadeAChange);

            // Coaster selection update
            CoasterBrick coasterBrick = coasterEntity.construction.GetBrick<CoasterBrick>();
            CoasterTypeEnum coasterType = coasterBrick.baseCoasterData.coasterType;
            // Maps the coaster type to a filter by name, so each CoasterTypeEnum value needs a
            // FilterEnum member of the same name or Enum.Parse throws ArgumentException.
            FilterEnum filterUsed = (FilterEnum)Enum.Parse(typeof(FilterEnum), coasterType.ToString());

            // Custom slot
            List<BlueprintCoasterData> blueprintCoasterDatas = CardDatabase.BlueprintCoasterDatabase;
            if (blueprintCoasterDatas != null)
            {
                // Every custom entry for this coaster type is visited; if several match, the last
                // one decides the slot's visibility, while hasCustomSaved stays true once any
                // closed one is seen.
                for (int i = 0, l = blueprintCoasterDatas.Count; i < l; i++)
                {
                    BlueprintCoasterData blueprintCoasterData = blueprintCoasterDatas[i];
                    if (blueprintCoasterData != null && blueprintCoasterData.coasterType == coasterType && blueprintCoasterData.identificationName.Contains(CUSTOM))
                    {
                        // A custom entry counts as saved only if its track is closed; an open or
                        // missing save keeps the empty slot visible.
                        if (blueprintCoasterData.CoasterSaveData != null && blueprintCoasterData.CoasterSaveData.closedTrack)
                        {
                            customSlot.gameObject.SetActive(false);
                            hasCustomSaved = true;
                        }
                        else
                        {
                            customSlot.gameObject.SetActive(true);
                        }
                    }
                }
            }

            RectTransform scrollRectTransform = scrollRect.GetComponent<RectTransform>();
            RectTransform saveButtonTransform = saveButton.GetComponent<RectTransform>();
            Vector2 rectTransformPosition;
            // Only applied when the inset is on the left, so it is effectively
            // +distanceNotchValue; e.g. inset 40 on the left without a custom save gives width
            // 1416-40=1376 and x 632+40=672, on the right width 1376 and x 632.
            float horizontalDistanceOffset = isLandscapeLeftSide ? distanceNotchValue : -distanceNotchValue;
            float scrollRectOffset = hasCustomSaved ? NO_EMPTY_OFFSET : 0f;
            scrollRectTransform.SetWidth(SCROLL_WIDTH + scrollRectOffset - distanceNotchValue);
            rectTransformPosition = scrollRectTransform.anchoredPosition;
            rectTransformPosition.x = SCROLL_POSITION_X - scrollRectOffset + (isLandscapeLeftSide ? horizontalDistanceOffset : 0f);
            scrollRectTransform.anchoredPosition = rectTransformPosition;

            //Mobile landscape left/right
            if (distanceNotchValue > 0)
            {
                rectTransformPosition = saveButtonTransform.anchoredPosition;
                if (isLandscapeLeftSide)
                {
                    rectTransformPosition.x = SAVE_CARD_POSITION_X + horizontalDistanceOffset;
                }
                else
                {
                    rectTransformPosition.x = SAVE_CARD_POSITION_X;
                }
                saveButtonTransform.anchoredPosition = rectTransformPosition;

                // The empty custom slot is positioned only while it is visible.
                if (!hasCustomSaved)
                {
                    saveButtonTransform = customSlot.GetComponent<RectTransform>();
                    rectTransformPosition = saveButtonTransform.anchoredPosition;
                    if (isLandscapeLeftSide)
                    {
                        rectTransformPosition.x = EMPTY_CARD_POSITION_X + horizontalDistanceOffset;
                    }
                    else
                    {
                        rectTransformPosition.x = EMPTY_CARD_POSITION_X;
                    }
                    saveButtonTransform.anchoredPosition = rectTransformPosition;
                }
            }

            // Cards
            RectTransform cardsTransform = cardListContent.GetComponent<RectTransform>();
            // Stretches the card content to the scroll area's current width so cards lay out
            // across the resized area.
            cardsTransform.offsetMin = Vector2.zero;
            cardsTransform.offsetMax = Vector2.right * scrollRectTransform.sizeDelta.x;

            // Stopping the previous run keeps two coroutines from filling the same card lists.
            if (ShowCardsCoroutine != null)
                StopCoroutine(ShowCardsCoroutine);
            // The shared lists, static opened-collection flags and OnBlueprintCollectionOpened are
            // passed in so ShowCards can build cards and report which collection opens.
            ShowCardsCoroutine = ParkEntitySelectionView.ShowCards(ShowCardsCoroutine, scrollRect, cardListContent, collectionButton, peDataListElementPrefab, cardButtons, coasterCollectionButtons, CategoryEnum.Attraction, SubCategoryEnum.Blueprint, filterUsed, previousScrollPosition, true, null, null, collectionOpened, false, true, coasterEntity, OnBlueprintCollectionOpened, animate);
            StartCoroutine(ShowCardsCoroutine);
        }

        private void Start()
        {
            // The inset is read before the first Refresh so the initial layout already accounts
            // for it.
            UILayoutUtils.GetSideDistanceValue(out distanceNotchValue, out isLandscapeLeftSide);

            Refresh(false);
        }

        public override void UpdateView(object data)
        {
            // A ParkEntity only stores the coaster without refreshing; a bool true updates level
            // values on existing cards; an object array refreshes with args[1] as the animate
            // flag, which must be a bool or the cast throws; anything else refreshes without
            // animation.
            if (data is ParkEntity)
            {
                coasterEntity = data as ParkEntity;
            }
            else if (data is bool)
            {
                if ((bool)data)
                {
                    for (int i = 0, l = cardButtons.Count; i < l; i++)
                    {
                        cardButtons[i].UpdateLevelRelatedValues(true);
                    }
                }
            }
            else if (data is object[])
            {
                object[] args = data as object[];
                bool animate = (bool)args[1];
                // Update the list of cards
                Refresh(animate);
            }
            else
            {
                Refresh();
            }
        }

        public void UI_SaveBlueprint()
        {
            // Saving is blocked while an unapplied blueprint change is pending, and the player is
            // told to validate first.
            if (hasMadeAChange)
            {
                ShowMessage(saveErrorValidation);
            }
            else if (coasterEntity.IsOpen)
            {
                // With a custom blueprint already stored, saving goes through
                // SaveBlueprintPopupView, which receives this view and the coaster.
                if (hasCustomSaved)
                {
                    SaveBlueprintPopupView.BlueprintSavingInfo savingInfo = new SaveBlueprintPopupView.BlueprintSavingInfo();
                    savingInfo.coasterEntity = coasterEntity;
                    savingInfo.inCoasterEditor = false;
                    savingInfo.blueprintView = this;
                    ViewManager.Instance.AddView(ViewEnum.SaveBlueprintPopupView, savingInfo);
                }
                else
                {
                    // First save writes directly, recomputes the custom recipe for this coaster
                    // type, confirms, and refreshes so the empty slot hides and the list updates.
                    SaveManager.SaveCoasterBlueprint(coasterEntity);
                    BlueprintCoasterData.ComputeCustomRecipe(coasterEntity.parkEntityData.GetCoasterType());
                    ShowMessage(saveConfirmationToken);
                    Refresh();
                }
            }
            else
            {
                // A coaster that is not open cannot be saved, so an error popup is shown instead.
                ViewManager.Instance.AddView(ViewEnum.ErrorPopup, Localization.Instance.GetLocalizedString(invalidcoasterToken));
            }
        }

        /// <summary>
        /// Closes this view and starts construction on the coaster in blueprint-preview mode.
        /// </summary>
        public void UI_Accept()
        {
            ViewManager viewManager = ViewManager.Instance;
            viewManager.RemoveView(ViewEnum.BlueprintsSelectionView, null, false);
            viewManager.AddView(ViewEnum.MainHudView, null);

            var data = new ParkEntityConstructionEventParamter();
            data.parkEntityUnderConstruction = coasterEntity;
            data.isPreviewingCoasterBlueprint = true;

            EventSystem.Dispatch(ParkEditorEvent.BeginConstructionOnParkEntity, data);

            collectionOpened.Clear();

            // Analytics and achievements count only premade blueprints; a custom selection or no
            // selection skips both.
            if (lastSelectedBlueprint != null && !lastSelectedBlueprint.identificationName.Contains(CUSTOM))
            {
                AnalyticsWrapper.SendEvent(AnalyticsConstants.PremadeBlueprintPlacedEventName, new Dictionary<string, object>{
                        {"premadeBlueprintPlacedPlayerLevel",Account.Instance.PlayerLevel},
                    }, false);

                AchievementManager.Instance.UpdateBlueprintAchievementsLists(lastSelectedBlueprint.identificationName, lastSelectedBlueprint.coasterType);
            }
        }

        public void UI_Cancel()
        {
            ViewManager viewManager = ViewManager.Instance;
            viewManager.RemoveView(ViewEnum.BlueprintsSelectionView, null, false);
            viewManager.AddView(ViewEnum.MainHudView, null);

            // The track is reset only if a blueprint change was applied; the game returns to the
            // normal state in both cases.
            if (hasMadeAChange)
            {
                EventSystem.Dispatch(GameStateEvent.ResetCoasterTrack);
            }
            EventSystem.Dispatch(GameStateEvent.NormalGameState);

            collectionOpened.Clear();
        }

        public void UI_ShowEmptySlotMessage()
        {
            ShowMessage(emptyDesignToken);
        }

        /// <summary>
        /// Shows the localized text and starts a three-second hide on CoroutineRunner rather than
        /// on this view.
        /// </summary>
        private void ShowMessage(string token)
        {
            suggestedActionText.text = Localization.Instance.GetLocalizedString(token);
            suggestedActionText.enabled = true;

            CoroutineRunner.RunCoroutine(HideMessage());
        }

        IEnumerator HideMessage()
        {
            yield return messageDuration;
            suggestedActionText.text = string.Empty;
            suggestedActionText.enabled = false;
        }

        private void OnBlueprintCollectionOpened(CollectionButton collectionOpened)
        {
            // Keeps at most one coaster collection open: the previous one closes unless it is the
            // one being opened again.
            if (currentlyOpenedCoasterCollection != collectionOpened && currentlyOpenedCoasterCollection != null)
            {
                currentlyOpenedCoasterCollection.Ui_Close();
            }

            currentlyOpenedCoasterCollection = collectionOpened;
        }

        private void OnOrientationChange()
        {
            UILayoutUtils.GetSideDistanceValue(out distanceNotchValue, out isLandscapeLeftSide);

            // Layout is recomputed only when an inset exists; without one, an orientation change
            // leaves the current layout as it is.
            if (distanceNotchValue > 0)
            {
                Refresh(false);
            }
        }
    }
}
