/*
 * Runs the shared logic for info panels of park objects that charge a price and build up cash,
 * leaving the price source, price bounds, quality text and money bar contents to subclasses.
 * Update polls on a timer to refresh the money bar and any extra values while the bar is shown.
 * Price editing works only on temporaryPrice, which the slider and the plus and minus buttons
 * change. That price is committed only when the price panel is closed, through ConfirmNewPricing
 * and the subclass's ApplyNewPricing. The message text, the money bar group and the collector
 * object are shown one at a time.
 */
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.GeneratedEnums;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Player;

public abstract class InfoPanelCollectable : InfoPanel {
    /// <summary>
    /// Seconds between money bar refreshes driven from Update.
    /// </summary>
    protected const float CURRENT_CASH_UPDATE_FREQUENCY = 2f;

    /// <summary>
    /// Price being edited in the tuning panel; the object itself keeps its old price until
    /// ConfirmNewPricing runs.
    /// </summary>
    protected int temporaryPrice;

    /// <summary>
    /// Whole-number cash last written to the money bar; subclasses compare the old and new values
    /// to decide whether to play the progress sound.
    /// </summary>
    protected int cashAmountToShow;

    /// <summary>
    /// Upper end of the slider range and the stop for the plus button, written by
    /// SetMaxPricingAllowed during RefreshInfoPanel.
    /// </summary>
    protected int maxPricingAllowed;

    protected float timeToUpdate;

    [Space]
    [SerializeField]
    protected GameObject priceTuningButton;

    [SerializeField]
    protected Image priceTuningPanel;

    [SerializeField]
    protected Text messageText;

    [SerializeField]
    protected GameObject moneyBarGroup;

    [SerializeField]
    protected GameObject moneyBarCollector;

    [SerializeField]
    protected Text moneyBarStorageText;

    [SerializeField]
    protected Text moneyBarCurrentCashText;

    [SerializeField]
    protected Slider moneyBarSlider;

    [SerializeField]
    protected Text currentPriceText;

    [SerializeField]
    protected Slider priceSlider;

    [SerializeField]
    protected Button priceButtonPlus;

    [SerializeField]
    protected Button priceButtonMinus;

    [SerializeField]
    protected Text priceQualityInSliderText;

    [SerializeField]
    protected Text expensivePriceText;

    [Space]
    [SerializeField]
    protected GameObject miniGameButton;

    public abstract void RefreshPricePanel ();

    public abstract void SetCurrentPriceText ();

    protected abstract bool ApplyNewPricing ();

    protected abstract void SetMaxPricingAllowed ();

    protected abstract string GetPriceQualityText ();

    protected abstract void UpdatePriceQualityTextInPricePanel ();

    public abstract void UI_MoneyBarPressed ();

    /// <summary>
    /// The timer keeps counting while the bar is hidden, but a refresh fires only when the group is
    /// active or not assigned. For example, if the bar is hidden for 10 s and then shown, the timer
    /// is already at least 2, so the refresh happens on the first visible frame.
    /// </summary>
    protected void Update () {
        timeToUpdate += Time.deltaTime;
        if (moneyBarGroup == null || moneyBarGroup.activeSelf) {
            if (timeToUpdate >= CURRENT_CASH_UPDATE_FREQUENCY) {
                RefreshMoneyBar();
                UpdateAdditionalValues();
                timeToUpdate = 0f;
            }
        }
    }

    protected virtual void UpdateAdditionalValues () {
    }

    /// <summary>
    /// Switches to the money bar view, but only when all three objects are assigned. Subclasses
    /// call this first and may then swap in the collector view.
    /// </summary>
    public virtual void RefreshMoneyBar () {
        if (moneyBarGroup != null && messageText != null && moneyBarCollector != null) {
            messageText.gameObject.SetActive(false);
            moneyBarCollector.SetActive(false);
            moneyBarGroup.SetActive(true);
        }
    }

    /// <summary>
    /// SetMaxPricingAllowed must run before RefreshPricePanel because the slider position is the
    /// current price divided by maxPricingAllowed.
    /// </summary>
    public override void RefreshInfoPanel (){
        SetLevelText();
        SetHeaderText();
        SetMaxPricingAllowed();
        RefreshDetailedStatsValues();
        RefreshPricePanel();
        RefreshMoneyBar();
    }

