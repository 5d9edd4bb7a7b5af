/*
 * Keeps a grid of decorative path props, up to two per path tile, and places them by tile shape
 * and rotation. The constructor sizes the grid from the world dimensions, picks the prop resource
 * ids for the current park type and subscribes to nature events. InitializePathProps must then
 * create the parent object that every spawned prop is put under. Each add loads a prefab from
 * Resources, instantiates it at the tile's world position and rotation, and stores it in a grid
 * slot. One frame later the prop's light effects are set to match day or night. A day-night change
 * walks the whole grid, one tile per frame, to update lights.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Evrivik.RCTM.Debugging;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.ParkEditor;
using Copper.Utils;
using UnityEngine;

public class PathPropManager : IEventObserver //Manages modifications (add and remove props) to path tile objects
{
    /// <summary>
    /// Children with this tag are the light effects switched on at night by
    /// SetPropLightStateRecursive.
    /// </summary>
    private static readonly string TAG_PATH_PROP_LIGHT_VFX = "PropLightVFX";

    public static readonly string PathPropBenchId  = "PathProp_Bench"; //Water Park:PathProp_BenchWP
    public static readonly string PathPropGarbageCanId  = "PathProp_TrashBin"; //Water Park:PathProp_TrashBinWP
    public static readonly string PathPropLampId  = "PathProp_Lamp"; //Water Park:PathProp_LampWP
    public static readonly string PathPropBannerLampId  = "PathProp_LampBanner"; //Water Park:PathProp_LampBannerWP
    public static readonly string PathPropBenchWPId  = "PathProp_BenchWP";
    public static readonly string PathPropGarbageCanWPId  = "PathProp_TrashBinWP";
    public static readonly string PathPropLampWPId  = "PathProp_LampWP";
    public static readonly string PathPropBannerLampWPId  = "PathProp_LampBannerWP";


    public enum PathPropType
    {
        Bench=1,
        GarbageCan=2,
        Lamp=3,
        BannerLamp=4,
    }

    public struct LoadPathPropParam
    {
        public PathPropType type;
        public int[] pos;
        public Point positionInWorld;
        public ParkConstants.RotationAngleMultiplier rotation;
    }

    /// <summary>
    /// Static and shared: every new manager refills it in Init, so the most recently built
    /// manager's park type decides which ids all instances load.
    /// </summary>
    static Dictionary<PathPropType, string> pathPropIds;

    private const string PATH_PROPS_PATH = "Items/";

    private GameObject               pathPropsParent; //Parent for path tile GameObjects
    private Transform                   pathPropsParentTransform;  //Parent transform of path tile GameObjects

    /// <summary>
    /// Indexed [x][y][slot]; slot 0 is filled before slot 1, and code that reads slot 1 checks slot
    /// 0 first.
    /// </summary>
    public  GameObject[][][] pathProps;

    private const int MAX_PROP_COUNT_PER_PATH = 2;

    public PathPropManager(int worldWidthSize, int worldHeightSize)
    {
        pathPropsParent=null;
        Init();
        
        pathProps = new GameObject[worldWidthSize][][];
        for (int i = 0; i < worldWidthSize; i++)
        {
            pathProps[i]=new GameObject[worldHeightSize][];
            for (int j = 0; j < worldHeightSize; j++)
            {
                pathProps[i][j] =new GameObject[MAX_PROP_COUNT_PER_PATH];
            }
        }
        
        EventSystem.Register(this, typeof(NatureEvents));
    }

    private static void Init()
    {
        // Cleared and refilled on every call, so switching between water park and regular park
        // replaces all four ids.
        if(pathPropIds==null) pathPropIds=new Dictionary<PathPropType, string>();
        
        pathPropIds.Clear();
        if (SystemManager.IsPlayingWaterPark())
        {
            pathPropIds[PathPropType.Bench] = PathPropBenchWPId;
            pathPropIds[PathPropType.GarbageCan] = PathPropGarbageCanWPId;
            pathPropIds[PathPropType.Lamp] = PathPropLampWPId;
            pathPropIds[PathPropType.BannerLamp] = PathPropBannerLampWPId;
        }
        else
        {
            pathPropIds[PathPropType.Bench] = PathPropBenchId;
            pathPropIds[PathPropType.GarbageCan] = PathPropGarbageCanId;
            pathPropIds[PathPropType.Lamp] = PathPropLampId;
            pathPropIds[PathPropType.BannerLamp] = PathPropBannerLampId;
        }
    }
    
    /// <summary>
    /// Runs only when the garbage collector finalizes this instance, so unregistration is not tied
    /// to any explicit teardown call.
    /// </summary>
    ~PathPropManager()
    {
        EventSystem.Unregister(this, typeof(NatureEvents));
    }

    public void InitializePathProps()
    {
        // Destroying an earlier parent also destroys every prop parented under it.
        if (pathPropsParent != null) UnityEngine.Object.Destroy(pathPropsParent);
        
        pathPropsParent = new GameObject();
        pathPropsParentTransform = pathPropsParent.transform;
    }

    public void SetPropsVisibility(bool isVisible)
    {
        // Shows or hides all props at once through their shared parent, and does nothing before
        // InitializePathProps.
        if (pathPropsParent) pathPropsParent.SetActive(isVisible);
    }

    public void RemoveAllPathProps()
    {
        // Unity defers Destroy to the end of the frame, so childCount and GetChild(i) stay stable
        // through this loop.
        int childCount = pathPropsParentTransform.childCount;
        for (int i = 0; i < childCount; i++)
        {
            UnityEngine.Object.Destroy(pathPropsParentTransform.GetChild(i).gameObject);
        }

        var xLength = pathProps.Length;
        for (int x = 0; x < xLength; x++)
        {
            var yLength = pathProps[x].Length;
            for (int y = 0; y < yLength; y++)
            {
                // Only slots 0 and 1 exist, matching MAX_PROP_COUNT_PER_PATH.
                pathProps[x][y][0] = null;
                pathProps[x][y][1] = null;
            }
        }
    }
    
    public void RemovePathProp(int i, int j)
    {
        // Slot 1 is examined only when slot 0 is occupied, relying on props filling slot 0 first.
        if (pathProps[i][j][0] != null)
        {
            UnityEngine.Object.Destroy(pathProps[i][j][0]);
            pathProps[i][j][0] = null;

            if (pathProps[i][j][1] != null)
            {
                UnityEngine.Object.Destroy(pathProps[i][j][1]);
                pathProps[i][j][1] = null;
            }
        }
    }
    
    public void AddPathProp(int i, int j, PathPropType type, Point positionInWorld, ParkConstants.RotationAngleMultiplier rotation)
    {
        // Takes slot 0 if empty, else slot 1; when both are occupied the call returns without
        // adding anything.
        int slot = 0;
        
        if (pathProps[i][j][0] != null)
        {
            if (pathProps[i][j][1] != null) return;
            
            slot = 1;
        }
        AddPathPropToSlot(i, j, slot, type, positionInWorld, rotation);
    }

    /// <summary>
    /// An occupied target slot is not destroyed here; its reference is simply overwritten, which is
    /// why the tile helpers call RemovePathProp first.
    /// </summary>
    public void AddPathPropToSlot(int i, int j, int slot, PathPropType type, Point positionInWorld, ParkConstants.RotationAngleMultiplier rotation)
    {
        // pos packs grid coordinates and slot as {i, j, slot} for OnPrefabLoaded to unpack.
        var param = new LoadPathPropParam()
        {
            type = type,
            pos = new int[] { i, j, slot },
            positionInWorld = positionInWorld,
            rotation = rotation
        };
        
        GameObject pathPropToLoad = null;
        // The resource path is the folder prefix plus the id for the current park type, e.g.
        // "Items/PathProp_Bench" outside the water park.
        pathPropToLoad =  Resources.Load<GameObject>((PATH_PROPS_PATH + pathPropIds[type]));
        if (pathPropToLoad == null)
        {
            DebugTools.LogError("PathPropManager - error loading path prop " + type);
        }
        else
        {
           OnPrefabLoaded(param, pathPropToLoad);
        }
    }

    public void StaticBatch()
    {
        // Marks the parent static and batches the props currently under it; props added afterwards
        // are not part of that batch.
        pathPropsParent.isStatic = true;
        StaticBatchingUtility.Combine(pathPropsParent);
    }

    private void OnPrefabLoaded(object callbackParameter, GameObject prefab)
    {
        // The parameter arrives as object and is unboxed back to LoadPathPropParam.
        var param = (PathPropManager.LoadPathPropParam)callbackParameter;

        if (prefab != null)
        {
            var i = param.pos[0];
            var j = param.pos[1];
            var slot = param.pos[2];
            
            pathProps[i][j][slot]=UnityEngine.Object.Instantiate(prefab);
            var newPathTransform = pathProps[i][j][slot].transform;
            // Point x maps to world X and y to world Z, with props placed at height 0.
            newPathTransform.position = new Vector3(param.positionInWorld.x, 0f, param.positionInWorld.y);
            // Only the yaw is set, derived from the rotation multiplier.
            newPathTransform.rotation = Quaternion.Euler(0.0f, ParkConstants.ConvertRotationAngleMultiplierToAngle(param.rotation), 0.0f);
            // Parenting after positioning keeps the world pose, since SetParent preserves world
            // position by default.
            newPathTransform.SetParent(pathPropsParentTransform);
            // SetPropLightStateAsync waits one frame, then applies the current day or night light
            // state to this prop.
            CoroutineRunner.RunCoroutine(SetPropLightStateAsync(pathProps[i][j][slot]));

        }
        else
        {
            DebugTools.LogError("PathPropManager - error loading path prop " + param.type);
        }
    }

    #region Path Tiles

    public void AddPathPropsToFirstStraightTile(int i, int j, Point positionInWorld, ParkConstants.RotationAngleMultiplier pathTileRotation)
    {
        RemovePathProp(i, j);
        
        // Adds two quarter turns and wraps by subtracting two when the integer value reaches 4;
        // e.g. multiplier 3 gives 5, which wraps to 1, while 1 gives 3.
        ParkConstants.RotationAngleMultiplier oppositePathPropAngle = pathTileRotation + 2;
        if ((int)oppositePathPropAngle >= 4)
        {
            oppositePathPropAngle = pathTileRotation - 2;
        }

        // Two benches share the tile, facing opposite ways.
        AddPathPropToSlot(i, j, 0, PathPropType.Bench, positionInWorld, pathTileRotation);
        AddPathPropToSlot(i, j, 1, PathPropType.Bench, positionInWorld, oppositePathPropAngle);
    }
    
    public void AddPathPropsToSecondStraightTile(int i, int j, Point positionInWorld, ParkConstants.RotationAngleMultiplier pathTileRotation)
    {
        RemovePathProp(i, j);

        ParkConstants.RotationAngleMultiplier oppositePathPropAngle = pathTileRotation + 2;
        if ((int)oppositePathPropAngle >= 4)
        {
            oppositePathPropAngle = pathTileRotation - 2;
        }
        
        AddPathPropToSlot(i, j, 0, PathPropType.Lamp, positionInWorld, pathTileRotation);
        AddPathPropToSlot(i, j, 1, PathPropType.Lamp, positionInWorld, oppositePathPropAngle);
    }

    public void AddPathPropsToStraighEndTile(int i, int j, Point positionInWorld, ParkConstants.RotationAngleMultiplier pathTileRotation)
    {
        RemovePathProp(i, j);
        
        // Adds one quarter turn and wraps to Rotated_0 when the integer value reaches 4; e.g. 3
        // plus 1 gives 4, which becomes Rotated_0.
        ParkConstants.RotationAngleMultiplier entrancePathPropAngle = pathTileRotation + 1;
        if ((int)entrancePathPropAngle >= 4)
        {
            entrancePathPropAngle = ParkConstants.RotationAngleMultiplier.Rotated_0;
        }
        AddPathPropToSlot(i, j, 0, PathPropType.BannerLamp, positionInWorld, entrancePathPropAngle);
    }

    public void AddPathPropsToCornerTile(int i, int j, Point positionInWorld, ParkConstants.RotationAngleMultiplier pathTileRotation)
    {
        RemovePathProp(i, j);

        // Only corners at Rotated_270 get a banner lamp; other corners stay empty after the
        // removal above.
        if (pathTileRotation != ParkConstants.RotationAngleMultiplier.Rotated_270) return;
        
        ParkConstants.RotationAngleMultiplier entrancePathPropAngle = pathTileRotation + 1;
        if ((int)entrancePathPropAngle >= 4)
        {
            entrancePathPropAngle = ParkConstants.RotationAngleMultiplier.Rotated_0;
        }

        AddPathPropToSlot(i, j, 0, PathPropType.BannerLamp, positionInWorld, entrancePathPropAngle);
    }

    public void AddPathPropsToTShapeIntersectionTile(int i, int j, Point positionInWorld, ParkConstants.RotationAngleMultiplier pathTileRotation)
    {
        RemovePathProp(i, j);
        
        AddPathPropToSlot(i, j, 0, PathPropType.Bench, positionInWorld, pathTileRotation);
    }

    public void AddPathPropsToCornerFullTile(int i, int j, Point positionInWorld, ParkConstants.RotationAngleMultiplier pathTileRotation)
    {
	    RemovePathProp(i, j);

	    // As with plain corners, only the Rotated_270 orientation gets a prop; any other rotation
	    // leaves the tile empty.
	    if (pathTileRotation!= ParkConstants.RotationAngleMultiplier.Rotated_270) return;
	    
	    AddPathPropToSlot(i, j, 0, PathPropType.BannerLamp, positionInWorld, pathTileRotation);
    }

    public void AddPathPropsToFirstStraightFullTile(int i, int j, Point positionInWorld, ParkConstants.RotationAngleMultiplier pathTileRotation)
    {
	    RemovePathProp(i, j);
	    
	    AddPathPropToSlot(i, j, 0, PathPropType.BannerLamp, positionInWorld, pathTileRotation);
    }
    
    public void AddPathPropsToSecondStraightFullTile(int i, int j, Point positionInWorld, ParkConstants.RotationAngleMultiplier pathTileRotation)
    {
	    RemovePathProp(i, j);
	    
	    AddPathPropToSlot(i, j, 0, PathPropType.Lamp, positionInWorld, pathTileRotation);
    }

    public void AddPathPropsToTShapeFull01RTile(int i, int j, Point positionInWorld, ParkConstants.RotationAngleMultiplier pathTileRotation)
    {
	    RemovePathProp(i, j);
	    
	    AddPathPropToSlot(i, j, 0, PathPropType.GarbageCan, positionInWorld, pathTileRotation);
    }
    
    public void AddPathPropsToTShapeFull01LTile(int i, int j, Point positionInWorld, ParkConstants.RotationAngleMultiplier pathTileRotation)
    {
	    // Reuses the right-hand variant with the rotation turned half way, so the garbage can
	    // faces the other way; RemovePathProp runs inside that call.
	    ParkConstants.RotationAngleMultiplier oppositePathPropAngle = pathTileRotation + 2;
	    if ((int)oppositePathPropAngle >= 4)
	    {
		    oppositePathPropAngle = pathTileRotation - 2;
	    }
        
	    AddPathPropsToTShapeFull01RTile(i, j, positionInWorld, oppositePathPropAngle);
    }

    #endregion
    
    
    /// <summary>
    /// Maps a tile shape to a placement helper. Straight uses the lamp-pair layout and StraightFull
    /// the banner-lamp layout, so the bench-pair and single-lamp helpers are not reached from here.
    /// </summary>
    public void AddPathPropToTileForTileType(int i, int j, Point positionInWorld, ParkConstants.RotationAngleMultiplier pathTileRotation, ParkConstants.TileTypeForPathProp tileType)
    {
        switch (tileType)
        {
            case ParkConstants.TileTypeForPathProp.StraightEnd:
                AddPathPropsToStraighEndTile(i, j, positionInWorld, pathTileRotation);
                break;
            case ParkConstants.TileTypeForPathProp.Straight:
                AddPathPropsToSecondStraightTile(i, j, positionInWorld, pathTileRotation);
                break;
            case ParkConstants.TileTypeForPathProp.Corner:
                AddPathPropsToCornerTile(i, j, positionInWorld, pathTileRotation);
                break;
            case ParkConstants.TileTypeForPathProp.TShapeIntersection:
                AddPathPropsToTShapeIntersectionTile(i, j, positionInWorld, pathTileRotation);
                break;
            case ParkConstants.TileTypeForPathProp.CornerFull:
                AddPathPropsToCornerFullTile( i, j, positionInWorld, pathTileRotation);
                break;
            case ParkConstants.TileTypeForPathProp.StraightFull:
                AddPathPropsToFirstStraightFullTile(i, j, positionInWorld, pathTileRotation);
                break;
            case ParkConstants.TileTypeForPathProp.TShapeFull01R:
                AddPathPropsToTShapeFull01RTile(i, j, positionInWorld, pathTileRotation);
                break;
            case ParkConstants.TileTypeForPathProp.TShapeFull01L:
                AddPathPropsToTShapeFull01LTile(i, j, positionInWorld, pathTileRotation);
                break;
            default:
                // Any other tile shape just clears the tile's props.
                RemovePathProp(i, j);
                break;
        }
    }
    
    public void HandleEvent(IComparable gameEvent, object data)
    {
        if (gameEvent is NatureEvents natureEvent)
        {
            switch (natureEvent)
            {
                
                // Only DayNightTimeChanged triggers work; other nature events are ignored.
                case NatureEvents.DayNightTimeChanged:
                    CoroutineRunner.RunCoroutine(SetPropLightsStateAsync());
                    break;
            }
        }
    }
    
    private IEnumerator SetPropLightsStateAsync()
    {
        // Lights stay off when no park is current.
        bool arePropLightsOn = ParkManager.currentPark != null ?  ParkManager.currentPark.IsNightTime() : false;
        
        // Rows of j are the outer loop and the method yields after every tile, so a 50×40 world
        // spreads over 2000 frames; reading pathProps[0] needs a width of at least one.
        var jLength = pathProps[0].Length;
        for (int j = 0; j < jLength; j++)
        {  
            var iLength = pathProps.Length;
            for (int i = 0; i < iLength; i++)
            {
                var firstSlotPropFound=SetPropLightState(pathProps[i][j][0],arePropLightsOn);
                
                // Slot 1 is visited only when slot 0 held a prop.
                if(firstSlotPropFound) SetPropLightState(pathProps[i][j][1],arePropLightsOn);
                yield return null;
            }
        }
    }

    private IEnumerator SetPropLightStateAsync(GameObject prop)
    {
        yield return null;
        
        // The night state is read after the one-frame wait, so it reflects the time at that frame.
        bool arePropLightsOn = ParkManager.currentPark != null ?  ParkManager.currentPark.IsNightTime() : false;
        SetPropLightState(prop, arePropLightsOn);
    }
    
    private bool SetPropLightState(GameObject prop, bool arePropLightsOn)
    {
        if (prop == null) return false;
        
        SetPropLightStateRecursive(prop.transform, arePropLightsOn);
        return true;
    }

    /// <summary>
    /// Walks the hierarchy depth first; a tagged child is switched on or off and its own children
    /// are not searched further.
    /// </summary>
    private void SetPropLightStateRecursive(Transform currentTransform, bool arePropLightsOn)
    {
        var childCount = currentTransform.childCount;
        for (var i = 0; i < childCount; i++)
        {
            var child = currentTransform.GetChild(i);
            if (child.CompareTag(TAG_PATH_PROP_LIGHT_VFX))
            {
                child.gameObject.SetActive(arePropLightsOn);
                continue;
            }
            SetPropLightStateRecursive(child, arePropLightsOn);
        }
    }
}
