/*
 * Gather goal currencies, Coins or Ticket, with None at 0.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
	public enum GatherGoalEnum
	{
		None,
		Coins,
		Ticket
	}
}
