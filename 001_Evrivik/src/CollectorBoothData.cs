/*
 * Booth data that, after its base adds an InfluenceBrick, adds a CollectorBoothBrick using the
 * entity's data cast to CollectorBoothData.
 */
using Evrivik.RCTM.GeneratedEnums;
using System;

[Serializable]
public class CollectorBoothData : InfluenceablePEData
{
    #region ConstructionBricks
    public override void AddBrick(ParkEntityConstruction construction, ParkEntity entity)
    {
        base.AddBrick(construction, entity);
        construction.AddBrick(new CollectorBoothBrick(construction, entity,
                               (CollectorBoothData)entity.parkEntityData));
    }
    #endregion
}
