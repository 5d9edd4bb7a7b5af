/*
 * Picks a random train-station objective within the table's bounds only outside tutorial or start
 * tables, once the player level reaches the unlock level and the station is unsent.
 */
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Player;

public class MissionPeepTrain : MissionObjective, IEventObserver
{
	public override void Generate()
	{
		if (mission.missionTable.tutoOrStart == false
			&& Account.Instance.PlayerLevel >= MarketingCampaignsManager.Instance.GetLevelToUnlockTrainStation
			&& MarketingCampaignsManager.Instance.IsTrainStationSent == false)
		{
			int min = GetMinObjective1();
			int max = GetMaxObjective1();
			int value = RandomNumberGenerator.Instance.Range(min, max + 1);
			objective1 = (ulong)value;
		}
	}
}
