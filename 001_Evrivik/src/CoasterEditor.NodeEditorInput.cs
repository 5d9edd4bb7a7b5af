/*
 * Turns screen input into edits of one coaster track node or one specialty piece. A tap on a
 * widget button picks the edit mode, saves an undo snapshot, shows the info panel and builds the
 * plane that drags are projected onto. Each drag step then moves, raises or banks the selection
 * according to nodeEditionType. Lifting the finger snaps the node, fixes spline normals, may close
 * the track and resets the mode and plane. The shared state is nodeEditionType, controlSuperNode,
 * specialtyPieceUnderEdition and nodeMovementsPlane: a tap must set them before drags use them,
 * and the finish step clears them. Selection is separate: a tap hit-tests nodes, then pieces, and
 * builds the super node that the edits act on.
 */
using System;
using System.Linq;
using UnityEngine;
using Dreamteck.Splines;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.ParkEditor;
using Copper.Module.ViewManagerSystem;

public partial class CoasterEditor : IEventObserver, IDisposable
{
	/// <summary>
	/// Runs on a tap. It only changes state when no edit mode is active yet, so taps during an
	/// ongoing edit do nothing here.
	/// </summary>
	protected void NodeEditorScreenInput(Vector2 inputPosition)
	{
		// With neither a node nor a piece selected there is nothing to edit. This guard is what
		// lets the controlObject choice further down assume one of them is set.
		if (controlSuperNode == null && specialtyPieceUnderEdition == null)
		{
			return;
		}
        
		if (nodeEditionType == NodeEditionType.None)
		{
			if (widgets != null)
			{
				Evrivik.RCTM.Views.CoasterNodeWidgets widgetsComponent = widgets.GetComponent<Evrivik.RCTM.Views.CoasterNodeWidgets>();

				// The buttons are tested in order: move, then twist, then height. At most one mode
				// is entered per tap.
				if (widgetsComponent.IsMoveButtonPressed(inputPosition))
				{
					nodeEditionType = NodeEditionType.NodePosition;
					if (controlSuperNode != null)
					{
						// *********** Undo feature "Saving action >>> before moving the node"
						CoasterEditorUndoAction action = new CoasterEditorUndoAction { manipulationType = CoasterEditorUndoAction.CoasterManipulations.Position, nodeIndex = controlSuperNode.mainNode.GetConnection().pointIndex, points = curSplineComp.GetPoints(), numberOfNodes    = coasterNodes.Count };
						// The snapshot holds the spline points and node count from before any
						// movement, so undoing restores the track as it was when the drag began.
						UndoManager.AddUndoActionToHistory(action);

						CoasterBuildingView.CoasterBuildingViewCommandStruct commandStruct = new CoasterBuildingView.CoasterBuildingViewCommandStruct();
						commandStruct.command = CoasterBuildingView.COASTER_BUILDING_VIEW_COMMAND.SHOW_POSITION_INFO;
						// The node's grid cell is shown as value1 (x) and value2 (y) in the
						// building view.
						Point index = CoasterGridIndices(controlSuperNode.mainNode.transform.position);
						commandStruct.value1 = index.x;
						commandStruct.value2 = index.y;
						ViewManager.Instance.UpdateView(ViewEnum.COASTER_BUILDING_VIEW, commandStruct);
					}
					else if (specialtyPieceUnderEdition != null)
					{
						// *********** Undo feature "Saving action >>> before moving the specialt piece"
						CoasterEditorUndoAction action = new CoasterEditorUndoAction { manipulationType = CoasterEditorUndoAction.CoasterManipulations.MovingSpecial, points = curSplineComp.GetPoints(), specialtyPiece = specialtyPieceUnderEdition, nodeIndex = specialtyPieceUnderEdition.StartIndex, vector = specialtyPieceUnderEdition.Selector.transform.position, numberOfNodes = coasterNodes.Count };
						UndoManager.AddUndoActionToHistory(action);

						CoasterBuildingView.CoasterBuildingViewCommandStruct commandStruct = new CoasterBuildingView.CoasterBuildingViewCommandStruct();
						commandStruct.command = CoasterBuildingView.COASTER_BUILDING_VIEW_COMMAND.SHOW_POSITION_INFO;
						Point index = CoasterGridIndices(specialtyPieceUnderEdition.Selector.transform.position);
						commandStruct.value1 = index.x;
						commandStruct.value2 = index.y;
						ViewManager.Instance.UpdateView(ViewEnum.COASTER_BUILDING_VIEW, commandStruct);

					}
				}
				else if (widgetsComponent.IsTwistButtonPressed(inputPosition))
				{
					bool isWaterPark = SystemManager.IsPlayingWaterPark();
					// In a water park a selected node cannot be twisted, so the mode stays None
					// and no panel or undo entry is made. A piece still enters NodeAngle. For
					// example, water park with a node selected gives None; water park with only a
					// piece selected gives NodeAngle and runs the branch below.
					nodeEditionType = isWaterPark && controlSuperNode != null ? NodeEditionType.None : NodeEditionType.NodeAngle;
					if (controlSuperNode != null && !isWaterPark)
					{
						CoasterBuildingView.CoasterBuildingViewCommandStruct commandStruct = new CoasterBuildingView.CoasterBuildingViewCommandStruct();
						commandStruct.command = CoasterBuildingView.COASTER_BUILDING_VIEW_COMMAND.SHOW_ANGLE_INFO;
						commandStruct.value1 = Mathf.RoundToInt(controlSuperNode.mainNode.GetComponent<Node>().TwistAngle);
						ViewManager.Instance.UpdateView(ViewEnum.COASTER_BUILDING_VIEW, commandStruct);
						// *********** Undo feature "Saving action >>> before banking the node"
						CoasterEditorUndoAction action = new CoasterEditorUndoAction { manipulationType = CoasterEditorUndoAction.CoasterManipulations.Banking, nodeIndex = controlSuperNode.MainNodeIndex, points = curSplineComp.GetPoints(), numberOfNodes = coasterNodes.Count };
						UndoManager.AddUndoActionToHistory(action);
					}
					else if (specialtyPieceUnderEdition != null)
					{
						CoasterBuildingView.CoasterBuildingViewCommandStruct commandStruct = new CoasterBuildingView.CoasterBuildingViewCommandStruct();
						commandStruct.command = CoasterBuildingView.COASTER_BUILDING_VIEW_COMMAND.SHOW_ANGLE_INFO;
						// For a piece, the panel shows currentRotationDegrees instead of a node
						// twist angle.
						commandStruct.value1 = currentRotationDegrees;
						ViewManager.Instance.UpdateView(ViewEnum.COASTER_BUILDING_VIEW, commandStruct);
						// *********** Undo feature "Saving action >>> before rotating the specialt piece"
						CoasterEditorUndoAction action = new CoasterEditorUndoAction { manipulationType = CoasterEditorUndoAction.CoasterManipulations.RotatingSpecial, nodeIndex = specialtyPieceUnderEdition.StartIndex, points = curSplineComp.GetPoints(), numberOfNodes = coasterNodes.Count };
						UndoManager.AddUndoActionToHistory(action);
					}
				}
				else if (widgetsComponent.IsHeightButtonPressed(inputPosition))
				{
					nodeEditionType = NodeEditionType.NodeHeight;
					if (controlSuperNode != null)
					{
						CoasterBuildingView.CoasterBuildingViewCommandStruct commandStruct = new CoasterBuildingView.CoasterBuildingViewCommandStruct();
						commandStruct.command = CoasterBuildingView.COASTER_BUILDING_VIEW_COMMAND.SHOW_HEIGHT_INFO;
						commandStruct.value1 = Mathf.RoundToInt(controlSuperNode.mainNode.transform.position.y);
						ViewManager.Instance.UpdateView(ViewEnum.COASTER_BUILDING_VIEW, commandStruct);
						// *********** Undo feature "Saving action >>> before elevating the node"
						CoasterEditorUndoAction action = new CoasterEditorUndoAction { manipulationType = CoasterEditorUndoAction.CoasterManipulations.Elevation, nodeIndex = controlSuperNode.MainNodeIndex, points = curSplineComp.GetPoints(), numberOfNodes = coasterNodes.Count };
						UndoManager.AddUndoActionToHistory(action);
					}
					else if (specialtyPieceUnderEdition != null)
					{
						CoasterBuildingView.CoasterBuildingViewCommandStruct commandStruct = new CoasterBuildingView.CoasterBuildingViewCommandStruct();
						commandStruct.command = CoasterBuildingView.COASTER_BUILDING_VIEW_COMMAND.SHOW_HEIGHT_INFO;
						commandStruct.value1 = Mathf.RoundToInt(specialtyPieceUnderEdition.Selector.transform.position.y);
						ViewManager.Instance.UpdateView(ViewEnum.COASTER_BUILDING_VIEW, commandStruct);
						// *********** Undo feature "Saving action >>> before elevating the special piece"
						CoasterEditorUndoAction action = new CoasterEditorUndoAction { manipulationType = CoasterEditorUndoAction.CoasterManipulations.MovingSpecial, nodeIndex = specialtyPieceUnderEdition.StartIndex, specialtyPiece = specialtyPieceUnderEdition, vector = specialtyPieceUnderEdition.Selector.transform.position, points = curSplineComp.GetPoints(), numberOfNodes = coasterNodes.Count };
						UndoManager.AddUndoActionToHistory(action);



					}
				}
			}

			// The object being edited is the node's main GameObject, or the piece's selector when
			// no node is selected.
			GameObject controlObject = (controlSuperNode != null ? controlSuperNode.mainNode.gameObject : specialtyPieceUnderEdition.Selector);
			// The camera is placed even when the mode stayed None.
			PlaceCameraToEditMode(nodeEditionType, controlObject);

			if (nodeEditionType == NodeEditionType.NodePosition)
			{
				// Position edits drag across a horizontal plane through the object, so a drag only
				// changes x and z. The starting position is kept in lastNodeOnEditionPosition.
				nodeMovementsPlane = new Plane(Vector3.up, controlObject.transform.position);
				lastNodeOnEditionPosition = controlObject.transform.position;
			}
			else if (nodeEditionType == NodeEditionType.NodeHeight)
			{
				// Height edits use a vertical plane facing the camera. The camera-to-object vector
				// is flattened before it becomes the plane normal. Example: camera at (0,10,-20)
				// and node at the origin give (0,-10,20), then (0,0,20), then (0,0,1), so the
				// plane is z=0 and screen drags up or down come out as diff.y.
				Vector3 forward = controlObject.transform.position - mainCamera.transform.position;
				forward.y = 0;
				forward.Normalize();
				nodeMovementsPlane = new Plane(forward, controlObject.transform.position);
			}

            // The node widgets are hidden once an edit mode has started.
            if (widgets != null && nodeEditionType != NodeEditionType.None)
			{
				CoasterNodeEditorView.TurnOffNodeWidgets();
            }

            // The building-mode event is sent only on the first edit made outside edition mode.
            if (!inCoasterEditionMode && nodeEditionType != NodeEditionType.None)
            {
				EventSystem.Dispatch(CoasterBuildingEvent.CoasterBuildingToggleOn);
            }
		}
	}

