/*
 * Places and updates one scenario's icon on the park hub map. Initialize stores the scenario id
 * and a raised world position and picks a state from the account and the scenario list.
 * UpdateBubbleVisibilities then shows the small bubble for that state and hides the rest.
 * LateUpdate moves the icon to its screen position every few frames while any bubble is active.
 * Once a second it also checks whether the ongoing scenario's research has finished, so the
 * ongoing bubble can give way to the research-done one. Tapping a locked icon opens an explanatory
 * bubble, while tapping an unlocked icon opens the scenario detail.
 */
using Evrivik.RCTM;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Utils;
using System;
using UnityEngine;
using UnityEngine.UI;

public class ScenarioMapIconMarker : MonoBehaviour {

	private static readonly string view__scenario__park_hub__error__locked_more = "view__scenario__park_hub__error__locked_more";
	private static readonly string view__scenario__coming_soon = "view__scenario__coming_soon";

	private const int ICON_MARKER_CAMERA_OFFSET = 300;
	private const int ICON_MARKER_CAMERA_HALF_OFFSET = ICON_MARKER_CAMERA_OFFSET / 2;
	private const int ICON_MARKER_OFFSET_Y = 10;

	[SerializeField]
	private Button lockedBubble;
	[SerializeField]
	private Button newBubble;
	[SerializeField]
	private Button onGoingBubble;
	[SerializeField]
	private Button completedBubble;
	[SerializeField]
	private Button researchDoneBubble;
	[SerializeField]
	private RectTransform markerBubble;
	[SerializeField]
	private RectTransform lockedBubbleContent;
	[SerializeField]
	private TranslatableText lockedBubbleText;

	protected Vector3 iconMarkerPosition;
	/// <summary>
	/// Frames counted since the last position update, used to throttle LateUpdate.
	/// </summary>
	private int counter = 0;
	/// <summary>
	/// Time of the next research check. The value -1 means polling has not started, and
	/// CheckIfShowResearchDoneMarker sets it to 0 once a research timer exists.
	/// </summary>
	private float nextTime = -1f;
	protected GameObject[] possibleVisibleBubbles;
	/// <summary>
	/// Result of the previous camera test, so the icon is moved once more on the frame it leaves
	/// the screen.
	/// </summary>
	private bool isOnScreen;

	protected enum ParkHubMarker {
		None,
		Locked,
		New,
		OnGoing,
		Completed,
		Ready
	}

	private ParkHubMarker currentMarker;
	private int scenarioId = 0;


	private void LateUpdate () {

		// The list is null before Initialize; in that case only the research poll below runs.
		if (possibleVisibleBubbles != null && possibleVisibleBubbles.Length > 0)
		{
			bool inactive = true;
			for (int i = possibleVisibleBubbles.Length - 1; i >= 0; i--)
			{
				if (possibleVisibleBubbles[i] != null && possibleVisibleBubbles[i].activeSelf)
				{
					inactive = false;
					break;
				}
			}

			// With every bubble hidden there is nothing to place, and this early return also skips
			// the research poll below.
			if (inactive)
			{
				return;
			}

			// Because of the post-increment the icon moves every N+1 frames. With N = 2 the
			// counter reads 0, 1 and 2, the move happens on the third frame, and the counter then
			// resets to 0.
			if (counter++ >= QualitySettings.Instance.GetFramesToSkip())
			{
				UpdatePosition();
				counter = 0;
			}
		}

		// Polls at most once a second, only after nextTime has left -1 and only while the state is
		// OnGoing.
		if (nextTime >= 0 && currentMarker == ParkHubMarker.OnGoing && Time.time >= nextTime)
		{
			CheckIfShowResearchDoneMarker();
			nextTime = Time.time + 1f;
		}
	}

	private void UpdatePosition(bool force = false)
	{
		Vector3 screenPosition;
		bool isInCamera = CameraUtils.Is2DObjectOnCamera(iconMarkerPosition, ICON_MARKER_CAMERA_HALF_OFFSET,
			ICON_MARKER_CAMERA_HALF_OFFSET, ICON_MARKER_CAMERA_OFFSET, ICON_MARKER_CAMERA_OFFSET,
			out screenPosition);

		// The icon moves when visible, when forced, or on the first frame off camera so its last
		// placement follows it off screen. Later off-camera frames leave it where it is.
		if (isInCamera || force || (isOnScreen && !isInCamera))
		{
			gameObject.transform.position = screenPosition;
		}

		isOnScreen = isInCamera;
	}

