/// <summary>
/// Holds shared park settings as constants: tile and coaster grid sizes, default level dimensions,
/// direction and ride-filter strings, localization keys, time-unit conversions and several enums.
/// Its one method turns a quarter-turn rotation step into degrees using ROTATE_ANGLE.
/// </summary>
public class ParkConstants
{
    public const int PARK_TILE_SIZE = 10;
    /// <summary>
    /// Written as a literal rather than derived from PARK_TILE_SIZE, so changing the tile size
    /// means updating this value by hand to keep it at half.
    /// </summary>
    public const int PARK_TILE_HALF_SIZE = 5;
    public const int COASTER_TILE_SUBDIVISION = 3;

    public const int MAX_COASTER_LENGTH_ALLOWED_IN_EDIT = 2000;

    public const int PROTO_AUTO_FILL_MAX_RETRY = 200;

    public const int LEVEL_WIDTH_DEFAULT_VALUE = 64;
    public const int LEVEL_HEIGHT_DEFAULT_VALUE = 64;

    public const float FloatEpsilon = 0.0001f;
    public const string NorthString = "North";
    public const string EastString = "East";
    public const string SouthString = "South";
    public const string WestString = "West";

    public enum RotationAngleMultiplier : int
    {
        Rotated_0 = 0,
        Rotated_90 = 1,
        Rotated_180 = 2,
        Rotated_270 = 3,

        /// <summary>
        /// A count of the four rotation steps, not a rotation itself; it serves as the exclusive
        /// upper bound when validating a rotation.
        /// </summary>
        TotalRotations = 4
    }

    public enum TileTextureType
    {
        Grass = 0,
        Path = 1
    }

    public enum TileTypeForPathProp
    {
        None = 0,
        StraightEnd = 1,
        Straight = 2,
        Corner = 3,
        TShapeIntersection = 4,
        CornerFull = 5,
        StraightFull = 6,
        TShapeFull01R = 7,
        TShapeFull01L = 8
    }

    public static readonly string LocalizationKeyYes = "generic__yes";
    public static readonly string LocalizationKeyOk = "generic__ok";

    public const int EXPANSION_SLOT_SIZE = 16;

    public const int PARK_ENTRANCE_LENGTH = 8;
    public const int PARK_ENTRANCE_WIDTH = 6;
    public const int PARK_ENTRANCE_TILES = 6;

    public const string JuniorRideFilter = "Junior";
    public const string FamilyRideFilter = "Family";
    public const string ThrillRideFilter = "Thrill";
    public const string CountryFlagFilter = "Flag";

    public const int FORCE_ZERO_TO_VERY_CHEAP = -6;
    public const int PRICE_TUNING_INCREMENT = 1;

    public const float REDUCED_REFUND_RATIO = 0.5f;

    public const int ROTATE_ANGLE = 90;

    public const float SecondsInOneDay = 86400f;
    public const float SecondsInOneHour = 3600f;
    public const int SecondsInOneMinute = 60;
    public const int MinutesInOneHour = 60;

    public const int MinPlayerLevelForDayAndNightCycles = 4;

    /// <summary>
    /// Multiplies the step index by ROTATE_ANGLE, so Rotated_270 (3) gives 270 and Rotated_0 gives
    /// 0.
    /// </summary>
    public static int ConvertRotationAngleMultiplierToAngle(RotationAngleMultiplier rotation)
    {
        // Any value outside 0 to 3, such as TotalRotations or an int cast to 7 or -1, falls
        // through and returns 0.
        if (rotation >= RotationAngleMultiplier.Rotated_0 && rotation < RotationAngleMultiplier.TotalRotations)
        {
            return (int)rotation * ROTATE_ANGLE;
        }
        return 0;
    }
    
}
