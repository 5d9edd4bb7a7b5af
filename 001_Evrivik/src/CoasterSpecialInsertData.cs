/*
 * Per-level excitement, intensity and nausea tables for a special track insert, plus fixed
 * properties: an inversion value, an inverted spline flag, a file name, a forced air time value
 * and a mirroring flag. Each getter returns false with 0 for a null or empty table, and otherwise
 * reads the entry at the one-based level clamped into range.
 */
using System;

using Evrivik.RCTM.GeneratedEnums;

[Serializable]
public class CoasterSpecialInsertData : BaseCoasterPartData
{
    public int[] excitement;
    public int[] intensity;
    public int[] nausea;
    public int[] placingLimitation;
    public int inversion;
    public bool invertedSpline;
    public string file;
    public int forceAirTime;
    public bool isMirroreable;
    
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
            // Example: with three entries, level 1 reads index 0 and level 7 reads index 2.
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
}
