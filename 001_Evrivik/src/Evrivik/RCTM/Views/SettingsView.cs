using UnityEngine;
using UnityEngine.UI;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Sound;

namespace Evrivik.RCTM.Views
{
	/// <summary>
	/// The settings view, opened from the main HUD: the language, sound effects, music, push
	/// notes and the social connections. Each toggle's handler gets the toggle's new state and
	/// sets the game to it, so showing the current state on a toggle changes nothing.
	/// </summary>
	public class SettingsView : BaseView
	{
		[SerializeField]
		private Toggle soundToggle;
		[SerializeField]
		private Toggle musicToggle;
		[SerializeField]
		private Toggle notificationsToggle;
		[SerializeField]
		private Toggle facebookToggle;
		[SerializeField]
		private Toggle gamingNetworkToggle;

		//############################################################################################################
		//### VIEW METHODS

		public override void TransitionIn(ViewTransitionComplete onInComplete)
		{
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuOpen);

			// A connection change finishes after its dialogs and sign-in, so the toggles are shown
			// again when it is done.
			SocialEventManager.OnFacebookAuthenticated += OnSocialConnectionChanged;
			SocialEventManager.OnGamingCenterAuthenticated += OnSocialConnectionChanged;

			RefreshToggles();

			base.TransitionIn(onInComplete);
		}

		public override void TransitionOut(ViewTransitionComplete onOutComplete)
		{
			SocialEventManager.OnFacebookAuthenticated -= OnSocialConnectionChanged;
			SocialEventManager.OnGamingCenterAuthenticated -= OnSocialConnectionChanged;

			MemoryCleaner.CleanMemory();

			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuClose);

			base.TransitionOut(onOutComplete);
		}

		public override void OnBackButtonPressedCallBack()
		{
			base.OnBackButtonPressedCallBack();
			UI_CloseView();
		}

		private void RefreshToggles()
		{
			SocialPlatformsManager socialPlatformsManager = SocialPlatformsManager.Instance;

			soundToggle.isOn = !SoundManager.Instance.IsSfxMuted;
			musicToggle.isOn = !SoundManager.Instance.IsMusicMuted;
			notificationsToggle.isOn = !Account.Instance.HasDismissedNotifications;
			facebookToggle.isOn = socialPlatformsManager.IsFacebookConnected();
			gamingNetworkToggle.isOn = socialPlatformsManager.IsGamingNetworkConnected();
		}

		private void OnSocialConnectionChanged(bool isConnected)
		{
			RefreshToggles();
		}

		//####################################################################################################################
		//### UI CALLBACK

		public void UI_CloseView()
		{
			ViewManager.Instance.RemoveView(viewID);
		}

		/// <summary>
		/// The language buttons pass a Localization.Language value. The texts change once the
		/// language's table is loaded (LocalizationEvent.LanguageChanged).
		/// </summary>
		public void UI_SelectLanguage(int language)
		{
			CoroutineRunner.RunCoroutine(Localization.Instance.ChangeLanguage((Localization.Language)language));
		}

		public void UI_SoundToggle(bool isOn)
		{
			SoundManager.Instance.IsSfxMuted = !isOn;
		}

		public void UI_MusicToggle(bool isOn)
		{
			SoundManager.Instance.IsMusicMuted = !isOn;
		}

		/// <summary>
		/// Turning the push notes on asks the device's permission, as the push notes popup's
		/// accept does; turning them off is the popup's dismissal.
		/// </summary>
		public void UI_NotificationsToggle(bool isOn)
		{
			Account.Instance.HasDismissedNotifications = !isOn;

			if (isOn)
			{
				NotificationsManager.Instance.SetNotificationPermissions();
			}
		}

		/// <summary>
		/// The connection is toggled only when the toggle's state differs from it, and not while
		/// an earlier change is still in progress.
		/// </summary>
		public void UI_FacebookToggle(bool isOn)
		{
			SocialPlatformsManager socialPlatformsManager = SocialPlatformsManager.Instance;

			if (socialPlatformsManager.CanManageFacebookConnection && isOn != socialPlatformsManager.IsFacebookConnected())
			{
				socialPlatformsManager.ToggleFacebookConnectionStatus();
			}
		}

		public void UI_GamingNetworkToggle(bool isOn)
		{
			SocialPlatformsManager socialPlatformsManager = SocialPlatformsManager.Instance;

			if (isOn != socialPlatformsManager.IsGamingNetworkConnected())
			{
				socialPlatformsManager.ToggleGamingNetworkConnectionStatus();
			}
		}
	}
}
