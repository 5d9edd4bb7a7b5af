/*
 * Keeps running tallies of a park's capacity, fun, food, nausea, hygiene and decoration, next to
 * ceilings computed from the card databases. ParkStatistics holds the raw totals and derives
 * combined capacity and two averages from them. ParkStatisticsCalculator owns one instance and
 * updates it in small steps. CalculateMaxCapacityValues clears every numeric field before
 * rebuilding the maxima, so it has to run before any Add calls or their tallies are lost. Placing
 * and removing an entity moves capacity, connecting or disconnecting it moves fun, food, nausea
 * and hygiene, and a card upgrade applies per-level differences after one coroutine yield and then
 * dispatches a park-changed event.
 */
using System.Collections.Generic;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Cardulum;

/// <summary>
/// Plain holder of park totals. Each "current" field is a running sum kept by
/// ParkStatisticsCalculator, each "max" field is a ceiling filled by CalculateMaxCapacityValues,
/// and the combined and average fields are only refreshed when their Calculate method is called.
/// </summary>
public class ParkStatistics
{
    /// <summary>
    /// Stale after any change to the four current capacities until CalculateCurrentParkCapacity
    /// runs again.
    /// </summary>
    public float currentParkCapacity;
    public float maxParkCapacity;
    
    /// <summary>
    /// Capacity of placed bathrooms only; other utilities never add to it.
    /// </summary>
    public float currentToiletCapacity;
    public float maxToiletCapacity;
    /// <summary>
    /// Hygiene from bathrooms that are connected to the entrance; it is kept apart from the nausea
    /// and hygiene average.
    /// </summary>
    public float currentHygieneFromToilets;
    public float maxHygieneFromToilets;
    /// <summary>
    /// A fraction, divided by 100 in CalculateAverageNauseaAndHygiene, not a raw value.
    /// </summary>
    public float averageNauseaAndHygiene;
    /// <summary>
    /// Shared sum of ride nausea and restaurant hygiene from connected entities, so both feed one
    /// average.
    /// </summary>
    public float currentNauseaAndHygieneTotals;
    /// <summary>
    /// Number of values in currentNauseaAndHygieneTotals. It is a float, but it only ever moves by
    /// one and always alongside the total.
    /// </summary>
    public float nauseaAndHygieneCounter;
    
    /// <summary>
    /// Food from connected restaurants only.
    /// </summary>
    public float currentFood;
    public float maxFood;

    public float currentRestoCapacity;
    public float maxRestoCapacity;
    
    /// <summary>
    /// Fun from connected rides and connected shops, kept as separate sums.
    /// </summary>
    public float currentRideFun;
    public float currentShopFun;
    public float maxRideFun;
    public float maxShopFun;

    /// <summary>
    /// Counted when an entity is placed, whether or not it is connected; BYO coasters and flat
    /// rides both go into the ride figure.
    /// </summary>
    public float currentRideCapacity;
    public float currentShopCapacity;
    
    public float maxRideCapacity;
    public float maxShopCapacity;

    /// <summary>
    /// A fraction, divided by 100 in CalculateAverageDecorationValue.
    /// </summary>
    public float averageDecorationBonus;
    /// <summary>
    /// Sum of DecoValue from decorated bricks, plus decoration deltas from prop upgrades.
    /// </summary>
    public float currentDecorationBonus;
    /// <summary>
    /// Count of placed BYO coasters and flat rides, used as the divisor for the decoration average.
    /// </summary>
    public float influencableRideCount;
    
    /// <summary>
    /// ClearAllStatistics leaves this field as it is.
    /// </summary>
    public FoodTypeEnum lackOfDiversityFoodType;

    // Value components
    public ulong parkValue;

    /// <summary>
    /// Adds up the four current capacities; food, fun and hygiene are not part of it. Example:
    /// toilets 10, restaurants 20, rides 40 and shops 30 give 100.
    /// </summary>
    public void CalculateCurrentParkCapacity()
    {
        currentParkCapacity = currentToiletCapacity + currentRestoCapacity + currentRideCapacity + currentShopCapacity;
    }
    
