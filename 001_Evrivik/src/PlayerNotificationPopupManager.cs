/*
 * Decides which popups and tutorial checks follow a level-up, and holds them back until the screen
 * is free. Initialize loads the stored rate-popup dismissal and last build version from
 * PlayerPrefs, compares the build, then subscribes to game-state and UI events. HandleEvent tracks
 * the card-opening and normal-game-state flags, and on level events it starts coroutines through
 * CoroutineRunner. Those coroutines wait on these flags and on the open views before adding a view
 * or sending a tutorial event. The static need-show flags mark pending popups, so the other
 * coroutines hold back while one of them waits.
 */
using System;
using System.Collections;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Views;
using RCTM.Managers;
using UnityEngine;

public class PlayerNotificationPopupManager : IEventObserver
{
    static PlayerNotificationPopupManager instance = null;

    const int levelToReachForPushNotificationsPopup = 6;
    const int levelToReachForRatePopup = 10;
    const int levelToReachForConnectToFbPopup = 14;
    
    const string RatePopupPref = "HasDismissedRatePopup";
    const string PreviousBuildVersionPref = "PreviousBuildVersion";
    const string DefaultBuildVersion = "0.0";

    /// <summary>
    /// Set by the pack, recap and upgrade start events and cleared by their end events; every popup
    /// coroutine waits while it is true. As an instance field it goes back to false when Dispose
    /// lets a new instance be built.
    /// </summary>
    bool cardOpeningOngoing = false;
    bool hasDismissedRatePopup = false;

    string previousBuildVersion;

    const string WeeklyChallengeAnnouncement = "CC";   // the type of the coaster challenge's announcement

    /// <summary>
    /// These flags are static, so they outlive Dispose. Each is set while its coroutine waits and
    /// cleared once it acts, and CanStartTuto treats any pending one as a blocker. The first two
    /// are public, and clearing either from outside makes its coroutine finish without acting.
    /// </summary>
    public static bool needCheckForNextTutorial = false;
    public static bool needShowChallengePopup = false;
    static bool needShowPushNotificationsPopup = false;
    static bool needShowRateTheAppPopup = false;
    static bool needShowConnectToFacebookPopup = false;

    /// <summary>
    /// Kept across level events to choose between the push-notification and rate popups; it starts
    /// at None, so the first push check passes its first condition.
    /// </summary>
    PopupType lastPopupShown = PopupType.None;

    public static PlayerNotificationPopupManager Instance
    {
        get
        {
            if(instance == null)
            {
                instance = new PlayerNotificationPopupManager();
            }
            return instance;
        }
    }

    public bool IsShowingPushNotPopup
    {
        get;
        set;
    }

    public bool IsShowingRatePopup
    {
        get;
        set;
    }

    public bool HasDismissedRatePopup
    {
        get
        {
            return hasDismissedRatePopup;
        }
        set
        {
            hasDismissedRatePopup = value;
            // Written to PlayerPrefs at once, whereas SetSettingsFromPrefs only reads the stored
            // values into the fields.
            PlayerPrefs.SetInt(RatePopupPref, hasDismissedRatePopup ? 1 : 0);
        }
    }

    public string PreviousBuildVersion
    {
        get
        {
            return previousBuildVersion;
        }
        set
        {
            previousBuildVersion = value;
            PlayerPrefs.SetString(PreviousBuildVersionPref, previousBuildVersion);
        }
    }

    public void Initialize()
    {
        NotificationsManager.Instance.Initialize();

        // Must run before the version check: previousBuildVersion is null until loaded, and new
        // Version(null) throws ArgumentNullException.
        SetSettingsFromPrefs();
        CheckApplicationVersion(Application.version, previousBuildVersion);

        EventSystem.Register(this, typeof(GameStateEvent));
        EventSystem.Register(this, typeof(UIEvent));
    }

