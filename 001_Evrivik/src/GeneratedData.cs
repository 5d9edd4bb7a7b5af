using System;
using System.Collections.Generic;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Social;
using UnityEngine;
/// <summary>
/// Kept as static readonly rather than const, so code in other assemblies reads the value at run
/// time instead of having it copied in when they are compiled.
/// </summary>
public static class CurrentBundleVersion
{
    public static readonly int version = 81144;
}
[System.Serializable]
public class DecoBonusData
{
    public float decoBonusMulti;
}
[System.Serializable]
public class DefaultPriceData
{
    public float rootValue;
    public int startingPrice;
    public int maxBasePrice;
}
[System.Serializable]
public class EntrancePriceBonusData
{
    public EntrancePriceBonusTypeEnum state;
    public float parkPriceRatioTresholdMin;
    public float parkPriceRatioTresholdMax;
    public float entrancePriceBonus;
}
[System.Serializable]
public class FillToCollectData
{
    public float fillToCollect;
}
[System.Serializable]
public class FirstTimeBonusData
{
    public int firstTimeBonus;
}
[System.Serializable]
public class FoodPreferenceBonusData
{
    public int foodPrefBonus;
}
[System.Serializable]
public class GeneralPeepStatsData
{
    public int walkingSpeed;
    public int parkKnowledge;
    public int maxStayingTime;
    /// <summary>
    /// Skipped by serialization, so it is 0 after loading until some other code assigns it; it is
    /// not filled from the data row.
    /// </summary>
    [System.NonSerialized]
    public float maxStayingTimeInHours;
}
[System.Serializable]
public class HygienePerRideData
{
    public int intensityTresholdMin;
    public int intensityTresholdMax;
    public float hygieneNBonus;
}
[System.Serializable]
public class JanitorModifierData
{
    public float coverageFactor;
    public float janitorHygieneValue;
    public float spawnRate;
    public float despawnRate;
    public int areaAroundCheck;
}
[System.Serializable]
public class MarketingBonusData
{
    public int freeTimer;
    public float freePeepBoost;
    public float freeCoinBoost;
    public int paidTimer;
    public float paidPeepBoost;
    public float paidCoinBoost;
    public float paidPrice;
    public int redWarning;
    public int levelUnlock;
}
[System.Serializable]
public class ParkEntranceParametersData
{
    public int ParkEntranceStorageAmount;
    public int ParkEntranceIconMarkerCollectAmount;
    public int ParkEntranceTimeToFill;
    /// <summary>
    /// Not loaded from data: it stays 0 after deserialization unless assigned elsewhere.
    /// </summary>
    [System.NonSerialized]
    public float ParkEntranceIconMarkerCollectAmountPercentage;
}
[System.Serializable]
public class ParkValueData
{
    public float ridePlacedPenality;
    public float propPlacedPenality;
    public float shopPlacedPenality;
}
[System.Serializable]
public class PeepActivityOvertimeDecayData
{
    public int funPerActivityDecay;
    public int foodPerActivityDecay;
    public int hygienePerActivityDecay;
}
[System.Serializable]
public class PeepChoiceListData
{
    public int amountPerList;
}
[System.Serializable]
public class PeepGenerationData
{
    public float generationRatio;
    public int basePeepGeneration;
    public int maxVisiblePeeps;
    public float visiblePeepsRatio;
    public int maxPeepGeneration;
    public int maxPeepsInPark;
    public float notInRideFactor;
    public float presimPeepsThreshold;
}
[System.Serializable]
public class PeepGenerationFoodPreferenceData
{
    public FoodTypeEnum foodPrefValue;
    public float foodPrefWeight;
}
[System.Serializable]
public class PeepGenerationProfileData
{
    public PeepAgeProfileTypeEnum profileValue;
    public float profileWeight;
}
[System.Serializable]
public class PeepNeedGaugeData
{
    public float satisfactionTresholdMin;
    public float satisfactionTresholdMax;
}
[System.Serializable]
public class PeepNeedThresholdData
{
    public float food;
    public float hygiene;
    /// <summary>
    /// Both factors are excluded from serialization and start at 0 after loading; they only hold
    /// values once something writes them.
    /// </summary>
    [System.NonSerialized]
    public float foodFactor;
    [System.NonSerialized]
    public float hygieneFactor;
}
[System.Serializable]
public class PeepOverallSatisfactionData
{
    public float satisfactionTresholdMin;
    public float satisfactionTresholdMax;
}
[System.Serializable]
public class PeepPrefIBonusData
{
    public int underIPrefBonus;
    public int onIPrefBonus;
    public int overIPrefBonus;
}
[System.Serializable]
public class PeepRandomizationParameters
{
    public float timeAliveLeftFactor;
    public float funChangingFactor;
    public float satietyChangingFactor;
    public float hygieneChangingFactor;
}
[System.Serializable]
public class PeepSatisfactionWeightData
{
    public int funSatisfactionWeight;
    public int satietySatisfactionWeight;
    public int hygieneSatisfactionWeight;
    /// <summary>
    /// Starts at 0 and is not serialized, so it does not hold the sum of the three weights above
    /// unless code sets it after loading.
    /// </summary>
    [System.NonSerialized]
    public int sumSatisfactionWeight = 0;
}
[System.Serializable]
public class PeepTrainBoostData
{
    public float peepBoost;
    public float coinBoost;
    public int boostDuration;
    public int boostCost;
    public int redWarning;
    public int levelUnlock;
    public int heartUnlock;
    public int heartDropMax;
    public float doubleHeartDrop;
}
[System.Serializable]
public class PeepTravelOvertimeDecayData
{
    public float funPerTileDecay;
    public float foodPerTileDecay;
    public float hygienePerTileDecay;
    public int maxFunPerTileDecay;
    public int maxFoodPerTileDecay;
    public int maxHygienePerTileDecay;
}
[System.Serializable]
public class PushNoteData
{
    public float pNFullRideTrigger;
    public float pNBrokenTrigger;
}
[System.Serializable]
public class RideEINChartData
{
    public int scaleTresholdMin;
    public int scaleTresholdMax;
    public int eScaleTresholdMin;
    public int eScaleTresholdMax;
    public int iScaleTresholdMin;
    public int iScaleTresholdMax;
    public int nScaleTresholdMin;
    public int nScaleTresholdMax;
}
[System.Serializable]
public class RidePriceRatioBonusData
{
    public int priceDiffTresholdMin;
    public int priceDiffTresholdMax;
    public float priceRatioBonus;
}
[System.Serializable]
public class RideVisualLoadData
{
    public float loadTresholdMin;
    public float loadTresholdMax;
}
[System.Serializable]
public class ScenarioMedalsValue
{
    /// <summary>
    /// Static, so it is shared by every instance and never part of a serialized row.
    /// </summary>
    [System.NonSerialized]
    public static ulong ParkValueMultiplier = 1000000;
    public int tiers;
    public int parkValue;
}
[System.Serializable]
public class StayInRideData
{
    public float inRideTime;
    public float visualInRideTimeMin;
    public float visualInRideTimeMax;
    public float visualInRideTimeIncrement;
    public int activitiesMax;
    [System.NonSerialized]
    public List<float> visualInRideTimes;
}
[System.Serializable]
public class VIPBonus
{
    public float freePackTimer;
    public float durabilityBonus;
    public float missionXPBonus;
    public float waterParkLegendaryDiscount;
}
/* Weight boost based on the level difference between your level and the card's one */
[System.Serializable]
public class WeightBoost
{
    /// <summary>
    /// Lazily built cache of the WeightBoost table, keyed by levelDifference; it stays null until
    /// the first boosted-pack query loads it successfully.
    /// </summary>
    [System.NonSerialized]
    public static Dictionary<int, WeightBoost> weightBoost = null;
    /// <summary>
    /// Player level for which precomputedMaxLevelUnlock and precomputedFactor were last computed;
    /// it starts at 0, so the first query at any nonzero level triggers a computation.
    /// </summary>
    [System.NonSerialized]
    public static int precomputedLevel;
    /// <summary>
    /// Highest card unlock level reached by the player, capped at the player level; levelDifference
    /// is measured from this value.
    /// </summary>
    [System.NonSerialized]
    public static int precomputedMaxLevelUnlock = 1;
    [System.NonSerialized]
    public static float precomputedFactor;

