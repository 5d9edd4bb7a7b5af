/*
 * Spend goal kinds: None = 0, Coins = 1 and Ticket = 2.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
    public enum SpendGoalEnum
    {
        None = 0,
        Coins,
        Ticket
    }
}
