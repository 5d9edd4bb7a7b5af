/*
 * Estimates, from park-wide statistics, coverage figures and tuning values, how satisfied guests
 * would be with food, fun and hygiene and how many guests the park would draw. For each building
 * it also estimates load, guests per hour, satisfaction and cash flow. Initialize loads the tuning
 * values and fetches the coverage system, and every calculation reads both. CalculatePeepLoad adds
 * each building's capacity-weighted price ratio to two running sums;
 * ResetValuesForNewPresimCalculation clears them and SetupPriceBonuses turns them into averages
 * that scale the fun and food scores. Park satisfaction averages the three category scores,
 * ComputePeepValues turns it into a guest count, and CalculateCashFlowOnEntity reads the hourly
 * guest figure that CalculatePeepLoad writes on the brick.
 */
using System;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Coverage;
using Evrivik.RCTM.Debugging;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Social;
using UnityEngine;

namespace Evrivik.RCTM.AI
{
    public class PresimCalculator
    {
        public const float TEMP_TOILET_COVERAGE = 0.75f;
        public const float TEMP_FOOD_COVERAGE = 0.75f;
        /// <summary>
        /// Passed as the level argument to the per-type value lookups, so a building's value at its
        /// own level can be compared with its value at this reference level.
        /// </summary>
        private const int MAX_LEVEL_CHECK = 100;

        /// <summary>
        /// Set only by Initialize; the calculation methods dereference this and the parameters, so
        /// they throw until Initialize has run.
        /// </summary>
        private CoverageSystem coverageSystem;
        private PresimParameters parameters;
        
        // The resto price bonus scores
        private float restoPriceBonus;
        
        // The ride price bonus scores
        private float rideAndShopPriceBonus;

        private float minimumPeepsToSpawn;
        private float maximumPeepsToSpawn;

        public PresimCalculator()
        {

        }

        /// <summary>
        /// Builds fresh tuning parameters from the database on each call, so calling it again
        /// replaces the lists in use.
        /// </summary>
        public void Initialize()
        {
            parameters = new PresimParameters();
            parameters.InitializeParametersFromDB();
            coverageSystem = CoverageSystem.Instance();
        }

        /// <summary>
        /// Clears only the two price sums. CalculatePeepLoad adds to them without resetting, so
        /// skipping this before a new pass carries the previous pass's totals forward.
        /// </summary>
        public void ResetValuesForNewPresimCalculation()
        {
            restoPriceBonus = 0;
            rideAndShopPriceBonus = 0;
        }

        public void SetupPriceBonuses()
        {
            // Each valid resto added priceRatio * capacity in CalculatePeepLoad, so dividing by
            // capacity gives a capacity-weighted mean ratio. For example, restos of capacity 10
            // and 30 with ratios 1.0 and 0.8 sum to 34, and with a resto capacity of 40 the mean
            // is 0.85.
            restoPriceBonus = restoPriceBonus / ParkManager.currentPark.ParkStatistics.currentRestoCapacity;
            // With no restos the sum and the capacity are both 0, 0/0 is NaN, and the bonus
            // becomes 0, which zeroes the main term of the food score.
            if (float.IsNaN(restoPriceBonus))
            {
                restoPriceBonus = 0;
            }
            // Rides and shops share one sum, which is divided by their combined capacity.
            rideAndShopPriceBonus = rideAndShopPriceBonus / (ParkManager.currentPark.ParkStatistics.currentRideCapacity + ParkManager.currentPark.ParkStatistics.currentShopCapacity);
            if (float.IsNaN(rideAndShopPriceBonus))
            {
                rideAndShopPriceBonus = 0;
            }
        }

        public void WriteToFile(PresimulationResults presimResults)
        {
        }

        /// <summary>
        /// Reads the three category scores, so it must run after the food, fun and hygiene methods.
        /// Each score is in 0..100, so the mean is too: 60, 90 and 30 give 60.
        /// </summary>
        public void CalculateParkSatisfaction(ref PresimulationResults presimResult)
        {
            presimResult.parkSatisfaction = (presimResult.foodSatisfaction + presimResult.funSatisfaction + presimResult.hygieneSatisfaction) / 3.0f;
        }

