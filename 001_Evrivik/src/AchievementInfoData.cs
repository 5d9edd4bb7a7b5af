/*
 * Drives one achievement row. SetAchievementInfo stores the achievement data and passes it to
 * either the trophy or the medal sub-views. SetProgress and SetProgressState then show the
 * sub-view that matches the current state, and enable the claim button only when the achievement
 * is resolved. Claiming sets two static ceremony locks on MainHUDView, opens the reward (a pack,
 * or a single card the achievement unlocks) and dispatches the claim event. It then starts a
 * coroutine that waits for the pack ceremony lock to clear before it plays the ticket VFX and the
 * currency lerp. StartTicketCeremony clears both locks and ends the quality experiment that began
 * at claim time.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Player;
using Copper.Utils;
using Evrivik.RCTM.L10N;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Events;

public class AchievementInfoData : MonoBehaviour
{
    [SerializeField]
    private Button achievementButton;
    [SerializeField]
    private AchievementInfoTrophy[] achievementsTrophy;
    [SerializeField]
    private AchievementInfoMedal[] achievementsMedal;
    [SerializeField]
    private GameObject trophyVFX;
    [SerializeField]
    private GameObject[] medalsVFX;

    /// <summary>
    /// Kept from SetAchievementInfo so OnClaimAchievement and OpenPack can read ticketReward and
    /// packID later.
    /// </summary>
    private AchievementData data;
    private string assetName;
    private AchievementFilterEnum filter;
    private bool isMedalAchievement;
    /// <summary>
    /// Medal tier from the data: tier 1 resets the medals, tier 2 marks bronze and tier 3 marks
    /// silver. On claim it also selects the medalsVFX entry at index tierNumber - 1.
    /// </summary>
    private int tierNumber;

    private AchievementsView achievementsView;

    public string AssetName 
    {
        get
        {
            return assetName;
        }
    }
    public AchievementFilterEnum Filter
    {
        get
        {
            return filter;
        }
    }
    public bool IsMedalAchievement
    {
        get
        {
            return isMedalAchievement;
        }
    }

    /// <summary>
    /// Must run before SetProgressState, because it sets isMedalAchievement, which chooses the
    /// array used there. Only the array of the matching kind receives the data; the other array is
    /// not touched.
    /// </summary>
    public void SetAchievementInfo(AchievementData data, AchievementsView achievementsView)
    {
        this.data = data;

        this.assetName = data.assetName;
        this.filter = data.filter;
        this.isMedalAchievement = data.isTier;
        this.tierNumber = data.tierNumber;

        int cnt = 0;
        if (!IsMedalAchievement)
        {
            cnt = achievementsTrophy.Length;
            for (int i = 0; i < cnt; i++)
            {
                achievementsTrophy[i].SetAchievementInfo(data);
            }
        }
        else
        {
            cnt = achievementsMedal.Length;
            for (int i = 0; i < cnt; i++)
            {
                achievementsMedal[i].SetAchievementInfo(data);
            }
        }

        this.achievementsView = achievementsView;
    }

    public void SetProgress(AchievementProgress progress)
    {
        // The progress value is floored to an int, so 2.9 shows as 2.
        SetProgressState(progress.State, Mathf.FloorToInt((float)progress.Value));
    }

    public void SetProgressState(AchievementState state, int amount)
    {
        // The state's enum value is used directly as an index into the trophy or medal array. Each
        // array therefore needs one entry per state in enum order, or the indexing below throws.
        int stateIndex = (int)state;

        int cnt = 0;
        if (IsMedalAchievement)
        {
            cnt = achievementsMedal.Length;
            for (int i = 0; i < cnt; i++)
            {
                achievementsMedal[i].gameObject.SetActive(i == stateIndex);
            }

            // Every state other than InProgress, Closed included, takes the completed display.
            if (state == AchievementState.InProgress)
            {
                achievementsMedal[stateIndex].UpdateProgress(amount);
            }
            else
            {
                achievementsMedal[stateIndex].SetCompleted();
            }

            // Tier decoration is skipped for Closed, and tiers outside 1 to 3 leave the medals as
            // they are.
            if (state != AchievementState.Closed)
            {
                if (tierNumber == 1)
                {
                    // tier 1
                    achievementsMedal[stateIndex].ResetMedals();
                }
                else if (tierNumber == 2)
                {
                    // tier 2
                    achievementsMedal[stateIndex].SetActiveMedal(AchievementMedalType.Bronze);
                }
                else if (tierNumber == 3)
                {
                    // tier 3
                    achievementsMedal[stateIndex].SetActiveMedal(AchievementMedalType.Silver);
                }
            }

            // Hides the other kind's views so only one kind is ever visible.
            cnt = achievementsTrophy.Length;
            for (int i = 0; i < cnt; i++)
            {
                achievementsTrophy[i].gameObject.SetActive(false);
            }
        }
        else
        {
            cnt = achievementsTrophy.Length;
            for (int i = 0; i < cnt; i++)
            {
                achievementsTrophy[i].gameObject.SetActive(i == stateIndex);
            }

            if (state == AchievementState.InProgress)
            {
                achievementsTrophy[stateIndex].UpdateProgress(amount);
            }
            else
            {
                achievementsTrophy[stateIndex].SetCompleted();
            }

            cnt = achievementsMedal.Length;
            for (int i = 0; i < cnt; i++)
            {
                achievementsMedal[i].gameObject.SetActive(false);
            }
        }

        // Claiming is possible only in the Resolved state.
        achievementButton.interactable = state == AchievementState.Resolved;
    }

    public void OnClaimAchievement()
    {
        // The experiment started here is ended in StartTicketCeremony.
        QualitySettings.Instance.BeginExperiment(QualitySettings.CLAIM_ACHIEVEMENT_EXPERIMENT);
        bool run = true;
        // Two static locks shared through MainHUDView stop a second claim, or another ceremony,
        // from starting while one runs. If either lock is already set, the click does nothing
        // beyond starting the experiment.
        if (MainHUDView.triggerOpenPackCeremonyLock || MainHUDView.ceremonyLock)
        {
            run = false;
        }
        else
        {
            MainHUDView.triggerOpenPackCeremonyLock = true;
            MainHUDView.ceremonyLock = true;
        }

        if (run)
        {
            // These values are captured before OpenPack, so the coroutine later lerps currency
            // from the balance seen before this claim.
            string assetName = AssetName;
            int tierNumber = this.tierNumber;
            ulong lastHardCurrency = Wallet.Instance.HardCurrency;
            int ticketReward = data.ticketReward;

            OpenPack(assetName, tierNumber);

            EventSystem.Dispatch(AchievementEvents.ClaimAchievement, assetName);

            if (IsMedalAchievement)
            {
                // Tier N plays medalsVFX[N-1], so tier 2 uses index 1. Without a matching effect
                // only ceremonyLock is released here, and triggerOpenPackCeremonyLock stays set.
                if (medalsVFX != null && medalsVFX.Length >= tierNumber && tierNumber > 0)
                {
                    CoroutineRunner.RunCoroutine(DelayedStartTicketCeremony(medalsVFX[tierNumber - 1], lastHardCurrency, ticketReward));
                }
                else
                {
                    MainHUDView.ceremonyLock = false;
                }
            }
            else
            {
                CoroutineRunner.RunCoroutine(DelayedStartTicketCeremony(trophyVFX, lastHardCurrency, ticketReward));
            }
        }
    }

    /// <summary>
    /// An achievement that unlocks a card gets a one-card pack named "achievement". Otherwise a
    /// pack is generated from the template found by the data's packID and dispatched for opening.
    /// For the one-card pack, tier 1 dispatches it for opening, while higher tiers open it directly
    /// and run the upgrade ceremony on the now-owned card.
    /// </summary>
    private void OpenPack(string assetName, int tierNumber)
    {
        CardPack cardPack = null;
        CardPack realPack = null;

        BaseCardData card = CardInventory.Instance.GetCardOfAchievementUnlock(assetName);
        if (card != null)
        {
            cardPack = new CardPack();
            cardPack.identificationName = "achievement";
            cardPack.AddCard(card, 1);

            // Refresh Statue because this card is unlocked
            AchievementManager.Instance.RefreshStatue(card);
        }
        else
        {
            cardPack = CardPack.GetCardPackOfPackId(data.packID);

            realPack = new CardPack();
            realPack.Generate(cardPack, false);
        }

        if (realPack != null)
        {
            EventSystem.Dispatch(UIEvent.OpenPackPressed, realPack, false, true, false);
        }
        else
        {
            if (cardPack != null)
            {
                if (tierNumber > 1)
                {
                    cardPack.OpenPack(openPackMission: true);

                    // obtain card and bring it to maxlevel. Run upgrade card ceremony
                    if (card != null)
                    {
                        // silently obtain card
                        RunUpgradeCardCeremony(card.EnsureCardOwnership());
                    }
                }
                else
                {
                    EventSystem.Dispatch(UIEvent.OpenPackPressed, cardPack, false, true, false);
                }
            }
        }
    }

    /// <summary>
    /// UpgradeCardCeremonyFinish is passed as the finish callback; on this path it is what clears
    /// triggerOpenPackCeremonyLock.
    /// </summary>
    void RunUpgradeCardCeremony(OwnedCard card)
    {
        if (card != null)
        {
            CardInventory.Instance.StartUpgradeCardCeremony(card, UpgradeCardCeremonyFinish);
            EventSystem.Dispatch(UIEvent.CardUpgradePressed, null);
        }
    }

    void UpgradeCardCeremonyFinish(OwnedCard card)
    {
        PlayerLevel pl = PlayerLevel.playerLevel;
        // refresh player level silently
        if (pl != null)
        {
            pl.Refresh(shouldLerp: false);
        }

        // Track Trophy Claim Tutorial
        EventSystem.Dispatch(TutorialEvent.Tutorial, "ClaimTrophy");

        // Releasing this lock lets DelayedStartTicketCeremony move on to the ticket ceremony.
        MainHUDView.triggerOpenPackCeremonyLock = false;
        TutorialView.CheckOnEnoughTicket();
    }

    /// <summary>
    /// Polls once per frame until the pack or upgrade ceremony clears triggerOpenPackCeremonyLock.
    /// With a null VFX object StartTicketCeremony is not called.
    /// </summary>
    public IEnumerator DelayedStartTicketCeremony(GameObject additionalCanvasVFX, ulong lastHardCurrency, int ticketReward)
    {
        while (MainHUDView.triggerOpenPackCeremonyLock)
        {
            yield return null;
        }

        if (additionalCanvasVFX != null)
        {
            StartTicketCeremony(additionalCanvasVFX, lastHardCurrency, ticketReward);
        }
    }

    public void StartTicketCeremony(GameObject additionalCanvasVFX, ulong lastHardCurrency, int ticketReward)
    {
        // The effect and the currency lerp play only when the HUD view is found; the locks and the
        // experiment are released either way.
        MainHUDView mv = ViewManager.Instance.GetStayAliveView<MainHUDView>(1092875299);
        if (mv)
        {
            Transform transform = this.transform;
            // Falls back to this row's own transform when no achievements view was given.
            Transform helperTransform = achievementsView != null ? achievementsView.transform : transform;
            CelebrationManager.celebrationFXManager.PlayAchievementVFX(additionalCanvasVFX, transform.position, mv.GetHardCurrencyHUDPos(), helperTransform, mv);

            // Animates hard currency from the pre-claim balance to that balance plus ticketReward;
            // for example, 100 with a reward of 5 goes to 105.
            mv.StartRefreshLerpHardCurrency(lastHardCurrency, lastHardCurrency + (ulong)ticketReward, true, false, false);
        }

        MainHUDView.triggerOpenPackCeremonyLock = false;
        MainHUDView.ceremonyLock = false;
        QualitySettings.Instance.EndExperiment();
    }
}
