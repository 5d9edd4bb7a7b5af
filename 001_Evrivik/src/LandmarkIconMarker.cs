/*
 * Base for landmark map markers: it keeps the marker's UI transform over a fixed world position
 * and defines the bubble hooks that subclasses override. Subclasses set iconMarkerPosition and
 * possibleVisibleBubbles before calling Initialize. LateUpdate then repositions the marker only
 * while one of those bubbles is active, throttled by the quality setting's frame skip.
 */
using UnityEngine;

public class LandmarkIconMarker : MonoBehaviour
{
	private const int ICON_MARKER_CAMERA_OFFSET = 300;
	private const int ICON_MARKER_CAMERA_HALF_OFFSET = 150;

	public LandmarksIconMarkerManager.LandmarksMarker LandmarkType 
	{
		get { return landmarkType; }
	}

	private LandmarksIconMarkerManager.LandmarksMarker landmarkType;

	protected Vector3 iconMarkerPosition;

	private int counter = 0;
	protected GameObject[] possibleVisibleBubbles;
	private bool isOnScreen;

	public void UpdatePosition(bool force = false)
	{
		Vector3 position;

		bool isOnCurrentCamera = Evrivik.RCTM.Utils.CameraUtils.Is2DObjectOnCamera(
			iconMarkerPosition,
			ICON_MARKER_CAMERA_HALF_OFFSET,
			ICON_MARKER_CAMERA_HALF_OFFSET,
			ICON_MARKER_CAMERA_OFFSET,
			ICON_MARKER_CAMERA_OFFSET,
			out position
		);

		// Moves when visible, when forced, or on the first call after leaving the camera, so the
		// marker gets one last placement; while it stays off-screen it is left where it is.
		if(isOnCurrentCamera || force || (isOnScreen && !isOnCurrentCamera))
		{
			gameObject.transform.position = position;
		}

		isOnScreen = isOnCurrentCamera;
	}

	protected void LateUpdate() 
	{
		// A null or empty array, as before a subclass fills it, means the marker is never
		// repositioned here.
		if (this.possibleVisibleBubbles != null && this.possibleVisibleBubbles.Length > 0) 
		{
			bool hideAllBubbles = true;

			for (int i = this.possibleVisibleBubbles.Length - 1; i >= 0 ; --i) 
			{
				if (this.possibleVisibleBubbles [i] != null && this.possibleVisibleBubbles [i].activeSelf)
				{
					hideAllBubbles = false;
					break;
				}
			}

			if (hideAllBubbles) 
			{
				return;
			}

			// Post-increment: with GetFramesToSkip 2 the counter tests 0, 1 and 2, updates on the
			// third frame and restarts at 0; a value of 0 updates every frame.
			if(counter++ >= QualitySettings.Instance.GetFramesToSkip())
			{
				this.UpdatePosition (false);
				counter = 0;
			}
		}
	}

	public virtual void Initialize(LandmarksIconMarkerManager.LandmarksMarker type)
	{
		this.landmarkType = type;

		this.UpdatePosition (true);
		this.CloseLandmarkBubble();
	}

	public virtual void OpenLandmarkBubble()
	{
	}

	public virtual void CloseLandmarkBubble()
	{
	}

	public virtual void UpdateIconMakerToUse()
	{
	}

	public virtual void UpdateBubbleVisibilities()
	{
	}

	public virtual void ResetValuesToDefault() 
	{
		// Recomputes the marker state before closing, so the bubble restored on close matches the
		// current state.
		UpdateIconMakerToUse();
		CloseLandmarkBubble();
	}

	//Button Press Backs

	public virtual void UI_IconButtonPressed()
	{
		// Closes whatever marker ParkExpansionIconMarkerManager reports as open before this one
		// opens its own bubble.
		ParkExpansionIconMarkerManager.Instance.CloseCurrentlyOpenedIconMarker();
		OpenLandmarkBubble();
	}

	public virtual void UI_LockedButtonPressed()
	{
		ParkExpansionIconMarkerManager.Instance.CloseCurrentlyOpenedIconMarker();
		OpenLandmarkBubble();
	}

	public virtual void UI_LandmarkBubblePressed()
	{
		CloseLandmarkBubble();
	}
}