	/// <summary>
	/// Applies the change between two drag positions to the active mode. It does nothing outside
	/// edition mode, and RepositionSpine runs after every mode, None included.
	/// </summary>
	protected void NodeEditorDrag(Vector2 prevDragPos, Vector2 curDragPos)
	{
        if (!inCoasterEditionMode)
        {
            return;
        }

        switch (nodeEditionType)
		{
			case NodeEditionType.NodePosition:
                // The tutorial event is sent on every position drag step.
                EventSystem.Dispatch(TutorialEvent.Tutorial, "NodeAdded");
                // On an open track the last node extends the track through CoasterEditorDrag. Any
                // other node, or any node on a closed track, moves through the super node instead.
                if (!curSplineComp.isClosed && IsTheLastNode(controlSuperNode.MainNodeIndex))
				{
                    CoasterEditorDrag(prevDragPos, curDragPos);
					// Both screen points are projected onto the same plane, so their difference is
					// a world-space displacement; the camera follows it at half speed.
					Vector3 diff = ScreenToMovementPlane(curDragPos) - ScreenToMovementPlane(prevDragPos);
					parkCamera.MoveCameraHalfSpeed(diff);
					Point index = CoasterGridIndices(controlSuperNode.mainNode.transform.position);
					CoasterBuildingView.UpdateInfoUIPositionText(index.x, index.y);
                }
				else
				{
					if (nodeMovementsPlane != null)
					{
						Vector3 diff = ScreenToMovementPlane(curDragPos) - ScreenToMovementPlane(prevDragPos);
						controlSuperNode.LocatePosts();
						// The camera follows only when Move returns true.
						if (controlSuperNode.Move(diff, this, OnNodeAdded, maxBankingAngle, false))
						{
							parkCamera.MoveCameraHalfSpeed(diff);
						}

						// Posts are repositioned only while the main node has a spline connection;
						// -Vector3.one is passed as the direction here.
						if (controlSuperNode.mainNode.GetConnection() != null)
						{
							controlSuperNode.UpdatePostsPosition(currentCoasterType, this.curSplineComp, -Vector3.one);
						}

						// The extruder repeat is one per 5 units of spline length, truncated.
						// Example: a length of 123 gives 24.
						this.extruder.repeat = (int)(this.curSplineComp.CalculateLength() / 5f);

						Point index = CoasterGridIndices(controlSuperNode.mainNode.transform.position);
						CoasterBuildingView.UpdateInfoUIPositionText(index.x, index.y);
					}
				}
				break;

			case NodeEditionType.NodeHeight:
				if (nodeMovementsPlane != null)
				{
					float distanceToNode = (mainCamera.transform.position - controlSuperNode.mainNode.transform.position).magnitude;
					Vector3 diff = ScreenToMovementPlane(curDragPos) - ScreenToMovementPlane(prevDragPos);

					// Heights before and after ChangeTrackHeight are compared. Posts, camera,
					// extruder and panel are updated only when the height really changed.
					float prevHeight = controlSuperNode.mainNode.transform.position.y;
					int message = ChangeTrackHeight(diff.y);
					float realHeight = controlSuperNode.mainNode.transform.position.y;
					if(prevHeight != controlSuperNode.mainNode.transform.position.y)
					{
						// Post heights are left alone for the last node.
						if (!IsTheLastNode(controlSuperNode.MainNodeIndex))
						{
							controlSuperNode.UpdatePostsHeight(currentCoasterType);
						}
						parkCamera.SetCameraPositionToNodeHeight(controlSuperNode.mainNode.gameObject, null);
						this.extruder.repeat = (int) (this.curSplineComp.CalculateLength() / 5f);

						if (ViewManager.Instance.IsActiveView(ViewEnum.COASTER_BUILDING_VIEW))
						{
							CoasterBuildingView.CoasterBuildingViewCommandStruct commandStruct = new CoasterBuildingView.CoasterBuildingViewCommandStruct();
							commandStruct.maxReached = message;
							commandStruct.value1 = Mathf.RoundToInt(Mathf.RoundToInt(realHeight));
							commandStruct.command = CoasterBuildingView.COASTER_BUILDING_VIEW_COMMAND.UPDATE_INFO;
							ViewManager.Instance.UpdateView(ViewEnum.COASTER_BUILDING_VIEW, commandStruct);
						}

					}

					// The warnings depend only on message (1 for maximum, -1 for minimum), so
					// pushing against a limit keeps warning even when the height no longer
					// changes.
					if (message == 1)
					{
						ShowMaxHeightWarningMessage();
					}
					else if (message == -1)
					{
						ShowMinHeightWarningMessage();

					}
				}
				break;

			case NodeEditionType.NodeAngle:
				int nodeIndex;
				// Banking only applies when the main node yields a point index.
				if (CoasterTools.GetPointIndexFromNode(controlSuperNode.mainNode.GetComponent<Node>(), out nodeIndex))
				{
					// Banking uses the raw horizontal screen delta in pixels, not a world plane.
					// The Inverted coaster type flips its sign.
					float diff = (curDragPos - prevDragPos).x;
					if (coasterUnderConstruction.parkEntityData.GetCoasterType() == CoasterTypeEnum.Inverted)
					{
						diff *= -1;
					}

					int message = BankTrack(diff);
					if (ViewManager.Instance.IsActiveView(ViewEnum.COASTER_BUILDING_VIEW))
					{
						CoasterBuildingView.CoasterBuildingViewCommandStruct commandStruct = new CoasterBuildingView.CoasterBuildingViewCommandStruct();
						commandStruct.maxReached = message;
						commandStruct.value1 = Mathf.RoundToInt(controlSuperNode.mainNode.GetComponent<Node>().TwistAngle);
						commandStruct.command = CoasterBuildingView.COASTER_BUILDING_VIEW_COMMAND.UPDATE_INFO;
						ViewManager.Instance.UpdateView(ViewEnum.COASTER_BUILDING_VIEW, commandStruct);
					}

					controlSuperNode.UpdatePostsType(currentCoasterType);
					// Any non-zero message opens the max-angle panel, but only if that panel is
					// not already open, so repeated drags do not stack panels.
					if (message != 0 && !ViewManager.Instance.IsActiveView(ViewEnum.MESSAGE_PANEL_VIEW))
					{
						ViewManager.Instance.AddView(ViewEnum.MESSAGE_PANEL_VIEW, Localization.Instance.GetLocalizedString("coaster_edtior_view__max_angle_reached"));
					}

				}
				break;
		}
		RepositionSpine();
	}

