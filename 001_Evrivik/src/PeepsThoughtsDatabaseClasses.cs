/*
 * Holds tuning values as plain serializable classes, with one nested class per trigger group and a
 * final class of general parameters. The outer class has no members of its own and only groups the
 * nested types. None of the classes has methods or checks. Any rule between fields, such as a Min
 * not exceeding its Max, has to be kept by whatever code fills or reads them.
 */
using UnityEngine;
using System;

public class PeepsThoughtsDatabaseClasses
{
    /// <summary>
    /// Four booth kinds each get the same three fields: a low and a high float bound and an int
    /// count.
    /// </summary>
    [Serializable]
    public class PBTriggersCoverage
    {
        public float mechaBoothCoverageLowTrigger;
        public float mechaBoothCoverageHighTrigger;
        public int mechaBoothCoverageCountTrigger;
 
        public float infoBoothCoverageLowTrigger;
        public float infoBoothCoverageHighTrigger;
        public int infoBoothCoverageCountTrigger;
 
        public float janitorBoothCoverageLowTrigger;
        public float janitorBoothCoverageHighTrigger;
        public int janitorBoothCoverageCountTrigger;
 
        public float entertainerBoothCoverageLowTrigger;
        public float entertainerBoothCoverageHighTrigger;
        public int entertainerBoothCoverageCountTrigger;
    }
 

    [Serializable]
    public class PBTriggersCritical
    {
        /// <summary>
        /// Nothing here keeps Min at or below Max. The same holds for every Min/Max pair in this
        /// file.
        /// </summary>
        public float criticalCheckTresholdMin;
        public float criticalCheckTresholdMax;
        public int criticalTrigger;
    }

    [Serializable]
    public class PBTriggersLeaveZero
    {
        public float leaveZeroCheckTresholdMin;
        public float leaveZeroCheckTresholdMax;
        public int leaveZeroTrigger;
    }

    [Serializable]
    public class PBTriggersMidLife
    {
        public int midLifeTrigger;
        public int midLifeRandom;
        public int midLifeCountTrigger;
        public int midLifeCounterStart;
    }

    [Serializable]
    public class PBTriggersRideFull
    {
        public int fullRideTrigger;
        public float fullRideCheckTresholdMin;
        public float fullRidelCheckTresholdMax;
    }

    [Serializable]
    public class PBTriggersRidePrice
    {
        public int tooExpensiveRideTrigger;
        public int veryCheapRideTrigger;
    }

    [Serializable]
    public class PBTriggersFavorite
    {
        public int favoriteRideCounterTrigger;
        public int favoriteFoodCounterTrigger;
    }

    [Serializable]
    public class PBTriggersDecoration
    {
        public float decoratedValueTrigger;
        public int decoratedCounterTrigger;
    }

    [Serializable]
    public class PBTriggersEntrance
    {
        public int entranceVeryExpensiveTrigger;
        public int entranceVeryCheapTrigger;
    }

    [Serializable]
    public class PBTriggersPeepTrain
    {
        public int peepTrainTrigger;
        public int peepTrainRandom;
    }

    /// <summary>
    /// From here through PBTriggersRideCantReach, each class holds one int.
    /// </summary>
    [Serializable]
    public class PBTriggerDirty
    {
        public int dirtyCountTrigger;
    }

    [Serializable]
    public class PBTriggerEntertainerCount
    {
        public int entertainerCountTrigger;
    }

    [Serializable]
    public class PBTriggerEndLifeCount
    {
        public int endLifeCountTrigger;
    }

    [Serializable]
    public class PBTriggerBroken
    {
        public int brokenTrigger;
    }

    [Serializable]
    public class PBTriggersRideCantReach
    {
        public int cantReachRideTrigger;
    }

    /// <summary>
    /// Like PBTriggersDecoration, this pairs a float value threshold with an int trigger value.
    /// PBTriggersQuality has the same shape.
    /// </summary>
    [Serializable]
    public class PBTriggersCapacity
    {
        public float capacityRatioValueTrigger;
        public int capacityRatioTrigger;
    }

    [Serializable]
    public class PBTriggersQuality
    {
        public float qualityRatioValueTrigger;
        public int qualityRatioTrigger;
    }

    [Serializable]
    public class PBTriggersRestoBalance
    {
        public int restoBalanceRatioTrigger;
    }

    /// <summary>
    /// These are general parameters rather than a trigger. Both are ints, so stayOnScreenTime can
    /// only hold whole units.
    /// </summary>
    [Serializable]
    public class PBParameters
    {
        public int fillAtStartMaxValue;
        public int stayOnScreenTime;
    }
}