    public int levelDifference;
    public float weightBonus;

    /// <summary>
    /// Extra draw weight for a card in a pack, as weightBonus × pack multiplier ×
    /// precomputedFactor. It returns 0 while playing a scenario, for a null pack or one without
    /// recentUnlockBoost, when the table fails to load, or when no row exists for the card's level
    /// difference.
    /// </summary>
    public static int GetWeightBoost(BaseCardData card, CardPack pack = null)
    {
        if (SystemManager.IsPlayingScenario())
        {
            return 0;
        }

        // The null check short-circuits, so the later read of pack.identificationName only happens
        // for a real pack.
        if (pack != null && pack.recentUnlockBoost)
        {
            if (weightBoost is null)
            {
                // If loading returns null the cache stays null and the load is retried on the next
                // call.
                List<WeightBoost> tmpList = GameDataManager.GetListFromDatabase<WeightBoost>("WeightBoost", true, GameStatus.MainPark);
                if (tmpList != null)
                {
                    weightBoost = new Dictionary<int, WeightBoost>();
                    for (int i = 0, cnt = tmpList.Count; i < cnt; ++i)
                    {
                        WeightBoost currWeightBoost = tmpList[i];
                        // Dictionary.Add throws ArgumentException if two rows share the same
                        // levelDifference.
                        weightBoost.Add(currWeightBoost.levelDifference, currWeightBoost);
                    }
                }
            }

            if (weightBoost != null)
            {
                int currLevel = Account.Instance.PlayerLevel;
                // Both scans over AllCardDatabase only rerun when the player level changes;
                // otherwise the cached max unlock and factor are reused.
                if (currLevel != precomputedLevel)
                {
                    precomputedLevel = currLevel;
                    precomputedMaxLevelUnlock = 1;
                    // Walks the cards in database order, raising the max while unlock levels stay
                    // below the player level, and stops at the first higher unlock that reaches
                    // it. Example at level 6 with unlocks 1, 3, 5, 8: the max goes to 3, then 5,
                    // then 8 ≥ 6 sets it to 6 and breaks. Because of the break, the result depends
                    // on the order of AllCardDatabase.
                    for (int i = 0, cnt = CardDatabase.AllCardDatabase.Count; i < cnt; ++i)
                    {
                        int levelUnlock = CardDatabase.AllCardDatabase[i].levelUnlock;
                        if (levelUnlock > precomputedMaxLevelUnlock)
                        {
                            if (levelUnlock < currLevel)
                            {
                                precomputedMaxLevelUnlock = levelUnlock;
                            }
                            else
                            {
                                precomputedMaxLevelUnlock = currLevel;
                                break;
                            }
                        }
                    }

                    // Cards count as recent when their unlock level is within the top four levels
                    // ending at the max unlock, i.e. levelUnlock ≥ max − 3.
                    const int levelRange = 4;
                    int sum = 0;
                    // Starts at 1 rather than 0, so the division below never divides by zero and
                    // the count is one higher than the number of recent cards.
                    int cardFound = 1;

                    for (int i = 0, cnt = CardDatabase.AllCardDatabase.Count; i < cnt; ++i)
                    {
                        BaseCardData currCard = CardDatabase.AllCardDatabase[i];
                        // sum covers the weight of every card unlocked at or below the player
                        // level, not just the recent ones.
                        if (currCard.levelUnlock <= currLevel)
                        {
                            sum += currCard.weight;
                            if (currCard.levelUnlock >= (precomputedMaxLevelUnlock - (levelRange - 1)))
                            {
                                cardFound++;
                            }
                        }
                    }

                    // Integer division happens before the float assignment, so the fraction is
                    // dropped: sum 1000 with cardFound 3 gives 333, not 333.33.
                    precomputedFactor = sum / cardFound;
                }

                // How far the card's unlock sits below the max unlock, clamped to 0. Example: max
                // 6 and card levelUnlock 3 give 3; a card unlocked at 8 gives 0.
                int levelDifference = Math.Max(0, precomputedMaxLevelUnlock - card.levelUnlock);

                WeightBoost currWeightBoost;
                if (weightBoost.TryGetValue(levelDifference, out currWeightBoost))
                {
                    float multiplier = 1.0f;
                    // Only the level-up shop pack gets the extra LevelUpPack multiplier; every
                    // other boosted pack uses 1.
                    if (pack.identificationName == LEVEL_CARD_PACK)
                    {
                        multiplier = LevelUpPack.GetMultiplierBonus();
                    }

                    // The cast truncates toward zero. Example: weightBonus 0.5, multiplier 1 and
                    // factor 333 give 166.5, returned as 166.
                    return (int)(currWeightBoost.weightBonus * multiplier * precomputedFactor);
                }
            }
        }

        return 0;
    }

