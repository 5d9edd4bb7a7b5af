/*
 * Holds a per-level capacity table. MaxCapacity returns false with 0 when the table is null or
 * empty, and otherwise the entry at the one-based level clamped into the table.
 */
using System;
using UnityEngine;

[Serializable]
public class CoasterTrainData : BaseCoasterPartData
{
    public int[] maxCapacity;

    public bool MaxCapacity(int level, out int result)
    {
        if (maxCapacity == null)
        {
            result = 0;
            return false;
        }
        if (maxCapacity.Length == 0)
        {
            result = 0;
            return false;
        }
        else
        {
            int lvlAccessor = Math.Max(0, Math.Min(level - 1, maxCapacity.Length - 1));
            result = maxCapacity[lvlAccessor];
            return true;
        }
    }
}
