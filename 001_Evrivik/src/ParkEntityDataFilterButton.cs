/*
 * Drives one filter button for the park entity selection view: Darken and LightUp tint the icon
 * grey or white, and a tap sends the view this button's subcategory plus whether the icon is
 * tinted. The tint is the button's only state. IsEmpty reads it back instead of keeping a separate
 * flag. Awake caches the TranslatableText found on the hidden title text's GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.Sound;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Views;

public class ParkEntityDataFilterButton : MonoBehaviour
{

    /// <summary>
    /// Grey level used for every RGB channel of a darkened icon. Alpha is left at Color's default.
    /// </summary>
    const float DARKENED_RGB_COLOR = 0.45f;
    [SerializeField]
    private Image filterIcon;
    [SerializeField]
    public GameObject redBadge;
    [SerializeField]
    public Text redBadgeText;
    [SerializeField]
    public Text hiddenTitleText;
    public TranslatableText hiddenTitleTextLocId;

    public CategoryEnum category;
    public SubCategoryEnum subCategory;
    public FilterEnum filter;

    public void Awake()
    {
        hiddenTitleTextLocId = hiddenTitleText.gameObject.GetComponent<TranslatableText>();
    }

    public void Darken()
    {
        filterIcon.color = new Color(DARKENED_RGB_COLOR, DARKENED_RGB_COLOR, DARKENED_RGB_COLOR);
    }

    public void LightUp()
    {
        filterIcon.color = Color.white;
    }

    /// <summary>
    /// True for any tint other than pure white, so a darkened icon counts as empty, and so would
    /// any colour set elsewhere.
    /// </summary>
    public bool IsEmpty()
    {
        return filterIcon.color != Color.white;
    }
    public void UI_ButtonTapped()
    {
        // The tab sound is skipped when any sound effect is already playing, so rapid taps do not
        // layer it.
        if (!SoundManager.Instance.IsSoundFXPlaying())
        {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TabSelect, 1.0f);
        }

        // The view reads this payload in order: the update type, then subCategory, then the empty
        // flag.
        ViewManager.Instance.UpdateView((int)ViewEnum.ParkEntitySelectionView, 
                                                                    new object[] { ParkEntitySelectionView.SelectionViewUpdateType.SetSubCategory,
                                                                                                   subCategory,
                                                                                                   IsEmpty()});
    }
}
