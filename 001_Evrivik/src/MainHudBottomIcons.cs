/*
 * Controls the bottom row of the main HUD buttons and handles their presses. SetIconsVisibility
 * shows or hides the row as a group, with finance, marketing and park-editor gated by player
 * level. SetScenarioEndedVisibility swaps to the park-hub button plus the scenario screenshot
 * object. The press handlers dispatch UI and game-state events and update or add views through
 * ViewManager. Leaving for the park hub goes through a confirmation dialog whose accept callback
 * sends analytics and calls the current ParkManager.
 */
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Views;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MainHudBottomIcons : MonoBehaviour
{
	private static readonly string GoToParkHubDialogMessage = "view__scenario__leave_scenario__description";
	private static readonly string GoToParkHubDialogTitle = "view__scenario__leave_scenario__title";
	private const int levelToReachForHeatmaps = 8;
	private const int levelToReachForParkEditorMode = 11;
	[SerializeField]
	private Button financialButton;
	[SerializeField]
	private Button buildMenuButton;
	[SerializeField]
	private Button terraformButton;
	[SerializeField]
	private Button marketingButton;
	[SerializeField]
	private Button parkEditorModeButton;
	[SerializeField]
	private Button parkHubButton;
	[SerializeField]
	private GameObject scenarioScreenshotGameObject;

	public MainHudBottomIcons()
	{
	}

	/// <summary>
	/// Finance needs level 8 and park-editor needs level 11, the values of the two constants. The
	/// marketing threshold comes from MarketingCampaignsManager. The screenshot object is always
	/// hidden here, even when isEnabled is true.
	/// </summary>
	public void SetIconsVisibility(bool isEnabled)
	{
		int playerLevel = Account.Instance.PlayerLevel;
		this.financialButton.gameObject.SetActive(isEnabled && playerLevel >= 8);
		this.marketingButton.gameObject.SetActive(isEnabled && playerLevel >= MarketingCampaignsManager.Instance.GetLevelToUnlockMarketing);
		this.parkEditorModeButton.gameObject.SetActive(isEnabled && playerLevel >= 11);
		this.buildMenuButton.gameObject.SetActive(isEnabled);
		this.terraformButton.gameObject.SetActive(isEnabled);
		this.parkHubButton.gameObject.SetActive(isEnabled);
		this.scenarioScreenshotGameObject.SetActive(false);
	}

	/// <summary>
	/// Shows only the park-hub button and screenshot object, the reverse of the normal row.
	/// </summary>
	public void SetScenarioEndedVisibility()
	{
		this.scenarioScreenshotGameObject.SetActive(true);
		this.parkHubButton.gameObject.SetActive(true);
		this.financialButton.gameObject.SetActive(false);
		this.marketingButton.gameObject.SetActive(false);
		this.parkEditorModeButton.gameObject.SetActive(false);
		this.buildMenuButton.gameObject.SetActive(false);
		this.terraformButton.gameObject.SetActive(false);
	}

	public void DisableBuildMenuButton()
	{
		this.buildMenuButton.gameObject.SetActive(false);
	}

	public void DisableTerraformButton()
	{
		this.terraformButton.gameObject.SetActive(false);
	}

	public void DisableParkHubButton()
	{
		this.parkHubButton.gameObject.SetActive(false);
	}

	public void UI_TerraformButton()
	{
		EventSystem.Dispatch<UIEvent>(UIEvent.MainHUDUIButtonPressed, null);
		EventSystem.Dispatch<GameStateEvent>(GameStateEvent.TerraformEditorState, null);
		ViewManager.Instance.UpdateView(1092875299, MainHUDView.UpdateViewCommand.ChangeToOnlyInfoUIView);
	}

	public void UI_BuildButton()
	{
		this.OpenBuildMenu(false);
	}

	public void UI_FinanceButton()
	{
		EventSystem.Dispatch<UIEvent>(UIEvent.MainHUDUIButtonPressed, null);
		// Seasonal content is disabled only when the finance screen opens from the main park, not
		// from a scenario.
		if (SystemManager.Instance.CurrentGameStatus == GameStatus.MainPark)
		{
			EventSystem.Dispatch<SeasonalEvent>(SeasonalEvent.DisableSeasonal, null);
		}
		EventSystem.Dispatch<UIEvent>(UIEvent.FinanceButtonPressed, null);
	}

	public void UI_GoToParkEditorMode()
	{
		CoroutineRunner.RunCoroutine(this.AsyncGoToParkEditorMode());
	}

	/// <summary>
	/// The identifier is added, a frame passes so it can show before the state switch, then the
	/// same identifier is removed after the HUD changes to its empty view.
	/// </summary>
	private IEnumerator AsyncGoToParkEditorMode()
	{
		ViewManager.Instance.AddView(2069422001, null);
		yield return null;
		if (SystemManager.Instance.CurrentGameStatus == GameStatus.MainPark)
		{
			EventSystem.Dispatch<SeasonalEvent>(SeasonalEvent.DisableSeasonal, null);
		}
		EventSystem.Dispatch<UIEvent>(UIEvent.MainHUDUIButtonPressed, null);
		EventSystem.Dispatch<GameStateEvent>(GameStateEvent.ParkEditorModeState, null);
		ViewManager.Instance.UpdateView(1092875299, MainHUDView.UpdateViewCommand.ChangeToEmptyView);
		ViewManager.Instance.RemoveView(2069422001, null, false);
	}

	public void UI_OpenScreenshotMode()
	{
		ViewManager.Instance.AddView(-592281642, null);
	}

	public void UI_ParkHubButton()
	{
		// The dialog's accept button calls GoToParkHub. Closing the dialog leaves the game where
		// it is.
		Localization instance = Localization.Instance;
		GameDialog data = new GameDialog(instance.GetLocalizedString(MainHudBottomIcons.GoToParkHubDialogMessage))
		{
			title = instance.GetLocalizedString(MainHudBottomIcons.GoToParkHubDialogTitle),
			acceptButtonString = instance.GetLocalizedString(ParkConstants.LocalizationKeyYes),
			acceptButtonCallback = new GameDialogCallback(this.GoToParkHub),
			closeButtonEnabled = true
		};
		ViewManager.Instance.AddView(759887295, data);
	}

	private void GoToParkHub(object data = null)
	{
		// With no current park manager, accepting does nothing and sends no analytics event.
		if (ParkManager.currentParkManager != null)
		{
			AnalyticsWrapper.SendEvent(AnalyticsConstants.goToHubPressedEventName, new Dictionary<string, object>
			{
				{
					"goToHubSource",
					SystemManager.Instance.CurrentGameStatus.ToString()
				}
			}, false);
			ParkManager.currentParkManager.GoToParkHub();
		}
	}

	/// <summary>
	/// Unless keepFilter is true, the upgrade filter on the selection view is cleared, so a plain
	/// build press starts unfiltered. UI_BuildButton always passes false.
	/// </summary>
	public void OpenBuildMenu(bool keepFilter = false)
	{
		if (!keepFilter)
		{
			ParkEntitySelectionView.filterUpgrade = false;
		}
		EventSystem.Dispatch<UIEvent>(UIEvent.BuildButtonPressed, null);
		EventSystem.Dispatch<UIEvent>(UIEvent.MainHUDUIButtonPressed, null);
		ViewManager.Instance.UpdateView(1092875299, MainHUDView.UpdateViewCommand.ChangeToOnlyInfoUIView);
		SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuOpen, 1f);
	}
}
