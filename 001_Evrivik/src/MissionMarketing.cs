using System;
using UnityEngine;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Util;
using Evrivik.RCTM.Sounds;
using Evrivik.RCTM;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Marketing;

public class MissionMarketing: MissionObjective, IEventObserver
{
	public MissionMarketing () : base ()
	{}

	public override void Generate ()
	{
		// Only offered when marketing is unlocked and a campaign is ready to start.
		if( !mission.missionTable.tutoOrStart && Account.Instance.PlayerLevel >= MarketingCampaignsManager.Instance.GetLevelToUnlockMarketing && MarketingCampaignsManager.Instance.CurrentMarketingState == MarketingCampaignsManager.MarketingState.Ready ) {
			int minFlight = GetMinObjective1 ();
			int maxFlight = GetMaxObjective1();

			int flightNumber = RandomNumberGenerator.Instance.Range(minFlight, maxFlight+1);

			objective1 = (ulong)flightNumber;
		} else {
		}
	}
}
