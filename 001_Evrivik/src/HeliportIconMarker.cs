/*
 * Drives the map marker for the heliport landmark. It maps the player's level and the heliport's
 * current state to one of five marker states and shows the locked, icon, in-progress or landmark
 * bubble to match. Initialize reads the unlock level and fetch time from the landmark data and
 * takes the shared heliport from LandmarksManager before computing the marker, because that step
 * reads the heliport's state. While a fetch is in progress, Update redraws the progress fill from
 * the remaining time. Below the unlock level a tap opens the landmark bubble; otherwise the
 * helicopter view opens.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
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

public class HeliportIconMarker : LandmarkIconMarker
{
	public enum HeliportMarker
	{
		None = 0,
		TooLowLevel,
		ReadyToUse,
		InProgress,
		ReadyToClaim
	}

	[SerializeField] private Button lockedBubble 	= null;
	[SerializeField] private Button iconBubble		= null;
	[SerializeField] private Image  iconImage		= null;

	[SerializeField] private Button inProgressBubble = null;
	[SerializeField] private Image  inProgressImage	= null;

	[SerializeField] private RectTransform landmarkBubble = null;
	[SerializeField] private RectTransform requiredLevelBubbleContent = null;

	[Space][SerializeField] private Text requiredLevelText	= null;
	[SerializeField] private Sprite heartSprite	= null;
	[SerializeField] private Sprite readySprite	= null;

	public readonly Vector3 HeliportPosition = new Vector3 (-5f, 15f, 390f);

	private Heliport heliportInstance;
	private HeliportMarker currentMarker;
	/// <summary>
	/// Full fetch duration from the landmark data, used as the denominator of the progress fill.
	/// </summary>
	private int totalTimeToFetch;
	/// <summary>
	/// Time.time at which the next fill redraw is due.
	/// </summary>
	private float nextTime 		= 0f;
	private bool forceResfresh = false;

	private void OnEnable()
	{
		// Forces a redraw on the next eligible Update, so the fill is correct as soon as the
		// marker reappears instead of after up to 30 seconds.
		forceResfresh = true;
	}

	public override void Initialize(LandmarksIconMarkerManager.LandmarksMarker type)
	{
		requiredLevelText.text = LandmarkDatabase.HeliportData.unlockLevel.ToString();
		totalTimeToFetch = LandmarkDatabase.HeliportData.fetchTime;

		// Must be assigned before UpdateIconMakerToUse below, which reads its CurrentState.
		heliportInstance = LandmarksManager.Instance.Heliport;

		iconMarkerPosition = HeliportPosition;
		UpdateIconMakerToUse ();

		possibleVisibleBubbles = new GameObject[]{
			landmarkBubble.gameObject,
			iconBubble.gameObject,
			lockedBubble.gameObject,
			inProgressBubble.gameObject
		};

		base.Initialize (type);
	}

    private void Update()
	{
		if(SystemManager.IsVisitingFriendPark() || ParkEditor.GetCurrentParkState() != ParkEditor.ParkState.RegularMode)
		{
			return;
		}

		// Redraws only while the progress bubble is visible in the hierarchy and the heliport
		// still reports InProgress.
		if(inProgressBubble.gameObject.activeInHierarchy && heliportInstance.CurrentState == Heliport.HeliportViewState.InProgress)
		{
			if(forceResfresh || Time.time >= nextTime)
			{
				if(inProgressImage != null)
				{
					// Cleared before the remaining time is read. If that read returns null,
					// nextTime is not advanced, so the read is retried on the next frame.
					forceResfresh = false;

					TimeSpan? fetchTimeRemaining = heliportInstance.GetHelicopterEndsIn ();

					if(fetchTimeRemaining != null)
					{
						var fetchTime = (TimeSpan)fetchTimeRemaining;

						// An overdue fetch gives a negative span; clamping makes the fill 0 rather
						// than negative.
						if(fetchTime < TimeSpan.Zero)
						{
							fetchTime = TimeSpan.Zero;
						}

						// The fill is remaining minutes divided by totalTimeToFetch; e.g. 15
						// minutes left with totalTimeToFetch 60 gives 0.25, and it empties as the
						// fetch ends.
						inProgressImage.fillAmount = ((fetchTime == TimeSpan.Zero)?0.0f: (float)(fetchTime.TotalMinutes/totalTimeToFetch));

						float nextUpdateTime = 1f;
						TimeSpan fetchTimeFiltered = TimeSpan.FromSeconds(fetchTime.TotalSeconds);
						// With an hour or more left the fill redraws every 30 seconds, otherwise
						// every second; e.g. 1h05m gives Hours 1, so 30 s, while 59m gives 1 s.
						if(fetchTimeFiltered.Days > 0 || fetchTimeFiltered.Hours > 0)
						{
							nextUpdateTime = 30f;
						}

						nextTime = Time.time + nextUpdateTime;
					} 
				}
			}
		}
    }

	public override void OpenLandmarkBubble ()
	{
		if(Account.Instance.PlayerLevel < LandmarkDatabase.HeliportData.unlockLevel)
		{
			if(!landmarkBubble.gameObject.activeSelf)
			{
				// Sets TooLowLevel first so the required-level content is on; the bubbles that
				// step activates are then hidden so only the landmark bubble shows.
				UpdateIconMakerToUse ();

				iconBubble.gameObject.SetActive (false);
				lockedBubble.gameObject.SetActive (false);
				inProgressBubble.gameObject.SetActive (false);

				landmarkBubble.gameObject.SetActive (true);

        		SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen, 1.0f);
			}
		}
		else
		{
			UI_OpenHeliport();
		}
	}

	public override void CloseLandmarkBubble()
	{
		if(landmarkBubble.gameObject.activeSelf)
		{
			landmarkBubble.gameObject.SetActive (false);

			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose, 1.0f);

			// Brings back the bubble that matches the current marker and resets the icon sprite;
			// None restores nothing.
			if(currentMarker == HeliportMarker.TooLowLevel)
			{
				lockedBubble.gameObject.SetActive (true);
			}
			else if(currentMarker == HeliportMarker.InProgress)
			{
				inProgressBubble.gameObject.SetActive (true);
			}
			else if(currentMarker == HeliportMarker.ReadyToUse)
			{
				iconImage.sprite = heartSprite;
				iconBubble.gameObject.SetActive (true);
			}
			else if(currentMarker == HeliportMarker.ReadyToClaim)
			{
				iconImage.sprite = readySprite;
				iconBubble.gameObject.SetActive (true);
			}
		}
	}

	/// <summary>
	/// Checks run in priority order: the level lock overrides any heliport state, and every state
	/// other than InProgress or ReadyToClaim counts as ReadyToUse.
	/// </summary>
	public override void UpdateIconMakerToUse()
	{
		if(Account.Instance.PlayerLevel < LandmarkDatabase.HeliportData.unlockLevel)
		{
			SetMarker(HeliportMarker.TooLowLevel);
		}
		else if(heliportInstance.CurrentState == Heliport.HeliportViewState.InProgress)
		{
			SetMarker(HeliportMarker.InProgress);
		}
		else if(heliportInstance.CurrentState == Heliport.HeliportViewState.ReadyToClaim)
		{
			SetMarker(HeliportMarker.ReadyToClaim);
		}
		else
		{
			SetMarker(HeliportMarker.ReadyToUse);
		}
	}

	public override void UpdateBubbleVisibilities () 
	{
		switch (currentMarker)
		{
			case HeliportMarker.None:
			default:
				DisableAllBubbles ();
				break;

			case HeliportMarker.TooLowLevel:
				requiredLevelBubbleContent.gameObject.SetActive (true);

				// With the landmark bubble open, only the required-level content is switched on
				// and the other bubbles are left alone.
				if(!landmarkBubble.gameObject.activeSelf)
				{
					lockedBubble.gameObject.SetActive (true);
					iconBubble.gameObject.SetActive (false);
					inProgressBubble.gameObject.SetActive (false);
				}
				break;

			case HeliportMarker.ReadyToUse:
				requiredLevelBubbleContent.gameObject.SetActive (false);
				lockedBubble.gameObject.SetActive (false);
				inProgressBubble.gameObject.SetActive (false);

				iconBubble.gameObject.SetActive (true);
				iconImage.sprite = heartSprite;
				break;

			case HeliportMarker.ReadyToClaim:
				requiredLevelBubbleContent.gameObject.SetActive (false);
				lockedBubble.gameObject.SetActive (false);
				inProgressBubble.gameObject.SetActive (false);

				iconBubble.gameObject.SetActive (true);
				iconImage.sprite = readySprite;
				break;

			case HeliportMarker.InProgress:
				requiredLevelBubbleContent.gameObject.SetActive (false);
				requiredLevelBubbleContent.gameObject.SetActive (false);
				lockedBubble.gameObject.SetActive (false);
				inProgressBubble.gameObject.SetActive (true);
				iconBubble.gameObject.SetActive (false);
				break;
		}
	}

	public void UI_OpenHeliport () 
	{
		StartCoroutine(OpenHeliport());
	}

	/// <summary>
	/// Closes the landmark bubble first. Outside a tutorial sequence the rest runs inside
	/// StartCoroutine; during one, the events and the helicopter view wait one frame.
	/// </summary>
	public IEnumerator OpenHeliport()
	{
		CloseLandmarkBubble ();

		if(TutorialManager.Instance.IsInSequence)
		{
			yield return null;
		}

		EventSystem.Dispatch(UIEvent.MainHUDUIButtonPressed);
		EventSystem.Dispatch(GameStateEvent.HeliportLandmarkState);
		ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.HelicopterView,null);
	}

	/// <summary>
	/// The only place currentMarker is written, so each change reapplies bubble visibility at once.
	/// </summary>
	private void SetMarker(HeliportMarker marker)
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
		inProgressBubble.gameObject.SetActive(false);
	}
}
