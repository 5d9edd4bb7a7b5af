/*
 * Fixes param to "Prop" and counts Place events; outside tutorial or start tables, sets objective1
 * to the buildable count capped at the max when it reaches the min.
 */
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using UnityEngine;

public class MissionPlaceProp : MissionPlace, IEventObserver
{
	public MissionPlaceProp() : base()
	{
		action = ObjectiveEnum.Place;
	}

	public override void Generate()
	{
		if (mission.missionTable.tutoOrStart)
		{
			param = paramArray[propIndex];
		} 
		else
		{
			param = paramArray[propIndex];
			int counter = GetBuildableCount();
			int max = GetMaxObjective1();
			counter = Mathf.Min(counter, max);
			int min = GetMinObjective1();
			if (min <= counter)
			{
				objective1 = (ulong)counter;
				return;
			}
		}
	}
}
