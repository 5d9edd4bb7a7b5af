/*
 * Scene component that owns a coaster's specialty pieces and forwards editor operations to each
 * one. Pieces are created from insert data or restored from saved placement data, and are disposed
 * when removed. Their StartIndex values are shifted when spline points are inserted or removed
 * before them, so each piece keeps covering its own points.
 */
using System.Collections.Generic;
using UnityEngine;
using Evrivik.RCTM.Database;
using Dreamteck.Splines;
using Evrivik.RCTM.GeneratedEnums;

public class SpecialtyPiecesContainer : MonoBehaviour 
{
	public static string PiecesPath = "Coaster/SpecialtyPieces/";
    public static string PiecesWaterPath = "CoasterWater/SpecialtyPieces/";

    protected List<SpecialtyPiece> pieces = new List<SpecialtyPiece>(10);

    public List<SpecialtyPiece> Pieces
    {
        get { return pieces; }
    }

    /// <summary>
    /// Returns the new piece, or disposes it and returns null when its points file fails to load.
    /// </summary>
    public SpecialtyPiece AddPiece(CoasterSpecialInsertData specialtyPiece)
    {
        SpecialtyPiece newPiece = new SpecialtyPiece();

        if (newPiece.LoadPointsFromFile(specialtyPiece))
        {
            pieces.Add(newPiece);
            return newPiece;
        }
        else
        {
            newPiece.Dispose();
        }

        return null;
    }

    /// <summary>
    /// A null array leaves the current pieces untouched; otherwise all existing pieces are disposed
    /// first. Pieces without an identification name get a best guess from their filename and
    /// coaster type.
    /// </summary>
    public void InitializeWithPiecesArray(SpecialtyPiece.SpecialtyPieceData[] piecesArray, CoasterTypeEnum coasterType)
    {
        if (piecesArray == null)
        {
            return;
        }
        RemoveAll();
        int count = piecesArray.Length;
        for (int i = 0; i < count; i++)
        {
            SpecialtyPiece.SpecialtyPieceData data = piecesArray[i];
            var specialtyPiece = new SpecialtyPiece(data);
            if (string.IsNullOrEmpty(data.identificationName))
            {
                specialtyPiece.SetSpecialtyPieceDataIdentificationName(CardDatabase.BestGuessSpecialtyPieceId(data.filename, coasterType));
            }

            specialtyPiece.LoadPointsFromFile();
            pieces.Add(specialtyPiece);
        }
    }

    public bool RemovePiece(SpecialtyPiece piece)
    {
        piece.Dispose();
        return pieces.Remove(piece);
    }

    protected void RemoveAll()
    {
        for (int i = 0; i < pieces.Count; i++)
        {
            pieces[i].Dispose();
        }
        pieces.Clear();
    }

    /// <summary>
    /// Shifts only pieces starting strictly after fromIndex; with fromIndex 5 and offset 1, a piece
    /// at 5 stays and one at 6 becomes 7.
    /// </summary>
    public void UpdateIndexes(int fromIndex, int offset)
    {
        for (int i = 0; i < pieces.Count; i++)
        {
            if (pieces[i].StartIndex > fromIndex)
            {
                pieces[i].StartIndex += offset;
            }
        }
    }

    /// <summary>
    /// Inclusive variant: pieces at or after fromIndex shift by offset, except movingPiece, which
    /// shifts by specialOffest.
    /// </summary>
    public void UpdateIndexes(int fromIndex, int offset, SpecialtyPiece movingPiece, int specialOffest)
    {
        for (int i = 0; i < pieces.Count; i++)
        {
            if (pieces[i].StartIndex >= fromIndex)
            {
                if (pieces[i] == movingPiece)
                {
                    pieces[i].StartIndex += specialOffest;
                }
                else
                {
                    pieces[i].StartIndex += offset;
                }

            }
        }
    }

    public void DisconnectControlNodes()
    {
        for (int i = 0; i < pieces.Count; i++)
        {
            Pieces[i].DisconnectControlNodes();
        }
    }

    /// <summary>
    /// The optional disconnect runs for every piece before any reconnect, so each piece's own check
    /// is turned off; the handle index each returns is discarded.
    /// </summary>
    public void ReconnectControlNodes(SplineComputer computer, bool movingSpecial, bool validateDisconnection = false, SplinePoint[] points = null)
    {
        if (validateDisconnection)
        {
            for (int i = 0; i < pieces.Count; i++)
            {
                Pieces[i].DisconnectControlNodes();
            }
        }
        int blackIndex;
        for (int i = 0; i < pieces.Count; i++)
        {
            Pieces[i].ReconnectControlNodes(computer, movingSpecial,out blackIndex, points, false);
        }
    }
    /// <summary>
    /// Each handle is parented to this component's game object.
    /// </summary>
    public void CreateSelectionNodes(SplineComputer computer)
    {
        for (int i = 0; i < pieces.Count; i++)
        {
            pieces[i].GenerateSelectionNode(computer, this.gameObject);
        }
    }

    public void DeleteSelectionNodes()
    {
        for (int i = 0; i < pieces.Count; i++)
        {
            pieces[i].DestroySelectionNode();
        }
    }
}
