/*
 * Serializable settings of the weekly double-reward window: days 0 to 6 from Sunday, hours 0 to
 * 23.
 */
using System;

[Serializable]
public class DoubleXPParameters
{
    public bool isActive;
    public int startingDay;
    public int startingHour;
    public int endingDay;
    public int endingHour;
    public int redWarning;
    public int pushNote;
    public float skipDoubleRewardRatio;
}
