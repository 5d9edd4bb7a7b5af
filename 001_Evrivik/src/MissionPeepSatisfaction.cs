/*
 * Sets up a satisfaction target that the player must reach. Generate first copies the current
 * satisfaction into counter1. Outside tutorial or start tables, it then picks a target above that
 * value, clamped to the table's objective bounds. GetCurrentPeepSatisfaction prefers the HUD's
 * value and falls back to the simulation average when the HUD reports a negative number.
 * GetProgressText shows progress capped at the target.
 */
using Evrivik.RCTM.AI;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Views;
using UnityEngine;

public class MissionPeepSatisfaction : MissionObjectiveReach, IEventObserver
{
	public override void Generate()
	{
		int currentValue = GetCurrentPeepSatisfaction();
		if (currentValue >= 0)
		{
			counter1 = (ulong)currentValue;

			if(mission.missionTable.tutoOrStart == false)
			{
				int average = Mathf.FloorToInt(SimulationManager.Instance.GetPeepsSatisfaction());
				int min = GetMinObjective1();
				int max = GetMaxObjective1();
				// The target is the floored simulation average plus a random offset from the
				// table's second objective range. For example, an average of 60, an offset of 5, a
				// min of 50 and a max of 80 give 65.
				int value = average + RandomNumberGenerator.Instance.Range(mission.missionTable.minObjective2, mission.missionTable.maxObjective2 + 1);
				value = Mathf.Min(value, max);
				value = Mathf.Max(value, min);

				// The target is kept only when it is strictly above the current value; otherwise
				// objective1 keeps whatever it held before.
				if (currentValue < value) 
				{
					objective1 = (ulong)value;
				}
			}
		}
	}

	protected int GetCurrentPeepSatisfaction()
	{
		MainHUDView view = Copper.Module.ViewManagerSystem.ViewManager.Instance.GetStayAliveView<MainHUDView>(Evrivik.RCTM.GeneratedEnums.ViewEnum.MainHUD);
		int currentValue = Mathf.FloorToInt(view.GetCurrentPeepSatisfactionValue());
		if(currentValue < 0)
		{
			currentValue = Mathf.FloorToInt(SimulationManager.Instance.GetPeepsSatisfaction());
		}
		return currentValue;
	}

	public override string GetProgressText()
	{

		Localization loc = Localization.Instance;
		ulong progress;
		// Shown progress is the smaller of counter1 and objective1, so the text never goes past
		// the target. For example, a counter of 90 and a target of 75 show 75 against 75.
		if (counter1 < objective1)
		{
			progress = counter1;
		}
		else
		{
			progress = objective1;
		}
		return string.Format(format01, loc.StringFormatIntPercentage((int)progress), loc.StringFormatIntPercentage((int)objective1));
	}
}
