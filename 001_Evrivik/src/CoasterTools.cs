using System;
using System.Collections.Generic;
using Dreamteck.Splines;
using UnityEngine;

/// <summary>
/// The coaster track maths shared by the editor, the super node, the specialty pieces, the posts and the
/// trains: tangents and banking at spline points, the links between control nodes and spline points, and the
/// insertion and removal of track points with everything that follows them (node objects, posts, pieces).
/// </summary>
public static class CoasterTools
{
    /// <summary>One change queued by DelayedNodeChanges: a point to add (newPoint) or the neighbour to remove.</summary>
    public struct NodeDelayParameters
    {
        public SplinePoint newPoint;
        public bool isAdding;
        public bool isLower;
    }

    public static Vector4 toVector4(Vector3 position)
    {
        return new Vector4(position.x, position.y, position.z, 1f);
    }

    /// <summary>The direction of the track at the place of the spline nearest to the position.</summary>
    public static Vector3 ComputeTangentVectorInPosition(SplineComputer computer, Vector3 position)
    {
        return computer.Evaluate(computer.Project(position)).direction;
    }

    /// <summary>The direction of the track at the point the node is connected to (at the node when it has none).</summary>
    public static Vector3 ComputeTangentVectorInNode(SplineComputer computer, Node node)
    {
        Node.Connection connection = node.GetConnection();
        return ComputeTangentVectorInPosition(computer, connection != null ? connection.point.position : node.transform.position);
    }

    /// <summary>The heading of the track at the node: its tangent made level, or the tangent itself where the track is vertical.</summary>
    public static Vector3 ComputeMainTangentVectorInNode(SplineComputer computer, Node node)
    {
        Vector3 tangent = ComputeTangentVectorInNode(computer, node);
        Vector3 heading = new Vector3(tangent.x, 0f, tangent.z);
        return heading.sqrMagnitude > 1e-6f ? heading.normalized : tangent.normalized;
    }

    /// <summary>
    /// The banking of a point in degrees: the signed angle, about the tangent, from the up direction to the
    /// normal (both taken across the tangent), so that Quaternion.AngleAxis(angle, tangent) turns the first
    /// onto the second. 0 where the track is vertical.
    /// </summary>
    public static float ComputeAngleOfPoint(Vector3 normal, Vector3 tangent)
    {
        if (tangent.sqrMagnitude < 1e-8f)
        {
            return 0f;
        }
        Vector3 up = Vector3.ProjectOnPlane(Vector3.up, tangent);
        Vector3 across = Vector3.ProjectOnPlane(normal, tangent);
        if (up.sqrMagnitude < 1e-8f || across.sqrMagnitude < 1e-8f)
        {
            return 0f;
        }
        return Vector3.SignedAngle(up, across, tangent);
    }

    public static bool GetPointIndexFromNode(Node node, out int index)
    {
        Node.Connection connection = node != null ? node.GetConnection() : null;
        index = connection != null ? connection.pointIndex : -1;
        return connection != null;
    }

    /// <summary>The place in <paramref name="nodes"/> of the node connected to the spline point.</summary>
    public static bool GetNodeIndexFromPointIndex(Node[] nodes, int pointIndex, out int nodeIndex)
    {
        for (nodeIndex = 0; nodeIndex < nodes.Length; nodeIndex++)
        {
            int index;
            if (GetPointIndexFromNode(nodes[nodeIndex], out index) && index == pointIndex)
            {
                return true;
            }
        }
        nodeIndex = -1;
        return false;
    }

    /// <summary>The piece whose points run over the index (StartIndex to EndIndex), or null.</summary>
    public static SpecialtyPiece GetSpecialtyPieceContainingIndex(int index, SpecialtyPiecesContainer pieces)
    {
        if (pieces == null)
        {
            return null;
        }
        List<SpecialtyPiece> list = pieces.Pieces;
        for (int i = 0; i < list.Count; i++)
        {
            if (index >= list[i].StartIndex && index <= list[i].EndIndex)
            {
                return list[i];
            }
        }
        return null;
    }

