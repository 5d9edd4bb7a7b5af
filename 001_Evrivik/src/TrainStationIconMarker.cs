/*
 * Marker over the train station that sorts the player into one state and shows the matching
 * bubble. The state depends on level, heart balance and whether the train campaign was sent.
 * Initialize reads the boost parameters, fills texts, picks the world point, selects the state and
 * registers three bubbles for the visibility check. Update refreshes the countdown to the next
 * campaign once per second and switches on a red warning when it gets short. Sending spends hearts
 * and starts the campaign. While enabled, language-change events re-localize the boost text.
 */
using Evrivik.RCTM;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Sound;
using System;
using UnityEngine;
using UnityEngine.UI;

public class TrainStationIconMarker : LandmarkIconMarker, Evrivik.RCTM.Events.IEventObserver
{
    public enum TrainStationMarker
    {
        None,
        TooLowLevel,
        NotEnoughHearts,
        EnoughHearts,
        TrainStationSent
    }

    [SerializeField]
    private Button lockedBubble;
    [SerializeField]
    private Button heartBubble;

    [SerializeField]
    private RectTransform landmarkBubble;
    [SerializeField]
    private RectTransform requiredLevelBubbleContent;
    [SerializeField]
    private RectTransform confirmTrainBubbleContent;

    [SerializeField]
    private Text requiredLevelText;

    [SerializeField]
    private GameObject sendTrainButtonGameObject;

    [SerializeField]
    private Text boostCostText;

    [SerializeField]
    private Text peepsBoostText;
    [SerializeField]
    private Text timerText;

    [SerializeField]
    private Text questionLabelText;

    [SerializeField]
    private Image sendTrainButtonImage;
    [SerializeField]
    private Sprite sendButtonDisabledSprite;

    /// <summary>
    /// Fallback world point, used when FindSpawnpoint returns Vector3.zero.
    /// </summary>
    private readonly Vector3 TrainStationEntrancePosition = new Vector3(-86, 30, -370);

    private readonly Color RedWarningColor = new Color(1.0f, 0.27f, 0.27f, 1.0f);

    private TrainStationMarker currentMarker = TrainStationMarker.None;

    private Sprite defaultSendButtonSprite;

    private PeepTrainBoostData trainStationData;

    /// <summary>
    /// Full boost duration. It gets a value only when Initialize finds boost data, and its readers
    /// use .Value, so they depend on that.
    /// </summary>
    private TimeSpan? deltaStaticDuration;

    /// <summary>
    /// Latches on the first red warning and stays set until ResetValuesToDefault clears it.
    /// </summary>
    private bool isWarningOn = false;

    /// <summary>
    /// Time.time after which Update may next refresh the timer, keeping refreshes to about once per
    /// second.
    /// </summary>
    private float nextTime;

    public override void Initialize(LandmarksIconMarkerManager.LandmarksMarker type)
    {
        trainStationData = SimulationParameters.GetPeepTrainBoostValue();

        defaultSendButtonSprite = sendTrainButtonImage.sprite;

        if (trainStationData != null)
        {
            requiredLevelText.text = trainStationData.levelUnlock.ToString();

            boostCostText.text = Localization.Instance.StringFormatGameCurrency(trainStationData.boostCost, false);

            // Multiplied by 60 before a minutes converter, so a boostDuration of 2 becomes 120
            // minutes.
            deltaStaticDuration = TimeManager.ConvertMinutesToTimeSpan(trainStationData.boostDuration * 60);

            UpdatePeepBoostTextLoc();
        }

        var position = LandmarksIconMarkerManager.FindSpawnpoint(LandmarksIconMarkerManager.LandmarksMarker.TrainStation);

        // Vector3.zero is treated as "no spawn point found".
        if(position != Vector3.zero)
            iconMarkerPosition = position;
        else
            iconMarkerPosition = TrainStationEntrancePosition;

        // Picks the state before RefreshHeartBubble, because the heart bubble's visibility is
        // derived from currentMarker.
        UpdateIconMakerToUse();

        RefreshHeartBubble();

        // These three bubbles are the ones the base visibility check scans. If none is active, the
        // marker stops re-placing itself.
        possibleVisibleBubbles = new GameObject[3];
        possibleVisibleBubbles[0] = landmarkBubble.gameObject;
        possibleVisibleBubbles[1] = heartBubble.gameObject;
        possibleVisibleBubbles[2] = lockedBubble.gameObject;

        // Called last, so the base works with the chosen iconMarkerPosition.
        base.Initialize(type);
    }

    private void OnEnable()
    {
        EventSystem.Register(this, new Type[]
            {
                typeof (LocalizationEvent)
            });
    }

    private void OnDisable()
    {
        EventSystem.Unregister(this, new Type[]
            {
                typeof (LocalizationEvent)
            });
    }


