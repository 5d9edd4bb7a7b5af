/*
 * Builds and maintains a vertical column of wooden support pieces under this object, stacked from
 * ground level up to the object's height. Awake pre-creates the pieces hidden. FastGenerate
 * creates them itself only if Awake has not run, and otherwise defers to SpecificUpdate, which
 * Update also calls whenever the object moves. Each pass classifies the block below through
 * CanPlacePost, hides pieces that would overlap a station, sit too low over a path, or stand where
 * no block exists, then shows only pieces below the object's height. The init flag keeps pieces
 * from being created twice.
 */
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Utils;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class used for generation of wooden coasters only
/// </summary>
public class WoodenSupport : MonoBehaviour
{
    [SerializeField]
    GameObject support;

    const int MAX_UNITS = 20;
    /// <summary>
    /// This is multiplied by 10 when compared with piece heights, so over a path every piece whose
    /// height value is below 10 stays hidden.
    /// </summary>
    const float TILES_TO_START_OVER_PATHS = 1f;

    bool init;
    protected float supportHeight;
    protected int maxUnits;

    /// <summary>
    /// Position at the last update; Update compares against it so pieces are repositioned only
    /// after a move.
    /// </summary>
    Vector3 currentPosition = Vector3.zero;

    protected bool active = true;

    protected List<GameObject> units = new List<GameObject>();
    
    public void Awake()
    {
        if (init) return;

        // Pieces cover the wooden coaster's maximum height times 10, divided by one piece's
        // rendered height, plus one. For example, maxHeight 4 with 3-unit pieces gives 13 + 1 = 14
        // pieces.
        var height = CoasterDatabase.CoasterLimitationsDatabase[CoasterTypeEnum.Wooden].maxHeight * 10;

        supportHeight = support.GetComponentInChildren<Renderer>().bounds.size.y;
        maxUnits = (int)(height / supportHeight) + 1;

        for(int i = 1; i <= maxUnits; i++)
        {
            var u = Instantiate(support);
            u.transform.position = transform.position + supportHeight * Vector3.down;
            u.transform.rotation = transform.rotation;
            u.transform.parent = this.transform;
            units.Add(u);
            u.SetActive(false);
        }

        init = true;
    }

    /// <summary>
    /// Fast generation of posts.
    /// </summary>
    public void FastGenerate()
    {
        if (init)
        {
            SpecificUpdate();
            return;
        }

        var height = CoasterDatabase.CoasterLimitationsDatabase[CoasterTypeEnum.Wooden].maxHeight * 10;

        supportHeight = support.GetComponentInChildren<Renderer>().bounds.size.y;
        // The piece count here omits the extra piece that Awake adds.
        maxUnits = (int)(height / supportHeight);

        var newPos = transform.position;
        currentPosition = newPos;
        // Number of pieces that fit below the current height: with 2-unit pieces at y = 7 this is
        // 3, so only pieces i = 1 and 2 can show.
        int unit = (int)(currentPosition.y / supportHeight);

        var canPlaceTest = CanPlacePost(newPos);

        // MinValue means no station clearance applies; an entity with neither kind of station data
        // leaves it this way.
        float stationHeight = float.MinValue;

        if (canPlaceTest == CanPlaceTest.OnEntity)
        {
            var world = ParkManager.currentParkManager.GetWorld();
            //Check if the entity is a station
            var block = world.GetBlockAtPosition(newPos);

            if(block.ParkEntity.parkEntityData is BaseParkEntityData)
            {
                stationHeight = ((BaseParkEntityData)block.ParkEntity.parkEntityData).height * 10;
            }else if((block.ParkEntity.parkEntityData is BYOCoasterData)  && block.ParkEntity.construction.GetBrick<CoasterBrick>() != null)
            {
                stationHeight = block.ParkEntity.construction.GetBrick<CoasterBrick>().GetCoasterStationData().height * 10;
            }
        }else if(canPlaceTest == CanPlaceTest.NoPark)
        {
            // With no block, the clearance is infinite, so every piece stays hidden.
            stationHeight = float.MaxValue;
        }        

        for (int i = 1; i <= maxUnits; i++)
        {
            var u = Instantiate(support);            
            u.transform.parent = this.transform;
            units.Add(u);

            //Reset height
            newPos.y = 0f;

            // Pieces stack upward from y = 0 at this x/z, not from the object's own height.
            u.transform.position = newPos + supportHeight * i * Vector3.up;
            u.transform.rotation = transform.rotation;

            // NoPark (-2) and OnEntity (-1) both compare below OnPath (0), so both use the station
            // clearance, while Free skips both checks.
            if(canPlaceTest< CanPlaceTest.OnPath)
            {
                if(i * supportHeight < stationHeight)
                {
                    u.SetActive(false);
                    continue;
                }
            }else if(canPlaceTest == CanPlaceTest.OnPath)
            {
                if(i * supportHeight < TILES_TO_START_OVER_PATHS * 10)
                {
                    u.SetActive(false);
                    continue;
                }
            }

            if(i < unit)
            {
                u.SetActive(true);
            }
            else
            {
                u.SetActive(false);
            }
        }

        init = true;
    }

