/*
 * Turns Unity touch and back-button input into gesture events (tap, hold, drag, multi-drag, pinch,
 * twist and touch-ended) and broadcasts them through static events. Adding the first listener to
 * any public event lazily creates a hidden InputMonitor component that survives scene loads. Its
 * Update reads the touches each frame, classifies them with timers and distance thresholds, and
 * calls cached delegates. Those delegates are the static Dispatch methods of the outer class,
 * which forward to subscribers only if someone is listening and the matching enable flag is set.
 * Input is switched off as a whole while the loading scene is active, and touches that start over
 * UI objects go to separate UI events.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Evrivik.RCTM.GameSystem;



// ReSharper disable once CheckNamespace
/// <summary>
/// 게임 입력 시스템 클래스
/// </summary>
public class InputSystem
{
    // 모니터 이름 상수 선언
    // ReSharper disable once InconsistentNaming
    private const string INPUT_MONITOR_NAME = "InputSystem";

    // 3D 터치 감도
    public const float PRESSURE_FOR_3D_TOUCH_THRESHOLD = 1f;

    // 입력 방지 플래그 변수s
	private static bool inputsDisabled = false;

    // 인풋 모니터 변수
    private static GameObject monitorParent = null;
    /// <summary>
    /// The single monitor instance; it is null until a listener is added, and the static wrappers
    /// below check it before forwarding calls.
    /// </summary>
    private static InputMonitor inputMonitor = null;

    /// <summary>
    /// 인풋 매니저 클래스: 메인 클래스 내부에 존재함
    /// 유니티의 Monobehaviour 상속
    /// 인풋에 대한 상세 정보를 감지한 후 델리게이트 이벤트 호출함
    /// 이벤트 리스너 변수는 메인 클래스(InputSystem)에 존재함
    /// </summary>
    private class InputMonitor : MonoBehaviour
    {
        // Ref Unity/Input Manager/Input Axes/Cancel
        private static readonly string BACK_BUTTON_NAME = "Cancel";

        /// <summary>
        /// Distance in screen pixels that a finger must travel from its start point before a touch
        /// counts as a drag (single) or multi-drag (first finger).
        /// </summary>
        private const float DRAG_DISTANCE_THRESHOLD = 10f;
        /// <summary>
        /// Seconds used both to split tap from hold on release and to delay repeated hold events
        /// while a finger stays still.
        /// </summary>
        private const float HOLD_TIME_THRESHOLD = 0.5f;
        /// <summary>
        /// Below this many seconds of holding, the feedback timer is told to keep its gauge hidden.
        /// </summary>
        private const float MIN_HOLD_TIME_TO_SHOW_FEEDBACK = 0.1f;

        /// <summary>
        /// Captured when Init runs and used only to scale the pinch value and the mirrored
        /// second-touch point.
        /// </summary>
        private int screenWidth;
        private int screenHeight;

        // Used to distinguish Tap and Drag event
        private float touchStartTime;
        /// <summary>
        /// touchStartTime decides tap versus hold-ended on release; holdStartTime restarts each
        /// time the finger becomes still after moving and times the repeated hold event.
        /// </summary>
        private float holdStartTime;
        private bool hasStartedHold;
        /// <summary>
        /// Last pressure read while the single touch was stationary; compared against the 3D touch
        /// threshold on release, then reset to zero.
        /// </summary>
        private float pressure;

        // For Single Touch
        private bool hasStartedDrag;
        /// <summary>
        /// Single-touch positions: the start point is the origin for the drag threshold, and
        /// previous/current are the last two frame positions sent with drag events.
        /// </summary>
        private Vector2 touchStartPos;
        private Vector2 previousDragPos;
        private Vector2 currentDragPos;

        // For Multi Touch
        private bool hasStartedMultiDrag;
        /// <summary>
        /// Two-finger positions; only the first finger's start point is tracked, because the
        /// multi-drag threshold is measured on that finger alone.
        /// </summary>
        private Vector2 touchStartPos1;
        private Vector2 previousDragPos1;
        private Vector2 currentDragPos1;
        private Vector2 previousDragPos2;
        private Vector2 currentDragPos2;

        // For back button
        private bool isBackButtonPressed;

        // For Swipe feedback
        private InputFeedbackTimer inputFeedbackTimer;
        /// <summary>
        /// True while the current touch began over a UI object; it blocks hold, tap and hold-ended
        /// handling and reroutes drag and touch-ended to the UI events until the touch ends.
        /// </summary>
        private bool inputStartedOnUI = false;

        // Cached event from Main Class
        private ScreenInputEventHandler dispatchScreenInputEvent;
        /// <summary>
        /// Each delegate is the matching static Dispatch method of InputSystem once Init has run
        /// with real handlers; before that they are null.
        /// </summary>
        private UiScreenInputEventHandler dispatchScreenInputOnUIEvent;
        private TapEventHandler dispatchTapEvent;
        private Tap3DEventHandler dispatch3DTapEvent;
        private HoldEventHandler dispatchHoldStartedEvent;
        private HoldEventHandler dispatchHoldEvent;
        private HoldEndedEventHandler dispatchHoldEndedEvent;
        private DragEventHandler dispatchDragEvent;
        private DragEventHandler dispatchUiDragEvent;
        private MultiDragEventHandler dispatchMultiDragEvent;
        private PinchEventHandler dispatchPinchEvent;
        private TwistEventHandler dispatchTwistEvent;
        private SingleTouchHandler dispatchSingleTouchEndedEvent;
        private SingleTouchHandler dispatchUiSingleTouchEndedEvent;
        private MultiTouchEndedHandler dispatchMultiTouchEndedEvent;
        private BackButtonPressedHandler backButtonPressedEvent;
        
        /// 포인터 위치를 업데이트하지 않고 강제로 포인터 상태를 ondrag로 만듬.
        public void ForceInputStartedOnUI(bool value, Vector2 inputPosition)
        {
            // Marks the touch as UI-owned and resets the start time and positions to the given
            // point, so later drag distance and previous/current pairs are measured from here.
            inputStartedOnUI = value;
            touchStartTime = Time.time;
            touchStartPos = inputPosition;
            previousDragPos = touchStartPos;
            currentDragPos = touchStartPos;
        }

        /// <summary>
        /// Resets all gesture state. AddComponent runs this before Initialize calls Init with the
        /// real handlers, so the Init call here with nulls is replaced straight away.
        /// </summary>
        public void Awake()
		{
			touchStartTime = Time.time;
			holdStartTime = Time.time;
			hasStartedHold = false;

            hasStartedDrag = false;
            hasStartedMultiDrag = false; 
            touchStartPos = Vector2.zero;
            previousDragPos = Vector2.zero;
            currentDragPos = Vector2.zero;
            touchStartPos1 = Vector2.zero;
            previousDragPos1 = Vector2.zero;
            currentDragPos1 = Vector2.zero;
            previousDragPos2 = Vector2.zero;
            currentDragPos2 = Vector2.zero;

            inputStartedOnUI = false;
            isBackButtonPressed = false;

            Init(null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
        }

        /// <summary>
        /// Per-frame classifier. Exactly one touch runs the single-touch path, exactly two run the
        /// multi-touch path, and any other count does nothing apart from the back-button check.
        /// </summary>
        private void Update()
        {
            // While inputs are disabled, nothing is read, not even the back button, and no gesture
            // state changes.
            if (InputsDisabled())
            {
                return;
            }

            // Back button
			if (Input.GetButton(BACK_BUTTON_NAME))
			{
				// Edge detection: the back event fires once per press, on the first frame the
				// button reads down, and re-arms only after a frame where it reads up.
				if (!isBackButtonPressed)
				{
					isBackButtonPressed = true;
					backButtonPressedEvent();
				}
			}
			else
			{
				isBackButtonPressed = false;
			}

			// Touch (Single or Multi Touch)
            if (Input.touchCount == 1)
			{
                // 한개의 터치 입력을 처리
				// Single Touch: Determine Tap, Hold or Drag
				var touch = Input.GetTouch (0);
				// Touch positions are Unity screen pixels with the origin at the bottom-left.
				var inputPosition = touch.position;
				if (touch.phase == TouchPhase.Began) 
				{
					// A touch that begins over UI sends only the on-UI event and skips
					// SingleTouchBegan, so the screen-input event is not sent for it.
					var target = IsPointerOverUIObject (inputPosition);
					if (target != null)
					{
                        // Must run before the stationary, moved and ended phases arrive, because
                        // they read inputStartedOnUI and the start position set here.
                        ForceInputStartedOnUI(true, inputPosition);
                        SingleTouchBehindOnUI(target, inputPosition);
						// No input related to UI object is handled 
						return;
					}
                    // Not over UI: records start time and position, clears no flags, and fires the
                    // screen-input event.
                    SingleTouchBegan(inputPosition);
                }
                else if (touch.phase == TouchPhase.Stationary)
					{
                    // 1. 터치 입력이 UI 객체에 의해 획득되었을 경우 dispatch 정지

                    if (inputStartedOnUI)
                    {
                        // UI-owned touches never update pressure or start a hold.
                        return;
                    }

                    // 2. 3D 터치 입력 값 갱신
                    pressure = touch.pressure;
						// Treat as a potential hold input
                    SingleTouchStationary(inputPosition);
				}
							else if (touch.phase == TouchPhase.Moved)
								{
									// Positions update even for UI-owned touches, so a drag that
									// began on UI still crosses the drag threshold and gets
									// dispatched to the UI drag event below.
									SingleTouchMoved(inputPosition);
                    //Drag Event 를 여기서 처리한다 
                    if (hasStartedDrag)
                    {
                        // Drag events fire every moved frame once the threshold is crossed,
                        // carrying the previous and current frame positions rather than the start
                        // point.
                        if (inputStartedOnUI)
                        {
                            dispatchUiDragEvent(previousDragPos, currentDragPos);
                        }
                        else
                        {
                            dispatchDragEvent(previousDragPos, currentDragPos);
                        }
                    }
                     
								}
				else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
			    	{
                    // Classifies and resets state first, then sends the ended event, then clears
                    // the UI flag; SingleTouchEnded still needs the flag to suppress tap and
                    // hold-ended.
                    SingleTouchEnded(inputPosition);
                
                    // Touch-ended has separate UI and screen variants, neither gated by the
                    // per-kind enable flags.
                    if (inputStartedOnUI)
                    {
                        dispatchUiSingleTouchEndedEvent(inputPosition);
                    }
                    else
                    {
                        dispatchSingleTouchEndedEvent(inputPosition);
                    }
                    // Cleared last, so the next touch starts unowned unless it begins over UI
                    // again.
                    inputStartedOnUI = false;
                }
                
			}

			// Double Touch: Determine Multi Drag, Pinch or Twist
			else if (Input.touchCount == 2) {
				// Handle multi touch input
				var touch0 = Input.GetTouch (0);
				var touch1 = Input.GetTouch (1);
				// Lifting one of two fingers is handled before Began, so a frame where one finger
				// ends and the other begins is treated as an end.
				if (touch0.phase == TouchPhase.Ended || touch1.phase == TouchPhase.Ended || touch0.phase == TouchPhase.Canceled || touch1.phase == TouchPhase.Canceled) 
				{
					// The finger that stays down decides whether UI ownership is kept and gives
					// the position passed to MultiTouchEnded.
					if (touch0.phase == TouchPhase.Ended || touch0.phase == TouchPhase.Canceled) 
					{
						if (IsPointerOverUIObject(touch1.position)==null) 
						{ 
							inputStartedOnUI = false;
						}
						// The remaining finger's position also becomes the single-touch start, so
						// a continuing one-finger touch measures drag and sends drag pairs from
						// there.
						MultiTouchEnded(touch1.position);
					}
					else if (touch1.phase == TouchPhase.Ended || touch1.phase == TouchPhase.Canceled)
					{
						if (IsPointerOverUIObject(touch0.position)==null) 
						{ 
							inputStartedOnUI = false;
						}
						MultiTouchEnded(touch0.position);
					}
				} 
				else if (touch0.phase == TouchPhase.Began || touch1.phase == TouchPhase.Began) 
				{
					// If either finger lands on UI the whole two-finger gesture is UI-owned, and
					// MultiTouchBegan is skipped, so stationary and moved frames return early.
					if (IsPointerOverUIObject(touch0.position)!=null || IsPointerOverUIObject(touch1.position)!=null) 
					{
                        inputStartedOnUI = true; // No input related to UI object is handled 
						return;
					}
                    // A second finger arriving during a single touch also comes here, since its
                    // phase is Began.
                    MultiTouchBegan(touch0.position, touch1.position);
                }
                else if (touch0.phase == TouchPhase.Stationary && touch1.phase == TouchPhase.Stationary) 
					{
                    if (inputStartedOnUI) 
					{
						return;
					}
                    // Only starts the hold timer; no hold event is dispatched for two fingers.
                    MultiTouchStationary();
                }
                else if (touch0.phase == TouchPhase.Moved || touch1.phase == TouchPhase.Moved) 
					{
                    if (inputStartedOnUI) 
					{ 
						return;
                    }
					// Runs when either finger moved, dispatching pinch and twist every such frame
					// before the multi-drag check.
					MultiTouchMoved(touch0.position, touch1.position);
					// Multi-drag sends only the first finger's previous and current positions.
					if (hasStartedMultiDrag)
					{
						dispatchMultiDragEvent(previousDragPos1, currentDragPos1);
					}
				}
			}
		}

        /// 입력 모니터 초기화
        public void Init(ScreenInputEventHandler onScreenInputEvent, UiScreenInputEventHandler onScreenInputOnUIEvent, TapEventHandler onTapEvent, HoldEventHandler onHoldEvent, HoldEndedEventHandler onHoldEndedEvent, DragEventHandler onDragEvent, DragEventHandler onUiDragEvent, 
        					MultiDragEventHandler onMultiDragEvent, PinchEventHandler onPinchEvent, TwistEventHandler onTwistEvent, SingleTouchHandler onSingleTouchEndedEvent, SingleTouchHandler onUiSingleTouchEndedEvent,  
                            MultiTouchEndedHandler onMultiTouchEndedEvent,
                            BackButtonPressedHandler onBackButtonPressedEvent,
                            Tap3DEventHandler on3dTapEvent,
                            HoldEventHandler onHoldStartedEvent
                            )
		{
			// Initialize delegate events
			dispatchScreenInputEvent = onScreenInputEvent;
            dispatchScreenInputOnUIEvent = onScreenInputOnUIEvent;
			dispatchTapEvent = onTapEvent;
			dispatchHoldEvent = onHoldEvent;
            dispatchHoldEndedEvent = onHoldEndedEvent;
			dispatchDragEvent = onDragEvent;
            dispatchUiDragEvent = onUiDragEvent;
            dispatchMultiDragEvent = onMultiDragEvent;
			dispatchPinchEvent = onPinchEvent;
			dispatchTwistEvent = onTwistEvent;
			dispatchSingleTouchEndedEvent = onSingleTouchEndedEvent;
            dispatchUiSingleTouchEndedEvent = onUiSingleTouchEndedEvent;
            dispatchMultiTouchEndedEvent = onMultiTouchEndedEvent;
            backButtonPressedEvent = onBackButtonPressedEvent;
            dispatch3DTapEvent = on3dTapEvent;
            dispatchHoldStartedEvent = onHoldStartedEvent;

            // Screen size is read once here; later resolution changes are not seen until Init runs
            // again.
            screenWidth = Screen.width;
			screenHeight = Screen.height;
		}

		/// <summary>
		/// Sets the time and position origin for tap/hold classification and the drag threshold.
		/// </summary>
		private void SingleTouchBegan(Vector2 inputPosition)
		{
			// Process single touch button down event

			touchStartTime = Time.time;
			touchStartPos = inputPosition;
			previousDragPos = touchStartPos;
			currentDragPos = touchStartPos;

            // Sent on touch-down for any single touch not over UI, before any tap/hold/drag
            // decision.
            dispatchScreenInputEvent(inputPosition);
		}


        /// <summary>
        /// Forwards the UI object hit by the raycast and the touch point to the on-UI listeners.
        /// </summary>
        private void SingleTouchBehindOnUI(GameObject target, Vector2 inputPosition)
        {
            dispatchScreenInputOnUIEvent(target, inputPosition);
        }

        /// <summary>
        /// Called every stationary frame. On the first still frame it starts the hold timer and
        /// fires hold-started (unless already dragging); afterwards it fires the hold event every
        /// frame once more than 0.5 s have passed.
        /// </summary>
        private void SingleTouchStationary(Vector2 inputPosition)
		{
			// Process single touch Stationary event

			if (!hasStartedHold)
			{
				// Start hold timer
				holdStartTime = Time.time;
				// hasStartedDrag stays true until the touch ends, so after a drag a finger resting
				// still does not start a hold.
				if (!hasStartedDrag)
					dispatchHoldStartedEvent(inputPosition);
			}

			// On the first still frame hasStartedHold is still false here, so a hold event can
			// fire at the earliest on a later frame; e.g. still from t=2.0, hold events start on
			// the first frame after t=2.5.
			if (hasStartedHold && !hasStartedDrag &&  Time.time - holdStartTime > HOLD_TIME_THRESHOLD)
			{
				// Dispatch hold event
				dispatchHoldEvent(inputPosition);
			}

			// 입력 지속 시간에 따라 해당하는 Gauge Fig 의 fillAmount 갱신
			if ( (inputFeedbackTimer != null) ) 
			{ 
				// Elapsed hold time drives the gauge; e.g. 0.25 s of 0.5 s fills it about halfway,
				// while under 0.1 s the hide flag is passed as true.
				float deltaTime = Time.time - holdStartTime;
				inputFeedbackTimer.UpdateFillAmountBasedOnTime (deltaTime, HOLD_TIME_THRESHOLD, deltaTime < MIN_HOLD_TIME_TO_SHOW_FEEDBACK);
			}

			// Set last so the branches above can tell the first still frame from later ones.
			hasStartedHold = true;
		}

		/// <summary>
		/// Shifts the frame positions and checks the drag threshold against the touch start, not
		/// the previous frame; e.g. start (100,100), now (106,108) is 10 px and not yet a drag,
		/// while (107,108) is about 10.6 px and starts one.
		/// </summary>
		private void SingleTouchMoved(Vector2 inputPosition)
		{
			// Process single touch drag event
			previousDragPos = currentDragPos;
			currentDragPos = inputPosition;

			if (!hasStartedDrag && Vector2.Distance(currentDragPos, touchStartPos) > DRAG_DISTANCE_THRESHOLD)
			{
				// Start drag
				hasStartedDrag = true;
			}

			// Any movement resets the hold, so the next still frame restarts the hold timer and
			// fires hold-started again.
			hasStartedHold = false;
		}

		/// <summary>
		/// Uses the time since touch-down, not since the hold started: under 0.5 s with no drag is
		/// a tap, over 0.5 s is hold-ended; exactly 0.5 s sends neither.
		/// </summary>
		private void SingleTouchEnded(Vector2 inputPosition)
		{
			// Determine Tap, Hold or Drag. A touch that began on UI sends neither to screen listeners.
			if (!inputStartedOnUI && !hasStartedDrag && Time.time - touchStartTime < HOLD_TIME_THRESHOLD)
			{
				// Dispatch tap event
				dispatchTapEvent(inputPosition);
			}
			else if (!inputStartedOnUI && !hasStartedDrag && Time.time - touchStartTime > HOLD_TIME_THRESHOLD)
			{
				// End hold
				dispatchHoldEndedEvent(inputPosition);
			}

			// determine if 3d Touch
			if (pressure > PRESSURE_FOR_3D_TOUCH_THRESHOLD)
			{
				// Sent after any tap or hold-ended, using the pressure from the last stationary
				// frame; a touch that never went stationary keeps pressure 0 and cannot trigger
				// it.
				dispatch3DTapEvent(inputPosition);
			}

			// Init state
			pressure = 0f;
			// Resets single-touch flags so the next touch classifies from scratch;
			// inputStartedOnUI is cleared by the caller instead.
			hasStartedHold = false;
			hasStartedDrag = false;

			// Both frame positions collapse onto the end point, so no stale previous position
			// leaks into the next gesture.
			currentDragPos = inputPosition;
			previousDragPos = currentDragPos;
		}

		/// <summary>
		/// Starts the two-finger gesture clock and seeds both fingers' previous and current
		/// positions, so the first moved frame compares against the touch-down points.
		/// </summary>
		private void MultiTouchBegan(Vector2 position1, Vector2 position2)
		{
			// Process multi touch button down event

			touchStartTime = Time.time;

			// Only the first finger's start is kept, since the multi-drag threshold uses it alone.
			touchStartPos1 = position1;

			currentDragPos1 = position1;
            currentDragPos2 = position2;

            previousDragPos1 = currentDragPos1;
			previousDragPos2 = currentDragPos2;
		}

		/// <summary>
		/// Starts the hold timer on the first still frame; hold events are never dispatched from
		/// this path.
		/// </summary>
		private void MultiTouchStationary()
		{
			// Process multi touch stationary event

			if (!hasStartedHold)
			{
				// Start hold timer
				holdStartTime = Time.time;
			}

			hasStartedHold = true;
		}

		/// <summary>
		/// Shifts both fingers' positions, then derives pinch and twist from the change between the
		/// previous and current finger-to-finger vectors.
		/// </summary>
		private void MultiTouchMoved(Vector2 position1, Vector2 position2)
		{
			// Process multi touch move event
			previousDragPos1 = currentDragPos1;
			currentDragPos1 = position1;
			previousDragPos2 = currentDragPos2;
			currentDragPos2 = position2;

			// 1. Dispatch Pinch and Twist events

			// Calculate pinch ratio
			// Calculate dist between two fingers
			Vector2 currentDragVector = currentDragPos2 - currentDragPos1;
			// Pinch is the change in finger spacing in pixels; e.g. 300 px before and 330 px now
			// gives +30, and on a 1920 px tall screen the dispatched value is 30/1920 = 0.015625,
			// positive when spreading.
			var previousDist = Vector2.Distance(previousDragPos1, previousDragPos2);
            var currentDist = currentDragVector.magnitude;
            float screenPinchRatio = (currentDist - previousDist);
            dispatchPinchEvent(screenPinchRatio / screenHeight);

            // Calculate twist angle
            Vector2 previousDragVector = previousDragPos2 - previousDragPos1;
            // Both vectors lie in the screen plane, so the cross product points along z, and after
            // normalizing, z is +1, -1 or 0 (parallel or zero-length vectors).
            var cross = Vector3.Cross((Vector3)previousDragVector, (Vector3)currentDragVector);
            cross.Normalize();
            // Vector2.Angle is unsigned (0 to 180), so the z sign sets the direction; e.g. from
            // (100,0) to (0,100) gives 90 times +1 = +90, counterclockwise in y-up screen space.
            var angleChange = Vector2.Angle(currentDragVector, previousDragVector) * cross.z;
			dispatchTwistEvent(angleChange);
            
			// 2. Determine if the input is drag or not
			if (!hasStartedMultiDrag && Vector2.Distance(currentDragPos1, touchStartPos1) > DRAG_DISTANCE_THRESHOLD)
			{
				// Start drag
				hasStartedMultiDrag = true;
			}

			// Any two-finger movement marks the touch as dragged, so no tap fires when a finger
			// lifts, and the flag stays set for a following one-finger touch until that touch
			// ends.
			hasStartedHold = false;
			hasStartedDrag = true;
		}

		/// <summary>
		/// Runs when one of two fingers lifts. It may send a tap for a quick, unmoved two-finger
		/// touch, then moves all single- and multi-touch positions onto the remaining finger.
		/// </summary>
		private void MultiTouchEnded(Vector2 position)
		{
			// Process multi touch drag event

			if (!hasStartedDrag && Time.time - touchStartTime < HOLD_TIME_THRESHOLD)
			{
				// Dispatch tap event
				dispatchTapEvent(position);
			}

            // Collapsing every stored position onto the remaining finger keeps the next moved
            // frame from producing a large jump from stale points.
            currentDragPos1 = position;
            previousDragPos1 = currentDragPos1;
			touchStartPos1 = currentDragPos1;

			currentDragPos2 = position;
			previousDragPos2 = currentDragPos2;

			currentDragPos = position;
			previousDragPos = currentDragPos;
			touchStartPos = currentDragPos;
		

			// hasStartedDrag is left as it is here; it is reset only by SingleTouchEnded.
			hasStartedHold = false;
			hasStartedMultiDrag = false;
			
			// Sent after the state reset, with no position and no enable-flag check.
			dispatchMultiTouchEndedEvent();
		}

		private Vector2 SimulatedSecondTouch(Vector2 inputPosition)
		{
			// Dynamic calculate opposite point to simulate multi touch input in the editor
			return new Vector2((float)screenWidth, (float)screenHeight) - inputPosition;
		}

        // 현재 입력한 포지션이 UI 객체 위에 있으면 리턴
        private GameObject IsPointerOverUIObject(Vector2 inputPosition)
        {
            // Raycasts through the current EventSystem at the touch point and returns the
            // GameObject of the first result, or null when nothing is hit; an active EventSystem
            // must exist.
            var eventDataCurrentPosition =
                new PointerEventData(EventSystem.current) { position = new Vector2(inputPosition.x, inputPosition.y) };
            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventDataCurrentPosition, results);

            if (results.Count > 0)
            {
                return results[0].gameObject;
            }

            return null;
        }

		// Clear existing hold input data without invoking hold ended event
		public void ClearPendingHoldInput()
		{
			// Only the hold flag is cleared, so the next still frame restarts the hold timer and
			// fires hold-started again; no hold-ended event is sent.
			hasStartedHold = false;
		}

		// 입력 피드백 타이머를 멤버 변수로 캐싱하는 메소드
		public void SetInputFeedbackTimer(InputFeedbackTimer inputFeedbackTimer)
		{
			// The timer being replaced is hidden by deactivating its GameObject; passing null
			// therefore hides the current one and turns gauge updates off.
			if (this.inputFeedbackTimer != null)
			{
				this.inputFeedbackTimer.gameObject.SetActive(false);
			}
			// The gauge is updated only from the single-touch stationary path while this is
			// non-null.
			this.inputFeedbackTimer = inputFeedbackTimer;
		}
    }

    // 이벤트 함수 선언
    public delegate void ScreenInputEventHandler(Vector2 inputPosition);
    /// <summary>
    /// Delegate signatures shared by the monitor's cached callbacks and the static events;
    /// positions are screen pixels.
    /// </summary>
    public delegate void ScreenInputOnUIEventHandler(GameObject target, Vector2 inputPosition);

    public delegate void TapEventHandler(Vector2 tapPosition);
    public delegate void Tap3DEventHandler(Vector2 tapPosition);
    public delegate void HoldEventHandler(Vector2 holdPosition);
    public delegate void HoldEndedEventHandler(Vector2 holdPosition);

    public delegate void DragEventHandler(Vector2 prevPosition, Vector2 currentPosition);
    public delegate void MultiDragEventHandler(Vector2 prevPosition, Vector2 currentPosition);
    public delegate void PinchEventHandler(float screenPinchRatio);
    public delegate void TwistEventHandler(float angleChange);

    public delegate void SingleTouchHandler(Vector2 currentPosition);
	public delegate void UiScreenInputEventHandler(GameObject target, Vector2 inputPosition);
    public delegate void MultiTouchEndedHandler();

	public delegate void BackButtonPressedHandler();

    // 이벤트 리스너 선언
    private static event ScreenInputEventHandler OnScreenInput;
    /// <summary>
    /// Backing events that hold the real subscribers; they are reached only through the public
    /// accessors below and invoked only by the Dispatch methods.
    /// </summary>
    private static event ScreenInputOnUIEventHandler OnScreenInputOnUI;
    private static event TapEventHandler OnTap;
    private static event Tap3DEventHandler On3DTap;
    private static event HoldEventHandler OnHold;
    private static event HoldEventHandler OnHoldStarted;
    private static event HoldEndedEventHandler OnHoldEnded;
    private static event DragEventHandler OnDrag;
    private static event DragEventHandler OnUiDrag;
    private static event MultiDragEventHandler OnMultiDrag;
    private static event PinchEventHandler OnPinch;
    private static event TwistEventHandler OnTwist;
    private static event SingleTouchHandler OnSingleTouchEnded;
    private static event SingleTouchHandler OnUiSingleTouchEnded;
    private static event MultiTouchEndedHandler OnMultiTouchEnded;
    private static event BackButtonPressedHandler OnBackButtonPressed;

    // 이벤트리스너 provide 함수
    public static event ScreenInputEventHandler onScreenInput
    {
        // Each public add creates the monitor on first use, so subscribing is what starts input
        // processing; remove never tears it down.
        add { InitializeInputMonitor(); OnScreenInput += value; }
        remove { OnScreenInput -= value; }
    }

    public static event ScreenInputOnUIEventHandler onScreenInputOnUI
    {
        add { InitializeInputMonitor(); OnScreenInputOnUI += value; }
        remove { OnScreenInputOnUI -= value; }
    }

    public static event TapEventHandler onTap
    {
        add { InitializeInputMonitor(); OnTap += value; }
        remove { OnTap -= value; }
    }

    public static event Tap3DEventHandler on3DTap
    {
        add { InitializeInputMonitor(); On3DTap += value; }
        remove { On3DTap -= value; }
    }

    public static event HoldEventHandler onHold
    {
        add { InitializeInputMonitor(); OnHold += value; }
        remove { OnHold -= value; }
    }

    public static event HoldEventHandler onHoldStarted
    {
        add { InitializeInputMonitor(); OnHoldStarted += value; }
        remove { OnHoldStarted -= value; }
    }

    public static event HoldEndedEventHandler onHoldEnded
    {
        add { InitializeInputMonitor(); OnHoldEnded += value; }
        remove { OnHoldEnded -= value; }
    }

    public static event DragEventHandler onDrag
    {
        add { InitializeInputMonitor(); OnDrag += value; }
        remove { OnDrag -= value; }
    }

    public static event DragEventHandler onUiDrag
    {
        add { InitializeInputMonitor(); OnUiDrag += value; }
        remove { OnUiDrag -= value; }
    }

    public static event MultiDragEventHandler onMultiDrag
    {
        add { InitializeInputMonitor(); OnMultiDrag += value; }
        remove { OnMultiDrag -= value; }
    }

    public static event PinchEventHandler onPinch
    {
        add { InitializeInputMonitor(); OnPinch += value; }
        remove { OnPinch -= value; }
    }

    public static event TwistEventHandler onTwist
    {
        add { InitializeInputMonitor(); OnTwist += value; }
        remove { OnTwist -= value; }
    }

    public static event SingleTouchHandler onSingleTouchEnded
    {
        add { InitializeInputMonitor(); OnSingleTouchEnded += value; }
        remove { OnSingleTouchEnded -= value; }
    }

    public static event SingleTouchHandler onUiSingleTouchEnded
    {
        add { InitializeInputMonitor(); OnUiSingleTouchEnded += value; }
        remove { OnUiSingleTouchEnded -= value; }
    }

    public static event MultiTouchEndedHandler onMultiTouchEnded
    {
        add { InitializeInputMonitor(); OnMultiTouchEnded += value; }
        remove { OnMultiTouchEnded -= value; }
    }

    public static event BackButtonPressedHandler onBackButtonPressed
    {
        add { InitializeInputMonitor(); OnBackButtonPressed += value; }
        remove { OnBackButtonPressed -= value; }
    }

    /// <summary>
    /// Passes straight through to Unity's multi-touch setting; with it off, the two-finger path in
    /// the monitor receives no input.
    /// </summary>
    public static bool MultiTouchEnabled
    {
        get { return Input.multiTouchEnabled; }
        set { Input.multiTouchEnabled = value; }
    }

	// 감지 이벤트 조회 변수
	public static bool HaveInput (bool initialMouseDown = false)
	{
        // True when at least one touch is present this frame.
        if (Input.touchCount >= 1) {
            return true;
        }

        return false;
	}

    // 이벤트 디스패칭 함수
    private static void DispatchScreenInputEvent(Vector2 inputPosition)
    {
        // Each dispatcher needs at least one subscriber and, for most kinds, its enable flag; a
        // disabled kind is dropped, not queued.
        if (OnScreenInput != null && OnScreenInputEnable)
        {
            OnScreenInput(inputPosition);
        }
    }
    private static void DispatchScreenInputOnUIEvent(GameObject target, Vector2 inputPosition)
    {
        if (OnScreenInputOnUI != null && OnScreenInputOnUIEnable)
        {
            OnScreenInputOnUI(target,inputPosition);
        }
    }
    private static void DispatchTapEvent(Vector2 tapPosition)
    {
        if (OnTap != null && OnTapEnable)
        {
            OnTap(tapPosition);
        }
    }

    private static void Dispatch3DTapEvent(Vector2 tapPosition)
    {
        // 3D tap shares the tap enable flag, and hold-started shares the hold flag.
        if (On3DTap != null && OnTapEnable)
        {
            On3DTap(tapPosition);
        }
    }

    private static void DispatchHoldStartedEvent(Vector2 holdPosition)
    {
        if (OnHoldStarted != null && OnHoldEnable)
        {
            OnHoldStarted(holdPosition);
        }
    }

    private static void DispatchHoldEvent(Vector2 holdPosition)
    {
        if (OnHold != null && OnHoldEnable)
        {
            OnHold(holdPosition);
        }
    }

    private static void DispatchHoldEndedEvent(Vector2 holdPosition)
    {
        if (OnHoldEnded != null && OnHoldEndedEnable)
        {
            OnHoldEnded(holdPosition);
        }
    }

    private static void DispatchDragEvent(Vector2 previousDragPos, Vector2 currentDragPos)
    {
        if (OnDrag != null && OnDragEnable)
        {
            OnDrag(previousDragPos, currentDragPos);
        }
    }

    private static void DispatchUiDragEvent(Vector2 previousDragPos, Vector2 currentDragPos)
    {
        if (OnUiDrag != null && OnUiDragEnable)
        {
            OnUiDrag(previousDragPos, currentDragPos);
        }
    }

    private static void DispatchMultiDragEvent(Vector2 previousDragPos, Vector2 currentDragPos)
    {
        if (OnMultiDrag != null && OnMultiDragEnable)
        {
            OnMultiDrag(previousDragPos, currentDragPos);
        }
    }

    private static void DispatchPinchEvent(float screenPinchRatio)
    {
        if (OnPinch != null && OnPinchEnable)
        {
            OnPinch(screenPinchRatio);
        }
    }

    private static void DispatchTwistEvent(float angleChange)
    {
        if (OnTwist != null && OnTwistEnable)
        {
            OnTwist(angleChange);
        }
    }

    private static void DispatchSingleTouchEndedEvent(Vector2 currentPosition)
    {
        // The touch-ended and back-button dispatchers have no enable flag, so DisableAllDispatch
        // does not silence them; only DisableAllInputs does.
        if (OnSingleTouchEnded != null)
        {
            OnSingleTouchEnded(currentPosition);
        }
    }

    private static void DispatchUiSingleTouchEndedEvent(Vector2 currentPosition)
    {
        if (OnUiSingleTouchEnded != null)
        {
            OnUiSingleTouchEnded(currentPosition);
        }
    }

    private static void DispatchMultiTouchEndedEvent()
    {
        if (OnMultiTouchEnded != null)
        {
            OnMultiTouchEnded();
        }
    }

	private static void DispatchBackButtonPressedEvent()
	{
		if (OnBackButtonPressed != null)
		{
			OnBackButtonPressed();
		}
	}

    private static bool mouseDown = false;
    private static int lastFrame = -1;

    // 이벤트 리스너 Enable 변수
    public static bool OnScreenInputEnable= true;
    /// <summary>
    /// Per-kind switches checked at dispatch time; gesture tracking continues while a flag is
    /// false, only delivery to listeners stops.
    /// </summary>
    public static bool OnScreenInputOnUIEnable = true;
    public static bool OnTapEnable= true;
    public static bool OnHoldEnable= true;
    public static bool OnHoldEndedEnable= true;
    public static bool OnDragEnable= true;
    public static bool OnUiDragEnable = true;
    public static bool OnMultiDragEnable= true;
    public static bool OnPinchEnable= true;
    public static bool OnTwistEnable= true;

    // Disable/enable 함수
    public static void DisableAllInputs()
    {
        // Stops the monitor's Update entirely, gesture state included; scene loads also set and
        // clear this flag.
        inputsDisabled = true;
    }

    public static void EnableAllInputs()
    {
        inputsDisabled = false;
    }

	public static bool InputsDisabled()
	{
		return inputsDisabled;
	}

    // Scene 표현
    private static void OnSceneLoadComplete(Scene scene, LoadSceneMode loadSceneMode)
    {
        // Subscribed once in Initialize. Entering the scene named by SystemManager.SCENE_LOADING
        // disables all input, and any other loaded scene enables it again, overriding manual
        // calls.
        if (scene.name == SystemManager.SCENE_LOADING)
        {
            DisableAllInputs();
        }
        else
        {
            EnableAllInputs();
        }
    }

    // 외부 제어 함수
	public static void ForceInputStartedOnUI(bool value, Vector3 inputPosition)
	{
		// The Vector3 position is converted to Vector2 by dropping z; this needs the monitor to
		// exist, which happens only after a listener was added.
		inputMonitor.ForceInputStartedOnUI(value, inputPosition);
	}

	/// <summary>
	/// Resets every enable flag in one call; the touch-ended and back-button events have no flags
	/// and are unaffected.
	/// </summary>
	public static void EnableAllDispatch()
	{
		OnScreenInputEnable = true;
		OnScreenInputOnUIEnable = true;
		OnTapEnable = true;
		OnHoldEnable = true;
		OnHoldEndedEnable = true;
		OnDragEnable = true;
		OnUiDragEnable = true;
		OnMultiDragEnable = true;
		OnPinchEnable = true;
		OnTwistEnable = true;
	}

	/// <summary>
	/// Silences gesture delivery while the monitor keeps tracking, so enabling again mid-touch
	/// resumes with current state.
	/// </summary>
	public static void DisableAllDispatch()
	{
		OnScreenInputEnable = false;
		OnScreenInputOnUIEnable = false;
		OnTapEnable = false;
		OnHoldEnable = false;
		OnHoldEndedEnable = false;
		OnDragEnable = false;
		OnUiDragEnable = false;
		OnMultiDragEnable = false;
		OnPinchEnable = false;
		OnTwistEnable = false;
	}

	// Clear hold input data 
	public static void ClearPendingHoldInput()
	{
		// Does nothing before the monitor is created.
		if (inputMonitor != null)
		{
			inputMonitor.ClearPendingHoldInput();
		}
	}

	// 입력 피드백 타이머 캐싱 함수
	public static void SetInputFeedbackTimer(InputFeedbackTimer inputFeedbackTimer)
	{
		// Before the monitor exists the timer is not stored, so it must be set again after the
		// first listener is added.
		if (inputMonitor != null)
		{
			inputMonitor.SetInputFeedbackTimer(inputFeedbackTimer);
		}
	}

	// 인풋 모니터 초기화 함수
	// 최초 인풋 이벤트 요청 시 초기화 함수 실행
	private static void Initialize()
	{
        // Clears any earlier disable so a fresh monitor starts active.
        inputsDisabled = false;

        // The monitor lives on its own new GameObject, which is the object kept across scene
        // loads.
        monitorParent = new GameObject();
		// AddComponent runs Awake here, which resets state and calls Init with nulls, so the Init
		// call below must come after it.
		inputMonitor = monitorParent.AddComponent<InputMonitor>();
        inputMonitor.name = INPUT_MONITOR_NAME;
		// Wires each cached delegate in the monitor to the static dispatcher of the same kind; the
		// argument order must match Init's parameter order exactly.
		inputMonitor.Init(DispatchScreenInputEvent, DispatchScreenInputOnUIEvent, DispatchTapEvent, DispatchHoldEvent, DispatchHoldEndedEvent, DispatchDragEvent, DispatchUiDragEvent, DispatchMultiDragEvent, DispatchPinchEvent,
            DispatchTwistEvent, DispatchSingleTouchEndedEvent, DispatchUiSingleTouchEndedEvent, DispatchMultiTouchEndedEvent, DispatchBackButtonPressedEvent,
            Dispatch3DTapEvent, DispatchHoldStartedEvent);

        // monitorParent에 DontDestroyOnLoad 부여 - Scene 이전에도 존재하도록
        UnityEngine.Object.DontDestroyOnLoad(monitorParent);

        // Runs once per monitor creation; a second creation would subscribe the scene handler
        // again.
        SceneManager.sceneLoaded += OnSceneLoadComplete;
    }

    /// <summary>
    /// Entry point used by every event add accessor. Unity's overloaded null check also treats a
    /// destroyed monitor as null, so a new one would be built.
    /// </summary>
    private static void InitializeInputMonitor()
	{
		if (inputMonitor == null)
		{
			Initialize();
		}
	}
}