    /// <summary>
    /// Same sum over the ceilings, so it is only meaningful after CalculateMaxCapacityValues has
    /// filled them.
    /// </summary>
    public void CalculateParkMaxCapacity()
    {
        maxParkCapacity = maxToiletCapacity + maxRestoCapacity + maxRideCapacity + maxShopCapacity;
    }
    
    /// <summary>
    /// Example: totals 300 over a counter of 4 gives 75, which is stored as 0.75.
    /// </summary>
    public void CalculateAverageNauseaAndHygiene()
    {
        // The guard avoids dividing by zero. When the counter is zero the previous average is kept
        // rather than reset, so after the last contributor disconnects the old value stays until
        // ClearAllStatistics.
        if (nauseaAndHygieneCounter > 0)
            averageNauseaAndHygiene = currentNauseaAndHygieneTotals / nauseaAndHygieneCounter / 100f;
    }

    /// <summary>
    /// Example: a decoration bonus of 150 over 3 rides gives 50, which is stored as 0.5.
    /// </summary>
    public void CalculateAverageDecorationValue()
    {
        // With no rides counted, the previous average is kept, as in
        // CalculateAverageNauseaAndHygiene.
        if (influencableRideCount > 0)
            averageDecorationBonus = currentDecorationBonus / influencableRideCount / 100f;
    }

    /// <summary>
    /// Zeroes every numeric field, current tallies included, so whoever calls it has to rebuild
    /// both maxima and current sums.
    /// </summary>
    public void ClearAllStatistics()
    {
        currentParkCapacity = 0;
        maxParkCapacity = 0;

        currentToiletCapacity = 0;
        maxToiletCapacity = 0;
        currentHygieneFromToilets = 0;
        maxHygieneFromToilets = 0;
        averageNauseaAndHygiene = 0;
        currentNauseaAndHygieneTotals = 0;
        nauseaAndHygieneCounter = 0;

        currentFood = 0;
        maxFood = 0;
        
        currentRestoCapacity = 0;
        maxRestoCapacity = 0;

        currentRideFun = 0;
        currentShopFun = 0;
        maxRideFun = 0;
        maxShopFun = 0;
        
        currentRideCapacity = 0;
        currentShopCapacity = 0;
        maxRideCapacity = 0;
        maxShopCapacity = 0;
        
        averageDecorationBonus = 0;
        currentDecorationBonus = 0;
        influencableRideCount = 0;

        parkValue = 0;
    }
}

/// <summary>
/// Turns park events into additions and subtractions on its ParkStatistics. Each Add method has a
/// Remove counterpart that reads the same card type and the entity's current level, so a matched
/// pair brings the totals back to where they started.
/// </summary>
public class ParkStatisticsCalculator
{
    /// <summary>
    /// Replacing this instance discards every tally built up so far.
    /// </summary>
    public ParkStatistics parkStatistics;

    public ParkStatisticsCalculator()
    {
        parkStatistics = new ParkStatistics();
    }