	public void Initialize(int scenarioId, Vector3 iconMarkerPosition) {
		this.scenarioId = scenarioId;

		// Needs scenarioId assigned above, since every state check reads it.
		UpdateIconMakerToUse();

		possibleVisibleBubbles = new GameObject[6];
		possibleVisibleBubbles[0] = onGoingBubble.gameObject;
		possibleVisibleBubbles[1] = lockedBubble.gameObject;
		possibleVisibleBubbles[2] = newBubble.gameObject;
		possibleVisibleBubbles[3] = markerBubble.gameObject;
		possibleVisibleBubbles[4] = completedBubble.gameObject;
		possibleVisibleBubbles[5] = researchDoneBubble.gameObject;

		// Raised 10 units along world up so the icon sits above its map point.
		this.iconMarkerPosition = iconMarkerPosition + ICON_MARKER_OFFSET_Y * Vector3.up;

		// Ids past the end of the scenario list get the coming-soon text and the others get the
		// locked text. For example, with 5 scenarios id 5 shows coming soon and id 3 the locked
		// text.
		lockedBubbleText.LocalizedStringId = ScenarioManager.Instance.Scenarios.Count <= scenarioId ?
			view__scenario__coming_soon : view__scenario__park_hub__error__locked_more;

		// Forced so the icon is placed even if it starts off camera.
		UpdatePosition(true);
		CloseMarkerBubble();
	}

	// Marker states:
	//
	// Locked -> User did not unlock yet
	//
	// New -> User has not played this stage yet
	// 
	// OnGoing -> User has this stage as an active one
	//
	// Complete -> If stage is completed user will see only a check on top of it
	//
	// Ready -> If the user has already played this stage, but it's not his current stage,
	// he will see no marker
	////////////////////////////////////////////////////////////	

