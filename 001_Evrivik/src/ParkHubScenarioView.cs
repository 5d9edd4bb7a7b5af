/*
 * Fills and runs the detail panel for one scenario. Initialize lays out the goal cards, the
 * top-tier rewards, the timer and which action buttons appear, based on whether this scenario is
 * active and completed. The arrows cycle through the unlocked scenarios by reopening the detail
 * through ParkHubManager. Claiming happens in two steps: the panel subscribes, asks
 * ScenarioManager for a coin total, and the handler stores that total, opens the claim view and
 * closes the panel. Deleting asks for confirmation first. While the panel is enabled, a scenario
 * cancel closes it, and the HUD settings button is hidden until the panel is disabled.
 */
using System;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.IAP;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;
public class ParkHubScenarioView : MonoBehaviour
{
	[SerializeField]
	private ScenarioGoalCard[] goalCards;

	[Space]
	[SerializeField]
	private Text titleScenario;

	[SerializeField]
	private Text descriptionScenario;

	[SerializeField]
	private Text timerText;

	[Space]
	[SerializeField]
	private Text rewardXPText;

	[SerializeField]
	private Text rewardTicketText;

	[Space]
	[SerializeField]
	private Button deleteButton;

	[SerializeField]
	private Button playButton;

	[SerializeField]
	private Button loadButton;

	[SerializeField]
	private Button claimButton;

	[SerializeField]
	private Text playButtonText;

	private int scenarioID;

	private bool isActiveScenario;

	private bool isWarningOn;

	private static readonly string CancelScenarioTitle = "view__scenario__cancel__title";

	private static readonly string CancelScenarioDescription = "view__scenario__cancel__message";

	private static readonly string CancelScenarioButton = "view__scenario__cancel__button_cancel";

	private static readonly string view__scenario__details__continue_scenario = "view__scenario__details__continue_scenario";

	private static readonly string view__scenario__details__open_scenario = "view__scenario__details__open_scenario";

	private static readonly string view__scenario__info__button_replay = "view__scenario__info__button_replay";

	private static readonly string RewardFormat = "+{0}";

	private MainHUDView mainHud;

	private float nextTime;

	private void OnEnable()
	{
		if (mainHud == null)
		{
			mainHud = ViewManager.Instance.GetStayAliveView<MainHUDView>(Evrivik.RCTM.GeneratedEnums.ViewEnum.MAIN_HUD);
		}
		if ((bool)mainHud)
		{
			mainHud.GetSettingsButton().gameObject.SetActive(value: false);
		}
		// Finishes the tutorial step triggered by PointScenario1 once this panel opens.
		if (TutorialManager.Instance.IsInStep && TutorialManager.Instance.currentTuto.triggerId == "PointScenario1")
		{
			TutorialManager.Instance.FinishStep();
		}
		// While the panel is enabled, a cancel raised by ScenarioManager closes it; OnDisable
		// removes the handler.
		ScenarioManager.Instance.OnCancelScenario += UI_CloseView;
	}

	private void OnDisable()
	{
		ScenarioManager.Instance.OnCancelScenario -= UI_CloseView;
		if (mainHud == null)
		{
			mainHud = ViewManager.Instance.GetStayAliveView<MainHUDView>(Evrivik.RCTM.GeneratedEnums.ViewEnum.MAIN_HUD);
		}
		if ((bool)mainHud)
		{
			mainHud.GetSettingsButton().gameObject.SetActive(value: true);
		}
	}

