/*
 * Drives the park hub marker for the scenario entry by choosing among three states (too low level,
 * completed, ready) and showing the bubbles that match. Initialize fills in the level text, picks
 * a state and registers the four bubbles before running the base setup. A tap opens a
 * level-requirement bubble below level 20 and goes to scenario selection otherwise. Language
 * changes rewrite the requirement text, and scenario end and claim events force the Completed and
 * Ready states. Once a research completion time has been seen, Update polls the research-done
 * bubble about once a second.
 */
using System;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;
public class ParkHubScenarioIconMarker : ParkHubIconMarker, IEventObserver
{
	[SerializeField]
	private Button lockedBubble;

	[SerializeField]
	private Button completedBubble;

	[SerializeField]
	private Button researchDoneBubble;

	[SerializeField]
	private RectTransform markerBubble;

	[SerializeField]
	private RectTransform requiredLevelBubbleContent;

	[Space]
	[SerializeField]
	private Text requiredLevelText;

	private ParkHubIconMarker.ParkHubMarker currentMarker;

	private static readonly string view__scenario__park_hub__min_level_required = "view__scenario__park_hub__min_level_required";

	private const int ScenarioParkUnlockLevel = 20;

	private float nextTime = -1f;

	private void Start()
	{
		EventSystem.Register(this, typeof(LocalizationEvent));
		ScenarioManager.Instance.OnScenarioEnded += OnScenarioEnded;
		ScenarioManager.Instance.OnScenarioClaimed += OnScenarioClaimed;
	}

	private void OnDestroy()
	{
		ScenarioManager.Instance.OnScenarioEnded -= OnScenarioEnded;
		ScenarioManager.Instance.OnScenarioClaimed -= OnScenarioClaimed;
		EventSystem.Unregister(this, typeof(LocalizationEvent));
	}

	public void HandleEvent(IComparable gameEvent, object data)
	{
		if (gameEvent is LocalizationEvent)
		{
			LocalizationEvent localizationEvent = (LocalizationEvent)gameEvent;
			if (localizationEvent == LocalizationEvent.LanguageChanged)
			{
				// Re-formats the level requirement in the new language, passing 20 as the format
				// argument.
				requiredLevelText.text = string.Format(Localization.Instance.GetLocalizedString(view__scenario__park_hub__min_level_required), 20);
			}
		}
	}

	public override void Initialize(ParkHubIconMarkersManager.ParkHubMarkers type, Vector3 iconMarkerPosition)
	{
		requiredLevelText.text = string.Format(Localization.Instance.GetLocalizedString(view__scenario__park_hub__min_level_required), 20);
		UpdateIconMakerToUse();
		// The array is filled in this order before base.Initialize is called, so it is already set
		// when the base setup runs.
		possibleVisibleBubbles = new GameObject[4];
		possibleVisibleBubbles[0] = markerBubble.gameObject;
		possibleVisibleBubbles[1] = lockedBubble.gameObject;
		possibleVisibleBubbles[2] = completedBubble.gameObject;
		possibleVisibleBubbles[3] = researchDoneBubble.gameObject;
		base.Initialize(type, iconMarkerPosition);
	}

