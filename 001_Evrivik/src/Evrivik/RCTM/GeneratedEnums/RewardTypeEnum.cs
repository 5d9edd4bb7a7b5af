/*
 * Reward kinds, numbered from None = 0 to Card = 5 by declaration order.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
    public enum RewardTypeEnum
    {
        None = 0,
        XP,
        Coins,
        Ticket,
        Fame,
        Card
    }
}
