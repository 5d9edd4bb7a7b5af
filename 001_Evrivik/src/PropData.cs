/*
 * Influenceable entity data with a per-level decoration table. Decoration returns false with 0
 * when the table is null or empty, and otherwise the entry at the clamped one-based level.
 * AddBrick adds a PropBrick after the base InfluenceBrick, and subclasses such as GiftTreePropData
 * inherit both.
 */
using Evrivik.RCTM.GeneratedEnums;
using System;

[Serializable]
public class PropData : InfluenceablePEData
{
    public int[] decoration;

    public bool Decoration(int level, out int result)
    {
        if (decoration == null)
        {
            result = 0;
            return false;
        }
        if (decoration.Length == 0)
        {
            result = 0;
            return false;
        }
        else
        {
            int lvlAccessor = Math.Max(0, Math.Min(level - 1, decoration.Length - 1));
            result = decoration[lvlAccessor];
            return true;
        }
    }

    #region ConstructionBricks
    public override void AddBrick(ParkEntityConstruction construction, ParkEntity entity)
    {
        base.AddBrick(construction, entity);
        construction.AddBrick(new PropBrick(construction, entity,
                               (PropData)entity.parkEntityData));
    }
    #endregion
}