    /// <summary>
    /// Rebuilds the ceilings from three card databases, treating each card as placed as many times
    /// as its placement limit allows and evaluating it with a level argument of 100.
    /// </summary>
    public void CalculateMaxCapacityValues()
    {
        // Clearing first stops repeated calls from doubling the maxima, but it also wipes current
        // tallies made by earlier Add calls.
        parkStatistics.ClearAllStatistics();

        // One out variable is reused for capacity, excitement, fun and food. It is read only right
        // after a call that returned true.
        int maxTotalCapacityWithLevel = 0;
        int entityCount = 0;
        
        List<CollectiblePEData> collectableCardDatabase = CardDatabase.CollectibleDatabase;
        // A null database is skipped, so that category simply adds nothing to the maxima.
        if (collectableCardDatabase != null)
        {
            int cardDataCount = collectableCardDatabase.Count;
            for (int i = 0; i < cardDataCount; i++)
            {
                CollectiblePEData parkStat = collectableCardDatabase[i];
                // Only cards whose seasonal filter is None count toward the ceilings.
                if (parkStat.seasonal == FilterEnum.None)
                {
                    // Card types other than FlatRide, Shop and Resto in this database add nothing.
                    switch (parkStat.cardType)
                    {
                        case CardTypeEnum.FlatRide:
                            // The type check is needed because Excitement is called on RideData,
                            // not on the base card data.
                            if (parkStat is RideData rideData)
                            {
                                // The last entry of placingLimitation is used as the number of
                                // copies, so each card needs a non-empty array here.
                                entityCount = parkStat.placingLimitation[parkStat.placingLimitation.Length - 1];
                                // Example: a capacity of 20 at level argument 100 with a limit of
                                // 3 adds 60. If the call returns false, the ceiling is left
                                // unchanged.
                                if (parkStat.MaxCapacity(100, out maxTotalCapacityWithLevel))
                                {
                                    parkStatistics.maxRideCapacity += (maxTotalCapacityWithLevel * entityCount);
                                }
                                
                                if (rideData.Excitement(100, out maxTotalCapacityWithLevel))
                                {
                                    parkStatistics.maxRideFun += (maxTotalCapacityWithLevel * entityCount);
                                }
                            }
                            break;
                        case CardTypeEnum.Shop:
                            // Same pattern as rides, with shop capacity and ShopData.Fun feeding
                            // the shop ceilings.
                            if (parkStat is ShopData shopData)
                            {
                                entityCount = parkStat.placingLimitation[parkStat.placingLimitation.Length - 1];
                                if (parkStat.MaxCapacity(100, out maxTotalCapacityWithLevel))
                                {
                                    parkStatistics.maxShopCapacity += (maxTotalCapacityWithLevel * entityCount);
                                }
                                
                                if (shopData.Fun(100, out maxTotalCapacityWithLevel))
                                {
                                    parkStatistics.maxShopFun += (maxTotalCapacityWithLevel * entityCount);
                                }
                            }
                            break;
                        case CardTypeEnum.Resto:
                            // Same pattern, with restaurant capacity and RestoData.Food feeding
                            // the restaurant and food ceilings.
                            if (parkStat is RestoData restoData)
                            {
                                entityCount = parkStat.placingLimitation[parkStat.placingLimitation.Length - 1];
                                if (parkStat.MaxCapacity(100, out maxTotalCapacityWithLevel))
                                {
                                    parkStatistics.maxRestoCapacity += (maxTotalCapacityWithLevel * entityCount);
                                }
                                
                                if (restoData.Food(100, out maxTotalCapacityWithLevel))
                                {
                                    parkStatistics.maxFood += (maxTotalCapacityWithLevel * entityCount);
                                }
                            }
                            break;
                    }
                }
            }
        }

        // BYO coasters have no seasonal check. Their capacity is read as a value without a level,
        // while excitement comes from BaseSet at level argument 100.
        List<BYOCoasterData> byoCoasterData = CardDatabase.BYOCoasterDatabase;
        if (byoCoasterData != null)
        {
            int count = byoCoasterData.Count;
            for (int i = 0; i < byoCoasterData.Count; i++)
            {
                BYOCoasterData parkStat = byoCoasterData[i];
                entityCount = parkStat.placingLimitation[parkStat.placingLimitation.Length - 1];
                // Example: a coaster capacity of 24 with a limit of 2 adds 48 to the ride ceiling.
                parkStatistics.maxRideCapacity += (parkStat.MaxCapacity * entityCount);

                if (parkStat.BaseSet.Excitement(100, out maxTotalCapacityWithLevel))
                {
                    parkStatistics.maxRideFun += (maxTotalCapacityWithLevel * entityCount);
                }
            }
        }

        // Toilet ceilings come from this database only, again limited to non-seasonal entries.
        List<BathroomData> toiletCollectibleDatabase = CardDatabase.BathroomDatabase;
        if (toiletCollectibleDatabase != null)
        {
            int count = toiletCollectibleDatabase.Count;
            for (int i = 0; i < count; i++)
            {
                BathroomData parkStat = toiletCollectibleDatabase[i];
                if (parkStat.seasonal == FilterEnum.None)
                {
                    entityCount = parkStat.placingLimitation[parkStat.placingLimitation.Length - 1];
                    if (parkStat.MaxCapacity(100, out maxTotalCapacityWithLevel))
                    {
                        parkStatistics.maxToiletCapacity += (maxTotalCapacityWithLevel * entityCount);
                    }

                    // Hygiene uses the same copy count, so 5 hygiene with a limit of 4 adds 20.
                    if (parkStat.Hygiene(100, out maxTotalCapacityWithLevel))
                    {
                        parkStatistics.maxHygieneFromToilets += (maxTotalCapacityWithLevel * entityCount);
                    }
                }
            }
        }

        // Only the four capacity ceilings are combined; fun, food and hygiene ceilings stay
        // separate.
        parkStatistics.CalculateParkMaxCapacity();
    }

