using System;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;

/// <summary>
/// Special case for a mission objective taht always sets the value instead of increasing it. (So, reach something)
/// </summary>
public class MissionObjectiveReach : MissionObjective, IEventObserver
{
    public override void HandleEvent(IComparable gameEvent, object data)
    {
        // No updates while touring or mission is closed/completed (recently loaded)
        if (SystemManager.IsVisitingFriendPark() ||
            mission.state == MissionState.Closed ||
            mission.state == MissionState.Resolved)
            return;

        if (gameEvent is ObjectiveEnum)
        {
            ObjectiveEnum gameObjective = (ObjectiveEnum)gameEvent;

			// Observer is registered with its base type or extended type.
			if (gameObjective == mission.missionTable.objective || (action != 0 && gameObjective == action))
			{
				// Incoming event data should be an int positive amount that replaces the counter.

				if (data != null)
				{
                    ulong newCount;
                    // Only a boxed int or a boxed ulong is accepted. An int is unboxed as int
                    // before it is widened.
                    if (data is int)
                        newCount = (ulong)(int)data;
                    else
                        newCount = (ulong)data;

                    SetCounter1(newCount);

					mission.CheckObjective();
					MissionManager.Instance.Refresh();
					MissionManager.Instance.SaveMission();
				}
			}
        }
    }
}
