/*
 * Holds a per-level storage table. GetBonusStorage returns false with 0 when the table is null or
 * empty, and otherwise the entry at the one-based level clamped into the table.
 */
using System;
using UnityEngine;

[Serializable]
public class CoasterStationModifierData : BaseCoasterPartData
{
    public int[] storage;

    public bool GetBonusStorage(int level, out int result)
    {
        if (storage == null)
        {
            result = 0;
            return false;
        }
        if (storage.Length == 0)
        {
            result = 0;
            return false;
        }
        else
        {
            int lvlAccessor = Math.Max(0, Math.Min(level - 1, storage.Length - 1));
            result = storage[lvlAccessor];
            return true;
        }
    }
}
