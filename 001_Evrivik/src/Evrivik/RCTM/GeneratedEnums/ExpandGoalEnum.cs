/*
 * Expansion goal target, Specific or Any, with None as zero.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
	public enum ExpandGoalEnum
	{
		None,
		Specific,
		Any
	}
}
