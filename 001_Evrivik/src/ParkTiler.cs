/*
 * Picks atlas UVs for path tiles and sets the shader properties of the park tile material. Awake
 * cuts the atlas into a square grid of cells and builds 47 rotated path patterns for the normal
 * set. It adds two copies of that set shifted down the atlas, and fills sparser under-building and
 * disconnected sets. GetUVTilePattern maps a pattern number from 0 to 255 through pathPatternTable
 * onto one of these sets. The seasonal state picks the active texture pack and material, and
 * HandleEvent rewrites the material's toggle, colour and grid properties per game state; park
 * editor mode blocks every event except its own exit.
 */
using UnityEngine;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.UI;
using System;
using Evrivik;
using Evrivik.RCTM.Debugging;

// Looks up tile for the path, based on the pattern number.
// Also applies UV offsets into the material, so it can be rendered.
public class ParkTiler : MonoBehaviour, IEventObserver
{
    /// <summary>
    /// Assigned during Awake by EnableSeasonal or DisableSeasonal, and replaced later when the
    /// seasonal state changes. Anything holding it should re-read it when OnParkTileMaterialChanged
    /// fires.
    /// </summary>
    public Material ParkTileMaterial { get { return parkTileMaterial; } }

    /// <summary>
    /// Number of vertical copies in pathUVs: the hand-built set at index 0 and shifted copies at 1
    /// and 2. GetUVTilePattern's variation argument therefore runs from 1 to this value.
    /// </summary>
    private const int NUMBER_OF_TEXTURE_VARIATION = 3;
    /// <summary>
    /// Length of each per-variation array in pathUVs and of the under-building and disconnected
    /// arrays. Every value in pathPatternTable must stay below it; the table's largest entry is 46.
    /// </summary>
    private const int NUMBER_OF_DIFFERENT_PATTERNS = 47;
    /// <summary>
    /// Colour for the coaster building and park editor modes, with each channel in the 0-1 range,
    /// e.g. 39/255 is about 0.153.
    /// </summary>
    private static readonly Color BLUEPRINT_BLUE = new Color(39f / 255f, 89f / 255, 158f / 255f);

    /// <summary>
    /// Side length of the atlas grid. The default 8 gives 64 cells, each 0.125 UV wide, so each
    /// ...Index field below must lie in 0..numberOfCells*numberOfCells-1.
    /// </summary>
    [SerializeField]
    private int numberOfCells = 8;


    /// <summary>
    /// Resources path of the TexturePack that DisableSeasonal loads. It must resolve, because its
    /// default texture is read with no null check.
    /// </summary>
    [SerializeField]
    private string defaultTexturePack;

    /// <summary>
    /// Material restored whenever seasonal textures are off. It is also the fallback when an active
    /// season leaves parkTileMaterial null.
    /// </summary>
    [SerializeField]
    private Material defaultParkTileMaterial;


    /// <summary>
    /// Season names compared against SeasonalManager's SeasonEnum.ToString(). Entry i pairs with
    /// alternativeTexturesPacks[i], so this array needs at least as many entries as
    /// alternativeTexturesPacks.
    /// </summary>
    [SerializeField]
    private string[] seasonal;
    [SerializeField]
    private string[] alternativeTexturesPacks;
    /// <summary>
    /// May be shorter than alternativeTexturesPacks. A matched season with no material here leaves
    /// parkTileMaterial as it was.
    /// </summary>
    [SerializeField]
    private Material[] alternativeMaterials;
    /// <summary>
    /// Taken from whichever texture pack was loaded last. Awake treats a null value as the signal
    /// to load the default pack.
    /// </summary>
    private Texture2D defaultTexture;

    private Material parkTileMaterial;

    /// <summary>
    /// Invoked after parkTileMaterial is replaced by another material, not when only its properties
    /// change.
    /// </summary>
    public System.Action OnParkTileMaterialChanged;

    /****
     * KEY:
     * NW = NorthWest
     * NE = NorthEast
     * SW = SouthWest
     * SE = SouthEast
    ****/
    //Texture Indexes.
    //grass should be at zero.
    [SerializeField]
    private int grassIndex;
    [SerializeField]
    private int singleIndex;
    [SerializeField]
    private int straightEndIndex;

    [SerializeField]
    private int straightIndex;

    [SerializeField]
    private int xShape2IntersectionIndex;

    [SerializeField]
    private int cornerIndex;

    [SerializeField]
    private int tShapeIntersectionIndex;

    [SerializeField]
    private int cornerFullIndex;

    [SerializeField]
    private int xShape3IntersectionIndex;

    [SerializeField]
    private int xshape4IntersectionIndex;

    [SerializeField]
    private int tShapeFull01RIndex;

