/*
 * Drives the park's orbit camera: the camera is a child of a target object that carries the ground
 * position and the pitch and yaw, and the camera's local z offset is the zoom distance. Touch
 * callbacks from InputSystem only record intent (a pan destination, a pinch ratio, a yaw change),
 * and LateUpdate applies it each frame, easing pans toward destinationPosition with SmoothDamp.
 * Game and park-editor events from EventSystem hook up input on park entry, switch post-processing
 * and set the lock flags that decide which gestures act. Public methods move the camera with
 * DOTween for focused editing, and while translation is locked, zoom and rotation pivot about
 * forcedTargetPoint. ReturnCameraToNormalPosition rebuilds the target and the zoom from wherever
 * the camera ended up.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Copper.Utils;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Data;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.GameState;

public class ParkCamera : MonoBehaviour, IEventObserver
{
    /// <summary>
    /// A pan whose remaining ground distance falls below this snaps to its destination, and
    /// UpdatePosition reports it finished.
    /// </summary>
    private const float MIN_DISTANCE_UPDATE_POSITION = 0.1f;
    /// <summary>
    /// Passed to bb2d.clamp with every pan destination.
    /// </summary>
    private const float CAMERA_LIMIT = -8f;    
    /// <summary>
    /// Scales the ground-space drag offset; at 1 the destination moves exactly as far as the ground
    /// point under the finger.
    /// </summary>
    private const float PANNING_SPEED = 1f;
    /// <summary>
    /// Zoom distance change per unit of pinch ratio in free mode; LOCKED_ZOOM_SPEED is the per-unit
    /// move toward forcedTargetPoint when translation is locked.
    /// </summary>
    private const float ZOOM_SPEED = 20f;
    private const float LOCKED_ZOOM_SPEED = 60f;

    /// <summary>
    /// Only this layer gets a custom cull distance; the other 31 entries stay 0, which Unity treats
    /// as the far clip plane.
    /// </summary>
    private const int ANIMATED_OBJECT_LAYER = 14;
    private const float ANIMATED_OBJECT_CULL_DISTANCE = 260f;

    /// <summary>
    /// In locked zoom the camera stops at zoomMinDistance times this factor from the pivot, so with
    /// a minimum of 20 it stops 50 units away.
    /// </summary>
    float focusedMinZoomModifier = 2.5f;

    /// <summary>
    /// Zoom range comes from user settings divided by ZOOM_FACTOR in Start; zoomDifDistance is the
    /// denominator of zoomRatio, and nodeAdditionZoomDistance is the far limit for locked zoom.
    /// </summary>
    private float zoomMaxDistance;
    public float ZoomMaxDistance { get { return zoomMaxDistance; } }
    private float zoomMinDistance;
    public float ZoomMinDistance { get { return zoomMinDistance; } }
    private float zoomDifDistance;
    private float nodeAdditionZoomDistance;

    /// <summary>
    /// Divisor applied to both user zoom settings, so a setting of 203.1746 gives a distance of
    /// 100.
    /// </summary>
    private const float ZOOM_FACTOR = 2.031746f;

    /// <summary>
    /// Overwritten in Start with this object's parent, so the serialized value isn't kept.
    /// </summary>
    [SerializeField]
    private GameObject cameraTarget;    
    private UserSettingsData userSettings;

    /// <summary>
    /// movementLocked blocks single-finger drag, pinch, twist and most tweened moves;
    /// translationLocked ignores drags and makes zoom and rotation act about forcedTargetPoint.
    /// </summary>
    private bool movementLocked;
    private bool translationLocked;
    private bool centerCameraMove;
   
    /// <summary>
    /// Intent flags that the touch handlers set and LateUpdate consumes.
    /// </summary>
    private bool isPanning;
    private bool isRotating;
    private bool isZooming;

    /// <summary>
    /// When true, SetCameraPositionToNode and SetCameraPositionToNodeHeight do nothing.
    /// </summary>
    public bool testLock = false;

    /// <summary>
    /// Target ground position kept as (x, z); SmoothDamp starts from here each frame.
    /// </summary>
    private Vector2 currentPos;
    [SerializeField]
    private float panningSmoothing = 0.12f;
    private Vector2 destinationPosition;
    /// <summary>
    /// Starts true, so two-finger drags are ignored except between PaintingPathStart and
    /// ConfirmButtonPressed.
    /// </summary>
    private bool multiMovementLocked = true;
    [SerializeField]
    private float swipeDistMultiplier = 1.75f;

    /// <summary>
    /// Pan bounds given through SetBB2D; every destination is clamped by it.
    /// </summary>
    private Bbox2_s bb2d;

    /// <summary>
    /// Pitch stays fixed; only yaw changes through twist or SetRotationPos.
    /// </summary>
    private float currentPitch = 45f;
    private float currentYaw;
    /// <summary>
    /// Latest twist angle, applied once and then reset to 0.
    /// </summary>
    private float yawChange;

    private float currentZoomDistance;
    public float CurrentZoomDistance { get { return currentZoomDistance; } }
    /// <summary>
    /// 0 at zoomMinDistance and 1 at zoomMaxDistance, recomputed in UpdateZoom.
    /// </summary>
    private float zoomRatio;
    public float ZoomRatio { get { return zoomRatio; } }
    /// <summary>
    /// Saved camera local z, which is negative along the view, compared in
    /// ReturnCameraToNormalPosition.
    /// </summary>
    private float currentLocalZoom;

    /// <summary>
    /// Ground point under the finger when the current drag began; destinations are measured from
    /// it.
    /// </summary>
    private Vector3 panningInputPos;
    /// <summary>
    /// Last pinch ratio of the frame, cleared after LateUpdate applies it.
    /// </summary>
    private float pinchRatio;

    // Tweening
    private const float TWEEN_TIME = 0.15f;
    private const float COASTER_EDIT_TWEEN_TIME = 0.225f;
    private const float COASTER_MOVEMENT_MULTIPLIER = 0.5f;
    /// <summary>
    /// Set by every tween or forced move; ReturnCameraToNormalPosition only rebuilds the rig while
    /// this is true.
    /// </summary>
    private bool cameraForceMoved = false;
    /// <summary>
    /// Local offset captured before a forced move, so SetCameraCenteredToPoint with a forward
    /// vector can tween back to it.
    /// </summary>
    private Vector3 currentLocalPosition;
    // Camera movement
    public Vector3 forcedTargetPoint = Vector3.zero;
    /// <summary>
    /// SmoothDamp velocity state, zeroed by StopPanning so a new pan starts from rest.
    /// </summary>
    private Vector3 cameraVelocity = Vector3.zero;

    /// <summary>
    /// Sets up shared camera references, the cull distances and the zoom range, then places the
    /// camera. With a range of 20 to 60 the camera starts at distance 40 (zoomRatio 0.5) and
    /// nodeAdditionZoomDistance is 160. Input handlers are hooked only later, on ParkEntered.
    /// </summary>
    protected void Start()
    {
        userSettings = Evrivik.RCTM.Data.Settings.Instance.UserSettingsData;
        CameraUtils.MainCamera = Camera.main;
        QualitySettings.Instance.EnablePostProcessing(CameraUtils.MainCamera);
        CameraUtils.parkCamera = this;

        Camera parkCamera = GetComponent<Camera>();
        if (parkCamera != null)
        {
            // Unity has 32 layers, so the array covers each one.
            float[] layerCullDistances = new float[32];
            layerCullDistances[ANIMATED_OBJECT_LAYER] = ANIMATED_OBJECT_CULL_DISTANCE;
            parkCamera.layerCullDistances = layerCullDistances;
        }

        zoomMaxDistance = userSettings.GetZoomOutSetting() / ZOOM_FACTOR;
        zoomMinDistance = userSettings.GetZoomInSetting() / ZOOM_FACTOR;
        zoomDifDistance = zoomMaxDistance - zoomMinDistance;
        currentZoomDistance = (zoomMinDistance + zoomMaxDistance) / 2;
        nodeAdditionZoomDistance = 100 + zoomMaxDistance;

        cameraTarget = transform.parent.gameObject;
        transform.parent = cameraTarget.transform;
        // yawChange is still 0 here, so this only applies the fixed pitch and the stored yaw to
        // the target.
        UpdateRotation();
        UpdateZoom();

        // Syncs the pan origin with the target's current ground position.
        currentPos = new Vector2(gameObject.transform.parent.transform.position.x, gameObject.transform.parent.transform.position.z);

        EventSystem.Register(this, new System.Type[] { typeof(ParkEditorEvent), typeof(GameStateEvent) });
    }

    /// <summary>
    /// Subscribes the gesture handlers; UnregisterInputEvents removes the same set in OnDestroy.
    /// </summary>
    void RegisterInputEvents()
    {
        InputSystem.onScreenInput += OnScreenInputHandler;
        InputSystem.onTap += OnTapHandler;
        InputSystem.onHold += OnHoldHandler;
        InputSystem.onDrag += OnDragHandler;
        InputSystem.onMultiDrag += OnMultiDragHandler;
        InputSystem.onPinch += OnPinchHandler;
        InputSystem.onTwist += OnTwistHandler;
        InputSystem.onSingleTouchEnded += OnSingleTouchEndedHandler;
        InputSystem.onMultiTouchEnded += OnMultiTouchEndedHandler;
    }

    void UnregisterInputEvents()
    {
        InputSystem.onScreenInput -= OnScreenInputHandler;
        InputSystem.onTap -= OnTapHandler;
        InputSystem.onHold -= OnHoldHandler;
        InputSystem.onDrag -= OnDragHandler;
        InputSystem.onMultiDrag -= OnMultiDragHandler;
        InputSystem.onPinch -= OnPinchHandler;
        InputSystem.onTwist -= OnTwistHandler;
        InputSystem.onSingleTouchEnded -= OnSingleTouchEndedHandler;
        InputSystem.onMultiTouchEnded -= OnMultiTouchEndedHandler;
    }

    /// <summary>
    /// DOKill stops tweens on this camera's transform only, not those on cameraTarget.
    /// </summary>
    protected void OnDestroy()
    {
        UnregisterInputEvents();
        EventSystem.Unregister(this, new System.Type[] { typeof(ParkEditorEvent), typeof(GameStateEvent) });
        transform.DOKill();
    }

    /// <summary>
    /// Runs after the frame's input callbacks, so gestures gathered this frame are applied together
    /// in the order zoom, rotation, pan.
    /// </summary>
    protected void LateUpdate()
    {
        if (isZooming)
        {
            if (!translationLocked)
            {
                Zoom(pinchRatio);
            }
            else
            {
                ZoomFromCurrentPoint(pinchRatio, forcedTargetPoint);
            }
            // Clearing the ratio keeps a pinch from being applied again on frames with no new
            // pinch event.
            pinchRatio = 0;
        }

        if (isRotating)
        {
            if (!translationLocked)
            {
                UpdateRotation();
            }
            else
            {
                RotateAroundTarget(forcedTargetPoint);
            }
        }

        if (isPanning)
        {
            // Panning continues when single-finger movement is free or two-finger movement is
            // open, as during path painting.
            if (!movementLocked || !multiMovementLocked || centerCameraMove)
            {
                // UpdatePosition returns true on arrival, which ends the pan.
                isPanning = !UpdatePosition();
                centerCameraMove = centerCameraMove ? isPanning : false;
            }
        }
    }

    /// <summary>
    /// Any new screen input stops a coasting pan, so touching the screen halts the camera.
    /// </summary>
    void OnScreenInputHandler(Vector2 inputPosition)
    {
        if (isPanning)
        {
            StopPanning();
        }
    }

    void OnTapHandler(Vector2 tapPosition)
    {
        if (isPanning)
        {
            StopPanning();
        }
    }

    void OnHoldHandler(Vector2 holdPosition)
    {
        StopPanning();
    }

    /// <summary>
    /// On the first drag frame the anchor becomes the ground point under the previous finger
    /// position; later frames keep it until the pan stops.
    /// </summary>
    void OnDragHandler(Vector2 prevDragPos, Vector2 curDragPos)
    {
        if (!movementLocked && !translationLocked)
        {           
            if (!isPanning)
            {
                panningInputPos = CameraUtils.ScreenToGround(prevDragPos);
            }

            UpdateDestPos(curDragPos);
        }
    }

    /// <summary>
    /// Same as OnDragHandler but gated by multiMovementLocked, so two fingers can pan while
    /// one-finger input paints a path.
    /// </summary>
    void OnMultiDragHandler(Vector2 prevDragPos, Vector2 curDragPos)
    {
        if (!multiMovementLocked && !translationLocked)
        {
            if (!isPanning)
            {
                panningInputPos = CameraUtils.ScreenToGround(prevDragPos);
            }
            UpdateDestPos(curDragPos);
        }
    }

    /// <summary>
    /// Stores the latest ratio rather than summing, so only the last pinch of a frame counts; a
    /// positive ratio zooms in.
    /// </summary>
    void OnPinchHandler(float screenPinchRatio)
    {
        if (!movementLocked)
        {
            StopPanning();
            isZooming = true;
            pinchRatio = screenPinchRatio;
        }       
    }

    /// <summary>
    /// Likewise only the last twist angle of a frame is kept.
    /// </summary>
    void OnTwistHandler(float angleChange)
    {
        if (!movementLocked)
        {
            StopPanning();
            isRotating = true;
            yawChange = angleChange;
        }       
    }

    /// <summary>
    /// Ends pinch and twist; a pan still running is extended by SwipeDestPos to coast past where
    /// the finger stopped.
    /// </summary>
    void OnSingleTouchEndedHandler(Vector2 currentPosition)
    {
        isRotating = false;
        isZooming = false;
        if (isPanning && !movementLocked)
        {
            SwipeDestPos();
        }       
    }

    /// <summary>
    /// Clears the zoom and rotate flags only when movement isn't locked.
    /// </summary>
    void OnMultiTouchEndedHandler()
    {
        if (!movementLocked)
        {
            movementLocked = false;
            isRotating = false;
            isZooming = false;
        }
    }   

    public void HandleEvent(System.IComparable gameEvent, object data)
    {
        if (gameEvent is GameStateEvent)
        {
            switch ((GameStateEvent)gameEvent)
            {
                // Input only begins once the park is entered.
                case GameStateEvent.ParkEntered:
                    RegisterInputEvents();
                    break;

                //Turning off post processing
                case GameStateEvent.CoasterBuildingState:
                case GameStateEvent.HeatmapsState:
                case GameStateEvent.ParkEditorModeState:
                    QualitySettings.Instance.ForcePostProcessingOff(CameraUtils.MainCamera);
                    break;

                case GameStateEvent.QuitCoasterBuildingState:
                case GameStateEvent.QuitHeatmapsState:
                case GameStateEvent.QuitParkEditorModeState:
                    QualitySettings.Instance.EnablePostProcessing(CameraUtils.MainCamera);
                    break;
            }
        }

        if (gameEvent is ParkEditorEvent)
        {
            switch ((ParkEditorEvent)gameEvent)
            {
                #region LockMovementWhilePanningAndBuilding
                // Single-finger camera movement is locked while moving entities, painting fences,
                // building coasters or tap-drag removing, and unlocked by any of the end, cancel
                // or delete events below.
                case ParkEditorEvent.MovingParkEntityStart:
                case ParkEditorEvent.PaintingFenceStarted:
                case ParkEditorEvent.BuildingCoasterStart:
                case ParkEditorEvent.ParkEditorModeTapAndDragRemoveStarted:
                    movementLocked = true;
                    break;
                case ParkEditorEvent.CancelButtonPressed:
                case ParkEditorEvent.MovingParkEntityEnded:
                case ParkEditorEvent.PaintingFenceEnded:
                case ParkEditorEvent.DeleteButtonPressed:
                case ParkEditorEvent.BuildingCoasterEnded:
                case ParkEditorEvent.ParkEditorModeTapAndDragRemoveEnded:
                    movementLocked = false;
                    break;

                #endregion
                // Path painting locks single-finger panning but opens two-finger panning; only
                // ConfirmButtonPressed closes it again.
                case ParkEditorEvent.PaintingPathStart:
                    movementLocked = true;
                    multiMovementLocked = false;
                    break;

                case ParkEditorEvent.ConfirmButtonPressed:
                    movementLocked = false;
                    multiMovementLocked = true;
                    break;
            }
        }
    }

    public void LockMovement(bool lockvalue)
    {
        movementLocked = lockvalue;
    }

    public void LockTranslation(bool lockvalue)
    {
        translationLocked = lockvalue;
    }

    /// <summary>
    /// UpdateZoom clamps the result, so with ZOOM_SPEED 20 a ratio of 0.05 brings the camera 1 unit
    /// closer, within range.
    /// </summary>
    void Zoom(float screenPinchRatio)
    {
        currentZoomDistance -= screenPinchRatio * ZOOM_SPEED;

        UpdateZoom();
    }

    /// <summary>
    /// Moves the camera along its line to the pivot, keeping the new distance between
    /// zoomMinDistance × focusedMinZoomModifier and nodeAdditionZoomDistance. With a minimum of 50,
    /// a distance of 52 and a ratio of 0.1, the desired 46 is clamped to 50, so the camera moves
    /// only 2 units.
    /// </summary>
    void ZoomFromCurrentPoint(float screenPinchRatio, Vector3 target)
    {
        Vector3 camera2target = target - transform.position;

        float currentCameraDistance = camera2target.magnitude;
        float tmpZoomDistance = screenPinchRatio * LOCKED_ZOOM_SPEED;
        float newZoom = Mathf.Clamp(currentCameraDistance - tmpZoomDistance, zoomMinDistance * focusedMinZoomModifier, nodeAdditionZoomDistance);
        tmpZoomDistance = currentCameraDistance - newZoom;

        // Normalizing turns the distance change into a step along the view line; Unity normalizes
        // a near-zero vector to zero, so a camera already at the pivot stays put.
        camera2target.Normalize();
        transform.position += tmpZoomDistance * camera2target;
    }

    /// <summary>
    /// Eases the target toward destinationPosition on the y = 0 plane and returns true once it is
    /// within MIN_DISTANCE_UPDATE_POSITION, after snapping it there.
    /// </summary>
    bool UpdatePosition()
    {
        Vector3 currentPosition = new Vector3(currentPos.x, 0, currentPos.y);
        Vector3 destinationPos = new Vector3(destinationPosition.x, 0, destinationPosition.y);
        float distanceBetween = Vector3.Distance(currentPosition, destinationPos);

        // Reports the remaining distance each frame to the tutorial listeners.
        EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, "MoveCamera", distanceBetween);

        if (distanceBetween < MIN_DISTANCE_UPDATE_POSITION)
        {
            currentPos = destinationPosition;
            cameraTarget.transform.position = destinationPos;
            return true;
        }
        else
        {
            Vector3 tpos = Vector3.SmoothDamp(currentPosition, destinationPos, ref cameraVelocity, panningSmoothing);
            currentPos = new Vector2(tpos.x, tpos.z);
            cameraTarget.transform.position = tpos;
            return false;
        }
    }

    /// <summary>
    /// Moves the destination opposite to the finger's ground offset, so the ground seems to follow
    /// the finger: a finger 3 units +x from the anchor puts the destination 3 units -x of
    /// currentPos.
    /// </summary>
    void UpdateDestPos(Vector2 inputPosition)
    {
        Vector3 inputDif = CameraUtils.ScreenToGround(inputPosition) - panningInputPos;
        Vector2 tmpPos = new Vector2(currentPos.x - inputDif.x * PANNING_SPEED, currentPos.y - inputDif.z * PANNING_SPEED);
        destinationPosition = bb2d.clamp(tmpPos, CAMERA_LIMIT);
        isPanning = true;
    }

    /// <summary>
    /// While movement is locked the target jumps straight to the clamped point, since LateUpdate
    /// would not advance a pan; otherwise the move is eased.
    /// </summary>
    public void SetDestPos(Vector2 pos)
    {
        destinationPosition = bb2d.clamp(pos, CAMERA_LIMIT);
        if(movementLocked)
        {
            Vector3 dest3d = new Vector3(destinationPosition.x, 0, destinationPosition.y);
            currentPos = destinationPosition;
            cameraTarget.transform.position = dest3d;
        }
        else
        {
            isPanning = true;
        }        
    }

    /// <summary>
    /// UpdateZoom clamps the value into the user's zoom range.
    /// </summary>
    public void SetZoomDist(float zoom)
    {
        currentZoomDistance = zoom;
        UpdateZoom();
    }

    /// <summary>
    /// Stretches the remaining pan offset: from (0,0) with destination (2,0) the new destination is
    /// (3.5,0), then clamped to bb2d.
    /// </summary>
    void SwipeDestPos()
    {
        Vector2 swipeDist = destinationPosition - currentPos;
        swipeDist *= swipeDistMultiplier;
        destinationPosition = bb2d.clamp(currentPos + swipeDist, CAMERA_LIMIT);
    }

    /// <summary>
    /// Pointing the destination at the current position and zeroing the velocity keeps a later pan
    /// from jumping or starting with stale speed.
    /// </summary>
    void StopPanning()
    {
        isPanning = false;
        destinationPosition = currentPos;
        cameraVelocity = Vector3.zero;
    }

    /// <summary>
    /// Turns the target, not the camera, so the camera's local offset orbits with it; the change is
    /// consumed and reset.
    /// </summary>
    void UpdateRotation()
    {
        currentYaw += yawChange;

        EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, "RotateCamera", yawChange);
        cameraTarget.transform.rotation = Quaternion.Euler(currentPitch, currentYaw, 0);
        yawChange = 0;
    }

    /// <summary>
    /// Rotates the camera itself around a vertical axis through the pivot; currentYaw is left alone
    /// until ReturnCameraToNormalPosition re-derives it.
    /// </summary>
    void RotateAroundTarget(Vector3 target)
    {
        transform.RotateAround(target, Vector3.up, yawChange);
        yawChange = 0;
    }

    public void SetRotationPos(float rotation)
    {
        currentYaw = rotation;
        cameraTarget.transform.rotation = Quaternion.Euler(currentPitch, currentYaw, 0); 
    }

    /// <summary>
    /// Clamps the distance and places the camera on the target's local -z axis. With a range of 20
    /// to 60, a distance of 70 becomes 60, giving zoomRatio 1 and a local position of (0,0,-60).
    /// </summary>
    void UpdateZoom()
    {
        currentZoomDistance = Mathf.Clamp(currentZoomDistance, zoomMinDistance, zoomMaxDistance);
        zoomRatio = (currentZoomDistance - zoomMinDistance) / zoomDifDistance;

        EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, "ZoomCamera", zoomRatio);
        transform.localPosition = new Vector3(0, 0, -currentZoomDistance);
    }

    public void SetBB2D(Bbox2_s bb2d)
    {
        this.bb2d = bb2d;
    }

    /// <summary>
    /// The local offset is captured even when movement is locked, although the tweens only start
    /// when it is unlocked.
    /// </summary>
    public void SetCameraPositionAndRotation(Vector3 cameraPosition, Vector3 toRotation)
    {
        currentLocalPosition = transform.localPosition;
        if (!movementLocked)
        {
            transform.DOMove(cameraPosition, TWEEN_TIME, false);
            transform.DORotate(toRotation, TWEEN_TIME);
            cameraForceMoved = true;
        }        
    }
    
    public void SetCameraPositionAndAlignToVector(Vector3 cameraPosition, Vector3 forward)
    {
        if (!movementLocked)
        {
            // The forward vector is turned into Euler angles for DORotate.
            Vector3 alignedRotation = VectorMath.YawPitchFromForward(forward);
            transform.DOMove(cameraPosition, TWEEN_TIME, false);
            transform.DORotate(alignedRotation, TWEEN_TIME); 
            cameraForceMoved = true;
        }
    }  

    /// <summary>
    /// Moves without rotating and records the pivot for later locked zoom and rotation.
    /// </summary>
    public void SetCameraPositionAndKeepOrientation(Vector3 cameraPosition, Vector3 targetPos)
    {
        if (!movementLocked)
        {
            forcedTargetPoint = targetPos;
            transform.DOMove(cameraPosition, TWEEN_TIME, false);
            cameraForceMoved = true;
        }       
    }    

    /// <summary>
    /// Caps the camera's distance at half of zoomMaxDistance and raises it to at least
    /// zoomMinDistance: with a range of 20 to 60, local z -50 gives 30 and -10 gives 20. Movement
    /// stays locked while target and camera tween, and DelayedAction unlocks it and runs the
    /// callback.
    /// </summary>
    public void SetCameraPositionToNode(GameObject target, System.Action callback)
    {
        if(testLock == false)
        {
            float tmpZoomDistance = Mathf.Abs(transform.localPosition.z) > zoomMaxDistance * 0.5f ?
                            Mathf.Sign(transform.localPosition.z) * zoomMaxDistance * 0.5f : transform.localPosition.z;

            if (Mathf.Abs(tmpZoomDistance) < zoomMinDistance)
            {
                //Closer
                tmpZoomDistance = -zoomMinDistance;
            }
            else if (Mathf.Abs(tmpZoomDistance) > zoomMaxDistance)
            {
                //Farther
                tmpZoomDistance = -zoomMaxDistance;
            }

            //Lock camera while moving
            movementLocked = true;

            cameraTarget.transform.DOMove(target.transform.position, COASTER_EDIT_TWEEN_TIME);
            forcedTargetPoint = target.transform.position;

            Vector3 dest = Vector3.zero;
            dest.z = -Mathf.Abs(tmpZoomDistance);
            // Rotating by the camera's local rotation keeps it at that distance along its own view
            // line rather than the target's z axis.
            dest = transform.localRotation * dest;
            transform.DOLocalMove(dest, COASTER_EDIT_TWEEN_TIME);

            cameraForceMoved = true;

            CoroutineRunner.RunCoroutine(DelayedAction(target.transform.position, callback));
        }
    }

    /// <summary>
    /// Same as SetCameraPositionToNode except there is no minimum distance and the camera's local x
    /// and y are kept, with only its depth changed.
    /// </summary>
    public void SetCameraPositionToNodeHeight(GameObject target, System.Action callback)
    {
        if (testLock == false)
        {
            float tmpZoomDistance = Mathf.Abs(transform.localPosition.z) > zoomMaxDistance * 0.5f ?
                            Mathf.Sign(transform.localPosition.z) * zoomMaxDistance * 0.5f : transform.localPosition.z;

            //Lock camera while moving
            movementLocked = true;

            cameraTarget.transform.DOMove(target.transform.position, COASTER_EDIT_TWEEN_TIME);
            forcedTargetPoint = target.transform.position;

            Vector3 dest = transform.localPosition;
            dest.z = -Mathf.Abs(tmpZoomDistance);
            transform.DOLocalMove(dest, COASTER_EDIT_TWEEN_TIME);

            cameraForceMoved = true;

            CoroutineRunner.RunCoroutine(DelayedAction(target.transform.position, callback));
        }
    }
    
    /// <summary>
    /// Checks once per frame until the target is within 0.5 units of the node, then unlocks
    /// movement and calls back.
    /// </summary>
    IEnumerator DelayedAction(Vector3 targetDestination, System.Action callback)
    {
        //Wait until the desired place
        while (Vector3.Distance(cameraTarget.transform.position, targetDestination) > 0.5f)
        {
            yield return null;
        }
        movementLocked = false;

        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Moves the camera itself by half the given offset without marking it as force-moved.
    /// </summary>
    public void MoveCameraHalfSpeed(Vector3 movement)
    {
        transform.position += movement * COASTER_MOVEMENT_MULTIPLIER;
    }
    
    /// <summary>
    /// Unlike the other focusing methods, this runs even while movement is locked; it rotates the
    /// camera to face forward and tweens it toward the object and back toward currentLocalPosition.
    /// </summary>
    public void SetCameraCenteredToPoint(GameObject obj, Vector3 forward, float distance)
    {
        Vector3 dest = obj.transform.position;
        forcedTargetPoint = dest;

        Vector3 point = dest;
        Vector3 alignedRotation = VectorMath.YawPitchFromForward(forward);
        transform.DOMove(point, TWEEN_TIME, false);
        transform.DOLocalMove(currentLocalPosition, TWEEN_TIME, false);
        transform.DORotate(alignedRotation, TWEEN_TIME);
        cameraForceMoved = true;
    }

    /// <summary>
    /// Keeps the current view direction and backs off along it: an object at (10,0,10) with forward
    /// (0,-0.707,0.707) and distance 20 gives (10,14.14,-4.14).
    /// </summary>
    public void SetCameraCenteredToPoint(GameObject obj, float distance)
    {
        if (!movementLocked)
        {
            Vector3 forward = transform.forward;
            Vector3 dest = obj.transform.position;
            forcedTargetPoint = dest;

            Vector3 point = dest - forward * distance;
            transform.DOMove(point, TWEEN_TIME, false);
            cameraForceMoved = true;
        }
    }

    /// <summary>
    /// Snaps the target, and with it the camera, with no easing.
    /// </summary>
    public void ApplyCameraTargetPosition(GameObject obj)
    {
        cameraTarget.transform.position = obj.transform.position;
    }

    /// <summary>
    /// Turns a freely moved camera back into the orbit rig by re-deriving the target's ground
    /// point, yaw and zoom from the camera's world pose.
    /// </summary>
    public void ReturnCameraToNormalPosition()
    {
        if (cameraForceMoved)
        {
            // A camera local z below the saved one is adopted as the new zoom: saved -30 and now
            // -40 give currentZoomDistance 40.
            if (currentLocalZoom > transform.localPosition.z)
            {
                currentLocalZoom = transform.localPosition.z;
                currentZoomDistance = -currentLocalZoom;
            }
            //Save parameters
            Vector3 cameraPosition = transform.position;
            float yAlpha = transform.position.y;
            float fractionYAlpha = transform.position.y - cameraTarget.transform.position.y;
            Vector3 temp2Target = cameraTarget.transform.position - transform.position;
            // Extends the camera-to-target line to y = 0: a camera at y 30 and a target at y 10
            // give alpha 1.5, so the scaled vector lands on the ground.
            float alpha = yAlpha / fractionYAlpha;
            Vector3 alpha2Target = temp2Target * alpha;

            cameraTarget.transform.position = transform.position + alpha2Target;
            // Moving the parent moved the camera with it, so its world position is put back.
            transform.position = cameraPosition;

            currentLocalPosition = transform.localPosition;

            // Keeps the target's pitch and roll but takes the camera's world yaw, then zeroes the
            // camera's local rotation so it looks along the target's forward.
            Quaternion newCameraTargetOrientation = Quaternion.Euler(new Vector3(cameraTarget.transform.eulerAngles.x, transform.eulerAngles.y, cameraTarget.transform.eulerAngles.z));

            currentYaw = newCameraTargetOrientation.eulerAngles.y;

            cameraTarget.transform.rotation = newCameraTargetOrientation;
            transform.localRotation = Quaternion.identity;

            transform.localPosition = new Vector3(0f, 0f, alpha2Target.magnitude / alpha);
            cameraForceMoved = false;
            currentLocalZoom = transform.localPosition.z;

            // UpdateZoom then places the camera at -currentZoomDistance on the target's local z
            // axis.
            UpdateZoom();

            // Syncs currentPos with the new target ground position so the next pan starts from it.
            Vector3 currentPosition = cameraTarget.transform.position + new Vector3(transform.localPosition.x, transform.localPosition.y, 0f);

            currentPosition.y = 0;
            currentPos = new Vector2(currentPosition.x, currentPosition.z);
        }
    }

    /// <summary>
    /// Records the camera's local z for the comparison in ReturnCameraToNormalPosition.
    /// </summary>
    public void SaveCurrentZoom()
    {
        currentLocalZoom = transform.localPosition.z;
    }
}
