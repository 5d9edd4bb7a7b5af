/*
 * Influenceable entity data with a per-level durability bonus table. DurabilityBonus returns false
 * with 0 for a null or empty table, and otherwise the entry at the one-based level clamped into
 * the table. AddBrick adds a MaintenanceBrick after the base InfluenceBrick, casting the entity's
 * data to MaintenanceData.
 */
using Evrivik.RCTM.GeneratedEnums;
using System;

[Serializable]
public class MaintenanceData : InfluenceablePEData
{
    public int[] durabilityBonus;

    public bool DurabilityBonus(int level, out int result)
    {
        if (durabilityBonus == null)
        {
            result = 0;
            return false;
        }
        if (durabilityBonus.Length == 0)
        {
            result = 0;
            return false;
        }
        else
        {
            int lvlAccessor = Math.Max(0, Math.Min(level - 1, durabilityBonus.Length - 1));
            result = durabilityBonus[lvlAccessor];
            return true;
        }
    }

    #region ConstructionBricks
    public override void AddBrick(ParkEntityConstruction construction, ParkEntity entity)
    {
        base.AddBrick(construction, entity);
        construction.AddBrick(new MaintenanceBrick(construction, entity,
                               (MaintenanceData)entity.parkEntityData));
    }
    #endregion
}