	public void Initialize(int scenarioId, bool shouldAnim = false)
	{
		scenarioID = scenarioId;
		// The scenario index is compared directly with the ScenarioType value of the account's
		// active scenario.
		isActiveScenario = Account.Instance.ActiveScenario == (ScenarioManager.ScenarioType)scenarioID;
		bool isVIP = InAppPurchaseManager.Instance.isVIP;
		ScenarioManager scenarioManager = ScenarioManager.Instance;
		Localization localization = Localization.Instance;
		Scenario scenario = scenarioManager.Scenarios[scenarioId];
		for (int index = 0; index < goalCards.Length; index++)
		{
			// Card i reads goal i and reward tier i, so the scenario needs at least as many goals
			// and reward tiers as there are cards.
			ScenarioGoal scenarioGoal = scenario.listOfScenarioGoal[index];
			goalCards[index].SetGoalCardState(scenarioGoal.goalStatus, isVIP);
			goalCards[index].SetGoalsValue(scenarioGoal.listOfGoalCriteria);
			goalCards[index].SetGoalsDescription(scenarioGoal.listOfGoalCriteria);
			goalCards[index].SetRewardsValue(scenario.listOfScenarioRewards[index]);
			if (shouldAnim)
			{
				goalCards[index].PopAnim.Replay();
			}
		}
		int rewardValue = 0;
		float vipBonus = 1f;
		// Only the last reward tier feeds the XP and ticket labels.
		int lastTier = scenario.listOfScenarioRewards.Length - 1;
		int rewardIndex = 0;
		int count = scenario.listOfScenarioRewards[lastTier].Count;
		while (rewardIndex < count)
		{
			Scenario.Reward reward = scenario.listOfScenarioRewards[lastTier][rewardIndex];
			rewardValue = reward.value;
			if (isVIP)
			{
				// vipBonus stays 1 for non-VIP players; for VIP players it is looked up for each
				// reward type.
				vipBonus = RewardDatabase.GetVIPRewardBonus(reward.type);
			}
			// The cast truncates: 101 with a 1.5 bonus gives 151.5, shown as 151.
			rewardValue = (int)((float)rewardValue * vipBonus);
			if (reward.type == Evrivik.RCTM.GeneratedEnums.RewardTypeEnum.XP)
			{
				rewardXPText.text = string.Format(RewardFormat, localization.StringFormatGameCurrency(rewardValue));
			}
			else
			{
				// Any reward other than XP writes the ticket label, so a later non-XP reward
				// replaces the text of an earlier one.
				rewardTicketText.text = string.Format(RewardFormat, localization.StringFormatGameCurrency(rewardValue));
			}
			rewardIndex++;
		}
		RefreshTimerLabel();
		// Delete shows for the active unfinished scenario. Play shows when no scenario is active
		// or for the active unfinished one. Load and claim show together when the active scenario
		// is completed.
		bool isActiveUnfinished = isActiveScenario && !ScenarioManager.Instance.IsCurrentScenarioCompleted();
		deleteButton.gameObject.SetActive(isActiveUnfinished);
		playButton.gameObject.SetActive(Account.Instance.ActiveScenario == ScenarioManager.ScenarioType.None || isActiveUnfinished);
		loadButton.gameObject.SetActive(isActiveScenario && ScenarioManager.Instance.IsCurrentScenarioCompleted());
		claimButton.gameObject.SetActive(loadButton.gameObject.activeSelf);
		if (playButton.gameObject.activeSelf)
		{
			// The play label reads continue for the active scenario, open when the stored result
			// is negative, and replay otherwise.
			if (isActiveScenario)
			{
				playButtonText.text = localization.GetLocalizedString(view__scenario__details__continue_scenario);
			}
			else if (Account.Instance.ScenarioResults[scenarioId] < 0)
			{
				playButtonText.text = localization.GetLocalizedString(view__scenario__details__open_scenario);
			}
			else
			{
				playButtonText.text = localization.GetLocalizedString(view__scenario__info__button_replay);
			}
		}
		titleScenario.text = localization.GetLocalizedString(scenario.LocNameID);
		descriptionScenario.text = localization.GetLocalizedString(scenario.LocDescID);
	}

	public void RefreshView()
	{
		Initialize(scenarioID, shouldAnim: true);
	}

	public void UI_PlayScenario()
	{
		ParkHubManager.Instance.SelectScenario(scenarioID);
	}

	public void UI_ClaimScenario()
	{
		// The panel subscribes before requesting the coin total, and DoClaimScenario unsubscribes
		// on its first call, so each claim handles one calculation result.
		ScenarioManager.Instance.OnScenarioCoinsCollectCalculated += DoClaimScenario;
		ScenarioManager.Instance.GetScenarioCoinsCollect();
	}

	private void DoClaimScenario(ulong coinsAmount)
	{
		ScenarioManager.Instance.OnScenarioCoinsCollectCalculated -= DoClaimScenario;
		// The amount goes into the static field before the claim view is added.
		ScenarioManager.scenarioCoinsToCollect = coinsAmount;
		ViewManager.Instance.AddView(-246671419);
		UI_CloseView();
	}

