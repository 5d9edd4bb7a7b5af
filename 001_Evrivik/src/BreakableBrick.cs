/*
 * Decides when a ride-like entity breaks down and handles repairing it, with durability extended
 * by nearby maintenance booths. CheckIfBroken breaks an open entity once its CollectableBrick has
 * stayed full longer than the level durability plus the booth bonus; SetBrokenStatus then
 * refreshes visuals, marker and collection availability and can raise a park-changed event. Booth
 * links are kept on both sides, this brick listing its booths and each booth's InfluenceBrick
 * listing the entities it enhances, so UpdateListOfDurabilityBonusSources and
 * RemoveFromAllDurabilityBonusSources undo both.
 */
using Evrivik.RCTM;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Sound;
using System.Collections.Generic;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.DeLorean;

public class BreakableBrick : Brick
{
    /// <summary>
    /// Sentinel checked by CheckIfBroken: when the bonus holds this value it is reset to 0 and that
    /// check does nothing else.
    /// </summary>
    public static int DURABILITY_NOT_FOUND = -99;

    public ParkEntity entity;

    public BaseCardData data;

    private List<ParkEntity> durabilityBonuses;
    protected bool broken;

    protected int durabilityBonusValue;

    public BreakableBrick(ParkEntityConstruction construction, ParkEntity entity, BaseCardData data) : base(construction)
    {
        this.entity = entity;
        this.data = data;

        durabilityBonuses = new List<ParkEntity>();

        broken = false;
        durabilityBonusValue = 0;
    }

    public BreakableBrick(BreakableBrick brick) : base(brick.entity.construction)
    {
        entity = brick.entity;
        data = brick.data;

        // Assigns the same list instance, so booth sources added or removed through either brick
        // show up in both.
        durabilityBonuses = brick.durabilityBonuses;

        broken = brick.broken;
        durabilityBonusValue = brick.durabilityBonusValue;
    }

    public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
    { }

    public bool IsInfluencedByMechanicalBooth
    {
        get { return durabilityBonuses != null && durabilityBonuses.Count > 0; }
    }

    public bool IsBroken
    {
        get { return broken; }
    }

    public void CheckIfBroken(bool shouldSendEvent)
    {
        if (DurabilityBonusValue == DURABILITY_NOT_FOUND)
        {
            DurabilityBonusValue = 0;
            return;
        }

        if (!entity.IsOpen)
            return;

        if (broken)
            return;

        // Breaking needs a full store: with no recorded time of becoming full the ride breaks at
        // once, otherwise only after the durability span has passed since that time.
        var collectableBrick = GetBrick<CollectableBrick>();

        if (collectableBrick != null && collectableBrick.IsFilledToCollect() == CollectableBrick.CollectStatus.Full)
        {
            if (!collectableBrick.LastStorageFullDateTime.HasValue)
            {
                BreakRide(shouldSendEvent);
                return;
            }

            int breakDurabilityBonusMultiplier;
            // The return value is ignored; without a level durability the span is int.MaxValue.
            GetDurabilityWithBonus(out breakDurabilityBonusMultiplier);

            if (TimeManager.Instance.IsTimeOver(breakDurabilityBonusMultiplier, collectableBrick.LastStorageFullDateTime))
            {
                BreakRide(shouldSendEvent);
            }
        }
    }

    public void Repair()
    {
        // Does nothing unless broken; after clearing the flag it saves the park and counts one
        // FixRide mission objective.
        if (!broken)
            return;

        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.Repair, 1f);

        AnalyticsWrapper.SendEvent(AnalyticsConstants.BuildingRepairEventName, new Dictionary<string, object>
                {
                    {"repairedBuildingId", entity.parkEntityData.identificationName },
                    {"repairedBuildingParkContext", SystemManager.Instance.CurrentGameStatus.ToString() }
                }, false);

        SetBrokenStatus(false, true);

        ParkManager.currentPark.SavePark();

