 /*
  * Serializable plain data record for one challenge: display fields, entry conditions given mostly
  * as paired min and max bounds, required special ids with amounts, a card pack and rewards. It
  * holds no logic, so nothing here checks that each min is at or below its max.
  */
 using System;
 using UnityEngine;
 using Evrivik.RCTM.GeneratedEnums;

[Serializable]
public class ChallengeTable
{
    public string assetName;
    public string locId;
    public string imageId;
    public bool tuto;

    // Conditions
    public ChallengeDifficultyEnum difficulty;
    public int pLevelMin;
    public int pLevelMax;
    public int week;
    public CoasterTypeEnum coasterType;
    public int minInversionCount;
    public int maxInversionCount;
    public int minDropCount;
    public int maxDropCount;
    public float minAirTimeCount;
    public float maxAirTimeCount;
    public float minSpeed;
    public float maxSpeed;
    public float minAverageSpeed;
    public float maxAverageSpeed;
    public float minHeight;
    public float maxHeight;
    public float minAverageHeight;
    public float maxAverageHeight;
    public float minBank;
    public float maxBank;
    public float minAverageBank;
    public float maxAverageBank;
    public float minLength;
    public float maxLength;
    public float minDuration;
    public float maxDuration;
    public int minE;
    public int maxE;
    public int minI;
    public int maxI;
    public int minN;
    public int maxN;
    public int minCapacity;
    public int maxCapacity;
    public int minInsertCount;
    public int maxInsertCount;
    public bool stationModifier;
    public bool trainModifier;

    /// <summary>
    /// Nothing in this class keeps this array the same length as requiredSpecialAmount.
    /// </summary>
    public string[] requiredSpecialId;
    public int[] requiredSpecialAmount;

    public string cardPack;

    /// <summary>
    /// Plain ints with no range check here, so negative rewards are not rejected.
    /// </summary>
    public int tickets;
    public int coins;
    public int rewardXp;
}
