/*
 * Drives the world-space marker above the billboard landmark. It picks a watch-video state or a
 * cooldown state from LandmarksManager, switches the matching bubbles, and counts down the
 * cooldown text. Initialize reads the ticket reward and wait time, places the marker, and sets the
 * marker state before base initialization. Opening the landmark bubble hides the video bubble, and
 * closing it brings the video bubble back only in the watch-video state. Tapping the video bubble
 * plays a reward video, or, when none can play, shows a localized popup and logs an analytics
 * event.
 */
using System.Collections.Generic;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using UnityEngine;
using UnityEngine.UI;
using Copper.Module.ViewManagerSystem;

public class BillboardIconMarker : LandmarkIconMarker
{
    /// <summary>
    /// Localization key for the popup shown when no reward video is available.
    /// </summary>
    private static readonly string NoVideoAd = "tapjoy__out_of_inventory__message";

    /// <summary>
    /// Which bubble set the marker shows; None hides every bubble.
    /// </summary>
    public enum BillboardMarker
    {
        None,
        CanWatchVideo,
        OnCooldown
    }

    [SerializeField]
    private Button videoBubble;
    [SerializeField]
    private RectTransform landmarkBubble;
    [SerializeField]
    private RectTransform watchBubble;
    [SerializeField]
    private RectTransform cooldownBubble;

    [Space]
    [SerializeField]
    private Text ticketText;
    [SerializeField]
    private Text cooldownText;

    private BillboardMarker currentMarker;
    private TicketBillboardData ticketBillboardData;
    /// <summary>
    /// Full cooldown length, kept so the cooldown text can be reset; stays null if no billboard
    /// data was found.
    /// </summary>
    private System.TimeSpan? deltaStaticDuration;
    /// <summary>
    /// Unity time after which Update may refresh the countdown text again.
    /// </summary>
    private float nextTime;

    /// <summary>
    /// Fallback marker position, used when no billboard spawnpoint is found.
    /// </summary>
    private readonly Vector3 BillboardGameObjectPosition = new Vector3(143f, 47f, -355f);

    public override void Initialize(LandmarksIconMarkerManager.LandmarksMarker type)
    {
        ticketBillboardData = LandmarkDatabase.GetTicketBillboardData();
        if (ticketBillboardData != null)
        {
            ticketText.text = ticketBillboardData.ticketGain.ToString();
            // waitingTimer is multiplied by 60 and passed as minutes, so a waitingTimer of 2
            // becomes 120 minutes, which the next line shows as seconds.
            deltaStaticDuration = TimeManager.ConvertMinutesToTimeSpan(ticketBillboardData.waitingTimer * 60f);
            cooldownText.text = Localization.Instance.StringFormatSeconds(deltaStaticDuration.Value.TotalSeconds);
        }

        Vector3 result = LandmarksIconMarkerManager.FindSpawnpoint(LandmarksIconMarkerManager.LandmarksMarker.Billboard);
        // A zero vector from FindSpawnpoint is treated as no spawnpoint found.
        if (result != Vector3.zero)
        {
            iconMarkerPosition = result;
        }
        else
        {
            iconMarkerPosition = BillboardGameObjectPosition;
        }

        // Setting the marker state can turn the video bubble on, so RefreshVideoBubble runs after
        // it and hides that bubble again if the landmark bubble is already open.
        UpdateIconMakerToUse();
        RefreshVideoBubble();

        // Only the landmark and video bubbles are listed as possibly visible; the array is filled
        // before base.Initialize runs.
        possibleVisibleBubbles = new GameObject[2];
        possibleVisibleBubbles[0] = landmarkBubble.gameObject;
        possibleVisibleBubbles[1] = videoBubble.gameObject;

        base.Initialize(type);
    }

    // OnFixUpdate kan ikke bruke her fordi den må kjøre med Unity.Time og ikke TimeManager.Time.
    private void Update()
    {
        if (SystemManager.IsVisitingFriendPark() || ParkEditor.GetCurrentParkState() != ParkEditor.ParkState.RegularMode)
        {
            return;
        }
        
        // Refreshes at most once per second of Unity time while the billboard is on cooldown; a
        // null or non-positive remaining time leaves the last text in place.
        if (LandmarksManager.Instance.IsBillboardOnCooldown && Time.time >= nextTime && cooldownText != null)
        {
            System.TimeSpan? time = LandmarksManager.Instance.GetBillboardCooldowTime();
            if (time != null)
            {
                if (time.Value.TotalMinutes > 0)
                {
                    cooldownText.text = Localization.Instance.StringFormatSeconds(time.Value.TotalSeconds);
                }
            }
            nextTime = Time.time + 1;
        }
    }

