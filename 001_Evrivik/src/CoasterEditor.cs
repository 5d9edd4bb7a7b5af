using Copper.Module;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Dreamteck.Splines;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Debugging;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;



public partial class CoasterEditor : IEventObserver, IDisposable
{

  public List<GameObject> blockMeshes = new List<GameObject>();
  public float defaultTrackHeight = 10.0f;
  public float currentDistanceFromNode = 50f;
  protected float maxBankingAngle = 180f;
  public float maxTrackHeight = 100f;
  protected float HEIGHT_CHANGE_SPEED = 1.0f;
  protected float currentTrackAdditionHeight = 10f;
  public float MaxDistanceBetweenNodesToAdd = 15f;
  protected bool newCoaster = true;
  private PathTextureBaseSwitchHelper pathTextureBaseHelper;
  /// <summary>
  /// Evaluates to about 3.333, that is 50 divided by 15.
  /// </summary>
  protected const float CoasterGridTileSize = 50.0f / 15;
  /// <summary>
  /// Static, so the last constructed editor decides it for all instances; each world block maps to
  /// a 3 by 3 patch of coaster grid cells.
  /// </summary>
  protected static int gridSize;
  /// <summary>
  /// Allocated as gridSize by gridSize on entry, filled with the world block under each cell and
  /// its height limit, and set to null on exit.
  /// </summary>
  protected CoasterEditor.CoasterGrid[,] coasterGrid;
  public SplineComputer curSplineComp;
  public Node lastNode;
  public List<Node> coasterNodes;
  private SpecialtyPiecesContainer specialPieceContainer;
  private SpecialtyPiecesContainer simplifiedSpecialPieceContainer;
  private GameObject simplifiedTrackParent;
  private Camera mainCamera;
  private ParkCamera parkCamera;
  bool inCoasterEditionMode;
  bool inCoasterRunTestMode;
  private ParkEntity coasterUnderConstruction;
  protected GameObject buildingGuizmos;
  public CoasterSupportsManager supportsManager;
  public const float DistanceFromNodeToEdit = 45f;
  protected const float HeightFromNodeToEditTwist = 35f;
  protected const float AngleOfViewDuringEditTwist = 40f;
  protected const float InitialDistanceFromCameraForNodeEdition = 50f;
  public const float InitialDistanceFromCameraForNodeAddition = 100f;
  protected Vector3 preNodeMoveCameraPosition;
  protected Vector3 preNodeMoveCameraOrientation;
  protected const float TWIST_SPEED = 0.25f;
  public static string CurrentResourceFolder;
  protected Material buildingMaterialObj;
  protected GameObject trackPrefabObj;
  protected GameObject railPrefabObj;
  protected GameObject nodePrefabObj;
  protected GameObject CoasterNodeWidgetsObj;
  public Material ghostMat;
  public static string coasterTrain;
  public static string trackPlaceHolder;
  public const int MaxDistanceToRemoveButton = 35;
  protected const int RailPrefabLenght = 5;
  public const float CoasterNodeHitboxSize = 4.0f;
  /// <summary>
  /// Float approximations of cos 45°, cos 30° and the square root of 2.
  /// </summary>
  public const float Cos45 = 0.707106769f;
  public const float Cos30 = 0.8660254f;
  public const float Sqr2 = 1.41421354f;
  private const float maxCurveAngle = 180;
  private const float curveModifier = 7.5f;
  protected CoasterSpecialInsertData selectedSpecialInsert;
  protected GameObject controlNodes;
  protected Transform controlNodesTransform;
  protected CoasterSuperNode controlSuperNode;
  protected SpecialtyPiece specialtyPieceUnderEdition;
  protected GameObject widgets;
  protected GameObject coasterTrackObject;
  protected Vector3 lastNodeOnEditionPosition;
  protected NodeEditionType nodeEditionType;
  protected Plane? nodeMovementsPlane;
  private CoasterSuperNode.InfluenceType influenceType;
  private GameObject ParkEntitiesParent;
  private World worldObject;
  public ExtrudeMesh extruder;
  public static CoasterTypeEnum currentCoasterType;
  private int currentRotationDegrees;
  public bool isLoadingSupports;
  private bool isDragging;
  /// <summary>
  /// hasBeenModified is reset to false on each entry, and exit uses it to choose between re-adding
  /// the train and dispatching a park-changed event.
  /// </summary>
  public static bool CoasterHasBeenModified { get { return hasBeenModified; } }
  public bool InCoasterRunTestMode { get { return inCoasterRunTestMode; } }
  public CoasterSuperNode ControlSuperNode { get { return controlSuperNode; } }
  public SpecialtyPiece SpecialtyPieceUnderEdition { get { return specialtyPieceUnderEdition; } }