    [SerializeField]
    private int tshapeFull01LIndex;

    [SerializeField]
    private int straightFullIndex;

    [SerializeField]
    private int tshapeFull02Index;

    [SerializeField]
    private int xShape1IntersectionIndex;

    [SerializeField]
    private int fullIndex;

    /// <summary>
    /// The under-building and disconnected sets only have single, corner-full, straight-full and
    /// full cells. GetUVTilePattern covers their other shapes with slot 0.
    /// </summary>
    [SerializeField]
    private int underBuildingSingleIndex;

    [SerializeField]
    private int underBuildingFullIndex;

    [SerializeField]
    private int underBuildingCornerFullIndex;

    [SerializeField]
    private int underBuildingStraightFullIndex;

    [SerializeField]
    private int disconnectedSingleIndex;

    [SerializeField]
    private int disconnectedFullIndex;

    [SerializeField]
    private int disconnectedCornerFullIndex;

    [SerializeField]
    private int disconnectedStraightFullIndex;

    //Normal paths
    private Vector2[][] textureTilesUVs;
    /// <summary>
    /// First index is the variation (0 for the hand-built set, 1 and 2 for the shifted copies).
    /// Second index is the 0-46 pattern read from pathPatternTable.
    /// </summary>
    private UVTilePattern[][] pathUVs;

    //Paths that are underneath buildings and terrain, yet connected to a path.
    private UVTilePattern[] underBuildingPathUVs;
    //Paths that are not connected to anything, and now on their own!
    private UVTilePattern[] disconnectedPathUVs;

    //A key(int 0-255, pathPatternTable[0->255]=index) that stores the UV
    //"index" that appropriately match the tilemap in the product.
    private int[] pathPatternTable;

    /// <summary>
    /// The same array goes to Register in Awake and to Unregister in OnDestroy, so both calls cover
    /// the same event types.
    /// </summary>
    private System.Type[] eventsToListen = new System.Type[] { typeof(GameStateEvent), typeof(UIEvent), typeof(SeasonalEvent) };

