/*
 * Card filters for acquire goals: Any, a rarity tier, or a card type.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
	public enum AcquireCardGoalEnum
	{
		None,
		Any,
		Common,
		Rare,
		Epic,
		Legendary,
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
		Train,
		Utilities
	}
}
