using System;
using Evrivik.RCTM.GeneratedEnums;

/// <summary>
/// One row of the mission table: what the objective is, how its goal is drawn, the rewards and
/// the timer.
/// </summary>
[Serializable]
public class MissionTable
{
	public string missionId;
	/// <summary>
	/// Id of the row in the older mission saves.
	/// </summary>
	public string assetName;
	public MissionTypeEnum type;
	public bool tuto;
	/// <summary>
	/// A tutorial or start mission (the first missions of a new game): the objectives do not work
	/// its goal out from the park.
	/// </summary>
	public bool tutoOrStart;
	public ObjectiveEnum objective;
	public string locId;
	public string icon;
	/// <summary>
	/// A card id; the goal is then that one card.
	/// </summary>
	public string setSpecific;

	public int minObjective1;
	public int maxObjective1;
	public int minObjective2;
	public int maxObjective2;
	public int roundObjective;

	public MissionActionEnum missionAction;
	public MissionGoalEnum missionGoal;
	public CardTypeEnum missionGoalCardType;
	public string missionGoalFilter;
	public string missionGoalSeasonal;
	public CardRarityEnum missionGoalRarity;
	public FoodTypeEnum missionGoalFoodType;
	public UtilityTypeEnum missionGoalUtilityType;
	public CoasterTypeEnum missionGoalCoasterType;

	public int xp;
	public int coin;
	public int ticket;
	public string cardPackId;
	/// <summary>
	/// Minutes the mission stays on offer.
	/// </summary>
	public int timer;
	/// <summary>
	/// Tickets to complete the mission at once.
	/// </summary>
	public int completeCost;

	public int GetCompleteCost()
	{
		return completeCost;
	}
}
