
/// <summary>
/// Holds a bathroom entity and its data; the copy constructor shares both references with the
/// source brick, and loading save data restores nothing.
/// </summary>
public class BathroomBrick : Brick
{
    public ParkEntity entity;
    public BathroomData data;


    public BathroomBrick(ParkEntityConstruction construction, ParkEntity entity, BathroomData data) : base(construction)
    {
        this.entity = entity;
        this.data = data;
    }

    public BathroomBrick(BathroomBrick brick) : base(brick.entity.construction)
    {
        entity = brick.entity;
        data = brick.data;
    }

    public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
    { }
}
