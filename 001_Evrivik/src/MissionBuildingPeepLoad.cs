/*
 * Builds and tracks a mission objective to get a number of attractions up to a target load
 * percentage. Generate tries the categories in paramArray in random order. For each one it sets
 * the target percentage (objective2), then counts the attractions below it and the ones already at
 * or above it, and stores the sum as objective1. The category in param and the target in
 * objective2 must be set before the counting methods run, because all three helpers filter and
 * compare against them. HandleEvent later recounts against the same target, then checks, refreshes
 * and saves the mission.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Evrivik.RCTM;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.GeneratedEnums;

public class MissionBuildingPeepLoad : MissionObjectiveReach, IEventObserver
{
	/// <summary>
	/// The order matters: GetDisplayName uses an entry's index here to pick the message at the same
	/// index in locArray.
	/// </summary>
	protected static readonly string[] paramArray = new string[]{
		"Any",
		"FlatRide",
		"Shop",
		"Resto"};

	protected static readonly string[] locArray = new string[]{
		"mission__reach__peep_load",
		"mission__reach__peep_load_flatride",
		"mission__reach__peep_load_shop",
		"mission__reach__peep_load_resto"};

	public MissionBuildingPeepLoad()
	{
	}

	public override void Generate()
	{
		// objective1 stays 0 on tutorial or start tables, and also when no category gives a valid
		// objective.
		objective1 = 0;

		if (!(mission.missionTable.tutoOrStart))
		{
			List<string> paramList = new List<string>(paramArray);

			// Categories are drawn without replacement, because each failed one is removed below,
			// so there are at most four tries.
			while (paramList.Count > 0)
			{
				param = paramList[UnityEngine.Random.Range(0, paramList.Count)];

				// objective2 is assigned before GetLoadableCount and GetPeepLoadCount run, since
				// both compare against it.
				Int32 targetPercentage = GetLoadablePercentage();

				objective2 = (UInt64)targetPercentage;

				Int32 objective = GetLoadableCount();
				Int32 maxObjective = GetMaxObjective1();
				objective = Mathf.Min(objective, maxObjective);
				Int32 minObjective = GetMinObjective1();

				// A category is accepted only when its capped count is positive and not below the
				// table minimum.
				if (minObjective <= objective && objective > 0)
				{
					Int32 peepLoadCount = GetPeepLoadCount();

					counter1 = (UInt64)peepLoadCount;
					// The target is stored as an absolute total: attractions already counted at
					// generation plus the number still to raise. Example: 3 already at or above
					// the target and 4 below the target gives objective1 = 7.
					objective1 = (UInt64)objective + counter1;

					return;
				}

				paramList.Remove(param);
			}
		}
	}

	/// <summary>
	/// Sorts the floored loads of eligible attractions at or below maxObjective2 and takes the
	/// entry at GetMaxObjective1() - 1, clamped to the list. It adds minObjective2 and caps the
	/// result at maxObjective2. Example: loads 10, 20, 40 with a maximum of 2 give index 1. With
	/// minObjective2 = 15 and maxObjective2 = 90, that yields 20 + 15 = 35. The result is 100 when
	/// there is no park or no eligible attraction.
	/// </summary>
	protected Int32 GetLoadablePercentage()
	{
		Int32 targetPercentage = 100;
		if (ParkManager.currentPark)
		{
			List<ParkEntity> entList = ParkManager.currentPark.GetParkEntities();
			if (entList != null)
			{
				List<Int32> loadPercentages = new List<Int32>();

				foreach (ParkEntity ent in entList)
				{
					// With Any every entity passes. Otherwise its card type or its seasonal value,
					// as a string, must equal param.
					if (param != MissionObjective.Any && ent.parkEntityData.cardType.ToString () != param && ent.parkEntityData.seasonal.ToString() != param)
						continue;

					// Props, staff and service booths, and entertainers are excluded, so only
					// attractions are counted.
					if (!(ent.parkEntityData is PropData) && !(ent.parkEntityData is MaintenanceData) && !(ent.parkEntityData is InfoBoothData)
					    && !(ent.parkEntityData is JanitorBoothData) && !(ent.parkEntityData is PhotoBoothData)
					    && !(ent.parkEntityData is EntertainerData) && !(ent.parkEntityData is CollectorBoothData))
					{
						BasicBrick brick = ent.construction.GetBrick<BasicBrick>();
						if (brick != null)
						{
							Single percentage = brick.GetRideLoadPercentage(false);

							if (percentage <= mission.missionTable.maxObjective2)
							{
								loadPercentages.Add(Mathf.FloorToInt(percentage));
							}
						}
					}
				}

				if (loadPercentages.Count > 0)
				{
					loadPercentages.Sort();

					Int32 index = Mathf.Max(0, Mathf.Min(loadPercentages.Count - 1, GetMaxObjective1() - 1));

					targetPercentage = Mathf.Min(loadPercentages[index] + mission.missionTable.minObjective2, mission.missionTable.maxObjective2);
				}
			}
		}

		return targetPercentage;
	}

	protected Int32 GetLoadableCount()
	{
		Int32 total = 0;

		if (ParkManager.currentPark)
		{
			List<ParkEntity> entList = ParkManager.currentPark.GetParkEntities();
			if (entList != null)
			{
				foreach (ParkEntity ent in entList)
				{
					if (param != MissionObjective.Any && ent.parkEntityData.cardType.ToString() != param && ent.parkEntityData.seasonal.ToString() != param)
						continue;

					if (!(ent.parkEntityData is PropData) && !(ent.parkEntityData is MaintenanceData) && !(ent.parkEntityData is InfoBoothData)
					    && !(ent.parkEntityData is JanitorBoothData) && !(ent.parkEntityData is PhotoBoothData)
					    && !(ent.parkEntityData is EntertainerData) && !(ent.parkEntityData is CollectorBoothData))
					{
						BasicBrick brick = ent.construction.GetBrick<BasicBrick>();

						if (brick != null)
						{
							Single percentage = brick.GetRideLoadPercentage(false);

							// Strictly below the target, so an attraction exactly at the target
							// counts as already done.
							if (percentage < (Single)objective2)
							{
								total++;
							}
						}
					}
				}
			}
		}

		return total;
	}

	protected Int32 GetPeepLoadCount()
	{
		Int32 total = 0;

		if (ParkManager.currentPark)
		{
			List<ParkEntity> entList = ParkManager.currentPark.GetParkEntities();
			if (entList != null)
			{
				foreach (ParkEntity ent in entList)
				{
					if (param != MissionObjective.Any && ent.parkEntityData.cardType.ToString() != param && ent.parkEntityData.seasonal.ToString() != param)
						continue;

					if (!(ent.parkEntityData is PropData) && !(ent.parkEntityData is MaintenanceData) && !(ent.parkEntityData is InfoBoothData)
					    && !(ent.parkEntityData is JanitorBoothData) && !(ent.parkEntityData is PhotoBoothData)
					    && !(ent.parkEntityData is EntertainerData) && !(ent.parkEntityData is CollectorBoothData))
					{
						BasicBrick brick = ent.construction.GetBrick<BasicBrick>();

						if (brick != null)
						{
							Single percentage = brick.GetRideLoadPercentage(false);

							// Counts attractions whose load is at or above the target; the
							// progress counter uses the same count.
							if (percentage >= (Single)objective2)
							{
								total++;
							}
						}
					}
				}
			}
		}

		return total;
	}

	public override void HandleEvent(IComparable gameEvent, object data)
	{
		// Updates are ignored while visiting a friend's park or once the mission is closed or
		// resolved.
		if (Evrivik.RCTM.GameSystem.SystemManager.IsVisitingFriendPark() 
		    || mission.state == MissionState.Closed || mission.state == MissionState.Resolved)
			return;

		if (gameEvent is ObjectiveEnum) 
		{
			ObjectiveEnum objEvent = (ObjectiveEnum)gameEvent;

			if (objEvent == mission.missionTable.objective) {
				UInt64 sales = (UInt64)GetPeepLoadCount();

				// The counter is replaced with a fresh absolute count rather than incremented,
				// matching how objective1 includes the baseline.
				SetCounter1(sales);
				mission.CheckObjective();
				MissionManager.Instance.Refresh();
				MissionManager.Instance.SaveMission();                
			}
		}
	}

	public override string GetDisplayName()
	{
		for(Int32 i = 0, max = paramArray.Length; i < max; i++)
		{
			if (paramArray[i] == param)
			{
				Localization l = Localization.Instance;

				String currentSale = l.StringFormatGameCurrency(objective1, false);
				String targetLoadPercentage = l.StringFormatIntPercentage((Int32)objective2);
				// Placeholder 0 receives the formatted objective1, and placeholder 1 receives the
				// target percentage.
				String displayName = String.Format(l.GetLocalizedString(locArray[i]), currentSale, targetLoadPercentage);

				return DisplayTag(displayName);
			}
		}

		// Falls back to the mission id when param matches no entry, for example when Generate
		// never chose a category.
		return mission.missionId;
	}
}