        public void CalculateFunSatisfaction(ref PresimulationResults presimResult)
        {

            PresimParameters.AdjustmentValues rideValues = parameters.adjustmentValues[(int)PresimParameters.AdjustmentIndex.Ride];
            PresimParameters.AdjustmentValues shopValues = parameters.adjustmentValues[(int)PresimParameters.AdjustmentIndex.Shop];
            PresimParameters.AdjustmentBonusValues ridesDecoValues = parameters.bonusValues[(int)PresimParameters.AdjustmentBonusTypesIndex.DecoSatisfaction];
            PresimParameters.AdjustmentBonusValues entertainerValues = parameters.bonusValues[(int)PresimParameters.AdjustmentBonusTypesIndex.Entertainer];
            PresimParameters.AdjustmentBonusValues infoboothValues = parameters.bonusValues[(int)PresimParameters.AdjustmentBonusTypesIndex.InfoBooth];

            float parkCapacity = ParkManager.currentPark.ParkStatistics.currentParkCapacity;
            float maxParkCapacity = ParkManager.currentPark.ParkStatistics.maxParkCapacity;
            // Ride and shop fun per unit of current park capacity, divided by the tuned maximum
            // fun per unit of maximum park capacity; needAdjustment scales the maxima.
            float fun = (ParkManager.currentPark.ParkStatistics.currentRideFun + ParkManager.currentPark.ParkStatistics.currentShopFun) / parkCapacity
                                                                                       / ((ParkManager.currentPark.ParkStatistics.maxRideFun * rideValues.needAdjustment
                                                                                           + ParkManager.currentPark.ParkStatistics.maxShopFun * shopValues.needAdjustment)/ maxParkCapacity);
            // The same ratio for ride and shop capacity, with capacityAdjustment scaling the
            // maxima.
            float load = (ParkManager.currentPark.ParkStatistics.currentRideCapacity + ParkManager.currentPark.ParkStatistics.currentShopCapacity) / parkCapacity / (
                                (ParkManager.currentPark.ParkStatistics.maxRideCapacity * rideValues.capacityAdjustment
                                 + ParkManager.currentPark.ParkStatistics.maxShopCapacity * shopValues.capacityAdjustment) / maxParkCapacity);
            // For example, fun 0.5 and load 0.7 with a scalingAdjustment of 1.2 give a base score
            // of 1.0. A NaN from a 0/0 division becomes 0 before the value is clamped to 0..1.
            float baseScore = (fun + load) / rideValues.scalingAdjustment;
            if (float.IsNaN(baseScore))
            {
                baseScore = 0;
            }

            if (baseScore > 1)
            {
                baseScore = 1;
            }
            else if (baseScore < 0)
            {
                baseScore = 0;
            }
            float coverage;

            float flatRidesAndCoasterCoverage = coverageSystem.GetCoverageForType(CoverageSystem.CoverageType.AllFlatRidesAndCoasters);
            float shopCoverage = coverageSystem.GetCoverageForType(CoverageSystem.CoverageType.Shops);
            // On water parks only flat rides/coasters and shops count, weighted 4 to 1: coverages
            // of 0.5 and 1.0 give (2 + 1) / 5 = 0.6.
            if (SystemManager.IsPlayingWaterPark()) // this is for Water Parks
            {
                coverage = (4 * flatRidesAndCoasterCoverage + shopCoverage) / 5;
            }
            else
            {
                float juniorCoverage = coverageSystem.GetCoverageForType(CoverageSystem.CoverageType.JuniorRides);
                // Family and thrill coverage come from the coverage system only when the card
                // inventory owns those ride types. Otherwise the database initial value for that
                // type is used, so unowned types still count toward the five-way mean.
                float familyRidesCoverage = CardInventory.Instance.OwnsFamilyRides ? coverageSystem.GetCoverageForType(CoverageSystem.CoverageType.FamilyRides) : parameters.initialCoverageValues[(int)PresimParameters.InitialCoverageValueEnum.Family].value;
                float thrillRidesCoverage = CardInventory.Instance.OwnsThrillRides ? coverageSystem.GetThrillAndCoasterCoverage() : parameters.initialCoverageValues[(int)PresimParameters.InitialCoverageValueEnum.Thrill].value;
                coverage = (flatRidesAndCoasterCoverage + juniorCoverage + familyRidesCoverage + thrillRidesCoverage + shopCoverage) / 5;
            }

            // The decoration bonus, like the info booth and entertainer terms below, is added
            // after the coverage and price scaling, so low coverage or poor prices do not reduce
            // it.
            float decoBonus = ParkManager.currentPark.ParkStatistics.averageDecorationBonus * ridesDecoValues.bonus;

            float infoBoothCoverage = coverageSystem.GetCoverageForType(CoverageSystem.CoverageType.Infobooth);
            // A coverage of -1 yields no bonus; any other value is scaled by the tuned bonus.
            if (infoBoothCoverage == -1)
            {
                infoBoothCoverage = 0f;
            }
            infoBoothCoverage *= infoboothValues.bonus;

            float entertainerCoverage = coverageSystem.GetCoverageForType(CoverageSystem.CoverageType.Entertainer);
            if (entertainerCoverage == -1)
            {
                entertainerCoverage = 0f;
            }
            else
            {
                entertainerCoverage *= entertainerValues.bonus;
            }

            // coverageAdjustment is the share of the base score kept at zero coverage. With
            // coverageAdjustment 0.4 and coverage 0.5 the multiplier is 0.4 + 0.5 * 0.6 = 0.7, so
            // a base of 1.0 and a price average of 0.9 give 0.63 before the flat bonuses.
            baseScore = (baseScore * (rideValues.coverageAdjustment + (coverage * (1f - rideValues.coverageAdjustment))) * rideAndShopPriceBonus) + decoBonus + infoBoothCoverage + entertainerCoverage;
            // The flat bonuses can take the sum outside 0..1, so it is clamped again, and NaN
            // becomes 0.
            if (baseScore < 0 || float.IsNaN(baseScore))
            {
                baseScore = 0;
            }
            else if (baseScore > 1)
            {
                baseScore = 1;
            }

            // Stored on the 0..100 scale that CalculateParkSatisfaction and ComputePeepValues work
            // with.
            presimResult.funSatisfaction = baseScore * 100;
        }

