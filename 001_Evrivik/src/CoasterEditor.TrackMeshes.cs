using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Dreamteck.Splines;

using DG.Tweening;

using Copper.Module.ViewManagerSystem;

using Evrivik.RCTM;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Data;
using Evrivik.RCTM.Views;


public partial class CoasterEditor : IEventObserver, IDisposable
{
    private static readonly string EDIT_TRACK = "EditTrack";

    public static bool areCoastersLoaded = true;

    #region Coaster editor const fields

    protected class CoasterGrid
    {
        public float maxHeight;
        public WorldBlock worldBlock;
    }

    public static readonly Color VertebraColor = Color.blue;
    public static readonly Color NodeColor = Color.white;
    public static readonly Color SpecialSelectorColor = Color.black;
    public static readonly Color SpecialNodeColor = Color.yellow;

    public enum NodeEditionType
    {
        None,
        NodePosition,
        NodeHeight,
        NodeAngle
    }

    private static readonly string OutOfBoundMessage = "view__coaster_builder__error__insert_outside";
    private static readonly string CorruptedTrackMessage = "view__error__corrupted_spline__message";
    private static readonly string CorruptedTrackTitle = "view__error__corrupted_spline__title";
    private static readonly string GenericOk = "generic__ok";

    public static float MinDistanceToMergeNodes = 10f;
    public static int NonEditableNodesIndex = 4;

    private static bool hasBeenModified = false;
    public static readonly WaitForEndOfFrame endOfFrameWait = new WaitForEndOfFrame();
    #endregion

    #region Static references to folders, and files needed by editor to create Tracks
    public static readonly string CoasterResourcesFolder = "Coaster/";
    public static readonly string CoasterWaterResourcesFolder = "CoasterWater/";
    public static readonly string CoasterTrainResourcesFolder = "CoasterTrains/";
    public static readonly string CoasterStationResourcesFolder = "CoasterStations/";

    public static readonly string BuildingMaterial = "Environment/Materials/EntityBoundingBox";

    public static readonly string TrackPrefab = "TrackComputer";
    public static readonly string RailPrefab = "Rail";
    public static readonly string TrackNodePrefab = "TrackNode";
    public static readonly string CoasterNodeWidgets = "CoasterNodeWidgets";

    //standard sprites
    //wooden

    public static readonly string WoodenBasicTrain = "Wooden_BasicTrain";
    public static readonly string WoodenTrack = "WoodenTrack";

    //metallic

    public static readonly string MetallicBasicTrain = "Metallic_BasicTrain";
    public static readonly string MetallicTrack = "MetalTrack";

    //hyper
    public static readonly string HyperBasicTrain = "Hyper_BasicTrain";
    public static readonly string HyperTrack = "HyperTrack";

    //wing
    public static readonly string WingedBasicTrain = "Winged_BasicTrain";
    public static readonly string WingedTrack = "WingedTrack";

    //inverted
    public static readonly string InvertedBasicTrain = "Inverted_BasicTrain";
    public static readonly string InvertedTrack = "InvertedTrack";

    //dive
    public static readonly string DiveBasicTrain = "Dive_BasicTrain";
    public static readonly string DiveTrack = "DiveTrack";

    //accelerator
    public static readonly string AcceleratorBasicTrain = "Accelerator_BasicTrain";
    public static readonly string AcceleratorTrack = "AcceleratorTrack";

    //Default
    public static readonly string DefaultBasicTrain = "Train";
    public static readonly string DefaultTrack = "TrackPlaceHolder";


    //Christmas
    public static readonly string WoodenTrack_Christmas = "WoodenTrack_Christmas";

    //Val
    public static readonly string MetallicTrack_Valentines = "Metallic_TrainValentine";

    //FreeBuild
    public static readonly string SimplifiedTrack = "CoasterBuilder_Track";

    //Aquatube
    public static readonly string AquatubeBasicTrain = "Aquatube_BasicTrain";
    public static readonly string AquatubeTrack = "AquatubeTrack";


    //LogFlume
    public static readonly string LogFlumeBasicTrain = "LogFlume_BasicTrain";
    public static readonly string LogFlumeTrack = "LogFlumeTrack";



