/*
 * Generates and tracks placement objectives filtered by param, which is either a building category
 * or a seasonal tag. Generate draws random candidates from the first four entries plus the current
 * season's entry. It keeps the first candidate whose buildable count, capped at the max, reaches
 * the min. HandleEvent adds event amounts when the placed card's type or seasonal value matches
 * param. GetDisplayName turns param into the matching localized key from locArray.
 */
using System;
using System.Collections.Generic;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using UnityEngine;

public class MissionPlace : MissionObjective, IEventObserver
{
	/// <summary>
	/// Random candidates stop before this index, so "Prop" is never drawn here; MissionPlaceProp
	/// selects it directly.
	/// </summary>
	protected const int								propIndex = 4;
	/// <summary>
	/// Entries from this index onward are seasonal tags, compared against the season enum's name.
	/// </summary>
	protected const int								seasonIndex = 5;
	protected static readonly string[]				paramArray = new string[] {
		"Any",
		"FlatRide",
		"Shop",
		"Resto",
		"Prop",
        "Vltine",
        "Easter",
        "Summer",
        "Xmas",
        "Barbie",
        "Hlwn"
	};
	/// <summary>
	/// Read by the same index as paramArray, so both arrays must keep the same order and length.
	/// </summary>
	protected static readonly string[]				locArray = new string[] {
		"mission__place__items",
		"mission__place__ride",
		"mission__place__shop",
		"mission__place__resto",
		"mission__place__props",
        "mission__place__valentine",
        "mission__place__easter",
        "mission__place__summer",
        "mission__place__xmas",
        "mission__place__barbie",
        "mission__place__halloween"
	};

	public override void Generate()
	{
		if (mission.missionTable.tutoOrStart)
		{
			param = paramArray[0];
		} 
		else
		{
			List<string> paramList = new List<string>();

			for (int i = 0; i < propIndex; i++)
			{
				paramList.Add(paramArray[i]);
			}
			string seasonString = SeasonalManager.Instance.SeasonEnum.ToString();
			if(string.IsNullOrEmpty(seasonString) == false)
			{
				// At most one seasonal entry is added, because the loop breaks on the first name
				// match.
				for (int i = seasonIndex, count = paramArray.Length; i < count; i++)
				{
					if(seasonString == paramArray[i])
					{
						paramList.Add(paramArray[i]);
						break;
					}
				}
			}

			// Each failing candidate is removed, so the loop always ends. For example, a count of
			// 3 with a max of 5 and a min of 4 fails and drops that candidate. If every candidate
			// fails, objective1 is left unchanged.
			while (paramList.Count > 0)
			{
				int randomValue = RandomNumberGenerator.Instance.Range(0, paramList.Count);
				param = paramList[randomValue];
				int counter = GetBuildableCount();
				int max = GetMaxObjective1();
				counter = Mathf.Min(counter, max);
				int min = GetMinObjective1();
				if (min <= counter)
				{
					objective1 = (ulong)counter;
					return;
				}
				else
				{
					paramList.Remove(param);
				}
			}
		}
	}

	public override void HandleEvent(IComparable gameEvent, object data)
	{
		if (SystemManager.IsVisitingFriendPark() || mission.state == MissionState.Closed || mission.state == MissionState.Resolved)
			return;

		// The event counts when it equals the table's objective or, if one is set, the subclass
		// action. The data must be an object array holding a ulong amount at position 0 and a card
		// identification name at position 1.
		if (gameEvent is ObjectiveEnum && ((ObjectiveEnum)gameEvent == mission.missionTable.objective || action != ObjectiveEnum.None && (ObjectiveEnum)gameEvent == action))
		{
			ulong value = (ulong)((object[])data)[0];
			string entityCategory = ((string)((object[])data)[1]);
			// An empty setSpecific lets any card count; otherwise only the named card does.
			if (string.IsNullOrEmpty(mission.missionTable.setSpecific) || mission.missionTable.setSpecific == entityCategory)
			{
				BaseCardData card = CardDatabase.GetCardByIdentificationName(entityCategory);
				if(card != null)
				{
					if(param == Any || card.cardType.ToString() == param || card.seasonal.ToString() == param)
					{
						// The counter is updated before the objective check, and refresh and save
						// run after it, so the saved state includes the result.
						SetCounter1(counter1 + value);
						mission.CheckObjective();
						MissionManager.Instance.Refresh();
						MissionManager.Instance.SaveMission();
					}
				}
			}
		}
	}

	public override string GetDisplayName()
	{
		if(mission.missionTable.tutoOrStart)
		{
			return base.GetDisplayName();
		}

		// A param that is not in paramArray falls through to the mission id as the name.
		for (int i = 0, count = paramArray.Length; i < count; i++)
		{
			if (paramArray[i] == param)
			{
				Localization loc = Localization.Instance;
				string amountText = loc.StringFormatGameCurrency(objective1, false);
				string missionText = string.Format(GetLocalizedString(locArray[i]), amountText);
				return DisplayTag(missionText);
			}
		}
		return mission.missionId;
	}
}