        public void CalculateFoodSatisfaction(ref PresimulationResults presimResult)
        {

            PresimParameters.AdjustmentValues restoValues = parameters.adjustmentValues[(int)PresimParameters.AdjustmentIndex.Resto];
            PresimParameters.AdjustmentBonusValues infoboothValues = parameters.bonusValues[(int)PresimParameters.AdjustmentBonusTypesIndex.InfoBooth];

            float parkCapacity = ParkManager.currentPark.ParkStatistics.currentParkCapacity;
            float maxParkCapacity = ParkManager.currentPark.ParkStatistics.maxParkCapacity;
            // Food per unit of current park capacity over the tuned maximum food per unit of
            // maximum park capacity, built like the fun score but from restos alone.
            float foodLoadScore = ParkManager.currentPark.ParkStatistics.currentFood / parkCapacity
                                                                                 / (ParkManager.currentPark.ParkStatistics.maxFood * restoValues.needAdjustment / maxParkCapacity);
            float loadScore = ParkManager.currentPark.ParkStatistics.currentRestoCapacity / parkCapacity / (ParkManager.currentPark.ParkStatistics.maxRestoCapacity * restoValues.capacityAdjustment / maxParkCapacity);
            float baseScore = (foodLoadScore + loadScore) / restoValues.scalingAdjustment;

            // NaN fails the > 1 test, so it reaches the second branch, where IsNaN turns it into
            // 0.
            if (baseScore > 1)
            {
                baseScore = 1;
            }
            else if (baseScore < 0 || float.IsNaN(baseScore))
            {
                baseScore = 0;
            }

            float infoBoothCoverage = coverageSystem.GetCoverageForType(CoverageSystem.CoverageType.Infobooth);
            if (infoBoothCoverage == -1)
            {
                infoBoothCoverage = 0f;
            }
            infoBoothCoverage *= infoboothValues.bonus;

            // Uses the same coverage interpolation as the fun score, with resto coverage and the
            // averaged resto price ratio from SetupPriceBonuses; the info booth term is added
            // unscaled.
            baseScore = (baseScore * (restoValues.coverageAdjustment + (coverageSystem.GetCoverageForType(CoverageSystem.CoverageType.Restos) * (1f - restoValues.coverageAdjustment))) *
                         restoPriceBonus) + infoBoothCoverage;
            // The diversity bonus is added only when no food type is lacking (the restos are diverse).
            if (ParkManager.currentPark.ParkStatistics.lackOfDiversityFoodType == FoodTypeEnum.None)
            {
                baseScore += parameters.bonusValues[(int)PresimParameters.AdjustmentBonusTypesIndex.RestoDiversity].bonus;
            }

            if (baseScore < 0 || float.IsNaN(baseScore))
            {
                baseScore = 0;
            }
            else if (baseScore > 1)
            {
                baseScore = 1;
            }
            presimResult.foodSatisfaction = baseScore * 100;
        }