  /// <summary>
  /// The grid size is fixed at construction from the current level width; a width of 20 gives 60
  /// cells per side.
  /// </summary>
  public CoasterEditor()
  {
    pathTextureBaseHelper = new PathTextureBaseSwitchHelper();
    gridSize = ScenarioManager.Instance.GetLevelWidth() * 3;
  }

  /// <summary>
  /// Only drops three references; input handlers and the event registration are removed by the exit
  /// paths, not here.
  /// </summary>
  public void Dispose()
  {
    worldObject = null;
    ParkEntitiesParent = null;
    coasterUnderConstruction = null;
  }

  /// <summary>
  /// Must stay paired with RegisterInputEvents: each += adds another delegate, so registering twice
  /// without unregistering would make every handler fire twice.
  /// </summary>
  protected void UnregisterInputEvents()
  {
    InputSystem.onTap -= OnTapHandler;
    InputSystem.onDrag -= OnDragHandler;
    InputSystem.onScreenInput -= OnScreenInputHandler;
    InputSystem.onSingleTouchEnded -= OnSingleTouchEndedHandler;
  }

  protected void RegisterInputEvents()
  {
    InputSystem.onTap += OnTapHandler;
    InputSystem.onDrag += OnDragHandler;
    InputSystem.onScreenInput += OnScreenInputHandler;
    InputSystem.onSingleTouchEnded += OnSingleTouchEndedHandler;
  }

  /// <summary>
  /// Only CoasterBuildingEvent events are forwarded; this observer receives them because
  /// PrepareToEnterCoasterEditorMode registers it for that type.
  /// </summary>
  public void HandleEvent(IComparable gameEvent, object data)
  {
    if (gameEvent is CoasterBuildingEvent)
    {
      HandleCoasterBuilderInputEvent(gameEvent, data);
    }
  }

  /// <summary>
  /// Resources.Load returns null for a missing path, so a bad path only fails later, for example
  /// when nodePrefabObj is instantiated for each editable spline point during entry.
  /// </summary>
  private void LoadResources()
  {
    buildingMaterialObj = Resources.Load<Material>(BuildingMaterial);
    trackPrefabObj = Resources.Load<GameObject>(CoasterResourcesFolder + TrackPrefab);
    railPrefabObj = Resources.Load<GameObject>(CoasterResourcesFolder + RailPrefab);
    nodePrefabObj = Resources.Load<GameObject>(CoasterResourcesFolder + TrackNodePrefab);
    CoasterNodeWidgetsObj = Resources.Load<GameObject>(CoasterResourcesFolder + CoasterNodeWidgets);
  }

  /// <summary>
  /// The fields are cleared before UnloadUnusedAssets so these prefabs and the material are no
  /// longer referenced by this editor when Unity looks for unused assets.
  /// </summary>
  public void UnLoadResources()
  {
    buildingMaterialObj = null;
    trackPrefabObj = null;
    railPrefabObj = null;
    nodePrefabObj = null;
    CoasterNodeWidgetsObj = null;
    Resources.UnloadUnusedAssets();
  }

