/*
 * Marketing goal target, Specific or Any, with None as the default.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
	public enum MarketingGoalEnum
	{
		None,
		Specific,
		Any
	}
}
