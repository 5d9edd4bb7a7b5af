/*
 * Represents one locked, purchasable area of the park made of world blocks. It holds the area's
 * corner blocks and coordinates, its purchase costs, its level requirement, an icon marker and a
 * buy callback from ParkExpansionManager. InitializeParkExpansion must run first, since every
 * other member relies on the blocks and data it stores. The area can be bought when the player
 * meets the level and either corner block has an unlocked neighbour. Purchase requests go through
 * the stored handler with this expansion's ID, and BuyParkExpansion hides the expansion and
 * unlocks its blocks.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.UI;
using UnityEngine;

/// <summary>
/// Unity adds a SphereCollider automatically when this component is added.
/// </summary>
[RequireComponent(typeof(SphereCollider))]
public class ParkExpansion : MonoBehaviour
{
    /// <summary>
    /// Resource path of the icon marker prefab.
    /// </summary>
    private const string PARK_EXPANSION_ICON_MARKER = "Billboards/ParkExpansionIconMarkerUI";

    private WorldBlock[] expansionBlocks;
    private WorldBlock bottomLeftCornerWorldBlock;
    public int bottomLeftX, bottomLeftY;
    private WorldBlock topRightCornerWorldBlock;
    public int topRightX, topRightY;

    [SerializeField]
    private MeshRenderer visualPurchaseSign;

    private int parkExpansionID;
    private bool isLocked;

    private int playerLevelRequirement;
    private ulong costToPurchase;
    private int costTicketsToPurchase;

    public MeshRenderer MeshRenderer { get { return visualPurchaseSign; } }
    public int ParkExpansionID { get { return parkExpansionID; } }

    // Content properties.
    public int PlayerLevelRequirement { get { return playerLevelRequirement; } }
    public ulong CostToPurchase { get { return costToPurchase; } }
    public int CostTicketsToPurchase { get { return costTicketsToPurchase; } }

    private ParkExpansionIconMarker iconMarker;
    private ParkExpansionManager.BuyExpansionEventHandler buyEventHandler;

    /// <summary>
    /// This method gives the initial values for the script to easily reference them in the scene
    /// </summary>
    public void InitializeParkExpansion(ParkExpansionData parkExpansionData,
        WorldBlock[] expansionBlocks,
        WorldBlock bottomLeftCornerWorldBlock, int bottomLeftX, int bottomLeftY, 
        WorldBlock topRightCornerWorldBlock, int topRightX, int topRightY, bool startLocked,
        ParkExpansionManager.BuyExpansionEventHandler buyEventHandler)
    {
        // Copies the content data and the block references. The GameObject stays active only while
        // locked, so areas already owned stay hidden.
        isLocked = startLocked;
        this.expansionBlocks = expansionBlocks;
        parkExpansionID = parkExpansionData.parkExpansionID;
        playerLevelRequirement = parkExpansionData.pLevelRequired;
        costToPurchase = (ulong)parkExpansionData.cost;
        costTicketsToPurchase = parkExpansionData.costTicket;
        this.bottomLeftCornerWorldBlock = bottomLeftCornerWorldBlock;
        this.bottomLeftX = bottomLeftX;
        this.bottomLeftY = bottomLeftY;
        this.topRightCornerWorldBlock = topRightCornerWorldBlock;
        this.topRightX = topRightX;
        this.topRightY = topRightY;

        if (startLocked)
        {
            gameObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
        }
        this.buyEventHandler = buyEventHandler;
    }

    /// <summary>
    /// Unlocks the world blocks as well; SetParkExpansionUnlocked only changes this object's sign,
    /// marker and active state.
    /// </summary>
    public void BuyParkExpansion()
    {
        SetParkExpansionUnlocked();

        for (int i = 0; i < expansionBlocks.Length; i++)
        {
            expansionBlocks[i].Unlock();
        }
    }

    public void SetParkExpansionUnlocked()
    {
        if (visualPurchaseSign != null)
        {
            visualPurchaseSign.enabled = false;
        }

        isLocked = false;

        // The marker is disposed but the reference is kept, so SetIconMarkerReference will not
        // accept a new one afterwards.
        if (iconMarker != null)
        {
            iconMarker.Dispose();
        }
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Relocks the blocks without changing isLocked or the object's visibility.
    /// </summary>
    public void SetParkExpansionWorldBlocksLocked()
    {
        for (int i = 0; i < expansionBlocks.Length; i++)
        {
            expansionBlocks[i].Lock();
        }
    }

    public bool IsPurchasable()
    {
        return IsRequiredLevelToBuy() && HasAdjacentUnlockedArea();
    }

    /// <summary>
    /// Only the two corner blocks are checked for an unlocked neighbour.
    /// </summary>
    public bool HasAdjacentUnlockedArea()
    {
        return bottomLeftCornerWorldBlock.HasAnUnlockedNeighbor()
            || topRightCornerWorldBlock.HasAnUnlockedNeighbor();
    }

    public bool IsRequiredLevelToBuy()
    {
        return Account.Instance.PlayerLevel >= playerLevelRequirement;
    }

    public bool IsLocked()
    {
        return isLocked;
    }

    /// <summary>
    /// Flattens the height to 0, giving a ground-level point.
    /// </summary>
    public Vector3 GetMiddlePosition()
    {
        if (gameObject != null)
        {
            Vector3 pos = gameObject.transform.position;
            return new Vector3(pos.x, 0, pos.z);
        }
        return Vector3.zero;
    }

    /// <summary>
    /// The first marker set is kept; later calls are ignored.
    /// </summary>
    public void SetIconMarkerReference(ParkExpansionIconMarker iconMarker)
    {
        if (this.iconMarker != null)
            return;

        this.iconMarker = iconMarker;
    }

    /// <summary>
    /// Forwards this expansion's ID and the chosen currency to the manager's handler.
    /// </summary>
    public void CallBuyEventHandler(CurrencyTypeEnum type)
    {
        buyEventHandler(ParkExpansionID, type);
    }

    /// <summary>
    /// Drops all references, then destroys the sign's GameObject and this expansion's GameObject.
    /// </summary>
    public void Dispose ()
    {
        expansionBlocks = null;
        bottomLeftCornerWorldBlock = null;
        topRightCornerWorldBlock = null;
        iconMarker = null;
        buyEventHandler = null;
        if (visualPurchaseSign != null)
        {
            Destroy(visualPurchaseSign.gameObject);
        }
        Destroy(gameObject);
    }
}
