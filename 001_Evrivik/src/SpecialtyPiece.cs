/*
 * Builds a prebuilt run of spline points from a resource file and splices it into a coaster spline
 * starting at StartIndex. SpecialtyPieceData holds the piece's placement: offset, orientation,
 * center, mirror state and manual yaw. To place it, the local shape is turned from +X to a
 * horizontal heading, shifted by the offset and clamped to a height range. While editing, a
 * selection node acts as the handle and carries one hidden control node per covered spline point,
 * each connected to its spline index; ReconnectControlNodes re-syncs those children after the
 * spline changes. Moves can queue insertion or removal of neighboring points, which a coroutine
 * applies at the end of the frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dreamteck.Splines;
using Copper.Utils;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GameSystem;

/// <summary>
/// Dispose destroys the selection node and its control nodes; the placement data is plain
/// serializable values.
/// </summary>
[System.Serializable]
public class SpecialtyPiece : IDisposable
{
    /// <summary>
    /// Resource path of the prefab cloned once per covered spline point as a hidden control node.
    /// </summary>
    protected const string SpecialInsertNotClickableNodePath = "Coaster/SpecialInsertNotClickableNode";
    /// <summary>
    /// Resource path of the handle prefab that is moved and rotated to edit the piece.
    /// </summary>
    public const string SpecialInsertNode = "Coaster/SpecialInsertNode";

    /// <summary>
    /// Shape in piece-local space, filled by LoadPointsFromFile; EndIndex and the point getters
    /// dereference it.
    /// </summary>
    public SpecialtyPiecePoints points = null;

    /// <summary>
    /// Placement state that can be restored through the data constructor or SetData: index is the
    /// first covered spline index, offset and orientation place the piece in world space, and
    /// manualRotation is yaw in degrees added by Rotate and undone by ReconnectControlNodes and
    /// MirrorPiece.
    /// </summary>
    [System.Serializable]
    public struct SpecialtyPieceData
    {
        public int index;
        public float scale;
        public float angle;
        public string filename;
        public string identificationName;
        public Vector3 center;
        public bool isMirrored;
        public Vector3 offset;
        public Vector3 orientation;
        public float manualRotation;
    }
    private SpecialtyPieceData data;

    /// <summary>
    /// Cached so the coroutine reuses one yield instruction on every call.
    /// </summary>
    WaitForEndOfFrame endOfFrame = new WaitForEndOfFrame();
    /// <summary>
    /// Handle object; while it is null, many editing methods return early or do nothing.
    /// </summary>
    protected GameObject selectionNode = null;
    /// <summary>
    /// Set from the card database when the selection node is created, and passed to the point
    /// getter by MirrorPiece.
    /// </summary>
    protected bool inverted = false;
    float maxHeightAllowed;
    float minHeightAllowed;

    float maxHeightRestriction;
    float minHeightRestriction;

    /// <summary>
    /// Unit scale, zero angle and StartIndex -1 until an index is assigned.
    /// </summary>
    public SpecialtyPiece()
    {
        data.scale = 1f;
        data.angle = 0;
        data.index = -1;
    }

    public SpecialtyPiece(SpecialtyPieceData data)
    {
        this.data = data;
    }

    public GameObject Selector
    {
        get { return selectionNode; }
    }

    public void SetData(SpecialtyPieceData data)
    {
        this.data = data;
    }

    public SpecialtyPieceData GetSpecialtyPieceData()
    {
        return data;
    }

    public void SetSpecialtyPieceDataIdentificationName(string identificationName)
    {
        data.identificationName = identificationName;
    }

    public int StartIndex
    {
        get { return data.index; }
        set { data.index = value; }
    }

    /// <summary>
    /// StartIndex plus point count minus one, e.g. index 10 with 5 points gives 14; with no loaded
    /// positions it equals StartIndex.
    /// </summary>
    public int EndIndex
    {
        get
        {
            SplinePoint[] all_points = points.GetSplinePoints();
            return data.index + (all_points == null ? 0 : (all_points.Length - 1)); 
        }
    }

    /// <summary>
    /// Takes the identification name and file from the insert data when given, otherwise reuses the
    /// stored filename. Returns false only when a filename is set and its resource fails to load;
    /// with no filename it returns true and leaves points as they were.
    /// </summary>
    public bool LoadPointsFromFile(CoasterSpecialInsertData specialtyPiece = null)
    {
        if (specialtyPiece != null)
        {
            data.identificationName = specialtyPiece.identificationName;
            data.filename = specialtyPiece.file;
        }
        if (data.filename != null)
        {
           if (!SpecialtyPiecePoints.Load(data.filename, ref points))
           {
               return false;
           }
        }
        return true;
    }

    public SplinePoint[] GetSplinePoints(bool inverted)
    {
        return points.GetSplinePoints(inverted);
    }

    /// <summary>
    /// Places the local shape in world space and returns the new array, or null when there are no
    /// points.
    /// </summary>
    public SplinePoint[] GetSplinePointsOffsettedToPositionAndOrientation(Vector3 offset, Vector3 orientation, bool inverted, float minHeightAllowed, float maxHeightAllowed)
    {

        // Only the horizontal heading is kept, so the piece never tilts; the flattened vector is
        // stored before it is normalized.
        orientation.y = 0;
        data.orientation = orientation;

        // data.offset keeps the offset as passed; the height clamp below changes only the local
        // copy used for the points and the center.
        data.offset = offset;

        orientation.Normalize();
        // The local shape is treated as facing +X; this rotation turns +X onto the requested
        // heading.
        Quaternion rotation = Quaternion.FromToRotation(Vector3.right, orientation);


        float maxSplineHeight = float.MinValue;
        float minSplineHeight = float.MaxValue;
        int highestIndex = 0;
        int lowerIndex = 0;

        SplinePoint[] points = this.points.GetSplinePoints(inverted);
        if( points == null )
        {
            return null;
        }

        // Find the highest and lowest local points so the vertical offset can be clamped against
        // them.
        for (int i = 0; i < points.Length; i++)
        {
            if (maxSplineHeight < points[i].position.y)
            {
                maxSplineHeight = points[i].position.y;
                highestIndex = i;
            }
            if (minSplineHeight > points[i].position.y)
            {
                minSplineHeight = points[i].position.y;
                lowerIndex = i;
            }
        }
        // Puts the top point exactly on the ceiling, e.g. top local y 4, offset y 10 and max 12
        // give offset y 8. The floor check runs afterwards, so when both limits are broken the
        // floor wins.
        if (maxSplineHeight + offset.y > maxHeightAllowed)
        {
            offset.y = maxHeightAllowed - points[highestIndex].position.y;
        }
        if (minSplineHeight + offset.y < minHeightAllowed)
        {
            offset.y = minHeightAllowed - points[lowerIndex].position.y;
        }

        // Rotate about the local origin first, then translate; normals are only rotated.
        for (int i = 0; i < points.Length; i++)
        {
            Vector3 newPos = rotation * points[i].position;
            Vector3 newNormal = rotation * points[i].normal;

            points[i].position = newPos;
            points[i].position += offset;
            points[i].normal = newNormal;
        }

        // The center moves by the same clamped offset as the points.
        data.center += offset;

        return points;
    }    

    /// <summary>
    /// Toggles a mirror of the local shape, rewrites the covered spline points in place and
    /// re-attaches the control nodes around the handle.
    /// </summary>
    public void MirrorPiece(SplineComputer curSplineComputer)
    {
        // Undo the manual yaw so the handle's rotation matches data.orientation again.
        selectionNode.transform.Rotate(Vector3.up, -data.manualRotation);
        data.manualRotation = 0;
        DisconnectControlNodes();

        SplinePoint[] allPoints = curSplineComputer.GetPoints();
        SplinePoint[] points = this.points.GetSplinePoints(inverted);
        // Mirroring alternates; when it turns off, the freshly fetched unmirrored shape is used
        // unchanged.
        data.isMirrored = !data.isMirrored;
        if (data.isMirrored)
        {
            // Reflect z about the mean z of the points: z' = 2*mean - z, e.g. mean 1 and z 3 give
            // -1. Normals flip their z to match.
            float meanZ = 0;
            for (int i = 0, max = points.Length; i < max; i++)
            {
                meanZ += points[i].position.z;
            }
            meanZ /= points.Length;
            for (int i = 0, max = points.Length; i < max; i++)
            {
                SplinePoint point = points[i];
                point.position.z -= (point.position.z - meanZ) * 2;
                point.normal.z = -point.normal.z;

                points[i] = point;
            }

        }


        // Reapply the stored heading and offset; the height clamp used when the piece was placed
        // is not repeated here.
        Vector3 orientation = data.orientation;

        Quaternion rotation = Quaternion.FromToRotation(Vector3.right, orientation);
        Quaternion rotationNormal = Quaternion.FromToRotation(Vector3.right, orientation);


        // Overwrites StartIndex..StartIndex+count-1 of the full array, so the spline must already
        // hold the piece there.
        int j = StartIndex;
        for (int i = 0, max = points.Length; i < max; i++)
        {
            Vector3 newPos = rotation * points[i].position;
            Vector3 newNormal = rotationNormal * points[i].normal;

            allPoints[j].position = newPos;
            allPoints[j].position += data.offset;
            allPoints[j].normal = newNormal;
            j++;
        }


        // The points are pushed first because ReconnectControlNodes re-reads them from the
        // computer to place the control nodes.
        curSplineComputer.SetPoints(allPoints);

        // Saved because ReconnectControlNodes recenters the handle.
        Vector3 oldselectionNodePosition = selectionNode.transform.position;

        int blackIndex;
        ReconnectControlNodes(curSplineComputer, true, out blackIndex);

        curSplineComputer.SetPoints(allPoints);

        // Restore the handle; if its point sits at a child index above 0, that spline point is
        // moved under the handle in world space.
        selectionNode.transform.position = oldselectionNodePosition;
        if (blackIndex > 0)
        {
            allPoints[blackIndex + StartIndex].position = oldselectionNodePosition;
            curSplineComputer.SetPoint(blackIndex + StartIndex, allPoints[blackIndex + StartIndex], SplineComputer.Space.World);


        }
    }

    /// <summary>
    /// Averages point positions into data.center. When the covered range lies inside the array and
    /// past CoasterEditor.NonEditableNodesIndex, it averages points[StartIndex..EndIndex], e.g.
    /// StartIndex 4 and EndIndex 6 average indices 4, 5 and 6 with factor 1/3. Otherwise it
    /// averages the first EndIndex-StartIndex+1 entries, as for a piece-local array.
    /// </summary>
    protected void SetPieceCenter(SplinePoint[] points = null)
    {
        data.center = Vector3.zero;
        SplinePoint[] pts = points;
        int totalPoints = EndIndex - StartIndex + 1;
        if (pts == null || StartIndex < CoasterEditor.NonEditableNodesIndex ||
            StartIndex >= points.Length ||
            EndIndex < CoasterEditor.NonEditableNodesIndex ||
            EndIndex >= points.Length)
        {
            for (int i = 0; i < totalPoints; i++)
            {
                    data.center += pts[i].position;
            }
            data.center *= (1f / totalPoints);
        }
        else
        {
            for (int i = StartIndex; i <= EndIndex; i++)
            {
                data.center += pts[i].position;
            }
            data.center *= (1f / totalPoints);
        }
    }

    /// <summary>
    /// Returns the first point in the piece's range colored black, or the center when none is black
    /// or the range overruns the array. It also refreshes data.center.
    /// </summary>
    public Vector3 GetPositionOfPointSelectedAsHandle( SplinePoint[] points)
    {
        SetPieceCenter(points);
        if (EndIndex > (points.Length-1))
        {
            return data.center;
        }

        for (int i = StartIndex; i <= EndIndex; i++)
        {
            if (points[i].color == Color.black)
            {
                return points[i].position;
            }
        }
        return data.center;
    }

    /// <summary>
    /// Does nothing when the range overruns the spline or no selection node exists.
    /// </summary>
    protected void GenerateControlNodes(SplineComputer computer)
    {
        SplinePoint[] allPoints = computer.GetPoints();

        if (EndIndex > (allPoints.Length - 1))
        {
            return;
        }

        if (selectionNode == null)
        {
            return;
        }

        // Destroy old control nodes of the selection node
        for (int i = 0; i < selectionNode.transform.childCount; i++)
        {
            UnityEngine.Object.Destroy(selectionNode.transform.GetChild(i));
        }

        // Generating control nodes
        for (int i = StartIndex; i <= EndIndex; i++)
        {
            GameObject newControlNode = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(SpecialInsertNotClickableNodePath));

            // As children, control nodes follow the handle when it moves or rotates.
            newControlNode.transform.parent = selectionNode.transform;

            newControlNode.transform.position = allPoints[i].position;
            // Ties this node to spline point i.
            newControlNode.GetComponent<Node>().AddConnection(computer, i);

            // Hidden so only the handle shows.
            newControlNode.GetComponent<MeshRenderer>().enabled = false;
        }
    }

    /// <summary>
    /// Clears each control node's spline links without destroying it; ReconnectControlNodes links
    /// them again later.
    /// </summary>
    public void DisconnectControlNodes()
    {
        if (selectionNode == null)
        {
            return;
        }

        for (int i = 0; i < selectionNode.transform.childCount; i++)
        {
            Node node = selectionNode.transform.GetChild(i).GetComponent<Node>();
            node.ClearConnections();
        }

    }

    /// <summary>
    /// Snaps child i to point StartIndex+i, using the given points or else the computer's, and
    /// links it to that index. blackIndex returns the child whose point has SpecialSelectorColor,
    /// or -1. The loop runs over the child count, so there must be no more children than points
    /// after StartIndex.
    /// </summary>
    public void ReconnectControlNodes(SplineComputer computer, bool repositionSelectionNode, out int blackIndex, SplinePoint[] points = null, bool verifyDesconnection = false)
    {
        blackIndex = -1;

        // The manual yaw is undone and zeroed, so every re-sync resets the handle's rotation.
        if (selectionNode != null)
            selectionNode.transform.Rotate(Vector3.up, -data.manualRotation);
        data.manualRotation = 0;

        if (points == null)
        {
            points = computer.GetPoints();
        }

        if (EndIndex > (points.Length - 1))
        {
            return;
        }

        if (selectionNode == null)
        {
            return;
        }
        if (verifyDesconnection)
        {
            for (int i = 0; i < selectionNode.transform.childCount; i++)
            {
                Node node = selectionNode.transform.GetChild(i).GetComponent<Node>();
                node.ClearConnections();
            }
        }

        // World positions are cached because moving the parent below drags the children with it.
        Vector3[] controlNodesPosition = new Vector3[selectionNode.transform.childCount];
        for (int i = 0, j = StartIndex; i < selectionNode.transform.childCount; i++, j++)
        {
            Node node = selectionNode.transform.GetChild(i).GetComponent<Node>();

            node.transform.position = points[j].position;
            node.AddConnection(computer, j);

            if (points[j].color == CoasterEditor.SpecialSelectorColor)
            {
                blackIndex = i;
            }

            controlNodesPosition[i] = node.transform.position;
        }

        // The handle goes to the handle point, or else to the average of the control nodes (nodes
        // at x 0, 2 and 4 give x 2), and that position becomes the new offset.
        if (repositionSelectionNode)
        {
            if (blackIndex >= 0)
            {
                selectionNode.transform.position = controlNodesPosition[blackIndex];
            }
            else
            {
                Vector3 newNodePosition = Vector3.zero;
                for (int i = 0; i < selectionNode.transform.childCount; i++)
                {
                    newNodePosition += controlNodesPosition[i];
                }

                selectionNode.transform.position = newNodePosition / selectionNode.transform.childCount;
            }
            data.offset = selectionNode.transform.position;

            // Put the children back at their cached world positions, undoing the shift from moving
            // their parent.
            for (int i = 0; i < selectionNode.transform.childCount; i++)
            {
                Node node = selectionNode.transform.GetChild(i).GetComponent<Node>();
                node.transform.position = controlNodesPosition[i];
            }

        }

    }

    /// <summary>
    /// Object.Destroy is deferred to the end of the frame, so childCount and GetChild(i) stay
    /// stable during the loop.
    /// </summary>
    protected void DestroyControlNodes()
    {
        if (selectionNode == null)
        {
            return;
        }

        for (int i = 0; i < selectionNode.transform.childCount; i++)
        {
            selectionNode.transform.GetChild(i).gameObject.GetComponent<Node>().ClearConnections();
            UnityEngine.Object.Destroy(selectionNode.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Returns world positions in child order, or null without a selection node.
    /// </summary>
    public Vector3[] GetPointsPositionsOnEdition()
    {
        Vector3[] positions = null;
        if (selectionNode != null)
        {
            positions = new Vector3[selectionNode.transform.childCount];
            for (int i = 0; i < selectionNode.transform.childCount; i++)
            {
                positions[i] = selectionNode.transform.GetChild(i).position;
            }
        }
        return positions;
    }

    /// <summary>
    /// Creates the handle only when none exists. It is placed at the handle point or center and
    /// parented with its world position kept. It then gets its control nodes, and if no offset is
    /// stored, the offset and orientation are taken from the spline.
    /// </summary>
    public void GenerateSelectionNode(SplineComputer computer, GameObject parent)
    {
        if (selectionNode == null)
        {
            data.manualRotation = 0;
            selectionNode = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(SpecialInsertNode));
            selectionNode.transform.position = GetPositionOfPointSelectedAsHandle(computer.GetPoints());
            selectionNode.transform.SetParent(parent.transform, true);
            this.GenerateControlNodes(computer);

            // A zero offset counts as not set.
            if (data.offset == Vector3.zero)
            {
                GetPieceOffset(computer, StartIndex, EndIndex, computer.GetPoints());
            }

            inverted = CardDatabase.GetSpecialtyPieceData(data.identificationName).invertedSpline;
        }
    }


    /// <summary>
    /// Unlike Dispose, also clears the field, so GenerateSelectionNode can build a fresh handle
    /// later.
    /// </summary>
    public void DestroySelectionNode()
    {
        DestroyControlNodes();
        UnityEngine.Object.Destroy(selectionNode);
        selectionNode = null;
    }

    public void SetPosition(Vector3 newPosition)
    {
        if (selectionNode != null)
        {
            selectionNode.transform.position = newPosition;
        }
    }

    /// <summary>
    /// Sets offset to the midpoint of the points at indexA and indexB, e.g. (0,0,0) and (4,2,0)
    /// give (2,1,0). Orientation becomes the spline tangent there, turned 180 degrees about up for
    /// inverted pieces, with y zeroed afterwards and no normalizing.
    /// </summary>
    public void GetPieceOffset(SplineComputer curSplineComp, int indexA, int indexB, SplinePoint[] splinePoints )
    {
        Vector3 cachedEndPointPos = splinePoints[indexA].position;
        Vector3 cachedStartPointPos = splinePoints[indexB].position;

        data.offset = (cachedEndPointPos + cachedStartPointPos) / 2;
        data.orientation = CoasterTools.ComputeTangentVectorInPosition(curSplineComp, data.offset);
        if (CardDatabase.GetSpecialtyPieceData(data.identificationName).invertedSpline)
        {
            data.orientation = Quaternion.AngleAxis(180, Vector3.up) * data.orientation;
        }
        data.orientation.y = 0;

    }


    /// <summary>
    /// Moves the handle only when the target world block exists and is unlocked; otherwise, or
    /// without a handle, it returns false. The control nodes follow as children.
    /// </summary>
    public bool Move(Vector3 distance, SplineComputer computer, CoasterSupportsManager supportsManager, SpecialtyPiecesContainer pieces, CoasterEditor editor, Action<Node> OnNodeAdded, GameObject nodesParent, float maxBanking, bool checkDistances)
    {
        if (selectionNode != null)
        {
            Vector3 newPos = selectionNode.transform.position;
            World world = ParkManager.currentParkManager.GetWorld();
            WorldBlock newBlock = world.GetBlockAtPosition(newPos + distance);
            if (newBlock == null || newBlock.IsLocked() )
            {
                return false;
            }

            selectionNode.transform.position += distance;
            if (checkDistances)
            {
                VerifySeparationSpecialtyAndNeighbors(world, computer, supportsManager, pieces, editor, OnNodeAdded, nodesParent, maxBanking);
            }
            return true;
        }

        return false;

    }

    /// <summary>
    /// Looks at the points just after EndIndex and just before StartIndex. A fill point is queued
    /// where the gap is wide enough, and a neighbor closer than half of MinDistanceToMergeNodes is
    /// queued for removal. StartIndex must be at least 1, because the point before it is read
    /// without a bounds check.
    /// </summary>
    void VerifySeparationSpecialtyAndNeighbors(World world, SplineComputer computer, CoasterSupportsManager supportsManager, SpecialtyPiecesContainer pieces, CoasterEditor editor, Action<Node> OnNodeAdded, GameObject nodesParent, float maxBanking)
    {
        int firstPointBeforeSpecial = StartIndex - 1;
        SplinePoint fillupPoint = new SplinePoint();
        int lastPointAfterSpecial = EndIndex + 1;
        SplinePoint[] curSplinePoints = computer.GetPoints();

        List<MovingNodesAroundParam> paramList = new List<MovingNodesAroundParam>();

        Color tmpColor;
        int iterations = 15;

        // The after-side check needs a point past the piece.
        if (curSplinePoints.Length > lastPointAfterSpecial)
        {
            tmpColor = curSplinePoints[lastPointAfterSpecial].color;
            if (CoasterTools.CreateSplinePointIfLargerThanMin(computer, EndIndex, lastPointAfterSpecial, iterations, out fillupPoint, maxBanking, 0.5f))
            {

                // The fill point's color alternates with its neighbor: blue if the neighbor is
                // white, white otherwise.
                fillupPoint.color = tmpColor == Color.white ? Color.blue : Color.white;
                paramList.Add(FillUpParam(true, false, lastPointAfterSpecial, fillupPoint));
            }
            else if ((!computer.isClosed && curSplinePoints.Length > (lastPointAfterSpecial + 1)) ||
                computer.isClosed && curSplinePoints.Length > (lastPointAfterSpecial + 2))
            {

                // Removal needs points left beyond the neighbor (one more for an open spline, two
                // for a closed one), and the neighbor must belong to no specialty piece.
                if (CoasterTools.GetSpecialtyPieceContainingIndex(lastPointAfterSpecial, pieces) == null &&
                        CoasterTools.VerifyIfPointsDistanceIsBelowMin(computer, EndIndex, lastPointAfterSpecial, CoasterEditor.MinDistanceToMergeNodes / 2f))
                {

                    paramList.Add(FillUpParam(false, false, lastPointAfterSpecial, fillupPoint));
                }
            }
        }

        // On this side, a neighbor carrying SpecialNodeColor is never removed.
        tmpColor = curSplinePoints[firstPointBeforeSpecial].color;
        if (CoasterTools.CreateSplinePointIfLargerThanMin(computer, firstPointBeforeSpecial, StartIndex, iterations, out fillupPoint, maxBanking, 0.5f))
        {
            fillupPoint.color = tmpColor == Color.white ? Color.blue : Color.white;
            paramList.Add(FillUpParam(true, true, StartIndex, fillupPoint));
        }
        else if (tmpColor != CoasterEditor.SpecialNodeColor &&
                CoasterTools.VerifyIfPointsDistanceIsBelowMin(computer, StartIndex, firstPointBeforeSpecial, CoasterEditor.MinDistanceToMergeNodes / 2f))
        {
            paramList.Add(FillUpParam(false, true, firstPointBeforeSpecial, fillupPoint));
        }

        // End-side changes are queued before start-side ones; they touch only indices above
        // StartIndex, so applying them first keeps the start-side index valid.
        CoroutineRunner.RunCoroutine(ApplyTrackModification(supportsManager, computer, paramList, editor, pieces, OnNodeAdded, nodesParent));
    }

    /// <summary>
    /// newPoint is set only for insertions; removals keep the default point.
    /// </summary>
    MovingNodesAroundParam FillUpParam(bool isAdding, bool isLower, int index, SplinePoint newPoint)
    {
        MovingNodesAroundParam param;
        param = new MovingNodesAroundParam();
        param.adding = isAdding;
        if (isAdding)
        {
            param.newPoint = newPoint;
        }
        param.lower = isLower;
        param.pointIndex = index;
        return param;
    }

    /// <summary>
    /// Waits for the end of the frame, applies the queued inserts and removals in list order, then
    /// remaps support posts to the updated node list.
    /// </summary>
    IEnumerator ApplyTrackModification(CoasterSupportsManager supportsManager, SplineComputer computer, List<MovingNodesAroundParam> paramList, CoasterEditor editor, SpecialtyPiecesContainer pieces, Action<Node> OnNodeAdded, GameObject nodesParent)
    {
        yield return endOfFrame;

        int indexModifier = 0;

        for (int i = 0, max = paramList.Count; i < max; i++)
        {
            if (paramList[i].adding)
            {
                CoasterTools.InsertNode(computer, paramList[i].pointIndex + indexModifier, paramList[i].newPoint, supportsManager,  pieces, nodesParent, editor, OnNodeAdded, false, false, true);
            }
            else
            {
                CoasterTools.RemoveNode(computer, paramList[i].pointIndex + indexModifier, supportsManager, pieces, nodesParent, editor, true);
            }


        }

        supportsManager.RemapPostIndexes(editor.coasterNodes.ToArray());
        supportsManager.AdjustPosts();
    }

    /// <summary>
    /// One queued change: insert newPoint at pointIndex when adding, otherwise remove the point at
    /// pointIndex.
    /// </summary>
    struct MovingNodesAroundParam
    {
        public SplinePoint newPoint;
        public bool adding;
        public int pointIndex;
        public bool lower;
    }

    /// <summary>
    /// Yaws the handle and data.orientation by angle degrees and adds it to manualRotation. Does
    /// nothing without a handle.
    /// </summary>
    public void Rotate(float angle)
    {
        if (selectionNode != null)
        {
            selectionNode.transform.Rotate(Vector3.up, angle);
            data.orientation = Quaternion.AngleAxis(angle, Vector3.up) * data.orientation;
            data.manualRotation += angle;
        }
    }

    public void ShowControlNodes(bool show)
    {

    }

    /// <summary>
    /// Shifts the piece vertically so its covered points stay within the allowed range. Returns -1
    /// when clamped to the floor and 1 when clamped to the ceiling (the floor is checked first),
    /// otherwise 0. Example: lowest y 2, change -5 and min 0 give offset -2 and return -1.
    /// </summary>
    public int ChangeHeight(float heightToChange, float minHeightAllowed, float maxHeightAllowed, SplineComputer computer, CoasterSupportsManager supportsManager, SpecialtyPiecesContainer pieces, CoasterEditor editor, Action<Node> OnNodeAdded, GameObject nodesParent, float maxBanking, CoasterTypeEnum coasterType, out float endY, bool checkDistances)
    {
        int returnState = 0;

        SplinePoint[] splinePoints = computer.GetPoints();
        float maxHeightPoints = float.MinValue;
        float minHeightPoints = float.MaxValue;
        for (int i = StartIndex; i <= EndIndex; i++)
        {
            if (splinePoints[i].position.y > maxHeightPoints)
            {
                maxHeightPoints = splinePoints[i].position.y;
            }
            if (splinePoints[i].position.y < minHeightPoints)
            {
                minHeightPoints = splinePoints[i].position.y;
            }
        }
        float newHeightOffset = heightToChange;
        if (minHeightPoints + heightToChange < minHeightAllowed)
        {
            newHeightOffset = minHeightAllowed - minHeightPoints;
            returnState = -1;
        }
        else if (maxHeightPoints + heightToChange > maxHeightAllowed)
        {
            newHeightOffset = maxHeightAllowed - maxHeightPoints;
            returnState = 1;
        }

        Move(new Vector3(0, newHeightOffset, 0), computer, supportsManager, pieces, editor, OnNodeAdded, nodesParent, maxBanking, checkDistances);
        // Uses the snapshot read before the move, plus the applied offset.
        endY = splinePoints[EndIndex].position.y + newHeightOffset;

        return returnState;
    }

    /// <summary>
    /// Leaves selectionNode unchanged, unlike DestroySelectionNode.
    /// </summary>
    public void Dispose()
    {
        DestroyControlNodes();
        if (selectionNode != null)
        {
            UnityEngine.Object.Destroy(selectionNode);
        }
    }
}
