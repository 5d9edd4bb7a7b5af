/*
 * Generates an expansion mission. objective1 is the number of locked, purchasable park expansions
 * the player can afford in array order with current soft currency, capped at the table maximum.
 * When that number is below the minimum, objective1 is not set.
 */
using UnityEngine;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM;
using Evrivik.RCTM.Player;

public class MissionExpand : MissionObjective, IEventObserver
{
	public MissionExpand () : base ()
	{}

	public override void Generate ()
	{
		if( !mission.missionTable.tutoOrStart ) {
			int count = GetExpandableCount();

			if(SystemManager.IsPlayingMainPark()) {
				count = GetExpandableCount();
			}

			int maxCount = GetMaxObjective1();

			count = Mathf.Min( count, maxCount );

			int minCount = GetMinObjective1();

			if( minCount <= count ) {
				objective1 = (ulong)count;
			} else {

			}
		}
	}

	protected int GetExpandableCount()
	{
		int count = 0;

		// Only the main park is considered; elsewhere the count is 0.
		if(ParkManager.currentParkManager != null && SystemManager.IsPlayingMainPark()) {
			// Validate available soft currency
			Evrivik.RCTM.Player.Wallet wallet = Evrivik.RCTM.Player.Wallet.Instance;
			ulong gold = wallet.SoftCurrency;
			ulong diamond = wallet.HardCurrency;

			ParkExpansion[] parkExpansions = ParkManager.currentParkManager.GetParkExpansions();

			// Spends a running gold total in array order and skips expansions it can't afford.
			// Gold 100 with costs 60, 70 and 30 buys 60 and 30, for a count of 2.
			for(int i = 0, imax = parkExpansions.Length; i < imax; i++) {
				ParkExpansion parkExpansion = parkExpansions[i];
				if( parkExpansion.IsLocked() && parkExpansion.IsPurchasable() ) {
					ulong cost = parkExpansion.CostToPurchase;
					if( gold >= cost ) {
						gold -= cost;
						count++;
					}
				}
			}
		}

		return count;
	}
}
