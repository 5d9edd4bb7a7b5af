using Evrivik.RCTM.GeneratedEnums;
using UnityEngine;

/// <summary>
/// The mall mono for all variables that has set cost and increment
/// </summary>
[System.Serializable]
public class MallCost
{
    /// <summary>
    /// The rarity type
    /// </summary>
    public CardRarityEnum rarity;

    /// <summary>
    /// The heart cost
    /// </summary>
    public int heart;

    /// <summary>
    /// The heart cost incremental value
    /// </summary>
    public int heartIncrement;

    /// <summary>
    /// The ticket cost
    /// </summary>
    public int ticket;

    /// <summary>
    /// The ticket cost incremental value
    /// </summary>
    public int ticketIncrement;

    /// <summary>
    /// The coins cost
    /// </summary>
    public int coins;

    /// <summary>
    /// The coins cost incremental value
    /// </summary>
    public int coinsIncrement;
}

/// <summary>
/// The mall mono for the drop chances
/// </summary>
[System.Serializable]
public class MallDropChance
{
    /// <summary>
    /// The index of this mall slot
    /// </summary>
    public int cardSlot;

    /// <summary>
    /// The currency to spend
    /// </summary>
    public CurrencyTypeEnum cost;

    /// <summary>
    /// The common card percentage
    /// </summary>
    public float commonPercentage;

    /// <summary>
    /// The rare card percentage
    /// </summary>
    public float rarePercentage;

    /// <summary>
    /// The epic card percentage
    /// </summary>
    public float epicPercentage;

    /// <summary>
    /// The legendary card percentage
    /// </summary>
    public float legendaryPercentage;

    /// <summary>
    /// The special card percentage
    /// </summary>
    public float specialPercentage;

    /// <summary>
    /// The seasonal common card percentage
    /// </summary>
    public float seasonCommonPercentage;

    /// <summary>
    /// The seasonal rare card percentage
    /// </summary>
    public float seasonRarePercentage;

    /// <summary>
    /// The seasonal epic card percentage
    /// </summary>
    public float seasonEpicPercentage;

    /// <summary>
    /// The seasonal legendary card percentage
    /// </summary>
    public float seasonLegendaryPercentage;

    /// <summary>
    /// The seasonal special card percentage
    /// </summary>
    public float seasonSpecialPercentage;
}

/// <summary>
/// The mall mono for other variables
/// </summary>
[System.Serializable]
public class MallOtherVariables
{
    /// <summary>
    /// The Mall unlock level
    /// </summary>
    public int unlockLevel;

    /// <summary>
    /// The reroll ticket cost per time used
    /// </summary>
    public int rerollTicketCost;

    /// <summary>
    /// The increment for the reroll
    /// </summary>
    public int rerollIncrement;
}

/// <summary>
/// To hold the trading fair configuration
/// </summary>
[System.Serializable]
public class TradingFairData
{
    /// <summary>
    /// The rarity for the input
    /// </summary>
    public CardRarityEnum rarityInput;

    /// <summary>
    /// The amount in the input
    /// </summary>
    public int amountGiven;

    /// <summary>
    /// The heart cost
    /// </summary>
    public int heartCost;

    /// <summary>
    /// The rarity to receive
    /// </summary>
    public CardRarityEnum rarityOutput;

    /// <summary>
    /// The amount to receive
    /// </summary>
    public int amountCreated;
}

/// <summary>
/// To hold the trading fair unlock configuration
/// </summary>
[System.Serializable]
public class TradingFairUnlockData
{
    /// <summary>
    /// The level we can unlock the trading fair
    /// </summary>
    public int unlockLevel;
}

/// <summary>
/// The Casino Landmark data
/// </summary>
public class CasinoLandmarkData
{
    /// <summary>
    /// The Casino Landmark data
    /// </summary>
    [System.Serializable]
    public class CasinoData
    {
        /// <summary>
        /// The level we can unlock this landmark
        /// </summary>
        public int unlockLevel;

        /// <summary>
        /// The heart cost
        /// </summary>
        public int heartCost;

        /// <summary>
        /// The ticket cost
        /// </summary>
        public int ticketCost;

        /// <summary>
        /// The ticket incremental value after each spin
        /// </summary>
        public int ticketIncrement;
    }

    /// <summary>
    /// The Casino Slot data
    /// </summary>
    [System.Serializable]
    public class CasinoSlotData
    {
        /// <summary>
        /// The reward type
        /// </summary>
        public CasinoRewardEnum type;

        /// <summary>
        /// The reward value
        /// </summary>
        public int value;

        /// <summary>
        /// The weight
        /// </summary>
        public int weight;
    }

    /// <summary>
    /// The Casino Card Pack data
    /// </summary>
    [System.Serializable]
    public class CasinoCardPackData
    {
        /// <summary>
        /// The CardPack ID
        /// </summary>
        public string identificationName;

        /// <summary>
        /// The weight
        /// </summary>
        public int weight;

        /// <summary>
        /// The Seasonal 
        /// </summary>
        public FilterEnum seasonal;
    }

    /// <summary>
    /// The Casina Card Drop data
    /// </summary>
    [System.Serializable]
    public class CasinoCardDropData
    {
        /// <summary>
        /// The rarity
        /// </summary>
        public CardRarityEnum rarity;

        /// <summary>
        /// The amount of cards to drop
        /// </summary>
        public int amount;

        /// <summary>
        /// The weight
        /// </summary>
        public int weight;
    }
}

/// <summary>
/// Hold all values for office
/// </summary>
[System.Serializable]
public class OfficeData
{
    /// <summary>
    /// The heart cost
    /// </summary>
    public int heartCost;

    /// <summary>
    /// The land mark level requirement
    /// </summary>
    public int levelUnlock;

    /// <summary>
    /// The width and length percentage of each building to find in the park
    /// </summary>
    public float buildingToCollect;
}

/// <summary>
/// To hold the ticket spawn logic configuration
/// </summary>
[System.Serializable]
public class TicketBillboardData
{
    /// <summary>
    /// The amount of ticket received when using this landmark
    /// </summary>
    public int ticketGain;

    /// <summary>
    /// The waiting time
    /// </summary>
    public float waitingTimer;
}

/// <summary>
/// The Heliport Data
/// </summary>
[System.Serializable]
public class HeliportData
{
    /// <summary>
    /// The landmark unlock level
    /// </summary>
    public int unlockLevel;

    /// <summary>
    /// Amount of common cards
    /// </summary>
    public int amountOfCommon;

    /// <summary>
    /// Amount of rare cards
    /// </summary>
    public int amountOfRare;

    /// <summary>
    /// Amount of epic cards
    /// </summary>
    public int amountOfEpic;

    /// <summary>
    /// Cost to get a common card, heart cost
    /// </summary>
    public int costCommon;

    /// <summary>
    /// Cost to get a rare card, heart cost
    /// </summary>
    public int costRare;

    /// <summary>
    /// Cost to get an epic card, heart cost
    /// </summary>
    public int costEpic;

    /// <summary>
    /// The common card fetch time in hour
    /// </summary>
    public int fetchTime;

    /// <summary>
    /// Cost per hour to skips, heart
    /// </summary>
    public int costToSkip;

    /// <summary>
    /// The time skipped by the user, updated everytime he skip
    /// </summary>
    public int timeSkipped;
}
