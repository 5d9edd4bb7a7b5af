/*
 * Generates a casino mission whose objective1 is a random spin count drawn between the table
 * minimum and maximum. It is only offered once the player's level reaches the casino unlock level
 * and CanSpinWheel holds.
 */
using System;
using UnityEngine;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Database;
using Evrivik.RCTM;

public class MissionCasino : MissionObjective, IEventObserver
{
	public MissionCasino () : base ()
	{}

	public override void Generate ()
	{
		if( !mission.missionTable.tutoOrStart && Account.Instance.PlayerLevel >= LandmarkDatabase.CasinoData.unlockLevel && CanSpinWheel() ) {
			int minSpin = GetMinObjective1 ();
			int maxSpin = GetMaxObjective1();

			int spinWheelNumber = RandomNumberGenerator.Instance.Range (minSpin, maxSpin + 1);

			objective1 = (ulong)spinWheelNumber;
		}
	}

	protected bool CanSpinWheel()
	{
		Casino casino = LandmarksManager.Instance.Casino;
		// A spin counts as available when no slots are used yet, or when fewer than minObjective2
		// slots are used and hard currency covers SpinCost.
		return ( casino.NumberSlotsUsed == 0 || ( casino.NumberSlotsUsed < mission.missionTable.minObjective2 && Wallet.Instance.HardCurrency >= (ulong)casino.SpinCost) );
	}
}
