/// <summary>
/// Pairs a park entity with its PropData; the copy constructor registers with the source entity's
/// construction and shares entity and data.
/// </summary>
public class PropBrick : Brick
{
    public ParkEntity entity;
    public PropData data;

    public PropBrick(ParkEntityConstruction construction, ParkEntity entity, PropData data) : base(construction)
    {
        this.entity = entity;
        this.data = data;
    }

    public PropBrick(PropBrick brick) : base(brick.entity.construction)
    {
        entity = brick.entity;
        data = brick.data;
    }

    public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
    {

    }
}