    private static readonly string LEVEL_CARD_PACK = "Pack_Shop_Levelup";
}
[System.Serializable]
public class LevelUpPack
{
    /// <summary>
    /// Single cached row from the LevelUpPack table, loaded on first use.
    /// </summary>
    [System.NonSerialized]
    public static LevelUpPack levelUpPack = null;
    public float multiplierBonus;
    public int levelGap;

    /// <summary>
    /// A null load result is not remembered, so each call retries the database until a row is
    /// found.
    /// </summary>
    public static LevelUpPack GetLevelUpPack()
    {
        if (levelUpPack is null)
        {
            levelUpPack = GameDataManager.GetInstanceFromDatabase<LevelUpPack>("LevelUpPack", GameStatus.MainPark);
        }

        return levelUpPack;
    }

    /// <summary>
    /// Falls back to 1 when the row is missing or its bonus is not positive, which leaves the
    /// weight boost product unchanged.
    /// </summary>
    public static float GetMultiplierBonus()
    {
        LevelUpPack levelUpPack = GetLevelUpPack();
        if (levelUpPack != null && levelUpPack.multiplierBonus > 0.0f)
        {
            return levelUpPack.multiplierBonus;
        }
        else
        {
            return 1.0f;
        }
    }

    /// <summary>
    /// Falls back to 0 when the row is missing or its gap is not positive.
    /// </summary>
    public static int GetLevelGap()
    {
        LevelUpPack levelUpPack = GetLevelUpPack();
        if (levelUpPack != null && levelUpPack.levelGap > 0)
        {
            return levelUpPack.levelGap;
        }
        else
        {
            return 0;
        }
    }
}
/// <summary>
/// A coaster card whose stats are the sums taken from its four part cards: station, train, base
/// set, and chain and break. The totals are 0 until ComputeCoasterStats runs.
/// </summary>
[System.Serializable()]
public class BaseCoasterData : BaseCardData
{
    public CoasterTypeEnum coasterType;
    public ulong placingCost;
    /// <summary>
    /// Indexed by level − 1 in DefaultPrice, with out-of-range levels clamped to the ends.
    /// </summary>
    public int[] defaultPrice;

