/*
 * Drives editing of a grid-based park by turning dispatched game-state, editor, terraform,
 * coaster-building, UI and application events, received through HandleEvent, and raw touch
 * callbacks (press, tap, hold, drag, touch end) into selecting, moving, rotating, confirming,
 * cancelling, boxing, selling and swapping park entities, and into painting path, grass and fence
 * tiles. One entity at a time is edited through currentParkEntity, together with its current grid
 * cell, its pre-edit cell and rotation, and a set of mode flags that every handler reads. A move
 * starts on press or hold, follows the drag in whole-tile steps, snaps with a tween on release,
 * and ends in confirm or cancel, which update the world grid, park, wallet, influence and coverage
 * and dispatch ParkChanged. Saved entities and coaster tracks are loaded by coroutines that spread
 * the work across frames.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Debugging;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Coverage;
using Evrivik.RCTM.IAP;
using Copper.Utils;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.ApplicationState;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Scenario;
using Dreamteck.Splines;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Influence;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Utils;
using DG.Tweening;

using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.GeneratedEnums;

/// <summary>
/// Implements IEventObserver so EventSystem can call HandleEvent for the event types in
/// eventsToListen. Touch callbacks are attached separately through RegisterInputEvents and only for
/// the player's own park. An instance must be disposed to detach both kinds of callback and release
/// the influence, coverage, coaster editor and expansion subsystems.
/// </summary>
public class ParkEditor : IEventObserver
{
    /// <summary>
    /// Editor mode held in the static currentParkState. Handlers check it to decide which HUD views
    /// to add back after an edit, whether the selection highlight is stopped, and whether a tap
    /// selects an entity (RegularMode) or starts editing it (EditorMode). None is set at
    /// construction and while a reload is requested, and ParkEntered moves it to RegularMode.
    /// </summary>
    public enum ParkState { RegularMode , CoasterEditorMode , HeatmapMode, EditorMode, FairLandmarkMode , HeliportLandmarkMode, CasinoLandmarkMode, None }

    private const float DIST_OFF_GROUND = 0.5f;
    /// <summary>
    /// Height in world units that the entity models are tweened up to while a move is in progress;
    /// MoveParkEntityToGround tweens them back to 0 when the entity is dropped or confirmed.
    /// </summary>
    private const float DIST_OFF_GROUND_MOVING = 5f;
    /// <summary>
    /// Duration in seconds shared by the snap, rotate and lift tweens. WaitForSnapping does not use
    /// this value; it waits for the snap tween's completion callback to clear isMoving.
    /// </summary>
    private const float TWEEN_TIME = 0.15f;
    private const Ease TWEEN_TYPE = Ease.InOutCubic;
    /// <summary>
    /// Zoom distance given to the park camera by FocusSelectedEntity after it centres on the
    /// selected entity.
    /// </summary>
    private const float FOCUS_ENTITY_CAMERA_DISTANCE = 12;

    /// <summary>
    /// Localization key of the message shown in a mini popup when DrawPath refuses a new path tile
    /// because the scenario path budget is used up.
    /// </summary>
    static readonly string error_path_max = "error_path_max";
    /// <summary>
    /// Values of the terraformingTool analytics field sent when the terraform session is cancelled:
    /// both a path and a fence drawn gives the combined value, only a path gives the path value,
    /// and any other case gives the fence value.
    /// </summary>
    private static readonly string PathParameter = "Path";
    private static readonly string FenceParameter = "Fence";
    private static readonly string PathFenceParameter = "Path + Fence";

    /// <summary>
    /// Handle of the running connection-check coroutine, kept so a new request can stop the
    /// previous one. It is cleared when the coroutine reaches its end or is stopped.
    /// </summary>
    IEnumerator checkParkEntitiesConnectionsCoroutine = null;
    /// <summary>
    /// Remembers whether the running connection check was asked to rebuild the combined ground
    /// mesh, so StopCheckParkEntitiesConnections can do that rebuild itself when it cuts the check
    /// short and the mesh is not left stale.
    /// </summary>
    bool lastUpdateCombinedGroundMeshValue = false;
    /// <summary>
    /// Running area-of-influence display coroutine. It is stopped before a new one starts and when
    /// the selection is cleared, so at most one display runs at a time.
    /// </summary>
    IEnumerator showAreasEnumerator = null;
    /// <summary>
    /// Created only outside scenarios, so every use in this class is guarded by a null check and
    /// GetParkExpansionsValue returns 0 when it is absent.
    /// </summary>
    ParkExpansionManager parkExpansionManager = null;
    /// <summary>
    /// Static, so the mode is shared by every instance and can be read through GetCurrentParkState
    /// without a reference to the editor.
    /// </summary>
    static ParkState      currentParkState = ParkState.None;

    /// <summary>
    /// How the entity being created was started. FromButton places it near the screen centre and
    /// searches for a free tile; Dragging puts it straight into a move that follows the finger.
    /// FinishCreatingParkEntity resets it to None once creation is done.
    /// </summary>
    private enum ParkEntityBuildType
    {
        FromButton,
        Dragging,
        None,
    }
    ParkEntityBuildType buildParkEntityType = ParkEntityBuildType.None;
    /// <summary>
    /// Lazily created empty GameObject that confirmed, swapped and loaded entities are parented
    /// under; always reach it through the ParkEntitiesParent property so it exists.
    /// </summary>
    GameObject parkEntitiesParent = null;

    /// <summary>
    /// Paint settings for the terraform tools. The path toggle sets the path texture and style id,
    /// the grass toggle sets the grass texture, and the fence toggle sets the fence id;
    /// ResetAllFlagsAndReferences restores the path texture, style 1 and no fence.
    /// </summary>
    ParkConstants.TileTextureType textureToPaint = ParkConstants.TileTextureType.Path;
    int pathIDToPaint = 1;
    int fenceIDToPaint = Fence.NO_FENCE;
    /// <summary>
    /// Results of the last tile checks for the edited entity. Both must be true for
    /// DismissSelectionState or a tap on another entity to confirm instead of cancel.
    /// isSafePlacement is only computed for BYO coasters and is otherwise set to true.
    /// </summary>
    bool isValidPlacement = false;
    bool isSafePlacement = false;
    /// <summary>
    /// True while a finger is dragging the current entity. It blocks taps, holds and new edits,
    /// makes CheckForValidityChange return early, and is cleared on single-touch end, multi-touch
    /// end and cancel.
    /// </summary>
    bool movingParkEntity = false;
    /// <summary>
    /// Separates moving an entity that is already on the grid from placing a new one. When true,
    /// ApplyPlacement first removes the entity from its pre-edit tiles and confirm skips payment;
    /// when false, cancel disposes the entity instead of restoring it.
    /// </summary>
    bool editingExistingParkEntity = false;
    World worldObject = null;
    ParkEntity currentParkEntity = null;
    /// <summary>
    /// True when the new entity was restored from the card inventory box instead of created fresh.
    /// Confirm then removes it from the box instead of charging the wallet, ApplyPlacement sends no
    /// Place mission event, and coasters first load their saved track.
    /// </summary>
    bool buildingParkEntityFromBox = false;
    /// <summary>
    /// Once set by a reload request or application quit, HandleEvent ignores every later event.
    /// </summary>
    bool isReloadingOrQuitting = false;
    /// <summary>
    /// Guards input subscription so the input callbacks are added and removed at most once, however
    /// many states ask for them.
    /// </summary>
    bool eventsRegistered = false;
    /// <summary>
    /// Cell and rotation the entity had when editing started. Cancel restores them, confirm
    /// compares against them to decide whether coverage must be recomputed, and OnParkEntityRemoved
    /// uses them to clear the entity from the world tiles.
    /// </summary>
    Point beforeEditGridPosition = Point.zero;
    ParkConstants.RotationAngleMultiplier beforeEditRotation = ParkConstants.RotationAngleMultiplier.Rotated_0;
    /// <summary>
    /// State of a drag: startingPEGridPosition is the entity's cell when the drag began,
    /// currentGridDist the finger's whole-tile offset since then, peMoveInputStartPosition the
    /// ground point under the finger at start, and currentDistanceBetweenPEAndInput keeps the
    /// entity at the same offset from the finger while it moves.
    /// </summary>
    Point startingPEGridPosition = Point.zero;
    Point currentGridPosition = Point.zero;
    Point currentGridDist = Point.zero;
    Vector3 peMoveInputStartPosition = Vector3.zero;
    Vector3 currentDistanceBetweenPEAndInput = Vector3.zero;
    /// <summary>
    /// Screen position where a new entity should appear: the screen centre for button builds, the
    /// finger for drag builds. It is projected to the ground when creation completes.
    /// </summary>
    Vector2 buildParkEntityPosition = Vector2.zero;

    /// <summary>
    /// Existing decoration being replaced while the new entity is created asynchronously;
    /// OnCreateSwappedEntityDone reads it and clears it.
    /// </summary>
    ParkEntity parkEntityToSwap = null;

    /// <summary>
    /// Last snap or rotate tween, kept so Dispose can kill it.
    /// </summary>
    Tweener peTween = null;

    /// <summary>
    /// Set when the build button is pressed and cleared when a build or construction starts. While
    /// set, taps are ignored if the category view is open, and a tap on another entity does not
    /// interrupt placing a new coaster that is not yet open.
    /// </summary>
    bool inBuildMenu = false;
    bool inConstructionMode = false;
    bool inCoasterBuilderMode = false;
    bool isPreviewingCoasterBlueprint = false;
    bool inColorVariationMode = false;
    bool inScreenShotMode = false;
    bool isInBlueprintSelection = false;
    bool inTerraformMode = false;
    bool inDrawPathMode = false;
    bool inDrawFenceMode = false;
    bool currentlyPaintingPath = false;
    bool currentlyPaintingFence = false;
    /// <summary>
    /// Starts true; path and fence painting only happen while it is false. The path, grass and
    /// fence toggles and the terraform state clear it, and the camera toggle and a full reset set
    /// it again.
    /// </summary>
    bool paintingLocked = true;
    /// <summary>
    /// Screen point where a paint stroke started. It is painted once, on the first drag or on
    /// release, and then cleared, so pressing and lifting without moving still paints the pressed
    /// tile.
    /// </summary>
    Vector2? previousPaintingPosition = null;
    /// <summary>
    /// Tiles turned into path or back to grass during the current terraform session. They feed
    /// path-finding, coverage and the scenario path budget, and are cleared when the session is
    /// cancelled.
    /// </summary>
    public List<WorldBlock> addedPaths = new List<WorldBlock>();
    public List<WorldBlock> removedPaths = new List<WorldBlock>();
    /// <summary>
    /// Analytics flags for the terraform session; they decide which tool value is reported when the
    /// session is cancelled and are reset after that report.
    /// </summary>
    bool hasDoneTerraformingAction = false;
    bool hasDrawPath = false;
    bool hasDrawFence = false;

    /// <summary>
    /// isLoadingParkEntities is true while LoadParkEntities runs. LoadCoasterTracks waits each
    /// frame until shouldLoadCoasterTracks is true, and this class never sets it.
    /// </summary>
    public bool isLoadingParkEntities = false;
    public bool shouldLoadCoasterTracks = false;
    /// <summary>
    /// Number of load callbacks received, compared by LoadParkEntities with the number of entries
    /// that had database data.
    /// </summary>
    int loadedParkEntitiesCount = 0;
    /// <summary>
    /// Coasters met while loading, whose tracks are loaded afterwards by LoadCoasterTracks.
    /// </summary>
    List<ParkEntity> coastersToLoad = new List<ParkEntity>();
    /// <summary>
    /// Computed once per load; when true, every loaded entity with a CollectableBrick has its price
    /// reset to the default.
    /// </summary>
    bool shouldResetDefaultPrice = false;

    /// <summary>
    /// Long-press feedback widget, instantiated from the Resources prefab on the first hold over an
    /// entity and reused afterwards.
    /// </summary>
    GameObject inputFeedbackTimerObject = null;
    InputFeedbackTimer inputFeedbackTimer = null;
    private static readonly string LONGPRESS_FEEDBACK_WIDGET_RESOURCE_PATH = "UIElements/ImputFeedback_Timer";

    /// <summary>
    /// MainHUDView cached the first time a collector booth pays out, so the currency counters can
    /// be animated from the old value to the new one.
    /// </summary>
    MainHUDView mainHUDView = null;

    CoasterEditor coasterEditor = new CoasterEditor();

    /// <summary>
    /// Item locator state: entities sharing the selected identification name sorted by
    /// instanceNumber, the index of the shown one, and a flag that lets the locator analytics event
    /// be sent only once per selection.
    /// </summary>
    List<ParkEntity> itemsToLocate = null;
    int currentLocatedIndex = 0;
    bool canSendLocatorEvent = true;
    /// <summary>
    /// True from the start of a snap tween until it completes; WaitForSnapping polls it before
    /// reporting the new placement validity.
    /// </summary>
    bool isMoving = false;
    /// <summary>
    /// Set from the build command so the mini-games popup is reopened after the build is confirmed
    /// or cancelled; it is always cleared at the end of both.
    /// </summary>
    bool shouldReopenMiniGamePopup = false;

    /// <summary>
    /// In EditorMode, makes a tap or a drag over an entity put it straight into the box instead of
    /// starting a move, and keeps the edit-mode HUD from being re-added after each removal.
    /// </summary>
    public bool isFastTapOn = false;

    /// <summary>
    /// Event types passed to EventSystem on register and unregister; both calls must use the same
    /// array so every type is detached in Dispose.
    /// </summary>
    readonly Type[] eventsToListen = new Type[]{
        typeof(GameStateEvent),
        typeof(ParkEditorEvent),
        typeof(TerraformEditorEvent),
        typeof(CoasterBuildingEvent),
        typeof(UIEvent),
        typeof(ApplicationStateEvent)
    };

    /// <summary>
    /// Scenario parks subscribe to the scenario-end callback and get no expansion manager; other
    /// parks get one. Events are registered before ParkEditorLoaded is dispatched, paint settings
    /// are reset, and the mode starts at None. Input callbacks are not attached here; ParkEntered
    /// attaches them for the player's own park.
    /// </summary>
    public ParkEditor(World worldObject)
    {
        this.worldObject = worldObject;
        if (SystemManager.IsPlayingScenario()) {
            ScenarioManager.Instance.OnScenarioEnded += this.OnScenarioEnded;
        } else {
            parkExpansionManager = new ParkExpansionManager(worldObject);
        }
        EventSystem.Register(this, eventsToListen);        
        textureToPaint = ParkConstants.TileTextureType.Path;
        pathIDToPaint = 1;
        fenceIDToPaint = Fence.NO_FENCE;
        currentParkState = ParkState.None;
        EventSystem.Dispatch(GameStateEvent.ParkEditorLoaded);
    }

    public static ParkState GetCurrentParkState()
    {
        return currentParkState;
    }

    public bool IsReloadingOrQuitting {
        get { return isReloadingOrQuitting; }
    }

    /// <summary>
    /// Recreates the parent when it is missing; Unity's overloaded equality also treats a destroyed
    /// GameObject as null, so a destroyed parent is replaced too.
    /// </summary>
    private GameObject ParkEntitiesParent {
        get {
            if (parkEntitiesParent == null) {
                parkEntitiesParent = new GameObject();
            }
            return parkEntitiesParent;
        }
    }

    /// <summary>
    /// Detaches event and input callbacks before disposing the influence, coverage and coaster
    /// editor subsystems, then kills the running tween, disposes the expansion manager when one
    /// exists, and removes the scenario-end subscription, which C# treats as a no-op if it was
    /// never added.
    /// </summary>
    public void Dispose()
    {
        EventSystem.Unregister(this, eventsToListen);
        UnregisterInputEvents();
        InfluenceSystem.Instance.Dispose();
        CoverageSystem.Destroy();
        currentParkEntity = null;
        worldObject = null;
        parkEntitiesParent = null;
        coasterEditor.Dispose();
        coasterEditor = null;
        if (peTween != null) {
            peTween.Kill();
            peTween = null;
        }
        if (parkExpansionManager != null) {
            parkExpansionManager.Dispose();
            parkExpansionManager = null;
        }
        ScenarioManager.Instance.OnScenarioEnded -= this.OnScenarioEnded;
    }

    /// <summary>
    /// The guard prevents double subscription, which would make every handler run twice per touch.
    /// A 3D tap goes to OnHoldHandler, so it behaves like a completed hold.
    /// </summary>
    private void RegisterInputEvents()
    {
        if (!eventsRegistered) {
            eventsRegistered = true;
            InputSystem.onScreenInput += this.OnScreenInputHandler;
            InputSystem.onSingleTouchEnded += this.OnSingleTouchEndedHandler;
            InputSystem.onTap += this.OnTapHandler;
            InputSystem.on3DTap += this.OnHoldHandler;
            InputSystem.onHoldStarted += this.OnHoldStarted;
            InputSystem.onHoldEnded += this.OnHoldEnded;
            InputSystem.onHold += this.OnHoldHandler;
            InputSystem.onDrag += this.OnDragHandler;
            InputSystem.onMultiTouchEnded += this.OnMultiTouchEnded;
        }
    }

    private void UnregisterInputEvents()
    {
        if (eventsRegistered) {
            eventsRegistered = false;
            // Screen Input
            InputSystem.onScreenInput -= this.OnScreenInputHandler;

            // Single Touch Inputs
            InputSystem.onSingleTouchEnded -= this.OnSingleTouchEndedHandler;

            // Tap
            InputSystem.onTap -= this.OnTapHandler;

            // Hold Inputs
            InputSystem.on3DTap -= this.OnHoldHandler;
            InputSystem.onHoldStarted -= this.OnHoldStarted;
            InputSystem.onHoldEnded -= this.OnHoldEnded;
            InputSystem.onHold -= this.OnHoldHandler;

            // Drag Inputs
            InputSystem.onDrag -= this.OnDragHandler;

            // Multi Touch
            InputSystem.onMultiTouchEnded -= this.OnMultiTouchEnded;
        }
    }

    /// <summary>
    /// When forced, rebuilds the path-finding blocks and connections synchronously first so the
    /// coroutine checks against fresh paths. Any running check is stopped, and rebuilds the ground
    /// mesh if it had promised to, before the new one starts, so at most one check runs.
    /// </summary>
    private void StartCheckParkEntitiesConnections(bool forceRecalculatePath, bool updateCombinedGroundMesh)
    {
        if (forceRecalculatePath && worldObject != null) {
            worldObject.FindAllPathFindingBlocks();
            worldObject.RecalculatePathConnections();
        }
        StopCheckParkEntitiesConnections();
        checkParkEntitiesConnectionsCoroutine = CheckParkEntitiesConnections(updateCombinedGroundMesh);
        lastUpdateCombinedGroundMeshValue = updateCombinedGroundMesh;
        CoroutineRunner.RunCoroutine(checkParkEntitiesConnectionsCoroutine);
    }

    /// <summary>
    /// Stopping a check that promised a ground-mesh rebuild does that rebuild here, so cancelling
    /// it never skips the mesh update.
    /// </summary>
    private void StopCheckParkEntitiesConnections()
    {
        if (checkParkEntitiesConnectionsCoroutine != null)
        {
            CoroutineRunner.StopCoroutine(checkParkEntitiesConnectionsCoroutine);
            checkParkEntitiesConnectionsCoroutine = null;
            if (lastUpdateCombinedGroundMeshValue)
            {
                worldObject.UpdateCombinedGroundMesh();
            }
        }
    }

    /// <summary>
    /// Checks each entity's connection to a path, four per frame. The yield happens when i is a
    /// multiple of 4, including 0, so it waits one frame before the first check; with 10 entities
    /// it yields before the checks at 0, 4 and 8. Afterwards it may rebuild the ground mesh and,
    /// outside a friend's park, dispatches ParkChanged asking for a server save but no world save.
    /// </summary>
    IEnumerator CheckParkEntitiesConnections(bool updateCombinedGroundMesh)
    {
        List<ParkEntity> parkEntities = ParkManager.currentPark.GetParkEntities();
        if (parkEntities != null) {
            int parkEntitiesCount = parkEntities.Count;
            for (int i = 0; i < parkEntitiesCount; i++) {
                if (i % 4 == 0) {
                    yield return null;
                }
                parkEntities[i].CheckConnectionToPath(worldObject, true, true, true);
            }
            if (updateCombinedGroundMesh) {
                worldObject.UpdateCombinedGroundMesh();
            }
            if (!SystemManager.IsVisitingFriendPark()) {
                ParkChangedEventParameter parkChangedEventParameter = new ParkChangedEventParameter(){
                    parkEntiyChanged = null,
                    shouldCauseServerSave = true,
                    shouldSaveWorld = false
                };
                EventSystem.Dispatch(ParkEditorEvent.ParkChanged, parkChangedEventParameter);
            }
            checkParkEntitiesConnectionsCoroutine = null;
        }
    }

    /// <summary>
    /// Entry point for every registered event. Nothing runs once a reload or quit has begun. Each
    /// event family is matched by type and then by value, and values without a case are ignored.
    /// </summary>
    public void HandleEvent(IComparable gameEvent, object data)
    {
        if (isReloadingOrQuitting)
        {
            return;
        }
        if (gameEvent is GameStateEvent)
        {
            switch ((GameStateEvent) gameEvent)
            {
                // A friend's park gets a fresh view-only HUD and no input callbacks; the player's
                // own park gets the full HUD, the locator and management views, and input
                // registration.
                case GameStateEvent.ParkEntered:
                    currentParkState = ParkState.RegularMode;
                    DeactivateInputFeedbacKTimer();
                    ViewManager vm = ViewManager.Instance;
                    if (SystemManager.IsVisitingFriendPark()) {
                        vm.RemoveAllViews(true);
                        vm.AddView(ViewEnum.TopBarView, null);
                        vm.AddView(ViewEnum.VisitingFriendMainHUDView, null);
                        VisitingGiftManager.Instance.UpdateUI();
                    } else {
                        vm.AddView(ViewEnum.MainHUDView, null);
                        vm.AddView(ViewEnum.ParkSelectionMenuView, null);
                        vm.AddView(ViewEnum.ItemLocatorView, null);
                        vm.AddView(ViewEnum.ManagementInfoView,null);
                        vm.AddView(ViewEnum.QuitParkGhostView,null);
                        RegisterInputEvents();
                    }
                    break;
                // Clears every mode flag and the selection. data goes through
                // UnselectCurrentParkEntity to CloseInfoPanelView, where a true bool keeps the
                // coaster cash offer open; confirm dispatches this event with its isNewCoaster
                // value.
                case GameStateEvent.NormalGameState:
                    ResetAllFlagsAndReferences(data);

                    break;
                // Terraforming opens with path painting unlocked. In RegularMode the selection is
                // cleared and props are hidden first.
                case GameStateEvent.TerraformEditorState:
                    inTerraformMode = true;
                    inDrawPathMode = true;
                    paintingLocked = false;
                    inDrawFenceMode = false;
                    textureToPaint = ParkConstants.TileTextureType.Path;
                    if (currentParkState == ParkState.RegularMode)
                    {
                        UnselectCurrentParkEntity();
                        worldObject.SetPropsVisibility(false);
                    }
                    ViewManager.Instance.AddView(ViewEnum.TerraformToolSelectionView,null);
                    break;
                // Heatmaps detach input and drop the selection reference, then tint expansions and
                // surroundings with the view's colour; quitting reverses both and re-adds the
                // management view.
                case GameStateEvent.HeatmapsState:
                    currentParkState = ParkState.HeatmapMode;
                    DeactivateInputFeedbacKTimer();
                    UnregisterInputEvents();
                    currentParkEntity = null;
                    Color tintingColor = HeatmapsView.GetViewTintingColor();
                    if (parkExpansionManager != null) {
                        parkExpansionManager.TintParkExpansions(tintingColor);
                    }
                    ParkManager.currentPark.TintParkSurroundings(tintingColor);
                break;
                case GameStateEvent.QuitHeatmapsState:
                    currentParkState = ParkState.RegularMode;
                    RegisterInputEvents();
                    if (parkExpansionManager != null) {
                        parkExpansionManager.RemoveParkExpansionsTint();
                    }
                    ParkManager.currentPark.RemoveParkSurroundingsTint();
                    ViewManager.Instance.AddView(ViewEnum.ManagementInfoView,null);
                break;
                // Entering the coaster builder tints the surroundings and shows the under-path
                // marking on every entity; the list is null-checked because the park can have
                // none.
                case GameStateEvent.CoasterBuildingState:
                    currentParkState = ParkState.CoasterEditorMode;
                    DeactivateInputFeedbacKTimer();
                    Color coasterTintingColor = CoasterBuildingView.GetViewTintingColor();
                    if (parkExpansionManager != null) {
                        parkExpansionManager.TintParkExpansions(coasterTintingColor);
                    }
                    ParkManager.currentPark.TintParkSurroundings(coasterTintingColor);
                    List<ParkEntity> coasters = ParkManager.currentPark.GetParkEntities();
                    if (coasters != null) {
                        coasterEditor.ShowUnderPathOnAllEntities(coasters);
                    }
                break;
                // Leaving the coaster builder resets all flags and the selection before removing
                // the tint.
                case GameStateEvent.QuitCoasterBuildingState:
                    currentParkState = ParkState.RegularMode;
                    ResetAllFlagsAndReferences();
                    if (parkExpansionManager != null) {
                        parkExpansionManager.RemoveParkExpansionsTint();
                    }
                    ParkManager.currentPark.RemoveParkSurroundingsTint();
                break;
                case GameStateEvent.OpenParkEntityEditorHUDView:
                    OpenParkEntityEditorHUDView(buildParkEntityType);
                break;
                // data may be null (no rebuild, no mesh update), a
                // CheckParkEntitiesConnectionsEventParameter, or a bare bool that only sets
                // forceRecalculatePath. For example, dispatching with true rebuilds the paths but
                // leaves the ground mesh alone.
                case GameStateEvent.CheckParkEntitiesConnections:
                    bool forceRecalculatePath = false;
                    bool updateCombinedGroundMesh = false;
                    if (data != null)
                    {
                        if (data is CheckParkEntitiesConnectionsEventParameter)
                        {
                            CheckParkEntitiesConnectionsEventParameter checkParkEntitiesConnectionsEventParameter = (CheckParkEntitiesConnectionsEventParameter) data;
                            forceRecalculatePath = checkParkEntitiesConnectionsEventParameter.forceRecalculatePath;
                            updateCombinedGroundMesh = checkParkEntitiesConnectionsEventParameter.updateCombinedGroundMesh;
                        }
                        else
                        {
                            forceRecalculatePath = (bool) data;
                        }
                    }
                    StartCheckParkEntitiesConnections(forceRecalculatePath, updateCombinedGroundMesh);
                break;
                // Leaves the coaster builder (from run-test mode or directly) and removes the edit
                // HUD before setting isReloadingOrQuitting, which makes HandleEvent ignore every
                // later event, then asks for the reload.
                case GameStateEvent.ReloadParkRequested:
                    currentParkState = ParkState.None;
                    DeactivateInputFeedbacKTimer();
                    if (inCoasterBuilderMode)
                    {
                        if (coasterEditor.InCoasterRunTestMode)
                        {
                            coasterEditor.ExitRunTestModeToMainHUD();
                        }
                        else
                        {
                            coasterEditor.ExitCoasterBuilderMode();
                        }
                    }
                    ViewManager.Instance.RemoveView(ViewEnum.EditModeHUDView);
                    isReloadingOrQuitting = true;
                    EventSystem.Dispatch(GameStateEvent.ShouldReloadPark);
                break;
                // Colour variation and blueprint selection centre the camera on the selected
                // entity; their flags make taps and holds ignored until the matching quit event.
                case GameStateEvent.ColorVariationState:
                    FocusSelectedEntity();
                    inColorVariationMode = true;
                break;
                case GameStateEvent.QuitColorVariationState:
                    inColorVariationMode = false;
                break;
                case GameStateEvent.BlueprintSelectionState:
                    FocusSelectedEntity();
                    isInBlueprintSelection = true;
                break;
                case GameStateEvent.QuitBlueprintSelectionState:
                    isInBlueprintSelection = false;
                break;
                // The track reset is deferred one frame through ResetCoasterTrack.
                case GameStateEvent.ResetCoasterTrack:
                    CoroutineRunner.RunCoroutine(ResetCoasterTrack(currentParkEntity));
                break;
                case GameStateEvent.ScreenShotState:
                    inScreenShotMode = true;
                break;
                case GameStateEvent.QuitScreenShotState:
                    inScreenShotMode = false;
                break;
                // Landmark modes drop the current selection before switching; their quit events
                // only go back to RegularMode.
                case GameStateEvent.TradingFairLandmarkState:
                    UnselectCurrentParkEntity();
                    currentParkState = ParkState.FairLandmarkMode;
                break;
                case GameStateEvent.QuitTradingFairLandmarkState:
                    currentParkState = ParkState.RegularMode;
                break;
                case GameStateEvent.HeliportLandmarkState:
                    UnselectCurrentParkEntity();
                    currentParkState = ParkState.HeliportLandmarkMode;
                break;
                case GameStateEvent.QuitHeliportLandmarkState:
                    currentParkState = ParkState.RegularMode;
                break;
                case GameStateEvent.CasinoLandmarkState:
                    UnselectCurrentParkEntity();
                    currentParkState = ParkState.CasinoLandmarkMode;
                break;
                case GameStateEvent.QuitCasinoLandmarkState:
                    currentParkState = ParkState.RegularMode;
                break;
                // Edit mode tints the surroundings, asks the UI to clean up, opens the edit-mode
                // HUD with this editor as its data, and reports the current game status to
                // analytics.
                case GameStateEvent.ParkEditorModeState:
                    currentParkState = ParkState.EditorMode;
                    DeactivateInputFeedbacKTimer();
                    Color tintingColor2 = EditModeHUDView.GetViewTintingColor();
                    if (parkExpansionManager != null) {
                        parkExpansionManager.TintParkExpansions(tintingColor2);
                    }
                    ParkManager.currentPark.TintParkSurroundings(tintingColor2);
                    EventSystem.Dispatch(GameStateEvent.CleanUIGameState);
                    ViewManager.Instance.AddView(ViewEnum.EditModeHUDView,this);
                    AnalyticsWrapper.SendEvent(AnalyticsConstants.ParkEditModeEnteredEventName, new Dictionary<string, object>(){
                        {"parkEditModeParkContext", SystemManager.Instance.CurrentGameStatus.ToString()}
                    }, false);
                break;
                // Leaving edit mode requests a server save, turns visualizing mode off on every
                // entity, removes the tint, and dispatches a connection check that rebuilds the
                // ground mesh; seasonal content is re-enabled only in the main park.
                case GameStateEvent.QuitParkEditorModeState:
                    currentParkState = ParkState.RegularMode;
                    DeactivateInputFeedbacKTimer();
                    SocialPlatformsManager.Instance.DoServerSave();
                    List<ParkEntity> allEntities = ParkManager.currentPark.GetParkEntities();
                    if (allEntities != null) {
                        foreach (ParkEntity entity in allEntities) {
                            entity.SetVisualizingMode(false);
                        }
                    }
                    if (parkExpansionManager != null) {
                        parkExpansionManager.RemoveParkExpansionsTint();
                    }
                    ParkManager.currentPark.RemoveParkSurroundingsTint();
                    CheckParkEntitiesConnectionsEventParameter checkParkEntitiesConnectionsEventParameter2 = new CheckParkEntitiesConnectionsEventParameter();
                    checkParkEntitiesConnectionsEventParameter2.forceRecalculatePath = false;
                    checkParkEntitiesConnectionsEventParameter2.updateCombinedGroundMesh = true;
                    if (SystemManager.Instance.CurrentGameStatus == GameStatus.MainPark) {
                        EventSystem.Dispatch(SeasonalEvent.EnableSeasonal);
                    }
                    EventSystem.Dispatch(GameStateEvent.CheckParkEntitiesConnections, checkParkEntitiesConnectionsEventParameter2);
                    worldObject.PlacePathProps();
                    AchievementManager.Instance.UpdateAverageDecorationData();
                break;
                // Dismissing the selection during construction confirms when both placement checks
                // passed and cancels otherwise.
                case GameStateEvent.DismissSelectionState:
                    if (inConstructionMode && currentParkEntity != null) {
                        if (isValidPlacement && isSafePlacement) {
                            OnParkEntityEditionConfirmed();
                        } else {
                            OnParkEntityEditionCanceled();
                        }
                    }
                    break;
                // Mini-games detach input while they run and reattach it when they end.
                case GameStateEvent.MiniGameState:
                    UnregisterInputEvents();
                    break;
                case GameStateEvent.QuitMiniGameState:
                    RegisterInputEvents();
                    break;
                // The scenario-end screenshot detaches input and removes the HUD panels and the
                // info panel.
                case GameStateEvent.ScenarioEndScreenshotState:
                    UnregisterInputEvents();
                    ViewManager vmg = ViewManager.Instance;
                    vmg.RemoveView(ViewEnum.ParkSelectionMenuView);
                    vmg.RemoveView(ViewEnum.QuitParkGhostView);
                    vmg.RemoveView(ViewEnum.ManagementInfoView);
                    CloseInfoPanelView();
                    break;
            }
        }
        else if (gameEvent is ApplicationStateEvent)
        {
            // On quit, the coaster builder is exited the same way as on reload, then all later
            // events are ignored.
            if ((ApplicationStateEvent) gameEvent == ApplicationStateEvent.ApplicationQuit) {
                if (inCoasterBuilderMode)
                {
                    if (coasterEditor.InCoasterRunTestMode)
                    {
                        coasterEditor.ExitRunTestModeToMainHUD();
                    }
                    else
                    {
                        coasterEditor.ExitCoasterBuilderMode();
                    }
                }
                isReloadingOrQuitting = true;
            }
        }
        else if (gameEvent is ParkEditorEvent)
        {
            ViewManager viewManager = ViewManager.Instance;
            switch ((ParkEditorEvent) gameEvent)
            {
                // The entity limit is checked before inBuildMenu is cleared, so reaching the limit
                // leaves the build-menu flag set. A button build starts at the screen centre and
                // takes its mini-games reopen flag from the command.
                case ParkEditorEvent.BuildingNewParkEntity:
                    if (IsAtParkEntityLimit()) {
                        return;
                    }
                    inBuildMenu = false;
                    if (data == null || !(data is BuildingNewParkEntityCommandStruct)) {
                        return;
                    }
                    BuildingNewParkEntityCommandStruct buildingNewParkEntityCommandStruct = (BuildingNewParkEntityCommandStruct) data;
                    shouldReopenMiniGamePopup = buildingNewParkEntityCommandStruct.shouldReopenMiniGamePopup;
                    StartBuildParkEntity(buildingNewParkEntityCommandStruct.parkEntityData, new Vector2(Screen.width/2,Screen.height/2),false);
                break;
                // A drag build starts under the finger and never reopens the mini-games popup.
                case ParkEditorEvent.DragBuildingNewParkEntity:
                    if (IsAtParkEntityLimit()) {
                        return;
                    }
                    if (data == null || !(data is DragBuildingNewParkEntityCommandStruct)) {
                        return;
                    }
                    DragBuildingNewParkEntityCommandStruct dragBuildingNewParkEntityCommandStruct = (DragBuildingNewParkEntityCommandStruct) data;
                    shouldReopenMiniGamePopup = false;
                    StartBuildParkEntity(dragBuildingNewParkEntityCommandStruct.parkEntityData, dragBuildingNewParkEntityCommandStruct.pos,true);
                break;
                case ParkEditorEvent.ConfirmButtonPressed:
                    OnParkEntityEditionConfirmed();
                break;
                case ParkEditorEvent.CancelButtonPressed:
                    OnParkEntityEditionCanceled();
                break;
                // Confirms the current entity without restoring the normal views, then starts
                // another copy of the same card at the screen centre.
                case ParkEditorEvent.BuildMoreButtonPressed:
                    if (data == null || !(data is BaseCardData)) {
                        return;
                    }
                    BuildMoreParkEntity((BaseCardData)data, new Vector2(Screen.width/2,Screen.height/2));
                break;
                case ParkEditorEvent.BuyMoreButtonPressed:
                    if (data == null || !(data is BaseCardData)) {
                        return;
                    }
                    BuyMoreParkEntity((BaseCardData)data);
                break;
                case ParkEditorEvent.RotateButtonPressed:
                    RotateCurrentParkEntity();
                break;
                // Construction started from the UI keeps the blueprint-preview flag, and boxing is
                // only offered when no blueprint is being previewed.
                case ParkEditorEvent.BeginConstructionOnParkEntity:
                    if (data is ParkEntityConstructionEventParamter) {
                        inBuildMenu = false;
                        ParkEntityConstructionEventParamter OnParkEditorModeBeginConstructionOnParkEntityParams = (ParkEntityConstructionEventParamter) data;
                        currentParkEntity = OnParkEditorModeBeginConstructionOnParkEntityParams.parkEntityUnderConstruction;
                        isPreviewingCoasterBlueprint = OnParkEditorModeBeginConstructionOnParkEntityParams.isPreviewingCoasterBlueprint;
                        StartConstructionMode(!OnParkEditorModeBeginConstructionOnParkEntityParams.isPreviewingCoasterBlueprint);
                    }
                break;
                // Delete puts the entity back in the box (sell is false) and sends a store event
                // with storeItemSell false; Sell refunds the entity's value to the wallet instead.
                case ParkEditorEvent.DeleteButtonPressed:
                    if (currentParkEntity != null) {
                        AnalyticsWrapper.SendEvent(AnalyticsConstants.StoreItemEventName, new Dictionary<string, object>(){
                            {"storeItemId", currentParkEntity.parkEntityData.identificationName},
                            {"storeItemSell", false},
                            {"storeItemParkContext", SystemManager.Instance.CurrentGameStatus.ToString()}
                        }, false);
                    }
                    OnParkEntityRemoved(true, false, false);
                break;
                case ParkEditorEvent.SellButtonPressed:
                    if (currentParkEntity != null) {
                        AnalyticsWrapper.SendEvent(AnalyticsConstants.StoreItemEventName, new Dictionary<string, object>(){
                            {"storeItemId", currentParkEntity.parkEntityData.identificationName},
                            {"storeItemSell", true},
                            {"storeItemParkContext", SystemManager.Instance.CurrentGameStatus.ToString()}
                        }, false);
                    }
                    OnParkEntityRemoved(true, false, true);
                break;
                // Leaves construction and repairs a broken entity before entering the coaster
                // builder; the builder's own result decides inCoasterBuilderMode.
                case ParkEditorEvent.CoasterBuilderEnter:
                    currentParkState = ParkState.CoasterEditorMode;
                    DeactivateInputFeedbacKTimer();
                    inConstructionMode = false;
                    if (currentParkEntity == null || currentParkEntity.construction == null) {
                        return;
                    }
                    BreakableBrick breakableBrick = currentParkEntity.construction.GetBrick<BreakableBrick>();
                    if (breakableBrick != null && breakableBrick.IsBroken) {
                        breakableBrick.Repair();
                    }
                    inCoasterBuilderMode = coasterEditor.EnterCoasterBuilderMode(currentParkEntity, ParkEntitiesParent, worldObject);
                break;
                // Upgrade effects run in a coroutine because they wait on the influence system and
                // on a timed delay.
                case ParkEditorEvent.CardUpgraded:
                    if (data is OwnedCard.CardUpgradedEventCommandStruct) {
                        CoroutineRunner.RunCoroutine(OnCardUpgraded(((OwnedCard.CardUpgradedEventCommandStruct)data).cardData));
                    }
                break;
                // Selecting from elsewhere replaces the current selection and fills the locator.
                // The thought-bubble call runs for any data, including non-entities.
                case ParkEditorEvent.ParkEntitySelected:
                    if (data is ParkEntity) {
                        UnselectCurrentParkEntity();
                        currentParkEntity = (ParkEntity)data;
                        StartItemLocatorSelection(currentParkEntity.parkEntityData.identificationName, false);
                    }
                PeepsThoughtsDisplayManager.Instance.OnThoughtBubblesViewTapped();
                break;
                // data carries the old and new card data as a two-element object array, in that
                // order.
                case ParkEditorEvent.SwapEntity:
                    if (data is object[]) {
                        BaseCardData OldEntity = (BaseCardData)((object[])data)[0];
                        BaseCardData NewEntity = (BaseCardData)((object[])data)[1];
                        StartSwapEntity(OldEntity, NewEntity);
                    }
                break;
            }
        } else if (gameEvent is TerraformEditorEvent) {
            switch ((TerraformEditorEvent) gameEvent)
            {
                // Cancelling terraforming restores the views for the current mode, then commits
                // the painted tiles to path-finding, connections and coverage before clearing both
                // lists. With a path and a fence drawn the analytics value is the combined one;
                // with only a fence drawn it is the fence value.
                case TerraformEditorEvent.CancelButtonPressed:
                    inDrawPathMode = false;
                    inTerraformMode = false;
                    inDrawFenceMode = false;
                    EventSystem.Dispatch(ParkEditorEvent.PaintingPathEnded);
                    EventSystem.Dispatch(ParkEditorEvent.PaintingFenceEnded);
                    ViewManager viewManagerAtCancelButton = ViewManager.Instance;
                    if (currentParkState == ParkState.RegularMode) {
                        viewManagerAtCancelButton.AddView(ViewEnum.ParkSelectionMenuView, null);
                        viewManagerAtCancelButton.AddView(ViewEnum.QuitParkGhostView, null);
                        viewManagerAtCancelButton.AddView(ViewEnum.ManagementInfoView, null);
                        worldObject.PlacePathProps();
                    } else if (currentParkState == ParkState.EditorMode) {
                        viewManagerAtCancelButton.AddView(ViewEnum.EditModeHUDView, null);
                    }
                    EventSystem.Dispatch(GameStateEvent.CheckParkEntitiesConnections);
                    EventSystem.Dispatch(GameStateEvent.NormalGameState);
                    worldObject.UpdatePathFindingBlocks(addedPaths, removedPaths);
                    worldObject.RecalculatePathConnections();
                    CoverageSystem.Instance().UpdateCoverageOnTerraforming(addedPaths, removedPaths);
                    addedPaths.Clear();
                    removedPaths.Clear();
                    CoverageSystem.Instance().SetCoverageDirty();
                    if (hasDoneTerraformingAction) {
                        hasDoneTerraformingAction = false;
                        string terraformingToolUsed = hasDrawPath && hasDrawFence ? PathFenceParameter : (hasDrawPath ? PathParameter : FenceParameter);
                        AnalyticsWrapper.SendEvent(AnalyticsConstants.TerraformingMenuUsedEventName, new Dictionary<string, object>(){
                            {"terraformingTool", terraformingToolUsed},
                            {"terraformingParkContext", SystemManager.Instance.CurrentGameStatus.ToString()}
                        }, false);
                        hasDrawPath = false;
                        hasDrawFence = false;
                    }
                break;
                // The camera tool locks painting and ends both paint modes so drags move the
                // camera.
                case TerraformEditorEvent.CameraToggleOn:
                    paintingLocked = true;
                    inDrawPathMode = false;
                    inDrawFenceMode = false;
                    EventSystem.Dispatch(ParkEditorEvent.PaintingPathEnded);
                    EventSystem.Dispatch(ParkEditorEvent.PaintingFenceEnded);
                break;
                // With null data the path style falls back to 1, an int selects that style, and
                // any other type keeps the previous style.
                case TerraformEditorEvent.PaintPathToggleOn:
                    paintingLocked = false;
                    inDrawPathMode = true;
                    inDrawFenceMode = false;
                    textureToPaint = ParkConstants.TileTextureType.Path;
                    if (data == null) {
                        pathIDToPaint = 1;
                    }
                    else if (data is int) {
                        pathIDToPaint = (int)data;
                    }
                    EventSystem.Dispatch(ParkEditorEvent.PaintingFenceEnded);
                    EventSystem.Dispatch(ParkEditorEvent.PaintingPathStart);
                break;
                case TerraformEditorEvent.PaintGrassToggleOn:
                    paintingLocked = false;
                    inDrawPathMode = true;
                    inDrawFenceMode = false;
                    textureToPaint = ParkConstants.TileTextureType.Grass;
                    EventSystem.Dispatch(ParkEditorEvent.PaintingFenceEnded);
                    EventSystem.Dispatch(ParkEditorEvent.PaintingPathStart);
                break;
                // With null data the fence id becomes no fence, which the fence tool then paints;
                // an int selects that fence.
                case TerraformEditorEvent.FenceToggleOn:
                    paintingLocked = false;
                    inDrawFenceMode = true;
                    inDrawPathMode = false;
                    if (data == null) {
                        fenceIDToPaint = Fence.NO_FENCE;
                    }
                    else if (data is int) {
                        fenceIDToPaint = (int)data;
                    }
                    EventSystem.Dispatch(ParkEditorEvent.PaintingPathEnded);
                    EventSystem.Dispatch(ParkEditorEvent.PaintingFenceStarted);
                break;
            }
        } else if (gameEvent is CoasterBuildingEvent) {
            switch ((CoasterBuildingEvent) gameEvent)
            {
                // The local flag is cleared before the coaster editor exits, whichever way the
                // builder is left.
                case CoasterBuildingEvent.ExitCoasterBuilder:
                    inCoasterBuilderMode = false;
                    coasterEditor.ExitCoasterBuilderMode();
                break;
                case CoasterBuildingEvent.ExitCoasterBuilderFromRunTestMode:
                    inCoasterBuilderMode = false;
                    coasterEditor.ExitRunTestModeToMainHUD();
                break;
            }
        }
        else if (gameEvent is UIEvent)
        {
            // Prevent wonky camera movements after closing a pop-up by spamming the UI button !
            InputSystem.ClearPendingHoldInput();

            switch ((UIEvent) gameEvent)
            {
                // Opening the build menu cancels any construction without restoring the HUD views,
                // then clears the selection.
                case UIEvent.BuildButtonPressed:
                    inBuildMenu = true;
                    if (inConstructionMode) {
                        OnParkEntityEditionCanceled(false);
                    }
                    UnselectCurrentParkEntity();
                break;
                // Finance replaces the management panel with the info-only HUD and opens the
                // finance view.
                case UIEvent.FinanceButtonPressed:
                    ViewManager viewManager2 = ViewManager.Instance;
                    viewManager2.RemoveView(ViewEnum.ManagementInfoView);
                    viewManager2.AddView(ViewEnum.MainHUDView, MainHUDView.UpdateViewCommand.ChangeToOnlyInfoUIView);
                    viewManager2.AddView(ViewEnum.ParkSelectionMenuView);
                    viewManager2.AddView(ViewEnum.FinanceView);
                break;
                case UIEvent.MainHUDUIButtonPressed:
                    UnselectCurrentParkEntity();
                break;
                // A locator string starts a selection that also focuses the camera; a bool moves
                // to the next (true) or previous (false) located item.
                case UIEvent.ItemsLocatorPressed:
                    if (data is string) {
                        StartItemLocatorSelection((string)data, true);
                    }
                break;
                case UIEvent.ItemsLocatorArrowPressed:
                    if (data is bool) {
                        LoopThroughLocatedItems((bool)data);
                    }
                break;
            }
        }
    }

    /// <summary>
    /// Waits one frame, updates influence with the upgraded card and waits until that update
    /// finishes, applies the upgrade to the park, then waits three seconds before playing the
    /// upgrade effect on every entity of that card or, for coaster cards, of the same coaster type,
    /// eight per frame. Last, if the influence range changed, area visuals are refreshed five per
    /// frame.
    /// </summary>
    IEnumerator OnCardUpgraded(OwnedCard cardData)
    {
        yield return null;
        InfluenceSystem.Instance.UpdateWithUpgradedCard(cardData);
        while (InfluenceSystem.Instance.isUpdatingAfterUpgrade)
        {
            yield return null;
        }
        ParkManager.currentPark.OnCardUpgrade(cardData);

        yield return new WaitForSeconds(3f); // PROD wait, wait for stats users to see new number

        List<ParkEntity> parkEntities = ParkManager.currentPark.GetParkEntities();
        if (parkEntities != null) {
            int count = parkEntities.Count;
            for (int i = 0; i < count; ++i) {
                ParkEntity parkEntity = parkEntities[i];
                if (parkEntity != null && parkEntity.construction != null) {
                    BasicBrick basicBrick = parkEntity.construction.GetBrick<BasicBrick>();
                    if ((basicBrick != null && basicBrick.data != null && basicBrick.data.identificationName == cardData.entityData.identificationName)
                        || (basicBrick != null && basicBrick.data != null && cardData.entityData.GetCoasterType() != CoasterTypeEnum.None && basicBrick.data.GetCoasterType() == cardData.entityData.GetCoasterType())) {
                        parkEntity.PlayUpgradeVFX();
                    }
                }
                if (i != 0 && i % 8 == 0) yield return null;
            }
        }

        yield return null;
        if (ParkEntityIdentityHelper.DoesParkEntityDataInfluenceOthers(cardData.entityData))
        {
            // Range is read at the previous and the new level; visuals are only redrawn when they
            // differ, for example range 3 at level 2 against range 4 at level 3. Cards that are
            // neither influencers nor food courts keep both at 0 and skip the redraw.
            int oldRange = 0, newRange = 0;
            if (cardData.entityData is InfluenceablePEData) {
                ((InfluenceablePEData)cardData.entityData).Range(cardData.Level-1, out oldRange);
                ((InfluenceablePEData)cardData.entityData).Range(cardData.Level, out newRange);
            }
            else if (ParkEntityIdentityHelper.IsCardFoodCourt(cardData)) {
                ((RestoData)cardData.entityData).Range(cardData.Level-1, out oldRange);
                ((RestoData)cardData.entityData).Range(cardData.Level, out newRange);
            }
            if (oldRange != newRange)
            {
                List<ParkEntity> allUpgradedEntities = ParkManager.currentPark.GetParkEntitiesById(cardData.entityData.identificationName);
                if (allUpgradedEntities != null) {
                    for (int i = 0, n = allUpgradedEntities.Count; i < n; ++i) {
                        InfluenceBrick influenceBrick = allUpgradedEntities[i].construction.GetBrick<InfluenceBrick>();
                        if (influenceBrick != null)
                        {
                            influenceBrick.UpdateAreaOfInfluenceVisuals();
                        }
                        else
                        {
                            RestoBrick restoBrick = allUpgradedEntities[i].construction.GetBrick<RestoBrick>();
                            if (restoBrick != null)
                            {
                                restoBrick.UpdateAreaOfInfluenceVisuals();
                            }
                        }
                        if (i > 0 && i%5 == 0) yield return null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Creation callback for StartBuildParkEntity. A null entity is treated as a cancel press.
    /// Otherwise construction mode starts and the entity is placed on the ground cell under
    /// buildParkEntityPosition.
    /// </summary>
    private void OnCreateParkEntityDone(ParkEntity createdParkEntity)
    {
        if (createdParkEntity == null)
        {
            EventSystem.Dispatch(ParkEditorEvent.CancelButtonPressed);
        }
        else
        {
            currentParkEntity = createdParkEntity;
            inConstructionMode = true;
            Vector3 wsCoordinate = CameraUtils.ScreenToGround(buildParkEntityPosition);
            Point peSize = currentParkEntity.GetCurrentSizing();
            Point currentGridPos = CalculateGridPoint(wsCoordinate);

            // Only button builds are clamped into the world and, for 1x1 entities, moved off an
            // occupied cell; drag builds keep the cell under the finger.
            if (buildParkEntityType == ParkEntityBuildType.FromButton)
            {
                // Set PE on closest position that is available
                currentGridPos = ClampGridPoint(currentGridPos, peSize);
                if (peSize.x == 1 && peSize.y == 1) {
                    try {
                        ParkEntity obstructedParkEntity = worldObject[currentGridPos.x, currentGridPos.y].ParkEntity;
                        if (obstructedParkEntity != null) {
                            // A park entity is already on this tile: look for an empty tile next to its entrance,
                            // then for free tiles vertically, then horizontally
                            Nullable<Point> bestEntrancePoint = null;
                            WorldBlock entrance = obstructedParkEntity.GetEntrance();
                            if (entrance != null) {
                                WorldBlock emptyNeighbor = entrance.GetFirstEmptyNeighbour();
                                if (emptyNeighbor != null) {
                                    bestEntrancePoint = emptyNeighbor.index;
                                }
                            }
                            // Fallback scans the column first: offsets 1 to 4 below and then above
                            // the cell, since the loop stops before vertChecks. From (10,10) it
                            // tries (10,9), (10,11), (10,8) and so on; an occupied cell instead
                            // tries the empty neighbour of the obstructing entity's entrance.
                            if (!bestEntrancePoint.HasValue) {
                                Point checkedPoint = currentGridPos;
                                int vertChecks = 5;
                                for (int i = 1; i < vertChecks; i++) {
                                    checkedPoint.y = currentGridPos.y - i;
                                    if (worldObject.IsWithinWorld(checkedPoint)) {
                                        WorldBlock potentialEntrance = worldObject[checkedPoint.x, checkedPoint.y];
                                        if (potentialEntrance.ParkEntity == null) {
                                            bestEntrancePoint = potentialEntrance.index;
                                            break;
                                        } else {
                                            WorldBlock emptyNeighbor = entrance.GetFirstEmptyNeighbour();
                                            if (emptyNeighbor != null) {
                                                bestEntrancePoint = emptyNeighbor.index;
                                                break;
                                            }
                                        }
                                    }
                                    checkedPoint.y = currentGridPos.y + i;
                                    if (worldObject.IsWithinWorld(checkedPoint)) {
                                        WorldBlock potentialEntrance = worldObject[checkedPoint.x, checkedPoint.y];
                                        if (potentialEntrance.ParkEntity == null) {
                                            bestEntrancePoint = potentialEntrance.index;
                                            break;
                                        } else {
                                            WorldBlock emptyNeighbor = entrance.GetFirstEmptyNeighbour();
                                            if (emptyNeighbor != null) {
                                                bestEntrancePoint = emptyNeighbor.index;
                                                break;
                                            }
                                        }
                                    }
                                }
                                // If the column gives nothing, the row is scanned the same way,
                                // right before left: (11,10), (9,10), (12,10) and so on.
                                if (!bestEntrancePoint.HasValue) {
                                    checkedPoint = currentGridPos;
                                    for (int i = 1; i < vertChecks; i++) {
                                        checkedPoint.x = currentGridPos.x + i;
                                        if (worldObject.IsWithinWorld(checkedPoint)) {
                                            WorldBlock potentialEntrance = worldObject[checkedPoint.x, checkedPoint.y];
                                            if (potentialEntrance.ParkEntity == null) {
                                                bestEntrancePoint = potentialEntrance.index;
                                                break;
                                            } else {
                                                WorldBlock emptyNeighbor = entrance.GetFirstEmptyNeighbour();
                                                if (emptyNeighbor != null) {
                                                    bestEntrancePoint = emptyNeighbor.index;
                                                    break;
                                                }
                                            }
                                        }
                                        checkedPoint.x = currentGridPos.x - i;
                                        if (worldObject.IsWithinWorld(checkedPoint)) {
                                            WorldBlock potentialEntrance = worldObject[checkedPoint.x, checkedPoint.y];
                                            if (potentialEntrance.ParkEntity == null) {
                                                bestEntrancePoint = potentialEntrance.index;
                                                break;
                                            } else {
                                                WorldBlock emptyNeighbor = entrance.GetFirstEmptyNeighbour();
                                                if (emptyNeighbor != null) {
                                                    bestEntrancePoint = emptyNeighbor.index;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            if (bestEntrancePoint.HasValue) {
                                currentGridPos = bestEntrancePoint.Value;
                            }
                        }
                    } catch (Exception ) {} //out of tiles possibilities, just accept currentGridPos
                }
            }
            // The entity is positioned and given its grid cell but is not yet written into the
            // world grid; ApplyPlacement does that on confirm.
            Vector3 displacedWorldPosition = CalculatePlacementPosition(currentGridPos, peSize);
            currentParkEntity.gameObject.transform.position = displacedWorldPosition;
            currentGridPosition = currentGridPos;
            currentParkEntity.PositionInGrid = currentGridPosition;
            if (buildParkEntityType == ParkEntityBuildType.FromButton && peSize.x == 1 && peSize.y == 1) {
                FocusSelectedEntity();
            }
            currentParkEntity.StartedEditing();

            // The per-tile validity arrays let the entity tint each covered tile. Safety is only
            // checked for BYO coasters; for others the empty array and a true flag are passed.
            bool[][] affectedTilesValidity;
            isValidPlacement = worldObject.AreTilesAvailable(currentParkEntity, currentGridPosition, out affectedTilesValidity);
            bool[][] affectedTilesSafety = new bool[0][];
            bool shouldAlsoLoadCoasterTracks = false;
            if (currentParkEntity.parkEntityData is BYOCoasterData)
            {
                isSafePlacement = worldObject.AreSafeTilesAvailable(currentParkEntity, currentGridPosition, out affectedTilesSafety);
                shouldAlsoLoadCoasterTracks = true;
            }
            else
            {
                isSafePlacement = true;
            }
            currentParkEntity.ParkEntityMoved(affectedTilesValidity, affectedTilesSafety);
            // A coaster restored from the box must load its saved track before placement can
            // finish, so it goes through the loading coroutine; everything else finishes at once.
            if (shouldAlsoLoadCoasterTracks && buildingParkEntityFromBox)
            {
                CoroutineRunner.RunCoroutine(LoadCoasterTracksOnCreateParkEntity(wsCoordinate));
            }
            else
            {
                FinishCreatingParkEntity(wsCoordinate);
            }
        }
    }

    /// <summary>
    /// Tutorial drag steps finish their step instead of opening the editor HUD. A drag build enters
    /// the move state as if the finger had pressed the entity, and tells the input system the touch
    /// did not start on UI; a button build only updates ride highlighting. The build type is reset
    /// at the end.
    /// </summary>
    private void FinishCreatingParkEntity(Vector3 wsCoordinate)
    {
        if (currentParkEntity.parkEntityData is PropData) {
            EventSystem.Dispatch(TutorialEvent.Tutorial, "PropPlacing");
        }
        if (TutorialManager.Instance.IsInStep && (TutorialManager.Instance.currentTuto.triggerId == "DragMerryGoRound" || TutorialManager.Instance.currentTuto.triggerId == "DragCoaster" || TutorialManager.Instance.currentTuto.triggerId == "DragBurger" || TutorialManager.Instance.currentTuto.triggerId == "DragToilet")) {
            TutorialManager.Instance.FinishStep(false);
        } else {
            OpenParkEntityEditorHUDView(buildParkEntityType);
        }
        if (buildParkEntityType == ParkEntityBuildType.Dragging)
        {
            movingParkEntity = true;
            ForceEditionPositionInvalid();
            peMoveInputStartPosition = wsCoordinate;
            startingPEGridPosition = currentGridPosition;
            currentGridDist = new Point();
            currentDistanceBetweenPEAndInput = currentParkEntity.gameObject.transform.position - peMoveInputStartPosition;
            MoveParkEntityOffGround(false);
            InputSystem.ForceInputStartedOnUI(false, buildParkEntityPosition);
        }
        else
        {
            InfluenceSystem.Instance.UpdateHighlightedRides(currentParkEntity, currentGridPosition);
        }
        ShowAreaOfInfluenceAsynch(currentParkEntity);
        buildParkEntityType = ParkEntityBuildType.None;
    }

    /// <summary>
    /// Shows the transition view while the boxed coaster's track loads, polling the static
    /// areCoastersLoaded flag each frame before finishing placement.
    /// </summary>
    IEnumerator LoadCoasterTracksOnCreateParkEntity(Vector3 wsCoordinate)
    {
        ViewManager viewManager = ViewManager.Instance;
        viewManager.AddView(ViewEnum.TransitionMiniGameView, null);
        CoroutineRunner.RunCoroutine(CoasterLoader.LoadCoasterTrackFromBox(currentParkEntity, coasterEditor));
        while (!CoasterEditor.areCoastersLoaded) // Wait until the coaster is instantiated before going on with its placement
        {
            yield return null;
        }
        FinishCreatingParkEntity(wsCoordinate);
        viewManager.RemoveView(ViewEnum.TransitionMiniGameView);
    }

    /// <summary>
    /// Prefers a copy stored in the box when the inventory has one and both peeked results are
    /// non-null; otherwise creates a fresh entity. Both paths end in OnCreateParkEntityDone.
    /// Entertainers and one seasonal filter also fire a picture-frame unlock event for the card.
    /// </summary>
    private void StartBuildParkEntity(BaseCardData peData, Vector2 startPosition, bool fromDraggingInput)
    {
        if (fromDraggingInput)
        {
            buildParkEntityType = ParkEntityBuildType.Dragging;
        }
        else
        {
            buildParkEntityType = ParkEntityBuildType.FromButton;
        }
        buildParkEntityPosition = startPosition;
        CardInventory cardInventory = CardInventory.Instance;
        buildingParkEntityFromBox = false;
        if (cardInventory.GetParkEntityAmountAvailableFromBox(peData.identificationName) > 0){
            OwnedCard ownedCardData;
            ParkEntitySaveData parkEntitySaveDataFromBox = cardInventory.PeekParkEntityDataFromBox(peData.identificationName, out ownedCardData);
            if (parkEntitySaveDataFromBox != null && ownedCardData != null) {
                buildingParkEntityFromBox = true;
                ParkEntity.LoadDatafromSaveData(parkEntitySaveDataFromBox, ownedCardData.entityData, null, null,OnCreateParkEntityDone);
            }
            
        }
        if (!buildingParkEntityFromBox) {
            ParkEntity.CreateParkEntity((BaseCardData) peData,OnCreateParkEntityDone);
            if (peData is EntertainerData || peData.seasonal == FilterEnum.Barbie) {
                EventSystem.Dispatch(PictureFrameUnlockEvents.SpecificCard, peData.identificationName);
            }
        }

    }

    /// <summary>
    /// Copies the old entity's world position, cell and rotation, removes it from influence, world
    /// grid and park and disposes it, then adds, confirms and parents the new entity there. If
    /// either entity is null, the pending swap is dropped.
    /// </summary>
    private void OnCreateSwappedEntityDone(ParkEntity newParkEntity)
    {
        if (parkEntityToSwap == null || newParkEntity == null) {
            parkEntityToSwap = null;
            return;
        }
        Vector3 parkEntityToSwapPosition = parkEntityToSwap.gameObject.transform.position;
        Point gridPos = parkEntityToSwap.PositionInGrid;
        ParkConstants.RotationAngleMultiplier parkEntityToSwapRotation = parkEntityToSwap.GetRotation();
        InfluenceSystem.Instance.DeleteInfluenceAndCoverageData(parkEntityToSwap);
        worldObject.RemoveParkEntity(gridPos, parkEntityToSwapRotation, parkEntityToSwap);
        ParkManager.currentPark.RemoveEntity(parkEntityToSwap, true);
        parkEntityToSwap.Dispose(false);
        newParkEntity.gameObject.transform.position = parkEntityToSwapPosition;
        newParkEntity.PositionInGrid = gridPos;
        worldObject.AddParkEntity(gridPos , newParkEntity);
        ParkManager.currentPark.AddEntity(newParkEntity, true);
        
        newParkEntity.ConfirmedEdition(worldObject);
        newParkEntity.gameObject.transform.parent = ParkEntitiesParent.transform;
        // The rotation value times 90 gives the yaw, so a value of 2 turns the visuals by 180
        // degrees. The rotation is applied at once, without a tween, on top of the visuals'
        // current rotation.
        int degreesOfSteps = (int)parkEntityToSwapRotation * 90;
        newParkEntity.SetRotation(parkEntityToSwapRotation);
        Vector3 eulers = Quaternion.Euler(0f, degreesOfSteps, 0f).eulerAngles;
        newParkEntity.visualComponentsParent.transform.Rotate(eulers);

        InfluenceSystem.Instance.UpdateInfluenceAndCoverageData(newParkEntity);
        AchievementManager.Instance.UpdateAverageDecorationData();

        ParkChangedEventParameter parkeEventArgument = new ParkChangedEventParameter();
        parkeEventArgument.parkEntiyChanged = null;
        parkeEventArgument.shouldCauseServerSave = true;
        parkeEventArgument.shouldSaveWorld = false;
        EventSystem.Dispatch(ParkEditorEvent.ParkChanged, parkeEventArgument);
        parkEntityToSwap = null;
    }

    /// <summary>
    /// Only decorations are searched, and only the first one matching the old card is replaced.
    /// </summary>
    private void StartSwapEntity(BaseCardData OldEntity, BaseCardData NewEntity)
    {
        if (OldEntity != null && NewEntity != null) {
            List<ParkEntity> allParkEntities = ParkManager.currentPark.GetAllDecorations();
            if (allParkEntities != null) {
                for (int i = 0, n = allParkEntities.Count; i < n; i++) {
                    ParkEntity parkEntity = allParkEntities[i];
                    if (parkEntity != null && parkEntity.parkEntityData != null && parkEntity.parkEntityData.identificationName == OldEntity.identificationName) {
                        parkEntityToSwap = parkEntity;
                        ParkEntity.CreateParkEntity((BaseCardData) NewEntity,OnCreateSwappedEntityDone);
                        break;
                    }
                }
            }
        }
    }

    private void BuildMoreParkEntity(BaseCardData peData, Vector2 startPosition)
    {
        shouldReopenMiniGamePopup = false;
        OnParkEntityEditionConfirmed(false);
        StartBuildParkEntity(peData,startPosition,false);
    }

    private void BuyMoreParkEntity(BaseCardData entityData)
    {
        OnParkEntityEditionConfirmed(false);
        ParkEntityInfoView.ParkEntityDataInitializeInfo itemViewData = new ParkEntityInfoView.ParkEntityDataInitializeInfo() { cardData = entityData, allowUpgrade = false };
        ViewManager.Instance.AddView(ViewEnum.ParkEntityInfoView,itemViewData);
    }

    /// <summary>
    /// Updates the editor view when it is already open and adds it otherwise, passing the current
    /// validity and safety; a drag build hides the panel until the drop.
    /// </summary>
    private void OpenParkEntityEditorHUDView(ParkEntityBuildType buildType)
    {
        ParkEditorView.ParkEditorViewCommandObject command = new ParkEditorView.ParkEditorViewCommandObject()
        {
            type = ParkEditorView.ParkEditorViewCommand.CreatingNewParkEntity,
            placementValidity = isValidPlacement,
            placementSafety = isSafePlacement,
            parkEntity = currentParkEntity,
            shouldHidePanel = buildType == ParkEntityBuildType.Dragging
        };
        ViewManager vm = ViewManager.Instance;
        if (vm.IsActiveView(ViewEnum.ParkEditorView))
        {
            vm.UpdateView(ViewEnum.ParkEditorView, command);
        }
        else
        {
            vm.AddView(ViewEnum.ParkEditorView, command);
        }
    }

    /// <summary>
    /// Prepares an existing entity for editing: collects its cash, repairs it, stops any connection
    /// check, and records its cell and rotation as the pre-edit state with placement marked valid.
    /// A hold start hides the panel and reports the placement as invalid; a chained action skips
    /// the EntityBuildingState dispatch.
    /// </summary>
    private void StartConstructionMode(bool canBoxEntity, bool isChainedAction = false, bool isHoldingTouch = false)
    {
        buildingParkEntityFromBox = false;
        CollectableBrick collectableBrick = currentParkEntity.construction.GetBrick<CollectableBrick>();
        if (collectableBrick != null) {
            collectableBrick.CollectCash(true, false);
        }
        BreakableBrick breakableBrick = currentParkEntity.construction.GetBrick<BreakableBrick>();
        if (breakableBrick != null && breakableBrick.IsBroken) {
            breakableBrick.Repair();
        }
        StopCheckParkEntitiesConnections();
        inConstructionMode = true;
        editingExistingParkEntity = true;
        // The cell is derived from the transform rather than from PositionInGrid, using the
        // footprint-centre correction in CalculatePEGridPosition.
        currentGridPosition = CalculatePEGridPosition(currentParkEntity);
        beforeEditGridPosition = currentGridPosition;
        beforeEditRotation = currentParkEntity.GetRotation();
        isValidPlacement = true;
        isSafePlacement = true;
        InfluenceSystem.Instance.StartedEditingParkEntity(currentParkEntity, currentGridPosition);

        ParkEditorView.ParkEditorViewCommand parkEditorViewCommand;
        if (currentParkEntity.parkEntityData.cardType == CardTypeEnum.BYO)
        {
            parkEditorViewCommand = ParkEditorView.ParkEditorViewCommand.EditingExistingCoaster;
            // Coasters run the validity check before and after the view is opened.
            // CheckForValidityChange returns at once while movingParkEntity is set, which
            // StartParkEntityEdition sets before calling here, so only UI-started construction
            // gets the spline check at this point.
            CheckForValidityChange(true, true, currentParkEntity, false);
            currentParkEntity.construction.GetBrick<CoasterBrick>().EnableTrackVisuals(true);
        }
        else
        {
            parkEditorViewCommand = ParkEditorView.ParkEditorViewCommand.EditingExistingParkEntity;
        }

        ViewManager viewManager = ViewManager.Instance;
        ParkEditorView.ParkEditorViewCommandObject parkEditorData = new ParkEditorView.ParkEditorViewCommandObject()
        {
            type = parkEditorViewCommand,
            placementValidity = isValidPlacement && !isHoldingTouch,
            placementSafety = isSafePlacement && !isHoldingTouch,
            parkEntity = currentParkEntity,
            canBoxEntity = canBoxEntity,
            shouldHidePanel = isHoldingTouch
        };
        if (viewManager.IsActiveView(ViewEnum.ParkEditorView))
        {
            viewManager.UpdateView(ViewEnum.ParkEditorView, parkEditorData);
        }
        else
        {
            viewManager.AddView(ViewEnum.ParkEditorView, parkEditorData);
        }
        if (currentParkEntity.parkEntityData.cardType == CardTypeEnum.BYO) {
            CheckForValidityChange(true, true, currentParkEntity, false);
        }
        try {
            if (currentParkState == ParkState.RegularMode) {
                currentParkEntity.construction.GetBrick<BasicBrick>().StopHighlightAnimation();
            }
            currentParkEntity.StartedEditing();
        } catch (Exception){ // in case user goes too fast
        }
        if (!isChainedAction) {
            EventSystem.Dispatch(GameStateEvent.EntityBuildingState);
        }
    }

    /// <summary>
    /// The old footprint is removed with the pre-edit cell and rotation before the new one is
    /// added, so a rotated entity clears the right tiles. Place mission events fire only for new
    /// entities not taken from the box whose placing cost is above zero.
    /// </summary>
    private void ApplyPlacement()
    {
        if (editingExistingParkEntity) {
            worldObject.RemoveParkEntity(beforeEditGridPosition, beforeEditRotation, currentParkEntity);
        }
        worldObject.AddParkEntity(currentGridPosition, currentParkEntity);
        SnapParkEntityPosition();
        EventSystem.Dispatch(ParkEditorEvent.MovingParkEntityEnded);
        if (!editingExistingParkEntity && !buildingParkEntityFromBox && currentParkEntity.GetPlacingCost(false) > 0) {
            currentParkEntity.parkEntityData.DispatchMissionEvent(ObjectiveEnum.Place);
        }
    }

    /// <summary>
    /// Creates each saved entity, four per frame after the first, skipping entries whose card is
    /// missing from the database. It then waits for every load callback, updates influence and
    /// coverage per entity, waits until both systems are idle, and starts the influence subsystems
    /// before placing path props and starting coaster tracks.
    /// </summary>
    public IEnumerator LoadParkEntities(ParkEntitySaveData[] parkEntitySaveDatas, bool isFriendly)
    {
        isLoadingParkEntities = true;
        coastersToLoad = new List<ParkEntity>();
        loadedParkEntitiesCount = 0;
        if (parkEntitySaveDatas != null)
        {
            // Prices are reset only when the database flag asks for it and the save comes from an
            // older game version.
            DefaultPriceResetData priceResetData = GameDataManager.GetInstanceFromDatabase<DefaultPriceResetData>("EntityDefaultPriceReset");
            shouldResetDefaultPrice = priceResetData.resetDefaultPrice;
            if (shouldResetDefaultPrice) {
                shouldResetDefaultPrice = GameVersionUtils.IsSavedGameFromOlderVersion();
            }
            int parkEntityCount = parkEntitySaveDatas.Length;
            int errorCount = 0;
            for (int i = 0; i < parkEntityCount; ++i){
                ParkEntitySaveData peSaveData = parkEntitySaveDatas[i];
                BaseCardData parkEntityData = CardDatabase.GetCardByIdentificationName(peSaveData.identificationName);
                if (parkEntityData == null)
                {
                    DebugTools.LogError("ParkEditor - Could not load saved park entity " + peSaveData.identificationName + "; could not find the database information for it!");
                    errorCount++;
                    continue;
                }
                ParkEntity.LoadDatafromSaveData(peSaveData, parkEntityData, worldObject, ParkEntitiesParent, OnLoadedParkEntityDone);
                if (i > 0 && i%4 == 0) yield return null;
            }
            // Entries without database data never call back, so they are removed from the target;
            // 20 saved entries with 2 unknown cards wait for 18 callbacks.
            int totalParkEntitiesToLoad = parkEntityCount - errorCount;
            while (loadedParkEntitiesCount < totalParkEntitiesToLoad)
            {
                yield return null;
            }
            List<ParkEntity> allParkEntities = ParkManager.currentPark.GetParkEntities();
            if (allParkEntities != null) {
                InfluenceSystem influenceSystem = InfluenceSystem.Instance;
                for (int i = 0, n = allParkEntities.Count; i < n; i++) {
                    ParkEntity parkEntity = allParkEntities[i];
                    influenceSystem.UpdateInfluenceAndCoverageData(parkEntity);
                    if (i%4 == 0) yield return null;
                }
                CoverageSystem coverageSystem = CoverageSystem.Instance();
                while (influenceSystem.isInfluenceUpdating || coverageSystem.isCoverageUpdating) {
                    yield return null;
                }
            }
            InfluenceSystem.Instance.InitializeInfluenceSubsystems();
        }
        worldObject.PlacePathProps();
        isLoadingParkEntities = false;
        // With no coasters the static loaded flag is set at once, so code waiting on it can go on.
        if (coastersToLoad.Count > 0)
        {
            CoroutineRunner.RunCoroutine(LoadCoasterTracks(isFriendly));
        }
        else
        {
            CoasterEditor.areCoastersLoaded = true;
        }
    }

    /// <summary>
    /// Track loading waits for the public shouldLoadCoasterTracks flag before handing the collected
    /// coasters to the loader.
    /// </summary>
    IEnumerator LoadCoasterTracks(bool isFriendly)
    {
        while (!shouldLoadCoasterTracks)
        {
            yield return null;
        }
        CoroutineRunner.RunCoroutine(CoasterLoader.LoadCoasterTracks(coastersToLoad, isFriendly, coasterEditor));
    }


    /// <summary>
    /// Load callback: counts the entity for LoadParkEntities, adds it to the park, optionally
    /// resets its price, queues coasters for track loading, and applies the visual state at once to
    /// entities that are not animated.
    /// </summary>
    private void OnLoadedParkEntityDone(ParkEntity loadedParkEntity)
    {
        loadedParkEntitiesCount++;
        if (!loadedParkEntity.VisualsLoaded && loadedParkEntity.parkEntityData is PropData) { // Props must have their visuals loaded asap
            loadedParkEntity.UpdateUnderbuildingWorldBlocks(worldObject, false);
        }
        ParkManager.currentPark.AddEntityFromSavedData(loadedParkEntity);
        if (shouldResetDefaultPrice) {
            CollectableBrick collectableBrick = loadedParkEntity.construction.GetBrick<CollectableBrick>();
            if (collectableBrick != null) {
                collectableBrick.ResetPriceToDefault();
            }
        }
        if (ParkEntityIdentityHelper.IsParkEntityCoaster(loadedParkEntity.parkEntityData)) {
            coastersToLoad.Add(loadedParkEntity);
        }
        if (!loadedParkEntity.ShouldBeAnimated()) {
            loadedParkEntity.ApplyVisualState();
        }
    }

    public void ForceRefreshUnderbuildingWorldBlocks(ParkEntity parkEntity)
    {
        if (parkEntity != null) {
            parkEntity.UpdateUnderbuildingWorldBlocks(worldObject, false);
            if (!(inBuildMenu || inConstructionMode || inTerraformMode)) { // will be done at the end of editing
                worldObject.UpdateCombinedGroundMesh();
            }
        }
    }

    /// <summary>
    /// Lets the expansion manager recheck expansion ownership against the current entity list; does
    /// nothing in scenarios where there is no manager.
    /// </summary>
    public void SynchWithParkExpansionManager()
    {
        if (parkExpansionManager != null) {
            parkExpansionManager.CheckParkExpansionsOwnership(ParkManager.currentPark.GetParkEntities());
        }
    }

    /// <summary>
    /// Tiles are 10 world units wide and the world is centred on the origin. In a 40-wide world, x
    /// = 35 gives (35 - 5) / 10 = 3, plus 20, so column 23; z = -95 gives -10 + 20, so row 10.
    /// </summary>
    private Point CalculateGridPoint(Vector3 worldSpacePosition)
    {
        return new Point(
             Mathf.RoundToInt((worldSpacePosition.x - 5f) / 10f + (worldObject.WorldWidthSize/2)),
             Mathf.RoundToInt((worldSpacePosition.z - 5f) / 10f) + (worldObject.WorldHeightSize/2)
         );
    }

    /// <summary>
    /// The transform sits at the centre of the footprint, so half the size minus half a tile is
    /// subtracted to reach the centre of the lowest-index tile. A 2x2 entity at x = 40 gives 40 - 5
    /// = 35, which is column 23 in a 40-wide world.
    /// </summary>
    private Point CalculatePEGridPosition(ParkEntity parkEntity)
    {
        Point currentSizing = parkEntity.GetCurrentSizing();
        float x = parkEntity.gameObject.transform.position.x - ((currentSizing.x/2f) - 0.5f) * 10f;
        float y = parkEntity.gameObject.transform.position.z - ((currentSizing.y/2f) - 0.5f) * 10f;
        return CalculateGridPoint(new Vector3(x, 0, y));
    }

    /// <summary>
    /// Converts a raw world point, such as a spline control point, to its cell without any
    /// footprint correction.
    /// </summary>
    private Point CalculatePEGridPosition(Vector3 position)
    {
        float x = position.x;
        float y = position.z;
        return CalculateGridPoint(new Vector3(x, 0, y));
    }

    /// <summary>
    /// Inverse of CalculatePEGridPosition. In a 40 by 40 world, cell (23, 10) with size 2x2 gives x
    /// = (23 - 20 + 1) * 10 = 40 and z = (10 - 20 + 1) * 10 = -90, the centre of the footprint.
    /// </summary>
    public Vector3 CalculatePlacementPosition(Point gridPosition, Point peSize)
    {
        float x = (gridPosition.x - (worldObject.WorldWidthSize/2f) + (peSize.x/2f)) * 10f;
        float y = (gridPosition.y - (worldObject.WorldHeightSize/2f) + (peSize.y/2f)) * 10f;
        return new Vector3(x, 0, y);
    }

    /// <summary>
    /// Moves the entity by the ground distance between two screen points.
    /// </summary>
    private void UpdateParkEntityPosition(Vector2 prevInputPos, Vector2 currentInputPos)
    {
        Vector3 prevPos = CameraUtils.ScreenToGround(prevInputPos);
        Vector3 curPos = CameraUtils.ScreenToGround(currentInputPos);
        Vector3 deltaPos = curPos - prevPos;
        currentParkEntity.gameObject.transform.position = currentParkEntity.gameObject.transform.position + deltaPos;
    }

    private void UpdateParkEntityPosition(Vector3 position)
    {
        currentParkEntity.gameObject.transform.position = position;
    }

    /// <summary>
    /// Touch-down handler. In construction, a press inside the edited footprint starts a move; an
    /// entity at cell (23,10) sized 2x2 reacts to presses on columns 23 to 24 and rows 10 to 11.
    /// When painting is unlocked it starts a stroke; otherwise open expansion and landmark markers
    /// are closed, except in the coaster builder.
    /// </summary>
    void OnScreenInputHandler(Vector2 inputPosition)
    {
        if (inConstructionMode) {
            Vector3 wsCoordinate = CameraUtils.ScreenToGround(inputPosition);
            Point pressedGridPos = CalculateGridPoint(wsCoordinate);
            Point peSize = currentParkEntity.GetCurrentSizing();
            if (pressedGridPos.x >= currentGridPosition.x && pressedGridPos.x < currentGridPosition.x + peSize.x && pressedGridPos.y >= currentGridPosition.y && pressedGridPos.y < currentGridPosition.y + peSize.y) {
                movingParkEntity = true;
                ForceEditionPositionInvalid();
                peMoveInputStartPosition = wsCoordinate;
                startingPEGridPosition = currentGridPosition;
                currentGridDist = new Point();
                currentDistanceBetweenPEAndInput = currentParkEntity.gameObject.transform.position - peMoveInputStartPosition;
                MoveParkEntityOffGround(true);
            }
        } else if (inDrawPathMode && !paintingLocked) {
            currentlyPaintingPath = true;
            previousPaintingPosition = inputPosition;
        } else if (inDrawFenceMode && !paintingLocked) {
            currentlyPaintingFence = true;
            previousPaintingPosition = inputPosition;
        } else if (!inCoasterBuilderMode) { // The coaster builder is manipulating nodes, so markers are not closed.
            ParkExpansionIconMarkerManager.Instance.CloseCurrentlyOpenedIconMarker();
            LandmarksIconMarkerManager.Instance.CloseIconMarkerBubbles(LandmarksIconMarkerManager.LandmarksMarker.None);
        }
    }

    /// <summary>
    /// Ignored while moving, terraforming, in the coaster builder, colour variation, blueprint
    /// selection, screenshot mode or a friend's park. In RegularMode a tap during construction
    /// edits the tapped entity; otherwise it clears the selection and then checks expansions, the
    /// entrance booth, cash collection, repair and collector booths before selecting. In EditorMode
    /// a tap always edits.
    /// </summary>
    void OnTapHandler(Vector2 tapPosition)
    {
        if (movingParkEntity || inTerraformMode || inCoasterBuilderMode || inColorVariationMode || isInBlueprintSelection || inScreenShotMode || SystemManager.IsVisitingFriendPark()) {
            return;
        }
        if (inBuildMenu && ViewManager.Instance.IsActiveView(ViewEnum.ParkEntityCategorySelectionView)) {
            return;
        }
        if (currentParkState == ParkState.RegularMode) {
            if (inConstructionMode) {
                StartParkEntityEdition(tapPosition);
            }
            else {
                UnselectCurrentParkEntity();
                Collider hitCollider = CameraUtils.RaycastFromInput(tapPosition);

                if (hitCollider != null && hitCollider.gameObject.GetComponent<ParkExpansion>() != null)
                {
                    ParkExpansionIconMarkerManager.Instance.OpenIconMarkerBubbles(hitCollider.gameObject.GetComponent<ParkExpansion>().ParkExpansionID);
                }

                Vector3 wsCoordinate = CameraUtils.ScreenToGround(tapPosition);
                Point pressedGridPos = CalculateGridPoint(wsCoordinate);

                // Checking if the player pressed the entrance ticket booth
                if (!TutorialManager.Instance.IsInSequence && pressedGridPos.y < 0 && pressedGridPos.y > -6 && pressedGridPos.x >= worldObject.WorldWidthSize / 2 - 4 && pressedGridPos.x <= worldObject.WorldHeightSize / 2 + 4) {
                    if (ParkManager.currentPark.GetParkEntrance().IsFilledToCollect()) {
                        ParkManager.currentPark.GetParkEntrance().CollectCash(true, false);
                        CloseInfoPanelView();
                    } else {
                        OpenParkEntranceInfoPanel();
                    }
                    return;
                }

                // Checking if the player pressed an entity park
                currentParkEntity = worldObject.CheckTile(pressedGridPos);
                if (currentParkEntity == null) {
                    return;
                }
                EventSystem.Dispatch(TutorialEvent.Tutorial, new object[]{"LastTapEntity", currentParkEntity});
                // Collection takes priority over repair, and repair is only tried on entities that
                // have a CollectableBrick. Either action closes the info panel and skips
                // selection.
                CollectableBrick collectableBrick = currentParkEntity.construction.GetBrick<CollectableBrick>();
                if (collectableBrick != null) {
                    if (collectableBrick.IsFilledToCollect() != CollectableBrick.CollectStatus.NotCollectable && !(collectableBrick.IsInfluencedByCollectorBooth)) { // The collectable bricks influenced by a collector booth are excluded because we do not want the player to accidently collect their cash
                        collectableBrick.CollectCash(true, false);
                        CloseInfoPanelView();
                        return;
                    } else {
                        BreakableBrick breakableBrick = currentParkEntity.construction.GetBrick<BreakableBrick>();
                        if (breakableBrick != null && breakableBrick.IsBroken) {
                            breakableBrick.Repair();
                            CloseInfoPanelView();
                            return;
                        }
                    }
                }

                // Checking if the player pressed a collector booth
                if (currentParkEntity.parkEntityData is CollectorBoothData && currentParkEntity.ConnectedToEntrance == true) {   // Only a collector booth connected to the entrance collects.
                    InfluenceBrick influenceBrick = currentParkEntity.construction.GetBrick<InfluenceBrick>();
                    if (influenceBrick != null) {
                        bool isPlayerInWaterPark = SystemManager.IsPlayingWaterPark();
                        // Currency before the collection is recorded so the HUD can animate from
                        // it to the new wallet value. Each influenced entity adds its cash rounded
                        // down, so 12.7 and 3.2 pay 15.
                        ulong soldCurrencyBeforeCollect;
                        if (isPlayerInWaterPark) {
                            soldCurrencyBeforeCollect = Wallet.Instance.FameCurrency;
                        } else {
                            soldCurrencyBeforeCollect = Wallet.Instance.SoftCurrency;
                        }
                        ulong totalEntitiesValue = 0;
                        List<ParkEntity> influencedEntities = influenceBrick.GetListOfInfluencedEntities();
                        foreach (ParkEntity influencedEntitiy in influencedEntities) {    // Cash is gaining from the influenced entities of the CollectorBooth's area of influence and not the CollectorBooth itself.
                            CollectableBrick collectableInfluencedEntity = influencedEntitiy.construction.GetBrick<CollectableBrick>();
                            if (collectableInfluencedEntity != null) {
                                totalEntitiesValue += (ulong) Math.Floor(collectableInfluencedEntity.Cash);   //Get Cash from the Entity & Add it to the total sum
                                collectableInfluencedEntity.CollectCash(false, true);   // Update Cash/CashMax of the Collected Entity
                            }
                        }
                        // Feedback, effects, the HUD animation and analytics run only when at
                        // least one whole unit was collected.
                        if (totalEntitiesValue >= 1){
                            UIFeedbackView.AddCoinsCollectedUIElement(influenceBrick.entity.gameObject.transform.position, totalEntitiesValue, true);
                            if (isPlayerInWaterPark) {
                                currentParkEntity.PlayCollectVFX(CurrencyTypeEnum.Fame);
                            } else {
                                currentParkEntity.PlayCollectVFX(CurrencyTypeEnum.Coin);
                            }
                            if (mainHUDView == null) {
                                mainHUDView = ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView);
                            }
                            if (mainHUDView != null) {
                                if (isPlayerInWaterPark) {
                                    mainHUDView.StartRefreshLerpFameCurrency(soldCurrencyBeforeCollect, Wallet.Instance.FameCurrency);
                                } else {
                                    mainHUDView.StartRefreshLerpSoftCurrency(soldCurrencyBeforeCollect, Wallet.Instance.SoftCurrency);
                                }
                            }
                            if (currentParkEntity.ParkEntityComponentInstance != null) {
                                currentParkEntity.ParkEntityComponentInstance.ResetCollectorBubbleDelay();
                            }
                            // VIP status reports current VIP first, then a previous subscription
                            // purchase, and otherwise not VIP.
                            string collectorVIPStatus = AnalyticsWrapper.NotVIPStatus;
                            if (InAppPurchaseManager.Instance.isVIP) {
                                collectorVIPStatus = AnalyticsWrapper.VIPStatus;
                            } else if (Shop.Instance.PurchasedPack.Contains(AnalyticsWrapper.Subscription_VIP) || Shop.Instance.PurchasedPack.Contains(AnalyticsWrapper.Subscription_VIP_599)) {
                                collectorVIPStatus = AnalyticsWrapper.PreviousVIPStatus;
                            }
                            AnalyticsWrapper.SendEvent(AnalyticsConstants.CollectorBuildingEventName, new Dictionary<string, object>(){
                                {"collectorVIPStatus", collectorVIPStatus},
                                {"collectorPlayerLevel", Account.Instance.PlayerLevel}
                            }, false);
                        }
                    }
                    ParkEntitiesIconMarkerManager.Instance.UpdateAndShowParkEntityIconMarker(currentParkEntity, ParkEntityIconMarker.Marker.None);
                }
                StartItemLocatorSelection(currentParkEntity.parkEntityData.identificationName, false);
            }
        } else if (currentParkState == ParkState.EditorMode) {
            StartParkEntityEdition(tapPosition);
        }
    }

    /// <summary>
    /// Static so other code can open the entrance panel; it updates an open info panel or adds one.
    /// </summary>
    public static void OpenParkEntranceInfoPanel()
    {    
        InfoPanelView.InfoPanelViewCommandStruct data = new InfoPanelView.InfoPanelViewCommandStruct();
        data.command = InfoPanelView.INFO_PANEL_VIEW_COMMAND.SHOW_PARK_ENTRANCE;
        ViewManager vm = ViewManager.Instance;
        if (vm.IsActiveView(ViewEnum.InfoPanelView))
        {
            vm.UpdateView(ViewEnum.InfoPanelView, data);
        }
        else
        {
            vm.AddView(ViewEnum.InfoPanelView, data);
        }
    }

    /// <summary>
    /// Keeps the selection while the editor view is open. Otherwise it stops the highlight in
    /// RegularMode, stops the area display, tells the influence system visualisation ended, and
    /// clears the reference. In RegularMode the info panel is closed even with nothing selected.
    /// </summary>
    public void UnselectCurrentParkEntity(object data = null)
    {
        if (currentParkEntity != null)
        {
            if (ViewManager.Instance.IsActiveView(ViewEnum.ParkEditorView))
            {
                return;
            }
            if (currentParkState == ParkState.RegularMode)
            {
                currentParkEntity.construction.GetBrick<BasicBrick>().StopHighlightAnimation();
            }
            if (showAreasEnumerator != null)
            {
                CoroutineRunner.StopCoroutine(showAreasEnumerator);
                showAreasEnumerator = null;
            }
            InfluenceSystem.Instance.StoppedVisualizingParkEntity(currentParkEntity);
            currentParkEntity = null;
        }
        if (currentParkState == ParkState.RegularMode) {
            CloseInfoPanelView(data);
        }
    }

    /// <summary>
    /// Highlights the entity, shows its influence area and opens or updates the info panel; locator
    /// arrows are shown when more than one entity shares its card.
    /// </summary>
    void ApplyParkEntitySelection(bool showLocatorArrows)
    {
        if (currentParkEntity == null) {
            return;
        }
        TutorialView.selectedEntity = currentParkEntity;
        currentParkEntity.construction.GetBrick<BasicBrick>().StartHighlightAnimation();
        ShowAreaOfInfluenceAsynch(currentParkEntity);

        InfoPanelView.InfoPanelViewCommandStruct data = new InfoPanelView.InfoPanelViewCommandStruct();
        data.command = InfoPanelView.INFO_PANEL_VIEW_COMMAND.INITIALIZE;
        data.parkEntity = currentParkEntity;
        data.showLocatorArrows = showLocatorArrows;
        ViewManager vm = ViewManager.Instance;
        if (vm.IsActiveView(ViewEnum.InfoPanelView))
        {
            vm.UpdateView(ViewEnum.InfoPanelView, data);
        }
        else
        {
            vm.AddView(ViewEnum.InfoPanelView, data);
        }
    }

    /// <summary>
    /// Stops any running area display before starting a new one.
    /// </summary>
    private void ShowAreaOfInfluenceAsynch(ParkEntity currentEntity)
    {
        if (showAreasEnumerator != null) {
            CoroutineRunner.StopCoroutine(showAreasEnumerator);
            showAreasEnumerator = null;
        }
        showAreasEnumerator = ShowAreasOfInfluenceAsyncCoroutine(currentParkEntity);
        CoroutineRunner.RunCoroutine(showAreasEnumerator);
    }
    
    /// <summary>
    /// The brick draws its own area at once; the system-level areas and ride highlighting are drawn
    /// only after influence and coverage stop updating, and only for entities with an influence or
    /// resto brick.
    /// </summary>
    IEnumerator ShowAreasOfInfluenceAsyncCoroutine(ParkEntity currentEntity)
    {
        CoverageSystem coverageSystem = CoverageSystem.Instance();
        InfluenceSystem influenceSystem = InfluenceSystem.Instance;
        InfluenceBrick influenceBrick = currentEntity.construction.GetBrick<InfluenceBrick>();
        RestoBrick restoBrick = currentEntity.construction.GetBrick<RestoBrick>();
        if (influenceBrick != null)
        {
            influenceBrick.ShowAreaOfInfluence();
        }
        else if(restoBrick != null)
        {
            restoBrick.ShowAreaOfInfluence();
        }
        while (influenceSystem.isInfluenceUpdating || coverageSystem.isCoverageUpdating) {
            yield return null;
        }
        if (influenceBrick != null || restoBrick != null)
        {
            CoverageSystem.CoverageType coverageType;
            influenceSystem.ShowAreasOfInfluence(currentEntity, influenceBrick, out coverageType);
            influenceSystem.InitializeHighlightedRides(currentEntity, influenceBrick, coverageType);
        }
    }

    /// <summary>
    /// Shows the long-press widget over an entity when a hold may lead to editing. An open category
    /// view is closed by a BuildButtonPressed dispatch instead, and construction, the info view and
    /// the viewing modes block it.
    /// </summary>
    void OnHoldStarted(Vector2 holdPosition)
    {
        if (movingParkEntity || currentParkState == ParkState.CoasterEditorMode || currentParkState == ParkState.HeatmapMode) {
            return;
        }
        if (ViewManager.Instance.IsActiveView(ViewEnum.ParkEntityCategorySelectionView))
        {
            EventSystem.Dispatch(UIEvent.BuildButtonPressed,false);
            return;
        }

        if (ViewManager.Instance.IsActiveView(ViewEnum.ParkEntityInfoView))
        {
            return;
        }

        if (inConstructionMode)
        {
            return;
        }

        if(inColorVariationMode || inScreenShotMode ||isInBlueprintSelection){
            return;
        }

        Vector3 wsCoordinate = CameraUtils.ScreenToGround(holdPosition);
        Point pressedGridPos = CalculateGridPoint(wsCoordinate);
        ParkEntity parkEntity = worldObject.CheckTile(pressedGridPos);
        if (parkEntity == null) {
            return;
        }

        if (inputFeedbackTimer == null)
        {
            inputFeedbackTimerObject = GameObject.Instantiate(Resources.Load<GameObject>(LONGPRESS_FEEDBACK_WIDGET_RESOURCE_PATH));
            inputFeedbackTimer = inputFeedbackTimerObject.GetComponent<InputFeedbackTimer>();
        }

        inputFeedbackTimer.SetupPosition(parkEntity);

        InputSystem.SetInputFeedbackTimer(inputFeedbackTimer);
    }

    void OnHoldEnded(Vector2 holdPosition)
    {
        DeactivateInputFeedbacKTimer();
    }

    /// <summary>
    /// A completed hold runs the same gates as the hold start, closes the info panel in
    /// RegularMode, and starts editing with the panel hidden until release.
    /// </summary>
    void OnHoldHandler(Vector2 tapPosition)
    {
        if (movingParkEntity) {
            return;
        }
        if (ViewManager.Instance.IsActiveView(ViewEnum.ParkEntityCategorySelectionView))
        {
            EventSystem.Dispatch(UIEvent.BuildButtonPressed, false);
            return;
        }

        if (ViewManager.Instance.IsActiveView(ViewEnum.ParkEntityInfoView))
        {
            return;
        }

        if (inConstructionMode)
        {
            return;
        }

        if (inColorVariationMode || inScreenShotMode || isInBlueprintSelection) {
            return;
        }

        if (currentParkState == ParkState.RegularMode)
        {
            CloseInfoPanelView();
        }
        DeactivateInputFeedbacKTimer();

        StartParkEntityEdition(tapPosition, true);
        if (currentParkState == ParkState.RegularMode) {
            EventSystem.Dispatch(TutorialEvent.Tutorial, new object[]{"LastHoldEntity", currentParkEntity});
        }
    }

    /// <summary>
    /// Only clears the widget from the input system when it has been created; the widget object
    /// itself is kept for reuse.
    /// </summary>
    private void DeactivateInputFeedbacKTimer()
    {
        if(inputFeedbackTimer == null)
        {
            return;
        }

        InputSystem.SetInputFeedbackTimer(null);
    }

    /// <summary>
    /// Core of tap and hold editing. It does nothing while moving, in the coaster builder or in a
    /// friend's park, and returns when no entity is on the touched cell. In EditorMode, entities of
    /// a category filtered out are ignored.
    /// </summary>
    private void StartParkEntityEdition(Vector2 tapPosition, bool isHoldingTouch = false)
    {
        if (!movingParkEntity && !inCoasterBuilderMode && !SystemManager.IsVisitingFriendPark())
        {
            Vector3 wsCoordinate = CameraUtils.ScreenToGround(tapPosition);
            Point pressedGridPos = CalculateGridPoint(wsCoordinate);
            ParkEntity parkEntity = worldObject.CheckTile(pressedGridPos);
            if (parkEntity == null) {
                return;
            }
            if (currentParkState == ParkState.EditorMode) {
                switch (parkEntity.parkEntityData.cardType)
                {
                    case CardTypeEnum.Prop:
                        if (!isOnParkEditorModeFilterDecorations) {
                            return;
                        }
                    break;
                    case CardTypeEnum.BYO:
                        if (!isOnParkEditorModeFilterCoasters) {
                            return;
                        }
                    break;
                    case CardTypeEnum.FlatRide:
                        if (!isOnParkEditorModeFilterFlatRides) {
                            return;
                        }
                    break;
                    case CardTypeEnum.Utilities:
                        if (!isOnParkEditorModeFilterUtilities) {
                            return;
                        }
                    break;
                    case CardTypeEnum.Shop:
                        if (!isOnParkEditorModeFilterShops) {
                            return;
                        }
                    break;
                    case CardTypeEnum.Resto:
                        if (!isOnParkEditorModeFilterRestos) {
                            return;
                        }
                    break;
                }
            }

            bool shouldAlsoCheckConnection = false;
            // Touching another entity during construction settles the current one first: confirm
            // when valid and safe, cancel otherwise. The next construction is then marked as
            // chained so EntityBuildingState is not dispatched again.
            if (inConstructionMode && currentParkEntity != null)
            {
                if (currentParkEntity.parkEntityData.cardType == CardTypeEnum.BYO && !currentParkEntity.IsOpen && inBuildMenu) {
                    return; // Do not interrupt new coaster placement from build menu
                }
                if (parkEntity == currentParkEntity) {
                    return;
                }
                if (isValidPlacement && isSafePlacement) {
                    OnParkEntityEditionConfirmed(false);
                } else {
                    OnParkEntityEditionCanceled(false);
                }
                shouldAlsoCheckConnection = true;
            }
            if (currentParkState == ParkState.RegularMode) {
                ViewManager.Instance.RemoveView(ViewEnum.InfoPanelView);
            }

            // The previous entity's influence areas and ride highlights are cleared before
            // switching.
            if (currentParkEntity != null && parkEntity != currentParkEntity)
            {
                InfluenceBrick previousInfluenceBrick = currentParkEntity.construction.GetBrick<InfluenceBrick>();
                RestoBrick previousRestoBrick = currentParkEntity.construction.GetBrick<RestoBrick>();
                InfluenceSystem influenceSystem = InfluenceSystem.Instance;
                influenceSystem.HideAreasOfInfluence(previousInfluenceBrick, previousRestoBrick);
                influenceSystem.StopAndClearHighlightedRides();
            }

            currentParkEntity = parkEntity;
            // Fast tap in EditorMode collects the entity's cash and boxes it at once; the pre-edit
            // cell and rotation are filled in first because OnParkEntityRemoved clears the world
            // tiles with them.
            if (currentParkState == ParkState.EditorMode && isFastTapOn) {
                CollectableBrick collectableBrick = parkEntity.construction.GetBrick<CollectableBrick>();
                if (collectableBrick != null) {
                    collectableBrick.CollectCash(true, false);
                }
                currentGridPosition = CalculatePEGridPosition(currentParkEntity);
                beforeEditGridPosition = currentGridPosition;
                beforeEditRotation = currentParkEntity.GetRotation();
                if (currentParkEntity != null) {
                    AnalyticsWrapper.SendEvent(AnalyticsConstants.StoreItemEventName, new Dictionary<string, object>(){
                        {"storeItemId", currentParkEntity.parkEntityData.identificationName},
                        {"storeItemSell", false},
                        {"storeItemParkContext", SystemManager.Instance.CurrentGameStatus.ToString()}
                    }, false);
                }
                OnParkEntityRemoved();
            } else {
                // A normal edit lifts the entity and starts both the move and construction mode in
                // the same touch.
                movingParkEntity = true;
                peMoveInputStartPosition = wsCoordinate;
                startingPEGridPosition = CalculatePEGridPosition(currentParkEntity);
                currentGridDist = new Point();
                currentDistanceBetweenPEAndInput = currentParkEntity.gameObject.transform.position - peMoveInputStartPosition;
                if (currentParkState == ParkState.RegularMode) {
                    currentParkEntity.construction.GetBrick<BasicBrick>().StopHighlightAnimation();
                }
                MoveParkEntityOffGround(true);
                StartConstructionMode(true, shouldAlsoCheckConnection, isHoldingTouch);
            }
        }
    }

    /// <summary>
    /// While moving, the entity follows the finger at its original offset, but validity is
    /// recomputed only when the finger crosses into a new cell. Painting handles the start point
    /// first and then the current point; fast tap lets a drag edit entities.
    /// </summary>
    void OnDragHandler(Vector2 prevDragPos, Vector2 curDragPos)
    {
        DeactivateInputFeedbacKTimer();
        if (movingParkEntity) {
            currentParkEntity.RemoveUnderbuildingWorldBlocks(worldObject);
            UpdateParkEntityPosition(currentDistanceBetweenPEAndInput + CameraUtils.ScreenToGround(curDragPos));

            Vector3 wsCoordinate = CameraUtils.ScreenToGround(curDragPos);
            Vector3 deltaPos = wsCoordinate - peMoveInputStartPosition;
            // A ground movement of 14 units rounds to 1 tile and 16 units to 2 tiles.
            Point newGridDist = new Point(Mathf.RoundToInt(deltaPos.x / 10f), Mathf.RoundToInt(deltaPos.z / 10f));

            if (newGridDist == currentGridDist) {
                return;
            }
            currentGridDist = newGridDist;
            Point peSize = currentParkEntity.GetCurrentSizing();
            // The target cell is clamped into the world; the unclamped cell is passed to the
            // availability check.
            Point dest = startingPEGridPosition + currentGridDist;
            currentGridPosition = ClampGridPoint(dest, peSize);
            bool[][] affectedTilesValidity;
            worldObject.AreTilesAvailable(currentParkEntity, dest, out affectedTilesValidity);

            bool[][] affectedTilesSafety = new bool[0][];
            if (currentParkEntity.parkEntityData is BYOCoasterData) {
                worldObject.AreSafeTilesAvailable(currentParkEntity, currentGridPosition, out affectedTilesSafety);
            }
            currentParkEntity.ParkEntityMoved(affectedTilesValidity, affectedTilesSafety);
            InfluenceSystem.Instance.UpdateHighlightedRides(currentParkEntity, currentGridPosition);
        } else if (currentlyPaintingPath && !paintingLocked) {
            EventSystem.Dispatch(TerraformEditorEvent.PaintingPathStart);
            if (previousPaintingPosition != null) {
                DrawPath((Vector2)previousPaintingPosition);
                previousPaintingPosition = null;
            }
            DrawPath(curDragPos);
        }
        else if (currentlyPaintingFence && !paintingLocked) {
            EventSystem.Dispatch(TerraformEditorEvent.PaintingPathStart);
            if (previousPaintingPosition != null) {
                DrawFence((Vector2)previousPaintingPosition);
                previousPaintingPosition = null;
            }
            DrawFence(curDragPos);
        }
        else if (isFastTapOn)
        {
            StartParkEntityEdition(curDragPos);
        }
    }

    /// <summary>
    /// On release, a move snaps and drops the entity, and a paint stroke paints its pending start
    /// point and ends. Path strokes report the added and removed tile counts.
    /// </summary>
    void OnSingleTouchEndedHandler(Vector2 currentPosition)
    {
        DeactivateInputFeedbacKTimer();
        if (movingParkEntity) {
            movingParkEntity = false;
            SnapParkEntityPosition();
            EventSystem.Dispatch(ParkEditorEvent.MovingParkEntityEnded);
            MoveParkEntityToGround(true);
        }
        else if (currentlyPaintingPath && !paintingLocked) {
            if (previousPaintingPosition != null) {
                DrawPath((Vector2)previousPaintingPosition);
                previousPaintingPosition = null;
            }
            EventSystem.Dispatch(TerraformEditorEvent.PaintingPathEnded, new object[2]{addedPaths.Count, removedPaths.Count});
            currentlyPaintingPath = false;
        } 
        else if (currentlyPaintingFence && !paintingLocked) {
            EventSystem.Dispatch(TerraformEditorEvent.PaintingPathEnded);
            if (previousPaintingPosition != null) {
                DrawFence((Vector2)previousPaintingPosition);
                previousPaintingPosition = null;
            }
            currentlyPaintingFence = false;
        }
    }

    /// <summary>
    /// Paints the tile under the point. A path on a grass tile needs budget from CanAddMorePath,
    /// and the localized popup is shown when none is left. Tiles already of the painted texture or
    /// carrying a fence are not recorded, but the world still receives the paint call with the
    /// current budget result.
    /// </summary>
    void DrawPath(Vector2 position)
    {
        Vector3 wsPos = CameraUtils.ScreenToGround(position);
        WorldBlock tile = worldObject.GetBlockAtPosition(wsPos);
        if (tile != null) {
            bool pathShouldPass = true;
            if (tile.IsUsingGrassTexture())
            {
                pathShouldPass = CanAddMorePath();
            }
            if (tile.GetTileTextureType() != textureToPaint && !tile.HasFence()) {
                if (textureToPaint == ParkConstants.TileTextureType.Path && tile.CanPlacePathOn()) {
                    if (pathShouldPass)
                    {
                        addedPaths.Add(tile);
                        hasDoneTerraformingAction = true;
                        hasDrawPath = true;
                    }
                    else
                    {
                        ViewManager viewManager = ViewManager.Instance;
                        if (!viewManager.IsActiveView(ViewEnum.MiniPopUpText))
                        {
                            viewManager.AddView(ViewEnum.MiniPopUpText, Localization.Instance.GetLocalizedString(error_path_max));
                        }
                    }
                    
                }
                else if (tile.CanPlaceGrassOn()) {
                    // Turning a path back to grass is recorded as removed, then the budget is
                    // rechecked so the paint call gets the updated result.
                    removedPaths.Add(tile);
                    hasDoneTerraformingAction = true;
                    hasDrawPath = true;
                    pathShouldPass = CanAddMorePath();
                }
            }
            worldObject.SetBlockTileType(wsPos, textureToPaint, pathIDToPaint, pathShouldPass);
        }
    }

    /// <summary>
    /// Applies only to scenarios with a positive path limit. The count is the world's path-finding
    /// blocks minus a fixed 6 plus this session's additions minus its removals; with 50 blocks, 3
    /// added, 1 removed and a limit of 50, 46 is below the limit and the path is allowed.
    /// </summary>
    private bool CanAddMorePath()
    {
        if (SystemManager.IsPlayingScenario() && ScenarioManager.Instance.currentScenario.LimitedPathAmount > 0 && ParkManager.currentParkManager != null && worldObject != null)
        {
            return worldObject.GetPathFindingBlocksCount() - 6 + addedPaths.Count - removedPaths.Count < ScenarioManager.Instance.currentScenario.LimitedPathAmount;
        }
        return true;
    }

    /// <summary>
    /// Every fence paint counts as a terraform action, including painting no fence.
    /// </summary>
    void DrawFence(Vector2 position)
    {
        Vector3 wsPos = CameraUtils.ScreenToGround(position);
        WorldBlock tile = worldObject.GetBlockAtPosition(wsPos);
        if (tile != null) {
            worldObject.SetFenceType(wsPos, fenceIDToPaint);
            hasDoneTerraformingAction = true;
            hasDrawFence = true;
        }
    }

    /// <summary>
    /// Clamps the cell into the grid, tweens the entity to that cell's position after world-bounds
    /// clamping, and recomputes validity and safety. Validity is reported to the UI only after the
    /// tween finishes, through WaitForSnapping.
    /// </summary>
    private void SnapParkEntityPosition(bool fromRotation=false, bool isEndingEdition = false)
    {
        Point peSize = currentParkEntity.GetCurrentSizing();
        isMoving = true;
        currentGridPosition = ClampGridPoint(currentGridPosition, peSize);
        Vector3 placementPos = CalculatePlacementPosition(currentGridPosition, peSize);
        // The world bounds can move the entity further than the grid clamp, which is why the cell
        // is recomputed for rotated non-square entities.
        Vector3 clampedPos = worldObject.GetWorldBounds().ClampParkEntity(placementPos, currentParkEntity);
        peTween = currentParkEntity.gameObject.transform.DOMove(clampedPos, TWEEN_TIME).SetEase(TWEEN_TYPE).OnComplete(() => {
            isMoving = false;
        });
        if (fromRotation && peSize.x != peSize.y && placementPos != clampedPos) { //we need to recalculate gridposition because actual entitymodels have been clamped
            float x = clampedPos.x - ((peSize.x/2f) - 0.5f) * 10f;
            float y = clampedPos.z - ((peSize.y/2f) - 0.5f) * 10f;
            currentGridPosition = CalculateGridPoint(new Vector3(x, 0, y));
        }
        bool[][] affectedTilesValidity;
        bool newPositionIsValid = worldObject.AreTilesAvailable(currentParkEntity, currentGridPosition, out affectedTilesValidity);
        bool[][] affectedTilesSafety = new bool[0][];
        bool newPositionIsSafe = true;
        if (currentParkEntity.parkEntityData is BYOCoasterData) {
            newPositionIsSafe = worldObject.AreSafeTilesAvailable(currentParkEntity, currentGridPosition, out affectedTilesSafety);
        }
        currentParkEntity.ParkEntityMoved(affectedTilesValidity, affectedTilesSafety);
        CoroutineRunner.RunCoroutine(WaitForSnapping(newPositionIsValid, newPositionIsSafe, currentParkEntity, isEndingEdition));
        InfluenceSystem.Instance.UpdateHighlightedRides(currentParkEntity, currentGridPosition);
        EventSystem.Dispatch(TutorialEvent.Tutorial, new object[]{"LastDestinationPosition", placementPos});
        if (newPositionIsValid) {
            EventSystem.Dispatch(TutorialEvent.Tutorial, new object[]{"IsPlacementValid", InfluenceSystem.Instance.IsInfluencer});
        }
     }

    /// <summary>
    /// Defers the validity report until the snap tween has completed, so the UI is not updated
    /// mid-tween.
    /// </summary>
    IEnumerator WaitForSnapping(bool newPositionIsValid, bool newPositionIsSafe, ParkEntity currentParkEntity, bool isEndingEdition)
    {
        while (isMoving)
        {
            yield return null;
        }
        CheckForValidityChange(newPositionIsValid, newPositionIsSafe, currentParkEntity, isEndingEdition);
    }

    /// <summary>
    /// Clears the ground tiles under the old footprint, rotates the entity, tweens its visuals to
    /// rotation times 90 degrees, and snaps with fromRotation so a clamped non-square footprint
    /// gets a corrected cell.
    /// </summary>
    void RotateCurrentParkEntity()
    {
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.Rotate, 1f);
        currentParkEntity.RemoveUnderbuildingWorldBlocks(worldObject);
        currentParkEntity.Rotate();
        int degreesOfSteps = (int)currentParkEntity.GetRotation() * 90;
        Quaternion targetRotation = Quaternion.Euler(0f, degreesOfSteps, 0f);
        peTween = currentParkEntity.visualComponentsParent.transform.DORotate(targetRotation.eulerAngles, TWEEN_TIME).SetEase(TWEEN_TYPE);
        SnapParkEntityPosition(true, false);
        InfluenceSystem.Instance.UpdateHighlightedRides(currentParkEntity, currentGridPosition);
    }

    /// <summary>
    /// Restores the pre-edit rotation on the entity and tweens its visuals back to it, used when an
    /// edit is cancelled.
    /// </summary>
    void RotateBackToPreviousRotation()
    {
        int degreesOfSteps = (int)beforeEditRotation * 90;
        currentParkEntity.SetRotation(beforeEditRotation);
        Vector3 eulers = Quaternion.Euler(0f, degreesOfSteps, 0f).eulerAngles;
        peTween = currentParkEntity.visualComponentsParent.transform.DORotate(eulers, TWEEN_TIME).SetEase(TWEEN_TYPE);
    }

    public ulong GetParkExpansionsValue()
    {
        if (parkExpansionManager != null) {
            return parkExpansionManager.GetParkExpansionsValue();
        }
        return 0;
    }

    /// <summary>
    /// Keeps the whole footprint inside the grid. In a 40-wide world with a 2-wide entity, column
    /// 39 becomes 38 and column -3 becomes 0; the same applies to rows.
    /// </summary>
    Point ClampGridPoint(Point gridPoint, Point additionalConstraint)
    {
        Point result = gridPoint;
        int worldWidth = worldObject.WorldWidthSize;
        int worldHeight = worldObject.WorldHeightSize;
        if (result.x < 0) {
            result.x = 0;
        } else if (result.x >= worldWidth - additionalConstraint.x) {
            result.x = worldWidth - additionalConstraint.x;
        }
        if (result.y < 0) {
            result.y = 0;
        } else if (result.y >= worldHeight - additionalConstraint.y) {
            result.y = worldHeight - additionalConstraint.y;
        }
        return result;
    }

    /// <summary>
    /// Ignored while a drag is in progress. Updates the stored flags and the editor view for the
    /// current entity or any coaster. For a valid, safe coaster outside the end of an edit, each
    /// spline control point must lie on an available in-world tile, or the placement turns invalid
    /// and the track is highlighted red.
    /// </summary>
    private void CheckForValidityChange(bool newPositionIsValid, bool newPositionIsSafe, ParkEntity entity, bool isEndingEdition = false)
    {
        if (movingParkEntity) {
            return;
        }
        if (entity == currentParkEntity || entity.parkEntityData is BaseCoasterData) {
            isValidPlacement = newPositionIsValid;
            isSafePlacement = newPositionIsSafe;
            ParkEditorView.ParkEditorViewCommandObject parkEditorData = new ParkEditorView.ParkEditorViewCommandObject()
            {
                type = ParkEditorView.ParkEditorViewCommand.UpdatePlacementValidity,
                placementValidity = isValidPlacement,
                placementSafety = isSafePlacement,
                parkEntity = entity,
                shouldHidePanel = false
            };
            if (entity.parkEntityData is BaseCoasterData) {
                entity.construction.GetBrick<BasicBrick>().StopRedCoasterTrackHighlightAnimation();
                if (parkEditorData.placementValidity && parkEditorData.placementSafety && !isEndingEdition) { // Don't lock edit mode
                    SplineComputer splineComputer = entity.SplineComp;
                    if (splineComputer != null) {
                        SplinePoint[] pointsArray = splineComputer.GetPoints();
                        for (int i = 0, n = pointsArray.Length; i < n; i++) {
                            Point pointInGrid = CalculatePEGridPosition(pointsArray[i].position);
                            if (!worldObject.IsWithinWorld(pointInGrid) || !worldObject.IsTileAvailable(pointInGrid)) { // A part of the track stick out of the world or is on a not available tile => not a valid placement
                                parkEditorData.placementValidity = false;
                                isValidPlacement = false;
                                entity.construction.GetBrick<BasicBrick>().StartRedCoasterTrackHighlightAnimation();
                                break;
                            }
                        }
                    }
                }
            }

            ViewManager.Instance.UpdateView(ViewEnum.ParkEditorView, parkEditorData);
        }
    }

    /// <summary>
    /// Shows the placement as invalid and hides the panel at the start of a move, until the drop
    /// snaps and reports the real result.
    /// </summary>
    void ForceEditionPositionInvalid()
    {
        ParkEditorView.ParkEditorViewCommandObject parkEditorData = new ParkEditorView.ParkEditorViewCommandObject()
        {
            type = ParkEditorView.ParkEditorViewCommand.UpdatePlacementValidity,
            placementValidity = false,
            placementSafety = false,
            parkEntity = currentParkEntity,
            shouldHidePanel = true
        };
        ViewManager.Instance.UpdateView(ViewEnum.ParkEditorView, parkEditorData);
    }

    /// <summary>
    /// Closes an open info panel by command. The coaster cash offer view is removed too, unless
    /// data is the bool true.
    /// </summary>
    void CloseInfoPanelView(object data = null)
    {
        ViewManager vm = ViewManager.Instance;
        if (vm.IsActiveView(ViewEnum.InfoPanelView))
        {
            InfoPanelView.InfoPanelViewCommandStruct parameters = new InfoPanelView.InfoPanelViewCommandStruct();
            parameters.command = InfoPanelView.INFO_PANEL_VIEW_COMMAND.CLOSE_VIEW;
            vm.UpdateView(ViewEnum.InfoPanelView, parameters);
        }
        if (vm.IsActiveView(ViewEnum.OfferCoasterCashOnOpenView)){
            if (data is bool && (bool)data == true) return;
            vm.RemoveView(ViewEnum.OfferCoasterCashOnOpenView);
        }
    }

    /// <summary>
    /// Shows the max-entities popup once, without stacking it, and returns true when the park has
    /// reached the database limit.
    /// </summary>
    private bool IsAtParkEntityLimit()
    {
        if (ParkManager.currentPark.GetTotalParkEntitiesAmount() >= ParkDatabase.maxNumberOfEntities) {
            if (!ViewManager.Instance.IsActiveView(ViewEnum.MiniPopUpText)) {
                ViewManager.Instance.AddView(ViewEnum.MiniPopUpText, Localization.Instance.GetLocalizedString("park_editor__error__max_entities_reached"));
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns every mode flag, paint setting and edit coordinate to its default, then clears the
    /// selection, passing data on to the info-panel close.
    /// </summary>
    void ResetAllFlagsAndReferences(object data = null)
    {
        inBuildMenu = false;
        inConstructionMode = false;
        inCoasterBuilderMode = false;
        inTerraformMode = false;
        inColorVariationMode = false;
        inScreenShotMode = false;
        inDrawPathMode = false;
        inDrawFenceMode = false;
        currentlyPaintingPath = false;
        currentlyPaintingFence = false;
        paintingLocked = true;
        isValidPlacement = false;
        isSafePlacement = false;
        movingParkEntity = false;
        editingExistingParkEntity = false;
        textureToPaint = ParkConstants.TileTextureType.Path;
        pathIDToPaint = 1;
        fenceIDToPaint = Fence.NO_FENCE;
        peMoveInputStartPosition = Vector3.zero;
        startingPEGridPosition = Point.zero;
        currentGridPosition = Point.zero;
        currentGridDist = Point.zero;
        beforeEditRotation = ParkConstants.RotationAngleMultiplier.Rotated_0;
        beforeEditGridPosition = Point.zero;
        currentDistanceBetweenPEAndInput = Vector3.zero;
        UnselectCurrentParkEntity(data);
    }

    public ParkExpansionManager GetParkExpansionManager()
    {
        return parkExpansionManager;
    }

    /// <summary>
    /// Category visibility filters for edit mode. StartParkEntityEdition ignores entities of a
    /// hidden category, and confirming an entity in EditorMode turns its category back on.
    /// </summary>
    public bool isOnParkEditorModeFilterCoasters = true;
    /// <summary>
    /// Applies only when the value changes, or always when visualizingMode is false so a caller can
    /// force-refresh. Shown entities get the given visualizing mode; hidden ones only lose their
    /// visuals.
    /// </summary>
    public void ParkEditorModeCoastersFilterChanged(bool isOn, bool visualizingMode = true)
    {
        if (isOnParkEditorModeFilterCoasters != isOn || !visualizingMode) {
            isOnParkEditorModeFilterCoasters = isOn;
            List<ParkEntity> allParkEntities = ParkManager.currentPark.GetAllBYOCoasters();
            if (allParkEntities != null) {
                foreach (ParkEntity parkEntity in allParkEntities) {
                    parkEntity.visualComponentsParent.SetActive(isOn);
                    if (isOn) {
                        parkEntity.SetVisualizingMode(visualizingMode);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Shows or hides the category without changing the stored filter, so the next filter change
    /// still compares against the previous setting.
    /// </summary>
    public void ParkEditorModeCoastersFilterChangedTemporarily(bool isOn)
    {
        List<ParkEntity> allParkEntities = ParkManager.currentPark.GetAllBYOCoasters();
        if (allParkEntities != null) {
            foreach (ParkEntity parkEntity in allParkEntities) {
                parkEntity.visualComponentsParent.SetActive(isOn);
                if (isOn) {
                    parkEntity.SetVisualizingMode(true);
                }
            }
        }
    }

    public bool isOnParkEditorModeFilterFlatRides = true;
    /// <summary>
    /// Same pattern as the coaster filter, for flat rides.
    /// </summary>
    public void ParkEditorModeFlatRidesFilterChanged(bool isOn, bool visualizingMode = true)
    {
        if (isOnParkEditorModeFilterFlatRides != isOn || !visualizingMode) {
            isOnParkEditorModeFilterFlatRides = isOn;
            List<ParkEntity> allParkEntities = ParkManager.currentPark.GetAllFlatRides();
            if (allParkEntities != null) {
                foreach (ParkEntity parkEntity in allParkEntities) {
                    parkEntity.visualComponentsParent.SetActive(isOn);
                    if (isOn) {
                        parkEntity.SetVisualizingMode(visualizingMode);
                    }
                }
            }
        }
    }
    public void ParkEditorModeFlatRidesFilterChangedTemporarily(bool isOn)
    {
        List<ParkEntity> allParkEntities = ParkManager.currentPark.GetAllFlatRides();
        if (allParkEntities != null) {
            foreach (ParkEntity parkEntity in allParkEntities) {
                parkEntity.visualComponentsParent.SetActive(isOn);
                if (isOn) {
                    parkEntity.SetVisualizingMode(true);
                }
            }
        }
    }

    public bool isOnParkEditorModeFilterDecorations = true;
    /// <summary>
    /// Same pattern for decorations, the list also searched by StartSwapEntity.
    /// </summary>
    public void ParkEditorModeDecorationsFilterChanged(bool isOn, bool visualizingMode = true)
    {
        if (isOnParkEditorModeFilterDecorations != isOn || !visualizingMode) {
            isOnParkEditorModeFilterDecorations = isOn;
            List<ParkEntity> allParkEntities = ParkManager.currentPark.GetAllDecorations();
            if (allParkEntities != null) {
                foreach (ParkEntity parkEntity in allParkEntities) {
                    parkEntity.visualComponentsParent.SetActive(isOn);
                    if (isOn) {
                        parkEntity.SetVisualizingMode(visualizingMode);
                    }
                }
            }
        }
    }
    public void ParkEditorModeDecorationsFilterChangedTemporarily(bool isOn)
    {
        List<ParkEntity> allParkEntities = ParkManager.currentPark.GetAllDecorations();
        if (allParkEntities != null) {
            foreach (ParkEntity parkEntity in allParkEntities) {
                parkEntity.visualComponentsParent.SetActive(isOn);
                if (isOn) {
                    parkEntity.SetVisualizingMode(true);
                }
            }
        }
    }

    public bool isOnParkEditorModeFilterUtilities = true;
    /// <summary>
    /// Same pattern for utilities, selected by card type.
    /// </summary>
    public void ParkEditorModeUtilitiesFilterChanged(bool isOn, bool visualizingMode = true)
    {
        if (isOnParkEditorModeFilterUtilities != isOn || !visualizingMode) {
            isOnParkEditorModeFilterUtilities = isOn;
            List<ParkEntity> allParkEntities = ParkManager.currentPark.GetParkEntitiesByType(CardTypeEnum.Utilities);
            if (allParkEntities != null) {
                foreach (ParkEntity parkEntity in allParkEntities) {
                    parkEntity.visualComponentsParent.SetActive(isOn);
                    if (isOn) {
                        parkEntity.SetVisualizingMode(visualizingMode);
                    }
                }
            }
        }
    }
    public void ParkEditorModeUtilitiesFilterChangedTemporarily(bool isOn)
    {
        List<ParkEntity> allParkEntities = ParkManager.currentPark.GetParkEntitiesByType(CardTypeEnum.Utilities);
        if (allParkEntities != null) {
            foreach (ParkEntity parkEntity in allParkEntities) {
                parkEntity.visualComponentsParent.SetActive(isOn);
                if (isOn) {
                    parkEntity.SetVisualizingMode(true);
                }
            }
        }
    }

    public bool isOnParkEditorModeFilterShops = true;
    /// <summary>
    /// Same pattern for shops, selected by card type.
    /// </summary>
    public void ParkEditorModeShopsFilterChanged(bool isOn, bool visualizingMode = true)
    {
        if (isOnParkEditorModeFilterShops != isOn || !visualizingMode) {
            isOnParkEditorModeFilterShops = isOn;
            List<ParkEntity> allParkEntities = ParkManager.currentPark.GetParkEntitiesByType(CardTypeEnum.Shop);
            if (allParkEntities != null) {
                foreach (ParkEntity parkEntity in allParkEntities) {
                    parkEntity.visualComponentsParent.SetActive(isOn);
                    if (isOn) {
                        parkEntity.SetVisualizingMode(visualizingMode);
                    }
                }
            }
        }
    }
    public void ParkEditorModeShopsFilterChangedTemporarily(bool isOn)
    {
        List<ParkEntity> allParkEntities = ParkManager.currentPark.GetParkEntitiesByType(CardTypeEnum.Shop);
        if (allParkEntities != null) {
            foreach (ParkEntity parkEntity in allParkEntities) {
                parkEntity.visualComponentsParent.SetActive(isOn);
                if (isOn) {
                    parkEntity.SetVisualizingMode(true);
                }
            }
        }
    }

    public bool isOnParkEditorModeFilterRestos = true;
    /// <summary>
    /// Same pattern for restaurants, selected by card type.
    /// </summary>
    public void ParkEditorModeRestosFilterChanged(bool isOn, bool visualizingMode = true)
    {
        if (isOnParkEditorModeFilterRestos != isOn || !visualizingMode) {
            isOnParkEditorModeFilterRestos = isOn;
            List<ParkEntity> allParkEntities = ParkManager.currentPark.GetParkEntitiesByType(CardTypeEnum.Resto);
            if (allParkEntities != null) {
                foreach (ParkEntity parkEntity in allParkEntities) {
                    parkEntity.visualComponentsParent.SetActive(isOn);
                    if (isOn) {
                        parkEntity.SetVisualizingMode(visualizingMode);
                    }
                }
            }
        }
    }
    public void ParkEditorModeRestosFilterChangedTemporarily(bool isOn)
    {
        List<ParkEntity> allParkEntities = ParkManager.currentPark.GetParkEntitiesByType(CardTypeEnum.Resto);
        if (allParkEntities != null) {
            foreach (ParkEntity parkEntity in allParkEntities) {
                parkEntity.visualComponentsParent.SetActive(isOn);
                if (isOn) {
                    parkEntity.SetVisualizingMode(true);
                }
            }
        }
    }

    /// <summary>
    /// For cards whose price is shared across the park, copies the current price of the first
    /// placed entity with the same card onto the new one.
    /// </summary>
    public void UpdateParkEntityPrice()
    {
        if (ParkManager.currentPark.collectivePriceChangeEntitiesIds.Contains(currentParkEntity.parkEntityData.identificationName)) {
            CollectableBrick collectableBrick = currentParkEntity.construction.GetBrick<CollectableBrick>();
            List<ParkEntity> alreadyPlacedParkEntities = ParkManager.currentPark.GetParkEntitiesById(currentParkEntity.parkEntityData.identificationName);
            if (alreadyPlacedParkEntities != null) {
                foreach (ParkEntity alreadyPlacedParkEntity in alreadyPlacedParkEntities) {
                    CollectableBrick alreadyPlacedParkEntityCollectable = alreadyPlacedParkEntity.construction.GetBrick<CollectableBrick>();
                    collectableBrick.CurrentPrice = alreadyPlacedParkEntityCollectable.CurrentPrice;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Commits the edited entity. New entities take the shared price, join the park and are paid
    /// for (from the box or the wallet); every entity is dropped, confirmed and parented, views are
    /// restored for the mode, and coverage is recomputed only when the cell or rotation changed. A
    /// new unopened coaster stays selected for the cash offer.
    /// </summary>
    void OnParkEntityEditionConfirmed(bool isGoingBackToNormal = true)
    {
        ApplyPlacement();

        ViewManager viewManager = ViewManager.Instance;
        bool isNewCoaster = false;

        if (!editingExistingParkEntity) {
            UpdateParkEntityPrice();
            if (currentParkState == ParkState.RegularMode) {
                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.Opening, 1f);
                if (currentParkEntity.parkEntityData.cardType == CardTypeEnum.BYO) {
                    isNewCoaster = true;
                }
            }
            if (isNewCoaster && !currentParkEntity.IsOpen) {
                CoasterBrick coasterBrick = currentParkEntity.construction.GetBrick<CoasterBrick>();
                coasterBrick.UpdateBonusStats();
                coasterBrick.ResetLayoutDependantStats();
            }
            ParkManager.currentPark.AddEntity(currentParkEntity);
            if (buildingParkEntityFromBox) {
                CardInventory.Instance.RemoveParkEntityFromBox(currentParkEntity);
                AnalyticsWrapper.SendEvent(AnalyticsConstants.PlaceItemEventName, new Dictionary<string, object>(){
                    {"placeItemId", currentParkEntity.parkEntityData.identificationName},
                    {"isFromStorage", true},
                    {"placeItemParkContext", SystemManager.Instance.CurrentGameStatus.ToString()}
                }, false);
            } else {
                ulong cost = currentParkEntity.GetPlacingCost(true);
                if (SystemManager.IsPlayingWaterPark()) {
                    Wallet.Instance.ConsumeFameCurrency(cost);
                } else {
                    Wallet.Instance.ConsumeSoftCurrency(cost);
                }
                if (cost != 0) {
                    UIFeedbackView.AddCoinsCollectedUIElement(currentParkEntity.GetPositionForIconMarker(), cost, false);
                }
                AnalyticsWrapper.SendEvent(AnalyticsConstants.PlaceItemEventName, new Dictionary<string, object>(){
                    {"placeItemId", currentParkEntity.parkEntityData.identificationName},
                    {"isFromStorage", false},
                    {"placeItemParkContext", SystemManager.Instance.CurrentGameStatus.ToString()}
                }, false);
            }
            MainHUDView.RefreshRedBadge();
        }
        inConstructionMode = false;
        // && binds tighter than ||, so props always update the decoration data, while other
        // entities do so only in RegularMode and when props can affect them.
        if (currentParkState == ParkState.RegularMode && DecoratedBrick.CanBeAffectedByProps(currentParkEntity) || ParkEntityIdentityHelper.IsParkEntityProp(currentParkEntity))
        {
            AchievementManager.Instance.UpdateAverageDecorationData();
        }
        MoveParkEntityToGround(false);
        currentParkEntity.ConfirmedEdition(worldObject);

        currentParkEntity.gameObject.transform.parent = ParkEntitiesParent.transform;
        if (currentParkState == ParkState.RegularMode && isGoingBackToNormal) {
            viewManager.AddView(ViewEnum.ParkSelectionMenuView,null);
            viewManager.AddView(ViewEnum.QuitParkGhostView,null);
            viewManager.AddView(ViewEnum.ManagementInfoView,null);
        }
        EventSystem.Dispatch(GameStateEvent.CheckParkEntitiesConnections);
        // True for coasters that are open and either were not newly placed or came from the box;
        // only these are named in ParkChanged and get their supports rebuilt.
        bool isNotNewCoaster = (!isNewCoaster || buildingParkEntityFromBox) && currentParkEntity.parkEntityData.cardType == CardTypeEnum.BYO && currentParkEntity.IsOpen;

        Point newParkEntityPosition = CalculatePEGridPosition(currentParkEntity);
        ParkConstants.RotationAngleMultiplier newParkEntityRotation = currentParkEntity.GetRotation();
        // When moved or rotated, ParkChanged waits for the coverage update. The lambda captures
        // the editing flag and the entity in locals because both fields are cleared before the
        // callback can run.
        if (beforeEditGridPosition != newParkEntityPosition || beforeEditRotation != newParkEntityRotation) {
            CoverageSystem.Instance().SetCoverageDirty();
            InfluenceSystem.Instance.StoppedEditingParkEntity(currentParkEntity);
            bool editing = editingExistingParkEntity;
            ParkEntity referenceParkEntity = currentParkEntity;
            Action action = () => {
                ParkChangedEventParameter parkeEventArgument = new ParkChangedEventParameter();
                parkeEventArgument.shouldCauseServerSave = !editing;
                parkeEventArgument.shouldSaveWorld = false;
                if (isNotNewCoaster) {
                    parkeEventArgument.parkEntiyChanged = referenceParkEntity;
                } else {
                    parkeEventArgument.parkEntiyChanged = null;
                }
                EventSystem.Dispatch(ParkEditorEvent.ParkChanged, parkeEventArgument);
            };
            InfluenceSystem.Instance.UpdateParkEntityCoverage(currentParkEntity, beforeEditGridPosition, beforeEditRotation, action);
        } else {
            InfluenceSystem.Instance.StoppedVisualizingParkEntity(currentParkEntity);
            ParkChangedEventParameter parkeEventArgument = new ParkChangedEventParameter();
            parkeEventArgument.shouldCauseServerSave = !editingExistingParkEntity;
            parkeEventArgument.shouldSaveWorld = false;
            if (isNotNewCoaster) {
                parkeEventArgument.parkEntiyChanged = currentParkEntity;
            } else {
                parkeEventArgument.parkEntiyChanged = null;
            }
            EventSystem.Dispatch(ParkEditorEvent.ParkChanged, parkeEventArgument);
        }
        if (isNotNewCoaster && currentParkEntity.SplineComp != null) {
            CoroutineRunner.RunCoroutine(CoasterTrackManipulator.UpdateSupports(currentParkEntity, isPreviewingCoasterBlueprint));
        }
        TutorialView.CheckPriceTuto();

        // Tutorial triggers are chosen by data type in order, so only the first matching branch
        // fires.
        if (currentParkState == ParkState.RegularMode) {
            if (currentParkEntity.parkEntityData is PropData) {
                EventSystem.Dispatch(TutorialEvent.Tutorial, "ClosePlacement");
            } else if (currentParkEntity.parkEntityData is InfoBoothData) {
                EventSystem.Dispatch(TutorialEvent.Tutorial, "PlaceInfoBooth");
            } else if (currentParkEntity.parkEntityData is MaintenanceData) {
                EventSystem.Dispatch(TutorialEvent.Tutorial, "PlaceMechaBooth");
            } else if (currentParkEntity.parkEntityData is RideData) {
                EventSystem.Dispatch(TutorialEvent.Tutorial, "PlaceMerryGoRound");
            } else if (currentParkEntity.parkEntityData is RestoData) {
                EventSystem.Dispatch(TutorialEvent.Tutorial, "PlaceResto");
            } else if (currentParkEntity.parkEntityData is BathroomData) {
                EventSystem.Dispatch(TutorialEvent.Tutorial, "PlaceBathroom");
            } else if (currentParkEntity.parkEntityData is BaseCoasterData) {
                EventSystem.Dispatch(TutorialEvent.Tutorial, "PlaceCoaster");
            }
            if (currentParkEntity.parkEntityData.cardType == CardTypeEnum.BYO) {
                currentParkEntity.construction.GetBrick<CoasterBrick>().EnableTrackVisuals(currentParkEntity.IsOpen);
            }
        }
        else if (currentParkState == ParkState.EditorMode)
        {
            // Confirming in EditorMode turns the entity's category filter back on and shows it in
            // visualizing mode, so a placed entity is never left hidden.
            switch (currentParkEntity.parkEntityData.cardType)
            {
                case CardTypeEnum.BYO:
                    isOnParkEditorModeFilterCoasters = true;
                    currentParkEntity.construction.GetBrick<CoasterBrick>().EnableTrackVisuals(currentParkEntity.IsOpen);
                break;
                case CardTypeEnum.FlatRide:
                    isOnParkEditorModeFilterFlatRides = true;
                break;
                case CardTypeEnum.Prop:
                    isOnParkEditorModeFilterDecorations = true;
                break;
                case CardTypeEnum.Utilities:
                    isOnParkEditorModeFilterUtilities = true;
                break;
                case CardTypeEnum.Shop:
                    isOnParkEditorModeFilterShops = true;
                break;
                case CardTypeEnum.Resto:
                    isOnParkEditorModeFilterRestos = true;
                break;
            }
            currentParkEntity.visualComponentsParent.SetActive(true);
            currentParkEntity.SetVisualizingMode(true);
            if (isGoingBackToNormal) {
                viewManager.AddView(ViewEnum.EditModeHUDView,null);
            }
        }

        // A new unopened coaster stays selected and gets the cash offer; otherwise the selection
        // is released.
        if (isNewCoaster && !currentParkEntity.IsOpen) {
            viewManager.AddView(ViewEnum.OfferCoasterCashOnOpenView, currentParkEntity);
        }
        else
        {
            currentParkEntity = null;
        }
        editingExistingParkEntity = false;
        if (isGoingBackToNormal) {
            EventSystem.Dispatch(GameStateEvent.NormalGameState, isNewCoaster);
            if (shouldReopenMiniGamePopup && !TutorialManager.Instance.IsInSequence) {
                viewManager.AddView(ViewEnum.MiniGamesPopupView, null);
            }
        }
        shouldReopenMiniGamePopup = false;
    }

    /// <summary>
    /// Aborts a blueprint preview by restoring the previous track, then disposes a new entity, or
    /// restores the cell and rotation of an existing one with a snap marked as ending the edit.
    /// Views are restored for the mode, a connection check is dispatched, and the influence system
    /// is told whether the entity was new.
    /// </summary>
    void OnParkEntityEditionCanceled(bool isGoingBackToNormal = true)
    {
        if (currentParkEntity == null) {
            return;
        }
        if (isPreviewingCoasterBlueprint) {
            isPreviewingCoasterBlueprint = false;
            CoroutineRunner.RunCoroutine(ResetCoasterTrack(currentParkEntity));
        }
        if (!editingExistingParkEntity) {
            if (currentParkEntity != null) {
                currentParkEntity.Dispose(false);
            }
        } else {
            currentGridPosition = beforeEditGridPosition;
            RotateBackToPreviousRotation();
            SnapParkEntityPosition(false, true);
            currentParkEntity.CancelledEditing(worldObject);
        }
        inConstructionMode = false;
        movingParkEntity = false;

        ViewManager vm = ViewManager.Instance;
        if (currentParkState == ParkState.RegularMode) {
            if (isGoingBackToNormal) {
                vm.AddView(ViewEnum.ParkSelectionMenuView,null);
                vm.AddView(ViewEnum.QuitParkGhostView,null);
                vm.AddView(ViewEnum.ManagementInfoView,null);
            }
        } else if (currentParkState == ParkState.EditorMode) {
            currentParkEntity.SetVisualizingMode(true);
            if (isGoingBackToNormal) {
                vm.AddView(ViewEnum.EditModeHUDView,null);
            }
        }
        EventSystem.Dispatch(GameStateEvent.CheckParkEntitiesConnections);
        InfluenceSystem.Instance.UpdateHighlightedRides(currentParkEntity, currentGridPosition);
        InfluenceSystem.Instance.StoppedEditingParkEntity(currentParkEntity, !editingExistingParkEntity);
        if (currentParkEntity.parkEntityData.cardType == CardTypeEnum.BYO) {
            currentParkEntity.construction.GetBrick<CoasterBrick>().EnableTrackVisuals(currentParkEntity.IsOpen);
            if (currentParkEntity.SplineComp != null && !buildingParkEntityFromBox) {
                CoroutineRunner.RunCoroutine(CoasterTrackManipulator.UpdateSupports(currentParkEntity, isPreviewingCoasterBlueprint));
            }
        }
        currentParkEntity = null;
        if (isGoingBackToNormal) {
            EventSystem.Dispatch(GameStateEvent.NormalGameState);
            if (shouldReopenMiniGamePopup) {
                vm.AddView(ViewEnum.MiniGamesPopupView, null);
            }
        }
        shouldReopenMiniGamePopup = false;
    }

    /// <summary>
    /// Waits one frame before restoring the coaster's previous track.
    /// </summary>
    IEnumerator ResetCoasterTrack(ParkEntity entity)
    {
        yield return null;
        CoasterTrackManipulator.ResetCoasterTrackToPreviousVersion(entity, true, coasterEditor);
    }

    /// <summary>
    /// Removes the current entity from influence (unless fast), the world grid and the park,
    /// disposes it, then refunds it when sold or boxes it otherwise. It depends on the pre-edit
    /// cell and rotation having been set by the caller. Fast removal skips the per-entity
    /// connection check and ParkChanged, which the bulk removal does once at the end.
    /// </summary>
    private void OnParkEntityRemoved(bool playVFX = true, bool isFastRemoval = false, bool sell = false)
    {
        inConstructionMode = false;
        editingExistingParkEntity = false;

        if (!isFastRemoval)
        {
            InfluenceSystem.Instance.DeleteInfluenceAndCoverageData(currentParkEntity);
        }
        worldObject.RemoveParkEntity(beforeEditGridPosition, beforeEditRotation, currentParkEntity);
        ParkManager.currentPark.RemoveEntity(currentParkEntity, false, isFastRemoval);
        currentParkEntity.Dispose(playVFX);
        if (sell)
        {
            if (currentParkEntity.parkEntityData.cardType == CardTypeEnum.BYO) {
                CoasterSaveData coasterSaveData = new CoasterSaveData(currentParkEntity, false);
                coasterSaveData.Delete();
            }
            if (SystemManager.IsPlayingWaterPark()) {
                Wallet.Instance.AddFameCurrency(currentParkEntity.GetRefundAmount());
            } else {
                Wallet.Instance.AddSoftCurrency(currentParkEntity.GetRefundAmount());
            }
        }
        else
        {
            CardInventory.Instance.AddParkEntityInBox(currentParkEntity);
        }

        // Entertainers and janitor booths also destroy the staff they spawned.
        if (ParkEntityIdentityHelper.IsParkEntityEntertainer(currentParkEntity) || ParkEntityIdentityHelper.IsParkEntityJanitorBooth(currentParkEntity))
        {
            StaffBrick entertainerBrick = currentParkEntity.construction.GetBrick<StaffBrick>();
            if (entertainerBrick != null && entertainerBrick.staff != null)
            {
                entertainerBrick.staff.Destroy();
            }
        }
        currentParkEntity = null;

        ViewManager vm = ViewManager.Instance;
        if (currentParkState == ParkState.RegularMode)
        {
            vm.AddView(ViewEnum.ParkSelectionMenuView,null);
            vm.AddView(ViewEnum.QuitParkGhostView,null);
            vm.AddView(ViewEnum.ManagementInfoView,null);
        } else if (currentParkState == ParkState.EditorMode && !isFastTapOn && !isFastRemoval) {
            vm.AddView(ViewEnum.EditModeHUDView,null);
        }
        if (!isFastRemoval) {
            EventSystem.Dispatch(GameStateEvent.CheckParkEntitiesConnections);
            ParkChangedEventParameter parkeEventArgument = new ParkChangedEventParameter();
            parkeEventArgument.parkEntiyChanged = null;
            parkeEventArgument.shouldCauseServerSave = true;
            parkeEventArgument.shouldSaveWorld = false;
            EventSystem.Dispatch(ParkEditorEvent.ParkChanged, parkeEventArgument);
        }
        MainHUDView.RefreshRedBadge();
        EventSystem.Dispatch(GameStateEvent.NormalGameState);
    }

    /// <summary>
    /// Wraps the bulk removal in a quality-settings experiment that ends after the callback runs.
    /// </summary>
    public void ParkEditorModeRemoveAllParkEntities(Action callback)
    {
        QualitySettings.Instance.BeginExperiment(QualitySettings.REMOVE_ALL_BUILDINGS_EXPERIMENT);
        CoroutineRunner.RunCoroutine(RemoveAllParkEntitiesAsync(callback));
    }

    /// <summary>
    /// Iterates a copy because each removal changes the park's own list. Each entity's cell and
    /// rotation are set before removal, its cash is collected without feedback, and the loop yields
    /// every fourth entity starting at the first. Afterwards coverage is reset, all path tiles are
    /// turned back, the janitor path data is updated, and a world save is requested.
    /// </summary>
    IEnumerator RemoveAllParkEntitiesAsync(Action callback)
    {
        List<ParkEntity> parkEntitiesSource = ParkManager.currentPark.GetParkEntities();
        List<ParkEntity> allParkEntities = parkEntitiesSource != null ? new List<ParkEntity>(parkEntitiesSource) : null;
        if (allParkEntities != null) {
            int count = allParkEntities.Count;
            for (int i = 0; i < count; ++i) {
                currentParkEntity = allParkEntities[i];
                currentGridPosition = CalculatePEGridPosition(currentParkEntity);
                beforeEditGridPosition = currentGridPosition;
                beforeEditRotation = currentParkEntity.GetRotation();

                CollectableBrick collectableBrick = currentParkEntity.construction.GetBrick<CollectableBrick>();
                if (collectableBrick != null) {
                    collectableBrick.CollectCash(false, false);
                }
                OnParkEntityRemoved(false, true);
                if (i % 4 == 0) yield return null;
            }
        }
        AnalyticsWrapper.SendEvent(AnalyticsConstants.StoreItemEventName, new Dictionary<string, object>(){
            {"storeItemId", "All"},
            {"storeItemSell", false},
            {"storeItemParkContext", SystemManager.Instance.CurrentGameStatus.ToString()}
        }, false);

        CoverageSystem.Instance().ResetAll();
        AchievementManager.Instance.CheckCustomizedBuildings();
        removedPaths.AddRange(worldObject.GetPathFindingBlocksAsList());
        worldObject.ResetAllWorldTiles(addedPaths, removedPaths);
        InfluenceSystem.Instance.UpdateChangeInPathsForJanitor(addedPaths, removedPaths);
        removedPaths.Clear();

        EventSystem.Dispatch(GameStateEvent.NormalGameState);

        ParkChangedEventParameter eventParam = new ParkChangedEventParameter();
        eventParam.parkEntiyChanged = null;
        eventParam.shouldCauseServerSave = false;
        eventParam.shouldSaveWorld = true;
        EventSystem.Dispatch(ParkEditorEvent.ParkChanged, eventParam);

        RegisterInputEvents(); // Some input were disactivated while the removal occur in case of User's attempts to collect some cash

        if (callback != null) {
            callback();
        }
        QualitySettings.Instance.EndExperiment();
    }

    /// <summary>
    /// Detaches input before the bulk removal; RemoveAllParkEntitiesAsync reattaches it when done.
    /// </summary>
    public void PrepareToRemoveAllParkEntities()
    {
        UnregisterInputEvents();
    }

    public void DeleteCoasterTracks(ParkEntity coasterEntity)
    {
        CoasterTrackManipulator.DeleteCoasterTracks(coasterEntity, true, null, default);
    }

    public void ReplaceCoasterTrackWithCustomBlueprint(ParkEntity coaster, BlueprintCoasterData bpData)
    {
        CoasterTrackManipulator.ReplaceCoasterTrackWithCustomBlueprint(coaster, bpData, coasterEditor);
    }

    /// <summary>
    /// Centres the park camera on the selected entity's ground position and sets the focus zoom;
    /// does nothing with no selection.
    /// </summary>
    public void FocusSelectedEntity()
    {
        if (currentParkEntity != null) {
            ParkCamera cam = CameraUtils.parkCamera;
            cam.SetDestPos(new Vector2(currentParkEntity.gameObject.transform.position.x, currentParkEntity.gameObject.transform.position.z));
            cam.SetZoomDist(FOCUS_ENTITY_CAMERA_DISTANCE);
        }
    }

    /// <summary>
    /// Fills the locator with every entity of that card, sorted by instance number. It keeps the
    /// current entity's index when one is selected or selects the first, and shows arrows when
    /// there is more than one. An empty result leaves the selection unchanged.
    /// </summary>
    private void StartItemLocatorSelection(string identificationName, bool isFromBigCard)
    {
        itemsToLocate = ParkManager.currentPark.GetParkEntitiesById(identificationName);
        currentLocatedIndex = 0;
        canSendLocatorEvent = true;
        if (itemsToLocate == null || itemsToLocate.Count < 1) {
            return;
        }
        itemsToLocate.Sort((ParkEntity x, ParkEntity y) => x.instanceNumber.CompareTo(y.instanceNumber));
        if (currentParkEntity == null) {
            currentParkEntity = itemsToLocate[currentLocatedIndex];
        } else {
            for (int i = 0, n = itemsToLocate.Count; i < n; i++) {
                if (itemsToLocate[i] == currentParkEntity) {
                    currentLocatedIndex = i;
                    break;
                }
            }
        }
        ApplyParkEntitySelection(itemsToLocate.Count > 1);
        if (isFromBigCard) {
            FocusSelectedEntity();
        }
    }

    private void LoopThroughLocatedItems(bool isNext)
    {
        CoroutineRunner.RunCoroutine(LoopThroughLocatedItemsCoroutine(isNext));
    }

    /// <summary>
    /// Runs one frame later and is ignored during construction or colour variation. The index wraps
    /// around: with 3 items, next from 2 goes to 0 and previous from 0 goes to 2. The first step of
    /// a selection also sends the locator analytics event.
    /// </summary>
    IEnumerator LoopThroughLocatedItemsCoroutine(bool isNext)
    {
        yield return null;
        if (inConstructionMode || inColorVariationMode) {
            yield break;
        }
        if (itemsToLocate == null || itemsToLocate.Count < 1) {
            yield break;
        }
        if (isNext) {
            currentLocatedIndex++;
            if (currentLocatedIndex >= itemsToLocate.Count) {
                currentLocatedIndex = 0;
            }
        } else {
            currentLocatedIndex--;
            if (currentLocatedIndex < 0) {
                currentLocatedIndex = itemsToLocate.Count - 1;
            }
        }
        UnselectCurrentParkEntity();
        currentParkEntity = itemsToLocate[currentLocatedIndex];
        ApplyParkEntitySelection(true);
        FocusSelectedEntity();
        
        if (canSendLocatorEvent) {
            canSendLocatorEvent = false;
            AnalyticsWrapper.SendEvent(AnalyticsConstants.ItemLocatorUsedEventName, new Dictionary<string, object>(){
                {"itemLocatorPlayerLevel", Account.Instance.PlayerLevel},
                {"itemLocatorBuildingType", currentParkEntity.parkEntityData.cardType.ToString()},
                {"itemLocatorParkContext", SystemManager.Instance.CurrentGameStatus.ToString()}
            }, false);
        }
    }

    /// <summary>
    /// Closes whatever editor is open when the scenario ends: exits the coaster builder after
    /// cancelling node or piece selection, or cancels the open edit-mode view and quits edit mode,
    /// or cancels colour or blueprint editing. It then rebuilds the views around the main HUD and
    /// the scenario end view.
    /// </summary>
    private void OnScenarioEnded()
    {
        ViewManager vm = ViewManager.Instance;
        if (currentParkState == ParkState.CoasterEditorMode) {
            if (coasterEditor.InCoasterRunTestMode) {
                coasterEditor.ExitRunTestModeToMainHUD();
            } else {
                if (coasterEditor.ControlSuperNode != null || coasterEditor.SpecialtyPieceUnderEdition != null) {
                    coasterEditor.CancelNodeSelection();
                } else if (vm.IsActiveView(ViewEnum.PieceSelectionView)) {
                    vm.RemoveView(ViewEnum.PieceSelectionView);
                }
                coasterEditor.ExitCoasterBuilderMode();
            }
        } else if (currentParkState == ParkState.EditorMode) {
            if (vm.IsActiveView(ViewEnum.TerraformToolSelectionView)) {
                vm.GetActiveView<TerraformToolSelectionView>(ViewEnum.TerraformToolSelectionView).UI_CancelButton();
            } else if (vm.IsActiveView(ViewEnum.ParkEntityCategorySelectionView)) {
                vm.GetActiveView<ParkEntitySelectionView>(ViewEnum.ParkEntityCategorySelectionView).UI_CancelButton();
            } else if (vm.IsActiveView(ViewEnum.ParkEditorView)) {
                vm.GetActiveView<ParkEditorView>(ViewEnum.ParkEditorView).UI_CancelButton();
            }
            vm.GetActiveView<EditModeHUDView>(ViewEnum.EditModeHUDView).UI_QuitMode();
        } else if (vm.IsActiveView(ViewEnum.ParkEditorView)) { // for color variations and blueprints
            vm.GetActiveView<ParkEditorView>(ViewEnum.ParkEditorView).UI_CancelButton();
        }
        vm.RemoveAllViews(false);
        vm.AddView(ViewEnum.MainHUDView);
        EventSystem.Dispatch(GameStateEvent.NormalGameState);
        vm.AddView(ViewEnum.ParkScenarioEndView);
    }

    /// <summary>
    /// A second finger lifting ends a move the same way as a single touch end, so the entity is not
    /// left lifted.
    /// </summary>
    private void OnMultiTouchEnded() {
        if (movingParkEntity)
        {
            movingParkEntity = false;
            SnapParkEntityPosition();
            EventSystem.Dispatch(ParkEditorEvent.MovingParkEntityEnded);
            MoveParkEntityToGround(true);
        }
    }

    /// <summary>
    /// Lifts the entity models, optionally plays the lift sound, and always announces that a move
    /// started.
    /// </summary>
    private void MoveParkEntityOffGround(bool playSound)
    {
        if (currentParkEntity != null && currentParkEntity.parkEntityModels != null) {
            currentParkEntity.parkEntityModels.transform.DOMoveY(DIST_OFF_GROUND_MOVING, TWEEN_TIME);
        }
        if (playSound)
        {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.Lift, 1f);
        }
        EventSystem.Dispatch(ParkEditorEvent.MovingParkEntityStart);
    }

    /// <summary>
    /// Tweens the models back to the ground, optionally playing the placed effect.
    /// </summary>
    private void MoveParkEntityToGround(bool playPlacedVFX) {
        if (currentParkEntity != null && currentParkEntity.parkEntityModels != null) {
            currentParkEntity.parkEntityModels.transform.DOMoveY(0f, TWEEN_TIME);
            if (playPlacedVFX) {
                currentParkEntity.PlayPlacedVFX();
            }
        }
    }
}
