/*
 * Two-value enum: None is 0, the default, and Any is 1.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
    public enum OpenPackEnum
    {
        None = 0,
        Any
    }
}
