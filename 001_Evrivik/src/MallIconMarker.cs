using System.Collections;
using System.Collections.Generic;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Mall icon marker behavior
/// </summary>
public class MallIconMarker : LandmarkIconMarker
{
	#region Variables

	/// <summary>
	/// Shown only while the player level is below the Mall unlock level; hidden whenever the
	/// landmark bubble is open.
	/// </summary>
	[SerializeField] private Button lockedBubble = null;            // Button that shows that the Mall icon marker is currently locked
	[SerializeField] private Button iconBubble = null;              // Button to open the Mall
	[SerializeField] private RectTransform landmarkBubble = null;                   // Bubble that shows the buttons for the landmark settings
	[SerializeField] private RectTransform requiredLevelBubbleContent = null;       // Bubble that shows that need a higher player level
	[SerializeField] private RectTransform confirmBubbleContent = null;             // Bubble that confirms the player to open up the shop

	[Space]
	[SerializeField] private Text requiredLevelText = null;         // Text to show the required level through
	[SerializeField] private Image collectButtonImage = null;

	// Vector3 in world space of where the Mall icon marker should be located
	public readonly Vector3 MallPosition = new Vector3(392f, 15.3f, 85.5f);

	private MallMarker currentMarker;           // Current marker/status of the Mall
	private float nextTime = 0;                 // Time variable to update the icon button
	/// <summary>
	/// Never set in this class, so it stays false and only the level check decides whether the
	/// landmark bubble opens.
	/// </summary>
	private bool openSubBubble;

	/// <summary>
	/// Possible markers of the Mall
	/// </summary>
	public enum MallMarker
	{
		None,
		TooLowLevel,
		Ready,
	}

	#endregion
	#region Unity methods

	/// <summary>
	/// Initialize the icon marker and its bubbles
	/// </summary>
	public override void Initialize(LandmarksIconMarkerManager.LandmarksMarker type)
	{
		requiredLevelText.text = LandmarkDatabase.GetMallOtherVariables().unlockLevel.ToString();

		// World position of the icon marker
		this.iconMarkerPosition = MallPosition;

		// Must run before RefreshIconBubble, which reads currentMarker; otherwise the icon bubble
		// would be judged against the default None marker.
		UpdateIconMakerToUse();
		RefreshIconBubble();


		// Bubbles that can be visible
		this.possibleVisibleBubbles = new GameObject[3]
		{
			landmarkBubble.gameObject,
			iconBubble.gameObject,
			lockedBubble.gameObject
		};

		base.Initialize(type);
	}


	/// <summary>
	/// Called when a frame is updated
	/// </summary>
	private void Update()
	{
		// Only polls while the player arranges their own park; visiting a friend or any other park
		// state leaves the bubbles untouched.
		if (SystemManager.IsVisitingFriendPark() || ParkEditor.GetCurrentParkState() != ParkEditor.ParkState.RegularMode)
			return;

		if (!iconBubble.gameObject.activeInHierarchy)
		{
			// Retries at most once every 30 seconds while the icon bubble is hidden, e.g. a check
			// at Time.time 100 blocks the next until 130.
			if (Time.time >= this.nextTime)
			{
				RefreshIconBubble();
				nextTime = Time.time + 30f;
			}
		}
	}

	#endregion
	#region Base methods