    public int[] placingLimitation;

    public int buildTimer;

    /// <summary>
    /// Written only by ComputeCoasterStats, which resets them to 0 first; the public getters just
    /// expose them.
    /// </summary>
    protected int excitementTotal;
    protected int intensityTotal;
    protected int nauseaTotal;
    protected int lengthBonusTotal;
    protected int storageTotal;
    protected int durabilityTotal;
    protected int maxCapacityTotal;

    [NonSerialized]
    protected Dictionary<BaseCardData, int> recipe; // This is used to store the sub-cards of the coaster: BaseSet, ChainAndBreak, Train and Station !

    [NonSerialized]
    private CoasterStationData station;

    [NonSerialized]
    private CoasterTrainData train;

    [NonSerialized]
    private CoasterBaseSetData baseSet;

    [NonSerialized]
    private CoasterChainAndBreakData chainAndBreak;

    public int Excitement
    {
        get
        {
            return excitementTotal;
        }
    }
    public int Intensity
    {
        get
        {
            return intensityTotal;
        }
    }
    public int Nausea
    {
        get
        {
            return nauseaTotal;
        }
    }
    public int LengthBonus
    {
        get
        {
            return lengthBonusTotal;
        }
    }
    public int MaxLength
    {
        get
        {
            // Adds the base set's length bonus to the maximum length configured for this coaster
            // type.
            return (int)CoasterDatabase.CoasterLimitationsDatabase[this.coasterType].maxLength + lengthBonusTotal;
        }
    }
    public int Storage
    {
        get
        {
            return storageTotal;
        }
    }
    public int MaxCapacity
    {
        get
        {
            return maxCapacityTotal;
        }
    }
    public int Durability
    {
        get
        {
            return durabilityTotal;
        }
    }
    public CoasterStationData Station
    {
        get
        {
            return this.station;
        }
    }
    public CoasterTrainData Train
    {
        get
        {
            return this.train;
        }
    }
    public CoasterBaseSetData BaseSet
    {
        get
        {
            return this.baseSet;
        }
    }
    public CoasterChainAndBreakData ChainAndBreak
    {
        get
        {
            return this.chainAndBreak;
        }
    }
    public Dictionary<BaseCardData, int> Recipe
    {
        get
        {
            return this.recipe;
        }
    }

    // "Compute" the recipe of the coaster from the card database.
    public virtual void ComputeRecipe()
    {
        // The dictionary is reused and cleared; the four part slots are not reset here, so slots
        // from an earlier run remain unless overwritten.
        if (this.recipe is null)
        {
            this.recipe = new Dictionary<BaseCardData, int>();
        }
        else
        {
            this.recipe.Clear();
        }

        Dictionary<BaseCardData, int> alternateParts = new Dictionary<BaseCardData, int>();
        for (int i = 0, cnt = CardDatabase.coasterRecipeDatabase.Count; i < cnt; ++i)
        {
            CoasterRecipe currCoasterRecipe = CardDatabase.coasterRecipeDatabase[i];
            BaseCardData currCoasterPart = CardDatabase.GetCardByIdentificationName(currCoasterRecipe.card);
            // Only part cards of the same coaster type are considered; rows whose card name does
            // not resolve are ignored.
            if (currCoasterPart != null && currCoasterPart.GetCoasterType() == this.GetCoasterType())
            {
                bool needed = currCoasterRecipe.coaster == this.identificationName;
                // Rows naming this coaster always count. Rows for other coasters of the same type
                // count only while some part slot is still empty, so they act as fallback parts.
                if (needed || (this.baseSet is null || this.chainAndBreak is null || this.train is null || this.station is null))
                {
                    if (needed)
                    {
                        // Every entry gets a count of 1. Dictionary.Add throws if the same part
                        // card is accepted twice.
                        this.recipe.Add(currCoasterPart, 1);
                    }
                    else
                    {
                        alternateParts.Add(currCoasterPart, 1);
                    }
                    // Each accepted row overwrites the slot for its kind, so a slot ends up
                    // holding the last accepted part of that kind in table order.
                    if (currCoasterPart is CoasterBaseSetData)
                    {
                        this.baseSet = (CoasterBaseSetData)currCoasterPart;
                    }
                    else if (currCoasterPart is CoasterChainAndBreakData)
                    {
                        this.chainAndBreak = (CoasterChainAndBreakData)currCoasterPart;
                    }
                    else if (currCoasterPart is CoasterTrainData)
                    {
                        this.train = (CoasterTrainData)currCoasterPart;
                    }
                    else if (currCoasterPart is CoasterStationData)
                    {
                        this.station = (CoasterStationData)currCoasterPart;
                    }
                }
            }
        }
        // When no row names this coaster, the fallback parts become the recipe, replacing the
        // dictionary object itself.
        if (this.recipe.Count == 0)
        {
            this.recipe = alternateParts;
        }
    }

