/*
 * Table row for Fame packs; GetMinParkValue multiplies minParkValue by one million.
 */
using System;

[Serializable]
public class ShopPackArticleByParkValue
{
    public string identificationtName;
    public int minParkValue;
    public ulong articleAmount;

    public ulong GetMinParkValue()
    {
        return (ulong)this.minParkValue * 1000000;
    }
}
