/*
 * Holds one mission slot: reward amounts copied from a MissionTable, a state, a timer start, an
 * objective object and the slot's position in the console. MissionManager polls UpdateMission,
 * which stamps the start time or asks for a replacement mission when the slot is closed or its
 * timer has run out. CheckObjective resolves the mission once the objective's counter reaches its
 * target. GiveReward then pays card packs, tickets, coins and XP (doubled during the double-reward
 * window, with a VIP XP bonus, neither on tutorial missions), sends analytics and closes the slot,
 * which makes MissionManager generate a new mission at the same position and save. SkipMission
 * opens a dialog whose accept spends hard currency to resolve the mission at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.IAP;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Views;

using Copper.Utils;
using Copper.Module.ViewManagerSystem;

public class Mission
{
    /// <summary>
    /// Prefix joined to the objective's enum name to form the objective type name, so an objective
    /// X becomes the type MissionX.
    /// </summary>
    private static readonly string MissionString = "Mission";
    private static readonly string mission_manager__complete_mission_cost_message = "mission_manager__complete_mission_cost_message";
    private static readonly string mission_manager__complete_mission__title = "mission_manager__complete_mission__title";
    private static readonly string mission_manager__complete_mission__button = "mission_manager__complete_mission__button";
    private static readonly string Missing_Pack = "Missing Pack! ";

    private static readonly string CardsString = "Cards ";
    private static readonly string HardCurrency = "HardCurrency ";
    private static readonly string SoftCurrency = "SoftCurrency ";
    private static readonly string XPString = "XP ";

    /// <summary>
    /// Keys of the analytics event sent by GiveReward.
    /// </summary>
    private static readonly string missionID = "missionID";
    private static readonly string missionPlayerLevel = "missionPlayerLevel";
    private static readonly string missionObjective = "missionObjective";
    private static readonly string missionIsTuto = "missionIsTuto";
    private static readonly string missionFilter = "missionFilter";
    private static readonly string missionFirstValue = "missionFirstValue";
    private static readonly string missionSecondValue = "missionSecondValue";
    private static readonly string missionIsCreation = "missionIsCreation";
    private static readonly string missionSkipped = "missionSkipped";

    /// <summary>
    /// Fallback pack id used when the table's pack id matches no card pack.
    /// </summary>
    private static readonly string Pack_Reward_Large = "Pack_Reward_Large";

    public string missionId;
    public int xp;
    public int coin;
    public int ticket;
    public string cardPackId;
    /// <summary>
    /// Set when the mission is completed by paying hard currency; reported in analytics.
    /// </summary>
    public bool wasSkipped;

    public MissionState state = MissionState.Closed;
    /// <summary>
    /// Start of the mission timer; null until UpdateMission stamps it with the TimeManager time.
    /// </summary>
    public DateTime? startDateTime;
    public MissionObjective objective;
    public bool hasNewBadge = true;

    // position in mission console (left to right or top to bottom)
    public int position = -1;

    /// <summary>
    /// May be null before Initialize, which looks it up by missionId.
    /// </summary>
    public MissionTable missionTable;

    /// <summary>
    /// Leaves missionTable and objective unset; Initialize has to run before the timer or objective
    /// are used.
    /// </summary>
    public Mission()
    {
    }

    /// <summary>
    /// Copies the reward amounts into this mission's own fields, which the reward getters read
    /// instead of the table.
    /// </summary>
    public Mission(MissionTable missionTable, int position)
    {
        this.missionId = missionTable.missionId;
        this.state = MissionState.Created;
        this.xp = missionTable.xp;
        this.coin = missionTable.coin;
        this.ticket = missionTable.ticket;
        this.cardPackId = missionTable.cardPackId;

        this.missionTable = missionTable;

        this.Initialize(position);
    }

    public void Initialize(int position)
    {
        // If no table matches missionId, the mission is closed and the next UpdateMission asks
        // MissionManager for a replacement. Position is left unchanged in that case.
        if ( missionTable == null )
        {
            missionTable = MissionManager.GetMissionByMissionId(missionId);
            if ( missionTable == null )
            {
                state = MissionState.Closed;
                return;
            }
        }

        this.position = position;

        if ( objective == null )
        {
            // Builds the objective by reflection from the type name. If no type has that name,
            // Type.GetType returns null and CreateInstance throws.
            objective = (MissionObjective)Activator.CreateInstance(Type.GetType(MissionString + missionTable.objective.ToString()));
            objective.mission = this;

            // require mission step to be valid by default
            if (!string.IsNullOrEmpty(missionTable.setSpecific))
            {
                // Missions with setSpecific need a count of 1, and tutorial or start missions take
                // the objective's maximum first target. Generate runs after these presets.
                objective.objective1 = 1;
            }
            else if ( missionTable.tutoOrStart )
            {
                objective.objective1 = (ulong)objective.GetMaxObjective1();
            }

            objective.Generate();
        }
        else
        {
            // An existing objective is restarted instead of regenerated.
            objective.Start();
        }
    }

    /// <summary>
    /// Releases the objective and drops the reference; a later Initialize builds a new one.
    /// </summary>
    public void Dispose()
    {
        if (objective != null)
        {
            objective.Dispose();
            objective = null;
        }
    }

    /// <summary>
    /// The VIP bonus is applied and truncated first, then the result is doubled: 100 XP with a 1.25
    /// bonus gives 125, and 250 during double reward. forceDefault skips only the doubling, not the
    /// VIP bonus, and tutorial missions get neither.
    /// </summary>
    public int GetXp(bool forceDefault = false)
    {
        int xp = this.xp;

        if (InAppPurchaseManager.Instance.isVIP && missionTable != null && !missionTable.tuto)
        {
            xp = (int)(xp * SimulationParameters.GetVIPMissionXPBonus());
        }

        if (!forceDefault && DoubleReward.IsDoubleRewardWeekend() && missionTable != null && !missionTable.tuto)
        {
            xp *= 2;
        }

        return xp;
    }

    /// <summary>
    /// Coins are doubled during double reward unless forceDefault is set or the mission is a
    /// tutorial.
    /// </summary>
    public int GetCoin(bool forceDefault = false)
    {
        if (!forceDefault && DoubleReward.IsDoubleRewardWeekend() && missionTable != null && !missionTable.tuto)
        {
            return 2*coin;
        }

        return coin;
    }

    /// <summary>
    /// Tickets follow the same doubling rule as coins.
    /// </summary>
    public int GetTicket(bool forceDefault = false)
    {
        if (!forceDefault && DoubleReward.IsDoubleRewardWeekend() && missionTable != null && !missionTable.tuto)
        {
            return 2*ticket;
        }

        return ticket;
    }

    /// <summary>
    /// One pack normally, two during double reward for non-tutorial missions.
    /// </summary>
    public int GetCardPackNumber(bool forceDefault = false)
    {
        int number = 1;

        if (!forceDefault && DoubleReward.IsDoubleRewardWeekend() && missionTable != null && !missionTable.tuto)
        {
            number *= 2;
        }

        return number;
    }

    /// <summary>
    /// Returns true when it changed the slot or its start time. A closed slot is replaced, a
    /// missing start time is stamped once TimeManager has a time, and an expired unresolved mission
    /// is replaced.
    /// </summary>
    public bool UpdateMission()
    {
        bool didUpdate = false;
        
        if (state == MissionState.Closed)
        {
            MissionManager.Instance.GenerateMission(position);
            didUpdate = true;
        }
        else if (startDateTime == null)
        {
            var dateTime = TimeManager.Instance.GetDateTime();
            if ( dateTime != null )
            {
                startDateTime = dateTime;
                didUpdate = true;
            }
        }
        else
        {
            var delta = GetDelta();
            
            // A null delta, when the time or table is unavailable, counts as expired. Resolved
            // missions are never replaced here.
            if ( ( delta == null || delta.Value.TotalSeconds <= 0) && state != MissionState.Resolved )
            {
                // State cannot be Closed in this branch, so an expired tutorial mission keeps its
                // slot.
                if ( !missionTable.tuto || state == MissionState.Closed )
                {
                    MissionManager.Instance.GenerateMission(position);
                    didUpdate = true;
                }
            }
        }

        return didUpdate;
    }

    public void CheckObjective()
    {
        // Resolves once the first counter reaches the first target.
        if (objective != null && objective.counter1 >= objective.objective1)
        {
            Resolve();
        }
    }

    public bool IsValid()
    {
        if (objective != null)
        {
            return objective.IsValid();
        }

        return false;
    }

    /// <summary>
    /// Remaining time is start plus timer minutes minus now, so timer 60, start 10:00 and now 10:20
    /// give 40 minutes. If the remaining time exceeds the full timer, as with now 09:30, the start
    /// is reset to now and the delta becomes exactly 60 minutes.
    /// </summary>
    public TimeSpan? GetDelta()
    {
        TimeSpan? delta = null;

        var dateTime = TimeManager.Instance.GetDateTime();
        
        if ( dateTime != null && startDateTime != null && missionTable != null )
        {
            delta = (startDateTime.Value.AddMinutes(missionTable.timer).Subtract(dateTime.Value));
            if( delta.Value.TotalMinutes > missionTable.timer )
            {
                startDateTime = dateTime;
                delta = (startDateTime.Value.AddMinutes(missionTable.timer).Subtract(dateTime.Value));
            }
        }

        return delta;
    }

    /// <summary>
    /// Nothing is spent here; only accepting the dialog runs CompleteMissionWithHardCurrency, with
    /// the cost taken from the table.
    /// </summary>
    public void SkipMission()
    {
        var localization = Localization.Instance;
        var dialogMsg = string.Format( localization.GetLocalizedString(mission_manager__complete_mission_cost_message),
           localization.StringFormatGameCurrency(missionTable.GetCompleteCost(), false));

		var dialog = new GameDialog(dialogMsg);
		dialog.title = localization.GetLocalizedString(mission_manager__complete_mission__title);
		dialog.acceptButtonString = localization.GetLocalizedString(mission_manager__complete_mission__button);
		dialog.acceptButtonCallback = CompleteMissionWithHardCurrency;
        dialog.ticketIconEnabled = true;
        dialog.cost = localization.StringFormatGameCurrency(missionTable.GetCompleteCost(), false);

		ViewManager.Instance.AddView(ViewEnum.GameDialog, dialog);
    }

    public void CompleteMissionWithHardCurrency(object data)
    {
		// If the wallet refuses the cost, nothing changes.
		if (Wallet.Instance.ConsumeHardCurrency(missionTable.GetCompleteCost()))
        {   
            Resolve();
            wasSkipped = true;

            // Save state change before updating UI since update may call forward
            // to Claim which also does a save but with the old data
            MissionManager.Instance.Refresh();
            MissionManager.Instance.SaveMission();
            
            var viewCommandObject = new MissionView.MissionViewCommandObject();

            viewCommandObject.type = MissionView.MissionViewCommand.SkipMission;
            viewCommandObject.position = position;

			ViewManager.Instance.UpdateView(ViewEnum.MissionView, viewCommandObject);
        }
    }

    /// <summary>
    /// Requires missionTable and objective to be set. The getters are read at claim time, so the
    /// doubling depends on the double-reward state when the reward is claimed.
    /// </summary>
    public void GiveReward()
    {
        string analyticsAdditionalParam = string.Empty;

        // We first give the card pack, then the hard currency, then the soft currency, then the xp

        // Card pack

        if (!string.IsNullOrEmpty(missionTable.cardPackId))
        {
            var cardPack = CardPack.GetCardPackOfPackId(missionTable.cardPackId);
            
            if ( cardPack == null )
            {
                cardPack = CardPack.GetCardPackOfPackId(Pack_Reward_Large);
            }

            if ( cardPack != null )
            {
                analyticsAdditionalParam += CardsString;

                // At least one pack is given, two during double reward. The first opens at once,
                // the rest are marked for delayed opening, and all are queued for the ceremony
                // that DelayedGiveReward starts.
                var cardPackNumber = Math.Max(1, GetCardPackNumber());

                for ( int i = 0; i < cardPackNumber; i++ )
                {
                    var aCardPack = new CardPack();
                    aCardPack.Generate(cardPack);
                    // not queuing if its the first pack to open
                    if ( i == 0 )
                    {
                        aCardPack.OpenPack(true);
                    }
                    else
                    {
                        aCardPack.delayedOpen = true;
                    }

                    MainHUDView.triggerOpenPackCeremony.Enqueue(aCardPack);
                }

                CoroutineRunner.RunCoroutine(DelayedGiveReward());
            }
            else
            {
                // With no pack to open, the ceremony lock is released here rather than by
                // DelayedGiveReward.
                MainHUDView.ceremonyLock = false;
            }
        }

        // level up effect
        bool levelUp = Account.Instance.WillPlayerLevelUp(GetXp());

        // Hard Currency
        var hardCurrencyReward = GetTicket();
        if (hardCurrencyReward > 0)
        {
            // The balance before the payment goes to the view along with the new balance. levelUp,
            // computed from GetXp before any XP is added, sets the FX parent.
            var pastHardCurry = Wallet.Instance.HardCurrency;
            
            Wallet.Instance.AddHardCurrency(hardCurrencyReward, true, true);

            analyticsAdditionalParam += HardCurrency;

            var viewCommandObject = new MissionView.MissionViewCommandObject();
            viewCommandObject.type = MissionView.MissionViewCommand.ClaimMission;
            viewCommandObject.position = position;
            viewCommandObject.currency = CurrencyTypeEnum.Ticket;
            viewCommandObject.previousCurrency = pastHardCurry;
            viewCommandObject.currentCurrency = Wallet.Instance.HardCurrency;
            viewCommandObject.isMainHudFXParent = levelUp;

			ViewManager.Instance.UpdateView(ViewEnum.MissionView, viewCommandObject);
        }
        
        // Soft Currency
        var softCurrencyReward = GetCoin();
        if (softCurrencyReward > 0)
        {
            var pastSoftCurry = Wallet.Instance.SoftCurrency;

            Wallet.Instance.AddSoftCurrency((ulong)softCurrencyReward, true);

            analyticsAdditionalParam += SoftCurrency;

            var viewCommandObject = new MissionView.MissionViewCommandObject();
            viewCommandObject.type = MissionView.MissionViewCommand.ClaimMission;
            viewCommandObject.position = position;
            viewCommandObject.currency = CurrencyTypeEnum.Coin;
            viewCommandObject.previousCurrency = pastSoftCurry;
            viewCommandObject.currentCurrency = Wallet.Instance.SoftCurrency;
            viewCommandObject.isMainHudFXParent = levelUp;
            
			ViewManager.Instance.UpdateView(ViewEnum.MissionView, viewCommandObject);
        }

        // XP
        var xpReward = GetXp();
        if (xpReward > 0)
        {
            Account.Instance.AddXP(xpReward);
            analyticsAdditionalParam += XPString;

            var viewCommandObject = new MissionView.MissionViewCommandObject();
            viewCommandObject.type = MissionView.MissionViewCommand.ClaimMission;
            viewCommandObject.position = position;
            viewCommandObject.currency = CurrencyTypeEnum.None;
            // The effect also goes to the main HUD while card packs are still queued.
            viewCommandObject.isMainHudFXParent = levelUp || MainHUDView.triggerOpenPackCeremony.Count > 0;

            ViewManager.Instance.UpdateView(ViewEnum.MissionView, viewCommandObject);
        }

        // Analytics
        AnalyticsWrapper.SendEvent(AnalyticsConstants.MissionStatusUpdatedEventName,
                                   new Dictionary<string, object>() {
                                       { missionPlayerLevel, Account.Instance.PlayerLevel },
                                       { missionObjective, missionTable.objective.ToString() },
                                       { missionIsTuto, missionTable.tutoOrStart },
                                       { missionFilter, objective.param },
                                       { missionFirstValue, objective.objective1 },
                                       { missionSecondValue, objective.objective2 },
                                       { missionIsCreation, false },
                                       { missionSkipped, wasSkipped }
                                   });
        
        AnalyticsWrapper.SendAppsFlyerEvent(AnalyticsConstants.MissionCompletedEventName,
                                            new Dictionary<string, string>() {
                                               { missionID, missionId }
                                            });

        // The frame unlock event fires only if the window is open at claim time.
        if (DoubleReward.IsDoubleRewardWeekend())
        {
            EventSystem.Dispatch(PictureFrameUnlockEvents.DoubleXP);
        }

        // Close generates the replacement mission and saves before the refresh.
        Close();

        MissionManager.Instance.Refresh();
    }

    /// <summary>
    /// Wait until any level up and card cerremony has finished before running everything in sync
    /// </summary>
    IEnumerator DelayedGiveReward()
    {
        // Waits at least one frame, then keeps waiting until the level-up and card ceremonies are
        // over.
        yield return null;

        while (CelebrationManager.levelUpCeremonyOngoing || CardInventory.ceremonyLock)
        {
            yield return null;
        }

        if (MainHUDView.triggerOpenPackCeremony.Count > 0)
        {
            // Peek leaves the pack in the queue; the ceremony is started in chain mode.
            CardInventory.Instance.StartOpenPackCeremony(MainHUDView.triggerOpenPackCeremony.Peek(), chain: true);
        }

        // Sets the lock and waits until code elsewhere clears it; only then are both locks
        // released.
        MainHUDView.triggerOpenPackCeremonyLock = true;
        while (MainHUDView.triggerOpenPackCeremonyLock) {
            yield return null;
        }

        MainHUDView.triggerOpenPackCeremonyLock = false;
        MainHUDView.ceremonyLock = false;
    }

    public void Progress()
    {
        // Marks the mission in progress and saves through MissionManager.
        state = MissionState.InProgress;
        MissionManager.Instance.SaveMission();
    }

    public void Resolve()
    {
        // Requires an objective. Stops it and forces its counter to the target, so a skipped
        // mission also reads as complete, then opens the mission bubble popup for this slot when a
        // bubble exists.
        objective.Stop();

        state = MissionState.Resolved;
        objective.counter1 = objective.objective1;

        hasNewBadge = false;

        MissionBubble missionBubble = MissionBubble.GetMissionBubble();
        if ( missionBubble )
        {
            missionBubble.OpenPopup(position);
        }
    }

    public void Close()
    {
        // The slot is replaced at the same position and saved right away.
        state = MissionState.Closed;
        MissionManager.Instance.GenerateMission(position);
        MissionManager.Instance.SaveMission();
    }
}
