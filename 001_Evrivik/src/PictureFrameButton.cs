/*
 * Drives a picture-frame selection button. Initialize fills in its ID, localized label, icon,
 * season and filter, then decides once whether the frame is locked. IsFrameLocked checks the
 * player's account, owned cards and seasonal items, and the items placed in the current park.
 * RefreshLock applies that result through Lock or Unlock, which swap the icon material and the
 * lock overlay, and it may also hide the whole button. The isLocked field lets Lock and Unlock
 * skip repeat work unless they are forced.
 */
using System;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;

public class PictureFrameButton : MonoBehaviour
{
    [SerializeField]
    string frameButtonID;

    [SerializeField]
    Text frameText;

    [SerializeField]
    Image frameIcon;

    [SerializeField]
    Image lockImage;

    [SerializeField]
    Material greyscaleMaterial;

    public string filter;

    public Evrivik.RCTM.GeneratedEnums.FilterEnum seasonal;

    /// <summary>
    /// Starts false even when the prefab shows the lock overlay, so only a forced Unlock is sure to
    /// clear it.
    /// </summary>
    bool isLocked = false;

    /// <summary>
    /// Filter value that ties a frame to the double-reward event rather than to a card or a park
    /// item.
    /// </summary>
    static readonly string DoubleXPFilter = "DoubleXP";

    public string FrameButtonID
    {
        get
        {
            return frameButtonID;
        }
    }

    public void Initialize(string frameID, string text, Sprite sprite, Evrivik.RCTM.GeneratedEnums.FilterEnum seasonal, string filter)
    {
        frameButtonID = frameID;
        frameText.text = Localization.Instance.GetLocalizedString(text);
        frameIcon.sprite = sprite;
        this.seasonal = seasonal;
        this.filter = filter;
        // Forced because isLocked starts false: without force, a frame that should be unlocked
        // would skip Unlock and keep whatever lock visuals the prefab had.
        RefreshLock(true);
    }

    void RefreshLock(bool force = false)
    {
        if (IsFrameLocked())
        {
            Lock(force);

            //if is seasonal and we are not in the season which the object applies to,
            //and it is either not filtered or refers to a card that is not owned by the player
            //OR if it is refered to DoubleXP item while DoubleXP event is not on
            //then hide it                        
            if (seasonal != Evrivik.RCTM.GeneratedEnums.FilterEnum.None && seasonal != SeasonalManager.Instance.SeasonEnum && (
                string.IsNullOrEmpty(filter) ||
                filter != null && Evrivik.RCTM.Cardulum.CardInventory.Instance.GetOwnedCardById(filter) == null) ||
                filter != null && filter.Equals(DoubleXPFilter) && !DoubleReward.IsDoubleRewardWeekend(false)
                )
            {
                // && binds tighter than ||, so either group hides the button. One group is a
                // seasonal frame outside its season whose filter is empty or names an unowned
                // card. The other is a frame filtered on DoubleXP while no double-reward weekend
                // is on, even if it is not seasonal. Hiding only happens in the locked branch.
                gameObject.SetActive(false);
            }

        }
        else
        {
            Unlock(force);
        }
    }

    /// <summary>
    /// Checks run in order and the first match means unlocked: no lock overlay, an unlock stored on
    /// the account, no filter and no season, a seasonal frame with an empty filter whose season's
    /// items the player owns, or a filter naming an item placed in the current park. Anything else
    /// is locked.
    /// </summary>
    public bool IsFrameLocked()
    {
        if (lockImage == null)
        {
            return false;
        }

        if (Evrivik.RCTM.Player.Account.Instance.IsFrameUnlocked(frameButtonID.ToString()))
        {
            return false;
        }

        if ((filter == null || filter == string.Empty) && seasonal == Evrivik.RCTM.GeneratedEnums.FilterEnum.None)
        {
            return false;
        }
        if (seasonal != Evrivik.RCTM.GeneratedEnums.FilterEnum.None && string.IsNullOrEmpty(filter) && Evrivik.RCTM.Cardulum.CardInventory.Instance.IsOwningSeasonalItems(seasonal))
        {
            return false;
        }

        //if the the object is not linked to a PackCard but to a RCTMWorldObject, check if this last is unlocked.
        if (filter != null && filter != string.Empty && ParkManager.currentPark.HasPlacedItem(filter))
        {
            return false;
        }

        return true;
    }

    void Lock(bool forceLock = false)
    {
        if (!isLocked || forceLock)
        {
            isLocked = true;
            // The material is swapped only when a greyscale material is assigned, and Unlock tests
            // the same field, so it resets only what Lock could have set.
            if (greyscaleMaterial != null)
            {
                frameIcon.material = greyscaleMaterial;
            }
            if (lockImage != null)
            {
                lockImage.gameObject.SetActive(true);
            }
        }
    }

    void Unlock(bool forceUnlock = false)
    {
        if (isLocked || forceUnlock)
        {
            isLocked = false;
            if (greyscaleMaterial != null)
            {
                frameIcon.material = null;
            }
            if (lockImage != null)
            {
                lockImage.gameObject.SetActive(false);
            }
        }
    }
}
