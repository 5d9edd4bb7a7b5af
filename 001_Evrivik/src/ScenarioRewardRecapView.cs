/*
 * Adds up the scenario rewards the player is about to receive, shows them, and grants them once
 * the claim completes. Initialize sums XP, tickets and cards from each unclaimed goal below the
 * winning tier plus the last reward slot, applies the VIP bonus, and reads the coin amount stored
 * by the early-claim flow. UI_ClaimScenario shows a private loading view and asks ScenarioManager
 * to claim. The OnScenarioClaimed event, subscribed only while the view is shown, then runs
 * CloseView, which pays everything out, saves, and closes the loading and summary views.
 */
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.IAP;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Views;
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using UnityEngine;
using UnityEngine.UI;
using static Evrivik.RCTM.Scenario.Scenario;


public class ScenarioRewardRecapView : BaseView
{
    // UI Elements and Variables
    [SerializeField] private Text xpValueText;
    [SerializeField] private Text ticketValueText;
    [SerializeField] private Text cardValueText;
    [SerializeField] private Text coinsCollectText;
    [SerializeField] private GameObject backButton;
    private long xpValue;
    private long ticketValue;
    private ulong coinsValue;
    private int cardValue;
    /// <summary>
    /// Set when the claim starts and only ever set to true here, so the back button stays blocked
    /// from then on.
    /// </summary>
    private bool isClaiming;
    /// <summary>
    /// Card ids gathered by Initialize and handed to Account in CloseView.
    /// </summary>
    private List<string> cardsToClaim = new List<string>();

    // Static Strings
    private static readonly string RewardValueFormat = "x{0}";

