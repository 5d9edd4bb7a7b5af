/*
 * Holds the settings for one dialog: its texts, icon and button flags, alignment, and the
 * callbacks with the data passed to them. Every constructor also asks the view manager to remove
 * the view under one fixed id, so building a dialog closes that view.
 */
using UnityEngine;

public class GameDialog
{
	public string message;

	public string title;

	public string cost;

	public bool closeButtonEnabled = true;

	public bool coinIconEnabled;

	public bool ticketIconEnabled;

	public bool useRedButton;

	public TextAnchor alignement = TextAnchor.MiddleCenter;

	public string acceptButtonString;

	public object acceptButtonCallbackData;

	public GameDialogCallback acceptButtonCallback;

	public object closeButtonCallbackData;

	public GameDialogCallback closeButtonCallback;

	public bool shouldDismissOnButtonClicked = true;

	/// <summary>
	/// Stays -1 unless the id constructor sets it.
	/// </summary>
	public int viewId = -1;

	public GameDialog()
	{
		Copper.Module.ViewManagerSystem.ViewManager.Instance.RemoveView(2069422001);
	}

	public GameDialog(string message)
	{
		this.message = message;
		Copper.Module.ViewManagerSystem.ViewManager.Instance.RemoveView(2069422001);
	}

	public GameDialog(int viewId, GameDialogCallback acceptButtonCallback)
	{
		this.viewId = viewId;
		this.acceptButtonCallback = acceptButtonCallback;
		Copper.Module.ViewManagerSystem.ViewManager.Instance.RemoveView(2069422001);
	}
}
