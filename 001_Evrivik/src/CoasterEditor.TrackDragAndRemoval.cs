/*
 * Edits the free end of a coaster track held in the spline curSplineComp: removing the last or
 * selected node, opening and closing the loop, and a drag gesture that extends, moves or shrinks
 * the track's tail. Each spline point is paired with a Node under controlNodes, so point changes
 * go together with creating or destroying Nodes and support posts. These methods share the
 * coasterNodes list, lastNode, controlSuperNode and specialtyPieceUnderEdition. Point colours mark
 * roles: VertebraColor for in-between points, SpecialNodeColor for specialty pieces, and the first
 * NonEditableNodesIndex nodes belong to the station. A drag runs CoasterEditorDrag per movement,
 * then CoasterEditorSingleTouchFinish.
 */
using Copper.Module.ViewManagerSystem;
using DG.Tweening;
using Dreamteck.Splines;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class CoasterEditor :
    IEventObserver, IDisposable
{
    #region controlNodes management
    /// <summary>
    /// Entry point for the remove action; it picks one of several removal paths from the node
    /// count, the selection and the specialty pieces at the track's end.
    /// </summary>
    protected void RemoveNode()
    {
        ModifyCoaster();
        Node[] coasterNodes = controlNodes.GetComponentsInChildren<Node>();
        // Because && binds tighter than ||, this is true when only one node follows the station
        // nodes, or two follow them and the first of those is a vertebra point. This local array
        // shadows the coasterNodes field.
        bool lastNodeIsFromCoasterStation = coasterNodes.Length == NonEditableNodesIndex + 1 || coasterNodes.Length == NonEditableNodesIndex + 2 && coasterNodes[NonEditableNodesIndex].GetConnection().point.color == VertebraColor;

        // With nothing selected, the removal always acts on the end of the track, so it is treated
        // as the last node.
        bool isTheLastNode = controlSuperNode == null ? true : IsTheLastNode(controlSuperNode.MainNodeIndex);

        // The track is already at its minimum here. A closed track is only opened, an open one has
        // its end reset, and the sound and further removal are skipped.
        if (lastNodeIsFromCoasterStation)
        {
            if (curSplineComp.isClosed)
            {
                RemoveLastControlNode();
            }
            else
            {
                RepositionFirstNode();
            }
            return;
        }

        if (isTheLastNode)
        {
            SplinePoint[] points = curSplineComp.GetPoints();
            if (controlSuperNode != null)
            {
                // The specialty piece is looked up one point before the main node, or two before
                // if that point is a vertebra, since vertebra points sit between a piece and its
                // node.
                int indexOfMainNode = controlSuperNode.mainNode.GetConnection().pointIndex;
                SpecialtyPiece highlighteablePiece = CoasterTools.GetSpecialtyPieceContainingIndex(indexOfMainNode - 1, specialPieceContainer);
                if (highlighteablePiece == null && points[indexOfMainNode - 1].color == CoasterEditor.VertebraColor)
                    highlighteablePiece = CoasterTools.GetSpecialtyPieceContainingIndex(indexOfMainNode - 2, specialPieceContainer);
                if (highlighteablePiece != null)
                {
                    // Removing the piece drops the selection, then a new super node is built on
                    // the last entry of the coasterNodes field, so editing continues at the new
                    // end of the track.
                    specialtyPieceUnderEdition = highlighteablePiece;
                    controlSuperNode = null;
                    RemoveSelectedSpecialtyPieceNodes(false, true);
                    controlSuperNode = new CoasterSuperNode(this.coasterNodes.Count - 1, this, supportsManager, curSplineComp, controlNodes, specialPieceContainer, CoasterSuperNode.InfluenceType.None, coasterUnderConstruction, CoasterEditor.currentCoasterType, defaultTrackHeight, maxTrackHeight);
                }
            }
        }

        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.NodeRemove);

        if (controlSuperNode != null)//Node have been selected for edition
        {
            // The selected end of an open track is removed like an unselected tail, and the node
            // widget, camera and highlight are then torn down because the selection no longer
            // exists.
            if (!curSplineComp.isClosed && isTheLastNode)
            {
                RemoveLastControlNode();
                ReturnCameraToGamePosition();
                StopSuperNodeHighlighting();
                controlSuperNode = null;
                ViewManager.Instance.RemoveView(ViewEnum.COASTER_NODE_WIDGET_VIEW_ID);
                UnityEngine.Object.Destroy(widgets);
                widgets = null;

                UpdateCoasterLengthUIText();
            }
            else
            {
                RemoveSelectedNode();
            }
        }
        else if (specialtyPieceUnderEdition != null)
        {
            RemoveSelectedSpecialtyPieceNodes(true, true);
        }
        else
        {
            RemoveLastControlNode();
        }
    }

    /// <summary>
    /// Resets the track end right after the station: the last node is placed 10 units beyond the
    /// one before it, along their horizontal direction.
    /// </summary>
    private void RepositionFirstNode()
    {
        // With fewer than five nodes there is no earlier pair to take a direction from, so nothing
        // changes. With more than five, the first editable node is removed first.
        if (coasterNodes.Count() < 5)
        {
            return;
        }
        if (coasterNodes.Count() > 5)
            CoasterTools.RemoveNode(curSplineComp, NonEditableNodesIndex, supportsManager, specialPieceContainer, controlNodes, this);
        var nodeCount = coasterNodes.Count();
        // Example: node n-3 at (0,0,0) and n-2 at (3,4,4) give direction (3,0,4), normalised to
        // (0.6,0,0.8). The last node goes to (9,4,12), keeping the height of n-2.
        var direction = coasterNodes[nodeCount - 2].transform.position - coasterNodes[nodeCount - 3].transform.position;
        direction.y = 0;
        direction.Normalize();
        var node = coasterNodes[nodeCount - 1];

        // The undo snapshot is taken from the points before the move, so undo can put the old
        // position back.
        CoasterEditorUndoAction action = new CoasterEditorUndoAction
        {
            manipulationType = CoasterEditorUndoAction.CoasterManipulations.Position,
            nodeIndex = node.GetConnection().pointIndex,
            points = curSplineComp.GetPoints(),
            numberOfNodes = coasterNodes.Count
        };

        UndoManager.AddUndoActionToHistory(action);

        node.transform.position = coasterNodes[nodeCount - 2].transform.position + direction * 10.0f;
        node.transform.rotation = Quaternion.identity;
        node.TwistAngle = 0f;
        SplinePoint p = node.GetConnection().point;
        p.normal = Vector3.up;
        p.position = node.transform.position;

        // The point is written back at index nodeCount - 1, which takes node order to match point
        // order. Rotation, twist and normal are reset so the end lies flat.
        node.GetConnection().computer.SetPoint(nodeCount - 1, p);

        if (controlSuperNode != null)
            SetNodeEditionCameraPosition(node.gameObject);
        // The track is at its minimum after this, so the remove action is set to non-removable.
        EnableNodeRemoving(NodeSelectionContext.noNode, RemoveLastContext.nonRemovable);
    }

    /// <summary>
    /// Removes the tail of the track. On a closed track it first opens the loop, then drops the end
    /// node, plus the vertebra point before it if there is one. If a specialty piece ends the
    /// track, the whole piece is removed instead.
    /// </summary>
    protected void RemoveLastControlNode()
    {
        SplinePoint[] points = curSplineComp.GetPoints();
        // Opening the loop adds a fresh end node through CloseTrack(false). Points are read again
        // afterwards, because every index below depends on the opened layout.
        if (curSplineComp.isClosed)
        {
            CoasterEditorUndoAction action = new CoasterEditorUndoAction
            {
                manipulationType = CoasterEditorUndoAction.CoasterManipulations.OpeningTrack,
                nodeIndex = points.Length - 1,
                points = points,
                numberOfNodes = this.coasterNodes.Count
            };

            UndoManager.AddUndoActionToHistory(action);
            this.CloseTrack(false);
            points = curSplineComp.GetPoints();
        }
        else
        {
            CoasterEditorUndoAction action = new CoasterEditorUndoAction
            {
                manipulationType = CoasterEditorUndoAction.CoasterManipulations.RemoveLast,
                vector = points[points.Length - 1].position,
                nodeIndex = points.Length - 1,
                points = points,
                numberOfNodes = this.coasterNodes.Count
            };

            UndoManager.AddUndoActionToHistory(action);
        }

        Node[] coasterNodes = controlNodes.GetComponentsInChildren<Node>();

        // The check mirrors RemoveNode: a piece ending on the second-to-last point, or on the one
        // before it when that point is a vertebra.
        SpecialtyPiece specialPieceThatContainsLastIndex = CoasterTools.GetSpecialtyPieceContainingIndex(points.Length - 2, specialPieceContainer);
        if (specialPieceThatContainsLastIndex == null && points[points.Length - 2].color == CoasterEditor.VertebraColor)
            specialPieceThatContainsLastIndex = CoasterTools.GetSpecialtyPieceContainingIndex(points.Length - 3, specialPieceContainer);

        // Nothing is removed when only the station and one node remain, unless a specialty piece
        // still has to go.
        if (coasterNodes.Length > NonEditableNodesIndex + 1 || specialPieceThatContainsLastIndex != null)
        {
            if (specialPieceThatContainsLastIndex != null)
            {
                specialtyPieceUnderEdition = specialPieceThatContainsLastIndex;
                controlSuperNode = null;
                UndoManager.GetLastAction();
                RemoveSelectedSpecialtyPieceNodes(false, true);

                // Removing the piece changes both the spline and the node hierarchy, so both are
                // read again before the end node is looked at.
                points = curSplineComp.GetPoints();
                coasterNodes = controlNodes.GetComponentsInChildren<Node>();
            }

            int lastPointIndex;
            Node lastNode = coasterNodes[coasterNodes.Length - 1];
            if (CoasterTools.GetPointIndexFromNode(lastNode, out lastPointIndex))
            {
                // Taken before any resize: it decides whether the vertebra point before the end
                // must also go, so the track ends on a regular node.
                bool lastPointIsVertebra = points[lastPointIndex - 1].color == CoasterEditor.VertebraColor;

                if (lastPointIndex == points.Length - 1)
                {
                    // Posts are indexed one below the point they belong to. The post goes with the
                    // node, the node is unlinked from the spline before it is destroyed, and
                    // Array.Resize drops the final point.
                    this.coasterUnderConstruction.visualComponentsParent.GetComponentInChildren<CoasterSupportsManager>().RemovePostByIndex(lastPointIndex - 1);
                    lastNode.ClearConnections();
                    UnityEngine.Object.Destroy(lastNode.gameObject);
                    this.coasterNodes.Remove(lastNode);

                    Array.Resize(ref points, points.Length - 1);
                    curSplineComp.SetPoints(points);

                    this.lastNode = coasterNodes[coasterNodes.Length - 1];
                }

                if (lastPointIsVertebra)
                {
                    Node blueNode = coasterNodes[coasterNodes.Length - 2];
                    // The vertebra node and its post are removed the same way, one index lower,
                    // which shortens the spline a second time.
                    this.coasterUnderConstruction.visualComponentsParent.GetComponentInChildren<CoasterSupportsManager>().RemovePostByIndex(lastPointIndex - 2);
                    blueNode.ClearConnections();
                    UnityEngine.Object.Destroy(blueNode.gameObject);
                    this.coasterNodes.Remove(blueNode);

                    Array.Resize(ref points, points.Length - 1);
                    curSplineComp.SetPoints(points);

                    this.lastNode = coasterNodes[coasterNodes.Length - 2];
                }

                // The spine is rebuilt once, after all point removals are done.
                RepositionSpine();
            }
        }

        EnableNodeRemoving(NodeSelectionContext.noNode, GetRemoveContext(this.coasterNodes.Count));

        CoasterBuildingView.OpenSuggestedActionText();
        CoasterBuildingView.UpdateViewUnselectedNode(influenceType, hasBeenModified);
        // The extruded mesh repeats once per 5 units of length, truncated: a 123-unit track gives
        // 24 repeats.
        extruder.repeat = (int)(curSplineComp.CalculateLength(0.0, 1.0) / 5f);
        StartLastNodeHighlight(false);
    }

    /// <summary>
    /// Removes a chain of specialty pieces that end the track, from last to first, then cuts the
    /// spline just after the earliest piece's start point.
    /// </summary>
    protected void RemoveLastSpecialtyPieceRecursively(SpecialtyPiece piece, SplinePoint[] points, SpecialtyPiecesContainer pieces, bool addNewNode)
    {
        int indexOfInterestNode = piece.StartIndex + 1;
        pieces.RemovePiece(piece);
        coasterUnderConstruction.construction.GetBrick<CoasterBrick>().RemoveSpecialInsert(piece.GetSpecialtyPieceData().identificationName);

        // Looks at StartIndex - 1, the point just before this piece. If another piece covers it,
        // that piece is part of the chain and is removed too.
        SpecialtyPiece nextPiece = CoasterTools.GetSpecialtyPieceContainingIndex(indexOfInterestNode - 2, pieces);

        if (nextPiece != null)
        {
            RemoveLastSpecialtyPieceRecursively(nextPiece, points, pieces, addNewNode);
        }
        else
        {
            // Keeps points 0 to StartIndex of the earliest piece in the chain. For example, a
            // start of 12 keeps 13 points. Array.Resize only rebinds this local parameter, so the
            // caller's array keeps its length.
            Array.Resize(ref points, indexOfInterestNode);
            curSplineComp.SetPoints(points);

            if (addNewNode)
            {
                // The new end node is linked to the last remaining point and becomes lastNode.
                GameObject newNode = GameObject.Instantiate(nodePrefabObj);
                AttachNode(newNode);
                newNode.transform.position = points[points.Length - 1].position;
                Node node = newNode.GetComponent<Node>();
                node.AddConnection(curSplineComp, points.Length - 1);
                this.lastNode = node;
                node.GetComponent<Renderer>().material.color = Color.green;
            }
        }
    }

    /// <summary>
    /// Makes the station nodes invisible by destroying their mesh, renderer and flashing
    /// components. The Node objects and their spline links stay, so later index-based lookups still
    /// find them.
    /// </summary>
    private void HideStationNodes()
    {
        Node[] coasterNodes = controlNodes.GetComponentsInChildren<Node>();
        for (int i = 0; i < NonEditableNodesIndex; i++)
        {
            UnityEngine.Object.Destroy(coasterNodes[i].GetComponent<MeshFilter>());

            UnityEngine.Object.Destroy(coasterNodes[i].GetComponent<FlashingAnimation>());
            UnityEngine.Object.Destroy(coasterNodes[i].GetComponent<MeshRenderer>());
        }
    }
    #endregion

    #region Spline Points Manipulation
    /// <summary>
    /// Does nothing when either the spline or the array is null. Points are treated as local space
    /// unless a space is given.
    /// </summary>
    protected void SetPointsToComputer(SplinePoint[] points, SplineComputer.Space space = SplineComputer.Space.Local)
    {
        if (curSplineComp != null && points != null)
        {
            curSplineComp.SetPoints(points, space);
        }
    }
    #endregion

    /// <summary>
    /// Joins the free end to the first point when closeTrack is true, or breaks an existing loop
    /// when it is false. The length label is refreshed in every case.
    /// </summary>
    protected void CloseTrack(bool closeTrack)
    {
        if (curSplineComp == null)
            return;

        if (closeTrack)
        {
            if (curSplineComp.isClosed == false)
            {
                SplinePoint[] points = curSplineComp.GetPoints();

                CoasterBrick brick = coasterUnderConstruction.construction.GetBrick<CoasterBrick>();
                brick.PlayCloseTrackVFX();

                // The free end node is the last child under controlNodesTransform. It is unlinked
                // from the spline, removed from coasterNodes and destroyed before the loop is
                // closed.
                Node lastItem = controlNodesTransform.GetChild(controlNodesTransform.childCount - 1).GetComponent<Node>();
                lastItem.ClearConnections();

                coasterNodes.Remove(lastItem);

                UnityEngine.Object.Destroy(lastItem.gameObject);

                // The colour check uses the points read before the removal. A vertebra just before
                // the end would otherwise be left as the final segment of the loop.
                if (points[points.Length - 2].color == VertebraColor)
                    CoasterTools.RemoveNode(curSplineComp, points.Length - 2, supportsManager, specialPieceContainer, controlNodes, this);

                curSplineComp.Close();

                EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, "TrackClosed");

                PreventFinishingByPiece();
            }
        }
        else
        {
            if (curSplineComp.isClosed == true)
            {
                // Breaking the loop leaves its last point without a Node, so one is created,
                // linked to that point and appended to coasterNodes.
                curSplineComp.Break();
                SplinePoint[] points = curSplineComp.GetPoints();
                GameObject newNode = GameObject.Instantiate(nodePrefabObj);
                AttachNode(newNode);
                newNode.transform.position = points[points.Length - 1].position;
                Node node = newNode.GetComponent<Node>();
                node.AddConnection(curSplineComp, points.Length - 1);
                coasterNodes.Add(node);
            }
        }
        UpdateCoasterLengthUIText();
    }

    /// <summary>
    /// Runs after closing. If the point before the closing one is a specialty point, a plain node
    /// is inserted halfway between it and the first point. For example, (10,0,0) and (0,0,0) give
    /// (5,0,0) at index Length - 1.
    /// </summary>
    private void PreventFinishingByPiece()
    {
        // Previne que as peças especiais cubram o nó de finalização do circuito, ao reduzi-lo:

        SplinePoint[] points = curSplineComp.GetPoints();
        int lastNodeBeforeFinishingIndex = points.Length - 2;

        if (points[lastNodeBeforeFinishingIndex].color == SpecialNodeColor)
        {
            SplinePoint newNode = new SplinePoint();
            newNode.color = NodeColor;
            newNode.position = (points[lastNodeBeforeFinishingIndex].position + points[0].position) / 2.0f;
            newNode.normal = Vector3.up;
            newNode.size = 1f;

            CoasterTools.InsertNode(curSplineComp, lastNodeBeforeFinishingIndex + 1, newNode, supportsManager, specialPieceContainer, controlNodes, this, OnNodeAdded);
        }
    }

    /// <summary>
    /// Called for each drag movement on an open track. It extends, moves or shrinks the tail, but
    /// only when the finger crosses into another unlocked grid block.
    /// </summary>
    protected void CoasterEditorDrag(Vector2 prevDragPos, Vector2 curDragPos)
    {
        if (!inCoasterEditionMode)
            return;

        if (curSplineComp.isClosed)
        {
            return;
        }

        // The ground hit is taken at the current end height, so dragging keeps the tail level.
        currentTrackAdditionHeight = curSplineComp.GetPoint(curSplineComp.pointCount - 1).position.y;
        Vector3 worldPos = CameraUtils.ScreenToGround(curDragPos, currentTrackAdditionHeight);

        var pointz = curSplineComp.GetPoints();

        CoasterGrid blockSelected;
        if (!GetCoasterGridBlock(worldPos, out blockSelected))
            return;

        if (blockSelected.worldBlock.IsLocked())
            return;

        CoasterGrid lastBlock;
        if (!GetCoasterGridBlock(pointz[curSplineComp.pointCount - 1].position, out lastBlock))
            return;

        // Staying inside the block of the current end point changes nothing, so the tail moves in
        // whole grid blocks.
        if (lastBlock == blockSelected)
            return;

        var newPos = CoasterGridBlockPosition(worldPos);
        newPos.y = currentTrackAdditionHeight;

        // The drag is measured in screen space against the direction from the previous touch to
        // the second-to-last point. A dot product above Cos30 means the finger is moving back
        // toward that point.
        Vector2 blueNodeScreenPosition = (Vector2)mainCamera.WorldToScreenPoint(pointz[pointz.Length - 2].position);
        Vector2 dragDirection = curDragPos - prevDragPos;
        Vector3 toBlueNodeDirection = (Vector3)(blueNodeScreenPosition - prevDragPos);
        float dotProduct = Vector2.Dot(dragDirection.normalized, ((Vector2)toBlueNodeDirection).normalized);

        // This only shows a warning. The hard 2000-unit limit is enforced further down.
        if (curSplineComp.CalculateLength(0.0, 1.0) > coasterUnderConstruction.construction.GetBrick<CoasterBrick>().MaxLength)
        {
            ShowMaxLengthWarningMessage();
        }

        Color pointColor = pointz[pointz.Length - 2].color;

        if (pointColor != SpecialNodeColor && pointColor != SpecialSelectorColor) //O ultimo ponto do livre ? um ponto normal azul
        {
            // The second-to-last point is a regular node. Dragging back onto it, closer than
            // MinDistanceToMergeNodes (compared squared to avoid a square root), merges the two by
            // dropping the last point.
            if (pointz[pointz.Length - 2].color != VertebraColor)
            {
                SplinePoint blueNodePoint = pointz[pointz.Length - 2];
                if (pointz.Length > NonEditableNodesIndex + 1 && dotProduct > Cos30)
                {
                    if ((newPos - blueNodePoint.position).sqrMagnitude < MinDistanceToMergeNodes * MinDistanceToMergeNodes)
                    {
                        //Se o vetor do ponto azul para o ponto onde o mouse estiver s? faz um angulo maximo de 30?
                        //quando acontecer, copiamos todos os pontos da lista que contem os pontos da curva, exceto o ultimo ponto.
                        SplinePoint[] desiredPoints = new SplinePoint[pointz.Length - 1];
                        for (int i = 0; i < desiredPoints.Length; i++)
                        {
                            if (i < pointz.Length)
                            {
                                desiredPoints[i] = pointz[i];
                            }
                        }

                        // The post belonging to the dropped point is removed. If a super node was
                        // selected, the node removed is its main node, and the selection moves one
                        // index back with the matching view.
                        supportsManager.RemovePostByIndex(desiredPoints.Length - 1);

                        Node lastNode = controlSuperNode != null ? controlSuperNode.mainNode.GetComponent<Node>() : coasterNodes[coasterNodes.Count - 1];
                        var lastSelectedIndex = coasterNodes.Count - 1;
                        lastNode.ClearConnections();
                        UnityEngine.Object.Destroy(lastNode.gameObject);
                        coasterNodes.Remove(lastNode);

                        if (controlSuperNode != null)
                        {
                            controlSuperNode.ReassignSuperNode(lastSelectedIndex - 1, this);
                            if (IsTheFirstNode(controlSuperNode.MainNodeIndex))
                                CoasterBuildingView.UpdateViewFirstNodeSelected(influenceType);
                            else if (IsTheLastNode(controlSuperNode.MainNodeIndex))
                                CoasterBuildingView.UpdateViewLastNodeSelected(influenceType, curSplineComp.isClosed);
                            else
                                CoasterBuildingView.UpdateViewNodeSelected(influenceType, true);
                            this.lastNode = controlSuperNode.mainNode.GetComponent<Node>();
                        }

                        // The shortened points are applied only after the Node is destroyed, and
                        // the method returns so the tail is not moved again this frame.
                        SetPointsToComputer(desiredPoints);

                        return;
                    }
                }
            }
            else
            {
                // The second-to-last point is a vertebra, so the merge target is the regular node
                // two back. The merge requires a drag that does not point along the tail.
                SplinePoint blueNodePoint = pointz[pointz.Length - 3];
                Vector3 directionToOldBlueNode = pointz[pointz.Length - 1].position - blueNodePoint.position;
                if (pointz.Length > NonEditableNodesIndex + 1 &&
                    Vector3.Dot(directionToOldBlueNode, (Vector3)dragDirection) <= -0.0f &&
                    Vector3.Distance(newPos, blueNodePoint.position) < MinDistanceToMergeNodes)
                {
                    SplinePoint[] copyPoints = curSplineComp.GetPoints();
                    SplinePoint[] desiredPoints = new SplinePoint[copyPoints.Length - 1];
                    for (int i = 0; i < desiredPoints.Length; i++)
                    {
                        if (i < copyPoints.Length)
                        {
                            desiredPoints[i] = copyPoints[i];
                        }
                    }

                    supportsManager.RemovePostByIndex(desiredPoints.Length - 1);

                    Node lastNode = controlSuperNode != null ? controlSuperNode.mainNode.GetComponent<Node>() : coasterNodes[coasterNodes.Count - 1];
                    var lastSelectedIndex = coasterNodes.Count - 1;
                    lastNode.ClearConnections();
                    UnityEngine.Object.Destroy(lastNode.gameObject);
                    coasterNodes.Remove(lastNode);

                    if (controlSuperNode != null)
                    {
                        controlSuperNode.ReassignSuperNode(lastSelectedIndex - 1, this);
                        if (IsTheFirstNode(controlSuperNode.MainNodeIndex))
                            CoasterBuildingView.UpdateViewFirstNodeSelected(influenceType);
                        else if (IsTheLastNode(controlSuperNode.MainNodeIndex))
                            CoasterBuildingView.UpdateViewLastNodeSelected(influenceType, curSplineComp.isClosed);
                        else
                            CoasterBuildingView.UpdateViewNodeSelected(influenceType, true);
                        this.lastNode = controlSuperNode.mainNode.GetComponent<Node>();
                        this.lastNode.GetComponent<MeshRenderer>().enabled = true;
                        this.lastNode.GetConnection().point.color = NodeColor;
                    }

                    desiredPoints[desiredPoints.Length - 1].color = NodeColor;
                    SetPointsToComputer(desiredPoints);

                    return;
                }
            }

        }

        if (this.lastNode != null)
        {
            Vector3 oldPos = this.lastNode.transform.position;
            this.lastNode.transform.position = newPos;
            // The tail is moved first and the length is measured afterwards. If the track would
            // exceed 2000 units, the old position is restored and the drag step ends.
            if (curSplineComp.CalculateLength(0.0, 1.0) > 2000f)
            {
                this.lastNode.transform.position = oldPos;
                ShowCoasterEditorMaxLengthWarningMessage();
                return;
            }
        }

        int pointzLength = pointz.Length;

        SplinePoint lastPoint = pointz[pointzLength - 1];
        SplinePoint lastPointBeforeBlue = pointz[pointzLength - 2];

        // Uses the points read before the move. The tail grows only when the last segment is
        // longer than 10 units and the drag continues forward (positive dot, under 90 degrees).
        float distanceBetweenPoints = Vector3.Distance(lastPoint.position, lastPointBeforeBlue.position);

        Vector3 directionToBlueNode = lastPoint.position - lastPointBeforeBlue.position;
        Vector3 directionFromBlueNodeToMouse = newPos - lastPoint.position;
        float dot30Angle = Vector3.Dot(directionToBlueNode.normalized, directionFromBlueNodeToMouse.normalized);
        if (distanceBetweenPoints > 10f && dot30Angle > 0f)
        {
            Vector3 blueNodeWorldPosition = worldPos;
            blueNodeWorldPosition.y = lastPoint.position.y;

            // Extensions alternate. If the point before the end is a vertebra, a plain point is
            // appended; otherwise AddBlueNode turns the current end into a vertebra and appends
            // after it.
            if (lastPointBeforeBlue.color == VertebraColor)
            {
                AddNodeForCoasterDrag(newPos, pointz);
            }
            else
                AddBlueNode(blueNodeWorldPosition, pointz);

            if (controlSuperNode != null)
            {
                int lastIndex = coasterNodes.Count;
                Node node = coasterNodes[lastIndex - 1].GetComponent<Node>();
                // The selection is moved to the new end node, or to the one before it when the
                // last Node has no spline connection.
                int index = node.GetConnection() != null ? lastIndex - 1 : lastIndex - 2;
                controlSuperNode.ReassignSuperNode(index, this);
                if (IsTheFirstNode(controlSuperNode.MainNodeIndex))
                    CoasterBuildingView.UpdateViewFirstNodeSelected(influenceType);
                else if (IsTheLastNode(controlSuperNode.MainNodeIndex))
                    CoasterBuildingView.UpdateViewLastNodeSelected(influenceType, curSplineComp.isClosed);
                else
                    CoasterBuildingView.UpdateViewNodeSelected(influenceType, true);
            }
        }

        // lastNode is cleared when a drag finishes, so the first movement of a new drag takes the
        // last node in the list.
        if (lastNode == null)
        {
            this.lastNode = coasterNodes[coasterNodes.Count - 1];
        }

        this.lastNode.transform.position = newPos;

        extruder.repeat = (int)(curSplineComp.CalculateLength(0.0, 1.0) / 5f);

        RepositionSpine();
    }

    /// <summary>
    /// True when the last node is within 8 units of the first, which is close enough to close the
    /// loop.
    /// </summary>
    private bool IsNodeOverFirstPoint()
    {
        float checkRange = 8f;
        Vector3 closedPointPosition = coasterNodes[0].transform.position;
        float distanceBetweenLastAndClosedPoint = Vector3.Distance(closedPointPosition, coasterNodes[coasterNodes.Count() - 1].transform.position);
        return distanceBetweenLastAndClosedPoint <= checkRange;
    }

    /// <summary>
    /// Appends one point at endPosition and a Node linked to it at the old length. When
    /// registerAction is set, it first records an AddingNode undo action holding the points before
    /// the append.
    /// </summary>
    private void AddNodeFollowingSpecialInsert(Vector3 endPosition, SplinePoint[] initialPoints, bool registerAction)
    {
        var localSplinePoints = initialPoints;
        Vector3 p3 = endPosition;
        SplinePoint newAdding = new SplinePoint(p3);
        SplinePoint[] addedPoints = new SplinePoint[localSplinePoints.Length + 1];
        var addedLength = addedPoints.Length;
        for (int i = 0; i < addedLength; i++)
        {
            if (i < localSplinePoints.Length)
            {
                addedPoints[i] = localSplinePoints[i];
            }
            else
            {
                addedPoints[i] = newAdding;
            }
        }

        if (registerAction)
        {
            CoasterEditorUndoAction action = new CoasterEditorUndoAction
            {
                manipulationType = CoasterEditorUndoAction.CoasterManipulations.AddingNode,
                nodeIndex = addedPoints.Length, //apenas para fazer com que ele simule estar no ponto que at? agora n?o existia e aceite o redo
                points = localSplinePoints,
                numberOfNodes = coasterNodes.Count
            };

            UndoManager.AddUndoActionToHistory(action);
        }

        SetPointsToComputer(addedPoints);

        GameObject newNode = GameObject.Instantiate(nodePrefabObj);
        AttachNode(newNode);
        newNode.transform.position = newAdding.position;
        var node = newNode.GetComponent<Node>();
        node.AddConnection(curSplineComp, localSplinePoints.Length);
        this.lastNode = node;
        coasterNodes.Add(node);
    }

    /// <summary>
    /// Appends a plain point and its Node at the end of the spline during a drag, and adds a post
    /// for the previous end point.
    /// </summary>
    private void AddNodeForCoasterDrag(Vector3 endPosition, SplinePoint[] initialPoints)
    {
        var localSplinePoints = initialPoints;
        Vector3 p3 = endPosition;
        SplinePoint newAdding = new SplinePoint(p3, p3);
        SplinePoint[] addedPoints = new SplinePoint[localSplinePoints.Length + 1];
        var addedLength = addedPoints.Length;
        for (int i = 0; i < addedLength; i++)
        {
            if (i < localSplinePoints.Length)
            {
                addedPoints[i] = localSplinePoints[i];
            }
            else
            {
                addedPoints[i] = newAdding;
            }
        }

        SetPointsToComputer(addedPoints);

        // Posts start once the spline has at least 6 points. For example, 6 points put a post at
        // index 4, the point before the new end.
        if (addedLength - 2 > 3)//? preciso adicionar numa posicao de indice par, por isso addedPoints.Length - 2, no caso o node verde ? o ultimo
        {
            supportsManager.AddPost(curSplineComp, currentCoasterType, addedPoints[addedPoints.Length - 2], addedPoints.Length - 2);
        }

        GameObject newNode = GameObject.Instantiate(nodePrefabObj);
        AttachNode(newNode);
        newNode.transform.position = newAdding.position;
        var node = newNode.GetComponent<Node>();
        node.AddConnection(curSplineComp, localSplinePoints.Length);
        this.lastNode = node;
        coasterNodes.Add(node);
    }

    /// <summary>
    /// Turns the current end point into a vertebra and hides its Node. It then appends a new end
    /// point with its own Node, which becomes lastNode.
    /// </summary>
    private void AddBlueNode(Vector3 newPosition, SplinePoint[] points)
    {
        var localSplinePoints = points;
        SplinePoint newAdding = new SplinePoint(newPosition, newPosition);
        SplinePoint[] addedPoints = new SplinePoint[localSplinePoints.Length + 1];
        var addedLength = addedPoints.Length;
        for (int i = 0; i < addedLength; i++)
        {
            if (i < localSplinePoints.Length)
            {
                addedPoints[i] = localSplinePoints[i];
            }
            else
            {
                addedPoints[i] = newAdding;
            }
        }
        addedPoints[localSplinePoints.Length - 1].color = VertebraColor;
        coasterNodes[coasterNodes.Count - 1].GetComponent<MeshRenderer>().enabled = false;

        SetPointsToComputer(addedPoints);

        GameObject newNode = GameObject.Instantiate(nodePrefabObj);
        AttachNode(newNode);
        newNode.transform.position = newAdding.position;
        var node = newNode.GetComponent<Node>();
        node.AddConnection(curSplineComp, localSplinePoints.Length);
        this.lastNode = node;
        coasterNodes.Add(node);
    }

    /// <summary>
    /// Shifts every point in additionalPointsToMove by step along direction, so the group keeps its
    /// shape, until the point at testPointIndex reaches an unlocked grid block.
    /// </summary>
    protected void MovePointsUntilInsideExpansion(Vector3 direction, float step, int testPointIndex, ref Vector3[] additionalPointsToMove)
    {
        // Recursion continues until the test point lands on an unlocked block, or until no further step
        // can bring it onto one: a step with no part across the ground keeps it on its block, and off the
        // grid a step that does not head back toward the grid only takes it further away.
        if (additionalPointsToMove == null || testPointIndex >= additionalPointsToMove.Length)
            return;

        // Because the direction is normalised, step is a distance in world units. A zero direction
        // gives a zero move, which ends the recursion on both branches.
        direction.Normalize();
        Vector3 move = direction * step;
        for (int i = 0; i < additionalPointsToMove.Length; i++)
        {
            additionalPointsToMove[i] += move;
        }
        CoasterGrid blockSelected;
        if (GetCoasterGridBlock(additionalPointsToMove[testPointIndex], out blockSelected))
        {
            if (blockSelected.worldBlock.IsLocked() && (move.x != 0f || move.z != 0f))
                MovePointsUntilInsideExpansion(direction, step, testPointIndex, ref additionalPointsToMove);
            else
                return;
        }
        else
        {
            // Grid index y corresponds to world z. Off the grid, each axis must be in range or be
            // heading back toward the range for the recursion to go on.
            var gridIndex = CoasterGridIndices(additionalPointsToMove[testPointIndex]);
            if ((gridIndex.x >= 0 || move.x > 0f) && (gridIndex.x < gridSize || move.x < 0f) && (gridIndex.y >= 0 || move.z > 0f) && (gridIndex.y < gridSize || move.z < 0f))
                MovePointsUntilInsideExpansion(direction, step, testPointIndex, ref additionalPointsToMove);
        }
    }

    /// <summary>
    /// Ends a drag. If the tail was dropped near the first node, the track closes. The snap sound
    /// plays either way, and lastNode is cleared for the next drag.
    /// </summary>
    protected void CoasterEditorSingleTouchFinish()
    {
        if (!inCoasterEditionMode)
            return;

        if (curSplineComp.isClosed)
        {
            return;
        }

        if (IsNodeOverFirstPoint())
        {
            CloseTrack(true);
        }

        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CoasterSnap);

        lastNode = null;
    }

    /// <summary>
    /// A tap that does not select a node for editing drops the current selection.
    /// </summary>
    protected void NodeEditorTap(Vector2 tapPosition)
    {
        if (!NodeHasBeenClickedForEdition(tapPosition))
        {
            UnselectNode();
        }
    }

    /// <summary>
    /// Does nothing unless the node widget exists. Otherwise it removes the widget and its view,
    /// restores the unselected UI and camera panning, and notifies the tutorial.
    /// </summary>
    protected void UnselectNode()
    {
        if (widgets != null)
        {
            ViewManager.Instance.RemoveView(ViewEnum.COASTER_NODE_WIDGET_VIEW_ID);
            UnityEngine.Object.Destroy(widgets);
            widgets = null;
            CoasterBuildingView.OpenSuggestedActionText();
            CoasterBuildingView.UpdateViewUnselectedNode(influenceType, hasBeenModified);

            parkCamera.LockTranslation(false);

            EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, "NodeUnselected");
        }
    }
}
