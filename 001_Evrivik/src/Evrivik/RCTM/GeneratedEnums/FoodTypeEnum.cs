/*
 * Cuisines are 1 to 6, followed by the markers All (7) and Invalid (8).
 */
namespace Evrivik.RCTM.GeneratedEnums
{
	public enum FoodTypeEnum
	{
		None,
		Asian,
		FastFood,
		Healthy,
		Italian,
		Mexican,
		Sweets,
		All,
		Invalid
	}
}
