/*
 * Reward value modes: None = 0, FlatAmount = 1 and PLeveScaled = 2.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
    public enum RewardValueEnum
    {
        None = 0,
        FlatAmount,
        PLeveScaled
    }
}
