/*
 * Place goal targets, numbered from None = 0 through Utilities = 18. The names and order match
 * UpgradeGoalEnum member for member, so each integer maps to the same name in both.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
    public enum PlaceGoalEnum
    {
        None = 0,
        Specific,
        Any,
        Common,
        Rare,
        Epic,
        Legendary,
        BaseSet,
        Blueprint,
        BYO,
        Color,
        FlatRide,
        Prop,
        Resto,
        Shop,
        SpecialInsert,
        Station,
        Train,
        Utilities
    }
}
