/*
 * Lists the objective kinds as one enum. None is 0, so default(ObjectiveEnum) is None, and every
 * other member takes the next integer in declaration order.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
    public enum ObjectiveEnum
    {
        None = 0,
        /// <summary>
        /// With no explicit values, the members count up from None: CollectBuilding is 1 and
        /// PlayMiniGame, the last, is 47. Inserting or reordering members shifts every later value,
        /// so an integer kept elsewhere would then decode to a different member.
        /// </summary>
        CollectBuilding,
        Tap,
        GatherCoins,
        AcquireCard,
        SpendCoins,
        OpenPack,
        FixRide,
        Send,
        Expand,
        ParkValue,
        PeepCount,
        PeepSatisfaction,
        PlayerLevel,
        ItemPlaced,
        DecorationValue,
        BuildingSatisfaction,
        BuildingPeepLoad,
        Place,
        Upgrade,
        ConnectPath,
        PlaceShop,
        UpgradeCommon,
        PlaceProp,
        Marketing,
        Color,
        TradingFair,
        Mall,
        PeepTrain,
        Picture,
        Casino,
        Office,
        GatherHearts,
        SpendHearts,
        Helicopter,
        FenceCount,
        Billboard,
        UtilityCoverage,
        FlyingObjects,
        TrainChange,
        StationChange,
        InsertAdd,
        InsertCount,
        VisitFriend,
        ChangeBlueprint,
        DecorationType,
        RideType,
        PlayMiniGame
    }
}
