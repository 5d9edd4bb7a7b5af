/*
 * Stores per-mission state in serializable form and computes mission progress from cards and park
 * entities. MissionItem keeps an asset name, counters, reward flags and a state, resolves its
 * MissionTable lazily through MissionManager, and builds a MissionActionGoal from that table.
 * MissionLimits counts cards or park entities that pass isValid against a table's goal criteria.
 * MissionActionGoal.CompareTo returns zero when another goal satisfies every criterion set on the
 * receiving instance, checking action, then goal, then each optional field. SocialMission is plain
 * data with no behavior.
 */
using Evrivik.RCTM.Database;
using System;
using UnityEngine;
using System.Linq;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;

/// <summary>
/// Serializable per-mission record holding two pairs of target and progress fields: floats (needed,
/// counter) and ulongs (neededUL, counterUL). GetNeeded and GetCounter decide which of each pair
/// counts.
/// </summary>
[Serializable]
public class MissionItem
{
    public string assetName;

    /// <summary>
    /// Float target and progress, read by GetNeeded and GetCounter only when the matching ulong
    /// field is zero.
    /// </summary>
    public float needed;
    public float counter;
    public DateTime? start;
    /// <summary>
    /// Ulong target and progress. neededValue and counterValue read and write only these, so any
    /// nonzero value here hides the float field.
    /// </summary>
    public ulong neededUL;
    public ulong counterUL;

    /// <summary>
    /// These initializers are what the parameterless constructor relies on; the MissionTable
    /// constructor sets the same values again explicitly.
    /// </summary>
    public bool hasNewBadge = true;
    public MissionState state = MissionState.Closed;
    public bool tickets;
    public bool coins;
    public bool cardPack;
    public int reward;
    public bool wasSkipped = false;
    /// <summary>
    /// Cache of the resolved table, excluded from serialization, so after loading it is empty until
    /// the MissionTable property refills it from assetName.
    /// </summary>
    [NonSerialized]
    private MissionTable missionTable;

    /// <summary>
    /// Card name that GetActionGoal uses in place of the table's; the MissionTable constructor
    /// copies it from the table.
    /// </summary>
    public string setSpecific = string.Empty;

	/// <summary>
	/// Chosen for new MissionItem() with no argument, because C# prefers the overload without
	/// optional parameters; only the field initializers run, and assetName stays null.
	/// </summary>
	public MissionItem()
	{
	}

    /// <summary>
    /// Runs only when an argument is passed, including an explicit null. Copies assetName and
    /// setSpecific from the table and resets progress and rewards; with null, assetName stays null
    /// and setSpecific becomes empty.
    /// </summary>
    public MissionItem(MissionTable m = null)
    {
        if (m != null)
        {
            assetName = m.assetName;
        }
        hasNewBadge = true;
        this.start = null;
        // Goes through the properties, so only neededUL and counterUL are zeroed; needed and
        // counter keep their default of 0.
        this.neededValue = 0;
        this.counterValue = 0;
        state = MissionState.Closed;
        tickets = false;
        coins = false;
        cardPack = false;
        reward = 0;
        wasSkipped = false;
        if (m != null)
        {
            setSpecific = m.setSpecific;
        }
        else
        {
            this.setSpecific = string.Empty;
        }
    }

    /// <summary>
    /// Returns neededUL unless it is zero, then falls back to the float field truncated toward
    /// zero. Example: neededUL 0 and needed 12.9 gives 12, while neededUL 40 gives 40 whatever
    /// needed holds. A zero in neededUL can never take precedence over a nonzero float.
    /// </summary>
    public ulong GetNeeded()
    {
        if (neededUL == 0)
        {
            return (ulong)needed;
        }
        return neededUL;
    }

    /// <summary>
    /// Same fallback as GetNeeded, applied to progress: counterUL 0 and counter 3.5 gives 3.
    /// </summary>
    public ulong GetCounter()
    {
        if (counterUL == 0)
        {
            return (ulong)counter;
        }
        return counterUL;
    }

    public ulong neededValue
    {
        get
        {
            return neededUL;
        }
        set
        {
            neededUL = value;
        }
    }

    public ulong counterValue
    {
        get
        {
            return counterUL;
        }
        set
        {
            counterUL = value;
        }
    }

