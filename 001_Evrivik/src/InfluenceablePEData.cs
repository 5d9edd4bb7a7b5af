/*
 * Abstract base for entities with a per-level range table. Range returns false with 0 for a null
 * or empty table, and otherwise the entry at the clamped one-based level. AddBrick adds an
 * InfluenceBrick after the base bricks, so each subclass that calls base gets one too.
 */
using Evrivik.RCTM.GeneratedEnums;
using System;

[Serializable]
public abstract class InfluenceablePEData : BaseParkEntityData
{
    public int[] range;

    public bool Range(int level, out int result)
    {
        if (range == null)
        {
            result = 0;
            return false;
        }
        if (range.Length == 0)
        {
            result = 0;
            return false;
        }
        else
        {
            int lvlAccessor = Math.Max(0, Math.Min(level - 1, range.Length - 1));
            result = range[lvlAccessor];
            return true;
        }
    }

    #region ConstructionBricks
    public override void AddBrick(ParkEntityConstruction construction, ParkEntity entity)
    {
        base.AddBrick(construction, entity);
        construction.AddBrick(new InfluenceBrick(construction, entity,
                               (InfluenceablePEData)entity.parkEntityData));
    }
    #endregion
}
