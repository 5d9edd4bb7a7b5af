/*
 * Prop data with a per-level revenue bonus table: false and 0 when it is null or empty, otherwise
 * the entry at the clamped one-based level.
 */
using Evrivik.RCTM.GeneratedEnums;
using System;

[Serializable]
public class GiftTreePropData : PropData
{
    public int[] revenueBonus;

    public bool RevenueBonus(int level, out int result)
    {
        if (revenueBonus == null)
        {
            result = 0;
            return false;
        }
        if (revenueBonus.Length == 0)
        {
            result = 0;

            return false;
        }

        int lvlAccessor = Math.Max(0, Math.Min(level - 1, revenueBonus.Length - 1));
        result = revenueBonus[lvlAccessor];
        return true;
    }
}
