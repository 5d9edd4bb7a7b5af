/*
 * Draws a random tap count within the bounds, rounds it down to a multiple of roundObjective, then
 * clamps it back into the min-to-max range.
 */
using Evrivik.RCTM.Events;
using UnityEngine;

public class MissionTap : MissionObjective, IEventObserver
{
    public override void Generate()
	{
		if(mission.missionTable.tutoOrStart == false)
		{
			int min = GetMinObjective1();
			int max = GetMaxObjective1();
			int value = RandomNumberGenerator.Instance.Range(min, max + 1);
			int roundValue = mission.missionTable.roundObjective;
			// For example, a min of 15, a max of 40 and a round value of 10 turn a draw of 17 into
			// 10, which is then clamped up to 15.
			value = (value / roundValue) * roundValue;
			value = Mathf.Min(value, max);
			value = Mathf.Max(value, min);
			objective1 = (ulong)value;
		}
    }
}