    /// <summary>
    /// Called when an entity is placed. It adds only capacity at the entity's level, because fun,
    /// food, nausea and hygiene enter through ModifyConnectedState when the entity connects.
    /// </summary>
    public void AddParkEntityCapacity(ParkEntity parkEntity)
    {
        int data = 0;
        CardTypeEnum parkEntityCardType = parkEntity.parkEntityData.cardType;

        switch (parkEntityCardType)
        {
            case CardTypeEnum.BYO:
            case CardTypeEnum.FlatRide:
                // If MaxCapacity returns false, no capacity is added, but the ride is still
                // counted below.
                if (parkEntity.MaxCapacity(parkEntity.Level, out data))
                {
                    parkStatistics.currentRideCapacity += data;
                }
                // This count rises regardless of capacity, matching the unconditional decrement in
                // RemoveParkEntity.
                parkStatistics.influencableRideCount++;
                break;
            case CardTypeEnum.Resto:
                if (parkEntity.MaxCapacity(parkEntity.Level, out data))
                {
                    parkStatistics.currentRestoCapacity += data;
                }
                break;
            case CardTypeEnum.Shop:
                if (parkEntity.MaxCapacity(parkEntity.Level, out data))
                {
                    parkStatistics.currentShopCapacity += data;
                }
                break;
            case CardTypeEnum.Utilities:
                // Utilities that are not bathrooms only trigger the recalculation below.
                if (parkEntity.parkEntityData is BathroomData && parkEntity.MaxCapacity(parkEntity.Level, out data))
                {
                    parkStatistics.currentToiletCapacity += data;
                }
                break;
        }

        // The averages are refreshed too, because influencableRideCount changed. Example: a bonus
        // of 150 over 2 rides (0.75) becomes 0.5 once a third ride is placed.
        parkStatistics.CalculateCurrentParkCapacity();
        parkStatistics.CalculateAverageNauseaAndHygiene();
        parkStatistics.CalculateAverageDecorationValue();
    }

    /// <summary>
    /// Must be matched by RemoveDecorationValueForEntity with the same DecoValue, or the sum
    /// drifts.
    /// </summary>
    public void AddDecorationValueForEntity(DecoratedBrick decoratedBrick)
    {
        parkStatistics.currentDecorationBonus += decoratedBrick.DecoValue;
        parkStatistics.CalculateAverageDecorationValue();
    }

