/*
 * Builds and drives the level's grid of ground tiles. The constructor picks a tile prefab by game
 * mode. CreateParkGround allocates a width-by-height jagged array and instantiates one tile per
 * cell under a mode-specific mesh combiner. LinkAllParkTiles hands each tile to its matching world
 * block, UpdateAllParkTiles applies grass or path UVs from the blocks, and
 * UpdateCombinedGroundMesh asks the combiner to rebuild. CreateParkGround must run first, because
 * the others index parkTiles and use the combiner it creates. All of them read the level size from
 * ScenarioManager on each call, so that size must not grow after creation.
 */
using UnityEngine;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Scenario;

public class WorldGround
{
    private static readonly string PARK_TILE_PREFAB_PATH = "Environment/ParkTile";
    private static readonly string SCENARIO_PARK_TILE_PREFAB_PATH = "Environment/ScenarioParkTile";
    private static readonly string WATER_PARK_TILE_PREFAB_PATH = "Environment/WaterParkTile";

    private static readonly string MAIN_PARK_TILE_MESH_COMBINER_PATH = "Environment/ParkTileMeshCombiner";
    private static readonly string SCENARIO_PARK_TILE_MESH_COMBINER_PATH = "Environment/ScenarioParkTileMeshCombiner"; 
    private static readonly string WATER_PARK_TILE_MESH_COMBINER_PATH = "Environment/WaterParkTileMeshCombiner";

    private GameObject parkTilePrefab;
    private int zeroReferencePositionWidth;
    private int zeroReferencePositionHeight;

    private ParkTile[][] parkTiles;
    private ParkTilesMeshCombiner parkTileMeshCombiner;

    public WorldGround()
    {
        // Water park is checked before scenario, so if both report true, the water park prefab is
        // used.
        if (SystemManager.IsPlayingWaterPark())
        {
            parkTilePrefab = (GameObject)Resources.Load(WATER_PARK_TILE_PREFAB_PATH);
        }
        else if (SystemManager.IsPlayingScenario())
        {
            parkTilePrefab = (GameObject)Resources.Load(SCENARIO_PARK_TILE_PREFAB_PATH);
        }
       
        // Falls back to the main park tile when neither mode applies or the mode-specific load
        // returned null.
        if(parkTilePrefab == null)
        {
            parkTilePrefab = (GameObject)Resources.Load(PARK_TILE_PREFAB_PATH);
        }
    }

    public void Dispose()
    {
        parkTilePrefab = null;
        // Needs CreateParkGround to have run, since parkTileMeshCombiner is only assigned there.
        parkTileMeshCombiner.Dispose();
        parkTileMeshCombiner = null;
    }

    public void CreateParkGround(ParkTiler parkTiler)
    {
        int levelWidth = ScenarioManager.Instance.GetLevelWidth();
        int levelHeight = ScenarioManager.Instance.GetLevelHeight();

        // Tiles are 10 units wide, and this offset centres the grid on the origin. For width 64,
        // the offset is -(32)*10 = -320, so columns span -320 to 320. Integer division shifts odd
        // sizes: width 5 gives -20, so the span is -20 to 30.
        zeroReferencePositionWidth = -(levelWidth / 2) * 10;
        zeroReferencePositionHeight = -(levelHeight / 2) * 10;

        //Park tiles for park ground need to be split into smaller arrays due
        //to memory limitation of split arrays on Android
        parkTiles = new ParkTile[levelWidth][];
        for (int i = 0; i < parkTiles.Length; i++)
        {
            parkTiles[i] = new ParkTile[levelHeight];
        }

        GenerateParkTiles(parkTiler);
    }

