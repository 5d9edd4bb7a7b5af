/*
 * Mission goal targets in one flat list: card rarities, card types, currencies, friends, and park
 * metrics such as ParkValue and RideCount.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
	public enum MissionGoalEnum
	{
		None,
		Specific,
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
		Utilities,
		Coins,
		Ticket,
		Friend,
		ClanMate,
		ParkValue,
		PeepSatisfaction,
		PeepCount,
		PlayerLevel,
		RideCount,
		Decoration,
		ThoughtBubble,
		Revenue,
		PeepLoad,
		Satisfaction,
		Influence
	}
}