    /// <summary>
    /// Reverses AddParkEntityCapacity. For an entity whose ConnectedToEntrance is true, it also
    /// subtracts the connection-only stats itself, so also calling ModifyConnectedState with false
    /// for the same removal would subtract them twice.
    /// </summary>
    public void RemoveParkEntity(ParkEntity parkEntity)
    {
        CardTypeEnum parkEntityCardType = parkEntity.parkEntityData.cardType;

        int parkDataMaxCapacity = 0;
        int parkDataStat = 0;
        switch (parkEntityCardType)
        {
            case CardTypeEnum.BYO:
            case CardTypeEnum.FlatRide:
                // Uses the entity's current level; earlier upgrades were already folded in as
                // deltas by OnCardUpgradedCoroutine, so the amount removed matches what is held.
                if (parkEntity.MaxCapacity(parkEntity.Level, out parkDataMaxCapacity))
                {
                    parkStatistics.currentRideCapacity -= parkDataMaxCapacity;
                }

                // Fun and nausea were only added while connected, so they are only taken back in
                // that case.
                if (parkEntity.ConnectedToEntrance)
                {
                    if(parkEntity.Excitement(parkEntity.Level, out parkDataStat))
                    {
                        parkStatistics.currentRideFun -= parkDataStat;
                    }

                    if (parkEntity.Nausea(parkEntity.Level, out parkDataStat))
                    {
                        parkStatistics.currentNauseaAndHygieneTotals -= parkDataStat;
                        // The counter is decremented together with the total to keep the nausea
                        // and hygiene average consistent.
                        parkStatistics.nauseaAndHygieneCounter--;
                    }
                }

                // Decremented unconditionally, mirroring the unconditional increment on placement.
                parkStatistics.influencableRideCount--;
                break;
            case CardTypeEnum.Resto:
                if (parkEntity.MaxCapacity(parkEntity.Level, out parkDataMaxCapacity))
                {
                    parkStatistics.currentRestoCapacity -= parkDataMaxCapacity;
                }

                if (parkEntity.ConnectedToEntrance)
                {
                    // A resto card whose data is not RestoData loses only its capacity here.
                    RestoData restoData = parkEntity.parkEntityData as RestoData;
                    if (restoData != null)
                    {
                        if (restoData.Food(parkEntity.Level, out parkDataStat))
                        {
                            parkStatistics.currentFood -= parkDataStat;
                        }

                        if (restoData.Hygiene(parkEntity.Level, out parkDataStat))
                        {
                            parkStatistics.currentNauseaAndHygieneTotals -= parkDataStat;
                            parkStatistics.nauseaAndHygieneCounter--;
                        }
                    }
                }
                break;
            case CardTypeEnum.Shop:
                if (parkEntity.MaxCapacity(parkEntity.Level, out parkDataMaxCapacity))
                {
                    parkStatistics.currentShopCapacity -= parkDataMaxCapacity;
                }
                if (parkEntity.ConnectedToEntrance)
                {
                    if (parkEntity.parkEntityData is ShopData shopData && shopData.Fun(parkEntity.Level, out parkDataStat))
                    {
                        parkStatistics.currentShopFun -= parkDataStat;
                    }
                }
                break;
            case CardTypeEnum.Utilities:
                // Non-bathroom utilities added no capacity on placement, so nothing is subtracted
                // for them.
                if (parkEntity.parkEntityData is BathroomData)
                {
                    if (parkEntity.MaxCapacity(parkEntity.Level, out parkDataMaxCapacity))
                    {
                        parkStatistics.currentToiletCapacity -= parkDataMaxCapacity;
                    }
                    if (parkEntity.ConnectedToEntrance)
                    {
                        if (parkEntity.parkEntityData is BathroomData bathroomData && bathroomData.Hygiene(parkEntity.Level, out parkDataStat))
                        {
                            parkStatistics.currentHygieneFromToilets -= parkDataStat;
                        }
                    }
                }
                break;
        }

        // If the counter reaches zero here, the nausea and hygiene average keeps its last value.
        parkStatistics.CalculateCurrentParkCapacity();
        parkStatistics.CalculateAverageNauseaAndHygiene();
        parkStatistics.CalculateAverageDecorationValue();
    }

    public void RemoveDecorationValueForEntity(DecoratedBrick decoratedBrick)
    {
        parkStatistics.currentDecorationBonus -= decoratedBrick.DecoValue;
        parkStatistics.CalculateAverageDecorationValue();
    }

    /// <summary>
    /// Returns at once; the statistics change only when the coroutine resumes.
    /// </summary>
    public void OnCardUpgraded(OwnedCard card)
    {
        Copper.Utils.CoroutineRunner.RunCoroutine(OnCardUpgradedCoroutine(card));
    }

