/*
 * Generates and tracks a color mission. Generate draws a random target between the table bounds,
 * but only when at least one color card is owned. HandleEvent advances counter1 for each matching
 * event. The last color seen is stored in param, so the same non-empty color twice in a row does
 * not add progress.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;

public class MissionColor : MissionObjective, IEventObserver
{
	public MissionColor () : base ()
	{}

	public override void Generate ()
	{
		if( !mission.missionTable.tutoOrStart && HasColor() ) {
			int minSpin = GetMinObjective1 ();
			int maxSpin = GetMaxObjective1();

			int spinWheelNumber = RandomNumberGenerator.Instance.Range (minSpin, maxSpin + 1);

			objective1 = (ulong)spinWheelNumber;
		}
	}

	protected bool HasColor()
	{
		List<ColorData> colorDatabase = CardDatabase.ColorDatabase;

		// A null database or one with no owned card makes HasColor false, so Generate leaves
		// objective1 unset.
		if( colorDatabase != null ) {
			for( int i = 0, imax = colorDatabase.Count; i < imax; i++ ) {
				ColorData colorData = colorDatabase[i];

				if( colorData.IsCardOwned() ) {
					return true;
				}
			}
		}

		return false;
	}

	public override void HandleEvent (IComparable gameEvent, object data)
	{
		if( SystemManager.IsVisitingFriendPark() || mission.state == MissionState.Closed || mission.state == MissionState.Resolved ) {
			return;
		}

		if( gameEvent is ObjectiveEnum ) {
			ObjectiveEnum objectiveEvent = (ObjectiveEnum)gameEvent;
			// Accepts the table's objective event, and also the extra action when action is not
			// None.
			if( objectiveEvent == mission.missionTable.objective || ( action != ObjectiveEnum.None && objectiveEvent == action ) ) {

				string colorName = string.Empty;

				// A null payload leaves colorName empty, and an empty name always counts as a new
				// step.
				if( data != null ) {
					colorName = (string)data;
				}

				if( string.IsNullOrEmpty(param) || string.IsNullOrEmpty(colorName) || param != colorName ) {
					// Stores the color for the next comparison, so events for red, red, blue add
					// 2.
					param = colorName;

					SetCounter1( counter1 + 1 );
					mission.CheckObjective();

					MissionManager.Instance.Refresh();
					MissionManager.Instance.SaveMission();
				}
			}
		}
	}
}
