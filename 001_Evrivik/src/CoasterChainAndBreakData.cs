/*
 * Holds a per-level durability table. Durability returns false with 0 for a null or empty table,
 * otherwise the entry at the one-based level clamped into the table, plus the VIP durability bonus
 * when the in-app purchase manager reports VIP.
 */
using System;
using UnityEngine;

using Evrivik.RCTM.GeneratedEnums;

[Serializable]
public class CoasterChainAndBreakData : BaseCoasterPartData
{
    public int[] durability;

    public bool Durability(int level, out int result)
    {
        if (durability == null)
        {
            result = 0;
            return false;
        }
        if (durability.Length == 0)
        {
            result = 0;
            return false;
        }
        else
        {
            int lvlAccessor = Math.Max(0, Math.Min(level - 1, durability.Length - 1));
            result = durability[lvlAccessor];
            if (Evrivik.RCTM.IAP.InAppPurchaseManager.Instance.isVIP)
            {
                // The bonus is cast to int, so any fraction is dropped.
                result += (int) SimulationParameters.GetVIPDurabilityBonus();
            }
            return true;
        }
    }
}