    /// <summary>
    /// Resolves the table by assetName on first use and caches it. A failed lookup is not cached,
    /// so every later access retries it. When assetName is null or no table is found, the getter
    /// returns null and also sets state to Closed, so merely reading this property can change the
    /// saved state.
    /// </summary>
    public MissionTable MissionTable
    {
        get
        {
            if (assetName != null)
            {
                if (missionTable == null)
                {
                    missionTable = MissionManager.GetMissionByAssetName(assetName);
                }
                if (missionTable != null)
                {
                    return missionTable;
                }
            }
            state = MissionState.Closed;
            return null;
        }
    }

    /// <summary>
    /// Builds the expected goal with amount 1, taking every criterion from the table except
    /// setSpecific, which comes from this item. Each criterion is read through the MissionTable
    /// property, so assetName must resolve to a table here. The int literal selects the int
    /// constructor.
    /// </summary>
    public MissionActionGoal GetActionGoal()
    {
        return new MissionActionGoal(this.MissionTable.missionAction, this.MissionTable.missionGoal, 1, setSpecific, this.MissionTable.missionGoalCardType, this.MissionTable.missionGoalFilter, this.MissionTable.missionGoalSeasonal, this.MissionTable.missionGoalRarity, this.MissionTable.missionGoalFoodType, this.MissionTable.missionGoalUtilityType, this.MissionTable.missionGoalCoasterType);
    }

    /// <summary>
    /// Doubles the stored reward only when forceDefault is false, MissionManager reports a
    /// double-reward weekend, the table resolves, and its type is not Tutorial; otherwise returns
    /// reward unchanged. Example: reward 50 gives 100 in that case and 50 with forceDefault true.
    /// The weekend check runs before the table lookup, and a failed lookup here also closes the
    /// mission.
    /// </summary>
    public int GetReward(bool forceDefault = false)
    {
        if (!forceDefault && MissionManager.Instance.IsDoubleRewardWeekend(false) && MissionTable != null && MissionTable.type != Evrivik.RCTM.GeneratedEnums.MissionTypeEnum.Tutorial)
        {
            return 2 * reward;
        }
        return reward;
    }
}

/// <summary>
/// Plain serializable data: a friend count and three reward strings, with no behavior of its own.
/// </summary>
[Serializable]
public class SocialMission
{
    public int neededFriend;
    public string slot1Reward;
    public string slot2Reward;
    public string slot3Reward;
}

/// <summary>
/// Computes current counts for mission goals from the player level list, the card database and the
/// current park. Every counting method filters items through isValid with the given table.
/// </summary>
[Serializable]
public class MissionLimits
{
    public float parkValue;
    public int peepCount;

    public float GetParkValue()
    {
        return parkValue;
    }

    public int GetPeepCount()
    {
        return peepCount;
    }