	public void OpenMarkerBubble() {
		// The scenario counts as locked when its id is at or above the unlocked count, or past the
		// scenario list. For example, with 3 unlocked, ids 0 to 2 are open and id 3 is locked.
		if (Account.Instance.UnlockedScenariosNumber-1 < scenarioId ||
		    ScenarioManager.Instance.Scenarios.Count <= scenarioId) {
			if (!markerBubble.gameObject.activeSelf) {
				// The refresh can turn the locked bubble on while the marker bubble is still
				// closed, so it is hidden again right after.
				UpdateIconMakerToUse();
				lockedBubble.gameObject.SetActive(false);
				markerBubble.gameObject.SetActive(true);
				SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);
			}
		} else {
			// If already unloced open Scenario Overview
			UI_OpenScenarioOverview();
		}
	}

	public void CloseMarkerBubble() {
		if (markerBubble.gameObject.activeSelf) {
			markerBubble.gameObject.SetActive(false);
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose);

			// Restores the small bubble for the current state; Ready shows none.
			if (currentMarker == ParkHubMarker.Locked) {
				lockedBubble.gameObject.SetActive(true);
			} else if (currentMarker == ParkHubMarker.New) {
				newBubble.gameObject.SetActive(true);
			} else if (currentMarker == ParkHubMarker.OnGoing) {
				CheckIfShowResearchDoneMarker();
			} else if (currentMarker == ParkHubMarker.Completed) {
				completedBubble.gameObject.SetActive(true);
			}
		}
	}

	public void UpdateIconMakerToUse() {
		// The checks run in this order, so a locked or out-of-range id is caught before the
		// ScenarioResults lookup, and the active-scenario test wins over New.
		if (Account.Instance.UnlockedScenariosNumber-1 < scenarioId ||
		    ScenarioManager.Instance.Scenarios.Count <= scenarioId) {
			SetMarker(ParkHubMarker.Locked);
		} else if (Account.Instance.ActiveScenario == (ScenarioManager.ScenarioType)scenarioId) {
			if (ScenarioManager.Instance.IsCurrentScenarioCompleted()) {
				SetMarker(ParkHubMarker.Completed);
			} else {
				SetMarker(ParkHubMarker.OnGoing);
			}
		} else if (Account.Instance.ScenarioResults[scenarioId] == -1) {
			SetMarker(ParkHubMarker.New);
		} else {
			SetMarker(ParkHubMarker.Ready);
		}
	}

	public void UpdateBubbleVisibilities() {
		switch (currentMarker) {
			case ParkHubMarker.Locked:
				lockedBubbleContent.gameObject.SetActive (true);
				// Small bubbles stay hidden while the marker bubble is open.
				if (!markerBubble.gameObject.activeSelf) {
					lockedBubble.gameObject.SetActive(true);
				}
				onGoingBubble.gameObject.SetActive(false);
				newBubble.gameObject.SetActive(false);
				completedBubble.gameObject.SetActive(false);
				researchDoneBubble.gameObject.SetActive(false);
				break;
			case ParkHubMarker.New:
				if (!markerBubble.gameObject.activeSelf) {
					newBubble.gameObject.SetActive(true);
				}
				onGoingBubble.gameObject.SetActive(false);
				lockedBubble.gameObject.SetActive(false);
				lockedBubbleContent.gameObject.SetActive(false);
				completedBubble.gameObject.SetActive(false);
				researchDoneBubble.gameObject.SetActive(false);
				break;
			case ParkHubMarker.OnGoing:
                // The ongoing and research-done bubbles are left to this check, which is why
                // neither is touched below.
                CheckIfShowResearchDoneMarker();
				newBubble.gameObject.SetActive(false);
				lockedBubble.gameObject.SetActive(false);
				lockedBubbleContent.gameObject.SetActive (false);
				completedBubble.gameObject.SetActive(false);
				break;
			case ParkHubMarker.Completed:
				if (!markerBubble.gameObject.activeSelf) {
					completedBubble.gameObject.SetActive(true);
				}
				onGoingBubble.gameObject.SetActive(false);
				newBubble.gameObject.SetActive(false);
				lockedBubble.gameObject.SetActive(false);
				lockedBubbleContent.gameObject.SetActive (false);
				researchDoneBubble.gameObject.SetActive(false);
				break;
			// A played scenario that is not active shows no bubble.
			case ParkHubMarker.Ready:
				onGoingBubble.gameObject.SetActive(false);
				newBubble.gameObject.SetActive(false);
				lockedBubble.gameObject.SetActive(false);
				lockedBubbleContent.gameObject.SetActive (false);
				completedBubble.gameObject.SetActive(false);
				researchDoneBubble.gameObject.SetActive(false);
				break;
		}
	}

	// BUTTON EVENTS
	////////////////////////////////////////

	public void UI_LockedButtonPressed() {
		// Asks the manager to close scenario marker bubbles before this one opens.
		ParkHubIconMarkersManager.Instance.CloseScenarioIconMarkerBubbles();
		OpenMarkerBubble();
	}

	public void UI_MarkerBubblePressed() {
		CloseMarkerBubble();
	}

	public void UI_OpenScenarioOverview() {
		CloseMarkerBubble();
		ParkHubManager.Instance.OpenScenarioDetail(scenarioId);
	}

	// PRIVATE METHODS
	/////////////////////////////////////////////

	private void SetMarker(ParkHubMarker marker) {
		currentMarker = marker;
		UpdateBubbleVisibilities();
	}

	/// <summary>
	/// Shows research-done once the account's research time has passed, and the ongoing bubble
	/// otherwise. With no timer, the ongoing bubble is shown.
	/// </summary>
	private void CheckIfShowResearchDoneMarker() {
		DateTime? researchTimer = Account.Instance.ScenarioResearchTimeDone;
		if (researchTimer != null)
		{
			if (TimeManager.Instance.IsDateTimeInThePast(researchTimer))
			{
				if (!researchDoneBubble.gameObject.activeSelf)
				{
					onGoingBubble.gameObject.SetActive(false);
					researchDoneBubble.gameObject.SetActive(true);
				}
			}
			else if (!onGoingBubble.gameObject.activeSelf)
			{
				onGoingBubble.gameObject.SetActive(true);
			}

			// Starts the once-a-second poll in LateUpdate the first time a timer is seen.
			if (nextTime < 0)
			{
				nextTime = 0;
			}
		}
		else
		{
			if (!onGoingBubble.gameObject.activeSelf)
			{
				onGoingBubble.gameObject.SetActive(true);
			}
		}
	}
}