    /// <summary>
    /// CoasterTypeEnum.None selects every coaster; any other value recomputes only coasters of that
    /// type.
    /// </summary>
    public static void ComputeAllCoasterStats(CoasterTypeEnum coasterType = CoasterTypeEnum.None)
    {
        if (CardDatabase.CoasterDatabase != null)
        {
            for (int i = 0, cnt = CardDatabase.CoasterDatabase.Count; i < cnt; ++i)
            {
                BaseCoasterData currCoaster = CardDatabase.CoasterDatabase[i];
                if ((coasterType == CoasterTypeEnum.None) || (currCoaster.coasterType == coasterType))
                {
                    // Blueprint coasters refresh their blueprint-specific stats before the shared
                    // part-based totals are computed.
                    if (currCoaster is BlueprintCoasterData)
                    {
                        ((BlueprintCoasterData)currCoaster).ComputeBlueprintStats(false);
                    }
                    currCoaster.ComputeCoasterStats();
                }
            }
        }
    }

    // "Compute": compute the coaster stats relatively to its parts levels and stats!
    public void ComputeCoasterStats()
    {
        // The recipe is built only when it is missing, so a later call does not pick up changed
        // recipe data.
        if (this.recipe is null)
        {
            this.ComputeRecipe();
        }
        // The totals are zeroed so that repeated calls recompute the values instead of adding to
        // them.
        excitementTotal = 0;
        intensityTotal = 0;
        nauseaTotal = 0;
        lengthBonusTotal = 0;
        storageTotal = 0;
        durabilityTotal = 0;
        maxCapacityTotal = 0;

        int temp = 0;
        // All four part slots must be set by now; a coaster whose recipe left one null throws
        // NullReferenceException here. Station, train and chain values are added whatever the call
        // returns, while the base set values are added only when their call reports success.
        this.Station.Storage(this.Station.GetLevel(), out temp);
        this.storageTotal += temp;

        this.Train.MaxCapacity(this.Train.GetLevel(), out temp);
        this.maxCapacityTotal += temp;

        this.ChainAndBreak.Durability(this.ChainAndBreak.GetLevel(), out temp);
        this.durabilityTotal += temp;

        int baseGetLevel = this.BaseSet.GetLevel();
        if (this.BaseSet.Excitement(baseGetLevel, out temp))
        {
            this.excitementTotal += temp;
        }
        if (this.BaseSet.Intensity(baseGetLevel, out temp))
        {
            this.intensityTotal += temp;
        }
        if (this.BaseSet.Nausea(baseGetLevel, out temp))
        {
            this.nauseaTotal += temp;
        }
        if (this.BaseSet.LengthBonus(baseGetLevel, out temp))
        {
            this.lengthBonusTotal += temp;
        }
    }

    /// <summary>
    /// Counts owned parts, capping each entry's required count at the part's positive placing
    /// limit. Example: required 1 with limit 0 adds 1. This needs Recipe to be built first, or
    /// Recipe.Count throws.
    /// </summary>
    public int GetOwnedSubCards()
    {
        int ownedCards = 0;
        if (this.Recipe.Count > 0)
        {
            foreach (BaseCardData key in this.Recipe.Keys)
            {
                if (key.IsCardOwned())
                {
                    OwnedCard currCard = key.ownedCard;
                    // Only the first placing limitation at the owned level is used.
                    int placingLimit = currCard.GetPlacingLimitations(currCard.Level)[0];
                    int countRequired = this.Recipe[key];

                    if ((placingLimit > 0) && (placingLimit < countRequired))
                    {
                        ownedCards += placingLimit;
                    }
                    else
                    {
                        ownedCards += countRequired;
                    }
                }
            }
        }

        return ownedCards;
    }

    /// <summary>
    /// With every recipe count at 1, this is true as soon as one recipe part is not owned. Example:
    /// 4 parts with 3 owned gives 3 &lt; 4.
    /// </summary>
    public bool IsCoasterIncompleted()
    {
        return this.GetOwnedSubCards() < this.Recipe.Count;
    }

    /// <summary>
    /// Returns the stored placingCost whatever includeDiscount is.
    /// </summary>
    public override ulong GetPlacingCost(bool includeDiscount = false)
    {
        return this.placingCost;
    }

