/*
 * Holds the per-card state that the cost view reads. Initialize stores the card data, its owned
 * card and the number of copies available in the box, then initializes a CardCostUI on the same
 * object if there is one. The placing helpers return zero values when the card is not owned.
 */
using Evrivik.RCTM.Cardulum;
using UnityEngine;

public class CardUI : MonoBehaviour {

    [System.NonSerialized]
    public BaseCardData entity;
    [System.NonSerialized]
    public ParkEntity parkEntity;
    [System.NonSerialized]
    public OwnedCard ownedCard;
    [System.NonSerialized]
    public int amountInBox;
    [System.NonSerialized]
    public bool inBuildMenu;
    [System.NonSerialized]
    public bool isDraggable;
    [System.NonSerialized]
    public bool allowBuildCoasterPart;
    [System.NonSerialized]
    public bool shouldGreyedOutCard;
    [System.NonSerialized]
    public bool isBlueprintSubcard;

    protected virtual void Awake() {

    }

    public virtual void Initialize(BaseCardData entityData, int showLevel = 0, bool isOpeningCard = false, bool afterAnim = false) {
        if (this == null) {
            return;
        }

        var cardInventory = CardInventory.Instance;
        // These fields are set before CardCostUI.Initialize runs, because it reads them through
        // this component.
        this.ownedCard = entityData.ownedCard;
        this.amountInBox = cardInventory.GetParkEntityAmountAvailableFromBox(entityData.identificationName);
        this.entity = entityData;

        // Common part of cards that is managed by another class
        var cardCostUI = GetComponent<CardCostUI>();
        if (cardCostUI != null)
            cardCostUI.Initialize(entityData, showLevel, isOpeningCard, afterAnim);
    }

    public int[] GetPlacingLimitations(int level = -1) {
        if (ownedCard != null) {
            return ownedCard.GetPlacingLimitations(level);
        }

        // A card that is not owned gets a two-element array of zeros.
        return new int[2];
    }

    public int GetPlacingNumber() {
        if (ownedCard != null) {
            return ownedCard.GetPlacingNumber();
        }

        return 0;
    }

    public ulong GetPlacingCost(bool isOpeningCard = false) {
        // Owned copies waiting in the box place for free unless this is an opening card; e.g.
        // amountInBox 2 gives 0. Coaster data is tested before BaseParkEntityData.
        if (ownedCard != null && amountInBox > 0 && !isOpeningCard) {
            return 0;
        } else if (entity is BaseCoasterData) {
            return ((BaseCoasterData)entity).placingCost;
        } else if (entity is BaseParkEntityData) {
            return ((BaseParkEntityData)entity).GetPlacingCost(true);
        }

        return 0;
    }
}
