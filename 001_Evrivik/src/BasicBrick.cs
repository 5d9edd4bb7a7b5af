/*
 * Tracks how many peeps occupy a park entity against the capacity for its current level, fires a
 * sound callback on every tenth admitted peep, and holds figures from a presimulation pass: peeps
 * per hour, request count, cash flow, load and average satisfaction. Load and cash flow are
 * reported after scaling by the current marketing campaign boosts. Satisfaction is gathered in
 * three steps: ResetSatisfactionStatCalculationParameters or ResetPresimulationValues clears the
 * accumulators, AccumulateSatisfactionStat adds one sample per peep, and CalculateSatisfactionStat
 * turns them into a capped average. Highlight and tint calls are forwarded to the entity's
 * component instance.
 */
using UnityEngine;
using System;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.ParkEditor;

public class BasicBrick : Brick
{
    private const int MAX_PEEPS_FOR_SOUND = 10;

    public ParkEntity entity;
    public BaseCardData data;

    protected int peepsInEntity;
    private int peepCounterForSound;

    protected float peepsPerHourPresimulation;
    protected int numRequestsPresimulation;
    protected float cashFlowPresimulation;
    protected float loadPresimulation;

    /// <summary>
    /// In this class the flag is only cleared, by the PeepsPerHourPresimulation setter, which the
    /// copy constructor and save loading both go through.
    /// </summary>
    public bool PresimulationValueDirty = false;

    /// <summary>
    /// Starts with a no-op handler so CountPeepsForSound can invoke it without a null check even
    /// when nothing is subscribed.
    /// </summary>
    private event Action playSoundOnPeepDelegate = delegate { };

    private float avgSatisfaction = 0.0f;
    private int peepCountForSatisfactionCalculation = 0;
    private float accumulatedSatisfaction = 0.0f;


    public BasicBrick(ParkEntityConstruction construction, ParkEntity entity, BaseCardData data) : base(construction)
    {
        this.entity = entity;
        this.data = data;

        peepCountForSatisfactionCalculation = 0;
        accumulatedSatisfaction = 0.0f;
    }

    /// <summary>
    /// Copies occupancy and presimulation figures; average satisfaction and the sound counter keep
    /// their defaults, and the satisfaction accumulators start at zero.
    /// </summary>
    public BasicBrick(BasicBrick brick) : base(brick.entity.construction)
    {
        entity = brick.entity;
        data = brick.data;
        peepsInEntity = brick.peepsInEntity;
        PeepsPerHourPresimulation = brick.peepsPerHourPresimulation;
        numRequestsPresimulation = brick.numRequestsPresimulation;
        cashFlowPresimulation = brick.cashFlowPresimulation;
        loadPresimulation = brick.loadPresimulation;

        peepCountForSatisfactionCalculation = 0;
        accumulatedSatisfaction = 0.0f;
    }

    public event Action PlaySoundOnPeep
    {
        add
        {
            playSoundOnPeepDelegate += value;
        }

        remove
        {
            playSoundOnPeepDelegate -= value;
        }
    }

    /// <summary>
    /// Restores presimulation figures and the average satisfaction but not occupancy; going through
    /// the PeepsPerHourPresimulation setter clears PresimulationValueDirty.
    /// </summary>
    public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
    {
        PeepsPerHourPresimulation = peSaveData.peepsPerHourPresimulation;
        numRequestsPresimulation = peSaveData.numRequestsPresimulation;
        cashFlowPresimulation = peSaveData.cashFlowPresimulation;
        loadPresimulation = peSaveData.loadPresimulation;
        avgSatisfaction = peSaveData.avgSatisfaction;
    }

    public int PeepsInEntity
    {
        get { return peepsInEntity; }
    }

    public bool IsFull()
    {
        int maximumProjectedCapacity;
        entity.MaxCapacity(entity.Level, out maximumProjectedCapacity);
        return peepsInEntity >= maximumProjectedCapacity;
    }

    /// <summary>
    /// Admits one peep only if that keeps the count within the capacity for the entity's current
    /// level; with capacity 5 and 5 inside it returns false and the count stays 5. Only admitted
    /// peeps advance the sound counter.
    /// </summary>
    public bool AddPeepToEntity()
    {
        var projectedPeepsInEntity = peepsInEntity;

        int maximumProjectedCapacity;
        entity.MaxCapacity(entity.Level, out maximumProjectedCapacity);

        bool couldAddPeep = (projectedPeepsInEntity + 1 <= maximumProjectedCapacity);

        if (couldAddPeep)
        {
            ++projectedPeepsInEntity;

            CountPeepsForSound(1);
        }

        peepsInEntity = projectedPeepsInEntity;

        return couldAddPeep;
    }

    /// <summary>
    /// Refuses the whole amount rather than clamping: with 2 inside, removing 3 returns false and
    /// leaves 2.
    /// </summary>
    public bool RemovePeepFromEntity(int amount = 1)
    {
        var projectedPeepsInEntity = peepsInEntity;

        bool couldRemovePeep = (projectedPeepsInEntity - amount >= 0);

        if (couldRemovePeep)
        {
            projectedPeepsInEntity -= amount;
        }

        peepsInEntity = projectedPeepsInEntity;

        return couldRemovePeep;
    }