    /// <summary>The first index from <paramref name="index"/> on (or back, with backwards) that no piece covers.</summary>
    public static int FindIndexOutSpecialtyPieces(int index, SpecialtyPiecesContainer pieces, bool backwards)
    {
        SpecialtyPiece piece = GetSpecialtyPieceContainingIndex(index, pieces);
        while (piece != null)
        {
            index = backwards ? piece.StartIndex - 1 : piece.EndIndex + 1;
            piece = GetSpecialtyPieceContainingIndex(index, pieces);
        }
        return index;
    }

    /// <summary>
    /// Whether the two points lie closer than <paramref name="minDistance"/> and, when a height limit is given,
    /// closer than <paramref name="minHeightDistance"/> in height too.
    /// </summary>
    public static bool VerifyIfPointsDistanceIsBelowMin(SplineComputer computer, int indexA, int indexB, float minDistance, float minHeightDistance = float.MaxValue)
    {
        if (indexA < 0 || indexB < 0 || indexA >= computer.pointCount || indexB >= computer.pointCount)
        {
            return false;
        }
        Vector3 a = computer.GetPoint(indexA).position;
        Vector3 b = computer.GetPoint(indexB).position;
        return Vector3.Distance(a, b) < minDistance && Mathf.Abs(a.y - b.y) < minHeightDistance;
    }

    /// <summary>
    /// When the two points lie further apart than <paramref name="minDistance"/>, gives a new point at
    /// <paramref name="fraction"/> of the way from the first to the second (position on the straight line,
    /// normal from the spline there, banked at most <paramref name="maxBanking"/> degrees) and returns true.
    /// </summary>
    public static bool CreateSplinePointIfLargerThanMin(SplineComputer computer, int indexA, int indexB, float minDistance, out SplinePoint newPoint, float maxBanking, float fraction)
    {
        newPoint = new SplinePoint();
        if (indexA < 0 || indexB < 0 || indexA >= computer.pointCount || indexB >= computer.pointCount)
        {
            return false;
        }
        SplinePoint a = computer.GetPoint(indexA);
        SplinePoint b = computer.GetPoint(indexB);
        if (Vector3.Distance(a.position, b.position) <= minDistance)
        {
            return false;
        }
        newPoint = PointBetween(computer, a.position, b.position, fraction, maxBanking);
        return true;
    }

    /// <summary>
    /// The changes that keep the span between a node's point and its neighbour (one side) near
    /// <paramref name="minDistanceFromNode"/> long: points to add when the span is longer, ordered from the
    /// neighbour towards the node; or the neighbour to remove when it came closer than
    /// <paramref name="fraction"/> of that distance, or was passed (it no longer lies against
    /// <paramref name="direction"/> from the node). Fixed points (station, track end, pieces) are never removed.
    /// </summary>
    public static List<NodeDelayParameters> DelayedNodeChanges(SplineComputer computer, int nodeIndex, int neighborIndex, float minDistanceFromNode, Vector3 direction, CoasterEditor editor, float fraction)
    {
        List<NodeDelayParameters> changes = new List<NodeDelayParameters>();
        SplinePoint[] points = computer.GetPoints();
        if (nodeIndex < 0 || neighborIndex < 0 || nodeIndex >= points.Length || neighborIndex >= points.Length || minDistanceFromNode <= 0f)
        {
            return changes;
        }
        bool isLower = neighborIndex < nodeIndex;
        Vector3 nodePosition = points[nodeIndex].position;
        Vector3 neighborPosition = points[neighborIndex].position;
        float span = Vector3.Distance(nodePosition, neighborPosition);
        bool passed = direction != Vector3.zero && Vector3.Dot(neighborPosition - nodePosition, -direction) < 0f;

        if (passed || span < minDistanceFromNode * fraction)
        {
            bool fixedPoint = points[neighborIndex].color == CoasterEditor.SpecialNodeColor
                || points[neighborIndex].color == CoasterEditor.SpecialSelectorColor
                || neighborIndex < CoasterEditor.NonEditableNodesIndex
                || neighborIndex >= points.Length - 1;
            if (!fixedPoint)
            {
                changes.Add(new NodeDelayParameters { isAdding = false, isLower = isLower });
            }
        }
        else if (span > minDistanceFromNode)
        {
            int segments = Mathf.CeilToInt(span / minDistanceFromNode);
            for (int i = segments - 1; i >= 1; i--)
            {
                changes.Add(new NodeDelayParameters
                {
                    isAdding = true,
                    isLower = isLower,
                    newPoint = PointBetween(computer, nodePosition, neighborPosition, (float)i / segments, 180f)
                });
            }
        }
        return changes;
    }

