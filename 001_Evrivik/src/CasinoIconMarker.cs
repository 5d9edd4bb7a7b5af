/*
 * Drives the map marker for the casino landmark. It compares the player's level with the casino
 * unlock level to pick a marker state, then shows or hides the locked, icon and landmark bubbles
 * to match. Initialize places the marker at a fixed world position, sets the state, and registers
 * the bubbles that the base class checks before repositioning. Below the unlock level, a tap opens
 * the landmark bubble with the required level; at or above it, the casino view opens at once.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Copper.Module.ViewManagerSystem;

public class CasinoIconMarker : LandmarkIconMarker
{
	public enum CasinoMarker
	{
		None = 0,
		TooLowLevel,
		Ready
	}

	[SerializeField] private Button lockedBubble	= null;
	[SerializeField] private Button iconBubble		= null;

	[SerializeField] private RectTransform landmarkBubble				= null;
	[SerializeField] private RectTransform requiredLevelBubbleContent	= null;
	[Space][SerializeField] private Text requiredLevelText				= null;

	public readonly Vector3 CasinoPosition = new Vector3 (392f, 27f, -178.6f);

	/// <summary>
	/// Assigned only through SetMarker, so bubble visibility is reapplied on every change.
	/// </summary>
	private CasinoMarker currentMarker;
	/// <summary>
	/// Time.time after which Update may refresh the icon bubble again; starting at 0 lets the first
	/// check run at once.
	/// </summary>
	private float nextTime 	= 0f;

    public override void Initialize(LandmarksIconMarkerManager.LandmarksMarker type)
	{
		requiredLevelText.text = LandmarkDatabase.CasinoData.unlockLevel.ToString();

		iconMarkerPosition = CasinoPosition;
		// Sets the marker state, and through SetMarker the bubble visibility, before the icon
		// bubble is checked against it.
		UpdateIconMakerToUse ();
		RefreshIconBubble();

		// The base LateUpdate keeps repositioning the marker only while at least one of these is
		// active.
		possibleVisibleBubbles = new GameObject[]{
			landmarkBubble.gameObject,
			iconBubble.gameObject,
			lockedBubble.gameObject
		};

		base.Initialize (type);
	}

    private void Update()
	{
		// Markers stay frozen while visiting a friend's park or while the park is not in the
		// regular mode.
		if(SystemManager.IsVisitingFriendPark() || ParkEditor.GetCurrentParkState() != ParkEditor.ParkState.RegularMode)
		{
			return;
		}

		// Re-checks only while the icon bubble is hidden, at most once every 30 seconds; e.g. a
		// refresh at Time.time 10 blocks the next one until 40.
		if(!iconBubble.gameObject.activeInHierarchy && Time.time >= nextTime)
		{
			RefreshIconBubble ();
			nextTime = Time.time + 30;
		}
    }

	public override void OpenLandmarkBubble ()
	{
		if(Account.Instance.PlayerLevel < LandmarkDatabase.CasinoData.unlockLevel)
		{
			if(!landmarkBubble.gameObject.activeSelf)
			{
				// Runs before the bubbles are toggled so TooLowLevel switches on the
				// required-level content; the locked bubble it activates is switched off again
				// just below.
				UpdateIconMakerToUse ();

				iconBubble.gameObject.SetActive (false);
				lockedBubble.gameObject.SetActive(false);
				landmarkBubble.gameObject.SetActive (true);

	            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen, 1.0f);
			}
		}
		else
		{
			UI_OpenCasino();
		}
	}

	public override void CloseLandmarkBubble()
	{
		if(landmarkBubble.gameObject.activeSelf)
		{
			landmarkBubble.gameObject.SetActive (false);

	        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose, 1.0f);

			// The landmark bubble must already be inactive here, because RefreshIconBubble keeps
			// the icon hidden while it is open.
			RefreshIconBubble ();

			if(currentMarker == CasinoMarker.TooLowLevel)
			{
				lockedBubble.gameObject.SetActive (true);
			}
		}
	}

	public void RefreshIconBubble()
	{
		// The icon shows only when the landmark bubble is closed and the marker is not
		// TooLowLevel; None and Ready both pass.
		iconBubble.gameObject.SetActive(!landmarkBubble.gameObject.activeSelf && (currentMarker != CasinoMarker.TooLowLevel));
	}

	public override void UpdateIconMakerToUse()
	{
		if(Account.Instance.PlayerLevel < LandmarkDatabase.CasinoData.unlockLevel)
		{
			SetMarker(CasinoMarker.TooLowLevel);
		}
		else
		{
			SetMarker(CasinoMarker.Ready);
		}
	}

	public override void UpdateBubbleVisibilities () 
	{
		switch (currentMarker)
		{
			case CasinoMarker.None:
			default:
				DisableAllBubbles ();
				break;

			case CasinoMarker.TooLowLevel:
				requiredLevelBubbleContent.gameObject.SetActive (true);

				// While the landmark bubble is open the other bubbles are left as they are, so it
				// stays alone on screen.
				if(!landmarkBubble.gameObject.activeSelf)
				{
					lockedBubble.gameObject.SetActive (true);
					iconBubble.gameObject.SetActive (false);
				}
				break;

			case CasinoMarker.Ready:
				requiredLevelBubbleContent.gameObject.SetActive (false);
				lockedBubble.gameObject.SetActive (false);

				RefreshIconBubble ();
				break;
		}
	}

	public void UI_OpenCasino () 
	{
		StartCoroutine(OpenCasino());
	}

	/// <summary>
	/// Closes the bubble first. Outside a tutorial sequence everything runs inside the
	/// StartCoroutine call; during one, the events and the casino view wait one frame.
	/// </summary>
	public IEnumerator OpenCasino()
	{
		CloseLandmarkBubble ();

		if(TutorialManager.Instance.IsInSequence)
		{
			yield return null;
		}

		EventSystem.Dispatch(UIEvent.MainHUDUIButtonPressed);
		EventSystem.Dispatch(GameStateEvent.CasinoLandmarkState);

		ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.CasinoView,null);
	}

	private void SetMarker(CasinoMarker marker)
	{
		currentMarker = marker;
		UpdateBubbleVisibilities();
	}

	private void DisableAllBubbles()
	{
		landmarkBubble.gameObject.SetActive(false);
		requiredLevelBubbleContent.gameObject.SetActive(false);
		lockedBubble.gameObject.SetActive(false);
		iconBubble.gameObject.SetActive(false);
	}
}
