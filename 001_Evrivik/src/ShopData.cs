/*
 * Collectible entity data with a per-level fun table and a single range value. Fun returns false
 * with 0 for a null or empty table, and otherwise the entry at the clamped one-based level.
 * AddBrick adds a ShopBrick after the base CollectableBrick, so LoveBirdShopData gets both.
 */
using Evrivik.RCTM.GeneratedEnums;
using System;

[Serializable]
public class ShopData : CollectiblePEData
{
    public int[] fun;
    public int range;

    public bool Fun(int level, out int result)
    {
        if (fun == null)
        {
            result = 0;
            return false;
        }
        if (fun.Length == 0)
        {
            result = 0;
            return false;
        }
        else
        {
            int lvlAccessor = Math.Max(0, Math.Min(level - 1, fun.Length - 1));
            result = fun[lvlAccessor];
            return true;
        }
    }

    #region ConstructionBricks
    public override void AddBrick(ParkEntityConstruction construction, ParkEntity entity)
    {
        base.AddBrick(construction, entity);
        construction.AddBrick(new ShopBrick(construction, entity,
                               (ShopData)entity.parkEntityData));
    }
    #endregion
}
