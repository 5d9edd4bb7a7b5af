/*
 * Tracks one heliport landmark, where the player spends heart currency to order a card that
 * arrives after a timer. SendHelicopter prices the card by rarity and either charges at once or
 * first shows a confirmation dialog whose callback finishes the order. DoSendHelicopter records
 * the card id and end time, saves, and moves the state to InProgress. GetHelicopterEndsIn and
 * RefreshHeliportState compare the end time with TimeManager's clock to reach ReadyToClaim, and
 * SpeedUpTime spends hard currency to move the end time earlier. ClaimCard opens a one-card pack
 * under MainHUDView.ceremonyLock, and HandleEvent returns the state to ReadyToUse when the pack
 * ceremony ends.
 */
using System;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Views;
using UnityEngine;

public class Heliport : IEventObserver
{
    #region Localization
    private static readonly string LOCALIZATION_ERROR_SAVE_BEFORE_LOAD = "error_save_before_load";
    private static readonly string LOCALIZATION_VIEW_HELICOPTER_LANDMARK__ERROR_HEARTS = "view__helicopter_landmark__error_hearts";
    private static readonly string LOCALIZATION_VIEW_HELICOPTER_LANDMARK__CARD_TO_GOLD = "view__helicopter_landmark__card_to_gold";
    private static readonly string LOCALIZATION_VIEW_HELICOPTER_LANDMARK__CARD_TO_GOLD__TITLE = "view__helicopter_landmark__card_to_gold__title";
    private static readonly string LOCALIZATION_GENERIC__OK = "generic__ok";
    #endregion

    public enum HeliportViewState
    {
        ReadyToUse,
        InProgress,
        ReadyToClaim,
    }

    private static readonly string HELIPORT_SAVE_HELIPORT = "Heliport:SaveHeliport";

    /// <summary>
    /// Changes made through SetHeliportState update the open view and dispatch an event.
    /// RefreshHeliportState writes this field directly, so it notifies no one.
    /// </summary>
    private HeliportViewState currentState;
    private HeliportData heliportData;
    /// <summary>
    /// Null or empty means no order is outstanding, and RefreshHeliportState then reports
    /// ReadyToUse.
    /// </summary>
    private string cardIdentificationName;
    private DateTime? endTime;
    /// <summary>
    /// SpeedUpTime sets this to true, and nothing in this class clears it.
    /// </summary>
    public bool stopRefreshTimer;
    /// <summary>
    /// SaveHeliport closes the game while this is false, so LoadHeliport must run before any path
    /// that saves.
    /// </summary>
    private bool isSaveLoaded;
    /// <summary>
    /// Holds the last non-negative remaining time, so GetHelicopterEndsIn returns it again on calls
    /// where the clock gives no value.
    /// </summary>
    private TimeSpan? helicopterEndsIn;

    public HeliportViewState CurrentState
    {
        get { return currentState; }
    }

    public string CardIdentificationName
    {
        get { return cardIdentificationName; }
    }

    public DateTime? EndTime
    {
        get { return endTime; }
    }

    #region public methods
    /// <summary>
    /// The loaded flag is set even when saveData is null, so a player with no saved landmark can
    /// still save a fresh heliport.
    /// </summary>
    public void LoadHeliport(LandmarksSaveData saveData)
    {
        isSaveLoaded = true;
        if (saveData != null)
        {
            cardIdentificationName = saveData.heliportCardId;
            endTime = JsonUtilityX.String2DateTime(saveData.heliportEndTime);
            RefreshHeliportState();
        }

        // This is loaded on every call, including a null save. SendHelicopter and SpeedUpTime read
        // costs from it, so they rely on LoadHeliport having run.
        heliportData = LandmarkDatabase.HeliportData;
    }

    public void HandleEvent(IComparable gameEvent, object data)
    {
        // Only OpenPackEnded is handled. Unregistering right after it means later pack openings
        // elsewhere do not reset the heliport.
        if (gameEvent is UIEvent && (UIEvent) gameEvent == UIEvent.OpenPackEnded)
        {
            SetHeliportState(HeliportViewState.ReadyToUse);
            MainHUDView.ceremonyLock = false;
            EventSystem.Unregister(this, typeof(UIEvent));
        }
    }

    /// <summary>
    /// Passed as the dialog's callback data, so ConfirmSendHelicopter can charge the same cost for
    /// the same card.
    /// </summary>
    private struct SendHelicopterData
    {
        public int heartCost;
        public BaseCardData cardData;
    }