    private void Update()
    {
        // No countdown while visiting a friend's park or outside regular mode.
        if (SystemManager.IsVisitingFriendPark() || ParkEditor.GetCurrentParkState() != ParkEditor.ParkState.RegularMode)
        {
            return;
        }

        // nextTime is advanced only inside this branch, so the once-per-second throttle applies
        // only while the campaign is running.
        if (MarketingCampaignsManager.Instance.IsTrainStationSent && Time.time >= nextTime && timerText != null)
        {
            var deltaTime = MarketingCampaignsManager.Instance.GetNextTrainStationCampaignTime();

            if (deltaTime != null)
            {
                // At zero or fewer minutes left, the text and warning are left as they are.
                // Example: with redWarning 10 and 9.5 minutes left, the timer turns red and the
                // landmark bubble opens, once.
                if (deltaTime.Value.TotalMinutes > 0)
                {
                    timerText.text = Localization.Instance.StringFormatSeconds(deltaTime.Value.TotalSeconds, false);

                    if (!isWarningOn)
                    {
                        if (deltaTime.Value.TotalMinutes <= trainStationData.redWarning)
                        {
                            isWarningOn = true;

                            timerText.color = RedWarningColor;

                            if (!landmarkBubble.gameObject.activeSelf)
                                OpenLandmarkBubble();
                        }
                    }
                }
            }

            nextTime = Time.time + 1;
        }
    }

