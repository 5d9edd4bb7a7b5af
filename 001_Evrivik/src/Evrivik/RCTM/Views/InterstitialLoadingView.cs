/*
 * Drives the loading screen: a progress bar fed through UpdateView, the player's id once PlayFab
 * connects, and a text line that shows either the current loading stage or rotating tips.
 * TransitionIn registers for LoadingEvents and dispatches ParkLoading. HandleEvent maps each stage
 * to a localized message, and the tips stage shuffles tip keys into shuffledList, which Update
 * advances every five seconds and the arrow buttons step through. A bool sent to UpdateView marks
 * visitor mode, which replaces those messages with a single waiting text. TransitionOut
 * unregisters and unloads the logo and background.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.GameState;

namespace Evrivik.RCTM.Views
{
	public class InterstitialLoadingView : BaseView, IEventObserver
	{
		private const string LOADING_MESSAGE_GAMEDATA_ID = "view__loading__expl__gamedata";
		private const string LOADING_MESSAGE_DOWLOAND_ASSETS_ID = "view__loading__expl__download_assets";
		private const string LOADING_MESSAGE_ACCOUNT_ID = "view__loading__expl__account";
		private const string LOADING_MESSAGE_SAVEGAME_ID = "view__loading__expl__savegame";
		private const string LOADING_MESSAGE_PREPARING_ID = "view__loading__expl__preparing";
		private const string LOADING_MESSAGE_PREPARING_HUB_ID = "view__loading__expl__preparing_hub";
		private const string LOADING_TIP_ID_PREFIX = "view__loading__tip_message_";
		private const string LOADING_MESSAGE_VISITING_ID = "view__visit_loading__wait";
	
		[SerializeField]
		private Text tipMessage;
		[SerializeField]
		private Slider loadingBar;
		[SerializeField]
		private Text buildNumber;
		[SerializeField]
		private Text playerId;
		[SerializeField]
		private Text playerIdLabel;
		[SerializeField]
		private RawImage logo;
		[SerializeField]
		private Image bg;
		[SerializeField]
		private GameObject arrows;
		/// <summary>
		/// True while loading someone else's park. Every UpdateView call clears it first, so only a
		/// bool payload of true sets it, and a later float payload clears it again.
		/// </summary>
		private bool visiting;
		/// <summary>
		/// Index in shuffledList of the tip on screen; ShowNextTip wraps it at both ends.
		/// </summary>
		private int currentTipIndex;
		private const float TimeBetweenTips = 5f;
		/// <summary>
		/// Starts at zero, so Update calls ShowNextTip every frame until tips exist. ShowNextTip
		/// returns early while the list is empty, and only a tip actually shown resets the timer to
		/// TimeBetweenTips.
		/// </summary>
		private float timeUntilNextTip;


		/// <summary>
		/// Working copy drained while shuffling; shuffledList receives the same tip keys in random
		/// order.
		/// </summary>
		private List<string> listToCheck = new List<string>();
		private List<string> shuffledList = new List<string>();

		public override void UpdateView(object data)
		{
			visiting = false;
			// A float of exactly 1 completes the bar; any other float is added as an increment,
			// e.g. 0.05 plus 0.3 leaves the bar at 0.35.
			if (data is float) {
				float f = (float)data;
				if (f == 1.0f) {
					SetLoadComplete();
				} else {
					AddToLoadedPercentage (f);
				}
			} else if (data is bool) {		// This is an ugly way to tell this screen that it is not the owner but a visitor.
				visiting = (bool)data;
			}
		}

		private void AddToLoadedPercentage(float percentage)
		{
			// Slider.normalizedValue is clamped to 0..1, so increments past the end leave the bar
			// full.
			loadingBar.normalizedValue += percentage;
		}

		private void SetLoadComplete()
		{
			loadingBar.normalizedValue = 1f;
		}
			
		void Awake()
		{
			// Starts at 5% so the bar is not empty before the first progress report arrives.
			loadingBar.normalizedValue = 0.05f;
			SetPlayerIdValue ();
			buildNumber.gameObject.SetActive(false);
		}

		public void Update()
		{
			// The id may not be available at Awake, so it is retried each frame while it is empty
			// or still PlayerBasicInfo.UnknownPlayerId.
			if (playerId.text.Length == 0 || playerId.text == PlayerBasicInfo.UnknownPlayerId) {
				SetPlayerIdValue ();
			}
			timeUntilNextTip -= Time.deltaTime;
			if (timeUntilNextTip < 0f) {
				ShowNextTip ();
			}
		}

		private void SetPlayerIdValue()
		{
			// When PlayFab is not connected the id is blanked and both the id and its label are
			// hidden.
			string uidToShow = SocialPlatformsManager.Instance.IsPlayfabConnected() ? SocialPlatformsManager.Instance.PlayerBasicInfo.PlayfabId : string.Empty;
			playerId.text = uidToShow;
			playerId.gameObject.SetActive (uidToShow != string.Empty);
			playerIdLabel.gameObject.SetActive (uidToShow != string.Empty);
		}
			
		public override void TransitionIn(ViewTransitionComplete onInComplete) 
		{
			// The arrows stay hidden until a tip list has been shuffled.
			arrows.SetActive (false);
			if (visiting) {
				tipMessage.text = Localization.Instance.GetLocalizedString (LOADING_MESSAGE_VISITING_ID);
			}
			// Registering before dispatching ParkLoading lets this view receive LoadingEvents
			// raised from that point on.
			EventSystem.Register(this, typeof(LoadingEvents));
			EventSystem.Dispatch (GameStateEvent.ParkLoading);
			base.TransitionIn(onInComplete);
		}

		public override void TransitionOut(ViewTransitionComplete onOutComplete)
		{
			// Releases the logo texture and background sprite; the Unregister call matches the
			// Register in TransitionIn.
			Resources.UnloadAsset (logo.texture);
			Resources.UnloadAsset (bg.sprite);
			EventSystem.Unregister(this, typeof(LoadingEvents));
			base.TransitionOut(onOutComplete);
		}

		public void HandleEvent(IComparable gameEvent, object data)
		{
			if (gameEvent is LoadingEvents) {
				// In visitor mode every LoadingEvents value shows the same waiting text, and the
				// text is made visible in both branches.
				if (!visiting) {
					switch ((LoadingEvents)gameEvent) {
					case LoadingEvents.GameDataChecking:
						tipMessage.text = Localization.Instance.GetLocalizedString (LOADING_MESSAGE_GAMEDATA_ID);
						break;
					case LoadingEvents.GameAssetsDownloading:
						tipMessage.text = Localization.Instance.GetLocalizedString (LOADING_MESSAGE_DOWLOAND_ASSETS_ID);
						break;
					case LoadingEvents.AccountLoading:
						tipMessage.text = Localization.Instance.GetLocalizedString (LOADING_MESSAGE_ACCOUNT_ID);
						break;
					case LoadingEvents.SaveGameLoading:
						tipMessage.text = Localization.Instance.GetLocalizedString (LOADING_MESSAGE_SAVEGAME_ID);
						break;
					case LoadingEvents.PreparingPark:
						tipMessage.text = Localization.Instance.GetLocalizedString (LOADING_MESSAGE_PREPARING_ID);
						break;
					case LoadingEvents.PreparingParkHub:
						tipMessage.text = Localization.Instance.GetLocalizedString (LOADING_MESSAGE_PREPARING_HUB_ID);
						break;
					// Any stage not listed here, as well as ShouldShowTips, starts the tip
					// rotation.
					default:
					case LoadingEvents.ShouldShowTips:
						RandomizeLoadingMessageTip ();
						break;
					}
				} else {
					tipMessage.text = Localization.Instance.GetLocalizedString (LOADING_MESSAGE_VISITING_ID);
				}
				tipMessage.gameObject.SetActive (true);
			}
		}

		/// <summary>
		/// Bound to the arrow buttons; both do nothing until tips have been shuffled.
		/// </summary>
		public void UI_MoveNext() {
			ShowNextTip ();
		}

		public void UI_MovePrevious() {
			ShowNextTip (true);
		}

		/// <summary>
		/// Shuffles by repeatedly drawing a random remaining entry and moving it to shuffledList:
		/// with three tips the draws come from three, then two, then one remaining entry.
		/// </summary>
		private void RandomizeLoadingMessageTip() {
			if (visiting) {
				return;
			}
			listToCheck.Clear ();
			shuffledList.Clear ();
			listToCheck = LoadingTipsDatabase.GetTipListByLevel();
			int count = listToCheck.Count;
			for (int i = 0; i < count; i++) {
				int iRandomNumber = RandomNumberGenerator.Instance.Range(0, listToCheck.Count);
				shuffledList.Add (listToCheck [iRandomNumber]);
				listToCheck.RemoveAt (iRandomNumber);
			}
			arrows.SetActive (true);
			ShowNextTip ();
		}

		/// <summary>
		/// Steps one tip forward or back with wraparound: with four tips, forward from index 3 goes
		/// to 0 and backward from 0 goes to 3. Button presses also restart the five-second timer.
		/// </summary>
		private void ShowNextTip(bool goBackwards = false) {
			if (shuffledList == null || shuffledList.Count == 0) {
				return;
			}

			if (goBackwards) {
				currentTipIndex--;
			} else {
				currentTipIndex++;
			}

			if (!goBackwards && currentTipIndex >= shuffledList.Count) {
				currentTipIndex = 0;
			} else if (goBackwards && currentTipIndex < 0) {
				currentTipIndex = shuffledList.Count - 1;
			}
			tipMessage.text = Localization.Instance.GetLocalizedString(shuffledList[currentTipIndex]);
			timeUntilNextTip = TimeBetweenTips;
		}
	}
}
