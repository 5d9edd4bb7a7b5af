using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Views;
using System.Collections.Generic;

/// <summary>
/// Controller for push notifications configuration dialog.
/// </summary>
public class PushNotificationsPopupView : BaseView
{
    public override void TransitionIn(ViewTransitionComplete onInComplete)
    {
        // Flags mark the popup as showing and rescheduled; the accept and close paths clear the
        // reschedule flag, later leaves it set.
        PlayerNotificationPopupManager.Instance.IsShowingPushNotPopup = true;
        Account.Instance.HasRescheduledNotifPopup = true;

        base.TransitionIn(onInComplete);
    }

    public override void TransitionOut(ViewTransitionComplete onOutComplete)
    {
        var viewManager = ViewManager.Instance;
        // On leaving, the gameplay overlays hidden for this modal are added back before the
        // showing flag is cleared.
        viewManager.AddView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.INT_MainHUD);
        viewManager.AddView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.INT_ActivityIndicator);
        viewManager.AddView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.MainHUDView);

        MemoryCleaner.CleanMemory();

        PlayerNotificationPopupManager.Instance.IsShowingPushNotPopup = false;

        base.TransitionOut(onOutComplete);
    }

    public override void OnBackButtonPressedCallBack()
    {
        base.OnBackButtonPressedCallBack();
        // Back counts as Later, so it is reported as Later and the popup can return.
        UI_LaterButton();
    }

    #region Callbacks

    /// <summary>
    /// Shows native push notification permission dialog to the player.
    /// </summary>
    public void UI_AcceptButton()
    {
        NotificationsManager.Instance.SetNotificationPermissions();
        
		// Accepting clears the reschedule flag so the popup is not shown again.
		Account.Instance.HasRescheduledNotifPopup = false;
        
		AnalyticsWrapper.SendEvent(AnalyticsConstants.PushNotePopupEventName, new Dictionary<string, object>
        {
            { "pNPopupAnswer", "Accept" }
        });

        ViewManager.Instance.RemoveView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.MOD_PushNotificationsPopup);
    }

    /// <summary>
    /// Displays again the push notification popup the next time the player opens the game or returns from
    /// the background state.
    /// </summary>
    public void UI_LaterButton()
    {
        AnalyticsWrapper.SendEvent(AnalyticsConstants.PushNotePopupEventName, new Dictionary<string, object>
        {
            { "pNPopupAnswer", "Later" }
        });
        ViewManager.Instance.RemoveView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.MOD_PushNotificationsPopup);
    }

    /// <summary>
    /// Attempts to disable in-game notifications, and displays again the push notification popup the next time
    /// the player opens the game or returns from the background state.
    /// </summary>
    public void UI_Close()
    {
        // Closing records a dismissal and clears the reschedule flag, and is reported as "No".
        Account.Instance.HasDismissedNotifications = true;
        Account.Instance.HasRescheduledNotifPopup = false;

        AnalyticsWrapper.SendEvent(AnalyticsConstants.PushNotePopupEventName, new Dictionary<string, object>
        {
            { "pNPopupAnswer", "No" }
        });

        ViewManager.Instance.RemoveView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.MOD_PushNotificationsPopup);
    }

    #endregion
}
