/*
 * Achievement categories, with None as the zero default.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
	public enum AchievementFilterEnum
	{
		None,
		Park,
		Coaster,
		Management,
		Collection,
		Social,
		Landmark,
		MixedScenario
	}
}