	/// <summary>
	/// Open the sub bubble
	/// </summary>
	public override void OpenLandmarkBubble()
	{
		// Below the unlock level the tap opens the info bubble with the required level instead of
		// the shop.
		if (openSubBubble || Account.Instance.PlayerLevel < LandmarkDatabase.GetMallOtherVariables().unlockLevel)
		{
			// Skips when already open so the open sound does not replay on repeated taps.
			if (!landmarkBubble.gameObject.activeSelf)
			{
				// Re-evaluates the level first so the bubble content matches the current player
				// level.
				UpdateIconMakerToUse();

				iconBubble.gameObject.SetActive(false);
				lockedBubble.gameObject.SetActive(false);
				landmarkBubble.gameObject.SetActive(true);

				// Play sound effect
				SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen, 1.0f);
			}
		}
		else
		{
			UI_OpenMall();
		}
	}


	/// <summary>
	/// Close the sub bubble
	/// </summary>
	public override void CloseLandmarkBubble()
	{
		if (landmarkBubble.gameObject.activeSelf)
		{
			landmarkBubble.gameObject.SetActive(false);

			// Play sound effect
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose, 1.0f);
			// Must follow deactivating the landmark bubble, since RefreshIconBubble only shows the
			// icon when that bubble is inactive.
			RefreshIconBubble();

			// Show the icon buttons
			if (currentMarker == MallMarker.TooLowLevel)
			{
				lockedBubble.gameObject.SetActive(true);
			}
		}
	}


	/// <summary>
	/// Refresh the icon bubble
	/// </summary>
	public void RefreshIconBubble()
	{
		// The icon bubble and the landmark bubble are never shown together, and the icon never
		// shows while locked.
		iconBubble.gameObject.SetActive(!landmarkBubble.gameObject.activeSelf && currentMarker != MallMarker.TooLowLevel);
	}


	/// <summary>
	/// Update the bubbles and buttons that are shown with the icon
	/// </summary>
	public override void UpdateIconMakerToUse()
	{
		if (Account.Instance.PlayerLevel < LandmarkDatabase.GetMallOtherVariables().unlockLevel)
		{
			SetMarker(MallMarker.TooLowLevel);
		}
		else
		{
			SetMarker(MallMarker.Ready);
		}
	}


	/// <summary>
	/// Update the bubbles in the landmark bubble that is shown with the icon
	/// </summary>
	public override void UpdateBubbleVisibilities()
	{
		switch (currentMarker)
		{
			case MallMarker.None:
			default:
				DisableAllBubbles();
				break;
			case MallMarker.TooLowLevel:
				requiredLevelBubbleContent.gameObject.SetActive(true);
				confirmBubbleContent.gameObject.SetActive(false);

				// While the landmark bubble is open, the lock and icon stay hidden;
				// CloseLandmarkBubble restores them.
				if (!landmarkBubble.gameObject.activeSelf)
				{
					lockedBubble.gameObject.SetActive(true);
					iconBubble.gameObject.SetActive(false);
				}
				break;
			case MallMarker.Ready:
				requiredLevelBubbleContent.gameObject.SetActive(false);
				confirmBubbleContent.gameObject.SetActive(true);

				lockedBubble.gameObject.SetActive(false);

				RefreshIconBubble();
				break;
		}
	}


	#endregion
	#region UI methods

	/// <summary>
	/// Button to open the Mall
	/// </summary>
	public void UI_OpenMall()
	{
		StartCoroutine(OpenMall());
	}

	public IEnumerator OpenMall()
	{
		CloseLandmarkBubble();

		// During a tutorial sequence the shop opens one frame later, after the bubble has closed.
		if (TutorialManager.Instance.IsInSequence)
		{
			yield return null;
		}

		Mall.OpenMall();
	}

	#endregion



	#region Mall marker management

	/// <summary>
	/// Set the current marker of the Mall and update the bubbles
	/// </summary>
	/// <param name="marker">Marker of the Mall</param>
	private void SetMarker(MallMarker marker)
	{
		currentMarker = marker;
		UpdateBubbleVisibilities();
	}

	/// <summary>
	/// Disable all the bubbles
	/// </summary>
	private void DisableAllBubbles()
	{
		landmarkBubble.gameObject.SetActive(false);
		requiredLevelBubbleContent.gameObject.SetActive(false);
		confirmBubbleContent.gameObject.SetActive(false);
		lockedBubble.gameObject.SetActive(false);
		iconBubble.gameObject.SetActive(false);
	}

	#endregion
}
