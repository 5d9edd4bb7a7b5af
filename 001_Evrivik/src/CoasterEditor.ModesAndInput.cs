/*
 * Handles the coaster editor's mode changes, input gestures and track rebuilding. Run-test exit
 * either rebuilds the editable control nodes, rail extruder and supports from the current spline,
 * or tears the editor down and hands the coaster back to the park. Builder events arrive through
 * HandleCoasterBuilderInputEvent, which changes the edition and run-test flags and sends each
 * action to its editing routine. Tap, drag and touch-end handlers choose between super-node
 * editing, specialty-piece editing and plain node picking, based on which of those is currently
 * set. FlattenTrack and PostFlattenMerging reshape heights and then merge nodes that end up too
 * close. The rail loader feeds a placeholder loader, which can finalize coaster loading.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Dreamteck.Splines;
using Evrivik.RCTM.Debugging;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Views;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Debug = UnityEngine.Debug;

/// <summary>
/// Class to manage all the coaster building pipeline.
/// During coaster building mode, the activation calls for this methods are
/// responsible for calling the inputs, calling layouts, instantiating game
/// objects and so on.
/// </summary>
public partial class CoasterEditor : IEventObserver, IDisposable
{
    #region toggle methods(mainly debugging methods)

    /// <summary>
    /// Method called when we exit runtest mode into coaster edit mode.
    /// </summary>
    public void ExitRunTestModeToCoasterEditMode()
    {
        // Input is registered first so the rebuilt nodes below can be picked as soon as edit mode
        // resumes.
        RegisterInputEvents();

        // Control nodes get a fresh root at the world origin, which AttachNode needs to be
        // non-null before any node is parented to it.
        controlNodes = new GameObject();
        controlNodesTransform = controlNodes.transform;
        controlNodesTransform.position = Vector3.zero;
        // The combined track meshes used in run-test are destroyed here, and
        // InitializeTrackMeshExtruder below rebuilds the rail from the spline.
        var extrudeMeshes = coasterUnderConstruction.visualComponentsParent.GetComponentsInChildren<TrackMeshCombiner>();
        if (extrudeMeshes != null)
        {
            foreach (var extrudeMesh in extrudeMeshes)
            {
                UnityEngine.Object.Destroy(extrudeMesh.gameObject);
            }
        }

        specialPieceContainer = coasterUnderConstruction.visualComponentsParent.GetComponentInChildren<SpecialtyPiecesContainer>();

        var points = curSplineComp.GetPoints(SplineComputer.Space.World);
        //recreating the control nodes
        coasterNodes.Clear();

        // One control node is made per ordinary spline point. Points coloured as special nodes or
        // selectors belong to specialty pieces and get no node. On a closed spline the last point
        // closes the loop onto the first one, so it is skipped too.
        for (var i = 0; i < points.Length; i++)
        {
            if (points[i].color == SpecialNodeColor || points[i].color == SpecialSelectorColor)
            {
                continue;
            }
            if (curSplineComp.isClosed && i == points.Length - 1)
            {
                continue;
            }
            var node = UnityEngine.Object.Instantiate(nodePrefabObj);
            // The twist angle is taken from the point's normal measured against the tangent at
            // that point, so the node resumes with the banking the spline already has.
            var tangent =  CoasterTools.ComputeTangentVectorInPosition(curSplineComp, points[i].position);
            node.GetComponent<Node>().InitializeTwistAngle(CoasterTools.ComputeAngleOfPoint( points[i].normal, tangent));
            AttachNode(node);
            node.transform.position = points[i].position;
            var splineNode = node.GetComponent<Node>();
            //initialize track node connection, each track node is bound to a point 
            splineNode.AddConnection(curSplineComp, i);
            coasterNodes.Add(splineNode);
            // Vertebra-coloured points still get a node, but its renderer is hidden.
            splineNode.GetComponent<MeshRenderer>().enabled = points[i].color != VertebraColor;
        }
        // Point 0 sets the default height that FlattenTrack uses as its floor, so the spline must
        // hold at least one point here.
        defaultTrackHeight = points[0].position.y;
        currentTrackAdditionHeight = defaultTrackHeight;
         
        //as this coaster is not in the world it will start the train in the beginning, we dont actually want a train here
        //so we will delete it
        var brick = coasterUnderConstruction.construction.GetBrick<CoasterBrick>();
        if (brick != null)
        {
            brick.DeleteCoasterTrains();    
        }
        
        if (specialPieceContainer == null)
        {
            specialPieceContainer = coasterUnderConstruction.visualComponentsParent.GetComponentInChildren<SpecialtyPiecesContainer>();
        }
        var loadingParameters = new CoasterLoadingParameters();
        loadingParameters.loadingType = CoasterLoadingType.loadingFromEdition;
        loadingParameters.coasterEntity = coasterUnderConstruction;
        //now calling track mesh extruding rail fetching from resources
        InitializeTrackMeshExtruder(coasterUnderConstruction.visualComponentsParent, curSplineComp, loadingParameters);

        //now we recreate the supports
        var tmpAttachHolder = new GameObject();
        tmpAttachHolder.transform.position = Vector3.zero;
        // Supports are rebuilt on a temporary holder that is attached under the coaster's visual
        // parent. They are placed over several frames by a coroutine.
        supportsManager = tmpAttachHolder.AddComponent<CoasterSupportsManager>().AttachToParent(coasterUnderConstruction.visualComponentsParent);
        supportsManager.SetCoasterType(currentCoasterType);
        supportsManager.SetComputerOnWoodenCoasterBuilder(curSplineComp);
        CoroutineRunner.RunCoroutine(PlaceSupports(curSplineComp, supportsManager, specialPieceContainer, coasterUnderConstruction));
        var spCon = coasterUnderConstruction.visualComponentsParent.GetComponentInChildren<SpecialtyPiecesContainer>();
        spCon.CreateSelectionNodes(curSplineComp);
        
        // Station nodes are hidden and the stored colours reapplied once nodes, rail and supports
        // exist again.
        HideStationNodes();
        coasterUnderConstruction.ApplyCurrentColorData();
        var entities = ParkManager.currentPark.GetParkEntities();
        if (entities != null)
        {
            pathTextureBaseHelper.ShowUnderPathOnAllEntities(worldObject, entities);
            worldObject.UpdateCombinedGroundMesh();
        }

        // The edit-coaster tutorial step fires only for an existing coaster whose loop is already
        // closed.
        if (!newCoaster && curSplineComp.isClosed)
        {
            EventSystem.Dispatch(TutorialEvent.Tutorial, "EditCoaster");
        }
    }

    /// <summary>
    /// Method called when we exit runtest mode into the main hud.
    /// </summary>
    public void ExitRunTestModeToMainHUD()
    {
        // Undo history is cleared on leaving the editor, so undo actions do not outlive the build
        // session.
        UndoManager.ClearUndoHistory();
        QualitySettings.Instance.EndExperiment();
        pathTextureBaseHelper.ApplyGoodUnderPathValueToAllEntities();
        worldObject.UpdateCombinedGroundMesh();
        
        var cbrick = coasterUnderConstruction.construction.GetBrick<CoasterBrick>();
        // The train stays paused unless the spline is closed and its length, rounded up to whole
        // units, fits the brick's maximum. For example, 120.2 rounds up to 121, which passes
        // against a maximum of 121. The brick is then un-paused only when the coaster is also
        // connected to an entrance.
        var pauseTrain = !(curSplineComp.isClosed && Mathf.CeilToInt((float)curSplineComp.CalculateLength(0, 1)) <= cbrick.MaxLength);
        cbrick.SetTrainPaused(!(coasterUnderConstruction.ConnectedToEntrance && !pauseTrain), false);
        coasterUnderConstruction.SetVisualizingMode(pauseTrain);

        // The editor's gizmos, grid, spline and track references are released before the park
        // views and systems are turned back on.
        UnityEngine.Object.Destroy(buildingGuizmos);
        buildingGuizmos = null;
        coasterGrid = null;
        curSplineComp = null;
        coasterTrackObject = null;
        UnregisterInputEvents();
        EventSystem.Unregister(this, typeof(CoasterBuildingEvent));
        ParkEntitiesParent.SetActive(true);
        UnityEngine.Object.Destroy(simplifiedTrackParent);
        worldObject.SetPropsVisibility(true);
        ParkManager.currentPark.PeepSpawner.PeepsActivate(true);
        var vm = ViewManager.Instance;
        vm.AddView((int)ViewEnum.OSV_MainNavBar, null);
        vm.AddView((int)ViewEnum.OSV_SecNavBar_Coaster, null);
        vm.AddView((int)ViewEnum.CoasterThemeSelection, null);
        // The finished coaster is moved back under the park entities parent, which was reactivated
        // just above.
        coasterUnderConstruction.gameObject.transform.SetParent(ParkEntitiesParent.transform);
        EventSystem.Dispatch(ParkEditorEvent.BuildingCoasterEnded);
        EventSystem.Dispatch(GameStateEvent.QuitCoasterBuildingState);
        EventSystem.Dispatch(GameStateEvent.NormalGameState);
        EventSystem.Dispatch(GameStateEvent.CheckParkEntitiesConnections);

        if (SystemManager.Instance.CurrentGameStatus == GameStatus.MainPark)
            EventSystem.Dispatch(SeasonalEvent.EnableSeasonal);

        // The coroutine receives the coaster as an argument, so nulling the field right after does
        // not affect it.
        Copper.Utils.CoroutineRunner.RunCoroutine(OnCoasterResourcesDoneLoadingDelayed(coasterUnderConstruction));
        coasterUnderConstruction = null;
        UnLoadResources();
        GC.Collect();
    }
    #endregion
    
    #region event_observing

    /// <summary>
    /// Receives CoasterBuildingEvent values, and `data` is cast per case to the type that case
    /// expects. Highlight of the last node is stopped before actions that change nodes and
    /// restarted afterwards, so the flashing node is recomputed on the new layout.
    /// </summary>
    protected void HandleCoasterBuilderInputEvent(IComparable gameEvent, object data)
    {
        switch ((CoasterBuildingEvent)gameEvent)
        {
            case CoasterBuildingEvent.ExitCoasterBuilder:
                inCoasterEditionMode = false;
                inCoasterRunTestMode = false;
                break;
            case CoasterBuildingEvent.CoasterBuildingToggleOn:
                inCoasterEditionMode = true;
                EventSystem.Dispatch(ParkEditorEvent.BuildingCoasterStart);
                break;
            case CoasterBuildingEvent.SwitchCoasterBuilderModeEditToRunTestMode:
                inCoasterRunTestMode = true;
                // The run-test flag is set before switching, so code that checks it during the
                // switch already sees the new mode.
                ExitCoasterEditModeToRunTestMode();
                break;
            case CoasterBuildingEvent.SwitchCoasterBuilderModeRunTestToEditMode:
                inCoasterRunTestMode = false;
                ExitRunTestModeToCoasterEditMode();
                break;
            case CoasterBuildingEvent.CameraToggleOn:
                // Camera mode leaves node editing. OnSingleTouchEndedHandler dispatches this event
                // after every touch while edition mode is on.
                inCoasterEditionMode = false;
                EventSystem.Dispatch(ParkEditorEvent.BuildingCoasterEnded);
                break;
            case CoasterBuildingEvent.RemoveNode:
                StopLastNodeHighlight(false);
                RemoveNode();
                break;
            case CoasterBuildingEvent.OpenSpecialInsertSelectionView:
                var coasterBrick = coasterUnderConstruction.construction.GetBrick<CoasterBrick>();
                if (coasterBrick != null)
                {
                    SpecialInsertSelectionView.OpenView( coasterBrick , SpecialInsertSelectionView.ViewCardType.SPECIAL_INSERTS);
                    EventSystem.Dispatch(TutorialEvent.Tutorial, new object[] { "CoasterInsertMenu", 1 });
                }
                break;
            case CoasterBuildingEvent.OpenStationModifierSelectionView:
                var coasterBrick2 = coasterUnderConstruction.construction.GetBrick<CoasterBrick>();
                if (coasterBrick2 != null)
                {
                    SpecialInsertSelectionView.OpenView(coasterBrick2, SpecialInsertSelectionView.ViewCardType.STATION_MODIFIERS);
                }
                break;
            case CoasterBuildingEvent.OpenTrainModifierSelectionSelectionView:
                var coasterBrick3 = coasterUnderConstruction.construction.GetBrick<CoasterBrick>();
                if (coasterBrick3 != null)
                {
                    SpecialInsertSelectionView.OpenView(coasterBrick3, SpecialInsertSelectionView.ViewCardType.TRAIN_MODIFIERS);
                }
                break;
            case CoasterBuildingEvent.AddSpecialInsert:
                StopLastNodeHighlight(false);
                AddSpecialInsert((CoasterSpecialInsertData)data, true);
                StartLastNodeHighlight(false);
                break;
            case CoasterBuildingEvent.ChangeStationModifier:
                ChangeStationModifier(data);
                break;
            case CoasterBuildingEvent.ChangeTrainModifier:
                ChangeTrainModifier((BaseCardData)data);
                break;
            case CoasterBuildingEvent.DeselectSuperNode:
                DeselectSuperNode();
                UnselectNode();
                StartLastNodeHighlight(false);
                break;
            case CoasterBuildingEvent.SelectLastSuperNode:
                SelectLastSuperNode();
                break;
            case CoasterBuildingEvent.RemoveSpecialInsert:
                StopLastNodeHighlight(false);
                RemoveSelectedSpecialtyPieceNodes(true, true);
                break;
            case CoasterBuildingEvent.ToggleInfluenceType:
                ToggleInfluenceType();
                break;
            case CoasterBuildingEvent.UnselectNode:
                DeselectSuperNode();
                UnselectNode();
                StartLastNodeHighlight(false);
                break;
            case CoasterBuildingEvent.ToggleBlockMeshes:
                ToggleBlockMeshes();
                break;
            case CoasterBuildingEvent.MirrorSpecialPiece:
                MirrorSpecialPiece(true);
                break;
            case CoasterBuildingEvent.ToggleTrackMeshes:
                ToggleTrackMeshes();
                break;
            case CoasterBuildingEvent.DeleteTrack:
                CoasterTrackManipulator.DeleteCoasterTracks(coasterUnderConstruction,true, null, default);
                // Deletion runs at once, and the tracks are then recreated in the editor over
                // following frames by a coroutine.
                CoroutineRunner.RunCoroutine(RecreateTracksInCoasterEditorCoroutine());
                break;
            case CoasterBuildingEvent.UndoLastAction:
                StopLastNodeHighlight(false);
                UndoLastAction();
                StartLastNodeHighlight(false);
                break;
            case CoasterBuildingEvent.FlattenTrack:
                // The undo record takes a snapshot of all points and the node count before the
                // flatten coroutine changes them, so undo can restore the pre-flatten shape.
                var undoAction = new CoasterEditorUndoAction()
                {
                    manipulationType = CoasterEditorUndoAction.CoasterManipulations.Flatten,
                    nodeIndex = NonEditableNodesIndex - 1,
                    secondIndex = 0,
                    points = curSplineComp.GetPoints(SplineComputer.Space.World),
                    numberOfNodes = coasterNodes.Count,
                    movedSpecialPieces = true
                };
                UndoManager.AddUndoActionToHistory(undoAction);
                CoroutineRunner.RunCoroutine(FlattenTrack(NonEditableNodesIndex, 0, true));
                break;
        }
    }

    #endregion
    
    
    /// <summary>
    /// Rewrites node heights as an even slope from the first point of the range down to the height
    /// of point endIndex, with an endIndex of 0 meaning the range runs to the last point. Ordinary
    /// nodes each drop one step, while a specialty piece is moved as a whole and keeps the current
    /// step. Nodes are merged and supports remapped one frame later.
    /// </summary>
    private IEnumerator FlattenTrack(int startIndex, int endIndex, bool excludeStart)
    {
        var mainIndex = controlSuperNode != null ? controlSuperNode.MainNodeIndex : -1;
        // The main node index is saved before selection is cancelled, so PostFlattenMerging can
        // keep it valid while nodes are removed.
        CancelNodeSelection();
        var points = curSplineComp.GetPoints(SplineComputer.Space.World);
        var whiteNodes = 0;
        var endIndexAdjusted = endIndex;
        if (endIndexAdjusted == 0)
        {
            endIndexAdjusted = points.Length - 1;
        }

        // A vertebra point at the start steps back one index to the node that owns it.
        if (points[startIndex].color == VertebraColor)
        {
            startIndex -= 1;
        }

        // For Aquatube coasters no point may rise above the one before it. maxHeight starts at the
        // start point and then tracks the last height written.
        var restrictHeight = currentCoasterType == CoasterTypeEnum.Aquatube;
        var maxHeight = points[startIndex].position.y;
        // When excluding the start, the range begins one point later, as long as points exist past
        // the non-editable ones.
        if (excludeStart && points.Length > NonEditableNodesIndex + 1)
        {
            startIndex += 1;
        }

        for (int i = startIndex; i <= endIndexAdjusted; i++)
        {
            if (points[i].color == NodeColor)
            {
                whiteNodes++;
            }
        }

        // The step per node is the height difference split over the number of node-coloured
        // points. For example, a first point at 10, an end at 0 and five nodes give a step of 2,
        // and the nodes land at 8, 6, 4, 2 and 0. With endIndex 0 the end height is that of point
        // 0.
        var multiplier =
            (points[startIndex].position.y - points[endIndex].position.y)
            / whiteNodes;


        // k counts only ordinary nodes and starts at 1, so the first node in the range already
        // drops one step.
        for (int i = startIndex, k = 1; i <= endIndexAdjusted; i++)
        {
            if (points[i].color == NodeColor)
            {
                var newPoint = points[i].position;
                newPoint.y = points[startIndex].position.y - (multiplier * k);
                if (restrictHeight && newPoint.y > maxHeight)
                {
                    newPoint.y = maxHeight;
                }

                // No node goes below the default track height taken from point 0.
                if (newPoint.y < defaultTrackHeight)
                {
                    newPoint.y = defaultTrackHeight;
                }

                points[i].position = newPoint;
                curSplineComp.SetPoint(i, points[i], SplineComputer.Space.World);
                maxHeight = newPoint.y;
                k++;
            }
            else if (points[i].color == SpecialNodeColor)
            {
                // A specialty-piece point moves the whole piece by the difference between its
                // start height and the height its position on the slope calls for.
                var spInsert = CoasterTools.GetSpecialtyPieceContainingIndex(i, specialPieceContainer);
                var initialHeight = points[spInsert.StartIndex].position.y;
                var computedNewHeight = points[startIndex].position.y - (multiplier * k);
                if (restrictHeight && computedNewHeight > maxHeight) computedNewHeight = maxHeight;
                var deltaHeight = initialHeight - computedNewHeight;
                // The node before the piece, skipping a vertebra point if there is one, supplies
                // the height cap used for Aquatube.
                var nextNodeIndex = points[spInsert.StartIndex - 1].color == VertebraColor
                    ? spInsert.StartIndex - 2
                    : spInsert.StartIndex - 1;
                var currentPreAdditionHeight = points[nextNodeIndex].position.y;
                var defaultHeight = defaultTrackHeight;
                spInsert.ChangeHeight(-deltaHeight, defaultHeight, restrictHeight ? currentPreAdditionHeight : maxTrackHeight,
                    curSplineComp, supportsManager, specialPieceContainer, this,
                    OnNodeAdded, controlNodes, maxBankingAngle,currentCoasterType, out float  newMaxHeight, false);
                maxHeight = newMaxHeight;
                // The loop jumps to the piece's last index, so the rest of its points are not
                // handled one by one. The height the piece reports becomes the new Aquatube cap.
                i = spInsert.EndIndex;
            }
        }

        // Spine, merging, normals and supports wait one frame after the points are written.
        yield return null;
        RepositionSpine();
        PostFlattenMerging(ref mainIndex);
        AdjustSplinePointNormals();
        // Support posts are remapped to the node list after merging, because merging can remove
        // nodes and shift indices.
        supportsManager.RemapPostIndexes(coasterNodes.ToArray());
        supportsManager.AdjustPosts();
        UpdateCoasterLengthUIText();
    }

    /// <summary>
    /// Finds the first pair of neighbouring nodes, possibly with one vertebra point between them,
    /// closer than half the merge distance. It removes the first node of that pair and then repeats
    /// from the start, so one node goes per pass until no close pair is left.
    /// </summary>
    private void PostFlattenMerging(ref int mainIndex)
    {
        var points = curSplineComp.GetPoints(SplineComputer.Space.World);
        var wasMergedSomePoints = false;
        for (int i = NonEditableNodesIndex, j = points.Length - 1; i < j; i++)
        {
            // The partner is the next point if that point is a node, and otherwise the point after
            // it, which covers a vertebra point in between.
            var pointNode = points[i + 1].color == NodeColor ? i + 1 : i + 2;
            if (points[i].color != NodeColor || pointNode > j || points[pointNode].color != NodeColor)
            {
                continue;
            }
            var dist = Vector3.Distance(points[i].position, points[pointNode].position);
            if (dist <= MinDistanceToMergeNodes / 2f)
            {
                CoasterTools.RemoveNode
                    (curSplineComp, i, supportsManager, specialPieceContainer, controlNodes, this);
                // Removing a node before the main node moves the main node's index down by one.
                if (i < mainIndex)
                {
                    mainIndex -= 1;
                }

                wasMergedSomePoints = true;
                // Scanning stops after one removal because indices have shifted. The spine is
                // repositioned and the scan starts again by recursion.
                break;
            }
        }

        if (wasMergedSomePoints)
        {
            RepositionSpine();
            PostFlattenMerging(ref mainIndex);
        }
    }

    /// <summary>
    /// Sets the editor's coaster type from the entity data and caches the rail prefab on first use.
    /// Both paths then build the rail through the same callback.
    /// </summary>
    public void InitializeTrackMeshExtruder
        (GameObject parent, SplineComputer computer, CoasterLoadingParameters param)
    {
        SetCoasterTypeForEditor(((BaseCoasterData)param.coasterEntity.parkEntityData).coasterType);

        var rParam = new LoadRailForTrackMeshExtruderParam();
        rParam.mainParam = param;
        rParam.parent = parent;
        rParam.computer = computer;

        if (railPrefabObj == null)
        {
            railPrefabObj = Resources.Load<GameObject>(CoasterResourcesFolder + RailPrefab);
            OnRailLoadedForTrackMeshExtruderLoad(rParam, railPrefabObj);
        }
        else
        {
            OnRailLoadedForTrackMeshExtruderLoad(rParam, railPrefabObj);
        }
    }

    /// <summary>
    /// Instantiates the rail under the given parent and binds its extrude mesh to the spline. It
    /// then loads the track placeholder and hands both on to OnTrackPlaceholderLoaded.
    /// </summary>
    private void OnRailLoadedForTrackMeshExtruderLoad(object callbackParameter, GameObject prefab)
    {
        if (prefab != null)
        {
            var param = (LoadRailForTrackMeshExtruderParam)callbackParameter;
            var rail = UnityEngine.Object.Instantiate(prefab);
            var transform = rail.transform;
            transform.SetParent(param.parent.transform, true);
            var extrude = rail.GetComponent<ExtrudeMesh>();
            extrude.computer = param.computer;
            extrude.rotation = -90;
            // The mesh repeat count is the spline length divided by 5, truncated to an integer, so
            // a length of 123 gives 24.
            extrude.repeat = (int)(param.computer.CalculateLength() / 5);

            var placeholderParam = new LoadTrackPlaceholderParam();
            placeholderParam.mainParam = param.mainParam;
            placeholderParam.rail = rail;
            // Simplified loading reads the placeholder from the shared coaster folder. Every other
            // loading type uses the current coaster type's folder.
            var folderPath = param.mainParam.loadingType == CoasterLoadingType.loadingSimplified ? CoasterResourcesFolder : CurrentResourceFolder;
            var trackPlaceholderPrefab = Resources.Load<GameObject>(folderPath + trackPlaceHolder);

            // Only non-simplified loads make this extruder the editor's own, and they take the
            // ghost material from the placeholder when it has one.
            if (param.mainParam.loadingType != CoasterLoadingType.loadingSimplified)
            {
                extruder = extrude;
                if (trackPlaceholderPrefab.GetComponent<GhostTrackBehaviour>() != null)
                {
                    ghostMat = trackPlaceholderPrefab.GetComponent<GhostTrackBehaviour>().ghostMat;
                }
            }

            OnTrackPlaceholderLoaded(placeholderParam, trackPlaceholderPrefab);
            var renderer = rail.GetComponent<MeshRenderer>();
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            // The rail is visible only when loading from edition or in simplified mode.
            renderer.enabled = param.mainParam.loadingType == CoasterLoadingType.loadingFromEdition ||
                               param.mainParam.loadingType == CoasterLoadingType.loadingSimplified;
        }
    }

    /// <summary>
    /// Replaces the extruder's meshes with the placeholder mesh and copies its materials. It
    /// finishes coaster loading for every loading type except loading from edition.
    /// </summary>
    private void OnTrackPlaceholderLoaded(object callbackParameter, GameObject prefab)
    {
        if (prefab != null)
        {
            var param = (LoadTrackPlaceholderParam)callbackParameter;
            var rail = param.rail;
            var extrude = rail.GetComponent<ExtrudeMesh>();
            // Meshes are removed from last to first so the remaining indices stay valid while the
            // list shrinks.
            for (int i = extrude.GetMeshCount() - 1; i >= 0; i--)
                extrude.RemoveMesh(i);
            extrude.AddMesh(prefab.GetComponent<MeshFilter>().sharedMesh);
            if (param.mainParam.loadingType != CoasterLoadingType.loadingSimplified)
            {
                extruder = extrude;
            }

            rail.GetComponent<MeshRenderer>().materials = prefab.GetComponent<MeshRenderer>().sharedMaterials;
            // When loading from edition, the editor is already running, so the finalize coroutine
            // is not started.
            if (param.mainParam.loadingType != CoasterLoadingType.loadingFromEdition ||
                param.mainParam.loadingType == CoasterLoadingType.loadingSimplified)
            {
                CoroutineRunner.RunCoroutine(CoasterLoader.FinalizeCoasterLoading(param.mainParam, this));
            }
        }
        else
        {
            DebugTools.LogError("Problem loading track placeholder!");
        }
    }

    #region coaster_render

    /// <summary>
    /// Returns false with a null block when the position maps outside the grid. Unlike
    /// CoasterGridBlockPosition, it does not clamp the indices.
    /// </summary>
    protected bool GetCoasterGridBlock(Vector3 position, out CoasterGrid block)
    {
        var gridIndex = CoasterGridIndices(position);
        if (gridIndex.x >= gridSize || gridIndex.y >= gridSize || gridIndex.x < 0 || gridIndex.y < 0)
        {
            block = null;
            return false;
        }

        block = coasterGrid[gridIndex.x, gridIndex.y];
        return true;
    }

    /// <summary>
    /// Given i and j values, returns the world coordinates of the center of the corresponding coaster grid block.
    /// The values will be forced to be inside the grid's boundaries
    /// </summary>
    /// <param name="i">Row</param>
    /// <param name="j">Column</param>
    /// <returns>Coordinates of the center of the block in world space.</returns>
    public static Vector3 CoasterGridBlockPosition(int i, int j)
    {
        // Indices are clamped, so -3 becomes 0 and gridSize+5 becomes gridSize-1.
        i = Math.Min(Math.Max(0, i), gridSize - 1);
        j = Math.Min(Math.Max(0, j), gridSize - 1);
        Vector3 position;
        // The grid is centred on the origin. With a grid size of 4 and a tile size of 10, index 0
        // gives (-2 + 0.5 + 0) × 10 = -15.
        position.x = (-gridSize / 2.0f + 0.5f + i) * CoasterGridTileSize;
        position.z = (-gridSize / 2.0f + 0.5f + j) * CoasterGridTileSize;
        position.y = 0;
        return position;
    }

    /// <summary>
    /// Returns the position of the grid block center the provided position is over.
    /// </summary>
    /// <param name="position"></param>
    /// <returns></returns>
    public static Vector3 CoasterGridBlockPosition(Vector3 position)
    {
        var blockIndex = CoasterGridIndices(position);
        return CoasterGridBlockPosition(blockIndex.x, blockIndex.y);
    }

    /// <summary>
    /// Returns the grid indices in i'th row and j'th column the target position is over.
    /// </summary>
    /// <param name="position">Target position.</param>
    /// <returns>(i,j) For the block on i'th row and j'th column.</returns>
    public static Point CoasterGridIndices(Vector3 position)
    {
        // This inverts CoasterGridBlockPosition. Using the same example sizes, x = -15 gives (-15
        // - 5) / 10 + 2 = 0, so index 0. Results are not clamped and can fall outside the grid.
        var i = Mathf.RoundToInt((position.x - (CoasterGridTileSize) / 2) / CoasterGridTileSize + gridSize / 2);
        var j = Mathf.RoundToInt((position.z - (CoasterGridTileSize) / 2) / CoasterGridTileSize + gridSize / 2);
        return new Point(i, j);
    }
    
    #endregion

    #region coaster_building

    protected void OnTapHandler(Vector2 tapPosition)
    {
        // Taps are ignored while a node position, height or angle is being edited.
        if (nodeEditionType != NodeEditionType.None)
        {
            return;
        }
        // When a super node or specialty piece is selected, the tap goes to the node editor.
        // Otherwise the tap tries to pick a node.
        if (controlSuperNode != null || specialtyPieceUnderEdition != null)
        {
            NodeEditorTap(tapPosition);
        }
        else
        {
            NodeHasBeenClickedForEdition(tapPosition);
        }
    }

    private void OnDragHandler(Vector2 prevDragPos, Vector2 curDragPos)
    {
        if (controlSuperNode != null)
        {
            // isDragging marks the first drag frame, so the highlight is stopped only once per
            // drag. OnSingleTouchEndedHandler clears it again.
            if (!isDragging)
            {
                isDragging = true;
                StopLastNodeHighlight(true);
            }
            NodeEditorDrag(prevDragPos, curDragPos);
            // Any drag on a selected super node or piece marks the coaster as modified.
            ModifyCoaster();
        } else if (specialtyPieceUnderEdition != null)
        {
            if (!isDragging)
            {
                isDragging = true;
                StopLastNodeHighlight(false);
            }
            SpecialInsertEditorDrag(prevDragPos, curDragPos);
            ModifyCoaster();
        }
    }

    /// <summary>
    /// Sets the modified flag once. Nothing here clears it.
    /// </summary>
    private void ModifyCoaster()
    {
        if (!hasBeenModified)
        {
            hasBeenModified = true;
        }
    }

    /// <summary>
    /// Method to handle the callback TapGesture from FingerGesturesComponent
    /// </summary>
    /// <param name="tapPosition">Position of the tap</param>
    private void OnScreenInputHandler(Vector2 tapPosition)
    {
        if (controlSuperNode != null || specialtyPieceUnderEdition != null)
        {
            // The highlight flag passed is true only while a super node is being edited, which
            // matches the start call on touch end.
            StopLastNodeHighlight(controlSuperNode != null);
            NodeEditorScreenInput(tapPosition);
        }
    }

    /// <summary>
    /// Finishes whichever edit is active and restarts the highlight with the matching flag. With
    /// nothing selected, it falls through to plain editor touch handling.
    /// </summary>
    protected void OnSingleTouchEndedHandler(Vector2 currentPosition)
    {
        if (controlSuperNode != null)
        {
            NodeEditorSingleTouchFinish();
            isDragging = false;
            StartLastNodeHighlight(true);
        } else if (specialtyPieceUnderEdition != null)
        {
            SpecialInsertEditorSingleTouchFinish();
            isDragging = false;
            StartLastNodeHighlight(false);
        }
        else
        {
            CoasterEditorSingleTouchFinish();
        }

        // Each touch end in edition mode sends CameraToggleOn, which clears the edition flag in
        // HandleCoasterBuilderInputEvent.
        if (inCoasterEditionMode)
        {
            EventSystem.Dispatch(CoasterBuildingEvent.CameraToggleOn);
        }
        // The length text is refreshed a frame later, after the touch's changes have been applied.
        CoroutineRunner.RunCoroutine(UpdateCoasterLengthUITextDelayed());
    }

    private IEnumerator UpdateCoasterLengthUITextDelayed()
    {
        yield return null;
        UpdateCoasterLengthUIText();
    }
    

    /// <summary>
    /// Waits five frames before telling the coaster that its resources are loaded.
    /// </summary>
    private IEnumerator OnCoasterResourcesDoneLoadingDelayed(ParkEntity coasterEntity)
    {
        for (var a = 0; a < 5; a++)
        {
            yield return null;
        }
        coasterEntity.OnCoasterResourcesDoneLoading();
    }
    
    /// <summary>
    /// Loads the train prefab from the current coaster type's folder and builds the train straight
    /// away through NextStep. It logs an error and stops when the prefab is missing.
    /// </summary>
    private void AddNewTrainForNewCoaster(ParkEntity coasterEntity, SplineComputer splineComp, bool shouldPauseTrain)
    {
        var callbackParams = new LoadCoasterTrainParam()
        {
            splineComp = splineComp,
            coasterBrick = coasterEntity.construction.GetBrick<CoasterBrick>(),
            shouldPauseTrain = shouldPauseTrain,
            coaster = coasterEntity,
            isFirstAttempt = true
        };

        var newTrainObjectPrefab =
            Resources.Load<GameObject>(CurrentResourceFolder + CoasterTrainResourcesFolder + coasterTrain);
        if (newTrainObjectPrefab == null)
        {
            DebugTools.LogError("CoasterEditor - Error loading train for coaster " +
                                coasterEntity.parkEntityData.identificationName);
            return;
        }
        
        NextStep(callbackParams, newTrainObjectPrefab);
    }

    /// <summary>
    /// Instantiates the train next to the spline under the spline's parent and binds it to the
    /// spline. It registers and pauses the train only when a coaster brick was found.
    /// </summary>
    private void NextStep(object callbackParameter, GameObject prefab)
    {
        var callbackParams = (LoadCoasterTrainParam)callbackParameter;
        if (prefab != null)
        {
            var newTrainPrefab = UnityEngine.Object.Instantiate(prefab);
            newTrainPrefab.transform.SetParent(callbackParams.splineComp.transform.parent);
            
            var newTrain = newTrainPrefab.GetComponent<Train>();
            
            newTrain.SimpleSetComputer(callbackParams.splineComp, callbackParams.shouldPauseTrain);

            if (callbackParams.coasterBrick != null)
            {
                newTrain.SetTrainParameters(callbackParams.coasterBrick.baseCoasterData.coasterType);
                callbackParams.coasterBrick.AddCoasterTrain(newTrain);
                callbackParams.coasterBrick.SetTrainPaused(callbackParams.shouldPauseTrain, false);
            }
        }
        else
        {
            DebugTools.LogError("CoasterEditor - Error loading train for coaster " +
                                callbackParams.coaster.parkEntityData.identificationName);
        }
    }
    
    /// <summary>
    /// Default train colours are set up before the coaster's saved colour data is applied over
    /// them.
    /// </summary>
    public static void OnCoasterLoadingTrainPrefabLoaded(ParkEntity coaster)
    {
        coaster.InitializeTrainDefaultColors();
        coaster.ApplyLoadedColorData();
        
    }

    #endregion

    #region control_nodes

    /// <summary>
    /// Only objects carrying a Node component are parented, and only while a control-node root
    /// exists. They keep their local transform.
    /// </summary>
    protected void AttachNode(GameObject node)
    {
        if (node.GetComponent<Node>() != null && controlNodes != null)
        {
            node.transform.SetParent(controlNodesTransform, false);
        }
    }

    /// <summary>
    /// Move child nodes of controlNode to MapController
    /// </summary>
    protected void RemoveControlNodes()
    {
        // Transform them all
        var snodes = controlNodes.GetComponentsInChildren<Node>();
        // Nodes still bound to a spline point are disconnected, and any flashing highlight is
        // stopped before the root and all its children are destroyed.
        foreach (var snode in snodes)
        {
            int index;
            if (CoasterTools.GetPointIndexFromNode(snode, out index))
                snode.RemoveConnection();
            if (snode.gameObject.GetComponent<FlashingAnimation>() != null)
            {
                snode.gameObject.GetComponent<FlashingAnimation>().StopHighlightAnimation();
            }
        }

        // Both references are cleared so AttachNode stops parenting until the root is recreated.
        UnityEngine.Object.Destroy(controlNodes);
        controlNodes = null;
        controlNodesTransform = null;
    }
    
    #endregion control_nodes

    public void ToggleBlockMeshes()
    {
        for (int i = 0; i < blockMeshes.Count; i++)
        {
            // Each block mesh flips on its activeInHierarchy state, so a mesh under an inactive
            // parent is switched on.
            blockMeshes[i].SetActive(!blockMeshes[i].activeInHierarchy);
        }
    }

    public void ToggleTrackMeshes()
    {
        // Shows or hides the simplified track parent by flipping its current activeInHierarchy
        // state.
        simplifiedTrackParent.SetActive(!simplifiedTrackParent.activeInHierarchy);
    }
}
