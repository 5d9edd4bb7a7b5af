using System.Collections;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using UnityEngine;

/// <summary>
/// A HUD button that opens and closes an info bubble. While the bubble is open, any screen input
/// closes it.
/// </summary>
public class MainHUDBubbleButton : MonoBehaviour {

	//Constants

	private const float BUBBLE_OFFSET_Y = 15;

	/*------------------------------------------
	 * REFERENCES
	------------------------------------------*/

	[SerializeField]
	protected GameObject bubblePrefab;

	protected GameObject bubbleInstance;
	protected BasicUIBubble bubbleComponent;

	private IEnumerator bubbleButtonPressedCoroutine;

	private Vector3? bubblePosition;

	private bool shouldCancelOperations;

	/*------------------------------------------
	 * INPUT EVENTS
	------------------------------------------*/

	/// <summary>
	/// Subscribes to input events
	/// </summary>
	private void RegisterInputEvents() {
		// Subscribed only while a bubble exists. The unsubscribe must list the same events, or
		// handlers stay attached after the bubble closes.
		InputSystem.onScreenInput += OnAnyScreenInputHandlerOneParameter;
		InputSystem.onSingleTouchEnded += OnAnyScreenInputHandlerOneParameter;
		InputSystem.onUiSingleTouchEnded += OnAnyScreenInputHandlerOneParameter;
		InputSystem.onTap += OnAnyScreenInputHandlerOneParameter;
		InputSystem.onHoldEnded += OnAnyScreenInputHandlerOneParameter;

		InputSystem.onDrag += OnAnyScreenInputHandlerTwoParameters;
		InputSystem.onUiDrag += OnAnyScreenInputHandlerTwoParameters;
	}

	/// <summary>
	/// Unsubscribes from input events
	/// </summary>
	private void UnregisterInputEvents() {
		InputSystem.onScreenInput -= OnAnyScreenInputHandlerOneParameter;
		InputSystem.onSingleTouchEnded -= OnAnyScreenInputHandlerOneParameter;
		InputSystem.onUiSingleTouchEnded -= OnAnyScreenInputHandlerOneParameter;
		InputSystem.onTap -= OnAnyScreenInputHandlerOneParameter;
		InputSystem.onHoldEnded -= OnAnyScreenInputHandlerOneParameter;

		InputSystem.onDrag -= OnAnyScreenInputHandlerTwoParameters;
		InputSystem.onUiDrag -= OnAnyScreenInputHandlerTwoParameters;
	}

	/// <summary>
	/// Input event handler for one parameter
	/// We don't care what input was done, but we will cancel the action
	/// </summary>
	private void OnAnyScreenInputHandlerOneParameter(Vector2 position) {
		// Set by CancelOperations while the info bubbles view is about to close this bubble, so
		// input does not also start a close.
		if (shouldCancelOperations) {
			return;
		}

		//Any input will remove the bubble
		UI_BubbleButtonPressed();
	}

	/// <summary>
	/// Input event handler for two parameters
	/// We don't care what input was done, but we will cancel the action
	/// </summary>
	private void OnAnyScreenInputHandlerTwoParameters(Vector2 position1, Vector2 position2) {
		if (shouldCancelOperations) {
			return;
		}

		//Any input will remove the bubble
		UI_BubbleButtonPressed();
	}

	/*------------------------------------------
	 * EVENT HANDLERS
	------------------------------------------*/

	/// <summary>
	/// Triggered from the inspector when button is pressed
	/// </summary>
	public void UI_BubbleButtonPressed() {
		// Presses are queued for one frame. Further presses during that frame are dropped, so a
		// tap that reaches both the button and the screen handlers still toggles only once.
		if (bubbleButtonPressedCoroutine == null) {
			bubbleButtonPressedCoroutine = DelayBubbleButtonPressed(true);
			CoroutineRunner.RunCoroutine(bubbleButtonPressedCoroutine);
		}
	}