    public void Dispose()
    {
        EventSystem.Unregister(this, typeof(GameStateEvent));
        EventSystem.Unregister(this, typeof(UIEvent));

        // With the singleton cleared, the next Instance access creates a fresh, unregistered
        // manager that needs Initialize again.
        instance = null;
    }

    public void SetSettingsFromPrefs()
    {
        hasDismissedRatePopup = PlayerPrefs.GetInt(RatePopupPref, 0) == 0 ? false : true;
        previousBuildVersion = PlayerPrefs.GetString(PreviousBuildVersionPref, DefaultBuildVersion);
    }

    public void HandleEvent(IComparable gameEvent, object data)
    {
        if (gameEvent is GameStateEvent && (GameStateEvent)gameEvent != GameStateEvent.CheckParkEntitiesConnections)
        {
            // CheckParkEntitiesConnections is skipped so it leaves the flag alone; any other
            // game-state event sets it true only if that event is NormalGameState.
            CelebrationManager.IsInNormalGameState = (GameStateEvent)gameEvent == GameStateEvent.NormalGameState;
        }


        if (gameEvent is UIEvent)
        {
            switch ((UIEvent)gameEvent)
            {
                case UIEvent.OpenPackPressed:
                case UIEvent.PurchaseRecapStarted:
                case UIEvent.GiftRecapStarted:
                case UIEvent.CardUpgradePressed:
                    cardOpeningOngoing = true;
                    break;
                case UIEvent.OpenPackEnded:
                case UIEvent.PurchaseRecapEnded:
                case UIEvent.CardUpgradeEnded:
                    cardOpeningOngoing = false;
                    break;
                case UIEvent.AddLevelEvent:
                case UIEvent.SetLevelEvent:
                    // Data that is not an int counts as 0 levels added.
                    int addedAmount = 0;
                    if (data is int)
                    {
                        addedAmount = (int) data;
                    }
                    CelebrationManager.PlayLevelUpCelebration(addedAmount);

                    int playerLevel = Account.Instance.PlayerLevel; //leveled up to

                    // The else-if chain starts at most one popup per level event. The Facebook
                    // popup and the first rate popup fire only at exactly their levels; any other
                    // level from 6 up, or level 14 with Facebook already connected, falls into the
                    // push-notification rules.
                    if (playerLevel == levelToReachForConnectToFbPopup && !SocialPlatformsManager.Instance.IsFacebookConnected())
                    {
                        CoroutineRunner.RunCoroutine(DoShowConnectToFacebookPopup());
                    }
                    else if (playerLevel == levelToReachForRatePopup && !IsShowingRatePopup)
                    {
                        CoroutineRunner.RunCoroutine(DoShowRateTheAppPopup());
                    }
                    else if (playerLevel >= levelToReachForPushNotificationsPopup)
                    {
                        // The push popup needs HasRescheduledNotifPopup set, no push popup
                        // showing, and either a different last popup or a dismissed rate popup.
                        // Example: at level 12 with HasRescheduledNotifPopup false, no rate popup
                        // showing and none dismissed, this test and the next fail, so the rate
                        // popup is offered again.
                        if ((lastPopupShown != PopupType.PushNotes || hasDismissedRatePopup) && Account.Instance.HasRescheduledNotifPopup && !IsShowingPushNotPopup)
                        {
                            StartShowingPushNotificationsPopup();
                        }
                        else if (lastPopupShown == PopupType.RateApp && Account.Instance.HasRescheduledNotifPopup)
                        {
                            // nothing should happen, this is run in case the user presses yes in the rate popup and is redirected to
                            // appstore. In that case, when returning to the game, we don't want to show the PNotes popup. As a convention
                            // we set the HasRescheduleNotifPopup to true, so when the player is at pn lvl, we remove this property, while, when when the player
                            // is at rt lvl, we check if the property is false, in order not to show the PNotes popup )

                            // just make sure the the PN popup doesn't appear
                        }
                        else if (playerLevel > levelToReachForRatePopup && !IsShowingRatePopup && !hasDismissedRatePopup)
                        {
                            CoroutineRunner.RunCoroutine(DoShowRateTheAppPopup());
                        }
                    }
                    // remove tutorial lock
                    CoroutineRunner.RunCoroutine(DoCheckForNextTutorial());
                    break;
                case UIEvent.StartNewChallenge:
                    CoroutineRunner.RunCoroutine(DoShowChallengePopup());
                    break;
            }
        }
    }

