/*
 * Lets the player type a friend code and send a friend request for it, then reports the result
 * with a localized warning message. Tapping send subscribes this dialog to the friend code
 * system's static success and fail events, shows a network message dialog and starts the cloud
 * script request with the cleaned code. Whichever callback fires shows the matching message,
 * unsubscribes both handlers and removes the network message dialog. Closing removes this view and
 * calls ViewGainedFocus on the active social view.
 */
using UnityEngine;
using UnityEngine.UI;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Social.FriendCode;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Views;

public class AddFriendCodeDialogView : BaseView
{
	[SerializeField]
	private Text inputText;

	private static readonly string SEND_FRIEND_REQUEST_SUCCESSFUL_STRING_ID = "view__social__friends_code__confirmation";
	private static readonly string ALREADY_IN_FRIEND_LIST_MESSAGE_STRING_ID = "view__social__friends_code__error_1";
	private static readonly string INVALID_FRIEND_CODE_MESSAGE_STRING_ID = "view__social__friends_code__error_2";
	private static readonly string ALREADY_SENT_REQUEST_TO_USER_MESSAGE_STRING_ID = "view__social__friends_code__error_3";

	protected int viewId = 531718713;

	public override void UpdateView(object data)
	{
	}

	public override void TransitionIn(ViewTransitionComplete onInComplete)
	{
		// The catch swallows any exception from playing the sound, so base.TransitionIn still runs
		// and the completion callback is still invoked.
		try
		{
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);
		}
		catch
		{
		}

		base.TransitionIn(onInComplete);
	}

	public override void TransitionOut(ViewTransitionComplete onOutComplete)
	{
		MemoryCleaner.CleanMemory();

		SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose);

		base.TransitionOut(onOutComplete);
	}

	public override void OnBackButtonPressedCallBack()
	{
		base.OnBackButtonPressedCallBack();
		CloseView();
	}

	private void CloseView()
	{
		// The view is removed before the social view is given focus.
		ViewManager.Instance.RemoveView(viewID);

		// Requires a social view to be active beneath this dialog, because the result is used
		// directly with no null check.
		SocialView socialView = ViewManager.Instance.GetActiveView<SocialView>(Evrivik.RCTM.GeneratedEnums.ViewEnum.SocialView);
		socialView.ViewGainedFocus();
	}

	//############################################################################################################
	//### SEND FRIEND REQUEST METHODS

	public void UI_SendFriendRequestButtonTapped()
	{
		// Handlers are attached before the request starts, so a reply that arrives during the call
		// still reaches this dialog.
		RegisterFriendCodeSystemListeners();

		ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.NetworkMessageDialog);

		FriendCodeSystem.ExecuteAddFriendRequestCloudScript(PlayfabIDTools.GetCleanPlayfabID(inputText.text));
	}

	public void OnFriendCodeSuccessCallback(FriendCodeEvents friendCodeEvent, string friendID)
	{
		// Only a successful request closes the dialog. Adding your own code shows the invalid-code
		// message and leaves the dialog open, so the code can be edited. Any other event only does
		// the cleanup below.
		switch (friendCodeEvent)
		{
			case FriendCodeEvents.AddFriendRequestSuccess:
				CloseView();
				// Success passes false as the second argument, while every error message here
				// passes true.
				GameWarningMessageView.ShowGameWarningMessage(Localization.Instance.GetLocalizedString(SEND_FRIEND_REQUEST_SUCCESSFUL_STRING_ID), false);
				break;

            case FriendCodeEvents.AddedSelf:
                GameWarningMessageView.ShowGameWarningMessage(Localization.Instance.GetLocalizedString(INVALID_FRIEND_CODE_MESSAGE_STRING_ID), true);
                break;

			default:
				break;
		}

		// Both callbacks unsubscribe, so later events from the static system do not reach this
		// dialog.
		UnregisterFriendCodeSystemListeners();

		ViewManager.Instance.RemoveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.NetworkMessageDialog);
	}

	public void OnFriendCodeFailCallback(FriendCodeErrors friendCodeErrorEvent)
	{
		// Error values not listed here show no message but still run the cleanup.
		switch (friendCodeErrorEvent)
		{
			case FriendCodeErrors.InvalidPlayfabId:
				GameWarningMessageView.ShowGameWarningMessage(Localization.Instance.GetLocalizedString(INVALID_FRIEND_CODE_MESSAGE_STRING_ID), true);
				break;

			case FriendCodeErrors.AlreadyFriends:
				GameWarningMessageView.ShowGameWarningMessage(Localization.Instance.GetLocalizedString(ALREADY_IN_FRIEND_LIST_MESSAGE_STRING_ID), true);
				break;

			case FriendCodeErrors.RequestAlreadyExists:
				GameWarningMessageView.ShowGameWarningMessage(Localization.Instance.GetLocalizedString(ALREADY_SENT_REQUEST_TO_USER_MESSAGE_STRING_ID), true);
				break;
		}

		UnregisterFriendCodeSystemListeners();

		ViewManager.Instance.RemoveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.NetworkMessageDialog);
	}

	private void RegisterFriendCodeSystemListeners()
	{
		FriendCodeSystem.OnSuccessCallback += OnFriendCodeSuccessCallback;
		FriendCodeSystem.OnFailCallback += OnFriendCodeFailCallback;
	}

	private void UnregisterFriendCodeSystemListeners()
	{
		FriendCodeSystem.OnSuccessCallback -= OnFriendCodeSuccessCallback;
		FriendCodeSystem.OnFailCallback -= OnFriendCodeFailCallback;
	}
	//####################################################################################################################
	//### UI CALLBACK

	public void UI_CloseButtonTapped()
	{
		CloseView();
	}
}
