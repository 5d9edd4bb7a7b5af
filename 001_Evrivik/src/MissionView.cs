/*
 * Drives a three-tab popup for missions, the challenge and seasonal rewards, each tab a panel
 * paired with a CategoryButton. Opening switches the main HUD to its info-only mode, drops the
 * current park selection, removes the info UI view, enters the clean UI game state, maps
 * spriteIcons by name, selects the first tab and schedules a refresh. Closing clears the three
 * missions' new badges, saves, re-adds the info UI view and restores the normal state. Refresh
 * only sets a flag that LateUpdate consumes to rebuild the three mission rows once; on other
 * frames only the countdown labels are updated. Button handlers and commands sent through
 * UpdateView claim missions, skip them or start reward ceremonies at a row's reward position.
 */
using System;
using System.Collections.Generic;

using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.IAP;

public class MissionView : BaseView
{
    /// <summary>
    /// One row per mission slot, indexed by the slot numbers 0 to 2 that MissionManager.GetMission
    /// takes and by a command's position.
    /// </summary>
    [SerializeField]
    private MissionUIObject[] missionObjects;

    [Space]
    [SerializeField]
    private Sprite[] spriteIcons;

    /// <summary>
    /// RefreshDirectly picks an entry by index, and index 0 is read even when the reward is not a
    /// pack, so the array needs every index it can pick.
    /// </summary>
    [SerializeField]
    private Sprite[] spritePackIcon;

    [Space]
    [SerializeField]
    private CategoryButton[] categoryButton;

    [SerializeField]
    private GameObject[] panel;

    /// <summary>
    /// Starts at -1 so the first SelectTab(0) differs from it and applies the tab state; tab 0
    /// gates RefreshView commands and is passed to the reward position lookup.
    /// </summary>
    private int selectedTab = -1;

    /// <summary>
    /// Filled from spriteIcons by sprite name on every open, where a later sprite with the same
    /// name overwrites an earlier one; RefreshDirectly looks up a mission's icon name here.
    /// </summary>
    private Dictionary<string, Sprite> icons = new Dictionary<string, Sprite>();

    /// <summary>
    /// Set by Refresh and cleared in LateUpdate, so several Refresh calls within one frame lead to
    /// a single rebuild.
    /// </summary>
    private bool needRefresh;

    /// <summary>
    /// View identifiers passed to the ViewManager for the main HUD, the info UI and this view.
    /// </summary>
    private const int MainHUDViewName = 1092875299;

    private const int InfoUIViewName = -113180429;

    private const int MissionViewName = -1243794895;

    private static readonly string view__mission_hud__mission_time_label_left = "view__mission_hud__mission_time_label_left";

    private static readonly string mission__complete_mission_cost_button = "mission__complete_mission_cost_button";

    public override void TransitionIn(ViewTransitionComplete onInComplete)
    {
        // The info UI removal here is undone by AddView in TransitionOut, and the clean UI state
        // is paired with the normal state dispatched there.
        ViewManager.Instance.UpdateView(MainHUDViewName, MainHUDView.UpdateViewCommand.ChangeToOnlyInfoUIView);

        ParkManager.currentParkManager.UnselectCurrentParkEntity();

        PeepsThoughtsDisplayManager.Instance.OnThoughtBubblesViewTapped();

        ViewManager.Instance.RemoveView(InfoUIViewName);
        EventSystem.Dispatch<GameStateEvent>(GameStateEvent.CleanUIGameState, null);

        MissionManager.Instance.SaveMission();

        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);
        // Every spriteIcons entry must be non-null, since its name is read to build the map.
        for (int i = 0; i < spriteIcons.Length; i++)
        {
            Sprite img = spriteIcons[i];

            icons[img.name] = img;
        }
        // The seasonal tab button is flagged empty when no season is set.
        categoryButton[2].isEmpty = SeasonalManager.Instance.SeasonEnum == FilterEnum.None;

        // When tab 0 is already selected this leaves the panels alone but still redraws the
        // badges; the row data waits for LateUpdate through Refresh.
        SelectTab(0);

        Refresh();

