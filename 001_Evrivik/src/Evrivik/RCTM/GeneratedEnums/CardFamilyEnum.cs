/*
 * Card family groupings; None is 0, which is the default value.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
	public enum CardFamilyEnum
	{
		None,
		BaseSet,
		Blueprint,
		BYO,
		Color,
		Flat,
		Modifier,
		Prop,
		TrackInsert,
		Skin
	}
}