    public override void OpenLandmarkBubble()
    {
        // Re-evaluates the state first so the bubble contents match current level and hearts. It
        // then hides the small bubbles so only the landmark bubble shows.
        if (!landmarkBubble.gameObject.activeSelf)
        {
            UpdateIconMakerToUse();

            heartBubble.gameObject.SetActive(false);
            lockedBubble.gameObject.SetActive(false);
            landmarkBubble.gameObject.SetActive(true);

            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen, 1.0f);
        }
    }

    public override void CloseLandmarkBubble()
    {
        if (landmarkBubble.gameObject.activeSelf)
        {
            landmarkBubble.gameObject.SetActive(false);

            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose, 1.0f);

            // Closing brings the heart bubble back if the state allows it. The locked bubble is
            // only restored for TooLowLevel.
            RefreshHeartBubble();

            if (currentMarker == TrainStationMarker.TooLowLevel)
                lockedBubble.gameObject.SetActive(true);
        }
    }

    public void RefreshHeartBubble()
    {
        // Visible only while the landmark bubble is closed and the state is None, NotEnoughHearts
        // or EnoughHearts.
        heartBubble.gameObject.SetActive(!landmarkBubble.gameObject.activeSelf && 
                                        currentMarker != TrainStationMarker.TooLowLevel &&
                                        currentMarker != TrainStationMarker.TrainStationSent);
    }

    public override void UpdateIconMakerToUse()
    {
        // Level is checked first, so a player under levelUnlock is TooLowLevel even if the
        // campaign was already sent.
        if (Evrivik.RCTM.Player.Account.Instance.PlayerLevel < trainStationData.levelUnlock)
            SetMarker(TrainStationMarker.TooLowLevel);
        else if (!MarketingCampaignsManager.Instance.IsTrainStationSent && 
                 !Evrivik.RCTM.Player.Wallet.Instance.HasEnoughHeartCurrency(trainStationData.boostCost))
            SetMarker(TrainStationMarker.NotEnoughHearts);
        else if (!MarketingCampaignsManager.Instance.IsTrainStationSent &&
                 Evrivik.RCTM.Player.Wallet.Instance.HasEnoughHeartCurrency(trainStationData.boostCost))
            SetMarker(TrainStationMarker.EnoughHearts);
        else if (MarketingCampaignsManager.Instance.IsTrainStationSent)
            SetMarker(TrainStationMarker.TrainStationSent);
        else
            SetMarker(TrainStationMarker.None);
    }

    /// <summary>
    /// TrainStationSent hides the locked and heart bubbles outright. The other states change them
    /// only while the landmark bubble is closed, so an open landmark bubble keeps them hidden.
    /// </summary>
    public override void UpdateBubbleVisibilities()
    {
        switch (currentMarker)
        {
            case TrainStationMarker.None:
            default:
                {
                    DisableAllBubbles();
                    break;
                }
            case TrainStationMarker.TooLowLevel:
                {
                    requiredLevelBubbleContent.gameObject.SetActive(true);
                    confirmTrainBubbleContent.gameObject.SetActive(false);

                    if (!landmarkBubble.gameObject.activeSelf)
                    {
                        lockedBubble.gameObject.SetActive(true);
                        heartBubble.gameObject.SetActive(false);
                    }

                    break;
                }

            case TrainStationMarker.NotEnoughHearts:
                {
                    // Only the sprite changes here. The button stays active, so a tap still
                    // reaches UI_OnSendTrainStation, where ConsumeHeartCurrency fails and shows
                    // the error view.
                    sendTrainButtonImage.sprite = sendButtonDisabledSprite;
                    sendTrainButtonGameObject.gameObject.SetActive(true);
                    questionLabelText.gameObject.SetActive(true);

                    requiredLevelBubbleContent.gameObject.SetActive(false);
                    confirmTrainBubbleContent.gameObject.SetActive(true);

                    if (!landmarkBubble.gameObject.activeSelf)
                    {
                        lockedBubble.gameObject.SetActive(false);
                        heartBubble.gameObject.SetActive(true);
                    }

                    break;
                }

            case TrainStationMarker.EnoughHearts:
                {
                    // Restores the sprite cached in Initialize, undoing the disabled look.
                    sendTrainButtonImage.sprite = defaultSendButtonSprite;
                    sendTrainButtonGameObject.gameObject.SetActive(true);
                    questionLabelText.gameObject.SetActive(true);

                    requiredLevelBubbleContent.gameObject.SetActive(false);
                    confirmTrainBubbleContent.gameObject.SetActive(true);

                    if (!landmarkBubble.gameObject.activeSelf)
                    {
                        lockedBubble.gameObject.SetActive(false);
                        heartBubble.gameObject.SetActive(true);
                    }

                    break;
                }
            case TrainStationMarker.TrainStationSent:
                {
                    sendTrainButtonGameObject.gameObject.SetActive(false);
                    questionLabelText.gameObject.SetActive(false);

                    requiredLevelBubbleContent.gameObject.SetActive(false);
                    confirmTrainBubbleContent.gameObject.SetActive(true);

                    lockedBubble.gameObject.SetActive(false);
                    heartBubble.gameObject.SetActive(false);

                    break;
                }
        }
    }

    /// <summary>
    /// Puts the timer back to white and the full duration, and clears isWarningOn so the red
    /// warning can fire again for the next countdown.
    /// </summary>
    public override void ResetValuesToDefault()
    {
        timerText.color = Color.white;

        timerText.text = Localization.Instance.StringFormatSeconds(deltaStaticDuration.Value.TotalSeconds, false);

        isWarningOn = false;

        base.ResetValuesToDefault();
    }

    public void UI_OnSendTrainStation()
    {
        // Hearts are spent and the campaign started only when ConsumeHeartCurrency reports
        // success.
        if (Evrivik.RCTM.Player.Wallet.Instance.ConsumeHeartCurrency(trainStationData.boostCost))
        {
            MarketingCampaignsManager.Instance.StartTrainStationCampaign();

            // Re-evaluates the state so the marker moves to TrainStationSent and its bubbles
            // update.
            UpdateIconMakerToUse();
        }
        else
        {
            // Shows the localized error unless the simple error view is already open.
            if(!Copper.Module.ViewManagerSystem.ViewManager.Instance.IsActiveView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.SimpleErrorView))
                Copper.Module.ViewManagerSystem.ViewManager.Instance.AddView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.SimpleErrorView, Localization.Instance.GetLocalizedString("view__peep_station__error_message"));
        }
    }

    /// <summary>
    /// Re-applies bubble visibilities on every call, even when the state does not change.
    /// </summary>
    private void SetMarker(TrainStationMarker trainStationMarker)
    {
        currentMarker = trainStationMarker;

        UpdateBubbleVisibilities();
    }

    /// <summary>
    /// Also closes the landmark bubble, without playing the close sound that CloseLandmarkBubble
    /// plays.
    /// </summary>
    private void DisableAllBubbles()
    {
        landmarkBubble.gameObject.SetActive(false);

        requiredLevelBubbleContent.gameObject.SetActive(false);
        confirmTrainBubbleContent.gameObject.SetActive(false);

        lockedBubble.gameObject.SetActive(false);
        heartBubble.gameObject.SetActive(false);
    }

    public void HandleEvent(IComparable gameEvent, object data)
    {
        // Only LanguageChanged re-localizes. Other localization events are ignored.
        if(gameEvent is LocalizationEvent && (LocalizationEvent) gameEvent == LocalizationEvent.LanguageChanged)
        {
            UpdatePeepBoostTextLoc();
        }
    }

    private void UpdatePeepBoostTextLoc()
    {
        // peepBoost is a fraction shown as a percentage: 0.25 is formatted as 25.
        peepsBoostText.text = string.Format(Localization.Instance.GetLocalizedString(MarketingCampaignsManager.MarketingPeepsBonusToken), trainStationData.peepBoost * 100);

        // Shows the full duration, replacing any countdown text until Update's next refresh.
        timerText.text = Localization.Instance.StringFormatSeconds(deltaStaticDuration.Value.TotalSeconds, false);
    }
}
