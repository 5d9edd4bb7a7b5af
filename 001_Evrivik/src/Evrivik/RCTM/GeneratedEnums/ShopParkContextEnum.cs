/*
 * Shop park contexts, numbered from None = 0 up to All = 5 by declaration order.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
    public enum ShopParkContextEnum
    {
        None = 0,
        MainPark,
        WaterPark,
        ScenarioPark,
        MainScenario,
        All
    }
}
