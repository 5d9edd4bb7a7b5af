/*
 * Pairs a tile's UV coordinate array with its rotation and, optionally, a path-prop tile type. The
 * two-argument constructor leaves tileTypeForPathProp at its type's default, and the array is
 * stored by reference.
 */
using UnityEngine;


public class UVTilePattern
{
    public Vector2[] uv;
    public ParkConstants.RotationAngleMultiplier orientation;
    public ParkConstants.TileTypeForPathProp tileTypeForPathProp;

    public UVTilePattern(Vector2[] uv, ParkConstants.RotationAngleMultiplier orientation)
    {
        this.uv = uv;
        this.orientation = orientation;
    }

    public UVTilePattern(Vector2[] uv, ParkConstants.RotationAngleMultiplier orientation, ParkConstants.TileTypeForPathProp tileTypeForPathProp)
    {
        this.uv = uv;
        this.orientation = orientation;
        this.tileTypeForPathProp = tileTypeForPathProp;
    }
}
