/*
 * Keeps a park entity's bricks in a dictionary keyed by each brick's exact runtime type, so there
 * is one brick per type. Initialize links the entity and passes this construction to the entity's
 * data through AddBrick; save loading visits BasicBrick, CoasterBrick and CollectableBrick first,
 * then every other brick.
 */
using System;
using System.Collections.Generic;

public class ParkEntityConstruction
{
	public Dictionary<Type, Brick> bricks = new Dictionary<Type, Brick>();
	public ParkEntity entity;
	
	public ParkEntityConstruction() {}
	
	public ParkEntityConstruction(ParkEntityConstruction construction)
	{
		foreach(KeyValuePair<Type, Brick> keyValuePair in construction.bricks)
		{
			AddBrick((Brick)Activator.CreateInstance(keyValuePair.Key));
		}
	}

    public void Initialize(ParkEntity entity)
    {
        this.entity = entity; 
        entity.parkEntityData.AddBrick(this, entity);
    }

	public virtual void LoadDatafromSaveData(ParkEntitySaveData peSaveData, string path = null)
	{
		// A BasicBrick must be present because, unlike the next two bricks, it is not
		// null-checked.
		GetBrick<BasicBrick>().LoadDatafromSaveData(peSaveData);

        CoasterBrick coasterBrick = GetBrick<CoasterBrick>();
        if (coasterBrick != null)
        {
            coasterBrick.LoadDatafromSaveData(peSaveData, path);
        }

        CollectableBrick collectableBrick = GetBrick<CollectableBrick>();
        if (collectableBrick != null)
        {
            collectableBrick.LoadDatafromSaveData(peSaveData);    
        }
        
		foreach (KeyValuePair<Type, Brick> keyValuePair in bricks)
		{
			Brick brick = keyValuePair.Value;

			if (brick is BasicBrick 
			    || brick is CoasterBrick
			    || brick is CollectableBrick)
				continue;

			brick.LoadDatafromSaveData(peSaveData);
		}
	}

	public void AddBrick(Brick brick)
	{
		// Dictionary.Add throws if a brick of the same type is already registered.
		bricks.Add(brick.GetType(), brick);
	}

	public T GetBrick<T>() where T : Brick
	{
		Brick brick;

		// Lookup uses the exact type, so a subclass brick is not found under its base type, and a
		// missing brick yields null.
		bricks.TryGetValue(typeof(T), out brick);
		return (T)brick;
	}
}
