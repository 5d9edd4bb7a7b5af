/*
 * Influenceable entity data whose AddBrick adds a StaffBrick after the base registration, which
 * already adds an InfluenceBrick.
 */
using Evrivik.RCTM.GeneratedEnums;
using System;

[Serializable]
public class JanitorBoothData : InfluenceablePEData
{
    #region ConstructionBricks
    public override void AddBrick(ParkEntityConstruction construction, ParkEntity entity)
    {
        base.AddBrick(construction, entity);
        construction.AddBrick(new StaffBrick(construction, entity));
    }
    #endregion
}
