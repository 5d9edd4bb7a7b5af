/*
 * Tracks the coins, or fame in the water park, that a ride or shop earns over time from its ticket
 * price and simulated cash flow, up to a storage cap, and pays them into the wallet on collect.
 * Three clocks control earning: AddCash adds cash for the time since the last add,
 * ResetControlTimeMembers restarts the clocks after a collect or when a price leaves zero, and a
 * non-null storage-full time stops further adds. LoadDatafromSaveData rebuilds the cash earned
 * while the game was closed from the saved presimulated cash flow. The brick also keeps two-way
 * links with the info and collector booths in range, registering itself in each booth's
 * InfluenceBrick, and reads the gift tree bonus from a DecoratedBrick found through GetBrick.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Views;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reads BasicBrick, BreakableBrick and DecoratedBrick state through GetBrick and the CoasterBrick
/// on the same construction, so its results depend on which bricks the construction carries.
/// </summary>
public class CollectableBrick : Brick
{
    public ParkEntity entity;
    public CollectiblePEData data;

    /// <summary>
    /// Accrued cash not yet collected; kept as a float so small per-minute gains add up, and
    /// floored only when collected.
    /// </summary>
    float cash; // Set using the Cash getter and setter

    /// <summary>
    /// Ticket price; zero means free, which stops AddCash and makes GetPriceDifference return its
    /// fixed value.
    /// </summary>
    protected int currentPrice; // Set using the CurrentPrice getter and setter

    /// <summary>
    /// Moment earning was last restarted; null means the entity is not earning, and AddCash then
    /// adds nothing.
    /// </summary>
    private DateTime? lastCashCollectDateTime;
    /// <summary>
    /// Set once cash reaches storage; while it is non-null no cash is added, and AddCash lets the
    /// BreakableBrick check whether the ride breaks.
    /// </summary>
    private DateTime? lastStorageFullDateTime;
    /// <summary>
    /// Start of the next earning window; each add measures elapsed time from here, so it must move
    /// forward after every add or the same minutes would be counted twice.
    /// </summary>
    private DateTime? lastCashAddDateTime;

    /// <summary>
    /// Set by FillCash to stop AddCash; only the parameterless CollectCash clears it.
    /// </summary>
    private bool isRunningTutorial;

    private int infoBoothsCovering;

    /// <summary>
    /// Clamped at zero, so setting -1 stores 0.
    /// </summary>
    public int InfoBoothsCovering
    {
        get { return infoBoothsCovering; }
        set
        {
            infoBoothsCovering = value;
            if (infoBoothsCovering < 0)
            {
                infoBoothsCovering = 0;
            }
        }
    }

    private int collectorBoothsCovering;

    public int CollectorBoothsCovering
    {
        get { return collectorBoothsCovering; }
        set
        {
            collectorBoothsCovering = value;
            if (collectorBoothsCovering < 0)
            {
                collectorBoothsCovering = 0;
            }
        }
    }

    /// <summary>
    /// Derived from the source list, not the counter, so it can differ from InfoBoothsCovering
    /// until UpdateTotalInfoBoothCoveringBonus runs.
    /// </summary>
    public bool IsInfluencedByInfoBooth
    {
        get
        {
            return infoBoothSources != null && infoBoothSources.Count > 0;
        }
    }

    public bool IsInfluencedByCollectorBooth
    {
        get
        {
            return collectorBoothSources != null && collectorBoothSources.Count > 0;
        }
    }

    /// <summary>
    /// Booths this entity is registered with; each booth's InfluenceBrick keeps the matching list,
    /// so both sides are changed together.
    /// </summary>
    private List<ParkEntity> infoBoothSources;
    private List<ParkEntity> collectorBoothSources;

    /// <summary>
    /// When the scenario forces free rides, flat rides and coasters start at price 0 and everything
    /// else at the default price. The clocks start null, so nothing accrues until a load or
    /// ResetControlTimeMembers sets them.
    /// </summary>
    public CollectableBrick(ParkEntityConstruction construction, ParkEntity entity, CollectiblePEData data)
        : base(construction)
    {
        this.entity = entity;
        this.data = data;

        if (Evrivik.RCTM.GameSystem.SystemManager.IsPlayingScenario() && Evrivik.RCTM.Scenario.ScenarioManager.Instance.currentScenario.ForceFreeRides)
        {
            if (ParkEntityIdentityHelper.IsParkEntityFlatRide(entity.parkEntityData) || ParkEntityIdentityHelper.IsParkEntityCoaster(entity.parkEntityData))
            {
                currentPrice = 0;
            }
            else
            {
                currentPrice = GetDefaultPrice();
            }
        }
        else
        {
            currentPrice = GetDefaultPrice();
        }

        lastCashCollectDateTime = null;
        lastStorageFullDateTime = null;
        lastCashAddDateTime = null;

        infoBoothSources = new List<ParkEntity>();
        collectorBoothSources = new List<ParkEntity>();
    }

    /// <summary>
    /// Values are copied, but the booth lists are the same instances, so a change made through the
    /// copy is seen by the original.
    /// </summary>
    public CollectableBrick(CollectableBrick brick)
        : base(brick.entity.construction)
    {
        this.entity = brick.entity;
        this.data = brick.data;
        this.cash = brick.cash;

        this.currentPrice = brick.currentPrice;

        this.lastCashCollectDateTime = brick.lastCashCollectDateTime;
        this.lastStorageFullDateTime = brick.lastStorageFullDateTime;
        this.lastCashAddDateTime = brick.lastCashAddDateTime;

        this.infoBoothSources = brick.infoBoothSources;
        this.InfoBoothsCovering = brick.InfoBoothsCovering;

        this.collectorBoothSources = brick.collectorBoothSources;
        this.CollectorBoothsCovering = brick.CollectorBoothsCovering;
    }

    /// <summary>
    /// Restores the price under the same forced-free rule as the constructor, then, for an entity
    /// connected to the entrance, works out the cash earned since the last collect.
    /// </summary>
    public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
    {
        if (Evrivik.RCTM.GameSystem.SystemManager.IsPlayingScenario() && Evrivik.RCTM.Scenario.ScenarioManager.Instance.currentScenario.ForceFreeRides)
        {
            if (ParkEntityIdentityHelper.IsParkEntityFlatRide(entity.parkEntityData) || ParkEntityIdentityHelper.IsParkEntityCoaster(entity.parkEntityData))
            {
                currentPrice = 0;
            }
            else
            {
                currentPrice = peSaveData.currentPrice;
            }
        }
        else
        {
            currentPrice = peSaveData.currentPrice;
        }

        // Not connected: the clocks stay null, so AddCash adds nothing until
        // EntityAvailabilityStatusChanged restarts them.
        if (!entity.ConnectedToEntrance)
        {
            lastCashCollectDateTime = null;
            lastStorageFullDateTime = null;

        }
        else //connected
        {
            lastCashCollectDateTime = JsonUtilityX.String2DateTime(peSaveData.lastCashCollectDateTimeString);

            // A saved time later than the current clock is clamped to now, so the elapsed time
            // cannot be negative.
            if (TimeManager.Instance.IsDateTimeInTheFuture(lastCashCollectDateTime, null))
            {
                lastCashCollectDateTime = TimeManager.Instance.GetDateTime();
            }

            if (lastCashCollectDateTime != null)
            {
                // Earning resumes from the last collect, so the window covers the whole time away.
                lastCashAddDateTime = lastCashCollectDateTime;

                int storage;
                if (currentPrice > 0 && entity.Storage(entity.Level, out storage))
                {
                    float giftTreeBonus = 1;

                    DecoratedBrick decoratedBrick = GetBrick<DecoratedBrick>();

                    if (decoratedBrick != null)
                    {
                        giftTreeBonus += decoratedBrick.GiftTreeBonusValue;
                    }

                    float savedCashFlow = peSaveData.cashFlowPresimulation;
                    float regularTimePercentage;
                    float boostedCashFlow;
                    float boostedTimePercentage;
                    TimeSpan? timePassed;

                    MarketingCampaignsManager.Instance.GetBoostedCashFlow(lastCashCollectDateTime, savedCashFlow, out regularTimePercentage, out boostedCashFlow, out boostedTimePercentage, out timePassed);

                    // Hourly rate blended by the share of time under a campaign boost; e.g. 75%
                    // regular at 400/h and 25% boosted at 800/h with a gift tree factor of 1.1
                    // gives 0.75*400*1.1 + 0.25*800*1.1 = 550.
                    float auxCash = regularTimePercentage * savedCashFlow * giftTreeBonus + boostedTimePercentage * boostedCashFlow * giftTreeBonus;

                    // A zero or NaN rate gives no usable fill time, so loading stops here with
                    // cash unchanged.
                    if (auxCash == 0 || float.IsNaN(auxCash))
                    {
                        return;
                    }

                    // Hours to fill times 60; e.g. storage 300 at 600/h gives 30 minutes.
                    float minutes = storage / auxCash * 60; //convert hour to minutes.

                    lastStorageFullDateTime = TimeManager.Instance.GetDateTimeForWaitTime(minutes, lastCashCollectDateTime);

                    // Storage is not yet full, so the full mark is cleared and cash for the
                    // elapsed time is added, capped at storage.
                    if (TimeManager.Instance.IsDateTimeInTheFuture(lastStorageFullDateTime, null))
                    {
                        lastStorageFullDateTime = null;

                        AddCashWithCalculatedParameters(storage, savedCashFlow, regularTimePercentage, boostedCashFlow, boostedTimePercentage, timePassed);
                    }
                    else //if full
                    {
                        // Storage filled while away: cash is set to storage and the computed fill
                        // moment is kept, then the saved durability bonus is applied before
                        // checking for a break.
                        cash = storage;

                        BreakableBrick breakableBrick = GetBrick<BreakableBrick>();

                        if (breakableBrick != null)
                        {
                            breakableBrick.DurabilityBonusValue = peSaveData.durabilityBonus;
                            breakableBrick.CheckIfBroken(false);
                        }
                    }
                }
            }
            else
            {
                // A connected entity with no saved collect time is put into the broken state.
                if (entity.ConnectedToEntrance)
                {
                    BreakableBrick breakableBrick = GetBrick<BreakableBrick>();

                    if (breakableBrick != null)
                    {
                        breakableBrick.BreakRide(false);
                    }
                }
            }

        }
    }

    /// <summary>
    /// Coaster data at the coaster's average level takes priority over the card data at the
    /// entity's level; returns -1 when neither gives a price.
    /// </summary>
    public int GetDefaultPrice()
    {
        CoasterBrick coasterBrick = entity.construction.GetBrick<CoasterBrick>();
        int defaultPrice = 0;
        if (coasterBrick != null)
        {
            if (coasterBrick.baseCoasterData.DefaultPrice(coasterBrick.baseCoasterData.GetAverageCoasterLevel(), out defaultPrice))
            {
                return defaultPrice;
            }
        }
        if (data.DefaultPrice(entity.Level, out defaultPrice))
        {
            return defaultPrice;
        }
        return -1;
    }

    /// <summary>
    /// Assigns through CurrentPrice, so the setter's collect, clock reset and presimulation refresh
    /// all apply.
    /// </summary>
    public void ResetPriceToDefault()
    {
        CoasterBrick coasterBrick = entity.construction.GetBrick<CoasterBrick>();
        int defaultPrice = 0;
        if (coasterBrick != null)
        {
            coasterBrick.baseCoasterData.DefaultPrice(coasterBrick.baseCoasterData.GetAverageCoasterLevel(), out defaultPrice);
        }
        else
        {
            data.DefaultPrice(entity.Level, out defaultPrice);
        }
        this.CurrentPrice = defaultPrice;
    }

    /// <summary>
    /// Writing through the property also refreshes the entity's marker.
    /// </summary>
    public float Cash
    {
        get { return cash; }
        set
        {
            cash = value;
            entity.RefreshMarker();
        }
    }

    public DateTime? LastCashCollectDateTime
    {
        get { return lastCashCollectDateTime; }
    }

    public DateTime? LastStorageFullDateTime
    {
        get { return lastStorageFullDateTime; }
    }

    public int CurrentPrice
    {
        get { return currentPrice; }
        set
        {
            // Negative prices, such as the -1 from GetDefaultPrice, are ignored and the old price
            // stays.
            if (value < 0)
            {
                return;
            }

            // Going free first pays out what has accrued, since a zero price stops AddCash.
            if (value == 0)
            {
                if (cash > 0)
                {
                    CollectCash(true);
                }
            }

            // Leaving a zero price restarts the clocks, so time spent free is not counted as
            // earning time.
            if (currentPrice == 0 && value > 0)
            {
                ResetControlTimeMembers();
            }

            currentPrice = value;

            // A new price changes the cash flow, so the BasicBrick must recompute its
            // presimulation.
            if (entity != null && entity.construction != null)
            {
                BasicBrick basicBrick = entity.construction.GetBrick<BasicBrick>();
                if (basicBrick != null)
                {
                    basicBrick.PresimulationValueDirty = true;
                }
            }
        }
    }

    /// <summary>
    /// Under forced free rides a flat ride or coaster reports 0, and a free price returns the fixed
    /// -6; otherwise this is the gap from default, e.g. price 12 with default 10 gives 2.
    /// </summary>
    public int GetPriceDifference()
    {
        if (Evrivik.RCTM.GameSystem.SystemManager.IsPlayingScenario() && Evrivik.RCTM.Scenario.ScenarioManager.Instance.currentScenario.ForceFreeRides)
        {
            if (ParkEntityIdentityHelper.IsParkEntityFlatRide(entity.parkEntityData) || ParkEntityIdentityHelper.IsParkEntityCoaster(entity.parkEntityData))
            {
                return 0;
            }
        }
        if (currentPrice == 0)
        {
            return -6;
        }
        else
        {
            return currentPrice - GetDefaultPrice();
        }
    }

    /// <summary>
    /// Gap for a given price, without the free-price or scenario cases.
    /// </summary>
    public int GetPriceDifference(int price)
    {
        return price - GetDefaultPrice();
    }

    /// <summary>
    /// Visitors per hour are scaled by one plus the campaign peeps boost plus the gift tree bonus,
    /// then multiplied by the price and truncated; e.g. 100 peeps, boost 0.2, bonus 0.1 and price 5
    /// give (100 + 30) * 5 = 650.
    /// </summary>
    public int GetHourlyRevenue()
    {
        BasicBrick brick = GetBrick<BasicBrick>();

        if (brick != null)
        {
            float rideDecoValue = 0;
            DecoratedBrick decoratedBrick = GetBrick<DecoratedBrick>();

            if (decoratedBrick != null)
            {
                rideDecoValue = decoratedBrick.GiftTreeBonusValue;
            }

            float peepMultiplier = brick.PeepsPerHourPresimulation * (MarketingCampaignsManager.Instance.GetCurrentPeepsBoost() + rideDecoValue);

            return (int)((brick.PeepsPerHourPresimulation + peepMultiplier) * currentPrice);
        }
        return 0;
    }

    /// <summary>
    /// With storage 100 and a fill value of 0.5: cash of 100 or more is Full, above 50 is
    /// Collectable, and 50 or below is NotCollectable.
    /// </summary>
    public CollectStatus IsFilledToCollect()
    {
        int storage = 0;
        entity.Storage(entity.Level, out storage);
        if (cash >= storage)
        {
            return CollectStatus.Full;
        }
        else if (cash > Math.Floor(SimulationParameters.GetFillToCollectValue(entity.Level) * storage))
        {
            return CollectStatus.Collectable;
        }
        return CollectStatus.NotCollectable;
    }

    public void CollectCash(int amount, bool playVFX = true, bool shouldDelayLerp = false)
    {
        //No collect if the ride is broken
        BreakableBrick breakableBrick = GetBrick<BreakableBrick>();
        // A broken ride keeps its cash until it is repaired.
        if (breakableBrick != null)
        {
            if (breakableBrick.IsBroken)
            {
                return;
            }
        }

        if (amount < 1)
        {
            return;
        }

        // The water park pays fame currency; other parks pay soft currency and also report the
        // collect to missions and scenario goals.
        bool isFameCurrency = SystemManager.IsPlayingWaterPark();

        if (isFameCurrency)
        {
            ulong oldAmount = Wallet.Instance.FameCurrency;
            Wallet.Instance.AddFameCurrency((ulong)amount);
            // The HUD counts up from the old balance to the new one unless the caller asks to
            // delay it.
            if (!shouldDelayLerp)
            {
                MainHUDView mainHUD = ViewManager.Instance.GetStayAliveView<MainHUDView>(1092875299);

                if (mainHUD != null) mainHUD.StartRefreshLerpFameCurrency(oldAmount, Wallet.Instance.FameCurrency);
            }
        }
        else
        {
            ulong oldAmount = Wallet.Instance.SoftCurrency;
            Wallet.Instance.AddSoftCurrency((ulong)amount);
            if (!shouldDelayLerp)
            {
                MainHUDView mainHUD = ViewManager.Instance.GetStayAliveView<MainHUDView>(1092875299);

                if (mainHUD != null) mainHUD.StartRefreshLerpSoftCurrency(oldAmount, Wallet.Instance.SoftCurrency);
            }

            data.DispatchMissionEvent(ObjectiveEnum.CollectBuilding, 1);
            ScenarioManager.Instance.SetGatherCoinsAmountGoal(amount);
        }

        // Only the whole amount leaves the store, so fractions remain; e.g. 12.7 collected as 12
        // leaves 0.7.
        cash -= amount;
        entity.RefreshMarker();

        // Restarts earning from now and clears the full mark.
        ResetControlTimeMembers();

        if (playVFX)
        {
            if (entity.gameObject != null && entity.gameObject.transform != null)
            {
                UIFeedbackView.AddCoinsCollectedUIElement(entity.gameObject.transform.position, (ulong)amount, true);
            }

            if (isFameCurrency)
            {
                entity.PlayCollectVFX(CurrencyTypeEnum.Fame);
            }
            else
            {
                entity.PlayCollectVFX(CurrencyTypeEnum.Coin);
            }
        }

        ParkManager.currentPark.SavePark();
    }

    /// <summary>
    /// Collects the whole-number part of the cash and ends the freeze set by FillCash.
    /// </summary>
    public void CollectCash(bool playVFX = true, bool shouldDelayLerp = false)
    {
        isRunningTutorial = false;
        CollectCash(Mathf.FloorToInt(cash), playVFX, shouldDelayLerp);
    }

    public void EntityAvailabilityStatusChanged(bool entityAvaibleToCollectCash, bool shouldCollectCurrentCash)
    {
        if (!entityAvaibleToCollectCash)
        {
            // The clocks are cleared first, and cleared again after the collect below because the
            // reset it performs would restart accrual. The cash is then zeroed.
            lastCashCollectDateTime = null;
            lastCashAddDateTime = null;

            if (shouldCollectCurrentCash)
            {
                CollectCash(true, false);
                lastCashCollectDateTime = null;
                lastCashAddDateTime = null;
            }

            cash = 0;

        }
        else
        {
            // The clocks start only when stopped, so an entity that is already earning keeps its
            // current window.
            if (LastCashCollectDateTime == null)
            {
                ResetControlTimeMembers();
            }
        }
    }

    /// <summary>
    /// Starts a fresh earning window at the current time with storage not full.
    /// </summary>
    public void ResetControlTimeMembers()
    {
        lastCashCollectDateTime = TimeManager.Instance.GetDateTime();
        lastCashAddDateTime = lastCashCollectDateTime;
        lastStorageFullDateTime = null;
    }

    /// <summary>
    /// Each call adds cash for the minutes since the previous add, using the BasicBrick's current
    /// presimulated cash flow.
    /// </summary>
    public void AddCash()
    {
        if (isRunningTutorial)
        {
            return;
        }

        // Stopped clocks or a free price mean no earning.
        if (lastCashCollectDateTime == null || lastCashAddDateTime == null || currentPrice == 0)
        {
            return;
        }

        BasicBrick brick = GetBrick<BasicBrick>();

        if (brick != null)
        {
            BreakableBrick breakableBrick = GetBrick<BreakableBrick>();
            if (breakableBrick != null)
            {
                // A full store lets the BreakableBrick check whether the ride breaks; a broken
                // ride earns nothing.
                if (lastStorageFullDateTime != null)
                {
                    breakableBrick.CheckIfBroken(true);
                }

                if (breakableBrick.IsBroken)
                {
                    return;
                }
            }

            int storage;
            // Once full, nothing more is added until a collect resets the clocks.
            if (lastStorageFullDateTime == null && entity.Storage(entity.Level, out storage))
            {
                float savedCashFlow = brick.CashFlowPresimulation;
                float regularTimePercentage;
                float boostedCashFlow;
                float boostedTimePercentage;
                TimeSpan? timePassed;

                MarketingCampaignsManager.Instance.GetBoostedCashFlow(lastCashAddDateTime, savedCashFlow, out regularTimePercentage,
                    out boostedCashFlow, out boostedTimePercentage, out timePassed);


                AddCashWithCalculatedParameters(storage, savedCashFlow, regularTimePercentage, boostedCashFlow, boostedTimePercentage, timePassed);
            }
        }
    }

    /// <summary>
    /// Converts hourly rates into cash for the elapsed minutes, caps it at storage and stamps the
    /// moment storage filled; e.g. all regular time at 120/h, factor 1, over 30 minutes adds 120 /
    /// 60 * 30 = 60.
    /// </summary>
    void AddCashWithCalculatedParameters(int storage, float actualCashFlow, float regularTimePercentage,
        float boostedCashFlow, float boostedTimePercentage, TimeSpan? timePassed)
    {
        if (lastStorageFullDateTime != null)
        {
            return;
        }

        if (timePassed != null)
        {
            float giftTreeBonus = 1;

            DecoratedBrick decoratedBrick = GetBrick<DecoratedBrick>();

            if (decoratedBrick != null)
            {
                giftTreeBonus += decoratedBrick.GiftTreeBonusValue;
            }

            float cashToAdd = ((regularTimePercentage * actualCashFlow * giftTreeBonus + boostedTimePercentage
                * boostedCashFlow * giftTreeBonus) / 60) * (float)timePassed.Value.TotalMinutes;

            if (cashToAdd > 0)
            {
                cash += cashToAdd;

                if (cash >= storage)
                {
                    cash = storage;
                    if (lastStorageFullDateTime == null)
                    {
                        lastStorageFullDateTime = TimeManager.Instance.GetDateTime();
                    }
                }

                // Moves forward only when something was added, so a zero result keeps those
                // minutes for a later call.
                lastCashAddDateTime = TimeManager.Instance.GetDateTime();
                entity.RefreshMarker();
            }
        }
    }

    /// <summary>
    /// Repairs a broken ride, sets cash just past the collect threshold, e.g. 0.5 * 100 + 1 = 51
    /// for storage 100, and marks storage full and sets the tutorial flag, so AddCash adds nothing
    /// until a collect.
    /// </summary>
    public void FillCash()
    {
        BreakableBrick breakableBrick = GetBrick<BreakableBrick>();

        if (breakableBrick != null)
        {
            if (breakableBrick.IsBroken)
            {
                breakableBrick.Repair();
            }
        }

        int storage = 0;
        if (entity.Storage(entity.Level, out storage))
        {
            float value = SimulationParameters.GetFillToCollectValue(entity.Level) * storage + 1;
            Cash = Math.Min(value, storage);
            lastStorageFullDateTime = TimeManager.Instance.GetDateTime();
            ParkManager.currentPark.SavePark();
            isRunningTutorial = true;
        }
    }

    #region Influence Booth Methods

    /// <summary>
    /// Card types that can be covered by info booths; the set is the same as for collector booths.
    /// </summary>
    public static bool CanBeAffectedByInfoBooths(ParkEntity parkEntity)
    {
        switch (parkEntity.parkEntityData.cardType)
        {
            case CardTypeEnum.BYO:
            case CardTypeEnum.FlatRide:
            case CardTypeEnum.Resto:
            case CardTypeEnum.Shop:
            case CardTypeEnum.Station:
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// Rebuilds the links from scratch: unregisters from each old booth, then registers with every
    /// info booth connected to the entrance and in range, and refreshes the covering count. If the
    /// park returns no list, the old links are cleared but the count keeps its value.
    /// </summary>
    public void UpdateListOfInfoBoothBonusSources()
    {
        if (!CanBeAffectedByInfoBooths(entity))
        {
            return;
        }

        //Remove from the old sources
        for (int i = 0, count = infoBoothSources.Count; i < count; i++)
        {
            InfluenceBrick influenceBrick = infoBoothSources[i].construction.GetBrick<InfluenceBrick>();
            if (influenceBrick != null)
            {
                influenceBrick.RemoveFromListOfInfoBoothInfluencedEntities(entity);
            }
        }

        //Clear Booth parameters
        infoBoothSources.Clear();

        List<ParkEntity> infoBoothList = ParkManager.currentPark.GetAllInfoBooths();

        if (infoBoothList != null)
        {
            //Add new sources
            for (int i = 0, count = infoBoothList.Count; i < count; i++)
            {
                ParkEntity infoBoothEntity = infoBoothList[i];

                if (infoBoothEntity.ConnectedToEntrance && InfluenceBrick.IsWithinInfluenceRange(entity, infoBoothEntity))
                {
                    AddInfoBoothBonusSource(infoBoothEntity);
                    InfluenceBrick influenceBrick = infoBoothEntity.construction.GetBrick<InfluenceBrick>();
                    influenceBrick.AddToListOfInfoBoothInfluencedEntities(entity);
                }
            }

            UpdateTotalInfoBoothCoveringBonus();
        }
    }

    /// <summary>
    /// Rejects entities that are not info booths and duplicates; the booth's own list and the
    /// covering count are updated by the caller.
    /// </summary>
    public bool AddInfoBoothBonusSource(ParkEntity infoBoothEntity)
    {
        if (!ParkEntityIdentityHelper.IsParkEntityInfoBooth(infoBoothEntity) || infoBoothSources.Contains(infoBoothEntity))
        {
            return false;
        }

        infoBoothSources.Add(infoBoothEntity);
        return true;
    }

    /// <summary>
    /// Leaves the covering count and the booth's list unchanged.
    /// </summary>
    public bool RemoveInfoBoothBonusSource(ParkEntity infoBoothEntity)
    {
        if (!ParkEntityIdentityHelper.IsParkEntityInfoBooth(infoBoothEntity) || !infoBoothSources.Contains(infoBoothEntity))
        {
            return false;
        }

        infoBoothSources.Remove(infoBoothEntity);
        return true;
    }

    public void UpdateTotalInfoBoothCoveringBonus()
    {
        InfoBoothsCovering = infoBoothSources.Count;
    }

    /// <summary>
    /// InfoBoothsCovering keeps its value until UpdateTotalInfoBoothCoveringBonus runs.
    /// </summary>
    public void RemoveFromAllInfoBoothBonusSources()
    {
        for (int i = 0, count = infoBoothSources.Count; i < count; i++)
        {
            InfluenceBrick influenceBrick = infoBoothSources[i].construction.GetBrick<InfluenceBrick>();
            if (influenceBrick != null)
            {
                influenceBrick.RemoveFromListOfInfoBoothInfluencedEntities(entity);
            }
        }

        infoBoothSources.Clear();
    }

    #endregion


    #region Collector Booth Methods

    public static bool CanBeAffectedByCollectorBooths(ParkEntity parkEntity)
    {
        switch (parkEntity.parkEntityData.cardType)
        {
            case CardTypeEnum.BYO:
            case CardTypeEnum.FlatRide:
            case CardTypeEnum.Resto:
            case CardTypeEnum.Shop:
            case CardTypeEnum.Station:
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// Same rebuild as for info booths, but the covering count is refreshed even when the park
    /// returns no list.
    /// </summary>
    public void UpdateListOfCollectorBoothBonusSources()
    {
        if (!CanBeAffectedByCollectorBooths(entity))
        {
            return;
        }

        //Remove from the old sources
        for (int i = 0, count = collectorBoothSources.Count; i < count; i++)
        {
            InfluenceBrick influenceBrick = collectorBoothSources[i].construction.GetBrick<InfluenceBrick>();
            if (influenceBrick != null)
            {
                influenceBrick.RemoveFromListOfCollectorBoothInfluencedEntities(entity);
            }
        }

        //Clear collector booth parameters
        collectorBoothSources.Clear();

        List<ParkEntity> collectorBooths = ParkManager.currentPark.GetAllCollectorBooths();

        if (collectorBooths != null)
        {
            //Add new sources
            for (int i = 0, count = collectorBooths.Count; i < count; i++)
            {
                ParkEntity collectorBoothEntity = collectorBooths[i];

                if (collectorBoothEntity.ConnectedToEntrance && InfluenceBrick.IsWithinInfluenceRange(entity, collectorBoothEntity))
                {
                    AddCollectorBoothBonusSource(collectorBoothEntity);
                    InfluenceBrick influenceBrick = collectorBoothEntity.construction.GetBrick<InfluenceBrick>();
                    influenceBrick.AddToListOfCollectorBoothInfluencedEntities(entity);
                }
            }
        }

        UpdateTotalCollectorBoothCoveringBonus();
    }

    /// <summary>
    /// Rejects entities that are not collector booths and duplicates; the count is updated
    /// separately.
    /// </summary>
    public bool AddCollectorBoothBonusSource(ParkEntity collectorBoothEntity)
    {
        if (!ParkEntityIdentityHelper.IsParkEntityCollectorBooth(collectorBoothEntity) || collectorBoothSources.Contains(collectorBoothEntity))
        {
            return false;
        }

        collectorBoothSources.Add(collectorBoothEntity);
        return true;
    }

    public bool RemoveCollectorBoothBonusSource(ParkEntity collectorBoothEntity)
    {
        if (!ParkEntityIdentityHelper.IsParkEntityCollectorBooth(collectorBoothEntity) || !collectorBoothSources.Contains(collectorBoothEntity))
        {
            return false;
        }

        collectorBoothSources.Remove(collectorBoothEntity);
        return true;
    }

    public void UpdateTotalCollectorBoothCoveringBonus()
    {
        CollectorBoothsCovering = collectorBoothSources.Count;
    }

    /// <summary>
    /// CollectorBoothsCovering keeps its value until UpdateTotalCollectorBoothCoveringBonus runs.
    /// </summary>
    public void RemoveFromAllCollectorBoothBonusSources()
    {
        for (int i = 0, count = collectorBoothSources.Count; i < count; i++)
        {
            InfluenceBrick influenceBrick = collectorBoothSources[i].construction.GetBrick<InfluenceBrick>();
            if (influenceBrick != null)
            {
                influenceBrick.RemoveFromListOfCollectorBoothInfluencedEntities(entity);
            }
        }

        collectorBoothSources.Clear();
    }

    #endregion

    /// <summary>
    /// Result of IsFilledToCollect, in order of fill level.
    /// </summary>
    public enum CollectStatus
    {
        NotCollectable = 0,
        Collectable = 1,
        Full = 2,
    }
}
