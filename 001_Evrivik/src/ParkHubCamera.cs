/*
 * Drives a map camera that sits under a parent "target" object and moves that parent rather than
 * itself. Drag input sets a horizontal destination, and LateUpdate eases the target toward it with
 * SmoothDamp. DOTween moves the target to markers and moves the camera's local z for zoom.
 * currentPos, destinationPosition, isPanning and cameraVelocity are shared between the input
 * handlers, the tweens and the per-frame update. Awake locks movement, so nothing pans until
 * LockMovement(false) is called, and drags are clamped by the world limits that SetCameraLimit
 * sets.
 */
using DG.Tweening;
using Evrivik.RCTM.Utils;
using UnityEngine;
using UnityEngine.Events;

public class ParkHubCamera : MonoBehaviour
{
    private const string TAG_SCENARIO_MAP_CAM_POSITION = "ScenarioMapCamPosition";

    private const float PANNING_SPEED = 1.0f; // real speed = PANNING_SPEED * dragDeltaMagnitude

    /// <summary>
    /// Measured along x only. Once the remaining distance falls below this, the target snaps to the
    /// destination and panning ends.
    /// </summary>
    private const float MIN_DISTANCE_UPDATE_POSITION = 0.05f;

    public const float DefaultZoom = -7.5f;
    public const float CameraTweenTime = 1.5f;
    public const float CameraTweenTimeShort = 0.5f;

    // Ipad 5 constants
    private const float IpadXOffset = -2.74f;

    // Coefficient  calculation
    private const float Coefficient = 6.85f;
    /// <summary>
    /// These two are used in SetDestinationPosition as offset = Coefficient * ratio - Removable.
    /// For a 16:9 screen, 6.85 * 1.778 - 14.74 ≈ -2.56.
    /// </summary>
    private const float Removable = 14.74f;

    // 5x3 Camera
    private const float Offset5X3 = -1.5f;

    // Constants for Zoom level Recalculation
    private const float refZ = -214.0f; //unzoomed
    private const float refZoomCoeff = 0.1f;

    private const float refY = 44.55f; // the marker with most X/Ypos on location1map
    private const float refHeightCoeff = 2.17f;

    private const float offsetX = 16.28f;
    /// <summary>
    /// Subtracted from the last marker's x in SetCameraLimit to get the right-hand pan limit.
    /// </summary>
    private const float maxWorldLimitOffset = 30f;

    public float DefaultCameraFieldOfView = 29f;
    public float IpadCameraFieldOfView = 38f;
    public float AndroidTabletCameraFieldOfView = 32f;
    [SerializeField]
    private GameObject cameraTarget;
    [SerializeField]
    private Transform cameraScenarioMap;

    [SerializeField]
    private float panningSmoothing = 0.12f; // [0, 1] - lower value is smoother, but more laggy, higher value is less smoother, but less laggy

    //current camera props
    private Vector3 currentPos;

    /// <summary>
    /// Only its x drives panning, because UpdatePosition rebuilds y and z from
    /// cameraStartingPosition.
    /// </summary>
    private Vector3 destinationPosition;

    /// <summary>
    /// This is SmoothDamp's running velocity. StopPanning zeroes it so that a new pan does not
    /// inherit the old speed.
    /// </summary>
    Vector3 cameraVelocity = Vector3.zero;

    /// <summary>
    /// Captured in Awake so that SetZoomDist changes only the local z and leaves x and y as they
    /// were.
    /// </summary>
    private float currentZoomY;
    private float currentZoomX;

    public Vector3 minWorldLimit;
    public Vector3 maxWorldLimit;
    private bool movementLocked;
    /// <summary>
    /// LockMovement always sets both flags together. LateUpdate keeps panning while either flag is
    /// false.
    /// </summary>
    private bool multiMovementLocked = true;
    private bool isPanning = false;
    private Vector3 panningInputPos;
    /// <summary>
    /// The parent's world position at Awake. Its y and z pin every pan, and its z is used for every
    /// tweened move.
    /// </summary>
    private Vector3 cameraStartingPosition;


    public GameObject CameraTarget
    {
        get { return cameraTarget; }
    }

    public Vector3 CameraStartingPosition
    {
        get { return cameraStartingPosition; }
    }

    public Vector3 CameraScenarioMapPosition
    {
        get { return cameraScenarioMap.position; }
    }

