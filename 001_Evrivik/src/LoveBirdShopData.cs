/*
 * Shop data with a per-level double heart bonus table, read either at the entity's own level or at
 * a given level.
 */
using System;

[Serializable]
public class LoveBirdShopData : ShopData
{
    public int[] doubleHeartBonus;

    /// <summary>
    /// Takes the level from GetLevel and returns the bare value, 0 for a null or empty table. The
    /// out-parameter form below also reports whether a table exists.
    /// </summary>
    public int GetDoubleHeartBonus()
    {
        if (doubleHeartBonus == null)
        {
            return 0;
        }
        if (doubleHeartBonus.Length == 0)
        {
            return 0;
        }

        int lvlAccessor = Math.Max(0, Math.Min(GetLevel() - 1, doubleHeartBonus.Length - 1));
        return doubleHeartBonus[lvlAccessor];
    }

    public bool DoubleHeartBonus(int level, out int result)
    {
        if (doubleHeartBonus == null)
        {
            result = 0;
            return false;
        }
        if (doubleHeartBonus.Length == 0)
        {
            result = 0;
            return false;
        }

        int lvlAccessor = Math.Max(0, Math.Min(level - 1, doubleHeartBonus.Length - 1));
        result = doubleHeartBonus[lvlAccessor];
        return true;
    }
}
