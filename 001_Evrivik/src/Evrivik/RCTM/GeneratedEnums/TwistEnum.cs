/*
 * Twist kinds: None is 0, then NoPriceChange, NoPriceBonusOver1 and PathMax take 1 to 3.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
    public enum TwistEnum
    {
        None = 0,
        NoPriceChange,
        NoPriceBonusOver1,
        PathMax
    }
}
