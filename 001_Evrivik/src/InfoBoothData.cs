/*
 * Influenceable entity data that adds an InfoBoothBrick after the base InfluenceBrick; the cast
 * needs entity.parkEntityData to be an InfoBoothData.
 */
using Evrivik.RCTM.GeneratedEnums;
using System;

[Serializable]
public class InfoBoothData : InfluenceablePEData
{
    #region ConstructionBricks
    public override void AddBrick(ParkEntityConstruction construction, ParkEntity entity)
    {
        base.AddBrick(construction, entity);
        construction.AddBrick(new InfoBoothBrick(construction, entity,
                               (InfoBoothData)entity.parkEntityData));
    }
    #endregion
}