        base.TransitionIn(onInComplete);
    }

    public override void TransitionOut(ViewTransitionComplete onOutComplete)
    {
        // Clears the new badge of all three slots so they stop counting toward the missions tab
        // badge, then saves the missions and flags MissionButton to redraw.
        for (int i = 0; i < 3; i++)
        {
            Mission mission = MissionManager.Instance.GetMission(i);

            if (mission != null)
                mission.hasNewBadge = false;
        }

        MissionManager.Instance.SaveMission();

        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose);
        MissionButton.NeedRefresh = true;
        ViewManager.Instance.AddView(InfoUIViewName, null);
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
        if (data is MissionViewCommandObject)
        {
            MissionViewCommandObject missionViewCommandObject = (MissionViewCommandObject)data;

            switch (missionViewCommandObject.type)
            {
                // Initialize switches to the tab the command names.
                case MissionViewCommand.Initialize:
                    {
                        SelectTab(missionViewCommandObject.selectedTab);
                    }
                    break;
                case MissionViewCommand.ClaimMission:
                    {
                        switch (missionViewCommandObject.currency)
                        {
                            // The command's currency picks the ceremony: None starts the XP one,
                            // while Coin and Ticket also pass the balance before and after the
                            // claim.
                            case CurrencyTypeEnum.None:
                                {
                                    StartXpCeremony(missionViewCommandObject.position, missionViewCommandObject.isMainHudFXParent);
                                }
                                break;
                            case CurrencyTypeEnum.Coin:
                                {
                                    StartCoinCeremony(missionViewCommandObject.position, missionViewCommandObject.previousCurrency, missionViewCommandObject.currentCurrency, missionViewCommandObject.isMainHudFXParent);
                                }
                                break;
                            case CurrencyTypeEnum.Ticket:
                                {
                                    StartTicketCeremony(missionViewCommandObject.position, missionViewCommandObject.previousCurrency, missionViewCommandObject.currentCurrency, missionViewCommandObject.isMainHudFXParent);
                                }
                                break;
                        }
                    }
                    break;
                case MissionViewCommand.SkipMission:
                    {
                        // SkipMission goes through MissionPressed, the claim path, not
                        // RecyclePressed.
                        MissionPressed(missionViewCommandObject.position);
                    }
                    break;
                case MissionViewCommand.RefreshView:
                    {
                        // Only the missions tab is redrawn; on other tabs the request is dropped.
                        if (selectedTab == 0)
                            Refresh();
                    }
                    break;
            }
        }
    }

    private void LateUpdate()
    {
        // Runs after each frame's Update; a pending rebuild also refreshes the timers, so the
        // timer-only update is skipped that frame.
        if (needRefresh)
        {
            needRefresh = false;
            RefreshDirectly();
        }
        else
            RefreshTimerLabel();
    }

    public void UI_CloseView()
    {
        ViewManager.Instance.RemoveView(MissionViewName);
    }

    private void SelectTab(int tabIndex)
    {
        if (panel != null && categoryButton != null)
        {
            // The tab panels and the challenge button's visibility change only when the tab
            // changes, while the badges are redrawn on every call. The challenge button is shown
            // only while challengeParameters.isActive.
            if (tabIndex != selectedTab)
            {
                selectedTab = tabIndex;

                for (int i = 0, imax = panel.Length; i < imax; ++i)
                {
                    categoryButton[i].Refresh(i == tabIndex, false);
                    panel[i].SetActive(i == tabIndex);
                }
                categoryButton[1].gameObject.SetActive(ChallengeManager.challengeParameters.isActive);
            }
            RefreshRedBadge();
        }
    }

    private void RefreshRedBadge()
    {
        if (panel != null && categoryButton != null)
        {
            //Missions
            int redBadgeCountMissions = 0;
            int completedMissions = 0;
            // A slot counts once toward the missions badge if it is resolved or carries a new
            // badge: two resolved slots plus one in-progress slot with a new badge show 3.
            for (int i = 0; i < 3; i++)
            {
                Mission mission = MissionManager.Instance.GetMission(i);

                if (mission != null)
                {
                    if (mission.state == MissionState.Resolved || mission.hasNewBadge)
                    {
                        ++redBadgeCountMissions;
                    }
                    if (mission.state == MissionState.Resolved)
                    {
                        ++completedMissions;
                    }
                }
            }

            if (redBadgeCountMissions > 0)
            {
                categoryButton[0].redBadgeText.text = redBadgeCountMissions.ToString();
                categoryButton[0].redBadge.SetActive(true);
            }
            else
            {
                categoryButton[0].redBadgeText.text = string.Empty;
                categoryButton[0].redBadge.SetActive(false);
            }

            //Challenges
            if (ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.Resolved || ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.New)
            {
                // The challenge badge shows a fixed 1 while the current challenge is resolved or
                // new.
                categoryButton[1].redBadgeText.text = "1";
                categoryButton[1].redBadge.SetActive(true);
            }
            else
            {
                categoryButton[1].redBadgeText.text = string.Empty;
                categoryButton[1].redBadge.SetActive(false);
            }

            //Seasonal
            SeasonalManager sManager = SeasonalManager.Instance;

            // Shows 1 when the claimed bracket is below CurrentBoostBracket, such as claimed 2
            // with current 4, or when the seasonal manager asks for the badge.
            if(sManager.GetSeasonalClaimedBracket() < sManager.CurrentBoostBracket || sManager.ShouldShowSeasonalRedBadge)
            {
                categoryButton[2].redBadgeText.text = "1";
                categoryButton[2].redBadge.SetActive(true);
            }
            else
            {
                categoryButton[2].redBadgeText.text = string.Empty;
                categoryButton[2].redBadge.SetActive(false);
            }
        }
    }

    private void StartCoinCeremony(int pos, ulong lastSoftCurrency, ulong newSoftCurrency, bool isMainHudFXParent)
    {
        // Ceremonies
        Vector3 rewardPosition = missionObjects[pos].GetRewardPosition(false, selectedTab == 0);
        // With isMainHudFXParent set, the ceremony gets a null parent instead of this view's
        // transform.
        Transform parent = isMainHudFXParent ? null : transform;

        MissionManager.Instance.StartCoinCeremony(rewardPosition, parent, lastSoftCurrency, newSoftCurrency);
    }

    private void StartTicketCeremony(int pos, ulong lastHardCurrency, ulong newHardCurrency, bool isMainHudFXParent)
    {
        // Ceremonies
        Vector3 rewardPosition = missionObjects[pos].GetRewardPosition(false, selectedTab == 0);
        Transform parent = isMainHudFXParent ? null : transform;

        MissionManager.Instance.StartTicketCeremony(rewardPosition, parent, lastHardCurrency, newHardCurrency);
    }

    private void StartXpCeremony(int pos, bool isMainHudFXParent)
    {
        // Ceremonies
        Vector3 rewardPosition = missionObjects[pos].GetRewardPosition(true, selectedTab == 0);
        Transform parent = isMainHudFXParent ? null : transform;

        MissionManager.Instance.StartXpCeremony(rewardPosition, parent);
    }

    private void Refresh()
    {
        // Defers the rebuild to the next LateUpdate.
        needRefresh = true;
    }

    /// <summary>
    /// For each non-null slot, sets the row's text, state, skip cost, badge, image, progress bar
    /// and pack, coin, ticket and XP rewards, each reward read both plainly and with true. Tab
    /// badges and timers are redrawn afterwards.
    /// </summary>
    private void RefreshDirectly()
    {
        // Mission
        int redBadgeCount = 0;
        for (int idx = 0; idx < 3; idx++)
        {
            Mission mission = MissionManager.Instance.GetMission(idx);

            if (mission != null)
            {
                MissionUIObject missionObj = missionObjects[idx];

                missionObj.MissionText.text = mission.objective.GetDisplayName();

                missionObj.SetMissionState(mission.state, DoubleReward.IsDoubleRewardWeekend(), InAppPurchaseManager.Instance.isVIP, mission.missionTable.tuto);

                missionObj.SetRecyleText(string.Format(Localization.Instance.GetLocalizedString(mission__complete_mission_cost_button), Localization.Instance.StringFormatGameCurrency(mission.missionTable.GetCompleteCost())));

                missionObj.EnableBadge((mission.state == MissionState.Closed || mission.state == MissionState.InProgress) && mission.hasNewBadge);

                // A closed mission with no start time gets the current time from TimeManager and
                // is saved; if TimeManager returns null, the check below hides the timer.
                if (mission.state == MissionState.Closed && (mission.startDateTime == null))
                {
                    DateTime? deLoreanDateTime = TimeManager.Instance.GetDateTime();

                    if (deLoreanDateTime != null)
                    {
                        mission.startDateTime = deLoreanDateTime;
                        MissionManager.Instance.SaveMission();
                    }
                }

                if (mission.state == MissionState.Closed && (mission.startDateTime == null))
                    missionObj.MissionTimer.enabled = false;

                if ((mission != null) && mission.hasNewBadge)
                    ++redBadgeCount;

                // The image shows in every state but Closed. A set-specific card image wins over
                // the icon lookup, and the previous sprite stays when neither resolves.
                missionObj.MissionImage.enabled = (mission.state != MissionState.Closed);

                if (mission.state != MissionState.Closed)
                {
                    if (!string.IsNullOrEmpty(mission.missionTable.setSpecific))
                    {
                        BaseCardData baseCardData = CardDatabase.GetCardByIdentificationName(mission.missionTable.setSpecific);
                        if (baseCardData != null)
                        {
                            Sprite image = baseCardData.GetImage();
                            if (image != null)
                                missionObj.MissionImage.sprite = image;
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(mission.missionTable.icon))
                        {
                            Sprite res = null;
                            icons.TryGetValue(mission.missionTable.icon, out res);
                            if (res != null)
                                missionObj.MissionImage.sprite = res;
                        }
                    }
                }

                // Progress for the bar, for example counter1 = 3 of objective1 = 4 gives 0.75.
                float ratio = (float)mission.objective.counter1 / (float)mission.objective.objective1;

                missionObj.SetBarValue((mission.state != MissionState.Closed), ratio, mission.objective.GetProgressText());

                // The pack size name picks 0, 1 or 2, then any spritePackIcon entry named like the
                // pack's packIcon overrides it, the last match winning. For example a medium pack
                // whose icon matches entry 4 uses index 4.
                int rewardIndex = 0;
                bool isPack = !string.IsNullOrEmpty(mission.cardPackId);
                if (isPack)
                {
                    switch (mission.cardPackId)
                    {
                        case "Pack_Reward_Small":
                            rewardIndex = 0;
                            break;
                        case "Pack_Reward_Medium":
                            rewardIndex = 1;
                            break;
                        case "Pack_Reward_Large":
                            rewardIndex = 2;
                            break;
                    }

                    CardPack cPack = CardPack.GetCardPackOfPackId(mission.cardPackId);

                    if (cPack != null)
                    {
                        string packIcon = cPack.packIcon;
                        if ((packIcon != null) && (packIcon != string.Empty))
                        {
                            for (int i = 0, t = spritePackIcon.Length; i < t; ++i)
                            {
                                Sprite sprite = spritePackIcon[i];

                                if (sprite.name == packIcon)
                                {
                                    rewardIndex = i;
                                }
                            }
                        }
                    }
                }

                missionObj.SetRewardPack(isPack, spritePackIcon[rewardIndex], mission.GetCardPackNumber(), mission.GetCardPackNumber(true));

                missionObj.SetRewardCoins(mission.GetCoin(), mission.GetCoin(true));
                missionObj.SetRewardTickets(mission.GetTicket(), mission.GetTicket(true));

                missionObj.SetRewardXP(mission.GetXp(), mission.GetXp(true));
            }
        }

        if (ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.New)
        {
            ++redBadgeCount;
        }

        RefreshRedBadge();
        RefreshTimerLabel();
    }

    private void RefreshTimerLabel()
    {
        // Mission
        for (int idx = 0; idx < 3; idx++)
        {
            Mission mission = MissionManager.Instance.GetMission(idx);

            if ((mission != null) && (mission.state != MissionState.Closed) && (mission.state != MissionState.Resolved) && (!mission.missionTable.tuto))
            {
                TimeSpan? deLoreanDeltaTime = mission.GetDelta();

                if (deLoreanDeltaTime != null)
                {
                    // A positive delta such as 90 seconds shows the formatted seconds followed by
                    // the localized time-left label; at zero or below the missions are regenerated
                    // instead.
                    if (deLoreanDeltaTime.Value.TotalSeconds > 0.0)
                    {
                        missionObjects[idx].MissionTimer.enabled = true;
                        Localization l = Localization.Instance;
                        missionObjects[idx].MissionTimer.text = (l.StringFormatSeconds(deLoreanDeltaTime.Value.TotalSeconds) + "" + l.GetLocalizedString(view__mission_hud__mission_time_label_left));
                    }
                    else
                    {
                        MissionManager.Instance.RegenerateMissions();
                    }
                }
            }
            else
            {
                missionObjects[idx].MissionTimer.enabled = false;
            }
        }
    }

    public void MissionPressed(int pos)
    {
        // A claim with a card pack reward runs only if no pack-opening ceremony is locked: the
        // first press sets triggerOpenPackCeremonyLock and ceremonyLock, and a press while the
        // lock is set does nothing. Rewards without a pack skip the lock.
        bool doAction = true;

        Mission mission = MissionManager.Instance.GetMission(pos);
        if (mission != null)
        {
            if (!string.IsNullOrEmpty(mission.cardPackId))
            {
                if (MainHUDView.triggerOpenPackCeremonyLock)
                {
                    doAction = false;
                }
                else
                {
                    MainHUDView.triggerOpenPackCeremonyLock = true;
                    MainHUDView.ceremonyLock = true;
                }
            }

            if (doAction)
            {
                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.ClaimReward);

                // The reward is given first, so the deferred rebuild draws the row's new state.
                mission.GiveReward();
                Refresh();
            }
        }
    }

    public void RecyclePressed(int pos)
    {
        // Skips the mission in the slot and schedules a rebuild; an empty slot is ignored.
        Mission mission = MissionManager.Instance.GetMission(pos);
        if (mission != null)
        {
            mission.SkipMission();
            Refresh();
        }
    }

    #region helper classes
    /// <summary>
    /// UpdateView payload whose fields depend on type: selectedTab for Initialize, position for
    /// ClaimMission and SkipMission, and for ClaimMission also currency, the two balances and
    /// isMainHudFXParent.
    /// </summary>
    public class MissionViewCommandObject
    {
        public MissionViewCommand type;
        public int selectedTab;
        public int position;
        public CurrencyTypeEnum currency;
        public ulong previousCurrency;
        public ulong currentCurrency;
        public bool isMainHudFXParent;
    }
    #endregion

    public enum MissionViewCommand
    {
        Initialize,
        ClaimMission,
        SkipMission,
        RefreshView
    }
}
