/*
 * Plain serializable data: per-bracket revenue and peep boost percentages with their upgrade-count
 * brackets, and a bracket reward's type, value and pack ID.
 */
using System;
using UnityEngine;

[Serializable]
public class SeasonalBoostData
{
    public int revenueBoostPercentagePerBracket;
    public int peepBoostPercentagePerBracket;
    public int[] upgradeCountBracket;
}

[Serializable]
public class SeasonalBracketRewardsData
{
    public Evrivik.RCTM.GeneratedEnums.CasinoRewardEnum rewardType;
    public int value;
    public string packID;
}
