/*
 * Shows the info panel for a ride or building that owns a CollectableBrick, reading its price and
 * cash from that brick. SetParkEntity caches the brick, starts temporaryPrice from the stored
 * price and sets up the buttons for the kind of entity and game mode. In scenarios that force free
 * rides, it locks the price controls of flat rides and coasters, and the display methods report
 * zero for them. The price limit is three times the brick's default price. When the entity's
 * identification name is in the park's collective price list, which the checkbox toggles, a
 * committed price is copied to every entity with that name.
 */
using System;
using System.Linq;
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

public class InfoPanelCollectableEntities : InfoPanelCollectable {
    [Space]
    [SerializeField]
    private GameObject coasterEditButton;

    [SerializeField]
    private GameObject colorSelectionButton;

    [SerializeField]
    private RectTransform levelIconRectTransform;

    [Space]
    [SerializeField]
    protected GameObject priceTuningCheckmark;

    [SerializeField]
    protected GameObject bottom;

    [SerializeField]
    protected GameObject bottomLight;

    [SerializeField]
    protected GameObject applyAllGroup;

    [SerializeField]
    protected LayoutGroup panelLayoutGroup;

    /// <summary>
    /// Cached in SetParkEntity; the price, cash and quality methods read it instead of fetching the
    /// brick again.
    /// </summary>
    private CollectableBrick collectableBrick;
    /// <summary>
    /// Whether this entity's identification name is in collectivePriceChangeEntitiesIds;
    /// RefreshInfoPanel reloads it from the park and the checkbox flips it.
    /// </summary>
    private bool priceTuningCheckboxChecked;

    public override void SetParkEntity (ParkEntity parkEntity) {
        // The base call comes first so currentParkEntity is set before the scenario checks below
        // read it.
        base.SetParkEntity(parkEntity);
        collectableBrick = parkEntity.construction.GetBrick<CollectableBrick>();
        // Starts editing from the stored price so the first slider or button step is relative to
        // it.
        temporaryPrice = collectableBrick.CurrentPrice;

        var coasterBrick = parkEntity.construction.GetBrick<CoasterBrick>();
        var isCoaster = coasterBrick != null;
        coasterEditButton.SetActive(isCoaster);
        colorSelectionButton.SetActive(parkEntity.parkEntityData.recolor);
        levelIconRectTransform.gameObject.SetActive(!isCoaster);
        miniGameButton.SetActive(parkEntity.parkEntityData.miniGame && SystemManager.IsPlayingMainPark());
    
        // Hidden only in scenarios that disallow price changes.
        priceTuningButton.SetActive(!SystemManager.IsPlayingScenario() || ScenarioManager.Instance.currentScenario.CanChangeEntitiesPrice);
        if (SystemManager.IsPlayingScenario() && ScenarioManager.Instance.currentScenario.ForceFreeRides) {
            if (ParkEntityIdentityHelper.IsParkEntityFlatRide(currentParkEntity.parkEntityData) || ParkEntityIdentityHelper.IsParkEntityCoaster(currentParkEntity.parkEntityData)) {
                // The controls are disabled and desaturated; the plus, minus and slider handlers
                // make the same check and return early anyway.
                priceSlider.interactable = false;
                priceSlider.image.material = desaturateMaterial;
                
                priceButtonMinus.interactable = false;
                priceButtonMinus.image.material = desaturateMaterial;

                priceButtonPlus.interactable = false;
                priceButtonPlus.image.material = desaturateMaterial;
            }
        }

        RefreshInfoPanel();
    }