        /// <summary>
        /// Hygiene has only a capacity term, with no need term and no price or decoration factor.
        /// </summary>
        public void CalculateHygieneSatisfaction(ref PresimulationResults presimResult)
        {
            PresimParameters.AdjustmentValues toiletValues = parameters.adjustmentValues[(int)PresimParameters.AdjustmentIndex.Toilet];
            PresimParameters.AdjustmentBonusValues janitorValues = parameters.bonusValues[(int)PresimParameters.AdjustmentBonusTypesIndex.Janitor];
            PresimParameters.AdjustmentBonusValues infoboothValues = parameters.bonusValues[(int)PresimParameters.AdjustmentBonusTypesIndex.InfoBooth];

            float baseScore = (ParkManager.currentPark.ParkStatistics.currentToiletCapacity / ParkManager.currentPark.ParkStatistics.currentParkCapacity) /
                              (ParkManager.currentPark.ParkStatistics.maxToiletCapacity * toiletValues.capacityAdjustment / ParkManager.currentPark.ParkStatistics.maxParkCapacity);
            baseScore /= toiletValues.scalingAdjustment;

            if (baseScore > 1)
            {
                baseScore = 1;
            }
            else if (baseScore < 0 || float.IsNaN(baseScore))
            {
                baseScore = 0;
            }

            // Unlike the info booth, a janitor coverage of -1 counts as full coverage (1), which
            // yields the whole janitor bonus below.
            float janitorCoverage = coverageSystem.GetCoverageForType(CoverageSystem.CoverageType.Janitor);
            if (janitorCoverage == -1)
            {
                janitorCoverage = 1f;
            }

            float infoBoothCoverage = coverageSystem.GetCoverageForType(CoverageSystem.CoverageType.Infobooth);
            if (infoBoothCoverage == -1)
            {
                infoBoothCoverage = 0f;
            }
            infoBoothCoverage *= infoboothValues.bonus;

            // (janitorCoverage - 0.5) * 2 maps coverage 0..1 onto -1..1, so half coverage adds
            // nothing and lower coverage subtracts: coverage 0.25 gives -0.5 * bonus. The park's
            // average nausea-and-hygiene value is then subtracted as is.
            baseScore = (baseScore * (toiletValues.coverageAdjustment + (coverageSystem.GetCoverageForType(CoverageSystem.CoverageType.Bathroom) * (1f - toiletValues.coverageAdjustment))) +
                         ((janitorCoverage - 0.5f) * 2) * janitorValues.bonus) - ParkManager.currentPark.ParkStatistics.averageNauseaAndHygiene + infoBoothCoverage;
            if (baseScore < 0 || float.IsNaN(baseScore))
            {
                baseScore = 0;
            }
            else if (baseScore > 1)
            {
                baseScore = 1;
            }
            presimResult.hygieneSatisfaction = baseScore * 100;
        }

