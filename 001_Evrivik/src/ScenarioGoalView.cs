/*
 * Shows the current scenario's goal cards, the last reward slot's amounts and a countdown, and
 * lets the player claim the scenario early once a goal reads Completed. TransitionIn runs
 * Initialize to fill every card and label. After that, UpdateView(true) only sets a flag, and
 * LateUpdate either rebuilds the card state on the next frame or redraws the timer on its own
 * schedule. An accepted early claim asks ScenarioManager for the coin total, stores it with
 * shouldClaimScenario in ScenarioManager's static fields, and sends the player to the park hub.
 */
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.IAP;
using Evrivik.RCTM.Database;
using UnityEngine;
using Copper.Module.ViewManagerSystem;
using System;
using Evrivik.RCTM.GeneratedEnums;
using UnityEngine.UI;
using static Evrivik.RCTM.Scenario.Scenario;


public class ScenarioGoalView : BaseView
{
    // UI Elements and Variables
    [SerializeField] private ScenarioGoalCard[] goalCards;
    [Space]
    [SerializeField] private Text rewardXPText;
    [SerializeField] private Text rewardTicketText;
    [SerializeField] private Text timerText;
    [SerializeField] private Image timerImage;
    [SerializeField] private Button earlyClaimButton;
    [Space]
    [SerializeField] private GameObject vipBackground;
    [SerializeField] private Image iconVIP;
    [Space]
    [SerializeField] private Material desaturateMaterial;
    /// <summary>
    /// Total scenario length in seconds, used as the denominator of the timer fill.
    /// </summary>
    private float scenarioDuration;
    private bool isVIP;
    /// <summary>
    /// Becomes true when any goal reads Completed; this view only ever sets it to true.
    /// </summary>
    private bool canEarlyClaim;
    private bool needRefresh;
    /// <summary>
    /// Keeps the red warning colour from being reapplied on every redraw; it is cleared only when
    /// no remaining time is reported.
    /// </summary>
    private bool isWarningOn;
    /// <summary>
    /// Time.time at which LateUpdate next redraws the timer; its starting value of 0 makes the
    /// first LateUpdate draw it at once.
    /// </summary>
    private float nextTime;

    // Static Strings
    private static readonly string view__scenario__reward__claim__error = "view__scenario__reward__claim__error";
    private static readonly string view__scenario__reward__claim__confirmation = "view__scenario__reward__claim__confirmation";
    private static readonly string view__scenario__reward__claim__confirmation__title = "view__scenario__reward__claim__confirmation__title";
    private static readonly string view__scenario__reward__claim = "view__scenario__reward__claim";
    private static readonly string RewardFormat = "+{0}";