    public override void RefreshInfoPanel () {
        // The base refresh shows the money bar first. The messages below then replace it, with the
        // unfinished message taking priority over the not-connected one.
        base.RefreshInfoPanel();
        SetUpgradeButtonVisiblity();
        SetHeaderBackgroundColor(currentParkEntity.parkEntityData.cardRarity);

        if (!currentParkEntity.IsOpen) {
            SetMessageToShow(Localization.Instance.GetLocalizedString("view__park_entity_info__unfinished_coaster"));
        } else if (!currentParkEntity.ConnectedToEntrance) {
            SetMessageToShow(Localization.Instance.GetLocalizedString("view__park_entity_info__not_connected"));
        }

        // Resynced from the park each refresh, so the checkmark reflects the shared list even if
        // another panel changed it.
        priceTuningCheckboxChecked = ParkManager.currentPark.collectivePriceChangeEntitiesIds.Contains(currentParkEntity.parkEntityData.identificationName);

        if (priceTuningCheckboxChecked) {
            priceTuningCheckmark.SetActive(true);
        } else {
            priceTuningCheckmark.SetActive(false);
        }

        // Coasters always, and flat rides under forced free rides, get the compact layout: no
        // apply-all group, bottomLight in place of bottom, and 20 units of bottom padding. Nothing
        // here switches back to the full layout for other entities.
        if (ParkEntityIdentityHelper.IsParkEntityCoaster(currentParkEntity.parkEntityData) || (SystemManager.IsPlayingScenario() && ScenarioManager.Instance.currentScenario.ForceFreeRides && ParkEntityIdentityHelper.IsParkEntityFlatRide(currentParkEntity.parkEntityData))) {
            applyAllGroup.SetActive(false);
            bottom.SetActive(false);
            bottomLight.SetActive(true);
            panelLayoutGroup.padding.bottom = 20;
        }

    }

    protected override void SetHeaderText () {
        headerText.text = currentParkEntity.ParkEntityName;
    }

    public override void RefreshPricePanel () {
        // For forced-free rides, the panel shows price 0, an empty slider, the GoodValue label and
        // a limit of 0.
        if (SystemManager.IsPlayingScenario() && ScenarioManager.Instance.currentScenario.ForceFreeRides) {
            if (ParkEntityIdentityHelper.IsParkEntityFlatRide(currentParkEntity.parkEntityData) || ParkEntityIdentityHelper.IsParkEntityCoaster(currentParkEntity.parkEntityData)) {
                currentPriceText.text = 0.ToString();
                priceSlider.normalizedValue = 0;
                priceQualityInSliderText.text = EnumToStringConverter.GetStringForEntrancePriceBonusType(EntrancePriceBonusTypeEnum.GoodValue);
                expensivePriceText.text = 0.ToString();
                return;
            }
        }

        if (collectableBrick != null) {
            // Shows the stored price, not temporaryPrice, so reopening the panel discards an edit
            // that was never committed.
            currentPriceText.text = collectableBrick.CurrentPrice.ToString();
            priceSlider.normalizedValue = ((float) collectableBrick.CurrentPrice / (float) maxPricingAllowed);
            UpdatePriceQualityTextInPricePanel();
            UpdatePriceLimitsTextInPricePanel();
        } else {
            currentPriceText.text = string.Empty;
            priceQualityInSliderText.text = string.Empty;
            priceSlider.normalizedValue = 0f;
        }
    }

