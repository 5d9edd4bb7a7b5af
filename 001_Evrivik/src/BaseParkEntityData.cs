/*
 * Serializable base data for placeable park entities, holding footprint, height, build time and a
 * placing cost that legendary cards may discount.
 */
using System;
using Evrivik.RCTM.GeneratedEnums;
using UnityEngine;

[Serializable]
public abstract class BaseParkEntityData : BaseCardData
{
    public int length;
    public int width;
    public int height;
    public float bubbleHeight;
    public bool pathTexturedBase;
    public ulong placingCost;
    public int[] placingLimitation;
    public int buildTimer;

    protected BaseParkEntityData() {
    }

    public override string ToString()
    {
        return identificationName + " , " + identificationName + " , " + length + " , " + width;
    }

    public Point GetSize()
    {
        return new Point(length, width);
    }

    public bool HasPathTextureBase()
    {
        return pathTexturedBase;
    }


    /// <summary>
    /// The discount applies only when asked for and only to Legendary cards; the cost is scaled by
    /// the simulation factor and truncated, e.g. 1000 at 0.8 gives 800.
    /// </summary>
    public override ulong GetPlacingCost(bool includeDiscount = false) {
        ulong result = placingCost;
        if (includeDiscount && cardRarity == CardRarityEnum.Legendary)
        {
            result = (ulong)((float)result * SimulationParameters.GetVIPWaterParkLegendaryDiscount());
        }
        return result;
    }
}
