/*
 * Decides when a park visitor's thought bubble of a given type may be shown again, using per-type
 * cooldowns read from database tables. Initialize loads the trigger tables for the main park.
 * SummarizeParkEntitiesParameters then copies one interval per thought type into a lookup and
 * seeds last-shown times with negative random offsets, which staggers when the types first become
 * eligible. ShouldFlagBubble and ShouldFlagPeepTrainBubble compare elapsed Time.time against those
 * intervals, and SetLastFlaggedBubbleTime restarts a cooldown once a bubble is shown. The calls
 * must run in that order, because each later method reads tables or dictionaries that an earlier
 * one fills.
 */
using Assets.Scripts.AI.Peeps.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Social;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PeepsThoughtsParameters
{
    /// <summary>
    /// Each trigger table stays null until Initialize runs, and SummarizeParkEntitiesParameters
    /// dereferences them without checks.
    /// </summary>
    public PeepsThoughtsDatabaseClasses.PBTriggersLeaveZero pbTriggersLeaveZero = null;
    public PeepsThoughtsDatabaseClasses.PBTriggersCritical criticalTriggers = null;
    public PeepsThoughtsDatabaseClasses.PBTriggersMidLife midLifeTriggers = null;
    public PeepsThoughtsDatabaseClasses.PBTriggersRideFull rideFullTriggers = null;
    public PeepsThoughtsDatabaseClasses.PBTriggersRidePrice ridePriceTriggers = null;
    public PeepsThoughtsDatabaseClasses.PBTriggersFavorite favoriteTriggers = null;
    public PeepsThoughtsDatabaseClasses.PBTriggersDecoration decorationTriggers = null;
    public PeepsThoughtsDatabaseClasses.PBTriggersCoverage coverageTriggers = null;
    public PeepsThoughtsDatabaseClasses.PBTriggersEntrance entranceTriggers = null;
    public PeepsThoughtsDatabaseClasses.PBTriggersPeepTrain peepTrainTriggers = null;
    public PeepsThoughtsDatabaseClasses.PBTriggerEndLifeCount endLifeTriggers = null;
    public PeepsThoughtsDatabaseClasses.PBTriggerBroken brokenTriggers = null;
    public PeepsThoughtsDatabaseClasses.PBTriggersRideCantReach cantReachRideTriggers = null;
    public PeepsThoughtsDatabaseClasses.PBTriggerDirty dirtyTriggers = null;
    public PeepsThoughtsDatabaseClasses.PBTriggerEntertainerCount entertainerTriggers = null;
    public PeepsThoughtsDatabaseClasses.PBTriggersCapacity capacityTriggers = null;
    public PeepsThoughtsDatabaseClasses.PBTriggersQuality qualityTriggers = null;
    public PeepsThoughtsDatabaseClasses.PBTriggersRestoBalance restoBalanceTriggers = null;
    public PeepsThoughtsDatabaseClasses.PBParameters pbParameters = null;
    /// <summary>
    /// Seconds the peep-train check waits, shared by every thought type passed to
    /// ShouldFlagPeepTrainBubble; 0 means no value has been rolled yet.
    /// </summary>
    private int currentPeepTrainTrigger;
    /// <summary>
    /// Bounds for rolling currentPeepTrainTrigger; set together on the first roll and reused for
    /// every later roll.
    /// </summary>
    private int maxpeepTrainTrigger;
    private int minPeepTrainTrigger;
    /// <summary>
    /// Minimum whole seconds between two shows of a thought type; a missing entry or a value of 0
    /// or less means no cooldown.
    /// </summary>
    private Dictionary<PeepThoughtEventArgs.ThoughtType, int> bubbleParameters = new Dictionary<PeepThoughtEventArgs.ThoughtType, int>();
    /// <summary>
    /// Time.time at which each thought type last showed; seeded with negative values so a cooldown
    /// can already be partly or fully elapsed at game start.
    /// </summary>
    private Dictionary<PeepThoughtEventArgs.ThoughtType, float> lastFlaggedBubbleTime = new Dictionary<PeepThoughtEventArgs.ThoughtType, float>();


    /// <summary>
    /// Does no setup; Initialize must be called before any other method.
    /// </summary>
    public PeepsThoughtsParameters()
	{

	}
    /// <summary>
    /// Fetches each table by its database key for GameStatus.MainPark; calling it again replaces
    /// the tables but does not rebuild bubbleParameters.
    /// </summary>
    public void Initialize()
    {
        coverageTriggers = GameDataManager.GetInstanceFromDatabase<PeepsThoughtsDatabaseClasses.PBTriggersCoverage>("PB_Triggers_Coverage", GameStatus.MainPark);
        criticalTriggers = GameDataManager.GetInstanceFromDatabase<PeepsThoughtsDatabaseClasses.PBTriggersCritical>("PB_Triggers_Critical", GameStatus.MainPark);
        decorationTriggers = GameDataManager.GetInstanceFromDatabase<PeepsThoughtsDatabaseClasses.PBTriggersDecoration>("PB_Triggers_Decoration", GameStatus.MainPark);
        entranceTriggers = GameDataManager.GetInstanceFromDatabase<PeepsThoughtsDatabaseClasses.PBTriggersEntrance>("PB_Triggers_Entrance", GameStatus.MainPark);
        favoriteTriggers = GameDataManager.GetInstanceFromDatabase<PeepsThoughtsDatabaseClasses.PBTriggersFavorite>("PB_Triggers_Favorite", GameStatus.MainPark);
        pbTriggersLeaveZero = GameDataManager.GetInstanceFromDatabase<PeepsThoughtsDatabaseClasses.PBTriggersLeaveZero>("PB_Triggers_LeaveZero", GameStatus.MainPark);
        midLifeTriggers = GameDataManager.GetInstanceFromDatabase<PeepsThoughtsDatabaseClasses.PBTriggersMidLife>("PB_Triggers_MidLife", GameStatus.MainPark);
        rideFullTriggers = GameDataManager.GetInstanceFromDatabase<PeepsThoughtsDatabaseClasses.PBTriggersRideFull>("PB_Triggers_RideFull", GameStatus.MainPark);
        ridePriceTriggers = GameDataManager.GetInstanceFromDatabase<PeepsThoughtsDatabaseClasses.PBTriggersRidePrice>("PB_Triggers_RidePrice", GameStatus.MainPark);
        dirtyTriggers = GameDataManager.GetInstanceFromDatabase<PeepsThoughtsDatabaseClasses.PBTriggerDirty>("PB_Triggers_Dirty", GameStatus.MainPark);
        entertainerTriggers = GameDataManager.GetInstanceFromDatabase<PeepsThoughtsDatabaseClasses.PBTriggerEntertainerCount>("PB_Triggers_Entertainers", GameStatus.MainPark);
        endLifeTriggers = GameDataManager.GetInstanceFromDatabase<PeepsThoughtsDatabaseClasses.PBTriggerEndLifeCount>("PB_Triggers_LeaveTimeOut", GameStatus.MainPark);
        brokenTriggers = GameDataManager.GetInstanceFromDatabase<PeepsThoughtsDatabaseClasses.PBTriggerBroken>("PB_Triggers_RideBroken", GameStatus.MainPark);
        cantReachRideTriggers = GameDataManager.GetInstanceFromDatabase<PeepsThoughtsDatabaseClasses.PBTriggersRideCantReach>("PB_Triggers_RideCantReach", GameStatus.MainPark);
        capacityTriggers = GameDataManager.GetInstanceFromDatabase<PeepsThoughtsDatabaseClasses.PBTriggersCapacity>("PB_Triggers_Capacity", GameStatus.MainPark);
        qualityTriggers = GameDataManager.GetInstanceFromDatabase<PeepsThoughtsDatabaseClasses.PBTriggersQuality>("PB_Triggers_Quality", GameStatus.MainPark);
        restoBalanceTriggers = GameDataManager.GetInstanceFromDatabase<PeepsThoughtsDatabaseClasses.PBTriggersRestoBalance>("PB_Triggers_RestoBalance", GameStatus.MainPark);
        peepTrainTriggers = GameDataManager.GetInstanceFromDatabase<PeepsThoughtsDatabaseClasses.PBTriggersPeepTrain>("PB_Triggers_PeepTrain", GameStatus.MainPark);
        pbParameters = GameDataManager.GetInstanceFromDatabase<PeepsThoughtsDatabaseClasses.PBParameters>("PB_Parameters", GameStatus.MainPark);
    }
    public void SummarizeParkEntitiesParameters()
    {
        // Clearing first lets this run again after Initialize reloads the tables, without keeping
        // stale intervals.
        bubbleParameters.Clear();
        bubbleParameters[PeepThoughtEventArgs.ThoughtType.CannotRideBroken] = brokenTriggers.brokenTrigger;
        bubbleParameters[PeepThoughtEventArgs.ThoughtType.CannotRideFullRide] = rideFullTriggers.fullRideTrigger;
        bubbleParameters[PeepThoughtEventArgs.ThoughtType.CannotRideTooExpensive] = ridePriceTriggers.tooExpensiveRideTrigger;
        bubbleParameters[PeepThoughtEventArgs.ThoughtType.CannotRideNotConnected] = cantReachRideTriggers.cantReachRideTrigger;
        bubbleParameters[PeepThoughtEventArgs.ThoughtType.FoundGoodDeal] = ridePriceTriggers.veryCheapRideTrigger;
        bubbleParameters[PeepThoughtEventArgs.ThoughtType.DecorationFeedback] = decorationTriggers.decoratedCounterTrigger;
        bubbleParameters[PeepThoughtEventArgs.ThoughtType.FavoriteRideFeedback] = favoriteTriggers.favoriteRideCounterTrigger;
        bubbleParameters[PeepThoughtEventArgs.ThoughtType.FavoriteFoodFeedback] = favoriteTriggers.favoriteFoodCounterTrigger;
        bubbleParameters[PeepThoughtEventArgs.ThoughtType.ParkEntranceVeryCheap] = entranceTriggers.entranceVeryCheapTrigger;
        bubbleParameters[PeepThoughtEventArgs.ThoughtType.ParkEntranceVeryExpensive] = entranceTriggers.entranceVeryExpensiveTrigger;
        bubbleParameters[PeepThoughtEventArgs.ThoughtType.InfoBoothCoverageHigh] = coverageTriggers.infoBoothCoverageCountTrigger;
        // High and low variants of each coverage thought share one interval, but each keeps its
        // own timestamp in lastFlaggedBubbleTime.
        bubbleParameters[PeepThoughtEventArgs.ThoughtType.InfoBoothCoverageLow] = coverageTriggers.infoBoothCoverageCountTrigger;
        bubbleParameters[PeepThoughtEventArgs.ThoughtType.MechanicBoothCoverageHigh] = coverageTriggers.mechaBoothCoverageCountTrigger;
        bubbleParameters[PeepThoughtEventArgs.ThoughtType.MechanicBoothCoverageLow] = coverageTriggers.mechaBoothCoverageCountTrigger;
        bubbleParameters[PeepThoughtEventArgs.ThoughtType.JanitorCoverageHigh] = coverageTriggers.janitorBoothCoverageCountTrigger;
        bubbleParameters[PeepThoughtEventArgs.ThoughtType.JanitorCoverageLow] = coverageTriggers.janitorBoothCoverageCountTrigger;
        bubbleParameters[PeepThoughtEventArgs.ThoughtType.EntertainerCoverageHigh] = coverageTriggers.entertainerBoothCoverageCountTrigger;
        bubbleParameters[PeepThoughtEventArgs.ThoughtType.EntertainerCoverageLow] = coverageTriggers.entertainerBoothCoverageCountTrigger;
        bubbleParameters[PeepThoughtEventArgs.ThoughtType.JanitorDirtyTrigger] = dirtyTriggers.dirtyCountTrigger;
        bubbleParameters[PeepThoughtEventArgs.ThoughtType.EntertainerFeedback] = entertainerTriggers.entertainerCountTrigger;
        bubbleParameters[PeepThoughtEventArgs.ThoughtType.ReachedMidLife] = midLifeTriggers.midLifeCountTrigger;
        bubbleParameters[PeepThoughtEventArgs.ThoughtType.DecidedToLeavePark] = endLifeTriggers.endLifeCountTrigger;

        // Capacity, quality and restaurant-balance thoughts each share one ratio-trigger value
        // across all their variants.
        bubbleParameters[PeepThoughtEventArgs.ThoughtType.NotEnoughResto] = capacityTriggers.capacityRatioTrigger;
        bubbleParameters[PeepThoughtEventArgs.ThoughtType.NotEnoughRide] = capacityTriggers.capacityRatioTrigger;
        bubbleParameters[PeepThoughtEventArgs.ThoughtType.NotEnoughToilet] = capacityTriggers.capacityRatioTrigger;
        bubbleParameters[PeepThoughtEventArgs.ThoughtType.BadFoodQuality] = qualityTriggers.qualityRatioTrigger;
        bubbleParameters[PeepThoughtEventArgs.ThoughtType.BadRideQuality] = qualityTriggers.qualityRatioTrigger;
        bubbleParameters[PeepThoughtEventArgs.ThoughtType.NotEnoughAsian] = restoBalanceTriggers.restoBalanceRatioTrigger;
        bubbleParameters[PeepThoughtEventArgs.ThoughtType.NotEnoughFastFood] = restoBalanceTriggers.restoBalanceRatioTrigger;
        bubbleParameters[PeepThoughtEventArgs.ThoughtType.NotEnoughHealthy] = restoBalanceTriggers.restoBalanceRatioTrigger;
        bubbleParameters[PeepThoughtEventArgs.ThoughtType.NotEnoughItalian] = restoBalanceTriggers.restoBalanceRatioTrigger;
        bubbleParameters[PeepThoughtEventArgs.ThoughtType.NotEnoughMexican] = restoBalanceTriggers.restoBalanceRatioTrigger;
        bubbleParameters[PeepThoughtEventArgs.ThoughtType.NotEnoughSweets] = restoBalanceTriggers.restoBalanceRatioTrigger;

        // Seeds the mid-life timestamp with a negative start offset. The loop below overwrites
        // every index from 0 to 48 except 11, so this value lasts only if ReachedMidLife converts
        // to 11 or lies outside that range.
        lastFlaggedBubbleTime[PeepThoughtEventArgs.ThoughtType.ReachedMidLife] = -midLifeTriggers.midLifeCounterStart;
        // Index 11 is left untouched by the seeding loop, so it keeps any timestamp already stored
        // for it.
        int noLastFlagNeededThoughtIndex = 11;
        RandomNumberGenerator randomNumberGenerator = RandomNumberGenerator.Instance;
        // Walks thought types by their numeric value from 48 down to 0, casting each int to the
        // enum.
        for (int thoughtIndex = 48; thoughtIndex >= 0; thoughtIndex--)
        {
            if (thoughtIndex == noLastFlagNeededThoughtIndex)
            {
                continue;
            }

            // Example: an offset of 12 stores -12, so with a 30-second interval the type is
            // eligible from Time.time of about 18 rather than 30.
            lastFlaggedBubbleTime[(PeepThoughtEventArgs.ThoughtType)thoughtIndex] = -randomNumberGenerator.Range(0, pbParameters.fillAtStartMaxValue);
        }
    }
    /// <summary>
    /// Returns true when the thought type may be shown now. It only reads state and does not start
    /// a cooldown; the caller must call SetLastFlaggedBubbleTime after showing the bubble.
    /// </summary>
    public bool ShouldFlagBubble(PeepThoughtEventArgs.ThoughtType thoughtType)
    {
        switch (thoughtType)
        {
            case PeepThoughtEventArgs.ThoughtType.BadFoodQuality:
            case PeepThoughtEventArgs.ThoughtType.BadRideQuality:
            case PeepThoughtEventArgs.ThoughtType.NotEnoughAsian:
            case PeepThoughtEventArgs.ThoughtType.NotEnoughFastFood:
            case PeepThoughtEventArgs.ThoughtType.NotEnoughSweets:
            case PeepThoughtEventArgs.ThoughtType.NotEnoughHealthy:
            case PeepThoughtEventArgs.ThoughtType.NotEnoughItalian:
            case PeepThoughtEventArgs.ThoughtType.NotEnoughMexican:
                // Quality and restaurant-balance thoughts are always refused while the player
                // level is 10 or below, whatever their cooldown.
                if (Evrivik.RCTM.Player.Account.Instance.PlayerLevel <= 10)
                {
                    return false;
                }
                break;
        }

        int bubbleIntervalBetweenShow;
        // Types with no entry, or with an interval of 0 or less, skip the time check and fall
        // through to true.
        if (bubbleParameters.TryGetValue(thoughtType, out bubbleIntervalBetweenShow) && bubbleIntervalBetweenShow > 0)
        {
            // Needs a timestamp for thoughtType; the Dictionary indexer throws
            // KeyNotFoundException if none is stored. Example: interval 30, last shown at 100.0,
            // Time.time 129.6 rounds to 30, so it returns true; at 129.4 it rounds to 29 and
            // returns false.
            int timeElapsed = Mathf.RoundToInt(Time.time - lastFlaggedBubbleTime[thoughtType]);
            return timeElapsed >= bubbleIntervalBetweenShow;
        }

        return true;
    }
    /// <summary>
    /// Uses one shared randomized interval instead of bubbleParameters, and rolls a new interval
    /// each time it returns true.
    /// </summary>
    public bool ShouldFlagPeepTrainBubble(PeepThoughtEventArgs.ThoughtType thoughtType)
    {
        if (currentPeepTrainTrigger == 0)
        {
            // Example: peepTrainTrigger 60 and peepTrainRandom 10 give bounds 50 and 70; the
            // integer Random.Range excludes the maximum, so rolls fall from 50 to 69.
            maxpeepTrainTrigger = peepTrainTriggers.peepTrainTrigger + peepTrainTriggers.peepTrainRandom;
            minPeepTrainTrigger = peepTrainTriggers.peepTrainTrigger - peepTrainTriggers.peepTrainRandom;
            // If the roll is 0 again, the next call rolls again; if it is negative, every call
            // returns true without rolling again.
            currentPeepTrainTrigger = UnityEngine.Random.Range(minPeepTrainTrigger, maxpeepTrainTrigger);
        }

        // Like ShouldFlagBubble, this reads lastFlaggedBubbleTime[thoughtType], which must already
        // hold that type.
        if (currentPeepTrainTrigger > 0)
        {
            int timeElapsed = Mathf.RoundToInt(Time.time - lastFlaggedBubbleTime[thoughtType]);
            if (timeElapsed >= currentPeepTrainTrigger)
            {
                // Re-rolls with the bounds stored at the first roll, so a change to
                // peepTrainTriggers after that roll has no effect here.
                currentPeepTrainTrigger = UnityEngine.Random.Range(minPeepTrainTrigger, maxpeepTrainTrigger);
                return true;
            }
            return false;
        }
        // Reached only when the rolled interval is negative.
        return true;
    }

    /// <summary>
    /// Records Time.time as the last show. Related thoughts share one timestamp, so showing any of
    /// them restarts the cooldown for the whole group.
    /// </summary>
    public void SetLastFlaggedBubbleTime(PeepThoughtEventArgs.ThoughtType thoughtType)
    {
        switch (thoughtType)
        {
            // The mid-life thought and the happiness-level thoughts all stamp the ReachedMidLife
            // entry, which ShouldFlagBubble reads with the mid-life interval.
            case PeepThoughtEventArgs.ThoughtType.ReachedMidLife:
            case PeepThoughtEventArgs.ThoughtType.ReachedEuphoric:
            case PeepThoughtEventArgs.ThoughtType.ReachedVeryHappy:
            case PeepThoughtEventArgs.ThoughtType.ReachedSlightlyHappy:
            case PeepThoughtEventArgs.ThoughtType.ReachedNeutral:
                lastFlaggedBubbleTime[PeepThoughtEventArgs.ThoughtType.ReachedMidLife] = Time.time;
                break;
            // Every reason for leaving the park stamps the single DecidedToLeavePark entry, which
            // is checked against the end-of-life interval.
            case PeepThoughtEventArgs.ThoughtType.DecidedToLeavePark:
            case PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkLowFun:
            case PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkLowHygiene:
            case PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkLowFood:
            case PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkEuphoric:
            case PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkVeryHappy:
            case PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkSlightlyHappy:
            case PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkNeutral:
                lastFlaggedBubbleTime[PeepThoughtEventArgs.ThoughtType.DecidedToLeavePark] = Time.time;
                break;
            // All other types keep their own timestamp; this assignment adds the key if seeding
            // missed it.
            default:
                lastFlaggedBubbleTime[thoughtType] = Time.time;
                break;
        }
    }
}
