using System;
using UnityEngine;
using Dreamteck.Splines;
using Evrivik.RCTM;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Database;
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Sound;

public partial class CoasterEditor : IEventObserver, IDisposable
{
    /// <summary>
    /// Swaps the single spline point under the selected super node for all of the piece's points,
    /// so the spline grows by newPoints.Length - 1. Nothing changes unless a super node, spline and
    /// coaster exist and the node maps to a point index.
    /// </summary>
    protected void InsertNodes(ref SpecialtyPiece piece, bool inverted)
    {
        // The && chain short-circuits, so GetPointIndexFromNode runs only when the three
        // references are set. If it fails, index stays -1 and the body is skipped.
        int index = -1;
        if (controlSuperNode != null && curSplineComp != null && coasterUnderConstruction != null 
            && CoasterTools.GetPointIndexFromNode(controlSuperNode.mainNode.GetComponent<Node>(), out index))
        {
            Vector3 tangent = CoasterTools.ComputeTangentVectorInNode(curSplineComp, controlSuperNode.mainNode.GetComponent<Node>());
            // Dropping the vertical part gives a horizontal heading, so the piece is laid out
            // level whatever the slope at the node.
            tangent.y = 0;
            if (inverted)
            {
                //dreamteck is left handed system. A right handed twist is considered negative
                tangent = Quaternion.AngleAxis(maxCurveAngle, Vector3.up) * tangent;
            }

            SplinePoint[] pointsBeforeInsert = curSplineComp.GetPoints();
            // By default the piece is capped at the coaster type's maximum track height.
            float maxHeight = maxTrackHeight;

            if (currentCoasterType == Evrivik.RCTM.GeneratedEnums.CoasterTypeEnum.Aquatube)
            {
                // For Aquatube the cap is the height of the point before the insertion. That is
                // index - 1 when it is a regular NodeColor point; otherwise the point before it
                // (index - 2) is used. This needs index to be at least 2 whenever the first check
                // fails.
                int maxHeightIndex = pointsBeforeInsert[index - 1].color == NodeColor ? index - 1 : index - 2;
                maxHeight = pointsBeforeInsert[maxHeightIndex].position.y;
            }

            SplinePoint[] newPoints = piece.GetSplinePointsOffsettedToPositionAndOrientation(
                controlSuperNode.mainNode.transform.position, tangent, inverted, defaultTrackHeight, maxHeight);

            // A null result means the piece could not be placed. Returning here happens before the
            // spline, nodes or container are touched, so the track is left as it was.
            if (newPoints == null)
                return;

            // The start index is recorded before UpdateIndexes below shifts the other pieces, so
            // this piece keeps the slot it was placed in.
            piece.StartIndex = index;

            // The replaced point is dropped, so the length is old - 1 + new. Example: 10 points,
            // index 4 and a 6-point piece give 15 points. The piece fills 4..9, and old points
            // 5..9 move to 10..14.
            SplinePoint[] allPoints = new SplinePoint[pointsBeforeInsert.Length - 1 + newPoints.Length];

            int j = 0;
            for (int i = 0; i < pointsBeforeInsert.Length; ++i)
            {
                if (i != index)
                {
                    // copy oldpoints;
                    allPoints[j] = pointsBeforeInsert[i];
                    j++;
                }
                else
                {
                    //we add te new points here
                    for (int k = 0; k < newPoints.Length; k++)
                    {
                        allPoints[j] = newPoints[k];
                        // Black points from the piece keep their colour. Every other piece point
                        // is tagged SpecialNodeColor, which the renderer check below uses to hide
                        // nodes on special points.
                        if (allPoints[j].color != Color.black)
                            allPoints[j].color = SpecialNodeColor;
                        j++;
                    }
                }
            }

            curSplineComp.SetPoints(allPoints);
            specialPieceContainer.DisconnectControlNodes();
            // Pieces after the insertion shift by the net growth. In the example above that is 6 -
            // 1 = 5.
            specialPieceContainer.UpdateIndexes(index, newPoints.Length - 1);


            // un-registers the last connection node from events
            Node[] arrayForRemoval = new Node[coasterNodes.Count - 1];
            // arrayForRemoval was sized Count - 1 before this removal, so it matches the list once
            // the last node is dropped and destroyed.
            Node lastNode = coasterNodes[coasterNodes.Count - 1];
            lastNode.ClearConnections();
            coasterNodes.Remove(lastNode);
            UnityEngine.Object.Destroy(lastNode.gameObject);

            // reconnects the nodes and removes the connection pointer
            for (int i = coasterNodes.Count - 1; i >= 0; --i)
            {
                // Nodes are visited from the end of the list backwards, and each one lands in the
                // same slot of arrayForRemoval, so the order is kept.
                var connectionPointIndex = coasterNodes[i].GetConnection().pointIndex;

                if (connectionPointIndex >= index) //its after the newly added nodes
                {
                    // A node at or after the insertion index is moved forward by the piece's point
                    // count. If the target falls inside any specialty piece, the loop jumps past
                    // that piece's span and checks again. Example: 7 + 6 = 13; a piece spanning
                    // 12..14 adds 3, giving 16.
                    int indexConnectionToBeChanged = connectionPointIndex + newPoints.Length;
                    SpecialtyPiece containingPiece = CoasterTools.GetSpecialtyPieceContainingIndex(indexConnectionToBeChanged, specialPieceContainer);
                    while (containingPiece != null)
                    {
                        indexConnectionToBeChanged += containingPiece.EndIndex - containingPiece.StartIndex + 1;
                        containingPiece = CoasterTools.GetSpecialtyPieceContainingIndex(indexConnectionToBeChanged, specialPieceContainer);
                    }

                    coasterNodes[i].ClearConnections();
                    // The node is moved onto the spline point it now connects to before it
                    // reconnects, so its transform matches its new point.
                    coasterNodes[i].transform.position = allPoints[indexConnectionToBeChanged].position;
                    coasterNodes[i].AddConnection(curSplineComp, indexConnectionToBeChanged);
                }

                arrayForRemoval[i] = coasterNodes[i];
                var renderer = arrayForRemoval[i].GetComponent<MeshRenderer>();
                if (renderer != null)
                    renderer.enabled = i >= NonEditableNodesIndex && arrayForRemoval[i].GetConnection().point.color == NodeColor;
            }

            coasterNodes.Clear();
            coasterNodes.AddRange(arrayForRemoval);

            controlSuperNode.DestroyMainPost();
            // Support posts from the insertion index onward shift by the same net growth as the
            // pieces.
            coasterUnderConstruction.visualComponentsParent.GetComponentInChildren<CoasterSupportsManager>()
                .MovePostIndexesFromIndex(index, newPoints.Length - 1);

            // Control nodes reconnect and selection nodes are rebuilt only after every index has
            // shifted, so they attach to the final points.
            specialPieceContainer.ReconnectControlNodes(curSplineComp, false, false);
            specialPieceContainer.CreateSelectionNodes(curSplineComp);

            // The highlight is stopped while controlSuperNode is still set, because
            // StopSuperNodeHighlighting reads it. The selection is cleared just after.
            StopSuperNodeHighlighting();
            controlSuperNode = null;
            ViewManager.Instance.RemoveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.CoasterEditorChangeNodes);
            UnityEngine.Object.Destroy(widgets);
            widgets = null;

            UpdateCoasterLengthUIText();

            CoasterBuildingView.OpenSuggestedActionText();
            CoasterBuildingView.UpdateViewUnselectedNode(influenceType,hasBeenModified);

            RepositionSpine();
        }
    }

    #region Auxiliar methods

    /// <summary>
    /// Picks the train, track placeholder and resource folder for the type. The two water types use
    /// the water folder. None leaves all three unchanged. Unlisted types get the default train and
    /// track but keep the current folder.
    /// </summary>
    private void SetCoasterTypeForEditor(Evrivik.RCTM.GeneratedEnums.CoasterTypeEnum coasterType)
    {
        currentCoasterType = coasterType;

        switch (currentCoasterType)
        {
            case Evrivik.RCTM.GeneratedEnums.CoasterTypeEnum.None:
                //No currentCoasterType is set.
                break;
            case Evrivik.RCTM.GeneratedEnums.CoasterTypeEnum.Wooden:
                coasterTrain = WoodenBasicTrain;
                trackPlaceHolder = WoodenTrack;
                CurrentResourceFolder = CoasterResourcesFolder;
                break;
            case Evrivik.RCTM.GeneratedEnums.CoasterTypeEnum.Metallic:
                coasterTrain = MetallicBasicTrain;
                trackPlaceHolder = MetallicTrack;
                CurrentResourceFolder = CoasterResourcesFolder;
                break;
            case Evrivik.RCTM.GeneratedEnums.CoasterTypeEnum.Hyper:
                coasterTrain = HyperBasicTrain;
                trackPlaceHolder = HyperTrack;
                CurrentResourceFolder = CoasterResourcesFolder;
                break;
            case Evrivik.RCTM.GeneratedEnums.CoasterTypeEnum.Winged:
                coasterTrain = WingedBasicTrain;
                trackPlaceHolder = WingedTrack;
                CurrentResourceFolder = CoasterResourcesFolder;
                break;
            case Evrivik.RCTM.GeneratedEnums.CoasterTypeEnum.Inverted:
                coasterTrain = InvertedBasicTrain;
                trackPlaceHolder = InvertedTrack;
                CurrentResourceFolder = CoasterResourcesFolder;
                break;
            case Evrivik.RCTM.GeneratedEnums.CoasterTypeEnum.Dive:
                coasterTrain = DiveBasicTrain;
                trackPlaceHolder = DiveTrack;
                CurrentResourceFolder = CoasterResourcesFolder;
                break;
            case Evrivik.RCTM.GeneratedEnums.CoasterTypeEnum.Accelerator:
                coasterTrain = AcceleratorBasicTrain;
                trackPlaceHolder = AcceleratorTrack;
                CurrentResourceFolder = CoasterResourcesFolder;
                break;
            case Evrivik.RCTM.GeneratedEnums.CoasterTypeEnum.Aquatube:
                coasterTrain = AquatubeBasicTrain;
                trackPlaceHolder = AquatubeTrack;
                CurrentResourceFolder = CoasterWaterResourcesFolder;
                break;
            case Evrivik.RCTM.GeneratedEnums.CoasterTypeEnum.LogFlume:
                coasterTrain = LogFlumeBasicTrain;
                trackPlaceHolder = LogFlumeTrack;
                CurrentResourceFolder = CoasterWaterResourcesFolder;
                break;
            default:
                coasterTrain = DefaultBasicTrain;
                trackPlaceHolder = DefaultTrack;
                break;
        }

        // The limits lookup runs for every type, None included, and sets the height, banking and
        // node merge/add distances used by the rest of the editor.
        var limits = CoasterDatabase.CoasterLimitationsDatabase[coasterType];
        maxBankingAngle = limits.maxBank;
        // The stored maximum is ten times the database value, for example 5 becomes 50. Insertion
        // and height editing compare against this scaled value.
        maxTrackHeight = limits.maxHeight * 10;
        MinDistanceToMergeNodes = limits.distanceToRemoveNodes;
        MaxDistanceBetweenNodesToAdd = limits.distanceToAddNodes;
    }

    /// <summary>
    /// Scales the horizontal drag by TWIST_SPEED and hands it to the selected super node, capped by
    /// maxBankingAngle. The super node's int result is returned unchanged.
    /// </summary>
    private int BankTrack(float horizontalInputDrag)
    {
        float value = horizontalInputDrag * TWIST_SPEED;
        return controlSuperNode.Rotate(value, maxBankingAngle);
    }

    /// <summary>
    /// Scales the vertical drag by HEIGHT_CHANGE_SPEED. The super node gets this editor and
    /// OnNodeAdded so a height change can add nodes, and its int result is returned as is.
    /// </summary>
    private int ChangeTrackHeight(float verticalInputDrag)
    {
        float value = verticalInputDrag * HEIGHT_CHANGE_SPEED;
        return controlSuperNode.ChangeHeight(value, this, OnNodeAdded, maxBankingAngle);
    }

    /// <summary>
    /// NodeHeight leaves the camera alone. NodeAngle saves the camera, then places it behind and
    /// above the node along the track's horizontal direction. NodePosition saves the camera and
    /// moves it only for the last node of an open track.
    /// </summary>
    protected void PlaceCameraToEditMode(NodeEditionType editionType, GameObject nodeUnderEdition)
    {
        switch (editionType)
        {
            case NodeEditionType.NodeHeight:
                break;
            case NodeEditionType.NodeAngle:

                // The camera is saved before the early returns, so the saved state is refreshed
                // even when nothing else happens.
                SaveCurrentCameraPositionAndOrientation();

                if (controlSuperNode == null)
                    return;

                //allow to edit twist even when clicking the second node of track
                var centerNode = nodeUnderEdition.GetComponent<Node>();
                if (centerNode == null)
                {
                    return;
                }

                Vector3 trackTangent = CoasterTools.ComputeTangentVectorInNode(curSplineComp, centerNode);
                // A descending tangent is reversed, so the horizontal heading used below is always
                // taken from the rising direction of the track.
                if (trackTangent.y < 0)
                    trackTangent = trackTangent * -1.0f;

                trackTangent.y = 0;

                // The flattened length is rounded to one decimal. For example, 0.04 becomes 0.0
                // and the track counts as vertical here, while 0.06 becomes 0.1 and is normalised.
                float magnitude = Vector3.Distance(trackTangent, Vector3.zero);
                magnitude = magnitude * 10;
                magnitude = Mathf.RoundToInt(magnitude);
                magnitude = magnitude / 10;
                if (!Mathf.Approximately(magnitude, 0))
                {
                    trackTangent.Normalize();
                }

                //if the track is vertical in one side. we move one node to the other side and we compare again.
                // - this is necessary in order to reposition the camera
                int nodeIteration = 1;
                int mainNodeIndex = controlSuperNode.MainNodeIndex;
                magnitude = Vector3.Distance(trackTangent, Vector3.zero);
                magnitude = magnitude * 10;
                magnitude = Mathf.RoundToInt(magnitude);
                magnitude = magnitude / 10;
                if (!Mathf.Approximately(magnitude, 0))
                {
                    trackTangent.Normalize();
                }

                // At a vertical section, the heading comes from the nodes nodeIteration steps
                // before and after the main node, clamped to the list ends. The window widens each
                // pass until the rounded horizontal length is non-zero.
                while (Mathf.Approximately(magnitude, 0))
                {
                    Node nextNode;

                    if (mainNodeIndex + nodeIteration < coasterNodes.Count)
                        nextNode = coasterNodes[mainNodeIndex + nodeIteration];
                    else
                    {
                        nextNode = coasterNodes[coasterNodes.Count - 1];
                    }

                    Node prevNode;

                    if (mainNodeIndex - nodeIteration > 0)
                        prevNode = coasterNodes[mainNodeIndex - nodeIteration];
                    else
                        prevNode = coasterNodes[0];

                    trackTangent = nextNode.transform.position - prevNode.transform.position;

                    if (trackTangent.y < 0)
                    {
                        trackTangent = trackTangent * -1.0f;
                    }

                    trackTangent.y = 0;
                    trackTangent.Normalize();

                    magnitude = Vector3.Distance(trackTangent, Vector3.zero);
                    magnitude = magnitude * 10;
                    magnitude = Mathf.RoundToInt(magnitude);
                    magnitude = magnitude / 10;
                    if (!Mathf.Approximately(magnitude, 0))
                    {
                        trackTangent.Normalize();
                    }

                    ++nodeIteration;
                }

                // The camera angles come from the horizontal heading, with
                // AngleOfViewDuringEditTwist added to the first component.
                Vector3 angles = VectorMath.YawPitchFromForward(trackTangent);

                angles = new Vector3(angles.x + AngleOfViewDuringEditTwist, angles.y, angles.z);

                // The camera sits DistanceFromNodeToEdit back along the heading and
                // HeightFromNodeToEditTwist above the node.
                Vector3 forwardOffset = (nodeUnderEdition.transform.position - (trackTangent * DistanceFromNodeToEdit));
                Vector3 finalTargetPosition = forwardOffset + Vector3.up * HeightFromNodeToEditTwist;

                parkCamera.SetCameraPositionAndRotation(finalTargetPosition, angles);

                break;
            case NodeEditionType.NodePosition:

                SaveCurrentCameraPositionAndOrientation();

                // This is the direction from the node to the camera.
                Vector3 cameraForwardVector = mainCamera.transform.position -
                                              nodeUnderEdition.transform.position;
                cameraForwardVector.y = 0;
                // Zeroing y and then setting it to the horizontal length tilts the vector up 45
                // degrees. Example: (3,7,4) becomes (3,0,4), then (3,5,4), then it is normalised.
                cameraForwardVector.y = cameraForwardVector.magnitude;
                cameraForwardVector.Normalize();

                float distanceFromNodeToCameraForNodeEdition = InitialDistanceFromCameraForNodeEdition;

                // Only the last node of an open track moves the camera. In every other case the
                // camera is only saved.
                if (!curSplineComp.isClosed && controlSuperNode != null && IsTheLastNode(controlSuperNode.MainNodeIndex) //if track is not closed, we zoom the camera to the last node for the add node mode
                )
                {
                    distanceFromNodeToCameraForNodeEdition = InitialDistanceFromCameraForNodeAddition;

                    //We need to change the camera so that we see the last node
                    Vector3 cameraPosition = nodeUnderEdition.transform.position + cameraForwardVector * distanceFromNodeToCameraForNodeEdition;

                    // Looking along the negated offset points the camera back at the node from the
                    // raised 45-degree position.
                    parkCamera.SetCameraPositionAndAlignToVector(cameraPosition, -cameraForwardVector);
                }

                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Restores the camera to its normal position and unlocks translation again.
    /// </summary>
    protected void ReturnCameraToGamePosition()
    {
        parkCamera.ReturnCameraToNormalPosition();
        parkCamera.LockTranslation(false);
    }

    /// <summary>
    /// This overload picks the distance only from whether the track is open, and does not check
    /// which node is being edited.
    /// </summary>
    protected void InitializeNodeEditionCameraMode(GameObject nodeOnEdition)
    {
        SetDistanceToNode(nodeOnEdition);
        SetNodeEditionCameraPosition(nodeOnEdition);
    }

    /// <summary>
    /// Unlike the GameObject overload, this saves the current zoom first and picks the distance
    /// with the last-node check.
    /// </summary>
    protected void InitializeNodeEditionCameraMode(int index)
    {
        parkCamera.SaveCurrentZoom();
        SetDistanceToNode(index);
        SetNodeEditionCameraPosition(coasterNodes[index].gameObject);
    }

    protected void SetNodeEditionCameraPosition(GameObject nodeOnEdition)
    {
        Ray ray = mainCamera.ViewportPointToRay(Vector2.one * 0.5f);
        ray.origin = nodeOnEdition.transform.position;

        // The camera moves to the node, and ActivateNodeWidget is passed as the callback that
        // brings up the node widget.
        parkCamera.SetCameraPositionToNode(nodeOnEdition, ActivateNodeWidget);
    }

    /// <summary>
    /// True only for the final entry of coasterNodes, whether or not the spline is closed.
    /// </summary>
    public bool IsTheLastNode(int index)
    {
        return index == coasterNodes.Count - 1;
    }

    /// <summary>
    /// The first editable node is the one at NonEditableNodesIndex. If that node sits on a
    /// VertebraColor point, it is the node after it instead.
    /// </summary>
    public bool IsTheFirstNode(int index)
    {
        return coasterNodes[NonEditableNodesIndex].GetConnection().point.color == VertebraColor ?
                            index == NonEditableNodesIndex + 1 :
                            index == NonEditableNodesIndex;
    }
    
    /// <summary>
    /// An open track uses the addition distance for any node. A closed track uses the edition
    /// distance.
    /// </summary>
    private void SetDistanceToNode(GameObject node)
    {
        float distanceFromNode = InitialDistanceFromCameraForNodeEdition;

        if (!curSplineComp.isClosed)
            distanceFromNode = InitialDistanceFromCameraForNodeAddition;

        currentDistanceFromNode = distanceFromNode;
    }

    /// <summary>
    /// Uses the addition distance only when the track is open and the index is the last node.
    /// </summary>
    private void SetDistanceToNode(int index)
    {
        float distanceFromNode = InitialDistanceFromCameraForNodeEdition;

        if (!curSplineComp.isClosed && IsTheLastNode(index))
            distanceFromNode = InitialDistanceFromCameraForNodeAddition;

        currentDistanceFromNode = distanceFromNode;
    }

    /// <summary>
    /// Stores the zoom, the direction through the centre of the view and the camera position.
    /// ReCenterCameraPositionToNodeEditionModeFromAngle later reuses the stored direction.
    /// </summary>
    protected void SaveCurrentCameraPositionAndOrientation()
    {
        parkCamera.SaveCurrentZoom();
        preNodeMoveCameraOrientation =
            mainCamera.ViewportPointToRay(Vector2.one * 0.5f).direction;

        preNodeMoveCameraPosition = mainCamera.transform.position;
    }

    protected void ReCenterCameraPositionToNodeEditionMode(GameObject centerToThis)
    {
        parkCamera.SetCameraPositionToNode(centerToThis, ActivateNodeWidget);
    }

    public void CenterCameraToMainNode(int mainNodeIndex)
    {
        ReCenterCameraPositionToNodeEditionMode(coasterNodes[mainNodeIndex].gameObject);
    }

    protected void ReCenterCameraPositionToNodeEditionModeFromAngle(GameObject centerToThis)
    {
        // The camera looks at the target along the direction saved before the edit, at
        // currentDistanceFromNode, and then the widget is turned on directly.
        parkCamera.SetCameraCenteredToPoint(centerToThis, preNodeMoveCameraOrientation, currentDistanceFromNode);
        ActivateNodeWidget();
    }

    #endregion

    #region SpecialtyPiece Edit

    /// <summary>
    /// Ends a touch on the selected specialty piece: it checks the position, recentres, plays
    /// feedback, completes undo and resets the edit mode.
    /// </summary>
    protected void SpecialInsertEditorSingleTouchFinish()
    {
        if (nodeEditionType == NodeEditionType.NodePosition)
        {
            //verify if the current position of the specialpiece is valid. If it is not, we move it back to last valid position.
            Vector3[] pointsOfPieceToVerify = specialtyPieceUnderEdition.GetPointsPositionsOnEdition();
            // If any one piece point lies outside the coaster grid, the whole piece goes back to
            // lastNodeOnEditionPosition; the first failing point is enough.
            if (pointsOfPieceToVerify != null)
            {
                CoasterGrid cg;
                for (int i = 0; i < pointsOfPieceToVerify.Length; i++)
                {
                    if (!GetCoasterGridBlock(pointsOfPieceToVerify[i], out cg))
                    {
                        specialtyPieceUnderEdition.SetPosition(lastNodeOnEditionPosition);
                        break;
                    }
                }
            }
        }

        if (nodeEditionType == NodeEditionType.NodePosition
            || nodeEditionType == NodeEditionType.NodeAngle)
            ReCenterCameraPositionToNodeEditionMode(specialtyPieceUnderEdition.Selector);


        // Finishing an edit plays the snap sound and closes the info view. A touch with no edit
        // mode plays the select sound.
        if (nodeEditionType != NodeEditionType.None)
        {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CoasterSnap);
            CoasterBuildingView.CloseInfoView();
        }
        else
        {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.NodeSelect);
        }

        if (nodeEditionType == NodeEditionType.NodePosition
            || nodeEditionType == NodeEditionType.NodeHeight)
        {
            // For position and height edits, the undo action already at the top of history gets
            // the piece's final start index as secondIndex and is added again.
            CoasterEditorUndoAction action = UndoManager.GetLastAction() as CoasterEditorUndoAction;
            action.secondIndex = specialtyPieceUnderEdition.StartIndex;
            UndoManager.AddUndoActionToHistory(action);
        }

        // Clearing the plane and the mode means later drags do nothing until a new mode is chosen.
        nodeMovementsPlane = null;
        nodeEditionType = NodeEditionType.None;


        if (widgets != null)
            CoasterNodeEditorView.TurnOnNodeWidgets();

        UpdateCoasterLengthUIText();
    }

    /// <summary>
    /// Applies one drag step to the selected specialty piece in the current edit mode, then
    /// refreshes the spine and the length text. This runs only in coaster edition mode.
    /// </summary>
    protected void SpecialInsertEditorDrag(Vector2 prevDragPos, Vector2 curDragPos)
    {
        if (!inCoasterEditionMode)
            return;

        switch (nodeEditionType)
        {
            case NodeEditionType.NodePosition:
                if (nodeMovementsPlane != null)
                {
                    // Both drag positions are projected onto the movement plane, so the difference
                    // is a world-space offset.
                    Vector3 diff = ScreenToMovementPlane(curDragPos) - ScreenToMovementPlane(prevDragPos);

                    // The camera follows only when Move reports that the piece moved.
                    if (specialtyPieceUnderEdition.Move(diff, curSplineComp, supportsManager, specialPieceContainer, this, OnNodeAdded, controlNodes, maxBankingAngle, true))
                    {
                        //half of the movement because summary movement is moving double with this speed
                        parkCamera.MoveCameraHalfSpeed(diff);
                    }

                    // The extruder repeat count is the spline length divided by 5, truncated. For
                    // example, 123 gives 24.
                    extruder.repeat = (int)(curSplineComp.CalculateLength(0, 1, 1) / 5f);

                    var inCoasterGridPosition = CoasterGridIndices(specialtyPieceUnderEdition.Selector.transform.position);
                    CoasterBuildingView.UpdateInfoUIPositionText(inCoasterGridPosition.x, inCoasterGridPosition.y);
                }
                break;
            case NodeEditionType.NodeHeight:
                if (nodeMovementsPlane != null)
                {
                    // maxReached is 1 at the upper limit, -1 at the lower limit and 0 otherwise,
                    // as the branches below use it.
                    int maxReached = 0;
                    float widgetDistanceFromCamera = (mainCamera.transform.position - specialtyPieceUnderEdition.Selector.transform.position).magnitude;

                    Vector3 diff = ScreenToMovementPlane(curDragPos) - ScreenToMovementPlane(prevDragPos);

                    var prevHeight = specialtyPieceUnderEdition.Selector.transform.position;
                    // Only the vertical part of the world offset changes the height.
                    maxReached = ChangeSpecialInsertHeight(diff.y);

                    if (maxReached == 0)
                    {
                        //half of the movement because summary movement is moving double with this speed
                        parkCamera.MoveCameraHalfSpeed(diff);
                    }

                    extruder.repeat = (int)(curSplineComp.CalculateLength(0, 1, 1) / 5f);


                    if (ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.coasterBuildingView))
                    {

                        var buildingViewCommand = new CoasterBuildingView.CoasterBuildingViewCommandStruct();
                        buildingViewCommand.maxReached = maxReached;
                        // The building view gets the selector's height rounded to a whole number.
                        buildingViewCommand.value1 = Mathf.RoundToInt(
                            Mathf.RoundToInt(specialtyPieceUnderEdition.Selector.transform.position.y));
                        buildingViewCommand.command = CoasterBuildingView.COASTER_BUILDING_VIEW_COMMAND.UPDATE_INFO;
                        ViewManager.Instance.UpdateView(Evrivik.RCTM.GeneratedEnums.ViewEnum.coasterBuildingView, buildingViewCommand);
                    }

                    if (maxReached == 1)
                    {
                        ShowMaxHeightWarningMessage();
                    }
                    else if (maxReached == -1)
                    {
                        ShowMinHeightWarningMessage();
                    }

                }
                break;
            case NodeEditionType.NodeAngle:
                // Only horizontal screen movement rotates the piece, rounded to whole degrees; for
                // example, 2.6 becomes 3.
                Vector2 diffAngle = curDragPos - prevDragPos;
                int spinAmount = Mathf.RoundToInt(diffAngle.x);
                ChangeSpecialInsertRotation(spinAmount);
                CoasterBuildingView.CoasterBuildingViewCommandStruct builderViewCommand = new CoasterBuildingView.CoasterBuildingViewCommandStruct();
                builderViewCommand.command = CoasterBuildingView.COASTER_BUILDING_VIEW_COMMAND.SHOW_ANGLE_INFO;
                builderViewCommand.value1 = currentRotationDegrees;
                ViewManager.Instance.UpdateView(Evrivik.RCTM.GeneratedEnums.ViewEnum.coasterBuildingView, builderViewCommand);

                break;
            default:
                break;
        }

        // These run after every drag step in edition mode, whatever the edit mode.
        RepositionSpine();

        UpdateCoasterLengthUIText();

        return;
    }

    /// <summary>
    /// Takes the selected specialty piece's points out of the spline and rebuilds everything that
    /// depends on them. It does nothing unless a piece is selected, no super node is selected, and
    /// a spline and coaster exist.
    /// </summary>
    public void RemoveSelectedSpecialtyPieceNodes(bool selectNewNode, bool registerAction)
    {
        if (specialtyPieceUnderEdition == null || controlSuperNode != null || curSplineComp == null || coasterUnderConstruction == null)
            return;

        SplinePoint[] pointsBeforeInsert = curSplineComp.GetPoints();

        int indexOfSpecial = specialtyPieceUnderEdition.StartIndex;


        if (registerAction)
        {
            // The undo action captures the full point array before removal, plus the piece, its
            // start index, its selector position and the node count, so the removal can be
            // restored.
            CoasterEditorUndoAction action = new CoasterEditorUndoAction
            {
                manipulationType = CoasterEditorUndoAction.CoasterManipulations.RemovingSpecial,
                points = pointsBeforeInsert,
                specialtyPiece = specialtyPieceUnderEdition,
                nodeIndex = indexOfSpecial,
                vector = specialtyPieceUnderEdition.Selector.transform.position,
                numberOfNodes = coasterNodes.Count
            };
            UndoManager.AddUndoActionToHistory(action);
        }

        int indexOfLastInSpecial = specialtyPieceUnderEdition.EndIndex;

        // The piece span is inclusive. For example, Start 5 and End 10 give 6 points.
        int numberOfPointsInInsert = (indexOfLastInSpecial - indexOfSpecial + 1);


        // The nodes are collected before the control nodes are disconnected, and this array is
        // reused later to find the node to select.
        Node[] reconnectNodes = controlNodes.GetComponentsInChildren<Node>();

        specialPieceContainer.DisconnectControlNodes();

        //remove piece from container:
        specialPieceContainer.RemovePiece(specialtyPieceUnderEdition);

        //update nodes connections

        for (int i = 0; i < reconnectNodes.Length; ++i)
        {
            var connectionPointIndex = reconnectNodes[i].GetConnection().pointIndex;

            // Nodes at or after the piece start move back by the removed count. For example, a
            // node on point 13 moves to point 7 when six points go.
            if (connectionPointIndex >= indexOfSpecial) //its after the newly removed nodes
            {
                reconnectNodes[i].ClearConnections();
                reconnectNodes[i].AddConnection(curSplineComp, connectionPointIndex - numberOfPointsInInsert);
            }

        }

        // The new array keeps every point outside the inclusive range Start..End, in order.
        var allPoints = new SplinePoint[pointsBeforeInsert.Length - numberOfPointsInInsert];

        int j = 0;
        for (int i = 0; i < pointsBeforeInsert.Length; ++i)
        {
            if (!(i >= indexOfSpecial && i <= indexOfLastInSpecial))
            {
                allPoints[j] = pointsBeforeInsert[i];
                ++j;
            }
        }

        curSplineComp.SetPoints(allPoints);

        // Remaining pieces shift back by the full count. Support posts from the piece start shift
        // by one less, for example -5 when six points go.
        specialPieceContainer.UpdateIndexes(indexOfSpecial - 1, -numberOfPointsInInsert);
        specialPieceContainer.ReconnectControlNodes(curSplineComp, false, false);
        supportsManager.MovePostIndexesFromIndex(indexOfSpecial, -numberOfPointsInInsert + 1);

        var brick = coasterUnderConstruction.construction.GetBrick<CoasterBrick>();
        // The brick drops the insert by the piece's identification name, and then its bonus stats
        // are recomputed without it.
        brick.RemoveSpecialInsert(specialtyPieceUnderEdition.GetSpecialtyPieceData().identificationName);

        //update the stats of the brick
        brick.UpdateBonusStats();

        StopSuperNodeHighlighting();
        specialtyPieceUnderEdition.Selector.GetComponent<FlashingAnimation>().StopHighlightAnimation();
        controlSuperNode = null;

        ViewManager.Instance.RemoveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.CoasterEditorChangeNodes);

        UnityEngine.Object.Destroy(widgets);
        widgets = null;

        specialtyPieceUnderEdition = null;

        UpdateCoasterLengthUIText();

        CoasterBuildingView.OpenSuggestedActionText();
        CoasterBuildingView.UpdateViewUnselectedNode(influenceType,hasBeenModified);

        // With the piece's points gone, InsertNewNode is called at the piece's former start index,
        // with the preceding index as its first argument.
        InsertNewNode(indexOfSpecial - 1, indexOfSpecial, indexOfSpecial, false, specialPieceContainer, true);

        int nodeIndex;
        // The node to select is looked up in the array gathered before the removal, by the former
        // start index.
        if (selectNewNode && CoasterTools.GetNodeIndexFromPointIndex(reconnectNodes, indexOfSpecial, out nodeIndex))
        {
            SelectNode(nodeIndex);
        }

        RepositionSpine();

        StartLastNodeHighlight();
    }

    /// <summary>
    /// Scales the drag and passes the height bounds to the piece. By default the bounds run from
    /// defaultTrackHeight to maxTrackHeight.
    /// </summary>
    private int ChangeSpecialInsertHeight(float verticalInputDrag)
    {
        float value = verticalInputDrag * HEIGHT_CHANGE_SPEED;

        var points = curSplineComp.GetPoints();

        float heightAboveMax = maxTrackHeight;
        float heightUnderMax = defaultTrackHeight;
        
        if (currentCoasterType == Evrivik.RCTM.GeneratedEnums.CoasterTypeEnum.Aquatube)
        {
            // For Aquatube, the upper bound is the height of the point before the piece and the
            // lower bound the height of the point after it. On each side, one VertebraColor point
            // is skipped.
            int aboveIndex = points[specialtyPieceUnderEdition.StartIndex - 1].color == VertebraColor ? specialtyPieceUnderEdition.StartIndex - 2 : specialtyPieceUnderEdition.StartIndex - 1;
            int underIndex = points[specialtyPieceUnderEdition.EndIndex + 1].color == VertebraColor ? specialtyPieceUnderEdition.EndIndex + 2 : specialtyPieceUnderEdition.EndIndex + 1;

            heightAboveMax = points[aboveIndex].position.y;
            heightUnderMax = points[underIndex].position.y;
        }

        float resultBasedOnertia;
        return specialtyPieceUnderEdition.ChangeHeight(value, heightUnderMax, heightAboveMax, curSplineComp, supportsManager, specialPieceContainer, this, 
            OnNodeAdded, controlNodes, maxBankingAngle, currentCoasterType, out resultBasedOnertia, true);
    }

    private void ChangeSpecialInsertRotation(int degreesRotation)
    {
        specialtyPieceUnderEdition.Rotate(degreesRotation);
        currentRotationDegrees += degreesRotation;
        // Keeps the running rotation within -180..180. For example, 175 + 10 = 185 becomes -175.
        if (currentRotationDegrees < -180) currentRotationDegrees += 360;
        else if (currentRotationDegrees > 180) currentRotationDegrees -= 360;
    }

    #endregion

    #region UI Notification

    /// <summary>
    /// Asks the building view to refresh its coaster length display. No value is sent with the
    /// command.
    /// </summary>
    private void UpdateCoasterLengthUIText()
    {
        var viewCommand = new CoasterBuildingView.CoasterBuildingViewCommandStruct();
        viewCommand.command = CoasterBuildingView.COASTER_BUILDING_VIEW_COMMAND.UPDATE_COASTER_LENGTH_INFO;
        ViewManager.Instance.UpdateView(Evrivik.RCTM.GeneratedEnums.ViewEnum.coasterBuildingView, viewCommand);
    }

    private void ShowMaxHeightWarningMessage()
    {
        // A warning opens only when no message view is active, so a repeated warning during a drag
        // does not stack.
        if (!ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.MessageView))
        {
            ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.MessageView, Localization.Instance.GetLocalizedString("coaster_editor_view__max_height_reached"));
        }
    }

    /// <summary>
    /// Static, so it can be called without an editor instance. Like the other warnings, it shows
    /// only when no message is already on screen.
    /// </summary>
    public static void ShowMaxLengthWarningMessage()
    {
        if (!ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.MessageView))
        {
            ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.MessageView, Localization.Instance.GetLocalizedString("coaster_editor_view__max_length_reached"));
        }
    }

    public static void ShowCoasterEditorMaxLengthWarningMessage()
    {
        if (!ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.MessageView))
        {
            ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.MessageView, Localization.Instance.GetLocalizedString("view__coaster_builder__error__hard_cap"));
        }
    }

    private void ShowMinHeightWarningMessage()
    {
        if (!ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.MessageView))
        {
            ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.MessageView, Localization.Instance.GetLocalizedString("coaster_editor_view__min_height_reached"));
        }
    }

    private void ShowTrackTooSharpAngleWarningMessage()
    {
        if (!ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.MessageView))
        {
            ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.MessageView, Localization.Instance.GetLocalizedString("coaster_editor_view__steep_angle"));
        }
    }

    #endregion

    /// <summary>
    /// Each link in the chain is checked before the animation is stopped, so this is harmless when
    /// nothing is selected.
    /// </summary>
    private void StopSuperNodeHighlighting()
    {
        if (controlSuperNode != null && controlSuperNode.mainNode != null
            && controlSuperNode.mainNode.GetComponent<FlashingAnimation>() != null)
        {
            controlSuperNode.mainNode.GetComponent<FlashingAnimation>().StopHighlightAnimation();
        }
    }

    #region Influence Type Buttons

    /// <summary>
    /// Switches between None and OneNeighbor; any other value also becomes None. The buttons are
    /// updated, and the new value is applied to the selected super node if there is one.
    /// </summary>
    private void ToggleInfluenceType()
    {
        if(influenceType == CoasterSuperNode.InfluenceType.None)
            influenceType = CoasterSuperNode.InfluenceType.OneNeighbor;
        else
            influenceType = CoasterSuperNode.InfluenceType.None;
        
        CoasterBuildingView.UpdateInfluenceTypeButtons(influenceType);

        if (controlSuperNode != null)
            controlSuperNode.influenceType = influenceType;
    }

    #endregion

    #region Node Selection


    /// <summary>
    /// The checks run in order: first node, then last node of an open track, then a distance test
    /// between neighbours. A neighbour on a VertebraColor point is skipped. The next index wraps to
    /// 0 past the end of the list.
    /// </summary>
    NodeSelectionContext GetNodeSelectionContext(int nbOfNodes, int mainNodeIndex)
    {
        if (IsTheFirstNode(mainNodeIndex))
            return NodeSelectionContext.firstNode;

        if (!curSplineComp.isClosed && IsTheLastNode(mainNodeIndex))
            return NodeSelectionContext.lastNode;

        var nextIndex = (mainNodeIndex + 1) < nbOfNodes ?
            coasterNodes[mainNodeIndex + 1].GetConnection().point.color == VertebraColor ?
            mainNodeIndex + 2 : mainNodeIndex + 1 : 0;

        // This reads the entry before mainNodeIndex, so it relies on the first-node check above
        // having caught the lowest editable index.
        var prevIndex = coasterNodes[mainNodeIndex - 1].GetConnection().point.color == VertebraColor ?
            mainNodeIndex - 2 : mainNodeIndex - 1;

        // A node whose neighbours are no farther apart than MaxDistanceBetweenNodesToAdd can be
        // removed.
        if (Vector3.Distance(coasterNodes[prevIndex].transform.position, coasterNodes[nextIndex].transform.position) <= MaxDistanceBetweenNodesToAdd)
            return NodeSelectionContext.removableNode;

        return NodeSelectionContext.nonRemovableNode;
    }
    #endregion
}
