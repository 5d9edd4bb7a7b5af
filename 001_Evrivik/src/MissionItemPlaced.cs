/*
 * Generates a reach mission on placed park entities. counter1 starts at the park's current entity
 * total, and objective1 adds a capped buildable count on top of that total.
 */
using UnityEngine;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM;

public class MissionItemPlaced : MissionObjectiveReach, IEventObserver
{
	public MissionItemPlaced () : base ()
	{}

	public override void Generate ()
	{
		// Runs even when tutoOrStart is true, and dereferences currentPark without a check, so a
		// park must be loaded.
		counter1 = (ulong) ParkManager.currentPark.GetTotalParkEntitiesAmount ();

		if( !mission.missionTable.tutoOrStart ) {
			int count = GetBuildableCount();
			int max = GetMaxObjective1 ();

			count = Mathf.Min( count, max );

			int min = GetMinObjective1 ();

			// A zero count never sets a target, even when the minimum is 0.
			if( min <= count && count > 0 ) {
				objective1 = (ulong)count + counter1;
			} else {

			}
		}
	}
}
