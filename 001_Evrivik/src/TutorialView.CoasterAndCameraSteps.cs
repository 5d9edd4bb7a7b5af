/*
 * Scripted tutorial steps written as coroutines that drive the park's views, input flags and
 * camera. One step opens the build menu filtered to wooden coasters and then hands off to a drag
 * loop. Other steps trim a closed coaster back to an open track, loop a hint marker over the
 * special-insert list, or open and close sets of views and then dispatch the normal game state.
 * The rest show the main HUD and pan the park camera to a landmark. Views are addressed by integer
 * ids, and the ones used more than once are named below.
 */
using UnityEngine;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Views;
using System.Collections;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.Events;
using UnityEngine.UI;

public partial class TutorialView : BaseView, IEventObserver {

    /// <summary>
    /// View ids passed to ViewManager; ids that appear only as literals stay unnamed.
    /// </summary>
    private const int ParkEntitySelectionViewId = 313982909;
    private const int MainHUDViewId = 1092875299;
    private const int CoasterBuildingViewId = 1587015844;
    private const int SpecialInsertSelectionViewId = -1684614697;
    private const int ThoughtBubblesViewId = 132109381;

    /// <summary>
    /// Keeps input blocked until the wooden build-your-own coaster button exists, then shows the
    /// hand hint and panel and starts DragCoasterLoop. The blocker is on and the panel hidden
    /// during setup, and the end reverses both.
    /// </summary>
    private IEnumerator ShowBuildMenuThenDragCoaster() {

        FullBlocker.gameObject.SetActive(true);
        panel.gameObject.SetActive(false);

        // When the selection view is already open, the HUD step is skipped and only the category
        // filters are reapplied.
        if (!ViewManager.Instance.IsActiveView(ParkEntitySelectionViewId)) {
            yield return StartCoroutine(ShowMainHUD());

            MainHUDView mainHUD = ViewManager.Instance.GetStayAliveView<MainHUDView>(MainHUDViewId);
            if (mainHUD != null) {
                mainHUD.OpenBuildMenu(false);
            }

            // Gives OpenBuildMenu one frame before polling; the poll waits with no timeout.
            yield return null;

            while (!ViewManager.Instance.IsActiveView(ParkEntitySelectionViewId)) {
                yield return null;
            }
        }

        if (ViewManager.Instance.IsActiveView(ParkEntitySelectionViewId)) {
            // Category, subcategory and filter are sent as three separate updates in this order.
            ViewManager.Instance.UpdateView(ParkEntitySelectionViewId, new object[] { ParkEntitySelectionView.SelectionViewUpdateType.SetCategory, CategoryEnum.Attraction, false });
            ViewManager.Instance.UpdateView(ParkEntitySelectionViewId, new object[] { ParkEntitySelectionView.SelectionViewUpdateType.SetSubCategory, SubCategoryEnum.Coaster, false });
            ViewManager.Instance.UpdateView(ParkEntitySelectionViewId, new object[] { ParkEntitySelectionView.SelectionViewUpdateType.SetFilter, FilterEnum.Wooden, false });
        }

        yield return new WaitForSeconds(0.1f);

        // Everything is disabled first, then only UI drag, screen input, screen input on UI and
        // drag are turned back on, so only dragging reaches the scene.
        InputSystem.DisableAllDispatch();
        InputSystem.OnUiDragEnable = true;
        InputSystem.OnScreenInputEnable = true;
        InputSystem.OnScreenInputOnUIEnable = true;
        InputSystem.OnDragEnable = true;
        DisableAllButtons();

        // Polls the hierarchy path every frame until the button has been instantiated; the hint
        // appears only after that.
        while (GameObject.Find("/ViewCanvas/Main/ParkEntitySelectionHUDView(Clone)/HUDElements/AttractionEntitiesList/Scroll View/Viewport/Content/ParkEntityDataButton_Wooden_BYO") == null) {
            yield return null;
        }
        HandDown.enabled = true;
        panel.gameObject.SetActive(true);
        FullBlocker.gameObject.SetActive(false);
        // Started without yield, so this coroutine ends while the drag loop keeps running.
        StartCoroutine(DragCoasterLoop());
    }