    /// <summary>
    /// Fails with a NullReferenceException if the camera has no parent or no object carries the
    /// scenario-map tag, because FindWithTag returns null in that case.
    /// </summary>
    public void Awake()
    {
        // Setup References
        CameraUtils.MainCamera = Camera.main;
        QualitySettings.Instance.EnablePostProcessing(CameraUtils.MainCamera);
        CameraUtils.parkHubCamera = this;
        cameraScenarioMap = GameObject.FindWithTag(TAG_SCENARIO_MAP_CAM_POSITION).transform;
        cameraTarget = transform.parent.gameObject;
        transform.parent = cameraTarget.transform;
        cameraStartingPosition = cameraTarget.transform.position;

        currentZoomX = transform.localPosition.x;
        currentZoomY = transform.localPosition.y;

        UpdateCameraFieldOfView();
        RegisterInputEvents();
        LockMovement(true);
    }

    public void OnDestroy()
    {
        UnregisterInputEvents();
    }

    /// <summary>
    /// The iPad check is tested first. A screen wider than 16:9 gets the tablet value, and every
    /// other screen gets the default.
    /// </summary>
    private void UpdateCameraFieldOfView()
    {
        if (DeviceSpecificUtils.IsiPadDevice())
        {
            Camera.main.fieldOfView = IpadCameraFieldOfView;

        }
        else
        {
            float aspectRatio;
            if (DeviceSpecificUtils.IsRatioBiggerThan16x09(out aspectRatio))
            {
                Camera.main.fieldOfView = AndroidTabletCameraFieldOfView;
            }

            else
            {
                Camera.main.fieldOfView = DefaultCameraFieldOfView;
            }

        }
    }

    /// <summary>
    /// For markers, x gets the device offset plus offsetX, and y is remapped from the marker
    /// height. Otherwise x is used unchanged and y stays at the starting height. z is always the
    /// starting z.
    /// </summary>
    public void SetDestinationPosition(Vector3 endValue, float tweenTime, UnityAction onStart, UnityAction onComplete, bool isMarker)
    {
        float offset;

        if (DeviceSpecificUtils.IsiPadDevice())
        {
            // for IPADs offset is the same
            offset = IpadXOffset;

        }
        else if (DeviceSpecificUtils.IsRatio5x3())
        {
            // for 5x3 camera offset should bw defferent
            float ratio = (float)Screen.width / (float)Screen.height;
            offset = ratio * Offset5X3;
        }
        else
        {
            // otherwise new offset should be calculated
            // in all testcases between 2x1 and 16x9 formula gives positive numbers

            float ratio = (float)Screen.width / (float)Screen.height;
            offset = Coefficient * ratio - Removable;
        }

        // On a 16:9 non-iPad screen, 16.28 + (-2.56) ≈ 13.72 is added to the marker x.
        float fitOffset = isMarker ? offsetX + offset : 0f;

        // A marker at y = 50 gives (50 - 44.55) * 2.17 ≈ 11.83.
        float outY = isMarker ? (endValue.y - refY) * refHeightCoeff : cameraStartingPosition.y;
        Vector3 newPos = new Vector3(endValue.x + fitOffset, outY, cameraStartingPosition.z);
        cameraTarget.transform.DOLocalMove(newPos, tweenTime)
          .SetEase(Ease.OutCirc)
          .OnStart(
            () =>
            {
                if (onStart != null)
                {
                    onStart();
                }
            })
          .OnComplete(
            () =>
            {
                if (onComplete != null)
                {
                    onComplete();
                }

                // Panning measures from currentPos, so without this update the next drag would
                // start from the position before the tween.
                currentPos = cameraTarget.transform.position;

            });
    }

    public void SetZoomDist(float destZ, bool isMarkerZoom, bool shouldAnimate = false)
    {
        // A marker zoom of -289 maps to (-289 + 214) * 0.1 = -7.5. A non-marker value is used as
        // given.
        float outZ = isMarkerZoom ? (destZ - refZ) * refZoomCoeff : destZ;
        Vector3 newPos = new Vector3(currentZoomX, currentZoomY, outZ);
        if (shouldAnimate)
        {
            transform.DOLocalMove(newPos, CameraTweenTimeShort)
                .SetEase(Ease.OutCirc)
                .OnComplete(
                 () =>
                 {
                     currentPos = cameraTarget.transform.position;
                 });
        }
        else
        {
            transform.localPosition = newPos;
            // Refreshed here as well, so that both the animated and the instant paths leave
            // currentPos in step with the target.
            currentPos = cameraTarget.transform.position;
        }
    }

    public void LateUpdate()
    {
        if (isPanning)
        {
            if (!movementLocked || !multiMovementLocked)
            {
                // UpdatePosition returns true on arrival, and that clears isPanning.
                isPanning = !UpdatePosition();
            }
        }
    }

