/*
 * Picks a random picture objective within the table's bounds only outside tutorial or start
 * tables, and only while Facebook is connected.
 */
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Social;

public class MissionPicture : MissionObjective, IEventObserver
{
	public override void Generate()
	{
		if (mission.missionTable.tutoOrStart == false
			&& SocialPlatformsManager.Instance.IsFacebookConnected())
		{
			int min = GetMinObjective1();
			int max = GetMaxObjective1();
			int value = RandomNumberGenerator.Instance.Range(min, max + 1);
			objective1 = (ulong)value;
		}
	}
}
