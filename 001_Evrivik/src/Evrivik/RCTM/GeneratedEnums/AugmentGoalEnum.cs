/*
 * Metrics an augment goal can target, with None as the default.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
	public enum AugmentGoalEnum
	{
		None,
		ParkValue,
		PeepSatisfaction,
		PeepCount,
		PlayerLevel,
		RideCount,
		Decoration
	}
}
