/*
 * A tab button stands for one category taken from one of three menus (a build-menu filter, a shop
 * category or an achievement filter) and shows one of three state graphics: selected, unselected
 * or empty. Refresh takes the label from the first category source that is set, checked in that
 * order, then switches the state objects and can fit a target rect to the visible one.
 * SelectCategory sends the choice to the matching view, or shows a functional message when an
 * empty tab is picked. Once Refresh marks the tab empty it stays empty until
 * ForceResetIsEmptyAndRefresh clears the flag.
 */
using System;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;

public class CategoryButton : MonoBehaviour
{
    #region Localization keys
    /// <summary>
    /// Keys passed to GetLocalizedString for the message shown when an empty build tab is picked
    /// during a scenario, or an empty mission tab is picked.
    /// </summary>
    private static readonly string view__scenario__build_menu__no_cards = "view__scenario__build_menu__no_cards";
    private static readonly string view__seasonal_event__no_season = "view__seasonal_event__no_season";
    #endregion

    [SerializeField]
    UnityEngine.UI.Text[] nameLabel;
    [SerializeField]
    UnityEngine.UI.Image[] images;
    [SerializeField]
    RectTransform filterParent;
    [SerializeField]
    GameObject unselected;
    [SerializeField]
    GameObject selected;
    [SerializeField]
    GameObject empty;

    /// <summary>
    /// When true, SelectCategory also sends panelIndex to the mission view, in addition to any
    /// category branch that runs before it.
    /// </summary>
    public bool missionTab = false;
    public int panelIndex = 0;

    [SerializeField]
    GameObject target;

    public bool needResize = false;

    /// <summary>
    /// Set from code, not the inspector; which source is set decides the label in Refresh and where
    /// SelectCategory sends the choice.
    /// </summary>
    [NonSerialized]
    public ShopCategory shopCategory;
    [NonSerialized]
    public BuildMenuFilter buildMenuCategory;
    [NonSerialized]
    public AchievementFilterEnum achievementCategory;
    [NonSerialized]
    public ShopView shopView;
    [NonSerialized]
    public ParkEntitySelectionView selectionView;
    [NonSerialized]
    public AchievementsView achievementsView;

    [SerializeField]
    public GameObject redBadge;
    [SerializeField]
    public Text redBadgeText;

    /// <summary>
    /// Sticky: Refresh only ever sets it to true, and only ForceResetIsEmptyAndRefresh sets it back
    /// to false.
    /// </summary>
    public bool isEmpty = false;

    public PopAnim popAnim;

    public Vector3 StartPosition;
    public Vector3 StartPositionBadge;

    RectTransform categoryRectTransform;
    public RectTransform CategoryRectTransform
    {
        get
        {
            return categoryRectTransform;
        }
    }

    [SerializeField]
    private ParkEntitySelectionView _buildingListView;
    
    /// <summary>
    /// filterParent must be assigned, because Awake reads it without a null check; the badge is
    /// hidden and its text cleared until UpdateRedBadgeUI shows a count.
    /// </summary>
    public void Awake()
    {
        if (redBadge != null)
        {
            redBadge.SetActive(false);
        }
        
        if (redBadgeText != null)
        {
            redBadgeText.text = string.Empty;
        }

        StartPosition = new Vector3(filterParent.transform.localPosition.x, filterParent.transform.localPosition.y,
            filterParent.transform.localPosition.z);

        if (categoryRectTransform == null)
        {
            categoryRectTransform = GetComponent<RectTransform>();
        }

        if (redBadge != null)
        {
            StartPositionBadge = new Vector3(redBadge.transform.localPosition.x, redBadge.transform.localPosition.y,
                redBadge.transform.localPosition.z);
        }

        popAnim = GetComponent<PopAnim>();
    }

