/*
 * Places a screen-space park name label over a world position and, for scenario parks, shows a
 * countdown of the scenario's remaining time. InitializeBanner sets the text and the anchor.
 * LateUpdate then re-projects the anchor every few frames and polls the remaining time whenever
 * Time.time reaches nextTime. OnEnable and the scenario-claimed event reset nextTime to zero, so
 * the timer refreshes on the next LateUpdate.
 */
using System;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Utils;
using UnityEngine;
using UnityEngine.UI;
public class ParkHubNameBanner : MonoBehaviour
{
	[SerializeField]
	private TranslatableText translatableText;

	[SerializeField]
	private Text parkName;

	[SerializeField]
	private GameObject timerGameObject;

	[SerializeField]
	private Text timer;

	private const int ICON_MARKER_CAMERA_OFFSET = 500;

	private const int ICON_MARKER_CAMERA_HALF_OFFSET = 250;

	private Vector3 bannerPosition;

	private int counter;

	private bool isOnScreen;

	private bool isScenario;

	private bool isWarningOn;

	private float nextTime;

	private void Awake()
	{
		ScenarioManager.Instance.OnScenarioClaimed += OnScenarioClaimed;
	}

	private void OnDestroy()
	{
		ScenarioManager.Instance.OnScenarioClaimed -= OnScenarioClaimed;
	}

	public void OnEnable()
	{
		nextTime = 0f;
	}

	public void InitializeBanner(string parkName, Vector3 bannerPosition, bool isScenario)
	{
		translatableText.LocalizedStringId = parkName;
		this.parkName.text = Localization.Instance.GetLocalizedString(parkName);
		this.bannerPosition = bannerPosition;
		this.isScenario = isScenario;
		timerGameObject.SetActive(value: false);
		UpdatePosition(force: true);
	}

	private void UpdatePosition(bool force = false)
	{
		Vector3 guiPositionResult;
		// The label moves while the anchor is on camera, when forced, and once more on the frame
		// the anchor leaves the camera. After that it stays where it was until the anchor comes
		// back.
		bool flag = CameraUtils.Is2DObjectOnCamera(bannerPosition, 250, 250, 500, 500, out guiPositionResult);
		if (flag || force || (isOnScreen && !flag))
		{
			base.gameObject.transform.position = guiPositionResult;
		}
		isOnScreen = flag;
	}

	private void LateUpdate()
	{
		if (!base.gameObject.activeInHierarchy)
		{
			return;
		}
		// Post-increment: with a skip of 2, counter reads 0, 1, 2 over three frames and the third
		// one triggers, so the position refreshes every third frame.
		if (counter++ >= QualitySettings.Instance.GetFramesToSkip())
		{
			UpdatePosition();
			counter = 0;
		}
		if (isScenario && Time.time >= nextTime)
		{
			GetRemainingTime();
		}
	}

	private void GetRemainingTime()
	{
		TimeSpan? scenarioRemaningTime = ScenarioManager.Instance.ScenarioRemaningTime;
		if (scenarioRemaningTime.HasValue && scenarioRemaningTime.HasValue)
		{
			if (!timerGameObject.activeSelf)
			{
				timerGameObject.SetActive(value: true);
				timer.color = Color.white;
			}
			timer.text = Localization.Instance.StringFormatSeconds(scenarioRemaningTime.Value.TotalSeconds);
			// The red colour latches once 24 hours or less remain, and is cleared only when no
			// remaining time is reported.
			if (!isWarningOn && scenarioRemaningTime.Value.TotalHours <= 24.0)
			{
				isWarningOn = true;
				timer.color = Color.red;
			}
			float num = 1f;
			TimeSpan timeSpan = TimeSpan.FromSeconds(scenarioRemaningTime.Value.TotalSeconds);
			// Waits 30 s while at least an hour remains, otherwise 1 s. For example, 2h05m gives
			// Hours 2 and a 30 s wait, while 45m gives 1 s.
			if (timeSpan.Days > 0 || timeSpan.Hours > 0)
			{
				num = 30f;
			}
			nextTime = Time.time + num;
		}
		else if (timerGameObject.activeSelf)
		{
			// This branch runs only when no time is reported but the timer is still shown. If the
			// timer is already hidden, nextTime is left unchanged, so the check repeats each
			// frame.
			isWarningOn = false;
			timer.color = Color.white;
			timerGameObject.SetActive(value: false);
			nextTime = Time.time + 1f;
		}
	}

	private void OnScenarioClaimed()
	{
		nextTime = 0f;
	}
}