    /// <summary>
    /// Applies the difference between the card's new level and the level below it to every matching
    /// placed entity, then recomputes the derived figures and announces the change.
    /// </summary>
    public System.Collections.IEnumerator OnCardUpgradedCoroutine(OwnedCard card)
    {
        // Nothing below runs until the runner resumes the coroutine after this yield, so
        // statistics read in between still reflect the old level.
        yield return null;

        int previousLevelValue = 0;
        int newLevelValue = 0;

        // The branches are tested in order and only the first matching data type is handled; other
        // card data changes nothing but still triggers the recalculation and event.
        if (card.entityData is BathroomData)
        {
            List<ParkEntity> toilets = ParkManager.currentPark.GetParkEntitiesByType( CardTypeEnum.Utilities );

            if(toilets != null)
            {
                // Every bathroom in the park is adjusted, with no identificationName match, unlike
                // the ride, resto, shop and prop branches.
                foreach (ParkEntity parkEntity in toilets)
                {
                    if (!(parkEntity.parkEntityData is BathroomData))
                        continue;
                    
                    // Both lookups must succeed. Example: capacity 24 at the new level and 20 at
                    // the previous one adds 4 per bathroom.
                    if (parkEntity.MaxCapacity(card.Level, out newLevelValue) && parkEntity.MaxCapacity(card.Level - 1, out previousLevelValue))
                    {
                        parkStatistics.currentToiletCapacity += newLevelValue - previousLevelValue;
                    }

                    // Hygiene is adjusted only for connected bathrooms, because only they
                    // contributed it through ModifyConnectedState.
                    if (parkEntity.ConnectedToEntrance)
                    {
                        if(parkEntity.parkEntityData is BathroomData bathroomData && bathroomData.Hygiene(card.Level, out newLevelValue) && bathroomData.Hygiene(card.Level - 1, out previousLevelValue))
                        {
                            parkStatistics.currentHygieneFromToilets += newLevelValue - previousLevelValue;
                        }
                    }
                }
            }
        }
        else if (card.entityData is RideData)
        {
            List<ParkEntity> rides = ParkManager.currentPark.GetAllRides();

            if(rides != null)
            {
                foreach (ParkEntity parkEntity in rides)
                {
                    // Only rides built from the upgraded card are adjusted.
                    if (parkEntity.parkEntityData.identificationName == card.entityData.identificationName)
                    {
                        if (parkEntity.MaxCapacity(card.Level, out newLevelValue) && parkEntity.MaxCapacity(card.Level - 1, out previousLevelValue))
                        {
                            parkStatistics.currentRideCapacity += newLevelValue - previousLevelValue;
                        }

                        if (parkEntity.ConnectedToEntrance)
                        {
                            if(parkEntity.Excitement(card.Level, out newLevelValue) && parkEntity.Excitement(card.Level - 1, out previousLevelValue))
                            {
                                parkStatistics.currentRideFun += newLevelValue - previousLevelValue;
                            }

                            // The counter is left alone because the ride is already counted.
                            // Example: nausea 30 to 36 adds 6, moving totals of 300 over 4 from an
                            // average of 0.75 to 0.765.
                            if (parkEntity.Nausea(card.Level, out newLevelValue) && parkEntity.Nausea(card.Level - 1, out previousLevelValue))
                            {
                                parkStatistics.currentNauseaAndHygieneTotals += newLevelValue - previousLevelValue;
                            }
                        }
                    }
                }
            }
        }
        else if (card.entityData is RestoData)
        {
            List<ParkEntity> restos = ParkManager.currentPark.GetParkEntitiesByType(CardTypeEnum.Resto);

            if(restos != null)
            {
                foreach (ParkEntity parkEntity in restos)
                {
                    // Entities of resto type without RestoData are skipped, since the Food and
                    // Hygiene calls need it.
                    if (!(parkEntity.parkEntityData is RestoData restoData))
                        continue;

                    if (parkEntity.parkEntityData.identificationName == card.entityData.identificationName)
                    {
                        if (parkEntity.MaxCapacity(card.Level, out newLevelValue) && parkEntity.MaxCapacity(card.Level - 1, out previousLevelValue))
                        {
                            parkStatistics.currentRestoCapacity += newLevelValue - previousLevelValue;
                        }

                        if (parkEntity.ConnectedToEntrance)
                        {
                            if(restoData.Food(card.Level, out newLevelValue) && restoData.Food(card.Level - 1, out previousLevelValue))
                            {
                                parkStatistics.currentFood += newLevelValue - previousLevelValue;
                            }

                            if(restoData.Hygiene(card.Level, out newLevelValue) && restoData.Hygiene(card.Level - 1, out previousLevelValue))
                            {
                                parkStatistics.currentNauseaAndHygieneTotals += newLevelValue - previousLevelValue;
                            }
                        }
                    }
                }
            }
        }
        else if (card.entityData is ShopData)
        {
            List<ParkEntity> shops = ParkManager.currentPark.GetParkEntitiesByType(CardTypeEnum.Shop);

            if(shops != null)
            {
                foreach (ParkEntity parkEntity in shops)
                {
                    // shopData is read only after ConnectedToEntrance is found true, so the Fun
                    // calls run only for connected shops.
                    ShopData shopData = parkEntity.parkEntityData as ShopData;

                    if (parkEntity.parkEntityData.identificationName == card.entityData.identificationName)
                    {
                        if (parkEntity.MaxCapacity(card.Level, out newLevelValue) && parkEntity.MaxCapacity(card.Level - 1, out previousLevelValue))
                        {
                            parkStatistics.currentShopCapacity += newLevelValue - previousLevelValue;
                        }

                        if (parkEntity.ConnectedToEntrance && shopData.Fun(card.Level, out newLevelValue) && shopData.Fun(card.Level - 1, out previousLevelValue))
                        {
                            parkStatistics.currentShopFun += newLevelValue - previousLevelValue;
                        }
                    }
                }
            }
        }
        else if (card.entityData is PropData)
        {
            List<ParkEntity> props = ParkManager.currentPark.GetParkEntitiesByType(CardTypeEnum.Prop);

            if(props != null)
            {
                foreach (ParkEntity parkEntity in props)
                {
                    if (parkEntity.parkEntityData.identificationName == card.entityData.identificationName)
                    {
                        // The prop's influence brick lists the entities it decorates; a prop
                        // without one adds nothing.
                        InfluenceBrick propInfluenceBrick= parkEntity.construction.GetBrick<InfluenceBrick>();
                        PropData propData = parkEntity.parkEntityData as PropData;
                        // Levels here come from the prop entity rather than from card.Level.
                        if (propInfluenceBrick != null && propData != null
                            && propData.Decoration(parkEntity.Level, out newLevelValue) && propData.Decoration(parkEntity.Level - 1, out previousLevelValue))
                        {
                            List<ParkEntity> influencedEntities = propInfluenceBrick.GetListOfInfluencedEntities();
                            int influenceCount = influencedEntities.Count;
                            // Example: decoration 5 to 8 gives a bonus of 3; with three influenced
                            // entities, two of which have a DecoratedBrick, the sum grows by 6.
                            int newBonus = newLevelValue - previousLevelValue;
                            for (int i = 0; i < influenceCount; i++)
                            {
                                // Only influenced entities that carry a DecoratedBrick receive the
                                // bonus.
                                DecoratedBrick influenceReceiver = influencedEntities[i].construction.GetBrick <DecoratedBrick>();
                                if (influenceReceiver != null)
                                {
                                    parkStatistics.currentDecorationBonus += newBonus;
                                }
                            }
                        }
                    }
                }
            }
        }

        // The derived values are refreshed before the event, so listeners read up-to-date totals.
        parkStatistics.CalculateCurrentParkCapacity();
        parkStatistics.CalculateAverageNauseaAndHygiene();
        parkStatistics.CalculateAverageDecorationValue();

        // No single entity is named as changed; the event asks for a server save but not a world
        // save.
        ParkChangedEventParameter eventParam = default(ParkChangedEventParameter);
        eventParam.parkEntiyChanged = null;
        eventParam.shouldCauseServerSave = true;
        eventParam.shouldSaveWorld = false;
        EventSystem.Dispatch<ParkEditorEvent>(ParkEditorEvent.ParkChanged, eventParam);
    }