         /// <summary>
         /// Writes a 0..100 satisfaction to basicBrick.AvgSatisfaction. It writes 0 when the entity
         /// has no CollectableBrick, or is closed, disconnected or broken. It leaves the old value
         /// in place when no price bonus matches, when the entity is a service booth, when a value
         /// lookup fails, or when the type is not handled. The objective event is dispatched only
         /// when the method reaches its end.
         /// </summary>
         public void CalculateBuildingSatisfaction(ParkEntity entity, BasicBrick basicBrick)
        {
            CollectableBrick collectableBrick = entity.construction.GetBrick<CollectableBrick>();
            if (collectableBrick == null)
            {
                basicBrick.AvgSatisfaction = 0f;
                return;
            }
            
            // The Satisfaction Value equals Entity Need Values * Entity Need Factor
            // Gained satisfaction is (Entity Need Value / Total Need Value) * Total Need Value
            // This method simplifies too ((Entity Need Value / Total Need Value) * Total Need Factor) * Total Need Value
            // This removes the factors from the math due to them being symmetrical and just introducing more computation without changing anything
            // In the end the formula results in multiplying the total need value of park by the ratio between the need value of the entity and the total need value of the park
            // In case there is a particular need value lower than the minimum required, we basically ignore bonuses on it (it doesn't make any difference)
            // if total need is zero (= no need at all, the user can still have need 1, which means 1 point only), there is a special condition to make 0 satisfaction
            int entityValue = 0, maxedEntityValue = 0;
            float totalNeedValue = 0f, totalNeedMax = 0f;
            float priceHappinessBonus = 0f;

            // Park-wide fill across food, ride fun and shop fun combined; the entity's own
            // category is compared against this.
            float totalParkFunNeed = ParkManager.currentPark.ParkStatistics.currentFood + ParkManager.currentPark.ParkStatistics.currentRideFun + ParkManager.currentPark.ParkStatistics.currentShopFun;
            float totalParkFunMax = ParkManager.currentPark.ParkStatistics.maxFood + ParkManager.currentPark.ParkStatistics.maxRideFun + ParkManager.currentPark.ParkStatistics.maxShopFun;

            float satisfaction = 0f;
            float decoScore = 0f;
            float priceScore = 1f;
            bool success = false;

            if (IsValidForPeepLoad(entity))
            {
                PresimParameters.AdjustmentValues buildingAdjustments = null;

                // The price difference from the CollectableBrick selects a price ratio; without a
                // matching entry the method logs and returns before writing anything.
                SimulationParameters.RidePriceRatioBonusInfo ridePriceRatioBonusInfo = SimulationParameters.GetRidePriceBonus(collectableBrick.GetPriceDifference());

                if (ridePriceRatioBonusInfo == null)
                {
                    DebugTools.LogError("Error on CalculatingBuildingSatisfaction for: " + entity.ParkEntityName + " Could not find valid pricebonus");
                    return;
                }

                priceScore = ridePriceRatioBonusInfo.ridePriceBonus.priceRatioBonus;

                DecoratedBrick decoratedBrick = entity.construction.GetBrick<DecoratedBrick>();
                if (decoratedBrick != null)
                {
                    PresimParameters.AdjustmentBonusValues ridesDecoValues = parameters.bonusValues[ (int)PresimParameters.AdjustmentBonusTypesIndex.DecoSatisfaction];
                    // Raw decoration value times the tuned bonus. It is added after the * 100
                    // scaling below, so it counts in satisfaction points.
                    decoScore = decoratedBrick.DecoValue * ridesDecoValues.bonus;
                }
                
                if (entity.parkEntityData is BathroomData)
                {
                    BathroomData bathroomData = (entity.parkEntityData as BathroomData);
                    // Each type is looked up at the building's level and at MAX_LEVEL_CHECK, and
                    // success needs both. The && skips the second lookup once the first fails.
                    success = bathroomData.Hygiene((entity.Level), out entityValue);
                    success = success && bathroomData.Hygiene(MAX_LEVEL_CHECK, out maxedEntityValue);
                    buildingAdjustments = parameters.adjustmentValues[ (int)PresimParameters.AdjustmentIndex.Toilet];
                }
                else if (entity.parkEntityData is RestoData)
                {
                    RestoData restoData = (entity.parkEntityData as RestoData);
                    success = restoData.Food((entity.Level), out entityValue);
                    success = success && restoData.Food(MAX_LEVEL_CHECK, out maxedEntityValue);
                    totalNeedMax = ParkManager.currentPark.ParkStatistics.maxFood;
                    totalNeedValue = ParkManager.currentPark.ParkStatistics.currentFood;
                    buildingAdjustments = parameters.adjustmentValues[ (int)PresimParameters.AdjustmentIndex.Resto];
                }
                else if (entity.parkEntityData is RideData)
                {
                    RideData rideData = (entity.parkEntityData as RideData);
                    success = rideData.Excitement((entity.Level), out entityValue);
                    success = success && rideData.Excitement(MAX_LEVEL_CHECK, out maxedEntityValue);
                    totalNeedMax = ParkManager.currentPark.ParkStatistics.maxRideFun + ParkManager.currentPark.ParkStatistics.maxShopFun;
                    totalNeedValue = ParkManager.currentPark.ParkStatistics.currentRideFun + ParkManager.currentPark.ParkStatistics.currentShopFun;
                    buildingAdjustments = parameters.adjustmentValues[ (int)PresimParameters.AdjustmentIndex.Ride];
                }
                else if ((entity.parkEntityData is BaseCoasterData))
                {
                    BaseCoasterData coasterData = (entity.parkEntityData as BaseCoasterData);
                    // Coasters take their level from the base set rather than from entity.Level.
                    success = coasterData.BaseSet.Excitement(coasterData.BaseSet.GetLevel(), out entityValue);
                    success = success && coasterData.BaseSet.Excitement(MAX_LEVEL_CHECK, out maxedEntityValue);
                    totalNeedMax = ParkManager.currentPark.ParkStatistics.maxRideFun + ParkManager.currentPark.ParkStatistics.maxShopFun;
                    totalNeedValue = ParkManager.currentPark.ParkStatistics.currentRideFun + ParkManager.currentPark.ParkStatistics.currentShopFun;
                    buildingAdjustments = parameters.adjustmentValues[ (int)PresimParameters.AdjustmentIndex.Ride];
                }
                else if (entity.parkEntityData is ShopData)
                {
                    ShopData shopData = (entity.parkEntityData as ShopData);
                    success = shopData.Fun((entity.Level), out entityValue);
                    success = success && shopData.Fun(MAX_LEVEL_CHECK, out maxedEntityValue);
                    totalNeedMax = ParkManager.currentPark.ParkStatistics.maxRideFun + ParkManager.currentPark.ParkStatistics.maxShopFun;
                    totalNeedValue = ParkManager.currentPark.ParkStatistics.currentRideFun + ParkManager.currentPark.ParkStatistics.currentShopFun;
                    buildingAdjustments = parameters.adjustmentValues[ (int)PresimParameters.AdjustmentIndex.Shop];
                }
                else if ((entity.parkEntityData is JanitorBoothData) || (entity.parkEntityData is InfoBoothData) || (entity.parkEntityData is SecurityGuardBoothData) || (entity.parkEntityData is MaintenanceData) || (entity.parkEntityData is EntertainerData) || (entity.parkEntityData is CollectorBoothData))
                {
                    return; //Always just returns when the entity is one of those
                }

                // Also reached when parkEntityData matches none of the types above, since success
                // then stays false.
                if (!success)
                {
                    //This shouldn't happen but it might when releasing a new game mode, to prevent our players from crashes, we will just not calculate this entity
                    //So we return
                    return;
                }
                
                // The category's fill ratio divided by the park's overall fill ratio. If rides and
                // shops are at half their maximum fun while food, rides and shops together are at
                // a quarter, this is 0.5 / 0.25 = 2.
                satisfaction = totalNeedValue * totalParkFunMax / (totalParkFunNeed * totalNeedMax);
                
                //Scaling Adjustment
                //In case the entity can potentially give more fun than the park can hold together (lower than 1) we use the need adjustment
                if (satisfaction < 1)
                {
                    satisfaction /= buildingAdjustments.needAdjustment;
                }
                else //But in cases where the building can hold more than what the park can give, we use the buildingNeedAdjustment
                {
                    satisfaction /= buildingAdjustments.buildingNeedAdjustment;
                }

                // After the divide, the value is capped at 1, so an over-supplied category cannot
                // lift the score past full.
                if (satisfaction > 1)
                {
                    satisfaction = 1;
                }

                // The cast avoids integer division, and the level ratio is capped at 1. A value of
                // 30 at the building's level against 60 at the reference level, with
                // maxNeedAdjustment 0.8, gives 30 / 48 = 0.625.
                satisfaction = satisfaction * buildingAdjustments.satisfactionAdjustment * System.Math.Min((((float) entityValue)/(maxedEntityValue * buildingAdjustments.maxNeedAdjustment)), 1f) * priceScore ;
                satisfaction *= 100f;
                satisfaction += decoScore;

                // Clamps to 0..100 after adding the decoration points; NaN becomes 0.
                if (satisfaction > 100)
                {
                    satisfaction = 100;
                }
                else if (satisfaction < 0 || float.IsNaN(satisfaction))
                {
                    satisfaction = 0;
                }
                
                basicBrick.AvgSatisfaction = satisfaction;
            }
            else
            {
                basicBrick.AvgSatisfaction = 0f;
            }

            EventSystem.Dispatch(ObjectiveEnum.BuildingSatisfaction);
        }