    private bool UpdatePosition()
    {
        // Both points share the starting y and z, so the distance and the smoothing act only on x.
        Vector3 currentPosition = new Vector3(currentPos.x, cameraStartingPosition.y, cameraStartingPosition.z);
        Vector3 destination = new Vector3(destinationPosition.x, cameraStartingPosition.y, cameraStartingPosition.z);

        float distToDest = Vector3.Distance(currentPosition, destination);
        if (distToDest < MIN_DISTANCE_UPDATE_POSITION)
        {
            currentPos = destinationPosition;

            cameraTarget.transform.position = destination;
            return true;
        }
        Vector3 lerpedPosition = Vector3.SmoothDamp(currentPosition, destination, ref cameraVelocity, panningSmoothing);
        currentPos = new Vector2(lerpedPosition.x, lerpedPosition.z);
        cameraTarget.transform.position = lerpedPosition;

        return false;
    }

    private void OnScreenInputHandler(Vector2 inputPosition)
    {
        if (isPanning)
        {
            StopPanning();
        }
    }

    private void OnTapHandler(Vector2 tapPosition)
    {
        if (isPanning)
        {
            StopPanning();
        }
    }

    private void OnHoldHandler(Vector2 holdPosition)
    {
        // Unlike tap and screen input, a hold stops panning unconditionally.
        StopPanning();
    }

    private void OnDragHandler(Vector2 prevDragPos, Vector2 curDragPos)
    {
        if (!movementLocked)
        {
            // The anchor is set only when a pan begins, so during one pan each drag is measured
            // from that first point.
            if (!isPanning)
                panningInputPos = CameraUtils.ScreenToScreen(prevDragPos);

            UpdateDestPos(curDragPos);
        }
    }

    private void OnMultiDragHandler(Vector2 prevDragPos, Vector2 curDragPos)
    {
        if (!multiMovementLocked)
        {
            if (!isPanning)
                panningInputPos = CameraUtils.ScreenToGround(prevDragPos);

            // The anchor here comes from ScreenToGround, while UpdateDestPos subtracts it from a
            // ScreenToScreen value.
            UpdateDestPos(curDragPos);
        }
    }

    private void OnPinchHandler(float screenPinchRatio)
    {
        if (!movementLocked)
        {
            StopPanning();
        }
    }

    private void OnTwistHandler(float angleChange)
    {
        if (!movementLocked)
        {
            StopPanning();
        }
    }

    private void RegisterInputEvents()
    {
        InputSystem.onScreenInput += OnScreenInputHandler;
        InputSystem.onTap += OnTapHandler;
        InputSystem.onHold += OnHoldHandler;
        InputSystem.onDrag += OnDragHandler;
        InputSystem.onMultiDrag += OnMultiDragHandler;
        InputSystem.onPinch += OnPinchHandler;
        InputSystem.onTwist += OnTwistHandler;
    }

    private void UnregisterInputEvents()
    {
        InputSystem.onScreenInput -= OnScreenInputHandler;
        InputSystem.onTap -= OnTapHandler;
        InputSystem.onHold -= OnHoldHandler;
        InputSystem.onDrag -= OnDragHandler;
        InputSystem.onMultiDrag -= OnMultiDragHandler;
        InputSystem.onPinch -= OnPinchHandler;
        InputSystem.onTwist -= OnTwistHandler;
    }

    /// <summary>
    /// With the anchor at x 0.2, input at x 0.5 and currentPos.x at 10, the destination becomes 10
    /// - 0.3 * 1 = 9.7. Past a limit, the whole limit vector is copied, but only its x matters
    /// later.
    /// </summary>
    private void UpdateDestPos(Vector2 inputPosition)
    {
        Vector3 screenVector = CameraUtils.ScreenToScreen(inputPosition) - panningInputPos;
        destinationPosition = new Vector3(currentPos.x - screenVector.x * PANNING_SPEED, cameraStartingPosition.y, cameraStartingPosition.z);
        if (destinationPosition.x < minWorldLimit.x)
        {
            destinationPosition = minWorldLimit;
        }
        else if (destinationPosition.x > maxWorldLimit.x)
        {
            destinationPosition = maxWorldLimit;
        }
        isPanning = true;
    }

    /// <summary>
    /// Freezing the destination at the current point means a later LateUpdate will not resume the
    /// old pan.
    /// </summary>
    private void StopPanning()
    {
        isPanning = false;
        destinationPosition = currentPos;
        cameraVelocity = Vector3.zero;
    }

    /// <summary>
    /// The left limit is the scenario-map camera position. A last marker at x = 130 gives a right
    /// limit of x = 100.
    /// </summary>
    public void SetCameraLimit(float lastMarkerPosX)
    {
        minWorldLimit = new Vector3(cameraScenarioMap.position.x, cameraScenarioMap.position.y, cameraScenarioMap.position.z);
        maxWorldLimit = new Vector3(lastMarkerPosX - maxWorldLimitOffset, cameraScenarioMap.position.y, cameraScenarioMap.position.z);
    }

    public void LockMovement(bool lockvalue)
    {
        movementLocked = lockvalue;
        multiMovementLocked = lockvalue;
    }
}