    //GameState
    private bool isInParkEditorMode;
    /// <summary>
    /// Builds everything GetUVTilePattern needs. The order is material first, then the atlas grid,
    /// then the normal set, then the shifted copies, and event registration last.
    /// </summary>
    protected void Awake()
    {

        // Chooses the material and texture first. Nothing it does reads the UV tables built below,
        // but it already needs SeasonalManager.Instance and the serialized arrays.
        EnableSeasonal();

        // With numberOfCells 8 this yields 64 four-corner UV sets, numbered row by row from the
        // top-left cell; the ...Index fields select from them.
        textureTilesUVs = TextureGridSeperation(numberOfCells);

        // Only pathUVs[0] is filled by hand below. Slots 1 and 2 are derived from it in the loop
        // further down.
        pathUVs = new UVTilePattern[NUMBER_OF_TEXTURE_VARIATION][];

        //Normal Tileset
        int variation = 0;
        pathUVs[variation] = new UVTilePattern[NUMBER_OF_DIFFERENT_PATTERNS];
        //Tileset beneath buildings (adds a darker vingette to show artistically that it is under cover)
        underBuildingPathUVs = new UVTilePattern[NUMBER_OF_DIFFERENT_PATTERNS];
        //Tileset that is not connected to anything (basically used to help clear up that the path doesn't go anywhere)
        disconnectedPathUVs = new UVTilePattern[NUMBER_OF_DIFFERENT_PATTERNS];

        //The goal is to take 256 combinations, and compress it into
        //21 unique tiles with various permutations, ultimately being 47 tiles in the set.
        pathPatternTable = new int[] {
                0,  2, 0,  2, 1,  13, 1, 22,
                0,  2, 0,  2, 1,  13, 1, 22,
                4,  10, 4, 10,  16, 18, 16, 31,
                4,  10, 4, 10, 21, 37, 21, 39,

                0,  2, 0,  2,  1, 13,  1, 22,
                0,  2, 0,  2,  1, 13,  1, 22,
                4, 10, 4, 10, 16, 18, 16, 31,
                4, 10, 4, 10, 21, 37, 21, 39,

                3, 14, 3, 14, 9, 19, 9, 34,
                3, 14, 3, 14, 9, 19, 9, 34,
                15, 20, 15, 20, 17, 29, 17, 28,
                15, 20, 15, 20, 30, 27, 30, 44,

                3, 14, 3, 14, 9, 19, 9, 34,
                3, 14, 3, 14, 9, 19, 9, 34,
                24, 33, 24, 33, 36, 26, 36, 11,
                24, 33, 24, 33, 38, 43, 38, 5,

                0, 2,  0, 2,  1, 13,  1, 22,
                0, 2,  0, 2,  1, 13,  1, 22,
                4, 10, 4, 10, 16, 18, 16, 31,
                4, 10, 4, 10, 21, 37, 21, 39,

                0, 2,  0, 2,  1, 13,  1, 22,
                0, 2,  0, 2,  1, 13,  1, 22,
                4, 10, 4, 10, 16, 18, 16, 31,
                4, 10, 4, 10, 21, 37, 21, 39,

                3, 23, 3, 23, 9, 32, 9, 40,
                3, 23, 3, 23, 9, 32, 9, 40,
                15, 35, 15, 35, 17, 25, 17, 45,
                15, 35, 15, 35, 30, 12, 30, 6,

                3, 23, 3, 23, 9, 32, 9, 40,
                3, 23, 3, 23, 9, 32, 9, 40,
                24, 41, 24, 41, 36, 42, 36, 7,
                24, 41, 24, 41, 38, 8, 38, 46
                };

        // EnableSeasonal leaves defaultTexture null when a season is active but no entry of
        // seasonal matches it. Loading the default pack here covers that case.
        if (defaultTexture == null)
        {
            DisableSeasonal();
        }

        // Slot 0 is filled in all three sets, which lets GetUVTilePattern fall back to it when an
        // under-building or disconnected shape is missing.
        pathUVs[variation][0] = new UVTilePattern(textureTilesUVs[singleIndex], ParkConstants.RotationAngleMultiplier.Rotated_0);
        underBuildingPathUVs[0] = new UVTilePattern(textureTilesUVs[underBuildingSingleIndex], ParkConstants.RotationAngleMultiplier.Rotated_0);
        disconnectedPathUVs[0] = new UVTilePattern(textureTilesUVs[disconnectedSingleIndex], ParkConstants.RotationAngleMultiplier.Rotated_0);

        // Each shape takes one slot per quarter turn: the atlas cell stays the same and only the
        // orientation changes. Shapes with a TileTypeForPathProp value pass it as a third
        // argument.
        pathUVs[variation][1] = new UVTilePattern(textureTilesUVs[straightEndIndex], ParkConstants.RotationAngleMultiplier.Rotated_0, ParkConstants.TileTypeForPathProp.StraightEnd);
        pathUVs[variation][2] = new UVTilePattern(textureTilesUVs[straightEndIndex], ParkConstants.RotationAngleMultiplier.Rotated_90, ParkConstants.TileTypeForPathProp.StraightEnd);
        pathUVs[variation][3] = new UVTilePattern(textureTilesUVs[straightEndIndex], ParkConstants.RotationAngleMultiplier.Rotated_180, ParkConstants.TileTypeForPathProp.StraightEnd);
        pathUVs[variation][4] = new UVTilePattern(textureTilesUVs[straightEndIndex], ParkConstants.RotationAngleMultiplier.Rotated_270, ParkConstants.TileTypeForPathProp.StraightEnd);

        // The crossing shapes (slots 5-8, 11-12, 25-29) and slots 42-46 are created without a
        // TileTypeForPathProp value.
        pathUVs[variation][5] = new UVTilePattern(textureTilesUVs[xShape1IntersectionIndex], ParkConstants.RotationAngleMultiplier.Rotated_0);
        pathUVs[variation][6] = new UVTilePattern(textureTilesUVs[xShape1IntersectionIndex], ParkConstants.RotationAngleMultiplier.Rotated_90);
        pathUVs[variation][7] = new UVTilePattern(textureTilesUVs[xShape1IntersectionIndex], ParkConstants.RotationAngleMultiplier.Rotated_180);
        pathUVs[variation][8] = new UVTilePattern(textureTilesUVs[xShape1IntersectionIndex], ParkConstants.RotationAngleMultiplier.Rotated_270);
        pathUVs[variation][9] = new UVTilePattern(textureTilesUVs[straightIndex], ParkConstants.RotationAngleMultiplier.Rotated_0, ParkConstants.TileTypeForPathProp.Straight);
        pathUVs[variation][10] = new UVTilePattern(textureTilesUVs[straightIndex], ParkConstants.RotationAngleMultiplier.Rotated_90, ParkConstants.TileTypeForPathProp.Straight);
        pathUVs[variation][11] = new UVTilePattern(textureTilesUVs[xShape2IntersectionIndex], ParkConstants.RotationAngleMultiplier.Rotated_0);
        pathUVs[variation][12] = new UVTilePattern(textureTilesUVs[xShape2IntersectionIndex], ParkConstants.RotationAngleMultiplier.Rotated_90);
        pathUVs[variation][13] = new UVTilePattern(textureTilesUVs[cornerIndex], ParkConstants.RotationAngleMultiplier.Rotated_0, ParkConstants.TileTypeForPathProp.Corner);
        pathUVs[variation][14] = new UVTilePattern(textureTilesUVs[cornerIndex], ParkConstants.RotationAngleMultiplier.Rotated_90, ParkConstants.TileTypeForPathProp.Corner);
        pathUVs[variation][15] = new UVTilePattern(textureTilesUVs[cornerIndex], ParkConstants.RotationAngleMultiplier.Rotated_180, ParkConstants.TileTypeForPathProp.Corner);
        pathUVs[variation][16] = new UVTilePattern(textureTilesUVs[cornerIndex], ParkConstants.RotationAngleMultiplier.Rotated_270, ParkConstants.TileTypeForPathProp.Corner);


        pathUVs[variation][17] = new UVTilePattern(textureTilesUVs[tShapeIntersectionIndex], ParkConstants.RotationAngleMultiplier.Rotated_0, ParkConstants.TileTypeForPathProp.TShapeIntersection);
        pathUVs[variation][18] = new UVTilePattern(textureTilesUVs[tShapeIntersectionIndex], ParkConstants.RotationAngleMultiplier.Rotated_90, ParkConstants.TileTypeForPathProp.TShapeIntersection);
        pathUVs[variation][19] = new UVTilePattern(textureTilesUVs[tShapeIntersectionIndex], ParkConstants.RotationAngleMultiplier.Rotated_180, ParkConstants.TileTypeForPathProp.TShapeIntersection);
        pathUVs[variation][20] = new UVTilePattern(textureTilesUVs[tShapeIntersectionIndex], ParkConstants.RotationAngleMultiplier.Rotated_270, ParkConstants.TileTypeForPathProp.TShapeIntersection);
        pathUVs[variation][21] = new UVTilePattern(textureTilesUVs[cornerFullIndex], ParkConstants.RotationAngleMultiplier.Rotated_0, ParkConstants.TileTypeForPathProp.CornerFull);
        pathUVs[variation][22] = new UVTilePattern(textureTilesUVs[cornerFullIndex], ParkConstants.RotationAngleMultiplier.Rotated_90, ParkConstants.TileTypeForPathProp.CornerFull);
        pathUVs[variation][23] = new UVTilePattern(textureTilesUVs[cornerFullIndex], ParkConstants.RotationAngleMultiplier.Rotated_180, ParkConstants.TileTypeForPathProp.CornerFull);
        pathUVs[variation][24] = new UVTilePattern(textureTilesUVs[cornerFullIndex], ParkConstants.RotationAngleMultiplier.Rotated_270, ParkConstants.TileTypeForPathProp.CornerFull);

        // These sets reuse the same slot numbers as the normal set (21-24 here, 38-41 and 46
        // below), so one pattern number indexes all three arrays.
        underBuildingPathUVs[21] = new UVTilePattern(textureTilesUVs[underBuildingCornerFullIndex], ParkConstants.RotationAngleMultiplier.Rotated_0);
        underBuildingPathUVs[22] = new UVTilePattern(textureTilesUVs[underBuildingCornerFullIndex], ParkConstants.RotationAngleMultiplier.Rotated_90);
        underBuildingPathUVs[23] = new UVTilePattern(textureTilesUVs[underBuildingCornerFullIndex], ParkConstants.RotationAngleMultiplier.Rotated_180);
        underBuildingPathUVs[24] = new UVTilePattern(textureTilesUVs[underBuildingCornerFullIndex], ParkConstants.RotationAngleMultiplier.Rotated_270);

        disconnectedPathUVs[21] = new UVTilePattern(textureTilesUVs[disconnectedCornerFullIndex], ParkConstants.RotationAngleMultiplier.Rotated_0);
        disconnectedPathUVs[22] = new UVTilePattern(textureTilesUVs[disconnectedCornerFullIndex], ParkConstants.RotationAngleMultiplier.Rotated_90);
        disconnectedPathUVs[23] = new UVTilePattern(textureTilesUVs[disconnectedCornerFullIndex], ParkConstants.RotationAngleMultiplier.Rotated_180);
        disconnectedPathUVs[24] = new UVTilePattern(textureTilesUVs[disconnectedCornerFullIndex], ParkConstants.RotationAngleMultiplier.Rotated_270);

        pathUVs[variation][25] = new UVTilePattern(textureTilesUVs[xShape3IntersectionIndex], ParkConstants.RotationAngleMultiplier.Rotated_0);
        pathUVs[variation][26] = new UVTilePattern(textureTilesUVs[xShape3IntersectionIndex], ParkConstants.RotationAngleMultiplier.Rotated_90);
        pathUVs[variation][27] = new UVTilePattern(textureTilesUVs[xShape3IntersectionIndex], ParkConstants.RotationAngleMultiplier.Rotated_180);
        pathUVs[variation][28] = new UVTilePattern(textureTilesUVs[xShape3IntersectionIndex], ParkConstants.RotationAngleMultiplier.Rotated_270);
        pathUVs[variation][29] = new UVTilePattern(textureTilesUVs[xshape4IntersectionIndex], ParkConstants.RotationAngleMultiplier.Rotated_0);
        pathUVs[variation][30] = new UVTilePattern(textureTilesUVs[tShapeFull01RIndex], ParkConstants.RotationAngleMultiplier.Rotated_0, ParkConstants.TileTypeForPathProp.TShapeFull01R);
        pathUVs[variation][31] = new UVTilePattern(textureTilesUVs[tShapeFull01RIndex], ParkConstants.RotationAngleMultiplier.Rotated_90, ParkConstants.TileTypeForPathProp.TShapeFull01R);
        pathUVs[variation][32] = new UVTilePattern(textureTilesUVs[tShapeFull01RIndex], ParkConstants.RotationAngleMultiplier.Rotated_180, ParkConstants.TileTypeForPathProp.TShapeFull01R);
        pathUVs[variation][33] = new UVTilePattern(textureTilesUVs[tShapeFull01RIndex], ParkConstants.RotationAngleMultiplier.Rotated_270, ParkConstants.TileTypeForPathProp.TShapeFull01R);
        pathUVs[variation][34] = new UVTilePattern(textureTilesUVs[tshapeFull01LIndex], ParkConstants.RotationAngleMultiplier.Rotated_0, ParkConstants.TileTypeForPathProp.TShapeFull01L);
        pathUVs[variation][35] = new UVTilePattern(textureTilesUVs[tshapeFull01LIndex], ParkConstants.RotationAngleMultiplier.Rotated_90, ParkConstants.TileTypeForPathProp.TShapeFull01L);
        pathUVs[variation][36] = new UVTilePattern(textureTilesUVs[tshapeFull01LIndex], ParkConstants.RotationAngleMultiplier.Rotated_180, ParkConstants.TileTypeForPathProp.TShapeFull01L);
        pathUVs[variation][37] = new UVTilePattern(textureTilesUVs[tshapeFull01LIndex], ParkConstants.RotationAngleMultiplier.Rotated_270, ParkConstants.TileTypeForPathProp.TShapeFull01L);
        pathUVs[variation][38] = new UVTilePattern(textureTilesUVs[straightFullIndex], ParkConstants.RotationAngleMultiplier.Rotated_0, ParkConstants.TileTypeForPathProp.StraightFull);
        pathUVs[variation][39] = new UVTilePattern(textureTilesUVs[straightFullIndex], ParkConstants.RotationAngleMultiplier.Rotated_90, ParkConstants.TileTypeForPathProp.StraightFull);
        pathUVs[variation][40] = new UVTilePattern(textureTilesUVs[straightFullIndex], ParkConstants.RotationAngleMultiplier.Rotated_180, ParkConstants.TileTypeForPathProp.StraightFull);
        pathUVs[variation][41] = new UVTilePattern(textureTilesUVs[straightFullIndex], ParkConstants.RotationAngleMultiplier.Rotated_270, ParkConstants.TileTypeForPathProp.StraightFull);

        underBuildingPathUVs[38] = new UVTilePattern(textureTilesUVs[underBuildingStraightFullIndex], ParkConstants.RotationAngleMultiplier.Rotated_0);
        underBuildingPathUVs[39] = new UVTilePattern(textureTilesUVs[underBuildingStraightFullIndex], ParkConstants.RotationAngleMultiplier.Rotated_90);
        underBuildingPathUVs[40] = new UVTilePattern(textureTilesUVs[underBuildingStraightFullIndex], ParkConstants.RotationAngleMultiplier.Rotated_180);
        underBuildingPathUVs[41] = new UVTilePattern(textureTilesUVs[underBuildingStraightFullIndex], ParkConstants.RotationAngleMultiplier.Rotated_270);

        disconnectedPathUVs[38] = new UVTilePattern(textureTilesUVs[disconnectedStraightFullIndex], ParkConstants.RotationAngleMultiplier.Rotated_0);
        disconnectedPathUVs[39] = new UVTilePattern(textureTilesUVs[disconnectedStraightFullIndex], ParkConstants.RotationAngleMultiplier.Rotated_90);
        disconnectedPathUVs[40] = new UVTilePattern(textureTilesUVs[disconnectedStraightFullIndex], ParkConstants.RotationAngleMultiplier.Rotated_180);
        disconnectedPathUVs[41] = new UVTilePattern(textureTilesUVs[disconnectedStraightFullIndex], ParkConstants.RotationAngleMultiplier.Rotated_270);

        pathUVs[variation][42] = new UVTilePattern(textureTilesUVs[tshapeFull02Index], ParkConstants.RotationAngleMultiplier.Rotated_0);
        pathUVs[variation][43] = new UVTilePattern(textureTilesUVs[tshapeFull02Index], ParkConstants.RotationAngleMultiplier.Rotated_90);
        pathUVs[variation][44] = new UVTilePattern(textureTilesUVs[tshapeFull02Index], ParkConstants.RotationAngleMultiplier.Rotated_180);
        pathUVs[variation][45] = new UVTilePattern(textureTilesUVs[tshapeFull02Index], ParkConstants.RotationAngleMultiplier.Rotated_270);
        pathUVs[variation][46] = new UVTilePattern(textureTilesUVs[fullIndex], ParkConstants.RotationAngleMultiplier.Rotated_0);

        underBuildingPathUVs[46] = new UVTilePattern(textureTilesUVs[underBuildingFullIndex], ParkConstants.RotationAngleMultiplier.Rotated_0);

        disconnectedPathUVs[46] = new UVTilePattern(textureTilesUVs[disconnectedFullIndex], ParkConstants.RotationAngleMultiplier.Rotated_0);

        //Create 3 variations of the path.
        //Set it to variation 1 which is just a normal set of UVs.
        variation++;
        // Continues from variation 1 after the increment above. Each pass derives a full
        // 47-pattern set from pathUVs[0].
        for (; variation < NUMBER_OF_TEXTURE_VARIATION; variation++)
        {
            pathUVs[variation] = new UVTilePattern[NUMBER_OF_DIFFERENT_PATTERNS];
            //47 different patterns. (which are the 47 variants above).
            for (int i = 0; i < NUMBER_OF_DIFFERENT_PATTERNS; i++)
            {
                UVTilePattern pattern = pathUVs[0][i];

                //Copy everything
                int count = pattern.uv.Length;
                // A new array per pattern, filled with shifted struct copies, leaves the
                // hand-built set in pathUVs[0] unchanged.
                Vector2[] newUV = new Vector2[count];

                //find the offset for y
                //UV starts at the top for the path, duplicated the path beneath and allow us to select the fence tile.
                for (int k = 0; k < count; k++)
                {

                    Vector2 uv = pattern.uv[k];
                    // The shift is 0.375 for variation 1 and 0.625 for variation 2, which is three
                    // and five rows down with 8 cells. For example, a top edge of 0.875 becomes
                    // 0.5 and 0.25.
                    uv.y -= .25f * variation + .125f;
                    newUV[k] = uv;
                }
                // Orientation and prop type carry over, so only the atlas row differs between
                // variations.
                pathUVs[variation][i] = new UVTilePattern(newUV, pattern.orientation, pattern.tileTypeForPathProp);
            }
        }

        isInParkEditorMode = false;
        // Registration comes after the tables and material are set up, so events handled from here
        // on act on a fully built tiler.
        EventSystem.Register(this, eventsToListen);
    }

