/*
 * Shows the end-of-scenario reward popup. On transition in it switches the HUD to its info-only
 * mode, clears the park selection, fills the goal cards and reward texts, and marks the scenario
 * as ready to claim. The coin total arrives later through a ScenarioManager event. The handler is
 * subscribed just before the calculation is requested and removes itself on the first callback.
 * The buttons either go to the park hub or switch into scenario screenshot mode, which removes
 * several views and the popup itself.
 */
using UnityEngine;
using UnityEngine.UI;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.IAP;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.L10N;

public class ScenarioGoalRewardView : BaseView
{
    private static readonly string RewardFormat = "+{0}";

    [SerializeField]
    private ScenarioGoalCard[] goalCards;

    [Space]
    [SerializeField]
    private Text rewardXPText;
    [SerializeField]
    private Text rewardTicketText;
    [SerializeField]
    private Text rewardCoinsCollect;

    [Space]
    [SerializeField]
    private GameObject vipBackground;
    [SerializeField]
    private Image iconVIP;

    public override void TransitionIn(ViewTransitionComplete onInComplete)
    {
        ViewManager.Instance.UpdateView((int)ViewEnum.MainHUDView, MainHUDView.UpdateViewCommand.ChangeToOnlyInfoUIView);

        ParkManager.currentParkManager.UnselectCurrentParkEntity();
        PeepsThoughtsDisplayManager.Instance.OnThoughtBubblesViewTapped();
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);

        Initialize();

        ScenarioManager.shouldClaimScenario = true;

        base.TransitionIn(onInComplete);
    }

    public override void TransitionOut(ViewTransitionComplete onOutComplete)
    {
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose);
        base.TransitionOut(onOutComplete);
    }

    private void Initialize()
    {
        var isVip = InAppPurchaseManager.Instance.isVIP;
        var scenarioManager = ScenarioManager.Instance;
        var localization = Localization.Instance;
        var rewardFormat = RewardFormat;

        {
            var currentScenario = scenarioManager.currentScenario;

            // Goal card i is paired with scenario goal i and reward list i.
            for (int i = 0, m = goalCards.Length; i < m; i++)
            {
                var goal = currentScenario.listOfScenarioGoal[i];

                goalCards[i].SetGoalCardState(goal.goalStatus, isVip);
                goalCards[i].SetGoalsValue(goal.listOfGoalCriteria);
                goalCards[i].SetGoalsDescription(goal.listOfGoalCriteria);
                goalCards[i].SetRewardsValue(currentScenario.listOfScenarioRewards[i]);
            }
        }

        var rewardValue = 1f;
        // The last reward list supplies the XP and ticket totals shown at the bottom.
        var vipRewards = scenarioManager.currentScenario.listOfScenarioRewards[scenarioManager.currentScenario.listOfScenarioRewards.Length-1]; 
        var rewardCount = vipRewards.Count;

        for (int i = 0; i < rewardCount; i++)
        {
            var reward = vipRewards[i];
            var value = reward.value;

            // rewardValue stays 1 for non-VIP players; for VIP it is replaced by the bonus for
            // each reward's type, and the int cast truncates, e.g. 150 with a 1.5 bonus gives 225.
            if (isVip)
                rewardValue = RewardDatabase.GetVIPRewardBonus(reward.type);

            value = (int)(value * rewardValue);

            if (reward.type == RewardTypeEnum.XP)
                rewardXPText.text = string.Format(rewardFormat, localization.StringFormatGameCurrency(value));
            else
                rewardTicketText.text = string.Format(rewardFormat, localization.StringFormatGameCurrency(value));
        }

        vipBackground.SetActive(isVip);
        iconVIP.enabled = isVip;

        scenarioManager.OnScenarioCoinsCollectCalculated += OnCoinsCollectCalculated;
        scenarioManager.GetScenarioCoinsCollect();
    }

    private void OnCoinsCollectCalculated(ulong coinsAmount)
    {
        // Unsubscribing here keeps a later TransitionIn, which subscribes again, from receiving
        // the callback twice.
        ScenarioManager.Instance.OnScenarioCoinsCollectCalculated -= OnCoinsCollectCalculated;
        ScenarioManager.scenarioCoinsToCollect = coinsAmount;

        rewardCoinsCollect.text = Localization.Instance.StringFormatGameCurrency(coinsAmount);
    }

    // called from button UI
    public void UI_ClaimReward()
    {
        if (ParkManager.currentParkManager != null)
            ParkManager.currentParkManager.GoToParkHub();
    }

    // called from button UI
    public void UI_StartScenarioScreenshotMode()
    {
        ViewManager.Instance.UpdateView((int)ViewEnum.MainHUDView, MainHUDView.UpdateViewCommand.ChangeToScenarioEndedView);

        var viewManager = ViewManager.Instance;

        viewManager.RemoveView((int)ViewEnum.CoasterStatisticsView);
        viewManager.RemoveView((int)ViewEnum.CoasterQuickInfoView);
        viewManager.RemoveView((int)ViewEnum.DirectionalButtonsView);

        CloseView();
    }

    private void CloseView()
    {
        ViewManager.Instance.RemoveView((int)ViewEnum.ScenarioGoalRewardView);
    }
}
