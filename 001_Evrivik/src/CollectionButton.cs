/*
 * Draws a collection header toggle as a row of plus images, an equal image and open/close icons,
 * and switches a collection between open and closed. Opening or closing plays a sound, saves the
 * state into the shared collectionOpened map, updates which images are visible, and asks whichever
 * selection views are active to rebuild their lists with the scroll reset. SetPlusCount builds and
 * places the plus row and icons, and Refresh then shows or hides them from isOpen and plusCount.
 */
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Views;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using Copper.Module.ViewManagerSystem;
using UnityEngine;

public class CollectionButton : MonoBehaviour
{
    private const float CARD_WIDTH_COLLECTION_RATIO = 1.1f;
    
    /// <summary>
    /// Clones of the plusImage template, created on demand by SetPlusCount and never destroyed;
    /// extra clones are only hidden.
    /// </summary>
    private List<Image> plusImages = new List<Image>();
    public Image equalImage;
    public Image plusImage;
    public Image openImage;
    public Image closeImage;

    /// <summary>
    /// Static, so it holds the index of whichever instance was toggled most recently.
    /// </summary>
    public static int lastCollectionIndex = 0;
    /// <summary>
    /// Starts at 1 while plusImages is still empty, so Refresh shows no plus images until
    /// SetPlusCount has created clones.
    /// </summary>
    private int plusCount = 1;
    private const float plusOffset = 286.55002f;
    private const float closeOffset = 245.5f;
    private const float openStartOffset = 18f;
    private const float openOffset = 32f;
    private bool isOpen = true; /// Set false, if need default is closed.

    public Action<CollectionButton> OnCollectionOpenedCallback;

    /// <summary>
    /// Keyed by subcategory, with one open flag per collection index.
    /// </summary>
    public Dictionary<SubCategoryEnum, List<bool>> collectionOpened;

    public CategoryEnum selectedCategory;

    public SubCategoryEnum selectedSubCategory;

    public FilterEnum selectedFilter;

    public int collectionIndex;

    public void Start()
    {
        // The template stays hidden; only its clones are displayed.
        plusImage.gameObject.SetActive(false);

        Refresh();
    }

    public void Ui_Open()
    {
        if (isOpen)
            return;

        lastCollectionIndex = collectionIndex;

        // Called before SetOpenClose, so the callback still sees this button as closed.
        if (OnCollectionOpenedCallback != null)
            OnCollectionOpenedCallback.Invoke(this);

        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen, 1f);

        SetOpenClose(true);

        Refresh();

        RefreshAllItemsInList();
    }

    public void Ui_Close()
    {
        if (!isOpen)
            return;
        
        lastCollectionIndex = collectionIndex;
        
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose, 1f);

        SetOpenClose(false);

        Refresh();

        RefreshAllItemsInList();
    }

    public void RefreshAllItemsInList()
    {
        ViewManager viewManager = ViewManager.Instance;

        if (viewManager.IsActiveView(ViewEnum.ParkEntitySelectionView))
        {
            viewManager.UpdateView(ViewEnum.ParkEntitySelectionView, 
                new object[]
            {
                ParkEntitySelectionView.SelectionViewUpdateType.RefreshSelectionList,
                true /* resetScroll: bool */
            });
        }
        if (viewManager.IsActiveView(ViewEnum.CardSelectionView))
        {
            viewManager.UpdateView(ViewEnum.CardSelectionView,
                    new object[]
                {
                    ParkEntitySelectionView.SelectionViewUpdateType.RefreshSelectionList,
                    true /* resetScroll: bool */
                });
        }
    }

    /// <summary>
    /// Set the `OpenClose` value, For the current item, And save the state on the list.
    /// </summary>
    public void SetOpenClose(bool open)
    {
        isOpen = open;

        // State is stored only if the map exists, holds the current subcategory and has a slot for
        // this index; otherwise only the local flag changes.
        if (collectionOpened != null)
            if (collectionOpened.TryGetValue(selectedSubCategory, out List<bool> values))
                if (collectionIndex < values.Count)
                    values[collectionIndex] = isOpen;
    }

    public void SetPlusCount(int plus)
    {
        plusCount = Mathf.Max(0, plus);

        // Only adds clones beyond those already made, so lowering the count later keeps the old
        // images.
        for (int i = plusImages.Count; i < plusCount; i++)
        {
            Image image = GameObject.Instantiate(plusImage, plusImage.transform.parent);
            
            // The first clone keeps the template's position; each later one sits plusOffset
            // further right. For a count of 3 and template x = p, the clones sit at p, p+286.55
            // and p+573.1.
            if ((i - 1) >= 0)
                image.transform.localPosition = plusImages[i - 1].transform.localPosition + (Vector3.right * plusOffset);

            image.transform.localScale = Vector3.one;

            plusImages.Add(image);
        }

        // With 3 plus images the open icon sits 18 + 3*32 = 114 units right of the equal image.
        openImage.transform.localPosition = equalImage.transform.localPosition + (Vector3.right * (openStartOffset + (plusCount * openOffset)));

        if (plusCount > 0)
        {
            closeImage.transform.localPosition = plusImages[plusCount - 1].transform.localPosition + (Vector3.right * closeOffset);
        }
        else
        {
            // With no plus images the close icon goes at the template's x minus 41.05 (-286.55 +
            // 245.5).
            closeImage.transform.localPosition = plusImage.transform.localPosition + (Vector3.right * (-plusOffset + closeOffset));
        }
    }

    public void Refresh()
    {
        if (plusCount >= 0)
        {
            equalImage.gameObject.SetActive(isOpen);

            for (int i = 0; i < plusImages.Count; i++)
            {
                // Clones at or beyond plusCount stay hidden even while open.
                if (i < plusCount)
                {
                    plusImages[i].gameObject.SetActive(isOpen);
                }
                else
                {
                    plusImages[i].gameObject.SetActive(false);
                }
            }

            openImage.gameObject.SetActive(!isOpen);
            closeImage.gameObject.SetActive(isOpen);
        }
        else
        {
            equalImage.gameObject.SetActive(false);

            for (int i = 0; i < plusImages.Count; i++)
            {
                plusImages[i].gameObject.SetActive(false);
            }

            openImage.gameObject.SetActive(false);
            closeImage.gameObject.SetActive(false);
        }
    }
}
