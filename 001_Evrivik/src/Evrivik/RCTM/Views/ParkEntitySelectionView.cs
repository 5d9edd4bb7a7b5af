/*
 * Runs the build-menu picker: a three-level selection of category, subcategory and filter, plus a
 * horizontally scrolling list of cards for the chosen filter. The selection, saved scroll offsets,
 * cached card order and badge counts are static, so they outlive a single instance; TransitionIn
 * and TransitionOut keep or reset them depending on the park state. Refresh resets the visible
 * frame, and one frame later DelayRefresh starts separate coroutines that lay out the category
 * column, the subcategory or filter row, the cards and the badge counts. ComputeRedBadge polls the
 * other coroutines' handles and waits until the rows it decorates are built. UpdateView routes
 * commands to SetCategory, SetSubCategory or SetFilter, and each of these clears the levels below
 * the one it changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.IAP;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
	/// <summary>
	/// A Unity view component driven by Awake, Start and LateUpdate and by the base view's
	/// transition calls. Most layout numbers below are fixed UI offsets in canvas units; the scroll
	/// area and the side column are also shifted by the screen-notch distance read from
	/// UILayoutUtils.
	/// </summary>
	public class ParkEntitySelectionView : BaseView
	{
		/// <summary>
		/// Prefix under a Resources folder used by GetImage, so an icon named "X" is loaded from
		/// "BuildMenu/X".
		/// </summary>
		private const string ICONS_PATH = "BuildMenu/";

		/// <summary>
		/// Added to the negated scroll-area width to get the starting offsetMax of the card content
		/// in ShowCards. For example, a width of 1763.2 gives -1703.2, and each card then adds its
		/// own width to that.
		/// </summary>
		private const float LIST_OFFSET_MAX_X = 60f;

		private const float FAR_MULTIPLIER = 100f;

		private const float ARROW_WIDTH = 100f;

		private const float SCROLL_THRESHOLD_MIN = 0.01f;

		private const float SCROLL_THRESHOLD_MAX = 1.01f;

		/// <summary>
		/// RefreshAnchorCard shifts this x position by half the notch distance and shrinks the
		/// width by the whole notch distance. With a 40-unit notch on the left side this gives x
		/// 162.37 and width 1723.2; on the right side it gives x 122.37 and the same width.
		/// </summary>
		private const float SCROLL_POSITION = 142.37f;

		private const float SCROLL_WIDTH = 1763.2f;

		/// <summary>
		/// Used instead of the plain scroll position and width when the anchor card is shown. This
		/// leaves room on the left for the anchor card.
		/// </summary>
		private const float SCROLL_POSITION_ANCHOR_CARD = 275.81f;

		private const float SCROLL_WIDTH_ANCHOR_CARD = 1496.37f;

		/// <summary>
		/// The anchor card's x position. It moves by the full notch distance only when the notch is
		/// on the left side.
		/// </summary>
		private const float ANCHOR_CARD_POSITION = -601.9f;

		/// <summary>
		/// Fractions of the screen width used by LateUpdate. A card whose world x divided by
		/// Screen.width is below the threshold counts as sliding under the left edge. With a
		/// 2000-pixel screen and no anchor card, that means x below about 412.
		/// </summary>
		private const float SHADOW_POSITION = 0.2062044f;

		private const float SHADOW_POSITION_ANCHOR_CARD = 0.3365435f;

		/// <summary>
		/// The shadow starts almost invisible and CrossFadeAlpha brings it to full alpha over one
		/// second, each time it turns on.
		/// </summary>
		private const float SHADOW_ALPHA_START = 0.01f;

		private const float SHADOW_ALPHA_END = 1f;

		private const float SHADOW_ALPHA_FADE_DURATION = 1f;

		/// <summary>
		/// The minimum time between laying out two consecutive row buttons. The delay loops add
		/// Time.deltaTime after each yielded frame, so at about 16.7 ms per frame each button waits
		/// two frames (0, then 0.0167, then 0.0333, which ends the loop).
		/// </summary>
		private const float DELAY = 0.025f;

		private readonly Color blueFontColor = new Color(0.02f, 0.36f, 0.45f, 1f);

		[SerializeField]
		private ScrollRect scrollRect;

		[SerializeField]
		private RectTransform cardListContent;

		[SerializeField]
		private CollectionButton collectionButton;

		[SerializeField]
		private Image backgroundBlack;

		[SerializeField]
		private Image backgroundBlue;

		[SerializeField]
		private RectTransform categoryList;

		[SerializeField]
		private ScrollRect subCategoryScroll;

		[SerializeField]
		private RectTransform subCategoryViewport;

		[SerializeField]
		private RectTransform subCategoryList;

		[SerializeField]
		private GameObject arrowLeft;

		[SerializeField]
		private GameObject arrowRight;

		[SerializeField]
		private Sprite boxBadgeSprite;

		[SerializeField]
		private Sprite upgradeBadgeSprite;

		[SerializeField]
		private Sprite redBadgeSprite;

		[SerializeField]
		private Button menuIconButton;

		[SerializeField]
		private Sprite defaultMenuIcon;

		[SerializeField]
		private Sprite parkEditorModeMenuIcon;

		[SerializeField]
		private Sprite tradingFairModeMenuIcon;

		[SerializeField]
		private Sprite heliportModeMenuIcon;

		[SerializeField]
		private Sprite wpDefaultMenuIcon;

		[SerializeField]
		private Sprite wpParkEditorModeMenuIcon;

		[SerializeField]
		private Button backButton;

		[SerializeField]
		private Image filterUpgradeOnIcon;

		[SerializeField]
		private GameObject filterUpgradeParent;

		[SerializeField]
		private Text emptyText;

		[SerializeField]
		private Image shadow;

		[SerializeField]
		private GameObject anchorCardParent;

		[SerializeField]
		private GameObject anchorCardBackground;

		[SerializeField]
		private GameObject anchorCardBackgroundCompleted;

		[SerializeField]
		private Text anchorCardName;

		[SerializeField]
		private Image anchorCardGrassImage;

		[SerializeField]
		private Image anchorCardFenceImage;

		[SerializeField]
		private Scrollbar anchorCardBar;

		[SerializeField]
		private Text anchorCardBarAmount;

		[SerializeField]
		private Text anchorCardDescription;

		[SerializeField]
		private Sprite[] fenceSprites;

		[SerializeField]
		private FilterEnum[] fenceFilters;

		[SerializeField]
		private BuildMenuCardUI peDataListElementPrefab;

		[SerializeField]
		private CategoryButton categoryButtonPrefab;

		[SerializeField]
		private CategoryButton categoryImageButtonPrefab;

		[SerializeField]
		private CategoryButton categoryImageSideButtonPrefab;

		[SerializeField]
		private Material desaturateMaterial;

		/// <summary>
		/// The current selection is static, so reopening the menu in the same park state brings
		/// back the same category, subcategory and filter. Dispose resets all three to None.
		/// </summary>
		private static CategoryEnum selectedCategory = CategoryEnum.None;

		private static SubCategoryEnum selectedSubCategory = SubCategoryEnum.None;

		private static FilterEnum selectedFilter = FilterEnum.None;

		/// <summary>
		/// Saved horizontal offsets of the subcategory or filter row and of the card content.
		/// TransitionOut stores them and the Show coroutines apply them again.
		/// </summary>
		private static float previousSubCategoryScrollPosition = 0f;

		private static float previousCardListPosition = 0f;

		/// <summary>
		/// Cached card order for the current filter. ShowCards rebuilds it when the list is null or
		/// this flag is set, and SetNeedCardsReorderingNextTime is the outside hook for setting it.
		/// </summary>
		private static bool reorderedCardsDirty = true;

		private static List<BaseCardData> reorderedCards = null;

		/// <summary>
		/// Set whenever the badge counts must be counted again. ComputeRedBadge clears all three
		/// after a full scan of the card database.
		/// </summary>
		private static bool categoryBadgesDirty = true;

		private static bool subCategoryBadgesDirty = true;

		private static bool filterBadgesDirty = true;

		/// <summary>
		/// Badge counts nested by category, then subcategory, then filter. AddRedBadges fills them.
		/// When any of them is null, ComputeRedBadge recreates all three.
		/// </summary>
		private static Dictionary<CategoryEnum, int> categoryBadges = null;

		private static Dictionary<CategoryEnum, Dictionary<SubCategoryEnum, int>> subCategoryBadges = null;

		private static Dictionary<CategoryEnum, Dictionary<SubCategoryEnum, Dictionary<FilterEnum, int>>> filterBadges = null;

		/// <summary>
		/// For each subcategory, one open or closed flag per coaster or blueprint collection,
		/// indexed in list order. ShowCards adds entries lazily: open by default for Coaster and
		/// closed for Blueprint.
		/// </summary>
		private static Dictionary<SubCategoryEnum, List<bool>> collectionOpened = new Dictionary<SubCategoryEnum, List<bool>>();

		/// <summary>
		/// The park state seen at the last TransitionOut. TransitionIn compares it with the current
		/// state and calls Dispose if they differ.
		/// </summary>
		private static global::ParkEditor.ParkState previousParkState = global::ParkEditor.ParkState.None;

		/// <summary>
		/// What the button rows were last laid out for, per instance. A null value means no layout
		/// has run yet. The Show coroutines and ComputeRedBadge compare these values with the
		/// static selection to decide whether to hide and replay the pop animation, or to wait for
		/// a rebuild.
		/// </summary>
		private Nullable<CategoryEnum> previousCategory;

		private Nullable<SubCategoryEnum> previousSubCategory;

		private Nullable<FilterEnum> previousFilter;

		/// <summary>
		/// The collection that was opened most recently. OnCollectionOpened closes it when another
		/// one opens, so at most one stays open.
		/// </summary>
		private CollectionButton currentlyOpenedCoasterCollection;

		/// <summary>
		/// The local position of the last coaster card whose collection is open. The animated path
		/// of ShowCards uses it to scroll that card into view.
		/// </summary>
		private static Vector2 lastOpenCollectionPos;

		private List<BuildMenuCardUI> cardButtons = new List<BuildMenuCardUI>();

		private List<CategoryButton> categoryButtons = new List<CategoryButton>();

		private List<CategoryButton> subCategoryButtons = new List<CategoryButton>();

		private List<CategoryButton> filterButtons = new List<CategoryButton>();

		private List<CollectionButton> coasterCollectionButtons = new List<CollectionButton>();

		/// <summary>
		/// When one of these is false, the matching Show coroutine only refreshes the highlight on
		/// its existing buttons instead of rebuilding the row. The Set methods,
		/// UI_ToggleFilterUpgrade and OnOrientationChange set them to true again.
		/// </summary>
		private bool selectedCategoryNeeded = true;

		private bool selectedSubCategoryNeeded = true;

		private bool selectedFilterNeeded = true;

		/// <summary>
		/// Baseline rect offsets captured in Awake. Each relayout goes back to them before
		/// LateUpdate applies its 100-unit arrow shifts again.
		/// </summary>
		private Vector2 subCategoryViewportOffsetMin;

		private Vector2 subCategoryViewportOffsetMax;

		private Vector2 subCategoryListOffsetMin;

		/// <summary>
		/// True while LateUpdate has moved the row's offsetMin 100 units left to make room for the
		/// left arrow. TransitionOut undoes this shift before it saves the scroll position.
		/// </summary>
		private bool arrowLeftActive;

		private bool anchorCard;

		/// <summary>
		/// The index of the selected filter within fenceFilters, which is also used as the index
		/// into fenceSprites and as the fence id given to Account.
		/// </summary>
		private int fenceId;

		/// <summary>
		/// The notch size and side reported by UILayoutUtils. It is read in Awake and again on each
		/// orientation change.
		/// </summary>
		private int distanceNotchValue;

		private bool isLandscapeLeftSide = true;

		/// <summary>
		/// Public and static. When true, only owned cards that can be upgraded pass IsInclude, and
		/// badges count upgradable cards. ShowCards overwrites it with its own parameter.
		/// </summary>
		public static bool filterUpgrade = false;

		/// <summary>
		/// A handle for each coroutine, so that any earlier run is stopped before a new one starts.
		/// Each coroutine sets its own handle to null when it finishes, and ComputeRedBadge treats
		/// a null handle as "that row is laid out".
		/// </summary>
		private IEnumerator DelayRefreshCoroutine;

		private IEnumerator ShowCardsCoroutine;

		private IEnumerator ShowCategoryCoroutine;

		private IEnumerator ShowSubCategoryCoroutine;

		private IEnumerator ShowFilterCoroutine;

		private IEnumerator ComputeRedBadgeCoroutine;

		private IEnumerator slideToSubCategoryPositionCoroutine;

		/// <summary>
		/// The value sent to the landmark-mode views so they know whether the card list is visible.
		/// </summary>
		public enum SelectionViewUIType
		{
			ShowingCards,
			NotShowingCards
		}

		/// <summary>
		/// The command read by UpdateView. A boxed value of this enum can be sent alone, or as the
		/// first element of an object array.
		/// </summary>
		public enum SelectionViewUpdateType
		{
			RefreshSelectionList,
			SetCategory,
			SetSubCategory,
			SetFilter,
			None
		}

		private static readonly string Utilities_Collector = "Utilities_Collector";

		private static readonly string CUSTOM = "Custom";

		private static readonly string STATIONPLACEMENT = "StationPlacement";

		private static readonly string UNDERSCORE = "_";

		/// <summary>
		/// Localization keys. These are passed to Localization.GetLocalizedString and never shown
		/// as they are.
		/// </summary>
		private static readonly string view__park_editor__error__no_items = "view__park_editor__error__no_items";

		private static readonly string view__trading_landmark__error__no_available = "view__trading_landmark__error__no_available";

		private static readonly string view__helicopter_landmark__error_special = "view__helicopter_landmark__error_special";

		private static readonly string view__helicopter_landmark__card_seasonal = "view__helicopter_landmark__card_seasonal";

		private static readonly string Flat_MerryGoRound = "Flat_MerryGoRound";

		/// <summary>
		/// The format for the anchor card's progress text, owned over required, for example "6 /
		/// 8".
		/// </summary>
		private static readonly string curly_zero_one = "{0} / {1}";

		private static readonly string view__build_menu__unlocked_collection = "view__build_menu__unlocked_collection";

		private static readonly string view__build_menu__fence_name = "view__build_menu__fence_name";

		private static readonly string view__build_menu__complete_collection = "view__build_menu__complete_collection";

		/// <summary>
		/// Starts a quality-settings experiment, which TransitionOut ends. A change of park state
		/// since the last close, or an active tutorial sequence, clears the static selection
		/// through Dispose, so the menu opens on the default category. The rest depends on the park
		/// state: it picks the menu icon sprite, removes or updates other views by their ids, and
		/// turns off the upgrade filter in every mode except None. It subscribes to orientation
		/// changes, and TransitionOut removes that subscription.
		/// </summary>
		public override void TransitionIn(ViewTransitionComplete onInComplete)
		{
			QualitySettings.Instance.BeginExperiment(QualitySettings.BUILD_MENU_EXPERIMENT);
			if (global::ParkEditor.GetCurrentParkState() != previousParkState)
			{
				Dispose();
			}
			if (TutorialManager.Instance.IsInSequence)
			{
				Dispose();
			}
			if (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.None)
			{
				if (SystemManager.IsPlayingWaterPark())
				{
					menuIconButton.image.sprite = wpDefaultMenuIcon;
				}
				else
				{
					menuIconButton.image.sprite = defaultMenuIcon;
				}
				ViewManager instance = ViewManager.Instance;
				instance.RemoveView(1853603354, null);
				instance.RemoveView(-113180429, null);
				instance.RemoveView(1787026596, null);
			}
			else if (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.EditorMode)
			{
				if (SystemManager.IsPlayingWaterPark())
				{
					menuIconButton.image.sprite = wpParkEditorModeMenuIcon;
				}
				else
				{
					menuIconButton.image.sprite = parkEditorModeMenuIcon;
				}
				// Editor mode includes cards by the amount available from boxes, so the order is
				// rebuilt. Setting two of the badge dictionaries to null makes ComputeRedBadge's
				// null check rebuild all three, even though the dirty flags stay as they are.
				reorderedCardsDirty = true;
				subCategoryBadges = null;
				filterBadges = null;
				filterUpgradeParent.SetActive(false);
				filterUpgrade = false;
			}
			else if (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.FairLandmarkMode)
			{
				menuIconButton.image.sprite = tradingFairModeMenuIcon;
				filterUpgradeParent.SetActive(false);
				filterUpgrade = false;
				// A selection left over from an earlier visit means cards will be visible at once,
				// so the mode view is told before the base transition runs.
				if (selectedFilter != FilterEnum.None)
				{
					ViewManager.Instance.UpdateView(1327236106, SelectionViewUIType.ShowingCards);
				}
			}
			else if (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.HeliportLandmarkMode)
			{
				menuIconButton.image.sprite = heliportModeMenuIcon;
				filterUpgradeParent.SetActive(false);
				filterUpgrade = false;
				if (selectedFilter != FilterEnum.None)
				{
					ViewManager.Instance.UpdateView(-223778784, SelectionViewUIType.ShowingCards);
				}
			}
			UILayoutUtils.OnOrientationChange += OnOrientationChange;
			base.TransitionIn(onInComplete);
		}

		/// <summary>
		/// When the upgrade filter is on, the cached order, the badge counts and the saved
		/// positions are thrown away on close. Then the park state and both scroll offsets are
		/// saved for the next TransitionIn.
		/// </summary>
		public override void TransitionOut(ViewTransitionComplete onOutComplete)
		{
			UILayoutUtils.OnOrientationChange -= OnOrientationChange;
			if (filterUpgrade)
			{
				previousCardListPosition = 0f;
				previousSubCategoryScrollPosition = 0f;
				categoryBadgesDirty = true;
				subCategoryBadgesDirty = true;
				filterBadgesDirty = true;
				categoryBadges = null;
				subCategoryBadges = null;
				filterBadges = null;
				reorderedCardsDirty = true;
				reorderedCards = null;
			}
			previousParkState = global::ParkEditor.GetCurrentParkState();
			// Removes LateUpdate's arrow shift first, so the saved offset is the unshifted one.
			// For example, -340 with the arrow active is stored as -240.
			if (arrowLeftActive)
			{
				subCategoryList.offsetMin += 100f * Vector2.right;
			}
			previousCardListPosition = cardListContent.offsetMin.x;
			previousSubCategoryScrollPosition = subCategoryList.offsetMin.x;
			// Runs through CoroutineRunner instead of this component, so the cleanup still happens
			// one frame later after the view has gone.
			CoroutineRunner.RunCoroutine(CleanMemory());
			base.TransitionOut(onOutComplete);
			QualitySettings.Instance.EndExperiment();
		}

		public override void OnBackButtonPressedCallBack()
		{
			base.OnBackButtonPressedCallBack();
			UI_CancelButton();
		}

		private IEnumerator CleanMemory()
		{
			yield return null;
			MemoryCleaner.CleanMemory();
		}

		/// <summary>
		/// Resets every static field to its initial value, so the next ComputeDefaultFilter picks
		/// the first active category again and the caches are rebuilt. It is public and static, so
		/// it can be called without an instance.
		/// </summary>
		public static void Dispose()
		{
			previousParkState = global::ParkEditor.ParkState.None;
			selectedCategory = CategoryEnum.None;
			selectedSubCategory = SubCategoryEnum.None;
			selectedFilter = FilterEnum.None;
			previousCardListPosition = 0f;
			previousSubCategoryScrollPosition = 0f;
			categoryBadgesDirty = true;
			subCategoryBadgesDirty = true;
			filterBadgesDirty = true;
			categoryBadges = null;
			subCategoryBadges = null;
			filterBadges = null;
			reorderedCardsDirty = true;
			reorderedCards = null;
		}

		/// <summary>
		/// Captures the designed offsets before any relayout changes them. The Show coroutines and
		/// LateUpdate measure their shifts from these baselines.
		/// </summary>
		private void Awake()
		{
			subCategoryViewportOffsetMin = subCategoryViewport.offsetMin;
			subCategoryViewportOffsetMax = subCategoryViewport.offsetMax;
			subCategoryListOffsetMin = subCategoryList.offsetMin;
			UILayoutUtils.GetSideDistanceValue(out distanceNotchValue, out isLandscapeLeftSide);
		}

		/// <summary>
		/// Marks all badge levels dirty so the first display counts them again, then lays out
		/// without animation.
		/// </summary>
		protected void Start()
		{
			categoryBadgesDirty = true;
			subCategoryBadgesDirty = true;
			filterBadgesDirty = true;
			Refresh(false);
		}

		/// <summary>
		/// Stops every coroutine on this component, including half-built rows and an arrow slide,
		/// and their Needed flags stay set, so the rows are rebuilt. With no category or no
		/// subcategory chosen, only the button rows show on the blue background. Once both are
		/// chosen, the back button and the card scroll area appear. The actual layout waits one
		/// frame in DelayRefresh.
		/// </summary>
		private void Refresh(bool animate = false)
		{
			StopAllCoroutines();
			emptyText.enabled = false;
			shadow.enabled = false;
			if (selectedCategory == CategoryEnum.None || selectedSubCategory == SubCategoryEnum.None)
			{
				backButton.gameObject.SetActive(false);
				backgroundBlue.gameObject.SetActive(true);
				backgroundBlack.gameObject.SetActive(false);
				scrollRect.gameObject.SetActive(false);
			}
			else
			{
				backButton.gameObject.SetActive(true);
				backgroundBlue.gameObject.SetActive(false);
				backgroundBlack.gameObject.SetActive(true);
				scrollRect.gameObject.SetActive(true);
			}
			RefreshAnchorCard();
			if (DelayRefreshCoroutine != null)
			{
				StopCoroutine(DelayRefreshCoroutine);
			}
			DelayRefreshCoroutine = DelayRefresh(animate);
			StartCoroutine(DelayRefreshCoroutine);
			// A tutorial hook. When tutorial sequence 8001 is done but 8002 is not, opening the
			// Coaster subcategory while the park has no BYO coasters dispatches the
			// station-placement tutorial event. A null list from GetAllBYOCoasters dispatches
			// nothing.
			if (TutorialManager.Instance.IsSequenceCompleted(8001) && !TutorialManager.Instance.IsSequenceCompleted(8002) && selectedSubCategory == SubCategoryEnum.Coaster)
			{
				List<ParkEntity> allBYOCoasters = ParkManager.currentPark.GetAllBYOCoasters();
				if (allBYOCoasters != null && allBYOCoasters.Count == 0)
				{
					EventSystem.Dispatch(TutorialEvent.Tutorial, STATIONPLACEMENT);
				}
			}
			// Keeps the toggle icon in step with the static flag, which ShowCards or another
			// caller may have changed.
			filterUpgradeOnIcon.gameObject.SetActive(filterUpgrade);
		}

		/// <summary>
		/// Waits one frame after Refresh, then runs ComputeDefaultFilter first, because it can
		/// change the selection that every layout coroutine below reads.
		/// </summary>
		private IEnumerator DelayRefresh(bool animate = false)
		{
			yield return null;
			ComputeDefaultFilter();
			if (ShowCategoryCoroutine != null)
			{
				StopCoroutine(ShowCategoryCoroutine);
			}
			ShowCategoryCoroutine = ShowCategory();
			StartCoroutine(ShowCategoryCoroutine);
			// The subcategory row and the filter row share subCategoryList, so only one of them is
			// built. The subcategory buttons show until a subcategory is chosen, and the filter
			// buttons show after that.
			if (selectedSubCategory == SubCategoryEnum.None)
			{
				if (ShowSubCategoryCoroutine != null)
				{
					StopCoroutine(ShowSubCategoryCoroutine);
				}
				ShowSubCategoryCoroutine = ShowSubCategory();
				StartCoroutine(ShowSubCategoryCoroutine);
			}
			else
			{
				if (ShowFilterCoroutine != null)
				{
					StopCoroutine(ShowFilterCoroutine);
				}
				ShowFilterCoroutine = ShowFilter();
				StartCoroutine(ShowFilterCoroutine);
			}
			// Run again because ComputeDefaultFilter may have just chosen a filter, which can turn
			// the anchor card on.
			RefreshAnchorCard();
			if (ShowCardsCoroutine != null)
			{
				StopCoroutine(ShowCardsCoroutine);
			}
			// Passes the static selection and cache into the shared static card-list routine.
			// Custom blueprints are excluded (false) and no park entity is given.
			ShowCardsCoroutine = ShowCards(ShowCardsCoroutine, scrollRect, cardListContent, collectionButton, peDataListElementPrefab, cardButtons, coasterCollectionButtons, selectedCategory, selectedSubCategory, selectedFilter, previousCardListPosition, reorderedCardsDirty, reorderedCards, emptyText, collectionOpened, filterUpgrade, false, null, OnCollectionOpened, animate, false);
			StartCoroutine(ShowCardsCoroutine);
			if (ComputeRedBadgeCoroutine != null)
			{
				StopCoroutine(ComputeRedBadgeCoroutine);
			}
			// Started last. It waits on the three row coroutines' handles, so it only decorates
			// buttons that already exist.
			ComputeRedBadgeCoroutine = ComputeRedBadge();
			StartCoroutine(ComputeRedBadgeCoroutine);
			DelayRefreshCoroutine = null;
		}

		/// <summary>
		/// The anchor card appears only in the main park, outside the fair and heliport modes, with
		/// a filter chosen that is listed in fenceFilters, and not for the Attraction category or
		/// the Compound subcategory. A filter marked as hidden also needs its fence unlocked. The
		/// scroll rect is then sized and moved for one layout or the other, with the notch
		/// adjustments described at the constants.
		/// </summary>
		private void RefreshAnchorCard()
		{
			anchorCard = false;
			if (SystemManager.IsPlayingMainPark() && global::ParkEditor.GetCurrentParkState() != global::ParkEditor.ParkState.FairLandmarkMode && global::ParkEditor.GetCurrentParkState() != global::ParkEditor.ParkState.HeliportLandmarkMode && selectedFilter != FilterEnum.None && selectedCategory != CategoryEnum.Attraction && selectedSubCategory != SubCategoryEnum.Compound)
			{
				for (int i = 0; i < fenceFilters.Length; i++)
				{
					if (fenceFilters[i] == selectedFilter)
					{
						anchorCard = true;
						fenceId = i;
						break;
					}
				}
			}
			// fenceId keeps its last value when no fence filter matched above. This check only
			// matters when the card was turned on.
			if (CardDatabase.IsFilterToHide(selectedCategory, selectedSubCategory, selectedFilter) && !Account.Instance.IsFenceUnlocked(fenceId))
			{
				anchorCard = false;
			}
			RectTransform scrollRectTransform = scrollRect.GetComponent<RectTransform>();
			float notchOffset = isLandscapeLeftSide ? distanceNotchValue : -distanceNotchValue;
			if (anchorCard)
			{
				scrollRectTransform.SetWidth(SCROLL_WIDTH_ANCHOR_CARD - distanceNotchValue);
				Vector2 anchoredPosition = scrollRectTransform.anchoredPosition;
				anchoredPosition.x = SCROLL_POSITION_ANCHOR_CARD + notchOffset / 2f;
				scrollRectTransform.anchoredPosition = anchoredPosition;
				// The anchor card itself moves only when there is a notch. On the right side it
				// goes back to the designed position, in case an earlier left-side layout moved
				// it.
				if (distanceNotchValue > 0)
				{
					RectTransform anchorCardTransform = anchorCardParent.GetComponent<RectTransform>();
					anchoredPosition = anchorCardTransform.anchoredPosition;
					if (isLandscapeLeftSide)
					{
						anchoredPosition.x = ANCHOR_CARD_POSITION + notchOffset;
					}
					else
					{
						anchoredPosition.x = ANCHOR_CARD_POSITION;
					}
					anchorCardTransform.anchoredPosition = anchoredPosition;
				}
				anchorCardParent.SetActive(true);
				ShowAnchorCard();
			}
			else
			{
				scrollRectTransform.SetWidth(SCROLL_WIDTH - distanceNotchValue);
				Vector2 anchoredPosition2 = scrollRectTransform.anchoredPosition;
				anchoredPosition2.x = SCROLL_POSITION + notchOffset / 2f;
				scrollRectTransform.anchoredPosition = anchoredPosition2;
				anchorCardParent.SetActive(false);
			}
		}

		/// <summary>
		/// Counts the owned cards under the selected filter. In the Color subcategory, seasonal
		/// cards are left out of the required total. For example, 10 cards with 2 seasonal and 6
		/// owned give required 8, a bar size of 0.75 and the text "6 / 8". The card shows as
		/// completed once the fence is unlocked, or once a positive required count is reached.
		/// </summary>
		private void ShowAnchorCard()
		{
			Localization instance = Localization.Instance;
			int ownedCount = 0;
			int totalCount = 0;
			int seasonalCount = 0;
			List<BaseCardData> cardsByCat = CardDatabase.GetCardsByCat(selectedCategory, selectedSubCategory, selectedFilter);
			if (cardsByCat != null)
			{
				totalCount = cardsByCat.Count;
				for (int i = 0; i < totalCount; i++)
				{
					if (cardsByCat[i].IsCardOwned())
					{
						ownedCount++;
					}
					if (selectedSubCategory == SubCategoryEnum.Color && cardsByCat[i].seasonal != FilterEnum.None)
					{
						seasonalCount++;
					}
				}
			}
			// Finds the first database entry for the selected filter, to get its display name for
			// the description.
			BuildMenuFilter buildMenuFilter = null;
			for (int j = 0; j < CardDatabase.buildMenuFilterDatabase.Count; j++)
			{
				BuildMenuFilter candidate = CardDatabase.buildMenuFilterDatabase[j];
				if (candidate.filter == selectedFilter)
				{
					buildMenuFilter = candidate;
					break;
				}
			}
			int requiredCount = totalCount - seasonalCount;
			anchorCardFenceImage.sprite = fenceSprites[fenceId];
			// Completed: normal materials, the completed background and white text, and the
			// progress bar is hidden.
			if (Account.Instance.IsFenceUnlocked(fenceId) || (requiredCount > 0 && ownedCount >= requiredCount))
			{
				anchorCardGrassImage.material = null;
				anchorCardFenceImage.material = null;
				anchorCardBackground.SetActive(false);
				anchorCardBackgroundCompleted.SetActive(true);
				anchorCardName.text = instance.GetLocalizedString(view__build_menu__unlocked_collection);
				anchorCardName.color = Color.white;
				anchorCardDescription.text = string.Format(instance.GetLocalizedString(view__build_menu__fence_name), instance.GetLocalizedString(buildMenuFilter.displayName));
				anchorCardDescription.color = Color.white;
				anchorCardBar.gameObject.SetActive(false);
				return;
			}
			// In progress: the artwork is desaturated and the text uses the blue font color.
			anchorCardGrassImage.material = desaturateMaterial;
			anchorCardFenceImage.material = desaturateMaterial;
			anchorCardBackground.SetActive(true);
			anchorCardBackgroundCompleted.SetActive(false);
			anchorCardName.text = instance.GetLocalizedString(view__build_menu__complete_collection);
			anchorCardName.color = blueFontColor;
			anchorCardDescription.text = string.Format(instance.GetLocalizedString(view__build_menu__fence_name), instance.GetLocalizedString(buildMenuFilter.displayName));
			anchorCardDescription.color = blueFontColor;
			// With no card list from the database, nothing can be counted, so the bar is hidden
			// instead of showing 0 / 0.
			if (cardsByCat != null)
			{
				anchorCardBar.gameObject.SetActive(true);
				anchorCardBar.size = (float)ownedCount / (float)requiredCount;
				anchorCardBarAmount.text = string.Format(curly_zero_one, instance.StringFormatGameCurrency(ownedCount, false), instance.StringFormatGameCurrency(requiredCount, false));
			}
			else
			{
				anchorCardBar.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// A static hook for other code. The next ShowCards call then rebuilds the cached order
		/// instead of reusing it.
		/// </summary>
		public static void SetNeedCardsReorderingNextTime()
		{
			reorderedCardsDirty = true;
		}

		/// <summary>
		/// Decides whether a card may appear in the list. The checks run in order, and the first
		/// one that fails returns false. A tutorial step can limit the list to one named card, the
		/// editor mode needs at least one copy available from a box, and the landmark modes need an
		/// owned card that is not Special, BYO or Statue. The statue filter, out-of-season cards,
		/// the upgrade filter, the collector utility in scenarios and hidden filters each add their
		/// own ownership rule. Ownership is read both from the inventory lookup and from
		/// card.ownedCard.
		/// </summary>
		public static bool IsInclude(BaseCardData card)
		{
			CardInventory instance = CardInventory.Instance;
			if (TutorialManager.Instance.IsInSequence && TutorialManager.Instance.currentTuto != null && TutorialManager.Instance.currentTuto.sequence == 39 && card.identificationName != Flat_MerryGoRound)
			{
				return false;
			}
			OwnedCard ownedCard;
			// Returns the amount available from boxes and also gives the inventory's owned card,
			// which the later statue and upgrade checks use.
			int amountAvailableFromBox = instance.GetOwnedParkEntityCardAndAmountAvailableFromBox(card.identificationName, out ownedCard);
			if (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.EditorMode && amountAvailableFromBox < 1)
			{
				return false;
			}
			if (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.FairLandmarkMode && (card.ownedCard == null || card.cardRarity == CardRarityEnum.Special || card.cardType == CardTypeEnum.BYO || card.subCategory == SubCategoryEnum.Statue))
			{
				return false;
			}
			// The heliport mode uses the fair-mode rules plus one more: a card in the Seasonal
			// subcategory must carry the single seasonal filter value allowed here.
			if (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.HeliportLandmarkMode && (card.ownedCard == null || card.cardRarity == CardRarityEnum.Special || card.cardType == CardTypeEnum.BYO || card.subCategory == SubCategoryEnum.Statue || (card.subCategory == SubCategoryEnum.Seasonal && card.seasonal != FilterEnum.Barbie)))
			{
				return false;
			}
			// Statue cards tied to an achievement appear only for the achievement's last tier. If
			// that achievement is not visible, the card must also be owned.
			if (selectedFilter == FilterEnum.Statue)
			{
				string achievementUnlock = card.achievementUnlock;
				if (achievementUnlock != null && achievementUnlock != string.Empty)
				{
					if (!AchievementDatabase.IsLastTier(achievementUnlock))
					{
						return false;
					}
					AchievementData achievementData = AchievementDatabase.GetAchievementData(achievementUnlock);
					if (achievementData != null && !achievementData.visible && ownedCard == null)
					{
						return false;
					}
				}
			}
			// Seasonal cards from another season are hidden unless they are owned. Props are
			// exempt from this rule.
			if (card.seasonal != FilterEnum.None && card.seasonal != SeasonalManager.Instance.SeasonEnum && !card.IsCardOwned() && !(card is PropData))
			{
				return false;
			}
			if (filterUpgrade)
			{
				if (ownedCard == null || !ownedCard.IsUpgradable())
				{
					return false;
				}
			}
			// Outside scenarios, or for VIP players, the collector utility shows even when not
			// owned.
			if (card.identificationName == Utilities_Collector && card.ownedCard == null && SystemManager.IsPlayingScenario() && !InAppPurchaseManager.Instance.isVIP)
			{
				return false;
			}
			if (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.None && CardDatabase.IsFilterToHide(card) && card.ownedCard == null)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Static so that other screens can reuse it with their own button pools and settings;
		/// everything it needs comes in through the parameters. The phases run in order: park the
		/// existing buttons off-screen, stop if there is no filter, rebuild the order if needed,
		/// size the content, restore or set the scroll, place one button per card, then add the
		/// collection buttons. An animated call tweens the cards into place and then runs itself
		/// again without animation or delay to settle the final layout.
		/// </summary>
		public static IEnumerator ShowCards(IEnumerator ShowCardsCoroutine, ScrollRect scrollRect, RectTransform cardListContent, CollectionButton collectionButton, BuildMenuCardUI peDataListElementPrefab, List<BuildMenuCardUI> cardButtons, List<CollectionButton> coasterCollectionButtons, CategoryEnum selectedCategory, SubCategoryEnum selectedSubCategory, FilterEnum selectedFilter, float previousCardListPosition, bool reorderedCardsDirty, List<BaseCardData> reorderedCards, Text emptyText, Dictionary<SubCategoryEnum, List<bool>> collectionOpened, bool filterUpgrade, bool showCustomBlueprint, ParkEntity parkEntity, Action<CollectionButton> OnCollectionOpenedCallback, bool animate = false, bool withoutDelay = false)
		{
			ParkEntitySelectionView.filterUpgrade = filterUpgrade;
			bool canShowBlueprintCollection = true;
			// The first card's local position. Each card moves pos along x, and parked buttons go
			// 32500 units to the right, far outside the viewport.
			Vector3 pos = 195f * Vector3.right - 225f * Vector3.up;
			Vector3 posHided = pos + 32500f * Vector3.right;
			for (int i = 0; i < cardButtons.Count; i++)
			{
				PopAnim popAnim = cardButtons[i].GetComponent<PopAnim>();
				if (popAnim != null)
				{
					popAnim.Stop();
				}
				TapAnim tapAnim = cardButtons[i].GetComponent<TapAnim>();
				if (tapAnim != null)
				{
					tapAnim.Stop();
				}
				if (!animate)
				{
					cardButtons[i].cardRectTransform.anchoredPosition = posHided;
				}
			}
			if (!animate && !withoutDelay)
			{
				for (int j = 0; j < coasterCollectionButtons.Count; j++)
				{
					coasterCollectionButtons[j].gameObject.SetActive(false);
				}
			}
			// With no filter chosen, the buttons stay parked and nothing else is built.
			if (selectedFilter == FilterEnum.None)
			{
				yield break;
			}
			// The rebuilt order has four buckets. The first bucket holds blueprint groups, BYO
			// coasters and base-set cards; then come the owned cards, then cards unlocked by
			// player level, then locked cards sorted by unlock level. For example, locked cards at
			// levels 12, 5 and 9 end up in the order 5, 9, 12.
			if (reorderedCards == null || reorderedCardsDirty)
			{
				List<BaseCardData> firstCards = new List<BaseCardData>();
				List<BaseCardData> ownedCards = new List<BaseCardData>();
				List<BaseCardData> unlockedCards = new List<BaseCardData>();
				List<BaseCardData> lockedCards = new List<BaseCardData>();
				CardInventory cardInventory = CardInventory.Instance;
				List<BaseCardData> cardsByCat = CardDatabase.GetCardsByCat(selectedCategory, selectedSubCategory, selectedFilter);
				if (cardsByCat != null)
				{
					for (int k = 0; k < cardsByCat.Count; k++)
					{
						BaseCardData cardData = cardsByCat[k];
						if (!IsInclude(cardData))
						{
							continue;
						}
						OwnedCard ownedCard = cardInventory.GetOwnedCardById(cardData.identificationName);
						// Updated for each blueprint card, so the components pushed after it
						// follow the rule for that blueprint.
						if (selectedSubCategory == SubCategoryEnum.Blueprint && cardData is BlueprintCoasterData)
						{
							canShowBlueprintCollection = CanShowCollection(cardData);
						}
						if (selectedSubCategory == SubCategoryEnum.Blueprint)
						{
							BlueprintCoasterData blueprintCoasterData = cardData as BlueprintCoasterData;
							if (blueprintCoasterData == null)
							{
								continue;
							}
							// Blueprints whose id contains "Custom" appear only when the caller
							// asks for them, and only when their save data holds a closed track.
							bool isCustom = blueprintCoasterData.identificationName.Contains(CUSTOM);
							if (isCustom && (!showCustomBlueprint || blueprintCoasterData.CoasterSaveData == null || !blueprintCoasterData.CoasterSaveData.closedTrack))
							{
								continue;
							}
							// A blueprint goes in first, followed by its components if its
							// collection may show: the BYO coaster, each special insert repeated
							// by its count (an insert with the value 3 is added three times), then
							// the station and train modifiers.
							firstCards.Add(blueprintCoasterData);
							if (!canShowBlueprintCollection)
							{
								continue;
							}
							if (blueprintCoasterData.CoasterBYO != null)
							{
								firstCards.Add(blueprintCoasterData.CoasterBYO);
							}
							if (blueprintCoasterData.SpecialInserts != null && blueprintCoasterData.SpecialInserts.Count > 0)
							{
								Dictionary<CoasterSpecialInsertData, int>.Enumerator enumerator = blueprintCoasterData.SpecialInserts.GetEnumerator();
								while (enumerator.MoveNext())
								{
									for (int copy = 0; copy < enumerator.Current.Value; copy++)
									{
										firstCards.Add(enumerator.Current.Key);
									}
								}
							}
							if (blueprintCoasterData.StationModifier != null)
							{
								firstCards.Add(blueprintCoasterData.StationModifier);
							}
							if (blueprintCoasterData.TrainModifier != null)
							{
								firstCards.Add(blueprintCoasterData.TrainModifier);
							}
						}
						else if (!(cardData is BlueprintCoasterData))
						{
							if (cardData is BYOCoasterData || cardData.cardType == CardTypeEnum.BaseSet)
							{
								firstCards.Add(cardData);
							}
							else if (ownedCard != null)
							{
								ownedCards.Add(cardData);
							}
							else if (cardData.levelUnlock > Account.Instance.PlayerLevel)
							{
								lockedCards.Add(cardData);
							}
							else
							{
								unlockedCards.Add(cardData);
							}
						}
					}
				}
				lockedCards.Sort((BaseCardData x, BaseCardData y) => x.levelUnlock.CompareTo(y.levelUnlock));
				if (reorderedCards == null)
				{
					reorderedCards = new List<BaseCardData>();
				}
				else
				{
					reorderedCards.Clear();
				}
				reorderedCards.AddRange(firstCards);
				reorderedCards.AddRange(ownedCards);
				reorderedCards.AddRange(unlockedCards);
				reorderedCards.AddRange(lockedCards);
				reorderedCardsDirty = false;
			}
			// This pass only measures the content width, and it must match the placement loop
			// below step for step, or the scroll range would not fit the cards.
			int collectionIndex = 0;
			Vector2 unfoldCardCollectionOffset2d = 357.5f * Vector2.right;
			Vector3 unfoldCardCollectionOffset3d = 357.5f * Vector3.right;
			Vector2 CardOffset2d = 325f * Vector2.right;
			Vector3 CardOffset3d = 325f * Vector3.right;
			Vector2 prevOffsetMax = cardListContent.offsetMax;
			// The content starts one scroll-area width to the left, plus the margin. A width of
			// 1763.2 gives an offsetMax.x of -1703.2.
			Vector2 offsetMaxStart = (0f - scrollRect.GetComponent<RectTransform>().GetWidth() + LIST_OFFSET_MAX_X) * Vector2.right;
			cardListContent.offsetMax = offsetMaxStart;
			// Grouping into collections is used only for Coaster and Blueprint, in the normal park
			// state, and with the upgrade filter off. Every other list uses a flat 325 units per
			// card.
			bool enableCollection = (selectedSubCategory == SubCategoryEnum.Coaster || selectedSubCategory == SubCategoryEnum.Blueprint) && global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.None && !filterUpgrade;
			if (enableCollection)
			{
				collectionOpened.TryGetValue(selectedSubCategory, out var opened);
				if (opened == null)
				{
					List<bool> newOpened = new List<bool>();
					collectionOpened[selectedSubCategory] = newOpened;
					opened = newOpened;
				}
				for (int l = 0; l < reorderedCards.Count; l++)
				{
					BaseCardData baseCardData = reorderedCards[l];
					if (selectedSubCategory == SubCategoryEnum.Blueprint && baseCardData is BlueprintCoasterData)
					{
						canShowBlueprintCollection = CanShowCollection(baseCardData);
					}
					// Each collection gets a flag the first time it is reached. collectionIndex
					// only advances at the last small card of a group, so a coaster card with no
					// small cards after it shares its index with the next group.
					if (opened.Count <= collectionIndex)
					{
						opened.Add(selectedSubCategory == SubCategoryEnum.Coaster);
					}
					// For a closed collection the cards stack. The coaster takes 48.75, each
					// following small card 32.5, and the last small card the full 325. A coaster
					// with three small cards therefore takes 48.75 + 32.5 + 32.5 + 325 = 438.75.
					if (enableCollection && canShowBlueprintCollection && collectionIndex < opened.Count && !opened[collectionIndex])
					{
						if (IsCoasterCard(selectedSubCategory, baseCardData))
						{
							cardListContent.offsetMax += 0.15f * CardOffset2d;
						}
						else if (IsSmallCard(selectedSubCategory, baseCardData))
						{
							if (IsNextCardSmall(selectedSubCategory, reorderedCards, l))
							{
								cardListContent.offsetMax += 0.1f * CardOffset2d;
							}
							else
							{
								cardListContent.offsetMax += 1f * CardOffset2d;
								collectionIndex++;
							}
						}
						else
						{
							cardListContent.offsetMax += CardOffset2d;
						}
						continue;
					}
					// For an open collection the cards fan out. The coaster takes 307.45, each
					// small card 286, and the last one 321.75. The coaster's offset from the start
					// is saved for scrolling later.
					if (IsCoasterCard(selectedSubCategory, baseCardData))
					{
						lastOpenCollectionPos = cardListContent.offsetMax - offsetMaxStart;
						cardListContent.offsetMax += 0.86f * unfoldCardCollectionOffset2d;
					}
					else if (IsSmallCard(selectedSubCategory, baseCardData))
					{
						if (IsNextCardSmall(selectedSubCategory, reorderedCards, l))
						{
							cardListContent.offsetMax += 0.8f * unfoldCardCollectionOffset2d;
						}
						else
						{
							cardListContent.offsetMax += 0.9f * unfoldCardCollectionOffset2d;
							collectionIndex++;
						}
					}
					else
					{
						cardListContent.offsetMax += CardOffset2d;
					}
				}
			}
			else
			{
				// Without collections every card is 325 wide, so 10 cards add 3250 units.
				cardListContent.offsetMax += 325f * reorderedCards.Count * Vector2.right;
			}
			if (animate)
			{
				// After a collection opens, the content scrolls so the last open coaster sits half
				// a card (162.5) from the left edge. This is clamped between 0 and the content
				// end, so a saved x of 1000 gives offsetMin.x -837.5. offsetMax moves by the same
				// amount, which keeps the width the same.
				if (CollectionButton.lastCollectionIndex > 0)
				{
					Vector2 offsetMin = cardListContent.offsetMin;
					offsetMin.x = (0f - Mathf.Clamp(lastOpenCollectionPos.x - 162.5f, 0f, cardListContent.offsetMax.x));
					cardListContent.offsetMin = offsetMin;
					Vector2 offsetMax = cardListContent.offsetMax;
					offsetMax.x += offsetMin.x;
					cardListContent.offsetMax = offsetMax;
				}
				else
				{
					Vector2 offsetMin2 = cardListContent.offsetMin;
					offsetMin2.x = 0f;
					cardListContent.offsetMin = offsetMin2;
					Vector2 offsetMax2 = cardListContent.offsetMax;
					offsetMax2.x += offsetMin2.x;
					cardListContent.offsetMax = offsetMax2;
				}
			}
			else if (!withoutDelay)
			{
				Vector2 offsetMin3 = cardListContent.offsetMin;
				offsetMin3.x = previousCardListPosition;
				cardListContent.offsetMin = offsetMin3;
				Vector2 offsetMax3 = cardListContent.offsetMax;
				offsetMax3.x += offsetMin3.x;
				cardListContent.offsetMax = offsetMax3;
			}
			// While the tweens run, the old width stays in place. The follow-up non-animated pass
			// sets the new width.
			if (animate)
			{
				cardListContent.offsetMax = prevOffsetMax;
			}
			List<BuildMenuCardUI> collectionCoasterCards = new List<BuildMenuCardUI>();
			List<int> collectionSmallCardsCounts = new List<int>();
			string previousId = null;
			int subcardCopy = 0;
			collectionIndex = 0;
			for (int i = 0; i < reorderedCards.Count; i++)
			{
				BaseCardData card = reorderedCards[i];
				if (selectedSubCategory == SubCategoryEnum.Blueprint && card is BlueprintCoasterData)
				{
					canShowBlueprintCollection = CanShowCollection(card);
				}
				// Counts consecutive copies with the same id, so an insert repeated three times
				// gets subcard numbers 1, 2 and 3.
				if (card.identificationName == previousId)
				{
					subcardCopy++;
				}
				else
				{
					subcardCopy = 1;
				}
				previousId = card.identificationName;
				BuildMenuCardUI peButton = null;
				// Buttons are pooled by index. Missing ones are created under the content and
				// added to the list, and extra ones stay parked off-screen from the first phase.
				if (i < cardButtons.Count)
				{
					peButton = cardButtons[i];
				}
				else
				{
					peButton = UnityEngine.Object.Instantiate(peDataListElementPrefab);
					peButton.transform.SetParent(cardListContent.transform, false);
					peButton.inBuildMenu = true;
					cardButtons.Add(peButton);
				}
				peButton.entity = card;
				peButton.parkEntity = parkEntity;
				TradingFairData tradingFairData = LandmarkDatabase.GetTradingFairData(card.cardRarity);
				peButton.isDraggable = true;
				if (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.FairLandmarkMode)
				{
					// In the fair mode a card is greyed out when fewer copies are owned than the
					// rarity's amountGiven, or when it is Legendary and every Special card is
					// already owned. IsInclude has already removed cards with no ownedCard in this
					// mode, which the dereference here relies on.
					peButton.shouldGreyedOutCard = !filterUpgrade && tradingFairData != null && (card.ownedCard.amount < tradingFairData.amountGiven || (card.cardRarity == CardRarityEnum.Legendary && CardInventory.Instance.IsOwningAllCardsFromRarity(CardRarityEnum.Special, true)));
				}
				else if (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.HeliportLandmarkMode)
				{
					// In the heliport mode, Legendary and Special cards, seasonal cards other than
					// the one allowed filter, and cards of one particular theme are greyed out.
					peButton.shouldGreyedOutCard = card.cardRarity == CardRarityEnum.Legendary || card.cardRarity == CardRarityEnum.Special || (card.seasonal != FilterEnum.None && card.seasonal != FilterEnum.Barbie) || card.theme == FilterEnum.Cheban;
				}
				else
				{
					peButton.shouldGreyedOutCard = false;
				}
				peButton.canBeResized = (global::ParkEditor.GetCurrentParkState() != global::ParkEditor.ParkState.FairLandmarkMode && global::ParkEditor.GetCurrentParkState() != global::ParkEditor.ParkState.HeliportLandmarkMode);
				// Animated cards tween for 0.3 s with an OutBack ease, and their target is stored
				// in destination, because the collection buttons are tweened to match it.
				// Non-animated cards snap to place.
				if (animate)
				{
					peButton.destination = pos;
					peButton.transform.DOLocalMove(pos, 0.3f).SetEase(Ease.OutBack);
				}
				else
				{
					peButton.transform.localPosition = pos;
				}
				// The sibling order follows the list, but small cards are then moved to the first
				// sibling. Earlier siblings are drawn behind later ones in Unity UI, so the
				// stacked small cards sit under their coaster.
				peButton.transform.SetSiblingIndex(i);
				peButton.forceResized = false;
				peButton.isBlueprintSubcard = false;
				peButton.isfolded = false;
				if (enableCollection)
				{
					// This uses the same step sizes as the width pass. Small cards in a closed
					// group are also marked folded and force-resized, and each small card adds one
					// to the count of the last coaster group.
					if (enableCollection && canShowBlueprintCollection && collectionIndex < collectionOpened[selectedSubCategory].Count && !collectionOpened[selectedSubCategory][collectionIndex])
					{
						if (IsCoasterCard(selectedSubCategory, card))
						{
							pos += 0.15f * CardOffset3d;
							collectionCoasterCards.Add(peButton);
							collectionSmallCardsCounts.Add(0);
						}
						else if (IsSmallCard(selectedSubCategory, card))
						{
							peButton.forceResized = true;
							peButton.isfolded = true;
							collectionSmallCardsCounts[collectionSmallCardsCounts.Count - 1]++;
							if (IsNextCardSmall(selectedSubCategory, reorderedCards, i))
							{
								pos += 0.1f * CardOffset3d;
							}
							else
							{
								pos += 1f * CardOffset3d;
								collectionIndex++;
							}
							if (selectedSubCategory == SubCategoryEnum.Blueprint)
							{
								peButton.isBlueprintSubcard = true;
								peButton.subcardCopy = subcardCopy;
							}
							peButton.transform.SetAsFirstSibling();
						}
						else
						{
							pos += CardOffset3d;
						}
					}
					else if (IsCoasterCard(selectedSubCategory, card))
					{
						lastOpenCollectionPos = pos;
						pos += 0.86f * unfoldCardCollectionOffset3d;
						collectionCoasterCards.Add(peButton);
						collectionSmallCardsCounts.Add(0);
					}
					else if (enableCollection && IsSmallCard(selectedSubCategory, card))
					{
						peButton.forceResized = true;
						collectionSmallCardsCounts[collectionSmallCardsCounts.Count - 1]++;
						if (IsNextCardSmall(selectedSubCategory, reorderedCards, i))
						{
							pos += 0.8f * unfoldCardCollectionOffset3d;
						}
						else
						{
							pos += 0.9f * unfoldCardCollectionOffset3d;
							collectionIndex++;
						}
						if (selectedSubCategory == SubCategoryEnum.Blueprint)
						{
							peButton.isBlueprintSubcard = true;
							peButton.subcardCopy = subcardCopy;
						}
						peButton.transform.SetAsFirstSibling();
					}
					else
					{
						pos += CardOffset3d;
					}
				}
				else
				{
					pos += CardOffset3d;
				}
				peButton.name = peDataListElementPrefab.name + UNDERSCORE + card.identificationName;
				peButton.Initialize(card);
				// In a normal, non-animated pass each card replays its pop animation and then
				// yields a frame, so the cards appear one per frame. The pass with no delay places
				// them all at once.
				if (!animate && !withoutDelay)
				{
					PopAnim buttonPopAnim = peButton.GetComponent<PopAnim>();
					if (buttonPopAnim != null)
					{
						buttonPopAnim.UpdatePosition(true);
						buttonPopAnim.Replay();
					}
					yield return null;
				}
			}
			// One collection button is placed for each coaster group that has at least one small
			// card; groups without any are skipped, so buttons are indexed by group order. Each
			// button sits at its coaster's position plus (-195, 225), which cancels the first
			// card's (195, -225) start and puts it at the card's corner. The button gets the
			// shared open flags and its small-card count minus one.
			if (enableCollection && collectionButton != null)
			{
				collectionIndex = 0;
				for (int j = 0; j < collectionCoasterCards.Count; j++)
				{
					BuildMenuCardUI coasterCard = collectionCoasterCards[j];
					int smallCardsCount = collectionSmallCardsCounts[j];
					if (smallCardsCount <= 0)
					{
						continue;
					}
					if (collectionIndex < coasterCollectionButtons.Count)
					{
						coasterCollectionButtons[collectionIndex].gameObject.SetActive(true);
					}
					else
					{
						CollectionButton newCollectionButton = UnityEngine.Object.Instantiate(collectionButton);
						newCollectionButton.OnCollectionOpenedCallback = OnCollectionOpenedCallback;
						newCollectionButton.transform.SetParent(cardListContent.transform, false);
						coasterCollectionButtons.Add(newCollectionButton);
					}
					CollectionButton currentCollectionButton = coasterCollectionButtons[collectionIndex];
					currentCollectionButton.transform.localPosition = coasterCard.transform.localPosition + new Vector3(-195f, 225f, 0f);
					currentCollectionButton.collectionOpened = collectionOpened;
					currentCollectionButton.selectedCategory = selectedCategory;
					currentCollectionButton.selectedSubCategory = selectedSubCategory;
					currentCollectionButton.selectedFilter = selectedFilter;
					currentCollectionButton.collectionIndex = collectionIndex;
					currentCollectionButton.SetPlusCount(smallCardsCount - 1);
					currentCollectionButton.SetOpenClose(collectionOpened[selectedSubCategory][collectionIndex]);
					currentCollectionButton.Refresh();
					if (animate)
					{
						currentCollectionButton.transform.DOLocalMove(coasterCard.destination + new Vector3(-195f, 225f, 0f), 0.3f).SetEase(Ease.OutBack);
					}
					collectionIndex++;
				}
			}
			// Shows the empty message only when a list was built and nothing passed IsInclude.
			if (emptyText != null && reorderedCards != null && reorderedCards.Count == 0)
			{
				emptyText.enabled = true;
			}
			// After the 0.3 s tween and one more frame, the layout is rebuilt without animation or
			// delay, so positions, widths and collection buttons end up settled.
			if (animate)
			{
				yield return new WaitForSeconds(0.3f);
				yield return null;
				yield return CoroutineRunner.RunCoroutine(ShowCards(ShowCardsCoroutine, scrollRect, cardListContent, collectionButton, peDataListElementPrefab, cardButtons, coasterCollectionButtons, selectedCategory, selectedSubCategory, selectedFilter, previousCardListPosition, reorderedCardsDirty, reorderedCards, emptyText, collectionOpened, filterUpgrade, showCustomBlueprint, parkEntity, OnCollectionOpenedCallback, false, true));
			}
			ShowCardsCoroutine = null;
		}

		/// <summary>
		/// Custom blueprints can always expand. Other blueprints need the blueprint and its base
		/// set to be owned and to have save data. They must also be unlocked by level or owned, and
		/// the base set's level must reach the level required for the saved track length. Callers
		/// pass only BlueprintCoasterData, and the cast relies on that.
		/// </summary>
		private static bool CanShowCollection(BaseCardData card)
		{
			BlueprintCoasterData blueprintCoasterData = card as BlueprintCoasterData;
			if (!blueprintCoasterData.identificationName.Contains(CUSTOM))
			{
				if (blueprintCoasterData.ownedCard != null && blueprintCoasterData.BaseSet.ownedCard != null)
				{
					CoasterSaveData coasterSaveData = blueprintCoasterData.CoasterSaveData;
					if (coasterSaveData != null)
					{
						int requiredLevel = blueprintCoasterData.BaseSet.LevelRequiredForLength(coasterSaveData.lenght, blueprintCoasterData.MaxLength, blueprintCoasterData.BaseSet.GetLevel());
						return (blueprintCoasterData.levelUnlock <= Account.Instance.PlayerLevel || blueprintCoasterData.IsCardOwned()) && blueprintCoasterData.BaseSet.ownedCard.Level >= requiredLevel;
					}
					return false;
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// The coaster card that heads a collection is the coaster in the Coaster subcategory, or
		/// the blueprint in the Blueprint subcategory.
		/// </summary>
		private static bool IsCoasterCard(SubCategoryEnum selectedSubCategory, BaseCardData card)
		{
			if (card is BaseCoasterData && selectedSubCategory == SubCategoryEnum.Coaster)
			{
				return true;
			}
			if (card is BlueprintCoasterData && selectedSubCategory == SubCategoryEnum.Blueprint)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// The cards folded under a head card are base-set cards in the Coaster subcategory, and
		/// every other card in the Blueprint subcategory.
		/// </summary>
		private static bool IsSmallCard(SubCategoryEnum selectedSubCategory, BaseCardData card)
		{
			if (!IsCoasterCard(selectedSubCategory, card) && (card.cardType == CardTypeEnum.BaseSet || selectedSubCategory == SubCategoryEnum.Blueprint))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns false at the end of the list, so the last card of the list always closes its
		/// group.
		/// </summary>
		private static bool IsNextCardSmall(SubCategoryEnum selectedSubCategory, List<BaseCardData> cards, int index)
		{
			if (index + 1 < cards.Count && IsSmallCard(selectedSubCategory, cards[index + 1]))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Fills in missing levels of the selection. With no category, it takes the category of the
		/// first active entry and returns, leaving the subcategory for the player to pick. When a
		/// category and subcategory are chosen but no filter, it takes the first active filter that
		/// is not empty, falling back to the first matching filter. For example, filters A (empty)
		/// and B (not empty) give A as the fallback, then B, which ends the loop.
		/// </summary>
		private void ComputeDefaultFilter()
		{
			if (selectedCategory == CategoryEnum.None)
			{
				for (int i = 0; i < CardDatabase.buildMenuFilterDatabase.Count; i++)
				{
					BuildMenuFilter buildMenuFilter = CardDatabase.buildMenuFilterDatabase[i];
					if (buildMenuFilter.isActive)
					{
						selectedCategory = buildMenuFilter.category;
						selectedSubCategory = SubCategoryEnum.None;
						selectedFilter = FilterEnum.None;
						return;
					}
				}
			}
			if (selectedCategory != CategoryEnum.None && selectedSubCategory != SubCategoryEnum.None && selectedFilter == FilterEnum.None)
			{
				for (int j = 0; j < CardDatabase.buildMenuFilterDatabase.Count; j++)
				{
					BuildMenuFilter filterEntry = CardDatabase.buildMenuFilterDatabase[j];
					if (filterEntry.isActive && selectedCategory == filterEntry.category && selectedSubCategory == filterEntry.subCategory && filterEntry.filter != FilterEnum.None)
					{
						if (!CardDatabase.IsFilterEmpty(filterEntry.category, filterEntry.subCategory, filterEntry.filter))
						{
							selectedFilter = filterEntry.filter;
							break;
						}
						if (selectedFilter == FilterEnum.None)
						{
							selectedFilter = filterEntry.filter;
						}
					}
				}
			}
		}

		/// <summary>
		/// Loads a sprite from Resources under the build-menu prefix; Resources.Load gives null
		/// when no such asset exists.
		/// </summary>
		public Sprite GetImage(string image)
		{
			Sprite result = Resources.Load<Sprite>(ICONS_PATH + image);
			return result;
		}

		/// <summary>
		/// Builds the vertical category column from bottom to top. The entries are iterated in
		/// reverse and each step adds 155 units, so the first database entry ends up at the top.
		/// The selected, non-empty category gets 30 extra units above and below. The buttons pop in
		/// only on the first layout, and later runs just move them.
		/// </summary>
		private IEnumerator ShowCategory()
		{
			if (selectedCategoryNeeded)
			{
				if (CardDatabase.buildMenuFilterDatabase != null)
				{
					// Moves the column right by the notch distance only when the notch is on the
					// left side.
					float offsetNotch = (isLandscapeLeftSide ? ((float)distanceNotchValue) : 0f);
					Vector3 pos = offsetNotch * Vector3.right - 190f * Vector3.up;
					Vector3 posHided = pos + 15500f * Vector3.right;
					if (!previousCategory.HasValue || previousCategory == CategoryEnum.None)
					{
						for (int j = 0; j < categoryButtons.Count; j++)
						{
							PopAnim popAnim = categoryButtons[j].GetComponent<PopAnim>();
							if (popAnim != null)
							{
								popAnim.Stop();
							}
							TapAnim tapAnim = categoryButtons[j].GetComponent<TapAnim>();
							if (tapAnim != null)
							{
								tapAnim.Stop();
							}
							categoryButtons[j].CategoryRectTransform.anchoredPosition = posHided;
						}
					}
					int count = 0;
					List<BuildMenuFilter> category = new List<BuildMenuFilter>();
					for (int i = 0; i < CardDatabase.buildMenuFilterDatabase.Count; i++)
					{
						BuildMenuFilter buildMenuFilter = CardDatabase.buildMenuFilterDatabase[i];
						// A top-level category entry is one with a category set but no subcategory
						// and no filter.
						if (buildMenuFilter.isActive && buildMenuFilter.category != CategoryEnum.None && buildMenuFilter.subCategory == SubCategoryEnum.None && buildMenuFilter.filter == FilterEnum.None)
						{
							category.Add(buildMenuFilter);
							count++;
						}
					}
					int buttonCount = 0;
					for (int b = category.Count - 1; b >= 0; b--)
					{
						BuildMenuFilter categoryFilter = category[b];
						CategoryButton categoryButton = null;
						if (buttonCount < categoryButtons.Count)
						{
							categoryButton = categoryButtons[buttonCount];
						}
						else
						{
							categoryButton = UnityEngine.Object.Instantiate(categoryImageSideButtonPrefab);
							categoryButton.transform.SetParent(categoryList, false);
							categoryButton.SetImageVisible(true);
							categoryButton.SetNameVisible(true);
							categoryButtons.Add(categoryButton);
						}
						// The badge sprite shows what is being counted: upgrades, cards available
						// from boxes, or new cards. The landmark modes hide the badge object.
						if (filterUpgrade)
						{
							categoryButton.redBadge.gameObject.GetComponentInChildren<Image>().sprite = upgradeBadgeSprite;
						}
						else if (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.EditorMode)
						{
							categoryButton.redBadge.gameObject.GetComponentInChildren<Image>().sprite = boxBadgeSprite;
						}
						else if (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.FairLandmarkMode || global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.HeliportLandmarkMode)
						{
							categoryButton.redBadge.gameObject.SetActive(false);
						}
						else
						{
							categoryButton.redBadge.gameObject.GetComponentInChildren<Image>().sprite = redBadgeSprite;
						}
						categoryButton.name = categoryButtonPrefab.name + UNDERSCORE + categoryFilter.category;
						categoryButton.buildMenuCategory = new BuildMenuFilter(categoryFilter);
						categoryButton.selectionView = this;
						// Badges stay hidden until ComputeRedBadge sets them, when the counts are
						// stale or on the first layout.
						if (categoryBadgesDirty || !previousCategory.HasValue || previousCategory == CategoryEnum.None)
						{
							categoryButton.redBadge.SetActive(false);
						}
						// Emptiness is only checked outside the normal state or in scenarios. In
						// the normal main park a button keeps the isEmpty value it already had.
						if (global::ParkEditor.GetCurrentParkState() != global::ParkEditor.ParkState.None || SystemManager.IsPlayingScenario())
						{
							categoryButton.isEmpty = CardDatabase.IsCategoryEmpty(categoryFilter.category);
						}
						categoryButton.SetImage(GetImage(categoryFilter.icon));
						categoryButton.Refresh(categoryButton.buildMenuCategory.category == selectedCategory);
						bool canSelectCategory = categoryFilter.category == selectedCategory && !categoryButton.isEmpty;
						if (canSelectCategory)
						{
							pos += 30f * Vector3.up;
						}
						categoryButton.transform.localPosition = pos;
						pos += 155f * Vector3.up;
						if (canSelectCategory)
						{
							pos += 30f * Vector3.up;
						}
						PopAnim buttonPopAnim = categoryButton.GetComponent<PopAnim>();
						if (buttonPopAnim != null)
						{
							buttonPopAnim.UpdatePosition(true);
							if (!previousCategory.HasValue || previousCategory == CategoryEnum.None)
							{
								buttonPopAnim.Replay();
							}
						}
						buttonCount++;
						for (float delta = 0f; delta < DELAY; delta += Time.deltaTime)
						{
							yield return null;
						}
					}
					// Set only after the whole loop has run. If the coroutine is stopped partway,
					// selectedCategoryNeeded stays true and the next run rebuilds the column.
					previousCategory = selectedCategory;
					selectedCategoryNeeded = false;
				}
			}
			else
			{
				for (int i = 0; i < categoryButtons.Count; i++)
				{
					CategoryButton existingButton = categoryButtons[i];
					existingButton.Refresh(existingButton.buildMenuCategory.category == selectedCategory);
				}
			}
			ShowCategoryCoroutine = null;
		}

		/// <summary>
		/// Builds the horizontal subcategory row inside subCategoryList, one button every 290 units
		/// starting at (145, -125). The filter buttons share this container, so they are always
		/// parked. The subcategory buttons are parked and pop in again only when the category
		/// changed or none has been chosen yet.
		/// </summary>
		private IEnumerator ShowSubCategory()
		{
			if (selectedSubCategoryNeeded)
			{
				if (CardDatabase.buildMenuFilterDatabase != null)
				{
					Vector3 pos = 145f * Vector3.right - 125f * Vector3.up;
					Vector3 posHided = pos + 29000f * Vector3.right;
					if (!previousCategory.HasValue || !previousSubCategory.HasValue || previousCategory != selectedCategory || selectedSubCategory == SubCategoryEnum.None)
					{
						for (int k = 0; k < subCategoryButtons.Count; k++)
						{
							PopAnim popAnim = subCategoryButtons[k].GetComponent<PopAnim>();
							if (popAnim != null)
							{
								popAnim.Stop();
							}
							TapAnim tapAnim = subCategoryButtons[k].GetComponent<TapAnim>();
							if (tapAnim != null)
							{
								tapAnim.Stop();
							}
							subCategoryButtons[k].CategoryRectTransform.anchoredPosition = posHided;
						}
					}
					for (int j = 0; j < filterButtons.Count; j++)
					{
						PopAnim filterPopAnim = filterButtons[j].GetComponent<PopAnim>();
						if (filterPopAnim != null)
						{
							filterPopAnim.Stop();
						}
						TapAnim filterTapAnim = filterButtons[j].GetComponent<TapAnim>();
						if (filterTapAnim != null)
						{
							filterTapAnim.Stop();
						}
						filterButtons[j].CategoryRectTransform.anchoredPosition = posHided;
					}
					int count = 0;
					List<BuildMenuFilter> subCategory = new List<BuildMenuFilter>();
					for (int i = 0; i < CardDatabase.buildMenuFilterDatabase.Count; i++)
					{
						BuildMenuFilter buildMenuFilter = CardDatabase.buildMenuFilterDatabase[i];
						if (buildMenuFilter.isActive && buildMenuFilter.category == selectedCategory && buildMenuFilter.subCategory != SubCategoryEnum.None && buildMenuFilter.filter == FilterEnum.None)
						{
							// Color subcategories are not offered in the editor mode. The filter
							// row and the badge counts follow the same rule.
							if (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.EditorMode && buildMenuFilter.subCategory == SubCategoryEnum.Color)
							{
								continue;
							}
							subCategory.Add(buildMenuFilter);
							count++;
						}
					}
					// The width starts one viewport width to the left (-1703.2) and grows by 290
					// per button. Layout state left by LateUpdate's arrows is cleared here, and
					// the offsets go back to the Awake baselines.
					subCategoryList.offsetMax = -1703.2f * Vector2.right;
					subCategoryList.offsetMax += 290f * count * Vector2.right;
					arrowLeftActive = false;
					subCategoryScroll.horizontal = false;
					arrowLeft.SetActive(false);
					arrowRight.SetActive(false);
					subCategoryViewport.offsetMin = subCategoryViewportOffsetMin;
					subCategoryViewport.offsetMax = subCategoryViewportOffsetMax;
					subCategoryList.offsetMin = subCategoryListOffsetMin;
					// More than six buttons scroll, starting from the saved position. Six or fewer
					// are centered, with the left offset set to half of what is left of 1778 units
					// after the list's width.
					if (count > 6)
					{
						subCategoryScroll.horizontal = true;
						Vector2 offsetMin = subCategoryList.offsetMin;
						offsetMin.x = previousSubCategoryScrollPosition;
						subCategoryList.offsetMin = offsetMin;
						Vector2 offsetMax = subCategoryList.offsetMax;
						offsetMax.x += offsetMin.x;
						subCategoryList.offsetMax = offsetMax;
					}
					else
					{
						Vector2 offsetMin2 = subCategoryList.offsetMin;
						offsetMin2.x = 0.5f * (1778f - subCategoryList.GetWidth());
						subCategoryList.offsetMin = offsetMin2;
						Vector2 offsetMax2 = subCategoryList.offsetMax;
						offsetMax2.x += offsetMin2.x;
						subCategoryList.offsetMax = offsetMax2;
					}
					int buttonCount = 0;
					for (int l = 0; l < subCategory.Count; l++)
					{
						BuildMenuFilter subCategoryFilter = subCategory[l];
						CategoryButton categoryButton = null;
						if (buttonCount < subCategoryButtons.Count)
						{
							categoryButton = subCategoryButtons[buttonCount];
						}
						else
						{
							categoryButton = UnityEngine.Object.Instantiate(categoryImageButtonPrefab);
							categoryButton.transform.SetParent(subCategoryList, false);
							categoryButton.SetImageVisible(true);
							subCategoryButtons.Add(categoryButton);
						}
						if (filterUpgrade)
						{
							categoryButton.redBadge.gameObject.GetComponentInChildren<Image>().sprite = upgradeBadgeSprite;
						}
						else if (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.EditorMode)
						{
							categoryButton.redBadge.gameObject.GetComponentInChildren<Image>().sprite = boxBadgeSprite;
						}
						else if (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.FairLandmarkMode || global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.HeliportLandmarkMode)
						{
							categoryButton.redBadge.gameObject.SetActive(false);
						}
						else
						{
							categoryButton.redBadge.gameObject.GetComponentInChildren<Image>().sprite = redBadgeSprite;
						}
						categoryButton.transform.localPosition = pos;
						pos += 290f * Vector3.right;
						PopAnim buttonPopAnim = categoryButton.GetComponent<PopAnim>();
						if (buttonPopAnim != null)
						{
							buttonPopAnim.UpdatePosition(true);
							if (!previousCategory.HasValue || !previousSubCategory.HasValue || previousCategory != selectedCategory || selectedSubCategory == SubCategoryEnum.None)
							{
								buttonPopAnim.Replay();
							}
						}
						categoryButton.name = categoryButtonPrefab.name + UNDERSCORE + subCategoryFilter.subCategory;
						categoryButton.buildMenuCategory = new BuildMenuFilter(subCategoryFilter);
						categoryButton.selectionView = this;
						if (subCategoryBadgesDirty || !previousCategory.HasValue || !previousSubCategory.HasValue || previousCategory != selectedCategory || selectedSubCategory == SubCategoryEnum.None)
						{
							categoryButton.redBadge.SetActive(false);
						}
						if (global::ParkEditor.GetCurrentParkState() != global::ParkEditor.ParkState.None || SystemManager.IsPlayingScenario())
						{
							categoryButton.isEmpty = CardDatabase.IsSubCategoryEmpty(subCategoryFilter.category, subCategoryFilter.subCategory);
						}
						categoryButton.SetImage(GetImage(subCategoryFilter.icon));
						categoryButton.Refresh(categoryButton.buildMenuCategory.subCategory == selectedSubCategory);
						buttonCount++;
						for (float delta2 = 0f; delta2 < DELAY; delta2 += Time.deltaTime)
						{
							yield return null;
						}
					}
					// Recorded after the loop, so a run that was stopped keeps the row marked as
					// needing a rebuild.
					previousCategory = selectedCategory;
					previousSubCategory = selectedSubCategory;
					selectedSubCategoryNeeded = false;
				}
			}
			else
			{
				for (int i = 0; i < subCategoryButtons.Count; i++)
				{
					CategoryButton existingButton = subCategoryButtons[i];
					existingButton.Refresh(existingButton.buildMenuCategory.subCategory == selectedSubCategory);
				}
			}
			ShowSubCategoryCoroutine = null;
		}

		/// <summary>
		/// Builds the filter row in the same container, one button every 210 units starting at
		/// (105, -150). All subcategory buttons are parked because this row replaces them. The
		/// filter buttons pop in again when the category, subcategory or filter context changed.
		/// </summary>
		private IEnumerator ShowFilter()
		{
			if (selectedFilterNeeded)
			{
				if (CardDatabase.buildMenuFilterDatabase != null)
				{
					Vector3 pos = 105f * Vector3.right - 150f * Vector3.up;
					Vector3 posHided = pos + 21000f * Vector3.right;
					for (int k = 0; k < subCategoryButtons.Count; k++)
					{
						PopAnim popAnim = subCategoryButtons[k].GetComponent<PopAnim>();
						if (popAnim != null)
						{
							popAnim.Stop();
						}
						TapAnim tapAnim = subCategoryButtons[k].GetComponent<TapAnim>();
						if (tapAnim != null)
						{
							tapAnim.Stop();
						}
						subCategoryButtons[k].CategoryRectTransform.anchoredPosition = posHided;
					}
					if (!previousCategory.HasValue || !previousSubCategory.HasValue || !previousFilter.HasValue || previousCategory != selectedCategory || previousSubCategory != selectedSubCategory || selectedFilter == FilterEnum.None)
					{
						for (int j = 0; j < filterButtons.Count; j++)
						{
							PopAnim filterPopAnim = filterButtons[j].GetComponent<PopAnim>();
							if (filterPopAnim != null)
							{
								filterPopAnim.Stop();
							}
							TapAnim filterTapAnim = filterButtons[j].GetComponent<TapAnim>();
							if (filterTapAnim != null)
							{
								filterTapAnim.Stop();
							}
							filterButtons[j].CategoryRectTransform.anchoredPosition = posHided;
						}
					}
					// This count sets the row width and decides scrolling. More than eight filters
					// make the row scrollable, and the saved offset is always applied.
					int count = 0;
					for (int i = 0; i < CardDatabase.buildMenuFilterDatabase.Count; i++)
					{
						BuildMenuFilter buildMenuFilter = CardDatabase.buildMenuFilterDatabase[i];
						if (buildMenuFilter.isActive && buildMenuFilter.category == selectedCategory && buildMenuFilter.subCategory == selectedSubCategory && buildMenuFilter.filter != FilterEnum.None && (global::ParkEditor.GetCurrentParkState() != global::ParkEditor.ParkState.EditorMode || buildMenuFilter.subCategory != SubCategoryEnum.Color))
						{
							count++;
						}
					}
					subCategoryList.offsetMax = -1703.2f * Vector2.right;
					subCategoryList.offsetMax += 210f * count * Vector2.right;
					arrowLeftActive = false;
					subCategoryScroll.horizontal = false;
					arrowLeft.SetActive(false);
					arrowRight.SetActive(false);
					subCategoryViewport.offsetMin = subCategoryViewportOffsetMin;
					subCategoryViewport.offsetMax = subCategoryViewportOffsetMax;
					subCategoryList.offsetMin = subCategoryListOffsetMin;
					if (count > 8)
					{
						subCategoryScroll.horizontal = true;
					}
					Vector2 offsetMin = subCategoryList.offsetMin;
					offsetMin.x = previousSubCategoryScrollPosition;
					subCategoryList.offsetMin = offsetMin;
					Vector2 offsetMax = subCategoryList.offsetMax;
					offsetMax.x += offsetMin.x;
					subCategoryList.offsetMax = offsetMax;
					int buttonCount = 0;
					for (int l = 0; l < CardDatabase.buildMenuFilterDatabase.Count; l++)
					{
						BuildMenuFilter filterEntry = CardDatabase.buildMenuFilterDatabase[l];
						// Skipped: inactive entries, entries from another category or subcategory,
						// entries with no filter, Color in the editor mode, and filters marked as
						// hidden that have no cards.
						if (!filterEntry.isActive || filterEntry.category != selectedCategory || filterEntry.subCategory != selectedSubCategory || filterEntry.filter == FilterEnum.None || (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.EditorMode && filterEntry.subCategory == SubCategoryEnum.Color) || (CardDatabase.IsFilterToHide(filterEntry.category, filterEntry.subCategory, filterEntry.filter) && CardDatabase.IsFilterEmpty(filterEntry.category, filterEntry.subCategory, filterEntry.filter)))
						{
							continue;
						}
						CategoryButton categoryButton = null;
						if (buttonCount < filterButtons.Count)
						{
							categoryButton = filterButtons[buttonCount];
						}
						else
						{
							categoryButton = UnityEngine.Object.Instantiate(categoryButtonPrefab);
							categoryButton.transform.SetParent(subCategoryList, false);
							filterButtons.Add(categoryButton);
						}
						if (filterUpgrade)
						{
							categoryButton.redBadge.gameObject.GetComponentInChildren<Image>().sprite = upgradeBadgeSprite;
						}
						else if (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.EditorMode)
						{
							categoryButton.redBadge.gameObject.GetComponentInChildren<Image>().sprite = boxBadgeSprite;
						}
						else if (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.FairLandmarkMode || global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.HeliportLandmarkMode)
						{
							categoryButton.redBadge.gameObject.SetActive(false);
						}
						else
						{
							categoryButton.redBadge.gameObject.GetComponentInChildren<Image>().sprite = redBadgeSprite;
						}
						categoryButton.transform.localPosition = pos;
						pos += 210f * Vector3.right;
						PopAnim buttonPopAnim = categoryButton.GetComponent<PopAnim>();
						if (buttonPopAnim != null)
						{
							buttonPopAnim.UpdatePosition(true);
							if (!previousCategory.HasValue || !previousSubCategory.HasValue || !previousFilter.HasValue || previousCategory != selectedCategory || previousSubCategory != selectedSubCategory || selectedFilter == FilterEnum.None)
							{
								buttonPopAnim.Replay();
							}
						}
						categoryButton.name = categoryButtonPrefab.name + UNDERSCORE + filterEntry.filter;
						categoryButton.buildMenuCategory = new BuildMenuFilter(filterEntry);
						categoryButton.selectionView = this;
						if (filterBadgesDirty || !previousCategory.HasValue || !previousSubCategory.HasValue || !previousFilter.HasValue || previousCategory != selectedCategory || previousSubCategory != selectedSubCategory || selectedFilter == FilterEnum.None)
						{
							categoryButton.redBadge.SetActive(false);
						}
						if (global::ParkEditor.GetCurrentParkState() != global::ParkEditor.ParkState.None || SystemManager.IsPlayingScenario())
						{
							categoryButton.isEmpty = CardDatabase.IsFilterEmpty(filterEntry.category, filterEntry.subCategory, filterEntry.filter);
						}
						categoryButton.Refresh(categoryButton.buildMenuCategory.filter == selectedFilter);
						buttonCount++;
						for (float delta3 = 0f; delta3 < DELAY; delta3 += Time.deltaTime)
						{
							yield return null;
						}
					}
					previousCategory = selectedCategory;
					previousSubCategory = selectedSubCategory;
					// All three previous values are recorded, which ComputeRedBadge compares
					// against to decide whether it has to wait for this row.
					previousFilter = selectedFilter;
					selectedFilterNeeded = false;
				}
			}
			else
			{
				for (int i = 0; i < filterButtons.Count; i++)
				{
					CategoryButton existingButton = filterButtons[i];
					existingButton.Refresh(existingButton.buildMenuCategory.filter == selectedFilter);
				}
			}
			ShowFilterCoroutine = null;
		}

		/// <summary>
		/// A static hook. The next ComputeRedBadge run counts all three badge levels again.
		/// </summary>
		public static void SetNeedRedBadgesComputationNextTime()
		{
			categoryBadgesDirty = true;
			subCategoryBadgesDirty = true;
			filterBadgesDirty = true;
		}

		/// <summary>
		/// Adds amount at the card's category, at its subcategory under that category, and at its
		/// filter under both. The amount may be negative, so calling it with 2 and then -1 leaves 1
		/// at each level. Nothing happens before the first ComputeRedBadge has created the
		/// dictionaries, or when the amount is zero.
		/// </summary>
		public static void AddRedBadges(BaseCardData card, int amount)
		{
			if (categoryBadges != null && subCategoryBadges != null && filterBadges != null && amount != 0)
			{
				CategoryEnum category = card.category;
				if (!categoryBadges.TryGetValue(category, out var _))
				{
					categoryBadges[category] = amount;
				}
				else
				{
					categoryBadges[category] += amount;
				}
				SubCategoryEnum subCategory = card.subCategory;
				subCategoryBadges.TryGetValue(category, out var subCategoryCounts);
				if (subCategoryCounts == null)
				{
					subCategoryCounts = (subCategoryBadges[category] = new Dictionary<SubCategoryEnum, int>());
				}
				if (!subCategoryCounts.TryGetValue(subCategory, out var _))
				{
					subCategoryCounts[subCategory] = amount;
				}
				else
				{
					subCategoryCounts[subCategory] = subCategoryCounts[subCategory] + amount;
				}
				FilterEnum filter = card.filter;
				filterBadges.TryGetValue(category, out var filtersBySubCategory);
				if (filtersBySubCategory == null)
				{
					filtersBySubCategory = (filterBadges[category] = new Dictionary<SubCategoryEnum, Dictionary<FilterEnum, int>>());
				}
				filtersBySubCategory.TryGetValue(subCategory, out var filterCounts);
				if (filterCounts == null)
				{
					filterCounts = (filtersBySubCategory[subCategory] = new Dictionary<FilterEnum, int>());
				}
				if (!filterCounts.TryGetValue(filter, out var _))
				{
					filterCounts[filter] = amount;
				}
				else
				{
					filterCounts[filter] = filterCounts[filter] + amount;
				}
			}
		}

		/// <summary>
		/// Counts badges again when the counts are stale, waiting first until all three row
		/// coroutines have finished. It yields a frame every 100 cards, at indices 0, 100, 200 and
		/// so on, to spread the scan. Each row's buttons are then updated, one button per frame.
		/// </summary>
		private IEnumerator ComputeRedBadge()
		{
			if (categoryBadges == null || subCategoryBadges == null || filterBadges == null || categoryBadgesDirty || subCategoryBadgesDirty || filterBadgesDirty)
			{
				while (ShowCategoryCoroutine != null || ShowSubCategoryCoroutine != null || ShowFilterCoroutine != null)
				{
					yield return null;
				}
				if (categoryBadges == null || subCategoryBadges == null || filterBadges == null)
				{
					categoryBadges = new Dictionary<CategoryEnum, int>();
					subCategoryBadges = new Dictionary<CategoryEnum, Dictionary<SubCategoryEnum, int>>();
					filterBadges = new Dictionary<CategoryEnum, Dictionary<SubCategoryEnum, Dictionary<FilterEnum, int>>>();
				}
				else
				{
					categoryBadges.Clear();
					subCategoryBadges.Clear();
					filterBadges.Clear();
				}
				CardInventory cardInventory = CardInventory.Instance;
				for (int i = 0; i < CardDatabase.AllCardDatabase.Count; i++)
				{
					if (i % 100 == 0)
					{
						yield return null;
					}
					BaseCardData card = CardDatabase.AllCardDatabase[i];
					OwnedCard ownedCard = card.ownedCard;
					if (ownedCard == null)
					{
						continue;
					}
					// What a badge counts depends on the mode. The editor mode counts copies
					// available from boxes, the upgrade filter counts upgradable cards, and the
					// landmark modes count owned cards that those modes accept. Otherwise a badge
					// counts cards still marked new.
					if (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.EditorMode)
					{
						int parkEntityAmountAvailableFromBox = cardInventory.GetParkEntityAmountAvailableFromBox(ownedCard.entityData.identificationName);
						if (parkEntityAmountAvailableFromBox > 0)
						{
							AddRedBadges(card, parkEntityAmountAvailableFromBox);
						}
					}
					else if (filterUpgrade)
					{
						if (ownedCard.IsUpgradable())
						{
							AddRedBadges(card, 1);
						}
					}
					else if (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.FairLandmarkMode)
					{
						if (ownedCard.entityData.cardType != CardTypeEnum.BYO && ownedCard.entityData.cardRarity != CardRarityEnum.Special && ownedCard.entityData.subCategory != SubCategoryEnum.Statue)
						{
							AddRedBadges(card, 1);
						}
					}
					else if (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.HeliportLandmarkMode)
					{
						if (ownedCard.entityData.cardType != CardTypeEnum.BYO && ownedCard.entityData.cardRarity != CardRarityEnum.Special && ownedCard.entityData.subCategory != SubCategoryEnum.Statue && ownedCard.entityData.cardRarity != CardRarityEnum.Legendary && (ownedCard.entityData.seasonal == FilterEnum.None || card.seasonal == FilterEnum.Barbie) && card.theme != FilterEnum.Cheban)
						{
							AddRedBadges(card, 1);
						}
					}
					else if (ownedCard.IsNewCard())
					{
						AddRedBadges(card, 1);
					}
				}
				categoryBadgesDirty = false;
				subCategoryBadgesDirty = false;
				filterBadgesDirty = false;
			}
			// Waits for the category column only when it is being rebuilt for a different or first
			// selection. Otherwise the existing buttons are current.
			if (!previousCategory.HasValue || previousCategory == CategoryEnum.None || previousCategory != selectedCategory)
			{
				while (ShowCategoryCoroutine != null)
				{
					yield return null;
				}
			}
			for (int j = 0; j < categoryButtons.Count; j++)
			{
				CategoryButton button = categoryButtons[j];
				CategoryEnum category = button.buildMenuCategory.category;
				button.redBadge.SetActive(false);
				if (!categoryBadges.TryGetValue(category, out var badge))
				{
					continue;
				}
				button.redBadgeText.text = badge.ToString();
				// A badge shows when the mode allows it (not the landmark modes, unless the
				// upgrade filter is on), when the count is positive, and never on the selected
				// button. The same rule applies to the subcategory and filter rows.
				button.redBadge.SetActive(((global::ParkEditor.GetCurrentParkState() != global::ParkEditor.ParkState.FairLandmarkMode && global::ParkEditor.GetCurrentParkState() != global::ParkEditor.ParkState.HeliportLandmarkMode) || filterUpgrade) && badge > 0 && category != selectedCategory);
				button.Refresh(category == selectedCategory);
				yield return null;
			}
			if (!previousSubCategory.HasValue || previousSubCategory == SubCategoryEnum.None || previousSubCategory != selectedSubCategory)
			{
				while (ShowSubCategoryCoroutine != null)
				{
					yield return null;
				}
			}
			for (int j = 0; j < subCategoryButtons.Count; j++)
			{
				CategoryButton button = subCategoryButtons[j];
				SubCategoryEnum subCategory = button.buildMenuCategory.subCategory;
				button.redBadge.SetActive(false);
				CategoryEnum category = button.buildMenuCategory.category;
				Dictionary<SubCategoryEnum, int> catBadges = null;
				if (!subCategoryBadges.TryGetValue(category, out catBadges) || !catBadges.TryGetValue(subCategory, out var badge))
				{
					continue;
				}
				button.redBadgeText.text = badge.ToString();
				button.redBadge.SetActive(((global::ParkEditor.GetCurrentParkState() != global::ParkEditor.ParkState.FairLandmarkMode && global::ParkEditor.GetCurrentParkState() != global::ParkEditor.ParkState.HeliportLandmarkMode) || filterUpgrade) && badge > 0 && subCategory != selectedSubCategory);
				button.Refresh(subCategory == selectedSubCategory);
				yield return null;
			}
			// Parked buttons from a row that is hidden are still in the lists and get their badges
			// set. The badges show once the row is laid out again.
			if (!previousFilter.HasValue || previousFilter == FilterEnum.None || previousFilter != selectedFilter)
			{
				while (ShowFilterCoroutine != null)
				{
					yield return null;
				}
			}
			for (int j = 0; j < filterButtons.Count; j++)
			{
				CategoryButton button = filterButtons[j];
				FilterEnum filter = button.buildMenuCategory.filter;
				button.redBadge.SetActive(false);
				CategoryEnum category = button.buildMenuCategory.category;
				Dictionary<SubCategoryEnum, Dictionary<FilterEnum, int>> catBadges = null;
				if (!filterBadges.TryGetValue(category, out catBadges))
				{
					continue;
				}
				SubCategoryEnum subCategory = button.buildMenuCategory.subCategory;
				Dictionary<FilterEnum, int> subCatBadges = null;
				if (catBadges.TryGetValue(subCategory, out subCatBadges) && subCatBadges.TryGetValue(filter, out var badge))
				{
					button.redBadgeText.text = badge.ToString();
					button.redBadge.SetActive(((global::ParkEditor.GetCurrentParkState() != global::ParkEditor.ParkState.FairLandmarkMode && global::ParkEditor.GetCurrentParkState() != global::ParkEditor.ParkState.HeliportLandmarkMode) || filterUpgrade) && badge > 0 && filter != selectedFilter);
					button.Refresh(filter == selectedFilter);
					yield return null;
				}
			}
			ComputeRedBadgeCoroutine = null;
		}

		/// <summary>
		/// Closes the menu. It removes this view by id, re-adds the editor view or the three normal
		/// views by id depending on the mode, closes the landmark-mode view if there is one, and
		/// dispatches the normal game state.
		/// </summary>
		public void UI_CancelButton()
		{
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuClose);
			ViewManager instance = ViewManager.Instance;
			instance.RemoveView(313982909, null);
			if (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.EditorMode)
			{
				instance.AddView(-739613553, null);
			}
			else
			{
				instance.AddView(1853603354, null);
				instance.AddView(-113180429, null);
				instance.AddView(1787026596, null);
			}
			if (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.FairLandmarkMode)
			{
				ViewManager.Instance.RemoveView(1327236106, null);
			}
			else if (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.HeliportLandmarkMode)
			{
				ViewManager.Instance.RemoveView(-223778784, null);
			}
			EventSystem.Dispatch(GameStateEvent.NormalGameState);
		}

		/// <summary>
		/// Passing the same category goes through SetCategory's "same category with a filter
		/// chosen" branch. This clears the subcategory and filter and returns to the subcategory
		/// row; with no filter chosen it does nothing.
		/// </summary>
		public void UI_BackButton()
		{
			SetCategory(selectedCategory);
		}

		/// <summary>
		/// Accepts a bare update type, {RefreshSelectionList, animate}, or {type, value, isEmpty}.
		/// The value's runtime type decides which level is set. Any value that is not a
		/// CategoryEnum or SubCategoryEnum is unboxed as FilterEnum, so a value of the wrong kind
		/// leaves the other levels at None.
		/// </summary>
		public override void UpdateView(object data)
		{
			if (data == null)
			{
				return;
			}
			SelectionViewUpdateType selectionViewUpdateType = SelectionViewUpdateType.None;
			CategoryEnum category = CategoryEnum.None;
			SubCategoryEnum subCategory = SubCategoryEnum.None;
			FilterEnum filter = FilterEnum.None;
			bool isEmpty = false;
			bool animate = false;
			if (data is object[])
			{
				object[] array = (object[])data;
				selectionViewUpdateType = (SelectionViewUpdateType)array[0];
				if (selectionViewUpdateType == SelectionViewUpdateType.RefreshSelectionList)
				{
					if (array[1] is bool)
					{
						animate = (bool)array[1];
					}
				}
				else
				{
					if (array[1] is CategoryEnum)
					{
						category = (CategoryEnum)array[1];
					}
					else if (array[1] is SubCategoryEnum)
					{
						subCategory = (SubCategoryEnum)array[1];
					}
					else
					{
						filter = (FilterEnum)array[1];
					}
					isEmpty = (bool)array[2];
				}
			}
			else
			{
				selectionViewUpdateType = (SelectionViewUpdateType)data;
			}
			switch (selectionViewUpdateType)
			{
			case SelectionViewUpdateType.RefreshSelectionList:
				Refresh(animate);
				break;
			case SelectionViewUpdateType.SetCategory:
				SetCategory(category, isEmpty);
				break;
			case SelectionViewUpdateType.SetSubCategory:
				SetSubCategory(subCategory, isEmpty);
				break;
			case SelectionViewUpdateType.SetFilter:
				SetFilter(filter, isEmpty);
				break;
			}
		}

		/// <summary>
		/// An empty category only shows an error message view, and the selection does not change.
		/// The message text depends on the mode and the category. Otherwise the landmark views are
		/// told the cards are hidden, and the lower levels are cleared when the category changes or
		/// a filter was set. The scroll positions reset and the cards are reordered before Refresh.
		/// </summary>
		public void SetCategory(CategoryEnum category, bool isEmpty = false)
		{
			if (isEmpty)
			{
				ViewManager.Instance.RemoveView(-1367863870, null);
				if (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.FairLandmarkMode && category == CategoryEnum.Customisation)
				{
					ViewManager.Instance.AddView(-1367863870, Localization.Instance.GetLocalizedString(view__trading_landmark__error__no_available));
				}
				else if (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.HeliportLandmarkMode && category == CategoryEnum.Customisation)
				{
					ViewManager.Instance.AddView(-1367863870, Localization.Instance.GetLocalizedString(view__helicopter_landmark__error_special));
				}
				else
				{
					ViewManager.Instance.AddView(-1367863870, Localization.Instance.GetLocalizedString(view__park_editor__error__no_items));
				}
				return;
			}
			if (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.HeliportLandmarkMode)
			{
				ViewManager.Instance.UpdateView(-223778784, SelectionViewUIType.NotShowingCards);
			}
			else if (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.FairLandmarkMode)
			{
				ViewManager.Instance.UpdateView(1327236106, SelectionViewUIType.NotShowingCards);
			}
			if (selectedCategory != category || (selectedCategory == category && selectedFilter != FilterEnum.None))
			{
				if (selectedCategory != category)
				{
					selectedCategory = category;
					selectedCategoryNeeded = true;
				}
				selectedSubCategory = SubCategoryEnum.None;
				selectedFilter = FilterEnum.None;
				selectedSubCategoryNeeded = true;
				selectedFilterNeeded = true;
				previousCardListPosition = 0f;
				previousSubCategoryScrollPosition = 0f;
				SetNeedCardsReorderingNextTime();
				Refresh();
			}
		}

		/// <summary>
		/// Like SetCategory, one level down. An empty subcategory shows a message chosen by mode
		/// and subcategory. A real change clears the filter, resets both scroll positions and
		/// refreshes. The landmark views are told the cards are showing, even when the same
		/// subcategory is picked again.
		/// </summary>
		public void SetSubCategory(SubCategoryEnum subCategory, bool isEmpty = false)
		{
			if (isEmpty)
			{
				ViewManager.Instance.RemoveView(-1367863870, null);
				if (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.FairLandmarkMode)
				{
					if (subCategory == SubCategoryEnum.Blueprint || subCategory == SubCategoryEnum.Statue)
					{
						ViewManager.Instance.AddView(-1367863870, Localization.Instance.GetLocalizedString(view__trading_landmark__error__no_available));
						return;
					}
				}
				if (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.HeliportLandmarkMode && (subCategory == SubCategoryEnum.Blueprint || subCategory == SubCategoryEnum.Statue || subCategory == SubCategoryEnum.Seasonal))
				{
					if (subCategory == SubCategoryEnum.Seasonal)
					{
						ViewManager.Instance.AddView(-1367863870, Localization.Instance.GetLocalizedString(view__helicopter_landmark__card_seasonal));
					}
					else
					{
						ViewManager.Instance.AddView(-1367863870, Localization.Instance.GetLocalizedString(view__helicopter_landmark__error_special));
					}
				}
				else
				{
					ViewManager.Instance.AddView(-1367863870, Localization.Instance.GetLocalizedString(view__park_editor__error__no_items));
				}
				return;
			}
			if (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.HeliportLandmarkMode)
			{
				ViewManager.Instance.UpdateView(-223778784, SelectionViewUIType.ShowingCards);
			}
			else if (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.FairLandmarkMode)
			{
				ViewManager.Instance.UpdateView(1327236106, SelectionViewUIType.ShowingCards);
			}
			if (selectedSubCategory != subCategory)
			{
				selectedSubCategory = subCategory;
				selectedFilter = FilterEnum.None;
				selectedSubCategoryNeeded = true;
				selectedFilterNeeded = true;
				previousCardListPosition = 0f;
				previousSubCategoryScrollPosition = 0f;
				SetNeedCardsReorderingNextTime();
				Refresh();
			}
		}

		/// <summary>
		/// An empty seasonal filter in the heliport mode gets the seasonal message; any other empty
		/// filter gets the generic one. A new filter keeps the row's scroll position and resets
		/// only the card list's.
		/// </summary>
		public void SetFilter(FilterEnum filter, bool isEmpty = false)
		{
			if (isEmpty)
			{
				ViewManager.Instance.RemoveView(-1367863870, null);
				if (global::ParkEditor.GetCurrentParkState() == global::ParkEditor.ParkState.HeliportLandmarkMode && (filter == FilterEnum.Xmas || filter == FilterEnum.Vltine || filter == FilterEnum.Easter || filter == FilterEnum.Summer || filter == FilterEnum.Hlwn))
				{
					ViewManager.Instance.AddView(-1367863870, Localization.Instance.GetLocalizedString(view__helicopter_landmark__card_seasonal));
				}
				else
				{
					ViewManager.Instance.AddView(-1367863870, Localization.Instance.GetLocalizedString(view__park_editor__error__no_items));
				}
				return;
			}
			if (selectedFilter != filter)
			{
				selectedFilter = filter;
				selectedFilterNeeded = true;
				previousCardListPosition = 0f;
				SetNeedCardsReorderingNextTime();
				Refresh();
			}
		}

		/// <summary>
		/// Each frame this does two things. For a scrollable row it shows the left arrow past 10%
		/// scroll: the list moves 100 units left once and the viewport's left edge moves 100 units
		/// in. It shows the right arrow below 80%, which pulls the viewport's right edge in. It
		/// then finds the card nearest the left edge that has slid under it, and shows and sizes
		/// the shadow for that card.
		/// </summary>
		private void LateUpdate()
		{
			if (subCategoryScroll.horizontal)
			{
				if (subCategoryScroll.horizontalNormalizedPosition > 0.1f && (!arrowLeftActive || subCategoryList.offsetMin.x < subCategoryListOffsetMin.x - 100f))
				{
					if (!arrowLeftActive)
					{
						subCategoryList.offsetMin -= 100f * Vector2.right;
					}
					arrowLeftActive = true;
					arrowLeft.SetActive(true);
					subCategoryViewport.offsetMin = subCategoryViewportOffsetMin + 100f * Vector2.right;
				}
				else
				{
					if (arrowLeftActive)
					{
						subCategoryList.offsetMin += 100f * Vector2.right;
					}
					arrowLeftActive = false;
					arrowLeft.SetActive(false);
					subCategoryViewport.offsetMin = subCategoryViewportOffsetMin;
				}
				if (subCategoryScroll.horizontalNormalizedPosition < 0.8f)
				{
					arrowRight.SetActive(true);
					subCategoryViewport.offsetMax = subCategoryViewportOffsetMax - 100f * Vector2.right;
				}
				else
				{
					arrowRight.SetActive(false);
					subCategoryViewport.offsetMax = subCategoryViewportOffsetMax;
				}
			}
			BuildMenuCardUI shadowedCard = null;
			// The cards are in left-to-right order, so the scan stops at the first card past the
			// threshold, and the last card before it gets the shadow.
			for (int i = 0; i < cardButtons.Count; i++)
			{
				BuildMenuCardUI cardButton = cardButtons[i];
				float screenRatio = cardButton.GetComponent<RectTransform>().position.x / (float)Screen.width;
				if (screenRatio < (anchorCard ? SHADOW_POSITION_ANCHOR_CARD : SHADOW_POSITION))
				{
					shadowedCard = cardButton;
					continue;
				}
				break;
			}
			if (shadowedCard == null)
			{
				shadow.enabled = false;
				return;
			}
			// The fade runs only when the shadow turns on, so a shadow that stays visible is not
			// faded in again every frame.
			if (!shadow.enabled)
			{
				shadow.canvasRenderer.SetAlpha(SHADOW_ALPHA_START);
				shadow.enabled = true;
				shadow.CrossFadeAlpha(SHADOW_ALPHA_END, SHADOW_ALPHA_FADE_DURATION, false);
			}
			// Small cards get a lower, shorter shadow, except in the fair mode.
			if (IsSmallCard(selectedSubCategory, shadowedCard.entity) && global::ParkEditor.GetCurrentParkState() != global::ParkEditor.ParkState.FairLandmarkMode)
			{
				RectTransform shadowTransform = shadow.GetComponent<RectTransform>();
				Vector2 anchoredPosition = shadowTransform.anchoredPosition;
				anchoredPosition.y = -30.68f;
				shadowTransform.anchoredPosition = anchoredPosition;
				shadowTransform.SetHeight(335.36f);
			}
			else
			{
				RectTransform shadowTransform2 = shadow.GetComponent<RectTransform>();
				Vector2 anchoredPosition2 = shadowTransform2.anchoredPosition;
				anchoredPosition2.y = -1.81992f;
				shadowTransform2.anchoredPosition = anchoredPosition2;
				shadowTransform2.SetHeight(406.58f);
			}
		}

		/// <summary>
		/// The target is just below the start of the row, and the right-arrow target is just above
		/// its end. The slide stops once within 0.01 of it.
		/// </summary>
		public void UI_ArrowLeft()
		{
			if (slideToSubCategoryPositionCoroutine != null)
			{
				StopCoroutine(slideToSubCategoryPositionCoroutine);
			}
			slideToSubCategoryPositionCoroutine = SlideToSubCategoryPosition(-0.01f);
			StartCoroutine(slideToSubCategoryPositionCoroutine);
		}

		public void UI_ArrowRight()
		{
			if (slideToSubCategoryPositionCoroutine != null)
			{
				StopCoroutine(slideToSubCategoryPositionCoroutine);
			}
			slideToSubCategoryPositionCoroutine = SlideToSubCategoryPosition(SCROLL_THRESHOLD_MAX);
			StartCoroutine(slideToSubCategoryPositionCoroutine);
		}

		/// <summary>
		/// Moves the normalized scroll position toward the target by 5 units per second, then snaps
		/// to it. From 0.3 to 1.01 at 60 fps that is steps of about 0.083, so about nine frames.
		/// </summary>
		private IEnumerator SlideToSubCategoryPosition(float destination)
		{
			while (Mathf.Abs(subCategoryScroll.horizontalNormalizedPosition - destination) > 0.01f)
			{
				subCategoryScroll.horizontalNormalizedPosition = Mathf.MoveTowards(subCategoryScroll.horizontalNormalizedPosition, destination, 5f * Time.deltaTime);
				yield return null;
			}
			subCategoryScroll.horizontalNormalizedPosition = destination;
			slideToSubCategoryPositionCoroutine = null;
		}

		/// <summary>
		/// Toggling the upgrade filter changes which cards qualify at every level, so all caches
		/// and rows are rebuilt and both scroll positions reset.
		/// </summary>
		public void UI_ToggleFilterUpgrade()
		{
			filterUpgrade = !filterUpgrade;
			filterUpgradeOnIcon.gameObject.SetActive(filterUpgrade);
			SetNeedCardsReorderingNextTime();
			SetNeedRedBadgesComputationNextTime();
			selectedCategoryNeeded = true;
			selectedSubCategoryNeeded = true;
			selectedFilterNeeded = true;
			previousCardListPosition = 0f;
			previousSubCategoryScrollPosition = 0f;
			Refresh();
		}

		/// <summary>
		/// Passed to every collection button by ShowCards. Opening a collection closes the one
		/// opened before it.
		/// </summary>
		private void OnCollectionOpened(CollectionButton collectionOpened)
		{
			if (currentlyOpenedCoasterCollection != collectionOpened && currentlyOpenedCoasterCollection != null)
			{
				currentlyOpenedCoasterCollection.Ui_Close();
			}
			currentlyOpenedCoasterCollection = collectionOpened;
		}

		/// <summary>
		/// Reads the notch again. When there is one, the category column is rebuilt and the
		/// anchor-card layout is recomputed for the new side.
		/// </summary>
		private void OnOrientationChange()
		{
			UILayoutUtils.GetSideDistanceValue(out distanceNotchValue, out isLandscapeLeftSide);
			if (distanceNotchValue > 0)
			{
				selectedCategoryNeeded = true;
				if (ShowCategoryCoroutine != null)
				{
					StopCoroutine(ShowCategoryCoroutine);
				}
				ShowCategoryCoroutine = ShowCategory();
				StartCoroutine(ShowCategoryCoroutine);
				RefreshAnchorCard();
			}
		}
	}
}
