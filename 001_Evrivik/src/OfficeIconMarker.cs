/*
 * Drives the world-space marker over the office landmark, choosing among a locked bubble, a
 * heart-collect bubble and an expandable landmark bubble. Initialize loads the office data, picks
 * a marker state and shows the matching bubbles. That state comes from player level and heart
 * balance. SetMarker stores it and immediately re-applies visibilities, so every state change
 * redraws the bubbles. Opening or closing the landmark bubble, a collect attempt and a throttled
 * poll in Update each re-evaluate state or heart-bubble visibility.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Player;


public class OfficeIconMarker : LandmarkIconMarker
{
    #region Exposed variables
    [SerializeField] private Button lockedBubble;
    [SerializeField] private Button heartBubble;
    [SerializeField] private Text amountHeartText;
    [SerializeField] private RectTransform landmarkBubble;

    [SerializeField] private RectTransform requiredLevelBubbleContent;
    [SerializeField] private RectTransform confirmBubbleContent;
    [Space]
    [SerializeField] private Text requiredLevelText;
    [SerializeField] private Image collectButtonImage;
    [SerializeField] private Sprite collectButtonDisabledSprite;
    #endregion Exposed variables

    #region Private variables
    /// <summary>
    /// Last state chosen by UpdateIconMakerToUse; only SetMarker writes it.
    /// </summary>
    private OfficeMarker currentMarker;
    /// <summary>
    /// Captured once so the EnoughHearts branch can restore the sprite after NotEnoughHearts
    /// swapped in the disabled one.
    /// </summary>
    private Sprite defaultCollectButtonSprite;
    private OfficeData officeData;
    /// <summary>
    /// Time.time at which Update may next poll the heart bubble; it starts at 0, so the first
    /// eligible frame polls at once.
    /// </summary>
    private float nextTime;

    #endregion Private variables

    #region Enum
    /// <summary>
    /// None means no office data. TooLowLevel is checked before the heart states, so a low-level
    /// player never sees a heart state.
    /// </summary>
    public enum OfficeMarker
    {
        None = 0,
        TooLowLevel,
        NotEnoughHearts,
        EnoughHearts
    }
    #endregion Enum

    #region Public variables
    /// <summary>
    /// Fixed world position that Initialize copies into iconMarkerPosition.
    /// </summary>
    public readonly Vector3 OfficePosition = new Vector3(-373, 21, -210);
    #endregion Public variables

    #region MonoBehaviour functions

    public override void Initialize(LandmarksIconMarkerManager.LandmarksMarker type)
    {
        // officeData may be null here; UpdateIconMakerToUse then falls back to no marker, so the
        // heart-cost labels are never reached.
        officeData = LandmarkDatabase.GetOfficeData();
        // Must run before UpdateIconMakerToUse, which may already have replaced the sprite with
        // the disabled one.
        defaultCollectButtonSprite = collectButtonImage.sprite;

        if (officeData != null)
        {
            requiredLevelText.text = officeData.levelUnlock.ToString();
        }

        iconMarkerPosition = OfficePosition;
        UpdateIconMakerToUse();
        RefreshHeartBubble();
        possibleVisibleBubbles = new GameObject[]
        {
            landmarkBubble.gameObject,
            heartBubble.gameObject,
            lockedBubble.gameObject,
        };

        base.Initialize(type);
    }

    private void Update()
    {
        // Polling is skipped while visiting a friend's park or outside regular park mode.
        if (SystemManager.IsVisitingFriendPark() || ParkEditor.GetCurrentParkState() != ParkEditor.ParkState.RegularMode)
        {
            return;
        }

        // Polls at most every 30 seconds and only while the heart bubble is hidden; e.g. a refresh
        // at Time.time 12.4 defers the next one to 42.4.
        if (!heartBubble.gameObject.activeInHierarchy && Time.time >= nextTime)
        {
            RefreshHeartBubble();
            nextTime = Time.time + 30;
        }
    }
    #endregion MonoBehaviour functions

    #region Override functions
    public override void OpenLandmarkBubble()
    {
        if (!landmarkBubble.gameObject.activeSelf)
        {
            // Re-evaluates level and hearts so the bubble shows current content. That pass may
            // enable the heart bubble, because the landmark bubble is still inactive, so the next
            // two lines hide the small bubbles afterwards.
            UpdateIconMakerToUse();

            heartBubble.gameObject.SetActive(false);
            lockedBubble.gameObject.SetActive(false);
            landmarkBubble.gameObject.SetActive(true);
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);
        }
    }

    public override void CloseLandmarkBubble()
    {
        if (landmarkBubble.gameObject.activeSelf)
        {
            landmarkBubble.gameObject.SetActive(false);
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose);

            // The landmark bubble is now inactive, so the heart bubble can reappear if the office
            // is ready to collect.
            RefreshHeartBubble();

            if (currentMarker == OfficeMarker.TooLowLevel)
            {
                lockedBubble.gameObject.SetActive(true);
            }
        }
    }

    public void RefreshHeartBubble()
    {
        // Shows the heart bubble only while the landmark bubble is closed, the player is not
        // under-leveled and the landmarks manager reports the office ready to collect.
        heartBubble.gameObject.SetActive(!landmarkBubble.gameObject.activeSelf &&
                                         currentMarker != OfficeMarker.TooLowLevel &&
                                         LandmarksManager.Instance.IsOfficeReadyToCollect());
    }

    public override void UpdateIconMakerToUse()
    {
        if (officeData == null)
        {
            SetMarker(OfficeMarker.None);
        }
        // Too low level marker
        else if (Account.Instance.PlayerLevel < officeData.levelUnlock)
        {
            SetMarker(OfficeMarker.TooLowLevel);
        }
        else
        {
            // Not enough hearts marker
            if (!Wallet.Instance.HasEnoughHeartCurrency(officeData.heartCost))
            {
                SetMarker(OfficeMarker.NotEnoughHearts);
            }
            // Enough hearts marker
            else
            {
                SetMarker(OfficeMarker.EnoughHearts);
            }
        }
    }

    public override void UpdateBubbleVisibilities()
    {
        switch (currentMarker)
        {
            case OfficeMarker.None:
            default:
                DisableAllBubbles();
                break;
            case OfficeMarker.TooLowLevel:
                requiredLevelBubbleContent.gameObject.SetActive(true);
                confirmBubbleContent.gameObject.SetActive(false);

                // While the landmark bubble is open, the small bubbles keep their state; the
                // locked bubble is shown again on close.
                if (!landmarkBubble.gameObject.activeSelf)
                {
                    lockedBubble.gameObject.SetActive(true);
                    heartBubble.gameObject.SetActive(false);
                }
                break;
            case OfficeMarker.NotEnoughHearts:
                // Reached only when officeData is non-null, because UpdateIconMakerToUse picks the
                // heart states only then.
                amountHeartText.text = officeData.heartCost.ToString();
                collectButtonImage.sprite = collectButtonDisabledSprite;

                requiredLevelBubbleContent.gameObject.SetActive(false);
                confirmBubbleContent.gameObject.SetActive(true);
                lockedBubble.gameObject.SetActive(false);
                RefreshHeartBubble();
                break;
            case OfficeMarker.EnoughHearts:
                amountHeartText.text = officeData.heartCost.ToString();
                collectButtonImage.sprite = defaultCollectButtonSprite;

                requiredLevelBubbleContent.gameObject.SetActive(false);
                confirmBubbleContent.gameObject.SetActive(true);
                lockedBubble.gameObject.SetActive(false);
                RefreshHeartBubble();
                break;
        }
    }
    #endregion Override functions

    public void UI_OnCollectAll()
    {
        // The spend happens only if ConsumeHeartCurrency reports success.
        if (Wallet.Instance.ConsumeHeartCurrency(officeData.heartCost))
        {
            LandmarksManager.Instance.StartOfficeCollect();
            // The balance has dropped, so the state may move from EnoughHearts to NotEnoughHearts
            // and grey out the button.
            UpdateIconMakerToUse();
            EventSystem.Dispatch(ObjectiveEnum.Office);
            // The heart amount sent is the balance after the spend.
            AnalyticsWrapper.SendEvent(AnalyticsConstants.OfficeLandmarkEventName, new Dictionary<string, object>
            {
                { "officePlayerLevel", Account.Instance.PlayerLevel },
                { "officeHeartAmount", Wallet.Instance.HeartCurrency }
            }, false);
        }
        else if (!ViewManager.Instance.IsActiveView(-1367863870))
        {
            ViewManager.Instance.AddView(-1367863870,
                                         Localization.Instance.GetLocalizedString("view__office_landmark__error_message"));
        }
    }

    #region Private functions
    private void SetMarker(OfficeMarker marker)
    {
        currentMarker = marker;
        UpdateBubbleVisibilities();
    }

    private void DisableAllBubbles()
    {
        // Used for the None state; it also hides the landmark bubble, unlike the other states.
        landmarkBubble.gameObject.SetActive(false);
        requiredLevelBubbleContent.gameObject.SetActive(false);
        confirmBubbleContent.gameObject.SetActive(false);
        lockedBubble.gameObject.SetActive(false);
        heartBubble.gameObject.SetActive(false);
    }
    #endregion Private functions
}
