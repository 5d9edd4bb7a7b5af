/*
 * Shows one announcement and closes itself on request. UpdateView either places a copy of the
 * given announcement prefab under an anchor or applies a command. Entering switches the main HUD
 * to full view and takes focus from it. Closing stores the announcement as last seen and then
 * removes the view. Leaving unloads the announcements and restores the normal game state, unless a
 * GoToShop command arrived earlier.
 */
using UnityEngine;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Views;


public class AnnouncementView : BaseView
{
	public enum ViewCommand { None, CloseView, GoToShop };

	[SerializeField]
	private RectTransform announcementAnchor;

	private Announcement currentAnnouncement;
	/// <summary>
	/// Set only by the GoToShop command. While true, TransitionOut skips dispatching the normal
	/// game state.
	/// </summary>
	private bool isGoingToShop = false;

	//####################################################################################################################
	//### Base METHODS

	public override void TransitionIn(ViewTransitionComplete onInComplete)
	{
		ViewManager.Instance.UpdateView(Evrivik.RCTM.GeneratedEnums.ViewEnum.MainHUDView, MainHUDView.UpdateViewCommand.ChangeToFullView);

		base.TransitionIn(onInComplete);

		ViewManager.Instance.GetStayAliveView<MainHUDView>(Evrivik.RCTM.GeneratedEnums.ViewEnum.MainHUDView).ViewLostFocus();
	}

	public override void TransitionOut(ViewTransitionComplete onOutComplete)
	{
		// currentAnnouncement must already have been set through UpdateView, because it is
		// dereferenced here. Only announcements whose type string is "CC" dispatch the tutorial
		// event.
		if (currentAnnouncement.GetAnnouncementType() == "CC")
		{
			EventSystem.Dispatch(TutorialEvent.Tutorial, "StartNewChallenge");
		}

		AnnouncementManager.Instance.UnloadAnnouncements();

		if (isGoingToShop == false)
		{
			EventSystem.Dispatch(GameStateEvent.NormalGameState);
		}
		
		base.TransitionOut(onOutComplete);
	}

	public override void OnBackButtonPressedCallBack()
	{
		base.OnBackButtonPressedCallBack();
		UI_CloseButton();
	}

	//####################################################################################################################
	//### UI CALLBACK

	public void UI_CloseButton()
	{
		CloseView();
	}

	//####################################################################################################################
	//### Private METHODS

	private void CloseView()
	{
		// The announcement is stored before RemoveView, which leads to TransitionOut and the
		// unloading of announcements.
		Account.Instance.StoreLastSeenAnnouncement(currentAnnouncement);

		ViewManager.Instance.RemoveView(viewID);
	}

	public override void UpdateView(object data)
	{
		if (data is Announcement)
		{
			// A copy of the passed announcement is instantiated, so the object passed in is left
			// untouched. Passing false to SetParent keeps the copy's local layout under the
			// anchor.
			currentAnnouncement = Instantiate(((Announcement)data).gameObject).GetComponent<Announcement>();

			currentAnnouncement.gameObject.transform.SetParent(announcementAnchor.gameObject.transform, false);
		}
		else if (data is ViewCommand)
		{
			var command = (ViewCommand)data;

			switch (command)
			{
				case ViewCommand.None:
					break;
				case ViewCommand.CloseView:
					CloseView();
					break;
				case ViewCommand.GoToShop:
					isGoingToShop = true;
					break;
			}
		}
	}
}
