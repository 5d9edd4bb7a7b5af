/*
 * Shows the enlarged info card for one park entity and decides which footer actions are visible
 * and enabled: build, add, box, upgrade, trade, heliport, mall purchase or blueprint. UpdateView
 * receives a ParkEntityDataInitializeInfo. It closes whichever list view opened the card,
 * remembering it in a reopen flag, copies the request's flags into fields, and calls Initialize or
 * InitializeCoasterBlueprintBigCard. Both initializers push those flags into bigCard before
 * filling the labels. Button handlers act through bigCard, the wallet and the landmark managers,
 * then call Initialize again to refresh in place. UI_CloseButtonClick uses the reopen flags to
 * restore the view that launched the card, and a successful upgrade schedules a coroutine that
 * reopens the card once ceremonies and popups settle.
 */
using System;
using UnityEngine;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.GameSystem;
using UnityEngine.UI;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Utils;
using System.Collections;
using System.Collections.Generic;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Database;
using Copper.Utils;

/// <summary>
/// Everything shown depends on the flag fields below, so set them first, normally through
/// UpdateView. Initialize copies them into bigCard before initializing it and reads them again
/// while choosing the footer.
/// </summary>
public class ParkEntityInfoView : BaseView {

    [SerializeField]
    private BigCardUI bigCard;
    [SerializeField]
    private BigCardStatsUI bigCardStatsUI;
    [SerializeField]
    private Text addLabel;
    [SerializeField]
    private Text buildLabel;
    [SerializeField]
    private Text cost;
    [SerializeField]
    private Image costIcon;
    [SerializeField]
    private Text maxCountLabel;

    /// <summary>
    /// topBackBig takes one of the five sprites below according to card rarity. The Other sprite
    /// covers every rarity without its own case and is always paired with the blue header font.
    /// </summary>
    [SerializeField]
    private Image topBackBig;
    [SerializeField]
    private Sprite topBackCommonBig;
    [SerializeField]
    private Sprite topBackRareBig;
    [SerializeField]
    private Sprite topBackEpicBig;
    [SerializeField]
    private Sprite topBackLegendaryBig;
    [SerializeField]
    private Sprite topBackOtherBig;
    [SerializeField]
    private GameObject headerBig;

    [SerializeField]
    private Text rarityLabel;
    [SerializeField]
    private Text rarityText;

    [SerializeField]
    private Text cardTypeLabel;
    [SerializeField]
    private Text cardTypeText;

    [SerializeField]
    private Text description;
    [SerializeField]
    private GameObject infoButton;
    [SerializeField]
    private Image infoImage;
    [SerializeField]
    private Image statsImage;

    [SerializeField]
    private GameObject upgradeGroup;
    [SerializeField]
    private Text upgradeCost;
    [SerializeField]
    private Text maxLevel;
    [SerializeField]
    private Image upgradeCostIcon;
    [SerializeField]
    private Button upgradeButton;

    [SerializeField]
    private Text xpAdd;
    [SerializeField]
    private Image xpAddIcon;
    [SerializeField]
    private Image xpAddBack;

    [SerializeField]
    private Button buildButton;
    [SerializeField]
    private GameObject blueprintButtonParent;
    [SerializeField]
    private GameObject buildButtonParent;
    [SerializeField]
    private GameObject boxButtonParent;
    [SerializeField]
    private Text boxLabel;
    [SerializeField]
    private GameObject stats;

    /// <summary>
    /// Build and upgrade buttons switch between these sprites, and buttonDisabledSprite serves as
    /// the greyed look for both.
    /// </summary>
    [SerializeField]
    private Sprite UpgradeSprite;
    [SerializeField]
    private Sprite buildButtonSprite;
    [SerializeField]
    private Sprite buttonDisabledSprite;
    [SerializeField]
    private GameObject footerBlueprintText;
    [SerializeField]
    private GameObject footerButtonsArea;

    [SerializeField]
    private GameObject magnifyingGlass;

    #region Heliport
    /// <summary>
    /// Filled only by InitializeHeliportBigCard and shown only in heliport landmark mode.
    /// </summary>
    [Space]
    [SerializeField]
    private GameObject heliportContentParent;
    [SerializeField]
    private Image heliportButtonImage;
    [SerializeField]
    private Image heliportHeartImage;
    [SerializeField]
    private Text heliportCostText;
    [SerializeField]
    private Text heliportDetailText;
    #endregion

    #region Mall
    /// <summary>
    /// Driven by RefreshMallPurchase and the weekend timer, and only used while the card was opened
    /// from the mall.
    /// </summary>
    [Space]
    [SerializeField]
    private GameObject mallPurchaseButtonParent;
    [SerializeField]
    private Button mallPurchaseCardButton;
    [SerializeField]
    private Text mallPurchaseCosts;
    [SerializeField]
    private GameObject mallPurchaseCostIconHearts;
    [SerializeField]
    private GameObject mallPurchaseCostIconCoins;
    [SerializeField]
    private GameObject mallPurchaseCostIconTickets;
    [SerializeField]
    private GameObject mallPurchaseCostGroup;
    [SerializeField]
    private GameObject mallPurchaseWeekendParent;
    [SerializeField]
    private Text mallPurchaseWeekendTimer;
    [SerializeField]
    private GameObject mallPurchaseWeekendYellowLayer;
    [SerializeField]
    private GameObject mallPurchaseWeekendEffectLayer;
    [SerializeField]
    private Sprite enabledButton;
    [SerializeField]
    private Sprite disabledButton;
    #endregion Mall

    #region Trade
    [SerializeField]
    private GameObject tradeButtonParent;
    #endregion Trade

    #region Orientation
    /// <summary>
    /// Spacers that pad the side of the screen holding a notch; OnOrientationChange toggles them.
    /// </summary>
    [Space]
    [SerializeField]
    private GameObject notchOnLeftSpace;
    [SerializeField]
    private GameObject notchOnRightSpace;
    #endregion Orientation

    /// <summary>
    /// Tint applied to every Image and Text under a build or upgrade button to mark it unavailable;
    /// white undoes it.
    /// </summary>
    private readonly Color lightGray = new Color(0.7f, 0.7f, 0.7f, 1f);
    /// <summary>
    /// Header text colour used without outline for rarities that have no dedicated header sprite
    /// and for blueprint coaster cards.
    /// </summary>
    private readonly Color blueFontColor = new Color(0.02f, 0.36f, 0.45f, 1f);
    /// <summary>
    /// Assigned to the heliport button and heart icon when the player cannot pay the heart cost.
    /// </summary>
    [SerializeField]
    private Material desaturateMaterial;

    /// <summary>
    /// Localization key shown as the build cost for zero-cost placements that are still buildable.
    /// </summary>
    private static readonly string generic_free = "generic_free";

    /// <summary>
    /// Localization keys for build-limit and build-error texts. The limit keys go into
    /// maxCountLabel; the collection-incomplete and card-locked keys become the message of the
    /// build button's ShowTextOnButtonClick.
    /// </summary>
    private static readonly string PARK_ENTITY_NEEDS_UPGRADE_MESSAGE_ID = "view__park_entity_selection__build_button__need_upgrade";
    private static readonly string PARK_ENTITY_ERROR_PLACING_MAX_LEVEL_MESSAGE_ID = "card__build__error__card_placing_limitation_one";
    private static readonly string PARK_ENTITY_COASTER_MAX_LEVEL_MESSAGE_ID = "card__build__error__card_placing_limitation_coaster";
    private static readonly string PARK_ENTITY_LIMIT_REACHED_MESSAGE_ID = "view__park_entity_selection__build_button__max_count";
    private static readonly string PARK_ENTITY_BOOST_UPGRADE_MESSAGE_ID = "view__park_entity_selection__build_button__boost_upgrade";
    private static readonly string PARK_ENTITY_ERROR_COLLECTION_INCOMPLETE = "card__build__error__coaster_collection_not_complete";
    private static readonly string PARK_ERROR_LEVEL_TOO_LOW = "card__build__error__card_locked";
    private static readonly string card__build__error__not_enough_money = "card__build__error__not_enough_money";
    private static readonly string card__build__error__not_enough_fame = "card__build__error__not_enough_fame";

