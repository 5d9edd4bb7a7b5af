/*
 * Edits one selected coaster node, the main node, together with the nearest editable node on each
 * side, and keeps the spline and its support posts in step. MapNodes is run by the constructor and
 * by ReassignSuperNode. It picks the neighbors, skips vertebra-colored points, stops at
 * special-colored points and notes the specialty pieces there, finds the posts, and sets the
 * height limits. Move and ChangeHeight shift the nodes and then check point spacing. Inserts and
 * removals are queued and applied in ApplyTrackModification, a coroutine that ends in
 * PostMoveChanges. PostMoveChanges remaps everything, refreshes the building view and unlocks the
 * camera. The node and neighbor indexes are shared state that this coroutine updates as points
 * shift.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Copper.Utils;
using Dreamteck.Splines;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;
using static CoasterEditor;

/// <summary>
/// Stays bound to one node index until ReassignSuperNode or a track modification changes it, and
/// caches that node's neighbors, posts and height limits between calls.
/// </summary>
public class CoasterSuperNode
{
    /// <summary>
    /// One queued spline edit. If adding is true, newPoint is inserted at pointIndex; otherwise the
    /// point at pointIndex is removed. lower marks edits that come before the main node, which
    /// shift the main node's own index when applied.
    /// </summary>
    private struct MovingNodesAroundParam
    {
        public SplinePoint newPoint;
        public bool adding;
        public int pointIndex;
        public bool lower;
    }

    /// <summary>
    /// Any value above None turns on neighbor handling, because every check compares with &gt;
    /// None. With OneNeighbor the nearest neighbor on each side also moves, rotates, snaps and has
    /// its post updated.
    /// </summary>
    public enum InfluenceType
    {
        None = 0,
        OneNeighbor = 1,
    }

    /// <summary>
    /// Share of the main node's move passed to each neighbor. Moving the main node up by 4 lifts
    /// each neighbor by 2 before the neighbor's height clamp is applied. Rotate uses its own
    /// literal 0.5 rather than this constant.
    /// </summary>
    public const float InfluenceOnNeigbors1 = 0.5f;

    public InfluenceType influenceType;
    /// <summary>
    /// A neighbor is null when that side reaches a special-colored point, the last node, or the
    /// start of the editable range.
    /// </summary>
    public Node mainNode, neighborLow1, neighborHigh1;
    /// <summary>
    /// Passed as minDistanceFromNode when VerifySeparationBetweenMainNodeAndNeigbors calls
    /// AddNodesFromLayout.
    /// </summary>
    private const float distance = 18f;
    private SpecialtyPiece pieceLow, pieceHigh;

    /// <summary>
    /// Index into editor.coasterNodes. It stays -1 if the constructor rejected the index.
    /// ApplyTrackModification and AddNodesFromLayout change it as points before it are inserted or
    /// removed.
    /// </summary>
    private int mainNodeIndex = -1;
    /// <summary>
    /// Indexes of the neighbor nodes, or -1 when that side has none.
    /// VerifySeparationBetweenMainNodeAndNeigbors and MapNodes also use them to index spline
    /// points.
    /// </summary>
    private int whiteNodeLow = -1, whiteNodeHigh = -1;

    /// <summary>
    /// The position ResetPosition restores. Move overwrites it at the start of every call, so a
    /// reset undoes only the latest step.
    /// </summary>
    private Vector3 mainInitialPosition;
    /// <summary>
    /// Neighbor positions saved before the latest Move shifted them. ResetPosition uses them.
    /// </summary>
    private Vector3 previousLowPosition, previousHighPosition;
    private ParkEntity coasterUnderConstruction;
    private CoasterSupportsManager supportsManager;
    private SpecialtyPiecesContainer pieces;
    // Spline values
    private SplineComputer computer;
    private Post mainPost;
    private Post PostLow1, PostHigh1;

    private CoasterNodeWidgets snippets;

    private GameObject NodesParent;

    private CoasterTypeEnum currentCoasterType;

    // setting max height and min height
    private float maxHeightAllowed;
    private float minHeightAllowed;
    private float maxHeightRestriction;
    private float minHeightRestriction;
    private float maxHeightRestrictionLow;
    private float minHeightRestrictionLow;
    private float maxHeightRestrictionHigh;
    private float minHeightRestrictionHigh;

    /// <summary>
    /// One cached yield instruction, reused by every ApplyTrackModification run.
    /// </summary>
    private WaitForEndOfFrame endOfFrame = new WaitForEndOfFrame();

    /// <summary>
    /// Sets up only when index lies in [NonEditableNodesIndex, coasterNodes.Count). Otherwise
    /// mainNode stays null and mainNodeIndex stays -1. The fields are assigned before MapNodes
    /// because MapNodes reads computer, pieces, supportsManager, the coaster type and the allowed
    /// heights.
    /// </summary>
    public CoasterSuperNode(int index, CoasterEditor editor, CoasterSupportsManager supportsMng, SplineComputer computer, GameObject Nodes, SpecialtyPiecesContainer pieces, InfluenceType influenceType, ParkEntity coasterUnderConstruction, CoasterTypeEnum coasterType, float minHeightAllowed, float maxHeightAllowed)
    {
        if (index >= NonEditableNodesIndex && index < editor.coasterNodes.Count)
        {
            this.coasterUnderConstruction = coasterUnderConstruction;
            currentCoasterType = coasterType;
            mainNodeIndex = index;
            NodesParent = Nodes;
            this.pieces = pieces;
            this.supportsManager = supportsMng;
            this.computer = computer;
            this.minHeightAllowed = minHeightAllowed;
            this.maxHeightAllowed = maxHeightAllowed;
            MapNodes(editor);
            this.mainInitialPosition = mainNode.transform.position;
            this.influenceType = influenceType;
            mainNode.GetComponent<FlashingAnimation>().StartHighlightAnimation(false);
        }
    }

    public int MainNodeIndex { get { return mainNodeIndex; } }

    /// <summary>
    /// Moves the super node onto another node index. Only the upper bound is checked here. MapNodes
    /// reads the entries before and after the main node, so the index must lie inside the editable
    /// range.
    /// </summary>
    public void ReassignSuperNode(int index, CoasterEditor editor)
    {
        if (index < editor.coasterNodes.Count)
        {
            // Stops the flashing on the old main node so that only the new one is highlighted.
            if (mainNode != null)
            {
                mainNode.GetComponent<FlashingAnimation>().StopHighlightAnimation();
            }
            mainNodeIndex = index;
            MapNodes(editor);
            mainInitialPosition = mainNode.transform.position;
            mainNode.GetComponent<FlashingAnimation>().StartHighlightAnimation(false);
            // Re-targets the attached widgets so they follow the new main node.
            if (snippets != null)
            {
                snippets.SetNodeToFollow(mainNode.gameObject);
            }
        }
    }

    /// <summary>
    /// Maps the node to the arrays of nodes, and also maps its influenced nodes.
    /// </summary>
    /// <param name="editor"></param>
    protected void MapNodes(CoasterEditor editor)
    {
        // Clears the highlight on the previous main node before the field is replaced.
        if (mainNode != null)
        {
            mainNode.GetComponent<FlashingAnimation>().StopHighlightAnimation();
        }
        mainNode = editor.coasterNodes[mainNodeIndex];
        mainNode.GetComponent<FlashingAnimation>().StartHighlightAnimation(false);

        // The low candidate is the previous node only when it is editable. The high candidate is
        // excluded when the next node is the last one (Count - 1). whiteNodeLow and whiteNodeHigh
        // are preset to the adjacent indexes and may be changed below.
        Node lowNode = (mainNodeIndex - 1) >= NonEditableNodesIndex ? editor.coasterNodes[mainNodeIndex - 1] : null;
        whiteNodeLow = mainNodeIndex - 1;
        Node highNode = (mainNodeIndex + 1 < editor.coasterNodes.Count - 1) ? editor.coasterNodes[mainNodeIndex + 1] : null;
        whiteNodeHigh = mainNodeIndex + 1;

        pieceLow = null;
        pieceHigh = null;

        // mainNodePointIndex is the spline point index, which can differ from mainNodeIndex, the
        // node list index.
        SplinePoint[] points = computer.GetPoints();
        int mainNodePointIndex = mainNode.GetConnection().pointIndex;

        // When the point just below is an ordinary point, a vertebra-colored neighbor is skipped
        // in favor of the node two back. For example, with nodes A(white), V(vertebra), M, the low
        // neighbor becomes A. If A itself is special-colored, there is no low neighbor, and the
        // piece containing point mainNodePointIndex - 2 is recorded instead.
        if(points[mainNodePointIndex - 1].color != SpecialNodeColor)
        {
            if (lowNode != null && lowNode.GetConnection().point.color == VertebraColor)
            {
                lowNode = (mainNodeIndex - 2) >= NonEditableNodesIndex ? editor.coasterNodes[mainNodeIndex - 2] : null;
                whiteNodeLow = editor.coasterNodes[mainNodeIndex - 2].GetConnection().point.color == SpecialNodeColor ? -1 : mainNodeIndex - 2;
                if (whiteNodeLow == -1) { lowNode = null; }
                pieceLow = CoasterTools.GetSpecialtyPieceContainingIndex(mainNodePointIndex - 2, pieces);
            }
        }
        else
        {
            // The point directly below is special-colored, so there is no movable low neighbor.
            // The specialty piece that owns that point becomes the low boundary.
            lowNode = null;
            whiteNodeLow = -1;
            pieceLow = CoasterTools.GetSpecialtyPieceContainingIndex(mainNodePointIndex - 1, pieces);
        }

        // Mirror of the low side, with a bounds check because the main node can be the last spline
        // point.
        if (mainNodePointIndex + 1 < points.Length && points[mainNodePointIndex + 1].color != SpecialNodeColor)
        {
            if (highNode != null && highNode.GetConnection().point.color == VertebraColor)
            {
                highNode = (mainNodeIndex + 2) < editor.coasterNodes.Count - 1 ? editor.coasterNodes[mainNodeIndex + 2] : null;
                whiteNodeHigh = editor.coasterNodes[mainNodeIndex + 2].GetConnection().point.color == SpecialNodeColor ? -1 : mainNodeIndex + 2;
                if (whiteNodeHigh == -1) { highNode = null; }
                pieceHigh = CoasterTools.GetSpecialtyPieceContainingIndex(mainNodePointIndex + 2, pieces);
            }
        }
        else
        {
            highNode = null;
            whiteNodeHigh = -1;
            pieceHigh = CoasterTools.GetSpecialtyPieceContainingIndex(mainNodePointIndex + 1, pieces);
        }

        // Neighbors are assigned before LocatePosts, because LocatePosts looks up posts for them.
        neighborLow1 = lowNode;
        neighborHigh1 = highNode;
        LocatePosts();
        supportsManager.AdjustPosts();

        // For Aquatube the main node must stay between its neighbors: no higher than what comes
        // before it and no lower than what comes after it. Height therefore never rises in point
        // order. The bounds come from a specialty piece's edge point, then the neighbor node, then
        // a fallback.
        if (currentCoasterType == CoasterTypeEnum.Aquatube)
        {
            if (pieceHigh != null)
            {
                minHeightRestriction = points[pieceHigh.StartIndex].position.y;
            }
            else if ((whiteNodeHigh > 0) && (whiteNodeHigh < editor.coasterNodes.Count))
            {
                minHeightRestriction = editor.coasterNodes[whiteNodeHigh].transform.position.y;
            }
            else
            {
                // No high-side boundary, so only the global minimum applies.
                minHeightRestriction = minHeightAllowed;
            }

            if (pieceLow != null)
            {
                maxHeightRestriction = points[pieceLow.EndIndex].position.y;
            }
            else if (whiteNodeLow > 0)
            {
                maxHeightRestriction = editor.coasterNodes[whiteNodeLow].transform.position.y;
            }
            else
            {
                // No low-side boundary, so the cap is the height of the last non-editable point
                // before the editable range.
                maxHeightRestriction = points[NonEditableNodesIndex - 1].position.y;
            }
        }
        else
        {
            // Other coaster types use only the global limits.
            minHeightRestriction = minHeightAllowed;
            maxHeightRestriction = maxHeightAllowed;
        }

        // The low neighbor is clamped between the main node's height (minimum) and the height of
        // the point beyond it, stepping over one vertebra point. For example, if point
        // whiteNodeLow - 1 is a vertebra, the height is read from whiteNodeLow - 2.
        if (neighborLow1 != null)
        {
            int lowNodePointIndexHeight = points[whiteNodeLow - 1].color == VertebraColor ? whiteNodeLow - 2 : whiteNodeLow - 1;

            maxHeightRestrictionLow = currentCoasterType == CoasterTypeEnum.Aquatube ? points[lowNodePointIndexHeight].position.y : maxHeightAllowed;
            minHeightRestrictionLow = currentCoasterType == CoasterTypeEnum.Aquatube ? mainNode.transform.position.y : minHeightAllowed;
        }

        // The high neighbor is clamped the other way: the main node's height is its maximum, and
        // the point after it, skipping a vertebra, is its minimum.
        if (neighborHigh1 != null)
        {
            int highNodePointIndexHeight = points[whiteNodeHigh + 1].color == VertebraColor ? whiteNodeHigh + 2 : whiteNodeHigh + 1;

            minHeightRestrictionHigh = currentCoasterType == CoasterTypeEnum.Aquatube ? points[highNodePointIndexHeight].position.y : minHeightAllowed;
            maxHeightRestrictionHigh = currentCoasterType == CoasterTypeEnum.Aquatube ? mainNode.transform.position.y : maxHeightAllowed;
        }
    }

    /// <summary>
    /// Restores the positions saved by the most recent Move. Neighbors are restored only when
    /// influence is on.
    /// </summary>
    public void ResetPosition()
    {
        mainNode.transform.position = mainInitialPosition;
        if (influenceType > InfluenceType.None)
        {
            if (neighborLow1 != null)
            {
                neighborLow1.transform.position = previousLowPosition;
            }

            if (neighborHigh1 != null)
            {
                neighborHigh1.transform.position = previousHighPosition;
            }
        }
    }

    /// <summary>
    /// Move node and corresponding nodesKnot
    /// </summary>
    /// <param name="direction"></param>
    /// <returns></returns>
    public bool Move(Vector3 direction, CoasterEditor editor, Action<Node> OnNodeAdded, float maxBanking, bool isFromHeight)
    {
        // The position of the node.
        Vector3 finalMove = direction;
        Vector3 previousPosition = mainNode.transform.position;
        mainInitialPosition = previousPosition;

        World world = ParkManager.currentParkManager.GetWorld();
        WorldBlock worldBlock = world.GetBlockAtPosition(previousPosition + finalMove);

        // The check runs before anything moves, so a refused move needs no undo.
        if (worldBlock == null || worldBlock.IsLocked())
        {
            return false;
        }

        mainNode.transform.position += direction;

        float len = Mathf.CeilToInt(
            (float)computer.CalculateLength());

        // Hard cap. Neighbors have not been shifted yet, so only the main node is put back.
        if (len > 2000)
        {
            mainNode.transform.position = previousPosition;
            ShowCoasterEditorMaxLengthWarningMessage();
            return false;
        }

        // Exceeding the coaster brick's own MaxLength only warns, and the move is kept.
        if (len > coasterUnderConstruction.construction.GetBrick<CoasterBrick>().MaxLength)
        {
            ShowMaxLengthWarningMessage();
        }

        // Neighbor positions are saved even when they will not be shifted, so ResetPosition always
        // has current values.
        if (neighborLow1 != null) { previousLowPosition = neighborLow1.transform.position; }
        if (neighborHigh1 != null) { previousHighPosition = neighborHigh1.transform.position; }

        // CanMove blocks neighbor dragging when the main node sits at an end of the editable range
        // and is heading into the fixed point there.
        if (influenceType > InfluenceType.None && CanMove(previousPosition))
        {
            if (neighborLow1 != null)
            {
                previousLowPosition = neighborLow1.transform.position;
                neighborLow1.transform.position += InfluenceOnNeigbors1 * finalMove;
                neighborLow1.transform.position = CheckHeightLimitForNeighbor(neighborLow1.transform.position, maxHeightRestrictionLow, minHeightRestrictionLow);
            }

            if (neighborHigh1 != null)
            {
                previousHighPosition = neighborHigh1.transform.position;
                neighborHigh1.transform.position += InfluenceOnNeigbors1 * finalMove;
                neighborHigh1.transform.position = CheckHeightLimitForNeighbor(neighborHigh1.transform.position, maxHeightRestrictionHigh, minHeightRestrictionHigh);
            }
        }

        return VerifySeparationBetweenMainNodeAndNeigbors(world, previousPosition, editor, OnNodeAdded, maxBanking, isFromHeight);
    }

    /// <summary>
    /// Returns false only at the two ends of the editable range. That happens when the main node is
    /// already within merge distance of the fixed point next to it and the move points toward that
    /// point. The reversed move is compared with the vector from the fixed point to the old
    /// position, and a positive dot product means the node moved toward the fixed point. The upper
    /// end is tested against points.Length - 2 using mainNodeIndex.
    /// </summary>
    private bool CanMove(Vector3 previousPosition)
    {
        SplinePoint[] points = computer.GetPoints();

        if ((mainNodeIndex == NonEditableNodesIndex) && (CoasterTools.VerifyIfPointsDistanceIsBelowMin(computer, mainNodeIndex, mainNodeIndex - 1, MinDistanceToMergeNodes, MinDistanceToMergeNodes / 2f)))
        {
            Vector3 directionToNewNode = previousPosition - mainNode.transform.position;
            Vector3 directionToDeadNode = previousPosition - points[mainNodeIndex - 1].position;

            if (Vector3.Dot(directionToNewNode, directionToDeadNode) > 0)
            {
                return false;
            }
        }
        else if (mainNodeIndex == (points.Length - 2) && CoasterTools.VerifyIfPointsDistanceIsBelowMin(computer, mainNodeIndex, mainNodeIndex + 1, MinDistanceToMergeNodes, MinDistanceToMergeNodes / 2f))
        {
            Vector3 directionToNewNode = previousPosition - mainNode.transform.position;
            Vector3 directionToDeadNode = previousPosition - points[mainNodeIndex + 1].position;

            if (Vector3.Dot(directionToNewNode, directionToDeadNode) > 0)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Clamps only y, leaving x and z untouched. For example, y = 12 with max 10 gives 10. If max
    /// is below min, the max test wins because it runs first.
    /// </summary>
    private UnityEngine.Vector3 CheckHeightLimitForNeighbor(UnityEngine.Vector3 neighbor, float maxHeight, float minHeight)
    {
        Vector3 target = neighbor;

        if (neighbor.y > maxHeight)
        {
            target.y = maxHeight;
        }
        else if (neighbor.y < minHeight)
        {
            target.y = minHeight;
        }

        return target;
    }

    /// <summary>
    /// Verify if the original position of the main node and the new position(after it has moved) is really the
    /// best for the node.
    /// It could happen that the new node generated collides with other nodes, and we will want it to more further
    /// away.
    /// </summary>
    /// <param name="world"></param>
    /// <param name="previousPosition"></param>
    /// <param name="editor"></param>
    /// <param name="OnNodeAdded"></param>
    /// <param name="isFromHeight"></param>
    /// <returns></returns>
    protected bool VerifySeparationBetweenMainNodeAndNeigbors(World world, Vector3 previousPosition, CoasterEditor editor, Action<Node> OnNodeAdded, float maxBanking, bool isFromHeight)
    {
        bool success = true;
        Node node = mainNode.GetComponent<Node>();
        int nodeIndexInPoint = node.GetConnection().pointIndex;
        int nextIndex = nodeIndexInPoint + 1;
        int previousIndex = nodeIndexInPoint - 1;
        // Gap above which a new point is inserted. This is separate from the
        // MinDistanceToMergeNodes / 2 gap below which a point is removed.
        const int MinDistanceBetweenNodes = 40;

        SplinePoint newPoint;
        newPoint = new SplinePoint();
        SplinePoint[] points = computer.GetPoints();
        // Edits are collected and applied later in one coroutine, so every index here refers to
        // the points array as it was before any change.
        List<MovingNodesAroundParam> changes = new List<MovingNodesAroundParam>();
        Color neighborColor;

        #region high points
        // High neighbor and the point after it: insert a point between them if the gap is too
        // large, or queue removal of the next point if it is too close and not special. An
        // inserted point is blue when the neighbor's next point is white, and white otherwise.
        if (influenceType > InfluenceType.None && neighborHigh1 != null && points.Length > whiteNodeHigh + 1)
        {
            neighborColor = points[whiteNodeHigh + 1].color;

            if (CoasterTools.CreateSplinePointIfLargerThanMin(
                computer,
                whiteNodeHigh,
                whiteNodeHigh + 1,
                MinDistanceBetweenNodes, out newPoint,
                maxBanking, 0.5f))
            {
                newPoint.color = (neighborColor == Color.white) ? Color.blue : Color.white;

                changes.Add(new MovingNodesAroundParam()
                {
                    adding = true,
                    pointIndex = whiteNodeHigh + 1,
                    lower = false,
                    newPoint = newPoint
                });
            }
            else if (points[whiteNodeHigh + 1].color != SpecialNodeColor &&
                CoasterTools.VerifyIfPointsDistanceIsBelowMin(computer, whiteNodeHigh, whiteNodeHigh + 1, MinDistanceToMergeNodes / 2))
            {
                changes.Add(new MovingNodesAroundParam()
                {
                    adding = false,
                    pointIndex = whiteNodeHigh + 1,
                    lower = false
                });
            }
        }

        // Main node and its next point. A large gap makes AddNodesFromLayout run at once for the
        // high side, which schedules its own modification separately from this list. A small gap
        // after moving toward that point queues its removal. If that point is special or the last
        // point, the move fails instead and everything is reset.
        if (points.Length > nextIndex)
        {
            neighborColor = points[nextIndex].color;

            if (CoasterTools.CreateSplinePointIfLargerThanMin(
                computer,
                nodeIndexInPoint,
                nextIndex,
                MinDistanceBetweenNodes,
                out newPoint, maxBanking, 0.5f))
            {
                AddNodesFromLayout(editor, maxBanking, OnNodeAdded, distance, false, isFromHeight, false, true);
            }
            else if (CoasterTools.VerifyIfPointsDistanceIsBelowMin(computer, nodeIndexInPoint, nextIndex, MinDistanceToMergeNodes / 2) &&
                Vector3.Dot(previousPosition - points[nextIndex].position, previousPosition - mainNode.transform.position) > 0)
            {
                if ((neighborColor == SpecialNodeColor) ||
                    (nextIndex >= points.Length - 1))
                {
                    success = false;
                    ResetPosition();
                }
                else
                {
                    changes.Add(new MovingNodesAroundParam()
                    {
                        adding = false,
                        pointIndex = nextIndex,
                        lower = false
                    });
                }
            }
        }
        #endregion

        #region low points
        // Low side of the main node. A point is added only when the move went away from the
        // previous point, which is the negative dot product below.
        neighborColor = points[previousIndex].color;

        if (CoasterTools.CreateSplinePointIfLargerThanMin(computer, previousIndex, nodeIndexInPoint, MinDistanceBetweenNodes, out newPoint, maxBanking, 0.5f))
        {
            if (Vector3.Dot(previousPosition - points[previousIndex].position, previousPosition - mainNode.transform.position) < 0)
            {
                // we will change from the color of the node instead of from its neighbor because the color containment might change.
                AddNodesFromLayout(editor, maxBanking, OnNodeAdded, distance, false, isFromHeight, true, false);
            }
        }
        else if (CoasterTools.VerifyIfPointsDistanceIsBelowMin(computer, nodeIndexInPoint, previousIndex, MinDistanceToMergeNodes / 2)
            && Vector3.Dot(previousPosition - points[previousIndex].position, previousPosition - mainNode.transform.position) > 0)
        {
            // The previous point is special or fixed, so the merge cannot happen. When
            // previousIndex equals NonEditableNodesIndex, neither branch applies: nothing is
            // queued and success stays true.
            if (neighborColor == SpecialNodeColor || previousIndex < NonEditableNodesIndex)
            {
                success = false;
                ResetPosition();
            }
            else if (previousIndex > NonEditableNodesIndex)
            {
                changes.Add(new MovingNodesAroundParam()
                {
                    adding = false,
                    pointIndex = previousIndex,
                    lower = true
                });
            }
        }

        // Low neighbor and the point before it. An insertion at whiteNodeLow places the new point
        // just before the neighbor, and a close non-special point before it is queued for removal.
        if (influenceType > InfluenceType.None && neighborLow1 != null)
        {
            neighborColor = points[whiteNodeLow - 1].color;

            if (CoasterTools.CreateSplinePointIfLargerThanMin(
                computer,
                whiteNodeLow - 1,
                whiteNodeLow,
                MinDistanceBetweenNodes,
                out newPoint, maxBanking, 0.5f))
            {
                newPoint.color = (neighborColor == Color.white) ? Color.blue : Color.white;

                changes.Add(new MovingNodesAroundParam()
                {
                    adding = true,
                    pointIndex = whiteNodeLow,
                    lower = true,
                    newPoint = newPoint
                });
            }
            else if (points[whiteNodeLow - 1].color != SpecialNodeColor &&
                CoasterTools.VerifyIfPointsDistanceIsBelowMin(computer, whiteNodeLow, whiteNodeLow - 1, MinDistanceToMergeNodes / 2))
            {
                changes.Add(new MovingNodesAroundParam()
                {
                    adding = false,
                    pointIndex = whiteNodeLow - 1,
                    lower = true
                });
            }
        }
        #endregion

        // The camera stays locked until PostMoveChanges clears testLock at the end of the
        // coroutine.
        if (changes.Count() > 0)
        {
            Camera.main.GetComponent<ParkCamera>().testLock = true;
            CoroutineRunner.RunCoroutine(ApplyTrackModification(changes, editor, OnNodeAdded, false, isFromHeight));
        }

        // The queued edits run later, so this result reflects only the merge failures found above.
        return success;
    }

    /// <summary>
    /// Rebuilds the track spacing around the main node on the requested sides. Adjacent vertebra
    /// points are removed first. CoasterTools.DelayedNodeChanges then plans inserts and removals
    /// along the track direction, and the plan becomes MovingNodesAroundParam entries with averaged
    /// normals and alternating colors. The entries are applied in a coroutine, or PostMoveChanges
    /// runs at once when nothing changed.
    /// </summary>
    public void AddNodesFromLayout(CoasterEditor editor, float maxBanking, Action<Node> OnNodeAdded, float minDistanceFromNode, bool recenterCamera, bool isFromHeight, bool checkLow = true, bool checkHigh = true)
    {
        SplinePoint[] points = computer.GetPoints();
        int nodePointIndex = mainNode.GetConnection().pointIndex;

        if (checkHigh && points.Length > nodePointIndex + 1 && points[nodePointIndex + 1].color == VertebraColor)
        {
            CoasterTools.RemoveNode(computer, nodePointIndex + 1, supportsManager, pieces, NodesParent, editor, false);
        }

        // Removing the point below moves the main node's point and node index down by one.
        if (checkLow && points[nodePointIndex - 1].color == VertebraColor)
        {
            CoasterTools.RemoveNode(computer, nodePointIndex - 1, supportsManager, pieces, NodesParent, editor, false);
            nodePointIndex--;
            mainNodeIndex--;
        }

        int nextIndex = nodePointIndex + 1;
        int previousIndex = nodePointIndex - 1;
        List<CoasterTools.NodeDelayParameters> changes = new List<CoasterTools.NodeDelayParameters>();
        Vector3 originalDirection = Vector3.zero;
        // Direction from the next point toward the main node, or zero when the main node is the
        // last point. The low side uses the reverse.
        if (nodePointIndex < points.Count() - 1)
        {
            originalDirection = (points[nodePointIndex].position - points[nextIndex].position);
        }

        if (checkLow)
        {
            changes.AddRange(CoasterTools.DelayedNodeChanges(computer, nodePointIndex, previousIndex, minDistanceFromNode, -originalDirection, editor, 0.5f));
        }

        if (checkHigh)
        {
            changes.AddRange(CoasterTools.DelayedNodeChanges(computer, nodePointIndex, nextIndex, minDistanceFromNode, originalDirection, editor, 0.5f));
        }

        List<MovingNodesAroundParam> movedPositions = new List<MovingNodesAroundParam>();
        if (changes.Count > 0)
        {
            Color lastLowNodeColor = VertebraColor;
            Color lastHighNodeColor = VertebraColor;

            for (int i = 0, end = changes.Count; i < end; i++)
            {
                // An addition whose point is still at the origin is treated as no point produced,
                // and skipped.
                if (changes[i].isAdding)
                {
                    if (changes[i].newPoint.position == Vector3.zero)
                    {
                        continue;
                    }
                }

                // Lower additions are inserted right before the main node, at nodePointIndex.
                // Lower removals target previousIndex, and every high-side edit targets nextIndex.
                MovingNodesAroundParam param = new MovingNodesAroundParam()
                {
                    adding = changes[i].isAdding,
                    lower = changes[i].isLower,
                    pointIndex = changes[i].isLower ? (changes[i].isAdding ? nodePointIndex : previousIndex) : nextIndex,
                    newPoint = changes[i].newPoint
                };

                // The normal is the average of the two surrounding point normals, wrapping to
                // point 0 near the end. It is not normalized: (0,1,0) and (1,0,0) give
                // (0.5,0.5,0).
                if (param.pointIndex < (points.Length - 2))
                {
                    param.newPoint.normal = (points[param.pointIndex - 1].normal + points[param.pointIndex + 1].normal) * 0.5f;
                }
                else
                {
                    param.newPoint.normal = (points[param.pointIndex - 1].normal + points[0].normal) * 0.5f;
                }

                // Inserted points alternate colors, starting from VertebraColor on each side. On
                // the high side, a point at or past points.Length - 2 is forced white, and the
                // alternation continues from it.
                if (param.adding)
                {
                    if (param.lower)
                    {
                        param.newPoint.color = lastLowNodeColor;
                        lastLowNodeColor = lastLowNodeColor == Color.white ? VertebraColor : Color.white;
                    }
                    else
                    {
                        param.newPoint.color = param.pointIndex >= (points.Length - 2) ? Color.white : lastHighNodeColor;
                        lastHighNodeColor = param.newPoint.color == Color.white ? VertebraColor : Color.white;
                    }
                }

                movedPositions.Add(param);
            }
        }


        if (movedPositions.Count > 0)
        {
            Camera.main.GetComponent<ParkCamera>().testLock = true;
            CoroutineRunner.RunCoroutine(ApplyTrackModification(movedPositions, editor, OnNodeAdded, recenterCamera, isFromHeight));
        }
        else
        {
            //make sure we have posts all made after changes are done
            PostMoveChanges(editor, false, recenterCamera, isFromHeight);
        }
    }

    /// <summary>
    /// Applies the edits in list order, then waits one frame before PostMoveChanges. Only lower
    /// edits shift later indexes and the main node's indexes. For example, [add lower at 10, remove
    /// high at 12] inserts at 10, raises indexModifier to 1, then removes at 13.
    /// </summary>
    private IEnumerator ApplyTrackModification(List<MovingNodesAroundParam> paramList, CoasterEditor editor, Action<Node> OnNodeAdded, bool recenterCamera, bool isFromHeight)
    {
        // When a node is removed/inserted the lower points will change their indexes
        // we need to account this.
        int indexModifier = 0;

        for (int i = 0, end = paramList.Count; i < end; i++)
        {
            if (paramList[i].adding)
            {
                CoasterTools.InsertNode(computer, paramList[i].pointIndex + indexModifier, paramList[i].newPoint, supportsManager, pieces, NodesParent, editor, OnNodeAdded, false, false, false);

                if (paramList[i].lower)
                {
                    mainNodeIndex++;
                    whiteNodeHigh++;
                    indexModifier++;
                }
            }
            else
            {
                CoasterTools.RemoveNode(computer, paramList[i].pointIndex + indexModifier, supportsManager, pieces, NodesParent, editor, false);

                if (paramList[i].lower)
                {
                    mainNodeIndex--;
                    whiteNodeHigh--;
                    indexModifier--;
                }
            }
        }

        yield return endOfFrame;
        PostMoveChanges(editor, (paramList.Count > 0), recenterCamera, isFromHeight);
    }

    /// <summary>
    /// Refreshes everything after a move. The building view's slider is enabled when the distances
    /// to both adjacent nodes add up to 35 or less (15 + 18 = 33 enables it), or when the main node
    /// is the last node. It then unlocks the camera, remaps the nodes and posts for the possibly
    /// shifted mainNodeIndex, and realigns posts and widgets.
    /// </summary>
    private void PostMoveChanges(CoasterEditor editor, bool hadChanges, bool recenterCamera, bool isFromHeight)
    {
        bool enableSlidebar;
        List<Node> editorNodes = editor.coasterNodes;
        // The distance sum reads the node before as well, so mainNodeIndex must be at least 1.
        if (mainNodeIndex < editorNodes.Count - 1)
        {
            float fDistance = (Vector3.Distance(editorNodes[mainNodeIndex].transform.position, 
                editorNodes[mainNodeIndex + 1].transform.position) + 
                Vector3.Distance(editorNodes[mainNodeIndex].transform.position,
                editorNodes[mainNodeIndex - 1].transform.position));
            
            enableSlidebar = fDistance <= 35f;
        }
        else
        {
            enableSlidebar = true;
        }

        if (editor.IsTheFirstNode(mainNodeIndex))
        {
            CoasterBuildingView.UpdateViewFirstNodeSelected(influenceType);
        }
        else
        {
            CoasterBuildingView.UpdateViewNodeSelected(influenceType, enableSlidebar);
        }

        // Releases the lock set by VerifySeparationBetweenMainNodeAndNeigbors or
        // AddNodesFromLayout.
        Camera.main.GetComponent<ParkCamera>().testLock = false;

        if (isFromHeight && mainNode != null && mainNode.gameObject != null)
        {
            Camera.main.GetComponent<ParkCamera>().SetCameraPositionToNode(mainNode.gameObject, editor.ActivateNodeWidget);
        }

        // Rebinding recomputes the neighbors, white indexes, pieces and height limits for the
        // current index. Post indexes are remapped after that, because inserts and removals
        // renumber the points.
        ReassignSuperNode(mainNodeIndex, editor);
        MapNodes(editor);
        supportsManager.RemapPostIndexes(editor.coasterNodes.ToArray());
        if (hadChanges)
        {
            if (recenterCamera)
            {
                editor.CenterCameraToMainNode(mainNodeIndex);
            }
        }

        supportsManager.AdjustPosts();

        if (snippets != null)
        {
            snippets.SetNodeToFollow(mainNode.gameObject);
        }
    }

    /// <summary>
    /// Projects both points onto the spline, averages the two percents, and returns the direction
    /// there. For example, 0.2 and 0.4 evaluate at 0.3.
    /// </summary>
    private Vector3 GetSplineDirection(SplineComputer curSplineComp, int indexA, int indexB)
    {
        SplinePoint[] points = curSplineComp.GetPoints();
        Vector3 pA1 = points[indexA].position;
        Vector3 pA2 = points[indexB].position;

        var curProp = (curSplineComp.Project(pA1, 3, 0.0, 1.0) + curSplineComp.Project(pA2, 3, 0.0, 1.0)) / 2;
        var res = curSplineComp.Evaluate(curProp);

        return res.direction;
    }

    /// <summary>
    /// Clears the cached posts and looks them up again by point index. Nodes whose point index is
    /// below NonEditableNodesIndex get no post.
    /// </summary>
    public void LocatePosts()
    {
        PostLow1 = null;
        PostHigh1 = null;

        int index;
        mainPost = null;
        if (CoasterTools.GetPointIndexFromNode(mainNode.GetComponent<Node>(), out index) && index >= NonEditableNodesIndex)
        {
            mainPost = supportsManager.FindPostByPointIndex(index);
        }

        if (neighborLow1 != null && CoasterTools.GetPointIndexFromNode(neighborLow1, out index) && index >= NonEditableNodesIndex)
        {
            PostLow1 = supportsManager.FindPostByPointIndex(index);
        }

        if (neighborHigh1 != null && CoasterTools.GetPointIndexFromNode(neighborHigh1, out index) && index >= NonEditableNodesIndex)
        {
            PostHigh1 = supportsManager.FindPostByPointIndex(index);
        }
    }

    /// <summary>
    /// A newPosition of -Vector3.one means "use the main node's current position". snapNodes
    /// returns that value when there is no main node. Neighbor posts always follow their own
    /// transforms.
    /// </summary>
    public void UpdatePostsPosition(CoasterTypeEnum coasterType, SplineComputer computer, Vector3 newPosition)
    {
        if (mainPost != null)
        {
            SplinePoint point = mainNode.GetConnection().point;
            Vector3 pAnglePost = CoasterTools.ComputeTangentVectorInPosition(computer, point.position);
            Vector3 pPoint = (newPosition == (-Vector3.one)) ? mainNode.transform.position : newPosition;
            mainPost.UpdatePosition(pPoint, coasterType, point, pAnglePost);
        }

        if (influenceType > InfluenceType.None)
        {
            if (PostLow1 != null)
            {
                SplinePoint point = neighborLow1.GetConnection().point;
                Vector3 pAnglePost = CoasterTools.ComputeTangentVectorInPosition(computer, point.position);
                PostLow1.UpdatePosition(neighborLow1.transform.position, coasterType, point, pAnglePost);
            }

            if (PostHigh1 != null)
            {
                SplinePoint point = neighborHigh1.GetConnection().point;
                Vector3 pAnglePost = CoasterTools.ComputeTangentVectorInPosition(computer, point.position);
                PostHigh1.UpdatePosition(neighborHigh1.transform.position, coasterType, point, pAnglePost);
            }
        }
    }

    /// <summary>
    /// Looks the posts up again when the main post is missing or its pointIndex differs from
    /// MainNodeIndex, then sets each post's height from its node's y.
    /// </summary>
    public void UpdatePostsHeight(CoasterTypeEnum coasterType)
    {
        if (mainPost == null || mainPost.pointIndex != MainNodeIndex)
        {
            mainPost = supportsManager.FindPostByPointIndex(MainNodeIndex);
            if (neighborLow1 != null)
            {
                PostLow1 = supportsManager.FindPostByPointIndex(neighborLow1.GetConnection().pointIndex);
            }
            if (neighborHigh1 != null)
            {
                PostHigh1 = supportsManager.FindPostByPointIndex(neighborHigh1.GetConnection().pointIndex);
            }
        }

        if (mainPost != null)
        {
            mainPost.UpdateHeight(mainNode.transform.position.y, coasterType);
        }

        if (influenceType > InfluenceType.None)
        {
            if (PostLow1 != null) { PostLow1.UpdateHeight(neighborLow1.transform.position.y, coasterType); }
            if (PostHigh1 != null) { PostHigh1.UpdateHeight(neighborHigh1.transform.position.y, coasterType); }
        }
    }

    /// <summary>
    /// For each post, the tangent at its node and the angle between that tangent and the point's
    /// normal are recomputed and passed on to choose the post's form.
    /// </summary>
    public void UpdatePostsType(CoasterTypeEnum coasterType)
    {
        if (mainPost != null)
        {
            Node mainNodeComponent = mainNode.GetComponent<Node>();
            int pPoint = mainNodeComponent.GetConnection().pointIndex;
            Vector3 pForward = CoasterTools.ComputeTangentVectorInNode(computer, mainNodeComponent);
            SplinePoint point = computer.GetPoint(pPoint);
            float pAngle = CoasterTools.ComputeAngleOfPoint(point.normal, pForward);
            mainPost.UpdateTypeOfPost(pAngle, pForward, point);
        }

        if (influenceType > InfluenceType.None)
        {
            if (PostLow1 != null)
            {
                Node neighborLowComponent = neighborLow1.GetComponent<Node>();
                int pPoint = neighborLowComponent.GetConnection().pointIndex;
                Vector3 pForward = CoasterTools.ComputeTangentVectorInNode(computer, neighborLowComponent);
                SplinePoint point = computer.GetPoint(pPoint);
                float pAngle = CoasterTools.ComputeAngleOfPoint(point.normal, pForward);
                PostLow1.UpdateTypeOfPost(pAngle, pForward, point);
            }

            if (PostHigh1 != null)
            {
                Node neighborHighComponent = neighborHigh1.GetComponent<Node>();
                int pPoint = neighborHighComponent.GetConnection().pointIndex;
                Vector3 pForward = CoasterTools.ComputeTangentVectorInNode(computer, neighborHighComponent);
                SplinePoint point = computer.GetPoint(pPoint);
                float pAngle = CoasterTools.ComputeAngleOfPoint(point.normal, pForward);
                PostHigh1.UpdateTypeOfPost(pAngle, pForward, point);
            }
        }
    }

    /// <summary>
    /// Shows or hides each post depending on whether supportsManager.CanPlacePost accepts its
    /// node's position. Neighbor posts also get their height refreshed here, but the main post does
    /// not.
    /// </summary>
    public void ValidatePostsPositions(CoasterTypeEnum coasterType)
    {
        if (mainPost != null)
        {
            if (supportsManager.CanPlacePost(mainNode.transform.position))
            {
                mainPost.SetActive(true, coasterType);
            }
            else
            {
                mainPost.SetActive(false, coasterType);
            }
        }

        if (influenceType > InfluenceType.None)
        {
            if (PostLow1 != null)
            {
                if (supportsManager.CanPlacePost(neighborLow1.transform.position))
                {
                    PostLow1.SetActive(true, coasterType);
                }
                else
                {
                    PostLow1.SetActive(false, coasterType);
                }

                PostLow1.UpdateHeight(neighborLow1.transform.position.y, coasterType);
            }

            if (PostHigh1 != null)
            {
                if (supportsManager.CanPlacePost(neighborHigh1.transform.position))
                {
                    PostHigh1.SetActive(true, coasterType);
                }
                else
                {
                    PostHigh1.SetActive(false, coasterType);
                }

                PostHigh1.UpdateHeight(neighborHigh1.transform.position.y, coasterType);
            }
        }
    }

    /// <summary>
    /// mainPost keeps pointing at the removed post until LocatePosts or UpdatePostsHeight assigns
    /// it again.
    /// </summary>
    public void DestroyMainPost()
    {
        if (mainPost != null)
        {
            supportsManager.RemovePost(mainPost);
        }
    }

    #region snaping
    /// <summary>
    /// Snaps x and z of the main node, and of its neighbors when influence is on, to the coaster
    /// grid while keeping y. The snapped points are written straight into the spline. newPosition
    /// returns the main node's snapped position, or -Vector3.one when there is no main node.
    /// </summary>
    public void snapNodes(out Vector3 newPosition)
    {
        newPosition = -Vector3.one;
        if (mainNode != null)
        {
            Quaternion rot = mainNode.transform.rotation;
            Vector3 snappedPosition = CoasterEditor.CoasterGridBlockPosition(mainNode.transform.position);
            snappedPosition.y = mainNode.transform.position.y;
            mainNode.transform.position = snappedPosition;
            newPosition = snappedPosition;
            ApplySnapping(mainNode, snappedPosition, rot);
        }
        if (influenceType > InfluenceType.None)
        {
            if (neighborLow1 != null) // As the neighbor low 1 is our reference point it also be used.
            {
                Quaternion rot = neighborLow1.transform.rotation;
                Vector3 snappedPosition = CoasterEditor.CoasterGridBlockPosition(neighborLow1.transform.position);
                snappedPosition.y = neighborLow1.transform.position.y;
                neighborLow1.transform.position = snappedPosition;
                ApplySnapping(neighborLow1, snappedPosition, rot);
            }
            if (neighborHigh1 != null) // As the neighbor high 1 is our reference point it also be used.
            {
                Quaternion rot = neighborHigh1.transform.rotation;
                Vector3 snappedPosition = CoasterEditor.CoasterGridBlockPosition(neighborHigh1.transform.position);
                snappedPosition.y = neighborHigh1.transform.position.y;
                neighborHigh1.transform.position = snappedPosition;
                ApplySnapping(neighborHigh1, snappedPosition, rot);
            }
        }
    }

    /// <summary>
    /// Writes the snapped position into the node's spline point and turns the stored normal by the
    /// node's rotation, captured before snapping.
    /// </summary>
    private void ApplySnapping(Node coasterNode, Vector3 snapPosition, Quaternion rotation)
    {
        Node.Connection nodeConection = coasterNode.GetComponent<Node>().GetConnection();
        SplinePoint point = nodeConection.point;
        point.position = snapPosition;
        point.normal = rotation * point.normal;
        computer.SetPoint(nodeConection.pointIndex, point);
    }
    #endregion

    #region rotation

    /// <summary>
    /// Rotate the suppernode 
    /// </summary>
    /// <param name="rotationToDo"></param>
    public int Rotate(float rotationToDo, float maxBankingAngle)
    {
        int bankingResult = 0;
        float rotationDone = 0;

        if (mainNode != null)
        {
            Node coasterNode = mainNode.GetComponent<Node>();
            var pForward = CoasterTools.ComputeMainTangentVectorInNode(computer, coasterNode);
            bankingResult = coasterNode.TwistNode(rotationToDo, maxBankingAngle, out rotationDone);
            Quaternion rotation = Quaternion.AngleAxis(rotationDone, pForward);
            mainNode.transform.rotation *= rotation;
        }

        if (influenceType > InfluenceType.None)
        {
            if ((rotationDone != 0) && (neighborLow1 != null))
            {
                Node coasterNodeLow1 = neighborLow1.GetComponent<Node>();
                var pForwardLow = CoasterTools.ComputeMainTangentVectorInNode(computer, coasterNodeLow1);
                bankingResult = coasterNodeLow1.TwistNode(rotationToDo * 0.5f, maxBankingAngle, out rotationDone);
                Quaternion rotationNL1 = Quaternion.AngleAxis(rotationDone, pForwardLow);
                neighborLow1.transform.rotation *= rotationNL1;
            }
            if ((rotationDone != 0) && (neighborHigh1 != null))
            {
                Node coasterNodeHigh1 = neighborHigh1.GetComponent<Node>();
                var pForwardHigh = CoasterTools.ComputeMainTangentVectorInNode(computer, coasterNodeHigh1);
                bankingResult = coasterNodeHigh1.TwistNode(rotationToDo * 0.5f, maxBankingAngle, out rotationDone);
                Quaternion rotationNH1 = Quaternion.AngleAxis(rotationDone, pForwardHigh);
                neighborHigh1.transform.rotation *= rotationNH1;
            }
        }

        EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, "BankingChanged");
        return bankingResult;
    }
    #endregion

    #region changing height

    /// <summary>
    /// Clamps the height step to the main node's limits and returns -1 if the floor was hit, 1 if
    /// the ceiling was hit, and 0 otherwise. For example, a height of 10 with a step of -5 and a
    /// minimum of 7 becomes a step of -3 and returns -1. For Aquatube the limits are first
    /// recomputed from the current neighbors or pieces. Move's result is not used here.
    /// </summary>
    public int ChangeHeight(float heightToChange, CoasterEditor editor, Action<Node> OnNodeAdded, float maxBanking)
    {
        int bankingResult = 0;
        float prevHeight = mainNode.transform.position.y;
        float actualHeightToChange = heightToChange;

        if (currentCoasterType == CoasterTypeEnum.Aquatube)
        {
            SplinePoint[] points = computer.GetPoints();

            if (pieceHigh != null)
            {
                minHeightRestriction = points[pieceHigh.StartIndex].position.y;
            }
            else if (neighborHigh1 != null)
            {
                minHeightRestriction = neighborHigh1.transform.position.y;
            }

            if (pieceLow != null)
            {
                maxHeightRestriction = points[pieceLow.EndIndex].position.y;
            }
            else if (neighborLow1 != null)
            {
                maxHeightRestriction = neighborLow1.transform.position.y;
            }
        }

        if (prevHeight + heightToChange < minHeightRestriction)
        {
            actualHeightToChange = minHeightRestriction - prevHeight;
            bankingResult = -1;
        }
        else if (prevHeight + heightToChange > maxHeightRestriction)
        {
            actualHeightToChange = maxHeightRestriction - prevHeight;
            bankingResult = 1;
        }

        // The neighbor limits follow the new main height, so the low neighbor cannot drop below
        // the main node and the high neighbor cannot rise above it.
        if (influenceType == InfluenceType.OneNeighbor && currentCoasterType == CoasterTypeEnum.Aquatube)
        {
            minHeightRestrictionLow = prevHeight + actualHeightToChange;
            maxHeightRestrictionHigh = prevHeight + actualHeightToChange;
        }

        Move(new Vector3(0f, actualHeightToChange, 0f), editor, OnNodeAdded, maxBanking, true);
        EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, "HeightChanged");

        return bankingResult;
    }

    #endregion
    #region snippets
    /// <summary>
    /// Widgets are attached only when a main node exists. Otherwise snippets stays unset and
    /// ReassignSuperNode will not re-target it.
    /// </summary>
    public void AttachWidgets(CoasterNodeWidgets widgets)
    {
        if (mainNode != null)
        {
            snippets = widgets;
            snippets.SetNodeToFollow(mainNode.gameObject);
        }
    }
    #endregion
}
