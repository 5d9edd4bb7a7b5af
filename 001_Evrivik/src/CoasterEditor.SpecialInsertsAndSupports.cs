/*
 * Handles the coaster editor's selection and editing of specialty pieces and super nodes, the node
 * widget UI that follows them, and supports placed along the spline. It also inserts special
 * pieces into the spline, mirrors them, removes the selected node, undoes recorded editor actions
 * and repositions vertebra points. Spline points are told apart by color: NodeColor marks editable
 * nodes and VertebraColor marks the in-between points. Selection lives in the shared fields
 * controlSuperNode and specialtyPieceUnderEdition, and the widget object in widgets. Edits push
 * CoasterEditorUndoAction snapshots of the spline points, and UndoLastAction pops them to rebuild
 * nodes, connections, pieces and posts.
 */
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Dreamteck.Splines;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Debugging;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Views;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Debug = Evrivik.RCTM.Debugging.DebugTools;
public partial class CoasterEditor : IEventObserver, IDisposable
{
	//Node selection and manipulations
	bool SelectSpecialtyPiece(SpecialtyPiece piece)
	{
		// A non-null piece takes over the selection. What was selected before decides the
		// hand-over: with nothing selected the edition camera mode starts, a previous piece stops
		// flashing, and a previous super node loses its highlight. The method then returns true. A
		// null piece only switches existing widgets back to NodeEditing mode and returns false.
		if (piece != null)
		{
			//Selecting a specialty piece node
			if (specialtyPieceUnderEdition == null && controlSuperNode == null)
			{
				//No nodes selected so far. OK to open edit mode. 
				InitializeNodeEditionCameraMode(piece.Selector);
				// The rotation is reset only when edition starts from an empty selection, so
				// switching between selected pieces keeps the current rotation.
				currentRotationDegrees = 0;
			}
			else if (specialtyPieceUnderEdition != null && controlSuperNode == null)
			{
				//A specialty piece node was selected
				specialtyPieceUnderEdition.Selector.GetComponent<FlashingAnimation>().StopHighlightAnimation();
			}
			else if (specialtyPieceUnderEdition == null && controlSuperNode != null)
			{
				//A normal piece node was selected. Stop the superNode highlighting
				StopSuperNodeHighlighting();
				controlSuperNode = null;
			}

			// The field is assigned only after the branches above, because they still need the
			// previously selected piece.
			specialtyPieceUnderEdition = piece;
			specialtyPieceUnderEdition.Selector.GetComponent<FlashingAnimation>().StartHighlightAnimation(false);
			// Every selection restarts at the initial edition distance before the camera is placed
			// on the piece.
			currentDistanceFromNode = InitialDistanceFromCameraForNodeEdition;

			//Sets camera distance to object and pan camera to object
			SetNodeEditionCameraPosition(piece.Selector);

			// This creates widgets when none exist yet, so the GetComponent call below has an
			// object to read from.
			OpenAndAttachNodeWidget(piece.Selector);

			//Showing the custom control nodes of the specialty piece
			specialtyPieceUnderEdition.ShowControlNodes(true);

			Evrivik.RCTM.Views.CoasterNodeWidgets nodeWidgetView = widgets.GetComponent<Evrivik.RCTM.Views.CoasterNodeWidgets>();
			//Some actions may be removed or added depending on the node location.
			nodeWidgetView.SetMode(Evrivik.RCTM.Views.CoasterNodeWidgets.Mode.InsertEditing, currentCoasterType);

			string specialPieceName = specialtyPieceUnderEdition.GetSpecialtyPieceData().identificationName;

			// The name is looked up again in CardDatabase only to read isMirroreable, which is
			// passed to the view along with the influence type and the name.
			CoasterBuildingView.UpdateViewSpecialNodeSelected(influenceType, specialPieceName, CardDatabase.GetSpecialtyPieceData(specialPieceName).isMirroreable);
			return true;
		}

		// Without a piece no selection changes, but widgets that already exist are put back into
		// normal node editing mode.
		if (widgets != null)
		{
			widgets.GetComponent<Evrivik.RCTM.Views.CoasterNodeWidgets>().SetMode(Evrivik.RCTM.Views.CoasterNodeWidgets.Mode.NodeEditing, currentCoasterType);
		}

		return false;
	}

	/// <summary>
	/// Camera translation is locked before selecting the last index of coasterNodes.
	/// </summary>
	void SelectLastSuperNode()
	{
		parkCamera.LockTranslation(true);
		SelectNode(coasterNodes.Count - 1);
	}

	/// <summary>
	/// Any piece under edition stops flashing and hides its control nodes before both selection
	/// fields are cleared, because afterwards the piece can no longer be reached.
	/// </summary>
	void DeselectSuperNode()
	{
		ReturnCameraToGamePosition();
		if (specialtyPieceUnderEdition != null)
		{
			specialtyPieceUnderEdition.Selector.GetComponent<FlashingAnimation>().StopHighlightAnimation();
			specialtyPieceUnderEdition.ShowControlNodes(false);
		}
		StopSuperNodeHighlighting();
		controlSuperNode = null;
		specialtyPieceUnderEdition = null;
	}

	/// <summary>
	/// Clears the super-node and specialty-piece state first, then the regular node selection
	/// through UnselectNode.
	/// </summary>
	public void CancelNodeSelection()
	{
		DeselectSuperNode();
		UnselectNode();
	}