	public void UI_SelectNextScenario(bool isNext)
	{
		int targetScenarioId = 0;
		if (isNext)
		{
			targetScenarioId = scenarioID + 1;
			// Wraps to the first scenario past the last unlocked or last existing one. For
			// example, with 3 unlocked and id 2, index 3 is out of range and scenario 0 opens.
			if (targetScenarioId >= ScenarioManager.Instance.Scenarios.Count || targetScenarioId >= Account.Instance.UnlockedScenariosNumber)
			{
				targetScenarioId = 0;
			}
		}
		else
		{
			targetScenarioId = scenarioID - 1;
			if (targetScenarioId < 0)
			{
				// From the first scenario, this wraps to the last unlocked one, capped at the last
				// index. For example, 12 unlocked with 10 scenarios gives 11, which becomes 9.
				targetScenarioId = Account.Instance.UnlockedScenariosNumber - 1;
				if (targetScenarioId >= ScenarioManager.Instance.Scenarios.Count)
				{
					targetScenarioId = ScenarioManager.Instance.Scenarios.Count - 1;
				}
			}
		}
		ParkHubManager.Instance.OpenScenarioDetail(targetScenarioId);
	}

	public void UI_DeleteOnGoingScenario()
	{
		GameDialog gameDialog = new GameDialog(Localization.Instance.GetLocalizedString(CancelScenarioDescription));
		gameDialog.title = Localization.Instance.GetLocalizedString(CancelScenarioTitle);
		gameDialog.acceptButtonString = Localization.Instance.GetLocalizedString(CancelScenarioButton);
		gameDialog.useRedButton = true;
		gameDialog.acceptButtonCallback = DoDeleteScenario;
		ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.MESSAGEBOX, gameDialog);
	}

	private void DoDeleteScenario(object data)
	{
		// Rechecks that this scenario is still the active one when the dialog is accepted, before
		// showing the cancel view and cancelling.
		if (Account.Instance.ActiveScenario == (ScenarioManager.ScenarioType)scenarioID)
		{
			ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.SCENARIO_CANCEL);
			ScenarioManager.Instance.CancelScenario();
		}
	}

	public void UI_CloseView()
	{
		// Removes the cancel view if it is showing, returns to scenario selection, refreshes the
		// scenario markers and hides this panel.
		if (ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.SCENARIO_CANCEL))
		{
			ViewManager.Instance.RemoveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.SCENARIO_CANCEL);
		}
		ParkHubManager.Instance.OpenScenarioSelection(fromParkHub: false);
		ParkHubIconMarkersManager.Instance.UpdateParkHubScenarioIconMarkersState(-1);
		base.gameObject.SetActive(value: false);
	}

	private void Update()
	{
		// RefreshTimerLabel sets the next due time on every path, so this fires once per computed
		// interval.
		if (base.gameObject.activeSelf && Time.time >= nextTime)
		{
			RefreshTimerLabel();
		}
	}

	private void RefreshTimerLabel()
	{
		if (isActiveScenario)
		{
			TimeSpan? scenarioRemaningTime = ScenarioManager.Instance.ScenarioRemaningTime;
			if (scenarioRemaningTime.HasValue && scenarioRemaningTime.HasValue)
			{
				timerText.gameObject.SetActive(value: true);
				timerText.text = Localization.Instance.StringFormatSeconds(scenarioRemaningTime.Value.TotalSeconds);
				// The red warning latches at 24 hours or less and is cleared only when no
				// remaining time is reported.
				if (!isWarningOn && scenarioRemaningTime.Value.TotalHours <= 24.0)
				{
					isWarningOn = true;
					timerText.color = Color.red;
				}
				float refreshDelay = 1f;
				TimeSpan remainingTime = TimeSpan.FromSeconds(scenarioRemaningTime.Value.TotalSeconds);
				// Refreshes every 30 s while an hour or more remains, otherwise every second.
				if (remainingTime.Days > 0 || remainingTime.Hours > 0)
				{
					refreshDelay = 30f;
				}
				nextTime = Time.time + refreshDelay;
			}
			else
			{
				isWarningOn = false;
				timerText.color = Color.white;
				timerText.text = Localization.Instance.StringFormatSeconds(0.0);
				nextTime = Time.time + 1f;
			}
		}
		else
		{
			// For a scenario that is not active, this shows the full length: Duration scaled by
			// 86400 seconds per day, so 3 becomes 259200 seconds.
			timerText.text = Localization.Instance.StringFormatSeconds(ScenarioManager.Instance.Scenarios[scenarioID].Duration * 86400f);
			nextTime = Time.time + 1f;
		}
	}
}
