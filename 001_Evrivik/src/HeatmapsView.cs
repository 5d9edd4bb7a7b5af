/*
 * Recolours the park while this view is open: each park entity is tinted on a red-to-green scale
 * by one of five metrics, and category filter buttons gray out entities outside the selected
 * category. TransitionIn hides shadows, guests and props, builds the gradients, filter buttons and
 * heatmap toggles, then selects Satisfaction. Each change of heatmap or filter goes through
 * UpdateHeatmap, which restarts the TintParkEntitiesAndEntrance coroutine behind a loading
 * overlay. Per-entity results are cached per heatmap type in bufferedHeatmapInfo for one opening,
 * so a filter change only re-tints. TransitionOut stops the coroutines and restores the park's
 * normal look.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ViewManagerSystem = Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;


public class HeatmapsView : BaseView, IEventObserver {
	/// <summary>
	/// Stops of the colour scale, from red for low values through yellow to green for high values;
	/// GetGradients chains them into four segments.
	/// </summary>
	private static readonly Color RED = new Color(0.85f, 0.0f, 0.0f);
	private static readonly Color RED_TO_YELLOW = new Color(0.8f, 0.45f, 0.0f);
	private static readonly Color YELLOW = new Color(0.82f, 0.85f, 0.0f);
	private static readonly Color YELLOW_TO_GREEN = new Color(0.53f, 0.85f, 0.0f);
	private static readonly Color GREEN = new Color(0.0f, 0.85f, 0.03f);
	/// <summary>
	/// GRAY marks entities with no value or outside the active filter. The colour lookups also use
	/// it as the starting value, and a result still equal to GRAY after the lookup means no segment
	/// matched.
	/// </summary>
	private static readonly Color GRAY = new Color(0.56f, 0.56f, 0.56f);

	private const float CATEGORY_TOGGLE_OFFSET_X = 0.0f;
	private const float CATEGORY_TOGGLE_OFFSET_Y = 70.0f;
	private const float CATEGORY_TOGGLE_HEIGHT = 110.0f;
	private const float CATEGORY_SELECTED_TOGGLE = 20.0f;

	/// <summary>
	/// Toggles start 550 units to the right and are moved into place by MakeTogglesVisible.
	/// </summary>
	private static readonly Vector3 CATEGORY_TOGGLE_INITIAL_POSITION_HIDDEN = 550.0f * Vector3.right;
	/// <summary>
	/// Base position of the bottom toggle, x 0 and y 70; RepositionToggles stacks the other toggles
	/// 110 units apart above it.
	/// </summary>
	private static readonly Vector3 CATEGORY_TOGGLE_INITIAL_POSITION = (CATEGORY_TOGGLE_OFFSET_X * Vector3.left) + (CATEGORY_TOGGLE_OFFSET_Y * Vector3.up);
	private static readonly Vector3 CATEGORY_TOGGLE_HEIGHT_OFFSET = CATEGORY_TOGGLE_HEIGHT * Vector3.up;
	/// <summary>
	/// Extra gap added both below and above the selected toggle, so it stands 20 units apart from
	/// each neighbour.
	/// </summary>
	private static readonly Vector3 CATEGORY_SELECTED_TOGGLE_OFFSET = CATEGORY_SELECTED_TOGGLE * Vector3.up;

	private const float CATEGORY_BUTTON_WIDTH = 210.0f;
	/// <summary>
	/// Filter buttons are laid out from x 0 toward the left, one button width apart.
	/// </summary>
	private static readonly Vector3 CATEGORY_BUTTON_WIDTH_OFFSET = CATEGORY_BUTTON_WIDTH * Vector3.left;
	/// <summary>
	/// Shown in the value label while a heatmap is still loading.
	/// </summary>
	private const int DefaultTotalAmount = 0;

	private readonly Type[] eventsToListen = { typeof(UIEvent) };
	/// <summary>
	/// Props whose identification name starts with this prefix are left out of the park value
	/// heatmap.
	/// </summary>
	private readonly string ACHIEVEMENT_TROPHY_NAME_MARKER = "Achievement";

	#region HEATMAPS_ENUMS

	/// <summary>
	/// The integer value of each filter indexes categoryButtons and filtersName, and its name
	/// becomes the button's filterString, so the order here must match the button order set up in
	/// the scene.
	/// </summary>
	public enum HeatmapCategoryFilter {
		Rides,
		Resto,
		Shop,
		Utilities,
		Decorations,
		All,
		None
	}

	/// <summary>
	/// The integer value of each type indexes heatmapsTypeName, heatmapsTypeTags, the sprite arrays
	/// and categoryToggles, since toggle i is created for type i.
	/// </summary>
	public enum HeatmapType {
		Satisfaction,
		Revenue,
		Load,
		Value,
		DecorationValue,
		None
	};

	/// <summary>
	/// One entry per park entity for one heatmap type. An empty or null entityText means the entity
	/// has no value for that type: its marker is hidden and it is left out of totals. amount holds
	/// the raw figure for Revenue and Value, and a clamped fraction for the other types.
	/// </summary>
	private struct HeatmapInfo {
		public Color entityColor;
		public string entityText;
		public HeatmapCategoryFilter filter;
		public float amount;
	}

	#endregion

	#region HEATMAPS_TEXTS

	/// <summary>
	/// The "average" keys label Satisfaction, Load and DecorationValue, which show an average; the
	/// "total" keys label Revenue and Value, which show a sum.
	/// </summary>
	private readonly string HeatmapsCategoryTotalRides = "view__heatmaps__total_ride";
	private readonly string HeatmapsCategoryTotalResto = "view__heatmaps__total_resto";
	private readonly string HeatmapsCategoryTotalShop = "view__heatmaps__total_shop";
	private readonly string HeatmapsCategoryTotalUtilities = "view__heatmaps__total_utilites";
	private readonly string HeatmapsCategoryTotalDecorations = "view__heatmaps__total_decoration";
	private readonly string HeatmapsCategoryTotalAll = "view__heatmaps__total_all";
	private readonly string HeatmapsCategoryAverageTotalRides = "view__heatmaps__average_ride";
	private readonly string HeatmapsCategoryAverageTotalResto = "view__heatmaps__average_resto";
	private readonly string HeatmapsCategoryAverageTotalShop = "view__heatmaps__average_shop";
	private readonly string HeatmapsCategoryAverageTotalUtilities = "view__heatmaps__average_utilites";
	private readonly string HeatmapsCategoryAverageTotalDecorations = "view__heatmaps__average_decoration";
	private readonly string HeatmapsCategoryAverageTotalAll = "view__heatmaps__average_all";

	private readonly string HeatmapsTooltipTitleSatisfaction = "view__stats__name__heatmap__satisfaction";
	private readonly string HeatmapsTooltipTitleLoad = "view__stats__name__heatmap__load";
	private readonly string HeatmapsTooltipTitleRevenue = "view__stats__name__heatmap__revenue_per_hour";
	private readonly string HeatmapsTooltipTitleParkValue = "view__stats__name__heatmap__park_value";
	private readonly string HeatmapsTooltipTitleDecoration = "view__stats__name__heatmap__decoration";

	private readonly string HeatmapsTooltipMessageSatisfaction = "view__stats__desc__heatmap__satisfaction";
	private readonly string HeatmapsTooltipMessageLoad = "view__stats__desc__heatmap__load";
	private readonly string HeatmapsTooltipMessageRevenue = "view__stats__desc__heatmap__revenue_per_hour";
	private readonly string HeatmapsTooltipMessageParkValue = "view__stats__desc__heatmap__park_value";
	private readonly string HeatmapsTooltipMessageDecoration = "view__stats__desc__heatmap__decoration";

	#endregion

	#region HEATMAPS_DATA

	/// <summary>
	/// Five entries each, indexed by HeatmapType; InitializeCategoryToggles reads as many as
	/// categoryFiltersByHeatmapType has keys.
	/// </summary>
	private readonly string[] heatmapsTypeName = { "view__heatmaps__title__satisfaction", "view__heatmaps__title__revenue",
	                                              "view__heatmaps__title__load", "view__heatmaps__title__park_value",
	                                              "view__heatmaps__title__decoration_value"};
	private readonly string[] heatmapsTypeTags = { "HeatmapsView_SatisfactionToggleBackground", "HeatmapsView_RevenueToggleBackground",
	                                              "HeatmapsView_LoadToggleBackground", "HeatmapsView_ParkValueToggleBackground",
	                                              "HeatmapsView_ParkDecorationToggleBackground"};

	/// <summary>
	/// Six entries, indexed by HeatmapCategoryFilter up to All, used by InitFilters.
	/// </summary>
	private readonly string[] filtersName = { "enum__card_type__flat_ride", "enum__card_type__resto", "enum__card_type__shop", "enum__card_type__utilities", "enum__card_type__prop", "view__heatmaps__tab_all" };

	/// <summary>
	/// Filter buttons shown for each heatmap type. The first entry sits at x 0 and each next one
	/// 210 units further left, so for Satisfaction All is at 0, Shop at -210, Resto at -420 and
	/// Rides at -630. The number of keys also sets how many heatmap toggles are built.
	/// </summary>
	private readonly Dictionary<HeatmapType, List<HeatmapCategoryFilter>> categoryFiltersByHeatmapType = new Dictionary<HeatmapType, List<HeatmapCategoryFilter>>() {
		{ HeatmapType.Satisfaction, new List<HeatmapCategoryFilter>(){ HeatmapCategoryFilter.All, HeatmapCategoryFilter.Shop, HeatmapCategoryFilter.Resto, HeatmapCategoryFilter.Rides } },
		{ HeatmapType.Revenue, new List<HeatmapCategoryFilter>(){ HeatmapCategoryFilter.All, HeatmapCategoryFilter.Shop, HeatmapCategoryFilter.Resto, HeatmapCategoryFilter.Rides } },
		{ HeatmapType.Load, new List<HeatmapCategoryFilter>(){ HeatmapCategoryFilter.All, HeatmapCategoryFilter.Utilities, HeatmapCategoryFilter.Shop, HeatmapCategoryFilter.Resto, HeatmapCategoryFilter.Rides } },
		{ HeatmapType.Value, new List<HeatmapCategoryFilter>(){ HeatmapCategoryFilter.All, HeatmapCategoryFilter.Decorations, HeatmapCategoryFilter.Utilities, HeatmapCategoryFilter.Shop, HeatmapCategoryFilter.Resto, HeatmapCategoryFilter.Rides } },
		{ HeatmapType.DecorationValue, new List<HeatmapCategoryFilter>(){ HeatmapCategoryFilter.Rides } }
	};

	/// <summary>
	/// Target x for the toggles once they are shown; the notch offset is subtracted from it.
	/// </summary>
	private static float TogglesFinalXPosition = 0;

	#endregion

	#region HEATMAPS_VIEW_PROPERTIES

	[SerializeField]
	private GameObject gradientImageGameObject;
	[SerializeField]
	private RectTransform gradientArea;
	[Space]
	[SerializeField]
	private GenericCategoryToggle categoryImageSideTogglePrefab;
	[SerializeField]
	private ToggleGroup categoryList;
	/// <summary>
	/// Three icon sets; InitializeCategoryToggles picks one by game mode.
	/// </summary>
	[SerializeField]
	private Sprite[] heatmapsTypeSprites;
	[SerializeField]
	private Sprite[] scenarioHeatmapsTypeSprites;
	[SerializeField]
	private Sprite[] waterParkHeatmapsTypeSprites;
	[Space]
	[SerializeField]
	private RectTransform questionMark;

    [Space]
    [SerializeField]
    private CategoryButton[] categoryButtons;
    [Space]
    [SerializeField]
    private Text totalAmountLabelText;
    [SerializeField]
    private Text totalAmountValueText;

    [Space]
    [SerializeField]
    private GameObject loadingOverlay;

    /// <summary>
    /// Handle of the running tint coroutine, kept so a new load or closing the view can stop it
    /// first.
    /// </summary>
    private IEnumerator heatmapLoadingCoroutine = null;
    private HeatmapType currentHeatmap;
	private Gradient[] gradients;
	private List<GenericCategoryToggle> categoryToggles = new List<GenericCategoryToggle>();
	/// <summary>
	/// Filled by UILayoutUtils.GetSideDistanceValue. When isLandscapeLeftSide is true, the gradient
	/// area is shifted right by distanceNotchValue; otherwise the toggles and question mark are
	/// shifted left by it.
	/// </summary>
	private int distanceNotchValue;
	private bool isLandscapeLeftSide = true;
	private WaitForSeconds waitForSeconds = new WaitForSeconds(0.05f);
	private WaitForSeconds waitForSecondsInitialize = new WaitForSeconds(0.2f);
	
	/// <summary>
	/// Cached anchored position of the question mark. Its x comes from SetQuestionMarkPosition and
	/// its y follows the selected toggle.
	/// </summary>
	private Vector3 questionMarkPosition;
	/// <summary>
	/// Becomes true only when MakeTogglesVisible has placed every toggle;
	/// PositionTogglesAndQuestionMarkCoroutine waits for it.
	/// </summary>
	private bool areTogglesInitialized;
	private IEnumerator heatmapFiltersCoroutine;
	private IEnumerator heatmapCategoryCoroutine;
	private IEnumerator heatmapCategoryInitializeCoroutine;
	private HeatmapCategoryFilter currentCategoryFilter;
	
	/// <summary>
	/// Cache of computed entity infos per heatmap type. List index i matches entity i of
	/// GetParkEntities.
	/// </summary>
	private Dictionary<HeatmapType, List<HeatmapInfo>> bufferedHeatmapInfo;
	#endregion

	#region BaseView_ABSTRACT_METHODS_IMPL
	/// <summary>
	/// Sets the start state; TransitionIn sets these fields again on every opening.
	/// </summary>
	public HeatmapsView() {
		gradients = null;
		currentHeatmap = HeatmapType.None;
		bufferedHeatmapInfo = null;
	}

	/// <summary>
	/// Entering switches the park into heatmap mode. The order matters: the filter buttons and
	/// gradients must exist before the first heatmap is selected, and the cache must exist before
	/// the tint coroutine reads it.
	/// </summary>
	public override void TransitionIn(ViewManagerSystem.ViewTransitionComplete onInComplete) {
		areTogglesInitialized = false;
		QualitySettings.Instance.BeginExperiment(QualitySettings.HEATMAP_EXPERIMENT);
        loadingOverlay.SetActive(false);
        // The main park view is removed while heatmaps are shown; UI_CloseButton adds it back.
        ViewManagerSystem.ViewManager.Instance.RemoveView(ViewEnum.MainPark, null, false);
		EventSystem.Register(this, eventsToListen);
		SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuOpen);
        // Disable shadows
        ParkSettingsManager.Instance.DisableShadows();
        // Disable people
        ParkManager.currentPark.PeepSpawner.PeepsActivate(false);
        // Disable props
        ParkManager.currentParkManager.GetWorld().SetPropsVisibility(false);
        EventSystem.Dispatch(GameStateEvent.HeatmapsState);
		EventSystem.Dispatch(CampaignBoostEvents.OnTrainShouldPause);
		// Every entity is grayed and coaster tracks are hidden before any metric is applied.
		InitializeEntityLooks();
		// A fresh cache on each opening, so values reflect the park as it is now rather than at an
		// earlier opening.
		bufferedHeatmapInfo = new Dictionary<HeatmapType, List<HeatmapInfo>>();
		
        UILayoutUtils.GetSideDistanceValue(out distanceNotchValue, out isLandscapeLeftSide);
		
		//Position canvas elements depending on left or right
		SetGradientAreaPosition();
		// The question mark's scene position is captured before SetQuestionMarkPosition overwrites
		// its x.
		questionMarkPosition = questionMark.anchoredPosition;
		SetQuestionMarkPosition();
		questionMark.gameObject.SetActive(false);
		
		// InitFilters must run before SetSelectedFilterUI reads each button's buildMenuCategory.
		InitFilters();
		// Gradients are built before DrawGradientBar and the tint coroutine evaluate them.
		gradients = GetGradients();
		DrawGradientBar();

		// Cleared so the Satisfaction selection below is not skipped by the early return in
		// OnHeatmapsCategorySelected.
		currentHeatmap = HeatmapType.None;
		currentCategoryFilter = HeatmapCategoryFilter.None;
		InitializeCategoryToggles();
		base.TransitionIn(onInComplete);
		OnHeatmapsCategorySelected(HeatmapType.Satisfaction);
		MemoryCleaner.CleanMemory();
		UILayoutUtils.OnOrientationChange += OnOrientationChange;
	    EventSystem.Dispatch(TutorialEvent.Tutorial, "OpenHeatMap");
	}

	public override void TransitionOut(ViewManagerSystem.ViewTransitionComplete onOutComplete) {
		// The orientation callback is removed first, so no relayout runs on a closing view.
		UILayoutUtils.OnOrientationChange -= OnOrientationChange;
        EventSystem.Unregister(this, eventsToListen);
		SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuClose);

        // Also stops any running tint coroutine, so a half-done load cannot tint entities again
        // after they are reset.
        ResetParkEntitiesTint();
        ParkManager.currentPark.GetParkEntrance().RemoveParkEntranceBuildingTint();
        // Enable shadows
        ParkSettingsManager.Instance.EnableShadows();
        // Enable people
        ParkManager.currentPark.PeepSpawner.PeepsActivate(true);
        // Enable props
        ParkManager.currentParkManager.GetWorld().SetPropsVisibility(true);
        EventSystem.Dispatch(GameStateEvent.QuitHeatmapsState);
		EventSystem.Dispatch(CampaignBoostEvents.OnTrainShouldResume);
		ParkEntitiesIconMarkerManager.Instance.ShowEntranceIconMarker();
		
		gradients = null;
		currentHeatmap = HeatmapType.None;
		currentCategoryFilter = HeatmapCategoryFilter.None;
		// Stops the toggle, filter and toggle-reveal coroutines so none of them touches the UI
		// after the view is gone.
		if (heatmapCategoryCoroutine != null) {
			CoroutineRunner.StopCoroutine(heatmapCategoryCoroutine);
		}
		if (heatmapFiltersCoroutine != null) {
			CoroutineRunner.StopCoroutine(heatmapFiltersCoroutine);
		}
		if (heatmapCategoryInitializeCoroutine != null) {
			CoroutineRunner.StopCoroutine(heatmapCategoryInitializeCoroutine);
		}

        MemoryCleaner.CleanMemory();

		// Some issue appeared with the Christmas UI elements
		// The easiest solution seems to re-enable them.
		if (SystemManager.Instance.CurrentGameStatus == GameStatus.MainPark) {
			EventSystem.Dispatch(SeasonalEvent.EnableSeasonal);
		}

		base.TransitionOut(onOutComplete);
		QualitySettings.Instance.EndExperiment();
	}
	#endregion
    /// <summary>
    /// Back closes the heatmaps the same way as the close button.
    /// </summary>
    public override void OnBackButtonPressedCallBack()
    {
        base.OnBackButtonPressedCallBack();
        UI_CloseButton();
    }

    #region HEATMAP_METHODS
    /// <summary>
    /// Rebuilds the heatmap toggles. Earlier toggles are destroyed first, then one toggle is
    /// created per heatmap type. Each starts hidden off to the right and only the first is on; a
    /// coroutine then brings them into place one by one.
    /// </summary>
    private void InitializeCategoryToggles()
	{
		Sprite[] heatmapsTypeSprites;
		if (SystemManager.IsPlayingWaterPark()) {
			heatmapsTypeSprites = waterParkHeatmapsTypeSprites;
		}
		else if (SystemManager.IsPlayingScenario()) {
			heatmapsTypeSprites = scenarioHeatmapsTypeSprites;
		}
		else { //Is playing main campaign
			heatmapsTypeSprites = this.heatmapsTypeSprites;
		}
		
		foreach (var oldToggle in categoryToggles) {
			Destroy(oldToggle.gameObject);
		}
		categoryToggles.Clear();
		// The loop count comes from categoryFiltersByHeatmapType, so the name, tag and sprite
		// arrays need at least that many entries.
		for (int i = 0, len = categoryFiltersByHeatmapType.Count; i < len; i++)
		{
			GenericCategoryToggle toggle = null;
			toggle = Instantiate(categoryImageSideTogglePrefab);
			toggle.transform.SetParent(categoryList.transform, false);
			toggle.transform.localPosition = CATEGORY_TOGGLE_INITIAL_POSITION_HIDDEN;
			toggle.SetName(Localization.Instance.GetLocalizedString(heatmapsTypeName[i]));
			toggle.SetIconSprite(heatmapsTypeSprites[i]);
			toggle.IsOn = i == 0;
			// Each toggle gets this view and its own type, so the view can be told which heatmap
			// type the toggle stands for.
			toggle.heatmapsView = this;
			toggle.heatmapsCategory = (HeatmapType)i;
			toggle.Toggle.group = categoryList;
			toggle.gameObject.tag = heatmapsTypeTags[i];
			categoryToggles.Add(toggle);
		}
		heatmapCategoryInitializeCoroutine = MakeTogglesVisible();
		CoroutineRunner.RunCoroutine(heatmapCategoryInitializeCoroutine);
	}

	/// <summary>
	/// Waits 0.2 s, stacks the toggles, then moves each one to its final x and replays its pop
	/// animation, 0.05 s apart. Toggle moves requested before this finishes are deferred until
	/// areTogglesInitialized is set.
	/// </summary>
	private IEnumerator MakeTogglesVisible() {
		yield return waitForSecondsInitialize;
		RepositionToggles();
		float offsetNotch = (isLandscapeLeftSide) ? 0 : distanceNotchValue;
		foreach(var toggle in categoryToggles) {
			Vector3 pos = toggle.transform.localPosition;
			pos.x =  TogglesFinalXPosition - offsetNotch;
			toggle.transform.localPosition = pos;
			toggle.PopAnim.UpdatePosition();
			toggle.PopAnim.Replay();
			yield return waitForSeconds;
		}
		areTogglesInitialized =true;
	}

	/// <summary>
	/// Stacks the toggles upward, walking from the last one so toggle 0 ends on top. With five
	/// toggles and toggle 2 selected, the y values are toggle 4 at 70, toggle 3 at 180, toggle 2 at
	/// 310, toggle 1 at 440 and toggle 0 at 550. Pass true after a relayout so each pop animation
	/// takes the new position.
	/// </summary>
	private void RepositionToggles(bool updatePosition =false) {
		float offsetNotch = (isLandscapeLeftSide) ? 0 : distanceNotchValue;
		Vector3 pos = CATEGORY_TOGGLE_INITIAL_POSITION;
		pos.x -= offsetNotch;
		for(int i = categoryToggles.Count -1; i>=0; i--) {
			var toggle = categoryToggles[i];
			if (toggle.IsOn) {
				pos += CATEGORY_SELECTED_TOGGLE_OFFSET;
			}
			toggle.transform.localPosition = pos;
			pos += CATEGORY_TOGGLE_HEIGHT_OFFSET;
			if (toggle.IsOn) {
				pos += CATEGORY_SELECTED_TOGGLE_OFFSET;
			}
			if (updatePosition) {
				toggle.PopAnim.UpdatePosition();
			}			
		}
	}
	
	/// <summary>
	/// Switches to another heatmap type. Selecting the current type does nothing. The tab sound
	/// only plays when no other effect is playing. The filter resets to All, except for
	/// DecorationValue whose only button is Rides. The toggles are then moved, the filter buttons
	/// rebuilt and the park re-tinted.
	/// </summary>
	public void OnHeatmapsCategorySelected(HeatmapType type)
	{
		if (currentHeatmap == type) {
			return;
		}
		if (!SoundManager.Instance.IsSoundFXPlaying())
		{
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TabSelect);
		}

		currentHeatmap = type;
		// None also maps to All, but no toggle exists for it.
		switch (type) {
			case HeatmapType.Satisfaction:
				case HeatmapType.Revenue:
				case HeatmapType.Load:
				case HeatmapType.Value:
				case HeatmapType.None:
					currentCategoryFilter = HeatmapCategoryFilter.All;
					break;
			case HeatmapType.DecorationValue:
				currentCategoryFilter = HeatmapCategoryFilter.Rides;
				break;
		}
		PositionTogglesAndQuestionMark();
		SetSelectedFilterUI(refreshFiltersVisibility:true);
		UpdateHeatmap();
	}
	
	/// <summary>
	/// The int from a filter button is cast to HeatmapCategoryFilter. Picking the active filter
	/// does nothing. The button set stays as it is and only highlights change. UpdateHeatmap reuses
	/// the cached infos for the current type, so this only re-tints.
	/// </summary>
	public void UI_SetCategoryFilter(int filter) {
		HeatmapCategoryFilter newFilter = (HeatmapCategoryFilter)filter;
		if (currentCategoryFilter == newFilter) {
			return;
		}
		if (!SoundManager.Instance.IsSoundFXPlaying()) {
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TabSelect);
		}

		currentCategoryFilter = newFilter;
		SetSelectedFilterUI(refreshFiltersVisibility: false);
		UpdateHeatmap();
	}

	/// <summary>
	/// Fills the tooltip with the keys for the current heatmap. For None no text is set, but the
	/// tooltip is still opened.
	/// </summary>
	public void UI_ShowHeatmapTooltip(StatTooltip bubble) {
		switch (currentHeatmap) {
		case HeatmapType.Satisfaction:
			bubble.SetString(HeatmapsTooltipTitleSatisfaction, HeatmapsTooltipMessageSatisfaction);
			break;
		case HeatmapType.Revenue:
			bubble.SetString(HeatmapsTooltipTitleRevenue, HeatmapsTooltipMessageRevenue);
			break;
		case HeatmapType.Load:
			bubble.SetString(HeatmapsTooltipTitleLoad, HeatmapsTooltipMessageLoad);
			break;
		case HeatmapType.Value:
			bubble.SetString(HeatmapsTooltipTitleParkValue, HeatmapsTooltipMessageParkValue);
			break;
		case HeatmapType.DecorationValue:
			bubble.SetString(HeatmapsTooltipTitleDecoration, HeatmapsTooltipMessageDecoration);
			break;
		}
		
		bubble.UI_StatTooltipPressed();
	}


	private void PositionTogglesAndQuestionMark()
	{
		heatmapCategoryCoroutine = PositionTogglesAndQuestionMarkCoroutine();
		CoroutineRunner.RunCoroutine(heatmapCategoryCoroutine);
	}

	/// <summary>
	/// Waits until the end of the frame before reading toggle states. If the toggles are not yet
	/// shown, it only waits for MakeTogglesVisible to stack them, then puts the question mark level
	/// with the selected toggle.
	/// </summary>
	private IEnumerator PositionTogglesAndQuestionMarkCoroutine() {
		yield return new WaitForEndOfFrame();
		if (areTogglesInitialized) {
			RepositionToggles();
		}
		while(!areTogglesInitialized) {
			yield return null;
		}
		// Indexes the toggles by heatmap type, which relies on toggle i standing for type i.
		questionMarkPosition.y = categoryToggles[(int)currentHeatmap].transform.localPosition.y;
		questionMark.anchoredPosition = questionMarkPosition;
		if (!questionMark.gameObject.activeSelf) {
			questionMark.gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// With refreshFiltersVisibility, hides every filter button, restarts the staggered reveal for
	/// the current type and sends the analytics event. Without it, only the selection highlight is
	/// refreshed on every button. Either way the label above the value is set, for example Load
	/// with Shop picks the average shop key.
	/// </summary>
	private void SetSelectedFilterUI(bool refreshFiltersVisibility = true) {
		if (refreshFiltersVisibility) {
			foreach(var cat in categoryButtons){
				cat.gameObject.SetActive(false);
			}
			if (heatmapFiltersCoroutine != null) {
				CoroutineRunner.StopCoroutine(heatmapFiltersCoroutine);
				heatmapFiltersCoroutine = null;
			}
			heatmapFiltersCoroutine = RefreshFiltersVisibilityCoroutine();
			CoroutineRunner.RunCoroutine(heatmapFiltersCoroutine);
			AnalyticsWrapper.SendEvent(AnalyticsConstants.CheckHeatmapsEventName, new Dictionary<string, object>()
			{
				{"checkHeatMapPlayerLevel", Account.Instance.PlayerLevel},
				{"checkHeatmapsTab", currentHeatmap.ToString()},
				{"checkHeatmapsParkContext", SystemManager.Instance.CurrentGameStatus.ToString()}
			});
		}
		else {
			for (int i=0, len=categoryButtons.Length; i < len; i++){
				string categoryName = categoryButtons[i].buildMenuCategory.filterString;
				categoryButtons[i].isEmpty = false;
				categoryButtons[i].Refresh(categoryName == currentCategoryFilter.ToString(), isEmpty: false);
			}
		}
		if (totalAmountLabelText != null) {
			// Revenue and Value show sums, so only the other types get the average wording.
			bool showAveragePrefix = currentHeatmap != HeatmapType.Revenue && currentHeatmap != HeatmapType.Value;
			switch (currentCategoryFilter) {
				case HeatmapCategoryFilter.Rides:
					totalAmountLabelText.text = Localization.Instance.GetLocalizedString(showAveragePrefix ? HeatmapsCategoryAverageTotalRides : HeatmapsCategoryTotalRides);
					break;
				case HeatmapCategoryFilter.Resto:
					totalAmountLabelText.text = Localization.Instance.GetLocalizedString(showAveragePrefix ? HeatmapsCategoryAverageTotalResto : HeatmapsCategoryTotalResto);
					break;
				case HeatmapCategoryFilter.Shop:
					totalAmountLabelText.text = Localization.Instance.GetLocalizedString(showAveragePrefix ? HeatmapsCategoryAverageTotalShop : HeatmapsCategoryTotalShop);
					break;
				case HeatmapCategoryFilter.Utilities:
					totalAmountLabelText.text = Localization.Instance.GetLocalizedString(showAveragePrefix ? HeatmapsCategoryAverageTotalUtilities : HeatmapsCategoryTotalUtilities);
					break;
				case HeatmapCategoryFilter.Decorations:
					totalAmountLabelText.text = Localization.Instance.GetLocalizedString(showAveragePrefix ? HeatmapsCategoryAverageTotalDecorations : HeatmapsCategoryTotalDecorations);
					break;
				case HeatmapCategoryFilter.All:
					totalAmountLabelText.text = Localization.Instance.GetLocalizedString(showAveragePrefix ? HeatmapsCategoryAverageTotalAll : HeatmapsCategoryTotalAll);
					break;
			}
		}
	}

	/// <summary>
	/// After 0.2 s, places and reveals the buttons listed for currentHeatmap from x 0 leftward,
	/// 0.05 s apart. A type with no entry, such as None, leaves every button hidden. The handle is
	/// cleared at the end so SetSelectedFilterUI knows nothing is running.
	/// </summary>
	private IEnumerator RefreshFiltersVisibilityCoroutine() {
		yield return waitForSecondsInitialize;
		List<HeatmapCategoryFilter> categoryFilter;
		if (categoryFiltersByHeatmapType.TryGetValue(currentHeatmap, out categoryFilter))
		{
			Vector3 pos = Vector3.zero;
			string filterName = string.Empty;
			foreach (var filter in categoryFilter)
			{
				CategoryButton button = categoryButtons[(int)filter];
				button.transform.localPosition = pos;
				pos += CATEGORY_BUTTON_WIDTH_OFFSET;
				button.gameObject.SetActive(true);
				if (button.popAnim != null) {
					button.popAnim.UpdatePosition();
					button.popAnim.Replay();
				}
				filterName = button.buildMenuCategory.filterString;
				button.isEmpty = false;
				button.Refresh(filterName == currentCategoryFilter.ToString(), isEmpty: false);
				yield return waitForSeconds;
			}
		}
		heatmapFiltersCoroutine = null;
	}
	
	/// <summary>
	/// Starts a reload for currentHeatmap and currentCategoryFilter. The view reports lost focus
	/// until the tint coroutine ends and calls ViewGainedFocus.
	/// </summary>
	private void UpdateHeatmap()
	{

        ViewLostFocus();

        // A load still in progress is stopped before the new one starts. The cache is only written
        // after a full pass, so a stopped pass leaves no partial list.
        if (heatmapLoadingCoroutine != null) {
            CoroutineRunner.StopCoroutine(heatmapLoadingCoroutine);
            heatmapLoadingCoroutine = null;
        }

        if (totalAmountValueText != null) {
            totalAmountValueText.text = DefaultTotalAmount.ToString();
        }

        // Shown until the tint coroutine finishes.
        loadingOverlay.SetActive(true);

        heatmapLoadingCoroutine = TintParkEntitiesAndEntrance(currentHeatmap);
        CoroutineRunner.RunCoroutine(heatmapLoadingCoroutine);
    }
    /// <summary>
    /// Leaves heatmap mode and brings back the main park view that TransitionIn removed. Also
    /// called on back press and when the finance button event arrives.
    /// </summary>
    public void UI_CloseButton()
	{
		ViewManagerSystem.ViewManager.Instance.RemoveView(ViewEnum.HeatmapsView, null, false);
		EventSystem.Dispatch(GameStateEvent.NormalGameState);
        ViewManagerSystem.ViewManager.Instance.AddView(ViewEnum.MainPark);
    }

	/// <summary>
	/// Paints the legend texture column by column. Each column's fraction across the width picks
	/// one of the four quarter segments and is mapped into that segment. For a width of 101, column
	/// 60 is 0.6, which falls in segment 2 (0.5 to 0.75) at local time (0.6 - 0.5) / 0.25 = 0.4.
	/// Every row of a column gets the same colour.
	/// </summary>
	private void DrawGradientBar()
	{
		if (gradientImageGameObject != null && gradients != null) {
			float percentSize = GetPercentageIncrementSize();
			Image image = gradientImageGameObject.GetComponent<Image>();
			RectTransform gradientImageRectTransform = image.GetComponent<RectTransform>();
			int imageWidth = (int)gradientImageRectTransform.GetWidth();
			int imageHeight = (int)gradientImageRectTransform.GetHeight();
			Texture2D texture = new Texture2D(imageWidth, imageHeight);
			for (int i = 0; i < imageWidth; i++) {
				float percentage = i / (float)(imageWidth - 1);
				Color pixelColor = GRAY;
				for (int j = 0; j < gradients.Length; j++) {
					float lowerLimit = j * percentSize;
					float upperLimit = lowerLimit + percentSize;
					if (upperLimit > percentage) {
						pixelColor = gradients[j].Evaluate((percentage - lowerLimit) / (percentSize));
						break;
					}
				}

				for (int j = 0; j < imageHeight; j++) {
					texture.SetPixel(i, j, pixelColor);
				}
			}

			texture.Apply();

			image.sprite = Sprite.Create(texture, new Rect(0, 0, imageWidth, imageHeight), new Vector2(0.5f, 0.5f));
		}
	}

    /// <summary>
    /// Loads one heatmap in three phases. Phase one runs only when the type is not cached: it
    /// builds one info per entity, yielding twice per entity to spread the work over frames. Phase
    /// two tints and labels every entity by the current filter. Phase three handles the entrance.
    /// The total is then set, the overlay is hidden and focus comes back.
    /// </summary>
    private IEnumerator TintParkEntitiesAndEntrance(HeatmapType heatmapType) {

        ParkEntrance parkEntrance = ParkManager.currentPark.GetParkEntrance();
        float parkEntranceRevenue = 0;
        SimulationManager simManager = SimulationManager.Instance;
        // Min value and Max value for each kind of entity
        float minValue = 0;
        float maxValue;
        // Revenue and Value are scaled by the simulation's maxima. The other types are already
        // fractions, so their scale is 1.
        switch (heatmapType) {
            case HeatmapType.Revenue:
                parkEntranceRevenue = parkEntrance.GetHourlyRevenue();
                maxValue = simManager.RevenuePerHourMax;
                break;
            case HeatmapType.Value:
                maxValue = simManager.TotalValueMax;
                break;
            case HeatmapType.Satisfaction:
            case HeatmapType.Load:
            case HeatmapType.DecorationValue:
                maxValue = 1f;
                break;
            default:
                maxValue = 1.0f;
                break;
        }

        float diffValues = maxValue - minValue;
        Localization loc = Localization.Instance;

        ParkEntitiesIconMarkerManager iconMarkerManager = ParkEntitiesIconMarkerManager.Instance;

        List<ParkEntity> entities = ParkManager.currentPark.GetParkEntities();
        // Cached types skip straight to tinting, which is why a filter change is quick.
        if (entities != null && !bufferedHeatmapInfo.ContainsKey(heatmapType)) {
            List<HeatmapInfo> heatmapInfoList = new List<HeatmapInfo>();
            for (int i = 0; i < entities.Count; i++) {
                HeatmapInfo entityHeatmapInfo = new HeatmapInfo();
                ParkEntity entity = entities[i];
                BasicBrick entityBasicBrick = null;
                if (entityBasicBrick == null) {
                    entityBasicBrick = entity.construction.GetBrick<BasicBrick>();
                }
                // -1 marks an entity that has no value for this heatmap; it keeps GRAY and no
                // text.
                float percentageValue = -1;
                Color color = GRAY;
                switch (heatmapType) {
                    case HeatmapType.Revenue:
                        // Props and utilities have no revenue heatmap value.
                        if (entity.parkEntityData.cardType != CardTypeEnum.Prop && entity.parkEntityData.cardType != CardTypeEnum.Utilities) {
                            // We use GetCashFlowWithModifiers to get the real value, no using the total variable that contains the accrual value
                            var revenue = entityBasicBrick.GetCashFlowWithModifiers();
                            // The ratio is clamped by maxValue, not by 1. With a maximum of 200,
                            // revenue 50 gives 0.25, while a ratio above 1 matches no segment and
                            // takes the top green below.
                            percentageValue = Mathf.Min(revenue / diffValues, maxValue);
                            entityHeatmapInfo.entityText = loc.StringFormatGameCurrencyWithSign(revenue);
                            entityHeatmapInfo.amount = revenue;
                        }
                        break;
                    case HeatmapType.Load:
                        // Props and the listed service and staff buildings have no load value.
                        if (!(entity.parkEntityData is PropData) &&
                            !(entity.parkEntityData is MaintenanceData) &&
                            !(entity.parkEntityData is InfoBoothData) &&
                            !(entity.parkEntityData is JanitorBoothData) &&
                            !(entity.parkEntityData is SecurityGuardBoothData) &&
                            !(entity.parkEntityData is PhotoBoothData) &&
                            !(entity.parkEntityData is EntertainerData) &&
                            !(entity.parkEntityData is CollectorBoothData)) {
                            float load = 0;
                            load = entityBasicBrick.GetRideLoad();
                            percentageValue = Mathf.Min(load, maxValue);
                            // Load 0.423 is shown as 43%, rounding up.
                            entityHeatmapInfo.entityText = loc.StringFormatIntPercentage(Mathf.CeilToInt(percentageValue * 100));
                            entityHeatmapInfo.amount = percentageValue;
                        }
                        break;
                    case HeatmapType.Value:
                        // Photo booths and achievement trophy props are left out of park value.
                        if (!(entity.parkEntityData is PhotoBoothData)) {   //No photobooth in Park Value Tab
                            var isAchievementTrophyArc = (entity.parkEntityData is PropData && entity.parkEntityData.identificationName.StartsWith(ACHIEVEMENT_TROPHY_NAME_MARKER));
                            if (!isAchievementTrophyArc) {  // No achievement trophy arc on park value
                                float value = entity.TotalInstanceValue;
                                percentageValue = Mathf.Min(value / diffValues, maxValue);
                                entityHeatmapInfo.entityText = loc.StringFormatParkValue((long)value, true);
                                entityHeatmapInfo.amount = value;
                            }
                        }
                        break;
                    case HeatmapType.DecorationValue:
                        // Only card types other than props, utilities, restos and shops get a
                        // decoration value; an entity without a DecoratedBrick counts as 0.
                        if (entity.parkEntityData.cardType != CardTypeEnum.Prop &&
                            entity.parkEntityData.cardType != CardTypeEnum.Utilities &&
                            entity.parkEntityData.cardType != CardTypeEnum.Resto &&
                            entity.parkEntityData.cardType != CardTypeEnum.Shop) {
                            int decoValue = 0;
                            DecoratedBrick decoratedBrick = entity.construction.GetBrick<DecoratedBrick>();
                            if (decoratedBrick != null) {
                                decoValue = decoratedBrick.DecoValue;
                            }

                            // DecoValue 45 becomes 0.45 for the colour, while the text shows 45%.
                            float realDeco = decoValue / 100.0f;
                            percentageValue = Mathf.Min(realDeco, maxValue);
                            entityHeatmapInfo.entityText = loc.StringFormatIntPercentage(decoValue);
                            entityHeatmapInfo.amount = percentageValue;
                        }
                        break;
                    case HeatmapType.Satisfaction:
                        // We are using AvgSatisfaction instead of TotalSatisfaction,
                        // but notice that TotalSatisfaction != AvgSatisfaction
                        if (entity.parkEntityData.cardType != CardTypeEnum.Prop && entity.parkEntityData.cardType != CardTypeEnum.Utilities) {
                            // AvgSatisfaction 87.6 gives 0.876 and the text "+ 87%", rounding
                            // down.
                            var satisfaction = entityBasicBrick.AvgSatisfaction / 100f;
                            percentageValue = Mathf.Min(satisfaction, maxValue);
                            entityHeatmapInfo.entityText = "+ " + loc.StringFormatIntPercentage(Mathf.FloorToInt(percentageValue * 100));
                            entityHeatmapInfo.amount = percentageValue;
                        }
                        break;
                }
                // Lets a frame pass between entities, so with 200 entities the cache takes about
                // 400 frames to build.
                yield return null;

                // Looks up the segment with >=, so exactly 0.25 ends segment 0 at its top colour
                // and 1.0 ends segment 3 at GREEN. A value above 1 matches nothing and falls back
                // to the top of the last gradient.
                if (percentageValue != -1) {
                    float percentSize = GetPercentageIncrementSize();
                    for (int j = 0; j < gradients.Length; j++) {
                        float lowerLimit = j * percentSize;
                        float upperLimit = lowerLimit + percentSize;
                        if (upperLimit >= percentageValue) {
                            color = gradients[j].Evaluate((percentageValue - lowerLimit) / (percentSize));
                            break;
                        }
                    }
                    if (color == GRAY) {
                        color = gradients[gradients.Length - 1].Evaluate(1f);
                    }
                }

                // Every entity gets a filter, even one with no value, so filtering still grays it
                // correctly.
                entityHeatmapInfo.filter = SetCategoryFilter(entity.parkEntityData.cardType);
                entityHeatmapInfo.entityColor = color;
                heatmapInfoList.Add(entityHeatmapInfo);
                yield return null;
            }
            // Written only after the whole list is built.
            bufferedHeatmapInfo[heatmapType] = heatmapInfoList;
        }

        // Reads the cache by entity index, so the park's entity list must not change between
        // building the cache and this loop.
        for (int i = 0; i < entities.Count; i++) {
            HeatmapInfo entityHeatmapInfo = bufferedHeatmapInfo[heatmapType][i];
            ParkEntity entity = entities[i];
            BasicBrick entityBasicBrick = entity.construction.GetBrick<BasicBrick>();

            entity.SetVisualizingMode(true);
            // Tint the park entity
            if (entityHeatmapInfo.filter == currentCategoryFilter || currentCategoryFilter == HeatmapCategoryFilter.All) {
                entityBasicBrick.Tint(entityHeatmapInfo.entityColor);
            } else {
                entityBasicBrick.Tint(GRAY);
            }

            // Show the information bubble
            if (entityHeatmapInfo.entityText == null || entityHeatmapInfo.entityText.Length == 0 ||
                (entityHeatmapInfo.filter != currentCategoryFilter && currentCategoryFilter != HeatmapCategoryFilter.All)) {
                iconMarkerManager.HideParkEntityIconMarker(entity, true);
            } else {
                iconMarkerManager.SetParkEntityIconMarkerToHeatmapMode(entity, entityHeatmapInfo.entityText);
            }
        }

        // Tint the entrance of the park
        float parkEntrancePercentageValue = -1;
        switch (heatmapType) {
            case HeatmapType.Revenue:
                EntrancePriceBonusData expensiveEB = SimulationParameters.GetEntrancePriceBonusByType(EntrancePriceBonusTypeEnum.Expensive);
                // Highest entrance revenue used for scaling. With default price 10, threshold 0.5
                // and capacity 100, it is (10 × 1.5 − 1) × 100 = 1400, so hourly revenue 700 maps
                // to 0.5. A zero or negative result maps to 0.
                float maxEntranceRevenue = ((simManager.ParkEntranceDefaultPrice * (expensiveEB.parkPriceRatioTresholdMin + 1.0f)) - 1) * simManager.RealParkCapacity;
                if (maxEntranceRevenue > 0) {
                    parkEntrancePercentageValue = parkEntranceRevenue / maxEntranceRevenue;
                } else {
                    parkEntrancePercentageValue = 0;
                }
                iconMarkerManager.SetParkEntranceIconMarkerToHeatmapMode(loc.StringFormatGameCurrencyWithSign(parkEntranceRevenue));
                break;
            case HeatmapType.Load:
                int realParkCapacity = simManager.RealParkCapacity;
                if (realParkCapacity > 0) {
                    // Guests over capacity: 150 of 200 gives 0.75, shown as 75%.
                    parkEntrancePercentageValue = ((float)simManager.GetPeepsInThePark()) / ((float)realParkCapacity);
                } else {
                    parkEntrancePercentageValue = 0;
                }
                iconMarkerManager.SetParkEntranceIconMarkerToHeatmapMode(loc.StringFormatIntPercentage(Mathf.RoundToInt(parkEntrancePercentageValue * 100)));
                break;
            case HeatmapType.Satisfaction:
            case HeatmapType.Value:
            case HeatmapType.DecorationValue:
            default:
                // Don't tint the building
                parkEntrance.TintParkEntranceBuilding(GRAY);
                iconMarkerManager.SetParkEntranceIconMarkerToRegularMode();
                // Hide the information bubble
                iconMarkerManager.HideEntranceIconMarker();
                break;
        }

        // Only Revenue and Load reach this; other types already grayed the entrance above.
        if (parkEntrancePercentageValue != -1) {
            Color color = GRAY;
            float percentSize = GetPercentageIncrementSize();
            for (int j = 0; j < gradients.Length; j++) {
                float lowerLimit = j * percentSize;
                float upperLimit = lowerLimit + percentSize;
                if (upperLimit >= parkEntrancePercentageValue) {
                    color = gradients[j].Evaluate((parkEntrancePercentageValue - lowerLimit) / (percentSize));
                    break;
                }
            }
            if (color == GRAY) {
                color = gradients[gradients.Length - 1].Evaluate(1f);
            }

            //Since there is no filter for the entrance, the visibility of the entrance tinting depends on the 'All' filter
            if (currentCategoryFilter == HeatmapCategoryFilter.All) {
                parkEntrance.TintParkEntranceBuilding(color);
            } else {
                parkEntrance.TintParkEntranceBuilding(GRAY);
                // Hide the information bubble
                iconMarkerManager.SetParkEntranceIconMarkerToRegularMode();
                iconMarkerManager.HideEntranceIconMarker();
            }
        }
        // The value label reads the cached list, so it follows the current filter without
        // recomputing.
        SetTotalAmountValue(bufferedHeatmapInfo[heatmapType]);

        loadingOverlay.SetActive(false);

        heatmapLoadingCoroutine = null;

        ViewGainedFocus();
    }

	/// <summary>
	/// Undoes all heatmap visuals. The tint coroutine is stopped first so it cannot tint again
	/// afterward. Coaster tracks are shown again only for open coasters; every entity returns to
	/// its regular marker, leaves visualizing mode and loses its tint.
	/// </summary>
	private void ResetParkEntitiesTint() {

        if (heatmapLoadingCoroutine != null)
        {
            CoroutineRunner.StopCoroutine(heatmapLoadingCoroutine);
            heatmapLoadingCoroutine = null;
        }


        ParkEntitiesIconMarkerManager iconMarkerManager = ParkEntitiesIconMarkerManager.Instance;

		iconMarkerManager.SetParkEntranceIconMarkerToRegularMode();

		List<ParkEntity> entities = ParkManager.currentPark.GetParkEntities();
		if (entities != null) {
			CoasterBrick coaster;
			foreach (var entity in entities) {
				if (ParkEntityIdentityHelper.IsParkEntityCoaster(entity.parkEntityData) && entity.IsOpen) {
					coaster = entity.construction.GetBrick<CoasterBrick>();
					coaster.EnableTrackVisuals(true);
				}

				iconMarkerManager.SetParkEntityIconMarkerToRegularMode(entity);
				
				entity.SetVisualizingMode(false);
				entity.construction.GetBrick<BasicBrick>().RemoveTint();
			}
		}
	}

	/// <summary>
	/// Start look for heatmap mode: the entrance marker is hidden, all coaster tracks are hidden,
	/// and every entity enters visualizing mode grayed.
	/// </summary>
	private void InitializeEntityLooks() {
		ParkEntitiesIconMarkerManager iconMarkerManager = ParkEntitiesIconMarkerManager.Instance;
		iconMarkerManager.HideEntranceIconMarker();

		List<ParkEntity> entities = ParkManager.currentPark.GetParkEntities();
		if (entities != null) {
			CoasterBrick coaster;
			foreach (var entity in entities) {
				if (ParkEntityIdentityHelper.IsParkEntityCoaster(entity.parkEntityData)) {
					coaster = entity.construction.GetBrick<CoasterBrick>();
					coaster.EnableTrackVisuals(false);
				}

				entity.SetVisualizingMode(true);
				entity.construction.GetBrick<BasicBrick>().Tint(GRAY, 0);
			}
		}
	}
	#endregion


	/// <summary>
	/// Fully opaque at both ends. A new array is returned on each call.
	/// </summary>
	private GradientAlphaKey[] GetDefaultGradientAlphaKeys()
	{
		GradientAlphaKey[] alphaKeys = new GradientAlphaKey[2];
		alphaKeys[0].alpha = 1f;
		alphaKeys[0].time = 0f;
		alphaKeys[1].alpha = 1f;
		alphaKeys[1].time = 1f;
		return alphaKeys;
	}

	/// <summary>
	/// Builds the four segments in scale order; their index decides which quarter of the 0 to 1
	/// range each one covers.
	/// </summary>
	private Gradient[] GetGradients() {
		GradientAlphaKey[] alphaKeys = GetDefaultGradientAlphaKeys();

		Gradient RedToOrange = new Gradient();
		GradientColorKey[] red_orange_colorKeys = new GradientColorKey[2];
		red_orange_colorKeys[0].color = RED;
		red_orange_colorKeys[0].time = 0f;
		red_orange_colorKeys[1].color = RED_TO_YELLOW;
		red_orange_colorKeys[1].time = 1f;
		RedToOrange.SetKeys(red_orange_colorKeys, alphaKeys);

		Gradient OrangeToYellow = new Gradient();
		GradientColorKey[] orange_yellow_colorKeys = new GradientColorKey[2];
		orange_yellow_colorKeys[0].color = RED_TO_YELLOW;
		orange_yellow_colorKeys[0].time = 0f;
		orange_yellow_colorKeys[1].color = YELLOW;
		orange_yellow_colorKeys[1].time = 1f;
		OrangeToYellow.SetKeys(orange_yellow_colorKeys, alphaKeys);

		Gradient YellowToLime = new Gradient();
		GradientColorKey[] yellow_lime_colorKeys = new GradientColorKey[2];
		yellow_lime_colorKeys[0].color = YELLOW;
		yellow_lime_colorKeys[0].time = 0f;
		yellow_lime_colorKeys[1].color = YELLOW_TO_GREEN;
		yellow_lime_colorKeys[1].time = 1f;
		YellowToLime.SetKeys(yellow_lime_colorKeys, GetDefaultGradientAlphaKeys());

		Gradient LimeToGreen = new Gradient();
		GradientColorKey[] lime_green_colorKeys = new GradientColorKey[2];
		lime_green_colorKeys[0].color = YELLOW_TO_GREEN;
		lime_green_colorKeys[0].time = 0f;
		lime_green_colorKeys[1].color = GREEN;
		lime_green_colorKeys[1].time = 1f;
		LimeToGreen.SetKeys(lime_green_colorKeys, GetDefaultGradientAlphaKeys());

		return new Gradient[] { RedToOrange, OrangeToYellow, YellowToLime, LimeToGreen };
	}

	/// <summary>
	/// 0.25 with the four gradients. It is 0 before gradients exist, and then the lookup loops run
	/// zero times.
	/// </summary>
	private float GetPercentageIncrementSize() {
		if (gradients == null || gradients.Length == 0) {
			return 0;
		}
		return 1.0f / gradients.Length;
	}

	/// <summary>
	/// Gives other code the gray used for filtered or valueless entities.
	/// </summary>
	public static Color GetViewTintingColor() {
		return GRAY;
	}

	#region EventHandling

	/// <summary>
	/// Only FinanceButtonPressed is handled, and it closes the view; every other UIEvent is
	/// ignored.
	/// </summary>
	public void HandleEvent(IComparable gameEvent, object data)
	{
		if (gameEvent is UIEvent)
		{
			UIEvent uiEvent = (UIEvent)gameEvent;

			switch (uiEvent)
			{
				case UIEvent.FinanceButtonPressed:
					UI_CloseButton();
					break;
			}
		}
	}

	/// <summary>
	/// Maps a card type to its filter: BYO and FlatRide go to Rides, Resto, Cart and Stand go to
	/// Resto. Any other type gets None, so it keeps its colour only under All.
	/// </summary>
	private HeatmapCategoryFilter SetCategoryFilter(CardTypeEnum cardType) {
		switch (cardType) {
			case CardTypeEnum.BYO:
			case CardTypeEnum.FlatRide:
				return HeatmapCategoryFilter.Rides;
			case CardTypeEnum.Prop:
				return HeatmapCategoryFilter.Decorations;
			case CardTypeEnum.Resto:
			case CardTypeEnum.Cart:
			case CardTypeEnum.Stand:
				return HeatmapCategoryFilter.Resto;
			case CardTypeEnum.Shop:
				return HeatmapCategoryFilter.Shop;
			case CardTypeEnum.Utilities:
				return HeatmapCategoryFilter.Utilities;
		}
		return HeatmapCategoryFilter.None;
	}
	#endregion

    /// <summary>
    /// Gives button i the filter name of enum value i, so button 2 gets "Shop". filtersName must
    /// have at least as many entries as there are buttons.
    /// </summary>
    private void InitFilters() {
        for (int i=0, len=categoryButtons.Length; i < len; i++){
            categoryButtons[i].buildMenuCategory = new BuildMenuFilter();
            categoryButtons[i].buildMenuCategory.filterString = ((HeatmapCategoryFilter)i).ToString();
            categoryButtons[i].buildMenuCategory.displayName = filtersName[i];
        }
    }

    /// <summary>
    /// Fills the value label from the cached infos, counting only entities with text that pass the
    /// filter. Revenue and Value show a sum, and under All the revenue sum adds the entrance's
    /// hourly revenue. Other types show an average percent.
    /// </summary>
    private void SetTotalAmountValue(List<HeatmapInfo> heatmapInfoList) {
        if (currentHeatmap == HeatmapType.Revenue || currentHeatmap == HeatmapType.Value) {
            float totalValue = 0;
            for (int i=0, len=heatmapInfoList.Count; i < len; i++) {
                HeatmapInfo heatmapInfoData = heatmapInfoList[i];
                if (heatmapInfoData.entityText != null && heatmapInfoData.entityText.Length > 0 &&
                    (heatmapInfoData.filter == currentCategoryFilter || currentCategoryFilter == HeatmapCategoryFilter.All)) {
                    totalValue += heatmapInfoData.amount;
                }
            }
            if (currentHeatmap == HeatmapType.Revenue) {
                if (currentCategoryFilter == HeatmapCategoryFilter.All) {
                    float parkEntranceRevenue = ParkManager.currentPark.GetParkEntrance().GetHourlyRevenue();
                    totalValue += parkEntranceRevenue;
                }
                totalAmountValueText.text = Localization.Instance.StringFormatGameCurrencyWithSign(totalValue);
            }
            else if (currentHeatmap == HeatmapType.Value) { // Just in case, but it's the only one left.
                totalAmountValueText.text = Localization.Instance.StringFormatParkValue((long)totalValue, false);
            }
        }
        else {
            int totalCount = 0;
            float totalValue = 0;
            for (int i=0, len=heatmapInfoList.Count; i < len; i++) {
                HeatmapInfo heatmapInfoData = heatmapInfoList[i];
                if (heatmapInfoData.entityText != null && heatmapInfoData.entityText.Length > 0 &&
                    (heatmapInfoData.filter == currentCategoryFilter || currentCategoryFilter == HeatmapCategoryFilter.All)) {
                    totalCount++;
                    totalValue += heatmapInfoData.amount;
                }
            }
            // With no matching entity the label shows 0, which also avoids dividing by zero.
            if (totalCount == 0) {
                totalAmountValueText.text = totalCount.ToString();
                return;
            }
            switch (currentHeatmap) {
                case HeatmapType.Load:
                    if (currentCategoryFilter == HeatmapCategoryFilter.All) {
                        SimulationManager simManager = SimulationManager.Instance;
                        // Under All the park's overall load counts as one more sample. Loads 0.5
                        // and 0.8 plus a park load of 0.6 give 1.9 / 3 × 100 = 63.3, shown as 64%.
                        float parkLoad = simManager.RealParkCapacity > 0 ? ((float)simManager.GetPeepsInThePark()) / ((float)simManager.RealParkCapacity) : 0;
                        totalValue += parkLoad;
                        totalCount++;
                    }
                    float average = totalValue / totalCount * 100;
                    totalAmountValueText.text = Localization.Instance.StringFormatIntPercentage(Mathf.CeilToInt(average));
                    break;
                case HeatmapType.Satisfaction:
                case HeatmapType.DecorationValue:
                    // Satisfactions 0.7 and 0.85 give 77.5, shown as 77%, rounding down.
                    float average2 = totalValue / totalCount * 100;
                    totalAmountValueText.text = Localization.Instance.StringFormatIntPercentage(Mathf.FloorToInt(average2));
                    break;
            }
        }
    }

#region CanvasRelocatedOnNotch
	/// <summary>
	/// With the notch on the left, the gradient area moves right by the notch distance; otherwise
	/// it sits at x 0.
	/// </summary>
	private void SetGradientAreaPosition() {
		Vector3 pos = gradientArea.anchoredPosition;
		pos.x = (isLandscapeLeftSide) ? distanceNotchValue : 0;
		gradientArea.anchoredPosition = pos;
	}

	/// <summary>
	/// With the notch on the right, the question mark moves left by the notch distance.
	/// </summary>
	private void SetQuestionMarkPosition() {
		questionMarkPosition.x = (isLandscapeLeftSide) ? 0 : - distanceNotchValue;
		questionMark.anchoredPosition = questionMarkPosition;
	}

	/// <summary>
	/// Reads the notch side again and moves the gradient area, toggles and question mark only when
	/// the reported distance is positive.
	/// </summary>
	private void OnOrientationChange() {
		UILayoutUtils.GetSideDistanceValue(out distanceNotchValue, out isLandscapeLeftSide);
		if (distanceNotchValue > 0) {
			SetGradientAreaPosition();
			RepositionToggles(true);
			SetQuestionMarkPosition();
		}
	}
#endregion
}
