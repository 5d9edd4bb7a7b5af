/*
 * Plays the level-up popup. UpdateView may pass the previous level, and Start launches the reveal
 * coroutine along with confetti and fireworks. The coroutine first resets the level text and hides
 * the unlock icons, then shows them one by one. Opening takes focus from the main HUD and closing
 * gives it back. The close button and the back button both remove the view and stop the effects.
 */
using System;
using System.Collections;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.MemoryManagement;
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.Player;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Database;
using System.Collections.Generic;

namespace Evrivik.RCTM.Views
{
	public class LevelUpView : BaseView
	{
		[SerializeField]
		private Text levelText;
		[SerializeField]
		private LevelBubble levelBubbleView;
		/// <summary>
		/// Zero means no previous level was passed, in which case the current account level is
		/// shown.
		/// </summary>
		[NonSerialized]
		public int prevPlayerLevel;

		public override void UpdateView (object data)
		{
			base.UpdateView (data);
			if (data != null && data is int) {
				prevPlayerLevel = (int)data;
			}
		}

		void Start ()
		{
			StartCoroutine (LevelUpCeremony ());
			CelebrationManager.celebrationFXManager.PlayConfetti ();
			CelebrationManager.celebrationFXManager.PlayFireworks ();
		}

		private void Reset ()
		{

			this.levelText.text = Account.Instance.PlayerLevel.ToString ();
			if (prevPlayerLevel != 0) {
				this.levelText.text = prevPlayerLevel.ToString ();
			}

			for (int i = 0; i < levelBubbleView.img.Length; i++) {
				Image imgUnlock = levelBubbleView.img [i].Icon;
				if (imgUnlock) {
					imgUnlock.gameObject.SetActive (false);
				}
			}
		}

		/// <summary>
		/// After a 0.2 s pause, the icons appear at 0.1 s intervals through one reused
		/// WaitForSeconds, so five icons finish about 0.7 s after start.
		/// </summary>
		IEnumerator LevelUpCeremony ()
		{
			Reset ();
			yield return new WaitForSeconds (0.2f);
			WaitForSeconds waitForSecondsInstance = new WaitForSeconds (0.1f);

			for (int i = 0; i < levelBubbleView.img.Length; i++) {
				Image imgUnlock = levelBubbleView.img [i].Icon;
				if (!imgUnlock.IsActive ())
					imgUnlock.gameObject.SetActive (true);

				yield return waitForSecondsInstance;
			}
		}

		public void CloseButtonUi ()
		{
			ViewManager.Instance.RemoveView (Evrivik.RCTM.GeneratedEnums.ViewEnum.LevelUpView);
			CelebrationManager.celebrationFXManager.StopFireworks ();
			CelebrationManager.celebrationFXManager.StopConfetti ();
		}

        public override void TransitionIn (ViewTransitionComplete onInComplete)
		{
			// The main HUD loses focus while the popup is up; TransitionOut gives it back.
			ViewManager.Instance.GetStayAliveView<MainHUDView> (Evrivik.RCTM.GeneratedEnums.ViewEnum.MainHUDView).ViewLostFocus ();
			SoundManager.Instance.PlaySoundFX (SoundManager.Instance.SoundBank.LevelUp);
			base.TransitionIn (onInComplete);
		}

		public override void TransitionOut (ViewTransitionComplete onOutComplete)
		{
			CelebrationManager.celebrationFXManager.StopFireworks ();
			MemoryCleaner.CleanMemory();
			ViewManager.Instance.GetStayAliveView<MainHUDView> (Evrivik.RCTM.GeneratedEnums.ViewEnum.MainHUDView).ViewGainedFocus ();
			SoundManager.Instance.PlaySoundFX (SoundManager.Instance.SoundBank.PopupClose);
			base.TransitionOut (onOutComplete);
		}

		public override void OnBackButtonPressedAction ()
		{
			base.OnBackButtonPressedAction ();
			// The back button closes through the same path as the close button.
			CloseButtonUi ();
		}
	}
}
