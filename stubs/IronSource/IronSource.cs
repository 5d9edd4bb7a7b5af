// Stand-in for the IronSource ads SDK (rewarded videos, offer wall): no ad is ever available, and the offer wall opens with no offer on it and closes; each answer comes through the IronSourceEvents callbacks on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public class IronSourceError
{
}

public class IronSourcePlacement
{
}

public class IronSourceConfig
{
    static readonly IronSourceConfig instance = new IronSourceConfig();

    public static IronSourceConfig Instance { get { return instance; } }

    public void setClientSideCallbacks(bool status) { }
}

public class IronSource
{
    static readonly IronSource agent = new IronSource();
    static readonly IronSourceError noFill = new IronSourceError();

    public static IronSource Agent { get { return agent; } }

    public void setUserId(string userId) { }

    /// <summary>
    /// Ignores the app key, unlike the IronSource SDK, which starts up with it; this stub only
    /// queues fixed answers: no rewarded video, offer wall available.
    /// </summary>
    public void init(string appKey)
    {
        IronSourceEvents.Post(() => IronSourceEvents.RaiseRewardedVideoAvailability(false));
        IronSourceEvents.Post(() => IronSourceEvents.RaiseOfferwallAvailable(true));
    }

    /// <summary>
    /// Empty here; the IronSource SDK logs an integration check.
    /// </summary>
    public void validateIntegration() { }

    public void onApplicationPause(bool isPaused) { }

    /// <summary>
    /// Always false in this stub; the IronSource SDK answers whether a rewarded video has loaded.
    /// </summary>
    public bool isRewardedVideoAvailable() { return false; }

    /// <summary>
    /// Plays nothing in this stub and always queues a show failure; the IronSource SDK shows the
    /// ad.
    /// </summary>
    public void showRewardedVideo(string placementName)
    {
        IronSourceEvents.Post(() => IronSourceEvents.RaiseRewardedVideoShowFailed(noFill));
    }

    // The offer wall opens with no offer on it, and the player closes it: no credits come of it.
    public void showOfferwall(string placementName)
    {
        IronSourceEvents.Post(IronSourceEvents.RaiseOfferwallOpened);
        IronSourceEvents.Post(IronSourceEvents.RaiseOfferwallClosed);
    }

    public void getOfferwallCredits()
    {
        IronSourceEvents.Post(() => IronSourceEvents.RaiseGetOfferwallCreditsFailed(noFill));
    }
}

// Delivers the SDK's answers on the frame loop, as the SDK does, so that listeners added after a call still hear it.
public class IronSourceEvents : MonoBehaviour
{
    static readonly Queue<Action> queue = new Queue<Action>();
    static IronSourceEvents runner;

    public static event Action onRewardedVideoAdOpenedEvent;
    public static event Action onRewardedVideoAdClosedEvent;
    public static event Action onRewardedVideoAdStartedEvent;
    public static event Action onRewardedVideoAdEndedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;
    public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
    public static event Action onOfferwallClosedEvent;
    public static event Action onOfferwallOpenedEvent;
    public static event Action<IronSourceError> onOfferwallShowFailedEvent;
    public static event Action<Dictionary<string, object>> onOfferwallAdCreditedEvent;
    public static event Action<IronSourceError> onGetOfferwallCreditsFailedEvent;
    public static event Action<bool> onOfferwallAvailableEvent;

    internal static void Post(Action answer)
    {
        queue.Enqueue(answer);
        if (runner == null)
        {
            var go = new GameObject("IronSourceEvents");
            DontDestroyOnLoad(go);
            runner = go.AddComponent<IronSourceEvents>();
        }
    }

    void Update()
    {
        while (queue.Count > 0) queue.Dequeue()();
    }

    internal static void RaiseRewardedVideoAvailability(bool available)
    {
        if (onRewardedVideoAvailabilityChangedEvent != null) onRewardedVideoAvailabilityChangedEvent(available);
    }

    internal static void RaiseRewardedVideoShowFailed(IronSourceError error)
    {
        if (onRewardedVideoAdShowFailedEvent != null) onRewardedVideoAdShowFailedEvent(error);
    }

    internal static void RaiseOfferwallAvailable(bool available)
    {
        if (onOfferwallAvailableEvent != null) onOfferwallAvailableEvent(available);
    }

    internal static void RaiseOfferwallOpened()
    {
        if (onOfferwallOpenedEvent != null) onOfferwallOpenedEvent();
    }

    internal static void RaiseOfferwallClosed()
    {
        if (onOfferwallClosedEvent != null) onOfferwallClosedEvent();
    }

    internal static void RaiseGetOfferwallCreditsFailed(IronSourceError error)
    {
        if (onGetOfferwallCreditsFailedEvent != null) onGetOfferwallCreditsFailedEvent(error);
    }
}
