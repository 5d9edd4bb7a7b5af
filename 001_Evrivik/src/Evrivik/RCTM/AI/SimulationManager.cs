/*
 * Keeps the park's simulation figures: park value, entrance price and storage, peep count,
 * capacity, satisfaction scores and per-entity revenue and value ranges, all held by a lazily
 * created singleton. Initialize registers for park-editor and game-state events and restores the
 * saved figures. A ParkChanged event, leaving the park editor or a direct start runs
 * StartSimulationProcess, which recomputes park values, runs the presimulation, saves, dispatches
 * PresimFinished and queues one repeat run two minutes later. The presimulation works on a copy of
 * the results and swaps it in only at the end, so readers keep the last finished figures. In the
 * main park each run also reschedules the storage-full and breakdown push notifications.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Copper.Utils;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.GeneratedEnums;
using UnityEngine;

namespace Evrivik.RCTM.AI
{
    /// <summary>
    /// Event-driven singleton; Initialize must run before use and Dispose clears the instance, so
    /// the next Instance access builds a fresh object that has to be initialized again.
    /// </summary>
    public class SimulationManager : IEventObserver
    {

        #region Attributes
        /// <summary>
        /// Created on first access to Instance and set back to null by Dispose.
        /// </summary>
        private static SimulationManager instance;
        /// <summary>
        /// Used both as the localization key for the notification text and, through its hash, as
        /// the notification id.
        /// </summary>
        private static readonly string PUSHNOTE_STORAGE_KEY = "pushnotes__storage";
        private static readonly string PUSHNOTE_BROKEN_KEY = "pushnotes__broken";
        /// <summary>
        /// The hashes serve as notification ids, so each run can cancel the previously scheduled
        /// note of the same kind before scheduling a new one.
        /// </summary>
        private static readonly int PUSHNOTE_STORAGE_KEY_HASH = PUSHNOTE_STORAGE_KEY.GetHashCode();
        private static readonly int PUSHNOTE_BROKEN_KEY_HASH = PUSHNOTE_BROKEN_KEY.GetHashCode();
        /// <summary>
        /// Largest gap between the most-served and least-served food type counts that still counts
        /// as enough variety. For example, counts of 3 and 5 give a gap of 2, so no food type is
        /// flagged.
        /// </summary>
        private static readonly int RESTO_DIVERSITY_MAX_DIFFERENCE_VALUE = 2;
        /// <summary>
        /// Database file that holds the park value granted for each medal tier of finished
        /// scenarios.
        /// </summary>
        public static readonly string SCENARIO_MEDALS_VALUE_FILE = "medalsValue";

        /// <summary>
        /// Read by the satisfaction and peep getters. A successful presimulation replaces the whole
        /// object, and LoadSimulation fills it from the save.
        /// </summary>
        protected PresimulationResults presimulationResults;
        private PresimCalculator presimCalculator;

        private ulong parkValue;
        /// <summary>
        /// A value of 1 means the medal value has not been computed yet;
        /// ComputeParkValuesAndTotalCapacity replaces it with the real sum the first time it runs
        /// in the main park.
        /// </summary>
        private ulong scenarioMedalsParkValue = 1;

        /// <summary>
        /// Sum of medal bonuses over all scenario results, added to the water park's default
        /// entrance price. Built in Initialize and reset to 0 in Dispose.
        /// </summary>
        private int scenarioMedalsWPValue;

        private int parkEntranceStorage;
        private float parkEntranceStorageToCollect;
        private float parkEntranceDefaultPrice;
        private ulong parkValueFromItemsPlaced;

        /// <summary>
        /// The min fields start at -1 during each recompute, meaning nothing has been seen yet.
        /// </summary>
        private float revenuePerHourMax;
        private float revenuePerHourMin;
        private float totalValueMax;
        private float totalValueMin;

        /// <summary>
        /// Handle of the pending two-minute repeat run, kept so it can be stopped before a new one
        /// starts or when the editor opens or the park reloads.
        /// </summary>
        private IEnumerator presimEnforcementCoroutine;
        /// <summary>
        /// Two minutes (120 seconds), the delay before EnforcePresim runs the simulation a second
        /// time.
        /// </summary>
        private WaitForSeconds presimEnforcementWait = new WaitForSeconds(2 * 60);
        public bool isLoaded = false;
        /// <summary>
        /// Set while a save is queued for the next frame, so several SaveSimulation calls in one
        /// frame produce a single save.
        /// </summary>
        private bool needLateSave;
        /// <summary>
        /// While true, ParkChanged events do not start a simulation run.
        /// </summary>
        private bool isInParkEditorMode;
        #endregion

        /// <summary>
        /// Does no setup; Initialize holds the real start-up work.
        /// </summary>
        public SimulationManager() { }


        #region Getters and Setters

        /// <summary>
        /// Creates the instance on demand without calling Initialize, so callers must make sure
        /// Initialize has run.
        /// </summary>
        public static SimulationManager Instance
        {
            get
            {
                if (SimulationManager.instance == null)
                {
                    SimulationManager.instance = new SimulationManager();
                }
                return SimulationManager.instance;
            }
        }

        #endregion

        #region IEventObserver
        /// <summary>
        /// The order matters: the calculator and results object must exist before LoadSimulation
        /// writes saved values into presimulationResults. parkValue starts at 1, the same floor the
        /// value calculation uses for an empty park.
        /// </summary>
        public void Initialize()
        {
            EventSystem.Register(this, new Type[] {
                typeof(ParkEditorEvent),
                typeof(GameStateEvent)
            });

            parkValue = 1;

            // In the water park, each scenario result adds its medal bonus, which later raises the
            // default entrance price.
            if (SystemManager.IsPlayingWaterPark())
            {
                foreach (int scenarioResult in Account.Instance.ScenarioResults)
                {
                    scenarioMedalsWPValue += SimulationParameters.GetMedalsBonus(scenarioResult);
                }
            }

            presimCalculator = new PresimCalculator();
            presimCalculator.Initialize();

            presimulationResults = new PresimulationResults() { };


            LoadSimulation();
        }

        /// <summary>
        /// Stops any pending repeat run so it cannot fire after teardown, then unregisters and
        /// drops the singleton.
        /// </summary>
        public void Dispose()
        {
            scenarioMedalsWPValue = 0;
            if (presimEnforcementCoroutine != null)
            {
                CoroutineRunner.StopCoroutine(presimEnforcementCoroutine);
                presimEnforcementCoroutine = null;
			}

			EventSystem.Unregister(this, new Type[] {
                typeof(ParkEditorEvent),
                typeof(GameStateEvent)
            });

            instance = null;
        }
        #endregion

        #region Get/Set
        /// <summary>
        /// These getters read the last published presimulation results without recomputing them.
        /// </summary>
        public float GetPeepGenerationValue()
        {
            return this.presimulationResults.peepGeneration;
        }

        public float GetParkSatisfactionValue()
        {
            return this.presimulationResults.parkSatisfaction;
        }

        public float GetFunSatisfactionValue()
        {
            return this.presimulationResults.funSatisfaction;
        }

        public float GetFoodSatisfactionValue()
        {
            return this.presimulationResults.foodSatisfaction;
        }

        public float GetHygieneSatisfactionValue()
        {
            return this.presimulationResults.hygieneSatisfaction;
        }

        /// <summary>
        /// At least 1 once computed, because ComputeParkValuesAndTotalCapacity raises anything
        /// lower to 1.
        /// </summary>
        public ulong ParkValue
        {
            get { return this.parkValue; }
        }

        public ulong ScenarioMedalsParkValue
        {
            get { return this.scenarioMedalsParkValue; }
        }

        public int ParkCapacity
        {
            get { return this.presimulationResults.parkCapacity; }
        }

        /// <summary>
        /// Scales the presimulated capacity by the spawner's notInRideFactor, falling back to 1
        /// when the spawner or its settings are missing or the factor is not positive. Example: a
        /// capacity of 200 with a factor of 0.8 gives 160.
        /// </summary>
        public int RealParkCapacity
        {
            get
            {
                float notInRideFactor = 1f;
                if (ParkManager.currentPark.PeepSpawner != null &&
                    ParkManager.currentPark.PeepSpawner.spawnSettings != null &&
                    ParkManager.currentPark.PeepSpawner.spawnSettings.notInRideFactor > 0)
                {
                    notInRideFactor = ParkManager.currentPark.PeepSpawner.spawnSettings.notInRideFactor;
                }

                return Mathf.RoundToInt(this.presimulationResults.parkCapacity * notInRideFactor);
            }
        }

        public int ParkEntranceStorage
        {
            get { return this.parkEntranceStorage; }
        }

        public float ParkEntranceStorageToCollect
        {
            get { return this.parkEntranceStorageToCollect; }
        }

        public float ParkEntranceDefaultPrice
        {
            get { return this.parkEntranceDefaultPrice; }
        }

        public ulong ParkValueFromItemsPlaced
        {
            get { return this.parkValueFromItemsPlaced; }
        }

        /// <summary>
        /// Returns 0 if no results object exists.
        /// </summary>
        public float GetPeepsSatisfaction()
        {
            if (presimulationResults != null)
            {
                return presimulationResults.parkSatisfaction;
            }

            return 0;
        }

        /// <summary>
        /// Returns the park satisfaction and hands back the three component scores through the out
        /// parameters; presimulationResults must be set.
        /// </summary>
        public float GetAllPeepsSatisfactionStats(out float funSatisfaction, out float hygieneSatisfaction, out float satietySatisfaction)
        {
            funSatisfaction = presimulationResults.funSatisfaction;
            hygieneSatisfaction = presimulationResults.hygieneSatisfaction;
            satietySatisfaction = presimulationResults.foodSatisfaction;

            return presimulationResults.parkSatisfaction;
        }

        public float RevenuePerHourMax
        {
            get { return this.revenuePerHourMax; }
        }

        public float RevenuePerHourMin
        {
            get { return this.revenuePerHourMin; }
        }

        public float TotalValueMax
        {
            get { return this.totalValueMax; }
        }

        public float TotalValueMin
        {
            get { return this.totalValueMin; }
        }
        #endregion

        #region Calculations
        /// <summary>
        /// Recomputes park value, entrance price and storage, saves the player's basic info, which
        /// carries the water park value just written, and reports the value to objectives and
        /// achievements.
        /// </summary>
        public void RunSimulationCalculations()
        {
            ComputeParkValuesAndTotalCapacity();

            SocialPlatformsManager.Instance.SavePlayerBasicInfo();

            // A park value of exactly 1 is the floor used for an empty park, so it is reported to
            // objectives and achievements as 0.
            ulong floorParkValue = parkValue == 1 ? 0 : parkValue;
            EventSystem.Dispatch(ObjectiveEnum.ParkValue, floorParkValue);
            EventSystem.Dispatch(AchievementEvents.AchievementGoal, AchievementGoalEnum.ParkValue, floorParkValue);

            EventSystem.Dispatch(ParkEditorEvent.SimulationCalculationFinished);
        }

        /// <summary>
        /// Rounds the fractional peep generation up, so 12.2 becomes 13.
        /// </summary>
        public int GetPeepsInThePark()
        {
            if (presimulationResults != null)
            {
                return Mathf.CeilToInt(presimulationResults.peepGeneration);
            }

            return 0;
        }

        /// <summary>
        /// The plain product of its arguments in double precision. Example: a capacity of 100 with
        /// ratio 0.5 and factor 0.8 gives 40.
        /// </summary>
        public double GetParkOptimalPeepCount(int TotalCapacity, float generationRatio, float notInRideFactor)
        {
            double peepCount = (double)TotalCapacity * generationRatio * notInRideFactor;
            return peepCount;
        }

        /// <summary>
        /// Runs the whole process at once and restarts the two-minute repeat timer.
        /// </summary>
        public void ForceSynchronousSimulationCalculations()
        {
            StartSimulationProcess();
        }

        /// <summary>
        /// Walks every placed entity except props and stations through the calculator, counts
        /// restaurant food types, chooses real or neutral satisfaction scores, computes peep values
        /// and the revenue range, then publishes the copy. Any exception is swallowed, which leaves
        /// the published results as they were.
        /// </summary>
        protected void PresimulationCalculations()
        {
            try
            {
                PresimulationResults auxPresimulationResults = new PresimulationResults(this.presimulationResults); //usar esta instancia para fazer calculos, para caso de erro no meio do caminho (nao atualizar a classe de stats que é acessada pela UI) 

                // Clears the calculator's running totals so the per-entity calls below start again
                // from zero.
                presimCalculator.ResetValuesForNewPresimCalculation();

                Dictionary<CardTypeEnum, List<ParkEntity>> entitiesMap = ParkManager.currentPark.GetParkEntitiesMap();
                if (entitiesMap != null)
                {
                    // One slot per food type: slot i stands for the enum value i + 1, which
                    // matches the index math below.
                    int[] restoFoodTypeCounter = new int[6];
                    foreach (KeyValuePair<CardTypeEnum, List<ParkEntity>> parkEntityPair in entitiesMap)
                    {
                        CardTypeEnum cardType = parkEntityPair.Key;
                        if (cardType == CardTypeEnum.Prop || cardType == CardTypeEnum.Station)
                        {
                            continue;
                        }

                        List<ParkEntity> parkEntityList = parkEntityPair.Value;
                        if (parkEntityList == null)
                        {
                            continue;
                        }
                        
                        for (int i = 0, entitiesCount = parkEntityList.Count; i < entitiesCount; i++)
                        {
                            ParkEntity parkEntity = parkEntityList[i];

                            // Entities without a BasicBrick add nothing to satisfaction, load or
                            // cash flow.
                            BasicBrick basicBrick = parkEntity.construction.GetBrick<BasicBrick>();
                            if (basicBrick == null)
                            {
                                continue;
                            }

                            presimCalculator.CalculateBuildingSatisfaction(parkEntity, basicBrick);
                            presimCalculator.CalculatePeepLoad(parkEntity, basicBrick);
                            presimCalculator.CalculateCashFlowOnEntity(parkEntity, basicBrick);

                            if (cardType == CardTypeEnum.Resto)
                            {
                                RestoData restoData = (RestoData)parkEntity.parkEntityData;
                                // Only restaurants linked to the entrance count toward food
                                // variety.
                                if (restoData != null && parkEntity.ConnectedToEntrance)
                                {
                                    // A restaurant that serves all food types adds one to every
                                    // slot.
                                    if (restoData.foodType == FoodTypeEnum.All)
                                    {
                                        for (int j = 0, restoFoodTypeArrayCount = restoFoodTypeCounter.Length; j < restoFoodTypeArrayCount; j++)
                                        {
                                            restoFoodTypeCounter[j]++;
                                        }
                                    }
                                    else
                                    {
                                        // The enum value minus one selects the slot, so the value
                                        // 1 maps to slot 0.
                                        int effectivenessIndex = ((int)restoData.foodType) - 1;
                                        restoFoodTypeCounter[effectivenessIndex]++;
                                    }
                                }
                            }
                        }
                    }

                    // Finds the highest and lowest slot counts. Because the comparison is strict,
                    // the type recorded as lacking is the first of any tied lowest slots.
                    int maxFoodSum = int.MinValue;
                    int minFoodSum = int.MaxValue;
                    for (int i = 0, lenghtRestoFoodTypeCounter = restoFoodTypeCounter.Length; i < lenghtRestoFoodTypeCounter; i++)
                    {
                        int restoFood = restoFoodTypeCounter[i];

                        if (restoFood > maxFoodSum)
                        {
                            maxFoodSum = restoFood;
                        }

                        if (restoFood < minFoodSum)
                        {
                            minFoodSum = restoFood;
                            ParkManager.currentPark.ParkStatistics.lackOfDiversityFoodType = (FoodTypeEnum)(i + 1);
                        }
                    }

                    // A count of zero for some type gives Invalid. Otherwise a gap of at most
                    // RESTO_DIVERSITY_MAX_DIFFERENCE_VALUE gives None, and larger gaps keep the
                    // least-served type. Example: counts [3,1,4,2,5,4] have min 1 at slot 1 and
                    // max 5, a gap of 4, so the type with value 2 stays flagged.
                    if (minFoodSum == 0)
                    {
                        ParkManager.currentPark.ParkStatistics.lackOfDiversityFoodType = FoodTypeEnum.Invalid;
                    }
                    else if ((maxFoodSum - minFoodSum) <= RESTO_DIVERSITY_MAX_DIFFERENCE_VALUE)
                    {
                        ParkManager.currentPark.ParkStatistics.lackOfDiversityFoodType = FoodTypeEnum.None;
                    }

                    // Price bonuses are set up after every entity has been fed to the calculator
                    // and before the satisfaction calculations run.
                    presimCalculator.SetupPriceBonuses();

                    // Real scores are computed in the main park once the player is above level 1.
                    // In any mode they are also computed when the park value is above its floor of
                    // 1; otherwise every score is fixed at 50.
                    bool calculatePeepSatisfactions = false;
                    if (SystemManager.IsPlayingMainPark())
                    {
                        calculatePeepSatisfactions = Account.Instance.PlayerLevel > 1;
                    }
                    if (!calculatePeepSatisfactions)
                    {
                        calculatePeepSatisfactions = parkValue > 1;
                    }

                    if (calculatePeepSatisfactions)
                    {
                        // Park satisfaction is computed last, after the food, fun and hygiene
                        // scores it follows.
                        presimCalculator.CalculateFoodSatisfaction(ref auxPresimulationResults);
                        presimCalculator.CalculateFunSatisfaction(ref auxPresimulationResults);
                        presimCalculator.CalculateHygieneSatisfaction(ref auxPresimulationResults);

                        presimCalculator.CalculateParkSatisfaction(ref auxPresimulationResults);
                    }
                    else
                    {
                        auxPresimulationResults.funSatisfaction = 50f;
                        auxPresimulationResults.foodSatisfaction = 50f;
                        auxPresimulationResults.hygieneSatisfaction = 50f;
                        auxPresimulationResults.parkSatisfaction = 50f;
                    }

                    // Peep values are computed after the satisfaction scores are final.
                    presimCalculator.ComputePeepValues(ref auxPresimulationResults);

                    //Calculo do maximo e mimino RevenuePerHour de todos os entitys no parque
                    revenuePerHourMax = 0;
                    // -1 marks that no entity has been seen yet. Unlike the loop above, this one
                    // includes props and stations; the max starts at 0, so it never goes negative.
                    revenuePerHourMin = -1;
                    foreach (KeyValuePair<CardTypeEnum, List<ParkEntity>> item in entitiesMap)
                    {
                        List<ParkEntity> entitysCard = item.Value;
                        foreach (var parkEntity in entitysCard)
                        {
                            var brick = parkEntity.construction.GetBrick<BasicBrick>();
                            if (brick == null)
                            {
                                continue;
                            }

                            if (brick.CashFlowPresimulation > revenuePerHourMax)
                            {
                                revenuePerHourMax = brick.CashFlowPresimulation;
                            }

                            if (brick.CashFlowPresimulation < revenuePerHourMin || revenuePerHourMin == -1)
                            {
                                revenuePerHourMin = brick.CashFlowPresimulation;
                            }
                        }
                    }

                    // The results appear to readers only here, after every step has succeeded. The
                    // revenue range fields are written directly during the loop above.
                    this.presimulationResults = auxPresimulationResults;
                }
            }
            catch { }
        }

        /// <summary>
        /// Sums the placing cost of every placed entity, converted to fame in the water park, then
        /// adds box and upgraded card values. Parks played as main or water park also get
        /// expansions, and the main park adds scenario medals and the last saved water park value.
        /// It then floors the result at 1 and derives the entrance price and storage from it.
        /// Nothing past the reset happens when the entity list is null.
        /// </summary>
        protected void ComputeParkValuesAndTotalCapacity()
        {
            parkValue = 0;
            parkValueFromItemsPlaced = 0;

            List<ParkEntity> entitiesInThePark = ParkManager.currentPark.GetParkEntities();
            totalValueMax = 0;
            // -1 marks that no entity has been seen yet for the minimum total value.
            totalValueMin = -1;

            CurrencyConverterData currencyConverterData = null;
            bool isWaterPark = SystemManager.IsPlayingWaterPark();
            if (isWaterPark)
            {
                // Only the water park converts values through the fame rate; in other modes costs
                // are summed unchanged.
                currencyConverterData = SimulationParameters.GetCurrencyConverterData(CurrencyTypeEnum.Fame);
            }

            if (entitiesInThePark != null)
            {
                foreach (ParkEntity parkEntity in entitiesInThePark)
                {
                    ulong parkEntityCost = parkEntity.GetPlacingCost(false);
                    if (currencyConverterData != null)
                    {
                        // Integer arithmetic that truncates. Example: a cost of 100 with output 3
                        // and input 2 gives 150.
                        parkEntityCost = (parkEntityCost * currencyConverterData.outputValue) / currencyConverterData.inputValue;
                    }
                    parkValue += parkEntityCost;
                    parkValueFromItemsPlaced += parkEntityCost;

                    ulong defaultTotalValue = parkEntity.GetDefaultTotalValue();

                    if (currencyConverterData != null)
                    {
                        defaultTotalValue = (defaultTotalValue * currencyConverterData.outputValue) / currencyConverterData.inputValue;
                    }

                    // Stores the converted default total value on the entity while the min and max
                    // across the park are tracked.
                    parkEntity.TotalInstanceValue = defaultTotalValue;
                    if (parkEntity.TotalInstanceValue > totalValueMax)
                    {
                        totalValueMax = parkEntity.TotalInstanceValue;
                    }
                    if (parkEntity.TotalInstanceValue < totalValueMin || totalValueMin == -1)
                    {
                        totalValueMin = parkEntity.TotalInstanceValue;
                    }
                }

                // Cards still in the inventory box and upgraded cards count toward park value in
                // every mode.
                parkValue += CardInventory.Instance.totalPlacingCostInTheBox;
                parkValue += CardInventory.Instance.UpgradedCardsTotalValue;

                bool isMainPark = SystemManager.IsPlayingMainPark();
                if (isMainPark || isWaterPark)
                {
                    parkValue += ParkManager.currentParkManager.GetParkExpansionsValue();

                    if (isMainPark)
                    {
                        // Computed only once per instance. The sentinel 1 becomes the real sum,
                        // and later runs reuse that sum.
                        if (scenarioMedalsParkValue == 1)
                        {
                            scenarioMedalsParkValue = 0; //reset the medals park value layer
                            if (Account.Instance.ScenarioResults != null)
                            {
                                List<ScenarioMedalsValue> medalsParkValueList = GameDataManager.GetListFromDatabase<ScenarioMedalsValue>(SCENARIO_MEDALS_VALUE_FILE, true, GameStatus.MainPark);
                                int parkmedal = 3;

                                // Needs at least three medal rows because indexes 0 to 2 are read.
                                if (medalsParkValueList != null && medalsParkValueList.Count >= parkmedal)
                                {
                                    int copperMedal = 1;
                                    int silverMedal = 2;

                                    // Medal tiers add up. A result of 3 adds rows 0, 1 and 2, each
                                    // times ParkValueMultiplier, and a result of 1 adds only row
                                    // 0.
                                    foreach (int scenarioResult in Account.Instance.ScenarioResults)
                                    {
                                        if (scenarioResult >= copperMedal)
                                        {
                                            scenarioMedalsParkValue += (ulong)medalsParkValueList[copperMedal - 1].parkValue * ScenarioMedalsValue.ParkValueMultiplier;
                                            if (scenarioResult >= silverMedal)
                                            {
                                                scenarioMedalsParkValue += (ulong)medalsParkValueList[silverMedal - 1].parkValue * ScenarioMedalsValue.ParkValueMultiplier;
                                                if (scenarioResult >= parkmedal)
                                                {
                                                    scenarioMedalsParkValue += (ulong)medalsParkValueList[parkmedal - 1].parkValue * ScenarioMedalsValue.ParkValueMultiplier;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        parkValue += scenarioMedalsParkValue;

                        // The main park value includes the water park value that the water park
                        // last stored on the player info below.
                        parkValue += SocialPlatformsManager.Instance.PlayerBasicInfo.WaterParkValue;
                    }
                }

                // Floors the value at 1. In the water park it also publishes the value, or 0 when
                // it was floored, for the main park to add.
                if (parkValue < 1)
                {
                    parkValue = 1;

                    if (isWaterPark)
                    {
                        SocialPlatformsManager.Instance.PlayerBasicInfo.WaterParkValue = 0;
                    }
                }
                else if (isWaterPark)
                {
                    SocialPlatformsManager.Instance.PlayerBasicInfo.WaterParkValue = parkValue;
                }

                int maxBasePriceValue = SimulationParameters.GetMaxBasePriceValue();
                float entranceRootValue = SimulationParameters.GetDefaultEntranceRootValue();

                // Called after parkValue is final, since the non-water-park price is derived from
                // it.
                CalculateDefaultParkEntrancePrice(entranceRootValue, maxBasePriceValue);

                ParkEntranceParametersData parkEntranceData = SimulationParameters.GetParkEntranceParameters();

                // Uses presimulationResults.parkCapacity, which DoRunSimulationProcess has not yet
                // refreshed at this point, so storage follows the previous presimulation's
                // capacity.
                CalculateParkEntranceStorage(parkEntranceData);

                // Example: a storage of 1,200 with a percentage of 0.25 gives 300 to collect.
                parkEntranceStorageToCollect = parkEntranceStorage * parkEntranceData.ParkEntranceIconMarkerCollectAmountPercentage;

                // In scenarios that lock prices, the entrance is forced to the rounded default
                // price on every recompute.
                if (SystemManager.IsPlayingScenario()
                     && !ScenarioManager.Instance.currentScenario.CanChangeEntitiesPrice
                     && ParkManager.currentPark != null)
                {
                    ParkEntrance parkEntrance = ParkManager.currentPark.GetParkEntrance();
                    parkEntrance.SetCurrentPrice(Mathf.RoundToInt(parkEntranceDefaultPrice));
                }
            }
        }

        /// <summary>
        /// Logs an error and returns 0 when the database has no best-bonus entry.
        /// </summary>
        public float GetBestEntrancePriceBonusValue()
        {
            EntrancePriceBonusData bonusData = SimulationParameters.GetBestEntrancePriceBonus();
            if (bonusData == null)
            {
                Debug.LogError("Could not find entrance price bonus information! Check simulation database values.");
                return 0.0f;
            }
            return bonusData.entrancePriceBonus;
        }

        /// <summary>
        /// The deviance is the fractional gap from the default price. Example: a default of 10 and
        /// a current price of 12 give 0.2. A default of 0 passes the raw price instead.
        /// </summary>
        public EntrancePriceBonusData GetEntrancePriceBonus()
        {
            float defaultPrice = parkEntranceDefaultPrice;
            float currentPrice = ParkManager.currentPark.GetParkEntrance().GetCurrentPrice();
            float priceDeviance = (defaultPrice != 0) ? ((currentPrice - defaultPrice) / defaultPrice) : currentPrice;
            EntrancePriceBonusData bonusData = SimulationParameters.GetEntrancePriceBonus(priceDeviance);
            return bonusData;
        }


        /// <summary>
        /// Same as the overload above, but for a proposed price instead of the entrance's current
        /// one.
        /// </summary>
        public EntrancePriceBonusData GetEntrancePriceBonus(int price)
        {
            float defaultPrice = parkEntranceDefaultPrice;
            float currentPrice = (float)price;
            float priceDeviance = (defaultPrice != 0) ? ((currentPrice - defaultPrice) / defaultPrice) : currentPrice;
            EntrancePriceBonusData bonusData = SimulationParameters.GetEntrancePriceBonus(priceDeviance);
            return bonusData;
        }

        /// <summary>
        /// Returns 0 when no bonus band matches the current deviance.
        /// </summary>
        public float GetEntrancePriceBonusValue()
        {
            EntrancePriceBonusData bonusData = GetEntrancePriceBonus();
            if (bonusData == null)
            {
                return 0.0f;
            }
            return bonusData.entrancePriceBonus;
        }

        /// <summary>
        /// Returns None when no bonus band matches.
        /// </summary>
        public EntrancePriceBonusTypeEnum GetEntrancePriceBonusStatus()
        {
            EntrancePriceBonusData bonusData = GetEntrancePriceBonus();
            EntrancePriceBonusTypeEnum bonusStatus = EntrancePriceBonusTypeEnum.None;
            if (bonusData != null)
            {
                bonusStatus = bonusData.state;
            }
            return bonusStatus;
        }

        public EntrancePriceBonusTypeEnum GetEntrancePriceBonusStatus(int price)
        {
            EntrancePriceBonusData bonusData = GetEntrancePriceBonus(price);
            EntrancePriceBonusTypeEnum bonusStatus = EntrancePriceBonusTypeEnum.None;
            if (bonusData != null)
            {
                bonusStatus = bonusData.state;
            }
            return bonusStatus;
        }

        #endregion

        /// <summary>
        /// Runs only when the park, spawner and its settings, park manager, world and entrance
        /// block all exist; otherwise the previous results stay in place.
        /// </summary>
        public void RunPresimulationCalculations()
        {
            if (ParkManager.currentPark != null &&
                ParkManager.currentPark.PeepSpawner != null &&
                ParkManager.currentPark.PeepSpawner.spawnSettings != null &&
                ParkManager.currentParkManager != null &&
                ParkManager.currentParkManager.GetWorld() != null &&
                ParkManager.currentParkManager.GetWorld().EntranceBlock != null)
            {
                PresimulationCalculations();
            }
        }

        /// <summary>
        /// A save requested before LoadSimulation has run closes the game with a localized error.
        /// Otherwise the save is queued once for the next frame.
        /// </summary>
        public void SaveSimulation()
        {
            if (!isLoaded)
            {
                SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString("error_save_before_load"), "SimulationManager:SaveSimulation");
                return;
            }

            if (!needLateSave)
            {
                needLateSave = true;
                CoroutineRunner.RunCoroutine(LateSave());
            }
        }

        /// <summary>
        /// Waits one frame so any changes made in the same frame are written in one save.
        /// </summary>
        private IEnumerator LateSave()
        {
            yield return null;

            if (needLateSave)
            {
                needLateSave = false;
                SimulationManagerSaveData saveData = SaveData<SimulationManager, SimulationManagerSaveData>.CreateSaveDataObject(this);
                saveData.Save();
            }
        }

        /// <summary>
        /// isLoaded is set before reading, so saving is allowed even when no save data exists. A
        /// missing save leaves the start-up values, such as a park value of 1.
        /// </summary>
        protected void LoadSimulation()
        {
            isLoaded = true;

            // The first argument follows whether a friend's park is being visited.
            SimulationManagerSaveData saveData = SaveData<SimulationManager, SimulationManagerSaveData>.LoadSaveData(SystemManager.IsVisitingFriendPark(), null);

            if (saveData != null)
            {
                parkValue = saveData.GetParkValue();
                presimulationResults.peepGeneration = saveData.peepsInTheParkFinalValue;
                presimulationResults.parkSatisfaction = saveData.peepSatisfactionFinalValue;
                presimulationResults.funSatisfaction = saveData.peepFunSatisfactionFinalValue;
                presimulationResults.hygieneSatisfaction = saveData.peepHygieneSatisfactionFinalValue;
                presimulationResults.foodSatisfaction = saveData.peepSatietySatisfactionFinalValue;
                presimulationResults.parkCapacity = saveData.parkCapacity;
                revenuePerHourMax = saveData.revenuePerHourMax;
                revenuePerHourMin = saveData.revenuePerHourMin;
            }
        }

        /// <summary>
        /// Reads a save from the given path into a fresh results object, restoring only park value,
        /// peep generation and capacity. It then derives the entrance price and storage using the
        /// database of gameStatusToLoad, with price defaults of 1 when that data is missing. The
        /// water park branch of the price still follows the mode currently being played.
        /// </summary>
        public void LoadAbstractSimulation(string path, GameStatus gameStatusToLoad)
        {
            SimulationManagerSaveData saveData = SaveData<SimulationManager, SimulationManagerSaveData>.LoadSaveData(false, path);
            if (saveData != null)
            {
                presimulationResults = new PresimulationResults();
                parkValue = saveData.GetParkValue();
                presimulationResults.peepGeneration = saveData.peepsInTheParkFinalValue;
                presimulationResults.parkCapacity = saveData.parkCapacity;

                DefaultPriceData defaultPriceData = GameDataManager.GetInstanceFromDatabase<DefaultPriceData>("DefaultPrice", gameStatusToLoad);
                int maxBasePriceValue = defaultPriceData != null ? defaultPriceData.maxBasePrice : 1;
                float entranceRootValue = defaultPriceData != null ? defaultPriceData.rootValue : 1;
                CalculateDefaultParkEntrancePrice(entranceRootValue, maxBasePriceValue);

                ParkEntranceParametersData parkEntranceData = GameDataManager.GetInstanceFromDatabase<ParkEntranceParametersData>("ParkEntranceParameters", gameStatusToLoad);
                CalculateParkEntranceStorage(parkEntranceData);
            }
        }

        /// <summary>
        /// ParkChanged starts a run only outside the editor, and during editing such events are
        /// ignored. Entering the editor or requesting a reload stops the pending repeat run, and
        /// leaving the editor runs the simulation at once.
        /// </summary>
        public void HandleEvent(IComparable gameEvent, object data)
        {
            if (gameEvent is ParkEditorEvent && !isInParkEditorMode)
            {
                ParkEditorEvent parkEditorEvent = (ParkEditorEvent)gameEvent;
                switch (parkEditorEvent)
                {
                    case ParkEditorEvent.ParkChanged:
                        StartSimulationProcess();
                        break;
                }
            }
            else if (gameEvent is GameStateEvent)
            {
                switch ((GameStateEvent)gameEvent)
                {
                    case GameStateEvent.ReloadParkRequested:
                        //Se o simulation manager está prestes a iniciar o contador, mas o park trigger reload foi apertado
                        if (presimEnforcementCoroutine != null)
                        {
                            CoroutineRunner.StopCoroutine(presimEnforcementCoroutine);
                            presimEnforcementCoroutine = null;
                        }
                        break;
                    case GameStateEvent.ParkExited:
                        isInParkEditorMode = false;
                        break;
                    case GameStateEvent.ParkEditorModeState:
                        if (presimEnforcementCoroutine != null)
                        {
                            CoroutineRunner.StopCoroutine(presimEnforcementCoroutine);
                            presimEnforcementCoroutine = null;
                        }
                        isInParkEditorMode = true;
                        break;
                    case GameStateEvent.QuitParkEditorModeState:
                        isInParkEditorMode = false;
                        StartSimulationProcess();
                        break;
                }
            }
        }

        /// <summary>
        /// Public entry point for the same process that park changes trigger.
        /// </summary>
        public void StartSimulation()
        {
            StartSimulationProcess();
        }

        /// <summary>
        /// Stops any pending repeat run, computes at once, then queues exactly one new repeat run,
        /// so rapid calls keep pushing the repeat two minutes ahead.
        /// </summary>
        private void StartSimulationProcess()
        {
            if (presimEnforcementCoroutine != null)
            {
                CoroutineRunner.StopCoroutine(presimEnforcementCoroutine);
                presimEnforcementCoroutine = null;
            }

            DoRunSimulationProcess();

            presimEnforcementCoroutine = EnforcePresim();
            CoroutineRunner.RunCoroutine(presimEnforcementCoroutine);
        }

        /// <summary>
        /// The order matters: park values come first because the presimulation's satisfaction gate
        /// and the entrance price read parkValue. Saving and PresimFinished follow, so listeners
        /// see the finished figures.
        /// </summary>
        private void DoRunSimulationProcess()
        {
            RunSimulationCalculations();

            RunPresimulationCalculations();

            SaveSimulation();

            EventSystem.Dispatch(ParkEditorEvent.PresimFinished);

            if (SystemManager.IsPlayingMainPark())
            {
                CoroutineRunner.RunCoroutine(ScheduleSimPushNotes());
            }
        }

        /// <summary>
        /// For each entity with positive presimulated cash flow, a collect time and a known storage
        /// size, it works out when storage fills. When that time is known, it also works out when a
        /// breakable brick wears out after that point. From each sorted list of times it schedules
        /// one notification at a position set by the push note data.
        /// </summary>
        private IEnumerator ScheduleSimPushNotes()
        {
            if (ParkManager.currentPark != null)
            {
                List<ParkEntity> parkEntities = ParkManager.currentPark.GetParkEntities();
                if (parkEntities != null)
                {
                    int entitiesCount = parkEntities.Count;
                    if (entitiesCount > 0)
                    {
                        // Sorted by time so an index picks an earlier or later moment; duplicate
                        // times are skipped, and the char value is never read.
                        SortedList<DateTime?, char> storageFullTimeList = new SortedList<DateTime?, char>();
                        SortedList<DateTime?, char> brokenTimeList = new SortedList<DateTime?, char>();
                        for (var i = 0; i < entitiesCount; i++)
                        {
                            ParkEntity entity = parkEntities[i];

                            BasicBrick basicBrick = entity.construction.GetBrick<BasicBrick>();
                            CollectableBrick collectableBrick = entity.construction.GetBrick<CollectableBrick>();

                            if (basicBrick != null && basicBrick.CashFlowPresimulation > 0 && collectableBrick != null)
                            {
                                DateTime? lastCashCollectedDate = collectableBrick.LastCashCollectDateTime;
                                int storageAmount;
                                if (lastCashCollectedDate != null && entity.Storage(entity.Level, out storageAmount))
                                {
                                    float cashFlowPerHour = basicBrick.CashFlowPresimulation;
                                    // Minutes until storage is full. Example: a storage of 300 at
                                    // 600 per hour gives 30 minutes.
                                    float timeInMinutesToTriggerPushNote = (((float)storageAmount) / cashFlowPerHour) * 60;
                                    DateTime? storageFullDateTime = TimeManager.Instance.GetDateTimeForWaitTime(timeInMinutesToTriggerPushNote, collectableBrick.LastCashCollectDateTime);
                                    if (storageFullDateTime != null)
                                    {
                                        if (!storageFullTimeList.ContainsKey(storageFullDateTime))
                                        {
                                            storageFullTimeList.Add(storageFullDateTime, ' ');
                                        }

                                        BreakableBrick breakableBrick = entity.construction.GetBrick<BreakableBrick>();
                                        if (breakableBrick != null)
                                        {
                                            int durabilityOfBrick = 0;
                                            if (breakableBrick.GetDurabilityWithBonus(out durabilityOfBrick))
                                            {
                                                // The brick's durability is measured from the moment
                                                // storage becomes full.
                                                DateTime? brickBrokenDate = TimeManager.Instance.GetDateTimeForWaitTime(durabilityOfBrick, storageFullDateTime);
                                                if (brickBrokenDate != null && !brokenTimeList.ContainsKey(brickBrokenDate))
                                                {
                                                    brokenTimeList.Add(brickBrokenDate, ' ');
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Yields at i = 0, 10, 20 and so on, spreading the work across frames.
                            if (i % 10 == 0)
                            {
                                yield return null;
                            }
                        }

                        NotificationsManager noteManager = NotificationsManager.Instance;
                        // Cancels earlier notes first, so only the times computed by this run stay
                        // scheduled.
                        noteManager.CancelNotification(PUSHNOTE_STORAGE_KEY_HASH);
                        noteManager.CancelNotification(PUSHNOTE_BROKEN_KEY_HASH);

                        PushNoteData pushNoteData = SimulationParameters.GetPushNoteData();

                        if (storageFullTimeList.Count > 0)
                        {
                            // Chooses a moment by fraction through the sorted times, clamped to
                            // the last one. Example: a trigger of 0.5 with 5 times gives index 2,
                            // the third earliest.
                            int index = Mathf.FloorToInt(pushNoteData.pNFullRideTrigger * storageFullTimeList.Count);
                            if (index >= storageFullTimeList.Count)
                            {
                                index = storageFullTimeList.Count - 1;
                            }
                            noteManager.ScheduleNotification(NotificationsManager.NotificationType.Park, storageFullTimeList.Keys[index].Value, Localization.Instance.GetLocalizedString(PUSHNOTE_STORAGE_KEY), PUSHNOTE_STORAGE_KEY_HASH);
                        }

                        if (brokenTimeList.Count > 0)
                        {
                            int index = Mathf.FloorToInt(pushNoteData.pNBrokenTrigger * brokenTimeList.Count);
                            if (index >= brokenTimeList.Count)
                            {
                                index = brokenTimeList.Count - 1;
                            }
                            noteManager.ScheduleNotification(NotificationsManager.NotificationType.Park, brokenTimeList.Keys[index].Value, Localization.Instance.GetLocalizedString(PUSHNOTE_BROKEN_KEY), PUSHNOTE_BROKEN_KEY_HASH);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs the process a second time after the two-minute wait and does not queue another
        /// repeat.
        /// </summary>
        private IEnumerator EnforcePresim()
        {
            yield return presimEnforcementWait;

            DoRunSimulationProcess();
        }

        /// <summary>
        /// Compares the current capacity share of the entity's category with its maximum share.
        /// Returns -1 for categories not listed and for utilities that are not bathrooms.
        /// </summary>
        public float GetCapacityRatioByType(ParkEntity parkEntity)
        {
            float capacityRatio = -1f;

            switch (parkEntity.parkEntityData.cardType)
            {
                case CardTypeEnum.Blueprint:
                case CardTypeEnum.BYO:
                case CardTypeEnum.FlatRide:
                case CardTypeEnum.Shop:
                    capacityRatio = ((ParkManager.currentPark.ParkStatistics.currentRideCapacity + ParkManager.currentPark.ParkStatistics.currentShopCapacity) / ParkManager.currentPark.ParkStatistics.currentParkCapacity) * (ParkManager.currentPark.ParkStatistics.maxParkCapacity / (ParkManager.currentPark.ParkStatistics.maxRideCapacity + ParkManager.currentPark.ParkStatistics.maxShopCapacity));
                    break;
                case CardTypeEnum.Resto:
                    capacityRatio = (ParkManager.currentPark.ParkStatistics.currentRestoCapacity / ParkManager.currentPark.ParkStatistics.currentParkCapacity) * (ParkManager.currentPark.ParkStatistics.maxParkCapacity / ParkManager.currentPark.ParkStatistics.maxRestoCapacity);
                    break;
                case CardTypeEnum.Utilities:
                    if (parkEntity.parkEntityData is BathroomData)
                    {
                        capacityRatio = (ParkManager.currentPark.ParkStatistics.currentToiletCapacity / ParkManager.currentPark.ParkStatistics.currentParkCapacity) * (ParkManager.currentPark.ParkStatistics.maxParkCapacity / ParkManager.currentPark.ParkStatistics.maxToiletCapacity);
                    }
                    break;
            }

            return capacityRatio;
        }

        /// <summary>
        /// Same pattern for fun or food quality; utilities and categories not listed give -1.
        /// </summary>
        public float GetQualityRatioByType(ParkEntity parkEntity)
        {
            float qualityRatio = -1f;

            switch (parkEntity.parkEntityData.cardType)
            {
                case CardTypeEnum.Blueprint:
                case CardTypeEnum.BYO:
                case CardTypeEnum.FlatRide:
                case CardTypeEnum.Shop:
                    qualityRatio = ((ParkManager.currentPark.ParkStatistics.currentRideFun + ParkManager.currentPark.ParkStatistics.currentShopFun) / ParkManager.currentPark.ParkStatistics.currentParkCapacity) * (ParkManager.currentPark.ParkStatistics.maxParkCapacity / (ParkManager.currentPark.ParkStatistics.maxRideFun + ParkManager.currentPark.ParkStatistics.maxShopFun));
                    break;
                case CardTypeEnum.Resto:
                    qualityRatio = (ParkManager.currentPark.ParkStatistics.currentFood / ParkManager.currentPark.ParkStatistics.currentParkCapacity) * (ParkManager.currentPark.ParkStatistics.maxParkCapacity / ParkManager.currentPark.ParkStatistics.maxFood);
                    break;
            }

            return qualityRatio;
        }

        /// <summary>
        /// Outside the water park the price is the parkValue-th root using entranceRootValue,
        /// capped at maxBasePriceValue. Example: a value of 1,000,000 with root 3 gives 100. The
        /// water park uses the starting price plus the medal bonus and has no cap. Any result below
        /// 1 becomes 1.
        /// </summary>
        private void CalculateDefaultParkEntrancePrice(float entranceRootValue, int maxBasePriceValue)
        {
            bool isWaterPark = SystemManager.IsPlayingWaterPark();
            float defaultEntrancePrice = 0.0f;
            if (isWaterPark)
            {
                defaultEntrancePrice = SimulationParameters.GetDefaultStartingPriceValue() + scenarioMedalsWPValue;
            }
            else
            {
                defaultEntrancePrice = (float)Math.Pow(parkValue, 1 / entranceRootValue);
            }

            if (defaultEntrancePrice < 1)
            {
                parkEntranceDefaultPrice = 1;
            }
            else if (defaultEntrancePrice > maxBasePriceValue && !isWaterPark)
            {
                parkEntranceDefaultPrice = maxBasePriceValue;
            }
            else
            {
                parkEntranceDefaultPrice = defaultEntrancePrice;
            }
        }

        /// <summary>
        /// The base storage amount plus an estimate (price × capacity × time to fill) rounded to
        /// the nearest 100, added only when the estimate exceeds 1. Example: 1234 adds 1200 and
        /// 1278 adds 1300.
        /// </summary>
        private void CalculateParkEntranceStorage(ParkEntranceParametersData entranceData)
        {
            parkEntranceStorage = entranceData.ParkEntranceStorageAmount;

            float approximatedStorage = (parkEntranceDefaultPrice * presimulationResults.parkCapacity * entranceData.ParkEntranceTimeToFill);
            if (approximatedStorage > 1)
            {
                float modulusApprox = approximatedStorage % 100;
                if (modulusApprox >= 50)
                {
                    parkEntranceStorage += (int)(approximatedStorage + 100 - modulusApprox);
                }
                else
                {
                    parkEntranceStorage += (int)(approximatedStorage - modulusApprox);
                }
            }
        }
    }
}
