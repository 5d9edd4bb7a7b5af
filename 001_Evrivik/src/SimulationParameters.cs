/*
 * Loads the game's simulation tuning tables from the game database through Initialize into private
 * static fields, and exposes them through static getters used by peep, ride, park-value and VIP
 * logic. Initialize also derives extra values in place, such as a percentage, an hours value, need
 * factors, a weight sum and a list of visual ride times, so it must run before any getter that
 * reads those fields. Most lookups walk a threshold table in order and pick a row by comparing a
 * value against its bounds, so rows must be stored sorted, and the ride chart rows must follow the
 * preference enum order. Many getters return a fixed fallback when their table was not loaded,
 * while several others read their field directly.
 */
using System.Collections.Generic;
using UnityEngine;
using Evrivik.RCTM.IAP;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.AI.Peeps;
using Evrivik.RCTM.GameSystem;


public class SimulationParameters
{
    /// <summary>
    /// Pairs a ride price ratio row with the entrance price bonus enum value that Initialize
    /// assigns to it from its position in the source list.
    /// </summary>
    public class RidePriceRatioBonusInfo
    {
        public RidePriceRatioBonusData ridePriceBonus;
        public EntrancePriceBonusTypeEnum status;

        public RidePriceRatioBonusInfo(RidePriceRatioBonusData ridePriceBonus,EntrancePriceBonusTypeEnum status)
        {
            this.ridePriceBonus = ridePriceBonus;
            this.status = status;
        }
    }

    /// <summary>
    /// Starting values for a peep's fun, food and hygiene satisfaction and for overall
    /// satisfaction; all four are set to 50.
    /// </summary>
    public const int INITIAL_SATISFACTION_FUN = 50;
    public const int INITIAL_SATISFACTION_FOOD = 50;
    public const int INITIAL_SATISFACTION_HYGIENE = 50;
    public const int INITIAL_OVERALL_SATISFACTION = 50;

    //DB Values that need to be loaded once
    #region Loaded Once DB Values

    private static List<PeepOverallSatisfactionData> peepOverallSatisfaction;
    private static List<PeepNeedGaugeData> peepNeedGauge;

    private static List<EntrancePriceBonusData> entranceBonus;
    private static List<RidePriceRatioBonusInfo> ridePriceBonus;//Amount vs Unlock State
    private static List<HygienePerRideData> hygienePerRide;//Hygiene Nausea vs Amount
    private static List<RideEINChartData> rideEINChart;//RideEINChart Excitement Intensity Nausea vs Amounts

    private static DefaultPriceData defaultPrice;

    private static ParkEntranceParametersData parkEntranceParameters;

    private static DecoBonusData decoBonus;//bonus of the peep in regard to the decoration in the antechamber 
    private static FoodPreferenceBonusData foodPreferenceBonus;//satisfaction bonus for a restaurant that serves a food preference
    private static FirstTimeBonusData firstTimeBonus;//satisfaction bonus for a first time visit
    private static PeepPrefIBonusData peepPrefIBonus;//Ride intensity preference bonus
    private static StayInRideData stayInRide;

    private static PeepChoiceListData peepChoiceListData;
    private static GeneralPeepStatsData generalPeepStats;

    private static PeepTravelOvertimeDecayData peepTravelOvertimeDecay;//Peeps travel and waiting in queue overtimeDecay
    private static PeepActivityOvertimeDecayData peepActivityOvertimeDecay;//Peeps ride,eating, using shops overTimeDecay

    /// <summary>
    /// One fill-to-collect value per card level, copied in table order so index 0 belongs to level
    /// 1; read by GetFillToCollectValue.
    /// </summary>
    private static List<float> fillToCollectPerLevel;

    private static ParkValueData parkValueData;//penalty for having too many duplicates of the same entity

    private static List<PeepChoiceWeightListData> entitySelectionWeights;
    private static Dictionary<ChoiceWeightTypeEnum, float> selectionCriteriaWeights;//weights for selecting card criterias

    private static Dictionary<CardTypeEnum, float> repetingEntitiesPenalties;//penalty per entity type

    private static MarketingBonusData marketingBonus;//affects the general popularity of the park
    private static PeepTrainBoostData peepTrainBoost;//affects staying time outside the ride (Ticket buyer), general park popularity (queue arrival), train speed

    private static List<RideVisualLoadData> rideVisualLoadThresholds;

    private static PeepRandomizationParameters peepRandomizationParameters;//affects the values when a peep is first randomized

    private static PeepNeedThresholdData peepNeedThresholdData;//values that affect need increase, penalty and restoration

