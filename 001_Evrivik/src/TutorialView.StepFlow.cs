/*
 * Drives a tutorial step from start to end: it advances text within a step, finishes or skips the
 * step, and undoes the tutorial's input blocks when the view closes. A step begins in
 * WaitAndStart. It waits for card ceremonies and certain other views to clear, runs the
 * before-trigger, refreshes the display, then runs the after-trigger; a step with nothing to
 * refresh finishes at once. Next increments the text index and either refreshes again or calls
 * FinishStep, which re-blocks input (or lifts all blocks on a skip) and hands control to
 * TutorialManager. Next and FinishStep do nothing unless this view's currentTuto is
 * TutorialManager's current one. Public static fields keep lists, flags and counters at class
 * level rather than per view.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;

using Copper.Module.ViewManagerSystem;
using Copper.Utils;

using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Views;

using UnityEngine;
using UnityEngine.UI;

public partial class TutorialView : BaseView, IEventObserver
{
	// PRIVATE

	// Colors
	private readonly static Color ALPHA_TOTAL = new Color(0f, 0f, 0f, 0f);
	/// <summary>
	/// Black at half alpha, in contrast to ALPHA_TOTAL above, which is black with zero alpha.
	/// </summary>
	private readonly static Color ALPHA_GRAYED = new Color(0f, 0f, 0f, 0.5f);

	// Delimiters chars
	private readonly static char semicolon = ';';
	/// <summary>
	/// Separator characters; string_parentheses, string_tilde and string_slash below hold the same
	/// characters as strings.
	/// </summary>
	private readonly static char open_parentheses = '(';
	private readonly static char close_parentheses = ')';
	private readonly static char tilde = '~';
	private readonly static char slash = '/';

	// Delimiters strings
	private readonly static string generic__next = "generic__next";
	private readonly static string generic__gotit = "generic__gotit";

	// Strings
	private readonly static string string_ShowMainHUD = "ShowMainHUD";
	private readonly static string string_OpenEntranceInfoPanel = "OpenEntranceInfoPanel";
	private readonly static string string_SelectLastSuperNode = "SelectLastSuperNode";
	private readonly static string string_OpenChallengeTab = "OpenChallengeTab";
	private readonly static string string_FocusMerryGoRound = "FocusMerryGoRound";
	private readonly static string string_IfNotOwnNeededCards = "IfNotOwnNeededCards";
	private readonly static string string_parentheses = "(";
	private readonly static string string_tilde = "~";
	private readonly static string string_slash = "/";

	// Main
	private readonly static string ParkEditorHUDView_ConfirmButton = "ParkEditorHUDView_ConfirmButton";

	// Coaster
	private readonly static string CoasterBuilderHUDView_RemoveLastNode = "CoasterBuilderHUDView_RemoveLastNode";
	private readonly static string CoasterBuilderHUDView_RemoveNode = "CoasterBuilderHUDView_RemoveNode";
	private readonly static string CoasterBuilderHUDView_AddSpecialInsertButton = "CoasterBuilderHUDView_AddSpecialInsertButton";
	private readonly static string CoasterBuilderHUDView_RemoveSpecialInsertButton = "CoasterBuilderHUDView_RemoveSpecialInsertButton";
	private readonly static string CoasterBuilderHUDView_TestButton = "CoasterBuilderHUDView_TestButton";
	private readonly static string CoasterBuilderHUDView_ValidateButton = "CoasterBuilderHUDView_ValidateButton";
	private readonly static string CoasterBuilderHUDView_CoasterLength = "CoasterBuilderHUDView_CoasterLength";

	// Selection Menus
	private readonly static string SpecialInsertSelectionView_CloseButton = "SpecialInsertSelectionView_CloseButton";

	// Entertainer
	private readonly static string ParkTileMeshCombiner = "ParkTileMeshCombiner";
	private readonly static string Flat_MerryGoRound = "Flat_MerryGoRound";

	// Terraform Tool Selection
	private readonly static string TerraformToolSelectionHUDView_PathImage = "TerraformToolSelectionHUDView_PathImage";
	private readonly static string TerraformToolSelectionHUDView_GrassImage = "TerraformToolSelectionHUDView_GrassImage";
	private readonly static string TerraformToolSelectionHUDView_FenceImage = "TerraformToolSelectionHUDView_FenceImage";

	// Park Editor
	private readonly static string ParkEditorHUDView_CancelButton = "ParkEditorHUDView_CancelButton";
	private readonly static string ParkEditorHUDView_RotateButton = "ParkEditorHUDView_RotateButton";
	private readonly static string ParkEditorHUDView_PlaceMoreButton = "ParkEditorHUDView_PlaceMoreButton";
	private readonly static string ParkEditorHUDView_SellButton = "ParkEditorHUDView_SellButton";

	// Coaster Exit Button
	private readonly static string CoasterBuilderHUDView_ExitButton = "CoasterBuilderHUDView_ExitButton";

	// Out of Train
	private readonly static string InfoPanelBig_ColorButton = "InfoPanelBig_ColorButton";

	// Color Selection
	private readonly static string ColorVariationSelectionHUDView_CloseButton = "ColorVariationSelectionHUDView_CloseButton";
	private readonly static string CoinCollection = "CoinCollection";

	// Copper Entity
	private readonly static string string_CanUpgradeMerryGoRound = "CanUpgradeMerryGoRound";
	private readonly static string Utilities_Information = "Utilities_Information";
	private readonly static string ReceiveInfoBooth = "ReceiveInfoBooth";

	// Mechanism Broken
	private readonly static string Utilities_Maintenance = "Utilities_Maintenance";
	private readonly static string ReceiveMechaBooth = "ReceiveMechaBooth";

	// Broom Cleaner
	private readonly static string Utilities_Janitor = "Utilities_Janitor";
	private readonly static string ReceiveJanitorBooth = "ReceiveJanitorBooth";

	// PhotoBooth
	private readonly static string Utilities_PhotoBooth = "Utilities_PhotoBooth";

	// Collector
	private readonly static string Utilities_Collector = "Utilities_Collector";
	private readonly static string ReceiveCollector = "ReceiveCollector";

	private readonly static string ReceivePhotoBooth = "ReceivePhotoBooth";

	private readonly static string Utilities_Entertainer_Panda = "Utilities_Entertainer_Panda";
	private readonly static string ReceiveEntertainerBooth = "ReceiveEntertainerBooth";

	private readonly static string ReceiveColor = "ReceiveColor";

	private readonly static string Wooden_BYO = "Wooden_BYO";

	private readonly static string Pack_Tutorial_07 = "Pack_Tutorial_07";
	private readonly static string Pack_Tutorial_09 = "Pack_Tutorial_09";
	private readonly static string Pack_Tutorial_Color = "Pack_Tutorial_Color";
	private readonly static string Pack_Tutorial_Fair = "Pack_Tutorial_Fair";
	private readonly static string Pack_3_Colors = "Pack_3_Colors";

	// Drag Drop
	private readonly static string Drag = "Drag";
	private readonly static string Drop = "Drop";

	// Objects
	private readonly static string OverlayEverything = "/ViewCanvas/OverlayEverything";
	private readonly static string string_HandLeft = "MarkerLeft/HandLeft";
	private readonly static string string_MarkerLeft = "MarkerLeft";
	/// <summary>
	/// Paths that begin with '/' are full scene-hierarchy paths for GameObject.Find, starting at a
	/// root object; the '(Clone)' segment matches the name Unity gives an instantiated prefab.
	/// </summary>
	private readonly static string string_ExitModeButton = "/ViewCanvas/Main/CoasterBuilderHUDView(Clone)/HUDElements/CoasterEditHUD/Buttons Panel/Buttons/ExitModeButton";
	private readonly static string CompletionText = "/ViewCanvas/Main/CoasterBuilderHUDView(Clone)/HUDElements/CoasterEditHUD/TrackCompletionInfo/TextBar/CompletionText";
	private readonly static string ExitModeButton = "ExitModeButton";

	// Dialog
	private readonly static string Dialog2 = "/ViewCanvas/Dialog2";
	/// <summary>
	/// Root dialog containers. IsOtherDialogOver checks Dialog2 first and looks at Dialog only when
	/// Dialog2 has no children.
	/// </summary>
	private readonly static string Dialog = "/ViewCanvas/Dialog";

	// Game State
	private static readonly string string_GameStart = "GameStart";
	private static readonly string string_BrokenRide = "BrokenRide";

	// Cardulum
	private static readonly string string_OnEnoughTicketForPack = "OnEnoughTicketForPack";
	private static readonly string string_LevelUpForParkExpansion = "LevelUpForParkExpansion";
	private static readonly string string_LevelUpForCoaster = "LevelUpForCoaster";
	private static readonly string string_FinishOpenPack = "FinishOpenPack";
	private static readonly string HowToOpenAPack = "HowToOpenAPack";
	private static readonly string CardToGoldOnFlip = "CardToGoldOnFlip";
	private static readonly string CardToGoldOnRecap = "CardToGoldOnRecap";
	private static readonly string OpenLargeInfoPanel = "OpenLargeInfoPanel";


	// PUBLIC

	public bool IsOtherDialogOver()
	{
		// Reports whether another dialog or overlay sits above the tutorial. With a point of
		// interest on a partially blocked step, it returns true when the topmost non-empty dialog
		// container does not contain that point of interest. With no point of interest, it uses
		// ViewManager.IsOverlayOpen, except for the drag-special-insert trigger and sequences 35,
		// 36, 38, 39 and 201, which give false.
		bool ret = false;
		if (pointOfInterest != null && pointOfInterest.Length > 0 && pointOfInterest[0] != null)
		{
			// Only steps that block partially but not fully are checked here; any other step
			// leaves ret false.
			if (currentTuto.partialBlockPanel && !currentTuto.fullBlockPanel)
			{
				GameObject dialog2 = GameObject.Find(Dialog2);
				// Dialog2 takes precedence: if it has any children, Dialog is not consulted, even
				// when the point of interest lives under Dialog.
				if(dialog2.transform.childCount != 0)
				{
					// Example: with Dialog2 open and the point of interest inside it, ret stays
					// false; a point of interest outside Dialog2 gives true.
					if (!pointOfInterest[0].transform.IsChildOf(dialog2.transform))
					{
						ret = true;
					}
				}
				else
				{
					GameObject dialog1 = GameObject.Find(Dialog);
					if(dialog1.transform.childCount != 0)
					{
						if (!pointOfInterest[0].transform.IsChildOf(dialog1.transform))
						{
							ret = true;
						}
					}
				}
			}
		}
		else
		{
			if (currentTuto != null && currentTuto.triggerId != string_DragSpecialInsert && currentTuto.sequence != 35 && currentTuto.sequence != 36 && currentTuto.sequence != 38 && currentTuto.sequence != 39 && currentTuto.sequence != 201)
			{
				ret = ViewManager.Instance.IsOverlayOpen();
			}
		}
		return ret;
	}

	// PUBLIC
	public void NeedTap()
	{
		// Hooks the Button or Toggle found at the point of interest so that using it advances the
		// tutorial through NeedTapOnClick. If neither is found, nothing is hooked here.
		if (pointOfInterest != null && pointOfInterest.Length > 0 && pointOfInterest[0] != null)
		{
			// GetComponentInParent checks the point of interest itself first and then its
			// ancestors, so a child graphic of a button resolves to that button.
			needTapButton = pointOfInterest[0].GetComponentInParent<Button>();
			needTapToggle = pointOfInterest[0].GetComponentInParent<Toggle>();

			// Button Management
			if (needTapButton != null)
			{
				needTapButton.onClick.AddListener(() => { NeedTapOnClick(); });
			}

			// Toggle Management
			if (needTapToggle != null)
			{
				// The toggle's new value is passed on, but any change advances regardless of
				// whether it was switched on or off.
				needTapToggle.onValueChanged.AddListener((x) => { NeedTapOnClick(x); });
			}
		}
	}
	/// <summary>
	/// Called from the listeners added in NeedTap; z only matches the Toggle callback signature and
	/// is not read.
	/// </summary>
	public void NeedTapOnClick(bool z = true)
	{
		// Button Management
		if (needTapButton != null)
		{
			needTapButton.onClick.RemoveListener(() => { NeedTapOnClick(); });
		}

		// Toggle Management
		if (needTapToggle != null)
		{
			needTapToggle.onValueChanged.RemoveListener((x) => { NeedTapOnClick(x); });
		}
		Next();
	}
	public void NextButtonClick()
	{
		if (currentTuto != null)
		{
			this.Next();

			// These checks read currentTuto after Next has already run.
			if(currentTuto.sequence == 27 && currentTuto.step == 4)
			{
				EventSystem.Dispatch(GameStateEvent.DismissSelectionState);
			}

			// The click sound plays only when another step follows in the same sequence and no
			// sound effect is already playing. The last step stays silent here; TransitionOut
			// plays the close sound in that case.
			if(TutorialManager.GetTutorial(currentTuto.sequence, (currentTuto.step + 1)) != null)
			{
				if(!SoundManager.Instance.IsSoundFXPlaying())
				{
					SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.ButtonClick);
				}
			}
		}
	}
	public void Next()
	{
		if (this.currentTuto == null)
		{
			return;
		}
		// A view whose step no longer matches TutorialManager's current step ignores the call, so
		// a late tap or coroutine cannot advance a newer step.
		if (this.currentTuto != TutorialManager.Instance.currentTuto)
		{
			return;
		}
		// Progression du texte ici.
		this.currentTextIdx++;

		// The text index was just incremented. When CanRunRefresh allows it, the display is
		// refreshed for the new index; otherwise the step is finished.
		if (this.CanRunRefresh())
		{
			StartCoroutine(this.Refresh());
		}
		else
		{
			// Sinon on passe au step suivant.
			this.FinishStep();
		}
	}
	public void SkipButtonClick()
	{
		// Skipping is offered only on steps marked canSkip. The tutorial loses focus while the
		// confirmation dialog is up: confirming calls Skip, and closing calls CancelSkip, which
		// restores focus.
		if (currentTuto !=null && currentTuto.canSkip)
		{
			ViewLostFocus();
			GameDialog dialog = new GameDialog((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.GENERIC__SKIP_TITLE, new GameDialogCallback(Skip));
			dialog.closeButtonCallback = new GameDialogCallback(CancelSkip);
			ViewManager.Instance.AddView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.GENERIC__SKIP_TITLE, dialog);
		}
	}

	void CancelSkip(object data = null)
	{
		ViewGainedFocus();
	}
		
	public void Skip(object data)
	{
		// Skipping finishes with skip set, so every block is lifted before TutorialManager is
		// told.
		this.FinishStep(true);
	}
		
	/// <summary>
	/// Re-enables input dispatch, then yields one frame so it can be run as a coroutine.
	/// </summary>
	public IEnumerator EnableAllDispatch()
	{
		InputSystem.EnableAllDispatch();
		yield return null;
	}

	private void EnableEverything()
	{
		// Undoes every block the tutorial may have applied. The check uses Unity's overloaded
		// bool, so the coroutine stop, Reset and blocker hiding are skipped once this component is
		// destroyed. The button, input and scroll re-enabling below still runs.
		if (this)
		{
			StopAllCoroutines();
			Reset();
			FullBlocker.gameObject.SetActive(false);
		}
		EnableAllButtons();
		EnableCoasterButtons();
		InputSystem.EnableAllDispatch();

		if (scrollRectList != null)
		{
			for (int i = 0, len = scrollRectList.Count; i < len; i ++)
			{
				if (scrollRectList[i] != null)
				{
					ScrollRect scrollRect = scrollRectList[i];
					if (scrollRect != null)
					{
						scrollRect.enabled = true;
					}
				}
			}
			// The list is cleared after its scroll rects are re-enabled. When FinishStep runs the
			// same loop right after, it finds the list empty.
			scrollRectList.Clear();
		}
		EnableInteractableButtons(CoasterBuilderHUDView_AddSpecialInsertButton);
		TerraformToolSelectionView.CanBeClosed = true;
	}

	public void FinishStep(bool skip = false)
	{
		if (this.currentTuto == null)
		{
			return;
		}
		
		if (this.currentTuto != TutorialManager.Instance.currentTuto)
		{
			return;
		}

		// A skip lifts every block. A normal finish raises the blocker instead and then re-enables
		// dispatch, so dispatch ends enabled even when ApplyFullBlocker just disabled it.
		if (skip)
		{
			EnableEverything();
		}
		else
		{
			ApplyFullBlocker();
			InputSystem.EnableAllDispatch();
		}

		if (scrollRectList != null)
		{
			for (int i = 0, len = scrollRectList.Count; i < len; i ++)
			{
				if (scrollRectList[i] != null)
				{
					ScrollRect scrollRect = scrollRectList[i];
					if (scrollRect != null)
					{
						scrollRect.enabled = true;
					}
				}
			}
			scrollRectList.Clear();
		}
		// isInView is cleared before TutorialManager.FinishStep. If the view then closes,
		// TransitionOut takes its lighter branch and does not reset the tutorial manager's state.
		isInView = false;
		TutorialManager.Instance.FinishStep(skip);
	}

	public override void TransitionIn(ViewTransitionComplete onInComplete)
	{
		// TransitionOut reads this flag to tell a close in the middle of a step from a close after
		// a step finished. The view also starts listening for eventsToListen here.
		isInView = true;
		EventSystem.Register(this, this.eventsToListen);
		
		EventSystem.Dispatch(TutorialEvent.TutorialViewOpened);
		
		base.TransitionIn(onInComplete);
	}
		
	public override void TransitionOut(ViewTransitionComplete onOutComplete)
	{
		// Input handlers are removed first, so no pending tap can reach NextButtonClick during
		// teardown.
		if(isRegistered)
		{
			UnregisterInputEvents();
		}
		
		// Closing while still in view stops both coroutines and lifts all blocks. It also sets
		// TutorialManager's current sequence to 0 and its current step to null. Event listening is
		// undone only in this branch.
		if (isInView)
		{
			if (refreshCoroutine != null)
			{
				CoroutineRunner.StopCoroutine(refreshCoroutine);
				refreshCoroutine = null;
			}

			if (startStepCoroutine != null)
			{
				CoroutineRunner.StopCoroutine(startStepCoroutine);
				startStepCoroutine = null;
			}

			EnableEverything();
			TutorialManager.currentSequence = 0;
			TutorialManager.Instance.currentTuto = null;
			TutorialManager.RefreshMainHud();

			EventSystem.Unregister(this, this.eventsToListen);
		}
		else
		{
			// After a normal finish, only the blocks are lifted; the close sound plays when no
			// step follows in this sequence.
			EnableEverything();
			if (TutorialManager.GetTutorial(currentTuto.sequence, (currentTuto.step + 1)) == null)
			{
				SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose);
			}
		}
		EventSystem.Dispatch(TutorialEvent.TutorialViewClosed);

		base.TransitionOut(onOutComplete);
	}

	public override void OnBackButtonPressedAction()
	{
		base.OnBackButtonPressedAction();
		// The back button offers a skip only while the tutorial HUD is showing; WaitAndStart hides
		// it while other views are in front.
		if (!Hud.activeSelf)
		{
			return;
		}
		SkipButtonClick();
	}
	// PRIVATE

	private void ApplyFullBlocker()
	{
		// When panel is missing or destroyed, nothing is blocked.
		if (!panel)
		{
			return;
		}

		// At the start of the tutorial, buttons are disabled one by one instead of showing the
		// full blocker.
		if (TutorialManager.Instance.IsBeginning())
		{
			DisableAllButtons();
		}
		else
		{
			FullBlocker.gameObject.SetActive(true);
		}

		// Dispatch stays on for steps whose trigger id contains 'Drag' or 'Drop', so the gesture
		// can be performed. For any other step, or when there is no current step, dispatch is
		// switched off.
		if (currentTuto == null || (currentTuto != null && (!currentTuto.triggerId.Contains(TutorialView.Drag) && !currentTuto.triggerId.Contains(TutorialView.Drop))))
		{
			InputSystem.DisableAllDispatch();
		}
	}
	
	private void RegisterInputEvents()
	{
		// The one-parameter events are touch ends, taps and holds, and the two-parameter events
		// are drags. isRegistered records the subscription for the handlers and for TransitionOut.
		InputSystem.onScreenInput += OnAnyScreenInputHandlerOneParameter;
		InputSystem.onSingleTouchEnded += OnAnyScreenInputHandlerOneParameter;
		InputSystem.onUiSingleTouchEnded += OnAnyScreenInputHandlerOneParameter;
		InputSystem.onTap += OnAnyScreenInputHandlerOneParameter;
		InputSystem.onHoldEnded += OnAnyScreenInputHandlerOneParameter;
		InputSystem.onDrag += OnAnyScreenInputHandlerTwoParameters;
		InputSystem.onUiDrag += OnAnyScreenInputHandlerTwoParameters;
		isRegistered = true;
	}

	private void UnregisterInputEvents()
	{
		InputSystem.onScreenInput -= OnAnyScreenInputHandlerOneParameter;
		InputSystem.onSingleTouchEnded -= OnAnyScreenInputHandlerOneParameter;
		InputSystem.onUiSingleTouchEnded -= OnAnyScreenInputHandlerOneParameter;
		InputSystem.onTap -= OnAnyScreenInputHandlerOneParameter;
		InputSystem.onHoldEnded -= OnAnyScreenInputHandlerOneParameter;
		InputSystem.onDrag -= OnAnyScreenInputHandlerTwoParameters;
		InputSystem.onUiDrag -= OnAnyScreenInputHandlerTwoParameters;
		isRegistered = false;
	}

	private void OnAnyScreenInputHandlerOneParameter(Vector2 position)
	{
		if (TutorialManager.Instance.currentTuto != null)
		{
			// Any screen input advances only on steps without partial blocking. Either way, every
			// handler unsubscribes, so a single input advances at most once per registration.
			if (currentTuto != null && !currentTuto.partialBlockPanel && isRegistered)
			{
				NextButtonClick();
			}
		}
		UnregisterInputEvents();
	}

	private void OnAnyScreenInputHandlerTwoParameters(Vector2 position1, Vector2 position2)
	{
		// Same rule as the one-parameter handler, applied to drag events.
		if (TutorialManager.Instance.currentTuto != null)
		{
			if (currentTuto != null && !currentTuto.partialBlockPanel && isRegistered)
			{
				NextButtonClick();
			}
		}
		UnregisterInputEvents();
	}

	private IEnumerator ExecuteRegisterInputEventsAfterTime(float time)
	{
		// Subscription waits time seconds, so input before then is not seen by the handlers.
		yield return new WaitForSeconds(time);
		RegisterInputEvents();
	}

	// OVERRIDES

	public void HandleEvent(IComparable gameEvent, object data)
	{
		if (gameEvent is Evrivik.RCTM.L10N.LocalizationEvent)
		{
			Evrivik.RCTM.L10N.LocalizationEvent localizationEvent = (Evrivik.RCTM.L10N.LocalizationEvent)gameEvent;
			if (localizationEvent == Evrivik.RCTM.L10N.LocalizationEvent.LanguageChanged)
			{
				// On a language change, the line currently shown is fetched again in the new
				// language. The length check matters because Next can push currentTextIdx past the
				// last line.
				if (currentTuto != null && currentTuto.text.Length > this.currentTextIdx && TutoText)
				{
					TutoText.text = Localization.Instance.GetLocalizedString(currentTuto.text[this.currentTextIdx]);
				}
			}
		}
	}

	// COROUTINES

	// Clear all the necessary element on screen during the minigame About Heart Path
	private IEnumerator ClearScreenForHeartTuto()
	{
		// The Refresh enumerator is created here but runs only after the 0.2 second wait, and only
		// while the view, panel and game object still exist; otherwise FallBack runs. Either way,
		// the HUD clearing below continues.
		IEnumerator refreshCoroutine = Refresh();

		// To fix the time when the cone position is refreshing
		yield return new WaitForSeconds(0.2f);
		if (this)
		{
			if (panel && this.gameObject)
			{
				yield return CoroutineRunner.RunCoroutine(refreshCoroutine);
			}
			else
			{
				FallBack();
			}
		}
		else
		{
			FallBack();
		}

		// hide all fair windows for heart path tuto
		MainHUDView mainHud = ViewManager.Instance.AddView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.UI_MAIN_HUD, null) as MainHUDView;
		// AddView's result is cast with 'as', so a view of another type gives null and skips the
		// HUD clearing.
		if (mainHud)
		{
			// clear screen
			ScreenButtonController hudButtonController = mainHud.scrBtnCtrl;
			if (hudButtonController != null)
			{
				// The top buttons are hidden first; after a 0.1 second pause the remaining HUD
				// buttons are hidden.
				hudButtonController.RequestScreenButtonState(mainHud._topButtonsView, ScreenButtonState.FullHide);

				mainHud._topButtonsView.Hide();
				yield return new WaitForSeconds(0.1f);
			}
	
			hudButtonController.RequestScreenButtonState(mainHud._getCardsButtonView, ScreenButtonState.FullHide);
			hudButtonController.RequestScreenButtonState(mainHud._squad3Helper, ScreenButtonState.FullHide);
			hudButtonController.RequestScreenButtonState(mainHud._wishListButtonView, ScreenButtonState.FullHide);
			hudButtonController.RequestScreenButtonState(mainHud._mailButtonView, ScreenButtonState.FullHide);
			hudButtonController.RequestScreenButtonState(mainHud._recenterButtonView, ScreenButtonState.FullHide);
			hudButtonController.RequestScreenButtonState(mainHud._settingsButtonView, ScreenButtonState.FullHide);
		}

		// hide track manager for tuto
		TrackManager.Instance.ActivateOrDesactivateTrackView(false);

		// hide draggable card play arrow button
		GBDraggableCardGroupingView.CanDisplayPlayArrow = false;
	}

	private IEnumerator WaitAndStart()
	{
		// Waits 0.1 seconds, then every frame while CardInventory.ceremonyLock is set. After each
		// wait below, the view, panel and game object are checked, and if any is gone FallBack
		// runs and the coroutine stops.
		yield return waitFor0_1SecondsInstance;
		while (CardInventory.ceremonyLock)
		{
			yield return null;
		}

		if (!(this && panel && this.gameObject))
		{
			FallBack();
			yield break;
		}

		// The HUD stays hidden while any listed view is active, apart from the one sequence each
		// allows. For example, the main HUD holds back every sequence except 39, and a big info
		// card holds back every sequence except 201; the flavor text view holds back all
		// sequences. The loop re-checks every frame.
		while (ViewManager.Instance.IsActiveView (Evrivik.RCTM.GeneratedEnums.ViewEnum.UI_MAIN_HUD) && currentTuto.sequence != 39
			|| ViewManager.Instance.IsActiveView (Evrivik.RCTM.GeneratedEnums.ViewEnum.UI_DIALOG_LOADING_PARK) && currentTuto.sequence != 43
			|| ViewManager.Instance.IsActiveView (Evrivik.RCTM.GeneratedEnums.ViewEnum.TERRAFORM_and_SCENERY_USE_FOR_JUNK_AND_BIG_ALERTS) && currentTuto.sequence != 36
			|| ViewManager.Instance.IsActiveView (Evrivik.RCTM.GeneratedEnums.ViewEnum.PARK_CONTENT_PREVIEW_VIEW_LEVELUP) && currentTuto.sequence != 45
			|| ViewManager.Instance.IsActiveView (Evrivik.RCTM.GeneratedEnums.ViewEnum.GENERIC__FLAVOR_TEXTS__FLAVOR_TEXT_1) || (ViewManager.Instance.IsActiveView (Evrivik.RCTM.GeneratedEnums.ViewEnum.UI_DIALOG_INFO_CARD_BIG) && currentTuto.sequence != 201))
		{
			Hud.SetActive (false);
			yield return null;
			if (!(this && panel && this.gameObject))
			{
				FallBack ();
				yield break;
			}
		}

		// Once the way is clear, the HUD is shown, the main HUD refreshed and the step's
		// before-trigger run to completion.
		Hud.SetActive (true);
		TutorialManager.RefreshMainHud ();
		yield return CoroutineRunner.RunCoroutine (RunTriggerBefore ());

		if (!(this && panel && this.gameObject))
		{
			FallBack ();
			yield break;
		}

		// With something to refresh, Refresh and PostRefresh run, then the after-trigger once this
		// object is active in the hierarchy, and the step stays open for input. Without it, the
		// step finishes right after its after-trigger.
		if (CanRunRefresh())
		{
			refreshCoroutine = this.Refresh();
			yield return CoroutineRunner.RunCoroutine(refreshCoroutine);
			// A change of TutorialManager's current step during Refresh also aborts, so a stale
			// step never runs its post-refresh or trigger.
			if (!(this && panel && this.gameObject) || TutorialManager.Instance.currentTuto != currentTuto)
			{
				FallBack ();
				yield break;
			}
			this.PostRefresh();

			while (!gameObject.activeInHierarchy)
			{
				yield return null;
				if (!(this && panel && this.gameObject))
				{
					FallBack ();
					yield break;
				}
			}
			RunTriggerAfter ();
		}
		else
		{
			this.PostRefresh();

			while (!gameObject.activeInHierarchy)
			{
				yield return null;
				if (!(this && panel && this.gameObject))
				{
					FallBack ();
					yield break;
				}
			}
			RunTriggerAfter ();
			FinishStep();
		}
		// Set to null on normal completion; TransitionOut stops this coroutine only while the
		// field is not null.
		startStepCoroutine = null;
	}

	private static IEnumerator OpenChallengeTabCoroutine()
	{
		// Opens the mission view on tab index 1, or re-initializes it with that tab if it is
		// already active, so the command arrives either way.
		MissionView.MissionViewCommandObject command = new MissionView.MissionViewCommandObject() { type = MissionView.MissionViewCommand.Initialize, selectedTab = 1 };
		if (ViewManager.Instance.IsActiveView (Evrivik.RCTM.GeneratedEnums.ViewEnum.UI_MISSION_VIEW))
		{
			ViewManager.Instance.UpdateView (Evrivik.RCTM.GeneratedEnums.ViewEnum.UI_MISSION_VIEW, command);
		}
		else
		{
			ViewManager.Instance.AddView (Evrivik.RCTM.GeneratedEnums.ViewEnum.UI_MISSION_VIEW, command);
		}
		yield return null;
	}

	// SCROLL

	public static List<ScrollRect> scrollRectList = null;

	// COASTER

	public static ParkEntity coasterUnderConstruction = null;

	// COASTER EDIT

	// Buttons Lists
	public static List<Button> buttonsList = null;
	public static List<Toggle> togglesList = null;

	// ENTERTAINER

	public static ParkEntity selectedEntity = null;

	// COLOR

	public static bool FilterColorSelected = false;
	public static bool ColorChanged = false;

	// KIOSK COUNTERS

	public static int coasterChangeCounter = 0;
	/// <summary>
	/// Like every public static here, these belong to the class rather than to a view instance, so
	/// their values survive the view closing and reopening.
	/// </summary>
	public static int coasterChangeNodeAngle = 0;
	public static int coasterChangeNodeHeight = 0;
	
	// Main HUD Kiosk

	public static int coasterInsertMenu = 0;

	public static bool lastNodeSelected = false;

	// Validate Kiosk

	public static int coasterValidateCoaster = 0;

	// Test Kiosk

	public static int coasterTestCoaster = 0;

	// Validate Kiosk

	public static bool coasterTooLongCoaster = false;
	public static bool coasterTrackIsClosed = false;

	// Exit Coaster Track Kiosk

	public static int coasterExitCoaster = 0;

	private static ParkEntity currentParkEntity = null;

	private static GameObject cone = null;

	/// <summary>
	/// Set by NeedTap to the Button and Toggle found at the point of interest; NeedTapOnClick
	/// checks them before removing listeners.
	/// </summary>
	public static Button needTapButton = null;
	public static Toggle needTapToggle = null;

}