  /// <summary>
  /// Returns true when the editor is ready. Returns false for a null coaster, for a new track whose
  /// spline was not created, or after any exception, which shows a corrupted-track dialog and tries
  /// a full exit.
  /// </summary>
  public bool EnterCoasterBuilderMode(ParkEntity coasterUnderConstruction, GameObject entitiesParent, World world)
  {
    try
    {
      this.mainCamera = CameraUtils.MainCamera;
      this.parkCamera = CameraUtils.parkCamera;
      // Ended on the null-coaster return, at the end of ExitCoasterBuilderMode, and in the catch
      // fallback.
      QualitySettings.Instance.BeginExperiment(QualitySettings.COASTER_EDITOR_EXPERIMENT);
      LoadResources();
      // Cleared here so that on exit the flag reflects only changes made during this session.
      hasBeenModified = false;

      this.coasterUnderConstruction = coasterUnderConstruction;
      curSplineComp = coasterUnderConstruction != null ? coasterUnderConstruction.SplineComp : null;

      // A coaster with no spline yet is treated as new; a null coasterUnderConstruction leaves the
      // spline reference null and is handled by the early return below.
      newCoaster = curSplineComp == null;
      this.ParkEntitiesParent = entitiesParent;
      this.worldObject = world;

      if (coasterUnderConstruction == null)
      {
        ViewManager.Instance.RemoveView(2069422001);
        QualitySettings.Instance.EndExperiment();
        return false;
      }

      TutorialView.coasterUnderConstruction = coasterUnderConstruction;
      EventSystem.Dispatch(TutorialEvent.Tutorial, CoasterEditor.EDIT_TRACK);

      coasterUnderConstruction.construction.GetBrick<BasicBrick>().StopHighlightAnimation();

      specialPieceContainer = null;

      // InitializeNewCoasterTracks is expected to create the spline, so the reference is read
      // again and a missing spline aborts entry.
      if (newCoaster)
      {
        PrepareToEnterCoasterEditorMode();
        InitializeNewCoasterTracks();
        this.curSplineComp = coasterUnderConstruction.SplineComp;
        if (this.curSplineComp == null)
        {
          ViewManager.Instance.RemoveView(2069422001);
          return false;
        }
      }
      else
      {
        //is an edition of an existing track
        PrepareToEnterCoasterEditorMode();
        Transform parent = coasterUnderConstruction.visualComponentsParent.transform;
        this.coasterTrackObject = coasterUnderConstruction.visualComponentsParent;

        // For an existing track the control nodes live under the coaster's visual parent.
        this.controlNodesTransform.SetParent(parent);

        specialPieceContainer = coasterUnderConstruction.visualComponentsParent.GetComponentInChildren<SpecialtyPiecesContainer>();
        SplinePoint[] curSplinePoints = this.curSplineComp.GetPoints(SplineComputer.Space.Local);

        Color defaultColor = Vector4.zero;
        // The recolor check runs first so a point just marked SpecialNodeColor is skipped by the
        // node-creation test below. Vertebra points get a node with its renderer hidden, and
        // points with the all-zero color are given NodeColor again and written back to the spline.
        for (int i = 0; i < curSplinePoints.Length; i++)
        {
          //if it finds a specialty piece, it starts working on it
          if (curSplinePoints[i].color == CoasterEditor.NodeColor && CoasterTools.GetSpecialtyPieceContainingIndex(i, specialPieceContainer) != null)
          {
            curSplinePoints[i].color = CoasterEditor.SpecialNodeColor;
            this.curSplineComp.SetPoint(i, curSplinePoints[i], SplineComputer.Space.Local);
          }
          if ((curSplinePoints[i].color != CoasterEditor.SpecialNodeColor) && curSplinePoints[i].color != CoasterEditor.SpecialSelectorColor)
          {
            //creates the prefab in the position
            if (curSplineComp.isClosed && i == curSplinePoints.Length - 1)
            {
            }
            else
            {
              GameObject newNode = UnityEngine.Object.Instantiate(nodePrefabObj);
              Node node = newNode.GetComponent<Node>();
              Vector3 tangentVectorInPosition = CoasterTools.ComputeTangentVectorInPosition(curSplineComp, curSplinePoints[i].position);
              // The twist is the angle of the stored point normal measured against the spline
              // tangent at that point.
              node.InitializeTwistAngle(CoasterTools.ComputeAngleOfPoint(curSplinePoints[i].normal, tangentVectorInPosition));
              AttachNode(newNode);
              newNode.transform.position = curSplinePoints[i].position;
              Node superNode = newNode.GetComponent<Node>();
              // Links node and spline index both ways: the node records the connection and the
              // point records its node.
              superNode.AddConnection(curSplineComp, i);
              curSplinePoints[i].connectedNode = superNode;
              if (curSplinePoints[i].color == VertebraColor)
              {
                newNode.GetComponent<MeshRenderer>().enabled = false;
              }
              else if (curSplinePoints[i].color == defaultColor)
              {
                //Reset the default color defined to None by the extruder
                curSplinePoints[i].color = CoasterEditor.NodeColor;
                this.curSplineComp.SetPoint(i, curSplinePoints[i], SplineComputer.Space.Local);
              }
            }
          }
        }

        // New additions start at the track's first point height; a first point at y = 12 sets both
        // values to 12.
        defaultTrackHeight = curSplinePoints[0].position.y;
        currentTrackAdditionHeight = curSplinePoints[0].position.y;

        //Cleanup previous coaster track in case there is any left over
        CoasterBrick coasterBrick = coasterUnderConstruction.construction.GetBrick<CoasterBrick>();
        if (coasterBrick != null)
        {
          coasterBrick.DeleteCoasterTrains();
        }
      }

      // Detached so that deactivating ParkEntitiesParent further down does not also hide this
      // coaster; it is re-parented in ExitCoasterBuilderMode.
      coasterUnderConstruction.gameObject.transform.SetParent(null);
      // The new-coaster path reaches here without a container, so it is looked up now.
      if (specialPieceContainer == null)
      {
        specialPieceContainer = coasterUnderConstruction.visualComponentsParent.GetComponentInChildren<SpecialtyPiecesContainer>();
      }

      CoasterLoadingParameters loadingParameters = new CoasterLoadingParameters();
      loadingParameters.loadingType = CoasterLoadingType.loadingFromEdition;
      loadingParameters.coasterEntity = coasterUnderConstruction;
      InitializeTrackMeshExtruder(coasterUnderConstruction.visualComponentsParent, curSplineComp, loadingParameters);

      GameObject go = new GameObject();
      go.transform.position = Vector3.zero;
      // Supports get their own GameObject at the origin, attached under the coaster visuals.
      supportsManager = go.AddComponent<CoasterSupportsManager>().AttachToParent(coasterUnderConstruction.visualComponentsParent);

      supportsManager.SetCoasterType(currentCoasterType);

      supportsManager.SetComputerOnWoodenCoasterBuilder(curSplineComp);

      // Support placement runs as a coroutine, so it may continue after this method returns.
      CoroutineRunner.RunCoroutine(PlaceSupports(curSplineComp, supportsManager, specialPieceContainer, coasterUnderConstruction));

      supportsManager.ShadowsEnabled(false);
      coasterUnderConstruction.visualComponentsParent.GetComponentInChildren<SpecialtyPiecesContainer>().CreateSelectionNodes(curSplineComp);
      coasterGrid = new CoasterEditor.CoasterGrid[gridSize, gridSize];

      // Each cell takes the world block at (i/3, j/3); cell (7,4) maps to block (2,1). The height
      // limit is the entity height times 10, and it stays 0 when the entity data is not
      // BaseParkEntityData. Cells over an empty block keep the defaults.
      for (int i = 0; i < gridSize; i++)
      {
        for (int j = 0; j < gridSize; j++)
        {
          coasterGrid[i, j] = new CoasterEditor.CoasterGrid();
          if (ParkManager.currentParkManager.GetWorld()[i / 3, j / 3] != null)
          {
            coasterGrid[i, j].worldBlock = ParkManager.currentParkManager.GetWorld()[i / 3, j / 3];

            if (coasterGrid[i, j].worldBlock.ParkEntity != null)
            {
              int blockHeight = 0;
              if (coasterGrid[i, j].worldBlock.ParkEntity.parkEntityData is BaseParkEntityData)
              {
                blockHeight = ((BaseParkEntityData)coasterGrid[i, j].worldBlock.ParkEntity.parkEntityData).height;
              }
              coasterGrid[i, j].maxHeight = blockHeight * 10;
            }
          }
        }

      }

      HideStationNodes();
      CreateBlockMeshes();
      influenceType = CoasterSuperNode.InfluenceType.None;
      ParkEntitiesParent.SetActive(false);
      worldObject.SetPropsVisibility(false);
      ParkManager.currentPark.PeepSpawner.PeepsActivate(false);

      ViewManager.Instance.RemoveView(-113180429);

      var viewStruct = new CoasterBuildingView.CoasterBuildingViewCommandStruct();
      viewStruct.command = CoasterBuildingView.COASTER_BUILDING_VIEW_COMMAND.INITIALIZE;
      viewStruct.parkEntity = coasterUnderConstruction;
      ViewManager.Instance.AddView(1587015844, viewStruct);

      // Collects every Node under controlNodes, from either the new-track setup or the rebuild
      // loop above.
      this.coasterNodes = controlNodes.GetComponentsInChildren<Node>().ToList();

      if (newCoaster)
      {
        // For a new coaster the camera starts on the last node, a super node is created over the
        // non-editable indices, and its widget opens with camera translation locked.
        InitializeNodeEditionCameraMode(this.coasterNodes.Count - 1);
        this.specialPieceContainer = coasterUnderConstruction.visualComponentsParent.GetComponentInChildren<SpecialtyPiecesContainer>();
        this.controlSuperNode = new CoasterSuperNode(NonEditableNodesIndex, this, supportsManager, curSplineComp, controlNodes, specialPieceContainer, influenceType, coasterUnderConstruction, currentCoasterType, defaultTrackHeight, maxTrackHeight);

        viewStruct = new CoasterBuildingView.CoasterBuildingViewCommandStruct();
        viewStruct.command = CoasterBuildingView.COASTER_BUILDING_VIEW_COMMAND.FIRST_NODE_SELECTED;
        viewStruct.influenceType = CoasterSuperNode.InfluenceType.None;
        ViewManager.Instance.UpdateView(1587015844, viewStruct);

        specialtyPieceUnderEdition = null;
        OpenAndAttachNodeWidget(controlSuperNode);

        parkCamera.LockTranslation(true);

        EnableNodeRemoving(NodeSelectionContext.firstNode, RemoveLastContext.nonRemovable);
      }
      else
      {
        EnableNodeRemoving(NodeSelectionContext.noNode, RemoveLastContext.removable);
        CoasterBuildingView.OpenSuggestedActionText();
      }

      // Default station and track colors are seeded only for a new coaster; the current colors are
      // applied in both cases.
      if (newCoaster)
      {
        coasterUnderConstruction.InitializeStationDefaultColors();
        coasterUnderConstruction.InitializeTrackDefaultColors();
      }
      coasterUnderConstruction.ApplyCurrentColorData();

      ShowSimplifiedTracks();

      if (!newCoaster && curSplineComp.isClosed)
      {
        EventSystem.Dispatch(TutorialEvent.Tutorial, "EditCoaster");
      }

      ViewManager.Instance.RemoveView(ViewEnum.LOCK_CAMERA_POINTERS);

      // Combined track meshes are removed while editing; exit and run-test rebuild them with
      // CoasterLoader.MeshCombineTracks.
      TrackMeshCombiner[] tracksInChildren = coasterUnderConstruction.visualComponentsParent.GetComponentsInChildren<TrackMeshCombiner>();
      if (tracksInChildren != null)
      {
        foreach (var item in tracksInChildren)
        {
          UnityEngine.Object.Destroy(item.gameObject);
        }
      }

      // Runs after the branch-specific calls above and sets the remove context from the final node
      // count.
      EnableNodeRemoving(NodeSelectionContext.noNode, GetRemoveContext(coasterNodes.Count));
      StartLastNodeHighlight(false);

      Post.PreloadPostsForType(coasterUnderConstruction, currentCoasterType);

      return true;
    }
    catch
    {
      // On any exception the camera pointer view is removed, a corrupted-track dialog is shown,
      // and a full exit is attempted. If that exit also throws, input handlers, the event
      // registration and the quality experiment are still released.
      ViewManager.Instance.RemoveView(ViewEnum.LOCK_CAMERA_POINTERS);

      GameDialog gameDialog = new GameDialog(Localization.Instance.GetLocalizedString(CoasterEditor.CorruptedTrackMessage));
      gameDialog.title = Localization.Instance.GetLocalizedString(CoasterEditor.CorruptedTrackTitle);
      gameDialog.acceptButtonString = Localization.Instance.GetLocalizedString(CoasterEditor.GenericOk);
      ViewManager.Instance.AddView(759887295, gameDialog);

      try
      {
        ExitCoasterBuilderMode();
      }
      catch
      {
        UnregisterInputEvents();
        EventSystem.Unregister(this, typeof(CoasterBuildingEvent));
        QualitySettings.Instance.EndExperiment();
      }

      DebugTools.LogError("Something unexpected happened while entering the coaster editor mode.  Please comment the Try/Catch in CoasterEditor.EnterCoasterBuilderMode to investigate.");
      return false;
    }
  }