	public override void OpenMarkerBubble()
	{
		// Below level 20, a tap swaps the locked bubble for the requirement bubble and plays the
		// open sound only if that bubble was not already open. From level 20 up, the tap goes
		// straight to scenario selection.
		if (Account.Instance.PlayerLevel < 20)
		{
			if (!markerBubble.gameObject.activeSelf)
			{
				UpdateIconMakerToUse();
				lockedBubble.gameObject.SetActive(value: false);
				markerBubble.gameObject.SetActive(value: true);
				SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);
			}
		}
		else
		{
			UI_OpenScenarioSelection();
		}
	}

	public override void CloseMarkerBubble()
	{
		if (markerBubble.gameObject.activeSelf)
		{
			markerBubble.gameObject.SetActive(value: false);
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose);
			// Puts back the resting bubble for the current state. In the Ready state nothing is
			// restored here, because the research-done bubble is handled by
			// ShowResearchDoneMarker.
			if (currentMarker == ParkHubIconMarker.ParkHubMarker.TooLowLevel)
			{
				lockedBubble.gameObject.SetActive(value: true);
			}
			else if (currentMarker == ParkHubIconMarker.ParkHubMarker.Completed)
			{
				completedBubble.gameObject.SetActive(value: true);
			}
		}
	}

	public override void UpdateIconMakerToUse()
	{
		// The level check comes first, so a player under level 20 sees TooLowLevel even when the
		// scenario is completed.
		if (Account.Instance.PlayerLevel < 20)
		{
			SetMarker(ParkHubIconMarker.ParkHubMarker.TooLowLevel);
		}
		else if (ScenarioManager.Instance.IsCurrentScenarioCompleted())
		{
			SetMarker(ParkHubIconMarker.ParkHubMarker.Completed);
		}
		else
		{
			SetMarker(ParkHubIconMarker.ParkHubMarker.Ready);
		}
	}

	public override void UpdateBubbleVisibilities()
	{
		switch (currentMarker)
		{
		case ParkHubIconMarker.ParkHubMarker.TooLowLevel:
			requiredLevelBubbleContent.gameObject.SetActive(value: true);
			// The locked bubble stays hidden while the requirement bubble is open, and
			// CloseMarkerBubble brings it back afterwards.
			if (!markerBubble.gameObject.activeSelf)
			{
				lockedBubble.gameObject.SetActive(value: true);
			}
			completedBubble.gameObject.SetActive(value: false);
			researchDoneBubble.gameObject.SetActive(value: false);
			break;
		case ParkHubIconMarker.ParkHubMarker.Completed:
			requiredLevelBubbleContent.gameObject.SetActive(value: false);
			lockedBubble.gameObject.SetActive(value: false);
			completedBubble.gameObject.SetActive(value: true);
			researchDoneBubble.gameObject.SetActive(value: false);
			break;
		case ParkHubIconMarker.ParkHubMarker.Ready:
			requiredLevelBubbleContent.gameObject.SetActive(value: false);
			lockedBubble.gameObject.SetActive(value: false);
			completedBubble.gameObject.SetActive(value: false);
			// In the Ready state, the research-done bubble depends on the account's research time
			// rather than on the marker state.
			ShowResearchDoneMarker();
			break;
		}
	}

	public void UI_OpenScenarioSelection()
	{
		CloseMarkerBubble();
		ParkHubManager.Instance.OpenScenarioSelection(true);
	}

	private void SetMarker(ParkHubIconMarker.ParkHubMarker marker)
	{
		// Every state change immediately re-applies the bubble visibility.
		currentMarker = marker;
		UpdateBubbleVisibilities();
	}

	private void OnScenarioEnded()
	{
		// Ending a scenario forces Completed and claiming forces Ready, and neither rechecks the
		// player level.
		SetMarker(ParkHubIconMarker.ParkHubMarker.Completed);
	}

	private void OnScenarioClaimed()
	{
		SetMarker(ParkHubIconMarker.ParkHubMarker.Ready);
	}

	private void ShowResearchDoneMarker()
	{
		DateTime? scenarioResearchTimeDone = Account.Instance.ScenarioResearchTimeDone;
		if (scenarioResearchTimeDone.HasValue)
		{
			if (TimeManager.Instance.IsDateTimeInThePast(scenarioResearchTimeDone) && !researchDoneBubble.gameObject.activeSelf)
			{
				researchDoneBubble.gameObject.SetActive(value: true);
			}
			// A nextTime of -1 means no polling. The first time a research completion time exists,
			// it becomes 0, which lets Update start polling. Nothing in this class sets it back to
			// -1.
			if (nextTime < 0f)
			{
				nextTime = 0f;
			}
		}
		else if (researchDoneBubble.gameObject.activeSelf)
		{
			researchDoneBubble.gameObject.SetActive(value: false);
		}
	}

	public void Update()
	{
		// Once polling has started, this rechecks research status once per second, except while
		// the marker is Completed.
		if (nextTime >= 0f && currentMarker != ParkHubIconMarker.ParkHubMarker.Completed && Time.time >= nextTime)
		{
			ShowResearchDoneMarker();
			nextTime = Time.time + 1f;
		}
	}
}