    /// <summary>
    /// Loads the texture pack and material for the active season, or hands over to DisableSeasonal
    /// when there is no season or seasonal effects are off.
    /// </summary>
    void EnableSeasonal()
    {
        // Remembers the previous material so a swap can be detected and announced below.
        var otherParkTileMaterial = parkTileMaterial;
        if (SeasonalManager.Instance.SeasonEnum != Evrivik.RCTM.GeneratedEnums.FilterEnum.None && !SeasonalManager.Instance.IsSeasonalFXDisabled)
        {
            var currentSeasonString = SeasonalManager.Instance.SeasonEnum.ToString();
            // The bound comes from alternativeTexturesPacks, but seasonal and alternativeMaterials
            // are indexed with the same i. The first matching season wins.
            for (int i = 0, n = alternativeTexturesPacks.Length; i < n; i++)
            {
                if (seasonal[i] == currentSeasonString)
                {
                    // The pack path must resolve, since GetDefaultTexture is called on the result
                    // directly.
                    var texturePack = Resources.Load<TexturePack>(alternativeTexturesPacks[i]);
                    defaultTexture = texturePack.GetDefaultTexture();
                    if (alternativeMaterials.Length > i)
                    {
                        parkTileMaterial = alternativeMaterials[i];
                    }
                    break;
                }
            }

            // Reached when no earlier material exists and no season provided one, such as the
            // first call with an unmatched season.
            if (parkTileMaterial == null)
            {
                parkTileMaterial = defaultParkTileMaterial;
            }

            // Fires on the first call, when there was no earlier material, or whenever the
            // material actually changed. The second clause amounts to otherParkTileMaterial !=
            // parkTileMaterial.
            if (otherParkTileMaterial == null || (otherParkTileMaterial != null && otherParkTileMaterial != parkTileMaterial))
            {
                if (OnParkTileMaterialChanged != null)
                {
                    OnParkTileMaterialChanged();
                }
            }

            // Applies the default shader settings to whichever material is now active.
            SetDefaultTile();
        }
        else
        {
            DisableSeasonal();
        }
    }

