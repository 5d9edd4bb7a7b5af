/*
 * Holds the entity and collector booth data for a booth construction; the copy constructor shares
 * the same references, and nothing is restored from save data.
 */
using Evrivik.RCTM.GeneratedEnums;

public class CollectorBoothBrick : Brick
{
    public ParkEntity entity;
    public CollectorBoothData data;

    public CollectorBoothBrick(ParkEntityConstruction construction, ParkEntity entity, CollectorBoothData data)
        : base(construction)
    {
        this.entity = entity;
        this.data = data;
    }

    public CollectorBoothBrick(CollectorBoothBrick brick)
        : base(brick.entity.construction)
    {
        this.entity = brick.entity;
        this.data = brick.data;
    }

    public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
    {

    }
}
