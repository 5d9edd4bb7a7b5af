/*
 * Gift cost amount, its currency type and a timer value.
 */
using Evrivik.RCTM.GeneratedEnums;
using System;
using UnityEngine;

[Serializable]
public class GiftingData
{
    public int giftCostValue;
    public CurrencyTypeEnum giftCostType;
    public int giftTimer;
}
