#define IRONSOURCE

using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.ApplicationState;
using Evrivik.RCTM.Debugging;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RewardVideosBehaviour : MonoBehaviour, IEventObserver
{
#if IRONSOURCE

    private static readonly string GenericOk = "generic__ok";

    private static readonly string ironsource__popup__title = "ironsource__popup__title";
    private static readonly string ironsource__popup__message = "ironsource__popup__message";

    public static readonly string videoAdWidget = "widgetName";
    private static readonly string videoAdNetwork = "videoAdNetwork";
    private static readonly string videoAdSource = "VideoAdIronSource";
    private static readonly string videoAdFeature = "videoAdFeature";
    private static readonly string videoAdTicketsAmount = "videoAdTicketsAmount";
    private static readonly string videoAdPlayerLevel = "videoAdPlayerLevel";
    private static readonly string videoAdParkContext = "videoAdParkContext";
    private static readonly string videoAdNetworkError = "videoAdNetworkError";
    private static readonly string videoAdErrorType = "videoAdErrorType";
    private static readonly string videoAdErrorValue = "Video Error";

    private static readonly string iOSAppId = "IOS_APP_KEY_PLACEHOLDER";
    private static readonly string AndroidAppId = "ANDROID_APP_KEY_PLACEHOLDER";

    private static readonly string IronSourcePrefabName = "IronSourceEventsPrefab";

    private static readonly string RewardVideoPlacementName = "RewardVideo";

    private static readonly string MarketingVideoPlacementName = "MarketingVideo";

    private static readonly string BillboardVideoPlacementName = "BillboardVideo";

    private static readonly string FireworksShowVideoPlacementName = "HeartVideo";

    private static readonly string OfferwallPlacementName = "OfferWall";

    RewardVideosManager.RewardVideoType currentVideoType;

    private static readonly string CreditsKey = "credits";

    private bool canRewardPlayer;
    private bool lastVideoRequestSucceeded = true;
    private bool shouldShowRewardPopup = true;

    public Action<RewardVideosManager.RewardVideoType> OnRewardVideoCompleted = videoType => { };

    private RewardVideosManager.RewardVideoType previousVideoType;
    public RewardVideosManager.RewardVideoType PreviousVideoType { get { return this.previousVideoType; } }

    private bool canPlayVideo;

    private bool canShowOfferwall;

    private int rewardAmount;

    private static bool isParkEntered = false;

    private bool isTestMode;

    private bool videoStarted;

    private IEnumerator timeoutChecker;

    private static WaitForSeconds videoAdTimeout = new WaitForSeconds(10f);

    public bool LastVideoRequestSucceeded { get { return this.lastVideoRequestSucceeded; } }

    private string UserId()
    {
        return SocialPlatformsManager.Instance.PlayerBasicInfo.PlayfabId;
    }

    // Use this for initialization
    void Awake()
    {
        EventSystem.Register(this, typeof(ApplicationStateEvent), typeof(GameStateEvent));

        GameObject go = Resources.Load(IronSourcePrefabName) as GameObject;

        if (go != null)
        {
            Instantiate(go);
        }
    }
    
    void Start()
    {
        IronSource.Agent.setUserId(UserId());

        IronSourceConfig.Instance.setClientSideCallbacks(true);

        IronSource.Agent.init(Application.platform == RuntimePlatform.IPhonePlayer ? iOSAppId : AndroidAppId);

        IronSource.Agent.validateIntegration();

        // Rewarded Video
        IronSourceEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
        IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
        IronSourceEvents.onRewardedVideoAdStartedEvent += RewardedVideoAdStartedEvent;
        IronSourceEvents.onRewardedVideoAdEndedEvent += RewardedVideoAdEndedEvent;
        IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
        IronSourceEvents.onRewardedVideoAdShowFailedEvent += RewardedVideoAdShowFailedEvent;
        IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += RewardedVideoAvailabilityChangedEvent;

        // Offerwall
        IronSourceEvents.onOfferwallClosedEvent += OfferwallClosedEvent;
        IronSourceEvents.onOfferwallOpenedEvent += OfferwallOpenedEvent;
        IronSourceEvents.onOfferwallShowFailedEvent += OfferwallShowFailedEvent;
        IronSourceEvents.onOfferwallAdCreditedEvent += OfferwallAdCreditedEvent;
        IronSourceEvents.onGetOfferwallCreditsFailedEvent += GetOfferwallCreditsFailedEvent;
        IronSourceEvents.onOfferwallAvailableEvent += OfferwallAvailableEvent;
    }


    private void OnDestroy()
    {
        // Rewarded Video
        IronSourceEvents.onRewardedVideoAdOpenedEvent -= RewardedVideoAdOpenedEvent;
        IronSourceEvents.onRewardedVideoAdClosedEvent -= RewardedVideoAdClosedEvent;
        IronSourceEvents.onRewardedVideoAdStartedEvent -= RewardedVideoAdStartedEvent;
        IronSourceEvents.onRewardedVideoAdEndedEvent -= RewardedVideoAdEndedEvent;
        IronSourceEvents.onRewardedVideoAdRewardedEvent -= RewardedVideoAdRewardedEvent;
        IronSourceEvents.onRewardedVideoAdShowFailedEvent -= RewardedVideoAdShowFailedEvent;
        IronSourceEvents.onRewardedVideoAvailabilityChangedEvent -= RewardedVideoAvailabilityChangedEvent;

        // Offerwall
        IronSourceEvents.onOfferwallClosedEvent -= OfferwallClosedEvent;
        IronSourceEvents.onOfferwallOpenedEvent -= OfferwallOpenedEvent;
        IronSourceEvents.onOfferwallShowFailedEvent -= OfferwallShowFailedEvent;
        IronSourceEvents.onOfferwallAdCreditedEvent -= OfferwallAdCreditedEvent;
        IronSourceEvents.onGetOfferwallCreditsFailedEvent -= GetOfferwallCreditsFailedEvent;
        IronSourceEvents.onOfferwallAvailableEvent -= OfferwallAvailableEvent;

        EventSystem.Unregister(this, typeof(ApplicationStateEvent), typeof(GameStateEvent));
    }


    public bool CanPlayVideos()
    {
        if (!this.canPlayVideo)
        {
            this.canPlayVideo = IronSource.Agent.isRewardedVideoAvailable();
        }
        
        return this.canPlayVideo;
    }
    

    public void ShowVideo(RewardVideosManager.RewardVideoType videoType)
    {
        this.videoStarted = false;

        if (this.timeoutChecker != null)
        {
            CoroutineRunner.StopCoroutine(this.timeoutChecker);
        }

        this.timeoutChecker = this.RemoveLoadingIfVideoAdHangs();

        CoroutineRunner.RunCoroutine(this.timeoutChecker);
        
	    IronSource.Agent.showRewardedVideo(RewardVideoPlacementName);

        this.currentVideoType = videoType;

        if (this.currentVideoType != this.previousVideoType)
        {
            this.lastVideoRequestSucceeded = true;
        }
    }

    private IEnumerator RemoveLoadingIfVideoAdHangs()
    {
        yield return RewardVideosBehaviour.videoAdTimeout;

        if (!this.videoStarted)
        {            
            Copper.Module.ViewManagerSystem.ViewManager.Instance.RemoveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.LoadingCircle);
        }
    }

    public void ShowOfferWall()
    {
        if (this.canShowOfferwall)
        {
            EventSystem.Dispatch(UIEvent.VideoAdPlacementEntered);
            IronSource.Agent.showOfferwall(OfferwallPlacementName);
        }
    }

    public void HandleEvent(IComparable gameEvent, object data)
    {
        if (gameEvent is ApplicationStateEvent)
        {
            if ((ApplicationStateEvent)gameEvent == ApplicationStateEvent.ApplicationResumed)
            {
                if (isParkEntered)
                {
                    IronSource.Agent.getOfferwallCredits();
                }

                IronSource.Agent.onApplicationPause(false);
            }
            else if ((ApplicationStateEvent)gameEvent == ApplicationStateEvent.ApplicationMinimized)
            {
                IronSource.Agent.onApplicationPause(true);
            }
        }
        else if (gameEvent is GameStateEvent)
        {
            switch ((GameStateEvent)gameEvent)
            {
                case GameStateEvent.ParkEntered:
                    isParkEntered = true;
                    IronSource.Agent.getOfferwallCredits();

                    if (!CanPlayVideos())
                    {
                        AnalyticsWrapper.SendEvent(AnalyticsConstants.NoVideoAdAvailableEventName, new Dictionary<string, object>()
                                                { { videoAdWidget,   RewardVideosManager.RewardVideoType.FreePack.ToString() } });

                    }
                    break;

                case GameStateEvent.ParkExited:
                    isParkEntered = false;
                    break;
            }
        }
    }

    void RewardedVideoAdOpenedEvent()
    {
        this.videoStarted = true;
        EventSystem.Dispatch(UIEvent.VideoAdPlacementEntered);
        this.canRewardPlayer = false;
    }

    void RewardedVideoAdClosedEvent()
    {
        EventSystem.Dispatch(UIEvent.VideoAdPlacementExited);

        if (this.canRewardPlayer)
        {
            this.RewardPlayer();
        }
        else
        {
            this.canRewardPlayer = true;
        }

        if (this.currentVideoType != RewardVideosManager.RewardVideoType.None)
        {
            this.lastVideoRequestSucceeded = true;
            this.previousVideoType = this.currentVideoType;
        }
		
        // A reward that the network sends after the close still needs the video's type.
        if (!this.canRewardPlayer)
        {
            this.currentVideoType = RewardVideosManager.RewardVideoType.None;
        }

        Copper.Module.ViewManagerSystem.ViewManager.Instance.RemoveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.LoadingCircle);
        ConnectionManager.ResetLoadingOverlay();
    }
    
    private void RewardPlayer()
    {
        if (this.currentVideoType != RewardVideosManager.RewardVideoType.None)
        {
            int ticketAmount = 0;
            if (this.currentVideoType == RewardVideosManager.RewardVideoType.Billboard)
            {
                ticketAmount = LandmarksManager.Instance.TicketBillboardData.ticketGain;
            }

            AnalyticsWrapper.SendEvent(AnalyticsConstants.VideoAdSeenEventName, new Dictionary<string, object>()
            {
                { videoAdNetwork, videoAdSource},
                { videoAdFeature, this.currentVideoType.ToString() },
                { videoAdTicketsAmount, ticketAmount },
                { videoAdPlayerLevel, Account.Instance.PlayerLevel },
                { videoAdParkContext, SystemManager.Instance.CurrentGameStatus.ToString() }
            });
        }

        if (this.OnRewardVideoCompleted != null)
        {
            this.OnRewardVideoCompleted(this.currentVideoType);
        }

        this.canRewardPlayer = false;

        // Finally sending also an AppsFlyer Event trackking that a video was seen
        AnalyticsWrapper.SendAppsFlyerEvent(AnalyticsConstants.VideoAdSeenEventName, new Dictionary<string, string>
        {
            { "videoAdFeature", this.currentVideoType.ToString() }
        });
    }

    void RewardedVideoAvailabilityChangedEvent(bool available)
    {
        this.canPlayVideo = available;
    }

    void RewardedVideoAdStartedEvent()
    {
        this.videoStarted = true;
    }

    void RewardedVideoAdEndedEvent()
    { 
    }

    void RewardedVideoAdRewardedEvent(IronSourcePlacement placement)
    {
        if (this.canRewardPlayer)
        {
            this.RewardPlayer();
        }
        else
        {
            this.canRewardPlayer = true;
        }
    }

    void RewardedVideoAdShowFailedEvent(IronSourceError error)
    {
        Copper.Module.ViewManagerSystem.ViewManager.Instance.RemoveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.LoadingCircle);
		
        if (this.lastVideoRequestSucceeded && this.currentVideoType != this.previousVideoType)
        {
            AnalyticsWrapper.SendEvent(AnalyticsConstants.VideoAdErrorEventName, new Dictionary<string, object>()
            {
                { videoAdNetworkError, videoAdSource},
                { videoAdFeature, this.currentVideoType.ToString() },
                { videoAdPlayerLevel, Account.Instance.PlayerLevel },
                { videoAdErrorType, videoAdErrorValue }
            });
            this.lastVideoRequestSucceeded = false;
        }

        if (this.currentVideoType != RewardVideosManager.RewardVideoType.None)
        {
            this.previousVideoType = this.currentVideoType;
        }
        
        this.currentVideoType = RewardVideosManager.RewardVideoType.None;
    }

    void OfferwallAvailableEvent(bool canShowOfferwall) 
    {
        this.canShowOfferwall = canShowOfferwall;
    }

    void OfferwallOpenedEvent() 
    {
        this.shouldShowRewardPopup = false;
    }

    void OfferwallShowFailedEvent(IronSourceError error)
    {
        this.shouldShowRewardPopup = true;

        Copper.Module.ViewManagerSystem.ViewManager.Instance.RemoveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.LoadingCircle);

        EventSystem.Dispatch(UIEvent.VideoAdPlacementExited);
    }

    void OfferwallAdCreditedEvent(Dictionary<string, object> dict)
    {
        string credits = string.Empty;
        int rewAmount = 0;

        object result;

        if (dict.TryGetValue(CreditsKey, out result))
        {
            credits = (string)result;
        }
        if (int.TryParse(credits, out rewAmount))
        {
            rewardAmount += rewAmount;

            if (rewAmount > 0)
            {
                Wallet.Instance.AddHardCurrency(rewAmount, true, true);
                AnalyticsWrapper.SendEvent(AnalyticsConstants.PurchaseEventName, new Dictionary<string, object>()
                {
                    {"purchaseProductID",     "IronSource" },
                    {"purchaseCurrency",      "Ticket(s)" },
                    {"purchasePrice",         (float)rewAmount },
                    {"purchasePlayerLevel",   Account.Instance.PlayerLevel },
                    {"purchaseParkContext",   SystemManager.Instance.CurrentGameStatus.ToString()}
                });
            }

            if (this.shouldShowRewardPopup && rewardAmount > 0)
            {
                GameDialog popup = new GameDialog(string.Format(Localization.Instance.GetLocalizedString(ironsource__popup__message), rewardAmount));
                popup.title = Localization.Instance.GetLocalizedString(ironsource__popup__title);
                popup.closeButtonEnabled = false;
                popup.acceptButtonString = Localization.Instance.GetLocalizedString(GenericOk);

                Copper.Module.ViewManagerSystem.ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.GameDialog, popup);

                rewardAmount = 0;
            }
        }
    }

    void GetOfferwallCreditsFailedEvent(IronSourceError error) 
    {
    }

    void OfferwallClosedEvent()
    {
        this.shouldShowRewardPopup = true;
        IronSource.Agent.getOfferwallCredits();

        Copper.Module.ViewManagerSystem.ViewManager.Instance.RemoveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.LoadingCircle);

        EventSystem.Dispatch(UIEvent.VideoAdPlacementExited);
    }
#endif // IRONSOURCE
}
