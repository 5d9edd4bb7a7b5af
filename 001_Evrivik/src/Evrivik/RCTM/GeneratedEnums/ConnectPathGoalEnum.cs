/*
 * Path goal target, Specific or Any, with None as the default.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
	public enum ConnectPathGoalEnum
	{
		None,
		Specific,
		Any
	}
}
