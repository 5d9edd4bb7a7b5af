/*
 * Shows the water park marker on the park hub, with its state set by the player level threshold of
 * 25. Below that level the marker is TooLowLevel and a tap opens a bubble showing the required
 * level. At 25 or above the marker is Ready and a tap goes straight to ParkHubManager. Every state
 * change passes through UpdateIconMakerToUse, which calls SetMarker; SetMarker stores
 * currentMarker and reruns UpdateBubbleVisibilities. Start registers for localization and UI
 * events and OnDestroy unregisters them: a language change rebuilds the level text, and an
 * AddLevelEvent re-evaluates the marker.
 */
using Evrivik.RCTM.Events;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.UI;
using System;
using UnityEngine;
using UnityEngine.UI;

public class ParkHubWaterParkIconMarker : ParkHubIconMarker, IEventObserver {

	/// <summary>
	/// Localization key whose string is formatted with the level 25 as its only argument.
	/// </summary>
	private static readonly string view__scenario__park_hub__min_level_required = "view__scenario__park_hub__min_level_required";

	[SerializeField]
	private Button lockedBubble;
	[SerializeField]
	private RectTransform markerBubble;
	[SerializeField]
	private RectTransform requiredLevelBubbleContent;
	[SerializeField]
	[Space]
	private Text requiredLevelText;

	private ParkHubMarker currentMarker;
	private float nextTime = 0;

	private void Start() {
		EventSystem.Register(this, typeof(LocalizationEvent), typeof(UIEvent));
	}

	private void OnDestroy() {
		EventSystem.Unregister(this, typeof(LocalizationEvent), typeof(UIEvent));
	}

	/// <summary>
	/// Dispatches on the event's enum type; values other than the two handled cases are ignored.
	/// </summary>
	public void HandleEvent(IComparable gameEvent, System.Object data) {
        if (gameEvent is LocalizationEvent)
        {
            LocalizationEvent evt = (LocalizationEvent)gameEvent;
            switch (evt)
            {
                case LocalizationEvent.LanguageChanged:
                    // The text was formatted once in the old language, so it is rebuilt here with
                    // the same level argument.
                    requiredLevelText.text = String.Format(Localization.Instance.GetLocalizedString(view__scenario__park_hub__min_level_required), 25);
                    break;
            }
        }
        else if (gameEvent is UIEvent)
        {
            UIEvent evt = ((UIEvent)gameEvent);
            switch (evt)
            {
                case UIEvent.AddLevelEvent:
                    // A level-up can cross the threshold, so the marker is recomputed: going from
                    // 24 to 25 switches TooLowLevel to Ready and hides the locked bubble.
                    UpdateIconMakerToUse();
                    break;
            }
        }
	}

	public override void Initialize(ParkHubIconMarkersManager.ParkHubMarkers type,
		Vector3 iconMarkerPosition) {

		requiredLevelText.text = String.Format(Localization.Instance.GetLocalizedString(view__scenario__park_hub__min_level_required), 25);

		// Runs before the bubble list is filled, so visibility is set directly on the serialized
		// fields.
		UpdateIconMakerToUse();

		possibleVisibleBubbles = new GameObject[3];
		possibleVisibleBubbles[0] = markerBubble.gameObject;
		possibleVisibleBubbles[1] = lockedBubble.gameObject;

		base.Initialize(type, iconMarkerPosition);
	}

	// Marker states:
	//
	// TooLowLevel -> the user's level is lower than 25
	//
	// Ready -> ready to open the water park
	//
	////////////////////////////////////////////////////////////	

	public override void OpenMarkerBubble() {
		// Below 25 a tap swaps the locked bubble for the info bubble, and tapping again while it
		// is open does nothing; at 25 or more it opens the water park.
		if (Account.Instance.PlayerLevel < 25) {
			if (!markerBubble.gameObject.activeSelf) {
				// The refresh can turn the locked bubble on because the info bubble is still
				// closed at this point, so it is hidden again right after.
				UpdateIconMakerToUse();
				lockedBubble.gameObject.SetActive(false);
				markerBubble.gameObject.SetActive(true);
				SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);
			}
		} else {
			UI_OpenWaterPark();
		}
	}

	public override void CloseMarkerBubble() {
		if (markerBubble.gameObject.activeSelf) {
			markerBubble.gameObject.SetActive(false);
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose);

			// The locked bubble comes back only while the marker is still TooLowLevel; in Ready
			// nothing is shown.
			if (currentMarker == ParkHubMarker.TooLowLevel) {
				lockedBubble.gameObject.SetActive(true);
			}
		}
	}

	public override void UpdateIconMakerToUse() {
		if (Account.Instance.PlayerLevel < 25) {
			SetMarker(ParkHubMarker.TooLowLevel);
		} else {
			SetMarker(ParkHubMarker.Ready);
		}
	}

	public override void UpdateBubbleVisibilities() {
		switch (currentMarker) {
			case ParkHubMarker.TooLowLevel:
				requiredLevelBubbleContent.gameObject.SetActive(true);
				// The locked bubble is not shown over an open info bubble.
				if (!markerBubble.gameObject.activeSelf) {
					lockedBubble.gameObject.SetActive(true);
				}
				break;
			case ParkHubMarker.Ready:
                requiredLevelBubbleContent.gameObject.SetActive(false);
				lockedBubble.gameObject.SetActive(false);
				break;
		}
    }

    // BUTTON EVENTS
    ////////////////////////////////////////

    public void UI_OpenWaterPark() {
		// If the info bubble is closed, this does nothing before the tap is forwarded.
		CloseMarkerBubble();
		ParkHubManager.Instance.ParkHubMarkerTapped(ParkHubIconMarkersManager.ParkHubMarkers.WaterPark);
	}

	// PRIVATE METHODS
	/////////////////////////////////////////////

	private void SetMarker(ParkHubMarker marker) {
		currentMarker = marker;
		UpdateBubbleVisibilities();
	}
}
