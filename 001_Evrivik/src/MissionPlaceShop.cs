/*
 * Fixes param to "Shop" and counts Place events; outside tutorial or start tables, sets objective1
 * to the buildable count capped at the max when it is at least the min.
 */
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using UnityEngine;

public class MissionPlaceShop : MissionPlace, IEventObserver
{
	public MissionPlaceShop() : base()
	{
        action = ObjectiveEnum.Place;
	}

	public override void Generate()
	{
		if (mission.missionTable.tutoOrStart)
		{
			param = paramArray[2];
		} 
		else
		{
			param = paramArray[2];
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