	/// <summary>
	/// Toggle bubble on and off.
	/// When removing the bubble, actual bubble removed will depend on if it was already playing its hide animation or not
	/// </summary>
	public virtual void BubbleButtonPressed(bool fromUI) {
		if (bubbleInstance != null) { //Remove bubble
			// Unsubscribes before destroying so that input arriving during teardown cannot queue
			// another toggle.
			UnregisterInputEvents();

			if (bubbleComponent != null && fromUI) {
				bubbleComponent.BubblePressed();
			}

			if (bubbleInstance != null) {
				// Detached before Destroy because Destroy takes effect at the end of the frame.
				// Until then the bubble would still be a child of the view.
				bubbleInstance.transform.SetParent(null);
				Destroy(bubbleInstance);
				bubbleInstance = null;
				bubbleComponent = null;
			}

			//Reset info view's current open bubble
			MainHUDInfoBubblesView infoBubblesView = ViewManager.Instance.GetActiveView<MainHUDInfoBubblesView>(Evrivik.RCTM.GeneratedEnums.ViewEnum.MainHUDInfoBubblesViewKey);
			// Only resets the view's record if it still points to this button, so a bubble opened
			// by another button stays tracked.
			if (infoBubblesView != null && infoBubblesView.CurrentMainHUDBubbleOpen == this) {
				infoBubblesView.ResetCurrentMainHUDBubbleOpen(this);
			}

			//Clear flags
			shouldCancelOperations = false;

		} else if (bubblePrefab != null) { //Create bubble
			// Started from a press queued a frame ago, so the input that opened the bubble has
			// already been delivered and cannot close it straight away.
			RegisterInputEvents();

			//Create bubble instance
			bubbleInstance = Instantiate(bubblePrefab);

			if (bubbleInstance != null) {
				//Add view and attach bubble to the transform
				ViewManager viewManager = ViewManager.Instance;

				//Create the view if needed, or get an active one otherwise
				if (!viewManager.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.MainHUDInfoBubblesViewKey)) {
					viewManager.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.MainHUDInfoBubblesViewKey);
				} else {
					viewManager.UpdateView(Evrivik.RCTM.GeneratedEnums.ViewEnum.MainHUDInfoBubblesViewKey);
				}

				MainHUDInfoBubblesView activeView = viewManager.GetActiveView<MainHUDInfoBubblesView>(Evrivik.RCTM.GeneratedEnums.ViewEnum.MainHUDInfoBubblesViewKey);
				if (activeView != null) {
					//Add the bubble instance to the transform that belongs to the view
					CoroutineRunner.RunCoroutine(DelayAddBubbleToView(activeView));
				}

				bubbleComponent = bubbleInstance.GetComponent<BasicUIBubble>();
				if (bubbleComponent != null) {
					bubbleComponent.parentHUDButton = this;

					bubbleComponent.Initialize();
					// Called once at creation, and again on close when fromUI is true.
					bubbleComponent.BubblePressed();
				}
			}
		}
	}

	/// <summary>
	/// Wait one frame before continuing.
	/// Needed because bubble transform is aware of the canvas its on
	/// and if we set the parent before the positioning calculation finishes on
	/// the view, it will cause the bubble to be in the middle of the screen waaay off position
	/// </summary>
	private IEnumerator DelayAddBubbleToView(MainHUDInfoBubblesView view) {
		yield return null;

		// worldPositionStays is false, so the bubble takes the view's local space before its world
		// position is set.
		bubbleInstance.transform.SetParent(view.transform, false);
		view.SetCurrentMainHUDBubbleOpen(this);

		// The position is cached and recomputed only when the button's x changes, 15 units below
		// the button.
		if (bubblePosition == null || bubblePosition.Value.x != transform.position.x) {
			Vector3 pos = transform.position;
			bubblePosition = new Vector3(pos.x, pos.y - BUBBLE_OFFSET_Y, pos.z);
		}
		bubbleInstance.transform.position = bubblePosition.Value;
	}

	/// <summary>
	/// Called so that bubble type function can be delayed
	/// </summary>
	private IEnumerator DelayBubbleButtonPressed(bool fromUI) {
		yield return null;

		BubbleButtonPressed(fromUI);

		bubbleButtonPressedCoroutine = null;
	}

	/// <summary>
	/// Called from the current open HUD buttons bubbles view
	/// For any Screen input or drag, we want to stop any operations that this bubble button is doing because it's about to
	/// be automatically closed 
	/// </summary>
	public void CancelOperations() {
		shouldCancelOperations = true;
	}
}