    private static PeepSatisfactionWeightData peepSatisfactionWeightData;

    private static PushNoteData pushNoteData;

    private static List<JanitorModifierData> janitorModifierData;//truck trash time modifiers

    private static VIPBonus vipBonus;

    private static List<CurrencyConverterData> currencyConverters;

    private static List<MedalsBonusData> medalsBonus;

    #endregion

    #region Dynamic Stats Collected
    /// <summary>
    /// Cursor into stayInRide.visualInRideTimes for round-robin selection; Initialize resets it to
    /// -1 so the first call lands on index 0. It is shared by every caller, so the sequence
    /// advances globally rather than per peep.
    /// </summary>
    private static int visualInRideTimeIndex;
    #endregion

    #region Initialize
    /// <summary>
    /// Must run before the getters; it replaces every cached table. Several steps below use the
    /// loaded ParkEntranceParameters, ParkValue, GeneralPeepStats, NeedThreshold and
    /// PeepSatisfactionWeightData instances and the WeightList count without a null check, so those
    /// database rows need to exist.
    /// </summary>
    public static void Initialize()
    {
        //Peep Satisfaction
        peepOverallSatisfaction = GameDataManager.GetListFromDatabase<PeepOverallSatisfactionData>("OverallSatisfaction", true);
        peepNeedGauge = GameDataManager.GetListFromDatabase<PeepNeedGaugeData>("NeedGauge", true);

        //Entrance Price XML import
        entranceBonus = GameDataManager.GetListFromDatabase<EntrancePriceBonusData>("EntrancePriceBonus", true);
        // Ride price ratio rows come from DefaultProfilesDistribution rather than the database,
        // and each row's position decides its enum status.
        List<RidePriceRatioBonusData> ridePriceBonusData = DefaultProfilesDistribution.PriceRatioBonus;
        ridePriceBonus = new List<RidePriceRatioBonusInfo>();

        for (int i = 0; i < ridePriceBonusData.Count; i++)
        {
            // Status is the position plus one, so the first row gets the enum value 1, the second
            // 2, and so on; row order must therefore match the enum order.
            RidePriceRatioBonusInfo info = new RidePriceRatioBonusInfo(ridePriceBonusData[i], (EntrancePriceBonusTypeEnum)(i + 1));
            ridePriceBonus.Add(info);
        }

        hygienePerRide = GameDataManager.GetListFromDatabase<HygienePerRideData>("HPerRide", true);
        rideEINChart = GameDataManager.GetListFromDatabase<RideEINChartData>("RideEINChart", true);

        defaultPrice = GameDataManager.GetInstanceFromDatabase<DefaultPriceData>("DefaultPrice");

        parkEntranceParameters = GameDataManager.GetInstanceFromDatabase<ParkEntranceParametersData>("ParkEntranceParameters");        
        // Stores the collect amount as a fraction: a value of 25 becomes 0.25.
        parkEntranceParameters.ParkEntranceIconMarkerCollectAmountPercentage = parkEntranceParameters.ParkEntranceIconMarkerCollectAmount / 100.0f;

        decoBonus = GameDataManager.GetInstanceFromDatabase<DecoBonusData>("DecoBonus");
        foodPreferenceBonus = GameDataManager.GetInstanceFromDatabase<FoodPreferenceBonusData>("FoPerResto");
        firstTimeBonus = GameDataManager.GetInstanceFromDatabase<FirstTimeBonusData>("FirstTime");
        peepPrefIBonus = GameDataManager.GetInstanceFromDatabase<PeepPrefIBonusData>("PrefIBonus");

        peepChoiceListData = GameDataManager.GetInstanceFromDatabase<PeepChoiceListData>("ChoiceList");

        peepTravelOvertimeDecay = GameDataManager.GetInstanceFromDatabase<PeepTravelOvertimeDecayData>("TravelOvertimeDecay");
        peepActivityOvertimeDecay = GameDataManager.GetInstanceFromDatabase<PeepActivityOvertimeDecayData>("ActivityOvertimeDecay");

        List<FillToCollectData> fillToCollect = GameDataManager.GetListFromDatabase<FillToCollectData>("FillToCollect", true);
        fillToCollectPerLevel = new List<float>();
         
        // When the table is missing the list stays empty, and GetFillToCollectValue then falls
        // back to 0.1.
        if (fillToCollect != null)
        {
            for (int fill = 0, l = fillToCollect.Count; fill < l; ++fill)
            {
                fillToCollectPerLevel.Add(fillToCollect[fill].fillToCollect);
            }
        }

        stayInRide = GameDataManager.GetInstanceFromDatabase<StayInRideData>("StayInRide");
        //Calculate a list of optional times in rides
        if (stayInRide != null)
        {
            // Builds the visual ride times from min to max inclusive in fixed steps: min 2, max 4
            // and increment 1 give 2, 3 and 4.
            stayInRide.visualInRideTimes = new List<float>();
            visualInRideTimeIndex = -1;
            float min = stayInRide.visualInRideTimeMin;
            while (min <= stayInRide.visualInRideTimeMax)
            {
                stayInRide.visualInRideTimes.Add(min);
                min += stayInRide.visualInRideTimeIncrement;
            }
        }

        entitySelectionWeights = GameDataManager.GetListFromDatabase<PeepChoiceWeightListData>("WeightList", true);
        selectionCriteriaWeights = new Dictionary<ChoiceWeightTypeEnum, float>();

        // An empty weight table falls back to four equal weights of 25 for Ipref, Level,
        // PriceRatio and Recent, totalling 100.
        if (entitySelectionWeights.Count > 0)
        {
            for (int i = 0; i < entitySelectionWeights.Count; i++)
            {
                // Dictionary.Add throws if the table lists the same type twice, so each
                // ChoiceWeightTypeEnum may appear only once.
                selectionCriteriaWeights.Add(entitySelectionWeights[i].type, (float)entitySelectionWeights[i].weight);
            }
        }
        else
        {
            selectionCriteriaWeights.Add(ChoiceWeightTypeEnum.Ipref, 25.0f);
            selectionCriteriaWeights.Add(ChoiceWeightTypeEnum.Level, 25.0f);
            selectionCriteriaWeights.Add(ChoiceWeightTypeEnum.PriceRatio, 25.0f);
            selectionCriteriaWeights.Add(ChoiceWeightTypeEnum.Recent, 25.0f);
        }

        parkValueData = GameDataManager.GetInstanceFromDatabase<ParkValueData>("ParkValue");

        // Per-type penalties for repeated entities; restaurants reuse the shop penalty, and types
        // not listed here read as 0 in GetParkValuePenalty.
        repetingEntitiesPenalties = new Dictionary<CardTypeEnum, float>();
        repetingEntitiesPenalties.Add(CardTypeEnum.FlatRide, parkValueData.ridePlacedPenality);
        repetingEntitiesPenalties.Add(CardTypeEnum.Shop, parkValueData.shopPlacedPenality);
        repetingEntitiesPenalties.Add(CardTypeEnum.Resto, parkValueData.shopPlacedPenality);
        repetingEntitiesPenalties.Add(CardTypeEnum.Prop, parkValueData.propPlacedPenality);

        marketingBonus = GameDataManager.GetInstanceFromDatabase<MarketingBonusData>("Marketing");
        peepTrainBoost = GameDataManager.GetInstanceFromDatabase<PeepTrainBoostData>("PeepTrainBoost");

        rideVisualLoadThresholds = GameDataManager.GetListFromDatabase<RideVisualLoadData>("RideVisualLoad", true);

        generalPeepStats = GameDataManager.GetInstanceFromDatabase<GeneralPeepStatsData>("GeneralPeepStats");
        // Converts the maximum staying time from minutes to hours: 90 minutes becomes 1.5.
        generalPeepStats.maxStayingTimeInHours = generalPeepStats.maxStayingTime / 60.0f;

        peepRandomizationParameters = GameDataManager.GetInstanceFromDatabase<PeepRandomizationParameters>("PeepRandomizationParameters");

        peepNeedThresholdData = GameDataManager.GetInstanceFromDatabase<PeepNeedThresholdData>("NeedThreshold");
        // The factor scales the food threshold up to 100: a threshold of 40 gives 2.5. A threshold
        // of zero or less leaves the factor at whatever the loaded data held, avoiding a division
        // by zero; hygiene below follows the same rule.
        if (peepNeedThresholdData.food > 0.0f)
        {
            peepNeedThresholdData.foodFactor = 100.0f / peepNeedThresholdData.food;
        }

        if (peepNeedThresholdData.hygiene > 0.0f)
        {
            peepNeedThresholdData.hygieneFactor = 100.0f / peepNeedThresholdData.hygiene;
        }

        peepSatisfactionWeightData = GameDataManager.GetInstanceFromDatabase<PeepSatisfactionWeightData>("PeepSatisfactionWeightData");
        // Caches the sum of the three satisfaction weights; weights 2, 1 and 1 give 4.
        peepSatisfactionWeightData.sumSatisfactionWeight = peepSatisfactionWeightData.funSatisfactionWeight +
                                                            peepSatisfactionWeightData.satietySatisfactionWeight +
                                                            peepSatisfactionWeightData.hygieneSatisfactionWeight;

        // A zero or negative sum is replaced by 1 so the stored sum is always positive.
        if (peepSatisfactionWeightData.sumSatisfactionWeight <= 0)
        {
            peepSatisfactionWeightData.sumSatisfactionWeight = 1;
        }

        pushNoteData = GameDataManager.GetInstanceFromDatabase<PushNoteData>("PushNote");

        janitorModifierData = GameDataManager.GetListFromDatabase<JanitorModifierData>("JanitorModfier", true);

        vipBonus = GameDataManager.GetInstanceFromDatabase<VIPBonus>("VIPBonus");

        // Currency converters and medal bonuses are loaded only in the water park mode; otherwise
        // the fields keep their previous value, null on a first run, and their getters return null
        // or 0.
        if (SystemManager.IsPlayingWaterPark())
        {
            currencyConverters = GameDataManager.GetListFromDatabase<CurrencyConverterData>("CurrencyConverter", true);
            medalsBonus = GameDataManager.GetListFromDatabase<MedalsBonusData>("MedalsBonus", true);
        }
    }
    #endregion

