using UnityEngine;
using System.Collections;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using UnityEngine.UI;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Sound;

using Evrivik.RCTM.Views;

/// <summary>
/// Dialog to display the end of a challenge, level, an alert, or a purchase message.
/// </summary>
public class GameDialogView : BaseView
{
	[SerializeField]
	private Text Title;
	[SerializeField]
	private Button CloseButton;
	[SerializeField]
	protected Text Message;
	[SerializeField]
	private GameObject ButtonIconsGroup;
	[SerializeField]
	private Image Ticket;
	[SerializeField]
	private Image Coin;
	[SerializeField]
	private Text Cost;
	[SerializeField]
	private Button AcceptButton;
	[SerializeField]
	private Sprite RedButtonSprite;
    [SerializeField]
    private Scrollbar scrollbar;

	/// <summary>
	/// Holds the dialog settings and callbacks from the most recent UpdateView call.
	/// </summary>
	protected GameDialog gameDialog;
	/// <summary>
	/// Defaults to GameDialogView; a dialog can replace it so it is removed under its own id. -1
	/// keeps the current value.
	/// </summary>
	protected int viewId;

	private const float MessageHeight = 445f;

	private Vector2? defaultMessageSize;
	private Sprite defaultAcceptSprite;
	private bool defaultAcceptSpriteSaved;

	public GameDialogView()
		: base()
	{
		viewId = (int)Evrivik.RCTM.GeneratedEnums.ViewEnum.GameDialogView;
	}

	public override void UpdateView(object data)
	{
		if (data != null)
		{
			// A direct cast, so a non-null value that is not a GameDialog throws.
			this.gameDialog = (GameDialog)data;

			if(this.gameDialog.viewId != -1)
				this.viewId = this.gameDialog.viewId;

			// title
			if (Title != null)
			{
				if (this.gameDialog.title != null)
				{
					Title.text = this.gameDialog.title;
					Title.enabled = true;
				}
				else
				{
					Title.enabled = false;
				}
			}

			// close button
			if (CloseButton != null)
			{
				if (this.gameDialog.closeButtonEnabled == true)
				{
					CloseButton.gameObject.SetActive(true);
				}
				else
				{
					CloseButton.gameObject.SetActive(false);
				}
			}

			// text message
			if (Message != null)
			{
				// message height ajustment
				if (defaultMessageSize == null)
					defaultMessageSize = Message.rectTransform.sizeDelta;
				if (this.gameDialog.acceptButtonString == null)
				{
					// With no accept button, the message is given the fixed taller height. It is
					// set back when a later dialog has a button.
					Message.rectTransform.SetHeight(MessageHeight);
				}
				else
				{
					Message.rectTransform.sizeDelta = defaultMessageSize.Value;
				}

				if (this.gameDialog.message != null)
				{
					Message.text = this.gameDialog.message;
					Message.enabled = true;
					Message.alignment = this.gameDialog.alignement;
				}
				else
				{
					Message.enabled = false;
				}
			}

			// icons
			if (Ticket != null)
			{
				if (this.gameDialog.ticketIconEnabled == true)
				{
					Ticket.enabled = true;
				}
				else
				{
					Ticket.enabled = false;
				}
			}
			if (Coin != null)
			{
				if (this.gameDialog.coinIconEnabled == true)
				{
					Coin.enabled = true;
				}
				else
				{
					Coin.enabled = false;
				}
			}
			if (ButtonIconsGroup != null)
			{
				ButtonIconsGroup.SetActive(this.gameDialog.ticketIconEnabled || this.gameDialog.coinIconEnabled);
			}

			// cost
			if (Cost != null)
			{
				if (this.gameDialog.cost != null)
				{
					Cost.text = this.gameDialog.cost;
					Cost.gameObject.SetActive(true);
				}
				else
				{
					Cost.gameObject.SetActive(false);
				}
			}

			// accept button
			if (AcceptButton != null)
			{
				if (this.gameDialog.acceptButtonString != null)
				{
					AcceptButton.GetComponentInChildren<Text>().text = this.gameDialog.acceptButtonString;
					AcceptButton.gameObject.SetActive(true);
				}
				else
				{
					AcceptButton.gameObject.SetActive(false);
				}

				// The original sprite is kept so later dialogs without the red button get it back.
				if (!defaultAcceptSpriteSaved)
				{
					defaultAcceptSprite = AcceptButton.image.sprite;
					defaultAcceptSpriteSaved = true;
				}
				if (this.gameDialog.useRedButton == true)
				{
					AcceptButton.image.sprite = RedButtonSprite;
				}
				else
				{
					AcceptButton.image.sprite = defaultAcceptSprite;
				}
			}

			// reset scrollbar to the top
            if (scrollbar != null)
            {
                CoroutineRunner.RunCoroutine(ResetScrollbar());
            }
		}
	}

