/*
 * Three tuning floats that CoasterDatabase loads as one record.
 */
using System;

[Serializable]
public class SpeedFakingData
{
    public float SpeedPerDeltaV;
    public float FrictionFactor;
    public float FlatFriction;
}
