/*
 * Peep age profiles, numbered from None = 0 to AdultHigh = 6 in declaration order.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
    public enum PeepAgeProfileTypeEnum
    {
        None = 0,
        KidLow,
        KidMedium,
        TeenHigh,
        TeenVeryHigh,
        AdultMedium,
        AdultHigh
    }
}
