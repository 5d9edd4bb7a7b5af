/*
 * Item subcategories in one flat list, numbered from None = 0 to Skin = 17. Appending a member at
 * the end leaves all existing values unchanged.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
    public enum SubCategoryEnum
    {
        None = 0,
        Coaster,
        Ride,
        Blueprint,
        Service,
        Theme,
        Foliage,
        Seasonal,
        Statue,
        Flag,
        Compound,
        Classic,
        SciFi,
        Western,
        Color,
        Restaurant,
        Shop,
        Skin
    }
}
