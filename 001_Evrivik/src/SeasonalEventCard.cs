/*
 * Drives one card of a seasonal event: boost percentages, a reward amount and icon, a progress
 * slider and a claim button. Initialize stores the claimed and completed flags and calls SetState,
 * which derives backgrounds, text colours, reward visibility and button state from those two
 * flags. SetValues and SetSliderValue fill content independently of the state, and
 * SetClaimButtonListener wires the claim action.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


using Evrivik.RCTM.GameState;
using Evrivik.RCTM.L10N;

public class SeasonalEventCard : MonoBehaviour
{
    #region Static 
    /// <summary>
    /// Progress text shown as current level over the bracket's maximum.
    /// </summary>
    private static readonly string SliderValueFormat = "{0}/{1}";
    #endregion

    #region Inspector

    [SerializeField] Text title;
    [SerializeField] Text peepBoostValue;
    [SerializeField] Text revenueBoostValue;

    [SerializeField] Image completedBackground;
    [SerializeField] Image claimedBackground;

    [Space]

    [SerializeField] Slider slider;
    [SerializeField] Text sliderAmount;

    [Space]

    [SerializeField] GameObject rewardGameObject;
    [SerializeField] Text claimText;
    [SerializeField] Text rewardValue;
    [SerializeField] Image rewardIcon;
    [SerializeField] Image rewardBackground;
    [SerializeField] Image completeRewardBackground;

    [Space]

    [SerializeField] Button claimButton;

    [Space]

    [SerializeField] Color textColorDark;

    #endregion

    #region Fiels

    /// <summary>
    /// Set only through Initialize; SetState reads them, so calling SetState alone reuses the last
    /// values.
    /// </summary>
    bool isClaimed;
    bool isCompleted;

    #endregion

    #region Methods

    public void Initialize(bool isClaimed, bool isCompleted)
    {
        this.isClaimed = isClaimed;
        this.isCompleted = isCompleted;
        SetState();
    }

    public void SetValues(int peepBoost, int revenueBoost, int rewardValue, Sprite sprite)
    {
        var localization = Localization.Instance;

        peepBoostValue.text = "+" + localization.StringFormatPercentage(peepBoost);
        revenueBoostValue.text = "+" + localization.StringFormatPercentage(revenueBoost);
        this.rewardValue.text = "+" + rewardValue;
        this.rewardIcon.sprite = sprite;
    }

    /// <summary>
    /// Example: currentLevel 12 with bracket 5 to 10 shows "10/10"; currentLevel 7 shows "7/10".
    /// The slider itself receives the raw value and Unity's Slider keeps it within its range.
    /// </summary>
    public void SetSliderValue(int currentLevel, int minBracketLevel, int maxBracketLevel)
    {
        slider.minValue = minBracketLevel;
        slider.maxValue = maxBracketLevel;
        slider.value = currentLevel;

        if (currentLevel > maxBracketLevel)
        {
            sliderAmount.text = string.Format(SliderValueFormat, maxBracketLevel, maxBracketLevel);
        }
        else
        {
            sliderAmount.text = string.Format(SliderValueFormat, currentLevel, maxBracketLevel);
        }
    }

    /// <summary>
    /// Three outcomes: not completed gives dark text, plain reward background and a disabled
    /// button; completed but unclaimed gives white text, the completed reward background, the claim
    /// text and an enabled button; claimed hides the reward object, uses dark text and disables the
    /// button.
    /// </summary>
    public void SetState()
    {
        completedBackground.enabled = isCompleted;
        claimedBackground.enabled = isClaimed;
        // Only this state highlights the card with white text and lets the player claim.
        bool showClaimReward = isCompleted && !isClaimed;
        // Set colors
        title.color = showClaimReward ? Color.white : textColorDark;
        peepBoostValue.color = showClaimReward ? Color.white : textColorDark;
        revenueBoostValue.color = showClaimReward ? Color.white : textColorDark;

        rewardGameObject.SetActive(!isClaimed);
        // When claimed the reward object is hidden, so its backgrounds and claim text are left as
        // they were.
        if (!isClaimed)
        {
            rewardBackground.enabled = !isCompleted;
            completeRewardBackground.enabled = isCompleted;

            claimText.gameObject.SetActive(isCompleted);
        }

        claimButton.interactable = showClaimReward;
    }

    /// <summary>
    /// Each call adds another listener and none are removed here, so calling it twice runs the
    /// action twice per click.
    /// </summary>
    public void SetClaimButtonListener(UnityAction action)
    {
        claimButton.onClick.AddListener(() => { action.Invoke(); });
    }

    #endregion
}
