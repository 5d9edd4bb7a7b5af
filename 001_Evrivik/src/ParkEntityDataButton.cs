/*
 * Shows one park entity card in a detail view and sets it up from structured data. UpdateView
 * accepts a ParkEntityDataInitializeInfo and closes at most one of the build menu, blueprint
 * selection or mall, remembering which one. It then hands the info to
 * structuredSelectionUpdateViewParameters, which copies fields and branches into blueprint or
 * regular card setup. Awake, OnEnable, TransitionIn and OnDisable manage the lifecycle: a cached
 * label and bar colour, input registration, the back button and a static colour-card event. Some
 * state is static and so shared by every instance: hasSelectedACard, coasterBrick,
 * levelRequiredString and OnColorCardSelected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Evrivik.CarbonCore.Unity.Utils;
using Evrivik.RCTM.Events.Data;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Utility;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.Views.InputSystem;
using UnityEngine;
using UnityEngine.UI;

public partial class ParkEntityDataButton : BaseView
{
    [SerializeField]
    private GameObject hud;
    [SerializeField]
    private GameObject levelGroup;
    [SerializeField]
    private Text level;
    [SerializeField]
    private Text cardName;
    [SerializeField]
    private Image parkEntityIcon;
    [SerializeField]
    private Image secondaryParkEntityIcon;
    [SerializeField]
    private Text addLabel;
    [SerializeField]
    private Text buildLabel;
    [SerializeField]
    private GameObject costGroup;
    [SerializeField]
    private Text cost;
    [SerializeField]
    private Image costIcon;
    [SerializeField]
    private Sprite costHeartSprite;
    [SerializeField]
    private Text placingLimitationLabel;
    [SerializeField]
    private Image placingLimitationBackground;
    [SerializeField]
    private Image placingLimitationAddBack;
    [SerializeField]
    private Text placingLimitationAddLabel;
    [SerializeField]
    private Text maxCountLabel;
    [SerializeField]
    private Text amount;
    [SerializeField]
    private Text copyText;
    [SerializeField]
    private GameObject gauge;
    [SerializeField]
    private Scrollbar bar;
    [SerializeField]
    private Image barHandle;
    [SerializeField]
    private Sprite barHandleGreen;
    [SerializeField]
    private Sprite barHandleBlue;
    [SerializeField]
    private Sprite barHandleYellow;
    [SerializeField]
    private GameObject markers;
    [SerializeField]
    private Image lockImage;
    [SerializeField]
    private GameObject others;
    [SerializeField]
    private Text findTheCard;
    [SerializeField]
    private Text LvlXReq;
    [SerializeField]
    private Text incomplete;
    [SerializeField]
    private Text collection;
    [SerializeField]
    private GameObject convertToCoinsParent;
    [SerializeField]
    private Text convertToCoins;
    [SerializeField]
    private Image back;
    [SerializeField]
    private Image backLegendary;
    [SerializeField]
    private Sprite backCommon;
    [SerializeField]
    private Sprite backRare;
    [SerializeField]
    private Sprite backEpic;
    [SerializeField]
    private Sprite backOther;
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
    private GameObject badge;
    [SerializeField]
    private Text coasterTypeText;
    [SerializeField]
    private GameObject header;
    [SerializeField]
    private GameObject headerBig;
    [SerializeField]
    private GameObject headerMiddle;
    [SerializeField]
    private Text rarityLabel;
    [SerializeField]
    private Text rarityText;
    [SerializeField]
    private Text cardTypeLabel;
    [SerializeField]
    private Text cardTypeText;
    [SerializeField]
    private GameObject footprint;
    [SerializeField]
    private Text sizeText;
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
    private Image miniUpgradeIcon;
    [SerializeField]
    private Image maxLevelIcon;
    [SerializeField]
    private Sprite arrowGreen;
    [SerializeField]
    private Sprite arrowBlack;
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
    private GameObject tradeButtonParent;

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
    
    [Space]
    [SerializeField]
    private Sprite enabledButton;
    [SerializeField]
    private Sprite disabledButton;
    [SerializeField]
    private Text boxLabel;
    [SerializeField]
    private Button seeCardsButton;

    [SerializeField]
    private GameObject subCardGroup;
    [SerializeField]
    private Image subCardIcon;
    [SerializeField]
    private Text subCardLabel;

    [SerializeField]
    private Image greenCheckmark;
    [SerializeField]
    private GameObject mallBadge;
    [SerializeField]
    private Text mallBadgeText;

    /// <summary>
    /// Private and without SerializeField, so Unity never fills this from the inspector; it starts
    /// null on every instance.
    /// </summary>
    private ShowTextOnButtonClick buildButtonDisabler;
    [SerializeField]
    private GameObject playerLevelGroup;

    [SerializeField]
    private Button closeButton;

    [SerializeField]
    private GameObject cardGroup;

    [SerializeField]
    private GameObject excitementGroup;
    [SerializeField]
    private GameObject intensityGroup;
    [SerializeField]
    private GameObject nauseaGroup;
    [SerializeField]
    private GameObject funGroup;
    [SerializeField]
    private GameObject foodGroup;
    [SerializeField]
    private GameObject hygieneGroup;
    [SerializeField]
    private GameObject storageGroup;
    [SerializeField]
    private GameObject durabilityGroup;
    [SerializeField]
    private GameObject capacityGroup;
    [SerializeField]
    private GameObject decorationGroup;

    [SerializeField]
    private GameObject stats;
    [SerializeField]
    private GameObject statListContentLeft;
    [SerializeField]
    private GameObject statListContentRight;

    [SerializeField]
    private Sprite UpgradeSprite;
    [SerializeField]
    private Sprite buildButtonSprite;

    [SerializeField]
    private Sprite buttonDisabledSprite;

    [SerializeField]
    private GameObject statItem;

    /// <summary>
    /// Channels are in the 0..1 range, so 0.7f on each of r, g and b is a light gray at full
    /// opacity.
    /// </summary>
    private readonly Color lightGray = new Color(0.7f,0.7f, 0.7f, 1.0f);
    /// <summary>
    /// Level text colour while the owned card is below max level; see UpdateLevelRelatedValues.
    /// </summary>
    private readonly Color blueFontColor = new Color(0.02f, 0.36f, 0.45f, 1.0f);
    /// <summary>
    /// Level text colour once the owned card is at max level, used together with the enabled
    /// Outline.
    /// </summary>
    private readonly Color yellowFontColor = new Color(0.984f, 0.765f, 0.282f, 1.0f);
    /// <summary>
    /// The three-argument Color constructor sets alpha to 1, so this red is fully opaque like the
    /// colours above.
    /// </summary>
    private readonly Color PlacingLimitationRed = new Color(1.0f, 0.27f, 0.27f);

    [SerializeField]
    private Material desaturateMaterial;

    /// <summary>
    /// NonSerialized keeps Unity from saving this public flag into the prefab, so each new instance
    /// starts with false.
    /// </summary>
    [NonSerialized]
    public bool onClickDestroy;
    

    private const string string_CurrentLength = "CurrentLength";
    private const string string_Duration = "Duration";
    private const string string_AvHeight = "AvHeight";
    private const string string_AvSpeed = "AvSpeed";
    private const string string_AvBanking = "AvBanking";
    private const string string_DropCount = "DropCount";
    private const string string_AirTimeCount = "AirTimeCount";
    private const string string_InversionCount = "InversionCount";

    public BaseCardData entity;
    public ParkEntity parkEntity;

    /// <summary>
    /// Set by structuredSelectionUpdateViewParameters: the blueprint branch copies
    /// reopenBuildMenuOnClose, and the regular branch forces true only in FairLandmarkMode.
    /// </summary>
    [System.NonSerialized]
    public bool inBuildMenu;
    [System.NonSerialized]
    public bool isDraggable;

    [System.NonSerialized]
    public bool shouldGreyedOutCard;

    [System.NonSerialized]
    public bool allowBuildCoasterPart;

    /// <summary>
    /// UpdateLevelRelatedValues does nothing while this is null.
    /// </summary>
    private Evrivik.RCTM.Cardulum.OwnedCard ownedCard;
    private int amountInBox;

    private bool allowUpgrade;
    private bool isBlueprint;

	/// <summary>
	/// Copied from info.isBlueprintSubCard only on the regular (non-blueprint) path.
	/// </summary>
	public bool isBlueprintSubcard = false;
	public int subcardCopy;
    
    [SerializeField]
    private GameObject stats_list;

	#region Seasonal Cards

	[System.NonSerialized]
	private bool resized;	// Player Selected a Regular Card
	public bool canBeResized = false;	// The Card can be Resized
	public bool forceResized = false;	// This Card should be resized. (In Case of Entire Set of Cards)
    [SerializeField]
    private string[] seasonal;
    [SerializeField]
    private GameObject[] seasonalIcon;

    [SerializeField]
    private GameObject seasonMarkers;
    [SerializeField]
    private Image[] coasterMarkers;
    [SerializeField]
    private Image blueprintMarker;

    [SerializeField]
    private Image arrowRight;
    [SerializeField]
    private Image arrowLeft;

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
    private Text yellowSashDesc;

    [SerializeField]
    private GameObject footerBlueprintText;
    [SerializeField]
    private Text blueprintText;

    [SerializeField]
    private Text creationTime;

    [SerializeField]
    private GameObject footerButtonsArea;

    [SerializeField]
    private GameObject mysteryCard;
    [SerializeField]
    private Text mysteryCardDesciption;
    #endregion

    [SerializeField]
    private PopAnim popAnim;

    [SerializeField]
    private GameObject magnifyingGlass;
	/// <summary>
	/// Static, so every instance shares one value; each Awake reloads it from the same localization
	/// key.
	/// </summary>
	private static string levelRequiredString;

    /// <summary>
    /// Cached in TransitionIn when the special insert view is active, so that view can be told it
    /// lost focus.
    /// </summary>
    private Evrivik.RCTM.Views.SpecialInsertSelectionView specialInsertView;
    
    /// <summary>
    /// Captured in Initialize only if barHandle is assigned; otherwise it stays default(Color),
    /// which is transparent black.
    /// </summary>
    private Color barHandleBaseColor;

    public Vector3 destination;

    public bool isfolded = false;

    /// <summary>
    /// Static event: every enabled instance adds its SetGreenCheckmarkVisibility in OnEnable and
    /// removes it in OnDisable. Raising it therefore reaches all enabled cards, and the pairing
    /// keeps disabled views off the list.
    /// </summary>
    private static Action<bool> OnColorCardSelected;
    //The following data must be set in case you want to use the structured entity selection for 
    //any purpose
    public class ParkEntityDataInitializeInfo
    {
        //The card being shown in the view
        public BaseCardData cardData;

        /// <summary>
        /// Copied to the view's parkEntity on both paths, and also passed to blueprint setup.
        /// </summary>
        public ParkEntity parkEntity;

        //Shows the build button,not the Add button
        public bool allowUpgrade;

        //Whether to allow showing the "build" or "Add" button to the user: its called when you 
        //open the park editor using a card pack
        public bool allowBuildCoasterPart;

        //If entity is ready to build/add to the park
        public bool isReadyToBuild;

        //Custom button text
        public string buttonText;

        //Button to call when using structced selection
        public Action<BaseCardData, string> OnButtonClickedCustom;

        //Any other type of data, this is used to signal the view if its coming from a shop or
        //the park editor, in the first case it uses labels
        public object data;

        //Is Blueprint used for the coaster or not
        public bool isBlueprint;

		//Is it a subcard (Car/Trains) from a blueprint
		public bool isBlueprintSubCard;

        /// <summary>
        /// Assigned to bpCoasterData before the blueprint branch passes it to
        /// InitializeCoasterBlueprintBigCard.
        /// </summary>
        public BlueprintCoasterData bpData;

		// show extra markers which indicates Seasonal and Permeneant Cards
		public string[] seasonalMarkers;

        /// <summary>
        /// The regular path checks these three in order mall, build menu, blueprint selection, and
        /// sets only the first true one. The flags are only ever raised, never cleared there.
        /// </summary>
        public bool reopenMallOnClose;
        public bool reopenBuildMenuOnClose;
        public bool reopenBlueprintsSelectionOnClose;

		/// <summary>
		/// Copied on the regular path only; the blueprint path ignores it.
		/// </summary>
		public int mallCardIndex;

        /// <summary>
        /// Stored in modifierCanBeAdded on the regular path.
        /// </summary>
        public bool showGreenCheckmark;
    }

    //This is called whenever the view is called by code
    public override void UpdateView(object data)
    {
        // Null input, or data of any other type, leaves the view unchanged.
        if (data != null)
        {
            //Using structured entity selection 
            if (data is ParkEntityDataInitializeInfo)
            {
                // The else-if chain removes at most one view. For example, if both the build menu
                // and the mall are active, only the build menu is removed and only
                // reopenBuildMenuOnClose is set. The flags are set before the structured update so
                // that the blueprint path can read reopenBuildMenuOnClose into inBuildMenu.
                if (ViewManager.Instance.IsActiveView(ViewID.VIEW_BUILD_MENU) == true)
                {
                    ViewManager.Instance.RemoveView(ViewID.VIEW_BUILD_MENU);
                    reopenBuildMenuOnClose = true;
                }
                else if (ViewManager.Instance.IsActiveView(ViewID.VIEW_BLUEPRINT_SELECTION_MENU) == true)
                {
                    ViewManager.Instance.RemoveView(ViewID.VIEW_BLUEPRINT_SELECTION_MENU);
                    reopenBlueprintsSelectionOnClose = true;
                }
                else if (ViewManager.Instance.IsActiveView(ViewID.Mall) == true)
                {
                    ViewManager.Instance.RemoveView(ViewID.Mall);
                    reopenMallOnClose = true;
                }

                structuredSelectionUpdateViewParameters((ParkEntityDataInitializeInfo)data);
            }
        }
    }

	/// <summary>
	/// Unity calls Awake once per instance, before the first OnEnable, so the cached label and bar
	/// colour are ready before input is registered.
	/// </summary>
	private void Awake()
	{
		Initialize();
	}

	private void Initialize()
	{
		levelRequiredString = Localization.Instance.GetLocalizedString(view__park_entity_selection__level_required);
		// Resets the static flag, which affects every instance, not only this one.
		hasSelectedACard = false;
		
		// Unity's bool conversion is false for an unassigned or destroyed Image, so the colour
		// read is skipped in that case.
		if (barHandle)
		{
			barHandleBaseColor = barHandle.color;
		}
	}

    [System.NonSerialized]
    public bool modifierCanBeAdded;

    /// <summary>
    /// Runs every time the view is enabled, which may happen many times; OnDisable undoes each step
    /// here so registrations don't pile up.
    /// </summary>
    private void OnEnable()
    {
        RegisterInputEvents();
        hasSelectedACard = false;
        OnColorCardSelected += SetGreenCheckmarkVisibility;
    }

    private IEnumerator PlayTornadoAnimCoroutine;

    /// <summary>
    /// The blueprint path uses only allowBuildCoasterPart, bpData and parkEntity, plus the reopen
    /// state already set by UpdateView. The regular path also copies allowUpgrade,
    /// showGreenCheckmark, isBlueprintSubCard, the reopen flags and mallCardIndex. Both paths
    /// overwrite bpCoasterData, isBlueprint and parkEntity, so stale values from an earlier card
    /// don't carry over.
    /// </summary>
    public void structuredSelectionUpdateViewParameters(ParkEntityDataInitializeInfo info)
    {
        bpCoasterData = info.bpData;
        isBlueprint = info.isBlueprint;
        parkEntity = info.parkEntity;

        if (isBlueprint)
        {
            allowBuildCoasterPart = info.allowBuildCoasterPart;
            // Depends on UpdateView having set reopenBuildMenuOnClose when it closed the build
            // menu. Called directly, this reflects whatever earlier call last raised that flag.
            inBuildMenu = reopenBuildMenuOnClose;

            InitializeCoasterBlueprintBigCard(info.cardData, info.parkEntity, bpCoasterData, inBuildMenu);
        }
        else
        {
            allowUpgrade = info.allowUpgrade;
            allowBuildCoasterPart = info.allowBuildCoasterPart;
            modifierCanBeAdded = info.showGreenCheckmark;
            isBlueprintSubcard = info.isBlueprintSubCard;

            if (info.reopenMallOnClose == true)
            {
                reopenMallOnClose = true;
            }
            else if (info.reopenBuildMenuOnClose == true)
            {
                reopenBuildMenuOnClose = true;
            }
            else if (info.reopenBlueprintsSelectionOnClose == true)
            {
                reopenBlueprintsSelectionOnClose = true;
            }
            
            mallCardIndex = info.mallCardIndex;
            
            // Only forces true. Outside FairLandmarkMode, inBuildMenu keeps whatever value it
            // already had.
            if (ParkEditor.GetCurrentParkState() == ParkEditor.ParkState.FairLandmarkMode)
            {
                inBuildMenu = true;
            }

            InitializePEButtonData(info.cardData);
        }
    }

    /// <summary>
    /// Plays the open sound and clears the shared selection flag. It then defocuses any active
    /// special insert view and routes the back button to UI_CloseButtonClick before the base
    /// transition starts.
    /// </summary>
    public override void TransitionIn(ViewTransitionComplete onInComplete)
    {
	    SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuOpen, 1.0f);
        hasSelectedACard = false;

        if (ViewManager.Instance.IsActiveView(ViewID.VIEW_SPECIAL_INSERT))
        {
            specialInsertView = ViewManager.Instance.GetActiveView<SpecialInsertSelectionView>(ViewID.VIEW_SPECIAL_INSERT);
            
            // GetActiveView can still return null for another type or a view that is closing, so
            // the active check alone doesn't cover this.
            if (specialInsertView != null)
            {
                specialInsertView.ViewLostFocus();
            }
        }
        
        this.OnBackButtonPressed = UI_CloseButtonClick;

        base.TransitionIn(onInComplete);
    }
    
    //This is called whenever the view is closed
    private void OnDisable()
    {
        UnregisterInputEvents();
        DeselectCard();
        hasSelectedACard = false;
        OnColorCardSelected -= SetGreenCheckmarkVisibility;
    }

    private IEnumerator updateCoroutine;

    /// <summary>
    /// Raised by UpdateView when it closes the build menu; also feeds inBuildMenu on the blueprint
    /// path.
    /// </summary>
    private bool reopenBuildMenuOnClose;
    
    private bool reopenBlueprintsSelectionOnClose;

    private bool reopenMallOnClose;
    public int mallCardIndex;
    /// <summary>
    /// Static and shared by all instances. Awake, OnEnable, TransitionIn and OnDisable on any
    /// instance reset it to false.
    /// </summary>
    private static bool hasSelectedACard;
    /// <summary>
    /// Static, so one brick reference is shared by all instances of this view.
    /// </summary>
    private static CoasterBrick coasterBrick;
    private BlueprintCoasterData bpCoasterData;

    /// <summary>
    /// Nothing changes unless the level Text and ownedCard exist and the card has levels. For a
    /// max-level card at level 5, the text turns yellow, the Outline turns on, and the
    /// card__level_max format receives 5. Below max, the text is blue, the Outline is off, and
    /// card__level is used.
    /// </summary>
    public void UpdateLevelRelatedValues(bool shouldRefreshCardAmount = false)
    {
        if (level != null && ownedCard != null)
        {
            if (ownedCard.entityData.HasLevel())
            {
                bool flag = ownedCard.IsMaxLevel();

                if (flag)
                {
                    level.color = yellowFontColor;
                }
                else
                {
                    level.color = blueFontColor;
                }

                // GetComponent returns null when there is no Outline, and the bool check skips it;
                // the colour and text still update.
                Outline outline = level.GetComponent<Outline>();
                if (outline)
                {
                    outline.enabled = flag;
                }

                level.enabled = true;

                if (flag)
                {
                    level.text = String.Format(Localization.Instance.GetLocalizedString(card__level_max), ownedCard.Level);
                }
                else
                {
                    level.text = String.Format(Localization.Instance.GetLocalizedString(card__level), ownedCard.Level);
                }

                // Sits inside the HasLevel branch, so cards without levels never get their amount
                // refreshed here, even when asked.
                if (shouldRefreshCardAmount)
                {
                    RefreshCardAmount(ownedCard.amount);
                }
            }
        }
    }

    /// <summary>
    /// Direction constants with opposite signs.
    /// </summary>
    private const int rightPage = 1;
    private const int leftPage = -1;

    private bool intialized;
    private bool leftColumnUsed;
    private bool rightColumnUsed;

    #region Bigger Card Pack
    private bool isDown;
    private IEnumerator moveCardCoroutine;
    private const float DRAGGABLE_CARD_WIDTH_DISTANCE = 0.05f;
    private const int DRAGGABLE_CARD_HEIGHT_DISTANCE = 90;
    private const float DRAGGABLE_CARD_MOVE_Y = 30f;
	private const float WAIT_TIME_NEW_CARD_SOUND = 0.3f;

    #endregion

    private bool statsAnimStart = true;
    private bool prevGaugeActivated = true;


    [System.NonSerialized]
    public System.Collections.Generic.List<CollectionButton> collectionButtons;
    private Color mallPurchaseRemainingColor;
    /// <summary>
    /// Nullable so that null can mean no previous weekend state recorded yet, which differs from a
    /// recorded false.
    /// </summary>
    private Nullable<bool> previousDoubleRewardWeekend;
    private bool mallPurchaseWeekendEnded;
    private bool isDefaultColorCard;

    /// <summary>
    /// Determines whether the currently open card belongs to a default set.
    /// Colors are default, car frames are default.
    /// </summary>
    public bool IsDefaultColorCard { get { return isDefaultColorCard; } }

    public delegate void ParkEntityDataButtonCallback();
    /// <summary>
    /// Passes the clicked button itself, so one handler can serve many cards and tell which card
    /// fired.
    /// </summary>
    public delegate void  ParkEntityDataButtonCallbackDirectly (ParkEntityDataButton button);
    private delegate bool EntityDataImageSetter(string currentLength);

    /// <summary>
    /// NonSerialized public delegate fields; they stay null until code assigns them, as nothing is
    /// loaded from the prefab.
    /// </summary>
    [System.NonSerialized]
    public ParkEntityDataButtonCallback ClickCallback;
    [System.NonSerialized]
    public ParkEntityDataButtonCallbackDirectly ClickCallbackDirectly;
}
