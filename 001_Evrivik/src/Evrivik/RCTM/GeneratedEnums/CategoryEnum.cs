/*
 * Three item categories, plus None at zero.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
	public enum CategoryEnum
	{
		None,
		Attraction,
		Decoration,
		Customisation
	}
}
