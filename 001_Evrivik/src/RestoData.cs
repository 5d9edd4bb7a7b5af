/*
 * Collectible entity data with a food type and per-level food, hygiene and range tables. Each
 * getter returns false with 0 for a null or empty table, and otherwise the entry at the one-based
 * level clamped into range. AddBrick adds a RestoBrick after the base CollectableBrick.
 */
using Evrivik.RCTM.GeneratedEnums;
using System;

[Serializable]
public class RestoData : CollectiblePEData
{
    public FoodTypeEnum foodType;
    public int[] food;
    public int[] hygiene;
    /// <summary>
    /// Declared here because this class derives from CollectiblePEData, not InfluenceablePEData.
    /// </summary>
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
            // Example: range {2, 3, 5} at level 4 clamps to index 2 and returns 5; level 0 returns
            // 2.
            int lvlAccessor = Math.Max(0, Math.Min(level - 1, range.Length - 1));
            result = range[lvlAccessor];
            return true;
        }
    }

    public bool Food(int level, out int result)
    {
        if (food == null)
        {
            result = 0;
            return false;
        }
        if (food.Length == 0)
        {
            result = 0;
            return false;
        }
        else
        {
            int lvlAccessor = Math.Max(0, Math.Min(level - 1, food.Length - 1));
            result = food[lvlAccessor];
            return true;
        }
    }

    public bool Hygiene(int level, out int result)
    {
        if (hygiene == null)
        {
            result = 0;
            return false;
        }
        if (hygiene.Length == 0)
        {
            result = 0;
            return false;
        }
        else
        {
            int lvlAccessor = Math.Max(0, Math.Min(level - 1, hygiene.Length - 1));
            result = hygiene[lvlAccessor];
            return true;
        }
    }

    #region ConstructionBricks
    public override void AddBrick(ParkEntityConstruction construction, ParkEntity entity)
    {
        base.AddBrick(construction, entity);
        // The cast requires the entity's data to be a RestoData.
        construction.AddBrick(new RestoBrick(construction, entity,
                               (RestoData)entity.parkEntityData));
    }
    #endregion
}