  /// <summary>
  /// For every park entity except this coaster, builds a shadowless box at the entity's position
  /// and parents it under buildingGuizmos. The height comes from BaseParkEntityData or, for another
  /// coaster, from its station data. A 2 by 3 footprint of height 1 gives a 20 by 10 by 30 box.
  /// </summary>
  private void CreateBlockMeshes()
  {
    List<ParkEntity> parkEntities = ParkManager.currentPark.GetParkEntities();

    // With no entity list, the under-path change and the guizmo parent are both skipped.
    if (parkEntities == null)
    {
      return;
    }

    // Reversed on exit by ApplyGoodUnderPathValueToAllEntities followed by another ground mesh
    // update.
    pathTextureBaseHelper.ShowUnderPathOnAllEntities(worldObject, parkEntities);
    worldObject.UpdateCombinedGroundMesh();

    buildingGuizmos = new GameObject();
    Transform visualBlocksParentTransform = buildingGuizmos.transform;
    blockMeshes.Clear();

    foreach (ParkEntity entity in parkEntities)
    {
      if (entity == this.coasterUnderConstruction)
        continue;

      GameObject renderingEntity = new GameObject();
      MeshRenderer renderer = renderingEntity.AddComponent<MeshRenderer>();
      renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
      Material material = buildingMaterialObj;
      renderer.material = material;
      MeshFilter meshFilter = renderingEntity.AddComponent<MeshFilter>();
      Point size = entity.GetCurrentSizing();
      int blockHeight = 0;
      if (entity.parkEntityData is BaseParkEntityData)
      {
        blockHeight = ((BaseParkEntityData)entity.parkEntityData).height;
      }
      else if (entity.parkEntityData is BYOCoasterData)
      {
        if (entity.construction.GetBrick<CoasterBrick>() != null)
        {
          blockHeight = entity.construction.GetBrick<CoasterBrick>().GetCoasterStationData().height;
        }
      }
      block_mesh bm = renderingEntity.AddComponent<block_mesh>();
      bm.makeBlock(size.x * 10, blockHeight * 10, size.y * 10);
      renderingEntity.transform.position = entity.gameObject.transform.position;

      renderingEntity.transform.SetParent(visualBlocksParentTransform);
      blockMeshes.Add(renderingEntity);
    }
  }

