/*
 * Utility kinds, numbered from None = 0 to SecurityGuard = 8 in declaration order.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
    public enum UtilityTypeEnum
    {
        None = 0,
        Toilet,
        Info,
        Maintenance,
        Entertainer,
        Janitor,
        Photobooth,
        Collector,
        SecurityGuard
    }
}
