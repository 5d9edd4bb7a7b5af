/*
 * Abstract base for park entity data with per-level storage, capacity and default price tables.
 * Each getter returns false with 0 when its table is null or empty, and otherwise the entry at the
 * one-based level clamped into the table. AddBrick runs the base registration first, then adds a
 * CollectableBrick built from the entity's own data, so every subclass that calls base gets one.
 */
using Evrivik.RCTM.GeneratedEnums;
using System;

[Serializable]
public abstract class CollectiblePEData : BaseParkEntityData
{
    public int[] storage;
    public int[] maxCapacity;
    public int[] defaultPrice;

    public bool Storage(int level, out int result)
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
            // storage already holds ints, so after the implicit float conversion FloorToInt gives
            // back the same value for magnitudes up to 2^24.
            result = UnityEngine.Mathf.FloorToInt(storage[lvlAccessor]);
            return true;
        }
    }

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

    public bool DefaultPrice(int level, out int result)
    {
        if (defaultPrice == null || defaultPrice.Length == 0)
        {
            result = 0;
            return false;
        }
        
        int lvlAccessor = Math.Max(0, Math.Min(level -1, defaultPrice.Length - 1));
        result = defaultPrice[lvlAccessor];
        return true;
    }

    #region ConstructionBricks
    public override void AddBrick(ParkEntityConstruction construction, ParkEntity entity)
    {
        base.AddBrick(construction, entity);
        // The cast requires entity.parkEntityData to be a CollectiblePEData; any other type throws
        // InvalidCastException.
        construction.AddBrick(new CollectableBrick(construction, entity,
                               (CollectiblePEData)entity.parkEntityData));
    }
    #endregion
}
