/*
 * Reward kinds a casino payout can carry, with None at 0.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
	public enum CasinoRewardEnum
	{
		None,
		Coins,
		Ticket,
		Heart,
		Card,
		NewCard,
		CardPack,
		CardPackSpecial
	}
}
