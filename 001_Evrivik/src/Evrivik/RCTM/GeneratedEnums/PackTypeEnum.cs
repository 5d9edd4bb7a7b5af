/*
 * Pack kinds, numbered from None = 0 through Tutorial = 6 in declaration order.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
    public enum PackTypeEnum
    {
        None = 0,
        Daily,
        IAPShop,
        ResearchAndDev,
        Reward,
        Special,
        Tutorial
    }
}
