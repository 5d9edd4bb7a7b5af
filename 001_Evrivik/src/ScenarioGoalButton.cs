/*
 * HUD button showing the running scenario's countdown, an elapsed-time fill and a badge counting
 * goals that are Completed but not yet Claimed. Update refreshes the timer once nextTime has
 * passed, and redraws the badge when the static NeedRefresh flag is set, which happens on enable
 * and when Scenario.SaveGoalData gets isCompleted.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Views;
using System;
using UnityEngine;
using UnityEngine.UI;

public class ScenarioGoalButton : MonoBehaviour
{
	[SerializeField]
	private GameObject notif;

	[SerializeField]
	private Text timer;

	[SerializeField]
	private Image timerImage;

	[SerializeField]
	private GameObject badge;

	[SerializeField]
	private Text badgeText;

	/// <summary>
	/// Static so scenario code can request a badge recount without a reference to the button.
	/// </summary>
	public static bool NeedRefresh = false;

	private bool isWarningOn;

	private float scenarioDuration;

	private float nextTime;

	private void Start()
	{
		if (SystemManager.IsPlayingScenario())
		{
			// Duration is in days and is converted to seconds, so 7 days gives 604800, to match
			// the remaining time used for the fill.
			scenarioDuration = (float)ScenarioManager.Instance.currentScenario.Duration * 86400f;
		}
	}

	private void OnEnable()
	{
		ScenarioGoalButton.NeedRefresh = true;
	}

	public void UI_OpenView()
	{
		notif.SetActive(false);
		ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.ShowScenario);
	}

	private void Update()
	{
		if (base.gameObject.activeInHierarchy)
		{
			if (Time.time >= nextTime)
			{
				GetRemainingTime();
			}
			if (ScenarioGoalButton.NeedRefresh)
			{
				ScenarioGoalButton.NeedRefresh = false;
				RefreshRedBadge();
			}
		}
	}

	private void GetRemainingTime()
	{
		TimeSpan? scenarioRemaningTime = ScenarioManager.Instance.ScenarioRemaningTime;
		if (scenarioRemaningTime.HasValue && scenarioRemaningTime.HasValue)
		{
			timer.text = Localization.Instance.StringFormatSeconds(scenarioRemaningTime.Value.TotalSeconds, true);
			if (scenarioDuration > 0f)
			{
				// The fill is the elapsed fraction: 151200 seconds left of 604800 gives 0.75.
				timerImage.fillAmount = (scenarioDuration - (float)scenarioRemaningTime.Value.TotalSeconds) / scenarioDuration;
			}
			// isWarningOn keeps the red color from being reassigned on every refresh.
			if (!isWarningOn && scenarioRemaningTime.Value.TotalHours <= 24.0)
			{
				isWarningOn = true;
				timer.color = Color.red;
			}
			float num = 1f;
			TimeSpan timeSpan = TimeSpan.FromSeconds(scenarioRemaningTime.Value.TotalSeconds);
			// Refreshes every 30 seconds while at least one hour remains, then every second; 45
			// minutes left gives a 1-second interval.
			if (timeSpan.Days > 0 || timeSpan.Hours > 0)
			{
				num = 30f;
			}
			nextTime = Time.time + num;
		}
		else
		{
			// Without a remaining time the timer shows zero in white and is checked again each
			// second.
			timer.color = Color.white;
			timer.text = Localization.Instance.StringFormatSeconds(0.0, false);
			nextTime = Time.time + 1f;
		}
	}

	private void RefreshRedBadge()
	{
		// Only Completed goals count; Claimed and InProgress ones do not, and the badge stays
		// hidden at 0.
		int num = 0;
		badge.SetActive(false);
		foreach (ScenarioGoal listOfScenarioGoal in ScenarioManager.Instance.currentScenario.listOfScenarioGoal)
		{
			if (listOfScenarioGoal.goalStatus == Scenario.ScenarioGoalStatus.Completed)
			{
				num++;
			}
		}
		if (num > 0)
		{
			badgeText.text = num.ToString();
			badge.SetActive(true);
		}
	}
}
