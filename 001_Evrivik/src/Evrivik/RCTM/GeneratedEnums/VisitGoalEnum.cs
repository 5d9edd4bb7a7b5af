/*
 * Visit goal targets: None = 0, Friend = 1 and ClanMate = 2.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
    public enum VisitGoalEnum
    {
        None = 0,
        Friend,
        ClanMate
    }
}
