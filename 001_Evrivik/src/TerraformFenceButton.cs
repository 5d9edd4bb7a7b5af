/*
 * A fence choice button that is shown locked, hidden or unlocked depending on park mode, player
 * level, unlocks and card ownership. The state is set once in Awake through RefreshLock with force
 * on, so the images are updated even when isLocked already matches. Outside the main park,
 * seasonal and statue fences are hidden and all others are unlocked. In the main park,
 * IsFenceLocked decides, and a locked seasonal fence that is not for the current season is also
 * hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Cardulum;

public class TerraformFenceButton : MonoBehaviour
{
    public const int FENCE_MIN_LEVEL = 7;

    [SerializeField]
    private int fenceButtonID;

    [SerializeField]
    private Image fenceImage;

    [SerializeField]
    private Image lockImage;

    [SerializeField]
    private Material greyscaleMaterial;

    private static readonly string STATUE = "Statue";
    private static readonly string COLOR = "Color";

    public FilterEnum filter;

    public FilterEnum seasonal;

    private bool isLocked;

    public int FenceButtonID
    {
        get { return fenceButtonID; }
    }

    public FilterEnum GetFenceID()
    {
        // A seasonal filter takes priority over the regular one; if both are None, None is
        // returned.
        if (seasonal != FilterEnum.None)
        {
            return seasonal;
        }
        else if (filter != FilterEnum.None)
        {
            return filter;
        }

        return FilterEnum.None;
    }


    protected void Awake()
    {
        Initialize();
    }

    void Initialize()
    {
        RefreshLock(true);
    }

    void RefreshLock(bool force = false)
    {
        // The mode check comes first, so level and ownership do not matter outside the main park.
        if (!Evrivik.RCTM.GameSystem.SystemManager.IsPlayingMainPark())
        {
            if (seasonal != FilterEnum.None)
            {
                gameObject.SetActive(false);
            }
            else if (filter == FilterEnum.Statue)
            {
                gameObject.SetActive(false);
            }
            else
            {
                Unlock(force);
            }
        }
        else if (IsFenceLocked())
        {
            Lock(force);
            // A seasonal fence for another season is hidden only while it is locked.
            if (seasonal != FilterEnum.None && seasonal != SeasonalManager.Instance.SeasonEnum)
            {
                gameObject.SetActive(false);
            }
        }
        else
        {
            Unlock(force);
        }
    }
    
    /// <summary>
    /// Verifies the current fence is locked.
    /// </summary>
    public bool IsFenceLocked()
    {
        // A fence without a lock image is never considered locked by this method.
        if (lockImage == null)
        {
            return false;
        }

        // The player must be greater or equal to the specific level
        if (Account.Instance.PlayerLevel < FENCE_MIN_LEVEL)
        {
            return true;
        }

        // If the fence is unlocked, return false
        if (Account.Instance.IsFenceUnlocked(FenceButtonID))
        {
            return false;
        }

        // If the fence has no filter, it depends only on seasonal props
        if (filter == FilterEnum.None)
        {
            if (seasonal == FilterEnum.None)
            {
                return false;
            }
        }
        else
        {
            // Special and Reward Colors fence
            if (filter == FilterEnum.Color && CardInventory.Instance.IsOwningEnoughColors())
            {
                return false;
            }
            
            // Owning every prop of its filter unlocks a filtered fence; the extra flag passed is
            // true only for Statue.
            if (CardInventory.Instance.IsOwningAllFilterProps(filter, filter == FilterEnum.Statue))
            {
                return false;
            }

        }

        // Verify if has a seasonal to check
        if (seasonal != FilterEnum.None && CardInventory.Instance.IsOwningAllSeasonalProps(seasonal))
        {
            return false;
        }

        // Example: level 7 or higher, fence not unlocked, filter Color with too few colors and not
        // all props owned, seasonal None; the checks fall through to here, so the fence is locked.
        return true;
    }

    /// <summary>
    /// Locks the fence.
    /// </summary>
    /// <param name="forceLock">Force lock.</param>
    private void Lock(bool forceLock = false)
    {
        // Skips redundant work when the fence is already locked, unless forced; Unlock follows the
        // same rule.
        if (!isLocked || forceLock)
        {
            isLocked = true;

            if(greyscaleMaterial != null)
            {
                fenceImage.material = greyscaleMaterial;
            }

            if (lockImage != null)
            {
                lockImage.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Unlocks the fence.
    /// </summary>
    /// <param name="forceUnlock">Force unlock.</param>
    private void Unlock(bool forceUnlock = false)
    {
        if (isLocked || forceUnlock)
        {
            isLocked = false;

            // The material is cleared only when a greyscale material is configured, matching Lock,
            // which sets it only in that case.
            if (greyscaleMaterial != null)
            {
                fenceImage.material = null;
            }

            if (lockImage != null)
            {
                lockImage.gameObject.SetActive(false);
            }
        }
    }

    public Sprite GetSpriteUsed()
    {
        return fenceImage.sprite;
    }

}