  /// <summary>
  /// Registers input and coaster events, then creates an empty control-node root at the origin.
  /// Seasonal content is disabled only in the main park, and exit re-enables it under the same
  /// condition.
  /// </summary>
  private void PrepareToEnterCoasterEditorMode()
  {
    RegisterInputEvents();

    EventSystem.Register(this, typeof(CoasterBuildingEvent));
    this.controlNodes = new GameObject();
    this.controlNodesTransform = this.controlNodes.transform;
    this.controlNodesTransform.position = Vector3.zero;

    if (SystemManager.Instance.CurrentGameStatus == GameStatus.MainPark)
    {
      EventSystem.Dispatch<SeasonalEvent>(SeasonalEvent.DisableSeasonal);
    }
    EventSystem.Dispatch(GameStateEvent.CoasterBuildingState);
  }

  public void ExitCoasterBuilderMode()
  {
    UndoManager.ClearUndoHistory();
    pathTextureBaseHelper.ApplyGoodUnderPathValueToAllEntities();
    worldObject.UpdateCombinedGroundMesh();

    Post.UnloadPosts();

    CoasterBrick brick = coasterUnderConstruction.construction.GetBrick<CoasterBrick>();

    // Complete means closed and the length rounded up stays within MaxLength. A length of 300.2
    // becomes 301, which passes for a MaxLength of 301 and fails for 300.
    bool isLayoutComplete = curSplineComp.isClosed && !(Mathf.CeilToInt((float)curSplineComp.CalculateLength()) > brick.MaxLength);
    if (isLayoutComplete)
    {
      // Shadows are turned on only for a complete layout.
      MeshRenderer renderer = extruder.GetComponent<MeshRenderer>();
      renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
      renderer.receiveShadows = true;

      supportsManager.ShadowsEnabled(true);
    }

    // Control nodes are removed before the track meshes are combined.
    RemoveControlNodes();

    if (supportsManager.CoasterType == CoasterTypeEnum.Wooden)
    {
      supportsManager.FastGenerateWoodenSupports();
    }

    CoasterLoader.MeshCombineTracks(coasterUnderConstruction.visualComponentsParent, curSplineComp, true, brick);
    brick.EnableTrackVisuals(isLayoutComplete);
    // An incomplete layout stays visible but uses the ghost material.
    if (!isLayoutComplete)
    {
      brick.ChangeTrackVisualMaterial(ghostMat);
    }

    RemoveTemporaryEditorObjects(coasterUnderConstruction.visualComponentsParent);

    GameObject.Destroy(simplifiedTrackParent as UnityEngine.Object);

    // The train runs only when the layout is complete and the coaster connects to an entrance.
    brick.SetTrainPaused(!coasterUnderConstruction.ConnectedToEntrance || !isLayoutComplete);
    coasterUnderConstruction.SetVisualizingMode(isLayoutComplete && CoasterEditor.hasBeenModified);

    brick.UpdateBonusStats();
    brick.ResetLayoutDependantStats();

    specialPieceContainer.DeleteSelectionNodes();

    GameObject.Destroy(buildingGuizmos);

    UnregisterInputEvents();
    EventSystem.Unregister(this, typeof(CoasterBuildingEvent));
    ParkEntitiesParent.SetActive(true);
    worldObject.SetPropsVisibility(true);
    ParkManager.currentPark.PeepSpawner.PeepsActivate(true);

    ViewManager viewManager = ViewManager.Instance;
    viewManager.AddView(-113180429);
    viewManager.AddView(1853603354);
    viewManager.AddView(1787026596);

    // Returned under ParkEntitiesParent after that parent was reactivated above; the coaster is
    // open exactly when its layout is complete.
    coasterUnderConstruction.gameObject.transform.SetParent(ParkEntitiesParent.transform);
    coasterUnderConstruction.IsOpen = isLayoutComplete;
    if (coasterUnderConstruction.IsOpen)
    {
      coasterUnderConstruction.LogOpeningMetric();
    }

    AchievementManager.Instance.CheckCoasterAchievementsData(coasterUnderConstruction);
    EventSystem.Dispatch(ParkEditorEvent.BuildingCoasterEnded);
    EventSystem.Dispatch(GameStateEvent.QuitCoasterBuildingState);
    EventSystem.Dispatch(GameStateEvent.NormalGameState);
    EventSystem.Dispatch(GameStateEvent.CheckParkEntitiesConnections);

    if (SystemManager.Instance.CurrentGameStatus == GameStatus.MainPark)
    {
      EventSystem.Dispatch<SeasonalEvent>(SeasonalEvent.EnableSeasonal);
    }

    // An unchanged, complete and connected coaster gets its train rebuilt. A modified coaster
    // instead reports a park change that asks for a server save but not a world save.
    if (isLayoutComplete && coasterUnderConstruction.ConnectedToEntrance && !CoasterEditor.hasBeenModified)
    {
      coasterTrain = brick.GetTrainIDToUse();
      //Recreate coaster train with the new look after editing finishes
      CoasterLoader.AddTrainToCoaster(coasterUnderConstruction, this.curSplineComp, false, CreateTrainOnExitCoasterEdit, CoasterLoader.OnTrainPrefabLoaded);
    }
    else if (CoasterEditor.hasBeenModified)
    {
      ParkChangedEventParameter parkChangedParams = new ParkChangedEventParameter();
      parkChangedParams.parkEntiyChanged = coasterUnderConstruction;
      parkChangedParams.shouldCauseServerSave = true;
      parkChangedParams.shouldSaveWorld = false;
      EventSystem.Dispatch(ParkEditorEvent.ParkChanged, parkChangedParams);
    }

    this.buildingGuizmos = null;
    this.coasterGrid = null;
    this.curSplineComp = null;
    this.coasterTrackObject = null;
    // The coaster is passed as an argument because the field is cleared right after.
    CoroutineRunner.RunCoroutine(OnCoasterResourcesDoneLoadingDelayed(coasterUnderConstruction));
    coasterUnderConstruction.ApplyCurrentColorData();

    this.coasterUnderConstruction = null;
    UnLoadResources();
    QualitySettings.Instance.EndExperiment();
  }

