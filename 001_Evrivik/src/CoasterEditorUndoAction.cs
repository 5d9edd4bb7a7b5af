using Evrivik.RCTM;
using UnityEngine;
using Dreamteck.Splines;

/// <summary>
/// Specific implementation of an undo action, implement everything needed in coasterEditor to use this serializable class
/// It must be sufficient regarding values usage to restore coaster what ever type it is
/// </summary>
public class CoasterEditorUndoAction:UndoAction
{
    /// <summary>
    /// Each value tells the undo handler which of the fields below it needs to read.
    /// </summary>
    public enum CoasterManipulations
    {
        Position,
        Elevation,
        Banking,
        ClosingTrack,
        OpeningTrack,
        Removing,
        AddingSpecial,
        RemovingSpecial,
        MirroringSpecial,
        RotatingSpecial,
        MovingSpecial,
        RemoveLast,
        AddingNode,
        Flatten
    };

    public CoasterManipulations manipulationType;

    //to restore previous or previous-previous Node of a SuperNode for instance
    public int nodeIndex;

    //especially for new type that consist on moving two points of a superNode at the same time
    public int secondIndex;

    public Vector3 vector;
    public SplinePoint[] points;

    public SpecialtyPiece specialtyPiece;

    /// <summary>
    /// When true, the undo of this action also undoes the action recorded before it, so steps made
    /// together are reverted as one.
    /// </summary>
    public bool undoNextAction = false;

    public bool movedSpecialPieces;

    /// <summary>
    /// The node count at the time of recording, used to restore the track length.
    /// </summary>
    public int numberOfNodes;
}
