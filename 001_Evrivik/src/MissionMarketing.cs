/*
 * Generates a marketing mission with a random objective1 between the table bounds. It is offered
 * only when the player's level reaches the marketing unlock level and CurrentMarketingState is
 * None.
 */
using System;
using UnityEngine;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM;
using Evrivik.RCTM.Player;

public class MissionMarketing: MissionObjective, IEventObserver
{
	public MissionMarketing () : base ()
	{}

	public override void Generate ()
	{
		if( !mission.missionTable.tutoOrStart && Account.Instance.PlayerLevel >= MarketingCampaignsManager.Instance.GetLevelToUnlockMarketing && MarketingCampaignsManager.Instance.CurrentMarketingState == MarketingCampaignState.None ) {
			int minFlight = GetMinObjective1 ();
			int maxFlight = GetMaxObjective1();

			int flightNumber = RandomNumberGenerator.Instance.Range(minFlight, maxFlight+1);

			objective1 = (ulong)flightNumber;
		} else {
		}
	}
}
