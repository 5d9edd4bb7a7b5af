/*
 * Shows the info panel for the park entrance, taking its price, cash, storage and price quality
 * from the park's ParkEntrance object instead of a brick. Start registers for ParkEditorEvent,
 * fetches the entrance, starts temporaryPrice from its price and refreshes. After that, each
 * PresimFinished event refreshes the panel again while it is active, and Dispose unregisters.
 * OnEnable sets which firework, mini-game, pricing and water park elements appear in the current
 * game mode. UpdateAdditionalValues, also called on the base Update timer, fills the firework
 * progress image from the show's cooldown. Entity-specific hooks are overridden empty, so the
 * generic entity setup never runs here.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.Sound;
using Copper.Utils;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.GeneratedEnums;

public class InfoPanelParkEntrance : InfoPanelCollectable, IEventObserver {

    [SerializeField]
    private GameObject fireworkShowGameObject;

    [SerializeField]
    private Image fireworkShowProgressBackground;

    [SerializeField]
    private GameObject waterParkTip;

    /// <summary>
    /// Fetched in Start; the price and cash methods use it without a null check.
    /// </summary>
    private ParkEntrance parkEntrance;
    private static readonly string view__firework_landmark__error = "view__firework_landmark__error";

    // Use this for initialization
    protected void Start () {
        // Paired with the Unregister call in Dispose.
        EventSystem.Register(this, typeof(ParkEditorEvent));

        parkEntrance = ParkManager.currentPark.GetParkEntrance();
        temporaryPrice = parkEntrance.GetCurrentPrice();
        RefreshInfoPanel();
    }

    /// <summary>
    /// Runs every time the panel is enabled, so the visible elements follow the current game mode.
    /// </summary>
    private void OnEnable () {
        bool isMainPark = SystemManager.IsPlayingMainPark();
        fireworkShowGameObject.SetActive(isMainPark);
        miniGameButton.SetActive(isMainPark);
        priceTuningButton.SetActive(!SystemManager.IsPlayingScenario() || ScenarioManager.Instance.currentScenario.CanChangeEntitiesPrice);
        
        waterParkTip.SetActive(SystemManager.IsPlayingWaterPark());

        UpdateAdditionalValues();
    }

    protected override void SetLevelText () {
        // Shows the player's level instead of an entity level.
        levelText.text = Account.Instance.PlayerLevel.ToString();
    }

    public override void SetCurrentPriceText () {
        currentPriceText.text = parkEntrance.GetCurrentPrice().ToString();
    }

    public override void RefreshDetailedStatsValues () {
        if (statsPanel != null) {
            statsPanel.priceQuality = GetPriceQualityText();
            statsPanel.RefreshDetailedStatsValues();
        }
    }

    public override void RefreshPricePanel () {
        // Uses the stored entrance price, so an uncommitted edit is dropped on reopen; unlike the
        // entity panel, no limit text is set.
        currentPriceText.text = parkEntrance.GetCurrentPrice().ToString();
        priceSlider.normalizedValue = ((float) parkEntrance.GetCurrentPrice() / (float) maxPricingAllowed);
        UpdatePriceQualityTextInPricePanel();
    }

    public override void RefreshMoneyBar () {
        // Does not call the base method, so the message and collector views are never toggled
        // here. Like the entity panel, it floors the cash, plays the sound when the shown amount
        // rises, and fills the bar with cash divided by storage.
        int previousCashAmountToShow = cashAmountToShow;
        cashAmountToShow = Mathf.FloorToInt(parkEntrance.Cash);
        UpdateCurrentCashText();

        if (previousCashAmountToShow < cashAmountToShow && !SoundManager.Instance.IsSoundFXPlaying()) {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.ProgressBar, 1f);
        }

        moneyBarStorageText.text = Localization.Instance.StringFormatGameCurrency(parkEntrance.GetStorageAmount(), false);
        moneyBarSlider.normalizedValue = ((float) cashAmountToShow / (float) parkEntrance.GetStorageAmount());
    }

    protected override bool ApplyNewPricing () {
        // Only an actual price change counts; the base class then forces the simulation update and
        // saves.
        if (temporaryPrice == parkEntrance.GetCurrentPrice()) {
            return false;
        }

        parkEntrance.SetCurrentPrice(temporaryPrice);
        return true;
    }

    protected override void SetMaxPricingAllowed () {
        if (parkEntrance != null) {
            // The limit is three times the default price, floored, but never below the current
            // price. For example, a default of 10.5 gives 31, and a current price of 40 raises the
            // limit to 40. When there is no entrance yet, the previous limit is kept.
            maxPricingAllowed = Mathf.Max(Mathf.FloorToInt(SimulationManager.Instance.ParkEntranceDefaultPrice * 3.0f), parkEntrance.GetCurrentPrice());
        }
    }

    /// <summary>
    /// Left empty so the entrance header keeps its existing background.
    /// </summary>
    protected override void SetHeaderBackgroundColor (CardRarityEnum cardRarity) {

    }

    protected override string GetPriceQualityText () {
        // Based on temporaryPrice, so the label tracks edits before they are committed.
        return EnumToStringConverter.GetStringForEntrancePriceBonusType(parkEntrance.GetPriceBonusRatioStatus(temporaryPrice));
    }

    protected override void UpdatePriceQualityTextInPricePanel () {
        priceQualityInSliderText.text = GetPriceQualityText();
    }

    public override void UI_MoneyBarPressed () {
        parkEntrance.CollectCash(true, false);
        UpdateCurrentCashText();
    }

    #region EVENTS
    public void HandleEvent (IComparable gameEvent, System.Object data) {
        // Unity reports a destroyed object as equal to null, so this catches events that arrive
        // after the panel was destroyed but before it unregistered.
        if (this == null) {
            return;
        }

        // Inactive panels ignore events, and only PresimFinished causes a refresh.
        if (!isActiveAndEnabled) {
            return;
        }

        if (gameEvent is ParkEditorEvent) {
            switch ((ParkEditorEvent) gameEvent) {
                case ParkEditorEvent.PresimFinished:
                RefreshInfoPanel();
                break;
            }
        }
    }

    public override void Dispose () {
        EventSystem.Unregister(this, typeof(ParkEditorEvent));
    }
    #endregion

    public void UI_StartFireworkShow () {
        var viewManagerSystem = ViewManager.Instance;

        // Below the unlock level, the error view is added only if it is not already showing, and
        // the show does not start.
        if (Account.Instance.PlayerLevel < MarketingCampaignsManager.Instance.GetLevelToUnlockHeartCurrency) {
            if (!viewManagerSystem.IsActiveView((int) ViewEnum.FireworkMessage)) {
                viewManagerSystem.AddView((int) ViewEnum.FireworkMessage, Localization.Instance.GetLocalizedString(view__firework_landmark__error));
            }
            
            return;
        }

        // The right panel is closed before the firework show view opens.
        viewManagerSystem.RemoveView((int) ViewEnum.RightPanel, null, false);

        viewManagerSystem.AddView((int) ViewEnum.FireworkShow, null);
    }

    protected override void UpdateAdditionalValues () {
        // The fill is 1 when the show is locked and 0 when it is not on cooldown.
        if (Account.Instance.PlayerLevel < MarketingCampaignsManager.Instance.GetLevelToUnlockHeartCurrency) {
            fireworkShowProgressBackground.fillAmount = 1f;
            return;
        }

        var landmarksManager = LandmarksManager.Instance;

        if (landmarksManager.IsFireworksShowOnCooldown) {
            var cooldownTime = landmarksManager.GetFireworksShowCooldownTime();
            var fireworksShowData = landmarksManager.GetFireworksShowData();

            if (fireworksShowData != null && fireworksShowData.cooldown > 0 && cooldownTime != null) {
                // During a cooldown, the fill is the remaining minutes over the cooldown length;
                // for example, 30 of 120 minutes gives 0.25. Missing data, a zero cooldown or no
                // time left gives a full fill.
                if (cooldownTime.Value.TotalMinutes > 0) {
                    var currentUsageTime = cooldownTime.Value;
                    if (currentUsageTime < TimeSpan.Zero) {
                        currentUsageTime = TimeSpan.Zero;
                    }

                    fireworkShowProgressBackground.fillAmount = currentUsageTime == TimeSpan.Zero ? 0f : (float) (currentUsageTime.TotalMinutes / fireworksShowData.cooldown);
                } else {
                    fireworkShowProgressBackground.fillAmount = 1f;
                }
            } else {
                fireworkShowProgressBackground.fillAmount = 1f;
            }
        } else {
            fireworkShowProgressBackground.fillAmount = 0f;
        }
    }

    /// <summary>
    /// Left empty so the base entity setup never runs; the entrance is located in Start instead.
    /// </summary>
    public override void SetParkEntity (ParkEntity parkEntity) {
        /// EMPTY to hide generic behavior
    }

    protected override void SetHeaderText () {
        /// EMPTY to hide generic behavior
    }

    protected override void SetUpgradeButtonVisiblity () {
        /// EMPTY to hide generic behavior
    }

    protected override void ResetStatBarsVisibility () {
        /// EMPTY to hide generic behavior
    }

    protected override void SetStatBarsVisibility () {
        /// EMPTY to hide generic behavior
    }

    public override void MoveEntityButtonPressed () {
        /// EMPTY to hide generic behavior
    }

    public override void UI_UpgradeButtonPressed () {
        /// EMPTY to hide generic behavior
    }
}
