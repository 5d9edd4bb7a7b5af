/*
 * Drives the UI of one scenario goal card. SetGoalCardState stores the goal status and VIP flag,
 * then matches backgrounds, text colours, the claimed label and the reward block to them.
 * SetGoalsValue, SetGoalsDescription and SetRewardsValue fill the goal texts, bars and reward
 * texts from lists that are indexed in step with the serialized arrays. SetGoalsValue and
 * SetRewardsValue read the stored status and VIP flag, so SetGoalCardState has to run first.
 */
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Scenario;
using static Evrivik.RCTM.Scenario.Scenario;
using UnityEngine;
using UnityEngine.UI;

public class ScenarioGoalCard : MonoBehaviour
{
    /// <summary>
    /// One image per status value: the status cast to int picks the single enabled entry, so the
    /// array order must follow the ScenarioGoalStatus enum order.
    /// </summary>
    [Space]
    [SerializeField]
    private Image[] backgrounds;
    [SerializeField]
    private Text claimedText;

    [Space]
    [SerializeField]
    private Text[] goals;
    [SerializeField]
    private Text[] descriptions;
    [SerializeField]
    private Scrollbar[] scrollBars;
    [SerializeField]
    private Image[] scrollBarsHandle;

    [Space]
    [SerializeField]
    private GameObject rewardGameObject;
    [SerializeField]
    private Image[] rewardBackgrounds;
    [SerializeField]
    private Text[] rewardValues;

    [Space]
    [SerializeField]
    private GameObject vipBackground;
    [SerializeField]
    private Image iconVIP;

    [Space]
    [SerializeField]
    private Image line;

    /// <summary>
    /// The handle shows progressSprite while a normal goal is under target and completeSprite once
    /// it is reached; overSprite shows when a below-goal criterion goes past its limit.
    /// </summary>
    [SerializeField]
    private Sprite progressSprite;
    [SerializeField]
    private Sprite completeSprite;
    [SerializeField]
    private Sprite overSprite;

    [Space]
    [SerializeField]
    private Color textColorDark;

    private PopAnim popAnim;
    private ScenarioGoalStatus status;
    private bool isVIP;

    private static readonly string GoalFormat = "{0}/{1}";
    private static readonly string RewardFormat = "+{0}";

    public PopAnim PopAnim
    {
        get { return popAnim; }
    }

    public void Start()
    {
        popAnim = GetComponent<PopAnim>();
    }

    public void SetGoalCardState(ScenarioGoalStatus status, bool isVIP)
    {
        this.status = status;
        this.isVIP = isVIP;

        for (int i = 0, count = backgrounds.Length; i < count; i++)
        {
            backgrounds[i].enabled = (i == (int)status);
        }

        claimedText.enabled = (status == ScenarioGoalStatus.Claimed);

        foreach (Text desc in descriptions)
        {
            desc.color = (status == ScenarioGoalStatus.Completed) ? Color.white : textColorDark;
        }
        if (line != null)
        {
            line.color = (status == ScenarioGoalStatus.Completed) ? Color.white : textColorDark;
        }

        // Once the goal is claimed the reward block is hidden, and its backgrounds, colours and
        // VIP parts are left unchanged.
        rewardGameObject.SetActive(status != ScenarioGoalStatus.Claimed);

        if (status != ScenarioGoalStatus.Claimed)
        {
            for (int i = 0, count = rewardBackgrounds.Length; i < count; i++)
            {
                rewardBackgrounds[i].enabled = (i == (int)status);
            }

            foreach (Text rewardText in rewardValues)
            {
                // Reward text goes dark only on a completed card without VIP; every other case
                // keeps it white.
                rewardText.color = (status == ScenarioGoalStatus.Completed && !isVIP) ? textColorDark : Color.white;
            }

            vipBackground.SetActive(isVIP);
            iconVIP.enabled = isVIP;
        }
    }

    /// <summary>
    /// The criteria list needs at least goals.Length entries, because each goal text reads
    /// criterias[i].
    /// </summary>
    public void SetGoalsValue(System.Collections.Generic.List<GoalCriteria> criterias)
    {
        Localization localization = Localization.Instance;
        for (int i = 0, count = goals.Length; i < count; i++)
        {
            GoalCriteria crit = criterias[i];

            // Outside the InProgress state the goal counts as reached, so the bar shows full, e.g.
            // "50/50" instead of "30/50".
            float currentValue = (status == ScenarioGoalStatus.InProgress) ? crit.goalProgress : crit.goal;
            goals[i].text = string.Format(GoalFormat, localization.StringFormatGameCurrency(currentValue, false), localization.StringFormatGameCurrency(crit.goal, false));
            // A zero goal skips the bar so the division below never divides by zero; when bars
            // exist, they and their handles are indexed like goals.
            if (crit.goal > 0 && scrollBars.Length > 0)
            {
                // For example, InProgress with goalProgress 30 and goal 50 gives a bar size of 0.6
                // and progressSprite; any other status gives size 1.
                float progress = currentValue / crit.goal;
                scrollBars[i].size = progress;
                if (crit.isBelowGoal)
                {
                    // Here the goal is a ceiling: staying at or under it shows completeSprite, and
                    // going over it shows overSprite.
                    scrollBarsHandle[i].sprite = ((currentValue <= crit.goal) ? completeSprite : overSprite);
                }
                else
                {
                    scrollBarsHandle[i].sprite = (progress < 1f) ? progressSprite : completeSprite;
                }
            }
        }
    }

    public void SetGoalsDescription(System.Collections.Generic.List<GoalCriteria> criterias)
    {
        Localization localization = Localization.Instance;
        for (int i = 0, count = descriptions.Length; i < count; i++)
        {
            GoalCriteria crit = criterias[i];
            // A positive secondGoal fills a second placeholder in the localized template;
            // otherwise only the goal value is passed.
            if (crit.secondGoal > 0)
            {
                descriptions[i].text = string.Format(localization.GetLocalizedString(ScenariosDatabase.GetScenarioGoalLoc(crit.criteriaHash)),
                    localization.StringFormatGameCurrency(crit.goal, false), localization.StringFormatGameCurrency(crit.secondGoal, false));
            }
            else
            {
                descriptions[i].text = string.Format(localization.GetLocalizedString(ScenariosDatabase.GetScenarioGoalLoc(crit.criteriaHash)),
                    localization.StringFormatGameCurrency(crit.goal, false));
            }
        }
    }

    public void SetRewardsValue(System.Collections.Generic.List<Reward> rewards)
    {
        if (status == ScenarioGoalStatus.Claimed)
        {
            return;
        }

        int rewardValue;
        // The multiplier stays 1 without VIP; with VIP it is refreshed for each reward type.
        float multiplier = 1f;
        for (int i = 0, count = rewardValues.Length; i < count; i++)
        {
            Reward reward = rewards[i];
            rewardValue = reward.value;
            if (isVIP)
            {
                multiplier = RewardDatabase.GetVIPRewardBonus(reward.type);
            }
            if (reward.type == RewardTypeEnum.Card)
            {
                // Reward type Card is a fixed reward.
                rewardValue = 1;
            }
            else
            {
                // The int cast truncates, so 101 with a 1.5 bonus gives 151.5, which is shown as
                // "+151".
                rewardValue = (int)(rewardValue * multiplier);
            }
            rewardValues[i].text = string.Format(RewardFormat, Localization.Instance.StringFormatGameCurrency(rewardValue, false));
        }
    }
}
