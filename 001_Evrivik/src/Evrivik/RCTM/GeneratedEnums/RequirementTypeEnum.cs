/*
 * Requirement kinds, numbered from None = 0 through BeInClan = 6 in declaration order.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
    public enum RequirementTypeEnum
    {
        None = 0,
        Plevel,
        ParkValue,
        FinishedMission,
        OwnCard,
        BuildingPlaced,
        BeInClan
    }
}
