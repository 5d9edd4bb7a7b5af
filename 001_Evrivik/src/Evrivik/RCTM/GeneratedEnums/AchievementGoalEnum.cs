/*
 * Goal kinds an achievement can track; None is 0, so a default value reads as None.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
	public enum AchievementGoalEnum
	{
		/// <summary>
		/// Values follow declaration order, so moving or inserting a goal renumbers every goal
		/// after it.
		/// </summary>
		None,
		ParkValue,
		SpendCoins,
		GatherCoins,
		PeepCount,
		PeepSatisfaction,
		BadPeepSatisfaction,
		PeepBubble,
		CarHonk,
		EveryCoasterType,
		EveryJuniorRides,
		EveryFamilyRides,
		EveryThrillRides,
		EveryItems,
		BathroomsCount,
		InfoBoothCount,
		MechanicalCount,
		DecoValue,
		EveryFoodType,
		CoasterIntensity,
		CoasterExcitement,
		CoasterNausea,
		PerfectCoaster,
		CoasterLength,
		CoasterHeight,
		CoasterSpeed,
		JanitorCount,
		EntertainerCount,
		InvertedSpecialInsert,
		ColoredBuilding,
		TouchFlyingOne,
		TouchFlyingAll,
		SixFlags,
		PopNegativeBubbles,
		FriendsCount,
		UseBillboardLandmarkCount,
		PopPositiveBubbles,
		UseAllBlueprints,
		UpInSmoke,
		UseBlueprint,
		UseTypeBlueprint,
		MoreAirTimeThenDrops,
		LaunchedScenarioCount
	}
}
