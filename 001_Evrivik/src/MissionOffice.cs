/*
 * Generates an office mission with a random objective1 between the table bounds once the player's
 * level reaches the office levelUnlock and tutoOrStart is false; otherwise objective1 is left as
 * it is.
 */
using System;
using UnityEngine;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM;
using Evrivik.RCTM.Database;

public class MissionOffice : MissionObjective, IEventObserver
{
	public MissionOffice () : base ()
	{}

	public override void Generate ()
	{
		if( !mission.missionTable.tutoOrStart && Account.Instance.PlayerLevel >= LandmarkDatabase.GetOfficeData().levelUnlock ) {
			int minRequest = GetMinObjective1 ();
			int maxRequest = GetMaxObjective1();

			int requestNumber = RandomNumberGenerator.Instance.Range(minRequest, maxRequest+1);

			objective1 = (ulong)requestNumber;
		} else {

		}
	}
}