    /// <summary>
    /// Returns to the default texture pack and material, then resets the shader settings.
    /// </summary>
    void DisableSeasonal()
    {
        var texturePack = Resources.Load<TexturePack>(defaultTexturePack);
        defaultTexture = texturePack.GetDefaultTexture();

        // Only a real swap raises the event, so repeated calls while already on the default
        // material stay silent.
        if (parkTileMaterial != defaultParkTileMaterial)
        {
            parkTileMaterial = defaultParkTileMaterial;
            if (OnParkTileMaterialChanged != null)
            {
                OnParkTileMaterialChanged();
            }
        }

        SetDefaultTile();
    }


    /// <summary>
    /// Removes the event subscription made at the end of Awake.
    /// </summary>
    public void OnDestroy()
    {

        EventSystem.Unregister(this, eventsToListen);
    }

    /// <summary>
    /// Returns null for a pattern number outside 0-255. For example, pattern 5 maps through the
    /// table to 13, the corner at Rotated_0. With no entity and variation 2 it returns
    /// pathUVs[1][13], the corner shifted down 0.375. With a connected entity,
    /// underBuildingPathUVs[13] is null, so slot 0 is returned.
    /// </summary>
    public UVTilePattern GetUVTilePattern(int patternNumber,  ParkEntity entityOnTile, int variation = 1)
    {
        if (patternNumber < 0 || patternNumber > 255)
            return null;

        var patternNum = pathPatternTable[patternNumber];
        // The table only holds values from 0 to 46, so this branch is not taken for any pattern
        // number that passed the range check above.
        if (patternNum < 0 || patternNum > pathUVs[0].Length)
        {
            DebugTools.LogError("Error: PathPattern table did not return a valid number or the path UVs list is not initialized properly.");
            return null;
        }

        UVTilePattern tile = null;
        if (entityOnTile == null)
        {
            // variation is 1-based, so the default of 1 selects the hand-built set and values
            // outside 1-3 index past pathUVs.
            tile = pathUVs[variation - 1][patternNum];
        }
        else
        {
            // The park state decides which connection flag counts below.
            ParkEditor.ParkState state = ParkEditor.GetCurrentParkState();

            // The under-building set is used outside the editor when the entity is connected to a
            // path, inside the editor when it is connected to the entrance, and always for props.
            // Every other entity gets the disconnected set.
            if (((state != ParkEditor.ParkState.EditorMode) && entityOnTile.ConnectedToPath)
                || (state == ParkEditor.ParkState.EditorMode && entityOnTile.ConnectedToEntrance)
                || entityOnTile.parkEntityData is PropData)
            {
                tile = underBuildingPathUVs[patternNum];
                if(tile == null)
                {
                    // pathPatternTable[0] is 0, so a missing shape falls back to the single tile
                    // in slot 0.
                    tile = underBuildingPathUVs[pathPatternTable[0]];
                }
            }
            else
            {
                tile = disconnectedPathUVs[patternNum];
                if (tile == null)
                {
                    tile = disconnectedPathUVs[pathPatternTable[0]];
                }
            }
        }

        return tile;
    }

