/*
 * Serializable shop category entry holding an enum, an active flag and a display name, plus a copy
 * constructor that copies all three.
 */
using Evrivik.RCTM.GeneratedEnums;

[System.Serializable]
public class ShopCategory
{
    public ShopCategoryEnum shopCategory;
    public bool isActive;
    public string displayName;

    public ShopCategory()
    {
    }

    public ShopCategory(ShopCategory shopCategory)
    {
        this.shopCategory = shopCategory.shopCategory;
        this.isActive = shopCategory.isActive;
        this.displayName = shopCategory.displayName;
    }
}
