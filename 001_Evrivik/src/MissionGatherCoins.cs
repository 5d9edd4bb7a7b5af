/*
 * Sets objective1 to GetMaxObjective1 percent of total hourly revenue, truncated by integer
 * division, so revenue 5000 and 150 give 7500.
 */
using UnityEngine;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM;

public class MissionGatherCoins : MissionObjective, IEventObserver
{
	public MissionGatherCoins () : base ()
	{}

	public override void Generate ()
	{
		if( !mission.missionTable.tutoOrStart ) {
			ulong sumTotalHourlyRevenue = GetTotalHourlyRevenue();
			ulong totalCash = ((ulong) GetMaxObjective1() * sumTotalHourlyRevenue) / 100;

			objective1 = totalCash;
		}
	}
}