    /// <summary>
    /// Composite format for the box count: "x" followed by the number left-aligned in a field two
    /// characters wide, so 3 becomes "x3 " and 12 becomes "x12".
    /// </summary>
    private static readonly string x_0_2 = "x{0,-2}";
    /// <summary>
    /// Custom numeric format with positive, negative and zero sections, so an XP gain of 5 shows
    /// "+5", -3 shows "-3" and 0 shows "0".
    /// </summary>
    private static readonly string plus_minus_zero_format = "+#;-#;0";
    private static readonly string ParkEntityPhotoBoothBigCard = "view__photo_booth__big_card";
    private static readonly string card__max_level = "card__max_level";
    /// <summary>
    /// Dictionary keys for the card level-up analytics event sent in UpgradeCardCeremonyFinish.
    /// </summary>
    private static readonly string cardLevelUpId = "cardLevelUpId";
    private static readonly string cardLevelUpCardLevel = "cardLevelUpCardLevel";
    private static readonly string remainingAmount = "remainingAmount";
    private static readonly string cardLevelUpParkContext = "cardLevelUpParkContext";
    private static readonly string cardLevelUpCurrencyType = "cardLevelUpCurrencyType";
    /// <summary>
    /// Timer templates for the mall weekend deal; each is formatted with the remaining time as its
    /// single argument.
    /// </summary>
    private static readonly string view__mall_landmark__weekend_ends_in__message = "view__mall_landmark__week-end_ends_in__message";
    private static readonly string view__mall_landmark__weekend_starts_in__message = "view__mall_landmark__week-end_starts_in__message";
    /// <summary>
    /// Heliport detail templates, chosen by whether more than one item is fetched; each is
    /// formatted with the amount and the formatted fetch time.
    /// </summary>
    private static readonly string view__helicopter_landmark__fetch__bigcard_info_multiple = "view__helicopter_landmark__fetch__bigcard_info_multiple";
    private static readonly string view__helicopter_landmark__fetch__bigcard_info_single = "view__helicopter_landmark__fetch__bigcard_info_single";

    /// <summary>
    /// Request passed to UpdateView, where cardData selects the setup path. For
    /// BlueprintCoasterData only allowBuildCoasterPart and parkEntity are read besides the data.
    /// Other cards also take the upgrade, checkmark, subcard and reopen flags and the mall slot.
    /// showGreenCheckmark lands in modifierCanBeAdded.
    /// </summary>
    public struct ParkEntityDataInitializeInfo
    {
        public BaseCardData cardData;
        public bool allowUpgrade;
        public bool allowBuildCoasterPart;
        public bool showGreenCheckmark;
        public bool reopenBuildMenuOnClose;
        public bool reopenBlueprintsSelectionOnClose;
        public bool reopenMallOnClose;
        public bool reopenMiniGameOnClose;
        public ParkEntity parkEntity;
        public bool isBlueprintSubCard;
        public int mallCardIndex;
    }

    /// <summary>
    /// Public per-card state copied into bigCard at the start of both initializers.
    /// isBlueprintSubcard also hides the build and box buttons, the cost and the magnifying glass.
    /// </summary>
    [System.NonSerialized]
    public bool isBlueprintSubcard = false;

    [System.NonSerialized]
    public bool inBuildMenu = false;

    /// <summary>
    /// Nothing in this class sets it. It is forwarded to bigCard, and for an owned incomplete
    /// coaster it hides the build area.
    /// </summary>
    [System.NonSerialized]
    public bool isDraggable = false;

    [System.NonSerialized]
    public bool allowBuildCoasterPart = false;

    /// <summary>
    /// Set from showGreenCheckmark. Decides whether the Add button is enabled for owned coaster
    /// stations, trains and their modifiers while part building is allowed.
    /// </summary>
    [System.NonSerialized]
    public bool modifierCanBeAdded = false;

    /// <summary>
    /// Mall slot of the card. It starts at -1 and is overwritten from the request for non-blueprint
    /// cards, then used by UI_MallPurchase, RefreshMallPurchase and the slot-4 weekend timer check.
    /// </summary>
    [System.NonSerialized]
    public int mallCardIndex = -1;

    /// <summary>
    /// The request sets at most one reopen flag, taking mall, build menu, blueprints and mini game
    /// in that priority. UpdateView can also set one from the view it closed, so two may be true.
    /// UI_CloseButtonClick checks them in the order build menu, blueprints, mall, mini game.
    /// </summary>
    private bool allowUpgrade = false;
    private bool reopenBuildMenuOnClose = false;
    private bool reopenBlueprintsSelectionOnClose = false;
    private bool reopenMallOnClose = false;
    private bool reopenMiniGameOnClose = false;
    /// <summary>
    /// Optional component on buildButton, fetched on every Initialize. When present, coaster cards
    /// toggle it instead of Button.interactable and receive its message key.
    /// </summary>
    private ShowTextOnButtonClick buildButtonDisabler = null;
    /// <summary>
    /// Remembered in TransitionIn when this card covered the special insert selection or casino
    /// view, so closing can hand focus back.
    /// </summary>
    private SpecialInsertSelectionView specialInsertView;
    private CasinoView casinoView;

    /// <summary>
    /// Only the first active view among special insert selection and casino loses focus, and its
    /// reference is kept for UI_CloseButtonClick. The orientation handler runs once now for the
    /// current layout, then on each change until TransitionOut unsubscribes it.
    /// </summary>
    public override void TransitionIn(ViewTransitionComplete onInComplete)
    {
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuOpen);

        if (ViewManager.Instance.IsActiveView(ViewEnum.SpecialInsertSelectionView))
        {
            specialInsertView = ViewManager.Instance.GetActiveView<SpecialInsertSelectionView>(ViewEnum.SpecialInsertSelectionView);
            if (specialInsertView != null)
            {
                specialInsertView.ViewLostFocus();
            }
        }
        else if (ViewManager.Instance.IsActiveView(ViewEnum.CasinoView))
        {
            casinoView = ViewManager.Instance.GetActiveView<CasinoView>(ViewEnum.CasinoView);
            if (casinoView != null)
            {
                casinoView.ViewLostFocus();
            }
        }

        OnOrientationChange();
        UILayoutUtils.OnOrientationChange += OnOrientationChange;

