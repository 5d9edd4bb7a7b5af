/*
 * Scoring criteria: single metrics first, then combined ones named in the X-And-Y pattern, such as
 * PeepAndFun.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
	public enum CriteriaEnum
	{
		None,
		PeepCount,
		ParkValue,
		Satisfaction,
		Food,
		Fun,
		Hygiene,
		BuildingCount,
		ActivitiesCount,
		CoastersCount,
		RidesCount,
		RestoCount,
		PropCount,
		BathroomCount,
		Intensity,
		Excitement,
		Nausea,
		/// <summary>
		/// Combined criteria start here, at value 17; RevenuePerHour, RestoType and GatherCoins
		/// come after them.
		/// </summary>
		PeepAndSatisfaction,
		PeepAndFun,
		PeepAndFood,
		PeepAndHygiene,
		BuildingAndSatisfaction,
		BuildingAndFun,
		BuildingAndFood,
		BuildingAndHygiene,
		RideAndSatisfaction,
		RideAndFun,
		RideAndFood,
		RideAndHygiene,
		AverageDecoration,
		RideAndDecoration,
		RevenuePerHour,
		RestoType,
		RestoAndSatisfaction,
		GatherCoins
	}
}
