/*
 * Builds a width-by-height grid of WorldBlock objects from the scenario's level size, links every
 * block to its neighbours, and picks the middle block of the bottom row as the park entrance.
 * Editing calls change blocks, refresh their park tiles, recheck how nearby park entities connect
 * to paths, and update the sight lists that peeps use. A dictionary of walkable path blocks feeds
 * pathfinding, and RecalculatePathConnections walks outward from the entrance to flag which path
 * blocks can be reached. InitializeParkTilesAndProps must run after construction: it creates the
 * ground and then loads the save, and only after that load is SaveWorld allowed. Path props are
 * rebuilt by a coroutine that scans columns and then rows, and saves are put off by one frame so
 * that several edits produce a single write.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Copper;
using Copper.Utils;

using Evrivik.RCTM.Core.AI;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.L10N;

/// <summary>
/// Blocks are stored as worldBlocks[x][y], with x running over the width and y over the height.
/// Grid index (i, j) maps to world space at 10 units per block, with the grid centred on the
/// origin.
/// </summary>
public class World
{
    #region Private Attributes

    /// <summary>
    /// Resource paths for the tiler prefab. InitializeParkTilesAndProps picks one of them by game
    /// mode.
    /// </summary>
    private static readonly string PARK_TILER_PATH  = "Environment/ParkTiler";
    private static readonly string SCENARIO_PARK_TILER_PATH  = "Environment/ScenarioParkTiler";
    private static readonly string WATER_PARK_TILER_PATH  = "Environment/WaterParkTiler";

    /// <summary>
    /// Owns the ground meshes and park tiles. It is handed the block grid when tiles are linked and
    /// refreshed.
    /// </summary>
    private WorldGround worldGround;

    private WorldBlock[][] worldBlocks;

    /// <summary>
    /// Set once from the scenario in the constructor. Every bounds check in this class compares
    /// against these two sizes.
    /// </summary>
    private int worldWidthSize;
    private int worldHeightSize;
    /// <summary>
    /// Number of blocks in the grid, that is width times height.
    /// </summary>
    private int worldGridSize;

    /// <summary>
    /// Set in GenerateWorld to block (width / 2, 0). RecalculatePathConnections always starts its
    /// search from this block.
    /// </summary>
    private WorldBlock entranceBlock;

    /// <summary>
    /// Axis-aligned world-space bounds computed once by InitWorldBB2D.
    /// </summary>
    private Bbox2_s worldBorder;

    private PathPropManager pathPropManager;

    /// <summary>
    /// Every walkable path block, keyed by the block's index (its grid coordinates). It is rebuilt
    /// in full by FindAllPathFindingBlocks and changed in place by UpdatePathFindingBlocks.
    /// </summary>
    private Dictionary<Point, WorldBlock> pathFindingBlocks = new Dictionary<Point, WorldBlock>();

    // This property is used to check when we pass from invalid place to any block
    private bool lastInvalid;

    #endregion

    #region Constructors

    /// <summary>
    /// Order matters here: the jagged array must exist before GenerateWorld fills it.
    /// PathPropManager is created last, so nothing that GenerateWorld calls may touch path props.
    /// </summary>
    public World(WorldGround worldGround)
    {
        this.worldGround = worldGround;

        worldWidthSize = ScenarioManager.Instance.GetLevelWidth();
        worldHeightSize = ScenarioManager.Instance.GetLevelHeight();

        worldGridSize = worldWidthSize * worldHeightSize;

        // One inner array per column, each with worldHeightSize entries.
        worldBlocks = new WorldBlock[worldWidthSize][];

        for (int i = 0; i < worldBlocks.Length; i++)
        {
            worldBlocks[i] = new WorldBlock[worldHeightSize];
        }

        InitWorldBB2D();

        GenerateWorld();

        pathPropManager = new PathPropManager(
            worldWidthSize,
            worldHeightSize
        );
    }
    #endregion

    #region Public Methods

    public int WorldWidthSize
    {
        get { return worldWidthSize; }
    }

    public int WorldHeightSize
    {
        get { return worldHeightSize; }
    }

    public int WorldGridSize
    {
        get { return worldGridSize; }
    }

    public WorldBlock EntranceBlock
    {
        get { return entranceBlock; }
    }

    /// <summary>
    /// Grid lookup that returns null instead of throwing when either index lies outside the grid,
    /// so callers can probe the cells beyond the edge.
    /// </summary>
    public WorldBlock this[int i,int j]
    {
        get {
            if ( i < 0 || j < 0
              || i >= worldWidthSize || j >= worldHeightSize)
                return null;

            return worldBlocks[i][j];
        }
    }

    /// <summary>
    /// Generates the whole world.
    /// </summary>
    protected void GenerateWorld()
    {
        // Clears every slot first, so the neighbour wiring below never sees a block left from an
        // earlier run.
        for (int i = 0; i < worldWidthSize; i++)
        {
            for (int j = 0; j < worldHeightSize ; j++)
            {
                worldBlocks[i][j] = null;
            }
        }

        // Each block is 10 units square. The offset centres the grid on 0: with width 4, xModifier
        // is -15, so columns 0 to 3 get x values -15, -5, 5 and 15.
        int gridSize = 10;
        int xModifier = 5 - worldWidthSize * 5;
        int yModifier = 5 - worldHeightSize * 5;

        for (int i = 0; i < worldWidthSize; i++)
        {
            int currentX = gridSize * i + xModifier;
            for (int j = 0; j < worldHeightSize; j++)
            {
                WorldBlock currentBlock = new WorldBlock(
                                                         new Point(currentX, j * gridSize + yModifier),
                                                         new Point(gridSize, gridSize),
                                                         new Point(i, j)
                                                    );

                // Block (0,0) has no block created before it, so it gets no directional links.
                if (i == 0 && j == 0) { }
                else
                {
                    // The loops fill columns in order (i outer, j inner), so the blocks at j-1 and
                    // i-1 already exist. Each pair is linked in both directions with the grid size
                    // as the step.
                    if(j > 0)
                    {
                        currentBlock.AddNeighbor(worldBlocks[i][j - 1], gridSize, "South");
                        worldBlocks[i][j - 1].AddNeighbor(currentBlock, gridSize, "North");
                    }
                    if (i > 0)
                    {
                        currentBlock.AddNeighbor(worldBlocks[i - 1][j], gridSize, "West");
                        worldBlocks[i - 1][j].AddNeighbor(currentBlock, gridSize, "East");


                    }
                }
                worldBlocks[i][j] = currentBlock;
            }
        }

        int maxI = (worldWidthSize - 1);
        int maxJ = (worldHeightSize - 1);

        //set neightbors for each block
        for (int i = 0; i < worldWidthSize; i++)
        {
            for (int j = 0; j < worldHeightSize; j++)
            {
                // Eight-slot neighbour table in clockwise order starting at upper-left, where "up"
                // means j+1: 0 upper-left, 1 up, 2 upper-right, 3 right, 4 lower-right, 5 down, 6
                // lower-left, 7 left. Slots that would fall off the grid stay null.
                WorldBlock[] neighbours = new WorldBlock[8];

                if (i > 0 && j < maxJ) { neighbours[0] = worldBlocks[i - 1][j + 1]; } //UpperLeft
                else { neighbours[0] = null; }


                if (j < maxJ) { neighbours[1] = worldBlocks[i][j + 1]; } //Up
                else { neighbours[1] = null; }


                if (j < maxJ && i < maxI) { neighbours[2] = worldBlocks[i + 1][j + 1]; } //UpperRight
                else { neighbours[2] = null; }


                if (i < maxI) { neighbours[3] = worldBlocks[i + 1][j]; } //Right
                else { neighbours[3] = null; }


                if (j > 0 && i < maxI) { neighbours[4] = worldBlocks[i + 1][j - 1]; } //LowerRight
                else { neighbours[4] = null; }


                if (j > 0) { neighbours[5] = worldBlocks[i][j - 1]; } //Low
                else { neighbours[5] = null; }

                if (i > 0 && j > 0) neighbours[6] = worldBlocks[i - 1][j - 1]; //LowerLeft
                else neighbours[6] = null;

                if (i > 0) neighbours[7] = worldBlocks[(i - 1)][j]; //Left
                else neighbours[7] = null;

                worldBlocks[i][j].SetNeighbours(neighbours);
            }
        }

        // With width 4 the entrance is block (2,0); with width 5 it is also (2,0), because of
        // integer division.
        entranceBlock = worldBlocks[worldWidthSize / 2][0];

        // Both steps run at generation time, so the pathfinding set and the entrance-connected
        // flags hold from the moment the world is built.
        FindAllPathFindingBlocks();

        RecalculatePathConnections();
    }

    public Bbox2_s GetWorldBounds()
    {
        return worldBorder;
    }

    /// <summary>
    /// Inverse of the layout in GenerateWorld, and it expects a position already scaled to world
    /// units. With width 4, x = -15 gives (-20/10) + 2 = 0 and x = 15 gives 1 + 2 = 3. The i and j
    /// values are written even when the result is false.
    /// </summary>
    protected bool GetBlockIndexFromPosition(UnityEngine.Vector3 position, ref int i, ref int j)
    {
        // position is the one that is scaled
        i = Mathf.RoundToInt((position.x - 5f) / 10f + worldWidthSize / 2);
        j = Mathf.RoundToInt((position.z - 5f) / 10f + worldHeightSize / 2);

        // Reject out of range block indexes
        if (i >= worldWidthSize || j >= worldHeightSize || i < 0 || j < 0)
        {
            return false;
        }

        return true;
    }
    /// <summary>
    /// Returns the block at position.
    /// </summary>
    /// <returns>The block at position.</returns>
    /// <param name="position">Position.</param>
    public WorldBlock GetBlockAtPosition(UnityEngine.Vector3 position)
    {
        int i = -1, j = -1;

        // Any position outside the grid gives null.
        if(!GetBlockIndexFromPosition(position, ref i, ref j)) 
        {
            return null;
        }

        return worldBlocks[i][j];
    }

    /// <summary>
    /// Sets the tile type at position.
    /// Be aware in this method we have check for each position scaled with GridScale.
    /// </summary>
    /// <param name="position">Position scaled.</param>
    public void SetBlockTileType(UnityEngine.Vector3 position, ParkConstants.TileTextureType tileType, int pathTypeID = 1, bool canAddMorePath = true)
    {
        // Positions that map outside the grid return at once and leave lastInvalid unchanged.
        int i = -1, j = -1;

        if(!GetBlockIndexFromPosition(position, ref i, ref j)) 
        {
            return;
        }

        WorldBlock worldBlock = worldBlocks[i][j];

        if (worldBlock != null)
        {
            // Painting grass undoes one layer per call. A fenced block loses only its fence, and a
            // second stroke is needed to turn the path under it back to grass.
            if (tileType == ParkConstants.TileTextureType.Grass)
            {
                #region Grass

                // Turning a path into grass also drops its own path prop and lets neighbouring
                // entities recheck their path connection, because they may have lost their access.
                if (worldBlock.HasFence())
                {
                    worldBlock.SetFence(Fence.NO_FENCE, true);
                }
                else if (worldBlock.IsUsingPathTexture() && worldBlock.CanPlaceGrassOn())
                {
                    worldBlock.SetAsGrass();

                    // the 'current' tile is now a grass
                    pathPropManager.RemovePathProp(i, j);

                    HashSet<ParkEntity> neighbours = worldBlock.GetNeighbouringParkEntities();

                    foreach (ParkEntity pe in neighbours)
                    {

                        pe.CheckConnectionToPath(this,forceUpdate:false, applyVisualState:true);
                    }

                    worldBlock.UpdateParkTile(true);
                }

                // Play Remove Path Sound
                if(SystemManager.IsPlayingWaterPark()) {
                    // The grass or sand sound plays whenever grass is painted on a block, even if
                    // the block did not change.
                    SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.WaterParkSandPlacing);
                } else {
                    SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.GrassPlacing);
                }
                #endregion
            }
            else if (tileType == ParkConstants.TileTextureType.Path)
            {
                #region Path

                // check if position is valid for path By Tile
                if (!worldBlock.CanPlacePathOn() || !canAddMorePath)
                {
                    // lastInvalid makes the invalid sound play only once while the cursor stays on
                    // invalid blocks. Any call that reaches the end of the method clears it again.
                    if (!lastInvalid) SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.InvalidPlacing);
                    lastInvalid = true;
                    return;
                }

                // position valid for path, mark for ground placement
                if (worldBlock.IsUsingGrassTexture() || (worldBlock.IsUsingPathTexture() && worldBlock.GetPathID() != pathTypeID))
                {
                    // Only grass, or a path of a different type, is converted. Repainting a path
                    // with its own type does nothing and plays no sound.
                    worldBlock.SetAsPath(pathTypeID);

                    // remove neighbouring path props
                    if (i >= 1) pathPropManager.RemovePathProp(i - 1, j);
                    // Props on the four orthogonal neighbours are removed because their tile shape
                    // may change now that this block joined the path.
                    if (i + 1 < worldWidthSize) pathPropManager.RemovePathProp(i + 1, j);

                    if (j >= 1) pathPropManager.RemovePathProp(i, j - 1);
                    if (j + 1 < worldHeightSize) pathPropManager.RemovePathProp(i, j + 1);

                    // A new path was created, need to check entity connected with the path
                    HashSet<ParkEntity> neighbours = worldBlock.GetNeighbouringParkEntities();
                    foreach (ParkEntity pe in neighbours)
                    {
                        pe.CheckConnectionToPath(this, forceUpdate:false, applyVisualState:true);
                    }

                    // Play Path Placing Sound
                    if(SystemManager.IsPlayingWaterPark()) {
                        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.WaterParkPathPlacing);
                    } else {
                        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PathPlacing);
                    }

                    worldBlock.UpdateParkTile(true);
                }
                #endregion
            }
        }
        // Reached by every call that did not return early, so the next invalid placement plays its
        // sound again.
        lastInvalid = false;
    }

    public void SetFenceType(UnityEngine.Vector3 position, int fenceTypeID)
    {
        // DONT_DRAW_ID returns before the bounds check and leaves lastInvalid as it was.
        if (fenceTypeID == Fence.DONT_DRAW_ID) {
            return;
        }
        
        int i = -1, j = -1;

        if (!GetBlockIndexFromPosition(position, ref i, ref j))
        {
            return;
        }

        WorldBlock worldBlock = worldBlocks[i][j];
        if (worldBlock != null)
        {
            // position valid for path, mark for ground placement
            if (!worldBlock.CanPlaceFenceOn())
            {
                if (!lastInvalid) SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.InvalidPlacing);
                lastInvalid = true;
                return;
            }

            // Play Path Placing Sound
            if(SystemManager.IsPlayingWaterPark()) {
                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.WaterParkPathPlacing);
            } else {
                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PathPlacing);
            }

            // The fence is set only after CanPlaceFenceOn passed and the sound played.
            worldBlock.SetFence(fenceTypeID, true);
        }
        lastInvalid = false;
    }

    public void AddParkEntityFromSavedData(Point position, ParkEntity parkEntity) {
        AddParkEntity(position, parkEntity, isNewEntity: false);
    }

    public void AddParkEntity(Point position, ParkEntity parkEntity) {
        AddParkEntity(position, parkEntity, isNewEntity: true);
    }

    /// <summary>
    /// Shared by the new-entity and loaded-entity paths. The footprint is not bounds-checked, so
    /// the caller must already have checked the area, for example through AreTilesAvailable.
    /// PositionInGrid is set first because the sizing and connection checks below may read it.
    /// </summary>
    private void AddParkEntity(Point position, ParkEntity parkEntity, bool isNewEntity) {
        parkEntity.PositionInGrid = position;
        Point parkEntitySize = parkEntity.GetCurrentSizing();

        List<WorldBlock> modifiedBlocks = new List<WorldBlock>();
        
        bool flag;
        // For compound entities the mask follows the current rotation. A false cell belongs to the
        // footprint rectangle but is not occupied.
        bool[][] compoundComposition = null;
        if(parkEntity.CompoundCompositionData != null) {
            compoundComposition = parkEntity.CompoundCompositionData.GetCompoundComposition(parkEntity.GetRotation());
        }

        // update blocks that are directly occupied by the entity
        for (int i = 0; i < parkEntitySize.x; i++)
        {
            for (int j = 0; j < parkEntitySize.y; j++)
            {
                int worldPosX = position.x + i;
                int worldPosY = position.y + j;

                flag = false;
                if(compoundComposition != null) {
                    if(!compoundComposition[i][j]) {
                        flag = true;
                    }
                }

                // Masked-out cells do not get the entity, but they are still added to
                // modifiedBlocks so their tiles are redrawn.
                if(!flag) {
                    worldBlocks[worldPosX][worldPosY].SetEntity(parkEntity);
                }
                modifiedBlocks.Add(worldBlocks[worldPosX][worldPosY]);
            }
        }

        // Loaded entities force a connection update without changing visuals. New entities do the
        // reverse and show their connected or disconnected state at once.
        parkEntity.CheckConnectionToPath(this, forceUpdate: !isNewEntity, applyVisualState: isNewEntity);

        // update blocks that share neighboring ParkTiles (need update because of shadow)
        modifiedBlocks.AddRange(GetBlockNeighbours(position, parkEntitySize));

        // make sure ParkTiles are up to date
        for (int i = 0; i < modifiedBlocks.Count; i++)
        {
            // Covers the footprint and the one-block ring around it, since the tiles next to the
            // entity change their shadow.
            modifiedBlocks[i].UpdateParkTile(false);
        }

        // Props, stations and utilities other than bathrooms are never added to sight lists. Every
        // other entity is registered with each block within peep knowledge range around its
        // footprint.
        if (parkEntity.parkEntityData.cardType != Evrivik.RCTM.GeneratedEnums.CardTypeEnum.Prop
            && parkEntity.parkEntityData.cardType != Evrivik.RCTM.GeneratedEnums.CardTypeEnum.Station
            && (
            parkEntity.parkEntityData.cardType != Evrivik.RCTM.GeneratedEnums.CardTypeEnum.Utilities
            || parkEntity.parkEntityData is BathroomData                   
            )) {
                    List<WorldBlock> affectedBlocks = GetWorldBlocks(position, parkEntity.GetCurrentSizing(), SimulationParameters.GetPeepParkKnowledge());

                    for (int i = 0; i < affectedBlocks.Count; i++)
                    {
                        affectedBlocks[i].AddToSightList(parkEntity, isNewEntity);
                    }
        }
        
        // Props are rebuilt only for entities placed during play, not while loading and not in
        // editor mode.
        if(isNewEntity && ParkEditor.GetCurrentParkState() != ParkEditor.ParkState.EditorMode) {
            PlacePathProps();
        }
    }

    public void RemoveParkEntity(Point position, ParkConstants.RotationAngleMultiplier rotationAngleMultiplier, ParkEntity parkEntity)
    {
        List<WorldBlock> modifiedBlocks = new List<WorldBlock>();
        // The size comes from the rotation passed in rather than the entity's current one, so
        // removal covers the footprint the entity was placed with.
        int horizontalSize = parkEntity.GetHorizontalSize(rotationAngleMultiplier);
        int verticalSize = parkEntity.GetVerticalSize(rotationAngleMultiplier);
        
        bool flag;
        bool[][] compoundComposition = null;
        if(parkEntity.CompoundCompositionData != null) {
            compoundComposition = parkEntity.CompoundCompositionData.GetCompoundComposition(rotationAngleMultiplier);
        }      

        // update blocks that are directly occupied by the entity
        for (int i = 0; i < horizontalSize; i++)
        {
            for (int j = 0; j < verticalSize; j++)
            {
                int worldPosX = position.x + i;
                int worldPosY = position.y + j;
                
                flag = false;
                if(compoundComposition != null) {
                    if(!compoundComposition[i][j]) {
                        flag = true;
                    }
                }
                
                if(!flag) {
                    // Only cells the compound mask marks as occupied are reset. Masked-out cells
                    // are left alone but still redrawn.
                    worldBlocks[worldPosX][worldPosY].Reset();
                }
                modifiedBlocks.Add(worldBlocks[worldPosX][worldPosY]);
            }
        }

        Point entitySize = new Point(horizontalSize, verticalSize);

        // update blocks that share neighboring ParkTiles (need update because of shadow)
        modifiedBlocks.AddRange(GetBlockNeighbours(position, entitySize));

        // make sure ParkTiles are up to date
        for (int i = 0; i < modifiedBlocks.Count; i++)
        {
            modifiedBlocks[i].UpdateParkTile(false);
        }

        // Unlike AddParkEntity, removal goes through every block in range for every entity type,
        // whatever its card type.
        List<WorldBlock> affectedBlocks = GetWorldBlocks(position, entitySize, SimulationParameters.GetPeepParkKnowledge());

        for (int i = 0; i < affectedBlocks.Count; i++)
        {
            affectedBlocks[i].RemoveFromSightList(parkEntity);
        }
        
    }
    
    /// <summary>
    /// Collects the ring of blocks around a rectangle, skipping sides at the grid edge. Corners
    /// come with the y-1 and y+size rows. Example: at (2,3) with size (2,1) in a large grid, the
    /// y-1 row gives (2,2),(3,2),(1,2),(4,2), the y+size row gives (2,4),(3,4),(1,4),(4,4), and the
    /// sides add (1,3) and (4,3), ten blocks in all.
    /// </summary>
    protected List<WorldBlock> GetBlockNeighbours(Point position, Point size) {
        List<WorldBlock> neighbours = new List<WorldBlock>();

        // Only the upper edges are tested against the grid size, and the lower edges against 0.
        bool hasLeftNeighbours = position.x > 0;
        bool hasRightNeighbours = position.x + size.x < worldWidthSize;
        bool hasTopNeighbours = position.y > 0;
        bool hasBottomNeighbours = position.y + size.y < worldHeightSize;

        if (hasTopNeighbours)
        {
            int y = position.y - 1;
            for (int i = 0; i < size.x; i++)
            {
                neighbours.Add(worldBlocks[position.x + i][y]);
            }
            if (hasLeftNeighbours)
                neighbours.Add(worldBlocks[position.x - 1][y]);
            if (hasRightNeighbours)
                neighbours.Add(worldBlocks[position.x + size.x][y]);
        }

        if (hasBottomNeighbours)
        {
            int y = position.y + size.y;
            for (int i = 0; i < size.x; i++)
            {
                neighbours.Add(worldBlocks[position.x + i][y]);
            }
            if (hasLeftNeighbours)
                neighbours.Add(worldBlocks[position.x - 1][y]);
            if (hasRightNeighbours)
                neighbours.Add(worldBlocks[position.x + size.x][y]);
        }

        if (hasLeftNeighbours)
        {
            int x = position.x - 1;
            for (int i = 0; i < size.y; i++)
            {
                neighbours.Add(worldBlocks[x][position.y + i]);
            }
        }

        if (hasRightNeighbours)
        {
            int x = position.x + size.x;
            for (int i = 0; i < size.y; i++)
            {
                neighbours.Add(worldBlocks[x][position.y + i]);
            }
        }

        return neighbours;
    }

    /// <summary>
    /// This is used for park building and removing
    /// </summary>
    /// <returns><c>true</c>, if tiles are available, <c>false</c> otherwise.</returns>
    /// <param name="blockSize">Block size.</param>
    /// <param name="position">Position.</param>
    public bool AreTilesAvailable(Point blockSize, Point position)
    {
        // A simple test: any occupied block or walkable path fails, and so does running past the
        // right or top edge. Negative coordinates, fences and locks are not checked here.
        for (int i = 0; i < blockSize.x; i++)
        {
            for (int j = 0; j < blockSize.y; j++)
            {
                int x = position.x + i;
                int y = position.y + j;

                if (x >= worldWidthSize)
                {
                    return false;
                }
                if (y >= worldHeightSize)
                {
                    return false;
                }
                if (worldBlocks[x][y].ParkEntity != null || worldBlocks[x][y].IsWalkablePath())
                {
                    return false;
                }
            }
        }

        return true;
    }
                    
    /// <summary>
    /// Check if the ParkEntity, on Editor mode, can be place in the world by rotating it
    /// </summary>
    public bool AreTilesAvailable(ParkEntity peObject, Point position, out bool[][] availableTiles)
    {
        // Unlike the simpler overload, this one never stops early. It fills a per-cell mask so the
        // editor can show which cells block placement, and returns false if any cell does.
        Point blockSize = peObject.GetCurrentSizing();
        bool result = true;

        availableTiles = new bool[blockSize.x][];
        bool flag;
        bool[][] compoundComposition = null;
        if(peObject.CompoundCompositionData != null) {
            compoundComposition = peObject.CompoundCompositionData.GetCompoundComposition(peObject.GetRotation());
        }

        for (int i = 0; i < blockSize.x; i++)
        {
            availableTiles[i] = new bool[blockSize.y];

            for (int j = 0; j < blockSize.y; j++)
            {
                // Each cell starts as available and is cleared only by one of the checks below.
                availableTiles[i][j] = true;

                int x = position.x + i;
                int y = position.y + j;
                flag = false;
                if(compoundComposition != null) {
                    if(!compoundComposition[i][j]) {
                        flag = true;
                    }
                }

                // A cell outside the grid always fails, even if the compound mask excludes it.
                if (x < 0 || x >= worldWidthSize || y < 0 || y >= worldHeightSize)
                {
                    availableTiles[i][j] = false;
                    result = false;
                }
                else
                {
                    WorldBlock worldBlock = worldBlocks[x][y];

                    // Blocks occupied by this same entity count as free, so an entity can be
                    // rotated or moved over its own footprint.
                    if (worldBlock.IsWalkablePath() || worldBlock.HasFence()
                        || worldBlock.IsLocked() || (worldBlock.ParkEntity != null && worldBlock.ParkEntity != peObject))
                    {
                        // Blocked cells that the compound mask excludes are ignored, since the
                        // entity will not occupy them.
                        if(!flag) {
                            availableTiles[i][j] = false;
                            result = false;
                        }
                    }
                }
            }
        }

        return result;
    }

    public bool IsTileAvailable(Point position)
    {
        // No bounds check. The position must be inside the grid, and only the lock state is
        // tested.
        WorldBlock worldBlock = worldBlocks[position.x][position.y];
        return !worldBlock.IsLocked();
    }

    public bool AreSafeTilesAvailable(ParkEntity peObject, Point position, out bool[][] safeTiles)
    {
        Point blockSize = peObject.GetCurrentSizing();
        bool result = true;

        // Builds a frame around the footprint, two blocks deep at both ends of the long axis and
        // one block deep along the sides. The long axis is x only when x is strictly larger, so
        // square entities take the second layout.
        int safeTilesWidth = blockSize.x > blockSize.y ? blockSize.x + 4 : blockSize.y + 4;
        int safeTilesHeight = blockSize.x > blockSize.y ? blockSize.y + 2 : blockSize.x + 2;

        // Wide layout, one row per x from position.x-2 to position.x+size.x+1. The two outer rows
        // at each end are full height. The inner rows hold two cells, one just below and one just
        // above the footprint. Example: size (3,1) at (10,10) gives rows for x 8 to 14; rows 0, 1,
        // 5 and 6 cover y 9 to 11, and rows 2 to 4 hold y 9 and 11.
        if (blockSize.x > blockSize.y) {
            safeTiles = new bool[safeTilesWidth][];
            safeTiles[0] = new bool[safeTilesHeight];
            safeTiles[1] = new bool[safeTilesHeight];

            int lastRow = safeTiles.Length - 2;

            for (int i = 2; i < lastRow; i++) {
                safeTiles[i] = new bool[2];
            }

            safeTiles[lastRow] = new bool[safeTilesHeight];
            safeTiles[lastRow + 1] = new bool[safeTilesHeight];
        }
        else {
            // Tall or square layout, one row per x from position.x-1 to position.x+size.x. The
            // first and last rows span y from position.y-2 to position.y+size.y+1. The inner rows
            // hold four cells, two below and two above the footprint. Example: size (1,2) at (5,5)
            // gives rows at x 4, 5 and 6; rows 0 and 2 cover y 3 to 8, and row 1 holds y 3, 4, 7
            // and 8.
            safeTiles = new bool[safeTilesHeight][];
            safeTiles[0] = new bool[safeTilesWidth];

            int lastRow = safeTiles.Length - 1;

            for (int i = 1; i < lastRow; i++) {
                safeTiles[i] = new bool[4];
            }

            safeTiles[lastRow] = new bool[safeTilesWidth];
        }

        int lengthI = safeTiles.Length;
        int lengthJ;

        for (int i = 0; i < lengthI; i++) {
            lengthJ = safeTiles[i].Length;
            for (int j = 0; j < lengthJ; j++) {
                safeTiles[i][j] = true;

                int x;
                int y;

                // Full rows have more than two entries, so they step y one by one. Two-entry rows
                // jump from position.y-1 straight to position.y+size.y.
                if (blockSize.x > blockSize.y) {
                    x = position.x + i - 2;
                    y = lengthJ > 2 ? position.y + j -1 : position.y + j * blockSize.y + (j -1);
                }
                else {
                    // In four-entry rows, j 0 and 1 map to the two blocks below the footprint, and
                    // j 2 and 3 to the two above it.
                    x = position.x + i - 1;
                    y = lengthJ > 4 || j <= 1 ? position.y + j - 2 : position.y + blockSize.y + j - 2;
                }                

                // The footprint itself is never tested. A frame cell fails only when it is off the
                // grid or locked.
                if (x < 0 || x >= worldWidthSize || y < 0 || y >= worldHeightSize) {
                    safeTiles[i][j] = false;
                    result = false;
                }
                else {
                    WorldBlock worldBlock = worldBlocks[x][y];

                    if (worldBlock.IsLocked()) {
                        safeTiles[i][j] = false;
                        result = false;
                    }
                }
            }   
        }

        return result;
    }

    /// <summary>
    /// Calculate in which the ScenarioBlock the tile is placed
    /// </summary>
    /// <returns>The expansion slot index for the corresponding ScenarioBlock</returns>
    /// <param name="tilePosition">Tile position.</param>
    public int CalculateExpansionSlotIndex(Point tilePosition) 
    {
        // Expansion slots are 16-by-16 tile squares numbered row by row. With a level width of 64
        // there are 4 slots per row, so tile (20,35) falls in slot 1 + 2*4 = 9.
        int x = tilePosition.x / 16;
        int y = tilePosition.y / 16;

        return x + (y * (ScenarioManager.Instance.GetLevelWidth() / 16));
    }

    /// <summary>
    /// Returns percentage filled of a world.
    /// </summary>
    public int PercentageFilled()
    {
        // Counts tiles rather than entities. In a 4x4 world with 4 occupied blocks the result is
        // round(4/16*100) = 25.
        return Mathf.RoundToInt((OccupiedTilesAmount() / (worldWidthSize * (float)worldHeightSize)) * 100.00f);
    }

    /// <summary>
    /// How many tiles are filled?
    /// </summary>
    public int OccupiedTilesAmount()
    {
        // A block counts when an entity is assigned to it, so masked-out cells of a compound
        // entity are not counted.
        int amount = 0;
        for (int i = 0; i < worldBlocks.Length; i++)
        {
            for (int j = 0; j < worldBlocks[i].Length; j++)
            {
                if (worldBlocks[i][j].ParkEntity != null)
                {
                    amount++;
                }
            }
        }

        return amount;
    }

    /// <summary>
    /// How many tiles are empty?
    /// </summary>
    public int EmptyTilesAmount()
    {
        // Everything not counted by OccupiedTilesAmount.
        return (worldWidthSize * worldHeightSize) - OccupiedTilesAmount();
    }

    /// <summary>
    /// Method is the same as GetBlockAtPosition but bypasses scaling
    /// </summary>
    /// <returns>ParkEntity</returns>
    /// <param name="position">Position.</param>
    public ParkEntity CheckTile(Point position)
    {
        // Takes grid coordinates directly and returns null outside the grid.
        if (position.x >= worldWidthSize || position.x < 0 ||
            position.y >= worldHeightSize || position.y < 0)
        {
            return null;
        }

        return worldBlocks[position.x][position.y].ParkEntity;
    }

    public void FindAllPathFindingBlocks()
    {
        // Full rebuild that scans every block, which costs width times height.
        // UpdatePathFindingBlocks handles small changes.
        pathFindingBlocks.Clear();

        for (int i = 0; i < worldWidthSize; i++)
        for (int j = 0; j < worldHeightSize; j++)
        {
            if (worldBlocks[i][j].IsWalkablePath())
                pathFindingBlocks[worldBlocks[i][j].index] = worldBlocks[i][j];
        }
    }

    public void UpdatePathFindingBlocks(List<WorldBlock> addedBlocks, List<WorldBlock> removedBlocks)
    {
        // Removals run before additions, so a block in both lists ends up in the set if it is
        // walkable. Only user-editable blocks are removed, and each one loses its
        // entrance-connected flag.
        int removedBlocksCount = removedBlocks.Count;
        for (int i = 0; i < removedBlocksCount; i++)
        {
            WorldBlock worldBlock = removedBlocks[i];
            if (worldBlock.IsUserEditable())
            {
                worldBlock.ConnectedToEntrance = false;
                pathFindingBlocks.Remove((worldBlock).index);
            }
        }

        // Added blocks are kept only if they are walkable at the time of the call.
        int addedBlocksCount = addedBlocks.Count;
        for (int i = 0; i < addedBlocksCount; i++)
        {
            WorldBlock worldBlock = addedBlocks[i];
            if (worldBlock.IsWalkablePath())
            {
                pathFindingBlocks[worldBlock.index] = worldBlock;
            }
        }
    }

    public void UpdateAllFences()
    {
        // Refreshes the fence visuals of every block, used after a load.
        var length = this.worldBlocks.Length;

        for (int i = 0; i < length; i++)
        {
            for (int j = 0; j < worldBlocks[i].Length; j++)
            {
                worldBlocks[i][j].UpdateFence(false);
            }
        }
    }

    public Dictionary<Point, WorldBlock> GetPathFindingBlocks()
    {
        // Returns the dictionary itself, so changes made by the caller change this world's
        // pathfinding set.
        return pathFindingBlocks;
    }

    public List<WorldBlock> GetPathFindingBlocksAsList()
    {
        // A new list built from the current values on every call.
        return pathFindingBlocks.Values.ToList<WorldBlock>();
    }
    public int GetPathFindingBlocksCount()
    {
        return pathFindingBlocks.Count;
    }
    public List<WorldBlock> GetPathFindingBlocksConnected(WorldBlock origin)
    {
        List<WorldBlock> connectedBlocks = new List<WorldBlock>();
        // Runs a separate A* search from the origin to every other path block, so the cost grows
        // with the number of path blocks. The origin itself is never in the result.
        Pathfinder pathFinder = new Pathfinder();

        foreach (KeyValuePair<Point, WorldBlock> kvp in pathFindingBlocks)
        {
            WorldBlock worldBlock = kvp.Value;

            // skip origin
            if (worldBlock == origin) continue;
            if (pathFinder.AreNodesConnectedUsingAStar(origin, worldBlock))
            {
                connectedBlocks.Add(worldBlock);
            }
        }

        return connectedBlocks;
    }

    /// <summary>
    /// Free up memory.
    /// </summary>
    public void Dispose()
    {
        // A save still queued is written while the blocks are there.
        if (needLateSave)
        {
            // Clearing the flag means the LateSave coroutine already queued finds nothing to do
            // once the blocks are gone.
            needLateSave = false;
            SaveData<World, WorldSaveData>.CreateSaveDataObject(this).Save();
        }
        // After this the world cannot be used; any later grid access fails on the null array.
        worldBlocks = null;
        worldGround = null;

        pathPropManager = null;
    }
    #endregion

    #region Private Methods

    private void InitWorldBB2D() {
        // Half the block count times 10 units on each side of the origin. A 4x4 world gives bounds
        // from (-20,-20) to (20,20).
        int width = (worldWidthSize >> 1) * 10;
        int height = (worldHeightSize >> 1) * 10;

        Vector2 min = new Vector2(-width, -height);
        Vector2 max = new Vector2(width, height);

        worldBorder = new Bbox2_s(min, max);
    }

    public void InitializeParkTilesAndProps(bool isFriendly = false) {
        ParkTiler parkTiler = null;
        GameObject go = null;

		// Water park takes priority over scenario mode. When neither applies, go is still null and
		// the default tiler is loaded.
		if(SystemManager.IsPlayingWaterPark()){
            go = GameObject.Instantiate(Resources.Load(WATER_PARK_TILER_PATH)) as GameObject;
        }else if(SystemManager.IsPlayingScenario()) {
            go = GameObject.Instantiate(Resources.Load(SCENARIO_PARK_TILER_PATH)) as GameObject;
        }
        if (go == null) {
            go = GameObject.Instantiate(Resources.Load(PARK_TILER_PATH)) as GameObject;
        }
		                                   
		parkTiler = go.GetComponent<ParkTiler>();

        // Order matters: props are set up, the ground is built with the chosen tiler, tiles are
        // linked to blocks, the save is loaded to set block types, and finally all tiles are
        // refreshed to show the loaded state.
        pathPropManager.InitializePathProps();

        worldGround.CreateParkGround(parkTiler);

        worldGround.LinkAllParkTiles(worldBlocks);

        LoadWorld(isFriendly);

        worldGround.UpdateAllParkTiles(worldBlocks);
    }
    #endregion

    #region Path Props
    
    public void SetPropsVisibility(bool isVisible) {
        pathPropManager.SetPropsVisibility(isVisible);
    }
    
    /// <summary>
    /// Holds the running placement scan so a new request can stop it first.
    /// </summary>
    private IEnumerator pathPropPlacingCoroutine;
    /// <summary>
    /// Stopping the previous scan keeps two scans from adding props to the same tiles. All props
    /// are cleared and shown before the new scan starts.
    /// </summary>
    public void PlacePathProps() {
        if (pathPropPlacingCoroutine != null) {
            CoroutineRunner.StopCoroutine(pathPropPlacingCoroutine);
        }

        // Remove old path props
        pathPropManager.RemoveAllPathProps();
        pathPropManager.SetPropsVisibility(true);

        // Start async placing aso to avoid performance issues
        pathPropPlacingCoroutine = PlacePathPropsAsync();
        CoroutineRunner.RunCoroutine(pathPropPlacingCoroutine);
    }

    private IEnumerator PlacePathPropsAsync() {
        // Two passes follow: the first walks each column in increasing y, the second walks each
        // row in increasing x. Consecutive Straight tiles are paired, so in a run of five, tiles
        // 1-2 and 3-4 get props and the fifth gets none. After both passes, seasonal materials are
        // applied and the props are statically batched.
        const int framingInterval = 16;
        int straightTileCounter = 0;
        int straightFullTileCounter = 0;

        for (int i = 0; i < worldWidthSize; i++) {

            straightTileCounter = 0;
            straightFullTileCounter = 0;

            // Counters restart at each column, so runs never carry over from the previous column.
            for (int j = 0; j < worldHeightSize; j++) {
                var block = worldBlocks[i][j];

                // Empty tiles and entrance tiles break any run and are skipped before the yield
                // check.
                if (block.ParkTileTypeForPathProp == ParkConstants.TileTypeForPathProp.None 
                    || block.IsParkEntranceTile() ) {
                    straightTileCounter =  0;
                    straightFullTileCounter = 0;
                    continue;
                }

                // If current tile isn't straight, or straight full then reset the counter
                if (block.ParkTileTypeForPathProp == ParkConstants.TileTypeForPathProp.Straight) {
                        straightTileCounter++;
                        straightFullTileCounter = 0;
                }
                else {
                    straightTileCounter = 0;
                    // In the column pass only StraightFull tiles with an even orientation value
                    // count. Each of them gets first-tile props, and every second one in a row
                    // also gets second-tile props.
                    if (block.ParkTileTypeForPathProp == ParkConstants.TileTypeForPathProp.StraightFull) {
                        if ((int)block.ParkTileOrientation % 2 == 0) {
                            straightFullTileCounter ++;
                            pathPropManager.AddPathPropsToFirstStraightFullTile(i, j, block.Get2DPosition(), block.ParkTileOrientation);
                        }
                        else {
                            straightFullTileCounter = 0;
                        }
                    }
                    else {
                        straightFullTileCounter = 0;
                        // Tiles of any other prop type get their props here, and only in the
                        // column pass, so the row pass does not place them a second time.
                        pathPropManager.AddPathPropToTileForTileType( i, j, block.Get2DPosition(), block.ParkTileOrientation, block.ParkTileTypeForPathProp);
                    }
                }

                // Example: Straight tiles at j=3 and j=4 bring the counter to 2 at j=4, so block
                // (i,3) gets first-tile props and (i,4) second-tile props.
                if (straightTileCounter == 2 ) {
                    var previousBlock = worldBlocks[i][j-1];
                    pathPropManager.AddPathPropsToFirstStraightTile(i, j-1, previousBlock.Get2DPosition(), previousBlock.ParkTileOrientation);
                    pathPropManager.AddPathPropsToSecondStraightTile(i, j, block.Get2DPosition(), block.ParkTileOrientation);
                    straightTileCounter = 0;
                }

                if (straightFullTileCounter == 2) {
                    pathPropManager.AddPathPropsToSecondStraightFullTile(i, j, block.Get2DPosition(), block.ParkTileOrientation);
                    straightFullTileCounter = 0;
                }

                // Yields after a handled tile whose j is a multiple of 16, which spreads the
                // column pass over frames. The row pass below never yields.
                if ((j & (framingInterval-1)) == 0) {
                    yield return null;
                }
            }
        }

        // Mirrors the column pass along x. Here StraightFull tiles count only with an odd
        // orientation value, and other tile types just reset the counter.
        straightTileCounter = 0;
        straightFullTileCounter = 0;
        for (int j = 0; j < worldHeightSize; j++) {
            straightTileCounter = 0;
            straightFullTileCounter = 0;
            for (int i = 0; i < worldWidthSize; i++) {
                var block = worldBlocks[i][j];
                
                if (block.ParkTileTypeForPathProp == ParkConstants.TileTypeForPathProp.None
                    || block.IsParkEntranceTile() ) {
                    straightTileCounter =  0;
                    straightFullTileCounter = 0;
                    continue;
                }
                
                // If current tile isn't straight, or straight full then reset the counter
                if (block.ParkTileTypeForPathProp == ParkConstants.TileTypeForPathProp.Straight) {
                        straightTileCounter++;
                        straightFullTileCounter = 0;
                }
                else {
                    straightTileCounter = 0;
                    if (block.ParkTileTypeForPathProp == ParkConstants.TileTypeForPathProp.StraightFull) {
                        // Odd orientations count here, the ones the column pass skipped.
                        if ((int)block.ParkTileOrientation % 2 == 1) {
                            straightFullTileCounter ++;
                            pathPropManager.AddPathPropsToFirstStraightFullTile(i, j, block.Get2DPosition(), block.ParkTileOrientation);
                        }
                        else {
                            straightFullTileCounter = 0;
                        }
                    }
                    else {
                        straightFullTileCounter = 0;
                    }
                }

                if (straightTileCounter == 2 ) {
                    var previousBlock = worldBlocks[i-1][j];
                    pathPropManager.AddPathPropsToFirstStraightTile(i-1, j, previousBlock.Get2DPosition(), previousBlock.ParkTileOrientation);
                    pathPropManager.AddPathPropsToSecondStraightTile(i, j, block.Get2DPosition(), block.ParkTileOrientation);
                    straightTileCounter = 0;
                }

                if (straightFullTileCounter == 2) {
                    pathPropManager.AddPathPropsToSecondStraightFullTile(i, j, block.Get2DPosition(), block.ParkTileOrientation);
                    straightFullTileCounter = 0;
                }
            }
        }

        // Apply Seasonal on path props
        SeasonalManager.Instance.ApplySeasonalSpecificMaterialChanges();

        // don't need to call in Queue, since own iteration, wait for all to be placed
        pathPropManager.StaticBatch();
    }

    #endregion

    #region Save/Load World

    /// <summary>
    /// isLoaded turns true once LoadWorld starts; needLateSave is true while a save is waiting for
    /// LateSave or Dispose.
    /// </summary>
    bool isLoaded = false;
    bool needLateSave = false;
    /// <summary>
    /// Queues a save at the end of the frame
    /// </summary>
    public void SaveWorld()
    {
        // Saving before any load would write an empty world, so the game is closed with a
        // localized error instead.
        if (!isLoaded) {
            SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString("error_save_before_load"), info:"world:SaveWorld");
            return;
        }
        // if we have already queued a late save, do nothing
        if (needLateSave) return;

        // Further calls in the same frame return early, so many edits produce one save.
        needLateSave = true;
        CoroutineRunner.RunCoroutine(LateSave());
    }

    /// <summary>
    /// Method that executes at the end of the frame
    /// </summary>
    IEnumerator LateSave()
    {
        // The coroutine waits for one yield, so every change made before it resumes is in the
        // save.
        yield return null;

        // check to be sure something has not changed
        if (needLateSave)
        {
            // unset it for future saves
            needLateSave = false;
            
            SaveData<World, WorldSaveData>.CreateSaveDataObject(this).Save();
        }
    }

    public void LoadWorld(bool isFriendly = false) {

        // Set before any data is read, so saving is allowed even when no save data exists.
        isLoaded = true;

        WorldSaveData worldSaveData = (WorldSaveData)SaveData<World, WorldSaveData>.LoadSaveData(isFriendly);

        // With no save data the generated grid is kept and the pathfinding steps at the end are
        // skipped.
        if (worldSaveData == null)
        {
            return;
        }

        // A saved size of zero or less falls back to the current level size.
        int currentWidth = worldSaveData.worldWidthSize;
        if (currentWidth <= 0 ) {
            currentWidth = ScenarioManager.Instance.GetLevelWidth();
        }

        int currentHeight = worldSaveData.worldHeightSize;
        if (currentHeight <= 0 ) {
            currentHeight = ScenarioManager.Instance.GetLevelHeight();
        }

        for (int i = 0; i < currentWidth; i++)
        {
            for (int j = 0; j < currentHeight; j++)
            {
                // Save strings are read at i * height + j, one char per block; with a 4x4 world,
                // block (1,2) reads char 6. For a non-square save the saved width and height set
                // both the loop bounds and the stride, so they must agree with how the string was
                // written.
                int index = i * currentHeight + j;
                
                // Entrance tiles are always loaded as path. The type comes from the path info
                // string when present and is 1 otherwise.
                if (this[i,j].IsParkEntranceTile()) {
                    if (!string.IsNullOrEmpty(worldSaveData.worldBlockPathInfo)) {
                        var pathCharID = worldSaveData.worldBlockPathInfo[index];
                        int pathIntID = WorldSaveData.ConvertFenceIDCharToFenceIDInt(pathCharID);
                        this[i,j].SetAsPath(pathIntID);
                    }
                    else {
                        this[i,j].SetAsPath(1);
                    }
                }
                else {
                    // Block codes: '0' is grass or fence, '1' to '4' are paths with garbage levels
                    // 0 to 3, and any other char is grass.
                    switch (worldSaveData.worldBlockInfo[index])
                    {
                        case '0':
                            if (!string.IsNullOrEmpty(worldSaveData.worldBlockFenceInfo))
                            {
                                var fenceCharID = worldSaveData.worldBlockFenceInfo[index];
                                int fenceIntID = WorldSaveData.ConvertFenceIDCharToFenceIDInt(fenceCharID);
                                // A real fence replaces the grass step through the break. NO_FENCE
                                // or a missing fence string falls through to SetAsGrass.
                                if (fenceIntID != Fence.NO_FENCE)
                                {
                                    this[i, j].SetFence(fenceIntID, false);
                                    break;
                                }
                            }
                            this[i,j].SetAsGrass();
                        break;
                        case '1':
                            int pathTypeID = GetPathId(worldSaveData, index, i, j);
                            this[i,j].SetAsPath(pathTypeID);
                            this[i,j].SetGarbageLevel(0, false);
                        break;
                        case '2':
                            int pathTypeID2 = GetPathId(worldSaveData, index, i, j);
                            this[i,j].SetAsPath(pathTypeID2);
                            this[i,j].SetGarbageLevel(1, false);
                        break;
                        case '3':
                            int pathTypeID3 = GetPathId(worldSaveData, index, i, j);
                            this[i,j].SetAsPath(pathTypeID3);
                            this[i,j].SetGarbageLevel(2, false);
                        break;
                        case '4':
                            int pathTypeID4 = GetPathId(worldSaveData, index, i, j);
                            this[i,j].SetAsPath(pathTypeID4);
                            this[i,j].SetGarbageLevel(3, false);
                        break;
                        default:
                            // Grass
                            this[i,j].SetAsGrass();
                        break;
                    }
                }
                
            }
        }

        // Blocks changed without the incremental updates, so the path set, fences and entrance
        // flags are all rebuilt from the grid.
        FindAllPathFindingBlocks();
        UpdateAllFences();

        RecalculatePathConnections();        
    }

    /// <summary>
    /// Path type chars are decoded with the same converter used for fence chars. An empty path info
    /// string gives type 1.
    /// </summary>
    private int GetPathId(WorldSaveData worldSaveData, int worldBlockIndex, int i, int j)
        {
            if (!string.IsNullOrEmpty(worldSaveData.worldBlockPathInfo)) {
                var pathCharID = worldSaveData.worldBlockPathInfo[worldBlockIndex];
                int pathIntID = WorldSaveData.ConvertFenceIDCharToFenceIDInt(pathCharID);
                return pathIntID;
            }
            return 1;
        }

    #endregion

    #region Peep Knowledge

    /// <summary>
    /// Same bounds as the indexer, given as a bool.
    /// </summary>
    public bool IsWithinWorld(Point position) {
        return position.x >= 0 && position.x < worldWidthSize
            && position.y >= 0 && position.y < worldHeightSize;
    }

    public List<WorldBlock> GetWorldBlocks(Point position, int range) {
        return GetWorldBlocks(position, new Point(1, 1), range);
    }

    /// <summary>
    /// Returns the footprint grown by range on every side and clipped to the grid, or an empty list
    /// when position itself is outside the grid.
    /// </summary>
    public List<WorldBlock> GetWorldBlocks(Point position, Point size, int range) {
        List<WorldBlock> blocks = new List<WorldBlock>();

        if (!IsWithinWorld(position)) {
            return blocks;
        }

        int originX = position.x - range;
        int originY = position.y - range;
        // Doubling range gives the total growth of both sides. Example: position (0,0), size
        // (1,1), range 2 starts at (-2,-2) with a 5x5 window, of which only the 3x3 inside the
        // grid is returned.
        range <<= 1;

        int width = size.x + range;
        int height = size.y + range;
        for (int i = 0; i < width; i++) {
            for (int j = 0; j < height; j++) {
                if (originX + i < 0 || originX + i >= worldWidthSize || originY + j < 0 || originY + j >= worldHeightSize) {
                    continue;
                }

                blocks.Add(this[originX + i, originY + j]);
            }
        }

        return blocks;
    }

    #endregion

    #region Path Finding Connections

    /// <summary>
    /// Depth-first search from the entrance over walkable neighbours. It marks each reached block
    /// as connected and each path block it did not reach as disconnected.
    /// </summary>
    public void RecalculatePathConnections()
    {
        Stack<WorldBlock> stack = new Stack<WorldBlock>();
        HashSet<WorldBlock> connectedBlocks = new HashSet<WorldBlock>();

        // Search for connected blocks
        stack.Push(entranceBlock);
        // The entrance is marked connected whatever its tile type.
        connectedBlocks.Add(entranceBlock);
        entranceBlock.ConnectedToEntrance = true;

        // The top block stays on the stack while it still has unvisited neighbours. The flag below
        // is true when a new neighbour was found this round, and the block is popped only when
        // none was found.
        while (stack.Count > 0)
        {
            // get neighbors and push them onto explore stack
            List<WorldBlock> walkableNeighbours = stack.Peek().GetWalkableNeighbours();
            bool hasAlreadyVisitedNeighbours = false;
            for (int i = 0; i < walkableNeighbours.Count; i++)
            {
                WorldBlock walkablePath = walkableNeighbours[i];
                if (!connectedBlocks.Contains(walkablePath))
                {
                    hasAlreadyVisitedNeighbours = true;
                    connectedBlocks.Add(walkablePath);
                    walkablePath.ConnectedToEntrance = true;

                    if (!stack.Contains(walkablePath))
                        stack.Push(walkablePath);
                }
            }

            if (!hasAlreadyVisitedNeighbours)
            {
                stack.Pop();
            }
        }

        // mark the disconnected path block
        if (pathFindingBlocks.Count > 0)
        {

            // Blocks reached by the search keep the true flag set above, and every other path
            // block is set to false.
            foreach (KeyValuePair<Point, WorldBlock> kvp in pathFindingBlocks)
            {
                if (!connectedBlocks.Contains(kvp.Value))
                {
                    kvp.Value.ConnectedToEntrance = false;
                }
            }


        }
    }
    #endregion

    #region Combine mesh

    /// <summary>
    /// Passes the request straight to the ground object.
    /// </summary>
    public void UpdateCombinedGroundMesh() {
        worldGround.UpdateCombinedGroundMesh();
    }

    #endregion

    #region Scenario Save / Revert

    /// <summary>
    /// Reset only the ground tiles, keep the buildings in effect.
    /// </summary>
    public void ResetAllWorldTiles(List<WorldBlock> addedPaths, List<WorldBlock> removedPaths)
    {
        // Remove all Path props
        pathPropManager.RemoveAllPathProps();

        // Only user-editable blocks change. A fenced block loses only its fence; an unfenced path
        // becomes grass and its tile is redrawn.
        for (int i = 0; i < worldWidthSize; i++)
        {
            for (int j = 0; j < worldHeightSize; j++)
            {
                WorldBlock worldBlock = worldBlocks[i][j];
                if (worldBlock != null && worldBlock.IsUserEditable())
                {
                    if(worldBlock.HasFence())
                    {
                        worldBlock.SetFence(Fence.NO_FENCE, true);
                    }
                    else if (worldBlock.IsUsingPathTexture())
                    {
                        worldBlock.SetAsGrass();
                        worldBlock.UpdateParkTile(false);
                    }
                }
            }
        }

        // The path set is updated from the lists given by the caller, not by rescanning the grid.
        UpdatePathFindingBlocks(addedPaths, removedPaths);
    }
    #endregion

    #region Coordinate Conversion

    /// <summary>
    /// Finds the world-space point for a tile rectangle given by its corner tiles, using the world
    /// of the current park manager. Integer division truncates all halves.
    /// </summary>
    public static UnityEngine.Vector3 GetPositionOnWorld(int botLeftX, int botLeftY, int topRightX, int topRightY) {
        World world = ParkManager.currentParkManager.GetWorld();

        int w = world.WorldWidthSize/2;
        int h = world.WorldHeightSize/2;

        int halfWidthTiles = (topRightX - botLeftX)/2;
        int halfHeightTiles =(topRightY - botLeftY)/2;

        // Example: a 64x64 world (w = h = 32) with corners (10,10) and (13,12) gives halves 1 and
        // 1, so x = (13-1-32)*10 = -200 and z = (12-1-32)*10 = -210.
        int x = (topRightX - halfWidthTiles - w) * 10;
        int z = (topRightY - halfHeightTiles - h) * 10;

        return new UnityEngine.Vector3(x, 0, z);
    }

    #endregion
}