	/// <summary>
	/// The widget object is instantiated on the first call and turned back on for later ones; here
	/// it follows a plain GameObject such as a piece selector. The editor view is added only when
	/// it is not already active.
	/// </summary>
	protected void OpenAndAttachNodeWidget(GameObject obj)
	{
		CoasterBuildingView.CloseSuggestedActionText();
		if (widgets == null)
		{
			widgets = GameObject.Instantiate(CoasterNodeWidgetsObj);
		}
		else if (widgets != null)
		{
			CoasterNodeEditorView.TurnOnNodeWidgets();
		}

		widgets.GetComponent<Evrivik.RCTM.Views.CoasterNodeWidgets>().SetNodeToFollow(obj);

		CoasterNodeEditorView.CoasterNodeEditorData viewData = new CoasterNodeEditorView.CoasterNodeEditorData();
		viewData.updateType = CoasterNodeEditorView.CoasterNodeEditorUpdateType.AttachNodeWidgets;
		viewData.widgets = widgets;
		if (!ViewManager.Instance.IsActiveView(ViewEnum.CoasterNodeEditorView))
		{
			ViewManager.Instance.AddView(ViewEnum.CoasterNodeEditorView, viewData);
		}
	}

	/// <summary>
	/// Same widget setup as the GameObject overload, but the widgets are put in NodeEditing mode
	/// and handed to the super node to attach.
	/// </summary>
	protected void OpenAndAttachNodeWidget(CoasterSuperNode superNode)
	{
		CoasterBuildingView.CloseSuggestedActionText();
		if (widgets == null)
		{
			widgets = GameObject.Instantiate(CoasterNodeWidgetsObj);
		}
		else if (widgets != null)
		{
			CoasterNodeEditorView.TurnOnNodeWidgets();
		}

		Evrivik.RCTM.Views.CoasterNodeWidgets widgetsComponent = widgets.GetComponent<Evrivik.RCTM.Views.CoasterNodeWidgets>();
		widgetsComponent.SetMode(Evrivik.RCTM.Views.CoasterNodeWidgets.Mode.NodeEditing, currentCoasterType);
		superNode.AttachWidgets(widgetsComponent);

		CoasterNodeEditorView.CoasterNodeEditorData viewData = new CoasterNodeEditorView.CoasterNodeEditorData();
		viewData.updateType = CoasterNodeEditorView.CoasterNodeEditorUpdateType.AttachNodeWidgets;
		viewData.widgets = widgets;
		if (!ViewManager.Instance.IsActiveView(ViewEnum.CoasterNodeEditorView))
		{
			ViewManager.Instance.AddView(ViewEnum.CoasterNodeEditorView, viewData);
		}

		// Inner nodes fire the "NodeSelected" tutorial trigger, while both the first and the last
		// node fire "LastNodeSelected".
		if (!IsTheFirstNode(superNode.MainNodeIndex) && !IsTheLastNode(superNode.MainNodeIndex))
		{
			EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, "NodeSelected");
		}
		else
		{
			EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, "LastNodeSelected");
		}
	}

	//Used to place solid supports when coasters are loading from save.
	public static IEnumerator PlaceSupports(SplineComputer cmp, CoasterSupportsManager supportManager, SpecialtyPiecesContainer pieces, ParkEntity coasterEntity, Action<ParkEntity> callback = null)
	{
		// A missing entity or a coaster type of None ends the coroutine at once, and in that case
		// the callback is never invoked.
		if (coasterEntity == null)
		{
			DebugTools.LogError("Trying to place supports for inexistant coaster entity.  Please investigate.");
			yield break ;
		}
		if(supportManager.CoasterType == CoasterTypeEnum.None)
        {
			DebugTools.LogError("Trying to place supports for coaster entity with invalid coaster type.  Please investigate.");
			yield break;
		}
		// Posts for this coaster type are preloaded first, and the coroutine yields one frame at a
		// time until Post.isLoading clears.
		Post.PreloadPostsForType(coasterEntity, supportManager.CoasterType);
		while (Post.isLoading)
		{
			yield return null;
		}
		var points = cmp.GetPoints(SplineComputer.Space.Local);
		// Starts at NonEditableNodesIndex and stops before the last point. Only NodeColor points
		// get a center post; vertebrae and other colored points are skipped.
		for (int i = CoasterEditor.NonEditableNodesIndex; i < points.Length-1; i++)
		{
			if(points[i].color != CoasterEditor.NodeColor)
			{
				continue;
			}
			supportManager.AddPost(cmp, supportManager.CoasterType, points[i], i, Post.PostType.Center);
		}
		// The callback runs only after every post has been added.
		if (callback != null)
		{
			callback(coasterEntity);
		}
  
	}

	/// <summary>
	/// Finds the ExtrudeMesh and the CoasterSupportsManager among the children and destroys their
	/// GameObjects. The found extruder is also stored in the extruder field.
	/// </summary>
	public void RemoveTemporaryEditorObjects(GameObject visualComponentsObject)
    {
        extruder = visualComponentsObject.GetComponentInChildren<ExtrudeMesh>();
		CoasterSupportsManager supports = visualComponentsObject.GetComponentInChildren<CoasterSupportsManager>();
		UnityEngine.Object.Destroy(extruder.gameObject);
		UnityEngine.Object.Destroy(supports.gameObject);
	}

	//////////////////
	////EDIT MODE////
	////////////////

	//Add a special insert to the level
	protected void AddSpecialInsert(CoasterSpecialInsertData specialInsert, bool registerAction)
	{
		//This variable determines if it's necessary to remove an action from the Undo Manager.
		bool undoNextAction = false;

		//If we add a specialty piece behind the last node, we need to create another one.
		if (IsTheLastNode(controlSuperNode.MainNodeIndex))
		{
			// When the insert is added after the last node, a node is appended first. If that
			// fails, an out-of-bounds message is shown and nothing is inserted. undoNextAction
			// records that the append happened; UndoLastAction then pops one more history entry
			// and restores its points, so both steps are undone together.
			if (!AddNodeAtEndOfInsert(registerAction))
			{
				ViewManager.Instance.AddView(ViewEnum.MessageView, Localization.Instance.GetLocalizedString(OutOfBoundMessage));
				
				return;
			}
			undoNextAction = true;
		}

		// The coaster is marked as modified and the insert is registered with the CoasterBrick, if
		// one exists, before the piece is built on the spline.
		ModifyCoaster();
		selectedSpecialInsert = specialInsert;

		//Adding a new specialInsert listener for the coaster.
		CoasterBrick coasterBrick = coasterUnderConstruction.construction.GetBrick<CoasterBrick>();
		if (coasterBrick != null)
			coasterBrick.AddSpecialInsert(selectedSpecialInsert);

		int superMasterIndex = -1;

		if (controlSuperNode != null && curSplineComp != null && coasterUnderConstruction != null)
		{
			//Getting the index of the point to get the corresponding node in the coaster nodes list.
			if (CoasterTools.GetPointIndexFromNode(controlSuperNode.mainNode.GetComponent<Node>(), out superMasterIndex))
			{
				//Adding a specialtyPiece to the level that will have all the properties of the Inserttype corresponding to the Insertindex.
				if (specialPieceContainer != null)
				{
					// The points are read before InsertNodes, so the undo record keeps the spline
					// layout from before the insert.
					SpecialtyPiece specialtyPiece = specialPieceContainer.AddPiece(specialInsert) as SpecialtyPiece;
					SplinePoint[] points = curSplineComp.GetPoints(SplineComputer.Space.Local);

					if (registerAction)
					{
						// movedSpecialPieces is true only for Aquatube; UndoLastAction passes it
						// to ReconnectControlNodes.
						CoasterEditorUndoAction action = new CoasterEditorUndoAction
						{
							manipulationType = CoasterEditorUndoAction.CoasterManipulations.AddingSpecial,
							specialtyPiece = specialtyPiece,
							nodeIndex = controlSuperNode.MainNodeIndex,
							points = points,
							undoNextAction = undoNextAction,
							numberOfNodes = coasterNodes.Count,
							movedSpecialPieces = currentCoasterType == CoasterTypeEnum.Aquatube
						};

						UndoManager.AddUndoActionToHistory(action);
					}

					if (specialtyPiece != null)
					{
						// InsertNodes splices the piece's points into the spline, which shifts the
						// indexes of every point after it.
						InsertNodes(ref specialtyPiece, specialInsert.invertedSpline);
						SelectSpecialtyPiece(specialtyPiece);
					}
					else
					{
						UnityEngine.Debug.LogError("No special insert file on " + specialInsert.identificationName);
						return;
					}

					// The points are read again because the insertion changed indexes. Next, a
					// piece directly behind the new one is looked for. Example: the new piece
					// spans 10..14. If point 15 is a vertebra, the piece containing 16 is checked;
					// if there is one, 15 is recolored to a visible node with a center post.
					// Otherwise the piece containing 15 is checked, and a node is inserted at 15,
					// between 14 and that piece's start.
					points = curSplineComp.GetPoints(SplineComputer.Space.Local);
					SpecialtyPiece sp;
					bool hasVertebra = points[specialtyPiece.EndIndex + 1].color == CoasterEditor.VertebraColor;
					if (hasVertebra)
					{
						//Skip vertebra
						sp = CoasterTools.GetSpecialtyPieceContainingIndex(specialtyPiece.EndIndex + 2, specialPieceContainer);
					}
					else
					{
						sp = CoasterTools.GetSpecialtyPieceContainingIndex(specialtyPiece.EndIndex + 1, specialPieceContainer);
					}
					if (sp != null)
					{
						if(hasVertebra)
                        {
							//The vertebra is removed.  A node will be put in its place
							points[specialtyPiece.EndIndex + 1].color = NodeColor;
							curSplineComp.SetPoint(specialtyPiece.EndIndex + 1, points[specialtyPiece.EndIndex + 1], SplineComputer.Space.Local);
							points[specialtyPiece.EndIndex + 1].connectedNode.GetComponent<MeshRenderer>().enabled = true;
							supportsManager.AddPost(curSplineComp, currentCoasterType, points[specialtyPiece.EndIndex + 1], specialtyPiece.EndIndex + 1, Post.PostType.Center);
                        }
						else
                        {
							InsertNewNode(specialtyPiece.EndIndex, sp.StartIndex, specialtyPiece.EndIndex + 1, true, specialPieceContainer);
                        }
					}
					// The same check on the front side. Example: the new piece starts at 20. If 19
					// is a vertebra, the piece containing 18 is checked, and its EndIndex + 1 (19)
					// becomes a node. Otherwise a piece containing 19 gets a new node at its
					// EndIndex + 1, between it and 20.
					hasVertebra = points[specialtyPiece.StartIndex - 1].color == CoasterEditor.VertebraColor;
					SpecialtyPiece previousSp;
					if (hasVertebra)
                    {
						previousSp = CoasterTools.GetSpecialtyPieceContainingIndex(specialtyPiece.StartIndex - 2, specialPieceContainer);
                    }
					else
                    {
						previousSp = CoasterTools.GetSpecialtyPieceContainingIndex(specialtyPiece.StartIndex - 1, specialPieceContainer);
					}
					
					if (previousSp != null)
					{
						if (hasVertebra)
						{
							//The vertebra is removed.  A node will be put in its place
							points[previousSp.EndIndex + 1].color = NodeColor;
							curSplineComp.SetPoint(previousSp.EndIndex + 1, points[previousSp .EndIndex + 1], SplineComputer.Space.Local);
							points[previousSp.EndIndex + 1].connectedNode.GetComponent<MeshRenderer>().enabled = true;
							supportsManager.AddPost(curSplineComp, currentCoasterType, points[previousSp.EndIndex + 1], previousSp.EndIndex + 1, Post.PostType.Center);
						}
						else
						{
							InsertNewNode(previousSp.EndIndex, specialtyPiece.StartIndex, previousSp.EndIndex + 1, true, specialPieceContainer);
						}
					}

					// The flattening is skipped while an insert is replayed from undo, where
					// registerAction is false.
					if (currentCoasterType == CoasterTypeEnum.Aquatube && registerAction)
					{
						//Aquatube need to be relisted each time we add a new box to it's extremities. 
						CoroutineRunner.RunCoroutine(FlattenTrack(specialtyPiece.EndIndex, points.Length - 1, true));
					}
				}
			}
		}

		UpdateCoasterLengthUIText();

		// The tutorial step is finished only when the current step is waiting for the
		// "DragSpecialInsert" trigger.
		if (TutorialManager.Instance.IsInStep && TutorialManager.Instance.currentTuto.triggerId == "DragSpecialInsert") 
		{
			TutorialManager.Instance.FinishStep();
		}

		// Pieces with no placing cost dispatch no Place mission event.
		if (specialInsert.GetPlacingCost() > 0)
		{
			specialInsert.DispatchMissionEvent(ObjectiveEnum.Place, 1);
		}

		// The extruder repeats once per 5 units of spline length, truncated. For example, a length
		// of 137.4 gives 27 repeats.
		extruder.repeat = (int)(curSplineComp.CalculateLength() / 5);
	}

	bool AddNodeAtEndOfInsert(bool registerAction)
	{
		//Adding a node at the end of the track if the user creates a node after all the other nodes.
		Vector3 dir = (coasterNodes[coasterNodes.Count - 1].transform.position - coasterNodes[coasterNodes.Count - 2].transform.position).normalized * 25;

		// Only the height is clamped. Example: the last node is at y 90, dir.y is 20 and
		// maxTrackHeight is 100, so dir.y becomes 10. The offset can end up shorter than 25.
		if (coasterNodes[coasterNodes.Count - 1].transform.position.y + dir.y > maxTrackHeight)
		{
			dir.y = maxTrackHeight - coasterNodes[coasterNodes.Count - 1].transform.position.y;
		}

		World world = ParkManager.currentParkManager.GetWorld();

		WorldBlock block = world.GetBlockAtPosition(coasterNodes[coasterNodes.Count - 1].transform.position + dir);

		// The target must lie in an existing, unlocked world block. Otherwise nothing is added and
		// false is returned.
		bool blockIsValid = block != null && !block.IsLocked();

		if (blockIsValid)
		{
			SplinePoint[] points = curSplineComp.GetPoints(SplineComputer.Space.Local);

			AddNodeFollowingSpecialInsert(coasterNodes[coasterNodes.Count - 1].transform.position + dir, points, registerAction);
		}

		return blockIsValid;
	}

	/// <summary>
	/// Without a piece under edition this only logs an error.
	/// </summary>
	void MirrorSpecialPiece(bool registerAction)
	{
		if (specialtyPieceUnderEdition == null)
		{
			Debug.LogError("Trying to mirror a special piece without having a piece under edition.");
		}
		else
		{
			specialtyPieceUnderEdition.MirrorPiece(curSplineComp);

			// The spine is repositioned on a later frame, after the endOfFrameWait yield, not
			// right after the mirror.
			CoroutineRunner.RunCoroutine(DelaySpineRepositioning());

			if (registerAction)
			{
				// The snapshot is taken after mirroring. Undo mirrors the piece again and only
				// restores the selector position from vector, without resetting the points.
				var action = new CoasterEditorUndoAction
				{
					manipulationType = CoasterEditorUndoAction.CoasterManipulations.MirroringSpecial,
					points = curSplineComp.GetPoints(SplineComputer.Space.Local),
					vector = specialtyPieceUnderEdition.Selector.transform.position,
					nodeIndex = specialtyPieceUnderEdition.StartIndex,
					specialtyPiece = specialtyPieceUnderEdition,
					numberOfNodes = coasterNodes.Count
				};
				UndoManager.AddUndoActionToHistory(action);
			}
		}
	}

	IEnumerator DelaySpineRepositioning()
	{
		yield return endOfFrameWait;
		RepositionSpine();
	}

	/// <summary>
	/// Builds a NodeColor point between points indexA and indexB and inserts it at newIndex. The
	/// post manager is passed only when addPost is set, and OnNodeAdded is handed over as the node
	/// callback.
	/// </summary>
	void InsertNewNode(int indexA, int indexB, int newIndex, bool addPost, SpecialtyPiecesContainer piecesContainer, bool removingSpecial = false)
	{
		SplinePoint[] points = curSplineComp.GetPoints(SplineComputer.Space.Local);
		SplinePoint newPoint = new SplinePoint();

		double newNodePos = curSplineComp.Project(points[indexA].position);
		double lastNodePos = curSplineComp.Project(points[indexB].position);
		// Both points are projected to spline percents, and the average is evaluated. Example:
		// projections of 0.40 and 0.50 evaluate the spline at 0.45. Only the normal comes from
		// that evaluation.
		double preciseNodePos = newNodePos * 0.5 + 0.5 * lastNodePos;

		SplineResult result = curSplineComp.Evaluate(preciseNodePos);

		// The position is the straight midpoint of the two points, not the spline sample, so on a
		// curve it can sit slightly off the evaluated spline.
		newPoint = new SplinePoint
		{
			position = (points[indexA].position + points[indexB].position) / 2,
			normal = result.normal,
			size = 1
		};

		//Upside down rotation trick
		Vector3 topDir = result.direction;
		// The direction is flattened onto the horizontal plane, and the rotation from it back to
		// the real direction tilts the normal by the track's pitch at that spot.
		topDir.y = 0;
		Quaternion rotate90 = Quaternion.FromToRotation(topDir, result.direction);
		newPoint.normal = rotate90 * newPoint.normal;

		newPoint.color = NodeColor;

		CoasterSupportsManager sm = null;

		if (addPost)
		{
			sm = supportsManager;
		}

		CoasterTools.InsertNode(curSplineComp, newIndex, newPoint, sm, piecesContainer, controlNodes, this, new Action<Node>(OnNodeAdded), false, removingSpecial);
	}

	void ChangeTrainModifier(BaseCardData trainData)
	{
        // The train is changed only when the construction has a CoasterBrick; without one,
        // coasterTrain keeps its old value too.
        CoasterBrick coasterBrick= coasterUnderConstruction.construction.GetBrick<CoasterBrick>();
        if (coasterBrick != null)
        {
            coasterBrick.ChangeTrainModifier(trainData);
            coasterTrain = GetTrainPrefabPath(trainData);
        }
    }

    string GetTrainPrefabPath(BaseCardData trainData)
    {
        // CoasterTrainModifierData is tested first. Any other card type yields an empty string.
        if(trainData is CoasterTrainModifierData)
        {
            return ((CoasterTrainModifierData)trainData).identificationName;
        }
        else if(trainData is CoasterTrainData)
        {
            return ((CoasterTrainData)trainData).identificationName;
        }

        return String.Empty;
    }

    void ChangeStationModifier(object stationData)
	{
		// The station change passes CoasterLoader.OnStationPrefabLoaded as the callback for the
		// loaded prefab.
		CoasterBrick coasterBrick = coasterUnderConstruction.construction.GetBrick<CoasterBrick>();
		if (coasterBrick != null)
			coasterBrick.ChangeStationModifier(stationData, CoasterLoader.OnStationPrefabLoaded);
	}

	//Removes the currently selected supernode
	protected void RemoveSelectedNode()
	{
		//Get the point index of the node to remove from spline computer
		int pointIndex = -1;
		if (controlSuperNode != null && curSplineComp != null && coasterUnderConstruction != null)
		{
			//Stop node glow
			Node m_Node = controlSuperNode.mainNode;
			m_Node.GetComponent<FlashingAnimation>().StopHighlightAnimation();
			bool isLastNode = IsTheLastNode(controlSuperNode.MainNodeIndex);

			// A specialty piece that contains the point just before this node is looked up. When
			// the node is the last one, that piece is removed as well, through the specialty-piece
			// path, before the node itself.
			SpecialtyPiece piece = CoasterTools.GetSpecialtyPieceContainingIndex(m_Node.GetConnection().pointIndex - 1, specialPieceContainer);
			controlSuperNode = null;

			if (piece != null && isLastNode)
			{
				specialtyPieceUnderEdition = piece;
				RemoveSelectedSpecialtyPieceNodes(false, true);
			}
		
			// The point index is read only after a possible piece removal, because that removal
			// shifts indexes. The undo snapshot holds the points before the node is removed.
			CoasterTools.GetPointIndexFromNode(m_Node, out pointIndex);
			var action = new CoasterEditorUndoAction { manipulationType = CoasterEditorUndoAction.CoasterManipulations.Removing, nodeIndex = pointIndex, points = curSplineComp.GetPoints(SplineComputer.Space.Local), numberOfNodes = coasterNodes.Count };
			UndoManager.AddUndoActionToHistory(action);


			//We also need to destroy the vertebra in front of this superNode, or else...we would have two vertebra in front of...what remains of the superNode
			//After removal of a node, the points of the spline change, so we need to grab all the points again
			SplinePoint[] points = curSplineComp.GetPoints(SplineComputer.Space.Local);
			
			//Remove vertebra after current node
			bool nextIsVertebra = points[pointIndex - 1].color == VertebraColor;

			//Get if there is a vertebra behind
			bool previousIsVertebra = points.Length > pointIndex + 1 && points[pointIndex + 1].color == VertebraColor;

			//Remove nodes to remove and the vertebra if there is one
			if (previousIsVertebra)
				CoasterTools.RemoveNode(curSplineComp, pointIndex + 1, supportsManager, specialPieceContainer, controlNodes, this);

			// The higher index is removed first, so pointIndex still refers to the node. The point
			// at pointIndex - 1 is removed only when no vertebra followed, so at most one vertebra
			// goes with the node. Example: with 7 vertebra, 8 node and 9 vertebra, 9 and 8 go and
			// 7 stays.
			CoasterTools.RemoveNode(curSplineComp, pointIndex, supportsManager, specialPieceContainer, controlNodes, this);

			//If there was a vertebra after remove it.
			if (!previousIsVertebra && nextIsVertebra)
				CoasterTools.RemoveNode(curSplineComp, pointIndex - 1, supportsManager, specialPieceContainer, controlNodes, this);

			//Return camera to position
			ReturnCameraToGamePosition();
			StopSuperNodeHighlighting();

			ViewManager.Instance.RemoveView(ViewEnum.CoasterNodeEditorView);

			// The widget object is destroyed and nulled, so the next OpenAndAttachNodeWidget call
			// instantiates a fresh one.
			GameObject.Destroy(widgets);
			widgets = null;
			UpdateCoasterLengthUIText();

			CoasterBuildingView.OpenSuggestedActionText();
			CoasterBuildingView.UpdateViewUnselectedNode(influenceType, hasBeenModified);

			// Normals, the extruder repeat count and the vertebra positions are recomputed for the
			// shortened spline, and then the new last node is highlighted.
			AdjustSplinePointNormals();

			extruder.repeat = (int)(curSplineComp.CalculateLength() / 5);
			RepositionSpine();

			StartLastNodeHighlight(false);
		}
	}

	//Undo an action of the coaster editor, on our own undo history table
	void UndoLastAction()
	{
		// Any selection is dropped first, so the restore below does not act on a highlighted or
		// attached node.
		if(controlSuperNode != null || specialtyPieceUnderEdition != null)
        {
			StopSuperNodeHighlighting();
			UnselectNode();
			controlSuperNode = null;
			parkCamera.ReturnCameraToNormalPosition();
		}
		// The history is peeked first, so an entry from another system is not consumed; in that
		// case only an error is logged.
		if (UndoManager.PeekAtLastAction() is CoasterEditorUndoAction)
		{
			var lastAction = (UndoManager.GetLastAction()) as CoasterEditorUndoAction;
			var previousState = lastAction.points;
			switch (lastAction.manipulationType)
			{
				case CoasterEditorUndoAction.CoasterManipulations.ClosingTrack:
					// CloseTrack is called with false, and the next history entry is then popped;
					// its points become the state to restore.
					CloseTrack(false);
					lastAction = (UndoManager.GetLastAction()) as CoasterEditorUndoAction;
					previousState = lastAction.points;
					if (lastAction == null) //If after closing the track, the last action that was stored was our "closing", we will add a second action.  This situation shouldn't happen.
					{
						return;
					}
					break;
				case CoasterEditorUndoAction.CoasterManipulations.AddingSpecial:
					// The recorded piece is reused while its Selector still exists. Otherwise the
					// piece now containing the recorded index is looked up in the container.
					if (lastAction.specialtyPiece.Selector != null)
					{
						specialtyPieceUnderEdition = lastAction.specialtyPiece;
					}
					else
					{
						specialtyPieceUnderEdition = CoasterTools.GetSpecialtyPieceContainingIndex(lastAction.nodeIndex, specialPieceContainer);
					}
					RemoveSelectedSpecialtyPieceNodes(false, false);
					if (lastAction.undoNextAction)
					{
						previousState = (UndoManager.GetLastAction() as CoasterEditorUndoAction).points;
					}
					break;
				case CoasterEditorUndoAction.CoasterManipulations.RemovingSpecial:
					// The recorded point index is turned into a node index, that node is selected,
					// and the insert is rebuilt without registering a new undo entry. The saved
					// selector position and data are then put back.
					int nodeIndex;
					CoasterTools.GetNodeIndexFromPointIndex(coasterNodes.ToArray(), lastAction.nodeIndex, out nodeIndex);
					SelectNode(nodeIndex);
					AddSpecialInsert(CardDatabase.GetSpecialtyPieceData(lastAction.specialtyPiece.GetSpecialtyPieceData().identificationName), false);
					specialtyPieceUnderEdition.Selector.transform.position = lastAction.vector;
					specialtyPieceUnderEdition.SetData(lastAction.specialtyPiece.GetSpecialtyPieceData());
					specialtyPieceUnderEdition.Selector.GetComponent<FlashingAnimation>().StopHighlightAnimation();
					UnselectNode();
					break;
				case CoasterEditorUndoAction.CoasterManipulations.MirroringSpecial:
					if (lastAction.specialtyPiece.Selector != null)
					{
						specialtyPieceUnderEdition = lastAction.specialtyPiece;
					}
					else
					{
						specialtyPieceUnderEdition = CoasterTools.GetSpecialtyPieceContainingIndex(lastAction.nodeIndex, specialPieceContainer);
					}
					// Mirroring again reverses the recorded mirror, so no point snapshot is used
					// for this case.
					specialtyPieceUnderEdition.MirrorPiece(curSplineComp);
					break;
			}

			SplinePoint[] points = curSplineComp.GetPoints(SplineComputer.Space.Local);

			if (lastAction.manipulationType != CoasterEditorUndoAction.CoasterManipulations.MirroringSpecial && lastAction.manipulationType != CoasterEditorUndoAction.CoasterManipulations.RemovingSpecial)
			{
				//Adding/removing nodes to match the previous node count
				int lastPointAmount = points.Length; //we will need this later to replace the specialty pieces
				// The node count is matched to the snapshot. Example: 30 points now and 27 before
				// gives a difference of -3, so indexes 29, 28 and 27 are removed from the end. A
				// shortfall instead inserts nodes between the second-to-last and last points, as
				// read before the loop.
				int pointAmountDifference = previousState.Length - lastPointAmount;

				if (points.Length > previousState.Length)
				{
					for (int i = 0, length = Mathf.Abs(pointAmountDifference); i < length; i++)
					{
						CoasterTools.RemoveNode(curSplineComp, lastPointAmount - (1 + i), supportsManager, specialPieceContainer, controlNodes, this);
					}
					extruder.repeat = (int)(curSplineComp.CalculateLength() / 5);
				}
				else if (points.Length < previousState.Length)
				{
					for (int i = 0, length = Mathf.Abs(pointAmountDifference); i < length; i++)
					{
						InsertNewNode(points.Length - 2, points.Length - 1, points.Length - 1, true, specialPieceContainer);
					}
					extruder.repeat = (int)(curSplineComp.CalculateLength() / 5);
				}

				//Resetting our connected points.
				ClearConnections();

				//If we are undoing a specialtyPiece move, we need some special data
				int pointIndexOutOfSpecialPiece = -1;
				SpecialtyPiece specialPieceToChange = null;
				int secondPointIndex;
				// For a piece move, the offset between the moved node and the piece's second index
				// is passed to UpdateIndexes together with the piece.
				if (lastAction.manipulationType == CoasterEditorUndoAction.CoasterManipulations.MovingSpecial)
				{
					secondPointIndex = lastAction.secondIndex;
					pointIndexOutOfSpecialPiece = lastAction.nodeIndex - lastAction.secondIndex;
					if (lastAction.specialtyPiece.Selector != null)
					{
                        specialPieceToChange = lastAction.specialtyPiece;
                    }
                    else
                    {
                        specialPieceToChange = CoasterTools.GetSpecialtyPieceContainingIndex(lastAction.secondIndex, specialPieceContainer);
                    }
				}
				else
				{
					secondPointIndex = lastAction.nodeIndex;
				}

				//Need to adjust special pieces.
				if (lastAction.manipulationType != CoasterEditorUndoAction.CoasterManipulations.RemoveLast)
				{
					// Control nodes are disconnected before indexes are shifted and reconnected
					// against the snapshot afterwards. RemoveLast skips this step.
					specialPieceContainer.DisconnectControlNodes();
					specialPieceContainer.UpdateIndexes(secondPointIndex, pointAmountDifference, specialPieceToChange, pointIndexOutOfSpecialPiece);
					specialPieceContainer.ReconnectControlNodes(curSplineComp, lastAction.movedSpecialPieces, false, previousState);
				}

				if (specialPieceToChange != null)
				{
					specialPieceToChange.Selector.transform.position = lastAction.vector;
				}
				// The coaster nodes are reattached to the snapshot's positions before SetPoints
				// writes the snapshot back into the spline.
				Reconnect(previousState);
			}

			if (lastAction.manipulationType == CoasterEditorUndoAction.CoasterManipulations.MirroringSpecial)
			{
				specialtyPieceUnderEdition.Selector.gameObject.transform.position = lastAction.vector;
			}
			else
			{
				//Last step is to reset node positions.
				curSplineComp.SetPoints(previousState, SplineComputer.Space.Local);
				// When the snapshot had more nodes than exist now, except after removing an added
				// special, a node object is attached to the last snapshot point.
				if(lastAction.manipulationType != CoasterEditorUndoAction.CoasterManipulations.AddingSpecial && lastAction.numberOfNodes > coasterNodes.Count)
                {
					CoasterTools.AddNodeObjectToSplinePoint(previousState.Length - 1, previousState, controlNodes, curSplineComp, supportsManager, this);
                }
			}
			// Post indexes are remapped to the restored node list before the posts are adjusted.
			supportsManager.RemapPostIndexes(this.coasterNodes.ToArray());
			supportsManager.AdjustPosts();

			CoroutineRunner.RunCoroutine(UndoCallback(lastAction));

			// Undoing a track opening closes the track again after the points are restored.
			if (lastAction.manipulationType == CoasterEditorUndoAction.CoasterManipulations.OpeningTrack)
				CloseTrack(true);

			NodeSelectionContext nContext = controlSuperNode == null ? NodeSelectionContext.noNode : GetNodeSelectionContext(coasterNodes.Count, controlSuperNode.MainNodeIndex);

			EnableNodeRemoving(nContext, GetRemoveContext(coasterNodes.Count));

			CoasterBuildingView.UpdateViewUnselectedNode(influenceType, true);
			UpdateCoasterLengthUIText();
		}
		else
		{
			Debug.LogError("Undo - Coaster editor - Action History wasn't cleared, last action is not corresponding to the coaster editor.");
		}
	}

	void ClearConnections()
	{
		foreach (Node n in coasterNodes) {
			n.ClearConnections();
		}
	}

	void Reconnect(SplinePoint[] points)
	{
        // Editable points are paired in order with coasterNodes. Indexes inside specialty pieces
        // are skipped, and the last point is left out when the spline is closed. The loop stops
        // when either the points or the nodes run out.
        int amount = curSplineComp.isClosed ? points.Length - 1 : points.Length;
		int coasterCount = coasterNodes.Count;
		int i = 0, j = 0;
        while (i < amount)
        {
            i = CoasterTools.FindIndexOutSpecialtyPieces(i, specialPieceContainer, false);
            if (j >= coasterCount)
                break;
            coasterNodes[j].transform.position = points[i].position;
            coasterNodes[j].AddConnection(curSplineComp, i);
            i++;
			j++;
        }
    }

	/// <summary>
	/// The camera is moved only when the recorded index lies inside the editable range and has a
	/// connected node object.
	/// </summary>
	IEnumerator UndoCallback(CoasterEditorUndoAction action)
	{
		//Wait a frame so that the new node color has a chance to be calculated before unselecting
		yield return null;

		specialtyPieceUnderEdition = null;

		SplinePoint[] points = curSplineComp.GetPoints(SplineComputer.Space.Local);

		for (int i = CoasterEditor.NonEditableNodesIndex, length = points.Length; i < length; i++)
		{
			if (points[i].connectedNode == null) //We don't want to care about these points.
				continue;
			// Only NodeColor points keep a visible mesh, so vertebrae and piece points are hidden
			// after the undo.
			var meshRenderer = points[i].connectedNode.GetComponent<MeshRenderer>();
			if (meshRenderer != null)
				meshRenderer.enabled = points[i].color == NodeColor;
		}
		//Wait another frame so that the nodes are properly moved back
		yield return null;
		points = curSplineComp.GetPoints(SplineComputer.Space.Local);

		if (action.nodeIndex < points.Length && action.nodeIndex >= CoasterEditor.NonEditableNodesIndex && points[action.nodeIndex].connectedNode != null)
			parkCamera.SetCameraPositionToNode(points[action.nodeIndex].connectedNode.gameObject, ReturnCameraToGamePosition);

		RepositionSpine();
	}

	//Sets the node height on each unconnected node 
	public void RepositionSpine()
	{
		SplinePoint[] points = curSplineComp.GetPoints(SplineComputer.Space.Local);

		// Each vertebra from NonEditableNodesIndex up to the second-to-last point is rebuilt from
		// the points around it.
		for (int i = CoasterEditor.NonEditableNodesIndex, length = points.Length-1; i < length; i++)
		{
			if (points[i].color == VertebraColor)
			{
				int prevIndex = -1;
				int prevPrevIndex = -1;
				// The backward scan stops at index 1, so point 0 is never chosen as a previous
				// node.
				for (int j = i; j > 0; j--)
				{
					if (points[j].color != VertebraColor)
					{
						if (prevIndex < 0)
							prevIndex = j;
						else
						{
							prevPrevIndex = j;
							break;
						}
					}
				}

				int nextIndex = -1;
				int nextNextIndex = -1;
				for (int j = i; j < points.Length; j++)
				{
                    if (points[j].color != VertebraColor)
					{
						if (nextIndex < 0)
							nextIndex = j;
						else
						{
							nextNextIndex = j;
							break;
						}
					}
				}
				// When no node lies ahead, index 0 is used. On a closed spline the second node
				// ahead wraps to 0, or to 1 when the first already wrapped to 0.
				if (nextIndex < 0)
					nextIndex = 0;

				if(nextNextIndex < 0 && curSplineComp.isClosed)
                {
					nextNextIndex = nextIndex == 0 ? 1 : 0;
                }

				// The base position is the midpoint of the immediate neighbors i - 1 and i + 1,
				// not of the nearest nodes.
				points[i].position = (points[i + 1].position + points[i - 1].position) / 2;
				if (nextNextIndex > 0)
				{
					var prevG = points[prevPrevIndex].position - points[prevIndex].position;
					var nextG = points[nextNextIndex].position - points[nextIndex].position;

					float curv = Vector3.Angle(prevG, nextG);

					var curvScale = 1 - curv / maxCurveAngle;

					// prevG points backward and nextG points forward. On a straight line they
					// cancel and leave no offset. Example: at a crest, prevG (-10,-5,0) and nextG
					// (10,-5,0) sum to (0,-10,0), so the vertebra rises by
					// 10·curvScale/curveModifier. The angle between them, about 127°, sets
					// curvScale.
					var targetHeight = -((nextG + prevG) * curvScale / curveModifier);

					points[i].position += targetHeight;
				}

                // The height is kept between defaultTrackHeight and maxTrackHeight after the
                // curvature offset.
                if (points[i].position.y > maxTrackHeight)
                {
                    points[i].position.y = maxTrackHeight;
                }
				else if(points[i].position.y < defaultTrackHeight)
                {
                    points[i].position.y = defaultTrackHeight;
                }

                // The normal is the average of the neighbors' normals, and the point is written
                // straight back into the spline.
                points[i].normal = (points[i + 1].normal + points[i - 1].normal) / 2;
				curSplineComp.SetPoint(i, points[i], SplineComputer.Space.Local);
			}
		}
	}

	////////////

}
