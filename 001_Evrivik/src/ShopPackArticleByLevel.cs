/*
 * Serializable table row giving an article amount for an inclusive player-level range of one pack;
 * its copy constructor copies the name, range and amount.
 */
using System;

[Serializable]
public class ShopPackArticleByLevel
{
    public string identificationtName;
    public int minLevel;
    public int maxLevel;
    public ulong articleAmount;
    public string seasonal;

    public ShopPackArticleByLevel()
    {
    }

    public ShopPackArticleByLevel(ShopPackArticleByLevel shopPackArticleByLevel)
    {
        this.identificationtName = shopPackArticleByLevel.identificationtName;
        this.minLevel = shopPackArticleByLevel.minLevel;
        this.maxLevel = shopPackArticleByLevel.maxLevel;
        this.articleAmount = shopPackArticleByLevel.articleAmount;
    }
}
