/*
 * Mini game cost fields (start, increment, maximum, currency) and a reward type and value with
 * minimum and maximum level fields.
 */
using Evrivik.RCTM.GeneratedEnums;
using System;

[Serializable]
public class MiniGameCostData
{
    public int startCost;
    public int increment;
    public int maxCost;
    public CurrencyTypeEnum currencyUsed;
}

[Serializable]
public class MiniGameRewardsData
{
    public CurrencyTypeEnum rewardType;
    public int rewardValue;
    public int minLevel;
    public int maxLevel;
}