    public override void TransitionIn(ViewTransitionComplete onInComplete)
    {
        // The HUD and selection are cleared and the daily special menu removed before Initialize
        // fills the view and the base transition runs; TransitionOut restores the menu and the
        // normal game state.
        ViewManager.Instance.UpdateView((int)ViewEnum.MainHUDView, MainHUDView.UpdateViewCommand.ChangeToOnlyInfoUIView);

        ParkManager.currentParkManager.UnselectCurrentParkEntity();
        PeepsThoughtsDisplayManager.Instance.OnThoughtBubblesViewTapped();

        ViewManager.Instance.RemoveView((int)ViewEnum.EV_DailySpecialMenuView, null, false);

        EventSystem.Dispatch<GameStateEvent>(GameStateEvent.CleanUIGameState, null);
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);
        Initialize();
        base.TransitionIn(onInComplete);
    }


    public override void TransitionOut(ViewTransitionComplete onOutComplete)
    {
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose);

        ViewManager.Instance.AddView((int)ViewEnum.EV_DailySpecialMenuView, null);

        EventSystem.Dispatch<GameStateEvent>(GameStateEvent.NormalGameState, null);
        base.TransitionOut(onOutComplete);
    }

    public override void OnBackButtonPressedCallBack()
    {
        base.OnBackButtonPressedCallBack();
        UI_CloseView();
    }
    public override void UpdateView(object data)
    {
        // Only a boolean true schedules a rebuild; any other data is ignored.
        if (data is bool && (bool)data == true)
        {
            Refresh();
        }
    }

    public void UI_CloseView()
    {
        ViewManager.Instance.RemoveView((int)ViewEnum.EV_EventPreview, null, false);
    }

    public void UI_OpenScenarioSummaryPopup()
    {
        TutorialManager.Instance.OpenScenarioSummaryPopup();
    }

    void LateUpdate()
    {
        // A pending rebuild takes the whole frame, so the timer waits at least one more frame;
        // several Refresh calls in one frame collapse into a single rebuild.
        if (needRefresh)
        {
            needRefresh = false;
            RefreshDirectly();
        }
        else if (Time.time >= nextTime)
        {
            RefreshTimerLabel();
        }
    }

    void Refresh()
    {
        needRefresh = true;
    }
    void Initialize()
    {
        var scenarioManager = ScenarioManager.Instance;
        var loc = Localization.Instance;
        isVIP = InAppPurchaseManager.Instance.isVIP;
        // Duration is scaled by 86400, the seconds in a day, so 7 gives 604800 seconds.
        scenarioDuration = scenarioManager.currentScenario.Duration * 86400f;

        ScenarioGoal goal;
        for (int i = 0, length = goalCards.Length; i < length; i++)
        {
            // Card i reads goal i and reward slot i, so the scenario needs at least as many goals
            // and reward slots as there are cards.
            goal = scenarioManager.currentScenario.listOfScenarioGoal[i];
            goalCards[i].SetGoalCardState(goal.goalStatus, isVIP);
            goalCards[i].SetGoalsValue(goal.listOfGoalCriteria);
            goalCards[i].SetGoalsDescription(goal.listOfGoalCriteria);
            goalCards[i].SetRewardsValue(scenarioManager.currentScenario.listOfScenarioRewards[i]);
            if (goal.goalStatus == ScenarioGoalStatus.Completed)
                canEarlyClaim = true;
        }

        // Stays 1 for non-VIP players; for VIP it is replaced per reward type, e.g. a 200 XP
        // reward with a 1.5 bonus shows +300, with the int cast truncating any fraction.
        float multiplier = 1;
        // Only the last reward slot is summarised in the XP and ticket labels.
        int tierReward = scenarioManager.currentScenario.listOfScenarioRewards.Length-1;
        Reward reward;
        int rewardValue;
        for (int i = 0, length = scenarioManager.currentScenario.listOfScenarioRewards[tierReward].Count; i < length; i++)
        {
            reward = scenarioManager.currentScenario.listOfScenarioRewards[tierReward][i];
            rewardValue = reward.value;
            if(isVIP)
                multiplier = RewardDatabase.GetVIPRewardBonus(reward.type);
            rewardValue = (int)(rewardValue * multiplier);
            if(reward.type == RewardTypeEnum.XP) {
                rewardXPText.text = string.Format(RewardFormat, loc.StringFormatGameCurrency(rewardValue, false));
            }
            else {
                // Every non-XP reward writes this label, so when there are several, the last one
                // in the list is what shows.
                rewardTicketText.text = string.Format(RewardFormat, loc.StringFormatGameCurrency(rewardValue, false));
            }
        }

        vipBackground.SetActive(isVIP);
        iconVIP.enabled = isVIP;
        // A null material draws the button normally; without an early claim it is drawn
        // desaturated, and a tap then leads to the error alert in UI_EarlyClaim.
        earlyClaimButton.image.material = canEarlyClaim ? null : desaturateMaterial;
    }

    /// <summary>
    /// Lighter than Initialize: only card states, goal values and the claim button change, not
    /// descriptions, rewards or VIP visuals.
    /// </summary>
    void RefreshDirectly()
    {
        ScenarioGoal goal;
        for (int i = 0, length = goalCards.Length; i < length; i++)
        {
            goal = ScenarioManager.Instance.currentScenario.listOfScenarioGoal[i];
            goalCards[i].SetGoalCardState(goal.goalStatus, isVIP);
            goalCards[i].SetGoalsValue(goal.listOfGoalCriteria);
            if (goal.goalStatus == ScenarioGoalStatus.Completed)
                canEarlyClaim = true;
        }
        earlyClaimButton.image.material = canEarlyClaim ? null : desaturateMaterial;
    }

    void RefreshTimerLabel()
    {
        var timeSpan = ScenarioManager.Instance.ScenarioRemaningTime;
        if (timeSpan.HasValue && timeSpan.HasValue)
        {
            timerText.text = Localization.Instance.StringFormatSeconds(timeSpan.Value.TotalSeconds);
            if (scenarioDuration > 0f)
                timerImage.fillAmount = (scenarioDuration - (float)timeSpan.Value.TotalSeconds) / scenarioDuration;
            if (!isWarningOn)
            {
                // Turns the label red once 24 hours or less remain.
                if (timeSpan.Value.TotalHours <= 24d)
                {
                    isWarningOn = true;
                    timerText.color = Color.red;
                }
            }
            float refreshInterval = 1f;

            var time = System.TimeSpan.FromSeconds(timeSpan.Value.TotalSeconds);
            // The timer redraws every 30 s while at least an hour remains and every second in the
            // last hour; with 59 minutes left, Days and Hours are both 0, so the interval is 1 s.
            if (time.Days > 0 || time.Hours > 0)
                refreshInterval = 30f;
            // wait for the next refresh
            nextTime = Time.time + refreshInterval;
        }
        else
        {
            // With no remaining time, the label shows zero in white and is polled every second.
            isWarningOn = false;
            timerText.color = Color.white;
            timerText.text = Localization.Instance.StringFormatSeconds(0);
            nextTime = Time.time + 1f;
        }
    }

    public void UI_EarlyClaim()
    {
        ViewManager vm = ViewManager.Instance;
        if (canEarlyClaim)
        {
            Localization loc = Localization.Instance;
            var gameDialog = new GameDialog(loc.GetLocalizedString(view__scenario__reward__claim__confirmation))
            {
                title = loc.GetLocalizedString(view__scenario__reward__claim__confirmation__title),
                acceptButtonString = loc.GetLocalizedString(view__scenario__reward__claim),
                acceptButtonCallback = this.ConfirmEarlyClaim,
                closeButtonEnabled = true,
            };
            vm.AddView((int)ViewEnum.EV_GameDialogView, gameDialog);
        }
        else
        {
            // The alert is only added when it is not already open, so repeated taps don't stack
            // copies.
            if (!vm.IsActiveView((int)ViewEnum.EV_SignInAlertView))
                vm.AddView((int)ViewEnum.EV_SignInAlertView, Localization.Instance.GetLocalizedString(view__scenario__reward__claim__error));
        }
    }
    void ConfirmEarlyClaim(object data)
    {
        // Subscribing before the request means the result is caught even if it arrives during the
        // call.
        ScenarioManager.Instance.OnScenarioCoinsCollectCalculated += OnCoinsCollectCalculated;
        ScenarioManager.Instance.GetScenarioCoinsCollect();
    }
    private void OnCoinsCollectCalculated(ulong coinsAmount)
    {
        // Unsubscribes first, so each confirmed claim handles only one result.
        ScenarioManager.Instance.OnScenarioCoinsCollectCalculated -= OnCoinsCollectCalculated;
        // These statics carry the claim across the move to the park hub; ScenarioRewardRecapView
        // reads the coin amount in Initialize and clears the flag in TransitionIn.
        ScenarioManager.scenarioCoinsToCollect = coinsAmount;
        ScenarioManager.shouldClaimScenario = true;
        if (ParkManager.currentParkManager != null)
        {
            ParkManager.currentParkManager.GoToParkHub();
        }
    }
}
