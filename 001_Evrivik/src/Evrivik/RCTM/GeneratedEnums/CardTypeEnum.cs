/*
 * Shares names with AcquireCardGoalEnum but not their values: BaseSet is 1 here and 6 there.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
	public enum CardTypeEnum
	{
		None,
		BaseSet,
		Blueprint,
		BYO,
		Color,
		FlatRide,
		Prop,
		Resto,
		Shop,
		SpecialInsert,
		Station,
		TrackModifier,
		Train,
		Utilities,
		Cart,
		Stand,
		Compound,
		Skin
	}
}
