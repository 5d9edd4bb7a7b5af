/*
 * Drives one card tile in the card menus. It decides which overlays to show: lock, level
 * requirement, "find the card", incomplete-collection count and placing count. It also turns a
 * drag on the card into a build, a blueprint application, a shop redirect, a trading action or an
 * error popup. OnEnable subscribes to UI input; a touch near the card selects it, which starts the
 * MoveCard raise animation and adds drag and release handlers until the touch ends. OnDragHandler
 * goes through CanBuild, which answers whether building is allowed and, unless silent, shows the
 * matching error view. A static flag shared by all instances lets one card be held at a time, and
 * a static event keeps only the last chosen colour card's checkmark visible.
 */
using Copper.Utils;
using Copper.Module.ViewManagerSystem;
using DG.Tweening;
using Evrivik.RCTM;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Views;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.ParkEditor;

public class MainCardUI : BaseCardUI
{
    /// <summary>
    /// Fraction of the main camera's pixel width used as the horizontal pick radius around the
    /// card. For example, on a 1920 px wide camera a touch must land within 0.05 * 1920 = 96 px of
    /// the card's x position to select it.
    /// </summary>
    private const float DRAGGABLE_CARD_WIDTH_DISTANCE = 0.05f;
    /// <summary>
    /// Distance the drag position must pass above the card's position to trigger its action. The
    /// same value is used below and to either side to clear a pending trading confirmation.
    /// </summary>
    private const int DRAGGABLE_CARD_HEIGHT_DISTANCE = 90;
    /// <summary>
    /// Local Y offset MoveCard lifts the card by while it is held.
    /// </summary>
    private const float DRAGGABLE_CARD_MOVE_Y = 30;

    /// <summary>
    /// Localization keys handed to Localization.Instance.GetLocalizedString to build labels and
    /// error popups; the protected ones are also reachable from subclasses.
    /// </summary>
    protected static readonly string view__park_entity_selection__level_required = "view__park_entity_selection__level_required";
    protected static readonly string card__build__error__card_locked = "card__build__error__card_locked";
    protected static readonly string card__build__error__track_level_too_low = "view__build_menu__error__missing_base_track_level";
    protected static readonly string park_expansion__error__collection_incomplete_title = "park_expansion__error__collection_incomplete_title";
    protected static readonly string park_expansion__error__collection_incomplete = "park_expansion__error__collection_incomplete";
    private static readonly string card__build__error__cannot_build_coaster_pieces = "card__build__error__cannot_build_coaster_pieces";
    private static readonly string card__build__error__not_enough_money = "card__build__error__not_enough_money";
    private static readonly string card__build__error__card_placing_modifier__isactive = "card__build__error__card_placing_modifier__isactive";
    private static readonly string PARK_ENTITY_ERROR_PLACING_MAX_LEVEL_MESSAGE_ID = "card__build__error__card_placing_limitation_one";
    private static readonly string PARK_ENTITY_COASTER_MAX_LEVEL_MESSAGE_ID = "card__build__error__card_placing_limitation_coaster";
    private static readonly string PARK_ENTITY_ERROR_PLACING_MESSAGE_ID = "card__build__error__card_placing_limitation";
    private static readonly string park_editor__error__max_entities_reached = "park_editor__error__max_entities_reached";
    private static readonly string card__build__error__card_unlocked_not_owned = "card__build__error__card_unlocked_not_owned";
    private static readonly string card__build__error__card_locked__by_achievement = "card__build__error__card_locked__by_achievement";
    private static readonly string view__error__season_card_only = "view__error__season_card_only";
    private static readonly string park_expansion__error__skin_not_found = "park_expansion__error__skin_not_found";
    private static readonly string view__build_menu__error__drag_piece = "view__build_menu__error__drag_piece";
    private static readonly string view__build_menu__error__byo_placing = "view__build_menu__error__byo_placing";
    private static readonly string FacebookPhotoBoothRedirection = "popup__facebook_redirection__message_card_locked";
    /// <summary>
    /// Separates the placed count from the limit so the placing label stacks them on two lines,
    /// e.g. "2\n3".
    /// </summary>
    private static readonly string newline = "\n";
    protected static readonly string card__incomple_collection = "card__incomple_collection";
    protected static readonly string view__mall_landmark__new_card = "view__mall_landmark__new_card";

    private static readonly string view__trading_landmark__error__no_special = "view__trading_landmark__error__no_special";
    private static readonly string view__trading_landmark__error__no_card = "view__trading_landmark__error__no_card";

    private static readonly string ParkEntityCannotPlaceColor = "card__build__error__cannot_place_color";
    /// <summary>
    /// Tint of the placing label once the placed count has reached the limit and the card is not
    /// greyed out.
    /// </summary>
    private static readonly Color PlacingLimitationRed = new Color(1, 0.27f, 0.27f);
    private static readonly string card__build__error__not_enough_fame = "card__build__error__not_enough_fame";

    // Input event handling
    private static bool hasSelectedACard = false;
    /// <summary>
    /// Static, so it is shared by every enabled card. Each card subscribes its
    /// SetGreenCheckmarkVisibility(bool) overload in OnEnable, so raising the event with false
    /// hides the checkmark on all subscribed cards at once.
    /// </summary>
    private static Action<bool> OnColorCardSelected = null;

    #region Inspector and public variables

    /// <summary>
    /// Signature of ClickCallback, which receives this card's data.
    /// </summary>
    public delegate void MainCardUICallback(BaseCardData entity);

    #region Inspector
    [Header("MainCardUI")]
    [SerializeField]
    protected Text placingLimitationLabel = null;
    [SerializeField]
    protected Image placingLimitationBackground = null;
    [SerializeField]
    protected Image lockImage = null;
    [SerializeField]
    protected Text findTheCard = null;
    [SerializeField]
    protected Text LvlXReq = null;
    [SerializeField]
    protected Text incomplete = null;
    [SerializeField]
    protected Image blueprintMarker = null;
    [SerializeField]
    protected Image greenCheckmark = null;
    [SerializeField]
    private PopAnim popAnim;
    #endregion Inspector

    [NonSerialized]
    public int subcardCopy = 0;
    [NonSerialized]
    public bool isfolded = false;
    [NonSerialized]
    public Vector3 destination = Vector3.zero;
    [NonSerialized]
    public RectTransform cardRectTransform;
    /// <summary>
    /// Index into Mall.animCards; Initialize reads and clears the flag at this index to decide
    /// whether to replay the pack-open animation.
    /// </summary>
    [NonSerialized]
    public int mallCardIndex;
    /// <summary>
    /// When true, Initialize handles the card as a mall card even if the pack-open view isn't
    /// active: it checks the animation flag, swaps the find-the-card text and clears icon
    /// materials.
    /// </summary>
    [NonSerialized]
    public bool reopenMallOnClose = false;
    /// <summary>
    /// When set, a buildable card dragged upward invokes this instead of building, then shows its
    /// own green checkmark and hides the others.
    /// </summary>
    [NonSerialized]
    public MainCardUICallback ClickCallback = null;
    /// <summary>
    /// Lets CanBuild return true for this card even when it is not owned.
    /// </summary>
    [NonSerialized]
    public bool isDefaultColorCard = false;

