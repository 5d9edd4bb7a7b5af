/*
 * Popup asking the player to connect Facebook. Accepting toggles the connection when it is not
 * already connected and logs an "Accept" analytics answer. Closing or pressing back logs "No" if
 * the player is still unconnected. Both paths end by cleaning memory and removing the popup
 * through ViewManager.
 */
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Social;

namespace Evrivik.RCTM.Views
{
	public class ConnectToFacebookPopupView : BaseView
	{

		public override void TransitionIn(ViewTransitionComplete onInComplete)
		{
			base.TransitionIn(onInComplete);
		}

		public override void OnBackButtonPressedCallBack()
		{
			base.OnBackButtonPressedCallBack();
			UI_CloseView();
		}

		public void UI_ConnectToFacebook()
		{
			SocialPlatformsManager socialPlatformsManager = SocialPlatformsManager.Instance;
			if (!socialPlatformsManager.IsFacebookConnected())
			{
				socialPlatformsManager.ToggleFacebookConnectionStatus();
				AnalyticsWrapper.SendEvent(AnalyticsConstants.UserAcceptFacebookEventName, new Dictionary<string, object>{ {"fBConnectAnswer", "Accept"} });
			}
			// Calls the private CloseView directly, so the accept path never sends the "No"
			// answer.
			this.CloseView();
		}

		public void UI_CloseView()
		{
			if (!SocialPlatformsManager.Instance.IsFacebookConnected())
			{
				AnalyticsWrapper.SendEvent(AnalyticsConstants.UserAcceptFacebookEventName, new Dictionary<string, object>{ {"fBConnectAnswer", "No"} });
			}
			this.CloseView();
		}

		private void CloseView()
		{
			MemoryCleaner.CleanMemory();
			ViewManager.Instance.RemoveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.ConnectToFacebookPopupView, null);
		}
	}
}