    private void GenerateParkTiles(ParkTiler parkTiler)
    { 
        int levelWidth = ScenarioManager.Instance.GetLevelWidth();
        int levelHeight = ScenarioManager.Instance.GetLevelHeight();
        
        GameObject meshCombiner = null;
        // Scenario is checked before water park here, the reverse of the order in the constructor.
        if (SystemManager.IsPlayingScenario())
        {
            meshCombiner = (GameObject)GameObject.Instantiate(Resources.Load(SCENARIO_PARK_TILE_MESH_COMBINER_PATH));
        }
        else if (SystemManager.IsPlayingWaterPark())
        {
            meshCombiner = (GameObject)GameObject.Instantiate(Resources.Load(WATER_PARK_TILE_MESH_COMBINER_PATH));
        }

        if (meshCombiner == null)
        {
            meshCombiner = (GameObject)GameObject.Instantiate(Resources.Load(MAIN_PARK_TILE_MESH_COMBINER_PATH));
        }

        parkTileMeshCombiner = meshCombiner.GetComponent<ParkTilesMeshCombiner>();

        // Half a tile, so each tile's position is its centre. For width 64, column 0 sits at -320
        // + 0 + 5 = -315.
        float centerPointOffSet = 5f;
        float floatZeroReferencePositionHeight = zeroReferencePositionHeight + centerPointOffSet;

        for (int xPos = 0; xPos < levelWidth; xPos++)
        {
            float xWorldPosition = (float)(zeroReferencePositionWidth + (xPos * 10) + centerPointOffSet);
           
            for (int zPos = 0; zPos < levelHeight; zPos++)
            {
                // One instantiated prefab per cell, so a 64 by 64 level creates 4096 tile objects.
                ParkTile parkTile = GameObject.Instantiate(parkTilePrefab).GetComponent<ParkTile>();
                parkTile.SetParkTiler(parkTiler);
                parkTile.transform.position = new Vector3(xWorldPosition, 
                                                              0f, 
                                                              (zPos * 10) + floatZeroReferencePositionHeight);
                parkTile.transform.SetParent(parkTileMeshCombiner.gameObject.transform);
                // The array is indexed [x][z], the same order used for worldBlocks in the other
                // methods.
                parkTiles[xPos][zPos] = parkTile;
            }
        }
    }

    public void UpdateAllParkTiles(WorldBlock[][] worldBlocks)
    {
        int levelWidth = ScenarioManager.Instance.GetLevelWidth();
        int levelHeight = ScenarioManager.Instance.GetLevelHeight();
        for (int xPos = 0; xPos < levelWidth; xPos++)
        {
            for (int zPos = 0; zPos < levelHeight; zPos++)
            {
                // Texture types other than Grass and Path leave the tile's current UVs untouched.
                switch (worldBlocks[xPos][zPos].GetTileTextureType())
                {
                    case ParkConstants.TileTextureType.Grass:
                        parkTiles[xPos][zPos].ApplyGrassUV();
                        break;
                    case ParkConstants.TileTextureType.Path:
                        // Path UVs depend on the pattern the block computes, plus its park entity
                        // and path ID.
                        parkTiles[xPos][zPos].ApplyPathUV(worldBlocks[xPos][zPos].CalculatePathPattern(),
                                                          worldBlocks[xPos][zPos].ParkEntity,
                                                          worldBlocks[xPos][zPos].GetPathID());
                        break;
                    default:
                        break;
                }
            }
        }
        // The combiner is initialised once, after every tile's UVs have been set in this pass.
        parkTileMeshCombiner.InitializeParkTileCombiner();
    }

    public void LinkAllParkTiles(WorldBlock[][] worldBlocks)
    {
        int levelWidth = ScenarioManager.Instance.GetLevelWidth();
        int levelHeight = ScenarioManager.Instance.GetLevelHeight();
        for (int xPos = 0; xPos < levelWidth; xPos++)
        {
            for (int zPos = 0; zPos < levelHeight; zPos++)
            {
                // worldBlocks must be at least as large as the level in both dimensions, or this
                // indexing throws.
                worldBlocks[xPos][zPos].SetParkTileReference(parkTiles[xPos][zPos]);
            }
        }
        // The tile list is initialised only after every block holds its tile reference.
        parkTileMeshCombiner.InitializeParkTileList();
    }

    public void UpdateCombinedGroundMesh()
    {
        parkTileMeshCombiner.UpdateCombinedMesh();
    }
}