    /// <summary>
    /// Returns the playerLevel of the last entry in PlayerLevel.playerLevelData, or 0 when the list
    /// is empty.
    /// </summary>
    public int GetLevel()
    {
        if (PlayerLevel.playerLevelData.Count > 0)
        {
            return PlayerLevel.playerLevelData[PlayerLevel.playerLevelData.Count - 1].playerLevel;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Delegates to GetPlace, so ride-count goals use the same capped card count.
    /// </summary>
    public int GetRideCount(MissionTable m)
    {
        return GetPlace(m);
    }

    /// <summary>
    /// Counts database cards that match the goal, and separately counts matching cards whose
    /// ownedCard reports IsNewCard, starting that second count at 1. The smaller of the two is
    /// returned, so the result is at most one more than the number of new matching cards. Example:
    /// 4 matching cards with 2 new gives min(4, 3) = 3, and no matching cards gives 0. When
    /// ParkManager.currentPark tests false, the loop is skipped and the result is min(0, 1) = 0.
    /// </summary>
    public int GetPlace(MissionTable m)
    {
        int count = 0;
        int unseenCount = 1;
        if (ParkManager.currentPark)
        {
            var allCards = CardDatabase.AllCardDatabase;
            if (allCards != null)
            {
                for (int i = 0, c = allCards.Count; i < c; i++)
                {
                    var card = allCards[i];
                    if (!isValid(card, m))
                    {
                        continue;
                    }
                    count++;
                    // A card with no ownedCard still adds to count but cannot add to unseenCount.
                    var ownedCard = card.ownedCard;
                    if (ownedCard != null && ownedCard.IsNewCard())
                    {
                        unseenCount++;
                    }
                }
            }
        }

        return Math.Min(count, unseenCount);
    }

    /// <summary>
    /// Counts the current park's entries from GetAllRides whose parkEntityData matches the goal.
    /// Returns 0 when the park tests false or the list is null.
    /// </summary>
    public int GetDecoration(MissionTable m)
    {
        int count = 0;
        if (ParkManager.currentPark)
        {
            var allCards = ParkManager.currentPark.GetAllRides();
            if (allCards != null)
            {
                for (int i = 0, c = allCards.Count; i < c; i++)
                { 
                    var card = allCards[i].parkEntityData;
                    if (!isValid(card, m))
                    {
                        continue;
                    }
                    count++;
                }
            }
        }

        return count;
    }

    /// <summary>
    /// Counts the current park's entries from GetAllDecorations whose parkEntityData matches the
    /// goal, with the same zero fallbacks as GetDecoration.
    /// </summary>
    public int GetInfluence(MissionTable m)
    {
        int count = 0;
        if (ParkManager.currentPark)
        {
            var allCards = ParkManager.currentPark.GetAllDecorations();
            if (allCards != null)
            {
                for (int i = 0, c = allCards.Count; i < c; i++)
                {
                    var card = allCards[i].parkEntityData;
                    if (!isValid(card, m))
                    {
                        continue;
                    }
                    count++;
                }
            }
        }

        return count;
    }

    /// <summary>
    /// Delegates to GetLoad, so satisfaction goals count the same entities.
    /// </summary>
    public int GetSatisfaction(MissionTable m)
    {
        return GetLoad(m);
    }

    /// <summary>
    /// Counts every entity from GetParkEntities whose data matches the goal, without splitting
    /// entities by kind.
    /// </summary>
    public int GetLoad(MissionTable m)
    {
        int count = 0;
        if (ParkManager.currentPark)
        {
            var btnList = ParkManager.currentPark.GetParkEntities();
            if (btnList != null)
            {
                foreach (var btn in btnList)
                {
                    var card = btn.parkEntityData;
                    if (!isValid(card, m))
                    {
                        continue;
                    }
                    count++;
                }
            }
        }

        return count;
    }

    /// <summary>
    /// Counts database cards that match the goal and whose ownedCard reports IsUpgradable. The
    /// current park only decides whether counting runs; the cards come from CardDatabase, not from
    /// the park.
    /// </summary>
    public int GetUpgrade(MissionTable m)
    {
        int count = 0;
        if (ParkManager.currentPark)
        {
            var allCards = CardDatabase.AllCardDatabase;
            if (allCards != null)
            {
                for (int i = 0, c = allCards.Count; i < c; i++)
                {
                    var card = allCards[i];
                    if (!isValid(card, m))
                    {
                        continue;
                    }
                    var ownedCard = card.ownedCard;
                    if (ownedCard != null && ownedCard.IsUpgradable())
                    {
                        count++;
                    }
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Returns true only when the card passes every criterion the table sets; a criterion left at
    /// None, null or empty is skipped. Filter and seasonal are matched against the card's values
    /// converted with ToString. Both m and baseCardData are dereferenced without checks, so neither
    /// may be null.
    /// </summary>
    public bool isValid(BaseCardData baseCardData, MissionTable m)
    {
        if (m.missionGoalCardType != CardTypeEnum.None && m.missionGoalCardType != baseCardData.cardType)
        {
            return false;
        }
        if (m.missionGoalFilter != null && m.missionGoalFilter != string.Empty && m.missionGoalFilter != baseCardData.filter.ToString())
        {
            return false;
        }
        if (m.missionGoalSeasonal != null && m.missionGoalSeasonal != string.Empty && m.missionGoalSeasonal != baseCardData.seasonal.ToString())
        {
            return false;
        }
        if (m.missionGoalRarity != CardRarityEnum.None && m.missionGoalRarity != baseCardData.cardRarity)
        {
            return false;
        }
        if (m.missionGoalFoodType != FoodTypeEnum.None && m.missionGoalFoodType != baseCardData.GetFoodType())
        {
            return false;
        }
        if (m.missionGoalUtilityType != UtilityTypeEnum.None && m.missionGoalUtilityType != baseCardData.GetUtilityType())
        {
            return false;
        }
        if (m.missionGoalCoasterType != CoasterTypeEnum.None && m.missionGoalCoasterType != baseCardData.GetCoasterType())
        {
            return false;
        }
        // Any skips the goal check entirely. Specific requires the card's identificationName to
        // equal setSpecific. Rarity goals compare cardRarity, the other listed goals test the
        // card's runtime type, and a goal value missing from the switch passes. Example: goal Rare
        // with an Epic card returns false, and goal Station accepts both station and
        // station-modifier data.
        if (m.missionGoal != MissionGoalEnum.Any)
        {
            if (m.missionGoal == MissionGoalEnum.Specific)
            {
                if (m.setSpecific != baseCardData.identificationName)
                {
                    return false;
                }
            }
            else
            {
                switch (m.missionGoal)
                {
                    case MissionGoalEnum.Common:
                        if (baseCardData.cardRarity != CardRarityEnum.Common)
                        {
                            return false;
                        }
                        break;
                    case MissionGoalEnum.Rare:
                        if (baseCardData.cardRarity != CardRarityEnum.Rare)
                        {
                            return false;
                        }
                        break;
                    case MissionGoalEnum.Epic:
                        if (baseCardData.cardRarity != CardRarityEnum.Epic)
                        {
                            return false;
                        }
                        break;
                    case MissionGoalEnum.Legendary:
                        if (baseCardData.cardRarity != CardRarityEnum.Legendary)
                        {
                            return false;
                        }
                        break;
                    case MissionGoalEnum.Blueprint:
                        if (!(baseCardData is BlueprintCoasterData))
                        {
                            return false;
                        }
                        break;
                    case MissionGoalEnum.BYO:
                        if (!(baseCardData is BYOCoasterData))
                        {
                            return false;
                        }
                        break;
                    case MissionGoalEnum.FlatRide:
                        if (!(baseCardData is RideData))
                        {
                            return false;
                        }
                        break;
                    case MissionGoalEnum.Prop:
                        if (!(baseCardData is PropData))
                        {
                            return false;
                        }
                        break;
                    case MissionGoalEnum.Resto:
                        if (!(baseCardData is RestoData))
                        {
                            return false;
                        }
                        break;
                    case MissionGoalEnum.Shop:
                        if (!(baseCardData is ShopData))
                        {
                            return false;
                        }
                        break;
                    case MissionGoalEnum.SpecialInsert:
                        if (!(baseCardData is CoasterSpecialInsertData))
                        {
                            return false;
                        }
                        break;
                    case MissionGoalEnum.Station:
                        if (!(baseCardData is CoasterStationData || baseCardData is CoasterStationModifierData))
                        {
                            return false;
                        }
                        break;
                    case MissionGoalEnum.Train:
                        if (!(baseCardData is CoasterTrainData || baseCardData is CoasterTrainModifierData))
                        {
                            return false;
                        }
                        break;
                    case MissionGoalEnum.Utilities:
                        if (!(baseCardData is BathroomData || baseCardData is InfoBoothData || baseCardData is MaintenanceData || baseCardData is JanitorBoothData || baseCardData is EntertainerData))
                        {
                            return false;
                        }
                        break;
                    case MissionGoalEnum.BaseSet:
                        if (!(baseCardData is CoasterBaseSetData))
                        {
                            return false;
                        }
                        break;
                    case MissionGoalEnum.Color:
                        if (!(baseCardData is ColorData))
                        {
                            return false;
                        }
                        break;
                }
            }
        }
        return true;
    }
}

/// <summary>
/// Holds an action, goal criteria and an amount. CompareTo returns zero when the other instance
/// satisfies every criterion set on this one; amount takes no part in the comparison.
/// </summary>
public class MissionActionGoal : IComparable
{
    public MissionActionEnum missionAction;
    public MissionGoalEnum missionGoal;
    public string setSpecific;
    public CardTypeEnum missionGoalCardType;
    public string missionGoalFilter;
    public string missionGoalSeasonal;
    public CardRarityEnum missionGoalRarity;
    public FoodTypeEnum missionGoalFoodType;
    public UtilityTypeEnum missionGoalUtilityType;
    public CoasterTypeEnum missionGoalCoasterType;
    public ulong amount;

    /// <summary>
    /// The int, float and ulong constructors differ only in how amount is converted before all
    /// three call Initialize; the float one truncates, so 2.7 becomes 2.
    /// </summary>
    public MissionActionGoal(MissionActionEnum missionAction, MissionGoalEnum missionGoal, int amount, string setSpecific = "", CardTypeEnum missionGoalCardType = CardTypeEnum.None, string missionGoalFilter = "", string missionGoalSeasonal = "", CardRarityEnum missionGoalRarity = CardRarityEnum.None, FoodTypeEnum missionGoalFoodType = FoodTypeEnum.None, UtilityTypeEnum missionGoalUtilityType = UtilityTypeEnum.None, CoasterTypeEnum missionGoalCoasterType = CoasterTypeEnum.None)
    {
        Initialize(missionAction, missionGoal, (ulong)amount, setSpecific, missionGoalCardType, missionGoalFilter, missionGoalSeasonal, missionGoalRarity, missionGoalFoodType, missionGoalUtilityType, missionGoalCoasterType);
    }

    public MissionActionGoal(MissionActionEnum missionAction, MissionGoalEnum missionGoal, float amount, string setSpecific = "", CardTypeEnum missionGoalCardType = CardTypeEnum.None, string missionGoalFilter = "", string missionGoalSeasonal = "", CardRarityEnum missionGoalRarity = CardRarityEnum.None, FoodTypeEnum missionGoalFoodType = FoodTypeEnum.None, UtilityTypeEnum missionGoalUtilityType = UtilityTypeEnum.None, CoasterTypeEnum missionGoalCoasterType = CoasterTypeEnum.None)
    {
        Initialize(missionAction, missionGoal, (ulong)amount, setSpecific, missionGoalCardType, missionGoalFilter, missionGoalSeasonal, missionGoalRarity, missionGoalFoodType, missionGoalUtilityType, missionGoalCoasterType);
    }

    public MissionActionGoal(MissionActionEnum missionAction, MissionGoalEnum missionGoal, ulong amount = 1, string setSpecific = "", CardTypeEnum missionGoalCardType = CardTypeEnum.None, string missionGoalFilter = "", string missionGoalSeasonal = "", CardRarityEnum missionGoalRarity = CardRarityEnum.None, FoodTypeEnum missionGoalFoodType = FoodTypeEnum.None, UtilityTypeEnum missionGoalUtilityType = UtilityTypeEnum.None, CoasterTypeEnum missionGoalCoasterType = CoasterTypeEnum.None)
    {
        Initialize(missionAction, missionGoal, amount, setSpecific, missionGoalCardType, missionGoalFilter, missionGoalSeasonal, missionGoalRarity, missionGoalFoodType, missionGoalUtilityType, missionGoalCoasterType);
    }

    /// <summary>
    /// Copies all fields and replaces a null filter or seasonal string with an empty one, so
    /// comparisons can treat both as unset. setSpecific is stored as given and may stay null.
    /// </summary>
    public void Initialize(MissionActionEnum missionAction, MissionGoalEnum missionGoal, ulong amount = 1, string setSpecific = "", CardTypeEnum missionGoalCardType = CardTypeEnum.None, string missionGoalFilter = "", string missionGoalSeasonal = "", CardRarityEnum missionGoalRarity = CardRarityEnum.None, FoodTypeEnum missionGoalFoodType = FoodTypeEnum.None, UtilityTypeEnum missionGoalUtilityType = UtilityTypeEnum.None, CoasterTypeEnum missionGoalCoasterType = CoasterTypeEnum.None)
    {
        this.missionAction = missionAction;
        this.missionGoal = missionGoal;
        this.setSpecific = setSpecific;
        this.missionGoalCardType = missionGoalCardType;
        this.missionGoalFilter = missionGoalFilter;
        if (this.missionGoalFilter == null)
        {
            this.missionGoalFilter = string.Empty;
        }
        this.missionGoalSeasonal = missionGoalSeasonal;
        if (this.missionGoalSeasonal == null)
        {
            this.missionGoalSeasonal = string.Empty;
        }
        this.missionGoalRarity = missionGoalRarity;
        this.missionGoalFoodType = missionGoalFoodType;
        this.missionGoalUtilityType = missionGoalUtilityType;
        this.missionGoalCoasterType = missionGoalCoasterType;
        this.amount = amount;
    }

    /// <summary>
    /// A null object returns 1, a non-MissionActionGoal returns -1, and a MissionActionGoal goes to
    /// the typed overload, which the cast selects at compile time.
    /// </summary>
    public int CompareTo(object obj)
    {
        if (obj == null) return 1;

        if (obj != null && obj is MissionActionGoal)
        {
            return CompareTo(obj as MissionActionGoal);
        }
        else
        {
            return -1;
        }
    }

    /// <summary>
    /// Works as a match test driven by this instance: criteria left unset on this side are skipped,
    /// so swapping the two objects can change the result. Actions are compared first, then the
    /// goal, then each set field. Each step runs only while the result is still zero, and the first
    /// nonzero result is returned.
    /// </summary>
    public int CompareTo(MissionActionGoal other)
    {
        // Starts at -1 so that a Reach action against a non-Reach action stays unmatched without
        // any enum comparison.
        int sign = -1;
        switch (this.missionAction)
        {
            case MissionActionEnum.Reach:
                if (other.missionAction == MissionActionEnum.Reach)
                {
                    sign = 0;
                }
                break;
            default:
                // Non-Reach actions match only when both enums are equal; otherwise the enum
                // comparison's nonzero result is returned as is.
                sign = this.missionAction.CompareTo(other.missionAction);
                break;
        }
        if (sign == 0)
        {
            switch (this.missionAction)
            {
                case MissionActionEnum.Place:
                case MissionActionEnum.Upgrade:
                case MissionActionEnum.AcquireCard:
                case MissionActionEnum.CollectBuilding:
                case MissionActionEnum.FixRide:
                case MissionActionEnum.ConnectPath:
                    // Any accepts whatever goal other has. Specific compares the goal enums, so
                    // other must also be Specific, and the names are compared later through
                    // setSpecific. A category goal looks up other's card and matches only if that
                    // card has the right rarity or type. Example: this Place/Rare against other
                    // Place/Specific whose card is Rare gives 0.
                    if (this.missionGoal == MissionGoalEnum.Any)
                    {
                        sign = 0;
                    }
                    else if (this.missionGoal == MissionGoalEnum.Specific)
                    {
                        sign = this.missionGoal.CompareTo(other.missionGoal);
                    }
                    else
                    {
                        // Starts as no match, so a missing card or a goal not listed below leaves
                        // -1.
                        sign = -1;
                        // Category goals depend on other.setSpecific naming a card, so an other
                        // without a resolvable card name cannot match them.
                        BaseCardData otherCard = CardDatabase.GetCardByIdentificationName(other.setSpecific);
                        if (otherCard != null)
                        {
                            switch (this.missionGoal)
                            {
                                case MissionGoalEnum.Common:
                                    if (otherCard.cardRarity == CardRarityEnum.Common)
                                    {
                                        sign = 0;
                                    }
                                    break;
                                case MissionGoalEnum.Rare:
                                    if (otherCard.cardRarity == CardRarityEnum.Rare)
                                    {
                                        sign = 0;
                                    }
                                    break;
                                case MissionGoalEnum.Epic:
                                    if (otherCard.cardRarity == CardRarityEnum.Epic)
                                    {
                                        sign = 0;
                                    }
                                    break;
                                case MissionGoalEnum.Legendary:
                                    if (otherCard.cardRarity == CardRarityEnum.Legendary)
                                    {
                                        sign = 0;
                                    }
                                    break;
                                case MissionGoalEnum.Blueprint:
                                    if (otherCard is BlueprintCoasterData)
                                    {
                                        sign = 0;
                                    }
                                    break;
                                case MissionGoalEnum.BYO:
                                    if (otherCard is BYOCoasterData)
                                    {
                                        sign = 0;
                                    }
                                    break;
                                case MissionGoalEnum.FlatRide:
                                    if (otherCard is RideData)
                                    {
                                        sign = 0;
                                    }
                                    break;
                                case MissionGoalEnum.Prop:
                                    if (otherCard is PropData)
                                    {
                                        sign = 0;
                                    }
                                    break;
                                case MissionGoalEnum.Resto:
                                    if (otherCard is RestoData)
                                    {
                                        sign = 0;
                                    }
                                    break;
                                case MissionGoalEnum.Shop:
                                    if (otherCard is ShopData)
                                    {
                                        sign = 0;
                                    }
                                    break;
                                case MissionGoalEnum.SpecialInsert:
                                    if (otherCard is CoasterSpecialInsertData)
                                    {
                                        sign = 0;
                                    }
                                    break;
                                case MissionGoalEnum.Station:
                                    if (otherCard is CoasterStationData || otherCard is CoasterStationModifierData)
                                    {
                                        sign = 0;
                                    }
                                    break;
                                case MissionGoalEnum.Train:
                                    if (otherCard is CoasterTrainData || otherCard is CoasterTrainModifierData)
                                    {
                                        sign = 0;
                                    }
                                    break;
                                case MissionGoalEnum.Utilities:
                                    if (otherCard is BathroomData || otherCard is InfoBoothData || otherCard is MaintenanceData || otherCard is JanitorBoothData || otherCard is EntertainerData)
                                    {
                                        sign = 0;
                                    }
                                    break;
                                case MissionGoalEnum.BaseSet:
                                    if (otherCard is CoasterBaseSetData)
                                    {
                                        sign = 0;
                                    }
                                    break;
                                case MissionGoalEnum.Color:
                                    if (otherCard is ColorData)
                                    {
                                        sign = 0;
                                    }
                                    break;
                            }
                        }
                    }
                    break;
                // Pack opening inspects no card, so only Any, or Specific against Specific, can
                // match; any other goal gives -1.
                case MissionActionEnum.OpenPack:
                    if (this.missionGoal == MissionGoalEnum.Any)
                    {
                        sign = 0;
                    }
                    else if (this.missionGoal == MissionGoalEnum.Specific)
                    {
                        sign = this.missionGoal.CompareTo(other.missionGoal);
                    }
                    else
                    {
                        sign = -1;
                    }
                    break;
                // All remaining actions require equal goal enums.
                default:
                    sign = this.missionGoal.CompareTo(other.missionGoal);
                    break;
            }
        }
        // Each refinement applies only if this side sets the field, and then other's value must be
        // equal. A null string on other's side makes string.CompareTo return a positive result.
        if (sign == 0 && this.setSpecific != null && this.setSpecific != string.Empty)
        {
            sign = this.setSpecific.CompareTo(other.setSpecific);
        }
        // Card type, filter, rarity, food, utility and coaster type follow the same rule: skipped
        // when None or empty on this side, otherwise compared with other.
        if (sign == 0 && this.missionGoalCardType != CardTypeEnum.None)
        {
            sign = this.missionGoalCardType.CompareTo(other.missionGoalCardType);
        }
        if (sign == 0 && this.missionGoalFilter != null && this.missionGoalFilter != string.Empty)
        {
            sign = this.missionGoalFilter.CompareTo(other.missionGoalFilter);
        }
        // Seasonal is also skipped when either side is "All", so "All" on other matches any
        // seasonal value set here.
        if (sign == 0 && this.missionGoalSeasonal != null && this.missionGoalSeasonal != string.Empty && this.missionGoalSeasonal != "All" && other.missionGoalSeasonal != "All")
        {
            sign = this.missionGoalSeasonal.CompareTo(other.missionGoalSeasonal);
        }
        if (sign == 0 && this.missionGoalRarity != CardRarityEnum.None)
        {
            sign = this.missionGoalRarity.CompareTo(other.missionGoalRarity);
        }
        if (sign == 0 && this.missionGoalFoodType != FoodTypeEnum.None)
        {
            sign = this.missionGoalFoodType.CompareTo(other.missionGoalFoodType);
        }
        if (sign == 0 && this.missionGoalUtilityType != UtilityTypeEnum.None)
        {
            sign = this.missionGoalUtilityType.CompareTo(other.missionGoalUtilityType);
        }
        if (sign == 0 && this.missionGoalCoasterType != CoasterTypeEnum.None)
        {
            sign = this.missionGoalCoasterType.CompareTo(other.missionGoalCoasterType);
        }
        return sign;
    }
}
