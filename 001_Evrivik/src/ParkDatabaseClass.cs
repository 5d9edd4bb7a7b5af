using Evrivik.RCTM.GeneratedEnums;
using UnityEngine;

/// <summary>
/// To hold the park expansion data
/// </summary>
[System.Serializable]
public class ParkExpansionData
{
    /// <summary>
    /// The park expansion ID
    /// </summary>
    public int parkExpansionID;

    /// <summary>
    /// The bottom left X limit of the park
    /// </summary>
    public int bottomLeftXIndex;

    /// <summary>
    /// The bottom left Y limit of the park
    /// </summary>
    public int bottomLeftYIndex;

    /// <summary>
    /// The top right X limit of the park
    /// </summary>
    public int topRightXIndex;

    /// <summary>
    /// The top right Y limit of the park
    /// </summary>
    public int topRightYIndex;

    /// <summary>
    /// The park expansion level requirements
    /// </summary>
    public int pLevelRequired;

    /// <summary>
    /// Coin cost
    /// </summary>
    public ulong cost;

    /// <summary>
    /// Ticket cost
    /// </summary>
    public int costTicket;
}

/// <summary>
/// The park starting resources data
/// </summary>
[System.Serializable]
public class ParkStartingResources
{
    /// <summary>
    /// The ID
    /// </summary>
    public int id;

    /// <summary>
    /// The starting soft currency amount
    /// </summary>
    public int softCurrency;

    /// <summary>
    /// The starting hard currency amount
    /// </summary>
    public int hardCurrency;

    /// <summary>
    /// The starting fame amount
    /// </summary>
    public int fameCurrency;
}

/// <summary>
/// The park entities limitation
/// </summary>
[System.Serializable]
public class ParkEntitiesLimitation
{
    /// <summary>
    /// The maximum number of entities allowed in the park
    /// </summary>
    public int maxEntities;
}

/// <summary>
/// The compound composition data
/// </summary>
[System.Serializable]
public class CompoundCompositionData
{
    /// <summary>
    /// The identification name
    /// </summary>
    public string identificationName;

    /// <summary>
    /// The lenght in tile count(X axis)
    /// </summary>
    public int lenght;

    /// <summary>
    /// The width in tile count(Y axis)
    /// </summary>
    public int width;

    /// <summary>
    /// Setup the square occupied in order
    /// </summary>
    public bool[] square;

    /// <summary>
    /// To hold the compound composition in default rotation
    /// </summary>
    [System.NonSerialized]
    private bool[][] compoundCompositionDefault = new bool[0][];

    /// <summary>
    /// To hold the compound composition in rotated 90 degree rotation
    /// </summary>
    [System.NonSerialized]
    private bool[][] compoundCompositionQuarter = new bool[0][];

    /// <summary>
    /// To hold the compound composition in rotated 180 degree rotation
    /// </summary>
    [System.NonSerialized]
    private bool[][] compoundCompositionHalf = new bool[0][];

    /// <summary>
    /// To hold the compound composition in rotated 270 degree rotation
    /// </summary>
    [System.NonSerialized]
    private bool[][] compoundCompositionThreeQuarters = new bool[0][];