    #endregion

    #region Node deletion
    private RemoveLastContext GetRemoveContext(int nbOfNodes)
    {
        // With NonEditableNodesIndex at 4, any count above 5 means the last node is an added one
        // and can always go; at 5 or fewer only the base nodes remain.
        if (nbOfNodes > NonEditableNodesIndex + 1)
        {
            return RemoveLastContext.removable;
        }
        else
        {
            //here we are on second or first non editable node
            Vector3 straightLineDirection = coasterNodes[nbOfNodes - 2].transform.position - coasterNodes[nbOfNodes - 3].transform.position;
            straightLineDirection.y = 0;
            // Exact vector equality, so the last node counts as untouched only if it sits at
            // precisely one flattened step past the second-to-last; any drift makes it removable.
            bool isThirdPositionedInStraightLine = coasterNodes[nbOfNodes - 1].transform.position == (coasterNodes[nbOfNodes - 2].transform.position + straightLineDirection);
            // The last node must also keep an upward normal and identity rotation; either a bank
            // or a rotation makes it removable.
            bool isThirdUpright = coasterNodes[nbOfNodes - 1].GetConnection().point.normal == Vector3.up && coasterNodes[nbOfNodes - 1].transform.rotation == Quaternion.identity;
            if (!isThirdUpright || !isThirdPositionedInStraightLine)
            {
                return RemoveLastContext.removable;
            }
            else
            {
                return RemoveLastContext.nonRemovable;
            }
        }
    }

    private void EnableNodeRemoving(NodeSelectionContext context, RemoveLastContext removeContext)
    {
        CoasterBuildingView.SwitchNodeRemovalButtonsEffectEvent(context, removeContext);
    }

    #endregion

    /// <summary>
    /// Create a visual representation of the tracks of all the user's coasters.
    /// </summary>
    public void ShowSimplifiedTracks()
    {
        // A fresh parent is created on every call, and the reference to any earlier one is
        // overwritten.
        simplifiedTrackParent = new GameObject();
        List<ParkEntity> list = ParkManager.currentPark.GetAllBYOCoasters();
        if (list != null) 
        { 
            foreach (ParkEntity root in list)
            {
                // The coaster being edited is skipped because it gets its full editable track
                // elsewhere.
                if (root != coasterUnderConstruction)
                {
                    CoasterLoadingParameters param = new CoasterLoadingParameters();
                    param.loadingType = CoasterLoadingType.loadingSimplified;
                    param.coasterEntity = root;

                    CoasterSaveData coasterData = new CoasterSaveData(root, true);
                    param.savedData = coasterData;

                    //load visual stuffs
                    GameObject coasterTrackObject = UnityEngine.Object.Instantiate(trackPrefabObj);
                    SplineComputer splineComp = coasterTrackObject.GetComponentInChildren<SplineComputer>();
                    // The simplified copy only needs the track container; its own spline is
                    // destroyed and the saved coaster's spline is used instead.
                    UnityEngine.Object.Destroy(splineComp.gameObject);

                    param.track = coasterTrackObject;

                    //keep track at original position, do not make it child of park table!
                    coasterTrackObject.transform.position = Vector3.zero;


                    // This field is overwritten on every loop pass, so after the loop it refers to
                    // the last simplified coaster's container.
                    simplifiedSpecialPieceContainer = coasterTrackObject.GetComponentInChildren<SpecialtyPiecesContainer>();
                    param.piecesContainer = simplifiedSpecialPieceContainer;
                    simplifiedSpecialPieceContainer.InitializeWithPiecesArray(param.savedData.specialtyPieces, ((BaseCoasterData)param.coasterEntity.parkEntityData).coasterType);

                    SplineComputer coasterSplineComp = root.SplineComp;
                    param.splineComp = coasterSplineComp;
                    // Coasters without a spline still keep their instantiated track object, but no
                    // rail mesh is built for them.
                    if (coasterSplineComp != null)
                    {
                        InitializeSimplifiedTrackMeshExtruder(root.visualComponentsParent, coasterSplineComp, param);
                    }
                }
            }
        }
    }