    #region Selection List Weight
    /// <summary>
    /// Returns a fresh copy of the criteria weights so callers can change or remove entries without
    /// altering the shared table.
    /// </summary>
    public static Dictionary<ChoiceWeightTypeEnum, float> GetEntitySelectionWeights()
    {
        Dictionary<ChoiceWeightTypeEnum, float> criteriaWeights = new Dictionary<ChoiceWeightTypeEnum, float>();
        Dictionary<ChoiceWeightTypeEnum, float>.Enumerator i = selectionCriteriaWeights.GetEnumerator();

        while (i.MoveNext())
        {
            criteriaWeights.Add(i.Current.Key, i.Current.Value);
        }


        return criteriaWeights;
    }
    #endregion

    #region Entrance Information
    public static ParkEntranceParametersData GetParkEntranceParameters()
    {
        return parkEntranceParameters;
    }
    #endregion

    #region Park Value
    public static MarketingBonusData GetMarketingBonusValue()
    {
        return marketingBonus;
    }

    public static PeepTrainBoostData GetPeepTrainBoostValue()
    {
        return peepTrainBoost;
    }

    /// <summary>
    /// TryGetValue leaves the out value at 0 for a type with no entry, so unlisted card types carry
    /// no penalty.
    /// </summary>
    public static float GetParkValuePenalty(CardTypeEnum type)
    {
        float valueReturned;
        repetingEntitiesPenalties.TryGetValue(type, out valueReturned);
        return valueReturned;
    }

