/// <summary>
/// Shared scenario settings and names: the unlocked scenario count and level, the time-left
/// threshold for the red alert, the goal criteria names and one twist name. SetGoalCriteria stores
/// each criteria name as its string hash and sets isBelowGoal when the name contains "Below", which
/// among these names holds only for FoodBelow. GetTwistValue likewise compares twist names by
/// string hash.
/// </summary>
public class ScenarioConstants
{
	public const int NUMBER_UNLOCKED_SCENARIO = 3;

	public const int UNLOCKED_SCENARIO_LEVEL = 20;

	public const int RED_ALERT_TIME_LEFT = 24;

	public static readonly string GOAL_CRITERIA_RIDES_COUNT = "RidesCount";

	public static readonly string GOAL_CRITERIA_SATISFACTION = "Satisfaction";

	public static readonly string GOAL_CRITERIA_PEEP_COUNT = "PeepCount";

	public static readonly string GOAL_CRITERIA_COASTERS_COUNT = "CoastersCount";

	public static readonly string GOAL_CRITERIA_INTENSITY = "Intensity";

	public static readonly string GOAL_CRITERIA_PROP_COUNT = "PropCount";

	public static readonly string GOAL_CRITERIA_ACTIVITIES_COUNT = "ActivitiesCount";

	public static readonly string GOAL_CRITERIA_AVERAGE_DECORATION = "AverageDecoration";

	public static readonly string GOAL_CRITERIA_RIDE_DECORATION = "RideAndDecoration";

	public static readonly string GOAL_CRITERIA_RESTO_SATISFACTION = "RestoAndSatisfaction";

	public static readonly string GOAL_CRITERIA_REVENUE_PER_HOUR = "RevenuePerHour";

	public static readonly string GOAL_CRITERIA_BUILDINGS_COUNT = "BuildingCount";

	public static readonly string GOAL_CRITERIA_GATHER_COINS = "GatherCoins";

	public static readonly string GOAL_CRITERIA_COMPOUND_COUNT = "CompoundCount";

	public static readonly string GOAL_CRITERIA_RIDE_LESS_NAUSEA = "RideLessNausea";

	public static readonly string GOAL_CRITERIA_FOOD_BELOW = "FoodBelow";

	public static readonly string TWIST_PATH_MAX = "PathMax";
}