    protected void InitializeSimplifiedTrackMeshExtruder(GameObject parent, SplineComputer computer, CoasterLoadingParameters param)
    {
        trackPlaceHolder = CoasterEditor.SimplifiedTrack;
        LoadRailForTrackMeshExtruderParam railLoadParams = new LoadRailForTrackMeshExtruderParam();
        railLoadParams.mainParam = param;
        railLoadParams.parent = simplifiedTrackParent;
        railLoadParams.computer = computer;

        // The rail prefab is loaded once and cached; later calls reuse it.
        if (this.railPrefabObj == null)
        {
            this.railPrefabObj = Resources.Load<GameObject>(CoasterResourcesFolder + RailPrefab);
            OnRailLoadedForTrackMeshExtruderLoad(railLoadParams, railPrefabObj);
        }
        else { OnRailLoadedForTrackMeshExtruderLoad(railLoadParams, railPrefabObj); }
    }

    #region Temporary Methods to show under path on entity children - future + art polish
    public void ShowUnderPathOnAllEntities(List<ParkEntity> parkEntities)
    {
        this.pathTextureBaseHelper.ShowUnderPathOnAllEntities(this.worldObject, parkEntities);
        this.worldObject.UpdateCombinedGroundMesh();
    }
    #endregion

    #region Initialization of control nodes, meshes, supports
    /// <summary>
    /// This function intializes the coaster's spline computer making it edit the first coaster track loaded from saved data
    /// Then instantiates the control nodes
    /// </summary>
    private bool InitializeNewCoasterTracks()
    {
        Node[] nodeInitInfo;
        Transform[] nodeTransformInfo;
        CoasterLoader.CopyInitialNodes(coasterUnderConstruction, out nodeInitInfo, out nodeTransformInfo);

        // Returns false without creating anything when the entity has no initial nodes.
        if (nodeInitInfo == null) { return false; }
     
        int initialNodesCount = nodeInitInfo.Length;

        //load visual stuffs
        coasterTrackObject = UnityEngine.Object.Instantiate(trackPrefabObj);

        Transform parkEntityVisualTransform = coasterUnderConstruction.visualComponentsParent.transform;

        Transform coasterTrackObjectTransform = this.coasterTrackObject.transform;

        SplineComputer splineComp = coasterTrackObject.GetComponent<SplineComputer>();
        coasterUnderConstruction.SplineComp = splineComp;

        this.curSplineComp = splineComp;

        //keep track at original position, set its parent
        coasterTrackObjectTransform.position = Vector3.zero;
        coasterTrackObjectTransform.SetParent(parkEntityVisualTransform);
        this.controlNodesTransform.SetParent(parkEntityVisualTransform);

        // One extra slot holds a generated final point placed past the last saved node.
        SplinePoint[] allControlPoints = new SplinePoint[initialNodesCount + 1];
        for (int i = 0; i < initialNodesCount; i++)
        {
            allControlPoints[i] = new SplinePoint(nodeTransformInfo[i].position);

            allControlPoints[i].connectedNode = nodeInitInfo[i];
            allControlPoints[i].normal = nodeTransformInfo[i].up;
        }

        // Needs at least two saved nodes to get a direction.
        Transform thirdTransform = nodeTransformInfo[initialNodesCount - 1];
        Vector3 lastPointUnmovedPosition = thirdTransform.position;
        Vector3 thirdToSecondDir = lastPointUnmovedPosition - nodeTransformInfo[initialNodesCount - 2].position;
        //flattening direction vector so that new point always stays horizontal
        thirdToSecondDir.y = 0;
        thirdToSecondDir.Normalize();

        SplinePoint finalPoint = new SplinePoint(lastPointUnmovedPosition + thirdToSecondDir * 10f);
        // The generated point is linked to the last saved node only until the loop below gives
        // every saved node its own connection, and the new node then takes this index.
        finalPoint.connectedNode = nodeInitInfo[initialNodesCount - 1];
        allControlPoints[initialNodesCount] = finalPoint;

        this.SetPointsToComputer(allControlPoints, SplineComputer.Space.Local);

        // The first node's height becomes the reference height for later additions.
        defaultTrackHeight = nodeTransformInfo[0].position.y;
        currentTrackAdditionHeight = defaultTrackHeight;
        for (int i = 0; i < initialNodesCount; i++)
        {
            // Reparenting keeps the world position, so the nodes stay where the spline points were
            // put.
            nodeTransformInfo[i].SetParent(controlNodesTransform, true);

            // Connection index i must match the point index in allControlPoints.
            nodeInitInfo[i].AddConnection(curSplineComp, i);
        }

        GameObject trackNode = UnityEngine.Object.Instantiate(nodePrefabObj);
        AttachNode(trackNode);

        trackNode.transform.position = allControlPoints[initialNodesCount].position;

        Node lastNode = trackNode.GetComponent<Node>();

        // The new node takes index initialNodesCount, the extra spline point made above.
        lastNode.AddConnection(curSplineComp, initialNodesCount);

        return true;
    }