    /// <summary>
    /// Closing the panel is the only place a price edit is committed; it does nothing when the
    /// panel is already closed.
    /// </summary>
    public void ClosePricePanel () {
        if (priceTuningPanel.IsActive()) {
            ConfirmNewPricing();
            priceTuningPanel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// When the subclass reports a change, the simulation is recalculated synchronously and
    /// ParkChanged is dispatched, asking for a server save but not a world save. The cash text and
    /// stats are refreshed whether or not anything changed.
    /// </summary>
    protected void ConfirmNewPricing () {
        if (ApplyNewPricing()) {
            SimulationManager.Instance.ForceSynchronousSimulationCalculations();
            EventSystem.Dispatch(ParkEditorEvent.ParkChanged, new ParkChangedEventParameter {
                parkEntiyChanged = null,
                shouldCauseServerSave = true,
                shouldSaveWorld = false
            });
        }
        UpdateCurrentCashText();
        RefreshDetailedStatsValues();
    }

    public override void RefreshDetailedStatsValues () {
        if (statsPanel != null) {
            statsPanel.priceQuality = GetPriceQualityText();
            statsPanel.RefreshDetailedStatsValues();
        }
    }

    protected void UpdatePriceText () {
        currentPriceText.text = Mathf.FloorToInt(temporaryPrice).ToString();

        // The tutorial hears about every edit step from the slider and buttons, not only confirmed
        // prices.
        EventSystem.Dispatch(TutorialEvent.Tutorial, "PriceChanged");
    }

    protected void UpdateSliderPosition () {
        // Maps the edited price onto the slider; for example, 15 with a maximum of 30 gives 0.5.
        priceSlider.normalizedValue = ((float) temporaryPrice / (float) maxPricingAllowed);
    }

    /// <summary>
    /// Ignored for flat rides and coasters while a scenario forces free rides. Otherwise the slider
    /// value is turned back into a whole price by rounding, so 0.52 × 30 = 15.6 becomes 16. The
    /// slider itself is not repositioned, because it is the source of the value.
    /// </summary>
    public void UI_OnPriceSliderValueChanged () {
        if (currentParkEntity != null && SystemManager.IsPlayingScenario() && ScenarioManager.Instance.currentScenario.ForceFreeRides) {
            if (ParkEntityIdentityHelper.IsParkEntityFlatRide(currentParkEntity.parkEntityData) || ParkEntityIdentityHelper.IsParkEntityCoaster(currentParkEntity.parkEntityData)) {
                return;
            }
        }

        temporaryPrice = Mathf.RoundToInt(priceSlider.normalizedValue * maxPricingAllowed);
        UpdatePriceText();
        UpdatePriceQualityTextInPricePanel();
    }

    /// <summary>
    /// Works as a toggle and always hides the stats panel first. Opening reloads the panel from the
    /// stored price; closing commits the edit.
    /// </summary>
    public void UI_PriceTuningButtonPressed () {
        if (statsPanel != null) {
            statsPanel.gameObject.SetActive(false);
        }

        if (!priceTuningPanel.IsActive()) {
            RefreshPricePanel();
            priceTuningPanel.gameObject.SetActive(true);
        } else {
            ClosePricePanel();
        }
    }

    public void UI_PriceTuningMinusButtonPressed () {
        if (currentParkEntity != null && SystemManager.IsPlayingScenario() && ScenarioManager.Instance.currentScenario.ForceFreeRides) {
            if (ParkEntityIdentityHelper.IsParkEntityFlatRide(currentParkEntity.parkEntityData) || ParkEntityIdentityHelper.IsParkEntityCoaster(currentParkEntity.parkEntityData)) {
                return;
            }
        }

        // Stops at zero; because the price moves in steps of 1, it lands exactly on 0.
        if (!Mathf.Approximately(temporaryPrice, 0f)) {
            temporaryPrice -= 1;
            UpdatePriceText();
            UpdateSliderPosition();
        }
    }

    public void UI_PriceTuningPlusButtonPressed () {
        if (currentParkEntity != null && SystemManager.IsPlayingScenario() && ScenarioManager.Instance.currentScenario.ForceFreeRides) {
            if (ParkEntityIdentityHelper.IsParkEntityFlatRide(currentParkEntity.parkEntityData) || ParkEntityIdentityHelper.IsParkEntityCoaster(currentParkEntity.parkEntityData)) {
                return;
            }
        }

        // Stops once the edited price equals maxPricingAllowed.
        if (!Mathf.Approximately(temporaryPrice, maxPricingAllowed)) {
            temporaryPrice += 1;
            UpdatePriceText();
            UpdateSliderPosition();
        }
    }

    public override void UI_InfoButtonPressed () {
        // Commits any pending price before the base info button behaviour runs.
        if (priceTuningPanel.IsActive()) {
            ClosePricePanel();
        }

        base.UI_InfoButtonPressed();
    }

    protected void UpdateCurrentCashText () {
        moneyBarCurrentCashText.text = Localization.Instance.StringFormatGameCurrency(cashAmountToShow, false);
    }

    /// <summary>
    /// Hides both the money bar group and the collector object. Since Update only refreshes while
    /// the group is active, the message stays until something else calls RefreshMoneyBar.
    /// </summary>
    public void SetMessageToShow (string message) {
        if (moneyBarGroup != null && messageText != null && moneyBarCollector != null) {
            messageText.text = message;
            messageText.gameObject.SetActive(true);
            moneyBarGroup.SetActive(false);
            moneyBarCollector.SetActive(false);
        }
    }

    public override void CloseInfoPanel () {
        // Commits a pending price only when the price panel is open, then hides the stats panel
        // and this panel.
        ClosePricePanel();

        if (statsPanel != null) {
            statsPanel.gameObject.SetActive(false);
        }

        this.gameObject.SetActive(false);
    }
}
