/*
 * Mission kinds Tutorial and Random, with None at zero.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
	public enum MissionTypeEnum
	{
		None,
		Tutorial,
		Random
	}
}