    public int GetAverageCoasterLevel()
    {
        // Mathf.RoundToInt rounds halves to the nearest even number. Levels 1, 2, 2, 2 give 1.75 →
        // 2, and levels 2, 2, 3, 3 give 2.5 → 2.
        return Mathf.RoundToInt((this.Train.GetLevel() + this.Station.GetLevel() + this.ChainAndBreak.GetLevel() + this.BaseSet.GetLevel()) / 4.0f);
    }

    /// <summary>
    /// Returns false with a result of 0 when there are no prices. Otherwise the level is clamped
    /// into the array: with 3 prices, level 5 reads index 2, and level 0 reads index 0.
    /// </summary>
    public bool DefaultPrice(int level, out int result)
    {
        if (this.defaultPrice is null || this.defaultPrice.Length == 0)
        {
            result = 0;
            return false;
        }

        int levelIndex = Math.Max(0, Math.Min(level - 1, this.defaultPrice.Length - 1));
        result = this.defaultPrice[levelIndex];

        return true;
    }

    /// <summary>
    /// The base BasicBrick is added first, then the breakable, rideable, decorated and coaster
    /// bricks. The cast throws InvalidCastException if the entity's data is not a coaster.
    /// </summary>
    public override void AddBrick(ParkEntityConstruction construction, ParkEntity entity)
    {
        base.AddBrick(construction, entity);

        construction.AddBrick(new BreakableBrick(construction, entity, entity.parkEntityData));
        construction.AddBrick(new RideableBrick(construction, entity, entity.parkEntityData));
        construction.AddBrick(new DecoratedBrick(construction, entity, entity.parkEntityData));

        CoasterBrick coasterBrick = new CoasterBrick(construction, entity, (BaseCoasterData)entity.parkEntityData);
        construction.AddBrick(coasterBrick);

        CoasterStationData processedCoasterStation = coasterBrick.GetCoasterStationData();
        // A collectable brick is added only when the coaster brick yields station data, and it is
        // bound to that station rather than to the coaster.
        if (processedCoasterStation != null)
        {
            construction.AddBrick(new CollectableBrick(construction, entity, processedCoasterStation));
        }
    }
}
/* Part of a coaster, i.e a train or the station */
[System.Serializable()]
public abstract class BaseCoasterPartData : BaseCardData
{
    public CoasterTypeEnum coasterType;

    /// <summary>
    /// Train and station modifiers are add-ons, separate from the four base part kinds below.
    /// </summary>
    public static bool IsACoasterModifierPart(BaseCardData cardData)
    {
        return cardData is CoasterTrainModifierData || cardData is CoasterStationModifierData;
    }

    /// <summary>
    /// These four kinds match the part slots that BaseCoasterData.ComputeRecipe fills.
    /// </summary>
    public static bool IsABaseCoasterPart(BaseCardData cardData)
    {
        return cardData is CoasterBaseSetData || cardData is CoasterTrainData || cardData is CoasterChainAndBreakData || cardData is CoasterStationData;
    }
}
[System.Serializable]
public abstract class BaseCardData
{
    // Fields

    // Base values

    public bool isIn;
    public string identificationName;
    public int levelUnlock;
    public int dayUnlock;
    public int dayMax;
    public CardRarityEnum cardRarity;
    public int weight;
    public CategoryEnum category;
    public SubCategoryEnum subCategory;
    public FilterEnum filter;
    public FilterEnum seasonal;
    public FilterEnum theme;
    public bool recolor;
    public bool miniGame;
    public CardTypeEnum cardType;
    public CardFamilyEnum cardFamily;
    public bool availableOnStart;

    // Custom values
    public string customImage = string.Empty;
    public string locNameId = string.Empty;
    public string locDescId = string.Empty;
    public string achievementUnlock = string.Empty;
    public string tag = string.Empty;
    public string relatedShopPack = string.Empty;
    public string red = string.Empty;
    public string green = string.Empty;
    public string blue = string.Empty;

    // User values
    [NonSerialized]
    public OwnedCard ownedCard;

    // Methods

    // Classic accessor

