/*
 * Coroutines in this part of TutorialView run the landmark and park-entrance steps of the
 * tutorial. The landmark coroutines first show the main HUD and close the thought bubbles if that
 * view is open. They then search the scene's LandmarkBuilding objects for one landmark type and
 * point the ParkCamera at it. The WhileSeq coroutines focus a landmark, then check TutorialManager
 * every frame until a given sequence is completed, and open a follow-up view unless the next
 * sequence is already done. The other helpers close the info panel, the park entity info view, the
 * shop and the mission bubble, or set up the DailyReward and ParkEntitySelection views.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.L10N;

public partial class TutorialView : BaseView, IEventObserver
{
	/// <summary>
	/// Sets the button label, waits for FocusCasino to finish, then waits on sequence 42, so
	/// ParkStats only opens after that sequence is completed.
	/// </summary>
	private IEnumerator WhileSeq35()
	{
		buttonText.text = Localization.Instance.GetLocalizedString(generic__next);
		yield return StartCoroutine(FocusCasino());
		// Each yield of null resumes on the next frame, so this is a per-frame poll rather than a
		// blocking wait. If sequence 42 never completes, the coroutine stays suspended.
		while (!TutorialManager.Instance.IsSequenceCompleted(42))
		{
			yield return null;
		}
		// Runs only while sequence 43 is still open. Otherwise the coroutine ends right after the
		// wait, and neither the HUD button event nor ParkStats is triggered.
		if (!TutorialManager.Instance.IsSequenceCompleted(43))
		{
			EventSystem.Dispatch(UIEvent.MainHUDUIButtonPressed);
			ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.ParkStats);
		}
	}

	/// <summary>
	/// Shows the HUD, dismisses open thought bubbles, then pans, zooms and rotates the park camera
	/// onto the first Casino landmark found.
	/// </summary>
	private IEnumerator StartCasinoTutorial()
	{
		yield return StartCoroutine(ShowMainHUD());
		ViewManager viewManager = ViewManager.Instance;
		if (viewManager.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.ThoughtBubbles))
		{
			PeepsThoughtsDisplayManager.Instance.OnThoughtBubblesViewTapped();
		}
		// Find Casino
		LandmarkBuilding[] landmarks = FindObjectsOfType<LandmarkBuilding>();
		// Unity's FindObjectsOfType returns an empty array when nothing matches, and it leaves out
		// inactive objects. With no Casino, the loop finds nothing and the camera keeps its
		// position.
		if (landmarks != null)
		{
			int i = 0;
			int c = landmarks.Length;
			while(i < c)
			{
				LandmarkBuilding landmark = landmarks[i];
				// The loop stops at the first match. When several Casino landmarks exist, the
				// array order decides which one is framed.
				if (landmark.landmarkType == LandmarksIconMarkerManager.LandmarksMarker.Casino)
				{
					ParkCamera parkCamera = Camera.main.GetComponent<ParkCamera>();
					// The camera target is a 2D point made from the landmark's world x and z, so
					// its height is dropped. A zoom of 30 frames landmarks wider than the 13 used
					// for park entities and the entrance further down.
					parkCamera.SetDestPos(new Vector2(landmark.transform.position.x, landmark.transform.position.z));
					parkCamera.SetZoomDist(30);
					parkCamera.SetRotationPos(0);
					break;
				}
				++i;
			}
		}
	}

	/// <summary>
	/// Same pattern as WhileSeq35, but it focuses the helicopter landmark, waits on sequence 44
	/// and, unless 45 is done, opens the gems shop.
	/// </summary>
	private IEnumerator WhileSeq44()
	{
		buttonText.text = Localization.Instance.GetLocalizedString(generic__next);
		yield return StartCoroutine(FocusHelico());
		while (!TutorialManager.Instance.IsSequenceCompleted(44))
		{
			yield return null;
		}
		if (!TutorialManager.Instance.IsSequenceCompleted(45))
		{
			EventSystem.Dispatch(UIEvent.MainHUDUIButtonPressed);
			ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.GemsIapShop);
		}
	}

	/// <summary>
	/// Same steps as StartCasinoTutorial, aimed at the first Heliport landmark.
	/// </summary>
	private IEnumerator StartHelicotTutorial()
	{
		yield return StartCoroutine(ShowMainHUD());
		ViewManager viewManager = ViewManager.Instance;
		if (viewManager.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.ThoughtBubbles))
		{
			PeepsThoughtsDisplayManager.Instance.OnThoughtBubblesViewTapped();
		}
		// Find Heliport
		LandmarkBuilding[] landmarks = FindObjectsOfType<LandmarkBuilding>();
		if (landmarks != null)
		{
			int i = 0;
			int c = landmarks.Length;
			while(i < c)
			{
				LandmarkBuilding landmark = landmarks[i];
				if (landmark.landmarkType == LandmarksIconMarkerManager.LandmarksMarker.Heliport)
				{
					ParkCamera parkCamera = Camera.main.GetComponent<ParkCamera>();
					parkCamera.SetDestPos(new Vector2(landmark.transform.position.x, landmark.transform.position.z));
					parkCamera.SetZoomDist(30);
					parkCamera.SetRotationPos(0);
					break;
				}
				++i;
			}
		}
	}

	/// <summary>
	/// Unlike the other landmark starters, this one first waits for NextButtonNeeded to finish and
	/// only then shows the HUD and frames the Trading Fair.
	/// </summary>
	private IEnumerator StartTradingFairTutorial()
	{
		yield return StartCoroutine(NextButtonNeeded());
		yield return StartCoroutine(ShowMainHUD());
		ViewManager viewManager = ViewManager.Instance;
		if (viewManager.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.ThoughtBubbles))
		{
			PeepsThoughtsDisplayManager.Instance.OnThoughtBubblesViewTapped();
		}
		// Find Trading Fair
		LandmarkBuilding[] landmarks = FindObjectsOfType<LandmarkBuilding>();
		if (landmarks != null)
		{
			int i = 0;
			int c = landmarks.Length;
			while(i < c)
			{
				LandmarkBuilding landmark = landmarks[i];
				if (landmark.landmarkType == LandmarksIconMarkerManager.LandmarksMarker.TradingFair)
				{
					ParkCamera parkCamera = Camera.main.GetComponent<ParkCamera>();
					parkCamera.SetDestPos(new Vector2(landmark.transform.position.x, landmark.transform.position.z));
					parkCamera.SetZoomDist(30);
					parkCamera.SetRotationPos(0);
					break;
				}
				++i;
			}
		}
	}

	/// <summary>
	/// Adds DailyReward only when it is not already active, so repeated runs do not add it twice.
	/// It then grants the tutorial pack and ends one frame later.
	/// </summary>
	private IEnumerator Seq47()
	{
		ViewManager viewManager = ViewManager.Instance;
		if (!viewManager.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.DailyReward))
		{
			viewManager.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.DailyReward);
		}
		GivePackTutorialFair();
		yield return null;
	}

	/// <summary>
	/// Closes DailyReward, then sets the selection view to Attraction, then Ride, then Junior. The
	/// order runs from category to subcategory to filter. Each payload is the update type, the
	/// value and false.
	/// </summary>
	private IEnumerator Seq49()
	{
		ViewManager viewManager = ViewManager.Instance;
		viewManager.RemoveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.DailyReward);
		if (viewManager.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.ParkEntitySelection))
		{
			viewManager.UpdateView(Evrivik.RCTM.GeneratedEnums.ViewEnum.ParkEntitySelection, new object[] { ParkEntitySelectionView.SelectionViewUpdateType.SetCategory, Evrivik.RCTM.GeneratedEnums.CategoryEnum.Attraction, false });
			viewManager.UpdateView(Evrivik.RCTM.GeneratedEnums.ViewEnum.ParkEntitySelection, new object[] { ParkEntitySelectionView.SelectionViewUpdateType.SetSubCategory, Evrivik.RCTM.GeneratedEnums.SubCategoryEnum.Ride, false });
			viewManager.UpdateView(Evrivik.RCTM.GeneratedEnums.ViewEnum.ParkEntitySelection, new object[] { ParkEntitySelectionView.SelectionViewUpdateType.SetFilter, Evrivik.RCTM.GeneratedEnums.FilterEnum.Junior, false });
		}
		yield return null;
		// DragMerryGoRound is started without being awaited, so Seq49 ends here while the drag
		// step runs on by itself.
		StartCoroutine(DragMerryGoRound());
	}

	/// <summary>
	/// Same steps as StartCasinoTutorial, aimed at the first Office landmark.
	/// </summary>
	private IEnumerator StartOfficeTutorial()
	{
		yield return StartCoroutine(ShowMainHUD());
		ViewManager viewManager = ViewManager.Instance;
		if (viewManager.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.ThoughtBubbles))
		{
			PeepsThoughtsDisplayManager.Instance.OnThoughtBubblesViewTapped();
		}
		// Find Office
		LandmarkBuilding[] landmarks = FindObjectsOfType<LandmarkBuilding>();
		if (landmarks != null)
		{
			int i = 0;
			int c = landmarks.Length;
			while(i < c)
			{
				LandmarkBuilding landmark = landmarks[i];
				if (landmark.landmarkType == LandmarksIconMarkerManager.LandmarksMarker.Office)
				{
					ParkCamera parkCamera = Camera.main.GetComponent<ParkCamera>();
					parkCamera.SetDestPos(new Vector2(landmark.transform.position.x, landmark.transform.position.z));
					parkCamera.SetZoomDist(30);
					parkCamera.SetRotationPos(0);
					break;
				}
				++i;
			}
		}
	}

	/// <summary>
	/// With a current park entity, frames it at zoom 13 and dispatches ParkEntitySelected for it.
	/// Without one, it shows the HUD, frames the park entrance if one exists, and opens the
	/// entrance info panel.
	/// </summary>
	private IEnumerator FocusParkEntityOrEntrance()
	{
		if (currentParkEntity != null)
		{
			if (ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.ParkEntityInfo))
			{
				// Not awaited. The close click still happens right away, because StartCoroutine
				// runs the coroutine up to its first yield. The camera move and selection event
				// then follow in the same frame.
				StartCoroutine(CloseParkEntityInfoView());
			}
			ParkCamera parkCamera = Camera.main.GetComponent<ParkCamera>();
			parkCamera.SetDestPos(new Vector2(currentParkEntity.gameObject.transform.position.x, currentParkEntity.gameObject.transform.position.z));
			parkCamera.SetZoomDist(13);
			parkCamera.SetRotationPos(0);
			EventSystem.Dispatch(Evrivik.RCTM.ParkEditor.ParkEditorEvent.ParkEntitySelected, currentParkEntity);
		}
		else
		{
			yield return StartCoroutine(ShowMainHUD());
			ParkEntrance parkEntrance = null;
			// The entrance is looked up only when a current park exists. Without a park or an
			// entrance, the camera stays put, but the entrance panel below is still opened.
			if (ParkManager.currentPark)
			{
				parkEntrance = ParkManager.currentPark.GetParkEntrance();
			}
			if (parkEntrance != null)
			{
				ParkCamera parkCamera = Camera.main.GetComponent<ParkCamera>();
				parkCamera.SetDestPos(new Vector2(parkEntrance.gameObject.transform.position.x, parkEntrance.gameObject.transform.position.z));
				parkCamera.SetZoomDist(13);
				parkCamera.SetRotationPos(0);
			}
			ParkEditor.OpenParkEntranceInfoPanel();
		}
	}

	/// <summary>
	/// Closes the park entity info view through its own close button path.
	/// </summary>
	private IEnumerator CloseParkEntityInfoView()
	{
		// When no active ParkEntityInfoView is returned, nothing is closed and the coroutine just
		// waits one frame.
		ParkEntityInfoView infoView = ViewManager.Instance.GetActiveView<ParkEntityInfoView>(Evrivik.RCTM.GeneratedEnums.ViewEnum.ParkEntityInfo);
		if (infoView != null)
		{
			infoView.UI_CloseButtonClick();
		}
		yield return null;
	}

	/// <summary>
	/// Sends a CLOSE_VIEW command to the info panel, then frames the park entrance and reopens its
	/// info panel, the same way as the entrance branch of FocusParkEntityOrEntrance but without
	/// showing the HUD.
	/// </summary>
	private IEnumerator CloseInfoPanelAndFocusEntrance()
	{
		InfoPanelView.InfoPanelViewCommandStruct infoPanelCommand = new InfoPanelView.InfoPanelViewCommandStruct();
		infoPanelCommand.command = InfoPanelView.INFO_PANEL_VIEW_COMMAND.CLOSE_VIEW;
		ViewManager.Instance.UpdateView(Evrivik.RCTM.GeneratedEnums.ViewEnum.InfoPanel, infoPanelCommand);
		ParkEntrance parkEntrance = null;
		if (ParkManager.currentPark)
		{
			parkEntrance = ParkManager.currentPark.GetParkEntrance();
		}
		if (parkEntrance != null)
		{
			ParkCamera parkCamera = Camera.main.GetComponent<ParkCamera>();
			parkCamera.SetDestPos(new Vector2(parkEntrance.gameObject.transform.position.x, parkEntrance.gameObject.transform.position.z));
			parkCamera.SetZoomDist(13);
			parkCamera.SetRotationPos(0);
		}
		ParkEditor.OpenParkEntranceInfoPanel();
		yield return null;
	}

	private IEnumerator CloseShopAndMissionBubble()
	{
		// The shop UI is closed only when the Shop view is active. The mission bubble is closed
		// every time.
		if (ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.Shop))
		{
			Shop.Instance.CloseShopUi();
		}
		MissionBubble.CloseMissionBubble();
		yield return null;
	}
}