    /// <summary>
    /// Get the Compound Composition data
    /// </summary>
    /// <param name="rotation">The current rotation of the building</param>
    /// <returns>The compound composition </returns>
    public bool[][] GetCompoundComposition(ParkConstants.RotationAngleMultiplier rotation)
    {
        // Each rotation is built from the one before it (0 to 90 to 180 to 270), so a missing
        // earlier grid is built first, then cached for later calls.
        switch (rotation)
        {
            // Unknown values and TotalRotations fall back to the unrotated grid.
            default:
            case ParkConstants.RotationAngleMultiplier.Rotated_0:
            case ParkConstants.RotationAngleMultiplier.TotalRotations:
                {
                    // A grid counts as built only when it has at least one row and that row is
                    // non-empty; the empty array set at declaration marks "not yet built".
                    if (compoundCompositionDefault != null && compoundCompositionDefault.Length > 0 && compoundCompositionDefault[0].Length > 0)
                    {
                        return compoundCompositionDefault;
                    }

                    InitializeCompoundCompositionDefault();
                    return compoundCompositionDefault;
                }

            case ParkConstants.RotationAngleMultiplier.Rotated_90:
                {
                    if (compoundCompositionQuarter != null && compoundCompositionQuarter.Length > 0 && compoundCompositionQuarter[0].Length > 0)
                    {
                        return compoundCompositionQuarter;
                    }

                    if (compoundCompositionDefault == null || compoundCompositionDefault.Length <= 0 || compoundCompositionDefault[0].Length <= 0)
                    {
                        InitializeCompoundCompositionDefault();
                    }
                    InitializeCompoundCompositionQuarter();
                    return compoundCompositionQuarter;
                }

            case ParkConstants.RotationAngleMultiplier.Rotated_180:
                {
                    if (compoundCompositionHalf != null && compoundCompositionHalf.Length > 0 && compoundCompositionHalf[0].Length > 0)
                    {
                        return compoundCompositionHalf;
                    }

                    if (compoundCompositionQuarter == null || compoundCompositionQuarter.Length <= 0 || compoundCompositionQuarter[0].Length <= 0)
                    {
                        if (compoundCompositionDefault == null || compoundCompositionDefault.Length <= 0 || compoundCompositionDefault[0].Length <= 0)
                        {
                            InitializeCompoundCompositionDefault();
                        }
                        InitializeCompoundCompositionQuarter();
                    }
                    InitializeCompoundCompositionHalf();
                    return compoundCompositionHalf;
                }

            case ParkConstants.RotationAngleMultiplier.Rotated_270:
                {
                    if (compoundCompositionThreeQuarters != null && compoundCompositionThreeQuarters.Length > 0 && compoundCompositionThreeQuarters[0].Length > 0)
                    {
                        return compoundCompositionThreeQuarters;
                    }

                    if (compoundCompositionHalf == null || compoundCompositionHalf.Length <= 0 || compoundCompositionHalf[0].Length <= 0)
                    {
                        if (compoundCompositionQuarter == null || compoundCompositionQuarter.Length <= 0 || compoundCompositionQuarter[0].Length <= 0)
                        {
                            if (compoundCompositionDefault == null || compoundCompositionDefault.Length <= 0 || compoundCompositionDefault[0].Length <= 0)
                            {
                                InitializeCompoundCompositionDefault();
                            }
                            InitializeCompoundCompositionQuarter();
                        }
                        InitializeCompoundCompositionHalf();
                    }
                    InitializeCompoundCompositionThreeQuarters();
                    return compoundCompositionThreeQuarters;
                }
        }
    }

    /// <summary>
    /// To initialize the compound composition for default rotation
    /// </summary>
    private void InitializeCompoundCompositionDefault()
    {
        // The grid is lenght rows by width columns, filled row by row from square; square must
        // hold at least lenght times width entries or this throws.
        compoundCompositionDefault = new bool[lenght][];
        for (int i = 0; i < compoundCompositionDefault.Length; i++)
        {
            compoundCompositionDefault[i] = new bool[width];
        }

        int iCount = 0;
        for (int i = 0; i < lenght; i++)
        {
            for (int j = 0; j < width; j++)
            {
                // A footprint of lenght 2 and width 3 reads square[0..2] into row 0 and
                // square[3..5] into row 1.
                compoundCompositionDefault[i][j] = square[iCount];
                iCount++;
            }
        }
    }

    /// <summary>
    /// To initialize the compound composition for 90 quarter rotation
    /// </summary>
    private void InitializeCompoundCompositionQuarter()
    {
        // A quarter turn swaps the dimensions, giving width rows of lenght cells.
        compoundCompositionQuarter = new bool[width][];
        for (int i = 0; i < compoundCompositionQuarter.Length; i++)
        {
            compoundCompositionQuarter[i] = new bool[lenght];
        }

        for (int i = 0; i < width; i++)
        {
            for (int j = 0; j < lenght; j++)
            {
                // Cell (j, i) of the default grid moves to (i, lenght-1-j). For lenght 2, width 3,
                // default[0][2] lands at quarter[2][1].
                compoundCompositionQuarter[i][lenght - 1 - j] = compoundCompositionDefault[j][i];
            }
        }
    }

    /// <summary>
    /// To initialize the compound composition for 180 half rotation
    /// </summary>
    private void InitializeCompoundCompositionHalf()
    {
        compoundCompositionHalf = new bool[lenght][];
        for (int i = 0; i < compoundCompositionHalf.Length; i++)
        {
            compoundCompositionHalf[i] = new bool[width];
        }

        for (int i = 0; i < lenght; i++)
        {
            for (int j = 0; j < width; j++)
            {
                // The same quarter turn applied to the 90-degree grid, which has width rows, so
                // the result returns to lenght rows by width columns.
                compoundCompositionHalf[i][width - 1 - j] = compoundCompositionQuarter[j][i];
            }
        }
    }

    /// <summary>
    /// To initialize the compound composition for 270 three quarters rotation
    /// </summary>
    private void InitializeCompoundCompositionThreeQuarters()
    {
        compoundCompositionThreeQuarters = new bool[width][];
        for (int i = 0; i < compoundCompositionThreeQuarters.Length; i++)
        {
            compoundCompositionThreeQuarters[i] = new bool[lenght];
        }

        for (int i = 0; i < width; i++)
        {
            for (int j = 0; j < lenght; j++)
            {
                // A further quarter turn of the 180-degree grid, so it needs the half grid built
                // first.
                compoundCompositionThreeQuarters[i][lenght - 1 - j] = compoundCompositionHalf[j][i];
            }
        }
    }
}