    #endregion

    #region private fields
    /// <summary>
    /// Set on every non-deferred Initialize. The pack-open tornado replay only happens for a card
    /// that has already been initialized once; a first call clears the mall flag but sets up
    /// immediately.
    /// </summary>
    protected bool intialized;
    /// <summary>
    /// True from SelectCard until DeselectCard. OnDragHandler acts only while it is set, and
    /// MoveCard holds the card raised for as long as it stays set.
    /// </summary>
    private bool isDown;

    /// <summary>
    /// Non-null while MoveCard runs, so SelectCard never starts a second raise animation on top of
    /// a running one.
    /// </summary>
    private IEnumerator moveCardCoroutine;
    /// <summary>
    /// Non-null while the tornado animation runs, so InitializeMallCard won't start it twice.
    /// </summary>
    private IEnumerator PlayTornadoAnimCoroutine;

    #endregion

    #region MonoBehaviourCallbacks

    /// <summary>
    /// Caches the RectTransform after the base setup.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        cardRectTransform = GetComponent<RectTransform>();
    }

    /// <summary>
    /// Because hasSelectedACard is static, enabling any card clears the single-selection lock for
    /// every card, not only this one.
    /// </summary>
    void OnEnable()
    {
        RegisterInputEvents();

        // Reset card selection variable
        hasSelectedACard = false;
        OnColorCardSelected += SetGreenCheckmarkVisibility;
    }

    /// <summary>
    /// DeselectCard removes the drag and release handlers only if this card was being held; the
    /// static lock is then cleared for all cards.
    /// </summary>
    void OnDisable()
    {
        UnregisterInputEvents();
        DeselectCard();

        // Reset card selection variable
        hasSelectedACard = false;
        OnColorCardSelected -= SetGreenCheckmarkVisibility;
    }
    #endregion

    #region BaseCardUI
    /// <summary>
    /// Fills in the overlays after the base setup. For a mall or pack-open card whose animCards
    /// flag is set, the flag is cleared first. If the card was already initialized and this isn't
    /// the post-animation call, InitializeMallCard plays the tornado and calls Initialize again
    /// with afterAnim true after 0.5 s, and this pass returns early. A card whose GameObject is
    /// inactive returns without any setup, because a coroutine can't be started on it.
    /// </summary>
    public override void Initialize(BaseCardData entityData, int showLevel = 0, bool isOpeningCard = false, bool afterAnim = false)
    {
        // Unity's overloaded equality makes this true once the component has been destroyed, so no
        // field is touched on a dead card.
        if (this == null)
        {
            return;
        }

        if (reopenMallOnClose || ViewManager.Instance.IsActiveView(ViewEnum.PackOpenView))
        {
            Mall mall = LandmarksManager.Instance.Mall;
            // Checks the array's existence and length before indexing, so a mallCardIndex outside
            // the array simply skips the animation path.
            if (mall.animCards != null && mall.animCards.Length > mallCardIndex && mall.animCards[mallCardIndex])
            {
                mall.animCards[mallCardIndex] = false;
                if ((intialized) && !afterAnim)
                {
                    if (gameObject.activeSelf)
                    {
                        StartCoroutine(InitializeMallCard(entityData));
                    }
                    return;
                }
            }
        }
        intialized = true;

        base.Initialize(entityData, showLevel, isOpeningCard, afterAnim);

        // string_Custom comes from the base class; a card whose name contains it gets the
        // blueprint marker.
        if (blueprintMarker != null)
        {
            blueprintMarker.gameObject.SetActive(entityData.identificationName.Contains(string_Custom));
        }

        // Index 0 of the returned array is the placing limit; 0 or less means unlimited and hides
        // the counter. For example, a limit of 3 with 3 placed shows "3\n3" in red, or in white if
        // the card is greyed out.
        int[] card = GetPlacingLimitations(); // get the card placing limitations
        if (card[0] > 0 && ownedCard != null) // If the card has a limit to its placing number
        {
            int number = GetPlacingNumber(); // Get the actual number this card instance is placed
            placingLimitationLabel.text = number + newline + card[0]; // Set the number UI text 
            if (number >= card[0])
            {
                placingLimitationLabel.color = shouldGreyedOutCard ? Color.white : PlacingLimitationRed;
            }
            else
            {
                placingLimitationLabel.color = Color.white;
            }

            placingLimitationLabel.enabled = true;
            placingLimitationLabel.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            placingLimitationLabel.enabled = false;
            placingLimitationLabel.transform.parent.gameObject.SetActive(false);
        }

        // Formats the level-requirement text from levelUnlock, hides it and moves it onto the
        // collection label's spot. Later branches decide whether to show it.
        LvlXReq.text = string.Format(Localization.Instance.GetLocalizedString(view__park_entity_selection__level_required), entityData.levelUnlock);
        LvlXReq.enabled = false;
        LvlXReq.transform.position = collection.transform.position;

        incomplete.enabled = false;

        // Owned cards show neither lock nor hint. Unowned cards whose unlock level the player has
        // reached show "find the card". Unowned cards above the player's level show the lock and
        // the level text, except blueprint coaster cards, which never show the level text here.
        if (ownedCard != null)
        {
            lockImage.enabled = false;
            findTheCard.enabled = false;
        }
        else
        {
            if (entityData.levelUnlock <= Account.Instance.PlayerLevel)
            {
                LvlXReq.enabled = false;
                lockImage.enabled = false;
                findTheCard.enabled = true;
            }
            else
            {
                LvlXReq.enabled = !(entityData is BlueprintCoasterData);
                lockImage.enabled = true;
                findTheCard.enabled = false;
            }
        }

        incomplete.text = Localization.Instance.GetLocalizedString(card__incomple_collection);
        // Card level
        if (!entityData.HasLevel())
        {
            // Parsed as (non-colour and has an achievement unlock) or photo booth. Any photo booth
            // card therefore takes this branch regardless of its type, and shows the lock instead
            // of the hint when unowned.
            if (entityData.cardType != CardTypeEnum.Color && entityData.achievementUnlock != string.Empty || (entityData is PhotoBoothData))
            {
                findTheCard.enabled = false;
                if (ownedCard == null)
                {
                    lockImage.enabled = true;
                }
            }
            else if (entityData.cardType != CardTypeEnum.Color)
            {
                // Other level-less, non-colour cards move the level text to the incomplete label's
                // slot. An incomplete coaster also shows its owned sub-card count against its
                // recipe size and gets a desaturated icon.
                LvlXReq.transform.position = incomplete.transform.position;
                if (incomplete.enabled || entityData is BaseCoasterData && entityData is BaseCoasterData && ((BaseCoasterData)entityData).IsCoasterIncompleted())
                {
                    incomplete.enabled = true;
                    findTheCard.enabled = false;
                    collection.text = Localization.Instance.GetLocalizedString(card__incomple_collection);
                    int ownedCards = 0;
                    int totalCards = 0;
                    BaseCoasterData tempData = (BaseCoasterData)entityData;
                    ownedCards = tempData.GetOwnedSubCards();
                    totalCards = tempData.Recipe.Count;
                    // For example, 3 owned sub-cards in a 5-entry recipe fill the card__collection
                    // format with 3 and 5.
                    incomplete.text = string.Format(Localization.Instance.GetLocalizedString(card__collection), ownedCards, totalCards);
                    parkEntityIcon.material = desaturateMaterial;
                    parkEntityIcon.color = Color.white;
                }
            }
        }

        // In the second landmark popup, the hint shows the new-card wording instead.
        if (ViewManager.Instance.IsActiveView(ViewEnum.LandmarkPopup2ndDir))
        {
            if (findTheCard.enabled)
            {
                findTheCard.text = Localization.Instance.GetLocalizedString(view__mall_landmark__new_card);
            }
        }

        // Mall and pack-open cards that show the hint get the new-card wording. Their icon,
        // secondary icon, seasonal icon and coaster markers also go back to the default UI
        // material, so they aren't drawn with whatever material was set earlier.
        if (reopenMallOnClose || ViewManager.Instance.IsActiveView(ViewEnum.PackOpenView))
        {
            if (findTheCard.enabled)
            {
                findTheCard.text = Localization.Instance.GetLocalizedString(view__mall_landmark__new_card);
                parkEntityIcon.material = null;
                if (secondaryParkEntityIcon != null)
                {
                    secondaryParkEntityIcon.material = null;
                }
                seasonalIcon.material = null;
                for (int i = 0, n = coasterMarkers.Length; i < n; i++)
                {
                    Image marker = coasterMarkers[i];
                    marker.material = null;
                }
            }
        }

        // The exact type check limits this blueprint setup to plain MainCardUI instances;
        // subclasses are excluded even though they inherit this method.
        if (entityData is BlueprintCoasterData && GetType() == typeof(MainCardUI))
        {
            InitializeCoasterBlueprintPEButtonData(parkEntity, entityData, isOpeningCard);
        }

        // Colour and skin cards hide the collection label while the hint or the level requirement
        // is showing.
        if (entityData.cardType == CardTypeEnum.Color || entityData.cardType == CardTypeEnum.Skin)
        {
            if (findTheCard.enabled == true || LvlXReq.enabled == true)
            {
                collection.enabled = false;
            }
        }
    }

    /// <summary>
    /// Chooses the hint and level-text state for a blueprint coaster from its saved coaster length.
    /// Custom blueprints always hide the hint. The last three statements then hide the lock, the
    /// incomplete label and the placing counter in every case, so only the hint and level-text
    /// choices survive this method.
    /// </summary>
    public override void InitializeCoasterBlueprintPEButtonData(ParkEntity entityData, BaseCardData cardData, bool isOpeningCard)
    {
        base.InitializeCoasterBlueprintPEButtonData(entityData, cardData, isOpeningCard);
        BlueprintCoasterData blueprintData = cardData as BlueprintCoasterData;
        bool isCustom = blueprintData.identificationName.Contains(string_Custom);
        CoasterSaveData localCoasterSave = blueprintData.CoasterSaveData;
        if (localCoasterSave != null)
        {
            if (isCustom)
            {
                findTheCard.enabled = false;
            }
            else
            {
                // Minimum base-set level needed to build a coaster of the saved length, computed
                // by the base set from the blueprint's maximum length and the set's current level.
                int minLevelReq = blueprintData.BaseSet.LevelRequiredForLength(localCoasterSave.lenght, blueprintData.MaxLength, blueprintData.BaseSet.GetLevel());
                // True only if the base set is owned at or above that level. For example, a
                // minimum of 4 with an owned level of 3 gives false and locks the card.
                bool hasRequiredBaseSetLevel = blueprintData.BaseSet.ownedCard != null && !(blueprintData.BaseSet.ownedCard.Level < minLevelReq);
                if (blueprintData.levelUnlock > Account.Instance.PlayerLevel && !blueprintData.IsCardOwned())
                {
                    //player level required
                    incomplete.enabled = false;
                    LvlXReq.transform.position = collection.transform.position;
                    LvlXReq.enabled = true;

                    lockImage.enabled = true;
                    findTheCard.enabled = false;
                }
                else if (!hasRequiredBaseSetLevel)
                {
                    //missing base tracks
                    lockImage.enabled = true;
                    findTheCard.enabled = false;
                }
                else
                {
                    // With the level and the base tracks both satisfied, the hint shows only while
                    // the blueprint card itself is unowned.
                    findTheCard.enabled = blueprintData.ownedCard == null;
                }
            }
        }
        incomplete.enabled = false;
        lockImage.enabled = false;
        placingLimitationLabel.transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// In a scenario, the incomplete label uses the blue font without an outline; elsewhere it is
    /// white with the outline on.
    /// </summary>
    public override void InitializeScenarioCard()
    {
        base.InitializeScenarioCard();
        if (SystemManager.IsPlayingScenario())
        {
            incomplete.color = blueFontColor;
            incomplete.GetComponent<UnityEngine.UI.Outline>().enabled = false;
        }
        else
        {
            incomplete.color = Color.white;
            incomplete.GetComponent<UnityEngine.UI.Outline>().enabled = true;
        }
    }
    /// <summary>
    /// Water-park cards hide the incomplete label entirely.
    /// </summary>
    public override void InitializeWaterParkCard()
    {
        base.InitializeWaterParkCard();
        if (SystemManager.IsPlayingWaterPark())
        {
            incomplete.gameObject.SetActive(false);
        }
    }
    #endregion BaseCardUI

    #region Draggable card methods
    /// <summary>
    /// Always-on subscription while the card is enabled; it is how a touch on the card gets noticed
    /// and turned into a selection.
    /// </summary>
    private void RegisterInputEvents()
    {
        InputSystem.onScreenInputOnUI += OnScreenInputOnUIHandler;
    }

    private void UnregisterInputEvents()
    {
        InputSystem.onScreenInputOnUI -= OnScreenInputOnUIHandler;
    }

    /// <summary>
    /// Added by SelectCard and removed by DeselectCard, so only the held card follows drags and
    /// releases.
    /// </summary>
    private void RegisterSelectedInputEvents()
    {
        InputSystem.onUiDrag += OnDragHandler;
        InputSystem.onUiSingleTouchEnded += OnSingleTouchEndedHandler;
        // A drag that starts a build hands its touch to the park, so its release ends as a park touch.
        InputSystem.onSingleTouchEnded += OnSingleTouchEndedHandler;
    }

    private void UnregisterSelectedInputEvents()
    {
        InputSystem.onUiDrag -= OnDragHandler;
        InputSystem.onUiSingleTouchEnded -= OnSingleTouchEndedHandler;
        InputSystem.onSingleTouchEnded -= OnSingleTouchEndedHandler;
    }

    /// <summary>
    /// Selects this card when no card is held anywhere, the touch's horizontal distance from the
    /// card is under the pick radius, and the touched object is this card or one of its children.
    /// The vertical distance is not checked here.
    /// </summary>
    private void OnScreenInputOnUIHandler(GameObject target, Vector2 inputPosition)
    {
        if (!isDown && !hasSelectedACard)
        {
            if (Mathf.Abs(inputPosition.x - transform.position.x) < (DRAGGABLE_CARD_WIDTH_DISTANCE * Camera.main.pixelRect.width) && target.transform.IsChildOf(transform))
            {
                SelectCard();
            }
        }
    }

    /// <summary>
    /// Handles each drag step while this card is held. Passing 90 above the card triggers its
    /// action. Blueprint coasters go through their own chain of checks; resized or blueprint
    /// sub-cards are refused. Otherwise, once CanBuild(true) passes, the card runs the click
    /// callback, a trading step in fair-landmark mode, or a cost check followed by BuildEntity.
    /// Since this can fire on several drag steps, most error branches first check whether an error
    /// view is already open, so popups don't stack.
    /// </summary>
    private void OnDragHandler(Vector2 prevDragPos, Vector2 curDragPos)
    {
        ViewManager vm = ViewManager.Instance;
        // During a tutorial sequence a photo booth card only shows the locked error, whatever the
        // drag direction.
        if (TutorialManager.Instance.IsInSequence && entity is PhotoBoothData)
        {
            if (!vm.IsActiveView(ViewEnum.ErrorButOKView))
            {
                vm.AddView(ViewEnum.ErrorButOKView, (Localization.Instance.GetLocalizedString(card__build__error__card_locked)));
            }
            return;
        }

        if (isDraggable && gameObject.activeSelf && isDown)
        {
            if (curDragPos.y > transform.position.y + DRAGGABLE_CARD_HEIGHT_DISTANCE)
            {
                if (entity is BlueprintCoasterData)
                {
                    BlueprintCoasterData blueprintData = (BlueprintCoasterData)entity;
                    CoasterSaveData localCoasterSave = blueprintData.CoasterSaveData;
                    // Custom blueprints skip every level, ownership and completeness check and are
                    // applied at once.
                    if (blueprintData.identificationName.Contains(string_Custom))
                    {
                        UI_ApplyBlueprint();
                    }
                    else
                    {
                        // Without saved coaster data the required level is 0, so the base-track
                        // check below always passes.
                        int minLevelReq = localCoasterSave != null ? blueprintData.BaseSet.LevelRequiredForLength(localCoasterSave.lenght, blueprintData.MaxLength, blueprintData.BaseSet.GetLevel()) : 0;
                        // Checks run in a fixed order: player level, base-track level, ownership
                        // (opens the shop), completeness (opens the shop with the incomplete
                        // message), the selection view (refuses with the drag-piece error), then
                        // CanBuild.
                        if (blueprintData.levelUnlock > Account.Instance.PlayerLevel && !blueprintData.IsCardOwned())
                        {
                            ShowErrorMessage(card__build__error__card_locked, true);
                        }
                        else if (blueprintData.BaseSet.GetLevel() < minLevelReq)
                        {
                            // The text is localized and formatted here with the required level, so
                            // ShowErrorMessage is told not to localize it again.
                            ShowErrorMessage(string.Format(Localization.Instance.GetLocalizedString(card__build__error__track_level_too_low), minLevelReq), false);
                        }
                        else if (!blueprintData.IsCardOwned())
                        {
                            if (!vm.IsActiveView(ViewEnum.ErrorButOKView))
                            {
                                Wallet.Instance.GotoShop(ShopCategoryEnum.CardsPack, entity);
                            }
                        }
                        else if (blueprintData.IsCoasterIncompleted())
                        {
                            // Closes any open error view before switching to the shop with the
                            // incomplete-collection message and title.
                            if (vm.IsActiveView((ViewEnum.ErrorButOKView)))
                            {
                                vm.RemoveView((ViewEnum.ErrorButOKView));
                            }

                            Wallet.Instance.GotoShop(ShopCategoryEnum.CardsPack, entity, park_expansion__error__collection_incomplete, park_expansion__error__collection_incomplete_title);
                        }
                        else if (vm.IsActiveView(ViewEnum.BlueprintsSelectionView))
                        {
                            ShowErrorMessage(view__build_menu__error__drag_piece, true);
                        }
                        else if (CanBuild(false))
                        {
                            UI_ApplyBlueprint();
                        }
                    }
                }
                else if (isBlueprintSubcard || forceResized || resized)
                {
                    if (!vm.IsActiveView(ViewEnum.ErrorButOKView))
                    {
                        if (isBlueprintSubcard)
                        {
                            vm.AddView((ViewEnum.ErrorButOKView), (Localization.Instance.GetLocalizedString(view__build_menu__error__byo_placing)));
                        }
                        else
                        {
                            vm.AddView((ViewEnum.ErrorButOKView), (Localization.Instance.GetLocalizedString(card__build__error__cannot_build_coaster_pieces)));
                        }
                    }
                }
                else if (CanBuild(true))
                {
                    // Colour and skin cards can only be used through a click callback. Without one
                    // they show the cannot-place-colour error; with one they play the slide sound,
                    // invoke it and move the green checkmark onto this card.
                    if (entity.cardType == CardTypeEnum.Color || entity.cardType == CardTypeEnum.Skin || ClickCallback != null)
                    {
                        if (ClickCallback == null)
                        {
                            vm.AddView(ViewEnum.ErrorButOKView, (Localization.Instance.GetLocalizedString(ParkEntityCannotPlaceColor)));
                        }
                        else
                        {
                            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CardSlide);
                            ClickCallback(entity);
                            SetGreenCheckmarkVisibility();
                        }

                    }
                    else if (ParkEditor.GetCurrentParkState() == ParkEditor.ParkState.FairLandmarkMode)
                    {
                        if (vm.IsActiveView(ViewEnum.TradingCardView))
                        {
                            if (inBuildMenu)
                            {
                                if (shouldGreyedOutCard)
                                {
                                    if (entity.cardRarity == CardRarityEnum.Legendary && CardInventory.Instance.IsOwningAllCardsFromRarity(CardRarityEnum.Special, true))
                                    {
                                        if (!vm.IsActiveView(ViewEnum.ErrorButOKView))
                                        {
                                            vm.AddView((ViewEnum.ErrorButOKView), (Localization.Instance.GetLocalizedString(view__trading_landmark__error__no_special)));
                                        }
                                    }
                                    else
                                    {
                                        if (!vm.IsActiveView(ViewEnum.ErrorButOKView))
                                        {
                                            vm.AddView((ViewEnum.ErrorButOKView), (Localization.Instance.GetLocalizedString(view__trading_landmark__error__no_card)));
                                        }
                                    }
                                }
                                else
                                {
                                    vm.AddView(ViewEnum.TradingConfirmationView, entity);
                                }
                            }
                            else
                            {
                                if (vm.IsActiveView(ViewEnum.TradingConfirmationView))
                                {
                                    vm.UpdateView(ViewEnum.TradingConfirmationView, null);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Water parks charge fame instead of soft currency. If the player can't
                        // pay, the drag stops, but the error is only shown while the building view
                        // is open.
                        ulong placingCost = GetPlacingCost();
                        bool isWaterPark = SystemManager.IsPlayingWaterPark();
                        // Check card price:
                        // If the the card is owned or the player has already cardAmount, skip this check
                        if (ownedCard != null && amountInBox == 0)
                        {
                            //If the player doesn't have enough money
                            if ((!isWaterPark && !Wallet.Instance.HasEnoughSoftCurrency(placingCost)) || (isWaterPark && !Wallet.Instance.HasEnoughFameCurrency(placingCost)))
                            {
                                if (vm.IsActiveView(ViewEnum.BuildingView) && !vm.IsActiveView(ViewEnum.ErrorButOKView))
                                {
                                    if (!isWaterPark)
                                    {
                                        vm.AddView((ViewEnum.ErrorButOKView), (Localization.Instance.GetLocalizedString(card__build__error__not_enough_money)));
                                    }
                                    else
                                    {
                                        vm.AddView((ViewEnum.ErrorButOKView), (Localization.Instance.GetLocalizedString(card__build__error__not_enough_fame)));
                                    }
                                }
                                return;
                            }
                        }
                        // A visible green checkmark blocks the build and, in the building view,
                        // explains that the placing modifier is active.
                        if (greenCheckmark && greenCheckmark.gameObject.activeSelf)
                        {
                            if (vm.IsActiveView(ViewEnum.BuildingView) && !vm.IsActiveView(ViewEnum.ErrorButOKView))
                            {
                                vm.AddView((ViewEnum.ErrorButOKView), (Localization.Instance.GetLocalizedString(card__build__error__card_placing_modifier__isactive)));
                            }
                        }
                        else
                        {
                            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CardSlide);
                            BuildEntity(true, curDragPos);
                        }
                    }
                }
            }
            else if (curDragPos.y < transform.position.y - DRAGGABLE_CARD_HEIGHT_DISTANCE ||
                     curDragPos.x > transform.position.x + DRAGGABLE_CARD_HEIGHT_DISTANCE || curDragPos.x < transform.position.x - DRAGGABLE_CARD_HEIGHT_DISTANCE)
            {
                // Dragging 90 below or to either side of the card does no build; in fair-landmark
                // mode outside the build menu it only clears the trading confirmation.
                if (ParkEditor.GetCurrentParkState() == ParkEditor.ParkState.FairLandmarkMode)
                {
                    if (vm.IsActiveView(ViewEnum.TradingCardView) && !inBuildMenu)
                    {
                        if (vm.IsActiveView(ViewEnum.TradingConfirmationView))
                        {
                            vm.UpdateView(ViewEnum.TradingConfirmationView, null);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Does nothing without an assigned parkEntity. It marks the blueprint selection as changed,
    /// starts the track replacement on CoroutineRunner so it doesn't depend on this card's own
    /// coroutines, swaps the confirm and blueprint views for the building transition, and records
    /// this blueprint as the last one chosen. The cast requires entity to be a
    /// BlueprintCoasterData; both callers here call it only from that branch.
    /// </summary>
    public void UI_ApplyBlueprint()
    {
        if (parkEntity != null)
        {
            BlueprintsSelectionView.hasMadeAChange = true;
            CoroutineRunner.RunCoroutine(DoReplaceCoasterTrack());
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CardSlide);
            ViewManager vm = ViewManager.Instance;
            vm.RemoveView(ViewEnum.ConfirmBuildView);
            vm.RemoveView(ViewEnum.BuildingCoasterBlueprintView);
            vm.AddView(ViewEnum.CoasterBuildingTransition, null);
            BlueprintsSelectionView.lastSelectedBlueprint = (BlueprintCoasterData)entity;
        }
    }

    // This methods contains a delay to giveenough time for the coaster renderers to initialize when a blueprint is placed.
    private IEnumerator DoReplaceCoasterTrack()
    {
        // Dispatches the blueprint assignment for the park entity.
        CoasterBlueprintAssignationEventParameter eventParam = new CoasterBlueprintAssignationEventParameter();
        eventParam.entity = parkEntity;
        eventParam.bpData = (BlueprintCoasterData)entity;
        EventSystem.Dispatch(ParkEditorEvent.ApplyCoasterCustomBlueprint, eventParam);

        // The delay is this single frame; the transition is removed and the confirm view opens on
        // the next frame.
        yield return null;

        ViewManager vm = ViewManager.Instance;
        vm.RemoveView(ViewEnum.CoasterBuildingTransition);
        vm.AddView(ViewEnum.ConfirmBuildView, parkEntity);
        // The tutorial step is finished only when the current step's trigger is the drag-and-drop
        // one.
        if (TutorialManager.Instance.IsInStep && TutorialManager.Instance.currentTuto.triggerId == "DragAndDropSnail")
        {
            TutorialManager.Instance.FinishStep(false);
        }
    }

    /// <summary>
    /// Shows this card's checkmark without hiding the others, unlike the parameterless
    /// SetGreenCheckmarkVisibility.
    /// </summary>
    public void EnableGreenCheckmark()
    {
        if (greenCheckmark)
        {
            greenCheckmark.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Shows this card's checkmark and hides all others. The card unsubscribes itself before
    /// raising the event with false and subscribes again afterwards; without that step its own
    /// checkmark would be hidden along with the rest.
    /// </summary>
    public void SetGreenCheckmarkVisibility()
    {
        SetGreenCheckmarkVisibility(true);
        OnColorCardSelected -= SetGreenCheckmarkVisibility;
        DispatchOnColorCardSelected(false);
        OnColorCardSelected += SetGreenCheckmarkVisibility;
    }

    /// <summary>
    /// Unity's bool conversion of the Image is false when it isn't assigned or has been destroyed,
    /// so missing checkmarks are skipped.
    /// </summary>
    private void SetGreenCheckmarkVisibility(bool isOn)
    {
        if (greenCheckmark)
        {
            greenCheckmark.gameObject.SetActive(isOn);
        }
    }

    /// <summary>
    /// The null check avoids invoking the event when no card is subscribed.
    /// </summary>
    private void DispatchOnColorCardSelected(bool isOn)
    {
        if (OnColorCardSelected != null)
        {
            OnColorCardSelected(isOn);
        }
    }

    /// <summary>
    /// Any touch release ends the hold; the position is ignored.
    /// </summary>
    private void OnSingleTouchEndedHandler(Vector2 currentPosition)
    {
        DeselectCard();
    }

    /// <summary>
    /// Starts the raise animation unless one is already running, adds the drag and release
    /// handlers, and sets both the per-card and the static held flags. The static flag keeps a
    /// second card from being picked up until this one is released.
    /// </summary>
    private void SelectCard()
    {
        if (isDraggable && !hasSelectedACard)
        {
            if (moveCardCoroutine == null)
            {
                moveCardCoroutine = MoveCard();
                CoroutineRunner.RunCoroutine(moveCardCoroutine);
            }
            RegisterSelectedInputEvents();
            isDown = true;

            hasSelectedACard = true;
        }
    }

    /// <summary>
    /// Only acts if this card is held, so a release received by a card that isn't held leaves the
    /// static lock alone. Clearing isDown lets MoveCard lower the card.
    /// </summary>
    private void DeselectCard()
    {
        if (isDown)
        {
            UnregisterSelectedInputEvents();
            isDown = false;
            hasSelectedACard = false;
        }
    }

    /// <summary>
    /// Lifts the card only when a silent CanBuild(true, true) says it is buildable; otherwise it
    /// just clears its handle. The lift takes 0.1 s, the card stays up while held, and then drops
    /// back over 0.1 s to the position captured at the start. Lerp clamps its factor, so the last
    /// frame lands exactly on the target; at 60 fps each phase takes about 6 frames. The null
    /// checks on t skip the writes once the card is destroyed.
    /// </summary>
    private IEnumerator MoveCard()
    {
        if (CanBuild(true, true))
        {
            RectTransform t = GetComponent<RectTransform>();
            Vector3 startPosition = t.localPosition;
            Vector3 raisedPosition = startPosition + Vector3.up * DRAGGABLE_CARD_MOVE_Y;
            {
                float totalTime = 0.1f;
                float timeElapsed = 0.0f;
                while (timeElapsed < totalTime)
                {
                    timeElapsed += Time.deltaTime;
                    if (t)
                    {
                        t.localPosition = Vector3.Lerp(startPosition, raisedPosition, timeElapsed / totalTime);
                    }
                    yield return null;
                }
            }

            while (isDown)
            {
                yield return null;
            }

            {
                float totalTime = 0.1f;
                float timeElapsed = 0.0f;
                while (timeElapsed < totalTime)
                {
                    timeElapsed += Time.deltaTime;
                    if (t)
                    {
                        t.localPosition = Vector3.Lerp(raisedPosition, startPosition, timeElapsed / totalTime);
                    }
                    yield return null;
                }
            }
        }
        // Cleared at the end so the next SelectCard can start a fresh animation.
        moveCardCoroutine = null;
        yield return null;
    }

    /// <summary>
    /// fromBuild marks an actual build attempt, and silent suppresses every view change, so
    /// MoveCard can probe without side effects. Fair-landmark mode allows a build attempt or
    /// anything in the build menu; heliport mode allows only non-build use in the build menu.
    /// Blueprints pass unless incomplete. Owned cards pass unless they are at their placing limit
    /// or the park has reached its entity cap. Unowned cards pass only as default colour cards.
    /// </summary>
    public bool CanBuild(bool fromBuild = false, bool silent = false)
    {
        ViewManager vm = ViewManager.Instance;
        if (!silent)
        {
            vm.RemoveView(ViewEnum.ErrorButOKView);
        }

        if (ParkEditor.GetCurrentParkState() == ParkEditor.ParkState.FairLandmarkMode)
        {
            return fromBuild || inBuildMenu;
        }
        if (ParkEditor.GetCurrentParkState() == ParkEditor.ParkState.HeliportLandmarkMode)
        {
            return inBuildMenu && !fromBuild;
        }

        if (fromBuild)
        {
            if (entity is BaseCoasterPartData || entity is CoasterStationData)
            {
                if (!allowBuildCoasterPart)
                {
                    if (!silent)
                    {
                        if (!vm.IsActiveView(ViewEnum.ErrorButOKView))
                        {
                            vm.AddView((ViewEnum.ErrorButOKView), (Localization.Instance.GetLocalizedString(card__build__error__cannot_build_coaster_pieces)));
                        }
                    }
                    return false;
                }
            }
        }

        // An incomplete regular coaster never passes a build attempt; the chain falls through to
        // the final false. Its message only appears outside the coaster part menu: the locked
        // error if the player is below the train's unlock level, otherwise the shop with the
        // incomplete-collection text.
        if (fromBuild && entity is BaseCoasterData && !(entity is BlueprintCoasterData) && ((BaseCoasterData)entity).IsCoasterIncompleted())
        {
            if (!silent && allowBuildCoasterPart == false)
            {
                BaseCoasterData baseCoasterData = entity as BaseCoasterData;
                if (Account.Instance.PlayerLevel < baseCoasterData.Train.levelUnlock)
                {
                    vm.AddView((ViewEnum.ErrorButOKView), (Localization.Instance.GetLocalizedString(card__build__error__card_locked)));
                }
                else
                {
                    if (vm.IsActiveView(ViewEnum.ErrorButOKView))
                    {
                        vm.RemoveView((ViewEnum.ErrorButOKView));
                    }
                    Wallet.Instance.GotoShop(ShopCategoryEnum.CardsPack, entity, park_expansion__error__collection_incomplete, park_expansion__error__collection_incomplete_title);
                }
            }
        }
        else if (entity is BlueprintCoasterData)
        {
            if (((BlueprintCoasterData)entity).IsCoasterIncompleted() == true)
            {

                if (!silent)
                {
                    if (!vm.IsActiveView(ViewEnum.ErrorButOKView))
                    {
                        vm.AddView((ViewEnum.ErrorButOKView), (Localization.Instance.GetLocalizedString(card__build__error__cannot_build_coaster_pieces)));
                    }
                }
                return false;
            }
            else
            {
                return true;
            }
        }
        else if (ownedCard != null)
        {
            // For example, a limit of 2 with 2 already placed blocks the build. For leveled
            // entities the message depends on whether index 1 of the limits exceeds index 0.
            // Coasters and stations get their own message, and everything else gets the
            // one-placement text.
            int[] card = GetPlacingLimitations(); // get the card placing limitations
            if (fromBuild && card[0] > 0 && GetPlacingNumber() >= card[0]) // If the card has a limit to its placing number                    
            {
                if (!silent)
                {
                    if (entity.HasLevel())
                    {
                        if (card[1] > card[0])
                        {
                            if (!vm.IsActiveView(ViewEnum.ErrorButOKView))
                            {
                                vm.AddView((ViewEnum.ErrorButOKView), (Localization.Instance.GetLocalizedString(PARK_ENTITY_ERROR_PLACING_MESSAGE_ID)));
                            }
                        }
                        else
                        {
                            if (!vm.IsActiveView(ViewEnum.ErrorButOKView))
                            {
                                vm.AddView((ViewEnum.ErrorButOKView), (Localization.Instance.GetLocalizedString(PARK_ENTITY_ERROR_PLACING_MAX_LEVEL_MESSAGE_ID)));
                            }
                        }
                    }
                    else if (entity is BaseCoasterData || entity is CoasterStationData)
                    {
                        if (!vm.IsActiveView(ViewEnum.ErrorButOKView))
                        {
                            vm.AddView((ViewEnum.ErrorButOKView), (Localization.Instance.GetLocalizedString(PARK_ENTITY_COASTER_MAX_LEVEL_MESSAGE_ID)));
                        }
                    }
                    else
                    {
                        if (!vm.IsActiveView(ViewEnum.ErrorButOKView))
                        {
                            vm.AddView((ViewEnum.ErrorButOKView), (Localization.Instance.GetLocalizedString(PARK_ENTITY_ERROR_PLACING_MAX_LEVEL_MESSAGE_ID)));
                        }
                    }
                }
            }
            else if (fromBuild && ParkManager.currentPark.GetTotalParkEntitiesAmount() >= ParkDatabase.maxNumberOfEntities)
            {
                if (!silent)
                {
                    if (!vm.IsActiveView(ViewEnum.ErrorButOKView))
                    {
                        vm.AddView(ViewEnum.ErrorButOKView, Localization.Instance.GetLocalizedString(park_editor__error__max_entities_reached));
                    }
                }
            }
            else
            {
                return true;
            }
        }
        else
        {
            if (isDefaultColorCard)
            {
                return true;
            }
            if (!silent)
            {
                // Unowned cards are explained in priority order: level lock, not-owned in the
                // coaster part menu, achievement lock, photo booth social dialog, wrong season,
                // missing skin. Any other case goes to the card shop.
                if (Account.Instance.PlayerLevel < entity.levelUnlock)
                {
                    if (!vm.IsActiveView(ViewEnum.ErrorButOKView))
                    {
                        vm.AddView((ViewEnum.ErrorButOKView), (Localization.Instance.GetLocalizedString(card__build__error__card_locked)));
                    }
                }
                else if (allowBuildCoasterPart)
                {
                    if (!vm.IsActiveView(ViewEnum.ErrorButOKView))
                    {
                        vm.AddView((ViewEnum.ErrorButOKView), (Localization.Instance.GetLocalizedString(card__build__error__card_unlocked_not_owned)));
                    }
                }
                else if (!string.IsNullOrEmpty(entity.achievementUnlock))
                {
                    if (!vm.IsActiveView(ViewEnum.ErrorButOKView))
                    {
                        vm.AddView((ViewEnum.ErrorButOKView), (Localization.Instance.GetLocalizedString(card__build__error__card_locked__by_achievement)));
                    }
                }
                else if (entity is PhotoBoothData)
                {
                    // Accepting the dialog runs GoToSocialView.
                    GameDialog goSocialDialog = new GameDialog(Localization.Instance.GetLocalizedString(FacebookPhotoBoothRedirection));
                    goSocialDialog.title = Localization.Instance.GetLocalizedString(ParkEntityPhotoBoothLocked);
                    goSocialDialog.acceptButtonString = Localization.Instance.GetLocalizedString(ParkConstants.LocalizationKeyYes);
                    goSocialDialog.acceptButtonCallback = GoToSocialView;
                    vm.AddView((ViewEnum.GameDialogView), goSocialDialog);
                }
                else if (entity.seasonal != FilterEnum.None && entity.seasonal != SeasonalManager.Instance.SeasonEnum)
                {
                    if (!vm.IsActiveView(ViewEnum.ErrorButOKView))
                    {
                        vm.AddView((ViewEnum.ErrorButOKView), (Localization.Instance.GetLocalizedString(view__error__season_card_only)));
                    }
                }
                else if (entity.cardType == CardTypeEnum.Skin)
                {
                    if (!vm.IsActiveView(ViewEnum.ErrorButOKView))
                    {
                        vm.AddView((ViewEnum.ErrorButOKView), (Localization.Instance.GetLocalizedString(park_expansion__error__skin_not_found)));
                    }
                }
                else
                {
                    if (vm.IsActiveView(ViewEnum.ErrorButOKView))
                    {
                        vm.RemoveView(ViewEnum.ErrorButOKView);
                    }
                    Wallet.Instance.GotoShop(ShopCategoryEnum.CardsPack, entity);
                }
            }
        }
        return false;
    }


    /// <summary>
    /// Clears the current park selection, then takes one of three paths. In the coaster part menu
    /// it dispatches the event for the entity's kind and returns to the coaster buttons panel;
    /// other kinds dispatch nothing there, but the views still close. A drag enters the building
    /// state and starts drag-building at the drag position. Otherwise it enters the building state
    /// and starts a normal build carrying the reopen-mini-game flag.
    /// </summary>
    public void BuildEntity(bool fromDrag = false, Vector2? dragPos = null, bool reopenMiniGameOnClose = false)
    {
        //unselect the current park entity (if any)
        ParkManager.currentParkManager.UnselectCurrentParkEntity();

        //build from coaster part menu
        if (allowBuildCoasterPart)
        {
            if (entity is CoasterSpecialInsertData)
            {
                EventSystem.Dispatch(CoasterBuildingEvent.AddSpecialInsert, (CoasterSpecialInsertData)entity);
            }
            else if (entity is CoasterTrainModifierData || entity is CoasterTrainData)
            {
                EventSystem.Dispatch(CoasterBuildingEvent.ChangeTrainModifier, entity);
            }
            else if (entity is CoasterStationModifierData || entity is CoasterStationData)
            {
                EventSystem.Dispatch(CoasterBuildingEvent.ChangeStationModifier, entity);
            }

            ViewManager.Instance.RemoveView(ViewEnum.BuildingCoasterBlueprintView);
            ViewManager.Instance.RemoveView(ViewEnum.BuildingView);
            CoasterBuildingView.OpenButtonsPanel();
        }
        //drag new building
        else if (fromDrag)
        {
            ViewManager.Instance.RemoveView(ViewEnum.BlueprintsSelectionView);
            EventSystem.Dispatch(GameStateEvent.EntityBuildingState);

            DragBuildingNewParkEntityCommandStruct commandData = new DragBuildingNewParkEntityCommandStruct();
            commandData.parkEntityData = entity;

            // Without a drag position, the command's pos keeps its default value.
            if (dragPos != null)
            {
                commandData.pos = dragPos.Value;
            }
            EventSystem.Dispatch(ParkEditorEvent.DragBuildingNewParkEntity, commandData);
        }
        //base case new BuildingPE
        else
        {
            ViewManager.Instance.RemoveView(ViewEnum.BuildingCoasterBlueprintView);
            EventSystem.Dispatch(GameStateEvent.EntityBuildingState);
            BuildingNewParkEntityCommandStruct commandData = new BuildingNewParkEntityCommandStruct();
            commandData.parkEntityData = entity;
            commandData.shouldReopenMiniGamePopup = reopenMiniGameOnClose;
            EventSystem.Dispatch(ParkEditorEvent.BuildingNewParkEntity, commandData);
        }
    }

    /// <summary>
    /// The dialog's data argument is not used; it only closes the dialog and opens the social menu.
    /// </summary>
    private void GoToSocialView(object data)
    {
        ViewManager.Instance.RemoveView(ViewEnum.GameDialogView);
        ViewManager.Instance.AddView(ViewEnum.SocialMenuView);
    }

    #endregion

    #region Pack open animation
    /// <summary>
    /// Finds PopAnim on this object if it isn't assigned and starts the tornado unless one is
    /// running. After 0.5 s it re-runs Initialize with afterAnim true, which skips the animation
    /// branch. The tornado lasts about 1 / 1.1 ≈ 0.91 s, so the card's content changes partway
    /// through the spin.
    /// </summary>
    public IEnumerator InitializeMallCard(BaseCardData entityData)
    {
        if (!popAnim)
        {
            popAnim = GetComponent<PopAnim>();
        }

        if (popAnim && PlayTornadoAnimCoroutine == null)
        {
            PlayTornadoAnimCoroutine = PlayTornadoAnim(popAnim.GetComponent<RectTransform>());
            StartCoroutine(PlayTornadoAnimCoroutine);
        }
        yield return new WaitForSeconds(0.5f);

        Initialize(entityData, 0, false, true);
    }

    /// <summary>
    /// Turns the Animator off so it doesn't overwrite the transform, then drives position, scale
    /// and yaw from a shared factor before restoring the saved values and the Animator. SmoothStep
    /// runs 0 to 1, and PingPong with length 0.5 rises to 0.5 and falls back to 0. At tsum 0.5 the
    /// card is 10 units higher, 0.1 larger and turned 180 degrees; at the end it is back at rest.
    /// tsum advances 1.1 per second.
    /// </summary>
    private IEnumerator PlayTornadoAnim(RectTransform r)
    {
        if (r)
        {
            Animator animator = GetComponent<Animator>();
            if (animator)
            {
                animator.enabled = false;
            }
            float tsum = 0.0f;
            Vector3 localPosition = r.localPosition;
            Vector3 localScale = r.localScale;
            Quaternion localRotation = r.localRotation;
            while (tsum < 1f)
            {
                float t = tsum;
                float pingpong = Mathf.PingPong(Mathf.SmoothStep(0, 1, t / 1f), 0.5f);
                r.localPosition = new Vector3(localPosition.x, localPosition.y + 20 * pingpong, localPosition.z);
                r.localScale = localScale + 0.2f * pingpong * Vector3.one;
                r.localRotation = Quaternion.Euler(localRotation.eulerAngles.x, localRotation.eulerAngles.y + 360 * pingpong, localRotation.eulerAngles.z);
                yield return null;
                tsum += 1.1f * Time.deltaTime;
            }
            r.localPosition = localPosition;
            r.localScale = localScale;
            r.localRotation = localRotation;
            if (animator)
            {
                animator.enabled = true;
            }
        }
        PlayTornadoAnimCoroutine = null;
    }

    /// <summary>
    /// Scales the target up from 1 to 1.3 in about 1 / 3.5 ≈ 0.29 s, back down in about 1 / 6 ≈
    /// 0.17 s, then snaps exactly to 1 so frame-step overshoot leaves no residue.
    /// </summary>
    public static IEnumerator BigAnim(Transform target)
    {
        target.localScale = Vector3.one;
        float speed = 3.5f;

        float t = 0;
        while (t < 1f)
        {
            Vector3 localScale = (Mathf.Lerp(1f, 1.3f, t / 1f)) * Vector3.one;
            target.localScale = localScale;
            yield return null;
            t += speed * Time.deltaTime;
        }
        speed = 6f;
        t = 0;
        while (t < 1f)
        {
            Vector3 localScale = (Mathf.Lerp(1.3f, 1f, t / 1f)) * Vector3.one;
            target.localScale = localScale;
            yield return null;
            t += speed * Time.deltaTime;
        }
        target.localScale = Vector3.one;
    }
    #endregion Pack open animation

    #region Error Methods
    /// <summary>
    /// With localize false, the token is shown as already-final text, as for messages formatted
    /// before the call.
    /// </summary>
    protected void ShowErrorMessage(string token, bool localize = true)
    {
        if (localize)
        {
            ViewManager.Instance.AddView(ViewEnum.ErrorButOKView, Localization.Instance.GetLocalizedString(token));
        }
        else
        {
            ViewManager.Instance.AddView(ViewEnum.ErrorButOKView, token);
        }
    }
    #endregion  
}