    private static readonly string ColorCardMainIcon = "PaintBrush_TOP";
    private static readonly string ColorCardSecondaryIcon = "PaintBrush_BOT";
    private const string PE_DATA_BUTTON_ICONS_PATH = "Items/ItemImages/";
    private const string PE_DATA_BUTTON_ICONS_WP_PATH = "ItemsWP/ItemImages/";
    /// <summary>
    /// Water park mode first tries the water park folder and then falls back to the main folder.
    /// Color cards always use the shared brush icon. Other cards use customImage when it is set,
    /// and otherwise their identificationName. The result is null when nothing loads.
    /// </summary>
    public Sprite GetImage()
    {
        bool isPlayingWaterPark = SystemManager.IsPlayingWaterPark();
        string path = PE_DATA_BUTTON_ICONS_PATH;
        if (isPlayingWaterPark)
        {
            path = PE_DATA_BUTTON_ICONS_WP_PATH;
        }
        Sprite result = null;
        if (customImage != null && customImage != string.Empty)
        {
            result = Resources.Load<Sprite>(path + customImage);
            if (result == null && isPlayingWaterPark)
            {
                result = Resources.Load<Sprite>(PE_DATA_BUTTON_ICONS_PATH + customImage);
            }
        }
        else if (cardType == CardTypeEnum.Color)
        {
            result = Resources.Load<Sprite>(PE_DATA_BUTTON_ICONS_PATH + ColorCardMainIcon);
        }
        else
        {
            result = Resources.Load<Sprite>(path + identificationName);
            if (result == null && isPlayingWaterPark)
            {
                result = Resources.Load<Sprite>(PE_DATA_BUTTON_ICONS_PATH + identificationName);
            }
        }
        return result;
    }

    /// <summary>
    /// Only color cards get a secondary icon, always taken from the main items folder; every other
    /// card gets null.
    /// </summary>
    public Sprite GetSecondaryImage(string path = PE_DATA_BUTTON_ICONS_PATH)
    {
        Sprite result = null;
        if (cardType == CardTypeEnum.Color)
        {
            result = Resources.Load<Sprite>(PE_DATA_BUTTON_ICONS_PATH + ColorCardSecondaryIcon);
        }
        return result;
    }

    /// <summary>
    /// Returns the existing owned card, or creates one with an amount of 1 and adds it to the
    /// inventory. This method does not assign this.ownedCard itself.
    /// </summary>
    public OwnedCard EnsureCardOwnership()
    {
        CardInventory inventory = CardInventory.Instance;
        OwnedCard card = this.ownedCard;
        if (card is null)
        {
            card = new OwnedCard(this, 1);
            inventory.AddCard(card);
        }

        return card;
    }

    public bool IsUnlocked()
    {
        // Scenarios unlock by elapsed in-game days, while other modes unlock by player level.
        if (SystemManager.IsPlayingScenario())
        {
            if (dayUnlock <= 1)
            {
                return true;
            }
            else
            {
                DateTime? currDateTime = TimeManager.Instance.GetDateTime();
                if (currDateTime != null)
                {
                    DateTime scenarioStartTime = ScenarioManager.Instance.currentScenario.StartTime.Value;
                    double dayPassed = (currDateTime.Value - scenarioStartTime).TotalDays;
                    // Example: dayUnlock 3 unlocks once 2 or more days have passed since the
                    // scenario start. A null current date means the card stays locked, and a
                    // scenario without a start time throws on .Value.
                    return dayPassed >= (dayUnlock - 1);
                }
                return false;
            }
        }
        else
        {
            return Account.Instance.PlayerLevel >= levelUnlock;
        }
    }

    public bool IsCardOwned()
    {
        return this.ownedCard != null;
    }

    public int GetLevel()
    {
        if (this.ownedCard != null)
        {
            return this.ownedCard.Level;
        }

        return 1;
    }

    public bool HasLevel()
    {
        // Coasters, Special-rarity cards and achievement-unlocked cards have no levels.
        return (!(this is BaseCoasterData) && this.cardRarity != CardRarityEnum.Special && this.achievementUnlock == string.Empty);
    }

    public int GetWeight(CardPack pack = null)
    {
        // A weight of 0 or less returns 0 with no boost, so excluded cards stay excluded from
        // packs.
        if (this.weight > 0)
        {
            return this.weight + WeightBoost.GetWeightBoost(this, pack);
        }

        return 0;
    }

    // Accessor involving CardDatabase

    private CardPerRarityData GetCardPerRarity()
    {
        // Falls back to a fresh default instance rather than null, so the per-rarity getters below
        // never dereference null.
        CardPerRarityData result = CardDatabase.cardPerRarityDatabase.Find(e => e.rarity.Equals(this.cardRarity));
        if (result is null)
        {
            return new CardPerRarityData();
        }

        return result;
    }

    public CardRarityParameterData GetRarityParameter()
    {
        return this.GetRarityParameter(this.GetLevel());
    }

    public CardRarityParameterData GetRarityParameter(int level)
    {
        CardRarityParameterData result = null;
        switch (this.cardRarity)
        {
            case CardRarityEnum.Common:
                {
                    // Each table is searched for the row whose level is one above the given level.
                    // Example: level 2 reads the row with level 3.
                    result = CardDatabase.cardCommonParameterDatabase.Find(e => e.level.Equals(level + 1));
                    break;
                }
            case CardRarityEnum.Rare:
                {
                    result = CardDatabase.cardRareParameterDatabase.Find(e => e.level.Equals(level + 1));
                    break;
                }
            case CardRarityEnum.Epic:
                {
                    result = CardDatabase.cardEpicParameterDatabase.Find(e => e.level.Equals(level + 1));
                    break;
                }
            case CardRarityEnum.Legendary:
                {
                    result = CardDatabase.cardLegendaryParameterDatabase.Find(e => e.level.Equals(level + 1));
                    break;
                }
        }

        // Rarities outside the four handled cases, or a missing row, give a default instance
        // instead of null.
        if (result is null)
        {
            return new CardRarityParameterData();
        }

        return result;
    }

