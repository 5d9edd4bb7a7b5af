/*
 * Holds per-level stat tables for a coaster base set and reads them by one-based level. Each
 * getter returns false with 0 when its table is null or empty, and otherwise returns the entry at
 * the level clamped into the table. LevelRequiredForLength uses the length bonus table to find the
 * lowest level at which the track can reach a wanted length.
 */
using System;
using Evrivik.RCTM.GeneratedEnums;
using UnityEngine;

[Serializable]
public class CoasterBaseSetData : BaseCoasterPartData
{
    public int[] excitement;
    public int[] intensity;
    public int[] nausea;
    public int[] lengthBonus;
    
    public bool Excitement(int level, out int result)
    {
        if (excitement == null)
        {
            result = 0;
            return false;
        }
        if (excitement.Length == 0)
        {
            result = 0;
            return false;
        }
        else
        {
            // Clamping keeps every level in range: with 4 entries, level 0 reads index 0 and level
            // 9 reads index 3, so no level throws.
            int lvlAccessor = Math.Max(0, Math.Min(level - 1, excitement.Length - 1));
            result = excitement[lvlAccessor];
            return true;
        }
    }

    public bool Intensity(int level, out int result)
    {
        if (intensity == null)
        {
            result = 0;
            return false;
        }
        if (intensity.Length == 0)
        {
            result = 0;
            return false;
        }
        else
        {
            int lvlAccessor = Math.Max(0, Math.Min(level - 1, intensity.Length - 1));
            result = intensity[lvlAccessor];
            return true;
        }
    }

    public bool Nausea(int level, out int result)
    {
        if (nausea == null)
        {
            result = 0;
            return false;
        }
        if (nausea.Length == 0)
        {
            result = 0;
            return false;
        }
        else
        {
            int lvlAccessor = Math.Max(0, Math.Min(level - 1, nausea.Length - 1));
            result = nausea[lvlAccessor];
            return true;
        }
    }

    public bool LengthBonus(int level, out int result)
    {
        if (lengthBonus == null)
        {
            result = 0;
            return false;
        }
        if (lengthBonus.Length == 0)
        {
            result = 0;
            return false;
        }
        else
        {
            int lvlAccessor = Math.Max(0, Math.Min(level - 1, lengthBonus.Length - 1));
            result = lengthBonus[lvlAccessor];
            return true;
        }
    }

    /// <summary>
    /// Returns 1 when the track already reaches wantedLength, the first higher one-based level
    /// whose bonus reaches it, or -1 if none does. It needs lengthBonus non-null and level between
    /// 1 and its length, because the current bonus is read before any check.
    /// </summary>
    public int LevelRequiredForLength(float wantedLength, float currentTrackLength, int level)
    {
        // Removes the current level's bonus to get the base length. Example: bonuses {0, 10, 25},
        // level 1, track 100, wanted 120: base 100, level 2 gives 110, level 3 gives 125, so 3 is
        // returned.
        float baseLength = currentTrackLength - lengthBonus[level - 1];
            
        // If existing coaster is long enough, dont bother checking
        if (currentTrackLength >= wantedLength)
            return 1;
            
        for (int i = level, lim = lengthBonus.Length; i < lim; i++)
        {
            if (wantedLength <= baseLength + lengthBonus[i])
                return i + 1;
        }

        return -1;
    }
}
