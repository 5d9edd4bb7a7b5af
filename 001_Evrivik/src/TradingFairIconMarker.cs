/*
 * Drives the map marker for the trading fair landmark, switching its bubbles between a locked
 * state and a ready state by comparing the player's level with the unlock level from
 * LandmarkDatabase. UpdateIconMakerToUse picks the state, and SetMarker stores it and then calls
 * UpdateBubbleVisibilities, so bubble visibility follows the latest level check. Update repeats
 * that check every 30 seconds while the icon bubble is hidden, but not while visiting a friend's
 * park or outside regular mode. Opening the landmark shows an explanation bubble when locked, or
 * the trading fair view when ready.
 */
using UnityEngine;
using UnityEngine.UI;

using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;

public class TradingFairIconMarker : LandmarkIconMarker
{
    /// <summary>
    /// None is only the starting value, because UpdateIconMakerToUse always sets TooLowLevel or
    /// Ready.
    /// </summary>
    public enum TradingFairMarker
    {
        None,
        TooLowLevel,
        Ready
    }

    [SerializeField] private Button lockedBubble = null;
    [SerializeField] private Button iconBubble = null;
    [SerializeField] private RectTransform landmarkBubble = null;
    [SerializeField] private RectTransform requiredLevelBubbleContent = null; //Bubble that lets you know what you should do/reach to start using
    [SerializeField, Space] private Text requiredLevelText = null;      //Text that holds the number of the amount/param needed
    private TradingFairMarker currentMarker = TradingFairMarker.None;
    /// <summary>
    /// Time.time at or after which Update may recheck the level; starting at 0 lets the first
    /// eligible frame recheck at once.
    /// </summary>
    private float nextTime = 0;

    public readonly Vector3 TradingFairPosition = new Vector3(-366f, 39f, 162f);

    public override void Initialize(LandmarksIconMarkerManager.LandmarksMarker type)
    {
        // The required level text is written only here.
        requiredLevelText.text = LandmarkDatabase.GetTradingFairUnlockLevel.ToString();

        iconMarkerPosition = TradingFairPosition;
        UpdateIconMakerToUse();
        RefreshIconBubble();
        // The bubble list is assigned before base.Initialize runs.
        possibleVisibleBubbles = new GameObject[] { landmarkBubble.gameObject, iconBubble.gameObject, lockedBubble.gameObject };

        base.Initialize(type);
    }

    private void Update()
    {
        if (SystemManager.IsVisitingFriendPark() || ParkEditor.GetCurrentParkState() != ParkEditor.ParkState.RegularMode)
            return;

        // The recheck runs only while the icon bubble is hidden, so in the ready state with the
        // icon showing, no periodic check happens. Example: at Time.time 10 with the icon hidden,
        // it rechecks and sets nextTime to 40.
        if (!iconBubble.gameObject.activeInHierarchy && (Time.time >= nextTime))
        {
            UpdateIconMakerToUse();
            RefreshIconBubble();
            nextTime = Time.time + 30f;
        }
    }

    public override void OpenLandmarkBubble()
    {
        // Same level comparison as UpdateIconMakerToUse: below the unlock level it opens the
        // explanation bubble, otherwise it goes straight to the trading fair view.
        if (Account.Instance.PlayerLevel < LandmarkDatabase.GetTradingFairUnlockLevel)
        {
            // Skipped when the bubble is already open, so the open sound is not replayed.
            if (!landmarkBubble.gameObject.activeSelf)
            {
                UpdateIconMakerToUse();

                iconBubble.gameObject.SetActive(false);
                lockedBubble.gameObject.SetActive(false);

                landmarkBubble.gameObject.SetActive(true);

                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen, 1f);
            }
        }
        else
        {
            UI_OpenTradingFair();
        }
    }
    public override void CloseLandmarkBubble()
    {
        if (landmarkBubble.gameObject.activeSelf)
        {
            landmarkBubble.gameObject.SetActive(false);
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose, 1f);
            RefreshIconBubble();

            // RefreshIconBubble keeps the icon hidden in the locked state, so the locked bubble is
            // restored here instead.
            if (currentMarker == TradingFairMarker.TooLowLevel)
                lockedBubble.gameObject.SetActive(true);
        }
    }

    public void RefreshIconBubble()
    {
        // The icon shows only when the explanation bubble is closed and the state is not
        // TooLowLevel; None also passes this test.
        iconBubble.gameObject.SetActive(!landmarkBubble.gameObject.activeSelf && currentMarker != TradingFairMarker.TooLowLevel);
    }

    public override void UpdateIconMakerToUse()
    {
        //Check for the requirments for the Main Action/Use of your Landmark.
        //If your level (player) is lower than the Minimum Level required to use your Landmark, set your marker to TooLowLevel
        if (Account.Instance.PlayerLevel < LandmarkDatabase.GetTradingFairUnlockLevel)
        {
            SetMarker(TradingFairMarker.TooLowLevel);
        }
        //If all the requirements are passed, set it to Ready.
        else
        {
            SetMarker(TradingFairMarker.Ready);
        }
    }

    public override void UpdateBubbleVisibilities()
    {
        switch (currentMarker)
        {
            case TradingFairMarker.None:
            default:
                DisableAllBubbles();
                break;
            case TradingFairMarker.TooLowLevel:
                requiredLevelBubbleContent.gameObject.SetActive(true);

                // While the explanation bubble is open, the locked and icon bubbles are left
                // untouched so they stay hidden behind it.
                if (!landmarkBubble.gameObject.activeSelf)
                {
                    lockedBubble.gameObject.SetActive(true);
                    iconBubble.gameObject.SetActive(false);
                }
                break;
            case TradingFairMarker.Ready:
                requiredLevelBubbleContent.gameObject.SetActive(false);
                lockedBubble.gameObject.SetActive(false);

                RefreshIconBubble();
                break;
        }
    }

    //BUTTON THAT WILL OPEN THE LANDMARK
    public void UI_OpenTradingFair()
    {
        // The explanation bubble is closed first, with its close sound if it was open, before the
        // state event is dispatched and the view is added.
        CloseLandmarkBubble();

        EventSystem.Dispatch(GameStateEvent.TradingFairLandmarkState, null);

        ViewManager.Instance.AddView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.TradingFair, null);
    }

    private void SetMarker(TradingFairMarker marker)
    {
        currentMarker = marker;

        UpdateBubbleVisibilities();
    }

    private void DisableAllBubbles()
    {
        landmarkBubble.gameObject.SetActive(false);
        requiredLevelBubbleContent.gameObject.SetActive(false);
        lockedBubble.gameObject.SetActive(false);
        iconBubble.gameObject.SetActive(false);
    }
}
