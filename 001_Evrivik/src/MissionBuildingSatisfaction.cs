/*
 * Builds and tracks a reach mission that asks the player to raise collectable park entities to a
 * satisfaction percentage, optionally for one category only. Generate tries categories from
 * paramArray in random order. For each one, GetSatisfactionalPercentage picks a target percentage
 * (objective2) and how many entities still fall below it. The first category with enough such
 * entities sets objective1 and seeds counter1 with the entities already counted as satisfied.
 * HandleEvent then recounts through GetSatisfactionCount, and GetDisplayName uses the matching
 * locArray key for param.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM;
using Evrivik.RCTM.L10N;

public class MissionBuildingSatisfaction : MissionObjectiveReach, IEventObserver
{
	/// <summary>
	/// Entry i here pairs with locArray[i] in GetDisplayName, so the two arrays must keep the same
	/// order and length.
	/// </summary>
	static protected readonly string[] paramArray = {
		"Any",
		"FlatRide",
		"Shop",
		"Resto"
	};

	static protected readonly string[] locArray = {
		"mission__reach__satisfaction",
		"mission__reach__satisfaction_flatride",
		"mission__reach__satisfaction_shop",
		"mission__reach__satisfaction_resto"
	};

	public MissionBuildingSatisfaction () : base ()
	{}

	public override void Generate ()
	{
		// Starts at 0, so objective1 stays 0 when tutoOrStart is true or when no category
		// qualifies.
		objective1 = 0;

		if( !mission.missionTable.tutoOrStart ){
			List<String> arrayList = new List<String>( paramArray );

			// Each failed category is removed from the copy, so the loop picks without repeats and
			// ends after at most four tries.
			while(arrayList.Count > 0) {
				param = arrayList[ RandomNumberGenerator.Instance.Range(0, arrayList.Count) ];

				int count; int alreadyCount; int percentage;
				// Sets param before the call because the helper filters entities by param.
				GetSatisfactionalPercentage( out count, out alreadyCount, out percentage );

				objective2 = (ulong) percentage;

				int maxCount = GetMaxObjective1();

				// Limits how many entities must be raised, for example 7 below target with a
				// maximum of 5 gives 5.
				count = Mathf.Min( count, maxCount );

				int minCount = GetMinObjective1();

				if( minCount <= count ) {
					// The target is a total, so progress can be counted directly: 3 already
					// satisfied plus 5 to raise gives objective1 8 and counter1 3.
					objective1 = (ulong)(count + alreadyCount);
					SetCounter1( (ulong)alreadyCount );
					return;
				}

				arrayList.Remove( param );
			}
		}
	}

	/// <summary>
	/// Derives the target percentage and counts, filtered by param through cardType or seasonal;
	/// with no park or no entities, it returns 100, 0 and 0.
	/// </summary>
	protected void GetSatisfactionalPercentage( out int satisfactionCount, out int alreadySatisfiedCount, out int satisfactionPercentage )
	{
		satisfactionPercentage 	= 100;
		satisfactionCount 		= 0;
		alreadySatisfiedCount 	= 0;

		if(ParkManager.currentPark) {
			List<ParkEntity> parkEntities = ParkManager.currentPark.GetAllCollectableEntities();
			if(parkEntities != null) {
				int parkCollectableEntities = 0;
				List<int> percentages = new List<int>();

				foreach (ParkEntity parkEntity in parkEntities) {
					if(param != MissionObjective.Any) {
						if(parkEntity.parkEntityData.cardType.ToString() != param && parkEntity.parkEntityData.seasonal.ToString() != param) {
							continue;
						}
					}

					BasicBrick basicBrick = parkEntity.construction.GetBrick<BasicBrick> ();
					if( basicBrick != null ) {
						// Entities at or above maxObjective2 are not candidates for raising, but
						// they still count toward parkCollectableEntities.
						if(basicBrick.AvgSatisfaction < mission.missionTable.maxObjective2) {
							percentages.Add( Mathf.FloorToInt( basicBrick.AvgSatisfaction ));
						}

						parkCollectableEntities++;
					}
				}

				if(percentages.Count > 0) {
					percentages.Sort();

					// Takes the GetMaxObjective1()-th lowest score (clamped to the list), adds
					// minObjective2 and caps the result at maxObjective2. For example, sorted
					// [40,55,60,80] with maximum 3, minObjective2 10 and cap 90 gives index 2 and
					// a target of 70. The count of scores below 70 is then 3.
					int index = Mathf.Max(0, Mathf.Min(percentages.Count - 1, GetMaxObjective1() - 1));
					satisfactionPercentage = Mathf.Min ( percentages[index] + mission.missionTable.minObjective2, mission.missionTable.maxObjective2);

					foreach (int percent in percentages) {
						if(percent < satisfactionPercentage) {
							satisfactionCount++;
						}
					}
				}

				// Every entity with a BasicBrick that is not below target counts as already
				// satisfied, so 6 entities with 3 below target give 3.
				alreadySatisfiedCount = parkCollectableEntities - satisfactionCount;
			}
		}
	}

	/// <summary>
	/// Uses the same param filter as GetSatisfactionalPercentage, so counter1 is measured against
	/// the same set that sized objective1.
	/// </summary>
	protected int GetSatisfactionCount()
	{
		int satisfactionCount = 0;

		if(ParkManager.currentPark) {
			List<ParkEntity> parkEntities = ParkManager.currentPark.GetAllCollectableEntities();
			if(parkEntities != null) {
				foreach (ParkEntity parkEntity in parkEntities) {
					if(param != MissionObjective.Any) {
						if(parkEntity.parkEntityData.cardType.ToString() != param && parkEntity.parkEntityData.seasonal.ToString() != param) {
							continue;
						}
					}

					BasicBrick basicBrick = parkEntity.construction.GetBrick<BasicBrick> ();
					if( basicBrick != null && basicBrick.AvgSatisfaction >= objective2) {
						satisfactionCount++;
					}
				}
			}
		}

		return satisfactionCount;
	}

	public override void HandleEvent (IComparable gameEvent, object data)
	{
		// Progress is frozen while visiting a friend's park or after the mission is closed or
		// resolved.
		if( SystemManager.IsVisitingFriendPark() || mission.state == MissionState.Closed || mission.state == MissionState.Resolved ) {
			return;
		}

		if( gameEvent is ObjectiveEnum ) {
			ObjectiveEnum objectiveEvent = (ObjectiveEnum)gameEvent;
			if( objectiveEvent == mission.missionTable.objective ) {
				// Recounts from scratch instead of incrementing, so progress can also drop if
				// satisfaction falls.
				ulong index = (ulong)GetSatisfactionCount();
				SetCounter1( index );
				mission.CheckObjective();

				// Refreshes and saves after each counter change so the new progress is shown and
				// persisted.
				MissionManager.Instance.Refresh();
				MissionManager.Instance.SaveMission();
			}
		}
	}

	public override string GetDisplayName ()
	{
		// If param matches no entry, the loop ends and the mission id is shown instead.
		for(int i = 0, imax = paramArray.Length; i < imax; i++) {
			if(paramArray[i] == param) {
				Localization loc = Localization.Instance;

				string valueString = loc.StringFormatGameCurrency(objective1);
				string percentString = loc.StringFormatIntPercentage((int)objective2);

				string text = string.Format(GetLocalizedString(locArray[i]), valueString, percentString);

				return DisplayTag(text);
			}
		}

		return mission.missionId;
	}
}