        data.DispatchMissionEvent(ObjectiveEnum.FixRide, 1);
    }

    private void SetBrokenStatus(bool currentBrokenStatus, bool shouldSendEvent)
    {
        // While visiting a friend's park the status is left unchanged, so visuals and events are
        // skipped too.
        if (SystemManager.IsVisitingFriendPark())
            return;

        broken = currentBrokenStatus;

        entity.ApplyVisualState();
        entity.RefreshMarker();

        var collectableBrick = GetBrick<CollectableBrick>();
        if (collectableBrick != null)
        {
            // Collection is reported available exactly when the ride is not broken.
            collectableBrick.EntityAvailabilityStatusChanged(!broken, false);
        }

        if (shouldSendEvent)
        {
            // Requests a server save but not a world save.
            var parkChangedEventParameter = new ParkChangedEventParameter
            {
                parkEntiyChanged = null,
                shouldCauseServerSave = true,
                shouldSaveWorld = false
            };
            EventSystem.Dispatch(ParkEditorEvent.ParkChanged, parkChangedEventParameter);

            if (broken)
            {
                AchievementManager.Instance.CheckBrokenRideAchievementsData();
            }
        }
    }

    public void BreakRide(bool shouldSendEvent)
    {
        var collectableBrick = GetBrick<CollectableBrick>();
        // A collector booth influence blocks only breaks that send events; with shouldSendEvent
        // false the ride breaks regardless.
        if (shouldSendEvent && collectableBrick != null && collectableBrick.IsInfluencedByCollectorBooth)
            return;

        SetBrokenStatus(true, shouldSendEvent);

        if (TutorialManager.Instance.IsSequenceCompleted(1008))
        {
            EventSystem.Dispatch(TutorialEvent.Tutorial, "BrokenRide");
        }
    }

    public int DurabilityBonusValue
    {
        get { return durabilityBonusValue; }
        set { durabilityBonusValue = value; }
    }

    /// <summary>
    /// Returns whether the entity defines a durability for its level; level durability 3600 plus
    /// bonus 600 gives 4200, and without one timeToBreak is int.MaxValue.
    /// </summary>
    public bool GetDurabilityWithBonus(out int timeToBreak)
    {
        int baseDurability = int.MaxValue;
        bool durabilitySet = false;

        int levelDurability;
        if (entity.Durability(entity.Level, out levelDurability))
        {
            baseDurability = levelDurability + DurabilityBonusValue;
            durabilitySet = true;
        }

        timeToBreak = baseDurability;

        return durabilitySet;
    }

    public void UpdateTotalDurabilityBonus()
    {
        var totalBonus = 0;

        // Only the first listed source counts, so several booths in range do not stack; in any
        // other case the bonus is 0.
        if (durabilityBonuses.Count > 0 && ParkEntityIdentityHelper.IsParkEntityMaintenanceBooth(durabilityBonuses[0]))
        {
            ((MaintenanceData)durabilityBonuses[0].parkEntityData).DurabilityBonus(durabilityBonuses[0].Level, out totalBonus);
        }

        DurabilityBonusValue = totalBonus;
    }

    public static bool CanBeAffectedByMechanicalBooths(ParkEntity parkEntity)
    {
        switch (parkEntity.parkEntityData.cardType)
        {
            case CardTypeEnum.BYO:
            case CardTypeEnum.FlatRide:
            case CardTypeEnum.Station:
                return true;
        }
        return false;
    }

    public void UpdateListOfDurabilityBonusSources()
    {
        if (!CanBeAffectedByMechanicalBooths(entity))
            return;

        // Unlinks from every previously recorded booth before rescanning, so a booth that moved
        // out of range or lost its entrance connection stops counting.
        var j = durabilityBonuses.Count;
        for (var i = 0; i < j; i++)
        {
            var influenceBrick = durabilityBonuses[i].construction.GetBrick<InfluenceBrick>();
            if (influenceBrick != null)
            {
                influenceBrick.RemoveFromListOfMechanicallyEnhancingEntities(entity);
            }
        }
        durabilityBonuses.Clear();

        List<ParkEntity> mechanicalBooths = ParkManager.currentPark.GetAllMechanicalBooths();
        if(mechanicalBooths!= null)
        {
            j = mechanicalBooths.Count;
            for (var i = 0; i < j; i++)
            {
                ParkEntity currentBooth = mechanicalBooths[i];
                bool isConnectedWithEntrance = currentBooth.ConnectedToEntrance;
                if (isConnectedWithEntrance && InfluenceBrick.IsWithinInfluenceRange(entity, currentBooth))
                {
                    AddDurabilityBonusSource(currentBooth);
                    // The booth-side link is made even when AddDurabilityBonusSource rejects the
                    // booth as not a maintenance booth or as a duplicate.
                    currentBooth.construction.GetBrick<InfluenceBrick>().AddToListOfMechanicallyEnhancingEntities(entity);
                }
            }
        }

        UpdateTotalDurabilityBonus();
    }

    /// <summary>
    /// Only records the source; the bonus value changes when UpdateTotalDurabilityBonus runs.
    /// </summary>
    public bool AddDurabilityBonusSource(ParkEntity mechanicalBoothEntity)
    {
        if (!ParkEntityIdentityHelper.IsParkEntityMaintenanceBooth(mechanicalBoothEntity) || durabilityBonuses.Contains(mechanicalBoothEntity))
            return false;

        durabilityBonuses.Add(mechanicalBoothEntity);
        return true;
    }

    public bool RemoveDurabilityBonusSource(ParkEntity mechanicalBoothEntity)
    {
        if (!ParkEntityIdentityHelper.IsParkEntityMaintenanceBooth(mechanicalBoothEntity) || !durabilityBonuses.Contains(mechanicalBoothEntity))
            return false;

        durabilityBonuses.Remove(mechanicalBoothEntity);
        return true;
    }

    /// <summary>
    /// Unlinks both sides without recomputing, so DurabilityBonusValue keeps its last value.
    /// </summary>
    public void RemoveFromAllDurabilityBonusSources()
    {
        var j = durabilityBonuses.Count;
        for (var i = 0; i < j; i++)
        {
            var influenceBrick = durabilityBonuses[i].construction.GetBrick<InfluenceBrick>();
            if (influenceBrick != null)
            {
                influenceBrick.RemoveFromListOfMechanicallyEnhancingEntities(entity);
            }
        }
        durabilityBonuses.Clear();
    }
}
