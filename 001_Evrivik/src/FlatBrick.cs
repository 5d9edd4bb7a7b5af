/// <summary>
/// Pairs a park entity with its RideData; the copy constructor registers the new brick with the
/// source entity's construction and shares the same entity and data.
/// </summary>
public class FlatBrick : Brick
{
    public ParkEntity entity;
    public RideData data;

    public FlatBrick(ParkEntityConstruction construction, ParkEntity entity, RideData data) : base(construction)
    {
        this.entity = entity;
        this.data = data;
    }

    public FlatBrick(FlatBrick brick) : base(brick.entity.construction)
    {
        entity = brick.entity;
        data = brick.data;
    }

    public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
    {

    }
}