    public override void OpenLandmarkBubble()
    {
        if (!landmarkBubble.gameObject.activeSelf)
        {
            // State is updated before the video bubble is hidden, because setting the watch-video
            // state turns that bubble on.
            UpdateIconMakerToUse();
            videoBubble.gameObject.SetActive(false);
            landmarkBubble.gameObject.SetActive(true);
            SoundManager.Instance.PlaySoundFX(
                SoundManager.Instance.SoundBank.PopupOpen, 1.0f);
        }
    }

    public override void CloseLandmarkBubble()
    {
        if (landmarkBubble.gameObject.activeSelf)
        {
            landmarkBubble.gameObject.SetActive(false);
            SoundManager.Instance.PlaySoundFX(
                SoundManager.Instance.SoundBank.PopupClose, 1.0f);
            // Brings the video bubble back only when the marker is in the watch-video state.
            RefreshVideoBubble();
        }
    }

    public void RefreshVideoBubble()
    {
        videoBubble.gameObject.SetActive(
            !landmarkBubble.gameObject.activeSelf && currentMarker == BillboardMarker.CanWatchVideo);
    }

    public override void UpdateIconMakerToUse()
    {
        if (LandmarksManager.Instance.IsBillboardOnCooldown)
        {
            SetMarker(BillboardMarker.OnCooldown);
        }
        else
        {
            SetMarker(BillboardMarker.CanWatchVideo);
        }
    }

    public override void UpdateBubbleVisibilities()
    {
        switch (currentMarker)
        {
            // None and any unknown value hide all four bubbles, including the landmark bubble.
            case BillboardMarker.None:
            default:
                DisableAllBubbles();
                break;
            case BillboardMarker.CanWatchVideo:
                watchBubble.gameObject.SetActive(true);
                cooldownBubble.gameObject.SetActive(false);
                videoBubble.gameObject.SetActive(true);
                break;
            case BillboardMarker.OnCooldown:
                watchBubble.gameObject.SetActive(false);
                cooldownBubble.gameObject.SetActive(true);
                videoBubble.gameObject.SetActive(false);
                break;
        }
    }

    public override void ResetValuesToDefault()
    {
        // Restores the countdown to the full duration read in Initialize.
        cooldownText.text = Localization.Instance.StringFormatSeconds(deltaStaticDuration.Value.TotalSeconds);
        base.ResetValuesToDefault();
    }

    void SetMarker(BillboardMarker marker)
    {
        currentMarker = marker;
        UpdateBubbleVisibilities();
    }

    void DisableAllBubbles()
    {
        landmarkBubble.gameObject.SetActive(false);
        cooldownBubble.gameObject.SetActive(false);
        watchBubble.gameObject.SetActive(false);
        videoBubble.gameObject.SetActive(false);
    }

    public void UI_OnWatchVideo()
    {
        if (RewardVideosManager.Instance.CanPlayVideos())
        {
            // Blocks the screen with the loading circle, which every video callback removes, and
            // frees memory before the ad loads.
            ViewManager.Instance.AddView((System.IComparable)Evrivik.RCTM.GeneratedEnums.ViewEnum.LoadingCircle, null);
            MemoryCleaner.CleanMemory();
            RewardVideosManager.Instance.ShowBillboardVideo();
        }
        else
        {
            // When no video can play, the player sees a localized out-of-inventory popup, and an
            // analytics event records the missing ad for the billboard widget.
            ViewManager.Instance.AddView((System.IComparable) Evrivik.RCTM.GeneratedEnums.ViewEnum.PopupMessageView,
                Localization.Instance.GetLocalizedString(NoVideoAd));
            AnalyticsWrapper.SendEvent(
                AnalyticsConstants.NoVideoAdAvailableEventName,
                new Dictionary<string, object>
                {
                    { RewardVideosBehaviour.videoAdWidget, RewardVideosManager.RewardVideoType.Billboard.ToString() }
                }
            );
        }
    }
}
