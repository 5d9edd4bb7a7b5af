using UnityEngine;

/// <summary>
/// CONTAINS WATER PARK CONSTANTS
/// </summary>
public class WaterParkConstants
{
    /// <summary>
    /// Default water park grid size is 64 by 64 tiles.
    /// </summary>
    public const int UNLOCKED_WATER_PARK_LEVEL = 25;
    public const int LEVEL_WIDTH_DEFAULT_VALUE = 64;
    public const int LEVEL_HEIGHT_DEFAULT_VALUE = 64;

}
