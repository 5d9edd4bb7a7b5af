/*
 * Fills a card's cost area from the CardUI on the same card. Initialize takes the placing cost
 * from CardUI, then shows a currency amount, a box button with the number of copies, a free label,
 * or nothing. It then decides whether the cost text and icon are visible, and the landmark park
 * states can replace the cost with a heart price from the heliport data. Finally the play mode
 * sets the label colors or hides everything. CardUI's fields must already be set, as
 * CardUI.Initialize does before calling this.
 */
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.GeneratedEnums;
using UnityEngine;
using UnityEngine.UI;

public class CardCostUI : MonoBehaviour {
    [SerializeField]
    protected CardUI cardUI = null;
    [SerializeField]
    public GameObject costGroup = null;
    [SerializeField]
    protected Text cost = null;
    [SerializeField]
    protected Image costIcon = null;
    [SerializeField]
    protected Sprite costHeartSprite = null;
    [SerializeField]
    protected GameObject boxButtonParent = null;
    [SerializeField]
    private Text boxLabel = null;

    /// <summary>
    /// Composite format with 'x' and then the box count left-aligned in a width of two, so 3
    /// becomes "x3 " and 12 becomes "x12".
    /// </summary>
    private static readonly string x_0_2 = "x{0,-2}";
    private static readonly string generic_free = "generic_free";
    protected readonly Color blueFontColor = new Color(0.02f, 0.36f, 0.45f, 1);

    public virtual void Initialize(BaseCardData entityData, int showLevel = 0, bool isOpeningCard = false, bool afterAnim = false) {
        // Unity's overloaded equality is true for a destroyed component, so a call after the card
        // is destroyed returns before any serialized reference is touched.
        if (this == null) {
            return;
        }

        // Both groups start in their default state; the branches below switch on only the one they
        // need.
        boxButtonParent.SetActive(false);
        costGroup.SetActive(true);
        // This is zero when the card is owned, has copies in the box and is not an opening card
        // (see CardUI.GetPlacingCost).
        ulong costValue = cardUI.GetPlacingCost(isOpeningCard);

        if (costValue != 0) {
            cost.text = Localization.Instance.StringFormatGameCurrency(costValue);
        } else if (cardUI.ownedCard != null && cardUI.amountInBox > 0) {
            costGroup.SetActive(false);
            boxButtonParent.SetActive(true);
            boxLabel.text = string.Format(x_0_2, cardUI.amountInBox);
        } else if ((cardUI.ownedCard != null && cardUI.amountInBox > 0) || entityData is PhotoBoothData || (cardUI.entity.achievementUnlock != null && !cardUI.entity.achievementUnlock.Equals(string.Empty))) {
            cost.text = Localization.Instance.GetLocalizedString(generic_free);
        } else {
            cost.text = string.Empty;
        }

        // Only owned cards show cost text and icon here; unowned cards hide both, though the
        // heliport block below can turn them back on.
        if (cardUI.ownedCard != null) {
            // Do not display cost at Station
            if ((entityData is CoasterStationModifierData || entityData is CoasterTrainModifierData || entityData is CoasterStationData || entityData is CoasterTrainData) && cardUI.allowBuildCoasterPart) {
                cost.enabled = false;
                costIcon.enabled = false;
            // Do not display cost at Supports
            } else if (entityData is BaseCoasterPartData || entityData is CoasterStationData) {
                cost.enabled = false;
                costIcon.enabled = false;
            // Do not display cost for color & skin wiki card
            } else if (entityData is ColorData || entityData is SkinData) {
                cost.enabled = false;
                costIcon.enabled = false;
            // Do not display cost from BYO for incomplete styles
            } else if (cardUI.isDraggable && entityData is BaseCoasterData && ((BaseCoasterData)entityData).IsCoasterIncompleted()) {
                cost.enabled = false;
                costIcon.enabled = false;
            //Do not display transport cost for blueprint coaster (the transport should be free)
            } else if (entityData is BlueprintCoasterData) {
                cost.enabled = false;
                costIcon.enabled = false;
            } else if (cardUI.isBlueprintSubcard) {
                cost.enabled = false;
                costIcon.enabled = false;
            } else {
                cost.enabled = true;
                costIcon.enabled = true;
            }
        } else {
            cost.enabled = false;
            costIcon.enabled = false;
        }

        // In either landmark state the cost group is visible only for heliport cards in the build
        // menu that are not greyed out, priced in hearts by rarity; a rarity not listed keeps the
        // text set above.
        if (ParkEditor.GetCurrentParkState() == ParkEditor.ParkState.FairLandmarkMode || ParkEditor.GetCurrentParkState() == ParkEditor.ParkState.HeliportLandmarkMode) {
            bool isHeliPortCost = cardUI.inBuildMenu && ParkEditor.GetCurrentParkState() == ParkEditor.ParkState.HeliportLandmarkMode && !cardUI.shouldGreyedOutCard;
            costGroup.SetActive(isHeliPortCost);
            if (isHeliPortCost) {
                costIcon.sprite = costHeartSprite;
                costIcon.enabled = true;
                switch (cardUI.entity.cardRarity) {
                    case CardRarityEnum.Common:
                        cost.text = LandmarkDatabase.HeliportData.costCommon.ToString();
                        break;
                    case CardRarityEnum.Epic:
                        cost.text = LandmarkDatabase.HeliportData.costEpic.ToString();
                        break;
                    case CardRarityEnum.Rare:
                        cost.text = LandmarkDatabase.HeliportData.costRare.ToString();
                        break;
                }
                cost.enabled = true;
            }

            boxButtonParent.SetActive(false);
        }

        // Both labels must carry an Outline component here and in the default branch, or
        // GetComponent returns null and the call throws.
        if (SystemManager.IsPlayingScenario()) {
            cost.color = blueFontColor;
            cost.GetComponent<Outline>().enabled = false;
            boxLabel.color = blueFontColor;
            boxLabel.GetComponent<Outline>().enabled = false;
        } else if (SystemManager.IsPlayingWaterPark()) {
            costGroup.SetActive(false);
            boxButtonParent.SetActive(false);
        } else {
            cost.color = Color.white;
            cost.GetComponent<Outline>().enabled = true;
            boxLabel.color = Color.white;
            boxLabel.GetComponent<Outline>().enabled = true;
        }

        // Do not display transport cost for blueprint coaster (the transport should be free)
        if (entityData is BlueprintCoasterData) {
            // Runs last, so it also hides a heliport cost set above.
            costGroup.SetActive(false);
        }
    }
}
