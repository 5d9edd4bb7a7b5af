/*
 * Sets a heart-spending target from the wallet's hearts, rounded down to roundObjective and capped
 * at the max, if the result reaches the min.
 */
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using UnityEngine;

public class MissionSpendHearts : MissionObjective, IEventObserver
{
	public override void Generate()
	{
		if (mission.missionTable.tutoOrStart == false)
		{
			int min = GetMinObjective1();
			int max = GetMaxObjective1();
			int playerHeartCurrency = Wallet.Instance.HeartCurrency;
			int roundValue = mission.missionTable.roundObjective;
			// For example, 137 hearts with a round value of 10 become 130; a max of 100 then
			// lowers this to 100.
			playerHeartCurrency = (playerHeartCurrency / roundValue) * roundValue;
			playerHeartCurrency = Mathf.Min(playerHeartCurrency, max);
			if(min <= playerHeartCurrency)
			{
				objective1 = (ulong)playerHeartCurrency;
			}
		}
	}
}
