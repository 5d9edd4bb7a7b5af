/*
 * Drives the look of one category toggle from its Toggle's value changes. When both state objects
 * are assigned, selection swaps them; otherwise it makes the background opaque, tints the text and
 * grows the rect from 100 to 133 units, and deselection reverses that. Selecting also tells an
 * optional heatmaps view which category was chosen and replays a pop animation.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GenericCategoryToggle : MonoBehaviour
{
    private const int DefaultIconScale = 100;
    private const int SelectedIconScale = 133;

    [SerializeField]
    private Toggle toggle;
    [SerializeField]
    private Image[] icons;
    [SerializeField]
    private Text text;
	[SerializeField]
	private RectTransform rect;

    [SerializeField]
    private Image selectionBackground;

    [Space]
    [SerializeField]
    private Color defaultColor = new Color(0f, 0f, 0f);

    [SerializeField]
    private Color selectedColor = Color.white;

    [Space]
    [SerializeField]
    private GameObject selectedState;

    [SerializeField]
    private GameObject unselectedState;

    [Space]
    [SerializeField]
    private PopAnim popAnim;

    /// <summary>
    /// Set from code rather than the Inspector; the view must be set and the category must differ
    /// from None for a selection to reach the heatmaps view.
    /// </summary>
    [NonSerialized]
    public HeatmapsView heatmapsView;
    [NonSerialized]
    public HeatmapsView.HeatmapType heatmapsCategory = HeatmapsView.HeatmapType.None;

    private Color backgroundColor;

    private void Awake()
    {
        // The listener added here is removed again in OnDestroy.
        toggle.onValueChanged.AddListener(ToggleState);

        if (popAnim == null)
        {
            // Falls back to a PopAnim on the same GameObject when none is assigned.
            popAnim = gameObject.GetComponent<PopAnim>();
        }
    }

    private void OnDestroy()
    {
        toggle.onValueChanged.RemoveListener(ToggleState);
    }

    public bool IsOn
    {
        get { return toggle.isOn; }
        // Assigning a different value makes the Toggle raise onValueChanged, which runs
        // ToggleState and updates the visuals.
        set { toggle.isOn = value; }
    }

    public Toggle Toggle
    {
        get { return toggle; }
    }

    public PopAnim PopAnim
    {
        get { return popAnim; }
    }

    public void SetIconSprite(Sprite sprite)
    {
        foreach (var icon in icons)
        {
            icon.sprite = sprite;
        }
    }

    public void SetName(string name)
    {
        text.text = name;
    }

    private void ToggleState(bool isOn)
    {
        if (!isOn)
        {
            SetUnselectedState();
        }
        else
        {
            SetSelectedState();
        }
    }

    public void SetSelectedState()
    {
        if (selectedState != null && unselectedState != null)
        {
            selectedState.SetActive(true);
            unselectedState.SetActive(false);
        }
        else
        {
            if (selectionBackground != null)
            {
                // Only the alpha changes and the background's existing RGB is kept; it becomes
                // fully opaque here and fully transparent when deselected.
                backgroundColor = selectionBackground.color;
                backgroundColor.a = 1f;
                selectionBackground.color = backgroundColor;
            }
            text.color = selectedColor;
            rect.SetWidth(133);
            rect.SetHeight(133);
        }

        if (heatmapsView != null && heatmapsCategory != HeatmapsView.HeatmapType.None)
        {
            heatmapsView.OnHeatmapsCategorySelected(heatmapsCategory);
        }

        if (popAnim != null)
        {
            popAnim.Replay();
        }
    }

    /// <summary>
    /// Unlike selection, this neither notifies the heatmaps view nor plays the pop animation.
    /// </summary>
    public void SetUnselectedState()
    {
        if (selectedState != null && unselectedState != null)
        {
            selectedState.SetActive(false);
            unselectedState.SetActive(true);
        }
        else
        {
            text.color = defaultColor;
			rect.SetWidth(100);
			rect.SetHeight(100);
            if (selectionBackground != null)
            {
                backgroundColor = selectionBackground.color;
                backgroundColor.a= 0f;
                selectionBackground.color = backgroundColor;
            }
        }
    }

    public RectTransform Rect
    {
        get { return rect; }
    }
}
