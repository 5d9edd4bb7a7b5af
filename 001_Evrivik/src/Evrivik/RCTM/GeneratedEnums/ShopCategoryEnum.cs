/*
 * Shop categories, numbered from None = 0 through Fame = 8 in declaration order.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
    public enum ShopCategoryEnum
    {
        None = 0,
        Coins,
        Tickets,
        CardsPack,
        Bundle,
        Misc,
        VIP,
        Hearts,
        Fame
    }
}