        /// <summary>
        /// Reads parkSatisfaction, so it runs after CalculateParkSatisfaction. Guests = capacity *
        /// satisfaction fraction * (1 + marketing boost + seasonal boost) * entrance price bonus.
        /// For example, capacity 200, satisfaction 75, boosts of 0.1 and 0.05 and an entrance bonus
        /// of 0.9 give 200 * 0.75 * 1.15 * 0.9 = 155.25.
        /// </summary>
        public void ComputePeepValues(ref PresimulationResults presimResults)
        {
            EntrancePriceBonusData entrancePriceData = SimulationManager.Instance.GetEntrancePriceBonus();

            // The ( satisfaction / 100.0 ) is to make the score to the 0 to 1 --> satisfaciton is [0,100]
            float peepsThatCanVisit = ParkManager.currentPark.ParkStatistics.currentParkCapacity 
                                      * (presimResults.parkSatisfaction/100f) 
                                      * ((1 + MarketingCampaignsManager.Instance.GetCurrentPeepsBoost(true) + SeasonalManager.Instance.GetCurrentSeasonalPeepsBoost()))
                                      * entrancePriceData.entrancePriceBonus ;

            // If the boosts sum below -1 or the entrance bonus is negative, the product is
            // negative, so it is floored at 0.
            if (peepsThatCanVisit < 0)
            {
                peepsThatCanVisit = 0;
            }

            presimResults.parkCapacity = (int) ParkManager.currentPark.ParkStatistics.currentParkCapacity;
            // The cast truncates toward zero, so 155.25 becomes 155.
            presimResults.peepGeneration = (int)peepsThatCanVisit;
        }