    /// <summary>
    /// The isEmpty parameter hides the field of the same name; either one being true puts the tab
    /// in the empty state.
    /// </summary>
    public void Refresh(bool isSelected = false, bool isEmpty = false)
    {
        if (buildMenuCategory != null)
        {
            SetName(Localization.Instance.GetLocalizedString(buildMenuCategory.displayName));
        }
        else if (shopCategory != null)
        {
            SetName(Localization.Instance.GetLocalizedString(shopCategory.displayName));
        }
        else if (achievementCategory != AchievementFilterEnum.None)
        {
            SetName(EnumToStringConverter.GetStringForAchievementFilter(achievementCategory));
        }

        // The field is written here, so a single call with isEmpty true keeps the tab empty on
        // later calls that pass false.
        if (this.isEmpty || isEmpty)
        {
            this.isEmpty = true;
            selected.SetActive(false);
            empty.SetActive(true);
            unselected.SetActive(false);

            // The target is placed 8.08 units right of the state graphic, with width and height
            // swapped; for a 100 wide, 60 tall graphic the target becomes 27.68 wide (60 - 32.32)
            // and 100 tall.
            if (target && needResize)
            {
                RectTransform rect = empty.GetComponent<RectTransform>();
                RectTransform st = target.GetComponent<RectTransform>();
                st.position = rect.position + 8.08f*Vector3.right;
                st.SetWidth(rect.GetHeight() - 32.32f);
                st.SetHeight(rect.GetWidth());
            }
        }
        else if (isSelected && gameObject.activeSelf)
        {
            // True only when the selected graphic was hidden before this call, so the pop plays
            // when the tab changes to selected, not each time an already selected tab is
            // refreshed.
            bool popExecuted = !selected.activeSelf;

            selected.SetActive(true);
            empty.SetActive(false);
            unselected.SetActive(false);

            if (target && needResize)
            {
                RectTransform rect = selected.GetComponent<RectTransform>();
                RectTransform st = target.GetComponent<RectTransform>();
                st.position = rect.position + 8.08f*Vector3.right;
                st.SetWidth(rect.GetHeight() - 32.32f);
                st.SetHeight(rect.GetWidth());
            }

            // The pop also needs every parent to be active, not only this object.
            if (popExecuted && gameObject.activeInHierarchy)
            {
                ShowBackFilter();
            }
        }
        else
        {
            // Reached when the tab is not selected, or when it is selected but its own object is
            // inactive.
            selected.SetActive(false);
            empty.SetActive(false);
            unselected.SetActive(true);

            if (target && needResize)
            {
                RectTransform rect = unselected.GetComponent<RectTransform>();
                RectTransform st = target.GetComponent<RectTransform>();
                st.position = rect.position + 8.08f*Vector3.right;
                st.SetWidth(rect.GetHeight() - 32.32f);
                st.SetHeight(rect.GetWidth());
            }
        }
    }

    public void SetName(string name)
    {
        for (int i = 0, count = nameLabel.Length; i < count; i++)
        {
            nameLabel[i].text = name;
        }
    }

    public void SetNameVisible(bool visible)
    {
        for (int i = 0, count = nameLabel.Length; i < count; i++)
        {
            nameLabel[i].gameObject.SetActive(visible);
        }
    }

    /// <summary>
    /// A null sprite leaves the current images unchanged.
    /// </summary>
    public void SetImage(Sprite sprite)
    {
        if (sprite != null)
        {
            for (int i = 0, count = images.Length; i < count; i++)
            {
                images[i].sprite = sprite;
            }
        }
    }

    public void SetImageVisible(bool visible)
    {
        for (int i = 0, count = images.Length; i < count; i++)
        {
            images[i].gameObject.SetActive(visible);
        }
    }

