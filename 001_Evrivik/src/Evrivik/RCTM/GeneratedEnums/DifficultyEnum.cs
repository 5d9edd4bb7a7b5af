/*
 * Three difficulty levels above None, ascending from Easy to Hard.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
	public enum DifficultyEnum
	{
		None,
		Easy,
		Medium,
		Hard
	}
}
