using System.Collections.Generic;

/// <summary>
/// While an editor is open, shows the path base under every park entity (props too), then puts
/// back each entity's saved base when the editor closes.
/// </summary>
public class PathTextureBaseSwitchHelper
{
	private World world;
	private readonly List<ParkEntity> parkEntities = new List<ParkEntity>();

	/// <summary>
	/// Call once the park is in an editor state: the entities then show the editor's path base.
	/// </summary>
	public void ShowUnderPathOnAllEntities(World world, List<ParkEntity> entities)
	{
		this.world = world;
		parkEntities.Clear();
		parkEntities.AddRange(entities);

		for (int i = 0, count = parkEntities.Count; i < count; i++)
		{
			if (parkEntities[i] != null)
			{
				parkEntities[i].UpdateUnderbuildingWorldBlocks(world);
			}
		}
	}

	/// <summary>
	/// Gives the entities shown by ShowUnderPathOnAllEntities their saved base again.
	/// </summary>
	public void ApplyGoodUnderPathValueToAllEntities()
	{
		if (world == null)
		{
			return;
		}

		for (int i = 0, count = parkEntities.Count; i < count; i++)
		{
			if (parkEntities[i] != null)
			{
				parkEntities[i].UpdateUnderbuildingWorldBlocks(world, true);
			}
		}
		parkEntities.Clear();
	}
}
