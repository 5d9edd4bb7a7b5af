/*
 * Reach goal kinds, numbered from None = 0 to Influence = 10 by declaration order.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
    public enum ReachGoalEnum
    {
        None = 0,
        ParkValue,
        PeepSatisfaction,
        PeepCount,
        PlayerLevel,
        RideCount,
        Decoration,
        Revenue,
        PeepLoad,
        Satisfaction,
        Influence
    }
}
