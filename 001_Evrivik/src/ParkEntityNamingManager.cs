/*
 * Gives each park entity a per-type instance number, keeping a map from identification name to the
 * next free number. InitializeFromDatabase must run first: it empties the map and seeds every
 * known name with 1, and names missing from the map are never numbered. Entities loaded with a
 * number push that name's counter past it, and new entities take the counter's current value.
 */
using System.Collections.Generic;

public class ParkEntityNamingManager
{
	/// <summary>
	/// Zero marks an entity with no number; real numbers start at 1 from the database seed.
	/// </summary>
	public static int PARK_ENTITY_INSTANCE_NUMBER_NOT_ASSIGNED = 0;
	private static ParkEntityNamingManager instance;
	private Dictionary<string,int> parkEntityNumberMap;

	private ParkEntityNamingManager()
	{
		parkEntityNumberMap = new Dictionary<string, int> ();
	}

	public static ParkEntityNamingManager Instance
	{
		get 
		{ 
			if (instance == null)
			{
				instance = new ParkEntityNamingManager ();
			}
			return instance; 
		}
	}

	public void InitializeFromDatabase( List<BaseCardData> namedItemsDatabase )
	{
		if (parkEntityNumberMap.Count > 0) {
			parkEntityNumberMap.Clear ();
		}

		for (int i = 0; i < namedItemsDatabase.Count; i++) {
			// A duplicate name is simply set to 1 again.
			parkEntityNumberMap[namedItemsDatabase[i].identificationName] = 1; //set to one for the data base items, since this is the original
		}
	}

	public void InitializeFromCurrentParkEntities()
	{
		List<ParkEntity> cachedParkEntities = ParkManager.currentPark.GetParkEntities ();
		if (cachedParkEntities != null) {
			foreach (ParkEntity parkEntity in cachedParkEntities) {

				int instanceNumber = PARK_ENTITY_INSTANCE_NUMBER_NOT_ASSIGNED;
				// Names not seeded from the database are skipped, so their counters never appear.
				if( parkEntityNumberMap.TryGetValue(parkEntity.parkEntityData.identificationName , out instanceNumber ) == false )
				{
					continue;
				}

				int existingEntityNumber = parkEntity.instanceNumber;

				// For example, with the map at 3, an entity numbered 5 sets it to 6, while one
				// numbered 2 leaves it at 3.
				if (existingEntityNumber >= instanceNumber) {
					parkEntityNumberMap [parkEntity.parkEntityData.identificationName] = existingEntityNumber + 1;
				}
			}
		}
	}

	private void UpdateParkEntityNumberMap( ParkEntity parkEntity )
	{
		int instanceNumber = PARK_ENTITY_INSTANCE_NUMBER_NOT_ASSIGNED;
		if( parkEntityNumberMap.TryGetValue(parkEntity.parkEntityData.identificationName , out instanceNumber ) == false )
		{
			return;
		}

		int existingEntityNumber = parkEntity.instanceNumber;

		if (existingEntityNumber >= instanceNumber) {
			parkEntityNumberMap [parkEntity.parkEntityData.identificationName] = existingEntityNumber + 1;
		}
	}

	public void SetParkEntityInstanceNumber( ParkEntity parkEntity )
	{
		// A nonzero number means the entity came from a save, so only the counter is raised.
		if (parkEntity.instanceNumber != PARK_ENTITY_INSTANCE_NUMBER_NOT_ASSIGNED) {
			//existing entity from save so make sure we keep even counts going
			UpdateParkEntityNumberMap (parkEntity);
			return;
		}

		int instanceNumber = GetParkEntityInstanceNextNumber(parkEntity.parkEntityData.identificationName );
		// An unknown name returns 0, leaving the entity unnumbered.
		if (instanceNumber > PARK_ENTITY_INSTANCE_NUMBER_NOT_ASSIGNED) {
			parkEntity.instanceNumber = instanceNumber;
		}

		// set name of dynamically created entity to include instance number (does nothing if instance number could not be set)
		parkEntity.SetParkEntityName ();
	}

	public int GetParkEntityInstanceNextNumber(string parkEntityIdentificationName)
	{
		int returnedInstanceNumber = 0;
		if (parkEntityNumberMap.TryGetValue( parkEntityIdentificationName, out returnedInstanceNumber ) == false) {
			return PARK_ENTITY_INSTANCE_NUMBER_NOT_ASSIGNED;
		}

		// The current value is returned and the stored one is advanced, so a counter at 1 returns
		// 1 and keeps 2.
		parkEntityNumberMap[parkEntityIdentificationName] = returnedInstanceNumber + 1;

		return returnedInstanceNumber;
	}


}