    /// <summary>
    /// Rows must be sorted by loadTresholdMin ascending. The loop starts at the second row and
    /// stops at the first row whose minimum exceeds the load, returning the row before it, so row 0
    /// catches every load below row 1's minimum and a load above all minimums gets the last row.
    /// With minimums 0, 30 and 70, a load of 50 stops at index 2 and returns row 1. The table must
    /// hold at least one row.
    /// </summary>
    public static RideVisualLoadData GetRideVisualLoadThresholds(float load)
    {
        int i = 1;
        for (; i < rideVisualLoadThresholds.Count; ++i)
        {
            RideVisualLoadData data = rideVisualLoadThresholds[i];
            if (load < data.loadTresholdMin)
            {
                break;
            }
        }


        return rideVisualLoadThresholds[i - 1];
    }
    #endregion

    #region Peep Preferences and Satisfaction

    /// <summary>
    /// Same banding as GetRideVisualLoadThresholds but returns the row index: with minimums 0, 25,
    /// 50 and 75, a factor of 60 stops at index 3 and returns 2, and any factor of 75 or more
    /// returns 3.
    /// </summary>
    public static int GetPeepOverallSatisfactionIndex(float factor)
    {
        int i = 1;
        for(; i < peepOverallSatisfaction.Count;++i)
        {
            PeepOverallSatisfactionData data = peepOverallSatisfaction[i];
            if(factor < data.satisfactionTresholdMin)
            {
                break;
            }          
        }


        return (i - 1);
    }

    /// <summary>
    /// Index of the need gauge band for the factor, chosen the same way as
    /// GetPeepOverallSatisfactionIndex.
    /// </summary>
    public static int GetPeepNeedGaugeIndex(float factor)
    {
        int i = 1;
        for (; i < peepNeedGauge.Count; ++i)
        {
            PeepNeedGaugeData data = peepNeedGauge[i];
            if (factor < data.satisfactionTresholdMin)
            {
                break;
            }
        }


        return (i - 1);
    }