    /// <summary>
    /// This coroutine performs the full restoration of visual , physical representation of coasters in the user park
    /// It is initially called when the user press a Carbon icon to start editting a specific coaster
    /// It uses save file for that, but copies saved nodes information to current coaster saved track nodes, in case user
    /// uses undo we can restore previous coasters as well
    /// The coroutine is called only if initial editor scene has been well loaded ( using coolest way possible, with a co-routine)
    /// </summary>
    /// <returns></returns>
	private IEnumerator RecreateTracksInCoasterEditorCoroutine()
    {
        Copper.Module.ViewManagerSystem.ViewManager.Instance.AddView(CoasterEditor.EDIT_TRACK);
        supportsManager.DestroyAllPosts();
        // Old nodes and temporary objects go first, so nothing from a previous edit session is
        // gathered by GetComponentsInChildren below.
        RemoveControlNodes();
        RemoveTemporaryEditorObjects(coasterUnderConstruction.visualComponentsParent);

        coasterNodes.Clear();

        // Waits one frame, since Unity defers Destroy to the end of the frame; otherwise the old
        // objects could still be present.
        yield return endOfFrameWait;

        //create new control nodes
        controlNodes = new GameObject();
        controlNodesTransform = controlNodes.transform;
        controlNodesTransform.position = Vector3.zero;

        curSplineComp = coasterUnderConstruction.SplineComp;

        if (curSplineComp == null)
        {
            // A coaster without a spline gets a newly built track; if nothing was loaded the
            // edit view is closed and the rebuild stops.
            if (!InitializeNewCoasterTracks())
            {
                Copper.Module.ViewManagerSystem.ViewManager.Instance.RemoveView(CoasterEditor.EDIT_TRACK, null);
                yield break;
            }
            curSplineComp = coasterUnderConstruction.SplineComp;
        }

        if (specialPieceContainer == null)
        {
            specialPieceContainer = coasterUnderConstruction.visualComponentsParent.GetComponentInChildren<SpecialtyPiecesContainer>();
        }

        // Node order here follows the hierarchy order of the children; GetLastNode relies on it.
        coasterNodes = this.controlNodes.GetComponentsInChildren<Node>().ToList();

        CoasterLoadingParameters param = new CoasterLoadingParameters();
        param.loadingType = CoasterLoadingType.loadingFromEdition;
        param.coasterEntity = coasterUnderConstruction;

        this.InitializeTrackMeshExtruder(coasterUnderConstruction.visualComponentsParent
                    , curSplineComp
                    , param);

        GameObject supportsObj = new GameObject();
        supportsObj.transform.position = Vector3.zero;
        // A new supports manager replaces the one whose posts were destroyed above.
        supportsManager = supportsObj.AddComponent<CoasterSupportsManager>().
                                   AttachToParent(coasterUnderConstruction.visualComponentsParent);


        supportsManager.SetCoasterType(CoasterEditor.currentCoasterType);
        supportsManager.SetComputerOnWoodenCoasterBuilder(curSplineComp);

        //original position and rotation of nodes cannot be modified
        //we make strong references to them to avoid being able to modify them
        HideStationNodes();
        StartLastNodeHighlight();

        coasterUnderConstruction.ApplyCurrentColorData();

        // Undo history is cleared, so nothing recorded before this rebuild can be undone.
        UndoManager.ClearUndoHistory();

        //calls event to trigger coaster editor view into edit mode
        CoasterBuildingView.CoasterBuildingViewCommandStruct viewData = new CoasterBuildingView.CoasterBuildingViewCommandStruct();
        viewData.command = CoasterBuildingView.COASTER_BUILDING_VIEW_COMMAND.INITIALIZE;
        viewData.parkEntity = coasterUnderConstruction;

        ViewManager.Instance.UpdateView(Evrivik.RCTM.GeneratedEnums.ViewEnum.UI_EDITOR_COASTER_BUILDING_CONTROLLER, viewData);

        // Waits one frame so the view can finish initializing before the removal buttons are set.
        yield return null;
        // Right after loading, node removal always starts as non-removable.
        EnableNodeRemoving(NodeSelectionContext.firstNode, RemoveLastContext.nonRemovable);
        Copper.Module.ViewManagerSystem.ViewManager.Instance.RemoveView(CoasterEditor.EDIT_TRACK, null);
    }

