/*
 * Wraps an array of specialty piece data in one serializable object.
 */
using System;
using Evrivik.RCTM.DataManager;

[Serializable]
public class ListOfSpecialtyPieces
{
    public SpecialtyPiece.SpecialtyPieceData[] specialtyPiecesList;
}