  /// <summary>
  /// Rebuilds supports from scratch, combines track meshes and loads a train; the input handlers
  /// are removed only once the train prefab callback runs.
  /// </summary>
  public void ExitCoasterEditModeToRunTestMode()
  {
    Post.UnloadPosts();
    newCoaster = false;
    MeshRenderer renderer = extruder.GetComponent<MeshRenderer>();
    renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
    renderer.receiveShadows = true;

    supportsManager.ShadowsEnabled(true);

    supportsManager.DestroyAllPosts();
    CoroutineRunner.RunCoroutine(PlaceSupports(curSplineComp, supportsManager, specialPieceContainer, coasterUnderConstruction));

    RemoveControlNodes();

    if (supportsManager.CoasterType == CoasterTypeEnum.Wooden)
    {
      supportsManager.FastGenerateWoodenSupports();
    }

    CoasterBrick brick = coasterUnderConstruction.construction.GetBrick<CoasterBrick>();
    CoasterLoader.MeshCombineTracks(coasterUnderConstruction.visualComponentsParent, curSplineComp, true, brick);
    RemoveTemporaryEditorObjects(coasterUnderConstruction.visualComponentsParent);

    coasterTrain = brick.GetTrainIDToUse();
    CoasterLoader.AddTrainToCoaster(coasterUnderConstruction, this.curSplineComp, false, CreateTrainOnExitCoasterEdit, CoasterLoader.OnTrainPrefabLoaded);

    coasterUnderConstruction.ApplyCurrentColorData();
  }

