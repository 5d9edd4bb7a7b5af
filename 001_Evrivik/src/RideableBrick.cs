/// <summary>
/// Pairs a park entity with its BaseCardData; a copy registers with the source entity's
/// construction and shares entity and data, and loading changes nothing.
/// </summary>
public class RideableBrick : Brick
{
    public ParkEntity entity;
    public BaseCardData data;

    public RideableBrick(ParkEntityConstruction construction, ParkEntity entity, BaseCardData data) : base(construction)
    {
        this.entity = entity;
        this.data = data;
    }

    public RideableBrick(RideableBrick brick) : base(brick.entity.construction)
    {
        entity = brick.entity;
        data = brick.data;
    }

    public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
    {

    }
}