    public void SaveHeliport()
    {
        if (!isSaveLoaded)
        {
            SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString(LOCALIZATION_ERROR_SAVE_BEFORE_LOAD), HELIPORT_SAVE_HELIPORT);
            return;
        }

        LandmarksManager.Instance.SaveLandmarks();
    }

    public bool SendHelicopter(BaseCardData cardData)
    {
        int cardHeartCost = 0;

        // Any rarity other than these three leaves the cost at 0.
        switch (cardData.cardRarity)
        {
            case CardRarityEnum.Common:
                cardHeartCost = heliportData.costCommon;
                break;
            case CardRarityEnum.Epic:
                cardHeartCost = heliportData.costEpic;
                break;
            case CardRarityEnum.Rare:
                cardHeartCost = heliportData.costRare;
                break;
        }

        // When the player can pay and the card has no remaining stored sum, nothing is charged
        // yet. A confirmation dialog is shown instead, and the method returns false.
        if (Wallet.Instance.HasEnoughHeartCurrency(cardHeartCost) && cardData.GetRemainingStoredSum() <= 0)
        {
            var localization = Localization.Instance;
           

            var dialog = new GameDialog(localization.GetLocalizedString(LOCALIZATION_VIEW_HELICOPTER_LANDMARK__CARD_TO_GOLD))
            {
                viewId = (int) ViewEnum.HeliportLandmark__CardToGold,
                title = localization.GetLocalizedString(LOCALIZATION_VIEW_HELICOPTER_LANDMARK__CARD_TO_GOLD__TITLE),
                acceptButtonString = localization.GetLocalizedString(LOCALIZATION_GENERIC__OK),
                acceptButtonCallback = ConfirmSendHelicopter,
            };

            var data = new SendHelicopterData
            {
                heartCost = cardHeartCost,
                cardData = cardData,
            };
            
            dialog.acceptButtonCallbackData = data;

            ViewManager.Instance.AddView((int) ViewEnum.HeliportLandmark__CardToGold, dialog);

            return false;
        }


        // Otherwise the hearts are charged directly, with the error key passed to
        // ConsumeHeartCurrency.
        if (Wallet.Instance.ConsumeHeartCurrency(cardHeartCost, LOCALIZATION_VIEW_HELICOPTER_LANDMARK__ERROR_HEARTS))
        {
            DoSendHelicopter(cardData, cardHeartCost);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Charges the hearts without an error key. The dialog is removed only when the charge
    /// succeeds, so a failed charge leaves it open.
    /// </summary>
    private void ConfirmSendHelicopter(object data)
    {
        if (data is SendHelicopterData)
        {
            var sendData = (SendHelicopterData)data;

            if (Wallet.Instance.ConsumeHeartCurrency(sendData.heartCost))
            {
                DoSendHelicopter(sendData.cardData, sendData.heartCost);
                ViewManager.Instance.RemoveView((int) ViewEnum.HeliportLandmark__CardToGold);
            }
        }
    }

    /// <summary>
    /// The card id and end time are set before SaveHeliport, so the save holds the new order. The
    /// state change and the objective event come after the save.
    /// </summary>
    private void DoSendHelicopter(BaseCardData cardData, int heartCost)
    {
        cardIdentificationName = cardData.identificationName;
        endTime = GetHelicopterEndTime();
        SaveHeliport();
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.ChaChing3D, 1);
        SetHeliportState(HeliportViewState.InProgress);
        EventSystem.Dispatch(ObjectiveEnum.Helicopter, null);

        // The hearts have already been taken, so the cost is added back to report the balance
        // before purchase. For example, 40 left after paying 10 is reported as 50.
        int heartCurrency = Wallet.Instance.HeartCurrency + heartCost;
        AnalyticsWrapper.SendEvent(AnalyticsConstants.HelicopterLandmarkUsedEventName, new System.Collections.Generic.Dictionary<string, object>{
            {"helicopterPlayerLevel", Account.Instance.PlayerLevel},
            {"helicopterCardNameOrdered", this.cardIdentificationName},
            {"helicopterCardRarity", cardData.cardRarity.ToString()},
            {"helicopterCardType", cardData.cardType.ToString()},
            {"helicopterCardLevel", cardData.GetLevel()},
            {"helicopterCardAmount", cardData.ownedCard != null ? cardData.ownedCard.amount : 0},
            {"helicopterHeartsWallet", heartCurrency}
        }, false);
    }

    public bool SpeedUpTime()
    {
        // Hard currency is charged first, and only a successful charge moves the end time and
        // saves.
        if (Wallet.Instance.ConsumeHardCurrency(heliportData.costToSkip))
        {
            endTime = GetHelicopterNewSpeedUpTime();
            SaveHeliport();
            stopRefreshTimer = true;
            return true;
        }
        return false;
    }

    /// <summary>
    /// While a ceremony holds the lock, the call returns before clearing the card id, so the claim
    /// can be retried later.
    /// </summary>
    public void ClaimCard(BaseCardData cardData, int amount)
    {
        if (MainHUDView.ceremonyLock)
        {
            return;
        }
        MainHUDView.ceremonyLock = true;
        
        if (cardData != null)
        {
            var cardPack = new CardPack();
            cardPack.identificationName = "heliport";
            cardPack.AddCard(cardData, amount);

            if (cardPack != null)
            {
                // Registration happens before the dispatch so that the OpenPackEnded event, which
                // releases the lock and resets the state, reaches HandleEvent.
                EventSystem.Register(this, typeof(UIEvent));
                EventSystem.Dispatch(UIEvent.OpenPackPressed, cardPack, false, true, true);
            }
        }
        else
        {
            MainHUDView.ceremonyLock = false;
        }

        // The card id is cleared even when cardData is null, so the heliport cannot be claimed
        // twice. When cardData is null the lock is released above, because no ceremony starts to
        // release it.
        cardIdentificationName = string.Empty;
        SaveHeliport();
    }

    /// <summary>
    /// With the end at 12:30 and the time now 12:20, this stores and returns 10 minutes. At 12:31
    /// the difference is -1 minute, so null is stored and the state becomes ReadyToClaim.
    /// </summary>
    public TimeSpan? GetHelicopterEndsIn()
    {
        TimeSpan? endsIn = null;
        var currentTime = TimeManager.Instance.GetDateTime();
        if (currentTime.HasValue && endTime != null)
        {
            endsIn = endTime.Value.Subtract(currentTime.Value);
            if (endsIn != null)
            {
                if (endsIn.Value.TotalMinutes >= 0)
                {
                    helicopterEndsIn = endsIn;
                }
                else
                {
                    helicopterEndsIn = null;
                }
            }
            if (endTime.Value < currentTime.Value)
            {
                SetHeliportState(HeliportViewState.ReadyToClaim);
            }
        }

        return helicopterEndsIn;
    }

    /// <summary>
    /// When a card id is set but either time is unknown, the state is left as it was.
    /// </summary>
    public void RefreshHeliportState()
    {
        if (string.IsNullOrEmpty(cardIdentificationName))
        {
            currentState = HeliportViewState.ReadyToUse;
        }
        else
        {
            var currentTime = TimeManager.Instance.GetDateTime();
            if (endTime != null && currentTime.HasValue)
            {
                if (endTime.Value < currentTime.Value)
                {
                    currentState = HeliportViewState.ReadyToClaim;
                }
                else
                {
                    currentState = HeliportViewState.InProgress;
                }
            }
        }
    }
    #endregion

    #region private methods

    /// <summary>
    /// Returns early for the current state, so the view update and OnHeliportStateChanged happen
    /// only on a real change.
    /// </summary>
    private void SetHeliportState(HeliportViewState state)
    {
        if (currentState == state)
        {
            return;
        }
        
        currentState = state;
        if (ViewManager.Instance.IsActiveView((int) ViewEnum.HeliportLandmark))
        {
            ViewManager.Instance.UpdateView((int) ViewEnum.HeliportLandmark, currentState);
        }

        EventSystem.Dispatch(LandmarksEvents.OnHeliportStateChanged);
    }

    /// <summary>
    /// Adds fetchTime minutes to now and returns null when the clock has no value. DoSendHelicopter
    /// then stores a null end time.
    /// </summary>
    private DateTime? GetHelicopterEndTime()
    {
        var currentTime = TimeManager.Instance.GetDateTime();
        if (currentTime.HasValue)
        {
            var time = currentTime.Value.AddMinutes(heliportData.fetchTime);
            return time;
        }
        return null;
    }

    /// <summary>
    /// Also writes endTime itself. For example, an end of 13:00 with timeSkipped of 15 gives 12:45.
    /// A null end time stays null.
    /// </summary>
    private DateTime? GetHelicopterNewSpeedUpTime()
    {
        TimeSpan? timeSkip = TimeManager.ConvertMinutesToTimeSpan(heliportData.timeSkipped);

        if (endTime != null)
        {
            endTime = endTime.Value.Subtract(timeSkip.Value);
            return endTime;
        }

        return null;
    }
    #endregion
}
