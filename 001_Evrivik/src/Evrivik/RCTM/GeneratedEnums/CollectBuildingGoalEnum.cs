/*
 * Goal target, either one Specific building or Any, with None at 0.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
	public enum CollectBuildingGoalEnum
	{
		None,
		Specific,
		Any
	}
}
