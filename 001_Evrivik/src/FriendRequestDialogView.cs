/*
 * Dialog for a single friend-code request, shown either as one the player sent or one the player
 * received. UpdateView must receive InitializationData before any button is used. It stores the
 * request item, whose friendId each action handler passes to FriendCodeSystem. It also chooses the
 * texts and which button containers are visible. Sent requests show only delete, while received
 * ones show accept and reject. Every button, close included, ends by removing the view by its
 * viewID.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Social.FriendCode;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.GeneratedEnums;
using Copper;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Views;
using Copper;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Social.FriendCode;

/// <summary>
/// Friend request Dialog.
/// </summary>
public class FriendRequestDialogView : BaseView
{
	/// <summary>
	/// Localization keys. Both content strings take the friend id as their first format argument.
	/// </summary>
	private static readonly string RECEIVED_CONTENT_TEXT_LOC_ID = "view__social__friends_code__received_invite";
	private static readonly string SENT_CONTENT_TEXT_LOC_ID = "view__social__friends_code__cancel_invite";
	private static readonly string SENT_TITLE_TEXT_LOC_ID = "view__social__friends_code__sent_title";
	private static readonly string RECEIVED_TITLE_TEXT_LOC_ID = "view__social__friends_code__received_title";
	private static readonly string FRIEND_CARD_BOTTOM_TEXT_SENT_LOC_ID = "view__social__friends_code__card_sent_description";
	private static readonly string FRIEND_CARD_BOTTOM_TEXT_RECEIVED_LOC_ID = "view__social__friends_code__card_received_description";

	[SerializeField]
	private Text contentText;
	[SerializeField]
	private Button acceptButton;
	[SerializeField]
	private Button rejectButton;
	[SerializeField]
	private Button closeButton;
	[SerializeField]
	private Button deleteButton;
	[SerializeField]
	private Text playerNameText;
	[SerializeField]
	private Text titleText;
	[SerializeField]
	private Text friendCardBottomText;

	/// <summary>
	/// Null until UpdateView receives InitializationData; the accept, reject and delete handlers
	/// read friendId from it.
	/// </summary>
	private FriendRequestInfoItem item;

	/// <summary>
	/// Payload for UpdateView: the request direction and the request it describes.
	/// </summary>
	public class InitializationData
	{
		public RequestType RequestType;
		public FriendRequestInfoItem RequestInfoItem;
	}

	public void Awake()
	{
		// Listeners are wired in code, once per instance in Awake, rather than through the scene.
		acceptButton.onClick.AddListener(OnAcceptButton);
		rejectButton.onClick.AddListener(OnRejectButton);
		closeButton.onClick.AddListener(OnCloseButton);
		deleteButton.onClick.AddListener(OnDeleteButton);
	}

	public override void UpdateView(object data)
	{
		// Null or any other data type is ignored, and the current texts and item stay as they are.
		InitializationData initData = data as InitializationData;
		if (initData != null)
		{
			// The player name is filled in and the item stored whatever the request type.
			playerNameText.text = initData.RequestInfoItem.friendId;
			item = initData.RequestInfoItem;
			// Request types other than Sent and Received leave texts and button visibility as they
			// were.
			switch (initData.RequestType)
			{
				case RequestType.Sent:
					contentText.text = string.Format(Localization.Instance.GetLocalizedString(SENT_CONTENT_TEXT_LOC_ID), initData.RequestInfoItem.friendId);
					titleText.text = Localization.Instance.GetLocalizedString(SENT_TITLE_TEXT_LOC_ID);
					friendCardBottomText.text = Localization.Instance.GetLocalizedString(FRIEND_CARD_BOTTOM_TEXT_SENT_LOC_ID);

					// Each toggle targets the button's parent, so its whole container is shown or
					// hidden.
					acceptButton.gameObject.transform.parent.gameObject.SetActive(false);
					rejectButton.gameObject.transform.parent.gameObject.SetActive(false);
					deleteButton.gameObject.transform.parent.gameObject.SetActive(true);
					break;
				case RequestType.Received:
					contentText.text = string.Format(Localization.Instance.GetLocalizedString(RECEIVED_CONTENT_TEXT_LOC_ID), initData.RequestInfoItem.friendId);
					titleText.text = Localization.Instance.GetLocalizedString(RECEIVED_TITLE_TEXT_LOC_ID);
					friendCardBottomText.text = Localization.Instance.GetLocalizedString(FRIEND_CARD_BOTTOM_TEXT_RECEIVED_LOC_ID);

					acceptButton.gameObject.transform.parent.gameObject.SetActive(true);
					rejectButton.gameObject.transform.parent.gameObject.SetActive(true);
					deleteButton.gameObject.transform.parent.gameObject.SetActive(false);
					break;
			}
		}
	}
		
	public override void TransitionIn(ViewTransitionComplete onInComplete)
	{
		// Any exception from playing the open sound is swallowed, so the base transition still
		// runs.
		try
		{
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen, 1f);
		}
		catch
		{
		}

		base.TransitionIn(onInComplete);
	}

	public override void TransitionOut(ViewTransitionComplete onOutComplete)
	{
		// Memory cleanup runs before the close sound and the base transition.
		MemoryCleaner.CleanMemory();
		SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose, 1f);

		base.TransitionOut(onOutComplete);
	}

	/// <summary>
	/// Only delegates to the base handling.
	/// </summary>
	public override void OnBackButtonPressedAction()
	{
		base.OnBackButtonPressedAction();
	}

	private void CloseView()
	{
		ViewManager.Instance.RemoveView(viewID);
	}

	public void OnAcceptButton()
	{
		// The request action is sent first, and then the view closes.
		FriendCodeSystem.AcceptFriendRequest(item.friendId);
		CloseView();
	}

	public void OnRejectButton()
	{
		FriendCodeSystem.RejectFriendRequest(item.friendId);
		CloseView();
	}

	public void OnDeleteButton()
	{
		FriendCodeSystem.DeleteFriendRequest(item.friendId);
		CloseView();
	}

	public void OnCloseButton()
	{
		// Closes without sending any request action.
		CloseView();
	}
}
