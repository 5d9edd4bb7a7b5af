/// <summary>
/// Pairs a park entity with its ShopData; the copy constructor registers with the source entity's
/// construction and shares entity and data.
/// </summary>
public class ShopBrick : Brick
{
    public ParkEntity entity;
    public ShopData data;

    public ShopBrick(ParkEntityConstruction construction, ParkEntity entity, ShopData data) : base(construction)
    {
        this.entity = entity;
        this.data = data;
    }

    public ShopBrick(ShopBrick brick) : base(brick.entity.construction)
    {
        entity = brick.entity;
        data = brick.data;
    }

    public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
    {

    }
}
