/// <summary>
/// Pairs a park entity with its MaintenanceData; the copy constructor registers with the source
/// entity's construction and shares entity and data, and loading leaves both unchanged.
/// </summary>
public class MaintenanceBrick : Brick
{
    public ParkEntity entity;
    public MaintenanceData data;

    public MaintenanceBrick(ParkEntityConstruction construction, ParkEntity entity, MaintenanceData data) : base(construction)
    {
        this.entity = entity;
        this.data = data;
    }

    public MaintenanceBrick(MaintenanceBrick brick) : base(brick.entity.construction)
    {
        entity = brick.entity;
        data = brick.data;
    }

    public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
    {

    }
}