    public override void TransitionIn(ViewTransitionComplete onInComplete)
    {
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);
        // Clears the flag set by the early-claim flow; Initialize runs before the claim event is
        // subscribed.
        ScenarioManager.shouldClaimScenario = false;
        Initialize();
        ScenarioManager.Instance.OnScenarioClaimed += CloseView;
        base.TransitionIn(onInComplete);
    }

    public override void TransitionOut(ViewTransitionComplete onOutComplete)
    {
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose);
        ScenarioManager.Instance.OnScenarioClaimed -= CloseView;
        base.TransitionOut(onOutComplete);
    }

    public override void UpdateView(object data)
    {
        // A boolean shows or hides the back button; any other data is ignored.
        if (data is bool)
        {
            backButton.SetActive((bool)data);
        }
    }

    public override void OnBackButtonPressedCallBack()
    {
        base.OnBackButtonPressedCallBack();
        // Prevent player to go back when it's privately loading because he won't be able ot gain reward
        if (backButton.activeSelf && !isClaiming)
        {
            UI_Back();
        }
    }

    void Initialize()
    {
        var scenarioManager = ScenarioManager.Instance;

        // Goals with an index below the winning tier contribute, e.g. a winning tier of 2 visits
        // goals 0 and 1 and skips any that are already Claimed.
        int winningTier = scenarioManager.GetCurrentScenarioWinningTier();
        var rewards = scenarioManager.currentScenario.listOfScenarioRewards;
        List<Reward> rewardsForThisTier;
        // Each tier loop
        for (int i = 0, length = winningTier; i < length; i++)
        {
            if (scenarioManager.currentScenario.listOfScenarioGoal[i].goalStatus == ScenarioGoalStatus.Claimed)
                continue;
            rewardsForThisTier = rewards[i];
            foreach (var reward in rewardsForThisTier)
            {
                if (reward.type == RewardTypeEnum.XP)
                {
                    xpValue += reward.value;
                }
                else if (reward.type == RewardTypeEnum.Ticket)
                {
                    ticketValue += reward.value;
                }
                else if (reward.type == RewardTypeEnum.Card)
                {
                    // Counts reward entries, not cards: one entry holding three card ids adds 1
                    // here but adds three ids to the claim list.
                    cardValue += 1;
                    // Cards from these tiers are queued for granting.
                    cardsToClaim.AddRange(reward.card);
                }
            }
        }

        // The last slot, the completion reward, is always added on top, whatever the winning
        // tier; its cards are queued as well.
        int tierReward = rewards.Length - 1;
        for (int i = 0, length = rewards[tierReward].Count; i < length; i++)
        {
            var reward = rewards[tierReward][i];
            if (reward.type == RewardTypeEnum.XP)
            {
                xpValue += reward.value;
            }
            else if (reward.type == RewardTypeEnum.Ticket)
            {
                ticketValue += reward.value;
            }
            else if (reward.type == RewardTypeEnum.Card)
            {
                cardValue += 1;
                cardsToClaim.AddRange(reward.card);
            }
        }

        // Apply VIP bonus percentage
        if (InAppPurchaseManager.Instance.isVIP)
        {
            // The bonus is applied to the totals, not per reward, e.g. 1000 XP with a 1.2 bonus
            // becomes 1200; cards and coins get no bonus.
            var vipBonus = RewardDatabase.GetVIPRewardBonus(RewardTypeEnum.XP);
            xpValue = (int)(xpValue * vipBonus);
            vipBonus = RewardDatabase.GetVIPRewardBonus(RewardTypeEnum.Ticket);
            ticketValue = (int)(ticketValue * vipBonus);
        }

        var loc = Localization.Instance;
        xpValueText.text = string.Format(RewardValueFormat, loc.StringFormatGameCurrency(xpValue, false));
        ticketValueText.text = string.Format(RewardValueFormat, loc.StringFormatGameCurrency(ticketValue, false));
        cardValueText.text = string.Format(RewardValueFormat, cardValue);
        // Coins come from the static set by the early-claim flow, not from the reward lists.
        coinsValue = ScenarioManager.scenarioCoinsToCollect;
        coinsCollectText.text = string.Format(RewardValueFormat, loc.StringFormatGameCurrency(coinsValue, false));
    }

    public void UI_ClaimScenario()
    {
        // The loading view stays up until CloseView removes it after OnScenarioClaimed fires.
        isClaiming = true;
        ViewManager.Instance.AddView((int)ViewEnum.PrivateLoading, null);
        ScenarioManager.Instance.ClaimScenario();
    }


    public void UI_Back()
    {
        ViewManager.Instance.RemoveView((int)ViewEnum.ScenarioSummary, null, false);
        // Going back reopens the detail of the active scenario from the park hub.
        ParkHubManager.Instance.OpenScenarioDetail((int)Account.Instance.ActiveScenario);
    }


    void CloseView()
    {
        MainHUDView mainHUDView = ViewManager.Instance.GetStayAliveView<MainHUDView>((int)ViewEnum.MainHUDView);
        // The HUD ceremony lock is held while currencies and XP are granted and is released before
        // saving.
        MainHUDView.ceremonyLock = true;

        if (coinsValue > 0ul)
        {
            Wallet.Instance.AddSoftCurrency(coinsValue);
            if (mainHUDView != null)
            {
                CelebrationManager.celebrationFXManager.PlayMissionCoinsVFX(coinsCollectText.transform.position, mainHUDView.GetSoftCurrencyHUDPos(), mainHUDView.transform, mainHUDView);
                // The lerp starts at the balance before the grant: with 250 coins added and a new
                // balance of 1000, it runs from 750 to 1000.
                mainHUDView.StartRefreshLerpSoftCurrency(Wallet.Instance.SoftCurrency - coinsValue, Wallet.Instance.SoftCurrency);
            }
        }
        if (ticketValue > 0L)
        {
            Wallet.Instance.AddHardCurrency((int)ticketValue);
            if (mainHUDView != null)
            {
                CelebrationManager.celebrationFXManager.PlayMissionTicketsVFX(ticketValueText.transform.position, mainHUDView.GetHardCurrencyHUDPos(), mainHUDView.transform, mainHUDView);
                mainHUDView.StartRefreshLerpHardCurrency(Wallet.Instance.HardCurrency - (ulong)ticketValue, Wallet.Instance.HardCurrency);
            }
        }
        if (xpValue > 0L)
        {
            Account.Instance.AddXP((int)xpValue);
            if (mainHUDView != null)
            {
                CelebrationManager.celebrationFXManager.PlayMissionXpVFX(xpValueText.transform.position, mainHUDView.GetXpHUDPos(), mainHUDView.transform);
            }
        }
        Account.Instance.AddScenarioCardsToGive(cardsToClaim);
        // Zeroing the static keeps the same coins from being shown or granted by a later summary.
        ScenarioManager.scenarioCoinsToCollect = 0ul;
        MainHUDView.ceremonyLock = false;

        // Saves only after all grants, then closes the loading and summary views.
        ScenarioManager.Instance.DoServerSave();

        ViewManager.Instance.RemoveView((int)ViewEnum.PrivateLoading, null, false);
        ViewManager.Instance.RemoveView((int)ViewEnum.ScenarioSummary, null, false);
    }
}
