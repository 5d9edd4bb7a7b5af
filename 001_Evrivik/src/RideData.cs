/*
 * Collectible entity data with per-level durability, excitement, intensity and nausea tables and a
 * single range value. Each getter returns false with 0 for a null or empty table, and otherwise
 * the entry at the one-based level clamped into the table. Durability also adds the VIP bonus.
 * AddBrick adds four bricks after the base CollectableBrick.
 */
using Evrivik.RCTM.GeneratedEnums;
using System;

using Evrivik.RCTM.IAP;

[Serializable]
public class RideData : CollectiblePEData
{
    public int[] durability;
    public int[] excitement;
    public int[] intensity;
    public int[] nausea;
    /// <summary>
    /// A single value for every level, unlike the per-level tables.
    /// </summary>
    public int range;
    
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
            // Example: excitement {10, 20} at level 3 clamps to index 1 and returns 20.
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

    public bool Durability(int level, out int result)
    {
        if (durability == null)
        {
            result = 0;
            return false;
        }
        if (durability.Length == 0)
        {
            result = 0;
            return false;
        }
        else
        {
            int lvlAccessor = Math.Max(0, Math.Min(level - 1, durability.Length - 1));
            result = durability[lvlAccessor];
            // The VIP check runs on every call, so the result follows the current VIP state. The
            // bonus is cast to int, which drops any fraction.
            if (InAppPurchaseManager.Instance.isVIP)
            {
                result += (int) SimulationParameters.GetVIPDurabilityBonus();
            }
            return true;
        }
    }

    #region ConstructionBricks
    public override void AddBrick(ParkEntityConstruction construction, ParkEntity entity)
    {
        base.AddBrick(construction, entity);
        // The breakable, rideable and decorated bricks take the data uncast. Only FlatBrick needs
        // it cast to RideData, and that cast throws for any other type.
        construction.AddBrick(new BreakableBrick(construction, entity,
                               entity.parkEntityData));
        construction.AddBrick(new RideableBrick(construction, entity,
                               entity.parkEntityData));
        construction.AddBrick(new DecoratedBrick(construction, entity,
                               entity.parkEntityData));
        construction.AddBrick(new FlatBrick(construction, entity,
                               (RideData)entity.parkEntityData));
    }
    #endregion
}
