/*
 * Fixes param to "Common" and counts Upgrade events. Outside tutorial or start tables, it sets
 * objective1 to the affordable merge count of matching cards, capped at the max, when that count
 * reaches the min.
 */
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using UnityEngine;

public class MissionUpgradeCommon : MissionUpgrade, IEventObserver
{
	public MissionUpgradeCommon() : base()
	{
		action = ObjectiveEnum.Upgrade;
	}

	public override void Generate()
	{
		if (mission.missionTable.tutoOrStart)
		{
			param = paramArray[1];
		} 
		else
		{
			param = paramArray[1];
			int counter = GetUpgradbleCount();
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
