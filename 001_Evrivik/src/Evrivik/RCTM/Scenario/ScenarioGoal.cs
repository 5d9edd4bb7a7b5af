/*
 * One tiered goal: its status and the criteria it must meet.
 */
using System;
using System.Collections.Generic;

namespace Evrivik.RCTM.Scenario
{
	[Serializable]
	public class ScenarioGoal
	{
		public Scenario.ScenarioGoalStatus goalStatus;

		public List<GoalCriteria> listOfGoalCriteria;
	}
}