        /// <summary>
        /// Writes LoadPresimulation and PeepsPerHourPresimulation on basicBrick; both are 0 for
        /// entities whose MaxCapacity lookup fails or that IsValidForPeepLoad rejects. For valid
        /// rides, shops and restos it also adds priceRatio * entityLoad to the matching price sum
        /// that SetupPriceBonuses later averages.
        /// </summary>
        public void CalculatePeepLoad(ParkEntity entity, BasicBrick basicBrick)
        {
            float load = 0f;
            float totalCapacity = 0f;
            float maxCapacity = 0f;
            float decoBonus = 0f;
            float priceRatioBonus = 1f;
            float infoBoothBonus = 0f;

            // If the the load and the number of peeps can be calculated
            if (entity.MaxCapacity(entity.Level, out int entityLoad) && IsValidForPeepLoad(entity))
            {
                // The price ratio stays 1 when the building has no CollectableBrick or no price
                // bonus matches; unlike CalculateBuildingSatisfaction, this path does not stop on
                // a missing bonus.
                CollectableBrick collectableBrick = entity.construction.GetBrick<CollectableBrick>();
                if (collectableBrick != null)
                {
                    SimulationParameters.RidePriceRatioBonusInfo ridePriceRatioBonusInfo = SimulationParameters.GetRidePriceBonus(collectableBrick.GetPriceDifference());
                    if(ridePriceRatioBonusInfo != null)
                    {
                        priceRatioBonus = ridePriceRatioBonusInfo.ridePriceBonus.priceRatioBonus;
                    }

                }

                // Each case picks the current and maximum capacity of the building's category for
                // the load ratio below, and the three ride card types share ride capacity.
                switch (entity.parkEntityData.cardType)
                {
                    case CardTypeEnum.Blueprint:
                    case CardTypeEnum.BYO:
                    case CardTypeEnum.FlatRide:
                        // Get the calculated values
                        totalCapacity = ParkManager.currentPark.ParkStatistics.currentRideCapacity;
                        maxCapacity = ParkManager.currentPark.ParkStatistics.maxRideCapacity;
                        DecoratedBrick decoratedBrick = entity.construction.GetBrick<DecoratedBrick>();
                        if (decoratedBrick != null)
                        {
                            PresimParameters.AdjustmentBonusValues ridesDecoValues = parameters.bonusValues[ (int)PresimParameters.AdjustmentBonusTypesIndex.DecoLoad ]; 
                            if (ridesDecoValues != null)
                            {
                                // For example, a DecoValue of 50 with a bonus of 0.2 gives 0.1,
                                // applied to the load as a factor of (1 + 0.1).
                                decoBonus = (decoratedBrick.DecoValue / 100f) * ridesDecoValues.bonus;
                            }
                        }

                        CollectableBrick collectableBrick2 = entity.construction.GetBrick<CollectableBrick>();
                        if (collectableBrick2 != null)
                        {
                            PresimParameters.AdjustmentBonusValues infoBoothValues = parameters.bonusValues[ (int)PresimParameters.AdjustmentBonusTypesIndex.InfoBoothLoad ];
                            // A flat amount added after all multiplications whenever at least one
                            // info booth covers the building.
                            if (infoBoothValues != null && collectableBrick2.InfoBoothsCovering > 0)
                            {
                                // We don't calculate it as a bonus perHappiness so it's not affected by the building level
                                infoBoothBonus = infoBoothValues.bonus;
                            }
                        }

                        // Adds this building's price ratio weighted by its capacity;
                        // SetupPriceBonuses later divides the sum by the total ride and shop
                        // capacity.
                        rideAndShopPriceBonus += priceRatioBonus* entityLoad;
                        break;
                    case CardTypeEnum.Resto:
                        // Get the calculated values
                        totalCapacity = ParkManager.currentPark.ParkStatistics.currentRestoCapacity;
                        maxCapacity = ParkManager.currentPark.ParkStatistics.maxRestoCapacity;
                        restoPriceBonus += priceRatioBonus* entityLoad;
                        CollectableBrick collectableBrick3 = entity.construction.GetBrick<CollectableBrick>();
                        if (collectableBrick3 != null)
                        {
                            PresimParameters.AdjustmentBonusValues infoBoothValues = parameters.bonusValues[ (int)PresimParameters.AdjustmentBonusTypesIndex.InfoBoothLoad];
                            if (infoBoothValues != null && collectableBrick3.InfoBoothsCovering > 0)
                            {
                                // We don't calculate it as a bonus perHappiness so it's not affected by the building level
                                infoBoothBonus = infoBoothValues.bonus;
                            }
                        }
                        break;
                    case CardTypeEnum.Shop:
                        // Get the calculated values
                        totalCapacity = ParkManager.currentPark.ParkStatistics.currentShopCapacity;
                        maxCapacity = ParkManager.currentPark.ParkStatistics.maxShopCapacity;
                        rideAndShopPriceBonus += priceRatioBonus*entityLoad;
                        CollectableBrick collectableBrick4 = entity.construction.GetBrick<CollectableBrick>();
                        if (collectableBrick4 != null)
                        {
                            PresimParameters.AdjustmentBonusValues infoBoothValues = parameters.bonusValues[ (int)PresimParameters.AdjustmentBonusTypesIndex.InfoBoothLoad];
                            if (infoBoothValues != null && collectableBrick4.InfoBoothsCovering > 0)
                            {
                                // we don't calculate it as a bonus perHappiness so it's not affected by the building level
                                infoBoothBonus = infoBoothValues.bonus;
                            }
                        }
                        break;
                    // Among utilities, only bathrooms set capacities; other utilities keep both at
                    // 0.
                    case CardTypeEnum.Utilities:
                        var bathroomData = (entity.parkEntityData as BathroomData);
                        if (bathroomData != null)
                        {
                            // Get the calculated values
                            totalCapacity = ParkManager.currentPark.ParkStatistics.currentToiletCapacity;
                            maxCapacity = ParkManager.currentPark.ParkStatistics.maxToiletCapacity;
                        }
                        break;
                }

                // The ratio now has the new capacity impact multiplied by each one of the other values to calculate the total percent of each 100% from the park
                load = maxCapacity / ParkManager.currentPark.ParkStatistics.maxParkCapacity / (totalCapacity / ParkManager.currentPark.ParkStatistics.currentParkCapacity);
                // Been multiplied by the actual number of peeps it can hold
                load = load * entityLoad * (SimulationManager.Instance.GetPeepGenerationValue() / ParkManager.currentPark.ParkStatistics.currentParkCapacity) * priceRatioBonus * (1 + decoBonus) + infoBoothBonus;
                
                //This shouldn't happen but it might when releasing a new game mode, to prevent our players from crashes, we will just not calculate this entity
                if (float.IsNaN(load))
                {
                    // Card types not handled above, and utilities other than bathrooms, leave both
                    // capacities at 0. The ratio is then 0/0, so their load ends here as 0.
                    load = 0;
                }

                // And we have our load
                basicBrick.LoadPresimulation = load;

                // Caps the load at the entity's own capacity. With a category share of 0.4 of
                // maximum against 0.5 of current capacity (ratio 0.8), entityLoad 20, 150 guests
                // generated for a capacity of 200 (0.75), price ratio 1 and decoration 0.1, the
                // load is 0.8 * 20 * 0.75 * 1.1 = 13.2, and min(20, 13.2) = 13.2.
                float peepsPerHourValue = System.Math.Min(entityLoad, load);
                // Converts guests per presim time slot into guests per hour: with a 60-second
                // slot, 13.2 * 60 = 792.
                basicBrick.PeepsPerHourPresimulation = peepsPerHourValue * (3600f / SimulationParameters.GetPresimTimeInEntityInSeconds());
                
                if (float.IsNaN(basicBrick.PeepsPerHourPresimulation))
                {
                    basicBrick.PeepsPerHourPresimulation = 0;
                }
            }
            else
            {
                basicBrick.LoadPresimulation = 0f;
                basicBrick.PeepsPerHourPresimulation = 0f;
            }
        }
        
        /// <summary>
        /// Cash flow is hourly guests times the current price, so CalculatePeepLoad must run first
        /// for this entity. At a price of 5, 792 guests give 3960; without a CollectableBrick the
        /// price and the cash flow are 0.
        /// </summary>
        public void CalculateCashFlowOnEntity(ParkEntity entity, BasicBrick basicBrick)
        {
            int price = 0;

            var collectableBrick = entity.construction.GetBrick<CollectableBrick>(); 
            if (collectableBrick != null)
            {
                price = collectableBrick.CurrentPrice;
            }
            
            basicBrick.CashFlowPresimulation = basicBrick.PeepsPerHourPresimulation * price;
        }

        /// <summary>
        /// An entity counts only if it is connected to the entrance, open and not broken; an entity
        /// without a BreakableBrick is never treated as broken.
        /// </summary>
        private bool IsValidForPeepLoad(ParkEntity entity)
        {           
            if (!entity.ConnectedToEntrance || !entity.IsOpen)
            {
                return false;
            }

            var breakableBrick = entity.construction.GetBrick<BreakableBrick>();
            if (breakableBrick != null && breakableBrick.IsBroken)
            {
                return false;
            }

            return true;
        }


    }
}
