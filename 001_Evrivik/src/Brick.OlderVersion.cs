/// <summary>
/// Base brick: creating one registers it with the given construction, and save loading does nothing
/// unless overridden.
/// </summary>
public class Brick
{
	public Brick(ParkEntityConstruction construction)
	{
		construction.AddBrick(this);
	}

	
	public virtual void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
	{

	}
}
