/*
 * Lets the player shorten a running scenario research by watching a rewarded video. The button
 * label and the confirmation dialog both state the reduction in whole hours. Accepting the dialog
 * starts a coroutine that checks the internet connection before showing the ad. The ad system
 * calls back OnVideoCompletedEvent, which removes the loading view and asks the research manager
 * to shorten the research.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.MemoryManagement;

public class ScenarioResearchVideo : MonoBehaviour
{
	private static readonly string generic__hour = "generic__hour";

	public static readonly string SHOW_VIDEO_ADD_CONFIRMATION_MESSAGE_PREF_KEY = "AlreadySeenVideoReward";

	[SerializeField] private Text skipLabel;

	// Use this for initialization
	private void Start()
	{
		Localization localization = Localization.Instance;
		// skipTimeReduced is in minutes and is rounded up to hours: 90 minutes shows 2 followed by
		// the localized hour word.
		skipLabel.text = string.Format (Localization.Instance.GetLocalizedString("view__scenario__research__sponsored_button_watch"), 
			Mathf.CeilToInt(ScenarioResearchManager.researchParamDatabase.skipTimeReduced / 60f) + 
			Localization.Instance.GetLocalizedString (generic__hour));
	}

	// UI Click event
	public void UI_VideoSkip()
	{
		Localization localization = Localization.Instance;

		GameDialog dialog = new GameDialog(String.Format (Localization.Instance.GetLocalizedString("view__scenario__research__sponsored_desc"), 
			Mathf.CeilToInt(ScenarioResearchManager.researchParamDatabase.skipTimeReduced / 60f) + 
			Localization.Instance.GetLocalizedString (generic__hour)));
		dialog.title = localization.GetLocalizedString("view__scenario__research__sponsored_title");
		dialog.acceptButtonString = localization.GetLocalizedString(ParkConstants.LocalizationKeyYes);
		// Only the accept button is wired, so the video starts from this callback and not from the
		// click itself.
		dialog.acceptButtonCallback = PlayVideo;
		dialog.viewId = (int) Evrivik.RCTM.GeneratedEnums.ViewEnum.ScenarioResearchVideoSkip;
		ViewManager.Instance.AddView ((ushort) Evrivik.RCTM.GeneratedEnums.ViewEnum.ScenarioResearchVideoSkip, dialog);
	}

	private void PlayVideo (object data = null)
	{
		CoroutineRunner.RunCoroutine(CheckInternetConnectionAndPlayVideo());
	}

	private IEnumerator CheckInternetConnectionAndPlayVideo()
	{		
		// If the check cannot be started, nothing further happens. Otherwise the coroutine yields
		// one frame at a time until checkingDone is set.
		if (ConnectionManager.StartCheckForInternetConnection(string.Empty))
		{
			while (!ConnectionManager.checkingDone)
			{
				yield return null;
			}

			// Display the no internet connection
			if (!ConnectionManager.GetLastInternetConnectionCheckResult())
			{
				// Without a connection the game is closed with a localized error message, and the
				// loading view is removed.
				SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString("error_no_internet_connection"), "DailyReward:DismissedVideoAdPopup");
				ViewManager.Instance.RemoveView((ushort)Evrivik.RCTM.GeneratedEnums.ViewEnum.VideoLoading);
			}
			else
			{
			// Should we have a video ad for to display
				if (RewardVideosManager.Instance.CanPlayVideos())
				{
					// The completion handler is assigned before the ad is shown, so it is in place
					// when the video finishes.
					MemoryCleaner.CleanMemory();
					RewardVideosManager.Instance.OnScenarioResearchVideoCompletedEvent = OnVideoCompletedEvent;
					ViewManager.Instance.AddView((ushort) Evrivik.RCTM.GeneratedEnums.ViewEnum.VideoLoading, null);
					RewardVideosManager.Instance.ShowScenarioResearchVideo();
				}
				else
				{
					// When no ad is available, an analytics event records this widget type and the
					// loading view is dismissed.
					AnalyticsWrapper.SendEvent(AnalyticsConstants.NoVideoAdAvailableEventName,
						new System.Collections.Generic.Dictionary<string, object>
						{
							{ RewardVideosBehaviour.videoAdWidget, RewardVideosManager.RewardVideoType.ScenarioResearch.ToString()}
						});

					ViewManager.Instance.RemoveView((ushort)Evrivik.RCTM.GeneratedEnums.ViewEnum.VideoLoading);
				}
			}
		}
	}

	public void OnVideoCompletedEvent()
	{
		ViewManager.Instance.RemoveView((ushort)Evrivik.RCTM.GeneratedEnums.ViewEnum.VideoLoading);
		ScenarioResearchManager.Instance.ShortenResearch();
	}
}