    public override void RefreshMoneyBar () {
        base.RefreshMoneyBar();

        if (collectableBrick != null) {
            // When a collector booth influences the brick, the collector object is shown instead
            // of the cash bar.
            if (collectableBrick.IsInfluencedByCollectorBooth) {
                moneyBarCollector.SetActive(true);
                moneyBarGroup.SetActive(false);
            } else {
                int previousCashAmountToShow = cashAmountToShow;
                // Cash is floored for display; for example, 41.7 shows as 41. The sound plays only
                // when the shown whole amount went up and no other effect is playing.
                cashAmountToShow = Mathf.FloorToInt(collectableBrick.Cash);
                UpdateCurrentCashText();

                if (previousCashAmountToShow < cashAmountToShow && !SoundManager.Instance.IsSoundFXPlaying()) {
                    SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.ProgressBar, 1f);
                }

                int storageAmount;
                // Storage capacity at the entity's current level. The bar fill is cash divided by
                // storage, for example 41 / 120 ≈ 0.34.
                currentParkEntity.Storage(currentParkEntity.Level, out storageAmount);

                moneyBarStorageText.text = Localization.Instance.StringFormatGameCurrency(storageAmount, false);
                moneyBarSlider.normalizedValue = (float) cashAmountToShow / storageAmount;
            }
        } else {
            moneyBarStorageText.text = string.Empty;
            moneyBarSlider.normalizedValue = 0f;
        }
    }

    public override void SetCurrentPriceText () {
        // Applies the same forced-free-ride rule as RefreshPricePanel, showing 0.
        if (SystemManager.IsPlayingScenario() && ScenarioManager.Instance.currentScenario.ForceFreeRides) {
            if (ParkEntityIdentityHelper.IsParkEntityFlatRide(currentParkEntity.parkEntityData) || ParkEntityIdentityHelper.IsParkEntityCoaster(currentParkEntity.parkEntityData)) {
                currentPriceText.text = 0.ToString();
                return;
            }
        }
        if (collectableBrick != null) {
            currentPriceText.text = collectableBrick.CurrentPrice.ToString();
        } else {
            currentPriceText.text = string.Empty;
        }
    }

    /// <summary>
    /// With no card, the upgrade button is always hidden.
    /// </summary>
    protected override void SetUpgradeButtonVisiblity () {
        if (currentCard == null) {
            upgradeButton.gameObject.SetActive(false);
            return;
        }

        //Only allow for upgradable rides for now
        upgradeButton.gameObject.SetActive(currentCard.IsUpgradable());
    }

    protected override bool ApplyNewPricing () {
        var parkEntityName = collectableBrick.entity.parkEntityData.identificationName;
        // No change is reported when the price is unchanged and the entity is not in the
        // collective list. An entity in the list is always applied, so ConfirmNewPricing
        // dispatches ParkChanged even when the price is the same.
        if (collectableBrick == null || (temporaryPrice == collectableBrick.CurrentPrice && !ParkManager.currentPark.collectivePriceChangeEntitiesIds.Contains(parkEntityName))) {
            return false;
        }

        // Every entity sharing the identification name receives the edited price. The membership
        // test inside the loop gives the same answer on each pass, so either every entity in the
        // list is updated or none is.
        var parkEntityList = ParkManager.currentPark.GetParkEntitiesById(parkEntityName);
        if (parkEntityList != null) {
            foreach (ParkEntity parkEntity in parkEntityList) {
                if (ParkManager.currentPark.collectivePriceChangeEntitiesIds.Contains(parkEntityName)) {
                    CollectableBrick brick = parkEntity.construction.GetBrick<CollectableBrick>();
                    brick.CurrentPrice = temporaryPrice;
                }
            }
        }


        // The displayed entity's own brick is always set, whether or not it is in the collective
        // list.
        collectableBrick.CurrentPrice = temporaryPrice;
        return true;
    }

    protected override void SetLevelText () {
        levelText.text = currentParkEntity.Level.ToString();
    }

    /// <summary>
    /// Three times the brick's default price; for example, a default of 12 gives 36, and no brick
    /// gives 0. Unlike the park entrance, the limit is not raised to cover a current price above
    /// it.
    /// </summary>
    protected override void SetMaxPricingAllowed () {
        int defaultPrice = 0;
        var brick = currentParkEntity.construction.GetBrick<CollectableBrick>();
        if (brick != null) {
            defaultPrice = brick.GetDefaultPrice();
        }

        maxPricingAllowed = 3 * defaultPrice;
    }

    protected override void SetStatBarsVisibility () {
        //empty
    }

    protected override void ResetStatBarsVisibility () {
        //empty
    }

    public override void RefreshDetailedStatsValues () {
        if (statsPanel != null) {
            statsPanel.priceQuality = GetPriceQualityText();
            statsPanel.RefreshDetailedStatsValues();
        }
    }

    public override void UI_UpgradeButtonPressed () {
        // Commits a pending price first, and if the stats panel is open, closes it through the
        // info button toggle before the base upgrade flow runs.
        if (priceTuningPanel.IsActive()) {
            ClosePricePanel();
        }
        if (statsPanel != null && statsPanel.gameObject.activeSelf) {
            UI_InfoButtonPressed();
        }
        base.UI_UpgradeButtonPressed();
    }

    /// <summary>
    /// Opens the ride customization view for this entity and closes the right panel.
    /// </summary>
    public void UI_CoasterCustomizeButton () {
        ViewManager.Instance.AddView((int) ViewEnum.RideCustomization, currentParkEntity);
        ViewManager.Instance.RemoveView((int) ViewEnum.RightPanel, null, false);
    }

    protected override string GetPriceQualityText () {
        // Forced-free rides always report GoodValue.
        if (SystemManager.IsPlayingScenario() && ScenarioManager.Instance.currentScenario.ForceFreeRides) {
            if (ParkEntityIdentityHelper.IsParkEntityFlatRide(currentParkEntity.parkEntityData) || ParkEntityIdentityHelper.IsParkEntityCoaster(currentParkEntity.parkEntityData)) {
                return EnumToStringConverter.GetStringForEntrancePriceBonusType(EntrancePriceBonusTypeEnum.GoodValue);
            }
        }
        SimulationParameters.RidePriceRatioBonusInfo status = null;

        if (collectableBrick != null) {
            // A price of 0 is looked up as a price difference of -6 instead of 0. The label falls
            // back to "N/A" when there is no brick or no bonus info is returned.
            if (temporaryPrice == 0) {
                status = SimulationParameters.GetRidePriceBonus(collectableBrick.GetPriceDifference(-6));
            } else {
                status = SimulationParameters.GetRidePriceBonus(collectableBrick.GetPriceDifference(temporaryPrice));
            }
        }

        if (status == null) {
            return "N/A";
        }

        return EnumToStringConverter.GetStringForEntrancePriceBonusType(status.status);
    }

    protected override void UpdatePriceQualityTextInPricePanel () {
        priceQualityInSliderText.text = GetPriceQualityText();
    }

    private void UpdatePriceLimitsTextInPricePanel () {
        expensivePriceText.text = maxPricingAllowed.ToString();
    }

    /// <summary>
    /// Collects the brick's cash and clears the entity's icon marker to None. The brick is fetched
    /// again from the entity rather than taken from the cache.
    /// </summary>
    public override void UI_MoneyBarPressed () {
        if (currentParkEntity != null) {
            var brick = currentParkEntity.construction.GetBrick<CollectableBrick>();
            if (brick != null) {
                brick.CollectCash(true, false);
                UpdateCurrentCashText();
                ParkEntitiesIconMarkerManager.Instance.UpdateAndShowParkEntityIconMarker(currentParkEntity, ParkEntityIconMarker.Marker.None);
            }
        }
    }

    /// <summary>
    /// Flips the checkmark and the flag together, then writes the new state to the park's list.
    /// </summary>
    public void UI_PriceTuningCheckBoxPressed () {
        if (!priceTuningCheckboxChecked) {
            priceTuningCheckmark.SetActive(true);
        } else {
            priceTuningCheckmark.SetActive(false);
        }

        priceTuningCheckboxChecked = !priceTuningCheckboxChecked;
        ListingPriceTunerBuildingsChecked();
    }

    /// <summary>
    /// The list is keyed by identification name, so checking one entity covers every entity of the
    /// same kind in the park.
    /// </summary>
    public void ListingPriceTunerBuildingsChecked () {
        var SelectedBuildingName = currentParkEntity.parkEntityData.identificationName;

        if (priceTuningCheckboxChecked) {
            ParkManager.currentPark.AddEntityIdToColletivePriceChangeList(SelectedBuildingName);
        } else {
            ParkManager.currentPark.RemoveEntityIdFromColletivePriceChangeList(SelectedBuildingName);
        }
    }
}