    /// <summary>
    /// Returns the stored array itself, so a caller writing into it changes the grass cell for
    /// every later caller.
    /// </summary>
    public Vector2[] GetGrassUV()
    {
        return textureTilesUVs[grassIndex];
    }

    /// <summary>
    /// Splits the atlas into cells by cells squares, numbered from the top left, row by row. Each
    /// cell gives the UVs of a tile quad: bottom left, bottom right, top left, top right.
    /// </summary>
    private static Vector2[][] TextureGridSeperation(int cells)
    {
        // One entry per cell. The cell's linear index is row * cells + column.
        Vector2[][] cellUVs = new Vector2[cells * cells][];
        float size = 1f / cells;
        for (int row = 0; row < cells; row++)
        {
            for (int column = 0; column < cells; column++)
            {
                float left = column * size;
                // Rows count down from the top of the texture, so row 0 spans v from 1 - size to
                // 1. For example, with 8 cells, index 9 (row 1, column 1) gives left 0.125 and top
                // 0.875. Its corners are (0.125,0.75), (0.25,0.75), (0.125,0.875) and
                // (0.25,0.875).
                float top = 1f - row * size;
                cellUVs[row * cells + column] = new Vector2[]
                {
                    new Vector2(left, top - size), new Vector2(left + size, top - size),
                    new Vector2(left, top), new Vector2(left + size, top)
                };
            }
        }
        return cellUVs;
    }
    
