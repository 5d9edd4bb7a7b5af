/*
 * Price ratings ordered from VeryCheap (1) up to TooExpensive (6).
 */
namespace Evrivik.RCTM.GeneratedEnums
{
	public enum EntrancePriceBonusTypeEnum
	{
		None,
		VeryCheap,
		Cheap,
		GoodValue,
		Expensive,
		VeryExpensive,
		TooExpensive
	}
}
