/*
 * Generates a repair mission whose objective1 is the number of currently broken rides, capped at
 * the table maximum and left unset below the minimum.
 */
using System.Collections.Generic;
using UnityEngine;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM;

public class MissionFixRide : MissionObjective, IEventObserver
{
	public MissionFixRide () : base ()
	{}

	public override void Generate ()
	{
		if( !mission.missionTable.tutoOrStart ) {
			int count = GetBrokenRideCount();
			int max = GetMaxObjective1 ();

			count = Mathf.Min( count, max );

			int min = GetMinObjective1 ();

			if( min <= count ) {
				objective1 = (ulong)count;
			} else {

			}
		}
	}

	protected int GetBrokenRideCount()
	{
		int brokenRideCount = 0;

		if(ParkManager.currentPark) {
			List<ParkEntity> parkEntities = ParkManager.currentPark.GetAllRides();
			if(parkEntities != null) {
				// Rides without a BreakableBrick are not counted.
				for(int i = 0, imax = parkEntities.Count; i < imax; i++) {
					BreakableBrick brakeableRide = parkEntities[i].construction.GetBrick<BreakableBrick> ();
					if( brakeableRide != null && brakeableRide.IsBroken ) {
						brokenRideCount++;
					}
				}
			}
		}

		return brokenRideCount;
	}
}