    public void StartHighlightAnimation()
    {
        entity.ParkEntityComponentInstance.StartHighlightAnimation();
    }

    public void StopHighlightAnimation()
    {
        entity.ParkEntityComponentInstance.StopHighlightAnimation();
    }

    public void StartRedCoasterTrackHighlightAnimation()
    {
        if (!ParkEntityIdentityHelper.IsParkEntityCoaster(entity.parkEntityData))
            return;

        entity.ParkEntityComponentInstance.StartRedCoasterTrackHighlightAnimation();
    }

    public void StopRedCoasterTrackHighlightAnimation()
    {
        entity.ParkEntityComponentInstance.StopRedCoasterTrackHighlightAnimation();
    }

    public void Tint(Color colorToTint, float level = 0)
    {
        entity.ParkEntityComponentInstance.Tint(colorToTint, level);
    }

    public void RemoveTint()
    {
        entity.ParkEntityComponentInstance.RemoveTint();
    }

    private void CountPeepsForSound(int amountToAdd)
    {
        int previousCount = peepCounterForSound;

        // Counts modulo 10, so the value only drops when it wraps: from 9, adding 1 gives 0, 9 > 0
        // holds, and the sound fires once per ten admitted peeps.
        peepCounterForSound = (peepCounterForSound + amountToAdd) % MAX_PEEPS_FOR_SOUND;

        if (previousCount > peepCounterForSound)
        {
            playSoundOnPeepDelegate();
        }
    }

    public int NumRequestsPresimulation
    {
        get { return numRequestsPresimulation; }
    }

    public float PeepsPerHourPresimulation
    {
        get { return peepsPerHourPresimulation; }
        set
        {
            peepsPerHourPresimulation = value;
            PresimulationValueDirty = false;
        }
    }

    public float CashFlowPresimulation
    {
        get { return cashFlowPresimulation; }
        set { cashFlowPresimulation = value; }
    }

    public float LoadPresimulation
    {
        get { return loadPresimulation; }
        set { loadPresimulation = value; }
    }

    public float GetCashFlowWithModifiers()
    {
        // The boost is added as a fraction of the base: cash flow 100 with a boost of 0.25 yields
        // 125.
        float modifiers = cashFlowPresimulation * MarketingCampaignsManager.Instance.GetCurrentCoinsBoost(true);
        return cashFlowPresimulation + modifiers;
    }

    public float GetRideLoad(bool dispatchMission = true)
    {
        int maximumProjectedCapacity;
        entity.MaxCapacity(entity.Level, out maximumProjectedCapacity);

        float boost = LoadPresimulation * MarketingCampaignsManager.Instance.GetCurrentPeepsBoost(true);
        // Boosted load divided by capacity, or 0 when capacity is 0 to avoid dividing by zero;
        // load 40, boost 0.5 and capacity 120 give 60 / 120 = 0.5.
        float theGoodPart = (maximumProjectedCapacity == 0) ? 0.0f : (LoadPresimulation + boost) / maximumProjectedCapacity;

        // Callers that only need the number pass false to skip the BuildingPeepLoad objective
        // event.
        if (dispatchMission)
        {
            EventSystem.Dispatch(ObjectiveEnum.BuildingPeepLoad, null);
        }

        return theGoodPart;
    }

    public float GetRideLoadPercentage(bool dispatchMission = true)
    {
        return GetRideLoad(dispatchMission) * 100;
    }

    public float AvgSatisfaction
    {
        get { return avgSatisfaction; }
        set { avgSatisfaction = value; }
    }

    public void ResetSatisfactionStatCalculationParameters()
    {
        peepCountForSatisfactionCalculation = 0;
        accumulatedSatisfaction = 0.0f;
    }

    public void AccumulateSatisfactionStat(float satisfactionStatIncrease)
    {
        peepCountForSatisfactionCalculation++;
        accumulatedSatisfaction += satisfactionStatIncrease;
    }

    /// <summary>
    /// Averages the samples gathered since the last reset and caps the result at 100; three samples
    /// totalling 240 give 80, and no samples give 0. The objective event is dispatched in every
    /// case.
    /// </summary>
    public void CalculateSatisfactionStat()
    {
        if (peepCountForSatisfactionCalculation != 0)
        {
            avgSatisfaction = accumulatedSatisfaction / peepCountForSatisfactionCalculation;

            if (avgSatisfaction > 100)
            {
                avgSatisfaction = 100f;
            }
        }
        else
        {
            avgSatisfaction = 0.0f;
        }

        EventSystem.Dispatch(ObjectiveEnum.BuildingSatisfaction, null);
    }

    /// <summary>
    /// Writes the fields directly, so PresimulationValueDirty is left as it is; load and the last
    /// average satisfaction are not cleared.
    /// </summary>
    public void ResetPresimulationValues()
    {
        peepsPerHourPresimulation = 0;
        numRequestsPresimulation = 0;
        cashFlowPresimulation = 0;

        ResetSatisfactionStatCalculationParameters();
    }
}
