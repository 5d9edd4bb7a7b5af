/*
 * Sets objective1 for a collect mission from the number of park entities that carry a
 * CollectableBrick, bounded by the table range.
 */
using System.Collections.Generic;
using UnityEngine;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM;

public class MissionCollectBuilding : MissionObjective, IEventObserver
{
	public MissionCollectBuilding () : base ()
	{}

	public override void Generate ()
	{
		if( !mission.missionTable.tutoOrStart ) {
			int count = GetCollectableBuildingCount();
			int max = GetMaxObjective1();

			count = Mathf.Min( count, max );

			int min = GetMinObjective1();
			// A count below the minimum is raised to it, so objective1 is always at least
			// GetMinObjective1 whenever tutoOrStart is false.
			count = Mathf.Max( count, min );

			objective1 = (ulong)count;
		}
	}

	protected int GetCollectableBuildingCount()
	{
		// Starts at 1, so a park with none gives 1 and three collectable entities give 4.
		int count = 1;

		if(ParkManager.currentPark) {
			List<ParkEntity> parkEntities = ParkManager.currentPark.GetParkEntities();
			if(parkEntities != null) {
				foreach (ParkEntity parkEntity in parkEntities) {
					CollectableBrick collectableBrick = parkEntity.construction.GetBrick<CollectableBrick> ();
					if( collectableBrick != null ) {
						count++;
					}
				}
			}
		}

		return count;
	}
}
