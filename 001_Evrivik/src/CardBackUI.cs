/*
 * Loads the card-back sprite from Resources for the mode being played, and on Awake puts it on the
 * serialized Image, so each card back matches the current mode.
 */
using Evrivik.RCTM.GameSystem;
using UnityEngine;
using UnityEngine.UI;

public class CardBackUI : MonoBehaviour {
    [SerializeField]
    private Image cardBack = null;

    protected static readonly string CARD_BACK = "CardBack/card_back";
    protected static readonly string SCENARIO_CARD_BACK = "CardBack/card_back_Scenario";
    protected static readonly string WP_CARD_BACK = "CardBack/card_back_WP";

    private void Awake() {
        cardBack.sprite = GetCardBack();
    }

    public static Sprite GetCardBack() {
        // Scenario is tested first, so it wins over water-park mode; any other mode gets the
        // default back.
        if (SystemManager.IsPlayingScenario()) {
            return Resources.Load<Sprite>(SCENARIO_CARD_BACK);
        }
        if (SystemManager.IsPlayingWaterPark()) {
            return Resources.Load<Sprite>(WP_CARD_BACK);
        }
        return Resources.Load<Sprite>(CARD_BACK);
    }
}