    /// <summary>
    /// Used to not regenerate, just update visibility os the pole pieces
    /// </summary>
    public void SpecificUpdate()
    {
        if (support == null) return;

        var newPos = transform.position;

        currentPosition = newPos;

        // At ground level the pieces are left as they are; currentPosition is already updated, so
        // Update will not retry until the object moves.
        if (currentPosition.y == 0)
        {
            return;
        }

        // The piece height is floored and the object's height ceiled before dividing, so y = 7
        // with 2-unit pieces gives 3 and shows indices 0 to 2.
        float supportHeight = Mathf.FloorToInt(support.GetComponentInChildren<Renderer>().bounds.size.y);
        int unit = (int)(Mathf.CeilToInt(currentPosition.y) / supportHeight);

        var canPlaceTest = CanPlacePost(newPos);

        float stationHeight = float.MinValue;

        if (canPlaceTest == CanPlaceTest.OnEntity)
        {
            var world = ParkManager.currentParkManager.GetWorld();
            var block = world.GetBlockAtPosition(newPos);

            if (block.ParkEntity.parkEntityData is BaseParkEntityData)
            {
                stationHeight = ((BaseParkEntityData)block.ParkEntity.parkEntityData).height * 10;
            }
            else if ((block.ParkEntity.parkEntityData is BYOCoasterData) && block.ParkEntity.construction.GetBrick<CoasterBrick>() != null)
            {
                stationHeight = block.ParkEntity.construction.GetBrick<CoasterBrick>().GetCoasterStationData().height * 10;
            }
        }else if(canPlaceTest == CanPlaceTest.NoPark)
        {
            stationHeight = float.MaxValue;
        }

        // This reuses the first maxUnits pieces, so units must already hold that many, from Awake
        // or FastGenerate. Indices start at 0, which puts the first piece at ground level.
        for (int i = 0; i < maxUnits; i++)
        {
            var u = units[i];
            newPos.y = 0f;

            u.transform.position = newPos + supportHeight * i * Vector3.up;
            u.transform.rotation = transform.rotation;

            if (canPlaceTest < CanPlaceTest.OnPath)
            {
                if (i * supportHeight < stationHeight)
                {
                    units[i].SetActive(false);
                    continue;
                }
            }
            else if (canPlaceTest == CanPlaceTest.OnPath)
            {
                if (i * supportHeight < TILES_TO_START_OVER_PATHS * 10)
                {
                    units[i].SetActive(false);
                    continue;
                }
            }

            if (i < unit)
            {
                u.SetActive(true);
            }
            else
            {
                u.SetActive(false);
            }
        }
    }    

    /// <summary>
    /// Reeneration of the wooden posts.
    /// </summary>
    public void Update()
    {
        if(this.transform.position != currentPosition)
            SpecificUpdate();
    }

    public void Show(bool show)
    {
        active = show;
        gameObject.SetActive(show);
    }    

    /// <summary>
    /// Counts pieces active in the hierarchy, so it returns 0 while Show(false) has deactivated
    /// this object.
    /// </summary>
    public int MeshesCount()
    {
        int meshes = 0;
        int count = units.Count;
        for(int i = 0; i < count; i++)
        {
            if (units[i].activeInHierarchy) meshes++;
        }
        return meshes;
    }

    public List<GameObject> Units
    {
        get
        {
            return units;
        }
    }

    protected enum CanPlaceTest
    {
        NoPark = -2,
        OnEntity,
        OnPath,
        Free
    }

    /// <summary>
    /// The path texture is checked before the entity, so a path block that also holds an entity
    /// counts as OnPath; a null block gives NoPark.
    /// </summary>
    protected CanPlaceTest CanPlacePost(Vector3 position)
    {
        var world = ParkManager.currentParkManager.GetWorld();
        var block = world.GetBlockAtPosition(position);
        if (block == null)
            return CanPlaceTest.NoPark;
        if (block.IsUsingPathTexture())
            return CanPlaceTest.OnPath;
        if (block.ParkEntity != null)
            return CanPlaceTest.OnEntity;
        return CanPlaceTest.Free;
    }
}
