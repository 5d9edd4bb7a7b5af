/*
 * Controls the centre HUD buttons by game mode. Achievement, social, mission and daily-reward
 * buttons appear only in the main park, and scenario goals and research appear only in a scenario.
 * The shop appears in either mode.
 */
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Views;
using UnityEngine;

public class MainHudCenterIcons : MonoBehaviour
{
	[SerializeField]
	private GameObject dailyRewardButton;
	[SerializeField]
	private GameObject missionGroup;
	[SerializeField]
	private GameObject shopButton;
	[SerializeField]
	private GameObject achievementButton;
	[SerializeField]
	private GameObject socialButton;
	[SerializeField]
	private ShopPromo shopPromo;
	[SerializeField]
	[Space]
	private GameObject scenarioGoalsButton;
	[SerializeField]
	private GameObject scenarioResearchButton;

	public ShopPromo ShopPromo
	{
		get
		{
			return this.shopPromo;
		}
	}

	public MainHudCenterIcons()
	{
	}

	/// <summary>
	/// When isEnabled is true and the game is in neither mode, only the shop button shows.
	/// </summary>
	public void SetIconsVisibility(bool isEnabled)
	{
		this.shopButton.SetActive(isEnabled);
		this.achievementButton.SetActive(isEnabled && SystemManager.IsPlayingMainPark());
		this.socialButton.SetActive(isEnabled && SystemManager.IsPlayingMainPark());
		this.missionGroup.SetActive(isEnabled && SystemManager.IsPlayingMainPark());
		this.dailyRewardButton.SetActive(isEnabled && SystemManager.IsPlayingMainPark());
		this.scenarioGoalsButton.SetActive(isEnabled && SystemManager.IsPlayingScenario());
		this.scenarioResearchButton.SetActive(isEnabled && SystemManager.IsPlayingScenario());
	}

	public void DisableMissionButton()
	{
		this.missionGroup.SetActive(false);
	}

	public void DisableDailyRewardButton()
	{
		this.dailyRewardButton.SetActive(false);
	}

	/// <summary>
	/// Leaves the mode-specific buttons untouched and hides only the shop, achievement and social
	/// buttons.
	/// </summary>
	public void DisableOtherButtons()
	{
		this.shopButton.SetActive(false);
		this.achievementButton.SetActive(false);
		this.socialButton.SetActive(false);
	}

	public void UI_ShowFacebookFriends()
	{
		// Dispatches the shared HUD-press event before adding the friends view, as the other HUD
		// handlers do.
		EventSystem.Dispatch<UIEvent>(UIEvent.MainHUDUIButtonPressed, null);
		Copper.Module.ViewManagerSystem.ViewManager.Instance.AddView(127869906, null);
	}
}