    // Specialized getter

    public FoodTypeEnum GetFoodType()
    {
        if (this is RestoData)
        {
            return ((RestoData)this).foodType;
        }

        return FoodTypeEnum.None;
    }

    public UtilityTypeEnum GetUtilityType()
    {
        if (this is BathroomData)
        {
            return UtilityTypeEnum.Toilet;
        }

        if (this is MaintenanceData)
        {
            return UtilityTypeEnum.Maintenance;
        }

        if (this is InfoBoothData)
        {
            return UtilityTypeEnum.Info;
        }

        if (this is EntertainerData)
        {
            return UtilityTypeEnum.Entertainer;
        }

        if (this is JanitorBoothData)
        {
            return UtilityTypeEnum.Janitor;
        }

        if (this is PhotoBoothData)
        {
            return UtilityTypeEnum.Photobooth;
        }

        if (this is CollectorBoothData)
        {
            return UtilityTypeEnum.Collector;
        }


        return UtilityTypeEnum.None;
    }

    public CoasterTypeEnum GetCoasterType()
    {
        if (this is BaseCoasterData)
        {
            return ((BaseCoasterData)this).coasterType;
        }

        if (this is BaseCoasterPartData)
        {
            return ((BaseCoasterPartData)this).coasterType;
        }

        // Only reached by station data that is not a BaseCoasterPartData; otherwise the check
        // above already returned its type.
        if (this is CoasterStationData)
        {
            return ((CoasterStationData)this).coasterType;
        }

        return CoasterTypeEnum.None;
    }

    public void DispatchMissionEvent(ObjectiveEnum objective, ulong amount = 1)
    {
        // The card's identificationName is sent with the event so that objectives can be matched
        // to a specific card.
        EventSystem.Dispatch(objective, amount, identificationName);
    }

    public int GetLevelAmount()
    {
        return GetCardPerRarity().levelAmount;
    }

    public int GetGoldValue()
    {
        return GetCardPerRarity().goldValue;
    }

    public int GetMaxStored()
    {
        return GetCardPerRarity().maxStored;
    }

    public int GetMaxReceive()
    {
        return GetCardPerRarity().maxReceive;
    }

    public int GetMaxGive()
    {
        return GetCardPerRarity().maxGive;
    }

    public int GetAmountToMerge()
    {
        return this.GetAmountToMerge(this.GetLevel());
    }

    public int GetAmountToMerge(int level)
    {
        return this.GetRarityParameter(level).amountToMerge;
    }

    public ulong GetCostToMerge()
    {
        return this.GetRarityParameter().costToMerge;
    }

    public ulong GetCostToMerge(int level)
    {
        return this.GetRarityParameter(level).costToMerge;
    }

    /// <summary>
    /// The default of −1 means the card's current level.
    /// </summary>
    public int GetXpGiven(int level = -1)
    {
        if (level != -1)
        {
            return this.GetRarityParameter(level).xpGiven;
        }
        return this.GetRarityParameter().xpGiven;
    }

    public virtual ulong GetPlacingCost(bool includeDiscount = false)
    {
        return 0;
    }

    /// <summary>
    /// Totals the merge amounts from the current level up to levelAmount − 1, adds the rarity's
    /// storage cap, subtracts the amount held, and floors the result at 0. Example: merges of 10
    /// and 20, maxStored 50 and 15 held give 65.
    /// </summary>
    public int GetRemainingStoredSum()
    {
        int sum = 0;

        int level = this.GetLevel();
        int levelAmount = this.GetLevelAmount();

        for (int i = level; i < levelAmount; ++i)
        {
            sum += this.GetAmountToMerge(i);
        }

        sum += this.GetMaxStored();

        if (this.ownedCard != null)
        {
            sum -= this.ownedCard.amount;
        }
        return Mathf.Max(0, sum);
    }

    /* Returns the color from a hexadecimal color code (like "#17F5A0") */
    public Color GetColorFromCode(string colorCode)
    {
        return UiTools.GetColorFromHexCode(colorCode, Color.white);
    }

    /// <summary>
    /// Every placed card gets a BasicBrick. Overrides such as BaseCoasterData call this first and
    /// then add their own bricks.
    /// </summary>
    public virtual void AddBrick(ParkEntityConstruction construction, ParkEntity entity)
    {
        construction.AddBrick(new BasicBrick(construction, entity, entity.parkEntityData));
    }
}
