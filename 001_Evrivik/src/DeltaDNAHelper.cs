/*
 * Asks DeltaDNA for an engagement at a decision point and, when the answer carries a message,
 * prepares a dialog to be shown later. RequestEngagement builds the request, and its response
 * callback fills the shared dialog and sets shouldShowEngagement. Callers check
 * ShouldShowEngagement and then call ShowEngagementDialog. The dialog's OK button clears both the
 * flag and the dialog, so each prepared message is shown once.
 */
using System;
using System.Collections.Generic;
using DeltaDNA;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.L10N;

public static class DeltaDNAHelper
{
	public enum EngagementType
	{
		ParkLaunch
	}

	private static readonly string GenericOk = "generic__ok";
	private static readonly string HeadingKey = "heading";
	private static readonly string MessageKey = "message";
	private static readonly string UserLevelGameParameter = "userLevel";
	private static readonly string ParkLaunchDecisionPoint = "parkLaunch";

	private static bool shouldShowEngagement = false;
	/// <summary>
	/// True only when a message arrived and its dialog has not yet been dismissed.
	/// </summary>
	public static bool ShouldShowEngagement { get { return shouldShowEngagement && dialog != null; } }

	private static GameDialog dialog;
	/// <summary>
	/// One shared dictionary, cleared at the start of each request and then copied into the
	/// Engagement.
	/// </summary>
	private static Dictionary<string, object> parameters = new Dictionary<string, object>();

	public static void RequestEngagement(EngagementType type)
	{
		string decisionPoint;
		parameters.Clear();

		switch (type)
		{
			case EngagementType.ParkLaunch:
				decisionPoint = ParkLaunchDecisionPoint;
				parameters.Add(UserLevelGameParameter, Account.Instance.PlayerLevel);
				break;
			default:
				decisionPoint = string.Empty;
				break;
		}

		// An engagement type without a decision point returns before any request is made.
		if (string.IsNullOrEmpty(decisionPoint))
		{
			return;
		}

		Engagement engagement = new Engagement(decisionPoint);

		foreach (KeyValuePair<string, object> param in parameters)
		{
			engagement.AddParam(param.Key, param.Value);
		}

		// Exceptions from starting the request are caught, and error callbacks do nothing, so a
		// failed engagement leaves the state untouched.
		try
		{
			// Request an engagement with default configuration
			// Set up callback lambda to handle the response
			DDNA.Instance.RequestEngagement(engagement, (result) =>
			{
				if (result.Error != null)
				{
					return;
				}

				// Check if a JSON message has been returned
				object message;
				// A response without a message key leaves any dialog prepared earlier, and its
				// flag, as they were.
				if (result.JSON.TryGetValue(MessageKey, out message))
				{
					dialog = new GameDialog(message.ToString());
					dialog.closeButtonEnabled = false;
					dialog.acceptButtonString = Localization.Instance.GetLocalizedString(GenericOk);
					dialog.acceptButtonCallback = OnEngagementPopupDismissed;

					// Check if a heading should be displayed
					object heading;
					if (result.JSON.TryGetValue(HeadingKey, out heading))
					{
						dialog.title = heading.ToString();
					}

					shouldShowEngagement = true;
				}
			}, (error) =>
			{
			});
		}
		catch (Exception)
		{
		}
	}

	public static void ShowEngagementDialog()
	{
		// Passes whatever dialog is current, so callers check ShouldShowEngagement first.
		ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.GENERIC_DIALOG_VIEW, dialog);
	}

	private static void OnEngagementPopupDismissed(object data)
	{
		shouldShowEngagement = false;
		dialog = null;
	}
}