    #endregion

    #region Last Node Memory and Start/Stop Animation

    /// <summary>
    /// This implementation is quite long and complicated fisrt because in some cases user
    /// can select a sub node, which corresponds to the second node of a vertebra, the parent nodes
    /// are the three control nodes initiallly created to initialize the base track
    /// If for some reason user wants to modify base track, the vertebra logic obviously does not apply
    /// as we have only three nodes.
    /// Then, when user finally stops to modify coaster, the StopLastNodeHighlight is called , with compareNode = true
    /// For some reasons , if id of last node does not correspond to the id of saved last node, we do not turn off the flashing animation
    /// This 'may' avoid nasty unpredictible crashes
    /// </summary>
    /// <returns></returns>
	private Node GetLastNode()
    {
        //we force find of last node, still noticed some crashes when modifying coaster and switching, this may be a lil too much code, but just to keep in mind
        if (this.coasterNodes != null && this.coasterNodes.Count > 0)
        {
            // Returns the last entry of coasterNodes, which is not necessarily the spline's last
            // point if the list is out of sync.
            return this.coasterNodes[this.coasterNodes.Count - 1].
                GetComponent<Node>(); 
        }
        return null;
    }


    /// <summary>
    /// We keep track of a structure that saves the actual main node id, when user is done with modification
    /// we compare this id to see which node was the last, and change class attribute.
    /// </summary>
    private void StartLastNodeHighlight(bool compareNode = false)
    {
        // A closed track has no last end, so no node flashes.
        if (!this.curSplineComp.isClosed)
        {
            Node n = GetLastNode();

            if (n != null)
            {
                // When compareNode is true, the animation is started only if the main node of
                // controlSuperNode is not the last one.
                if (compareNode == false || IsTheLastNode(controlSuperNode.MainNodeIndex) == false)
                {
                    n.GetComponent<FlashingAnimation>().StartHighlightAnimation(true);
                }
            }
        }
        
    }

    private void StopLastNodeHighlight(bool compareNode = false)
    {
        if (!this.curSplineComp.isClosed)
        {
            Node n = GetLastNode();

            if (n != null)
            {
                // Uses the same comparison as the start method, so the two calls stay paired.
                if (compareNode == false || IsTheLastNode(controlSuperNode.MainNodeIndex) == false)
                {
                    n.GetComponent<FlashingAnimation>().StopHighlightAnimation();
                }
            }
        }

    }
    #endregion

    #region Train and tracks
    public struct LoadCoasterTrainParam
    {
        public SplineComputer splineComp;
        public CoasterBrick coasterBrick;
        public bool shouldPauseTrain;
        public Action<object, GameObject> OnTrainLoadedAdditionalCallback;
		
        public Action<ParkEntity> applyColorCallback;
        public ParkEntity coaster;

        //used to catch greatest errors using a second attempt train loading
        public bool isFirstAttempt;
    }

    public struct LoadRailForTrackMeshExtruderParam
    {
        public CoasterLoadingParameters mainParam;
        public GameObject parent;
        public SplineComputer computer;
    }

    public struct LoadTrackPlaceholderParam
    {
        public CoasterLoadingParameters mainParam;
        public GameObject rail;
    }
    #endregion
}