    /// <summary>
    /// The index is clamped to 0 through 4, so the gauge table needs at least five rows; an index
    /// of 7 reads row 4. higherLimit picks the band's maximum instead of its minimum.
    /// </summary>
    public static float GetPeepNeedGaugeValue(int index,bool higherLimit = false)
    {
        int i = System.Math.Max(0, System.Math.Min(4, index));
        if (higherLimit == true)
        {
            return peepNeedGauge[i].satisfactionTresholdMax;
        }

        return peepNeedGauge[i].satisfactionTresholdMin;
    }

    /// <summary>
    /// Treats the first entrance bonus row as the best one, so the table must be ordered best
    /// first; returns null when it is missing or empty.
    /// </summary>
    public static EntrancePriceBonusData GetBestEntrancePriceBonus()
    {
        if (entranceBonus != null && entranceBonus.Count > 0)
        {
            return entranceBonus[0];
        }

        return null;
    }

    /// <summary>
    /// Returns VeryCheap every time without reading the table.
    /// </summary>
    public static EntrancePriceBonusTypeEnum GetBestEntrancePriceBonusEnumValue()
    {
        return EntrancePriceBonusTypeEnum.VeryCheap;
    }

    /// <summary>
    /// Linear search by state; returns null when the table is missing or no row matches.
    /// </summary>
    public static EntrancePriceBonusData GetEntrancePriceBonusByType(EntrancePriceBonusTypeEnum desiredPriceBonus)
    {
        EntrancePriceBonusData entrancePriceBonus = null;
        if (entranceBonus != null)
        {
            for (int i = 0; i < entranceBonus.Count; i++)
            {
                entrancePriceBonus = entranceBonus[i];
                if (entrancePriceBonus.state == desiredPriceBonus)
                {
                    return entrancePriceBonus;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first row whose parkPriceRatioTresholdMax is at least priceDiff, so rows must be
    /// sorted by that maximum. A ratio above every maximum gets the last row, and a missing or
    /// empty table gives null. With maximums 0.8, 1.0 and 1.5, a ratio of 1.2 returns the third
    /// row.
    /// </summary>
    public static EntrancePriceBonusData GetEntrancePriceBonus(float priceDiff)
    {
        EntrancePriceBonusData entrancePriceBonus = null;
        if (entranceBonus != null)
        {
            for (int i = 0; i < entranceBonus.Count; i++)
            {
                entrancePriceBonus = entranceBonus[i];
                if (priceDiff <= entrancePriceBonus.parkPriceRatioTresholdMax)
                {
                    return entrancePriceBonus;
                }
            }
        }

        return entrancePriceBonus;
    }

    /// <summary>
    /// Same first-match rule as GetEntrancePriceBonus, applied to the ride rows'
    /// priceDiffTresholdMax and returning the paired enum status along with the row.
    /// </summary>
    public static RidePriceRatioBonusInfo GetRidePriceBonus(float priceDiff)
    {
        RidePriceRatioBonusInfo entrancePriceBonus = null;
        if (entranceBonus != null)
        {
            for (int i = 0; i < ridePriceBonus.Count; i++)
            {
                entrancePriceBonus = ridePriceBonus[i];
                if (priceDiff <= entrancePriceBonus.ridePriceBonus.priceDiffTresholdMax)
                {
                    return entrancePriceBonus;
                }
            }
        }

        return entrancePriceBonus;
    }

    /// <summary>
    /// Falls back to a root value of 1 when no default price row was loaded; the two getters below
    /// fall back to 1 as well.
    /// </summary>
    public static float GetDefaultEntranceRootValue()
    {
        if (defaultPrice != null)
        {
            return defaultPrice.rootValue;
        }

        return 1.0f;
    }

    public static int GetDefaultStartingPriceValue()
    {
        if (defaultPrice != null)
        {
            return defaultPrice.startingPrice;
        }

        return 1;
    }

    public static int GetMaxBasePriceValue()
    {
        if (defaultPrice != null)
        {
            return defaultPrice.maxBasePrice;
        }

        return 1;
    }

    /// <summary>
    /// Returns 0 when no deco row was loaded; the food preference and first-time bonus getters
    /// below do the same.
    /// </summary>
    public static float GetDecoBonusValue()
    {
        if (decoBonus != null)
        {
            return decoBonus.decoBonusMulti;
        }

        return 0.0f;
    }

    public static int GetFoodPreferenceBonusValue()
    {
        if (foodPreferenceBonus != null)
        {
            return foodPreferenceBonus.foodPrefBonus;
        }

        return 0;
    }

    public static int GetFirstTimeBonusValue()
    {
        if (firstTimeBonus != null)
        {
            return firstTimeBonus.firstTimeBonus;
        }

        return 0;
    }
    #endregion

    #region Ride HIE Modifiers

    /// <summary>
    /// Picks the first row whose intensityTresholdMax is at least the nausea and returns its
    /// hygiene bonus. A nausea above every maximum gets the last row's bonus; a missing or empty
    /// table gives 1.
    /// </summary>
    public static float GetHygieneBonusValue(float nausea)
    {
        HygienePerRideData hygieneData = null;
        if (hygienePerRide != null)
        {
            for (int i = 0; i < hygienePerRide.Count; i++)
            {
                hygieneData = hygienePerRide[i];
                if (nausea <= hygieneData.intensityTresholdMax)
                {
                    return hygieneData.hygieneNBonus;
                }
            }
        }

        if (hygieneData == null)
        {
            return 1.0f;
        }

        return hygieneData.hygieneNBonus;
    }

    /// <summary>
    /// Returns the index of the first chart row whose general scale range contains the stat, cast
    /// to RidePreference, so row order must match the enum order. Bounds are inclusive; a value in
    /// a gap between rows, outside every row, or an empty chart yields Extreme.
    /// </summary>
    public static PeepCategory.RidePreference GetRideStatType(float stat)
    {
        if (rideEINChart == null || rideEINChart.Count == 0)
        {
            return PeepCategory.RidePreference.Extreme;
        }

        int amount = rideEINChart.Count;

        for (int i = 0; i < amount; ++i)
        {
            RideEINChartData data = rideEINChart[i];
            if (stat >= data.scaleTresholdMin && stat <= data.scaleTresholdMax)
            {
                return (PeepCategory.RidePreference)i;
            }
        }

        return PeepCategory.RidePreference.Extreme;
    }

    /// <summary>
    /// Same lookup as GetRideStatType, using the intensity columns of each row.
    /// </summary>
    public static PeepCategory.RidePreference GetRideIntensityType(float intensity)
    {
        if (rideEINChart == null || rideEINChart.Count == 0)
        {
            return PeepCategory.RidePreference.Extreme;
        }

        int amount = rideEINChart.Count;

        for (int i = 0; i < amount; ++i)
        {
            RideEINChartData data = rideEINChart[i];
            if (intensity >= data.iScaleTresholdMin && intensity <= data.iScaleTresholdMax)
            {
                return (PeepCategory.RidePreference)i;
            }
        }

        return PeepCategory.RidePreference.Extreme;
    }

    /// <summary>
    /// Same lookup as GetRideStatType, using the excitement columns of each row.
    /// </summary>
    public static PeepCategory.RidePreference GetRideExcitementType(float excitement)
    {
        if (rideEINChart == null || rideEINChart.Count == 0)
        {
            return PeepCategory.RidePreference.Extreme;
        }

        int amount = rideEINChart.Count;

        for (int i = 0; i < amount; ++i)
        {
            RideEINChartData data = rideEINChart[i];
            if (excitement >= data.eScaleTresholdMin && excitement <= data.eScaleTresholdMax)
            {
                return (PeepCategory.RidePreference)i;
            }
        }

        return PeepCategory.RidePreference.Extreme;
    }

    /// <summary>
    /// Same lookup as GetRideStatType, using the nausea columns of each row.
    /// </summary>
    public static PeepCategory.RidePreference GetRideNauseaType(float nausea)
    {
        if (rideEINChart == null || rideEINChart.Count == 0)
        {
            return PeepCategory.RidePreference.Extreme;
        }

        int amount = rideEINChart.Count;

        for (int i = 0; i < amount; ++i)
        {
            RideEINChartData data = rideEINChart[i];
            if (nausea >= data.nScaleTresholdMin && nausea <= data.nScaleTresholdMax)
            {
                return (PeepCategory.RidePreference)i;
            }
        }

        return PeepCategory.RidePreference.Extreme;
    }

    /// <summary>
    /// Reads the chart row at the peep's preference index and checks the intensity against that
    /// row's general scale bounds, inclusive at both ends; false when no chart is loaded.
    /// </summary>
    public static bool IsPreferredIntensity(float intensity,PeepCategory.RidePreference peepPreference)
    {
        if (rideEINChart == null || rideEINChart.Count == 0)
        {
            return false;
        }

        RideEINChartData data = rideEINChart[(int)peepPreference];
        if(intensity >= data.scaleTresholdMin && intensity <= data.scaleTresholdMax)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Compares the intensity with the general scale range of the row chosen by the peep's
    /// preference and returns the under, on or over bonus. With a range of 3 to 6, an intensity of
    /// 2 gives underIPrefBonus, 7 gives overIPrefBonus and 4 gives onIPrefBonus. Missing chart or
    /// bonus data gives 0.
    /// </summary>
    public static int GetIPrefBonusValue(float intensity,PeepCategory.RidePreference peepPreference)
    {
        if(rideEINChart == null || rideEINChart.Count == 0 || rideEINChart.Count < (int)peepPreference || peepPrefIBonus == null)
        {
            return 0;
        }

        RideEINChartData data = rideEINChart[(int)peepPreference];
        if(intensity < data.scaleTresholdMin)
        {
            return peepPrefIBonus.underIPrefBonus;
        }
        if(intensity > data.scaleTresholdMax)
        {
            return peepPrefIBonus.overIPrefBonus;
        }

        return peepPrefIBonus.onIPrefBonus;

    }
    #endregion

    #region PeepActor Params

    /// <summary>
    /// Simulated seconds a peep spends in an entity; 1 when the stay data is missing.
    /// </summary>
    public static float GetPresimTimeInEntityInSeconds()
    {
        if(stayInRide == null)
        {
            return 1.0f;      
        }

        return stayInRide.inRideTime;
    }

    /// <summary>
    /// Steps through the precomputed visual times in order and wraps to the start after the last,
    /// so with times 2, 3 and 4 successive calls return 2, 3, 4, 2 and so on.
    /// </summary>
    public static float GetRandonVisualTimeInEntityInSeconds()
    {
        if (stayInRide == null)
        {
            return 1.0f;
        }

        ++visualInRideTimeIndex;
        if(visualInRideTimeIndex >= stayInRide.visualInRideTimes.Count)
        {
            visualInRideTimeIndex = 0;
        }

        return stayInRide.visualInRideTimes[visualInRideTimeIndex];
    }

    /// <summary>
    /// Defaults to 30 activities when no stay data was loaded.
    /// </summary>
    public static int GetMaxPeepActivities()
    {
        if(stayInRide == null)
        {
            return 30;
        }

        return stayInRide.activitiesMax;
    }

    public static int GetPeepChoiceListSize()
    {
        if(peepChoiceListData == null)
        {
            return 1;
        }
   

        return peepChoiceListData.amountPerList;
    }

    /// <summary>
    /// The general peep stat getters here return 1 when the row is missing.
    /// </summary>
    public static int GetPeepWalkingSpeed()
    {
        if(generalPeepStats == null)
        {
            return 1;
        }

        return generalPeepStats.walkingSpeed;
    }

    public static int GetPeepParkKnowledge()
    {
        if (generalPeepStats == null)
        {
            return 1;
        }

        return generalPeepStats.parkKnowledge;
    }

    public static int GetPeepMaxStayingTimeInMinutes()
    {
        if (generalPeepStats == null)
        {
            return 1;
        }

        return generalPeepStats.maxStayingTime;
    }

    /// <summary>
    /// Uses the hours value derived in Initialize: 1.5 hours gives 5400 seconds. Returns 1 when the
    /// row is missing.
    /// </summary>
    public static float GetPeepMaxStayingTimeInSeconds()
    {
        if (generalPeepStats == null)
        {
            return 1.0f;
        }

        return generalPeepStats.maxStayingTimeInHours * 3600.0f;
    }

    /// <summary>
    /// Returns a new default instance when none was loaded, so callers always get an object, but
    /// changes to that instance are not stored in the field.
    /// </summary>
    public static PeepTravelOvertimeDecayData GetPeepTravelOvertimeDecayData()
    {
        if(peepTravelOvertimeDecay == null)
        {
            return new PeepTravelOvertimeDecayData();
        }

        return peepTravelOvertimeDecay;
    }

    public static PeepActivityOvertimeDecayData GetPeepActivityOvertimeDecayData()
    {
        if (peepActivityOvertimeDecay == null)
        {
            return new PeepActivityOvertimeDecayData();
        }

        return peepActivityOvertimeDecay;
    }

    /// <summary>
    /// Level 1 reads index 0. The table is used only when it holds more than nine entries,
    /// otherwise 0.1 is returned; cardLevel must be at least 1 and no higher than the entry count.
    /// </summary>
    public static float GetFillToCollectValue(int cardLevel)
    {
        if (fillToCollectPerLevel == null)
        {
            return 0.1f;
        }

        if (fillToCollectPerLevel != null && fillToCollectPerLevel.Count > 9)
        {
            return fillToCollectPerLevel[cardLevel - 1];
        }

        return 0.1f;
    }

    /// <summary>
    /// Returned as loaded; null if Initialize has not run or the row is missing.
    /// </summary>
    public static PeepRandomizationParameters GetPeepRandomizationParameters()
    {
        return peepRandomizationParameters;
    }

    public static PeepNeedThresholdData GetPeepNeedThresholdData()
    {
        return peepNeedThresholdData;
    }

    public static PeepSatisfactionWeightData GetPeepSatisfactionWeightData()
    {
        return peepSatisfactionWeightData;
    }
    #endregion

    #region Park Stat Timers
    /// <summary>
    /// Fixed interval not driven by the database; the internet check interval below is fixed as
    /// well.
    /// </summary>
    public static float GetForceReloadDeltaTimeInMinutes()
    {
        return 5.0f;
    }

    public static float GetInternetConnectionCheckTimeInMinutes()
    {
        return 2.0f;
    }

    /// <summary>
    /// VIP players get the configured free pack interval; everyone else, or VIPs without loaded VIP
    /// data, get 4 hours.
    /// </summary>
    public static float GetVIPDailyRewardTimeIntervalInHours()
    {
        if(InAppPurchaseManager.Instance.isVIP == true && vipBonus != null)
        {
            return vipBonus.freePackTimer;
        }

        return 4.0f;
    }

    /// <summary>
    /// Bonus for VIP players only; 0 for everyone else.
    /// </summary>
    public static float GetVIPDurabilityBonus()
    {
        if (InAppPurchaseManager.Instance.isVIP == true && vipBonus != null)
        {
            return vipBonus.durabilityBonus;
        }
        return 0.0f;
    }

    /// <summary>
    /// Returned as a multiplier: a missionXPBonus of 0.2 gives 1.2, and non-VIP players get 1.
    /// </summary>
    public static float GetVIPMissionXPBonus()
    {
        if (InAppPurchaseManager.Instance.isVIP == true && vipBonus != null)
        {
            return vipBonus.missionXPBonus + 1.0f;
        }
        return 1.0f;
    }

    /// <summary>
    /// Applies only when playing the water park as a VIP with loaded VIP data; otherwise returns 1.
    /// </summary>
    public static float GetVIPWaterParkLegendaryDiscount()
    {
        if(SystemManager.IsPlayingWaterPark() == true &&  InAppPurchaseManager.Instance.isVIP == true && vipBonus != null)
        {
            return vipBonus.waterParkLegendaryDiscount;
        }
        return 1.0f;
    }

    /// <summary>
    /// Returns the first converter whose input currency matches, or null outside the water park
    /// mode or when none matches.
    /// </summary>
    public static CurrencyConverterData GetCurrencyConverterData(CurrencyTypeEnum input)
    {
        if(currencyConverters == null)
        {
            return null;
        }
        foreach(CurrencyConverterData conversion in currencyConverters)
        {
            if(conversion.input == input)
            {
                return conversion;
            }
        }

        return null;
    }

    /// <summary>
    /// Bonus of the first row with a matching tier; 0 when no row matches or the table was not
    /// loaded.
    /// </summary>
    public static int GetMedalsBonus(int tier)
    {
        if (medalsBonus == null)
        {
            return 0;
        }
        foreach (MedalsBonusData conversion in medalsBonus)
        {
            if (conversion.tiers == tier)
            {
                return conversion.valueBonus;
            }
        }

        return 0;
    }

    /// <summary>
    /// Half a minute, that is 30 seconds.
    /// </summary>
    public static float GetVideoRewardTimeIntervalInMinutes()
    {
        return 1.0f / 2.0f;
    }

    #endregion

    #region Push Note
    /// <summary>
    /// Creates the data lazily and patches non-positive triggers with 0.25 for broken rides and 0.5
    /// for full rides; it changes the cached object, so those defaults persist for later calls.
    /// </summary>
    public static PushNoteData GetPushNoteData()
    {
        if (pushNoteData == null)
        {
            pushNoteData = new PushNoteData();
        }

        if (pushNoteData.pNBrokenTrigger <= 0.0f)
        {
            pushNoteData.pNBrokenTrigger = 0.25f;
        }

        if (pushNoteData.pNFullRideTrigger <= 0.0f)
        {
            pushNoteData.pNFullRideTrigger = 0.5f;
        }

        return pushNoteData;
    }
    #endregion

    #region Janitor Modifier

    /// <summary>
    /// Returns the shared list itself, so changes made by a caller affect every later reader.
    /// </summary>
    public static List<JanitorModifierData> GetJanitorModifierDatas()
    {
        return janitorModifierData;
    }
    #endregion

}