    /// <summary>
    /// If the coaster's spline is closed, removes nodes until it opens. The step then frees the
    /// camera and coaster controls while the DragAddNode tutorial stays current.
    /// </summary>
    IEnumerator ThenDragAddNode() {

        if (coasterUnderConstruction != null && coasterUnderConstruction.SplineComp != null && coasterUnderConstruction.SplineComp.isClosed) {
            // Two RemoveNode events are dispatched with a frame between them, then the building
            // view, if open, is told to refresh its length info.
            EventSystem.Dispatch(CoasterBuildingEvent.RemoveNode);
            yield return null;
            EventSystem.Dispatch(CoasterBuildingEvent.RemoveNode);

            if (ViewManager.Instance.IsActiveView(CoasterBuildingViewId)) {
                CoasterBuildingView.CoasterBuildingViewCommandStruct s;
                s = new CoasterBuildingView.CoasterBuildingViewCommandStruct();
                s.command= CoasterBuildingView.COASTER_BUILDING_VIEW_COMMAND.UPDATE_COASTER_LENGTH_INFO;
                ViewManager.Instance.UpdateView(CoasterBuildingViewId, s);
            }

            yield return null;

            // Waits until the spline is no longer closed, or until the coaster or its spline
            // becomes null.
            while (coasterUnderConstruction != null && coasterUnderConstruction.SplineComp != null && coasterUnderConstruction.SplineComp.isClosed) {
                yield return null;
            }
        }

        // A still-closed spline here dispatches NodeAdded to the tutorial and ends the step
        // without freeing the camera.
        if (coasterUnderConstruction != null && coasterUnderConstruction.SplineComp != null && coasterUnderConstruction.SplineComp.isClosed) {
            EventSystem.Dispatch(TutorialEvent.Tutorial, "NodeAdded");
            yield break;
        }

        // SeeCoaster runs through CoroutineRunner, not this view, and input is narrowed to screen
        // input, drag, pinch and twist for camera moves.
        CoroutineRunner.RunCoroutine(SeeCoaster());
        EnableAllButtons();
        InputSystem.DisableAllDispatch();
        InputSystem.OnScreenInputEnable = true;
        InputSystem.OnScreenInputOnUIEnable = true;
        InputSystem.OnDragEnable = true;
        InputSystem.OnPinchEnable = true;
        InputSystem.OnTwistEnable = true;

        // Every frame while the current tutorial's trigger is DragAddNode, buttons are enabled,
        // disabled, then the coaster buttons are set with the given flags, so the restriction is
        // reapplied each frame.
        while (currentTuto != null && currentTuto.triggerId == string_DragAddNode) {
            EnableAllButtons();
            DisableAllButtons();
            DisableCoasterButtons(true, true, true, true, false);
            yield return null;
        }
    }

    /// <summary>
    /// Only when the special-insert selection view is not open, waits one frame and starts
    /// SelectLastSuperNode; otherwise it does nothing.
    /// </summary>
    private IEnumerator WaitThenSelectLastSuperNode() {
        if (!ViewManager.Instance.IsActiveView(SpecialInsertSelectionViewId)) {
            yield return null;
            CoroutineRunner.RunCoroutine(SelectLastSuperNode());
        }
    }

    #region Special Insert Tutorial

    /// <summary>
    /// Disables the special-insert close button, then slides the marker from DragStart to DragEnd
    /// over 0.5 s, pauses 0.5 s and starts itself again, so the hint repeats until the coroutine is
    /// stopped.
    /// </summary>
    private IEnumerator WaitThenDragSpecialInsert()
    {
        InputSystem.EnableAllDispatch();

        GameObject gObj = GameObject.FindGameObjectWithTag(SpecialInsertSelectionView_CloseButton);
        if (gObj != null) {
            Button b = gObj.GetComponent<Button>();
            if (b != null) {
                b.enabled = false;
            }
        }

        float delay = 0.5f;
        float currDelay = 0;
        while (currDelay < delay) {
            // The hand hint is shown only while view -1089172448 is inactive, checked every frame.
            HandDown.enabled = !ViewManager.Instance.IsActiveView(-1089172448);
            currDelay += Time.deltaTime;
            // Both ends are shifted left by 12% of the camera's pixel width, e.g. 120 units on a
            // 1000-pixel-wide view. At currDelay 0.25 the fraction is 0.5, so the marker sits
            // halfway; Lerp clamps an overshoot on the last frame to 1.
            Marker.transform.position = Vector3.Lerp(DragStart.position-Vector3.right*0.12f* Camera.main.pixelRect.width,
                DragEnd.position - Vector3.right * 0.12f * Camera.main.pixelRect.width, currDelay / delay);
            yield return null;
        }

        yield return waitFor0_5SecondsInstance;

        StartCoroutine(WaitThenDragSpecialInsert());
    }

