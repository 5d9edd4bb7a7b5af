/*
 * Popup that customizes one coaster park entity. UpdateView stores a ParkEntity and shows its
 * name. Its buttons lead into coaster builder mode, into the blueprint selection view, or to a
 * confirmation dialog that dispatches a track-deletion event for the stored entity. Opening takes
 * focus from the persistent main HUD and closing gives it back, unless one of the two state flags
 * shows the view is being left for the builder or for blueprints; in those cases the HUD is
 * re-added with a different update command.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.Data;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Utils;

namespace Evrivik.RCTM.Views
{
	public class CoasterCustomizeView : BaseView
	{
		// Data
		private static readonly string DELETE_COASTER_TRACKS_MESSAGE_ID = "view__delete_track__popup__message";
		/// <summary>
		/// Both IDs are localization keys that are resolved through Localization when the dialog is
		/// built, not text shown as-is.
		/// </summary>
		private static readonly string DELETE_COASTER_TRACKS_TITLE_ID = "view__delete_track__popup__title";

		// Widgets
		[SerializeField] private Text parkEntityNameText;
		[SerializeField] private GameObject blueprintButton;

		/// <summary>
		/// Set only by UpdateView, and passed on by the delete and blueprint actions, so it is null
		/// if they run before a ParkEntity arrives.
		/// </summary>
		private ParkEntity coasterEntity;

		// State Flags
		private bool isEnteringCoasterBuilder = false;
		protected bool isEnteringBlueprints = false;

		public override void TransitionIn(ViewTransitionComplete onInComplete)
		{
			ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView).ViewLostFocus();
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);
			// The blueprints button is hidden while a scenario is playing.
			this.blueprintButton.SetActive(!SystemManager.IsPlayingScenario());
			base.TransitionIn(onInComplete);
		}

		public override void TransitionOut(ViewTransitionComplete onOutComplete)
		{
			// Both flags are set before this view is removed on the way to the builder or
			// blueprints, where the HUD is replaced, so handing focus back to the old HUD is
			// skipped.
			if(!isEnteringCoasterBuilder && !isEnteringBlueprints)
			{
				ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView).ViewGainedFocus();
			}
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose);
			base.TransitionOut(onOutComplete);
		}

		public override void OnBackButtonPressedCallBack()
		{
			base.OnBackButtonPressedCallBack();
			CloseView();
		}

		public override void UpdateView(object data)
		{
			// Data of any other type goes to the base implementation.
			if(data is ParkEntity)
			{
				this.coasterEntity = (ParkEntity) data;
				this.parkEntityNameText.text = coasterEntity.ParkEntityName;
			}
			else
			{
				base.UpdateView(data);
			}
		}

		public void UI_CoasterBuilderButton()
		{
			CoroutineRunner.RunCoroutine(DoEnterCoasterBuilderMode());
		}

		private IEnumerator DoEnterCoasterBuilderMode()
		{
			// Set before RemoveAllViews so that, if the removal runs this view's TransitionOut,
			// the HUD focus restore is skipped.
			isEnteringCoasterBuilder = true;
			ViewManager viewManager = ViewManager.Instance;
			viewManager.RemoveAllViews(false);

			viewManager.AddView(ViewEnum.CoasterBuilderDummyView, null);
			viewManager.AddView(ViewEnum.MainHUDView, MainHUDView.UpdateViewCommand.ChangeToEmptyView);

			// Yielding null defers the dispatch to the coroutine's next step, so the views added
			// above get a frame to set up before listeners react to the builder-enter event.
			yield return null;

			EventSystem.Dispatch(ParkEditorEvent.CoasterBuilderEnter, null);
		}

		public void UI_DeleteCoasterTracksButton()
		{
			Localization localization = Localization.Instance;

			GameDialog deleteCoasterDialog = new GameDialog(localization.GetLocalizedString(DELETE_COASTER_TRACKS_MESSAGE_ID));
			deleteCoasterDialog.title = localization.GetLocalizedString(DELETE_COASTER_TRACKS_TITLE_ID);
			deleteCoasterDialog.acceptButtonString = localization.GetLocalizedString(ParkConstants.LocalizationKeyYes);
			// Deletion runs only through this accept callback, which sends the stored
			// coasterEntity with the event.
			deleteCoasterDialog.acceptButtonCallback = DoDeleteCoasterTracks;
			deleteCoasterDialog.closeButtonEnabled = true;

			ViewManager.Instance.AddView(ViewEnum.GameDialog, deleteCoasterDialog);
		}

		private void DoDeleteCoasterTracks(object data = null)
		{
			EventSystem.Dispatch(ParkEditorEvent.CoasterTrackDeleted, coasterEntity);
		}

		public void UI_GoToBlueprintView()
		{
			this.isEnteringBlueprints = true;
			ViewManager viewManager = ViewManager.Instance;
			viewManager.RemoveView(ViewEnum.CoasterCustomizeView, null, false);
			viewManager.RemoveView(ViewEnum.MainHUDView, null, false);
			viewManager.AddView(ViewEnum.BlueprintsSelectionView, this.coasterEntity);
			viewManager.AddView(ViewEnum.MainHUDView, MainHUDView.UpdateViewCommand.ChangeToOnlyInfoUIView);
			// Resets the static change flag on BlueprintsSelectionView each time it is opened from
			// here.
			BlueprintsSelectionView.hasMadeAChange = false;
		}

		private void CloseView()
		{
			ViewManager.Instance.RemoveView(ViewEnum.CoasterCustomizeView, null);
		}
	}
}
