/*
 * Collectible park entity data that also records a coaster type.
 */
using System;
using UnityEngine;

using Evrivik.RCTM.GeneratedEnums;

[Serializable]
public class CoasterStationData : CollectiblePEData
{
    public CoasterTypeEnum coasterType;
}