    /// <summary>
    /// The build, shop and achievement branches are tried in that order and at most one runs; the
    /// mission step below runs on its own.
    /// </summary>
    public void SelectCategory()
    {
        if (selectionView != null && buildMenuCategory != null)
        {
            // The functional view is removed before being added again, so the new message replaces
            // any message already shown.
            if (SystemManager.IsPlayingScenario() && isEmpty)
            {
                ViewManager.Instance.RemoveView(ViewEnum.FUNCTIONAL, null);
                ViewManager.Instance.AddView(ViewEnum.FUNCTIONAL, Localization.Instance.GetLocalizedString(view__scenario__build_menu__no_cards));
            }
            else
            {
                // The most specific field that is set is sent: a filter first, then a subcategory,
                // then the whole category. None marks a level that is not set.
                if (buildMenuCategory.subCategory == SubCategoryEnum.None && buildMenuCategory.filter == FilterEnum.None)
                {
                    // isEmpty goes to the build menu with every update type, so outside a scenario
                    // an empty tab is still selected there.
                    ViewManager.Instance.UpdateView(ViewEnum.BUILD_MENU, new object[] { ParkEntitySelectionView.SelectionViewUpdateType.SetCategory, buildMenuCategory.category, isEmpty});
                }
                else if (buildMenuCategory.filter == FilterEnum.None)
                {
                    ViewManager.Instance.UpdateView(ViewEnum.BUILD_MENU, new object[] { ParkEntitySelectionView.SelectionViewUpdateType.SetSubCategory, buildMenuCategory.subCategory, isEmpty});
                }
                else
                {
                    ViewManager.Instance.UpdateView(ViewEnum.BUILD_MENU, new object[] { ParkEntitySelectionView.SelectionViewUpdateType.SetFilter, buildMenuCategory.filter, isEmpty});
                }
            }
        }
        else if (shopView != null && shopCategory != null)
        {
            shopView.Filter(shopCategory.shopCategory, false);
        }
        else if (achievementsView != null && achievementCategory != AchievementFilterEnum.None)
        {
            achievementsView.OnFilterSelected(achievementCategory);
        }

        if (missionTab)
        {
            if (isEmpty)
            {
                ViewManager.Instance.RemoveView(ViewEnum.FUNCTIONAL, null);
                ViewManager.Instance.AddView(ViewEnum.FUNCTIONAL, Localization.Instance.GetLocalizedString(view__seasonal_event__no_season));
            }
            else
            {
                // panelIndex picks the tab the mission view opens with.
                var data = new MissionView.MissionViewCommandObject
                {
                    type = MissionView.MissionViewCommand.Initialize,
                    selectedTab = panelIndex
                };
                ViewManager.Instance.UpdateView(ViewEnum.MISSION, data);
            }
        }
    }

    /// <summary>
    /// The tab sound is skipped while any sound effect plays, so sounds do not stack; selection
    /// happens either way.
    /// </summary>
    public void SelectCategoryUI()
    {
        if (!SoundManager.Instance.IsSoundFXPlaying())
        {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TabSelect);
        }
        
        SelectCategory();
    }

    /// <summary>
    /// Looks the PopAnim up again when Awake found none; with no PopAnim on the object nothing
    /// plays.
    /// </summary>
    private void ShowBackFilter()
    {
        if (!popAnim)
        {
            popAnim = GetComponent<PopAnim>();
        }

        if (popAnim)
        {
            popAnim.Replay();
        }
    }

    /// <summary>
    /// Zero hides the badge; any other value, negatives included, is shown as its decimal text.
    /// Unlike Awake, there is no null check here, so both badge fields must be assigned.
    /// </summary>
    public void UpdateRedBadgeUI(int count)
    {
        if (count == 0)
        {
            redBadge.SetActive(false);
            return;
        }

        redBadgeText.text = count.ToString();
        redBadge.SetActive(true);
    }

    /// <summary>
    /// Clearing the sticky flag first lets the isEmpty passed here alone decide the new state.
    /// </summary>
    public void ForceResetIsEmptyAndRefresh(bool isSelected, bool isEmpty)
    {
        this.isEmpty = false;
        Refresh(isSelected, isEmpty);
    }
}