        base.TransitionIn(onInComplete);
    }

    public override void TransitionOut(ViewTransitionComplete onOutComplete)
    {
        // Pairs with the subscription in TransitionIn so the static event stops calling this view
        // once it leaves.
        UILayoutUtils.OnOrientationChange -= OnOrientationChange;

        base.TransitionOut(onOutComplete);
    }

    /// <summary>
    /// The back button closes the card exactly as the close button does, including the reopen
    /// logic.
    /// </summary>
    public override void OnBackButtonPressedCallBack()
    {
        base.OnBackButtonPressedCallBack();

        UI_CloseButtonClick();
    }

    /// <summary>
    /// Handle of the running mall weekend timer. While it is non-null, Initialize does not start a
    /// second timer; the coroutine clears it when its loop exits.
    /// </summary>
    IEnumerator updateCoroutine;

    /// <summary>
    /// Ignores null and any data that is not a ParkEntityDataInitializeInfo. The opening views are
    /// checked in a fixed order and only the first active one is removed. Its reopen flag is set so
    /// closing this card brings it back.
    /// </summary>
    public override void UpdateView(object data)
    {
        if (data == null)
        {
            return;
        }

        if (data is ParkEntityDataInitializeInfo)
        {
            if (ViewManager.Instance.IsActiveView(ViewEnum.ParkEntitySelectionView))
            {
                ViewManager.Instance.RemoveView(ViewEnum.ParkEntitySelectionView);
                reopenBuildMenuOnClose = true;
            }
            else if (ViewManager.Instance.IsActiveView(ViewEnum.SpecialInsertSelectionView))
            {
                ViewManager.Instance.RemoveView(ViewEnum.SpecialInsertSelectionView);
                reopenBlueprintsSelectionOnClose = true;
            }
            else if (ViewManager.Instance.IsActiveView(ViewEnum.MallMainView))
            {
                ViewManager.Instance.RemoveView(ViewEnum.MallMainView);
                reopenMallOnClose = true;
            }
            else if (ViewManager.Instance.IsActiveView(ViewEnum.MiniGameOpenView))
            {
                ViewManager.Instance.RemoveView(ViewEnum.MiniGameOpenView);
                reopenMiniGameOnClose = true;
            }

            ParkEntityDataInitializeInfo viewData = (ParkEntityDataInitializeInfo)data;
            bigCard.parkEntity = viewData.parkEntity;

            // Blueprint coasters use the blueprint layout and count as being in the build menu
            // exactly when this card replaced the park entity selection view.
            if (viewData.cardData is BlueprintCoasterData)
            {
                allowBuildCoasterPart = viewData.allowBuildCoasterPart;
                inBuildMenu = reopenBuildMenuOnClose;
                InitializeCoasterBlueprintBigCard(viewData.cardData, viewData.parkEntity, inBuildMenu);
            }
            else
            {
                allowUpgrade = viewData.allowUpgrade;
                allowBuildCoasterPart = viewData.allowBuildCoasterPart;
                modifierCanBeAdded = viewData.showGreenCheckmark;
                isBlueprintSubcard = viewData.isBlueprintSubCard;

                // the reopening behavior of a card spawned from the selection list can be triggered by 4 events:
                // build menu, special insert, mall, mini game
                // the way it that view returns to is based on which of the flags below is true (they are mutual exclusive)
                if (viewData.reopenMallOnClose)
                {
                    reopenMallOnClose = true;
                }
                else if (viewData.reopenBuildMenuOnClose)
                {
                    reopenBuildMenuOnClose = true;
                }
                else if (viewData.reopenBlueprintsSelectionOnClose)
                {
                    reopenBlueprintsSelectionOnClose = true;
                }
                else if (viewData.reopenMiniGameOnClose)
                {
                    reopenMiniGameOnClose = true;
                }

                mallCardIndex = viewData.mallCardIndex;

                // In fair landmark mode the card always counts as in the build menu, and bigCard
                // receives this through Initialize.
                if (ParkEditor.GetCurrentParkState() == ParkEditor.ParkState.FairLandmarkMode)
                {
                    inBuildMenu = true;
                }

                Initialize(viewData.cardData);
            }
        }
    }

    /// <summary>
    /// Rebuilds the whole card from entityData, and handlers call it again after an action to
    /// refresh in place. Steps run so that later ones override earlier ones: footer defaults, build
    /// cost, build-button state, ownership-specific footer, header, upgrade group, then mode
    /// overrides (subcard, casino, landmarks) and the mall footer. isOpeningCard only reaches
    /// GetPlacingCost.
    /// </summary>
    public void Initialize(BaseCardData entityData, int showLevel = 0, bool isOpeningCard = false, bool afterAnim = false)
    {
        if (ReferenceEquals(this, null))
        {
            return;
        }

        // The flags go into bigCard before bigCard.Initialize so it sets up with this card's
        // context.
        bigCard.inBuildMenu = inBuildMenu;
        bigCard.isDraggable = isDraggable;
        bigCard.allowBuildCoasterPart = allowBuildCoasterPart;
        bigCard.isBlueprintSubcard = isBlueprintSubcard;
        bigCard.reopenMallOnClose = reopenMallOnClose;
        bigCard.mallCardIndex = mallCardIndex;

        bigCard.Initialize(entityData);
        bigCardStatsUI.Initialize(entityData);
        // Placing limitations requested with -1 and with the next level number. The limit messages
        // below compare the entries of these two arrays against each other and against the placed
        // count.
        int[] currentPlacingLimitation = bigCard.GetPlacingLimitations(-1);
        int[] placingLimitationAfterUpgrade = bigCard.GetPlacingLimitations(entityData.GetLevel() + 1);

        // Footer defaults: build label and build area visible; Add label, limit text, box,
        // blueprint footer, trade and heliport hidden. The branches below change only what
        // differs.
        addLabel.enabled = false;
        buildLabel.enabled = true;
        maxCountLabel.enabled = false;
        buildButtonParent.SetActive(true);
        boxButtonParent.SetActive(false);
        footerBlueprintText.SetActive(false);
        tradeButtonParent.SetActive(false);
        heliportContentParent.SetActive(false);
        buildButton.transform.parent.gameObject.SetActive(true);
        buildButtonDisabler = buildButton.GetComponent<ShowTextOnButtonClick>();

        // A nonzero cost is shown as currency. At zero, an owned card with copies in the box shows
        // the box button and its count instead of the build button. Otherwise,
        // achievement-unlocked entities and photo booths show the free text, and anything else
        // hides the build area.
        ulong placingCost = bigCard.GetPlacingCost(isOpeningCard);

        if (placingCost != 0)
        {
            cost.text = Localization.Instance.StringFormatGameCurrency(placingCost);
        }
        else
        {
            if (bigCard.ownedCard != null && bigCard.amountInBox > 0)
            {
                buildButtonParent.SetActive(false);
                boxButtonParent.SetActive(true);
                boxLabel.text = string.Format(x_0_2, bigCard.amountInBox);
            }
            else
            {
                string achievementLocked = bigCard.entity.achievementUnlock;

                if (bigCard.ownedCard != null && bigCard.amountInBox > 0 || (achievementLocked != null && achievementLocked != string.Empty) || entityData is PhotoBoothData)
                {
                    cost.text = Localization.Instance.GetLocalizedString(generic_free);
                }
                else
                {
                    cost.text = string.Empty;
                    buildButton.transform.parent.gameObject.SetActive(false);
                }
            }
        }
        // The locator needs at least one placed instance. It is not offered in editor mode, for
        // special inserts or for blueprint subcards.
        var allowMagnifyingGlass = ParkEditor.GetCurrentParkState() != ParkEditor.ParkState.EditorMode && bigCard.GetPlacingNumber() > 0 && !(bigCard.entity is CoasterSpecialInsertData) && !isBlueprintSubcard;
        magnifyingGlass.SetActive(allowMagnifyingGlass);

        // The description starts hidden behind the stats; UI_InfoButtonClick toggles between them.
        description.gameObject.SetActive(false);
        description.text = Localization.Instance.GetLocalizedString(entityData.locDescId);

        buildButton.gameObject.SetActive(true);
        // An incomplete coaster outside part-building mode gets a disabled, grey build button. The
        // message reports an incomplete collection once the train's unlock level is reached, and a
        // locked card otherwise. Every other card gets the enabled, white button here.
        if (entityData is BaseCoasterData && entityData is BaseCoasterData && (entityData as BaseCoasterData).IsCoasterIncompleted() && !allowBuildCoasterPart)
        {
            BaseCoasterData data = entityData as BaseCoasterData;
            if (data.Train.levelUnlock <= Evrivik.RCTM.Player.Account.Instance.PlayerLevel)
            {
                if (buildButtonDisabler != null)
                {
                    buildButtonDisabler.Message = PARK_ENTITY_ERROR_COLLECTION_INCOMPLETE;
                }
            }
            else if (buildButtonDisabler != null)
            {
                buildButtonDisabler.Message = PARK_ERROR_LEVEL_TOO_LOW;
            }
            MakeBuildButtonNotInteractable(entityData);

            // The grey tint reaches every child Image and Text, including the button's own Image.
            Image[] l = buildButton.GetComponentsInChildren<Image>();
            for (int i = 0, iMax = l.Length; i < iMax; i++)
            {
                Image v = l[i];
                v.color = lightGray;
            }
            Text[] cl = buildButton.GetComponentsInChildren<Text>();
            for (int i = 0, iMax = cl.Length; i < iMax; i++)
            {
                Text v = cl[i];
                v.color = lightGray;
            }
        }
        else
        {
            MakeBuildButtonInteractable(entityData);

            Image[] l = buildButton.GetComponentsInChildren<Image>();
            for (int i = 0, iMax = l.Length; i < iMax; i++)
            {
                Image v = l[i];
                v.color = Color.white;
            }
            Text[] cl = buildButton.GetComponentsInChildren<Text>();
            for (int i = 0, iMax = cl.Length; i < iMax; i++)
            {
                Text v = cl[i];
                v.color = Color.white;
            }
        }

        // Ownership selects the footer. Owned cards go through the type-specific branches; unowned
        // cards lose the build area and the cost.
        if (bigCard.ownedCard != null)
        {
            // An optional Button on this view's own object is re-enabled in both branches.
            Button tutoBtn = GetComponent<Button>();
            if (tutoBtn)
            {
                tutoBtn.interactable = true;
            }

            // Coaster stations, trains and their modifiers in part-building mode show an Add
            // button without cost, enabled only when modifierCanBeAdded is true.
            if ((entityData is CoasterStationModifierData || entityData is CoasterTrainModifierData || entityData is CoasterStationData || entityData is CoasterTrainData) && allowBuildCoasterPart)
            {
                cost.enabled = false; costIcon.enabled = false;
                buildButton.transform.parent.gameObject.SetActive(true);

                buildButton.gameObject.SetActive(true);
                addLabel.enabled = true;
                buildLabel.enabled = false;

                if (modifierCanBeAdded)
                {
                    MakeBuildButtonInteractable(entityData);
                }
                else
                {
                    MakeBuildButtonNotInteractable(entityData);
                }
            }
            else if (entityData is BaseCoasterPartData || entityData is CoasterStationData)
            {
                // Other coaster parts, and stations outside part-building mode, land here. With
                // part building they show Add while under the limit, or a limit message with the
                // button hidden. Without it they lose the build area.
                if (allowBuildCoasterPart)
                {
                    cost.enabled = false; costIcon.enabled = false;
                    buildButton.transform.parent.gameObject.SetActive(true);

                    // A placed count at or above current[0] counts as the limit. For a card that
                    // can still level up: next[1] ≤ current[0] gives limit reached; next[0] =
                    // current[0] gives the boost text; otherwise the needs-upgrade text. Example:
                    // current[0] = 2 with 2 placed and next = {3, 3}: 3 > 2 and 3 ≠ 2, so needs
                    // upgrade.
                    if (bigCard.GetPlacingNumber() >= currentPlacingLimitation[0])
                    {
                        if (entityData.HasLevel() && !bigCard.ownedCard.IsMaxLevel())
                        {
                            if (placingLimitationAfterUpgrade[1] <= currentPlacingLimitation[0])
                            {
                                maxCountLabel.text = Localization.Instance.GetLocalizedString(PARK_ENTITY_LIMIT_REACHED_MESSAGE_ID);
                            }
                            else if (placingLimitationAfterUpgrade[0] == currentPlacingLimitation[0])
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
                            // At max level, or for cards without levels, coaster parts use the
                            // coaster limit text.
                            maxCountLabel.text = Localization.Instance.GetLocalizedString(PARK_ENTITY_COASTER_MAX_LEVEL_MESSAGE_ID);
                            maxCountLabel.enabled = true;
                        }

                        buildButton.gameObject.SetActive(false);
                    }
                    else
                    {
                        buildButton.gameObject.SetActive(true);
                        buildLabel.enabled = false;
                        addLabel.enabled = true;
                    }
                }
                else
                {
                    cost.enabled = false; costIcon.enabled = false;
                    buildButton.gameObject.SetActive(false);
                    buildButton.transform.parent.gameObject.SetActive(false);
                }
            }
            else if (entityData is ColorData)
            {
                // Colours never show a cost and keep the build-button state set above.
                cost.enabled = false;
                costIcon.enabled = false;
            }
            else if (isDraggable && entityData is BaseCoasterData && entityData is BaseCoasterData && (entityData as BaseCoasterData).IsCoasterIncompleted())
            {
                // Draggable incomplete coasters hide the build area entirely.
                cost.enabled = false; costIcon.enabled = false;
                buildButton.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                // Generic entities use the same limit test and upgrade texts. At max level, BYO
                // and blueprint coasters fall back to the coaster limit text and everything else
                // to the single-placement text. Under the limit, blueprint coasters and blueprint
                // subcards hide the cost, and all other cards show it.
                if (bigCard.GetPlacingNumber() >= currentPlacingLimitation[0])
                {
                    if (entityData is BYOCoasterData || entityData is BlueprintCoasterData)
                    {
                        if (entityData.HasLevel() && !bigCard.ownedCard.IsMaxLevel())
                        {
                            if (placingLimitationAfterUpgrade[1] <= currentPlacingLimitation[0])
                            {
                                maxCountLabel.text = Localization.Instance.GetLocalizedString(PARK_ENTITY_LIMIT_REACHED_MESSAGE_ID);
                            }
                            else if (placingLimitationAfterUpgrade[0] == currentPlacingLimitation[0])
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
                    else if (entityData.HasLevel() && !bigCard.ownedCard.IsMaxLevel())
                    {
                        if (placingLimitationAfterUpgrade[1] <= currentPlacingLimitation[0])
                        {
                            maxCountLabel.text = Localization.Instance.GetLocalizedString(PARK_ENTITY_LIMIT_REACHED_MESSAGE_ID);
                        }
                        else if (placingLimitationAfterUpgrade[0] == currentPlacingLimitation[0])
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
                    cost.enabled = true; costIcon.enabled = true;
                }
                // Photo booths replace the description with their own text, show it at once and
                // hide the info toggle.
                if (entityData is PhotoBoothData)
                {
                    description.text = Localization.Instance.GetLocalizedString(ParkEntityPhotoBoothBigCard);
                    description.gameObject.SetActive(true);
                    infoButton.SetActive(false);
                }
            }
        }
        else
        {
            Button tutoBtn = GetComponent<Button>();
            if (tutoBtn)
            {
                tutoBtn.interactable = true;
            }

            buildButton.transform.parent.gameObject.SetActive(false);
            cost.enabled = false; costIcon.enabled = false;
        }
        // White outlined header is the default. The switch's default case overrides it with the
        // blue font and no outline.
        SetHeaderFont(Color.white, true);
        switch (entityData.cardRarity)
        {
            case CardRarityEnum.Common:
                topBackBig.sprite = topBackCommonBig;
                break;
            case CardRarityEnum.Epic:
                topBackBig.sprite = topBackEpicBig;
                break;
            case CardRarityEnum.Rare:
                topBackBig.sprite = topBackRareBig;
                break;
            case CardRarityEnum.Legendary:
                topBackBig.sprite = topBackLegendaryBig;
                break;
            default:
                topBackBig.sprite = topBackOtherBig;
                SetHeaderFont(blueFontColor, false);
                break;
        }
        // The rarity label and text are hidden only for the None rarity. Other non-standard
        // rarities such as Special keep them visible with the fallback header.
        if (entityData.cardRarity == CardRarityEnum.None)
        {
            rarityText.enabled = false;
            rarityText.gameObject.SetActive(false);

            rarityLabel.enabled = false;
            rarityLabel.gameObject.SetActive(false);
        }
        else
        {
            rarityText.text = EnumToStringConverter.GetStringValueForCardRarity(entityData.cardRarity);

            rarityText.enabled = true;
            rarityText.gameObject.SetActive(true);

            rarityLabel.enabled = true;
            rarityLabel.gameObject.SetActive(true);
        }

        // The type label uses the display-name helper here, while the blueprint path uses the
        // coaster type instead.
        cardTypeText.text = ParkEntityIdentityHelper.GetParkEntityTypeNameForDisplay(entityData);
        cardTypeText.enabled = true;
        cardTypeText.gameObject.SetActive(true);

        cardTypeLabel.enabled = true;
        cardTypeLabel.gameObject.SetActive(true);

        // The upgrade group appears only when the request allowed upgrades. At max level the cost
        // text reads max level and the button hides; the separate max-level label appears only for
        // cards with levels. Otherwise the cost is the owned card's merge cost. Unowned cards keep
        // the group without a cost update.
        if (allowUpgrade)
        {
            upgradeGroup.SetActive(true);
            upgradeButton.gameObject.SetActive(true);
            upgradeButton.transform.parent.gameObject.SetActive(true);
            upgradeCostIcon.enabled = true;
            maxLevel.enabled = false;
            if (bigCard.ownedCard != null)
            {
                if (bigCard.ownedCard.IsMaxLevel())
                {
                    if (entityData.HasLevel())
                    {
                        maxLevel.text = Localization.Instance.GetLocalizedString(card__max_level);
                        maxLevel.enabled = true;
                    }
                    upgradeCost.text = Localization.Instance.GetLocalizedString(card__max_level);
                    upgradeCostIcon.enabled = false;
                    upgradeButton.gameObject.SetActive(false);
                }
                else
                {
                    upgradeCost.text = Localization.Instance.StringFormatGameCurrency(bigCard.ownedCard.entityData.GetCostToMerge());
                }
            }
            xpAdd.text = entityData.GetXpGiven().ToString(plus_minus_zero_format);
        }
        else
        {
            upgradeGroup.SetActive(false);
        }

        // Button styling follows IsUpgradable whatever allowUpgrade says. The XP widgets show in
        // both branches exactly when the card gives positive XP.
        if (bigCard.ownedCard != null && bigCard.ownedCard.IsUpgradable())
        {
            upgradeButton.GetComponent<Image>().sprite = UpgradeSprite;
            Image[] l = upgradeButton.GetComponentsInChildren<Image>();
            for (int i = 0, iMax = l.Length; i < iMax; i++)
            {
                Image v = l[i];
                v.color = Color.white;
            }
            Text[] cl = upgradeButton.GetComponentsInChildren<Text>();
            for (int i = 0, iMax = cl.Length; i < iMax; i++)
            {
                Text v = cl[i];
                v.color = Color.white;
            }

            if (entityData.GetXpGiven() > 0)
            {
                xpAdd.enabled = true;
                xpAddIcon.enabled = true;
                xpAddBack.enabled = true;
            }
            else
            {
                xpAdd.enabled = false;
                xpAddIcon.enabled = false;
                xpAddBack.enabled = false;
            }
        }
        else
        {
            upgradeButton.GetComponent<Image>().sprite = buttonDisabledSprite;
            Image[] l = upgradeButton.GetComponentsInChildren<Image>();
            for (int i = 0, iMax = l.Length; i < iMax; i++)
            {
                Image v = l[i];
                v.color = lightGray;
            }
            Text[] cl = upgradeButton.GetComponentsInChildren<Text>();
            for (int i = 0, iMax = cl.Length; i < iMax; i++)
            {
                Text v = cl[i];
                v.color = lightGray;
            }

            if (entityData.GetXpGiven() > 0)
            {
                xpAdd.enabled = true;
                xpAddIcon.enabled = true;
                xpAddBack.enabled = true;
            }
            else
            {
                xpAdd.enabled = false;
                xpAddIcon.enabled = false;
                xpAddBack.enabled = false;
            }

            // Coasters that cannot upgrade lose the upgrade button. Achievement-unlocked and
            // Special-rarity cards lose its whole container.
            if (entityData is BaseCoasterData)
            {
                upgradeButton.gameObject.SetActive(false);
                upgradeButton.transform.parent.gameObject.SetActive(false);
            }

            string achievementLocked = bigCard.entity.achievementUnlock;
            if ((achievementLocked != null && achievementLocked != string.Empty) || entityData.cardRarity == CardRarityEnum.Special)
            {
                upgradeButton.transform.parent.gameObject.SetActive(false);
            }
        }

        // These mode overrides run last, so they win over anything the ownership branches set.
        if (isBlueprintSubcard)
        {
            buildButtonParent.SetActive(false);
            boxButtonParent.SetActive(false);
        }

        // While the casino view is active, the build button is never offered.
        if (ViewManager.Instance.IsActiveView(ViewEnum.CasinoView))
        {
            buildButtonParent.SetActive(false);
        }

        // Landmark modes swap build and box for trade in fair mode or for heliport content in
        // heliport mode.
        if (ParkEditor.GetCurrentParkState() == ParkEditor.ParkState.FairLandmarkMode ||
            ParkEditor.GetCurrentParkState() == ParkEditor.ParkState.HeliportLandmarkMode)
        {
            boxButtonParent.SetActive(false);
            buildButtonParent.SetActive(false);
            tradeButtonParent.SetActive(ParkEditor.GetCurrentParkState() == ParkEditor.ParkState.FairLandmarkMode);
            heliportContentParent.SetActive(ParkEditor.GetCurrentParkState() == ParkEditor.ParkState.HeliportLandmarkMode);
            if (ParkEditor.GetCurrentParkState() == ParkEditor.ParkState.HeliportLandmarkMode)
            {
                InitializeHeliportBigCard();
            }
        }

        // Mall-opened cards get the purchase footer. Slot 4 also starts the half-second weekend
        // timer unless one is already running.
        if (reopenMallOnClose)
        {
            RefreshMallPurchase();

            if (updateCoroutine == null && mallCardIndex == 4)
            {
                mallPurchaseWeekendParent.SetActive(true);
                updateCoroutine = UpdateCoroutine();
                StartCoroutine(updateCoroutine);
            }
        }
    }

    /// <summary>
    /// Blueprint coaster layout: no rarity, no upgrade or build button, no locator, and the Other
    /// header with the blue font. Outside the build menu the apply-blueprint button shows; inside
    /// it a footer text shows instead.
    /// </summary>
    public void InitializeCoasterBlueprintBigCard(BaseCardData entityData, ParkEntity parkEntity, bool inBuildMenu)
    {
        if (ReferenceEquals(this, null))
        {
            return;
        }

        bigCard.inBuildMenu = inBuildMenu;
        bigCard.isDraggable = isDraggable;
        bigCard.allowBuildCoasterPart = allowBuildCoasterPart;
        bigCard.isBlueprintSubcard = isBlueprintSubcard;
        bigCard.reopenMallOnClose = reopenMallOnClose;
        bigCard.mallCardIndex = mallCardIndex;

        bigCard.InitializeCoasterBlueprintBigCard(entityData, parkEntity, inBuildMenu);
        bigCardStatsUI.Initialize(entityData);

        cardTypeText.text = EnumToStringConverter.GetStringValueForCoasterType(entityData.GetCoasterType());

        description.text = Localization.Instance.GetLocalizedString(entityData.locDescId);
        upgradeGroup.SetActive(false);
        buildButtonParent.SetActive(false);
        // parkEntity and entity are set after bigCard's own initializer, so the handlers that read
        // bigCard.entity see the coaster data passed here.
        bigCard.parkEntity = parkEntity;
        bigCard.entity = entityData as BaseCoasterData;
        upgradeGroup.SetActive(false);
        buildButton.gameObject.SetActive(false);

        blueprintButtonParent.SetActive(!inBuildMenu);
        footerBlueprintText.SetActive(inBuildMenu);

        rarityLabel.gameObject.SetActive(false);
        rarityText.gameObject.SetActive(false);

        magnifyingGlass.SetActive(false);

        topBackBig.sprite = topBackOtherBig;
        SetHeaderFont(blueFontColor, false);
    }

    /// <summary>
    /// Cost and amount come from the heliport data by rarity. Only Common, Rare and Epic have
    /// entries, so other rarities show a cost of 0 and the single-item text. Example: an amount of
    /// 3 picks the multiple template, formatted with 3 and the fetch time in minutes.
    /// </summary>
    private void InitializeHeliportBigCard()
    {
        HeliportData data = LandmarkDatabase.HeliportData;
        int cost = 0;
        int amount = 0;
        switch (bigCard.entity.cardRarity)
        {
            case CardRarityEnum.Common:
                cost = data.costCommon;
                amount = data.amountOfCommon;
                break;
            case CardRarityEnum.Epic:
                cost = data.costEpic;
                amount = data.amountOfEpic;
                break;
            case CardRarityEnum.Rare:
                cost = data.costRare;
                amount = data.amountOfRare;
                break;
        }
        heliportCostText.text = cost.ToString();
        // The desaturated material marks the heliport action as unaffordable.
        if (!Wallet.Instance.HasEnoughHeartCurrency(cost))
        {
            heliportButtonImage.material = desaturateMaterial;
            heliportHeartImage.material = desaturateMaterial;
        }
        Localization loc = Localization.Instance;
        string quantityText = amount > 1 ? loc.GetLocalizedString(view__helicopter_landmark__fetch__bigcard_info_multiple) : loc.GetLocalizedString(view__helicopter_landmark__fetch__bigcard_info_single);
        heliportDetailText.text = string.Format(quantityText, amount, loc.StringFormatMinutes(data.fetchTime));
    }

    /// <summary>
    /// Applies one colour to all Text under the big header and turns every Outline there on or off.
    /// </summary>
    public void SetHeaderFont(Color color, bool outline)
    {
        Text[] textHeaderBig = headerBig.GetComponentsInChildren<Text>();
        for (int i = 0, iMax = textHeaderBig.Length; i < iMax; i++)
        {
            textHeaderBig[i].color = color;
        }

        Outline[] outlineHeaderBig = headerBig.GetComponentsInChildren<Outline>();
        for (int i = 0, iMax = outlineHeaderBig.Length; i < iMax; i++)
        {
            outlineHeaderBig[i].enabled = outline;
        }
    }

    #region UI Methods
    /// <summary>
    /// Ignored while a celebration effect plays. First restores focus or the editor HUD, then
    /// refreshes an open info panel and removes this view. Last it reopens the source view, with
    /// the build menu winning over blueprints, mall and mini game when several flags are set.
    /// </summary>
    public void UI_CloseButtonClick()
    {
        if (CelebrationManager.celebrationFXManager.IsPlayingVFX())
        {
            return;
        }

        ViewManager viewManager = ViewManager.Instance;

        if (viewManager.IsActiveView(ViewEnum.SpecialInsertSelectionView))
        {
            if (specialInsertView != null)
            {
                specialInsertView.ViewGainedFocus();
            }
            SpecialInsertSelectionView.RefreshView();
        }
        else if (!reopenBlueprintsSelectionOnClose)
        {
            // The casino gets its focus back. In editor mode, with no mall to reopen, the editor
            // HUD views are added again and the normal game state is dispatched.
            if (viewManager.IsActiveView(ViewEnum.CasinoView))
            {
                if (casinoView != null)
                {
                    casinoView.ViewGainedFocus();
                }
            }
            else if (!reopenMallOnClose && ParkEditor.GetCurrentParkState() == ParkEditor.ParkState.EditorMode)
            {
                viewManager.AddView(ViewEnum.ParkDropdownMenuView);
                viewManager.AddView(ViewEnum.ParkSelectionHUDEditorView);
                viewManager.AddView(ViewEnum.ParkHUDEditorView);
                EventSystem.Dispatch(GameStateEvent.NormalGameState);
            }
        }

        if (viewManager.IsActiveView(ViewEnum.ParkEntityInfoObjectData))
        {
            InfoPanelView.InfoPanelViewCommandStruct commandToGetData = new InfoPanelView.InfoPanelViewCommandStruct();
            commandToGetData.command = InfoPanelView.INFO_PANEL_VIEW_COMMAND.REFRESH_VIEW;

            viewManager.UpdateView(ViewEnum.ParkEntityInfoObjectData, commandToGetData);
        }

        viewManager.RemoveView(ViewEnum.ParkEntityInfoView);

        if (reopenBuildMenuOnClose)
        {
            MainHUDView mainHudView = viewManager.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView);
            if (mainHudView)
            {
                mainHudView.OpenBuildMenu(true);
            }
        }
        else if (reopenBlueprintsSelectionOnClose)
        {
            // The main HUD is removed and added again after the special insert view, so it returns
            // in info-only mode.
            viewManager.RemoveView(ViewEnum.MainHUDView);
            viewManager.AddView(ViewEnum.SpecialInsertSelectionView, bigCard.parkEntity);
            viewManager.AddView(ViewEnum.MainHUDView, MainHUDView.UpdateViewCommand.ChangeToOnlyInfoUIView);
        }
        else if (reopenMallOnClose)
        {
            Mall.OpenMall();
        }
        else if (reopenMiniGameOnClose)
        {
            ViewManager.Instance.AddView(ViewEnum.MiniGameOpenView);
        }
    }

    /// <summary>
    /// Toggles between description and stats. The footer buttons hide while the description shows;
    /// infoImage is visible with the stats and statsImage with the description.
    /// </summary>
    public void UI_InfoButtonClick()
    {
        if (!description.gameObject.activeSelf)
        {
            description.gameObject.SetActive(true);
            stats.SetActive(false);
            infoImage.enabled = false;
            statsImage.enabled = true;
            footerButtonsArea.SetActive(false);
        }
        else
        {
            description.gameObject.SetActive(false);
            stats.SetActive(true);
            infoImage.enabled = true;
            statsImage.enabled = false;
            footerButtonsArea.SetActive(true);
        }
    }

    /// <summary>
    /// Clears the HUD and dispatches a locator request with the entity's identification name. Then
    /// reports player level, building type and park context to analytics.
    /// </summary>
    public void UI_MagnifyingGlassClick()
    {
        MainHUDView.ClearScreen();
        EventSystem.Dispatch(UIEvent.ItemsLocatorPressed, bigCard.entity.identificationName);
        Dictionary<string, object> data = new Dictionary<string, object>()
        {
            {"itemLocatorPlayerLevel", Account.Instance.PlayerLevel},
            {"itemLocatorBuildingType", bigCard.entity.cardType.ToString()},
            {"itemLocatorParkContext", SystemManager.Instance.CurrentGameStatus.ToString()}
        };
        AnalyticsWrapper.SendEvent(AnalyticsConstants.ItemLocatorUsedEventName, data);
    }

    /// <summary>
    /// Ignored during a celebration effect or when bigCard refuses to build. Cards taken from the
    /// box build without a wallet check. Otherwise water parks compare fame, and other parks soft
    /// currency, against the placing cost.
    /// </summary>
    public void UI_BuildButtonClick()
    {
        if (CelebrationManager.celebrationFXManager.IsPlayingVFX())
        {
            return;
        }

        if (bigCard.CanBuild())
        {
            bool bWaterpark = SystemManager.IsPlayingWaterPark();
            ulong cost = bigCard.GetPlacingCost();
            if (bigCard.ownedCard != null && bigCard.amountInBox > 0 ||
                (!bWaterpark && Wallet.Instance.HasEnoughSoftCurrency(cost)) ||
                (bWaterpark && Wallet.Instance.HasEnoughFameCurrency(cost)))
            {
                bigCard.BuildEntity(false, null, reopenMiniGameOnClose);
            }
            else
            {
                ViewManager viewManager = ViewManager.Instance;
                // The shortage popup appears only while the main HUD is up and no floating popup
                // is already showing.
                if (viewManager.IsActiveView(ViewEnum.MainHUDView) && !viewManager.IsActiveView(ViewEnum.FloatingPopupView))
                {
                    if (bWaterpark)
                    {
                        viewManager.AddView(ViewEnum.FloatingPopupView, Localization.Instance.GetLocalizedString(card__build__error__not_enough_fame));
                    }
                    else
                    {
                        viewManager.AddView(ViewEnum.FloatingPopupView, Localization.Instance.GetLocalizedString(card__build__error__not_enough_money));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Ignored during a celebration effect. A successful upgrade hands off to the ceremony; unowned
    /// cards take the refresh path as well.
    /// </summary>
    public void UI_UpgradeButtonClick()
    {
        if (CelebrationManager.celebrationFXManager.IsPlayingVFX())
        {
            return;
        }

        if (bigCard.ownedCard != null && bigCard.ownedCard.UpgradeCard())
        {
            RunUpgradeCardCeremony(bigCard.ownedCard);
        }
        else
        {
            // When the upgrade is refused the card stays open and is only refreshed in place.
            Initialize(bigCard.entity);
        }
    }

    /// <summary>
    /// The ceremony calls UpgradeCardCeremonyFinish when done, and the pressed event fires right
    /// after it starts.
    /// </summary>
    private void RunUpgradeCardCeremony(OwnedCard card)
    {
        CardInventory.Instance.StartUpgradeCardCeremony(card, UpgradeCardCeremonyFinish);
        EventSystem.Dispatch(UIEvent.CardUpgradePressed);
    }

    /// <summary>
    /// Refreshes this card and whichever selection list is open, then the player level. Logs the
    /// level-up with the new level, the remaining copies and the currency type: fame in water
    /// parks, coins otherwise. Checks the price tutorial, then schedules the reopen routine through
    /// CoroutineRunner instead of this component.
    /// </summary>
    private void UpgradeCardCeremonyFinish(OwnedCard card)
    {
        Initialize(bigCard.entity);

        if (ViewManager.Instance.IsActiveView(ViewEnum.ParkEntitySelectionView))
        {
            ViewManager.Instance.UpdateView(ViewEnum.ParkEntitySelectionView,
                ParkEntitySelectionView.SelectionViewUpdateType.RefreshSelectionList);
        }
        else if (ViewManager.Instance.IsActiveView(ViewEnum.SpecialInsertSelectionView))
        {
            SpecialInsertSelectionView.RefreshView();
        }
        PlayerLevel playerLevel = PlayerLevel.playerLevel;
        if (playerLevel != null)
        {
            playerLevel.Refresh(true);
        }

        CurrencyTypeEnum currencyType = SystemManager.IsPlayingWaterPark() ? CurrencyTypeEnum.Fame : CurrencyTypeEnum.Coin;
        Dictionary<string, object> data = new Dictionary<string, object>()
        {
            {cardLevelUpId, card.entityData.identificationName},
            {cardLevelUpCardLevel, card.Level},
            {remainingAmount, card.amount},
            {cardLevelUpParkContext, SystemManager.Instance.CurrentGameStatus.ToString()},
            {cardLevelUpCurrencyType, currencyType.ToString()}
        };
        AnalyticsWrapper.SendEvent(AnalyticsConstants.CardLevelUpEventName, data);
        TutorialView.CheckPriceTuto(bigCard.entity);

        CoroutineRunner.RunCoroutine(ReopenBigCardWhenIfPossible());
    }

    /// <summary>
    /// Waits until level-up ceremonies, the reward view and this info view are all gone. Then it
    /// needs six consecutive settled frames; any unsettled frame restarts the count. Only then, and
    /// only if no tutorial sequence is running, the card reopens with the saved data and the HUD
    /// switches to info-only.
    /// </summary>
    private IEnumerator ReopenBigCardWhenIfPossible()
    {
        while (CelebrationManager.levelUpCeremonyOngoing)
        {
            yield return null;
        }

        // Snapshot of the current card. It carries the build-menu and blueprint reopen flags but
        // not the mall or mini-game flags or the mall slot, so a reopened card does not return to
        // those views.
        ParkEntityInfoView.ParkEntityDataInitializeInfo parkEntityData = new ParkEntityInfoView.ParkEntityDataInitializeInfo()
        {
            cardData = bigCard.entity,
            allowBuildCoasterPart = this.allowBuildCoasterPart,
            allowUpgrade = this.allowUpgrade,
            showGreenCheckmark = this.modifierCanBeAdded,
            reopenBuildMenuOnClose = this.reopenBuildMenuOnClose,
            reopenBlueprintsSelectionOnClose = this.reopenBlueprintsSelectionOnClose,

            parkEntity = bigCard.parkEntity
        };

        while (CelebrationManager.levelUpCeremonyOngoing)
        {
            yield return null;
        }

        while (ViewManager.Instance.IsActiveView(ViewEnum.ParkEntityRewardView))
            yield return null;

        while (ViewManager.Instance.IsActiveView(ViewEnum.ParkEntityInfoView))
            yield return null;

        // Start of the stability window. At 60 frames per second the first six frames fall inside
        // 0.1 s and reset the count, so at least about twelve frames pass.
        float enteringTime = Time.time;
        int count = 0;
        while (count < 6)
        {
            yield return null;
            if ( (Time.time < enteringTime + 0.1f) || (EventSystem.IsProcessingEvents()) || (PlayerNotificationPopupManager.Instance.CanStartTuto() == false) || (CardInventory.ceremonyLock == true))
            {
                count = 0;
            }
            else
            {
                count++;
            }
        }

        // Checked once more after the loop; the tutorial-sequence condition is tested only here.
        if (!TutorialManager.Instance.IsInSequence && !EventSystem.IsProcessingEvents() && PlayerNotificationPopupManager.Instance.CanStartTuto())
        {
            ViewManager viewManager = ViewManager.Instance;
            viewManager.AddView(ViewEnum.ParkEntityInfoView, parkEntityData);
            viewManager.UpdateView(ViewEnum.MainHUDView, MainHUDView.UpdateViewCommand.ChangeToOnlyInfoUIView);
            viewManager.RemoveView(ViewEnum.DetailView);
            viewManager.RemoveView(ViewEnum.InfoPanelView);
            viewManager.RemoveView(ViewEnum.MainBackgroundView);
        }
    }

    /// <summary>
    /// Coaster cards with a ShowTextOnButtonClick switch its effect and leave Button.interactable
    /// as it is; all other cards set interactable. The sprite changes in both cases.
    /// </summary>
    private void MakeBuildButtonInteractable(BaseCardData entityData)
    {
        if (entityData is BaseCoasterData && buildButtonDisabler != null)
        {
            buildButtonDisabler.SwitchButtonEffect(true);
        }
        else
        {
            buildButton.interactable = true;
        }

        buildButton.GetComponent<Image>().sprite = buildButtonSprite;
    }

    /// <summary>
    /// Disabled counterpart of MakeBuildButtonInteractable; it swaps in the shared disabled sprite.
    /// </summary>
    public void MakeBuildButtonNotInteractable(BaseCardData entityData)
    {
        if (entityData is BaseCoasterData && buildButtonDisabler != null)
        {
            buildButtonDisabler.SwitchButtonEffect(false);
        }
        else
        {
            buildButton.interactable = false;
        }

        buildButton.GetComponent<Image>().sprite = buttonDisabledSprite;
    }

    public void UI_ApplyBlueprint()
    {
        bigCard.UI_ApplyBlueprint();
    }

    /// <summary>
    /// Needs CanBuild and fair landmark mode. Opens the trade view for the entity and removes the
    /// main HUD, then reopens the build menu on the stay-alive HUD if the card came from it.
    /// </summary>
    public void UI_TradeButtonClick()
    {
        if (!bigCard.CanBuild())
        {
            return;
        }

        ViewManager viewManager = ViewManager.Instance;

        if (ParkEditor.GetCurrentParkState() == ParkEditor.ParkState.FairLandmarkMode)
        {
            viewManager.AddView(ViewEnum.FairLandmarkTradeView, bigCard.entity);
            viewManager.RemoveView(ViewEnum.MainHUDView);

            if (reopenBuildMenuOnClose)
            {
                MainHUDView mainHudView = viewManager.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView);
                if (mainHudView)
                {
                    mainHudView.OpenBuildMenu(true);
                }
            }
        }
    }

    /// <summary>
    /// The main HUD is removed only when the helicopter was actually sent.
    /// </summary>
    public void UI_HeliportButtonClick()
    {
        if (LandmarksManager.Instance.Heliport.SendHelicopter(bigCard.entity))
        {
            ViewManager.Instance.RemoveView(ViewEnum.MainHUDView);
        }
    }

    /// <summary>
    /// After a successful purchase, Initialize refreshes the card, and that reruns
    /// RefreshMallPurchase because the card came from the mall.
    /// </summary>
    public void UI_MallPurchase()
    {
        Mall lm = LandmarksManager.Instance.Mall;
        if (lm.Purchase(mallCardIndex))
        {
            Initialize(bigCard.entity);
        }
    }

    /// <summary>
    /// Holds the timer's non-red colour so the red warning can be undone.
    /// </summary>
    private Color mallPurchaseRemainingColor;
    /// <summary>
    /// Weekend state seen on the previous timer tick. It is null until the first tick, so that tick
    /// always refreshes the footer.
    /// </summary>
    private bool? previousDoubleRewardWeekend = null;
    /// <summary>
    /// Set once a weekend is seen ending; from then on the timer keeps showing an ends-in of zero.
    /// </summary>
    private bool mallPurchaseWeekendEnded = false;

    /// <summary>
    /// Acts only for mall-opened cards: hides the other footers and shows purchase. The weekend
    /// slot's layers follow the double reward weekend. The button looks disabled when nothing
    /// remains stored, or for the weekend deal outside a weekend. A positive cost shows its text
    /// and currency icon; other costs or currencies hide the button.
    /// </summary>
    private void RefreshMallPurchase()
    {
        if (reopenMallOnClose)
        {
            upgradeGroup.SetActive(false);
            buildButtonParent.SetActive(false);
            boxButtonParent.SetActive(false);
            tradeButtonParent.SetActive(false);
            mallPurchaseButtonParent.SetActive(true);
            Localization loc = Localization.Instance;
            Mall lm = LandmarksManager.Instance.Mall;

            if (mallCardIndex == Mall.BULK_DEAL_WEEKEND_INDEX)
            {
                if (DoubleReward.IsDoubleRewardWeekend())
                {
                    mallPurchaseWeekendYellowLayer.SetActive(true);
                    mallPurchaseWeekendEffectLayer.SetActive(true);
                }
                else
                {
                    mallPurchaseWeekendYellowLayer.SetActive(false);
                    mallPurchaseWeekendEffectLayer.SetActive(false);
                }
            }

            Image buttonImg = mallPurchaseCardButton.GetComponent<Image>();
            if (bigCard.entity.GetRemainingStoredSum() <= 0)
            {
                buttonImg.sprite = disabledButton;
            }
            else
            {
                if (mallCardIndex == Mall.BULK_DEAL_WEEKEND_INDEX && !DoubleReward.IsDoubleRewardWeekend())
                {
                    buttonImg.sprite = disabledButton;
                }
                else
                {
                    buttonImg.sprite = enabledButton;
                }
            }

            int cost = lm.GetCost(mallCardIndex);
            if (cost > 0)
            {
                mallPurchaseCosts.text = loc.StringFormatGameCurrency(cost);
                // The purchase flag is bounds-checked, then cleared after one cost animation, so
                // the animation plays once per purchase.
                if (lm.hasPurchase != null && mallCardIndex < lm.hasPurchase.Length && lm.hasPurchase[mallCardIndex])
                {
                    lm.hasPurchase[mallCardIndex] = false;
                    StartCoroutine(MainCardUI.BigAnim(mallPurchaseCostGroup.transform));
                }

                CurrencyTypeEnum costType = lm.GetCostType(mallCardIndex);
                if (costType == CurrencyTypeEnum.Heart)
                {
                    mallPurchaseCostIconHearts.SetActive(true);
                    mallPurchaseCostIconCoins.SetActive(false);
                    mallPurchaseCostIconTickets.SetActive(false);
                }
                else if (costType == CurrencyTypeEnum.Coin)
                {
                    mallPurchaseCostIconHearts.SetActive(false);
                    mallPurchaseCostIconCoins.SetActive(true);
                    mallPurchaseCostIconTickets.SetActive(false);
                }
                else if (costType == CurrencyTypeEnum.Ticket)
                {
                    mallPurchaseCostIconHearts.SetActive(false);
                    mallPurchaseCostIconCoins.SetActive(false);
                    mallPurchaseCostIconTickets.SetActive(true);
                }
                else
                {
                    mallPurchaseButtonParent.SetActive(false);
                }
            }
            else
            {
                mallPurchaseButtonParent.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Ticks every 0.5 s while this component and its object exist. Clearing the handle on exit
    /// lets a later Initialize start a new timer.
    /// </summary>
    private IEnumerator UpdateCoroutine()
    {
        WaitForSeconds wait = new WaitForSeconds(0.5f);
        while (this && this.gameObject)
        {
            RefreshMallPurchaseWeekendTimer();
            yield return wait;
        }
        updateCoroutine = null;
    }

    /// <summary>
    /// Any change in weekend state refreshes the purchase footer, and a change from weekend to no
    /// weekend sets mallPurchaseWeekendEnded. The timer then shows ends-in during or after a
    /// weekend and starts-in before one. It hides when no time is known or the double XP parameters
    /// are missing.
    /// </summary>
    private void RefreshMallPurchaseWeekendTimer()
    {
        TimeSpan? endsIn;
        Localization loc = Localization.Instance;
        Mall lm = LandmarksManager.Instance.Mall;
        endsIn = null;
        bool doubleRewardWeekend = DoubleReward.IsDoubleRewardWeekend(true);
        if (previousDoubleRewardWeekend == null || doubleRewardWeekend != previousDoubleRewardWeekend.Value)
        {
            if (previousDoubleRewardWeekend != null && !doubleRewardWeekend)
            {
                mallPurchaseWeekendEnded = true;
            }
            previousDoubleRewardWeekend = doubleRewardWeekend;
            RefreshMallPurchase();
        }

        if (mallPurchaseWeekendEnded)
        {
            endsIn = TimeSpan.Zero;
        }
        else if (doubleRewardWeekend)
        {
            endsIn = DoubleReward.GetDoubleRewardWeekendEndsIn(true);
        }
        else
        {
            endsIn = DoubleReward.GetDoubleRewardWeekendBeginningIn(true);
        }

        if (endsIn != null && DoubleReward.doubleXPParameters != null)
        {
            TimeSpan ds = endsIn.Value;
            // Negative remaining time displays as zero, while the red check below uses the
            // unclamped value.
            if (ds < TimeSpan.Zero)
            {
                ds = TimeSpan.Zero;
            }

            // Saving the colour only while it is not red keeps the warning colour from being
            // stored as the normal one.
            if (mallPurchaseWeekendTimer.color != Color.red)
            {
                mallPurchaseRemainingColor = mallPurchaseWeekendTimer.color;
            }

            if (doubleRewardWeekend || mallPurchaseWeekendEnded)
            {
                mallPurchaseWeekendTimer.text = string.Format(loc.GetLocalizedString(view__mall_landmark__weekend_ends_in__message), loc.StringFormatSeconds(ds.TotalSeconds));

                // Turns red below redWarning hours. Example: with redWarning at 2, 1.5 hours left
                // is red and 3 hours left keeps the stored colour.
                if (endsIn.Value.TotalHours < DoubleReward.doubleXPParameters.redWarning)
                {
                    mallPurchaseWeekendTimer.color = Color.red;
                }
                else
                {
                    mallPurchaseWeekendTimer.color = mallPurchaseRemainingColor;
                }
            }
            else
            {
                mallPurchaseWeekendTimer.text = string.Format(loc.GetLocalizedString(view__mall_landmark__weekend_starts_in__message), loc.StringFormatSeconds(ds.TotalSeconds));
                mallPurchaseWeekendTimer.color = mallPurchaseRemainingColor;
            }

            mallPurchaseWeekendTimer.gameObject.SetActive(true);
        }
        else
        {
            mallPurchaseWeekendTimer.gameObject.SetActive(false);
        }
    }

    #endregion UI Methods

    /// <summary>
    /// The spacers update only when the side distance is positive; at zero they keep their previous
    /// state.
    /// </summary>
    private void OnOrientationChange()
    {
        int sideDistance;
        bool isOnLeft;
        UILayoutUtils.GetSideDistanceValue(out sideDistance, out isOnLeft);

        if (sideDistance > 0)
        {
            notchOnLeftSpace.SetActive(isOnLeft);
            notchOnRightSpace.SetActive(!isOnLeft);
        }
    }
}
