/*
 * A research goal is None (0, the default), Specific (1) or Any (2).
 */
namespace Evrivik.RCTM.GeneratedEnums
{
    public enum ResearchGoalEnum
    {
        None = 0,
        Specific,
        Any
    }
}
