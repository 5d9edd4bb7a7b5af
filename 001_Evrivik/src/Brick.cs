/// <summary>
/// Base component bound to one ParkEntityConstruction; GetBrick reaches sibling bricks through that
/// construction, and both save-loading overloads do nothing unless overridden.
/// </summary>
public class Brick 
{
    private ParkEntityConstruction construction;

    public Brick(ParkEntityConstruction construction)
    {
        this.construction = construction;
    }

    public virtual void LoadDatafromSaveData(ParkEntitySaveData peSaveData, string path = null)
    {
    }

    public virtual void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
    {
    }

    public T GetBrick<T>() where T: Brick
    {
        return construction.GetBrick<T>();
    }
}