    #region GameState

    //* Observer
    public void HandleEvent(IComparable gameEvent, object data)
    {
        // While in park editor mode, every event except QuitParkEditorModeState is ignored,
        // including seasonal and UI events.
        if(isInParkEditorMode)
        {
            if (gameEvent is GameStateEvent)
            {
                if ((GameStateEvent)gameEvent == GameStateEvent.QuitParkEditorModeState)
                {
                    // Resets the editor look on the material in use before EnableSeasonal may swap
                    // to another one. Without it, the old material would keep its editor settings.
                    SetDefaultTile();
                    // Reapplies the seasonal choice. When seasons are off, this falls through to
                    // DisableSeasonal.
                    EnableSeasonal();
                    // Cleared only here, so the editor branch above stays active until this exit
                    // event arrives.
                    isInParkEditorMode = false;
                }
            }
        }
        else
        {
            if (gameEvent is SeasonalEvent)
            {
                switch ((SeasonalEvent)gameEvent)
                {
                    case SeasonalEvent.DisableSeasonal:
                        {
                            DisableSeasonal();
                            break;
                        }
                    case SeasonalEvent.EnableSeasonal:
                        {
                            EnableSeasonal();
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
            else if (gameEvent is GameStateEvent)
            {
                switch ((GameStateEvent)gameEvent)
                {
                    // Leaving a special mode returns to the default look.
                    case GameStateEvent.NormalGameState:
                    case GameStateEvent.QuitCoasterBuildingState:
                    case GameStateEvent.QuitHeatmapsState:
                        {
                            SetDefaultTile();
                            break;
                        }
                    case GameStateEvent.EntityBuildingState:
                        {
                            // Grid on over white. TerraformEditorState and DeactivateUIEvent use
                            // the same settings.
                            SetTileMaterial(1, Color.white, 1, 0, 0, 0);
                            break;
                        }
                    case GameStateEvent.TerraformEditorState:
                        {
                            SetTileMaterial(1, Color.white, 1, 0, 0, 0);
                            break;
                        }
                    case GameStateEvent.CoasterBuildingState:
                        {
                            // Toggle off with only the blueprint grid on, tinted blueprint blue.
                            SetTileMaterial(0, BLUEPRINT_BLUE, 0, 1, 0, 0);
                            break;
                        }
                    case GameStateEvent.HeatmapsState:
                        {
                            // Toggle off with only the heatmap grid on, tinted gray.
                            SetTileMaterial(0, Color.gray, 0, 0, 1, 0);
                            break;
                        }
                    case GameStateEvent.ParkEditorModeState:
                        {
                            // Toggle on with only _EditMode set. The flag set next sends later
                            // events into the editor branch above.
                            SetTileMaterial(1, BLUEPRINT_BLUE, 0, 0, 0, 1);
                            isInParkEditorMode = true;
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }

            }
            else if(gameEvent is UIEvent)
            {
                var ev = (UIEvent)gameEvent;
                // Other UI events leave the material unchanged.
                if(ev == UIEvent.DeactivateUIEvent)
                {
                    SetTileMaterial(1, Color.white, 1, 0, 0, 0);
                }

            }
        }
    }

    /// <summary>
    /// Toggle on, white, with all grid and edit flags at 0. This is the look after Awake and after
    /// leaving a special mode.
    /// </summary>
    private void SetDefaultTile()
    {
        SetTileMaterial(1, Color.white, 0, 0, 0, 0);
    }
    
    /// <summary>
    /// Writes directly onto parkTileMaterial, so it needs a material assigned. Every caller in this
    /// class passes 0 or 1 for toggle and the four flags, with at most one flag at 1 per call.
    /// </summary>
    private void SetTileMaterial(float toggle, Color color, float grid, float blueprintGrid, float heatmapGrid, float editMode)
    {
        parkTileMaterial.SetFloat("_Toggle", toggle);
        parkTileMaterial.SetColor("_Color", color);
        parkTileMaterial.SetFloat("_Grid", grid);
        parkTileMaterial.SetFloat("_BlueprintGrid", blueprintGrid);
        parkTileMaterial.SetFloat("_HeatmapGrid", heatmapGrid);
        parkTileMaterial.SetFloat("_EditMode", editMode);
    }

    #endregion
}