    /// <summary>
    /// Inserts a spline point at <paramref name="index"/>: the later points, the node connections, the pieces and
    /// the posts move up by one; a plain or vertebra point gets its node object (shown only for a plain point)
    /// in the editor's node list, and a plain point a post. A node that becomes the track's end is handed to
    /// <paramref name="onNodeAdded"/>.
    /// </summary>
    public static void InsertNode(SplineComputer computer, int index, SplinePoint point, CoasterSupportsManager supportsManager, SpecialtyPiecesContainer pieces, GameObject nodesParent, CoasterEditor editor, Action<Node> onNodeAdded, bool registerAction = false, bool removingSpecial = false, bool movingSpecial = false)
    {
        SplinePoint[] points = computer.GetPoints();
        index = Mathf.Clamp(index, 0, points.Length);

        if (registerAction)
        {
            UndoManager.AddUndoActionToHistory(new CoasterEditorUndoAction
            {
                manipulationType = CoasterEditorUndoAction.CoasterManipulations.AddingNode,
                nodeIndex = index,
                points = points,
                numberOfNodes = editor.coasterNodes.Count
            });
        }

        ShiftConnections(editor, computer, index, 1);

        Node node = null;
        bool special = point.color == CoasterEditor.SpecialNodeColor || point.color == CoasterEditor.SpecialSelectorColor;
        if (!special)
        {
            node = CreateNodeObject(computer, point, index, nodesParent);
            point.connectedNode = node;
        }

        SplinePoint[] newPoints = new SplinePoint[points.Length + 1];
        Array.Copy(points, 0, newPoints, 0, index);
        newPoints[index] = point;
        Array.Copy(points, index, newPoints, index + 1, points.Length - index);
        computer.SetPoints(newPoints);

        if (pieces != null)
        {
            pieces.UpdateIndexes(index - 1, 1);
            pieces.ReconnectControlNodes(computer, movingSpecial, true);
        }

        if (supportsManager != null)
        {
            if (point.color == CoasterEditor.NodeColor && index >= CoasterEditor.NonEditableNodesIndex)
            {
                supportsManager.InsertPost(computer, index, point, movingSpecial, removingSpecial);
            }
            else if (!removingSpecial)
            {
                supportsManager.MovePostIndexesFromIndex(index, 1);
            }
        }

        if (node != null)
        {
            List<Node> nodes = editor.coasterNodes;
            int place = 0;
            while (place < nodes.Count)
            {
                int pointIndex;
                if (GetPointIndexFromNode(nodes[place], out pointIndex) && pointIndex > index)
                {
                    break;
                }
                place++;
            }
            nodes.Insert(place, node);
            node.transform.SetSiblingIndex(place);

            if (place == nodes.Count - 1)
            {
                editor.lastNode = node;
                if (onNodeAdded != null)
                {
                    onNodeAdded(node);
                }
            }
        }
    }

    /// <summary>
    /// Removes the spline point at <paramref name="index"/> with its node object and post; the later points,
    /// node connections, pieces and posts move down by one.
    /// </summary>
    public static void RemoveNode(SplineComputer computer, int index, CoasterSupportsManager supportsManager, SpecialtyPiecesContainer pieces, GameObject nodesParent, CoasterEditor editor, bool movingSpecial = false)
    {
        SplinePoint[] points = computer.GetPoints();
        if (index < 0 || index >= points.Length)
        {
            return;
        }

        List<Node> nodes = editor.coasterNodes;
        for (int i = nodes.Count - 1; i >= 0; i--)
        {
            int pointIndex;
            if (GetPointIndexFromNode(nodes[i], out pointIndex) && pointIndex == index)
            {
                Node node = nodes[i];
                nodes.RemoveAt(i);
                node.ClearConnections();
                if (editor.lastNode == node)
                {
                    editor.lastNode = nodes.Count > 0 ? nodes[nodes.Count - 1] : null;
                }
                UnityEngine.Object.Destroy(node.gameObject);
            }
        }

        if (supportsManager != null)
        {
            supportsManager.RemovePostByIndex(index);
            supportsManager.MovePostIndexesFromIndex(index + 1, -1);
        }

        ShiftConnections(editor, computer, index + 1, -1);

        SplinePoint[] newPoints = new SplinePoint[points.Length - 1];
        Array.Copy(points, 0, newPoints, 0, index);
        Array.Copy(points, index + 1, newPoints, index, points.Length - index - 1);
        computer.SetPoints(newPoints);

        if (pieces != null)
        {
            pieces.UpdateIndexes(index, -1);
            pieces.ReconnectControlNodes(computer, movingSpecial, true);
        }
    }

