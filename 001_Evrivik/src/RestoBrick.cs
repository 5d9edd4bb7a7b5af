/// <summary>
/// Pairs a park entity with its RestoData and passes area-of-influence display requests to the
/// entity's component instance; save loading changes nothing.
/// </summary>
public class RestoBrick : Brick
{
    public ParkEntity entity;
    public RestoData data;

    public RestoBrick(ParkEntityConstruction construction, ParkEntity entity, RestoData data) : base(construction)
    {
        this.entity = entity;
        this.data = data;
    }

    public RestoBrick(RestoBrick brick) : base(brick.entity.construction)
    {
        entity = brick.entity;
        data = brick.data;
    }

    public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
    {
        
    }

    /// <summary>
    /// Uses the same three tile calls as InfluenceBrick; ParkEntityComponentInstance must be set,
    /// since it is not null-checked.
    /// </summary>
    public void UpdateAreaOfInfluenceVisuals()
    {
        entity.ParkEntityComponentInstance.CreateOrUpdateRadiusOfInfluenceTiles();
    }

    public void ShowAreaOfInfluence()
    {
        entity.ParkEntityComponentInstance.ShowAreaOfInfluenceTiles();
    }

    public void HideAreaOfInfluence()
    {
        entity.ParkEntityComponentInstance.HideRadiusOfInfluenceTiles();
    }
}
