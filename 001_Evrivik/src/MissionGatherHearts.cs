/*
 * Sets objective1 from the player's heart currency, rounded down to a multiple of roundObjective
 * and capped at the table maximum; below the minimum it is left unset.
 */
using UnityEngine;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM;

public class MissionGatherHearts : MissionObjective, IEventObserver
{
	public MissionGatherHearts () : base ()
	{}

	public override void Generate ()
	{
		if( !mission.missionTable.tutoOrStart ) {
			int min = GetMinObjective1();
			int max = GetMaxObjective1();

			int hearts = Wallet.Instance.HeartCurrency;
			int roundingValues = mission.missionTable.roundObjective;

			// Rounds down by integer division, so 47 hearts with roundObjective 10 give 40;
			// roundObjective must be non-zero.
			hearts = (hearts / roundingValues) * roundingValues;

			hearts = Mathf.Min( hearts, max );

			if( min <= hearts ) {
				objective1 = (ulong)hearts;
			} else {

			}
		}
	}
}