    /// <summary>
    /// Waits three frames so layout can rebuild for the new text before the scroll jumps to the
    /// top; 1 means the top.
    /// </summary>
    private IEnumerator ResetScrollbar()
    {
        yield return null;
        yield return null;
        yield return null;

        scrollbar.value = 1f;
    }

	/// <summary>
	/// UI event.
	/// </summary>
	public void CloseDialog()
	{
		if (this.gameDialog != null && this.gameDialog.closeButtonEnabled == true)
		{
			// The callback is read and then cleared before it is called, so TransitionOut cannot
			// call it a second time.
			GameDialogCallback task = this.gameDialog.closeButtonCallback;

			this.gameDialog.closeButtonCallback = null;

			if (task != null)
				task(this.gameDialog.closeButtonCallbackData);

			// Clears the accept callback so it cannot fire after the dialog closes.
			this.gameDialog.acceptButtonCallback = null;

			ViewManager.Instance.RemoveView(this.viewId, null);
		}
	}

	/// <summary>
	/// UI event.
	/// </summary>
	public void AcceptDialog()
	{
		if (this.gameDialog != null)
		{
			// Clearing the close callback first stops TransitionOut from also calling it after an
			// accept.
			this.gameDialog.closeButtonCallback = null;

			if (this.gameDialog.acceptButtonCallback != null)
				this.gameDialog.acceptButtonCallback(this.gameDialog.acceptButtonCallbackData);

			this.gameDialog.acceptButtonCallback = null;

			// If the dialog is not dismissed, later presses find both callbacks cleared and do
			// nothing.
			if (this.gameDialog.shouldDismissOnButtonClicked) 
			{
				ViewManager.Instance.RemoveView(this.viewId, null);
			}
		}
	}
	
	public override void TransitionIn(ViewTransitionComplete onInComplete)
	{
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
		MemoryCleaner.CleanMemory();
		SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose, 1f);
		// Fires the close callback unless CloseDialog or AcceptDialog already cleared it, so
		// closing by other means still reports a close.
		if (this.gameDialog != null && this.gameDialog.closeButtonCallback != null)
			this.gameDialog.closeButtonCallback(this.gameDialog.closeButtonCallbackData);
		base.TransitionOut(onOutComplete);
	}

	/// <summary>
	/// the back key should close the dialog (this code is called before the animation starts, and triggers the animation)
	/// </summary>
	public override void OnBackButtonPressedCallBack()
	{
		base.OnBackButtonPressedCallBack();
		// A dialog without a close button treats back as accept, so back cannot skip a needed
		// choice. This requires UpdateView to have set gameDialog.
		if (this.gameDialog.closeButtonEnabled == true)
			CloseDialog();
		else
			AcceptDialog();
	}

	/// <summary>
	/// the back key should close the dialog (this code is called right when the back button is pressed and "manual" view management can be done)
	/// </summary>
	public override void OnBackButtonPressedAction()
	{
		base.OnBackButtonPressedAction();

		// specific handling for the BYPASS_LAW_TEXT_VIEW
		if (this.viewId == (int)Evrivik.RCTM.GeneratedEnums.ViewEnum.BypassLawDialogView)
		{
			if (this.gameDialog.closeButtonEnabled == true)
				CloseDialog();
			else
				AcceptDialog();
		}
	}
}
