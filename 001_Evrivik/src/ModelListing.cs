/*
 * Cycles round-robin through a list of park entity data and stores the current and maximum object
 * counts for a block size.
 */
using System.Collections.Generic;

using UnityEngine;

[System.Serializable]
public class ModelListing
{
	/// <summary>
	/// Index of the next entry GetParkEntityData returns. It wraps to zero after the last entry.
	/// </summary>
	private int loopIndex = 0;

	public int objectCount = 0;
	public int maxObjectCount = 0;

	public Point objectBlockSize;

	public List<BaseParkEntityData> peDataList = new List<BaseParkEntityData>();

	public ModelListing(Point blockSize, List<BaseParkEntityData> peDataList)
	{
		this.objectBlockSize = blockSize;
		this.peDataList = peDataList;
		objectCount = 0;
		maxObjectCount = 0;
	}

	public BaseParkEntityData GetParkEntityData()
	{
		// The list must be non-empty. With three entries, successive calls return indices 0, 1, 2,
		// 0.
		BaseParkEntityData data = peDataList[loopIndex];
		loopIndex++;

		if(loopIndex >= peDataList.Count)
		{
			loopIndex = 0;
		}

		return data;
	}

	/// <summary>
	/// Restores the current count to its maximum.
	/// </summary>
	public void ResetCount()
	{
		objectCount = maxObjectCount;
	}
}
