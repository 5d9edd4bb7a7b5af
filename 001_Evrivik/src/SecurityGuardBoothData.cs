/*
 * Influenceable entity data with per-level heart generation and production time tables. Both
 * getters return false with 0 for a null or empty table, and otherwise the entry at the one-based
 * level clamped into range. AddBrick adds a SecurityGuardBrick after the base InfluenceBrick.
 */
using System;
using Evrivik.RCTM.GeneratedEnums;

[Serializable]
public class SecurityGuardBoothData : InfluenceablePEData
{
    public int[] heartGeneration;
    public int[] productionTime;

    public bool HeartGeneration(int level, out int result)
    {
        if (heartGeneration == null)
        {
            result = 0;
            return false;
        }
        if (heartGeneration.Length == 0)
        {
            result = 0;
            return false;
        }

        int lvlAccessor = Math.Max(0, Math.Min(level - 1, heartGeneration.Length - 1));
        result = heartGeneration[lvlAccessor];

        return true;
    }

    public bool ProductionTime(int level, out int result)
    {
        if (productionTime == null)
        {
            result = 0;
            return false;
        }

        if (productionTime.Length == 0)
        {
            result = 0;
            return false;
        }

        // Example: productionTime {60, 45, 30} at level 2 gives index 1 and returns 45; level 10
        // clamps to index 2 and returns 30.
        int lvlAccessor = Math.Max(0, Math.Min(level - 1, productionTime.Length - 1));
        result = productionTime[lvlAccessor];

        return true;
    }

    #region ConstructionBricks
    public override void AddBrick(ParkEntityConstruction construction, ParkEntity entity)
    {
        base.AddBrick(construction, entity);
        construction.AddBrick(new SecurityGuardBrick(construction, entity,
                               (SecurityGuardBoothData)entity.parkEntityData));
    }
    #endregion
}
