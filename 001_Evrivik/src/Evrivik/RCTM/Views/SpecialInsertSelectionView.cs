/*
 * Shows a horizontally scrolling row of draggable build cards for one coaster, taken from the
 * special insert, train modifier or station modifier database depending on the requested card
 * type. The static OpenView, RefreshView and CloseView helpers pass a command struct through the
 * view manager into UpdateView. INITIALIZE stores the coaster and card type and builds the cards,
 * while REFRESH_VIEW re-initializes the cards already in the list. Each builder counts the cards
 * that pass its filters, sizes the content by hand from that count, then creates and places the
 * cards left to right, allowing for the notch distance the orientation handler stores.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Sound;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
    public class SpecialInsertSelectionView : BaseView
    {
        /// <summary>
        /// Payload carried by the view manager into UpdateView; coasterBrick and viewCardType are
        /// read only for INITIALIZE, so REFRESH_VIEW can leave them at their defaults.
        /// </summary>
        public struct CoasterCardSelectionViewCommandStruct
        {
            public CoasterBrick coasterBrick;
            public ViewCommand viewCommand;
            public ViewCardType viewCardType;
        }

        public enum ViewCommand
        {
            INITIALIZE
            , REFRESH_VIEW
        }

        public enum ViewCardType
        {
            SPECIAL_INSERTS
            , TRAIN_MODIFIERS
            , STATION_MODIFIERS
        }

        /// <summary>
        /// Full width of the scroll area before any notch is subtracted; OnOrientationChange sets
        /// the parent width to this minus the notch distance.
        /// </summary>
        private const float SCROLL_WIDTH = 2048;
        /// <summary>
        /// A normalized horizontal scroll of 0 returns the list to its left end each time cards are
        /// built.
        /// </summary>
        private const float SCROLL_POSITION_X = 0f;

        [SerializeField]
        private RectTransform listContentParent = null;

        [SerializeField]
        private Transform listContent = null;
        [SerializeField]
        private BuildMenuCardUI buildMenuCardUIPrefab = null;

        private CoasterBrick coasterBrick = null;
        private ViewCardType currentViewCardType = ViewCardType.SPECIAL_INSERTS;

        /// <summary>
        /// Both are filled in by OnOrientationChange from UILayoutUtils; distanceNotchValue stays 0
        /// until that handler runs, and the card builders add it to the content width.
        /// </summary>
        private bool isLandscapeLeftSide = true;
        private int distanceNotchValue = 0;

        #region View Updates/AddingRemoving
        /// <summary>
        /// Anything that is not a CoasterCardSelectionViewCommandStruct, including null, is ignored
        /// without error.
        /// </summary>
        public override void UpdateView(object data)
        {
            if (data != null && data is CoasterCardSelectionViewCommandStruct)
            {
                CoasterCardSelectionViewCommandStruct commandStruct = (CoasterCardSelectionViewCommandStruct)data;

                switch (commandStruct.viewCommand)
                {
                    case ViewCommand.INITIALIZE:
                        InitializeView(commandStruct);
                        break;

                    case ViewCommand.REFRESH_VIEW:
                        RefreshCards();
                        break;

                    default:
                        break;
                }
            }
        }

        private void InitializeView(CoasterCardSelectionViewCommandStruct commandStruct)
        {
            // Without a coaster there is nothing to filter cards by, so the view closes itself
            // instead of building an empty list.
            if (commandStruct.coasterBrick == null)
            {
                CloseView();
                return;
            }

            coasterBrick = commandStruct.coasterBrick;
            currentViewCardType = commandStruct.viewCardType;

            InitializeCards();
        }

        private void InitializeCards()
        {
            switch (currentViewCardType)
            {
                case ViewCardType.SPECIAL_INSERTS:
                    InitializeSpecialInsertsCards();
                    break;

                case ViewCardType.TRAIN_MODIFIERS:
                    InitializeTrainModifierCards();
                    break;

                case ViewCardType.STATION_MODIFIERS:
                    InitializeStationModifierCards();
                    break;
            }
        }

        /// <summary>
        /// A card is shown only when its coasterType matches the coaster's base type. A seasonal
        /// card is also skipped when its season is not the current one and the player does not own
        /// it, so owned seasonal cards always appear.
        /// </summary>
        private void InitializeSpecialInsertsCards()
        {
            if (coasterBrick == null)
            {
                return;
            }

            if (CardDatabase.CoasterSpecialInsertDatabase != null)
            {
                int specialInsertCount = CardDatabase.CoasterSpecialInsertDatabase.Count;

                bool useCardSpacing = false;
                Vector3 cardPosition = new Vector3(-120, -195, 0);

                // Manual sizing applies only when the list sits under a ScrollRect and has a
                // GridLayoutGroup, ContentSizeFitter and RectTransform. If any of these is
                // missing, the cards are still created but are placed by the layout rather than by
                // hand.
                ScrollRect scroller = listContent.GetComponentInParent<ScrollRect>();
                if (scroller)
                {
                    GridLayoutGroup gridLayout = listContent.GetComponent<GridLayoutGroup>();
                    if (gridLayout)
                    {
                        ContentSizeFitter listContentSizeFitter = listContent.GetComponent<ContentSizeFitter>();
                        if (listContentSizeFitter)
                        {
                            RectTransform listContentRect = listContent.GetComponent<RectTransform>();
                            if (listContentRect)
                            {
                                scroller.horizontalNormalizedPosition = SCROLL_POSITION_X;

                                // This first pass only counts the cards that the creation loop
                                // below will accept, using the same filters, so the content width
                                // can be set before any card exists.
                                int cardCount = 0;
                                if (CardDatabase.CoasterSpecialInsertDatabase != null)
                                {
                                    for (int i = 0; i < specialInsertCount; i++)
                                    {
                                        CoasterSpecialInsertData card = CardDatabase.CoasterSpecialInsertDatabase[i];
                                        if (card.coasterType == coasterBrick.baseCoasterData.coasterType)
                                        {
                                            if (card.seasonal != GeneratedEnums.FilterEnum.None && card.seasonal != SeasonalManager.Instance.SeasonEnum && !card.IsCardOwned())
                                            {
                                                continue;
                                            }
                                            cardCount++;
                                        }
                                    }
                                }

                                // The grid and the size fitter are switched off so they cannot
                                // override the width and card positions set by hand here.
                                gridLayout.enabled = false;
                                listContentSizeFitter.enabled = false;
                                // The content's right edge is set to -1970 plus the notch
                                // distance, then widened by 310 per card; for example, 5 cards
                                // with no notch give offsetMax.x = -1970 + 1550 = -420.
                                listContentRect.offsetMax = (-1970f + distanceNotchValue) * Vector2.right;
                                listContentRect.offsetMax += cardCount * 310 * Vector2.right;

                                useCardSpacing = true;
                            }
                        }
                    }
                }

                if (CardDatabase.CoasterSpecialInsertDatabase != null)
                {
                    for (int i = 0; i < specialInsertCount; i++)
                    {
                        CoasterSpecialInsertData card = CardDatabase.CoasterSpecialInsertDatabase[i];
                        if (card.coasterType == coasterBrick.baseCoasterData.coasterType)
                        {
                            if (card.seasonal != GeneratedEnums.FilterEnum.None && card.seasonal != SeasonalManager.Instance.SeasonEnum && !card.IsCardOwned())
                            {
                                continue;
                            }

                            BuildMenuCardUI cardUI = Instantiate(buildMenuCardUIPrefab);
                            cardUI.isDraggable = true;

                            cardUI.allowBuildCoasterPart = true;
                            cardUI.Initialize(card);
                            // With worldPositionStays false, the card keeps its local values
                            // relative to listContent instead of keeping its prefab world
                            // position.
                            cardUI.transform.SetParent(listContent, worldPositionStays: false);

                            if(useCardSpacing)
                            {
                                // The position moves 310 to the right before each card is placed.
                                // Starting from x = -120, the first card lands at 190, the second
                                // at 500 and the third at 810, which matches the 310 per card
                                // added to the width.
                                cardPosition += 310 * Vector3.right;
                                cardUI.transform.localPosition = cardPosition;
                            }

                            // While a tutorial step is active, the loop stops after the first card
                            // that passes the filters, so only that one card is created.
                            if(TutorialManager.Instance.IsInStep)
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the coaster's base train card first, then one card for each matching train
        /// modifier, using the same coaster-type and seasonal filters as the special insert list.
        /// </summary>
        private void InitializeTrainModifierCards()
        {
            if (coasterBrick == null)
            {
                return;
            }

            bool useCardSpacing = false;
            Vector3 cardPosition = new Vector3(-120, -195, 0);

            ScrollRect scroller = listContent.GetComponentInParent<ScrollRect>();
            if (scroller)
            {
                GridLayoutGroup gridLayout = listContent.GetComponent<GridLayoutGroup>();
                if (gridLayout)
                {
                    ContentSizeFitter listContentSizeFitter = listContent.GetComponent<ContentSizeFitter>();
                    if (listContentSizeFitter)
                    {
                        RectTransform listContentRect = listContent.GetComponent<RectTransform>();
                        if (listContentRect)
                        {
                            scroller.horizontalNormalizedPosition = SCROLL_POSITION_X;

                            // The count starts at 1 to leave room for the base train card created
                            // ahead of the modifiers; three matching modifiers give 4 cards and
                            // offsetMax.x = -1970 + 1240 = -730 with no notch.
                            int cardCount = 1;
                            if (CardDatabase.CoasterTrainModifierDatabase != null)
                            {
                                int trainModifierCount = CardDatabase.CoasterTrainModifierDatabase.Count;
                                for (int i = 0; i < trainModifierCount; i++)
                                {
                                    CoasterTrainModifierData card = CardDatabase.CoasterTrainModifierDatabase[i];
                                    if (card.coasterType == coasterBrick.baseCoasterData.coasterType)
                                    {
                                        if (card.seasonal != GeneratedEnums.FilterEnum.None && card.seasonal != SeasonalManager.Instance.SeasonEnum && !card.IsCardOwned())
                                        {
                                            continue;
                                        }
                                        cardCount++;
                                    }
                                }
                            }

                            gridLayout.enabled = false;
                            listContentSizeFitter.enabled = false;
                            listContentRect.offsetMax = (-1970f + distanceNotchValue) * Vector2.right;
                            listContentRect.offsetMax += cardCount * 310 * Vector2.right;

                            useCardSpacing = true;
                        }
                    }
                }
            }

            // The base card is created before the modifier loop, so it takes the first slot (x =
            // 190 when spacing is used) and the modifiers follow it.
            CoasterTrainData initialCoasterTrainData = coasterBrick.baseCoasterData.Train;
            BuildMenuCardUI initialTrainCardUi = Instantiate(buildMenuCardUIPrefab);
            initialTrainCardUi.isDraggable = true;
            initialTrainCardUi.allowBuildCoasterPart = true;
            initialTrainCardUi.Initialize(initialCoasterTrainData);
            initialTrainCardUi.transform.SetParent(listContent, worldPositionStays: false);

            if (useCardSpacing)
            {
                cardPosition += 310 * Vector3.right;
                initialTrainCardUi.transform.localPosition = cardPosition;
            }

            CoasterTrainModifierData currentCoasterModifierData = coasterBrick.GetCoasterTrainModifierData();

            // With no modifier attached, the base train card gets the checkmark. Otherwise each
            // modifier card whose identificationName equals the attached modifier's is checked, so
            // the checkmark marks what the coaster currently uses.
            bool noCurrentCoasterAttachedTrainModifier = (currentCoasterModifierData == null);
            if (noCurrentCoasterAttachedTrainModifier)
            {
                initialTrainCardUi.EnableGreenCheckmark();
            }

            if (CardDatabase.CoasterTrainModifierDatabase != null)
            {
                int trainModifierCount = CardDatabase.CoasterTrainModifierDatabase.Count;
                for (int i = 0; i < trainModifierCount; i++)
                {
                    CoasterTrainModifierData card = CardDatabase.CoasterTrainModifierDatabase[i];
                    if (card.coasterType == coasterBrick.baseCoasterData.coasterType)
                    {
                        if (card.seasonal != GeneratedEnums.FilterEnum.None && card.seasonal != SeasonalManager.Instance.SeasonEnum && !card.IsCardOwned())
                        {
                            continue;
                        }

                        BuildMenuCardUI cardUI = Instantiate(buildMenuCardUIPrefab);
                        cardUI.isDraggable = true;

                        cardUI.allowBuildCoasterPart = true;
                        cardUI.Initialize(card);
                        cardUI.transform.SetParent(listContent, worldPositionStays: false);

                        if (useCardSpacing)
                        {
                            cardPosition += 310 * Vector3.right;
                            cardUI.transform.localPosition = cardPosition;
                        }

                        if (!noCurrentCoasterAttachedTrainModifier)
                        {
                            if (card.identificationName == currentCoasterModifierData.identificationName)
                            {
                                cardUI.EnableGreenCheckmark();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same sizing, ordering and checkmark rules as the train modifier list, with the
        /// coaster's base station card in front and the station modifier database after it.
        /// </summary>
        private void InitializeStationModifierCards()
        {
            if (coasterBrick == null)
            {
                return;
            }

            bool useCardSpacing = false;
            Vector3 cardPosition = new Vector3(-120, -195, 0);

            ScrollRect scroller = listContent.GetComponentInParent<ScrollRect>();
            if (scroller)
            {
                GridLayoutGroup gridLayout = listContent.GetComponent<GridLayoutGroup>();
                if (gridLayout)
                {
                    ContentSizeFitter listContentSizeFitter = listContent.GetComponent<ContentSizeFitter>();
                    if (listContentSizeFitter)
                    {
                        RectTransform listContentRect = listContent.GetComponent<RectTransform>();
                        if (listContentRect)
                        {
                            scroller.horizontalNormalizedPosition = SCROLL_POSITION_X;

                            int cardCount = 1;
                            if (CardDatabase.CoasterStationModifierDatabase != null)
                            {
                                int stationModifierCount = CardDatabase.CoasterStationModifierDatabase.Count;
                                for (int i = 0; i < stationModifierCount; i++)
                                {
                                    CoasterStationModifierData card = CardDatabase.CoasterStationModifierDatabase[i];
                                    if (card.coasterType == coasterBrick.baseCoasterData.coasterType)
                                    {
                                        if (card.seasonal != GeneratedEnums.FilterEnum.None && card.seasonal != SeasonalManager.Instance.SeasonEnum && !card.IsCardOwned())
                                        {
                                            continue;
                                        }
                                        cardCount++;
                                    }
                                }
                            }

                            gridLayout.enabled = false;
                            listContentSizeFitter.enabled = false;
                            listContentRect.offsetMax = (-1970f + distanceNotchValue) * Vector2.right;
                            listContentRect.offsetMax += cardCount * 310 * Vector2.right;

                            useCardSpacing = true;
                        }
                    }
                }
            }

            CoasterStationData initialCoasterStationData = coasterBrick.baseCoasterData.Station;
            BuildMenuCardUI initialTrainCardUi = Instantiate(buildMenuCardUIPrefab);
            initialTrainCardUi.isDraggable = true;
            initialTrainCardUi.allowBuildCoasterPart = true;
            initialTrainCardUi.Initialize(initialCoasterStationData);
            initialTrainCardUi.transform.SetParent(listContent, worldPositionStays: false);

            if (useCardSpacing)
            {
                cardPosition += 310 * Vector3.right;
                initialTrainCardUi.transform.localPosition = cardPosition;
            }

            CoasterStationModifierData currentCoasterModifierData = coasterBrick.GetCoasterStationModifierData();

            bool noCurrentCoasterAttachedStationModifier = (currentCoasterModifierData == null);
            if (noCurrentCoasterAttachedStationModifier)
            {
                initialTrainCardUi.EnableGreenCheckmark();
            }

            if (CardDatabase.CoasterStationModifierDatabase != null)
            {
                int stationModifierCount = CardDatabase.CoasterStationModifierDatabase.Count;
                for (int i = 0; i < stationModifierCount; i++)
                {
                    CoasterStationModifierData card = CardDatabase.CoasterStationModifierDatabase[i];
                    if (card.coasterType == coasterBrick.baseCoasterData.coasterType)
                    {
                        if (card.seasonal != GeneratedEnums.FilterEnum.None && card.seasonal != SeasonalManager.Instance.SeasonEnum && !card.IsCardOwned())
                        {
                            continue;
                        }

                        BuildMenuCardUI cardUI = Instantiate(buildMenuCardUIPrefab);
                        cardUI.isDraggable = true;

                        cardUI.allowBuildCoasterPart = true;
                        cardUI.Initialize(card);
                        cardUI.transform.SetParent(listContent, worldPositionStays: false);

                        if (useCardSpacing)
                        {
                            cardPosition += 310 * Vector3.right;
                            cardUI.transform.localPosition = cardPosition;
                        }

                        if (!noCurrentCoasterAttachedStationModifier)
                        {
                            if (card.identificationName == currentCoasterModifierData.identificationName)
                            {
                                cardUI.EnableGreenCheckmark();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs Initialize again on every child with the entity it already holds, which updates the
        /// cards in place without creating or destroying any; every child of listContent must carry
        /// a BuildMenuCardUI.
        /// </summary>
        private void RefreshCards()
        {
            if (listContent.childCount > 0)
            {
                int cardCount = listContent.childCount;
                for (int i = 0; i < cardCount; i++)
                {
                    BuildMenuCardUI cardUi = listContent.GetChild(i).GetComponent<BuildMenuCardUI>();
                    cardUi.Initialize(cardUi.entity);
                }
            }
        }


        public void UI_CloseView()
        {
            CloseView();
        }

        /// <summary>
        /// Opens the view through the view manager with an INITIALIZE command, which reaches
        /// UpdateView and builds the cards for the given coaster and card type.
        /// </summary>
        public static void OpenView(CoasterBrick coasterBrick, ViewCardType viewCardType)
        {
            CoasterCardSelectionViewCommandStruct commandStruct = new CoasterCardSelectionViewCommandStruct();
            commandStruct.viewCommand = ViewCommand.INITIALIZE;
            commandStruct.viewCardType = viewCardType;
            commandStruct.coasterBrick = coasterBrick;

            ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.SpecialInsertSelectionView, commandStruct);
        }

        /// <summary>
        /// Sends REFRESH_VIEW only while this view is active, so a call made while the view is
        /// closed does nothing.
        /// </summary>
        public static void RefreshView()
        {
            if (ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.SpecialInsertSelectionView))
            {
                CoasterCardSelectionViewCommandStruct commandStruct = new CoasterCardSelectionViewCommandStruct();
                commandStruct.viewCommand = ViewCommand.REFRESH_VIEW;

                ViewManager.Instance.UpdateView(Evrivik.RCTM.GeneratedEnums.ViewEnum.SpecialInsertSelectionView, commandStruct);
            }
        }

        /// <summary>
        /// Static so that InitializeView, UI_CloseView and outside callers all share one close
        /// path, which also restores the building UI underneath.
        /// </summary>
        public static void CloseView()
        {
            ViewManager.Instance.RemoveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.SpecialInsertSelectionView);

            // Since there are multiple secondary views opened up to view cards, we need to reopen menu actions
            CoasterBuildingView.OpenButtonsPanel();
            CoasterBuildingView.OpenSuggestedActionText();
            // Also reopens the node widgets in the scene...
            CoasterNodeEditorView.TurnOnNodeWidgets();
        }

        /// <summary>
        /// The orientation handler runs once here to apply the current notch, then stays subscribed
        /// until TransitionOut removes it, so it does not keep firing for a view that has been
        /// taken away.
        /// </summary>
        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);

            OnOrientationChange();
            UILayoutUtils.OnOrientationChange += OnOrientationChange;
            base.TransitionIn(onInComplete);
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            UILayoutUtils.OnOrientationChange -= OnOrientationChange;
            MemoryCleaner.CleanMemory();
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose);
            base.TransitionOut(onOutComplete);
        }

        /// <summary>
        /// Base back-button handling runs first, then the view closes through the same path as its
        /// close button.
        /// </summary>
        public override void OnBackButtonPressedCallBack()
        {
            base.OnBackButtonPressedCallBack();

            UI_CloseView();
        }
        #endregion

        /// <summary>
        /// Only a positive notch changes the layout. The parent width becomes 2048 minus the notch,
        /// and its x becomes 0 when isLandscapeLeftSide is true and minus the notch otherwise; for
        /// example, a notch of 90 with isLandscapeLeftSide false gives width 1958 and x = -90. A
        /// zero notch leaves the earlier width and position as they were.
        /// </summary>
        private void OnOrientationChange()
        {
            UILayoutUtils.GetSideDistanceValue(out distanceNotchValue, out isLandscapeLeftSide);
            if (distanceNotchValue > 0)
            {
                listContentParent.SetWidth(SCROLL_WIDTH - distanceNotchValue);
                Vector2 newAnchoredP = listContentParent.anchoredPosition;
                newAnchoredP.x = 0 - (isLandscapeLeftSide ? 0 : distanceNotchValue);
                listContentParent.anchoredPosition = newAnchoredP;
            }
        }
    }
}