  /// <summary>
  /// Does nothing when the prefab fails to load. Bonus stats are updated before a single sweep of
  /// the train over the track provides layout stats. The coaster is then opened, checked for
  /// achievements, and reported as changed for a server save.
  /// </summary>
  private void CreateTrainOnExitCoasterEdit(object callbackParameter, GameObject prefab)
  {
    if (prefab != null)
    {
      LoadCoasterTrainParam parameters = (LoadCoasterTrainParam)callbackParameter;
      Train train = prefab.GetComponent<Train>();

      parameters.coasterBrick.UpdateBonusStats();

      Train.TrackLayoutParameters trackLayoutParameters = train.SweepCoasterOnce(parameters.coaster);
      parameters.coasterBrick.ComputeLayoutDependantStats(trackLayoutParameters);

      ChallengeManager.Instance.TestCoaster();

      specialPieceContainer.DeleteSelectionNodes();
      UnregisterInputEvents();
      parameters.coaster.IsOpen = true;
      if (parameters.coaster.IsOpen)
      {
        parameters.coaster.LogOpeningMetric();
      }

      AchievementManager.Instance.CheckCoasterAchievementsData(parameters.coaster);

      ParkChangedEventParameter parkChangedParams = new ParkChangedEventParameter();
      parkChangedParams.parkEntiyChanged = parameters.coaster;
      parkChangedParams.shouldCauseServerSave = true;
      parkChangedParams.shouldSaveWorld = false;
      EventSystem.Dispatch(ParkEditorEvent.ParkChanged, parkChangedParams);

      CoasterBuildingView.UpdateCoasterStatsInRunTestView(trackLayoutParameters);
    }
  }
}