	/// <summary>
	/// This is the callback handed to Move and AddNodesFromLayout. It overwrites the last entry of
	/// coasterNodes instead of appending, so the list must not be empty.
	/// </summary>
	void OnNodeAdded(Node newNode)
	{
		coasterNodes[coasterNodes.Count - 1] = newNode;
	}

	/// <summary>
	/// Appends, unlike OnNodeAdded, which replaces the last entry.
	/// </summary>
	public void AddNode(Node newNode)
	{
		coasterNodes.Add(newNode);
	}

	/// <summary>
	/// Finishes a touch. The steps run in order: snap, then mode-specific camera and tutorial work,
	/// then posts, normals, sound and a possible track close. Only after that are the plane and
	/// mode reset, so every earlier step still sees the mode that just ended.
	/// </summary>
	protected void NodeEditorSingleTouchFinish()
	{
		if (nodeEditionType == NodeEditionType.NodePosition)
		{
			Vector3 snapDirection;
			// The snap direction from snapNodes replaces the -Vector3.one that was used for posts
			// while dragging.
			controlSuperNode.snapNodes(out snapDirection);
			controlSuperNode.UpdatePostsPosition(currentCoasterType, curSplineComp, snapDirection);
			controlSuperNode.ValidatePostsPositions(currentCoasterType);
		}

		switch (nodeEditionType)
		{
			case NodeEditionType.NodeAngle:
				ReCenterCameraPositionToNodeEditionModeFromAngle(controlSuperNode.mainNode.gameObject);
				EventSystem.Dispatch(TutorialEvent.Tutorial, "ChangeNodeAngle", 1);
				break;

			case NodeEditionType.NodePosition:
				// Extra nodes from the layout are added only when the main node is not the last
				// one. Position edits pass false as the final argument; height edits pass true.
				if (controlSuperNode.MainNodeIndex < coasterNodes.Count - 1)
				{
					controlSuperNode.AddNodesFromLayout(this, maxBankingAngle, OnNodeAdded, MaxDistanceBetweenNodesToAdd, false, false);
				}
				ReCenterCameraPositionToNodeEditionMode(controlSuperNode.mainNode.gameObject);
				EventSystem.Dispatch(TutorialEvent.Tutorial, "ChangeNodePosition", 1);
				break;

			case NodeEditionType.NodeHeight:
				if (controlSuperNode.MainNodeIndex < coasterNodes.Count - 1)
				{
					controlSuperNode.AddNodesFromLayout(this, maxBankingAngle, OnNodeAdded, MaxDistanceBetweenNodesToAdd, false, true);
				}
				// ActivateNodeWidget is passed as the callback that shows the widgets again after
				// the height camera move.
				parkCamera.SetCameraPositionToNodeHeight(controlSuperNode.mainNode.gameObject, ActivateNodeWidget);
				EventSystem.Dispatch(TutorialEvent.Tutorial, "ChangeNodeHeight", 1);
				break;
		}

		supportsManager.AdjustPosts();
		AdjustSplinePointNormals();

		// A snap sound plays after an edit; the select sound plays when the touch ended with no
		// mode.
		if (nodeEditionType != NodeEditionType.None)
		{
			CoasterBuildingView.CloseInfoView();

			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CoasterSnap);
		}
		else
		{
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.NodeSelect);
		}

		// Closing is tried only on an open track, after a position or height edit, when the last
		// child node lies over the first point.
		if (!curSplineComp.isClosed)
		{
			if (nodeEditionType == NodeEditionType.NodePosition || nodeEditionType == NodeEditionType.NodeHeight)
			{
				if (IsNodeOverFirstPoint())
				{
					Node[] nodesArray = controlNodes.GetComponentsInChildren<Node>();
					if (controlSuperNode.mainNode.GetComponent<Node>() == nodesArray[nodesArray.Length - 1])
					{
						// *********** Undo feature "Saving action BEFORE closing the node"
						SplinePoint[] tempPoints = curSplineComp.GetPoints();
						// The undo entry is saved before CloseTrack, with nodeIndex set to the
						// last spline point and vector set to the node's position.
						CoasterEditorUndoAction action = new CoasterEditorUndoAction { manipulationType = CoasterEditorUndoAction.CoasterManipulations.ClosingTrack, points = tempPoints, nodeIndex = tempPoints.Length - 1, vector = controlSuperNode.mainNode.transform.position, numberOfNodes = coasterNodes.Count };
						UndoManager.AddUndoActionToHistory(action);
						
                        CloseTrack(true);
                        UnselectNode();
                        parkCamera.ApplyCameraTargetPosition(coasterNodes[0].gameObject);
                        ReturnCameraToGamePosition();
                        StopSuperNodeHighlighting();
                        // Clearing the selection here makes the context below come out as noNode.
                        controlSuperNode = null;
                    }
				}
			}
		}

		nodeMovementsPlane = null;
		nodeEditionType = NodeEditionType.None;
		// The removal options are worked out from the node count and, when a node is still
		// selected, its index.
		NodeSelectionContext nodeContext = controlSuperNode == null ? NodeSelectionContext.noNode : GetNodeSelectionContext(coasterNodes.Count, controlSuperNode.MainNodeIndex);
		EnableNodeRemoving(nodeContext, GetRemoveContext(coasterNodes.Count));
		RepositionSpine();

	}
		
	public void ActivateNodeWidget()
	{
		if (widgets != null)
		{
			CoasterNodeEditorView.TurnOnNodeWidgets();
		}
	}

	/// <summary>
	/// Corrects every editable spline point whose color is not a special-piece node or selector
	/// color. Each normal is first turned to be perpendicular to the tangent, then its bank is
	/// clamped to maxBankingAngle. All points are written back at once with SetPoints.
	/// </summary>
	void AdjustSplinePointNormals()
	{
		SplinePoint[] points = curSplineComp.GetPoints();
		if (points.Length > 0)
		{
			for (int i = NonEditableNodesIndex; i < points.Length; ++i)
			{
				// The color filter only applies when a specialty piece container exists; otherwise
				// every point from NonEditableNodesIndex on is corrected.
				if (specialPieceContainer == null || (points[i].color != SpecialNodeColor && points[i].color != SpecialSelectorColor))
				{

					Vector3 dirVector = CoasterTools.ComputeTangentVectorInPosition(curSplineComp, points[i].position);

					if (i < points.Length - 1)
					{
						// At a local peak or dip the tangent's y is zeroed, so the normal is
						// aligned against the level direction. Example: heights 5, 8, 6 form a
						// peak at 8.
						if ((points[i].position.y > points[i - 1].position.y && points[i].position.y > points[i + 1].position.y)
							|| (points[i].position.y < points[i - 1].position.y && points[i].position.y < points[i + 1].position.y))
						{
							dirVector.y = 0;
						}
					}
						

					dirVector = dirVector.normalized;
					// The normal is turned about normal×tangent by the difference between 90° and
					// its current angle to the tangent. Example: at 70° to the tangent, angle is
					// 20 and the rotation by -20° brings it to 90°.
					float angle = 90 - Mathf.Abs(Vector3.Angle(dirVector, points[i].normal));
					Vector3 rotAxis = Vector3.Cross(points[i].normal, dirVector);
					Quaternion rot = Quaternion.AngleAxis(-angle, rotAxis);
					points[i].normal = rot * points[i].normal;

					Vector3 direction = dirVector;
					direction.y = 0;

					int j = 1;

					// If the tangent has no horizontal part, the direction from node i-j to node
					// i+j is used instead, with j growing on each pass and the forward index
					// capped at the last node. coasterNodes is indexed by the spline point index i
					// here.
					while (direction == Vector3.zero)
					{
						Node pointAfter;
						if (i + j < coasterNodes.Count)
						{
							pointAfter = coasterNodes[i + j];
						}
						else
						{
							pointAfter = coasterNodes[coasterNodes.Count - 1];
						}

						Node pointBefore = coasterNodes[i - j];

						dirVector = pointAfter.transform.position - pointBefore.transform.position;
						dirVector.Normalize();

						direction = dirVector;
						direction.y = 0;
						direction.Normalize();

						++j;
					}

					Vector3 normalRounded = points[i].normal;
					normalRounded.y = 0;
					normalRounded = normalRounded.normalized;

					// Lengths are rounded to whole numbers, so a vector shorter than 0.5 counts as
					// zero.
					bool vectorsNotZero = !Mathf.Approximately(Mathf.Round(Vector3.Distance(direction, Vector3.zero)), 0) && !Mathf.Approximately(Mathf.Round(Vector3.Distance(normalRounded, Vector3.zero)), 0);

					// The bank is clamped only when the level normal is neither parallel nor
					// opposite to the level direction. The angle is ceiled, and 0 or 180 gives a
					// remainder of 0.
					if (Mathf.CeilToInt(Vector3.Angle(normalRounded, direction)) % 180 != 0 && normalRounded != Vector3.zero && vectorsNotZero)
					{
						angle = CoasterTools.ComputeAngleOfPoint(points[i].normal, dirVector);
						float signedAngle = Mathf.Sign(angle);
						angle = Mathf.Abs(angle);
						// Only the excess is removed. Example: with a maximum of 60 and an angle
						// of -75, the sign is -1 and the rotation is -1×(60-75) = 15° about the
						// tangent.
						if (angle > maxBankingAngle)
						{
							rot = Quaternion.AngleAxis(signedAngle * (maxBankingAngle - angle), dirVector);
							points[i].normal = rot * points[i].normal;
						}
					}
				}
			}
		}
		curSplineComp.SetPoints(points);
	}

	/// <summary>
	/// Casts a camera ray through the screen point and returns the point at distance enter on
	/// nodeMovementsPlane. Unity's Plane.Raycast sets enter even when it returns false: 0 when the
	/// ray is parallel, and a negative value when the plane is behind the ray.
	/// </summary>
	protected Vector3 ScreenToMovementPlane(Vector2 screenPosition)
	{
		Ray ray = mainCamera.ScreenPointToRay(screenPosition);
		float enter;
		nodeMovementsPlane.Value.Raycast(ray, out enter);
		return ray.GetPoint(enter);
	}

	/// <summary>
	/// For a unit ray direction, the length of the cross product with the offset equals the
	/// selector's perpendicular distance from the ray. The first piece in list order within 4 units
	/// is returned, not the nearest.
	/// </summary>
	protected SpecialtyPiece IsOverSpecialtyPieceNode(Vector2 position)
	{
		if (mainCamera == null)
		{
			return null;
		}

        Ray ray = mainCamera.ScreenPointToRay(position);
        for (int i = 0; i < specialPieceContainer.Pieces.Count; ++i)
		{
			if (Vector3.Cross(ray.direction, specialPieceContainer.Pieces[i].Selector.transform.position - ray.origin).magnitude < 4.0f)
			{
				return specialPieceContainer.Pieces[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Uses the same 4-unit ray test, scanning from the last node down to NonEditableNodesIndex. It
	/// keeps the hit nearest the camera among nodes whose spline point has NodeColor. It returns -1
	/// when nothing qualifies or there is no camera. On equal distances the higher index wins,
	/// because it is checked first and the comparison is strict.
	/// </summary>
	protected int IsOverNodeIndex(Vector2 position)
	{
		if (mainCamera == null)
		{
			return -1;
		}

		Ray ray = mainCamera.ScreenPointToRay(position);

		int index = -1;
		float minDist = float.MaxValue;

		for (int i = coasterNodes.Count - 1; i >= NonEditableNodesIndex; --i)
		{
			if (Vector3.Cross(ray.direction, coasterNodes[i].transform.position - ray.origin).magnitude < 4.0f)
			{
				float dist = Vector3.Distance(mainCamera.transform.position, coasterNodes[i].transform.position);
				if (Vector3.Distance(mainCamera.transform.position, coasterNodes[i].transform.position) < minDist && coasterNodes[i].GetConnection().point.color == NodeColor)
				{
					minDist = dist;
					index = i;
				}
			}
		}

		return index;
	}

	/// <summary>
	/// Nodes take priority over specialty pieces. Camera translation stays locked while something
	/// is selected. A miss deselects, unlocks the camera and restarts the last-node highlight with
	/// false.
	/// </summary>
	protected bool NodeHasBeenClickedForEdition(Vector2 tapPosition)
	{
		int index = IsOverNodeIndex(tapPosition);

		// By the loop bounds in IsOverNodeIndex, every hit index is at least
		// NonEditableNodesIndex.
		if (index >= NonEditableNodesIndex)
		{
			parkCamera.LockTranslation(true);
			return SelectNode(index);
		}
		else if (SelectSpecialtyPiece(IsOverSpecialtyPieceNode(tapPosition)))
		{
			parkCamera.LockTranslation(true);
			return true;
		}
		else
		{
			DeselectSuperNode();
			parkCamera.LockTranslation(false);
			StartLastNodeHighlight(false);
			return false;
		}
	}

	/// <summary>
	/// Selects a node only if its point index can be found and is editable. It builds a new super
	/// node and drops any piece selection. The building view is told whether the node is first,
	/// last or in between. The twist angle is then taken from the spline normal against a
	/// non-vertical tangent. It returns false for a negative index or when the point check fails.
	/// </summary>
	protected bool SelectNode(int ind)
	{
		if (ind >= 0)
		{
			Node n = coasterNodes[ind];

			int pointIndex;
			if (CoasterTools.GetPointIndexFromNode(n, out pointIndex) && pointIndex >= NonEditableNodesIndex)
			{
				if (controlSuperNode != null)
				{
					// We unhighlight current node before selecting new one
					StopSuperNodeHighlighting();
				}

				InitializeNodeEditionCameraMode(ind);
				controlSuperNode = new CoasterSuperNode(ind, this, supportsManager, curSplineComp, controlNodes, specialPieceContainer, influenceType, coasterUnderConstruction, currentCoasterType, defaultTrackHeight, maxTrackHeight);

				if (specialtyPieceUnderEdition != null)
				{
					specialtyPieceUnderEdition.Selector.GetComponent<FlashingAnimation>().StopHighlightAnimation();
					specialtyPieceUnderEdition.ShowControlNodes(false);
				}
				specialtyPieceUnderEdition = null;	

				OpenAndAttachNodeWidget(controlSuperNode);

				if (IsTheFirstNode(controlSuperNode.MainNodeIndex))
				{
					CoasterBuildingView.UpdateViewFirstNodeSelected(influenceType);
				}
				else if (IsTheLastNode(controlSuperNode.MainNodeIndex))
				{
					if (!curSplineComp.isClosed)
					{
						// lastNode is recorded only while the track is open.
						lastNode = controlSuperNode.mainNode.GetComponent<Node>();
					}

					CoasterBuildingView.UpdateViewLastNodeSelected(influenceType, curSplineComp.isClosed);
				}
				else
				{
					// A middle node allows twisting only if its two neighbours are within
					// HeightFromNodeToEditTwist of each other. Example: neighbours 12 apart with a
					// limit of 10 give no twist.
					float distanceNextToLastNode = Vector3.Distance(coasterNodes[ind - 1].transform.position, coasterNodes[ind + 1].transform.position);
					bool nodeAllowsTwist = distanceNextToLastNode <= HeightFromNodeToEditTwist;
					CoasterBuildingView.UpdateViewNodeSelected(influenceType, nodeAllowsTwist);
				}

				Vector3 dirVector = GetNonVerticalTangent(pointIndex, CoasterTools.ComputeTangentVectorInPosition(curSplineComp, curSplineComp.GetPoint(pointIndex).position).normalized, false);

				controlSuperNode.mainNode.GetComponent<Node>().InitializeTwistAngle(CoasterTools.ComputeAngleOfPoint(curSplineComp.GetPoint(pointIndex).normal, dirVector));
				Evrivik.RCTM.Views.CoasterNodeWidgets widgetComponents = widgets.GetComponent<Evrivik.RCTM.Views.CoasterNodeWidgets>();

				widgetComponents.SetMode(Evrivik.RCTM.Views.CoasterNodeWidgets.Mode.NodeEditing, currentCoasterType);
				return true;
			}
		}

		return false;
	}
		
	/// <summary>
	/// Returns tangentVector unchanged when its horizontal length, rounded to one decimal, is not
	/// zero. Otherwise it uses widening neighbour directions, as AdjustSplinePointNormals does.
	/// Example: a horizontal length of 0.042 becomes 0.42, then 0, so the tangent counts as
	/// vertical; 0.08 becomes 0.8, then 1, then 0.1, so it is kept.
	/// </summary>
	Vector3 GetNonVerticalTangent(int nodeIndex, Vector3 tangentVector, bool flattenTan)
	{
		int j = 1;
		Vector3 direction = tangentVector;

		direction.y = 0;

		float magnitude = Vector3.Distance(direction, Vector3.zero);
		magnitude = magnitude * 10;
		magnitude = Mathf.RoundToInt(magnitude);
		magnitude = magnitude / 10;

		while (Mathf.Approximately(magnitude, 0))
		{
			Node pointAfter;
			if (nodeIndex + j < coasterNodes.Count)
			{
				pointAfter = coasterNodes[nodeIndex + j];
			}
			else
			{
				pointAfter = coasterNodes[coasterNodes.Count - 1];
			}

			Node pointBefore = coasterNodes[nodeIndex - j];

			tangentVector = pointAfter.transform.position - pointBefore.transform.position;
			tangentVector.Normalize();

			direction = tangentVector;
			direction.y = 0;

			magnitude = Vector3.Distance(direction, Vector3.zero);
			magnitude = magnitude * 10;
			magnitude = Mathf.RoundToInt(magnitude);
			magnitude = magnitude / 10;

			++j;
		}

		// flattenTan zeroes y on the result; SelectNode passes false.
		if (flattenTan)
		{
			tangentVector.y = 0;
		}

		return tangentVector;
	}
}
