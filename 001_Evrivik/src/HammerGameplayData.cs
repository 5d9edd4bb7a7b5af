/*
 * Hammer game tuning: allowed time, localization strings, speed range and increase, zone values
 * with zone scores, and score brackets.
 */
using System;

public partial class HammerGameplayData
{
    public int timeAllowed;
    public string[] loc;
    public float minSpeed;
    public float maxSpeed;
    public int speedScoreDelta;
    public float speedIncrease;
    public float[] zone;
    public int[] scoreZone;
    public int[] scoreBracket;
}
