/*
 * Builds and tracks a reach mission on ride decoration values. GetDecorableParameters chooses a
 * target value (objective2) and counts rides below and at or above it. Generate turns those counts
 * into objective1 and a starting counter1. HandleEvent recounts rides at or above objective2
 * through GetDecorationCount whenever the mission's objective event fires.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM;

public class MissionDecorationValue : MissionObjectiveReach, IEventObserver
{
	public MissionDecorationValue () : base ()
	{}

	public override void Generate ()
	{
		// Starts at 0, so objective1 stays 0 when tutoOrStart is true or too few rides need
		// raising.
		objective1 = 0;

		if( !mission.missionTable.tutoOrStart ) {
			int count; int alreadyCount; int percentage;
			GetDecorableParameters( out count, out alreadyCount, out percentage );

			objective2 = (ulong) percentage;

			int maxCount = GetMaxObjective1();

			count = Mathf.Min( count, maxCount );

			int minCount = GetMinObjective1();

			if( minCount <= count ) {
				// Includes rides already decorated, because GetDecorationCount counts every ride
				// at or above objective2.
				objective1 = (ulong)(count + alreadyCount);
				SetCounter1( (ulong)alreadyCount );
			}
		}
	}

	protected void GetDecorableParameters( out int decorableCount, out int alreadyDecoratedCount, out int decorablePercentage )
	{
		// These defaults remain when there is no park or ride list.
		decorablePercentage 	= 100;
		decorableCount 			= 0;
		alreadyDecoratedCount 	= 0;

		if(ParkManager.currentPark) {
			List<ParkEntity> parkEntities = ParkManager.currentPark.GetAllRides();
			if(parkEntities != null) {
				int rideCount = 0;
				List<int> percentages = new List<int>();

				foreach (ParkEntity parkEntity in parkEntities) {
					DecoratedBrick decoratedRide = parkEntity.construction.GetBrick<DecoratedBrick> ();
					if( decoratedRide != null ) {
						// Rides at or above maxObjective2 are not candidates but still count in
						// rideCount.
						if(decoratedRide.DecoValue < mission.missionTable.maxObjective2) {
							percentages.Add( decoratedRide.DecoValue );
						}

						rideCount++;
					}
				}

				if(percentages.Count > 0) {
					percentages.Sort();

					// For example, values [10,20,30] with maximum 5, minObjective2 15 and cap 50
					// clamp the index to 2. That gives a target of 45 and three rides below it.
					int index = Mathf.Max(0, Mathf.Min(percentages.Count - 1, GetMaxObjective1() - 1));
					decorablePercentage = Mathf.Min( percentages[index] + mission.missionTable.minObjective2, mission.missionTable.maxObjective2);

					foreach (int percent in percentages) {
						if(percent < decorablePercentage) {
							decorableCount++;
						}
					}
				}

				// Rides that are not below the target count as already decorated.
				alreadyDecoratedCount = rideCount - decorableCount;
			}
		}
	}

	protected int GetDecorationCount()
	{
		int decorationCount = 0;

		if(ParkManager.currentPark) {
			List<ParkEntity> decorableRides = ParkManager.currentPark.GetAllRides();
			if(decorableRides != null) {
				foreach (ParkEntity decoratedRide in decorableRides) {
					DecoratedBrick decoratedBrick = decoratedRide.construction.GetBrick<DecoratedBrick> ();
					// Casts objective2 to int to compare with DecoValue.
					if( decoratedBrick != null && decoratedBrick.DecoValue >= (int)objective2) {
						decorationCount++;
					}
				}
			}
		}

		return decorationCount;
	}

	public override void HandleEvent (IComparable gameEvent, object data)
	{
		if( SystemManager.IsVisitingFriendPark() || mission.state == MissionState.Closed || mission.state == MissionState.Resolved ) {
			return;
		}

		if( gameEvent is ObjectiveEnum ) {
			ObjectiveEnum objectiveEvent = (ObjectiveEnum)gameEvent;
			if( objectiveEvent == mission.missionTable.objective ) {
				// Recounts all rides rather than incrementing, so progress follows the current
				// decoration values.
				ulong index = (ulong)GetDecorationCount();

				SetCounter1( index );
				mission.CheckObjective();

				MissionManager.Instance.Refresh();
				MissionManager.Instance.SaveMission();
			}
		}
	}
}
