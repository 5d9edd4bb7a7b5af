/*
 * Sets a coin-spending target from hourly revenue and the wallet. The cap is the smaller of the
 * wallet balance and the max percentage of revenue. It is used only if the min percentage still
 * fits under that cap.
 */
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Player;

public class MissionSpendCoins : MissionObjective, IEventObserver
{
	public override void Generate()
	{
		if (mission.missionTable.tutoOrStart == false)
		{
            ulong totalHourlyRevenue = GetTotalHourlyRevenue();
			// For example, a max of 200 and revenue of 1000 give 2000. A wallet of 1500 lowers
			// this to 1500, and a min of 50 gives 500, which fits.
			ulong max = ((ulong)(GetMaxObjective1() * (long)totalHourlyRevenue)) / 100;
			ulong playerSoftCurrency = Wallet.Instance.SoftCurrency;
			ulong minValue = playerSoftCurrency;
			if (max < minValue)
			{
				minValue = max;
			}

			ulong desiredValue = ((ulong)(GetMinObjective1() * (long)totalHourlyRevenue)) / 100;
			
			if(desiredValue <= minValue)
			{
				objective1 = minValue;
			}
		}
	}
}