    /// <summary>Gives the spline point a new node object at the end of the editor's node list (and a post for a plain point).</summary>
    public static void AddNodeObjectToSplinePoint(int pointIndex, SplinePoint[] points, GameObject nodesParent, SplineComputer computer, CoasterSupportsManager supportsManager, CoasterEditor editor)
    {
        if (pointIndex < 0 || pointIndex >= points.Length)
        {
            return;
        }
        Node node = CreateNodeObject(computer, points[pointIndex], pointIndex, nodesParent);
        editor.AddNode(node);
        editor.lastNode = node;

        if (supportsManager != null && points[pointIndex].color == CoasterEditor.NodeColor
            && pointIndex >= CoasterEditor.NonEditableNodesIndex && supportsManager.FindPostByPointIndex(pointIndex) == null)
        {
            supportsManager.AddPost(computer, supportsManager.CoasterType, points[pointIndex], pointIndex);
        }
    }

    /// <summary>A new track node object on the point, connected to it and banked as it is.</summary>
    static Node CreateNodeObject(SplineComputer computer, SplinePoint point, int pointIndex, GameObject nodesParent)
    {
        GameObject nodeObject = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(CoasterEditor.CoasterResourcesFolder + CoasterEditor.TrackNodePrefab));
        if (nodesParent != null)
        {
            nodeObject.transform.SetParent(nodesParent.transform, false);
        }
        nodeObject.transform.position = point.position;
        Node node = nodeObject.GetComponent<Node>();
        node.InitializeTwistAngle(ComputeAngleOfPoint(point.normal, ComputeTangentVectorInPosition(computer, point.position)));
        node.AddConnection(computer, pointIndex);
        MeshRenderer renderer = nodeObject.GetComponent<MeshRenderer>();
        if (renderer != null)
        {
            renderer.enabled = point.color == CoasterEditor.NodeColor;
        }
        return node;
    }

    /// <summary>Moves the connections of the editor's nodes at or after fromIndex by offset.</summary>
    static void ShiftConnections(CoasterEditor editor, SplineComputer computer, int fromIndex, int offset)
    {
        List<Node> nodes = editor.coasterNodes;
        for (int i = 0; i < nodes.Count; i++)
        {
            int pointIndex;
            if (GetPointIndexFromNode(nodes[i], out pointIndex) && pointIndex >= fromIndex)
            {
                nodes[i].ClearConnections();
                nodes[i].AddConnection(computer, pointIndex + offset);
            }
        }
    }

    /// <summary>
    /// A point at <paramref name="fraction"/> of the way between two positions, sized 1, its normal taken from
    /// the spline there and brought within ±<paramref name="maxBanking"/> degrees.
    /// </summary>
    static SplinePoint PointBetween(SplineComputer computer, Vector3 from, Vector3 to, float fraction, float maxBanking)
    {
        double percentFrom = computer.Project(from);
        double percentTo = computer.Project(to);
        SplineResult result = computer.Evaluate(percentFrom + (percentTo - percentFrom) * fraction);

        SplinePoint point = new SplinePoint();
        point.position = Vector3.Lerp(from, to, fraction);
        point.normal = result.normal;
        point.size = 1f;
        point.color = CoasterEditor.NodeColor;

        float angle = ComputeAngleOfPoint(point.normal, result.direction);
        if (Mathf.Abs(angle) > maxBanking)
        {
            point.normal = Quaternion.AngleAxis(Mathf.Sign(angle) * maxBanking - angle, result.direction) * point.normal;
        }
        return point;
    }
}
