/*
 * Currencies Dollar through Fame, numbered 1 to 6 after None.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
	public enum CurrencyTypeEnum
	{
		None,
		Dollar,
		Coin,
		Ticket,
		Heart,
		Teddy,
		Fame
	}
}
