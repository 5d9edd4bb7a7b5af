/*
 * Tuning record for one coaster type: speed, height, bank and curve limits, target values with
 * thresholds for rating metrics, train count and spacing, node spacing and water friction.
 * CoasterDatabase keys these records by coasterType, so a later record with the same type replaces
 * an earlier one.
 */
using System;
using Evrivik.RCTM.GeneratedEnums;

[Serializable]
public class CoasterLimitationData
{
    public CoasterTypeEnum coasterType;
    public float minSpeed;
    public float maxSpeed;
    public int maxHeight;
    public float maxNaturalBank;
    public float maxBank;
    public float minCurveAngle;
    public float targetInversion;
    public float inversionThreshold;
    public int targetDrop;
    public int dropThreshold;
    public float targetAirTime;
    public float airTimeThreshold;
    public float targetSpeed;
    public float speedThreshold;
    public int targetHeight;
    public int heightThreshold;
    public float targetBank;
    public float bankThreshold;
    public float targetLength;
    public float lengthThreshold;
    public float targetDuration;
    public float durationThreshold;
    public float maxLength;
    public int maximumNumberTrains;
    public float minDistanceBetweenTrains;
    public float distanceToRemoveNodes;
    public float distanceToAddNodes;
    public float waterFriction;
}
