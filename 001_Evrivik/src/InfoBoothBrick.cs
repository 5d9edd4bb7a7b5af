/// <summary>
/// Pairs a park entity with its InfoBoothData; a copy registers with the source entity's
/// construction and shares entity and data, and save loading changes nothing.
/// </summary>
public class InfoBoothBrick : Brick
{
    public ParkEntity entity;
    public InfoBoothData data;

    public InfoBoothBrick(ParkEntityConstruction construction, ParkEntity entity, InfoBoothData data) : base(construction)
    {
        this.entity = entity;
        this.data = data;
    }

    public InfoBoothBrick(InfoBoothBrick brick) : base(brick.entity.construction)
    {
        entity = brick.entity;
        data = brick.data;
    }

    public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
    {

    }
}
