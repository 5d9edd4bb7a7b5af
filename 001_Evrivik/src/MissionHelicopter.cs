/*
 * Generates a helicopter mission whose objective1 is a random flight count drawn with the table
 * minimum and maximum + 1, only when tutoOrStart is false.
 */
using System;
using UnityEngine;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Database;
using Evrivik.RCTM;

public class MissionHelicopter : MissionObjective, IEventObserver
{
	public MissionHelicopter () : base ()
	{}

	public override void Generate ()
	{
		// Only offered once the heliport is unlocked by level and has no helicopter out.
		if( !mission.missionTable.tutoOrStart && Account.Instance.PlayerLevel >= LandmarkDatabase.HeliportData.unlockLevel && LandmarksManager.Instance.Heliport.CurrentState == Heliport.HeliportViewState.ReadyToUse ) {
			int minFlight = GetMinObjective1 ();
			int maxFlight = GetMaxObjective1();

			int flightNumber = RandomNumberGenerator.Instance.Range(minFlight, maxFlight+1);

			objective1 = (ulong)flightNumber;
		}
	}
}