    /// <summary>
    /// Adds (when connected is true) or subtracts an entity's connection-only stats at its current
    /// level. Calls must alternate for each entity, or fun, food and the nausea counter drift.
    /// </summary>
    public void ModifyConnectedState(ParkEntity parkEntity, bool connected)
    {
        int dataResult = 0;

        switch (parkEntity.parkEntityData.cardType)
        {
            case CardTypeEnum.BYO:
                // BYO coasters use the Excitement value directly, without a level and without
                // nausea.
                if (parkEntity.parkEntityData is BYOCoasterData data)
                {
                    if (connected)
                    {
                        parkStatistics.currentRideFun += data.Excitement;
                    }
                    else
                    {
                        parkStatistics.currentRideFun -= data.Excitement;
                    }
                }
                break;
            case CardTypeEnum.FlatRide:
                if (parkEntity.Excitement(parkEntity.Level, out dataResult))
                {
                    if (connected)
                    {
                        parkStatistics.currentRideFun += dataResult;
                    }
                    else
                    {
                        parkStatistics.currentRideFun -= dataResult;
                    }
                }

                // Each successful nausea lookup changes the total and the counter together, so the
                // average stays a true mean.
                if (parkEntity.Nausea(parkEntity.Level, out dataResult))
                {
                    if (connected)
                    {
                        parkStatistics.currentNauseaAndHygieneTotals += dataResult;
                        parkStatistics.nauseaAndHygieneCounter++;
                    }
                    else
                    {
                        parkStatistics.currentNauseaAndHygieneTotals -= dataResult;
                        parkStatistics.nauseaAndHygieneCounter--;
                    }
                }
                break;
            case CardTypeEnum.Resto:
                // Restaurant hygiene goes into the shared nausea and hygiene total, not into
                // toilet hygiene.
                if (parkEntity.parkEntityData is RestoData restoData)
                {
                    if (restoData.Food(parkEntity.Level, out dataResult))
                    {
                        if (connected)
                        {
                            parkStatistics.currentFood += dataResult;
                        }
                        else
                        {
                            parkStatistics.currentFood -= dataResult;
                        }
                    }

                    if (restoData.Hygiene(parkEntity.Level, out dataResult))
                    {
                        if (connected)
                        {
                            parkStatistics.currentNauseaAndHygieneTotals += dataResult;
                            parkStatistics.nauseaAndHygieneCounter++;
                        }
                        else
                        {
                            parkStatistics.currentNauseaAndHygieneTotals -= dataResult;
                            parkStatistics.nauseaAndHygieneCounter--;
                        }
                    }
                }
                break;
            case CardTypeEnum.Shop:
                if (parkEntity.parkEntityData is ShopData shopData && shopData.Fun(parkEntity.Level, out dataResult))
                {
                    if (connected)
                    {
                        parkStatistics.currentShopFun += dataResult;
                    }
                    else
                    {
                        parkStatistics.currentShopFun -= dataResult;
                    }
                }
                break;
            case CardTypeEnum.Utilities:
                // Only bathrooms contribute toilet hygiene; other utilities are ignored.
                if (parkEntity.parkEntityData is BathroomData)
                {
                    if (parkEntity.parkEntityData is BathroomData bathroomData && bathroomData.Hygiene(parkEntity.Level, out dataResult))
                    {
                        if (connected)
                        {
                            parkStatistics.currentHygieneFromToilets += dataResult;
                        }
                        else
                        {
                            parkStatistics.currentHygieneFromToilets -= dataResult;
                        }
                    }
                }
                break;
        }

        // Capacity does not change on connection, so only the two averages are refreshed.
        parkStatistics.CalculateAverageNauseaAndHygiene();
        parkStatistics.CalculateAverageDecorationValue();
    }
}
