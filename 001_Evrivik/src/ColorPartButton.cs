/*
 * A UI button for one color part that shows a localized title and sprite, tints its feedback
 * images, and switches between selected, unselected and empty visuals. Callers set the part with
 * SetColorPartInformation and then call Refresh whenever the selection changes. Refresh moves the
 * optional target rect onto whichever visual is shown, and replays the pop animation when the
 * button enters the selected state.
 */
using UnityEngine;
using Evrivik.RCTM.Views;
using UnityEngine.UI;
using Evrivik.RCTM.L10N;

public class ColorPartButton : MonoBehaviour
{
    /// <summary>
    /// The target is placed offset * smallOffset (17.5) to the right of the shown rect, and its
    /// width is that rect's height minus offset.
    /// </summary>
    const float offset = 35f;
    const float smallOffset = 0.5f;

    [SerializeField]
    Button button;
    [SerializeField]
    Image[] buttonImages;

    [SerializeField]
    Image[] colorFeedbacks;

    [SerializeField]
    Text titleText;

    [Space]
    [SerializeField]
    RectTransform unselected;
    [SerializeField]
    RectTransform selected;
    [SerializeField]
    RectTransform empty;

    [Space]
    [SerializeField]
    PopAnim popAnim;

    [SerializeField]
    RectTransform target;

    EntityColorParts colorPart;

    public PopAnim PopAnim
    {
        get
        {
            return popAnim;
        }
    }

    public EntityColorParts ColorPart
    {
        get
        {
            return colorPart;
        }
    }

    /// <summary>
    /// The title is passed as a key to the localization lookup. A null sprite keeps the current
    /// button images.
    /// </summary>
    public void SetColorPartInformation(string title, EntityColorParts colorPart, Sprite sprite = null)
    {
        if(sprite != null)
        {
            foreach(var image in buttonImages)
            {
                image.sprite = sprite;
            }
        }

        titleText.text = Localization.Instance.GetLocalizedString(title);

        this.colorPart = colorPart;
    }

    /// <summary>
    /// Pass null for either argument to leave that property of every feedback image unchanged.
    /// </summary>
    public void SetColorFeedback(Sprite sprite, Color? color)
    {
        foreach(var image in colorFeedbacks)
        {
            if (sprite != null)
                image.sprite = sprite;

            if (color != null && color.HasValue)
                image.color = color.Value;
        }
    }

    /// <summary>
    /// Empty takes priority over selected, and selected is honoured only while this object is
    /// itself active; otherwise the unselected visual shows, so exactly one of the three is active.
    /// For example, a shown rect 100 wide and 60 high gives a target 25 wide and 100 high.
    /// </summary>
    public void Refresh(bool isSelected = false, bool isEmpty = false)
    {
        if (isEmpty)
        {
            selected.gameObject.SetActive(false);
            empty.gameObject.SetActive(true);
            unselected.gameObject.SetActive(false);
            if (target)
            {
                target.position = empty.position + offset * smallOffset * Vector3.right;
                target.SetWidth(empty.GetHeight() - offset);
                target.SetHeight(empty.GetWidth());
            }
        }
        else if (isSelected && gameObject.activeSelf)
        {
            // This is read before activation so the pop animation replays only on the transition
            // into selected, not on repeated refreshes.
            var replay = !selected.gameObject.activeSelf;
            selected.gameObject.SetActive(true);
            empty.gameObject.SetActive(false);
            unselected.gameObject.SetActive(false);
            if (target)
            {
                target.position = selected.position + offset * smallOffset * Vector3.right;
                target.SetWidth(selected.GetHeight() - offset);
                target.SetHeight(selected.GetWidth());
            }

            if (replay && gameObject.activeInHierarchy && popAnim != null)
                popAnim.Replay();
        }
        else
        {
            selected.gameObject.SetActive(false);
            empty.gameObject.SetActive(false);
            unselected.gameObject.SetActive(true);
            if (target)
            {
                target.position = unselected.position + offset * smallOffset * Vector3.right;
                target.SetWidth(unselected.GetHeight() - offset);
                target.SetHeight(unselected.GetWidth());
            }
        }
    }
}
