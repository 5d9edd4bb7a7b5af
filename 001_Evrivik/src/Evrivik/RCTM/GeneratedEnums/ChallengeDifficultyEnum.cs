/*
 * Six difficulty steps, ascending from VeryEasy (1) to ExtraHard (6).
 */
namespace Evrivik.RCTM.GeneratedEnums
{
	public enum ChallengeDifficultyEnum
	{
		None,
		VeryEasy,
		Easy,
		Medium,
		Hard,
		VeryHard,
		ExtraHard
	}
}