    #endregion

    #region Play Bubble

    /// <summary>
    /// Acts only when view -1089172448 is open: removes it, sets the HUD to full view, adds the
    /// same three views as CloseEntitySelectionForTuts and returns to the normal game state. Either
    /// way it yields one frame.
    /// </summary>
    private IEnumerator SwitchSceneForTuts() {
        Copper.Module.ViewManagerSystem.ViewManager viewManager_Close = ViewManager.Instance;

        if (viewManager_Close.IsActiveView(-1089172448)) {
            viewManager_Close.RemoveView(-1089172448, null, false);
            viewManager_Close.UpdateView(MainHUDViewId, MainHUDView.UpdateViewCommand.ChangeToFullView);
            viewManager_Close.AddView(1853603354, null);
            viewManager_Close.AddView(-113180429, null);
            viewManager_Close.AddView(1787026596, null);
            EventSystem.Dispatch(GameStateEvent.NormalGameState);
        }

        yield return null;
    }

    /// <summary>
    /// Same as SwitchSceneForTuts but closes the park entity selection view and leaves the HUD mode
    /// unchanged.
    /// </summary>
    private IEnumerator CloseEntitySelectionForTuts() {
        Copper.Module.ViewManagerSystem.ViewManager viewManager_Close = ViewManager.Instance;

        if (viewManager_Close.IsActiveView(ParkEntitySelectionViewId)) {
            viewManager_Close.RemoveView(ParkEntitySelectionViewId, null, false);
            viewManager_Close.AddView(1853603354, null);
            viewManager_Close.AddView(-113180429, null);
            viewManager_Close.AddView(1787026596, null);
            EventSystem.Dispatch(GameStateEvent.NormalGameState);
        }

        yield return null;
    }

    #endregion

    /// <summary>
    /// Removes a fixed list of views unconditionally, closes the mission bubble, then restores the
    /// HUD and three companion views and dispatches the normal game state.
    /// </summary>
    IEnumerator ExitMenus() {
        var viewManager = ViewManager.Instance;

        viewManager.RemoveView(-1089172448, null, false);
        viewManager.RemoveView(ParkEntitySelectionViewId, null, false);
        viewManager.RemoveView(-1296055316, null, false);
        viewManager.RemoveView(1212332956, null, false);
        viewManager.RemoveView(-280591653, null, false);
        viewManager.RemoveView(127869906, null, false);
        viewManager.RemoveView(-1073770026, null, false);
        viewManager.RemoveView(698742152, null, false);
        viewManager.RemoveView(1267472393, null, false);
        viewManager.RemoveView(1001788506, null, false);
        viewManager.RemoveView(-223778784, null, false);

        MissionBubble.CloseMissionBubble();

        // Each view is added only if not already active, so calling this twice does not add
        // duplicates.
        if (!viewManager.IsActiveView(MainHUDViewId)) {
            viewManager.AddView(MainHUDViewId, null);
        }
        if (!viewManager.IsActiveView(1853603354)) {
            viewManager.AddView(1853603354, null);
        }
        if (!viewManager.IsActiveView(-113180429)) {
            viewManager.AddView(-113180429, null);
        }
        if (!viewManager.IsActiveView(1787026596)) {
            viewManager.AddView(1787026596, null);
        }

        EventSystem.Dispatch(GameStateEvent.NormalGameState);
        yield return null;
    }

