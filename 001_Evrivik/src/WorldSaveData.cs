/*
 * Flattens a World grid into three strings with one character per cell, so that the grid can be
 * saved to PlayFab as non-private data. The block string combines walkability with garbage level.
 * The path and fence strings hold each cell's ID shifted by the code of '0'. All three strings use
 * the same cell order, so one index gives the same cell in each. The constructor registers the
 * instance as public with the server save system.
 */
using Evrivik.RCTM.DataManager;

/// World save data
public class WorldSaveData : SaveData<World, WorldSaveData>
{
    /// <summary>
    /// This is the character code of '0', so ID 0 is written as '0' and ID 5 as '5'. ID 10 is
    /// written as ':', the character after '9'.
    /// </summary>
    public const int asciiCodeOf0 = 48;

    public const char IsNotWalkableChar = '0';
    public const char IsWalkableAndHasNoGarbageChar = '1';
    public const char IsWalkableAndHasGarbageLevel1Char = '2';
    public const char IsWalkableAndHasGarbageLevel2Char = '3';
    public const char IsWalkableAndHasGarbageLevel3Char = '4';
    
    #region "Variables"

    /// <summary>
    /// Both sizes are needed to read the strings back, since each string holds worldWidthSize *
    /// worldHeightSize characters.
    /// </summary>
    public int worldWidthSize;
    public int worldHeightSize;

    // Block string, one char per block:
    /*
     0 => out of bound
     1 => has road and has no garbage
     2 => has road and has garbage level 1
     3 => has road and has garbage level 2
     4 => has road and has garbage level 3
     */
    public string worldBlockInfo = string.Empty;

    // Path string will be stored is the form of :
    /*
    0 | 
    0 | 
    0 | 
    0 | 
    0 | 
    0 | 
    0 | 0000000000000000000000000000000
    0 | 0000033323333333232323232222232
    0 | 0000033323322323232232332222232
    0 | 0000003323222222232323334444232
     */
    public string worldBlockPathInfo = string.Empty;

    /// <summary>
    /// Holds one fence-ID character per cell, in the same order as worldBlockInfo.
    /// </summary>
    public string worldBlockFenceInfo = string.Empty;

    #endregion

    #region "Properties Overrides"

    public override string SAVE_PATH
    {
        get { return SaveManager.FILENAME_WORLD; }
    }

    public override bool SaveToPlayfab
    {
        get { return true; }
    }

    public override bool IsPrivate
    {
        get { return false; }
    }

    #endregion

    #region "Constructors"

    public WorldSaveData()
    {
        // Every instance built through this constructor registers itself, including one that is
        // only used to compile a save.
        AddAsPublicToServerSaveSystem();
    }
    #endregion

    protected override WorldSaveData CompileSaveData(World worldToSave)
    {
        worldWidthSize = worldToSave.WorldWidthSize;
        worldHeightSize = worldToSave.WorldHeightSize;

        var worldBlockBuilder = new System.Text.StringBuilder();
        var worldPathBuilder = new System.Text.StringBuilder();
        var worldFenceBuilder = new System.Text.StringBuilder();

        // The outer loop runs over the width and the inner loop over the height, so cell (i, j)
        // sits at index i * worldHeightSize + j. With width 3 and height 2, cell (1, 0) is at
        // index 2.
        for (var i = 0; i < worldWidthSize; i++)
        {
            for (var j = 0; j < worldHeightSize; j++)
            {
                // Garbage levels 1 to 3 map straight to '2' to '4'. Any other level, such as -1 or
                // 4, is stored as '0'.
                switch (worldToSave[i, j].GetGarbageLevel())
                {
                    case 0:
                    {
                        // Only level 0 consults IsWalkablePath. A cell with garbage is written as
                        // walkable without that check.
                        worldBlockBuilder.Append(worldToSave[i, j].IsWalkablePath() ? IsWalkableAndHasNoGarbageChar : IsNotWalkableChar);
                    }
                    break;

                    case 1:
                    {
                    worldBlockBuilder.Append(IsWalkableAndHasGarbageLevel1Char);
                    }
                    break;

                    case 2:
                    {
                        worldBlockBuilder.Append(IsWalkableAndHasGarbageLevel2Char);
                    }
                    break;

                    case 3:
                    {
                        worldBlockBuilder.Append(IsWalkableAndHasGarbageLevel3Char);
                    }
                    break;

                    default:
                        {
                        worldBlockBuilder.Append(IsNotWalkableChar);
                    }
                    break;
                }

                // Path ID 3 becomes code 51, which is '3'.
                var bigWorldPathCharValue = (char) (worldToSave[i,j].GetPathID() + asciiCodeOf0);
                worldPathBuilder.Append(bigWorldPathCharValue);

                var bigWorldPathFencealue = (char) (worldToSave[i, j].GetFenceID() + asciiCodeOf0);
                worldFenceBuilder.Append(bigWorldPathFencealue);

            }
        }

        // All three strings are rebuilt in full on each compile; they are never appended to the
        // previous save.
        worldBlockInfo = worldBlockBuilder.ToString();
        worldBlockPathInfo = worldPathBuilder.ToString();
        worldBlockFenceInfo = worldFenceBuilder.ToString();

        return this;
    }

    public static int ConvertFenceIDCharToFenceIDInt(char fenceIDChar)
    {
        // This reverses the offset, so '7' gives 55 - 48 = 7. Path characters decode the same way.
        // The input is not validated: a character below '0' yields a negative number.
        var bigWorldPathIntValue = (int) fenceIDChar - asciiCodeOf0;

        return bigWorldPathIntValue;
    }
}