    /// <summary>
    /// True only when none of these holds: a celebration, a card opening, a pending popup or
    /// challenge, any listed modal or animation view being active, an open overlay, a rank fetch, a
    /// tutorial sequence, or the game being outside its normal state.
    /// </summary>
    public bool CanStartTuto() {
        return !(CelebrationManager.levelUpCeremonyOngoing ||
                 cardOpeningOngoing ||
                 needShowPushNotificationsPopup ||
                 needShowRateTheAppPopup ||
                 needShowConnectToFacebookPopup ||
                 needShowChallengePopup ||
                 ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.ModalEnlargedPark) ||
                 ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.ModalPushNotifications) ||
                 ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.FBConnect) ||
                 ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.ModalRateTheApp) ||
                 ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.ModalLeaderboardDetail) ||
                 LeaderboardsManager.Instance.IsRetrievingPlayerRankData ||
                 ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.NoteTimePreviewView) ||
                 ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.TimeTravelView) ||
                 TutorialManager.Instance.IsInSequence ||
                 !CelebrationManager.IsInNormalGameState ||
                 ViewManager.Instance.IsOverlayOpen() ||
                 ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.CelebrationGameStateView) ||
                 ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.ModalAnnouncementView) ||
                 ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.CardObtainedView) ||
                 ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.OpenPackAnimView));
    }

    /// <summary>
    /// The static flag makes repeat calls return at once while a check is pending. The loop needs
    /// three frames in a row in which CanStartTuto is true, because each blocked frame resets the
    /// count. For example, blocked, clear, clear, blocked, clear, clear, clear ends only after the
    /// last three. If the flag is cleared from outside, the inner wait stops and nothing is
    /// dispatched.
    /// </summary>
    public IEnumerator DoCheckForNextTutorial() {
        // run tutorial checks
        if(needCheckForNextTutorial == false) {
            needCheckForNextTutorial = true;
            int framesSkipped = 0;
            while(framesSkipped < 3) {
                while(needCheckForNextTutorial == true && !CanStartTuto()) {
                    framesSkipped = 0;
                    yield return null;
                }
                yield return null;
                framesSkipped++;
            }
            if(needCheckForNextTutorial == true) {
                // Check if we have tutorials to be unlocked currently
                EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, "FinishPlayerLevelUp");
                TutorialView.CheckLevelUpForCoaster();
				TutorialView.CheckLevelUpForParkExpansion();
                needCheckForNextTutorial = false;
            }
        }
    }

    public IEnumerator DoShowChallengePopup()
    {
        // Same pattern as the tutorial check, but two clear frames in a row are enough. Its
        // blocker list omits the challenge flag itself and the celebration, announcement,
        // card-obtained and pack-animation views that CanStartTuto checks.
        if (needShowChallengePopup == false)
        {
            needShowChallengePopup = true;
            int framesSkipped = 0;
            while (needShowChallengePopup == true && framesSkipped < 2)
            {
                if (needShowChallengePopup == true &&
                   (CelebrationManager.levelUpCeremonyOngoing || 
                    cardOpeningOngoing ||
                    needShowPushNotificationsPopup ||
                    needShowRateTheAppPopup ||
                    needShowConnectToFacebookPopup ||
                    ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.ModalEnlargedPark) ||
                    ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.ModalEnlargedPark) || //make sure its im the park and not shop and others
                    ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.ModalPushNotifications) ||
                    ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.FBConnect) ||
                    ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.ModalRateTheApp) ||
                    ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.ModalLeaderboardDetail) ||
                    LeaderboardsManager.Instance.IsRetrievingPlayerRankData ||
                    ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.NoteTimePreviewView) ||
                    ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.TimeTravelView) ||
                    TutorialManager.Instance.IsInSequence ||
                    !CelebrationManager.IsInNormalGameState ||
                    ViewManager.Instance.IsOverlayOpen()))
                {
                    framesSkipped = 0;
                    yield return null;
                    continue;
                }
                yield return null;
                framesSkipped++;
            }
            if (needShowChallengePopup == true)
            {
                // The HUD is cleared before the coaster challenge announcement, and the challenge
                // flag is reset only afterwards, so CanStartTuto keeps blocking until then.
                MainHUDView.ClearScreen();
                AnnouncementManager.Instance.ShowAnnouncement(WeeklyChallengeAnnouncement, false);
                needShowChallengePopup = false;
            }
        }
    }

    void StartShowingPushNotificationsPopup()
    {
        // The editor and iPhone show the in-game modal. Android skips it, sets the notification
        // permissions directly and clears HasRescheduledNotifPopup, and other platforms do
        // nothing.
        if (Application.isEditor || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            CoroutineRunner.RunCoroutine(DoShowPushNotificationsPopup());
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            NotificationsManager.Instance.SetNotificationPermissions();
            Account.Instance.HasRescheduledNotifPopup = false;
        }
    }

    IEnumerator DoShowPushNotificationsPopup()
    {
        // The flag and lastPopupShown are set before the wait, so tutorials and the challenge hold
        // off and the next level event sees this as the last popup. The wait covers only the
        // celebration and card opening, not other views.
        needShowPushNotificationsPopup = true;
        lastPopupShown = PopupType.PushNotes;
        while (CelebrationManager.levelUpCeremonyOngoing || cardOpeningOngoing)
        {
            yield return null;
        }
        MainHUDView.ClearScreen();
        RCTMAnalyticsManager.Instance.SendPNotesRequest();
        ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.ModalPushNotifications);
        // Cleared once the view is added; from then on CanStartTuto blocks on the active
        // ModalPushNotifications view instead.
        needShowPushNotificationsPopup = false;
    }

    IEnumerator DoShowRateTheAppPopup()
    {
        needShowRateTheAppPopup = true;
        lastPopupShown = PopupType.RateApp;
        while (CelebrationManager.levelUpCeremonyOngoing || cardOpeningOngoing)
        {
            yield return null;
        }       

        // Unlike the push popup, the HUD is not cleared before this view is added.
        ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.ModalRateTheApp);
        needShowRateTheAppPopup = false;
    }

    IEnumerator DoShowConnectToFacebookPopup()
    {
        needShowConnectToFacebookPopup = true;
        lastPopupShown = PopupType.ConnectFb;
        while (CelebrationManager.levelUpCeremonyOngoing || cardOpeningOngoing)
        {
            yield return null;
        }
        ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.FBConnect);
        needShowConnectToFacebookPopup = false;
    }

    void CheckApplicationVersion(string applicationVersion, string previousVersion)
    {
        // System.Version parses two to four dot-separated numbers and throws on other text.
        // Example: on first run the previous version is the default 0.0, so app version 1.2
        // compares greater, the dismissal is reset and 1.2 is stored. An equal or lower version
        // changes nothing.
        Version currentVersion = new Version(applicationVersion);
        Version pastVersion = new Version(previousVersion);

        bool buildIsUpdated = currentVersion.CompareTo(pastVersion) > 0;

        if (buildIsUpdated)
        {
            HasDismissedRatePopup = false;
            PreviousBuildVersion = applicationVersion;
        }
    }

    /// <summary>
    /// None is the last value and the starting value of lastPopupShown.
    /// </summary>
    enum PopupType
    {
        PushNotes = 0,
        ConnectFb = 1,
        RateApp = 2,
        None = 3
    }
}