    /// <summary>
    /// Brings the main HUD back in full view, adding it first if it is not open.
    /// </summary>
    private IEnumerator ShowMainHUD() {
        var viewManager = ViewManager.Instance;
        if (!viewManager.IsActiveView(MainHUDViewId)) {
            viewManager.AddView(MainHUDViewId, null);
        }
        // Full view is requested even when the HUD was already active, so a HUD left in empty view
        // is restored.
        viewManager.UpdateView(MainHUDViewId, MainHUDView.UpdateViewCommand.ChangeToFullView);
        yield return null;
    }

    /// <summary>
    /// Reverse of the full-view request in ShowMainHUD; the HUD view stays active.
    /// </summary>
    private IEnumerator ChangeMainHUDToEmptyView() {
        ViewManager.Instance.UpdateView(MainHUDViewId, MainHUDView.UpdateViewCommand.ChangeToEmptyView);
        yield return null;
    }

    private IEnumerator RemoveViewForTuts() {
        ViewManager.Instance.RemoveView(-1073770026, null, false);
        yield return null;
    }

    #region Camera Pans

    /// <summary>
    /// Shows the HUD, dismisses thought bubbles if that view is open, then centres the camera on
    /// the train station.
    /// </summary>
    private IEnumerator PanToMasterTrainStation() {

        yield return StartCoroutine(ShowMainHUD());

        var viewManager = ViewManager.Instance;
        if (viewManager.IsActiveView(ThoughtBubblesViewId)) {
            PeepsThoughtsDisplayManager.Instance.OnThoughtBubblesViewTapped();
        }

        TrainStationLandmark trainStation = FindObjectOfType<TrainStationLandmark>();
        if (trainStation != null) {
            ParkCamera ParkCamera = Camera.main.GetComponent<ParkCamera>();
            // The landmark's world x and z become the camera's 2D destination, with zoom distance
            // 30 and rotation 0; with no station found the camera does not move.
            ParkCamera.SetDestPos(new Vector2(trainStation.transform.position.x, trainStation.transform.position.z));
            ParkCamera.SetZoomDist(30);
            ParkCamera.SetRotationPos(0);
        }
    }

    /// <summary>
    /// Same sequence as PanToMasterTrainStation, aimed at the first BillboardLandmark found.
    /// </summary>
    private IEnumerator PanToBillboard() {

        yield return StartCoroutine(ShowMainHUD());

        var viewManager = ViewManager.Instance;
        if (viewManager.IsActiveView(ThoughtBubblesViewId)) {
            PeepsThoughtsDisplayManager.Instance.OnThoughtBubblesViewTapped();
        }

        BillboardLandmark trainStation = FindObjectOfType<BillboardLandmark>();
        if (trainStation != null) {
            ParkCamera ParkCamera = Camera.main.GetComponent<ParkCamera>();
            ParkCamera.SetDestPos(new Vector2(trainStation.transform.position.x, trainStation.transform.position.z));
            ParkCamera.SetZoomDist(30);
            ParkCamera.SetRotationPos(0);
        }
    }

    private IEnumerator PanToMall() {

        yield return StartCoroutine(ShowMainHUD());

        var viewManager = ViewManager.Instance;
        if (viewManager.IsActiveView(ThoughtBubblesViewId)) {
            PeepsThoughtsDisplayManager.Instance.OnThoughtBubblesViewTapped();
        }

        // Scans all landmark buildings and pans to the first one whose type is Mall; later malls
        // are ignored because of the break, and with none the camera stays put.
        LandmarkBuilding[] trainStations = FindObjectsOfType<LandmarkBuilding>();
        if (trainStations != null) {
            for (int i = 0; i < trainStations.Length; i++) {
                LandmarkBuilding lmBuild = trainStations[i];

                if (lmBuild.landmarkType == LandmarksIconMarkerManager.LandmarksMarker.Mall) {
                    ParkCamera ParkCamera = Camera.main.GetComponent<ParkCamera>();
                    ParkCamera.SetDestPos(
                        new Vector2(lmBuild.transform.position.x, lmBuild.transform.position.z));
                    ParkCamera.SetZoomDist(30);
                    ParkCamera.SetRotationPos(0);
                    break;
                }
            }
        }
    }

    #endregion
}
