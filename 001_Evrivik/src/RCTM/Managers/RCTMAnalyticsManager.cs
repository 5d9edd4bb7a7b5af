using Evrivik.RCTM.Analytic;

namespace RCTM.Managers
{
	/// <summary>
	/// Game analytics events sent from the managers, through AnalyticsWrapper.
	/// </summary>
	public class RCTMAnalyticsManager
	{
		private static RCTMAnalyticsManager instance;

		public static RCTMAnalyticsManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new RCTMAnalyticsManager();
				}
				return instance;
			}
		}

		/// <summary>
		/// The push notifications popup is about to ask the player; the answer is sent by the popup.
		/// </summary>
		public void SendPNotesRequest()
		{
			AnalyticsWrapper.SendEvent(AnalyticsConstants.PushNotePopupEventName);
		}
	}
}
