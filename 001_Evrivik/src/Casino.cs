/*
 * Runs a daily prize wheel whose slots come from the landmark database. GenerateWheel fills one
 * slot per database entry, GetCasinoRandomReward draws a slot by weight and pays it into the
 * wallet or builds a card pack, and GiveRandomReward then plays the matching animation or opens
 * the stored pack. BalanceRewardsWeight marks the drawn slot used, zeroes its weight and rescales
 * the rest. slotsWeight, casinoSlotsInfo and the database slot list share one index order.
 * LoadCasino must run first, as it allocates slotsWeight and sets the flag SaveCasino checks; spin
 * cost rises with each used slot, and ShouldGenerateDailyWheel signals a new wheel after local
 * midnight.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Views;

public class Casino
{
    private static readonly string view__casino_landmark__error__not_enough_heart = "view__casino_landmark__error__not_enough_heart";	// OPTIMIZATION: cached
    private static readonly string Casino_SaveCasino = "Casino:SaveCasino"; // OPTIMIZATION: cached
    private static readonly string error_save_before_load = "error_save_before_load";   // OPTIMIZATION: cached
    private static readonly string CardPack199 = "CardPack_03";    // OPTIMIZATION: cached

    /// <summary>
    /// Per-slot draw weight, indexed like casinoSlotsInfo and LandmarkDatabase.CasinoSlotData; a
    /// zero means the slot is used and cannot be drawn. Allocated only in LoadCasino.
    /// </summary>
    private float[] slotsWeight;
    private List<CasinoSlotInfoData> casinoSlotsInfo = new List<CasinoSlotInfoData>();
    public List<CasinoSlotInfoData> CasinoSlotsInfo { get { return casinoSlotsInfo; } }
    /// <summary>
    /// Count of slots won on the current wheel; raised only by BalanceRewardsWeight and reset by
    /// GenerateWheel. It decides between heart and ticket payment and sets the ticket price.
    /// </summary>
    private int numberSlotsUsed;
    public int NumberSlotsUsed { get { return numberSlotsUsed; } }
    private int spinCost;
    public int SpinCost { get { return spinCost; } }
    /// <summary>
    /// Local time at which the current wheel expires, the next local midnight after it was made;
    /// null until loaded or set by ShouldGenerateDailyWheel.
    /// </summary>
    private DateTime? dayEndsInTime;
    public DateTime? DayEndsInTime { get { return dayEndsInTime; } }
    /// <summary>
    /// Wallet balances captured just before a reward is added, so the ceremony can count up from
    /// the old value to the new one.
    /// </summary>
    private ulong previousCoinsAmount;
    private ulong previousTicketsAmount;
    private int previousHeartsAmount;
    /// <summary>
    /// Pack built by the last card or pack reward; GiveRandomReward opens whatever pack was last
    /// stored here.
    /// </summary>
    private CardPack packToOpen;
    /// <summary>
    /// Pack id of the wheel's special-pack slot, set when a wheel is generated and when one is
    /// loaded.
    /// </summary>
    public string SpecialPackIdentificationName = string.Empty;

    /// <summary>
    /// Guards SaveCasino so nothing is written before LoadCasino has run.
    /// </summary>
    private bool isSaveLoaded;
    public struct CasinoSlotInfoData
    {
        public bool isUsed;
        /// <summary>
        /// Meaning depends on rewardType: coin amount, ticket or heart count, card count, or 1 for
        /// packs; rounded to int when paid.
        /// </summary>
        public float value;
        /// <summary>
        /// Card id for card rewards, shop pack id for pack rewards, empty for currencies.
        /// </summary>
        public string identificationName;
        public Evrivik.RCTM.GeneratedEnums.CasinoRewardEnum rewardType;
    }

    /// <summary>
    /// Rebuilds state from the database and the save. Weights start from the database values, then
    /// each saved slot flagged used is replayed through BalanceRewardsWeight without saving, which
    /// restores both numberSlotsUsed and the rescaled weights. With a null save the slot list and
    /// dayEndsInTime are left as they were.
    /// </summary>
    public void LoadCasino(LandmarksSaveData saveData)
    {
        // Set at the start, so any SaveCasino call from this point on passes the guard.
        isSaveLoaded = true;

        slotsWeight = new float[LandmarkDatabase.CasinoSlotData.Count];
        for (int i = 0, c = LandmarkDatabase.CasinoSlotData.Count; i < c; ++i)
        {
            slotsWeight[i] = LandmarkDatabase.CasinoSlotData[i].weight;
        }

        if (saveData != null)
        {
            for (int i = 0, c = saveData.casinoSlotValues.Count; i < c; ++i)
            {
                var casinoSlotsInfoData = new CasinoSlotInfoData();
                // Each saved list is checked on its own, so a shorter name or flag list leaves the
                // missing fields at their defaults, a null name and not used.
                if (i < saveData.casinoSlotValues.Count)
                {
                    casinoSlotsInfoData.value = saveData.casinoSlotValues[i];
                }
                if (i < saveData.casinoSlotIdentificationNames.Count)
                {
                    casinoSlotsInfoData.identificationName = saveData.casinoSlotIdentificationNames[i];
                }
                if (i < saveData.casinoSlotIsUsed.Count)
                {
                    casinoSlotsInfoData.isUsed = saveData.casinoSlotIsUsed[i];
                }
                // The reward type is not read from the save; it comes from the database entry at
                // the same index, so saved slot order must match database order.
                if (i < LandmarkDatabase.CasinoSlotData.Count)
                {
                    casinoSlotsInfoData.rewardType = LandmarkDatabase.CasinoSlotData[i].type;
                }

                casinoSlotsInfo.Add(casinoSlotsInfoData);

                // Must follow the Add above, since BalanceRewardsWeight writes back into
                // casinoSlotsInfo[i].
                if (casinoSlotsInfoData.isUsed)
                {
                    BalanceRewardsWeight(i, false);
                }

                if (casinoSlotsInfoData.rewardType == CasinoRewardEnum.CardPackSpecial)
                {
                    SpecialPackIdentificationName = casinoSlotsInfoData.identificationName;
                }
            }

            dayEndsInTime = JsonUtilityX.String2DateTime(saveData.dayEndsInTime);
        }

        // The price depends on numberSlotsUsed, so it is computed only after the used slots have
        // been replayed.
        RefreshSpinCost();
    }

    public void SaveCasino()
    {
        // Before LoadCasino has run, the game is closed with a localized error and nothing is
        // saved.
        if (!isSaveLoaded)
        {
            SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString(error_save_before_load), Casino_SaveCasino);
            return;
        }

        LandmarksManager.Instance.SaveLandmarks();
    }

    /// <summary>
    /// Returns true when there is no stored end time or it lies before the current local time, and
    /// then moves dayEndsInTime to the next local midnight; it neither builds nor saves the wheel.
    /// If the clock returns null, a stored time is kept and false is returned. Example: end at
    /// 00:00 today and now 09:15, so the wheel is due and the new end is 00:00 tomorrow.
    /// </summary>
    public bool ShouldGenerateDailyWheel()
    {
        var nowDateTime = TimeManager.Instance.GetDateTime();
        if (dayEndsInTime == null || (nowDateTime != null && dayEndsInTime < nowDateTime.Value.ToLocalTime()))
        {
            dayEndsInTime = GetWheelRefreshTime();
            return true;
        }

        return false;
    }

    public bool IsWheelCompleted()
    {
        // An empty wheel counts as completed.
        return casinoSlotsInfo.Count <= 0 || numberSlotsUsed >= casinoSlotsInfo.Count;
    }

    /// <summary>
    /// Tries to pay for a spin and returns whether payment succeeded; currency is spent as a side
    /// effect, so call it once per spin. The first spin costs hearts, later spins cost tickets. It
    /// changes neither numberSlotsUsed nor spinCost.
    /// </summary>
    public bool CanSpinWheel()
    {
        return (numberSlotsUsed == 0 && Wallet.Instance.ConsumeHeartCurrency(spinCost, view__casino_landmark__error__not_enough_heart)) || (numberSlotsUsed > 0 && Wallet.Instance.ConsumeHardCurrency(spinCost));
    }

    /// <summary>
    /// With no slots used the cost is heartCost; with n used it is ticketCost +
    /// (n-1)*ticketIncrement. Example: ticketCost 5, increment 2, three slots used gives 5 + 2*2 =
    /// 9 tickets. BalanceRewardsWeight does not call this, so it must be run after a slot is used.
    /// </summary>
    public void RefreshSpinCost()
    {
        if(numberSlotsUsed == 0)
        {
            spinCost = LandmarkDatabase.CasinoData.heartCost;
        }
        else
        {
            spinCost = LandmarkDatabase.CasinoData.ticketCost + (numberSlotsUsed-1)*LandmarkDatabase.CasinoData.ticketIncrement;
        }
    }

    /// <summary>
    /// Builds a fresh wheel with one unused slot per database entry, in database order, resets
    /// weights to the database values and saves. Coin rewards scale with the park entrance storage
    /// amount, and card rewards roll a rarity and scale the count by player level. Needs
    /// slotsWeight already allocated by LoadCasino.
    /// </summary>
    public void GenerateWheel()
    {
        casinoSlotsInfo.Clear();
        numberSlotsUsed = 0;

        var storageAmount = ParkManager.currentPark.GetParkEntrance().GetStorageAmount();
        for (int i = 0, c = LandmarkDatabase.CasinoSlotData.Count; i < c; i++)
        {
            var slotData = LandmarkDatabase.CasinoSlotData[i];
            float value = 0f;
            var identificationName = string.Empty;

            switch (slotData.type)
            {
                case CasinoRewardEnum.Coins:
                    // Coin value is a percentage of storage: value 10 with storage 5000 gives 500.
                    value = slotData.value * storageAmount / 100;
                    break;
                case CasinoRewardEnum.Ticket:
                    value = slotData.value;
                    break;
                case CasinoRewardEnum.Heart:
                    value = slotData.value;
                    break;
                // Prefers a card of a rolled rarity, reusing an existing one if possible, with a
                // level-scaled count; if none is found, falls back to an unowned card with count
                // 1.
                case CasinoRewardEnum.Card:
                    {
                        var rarity = GetCasinoRandomRarity();
                        var cardData = CardDatabase.GetWeightedRandomCardOfRarity(rarity, tryUseExisting: true);
                        if (cardData != null)
                        {
                            // A throwaway pack with pLevelScale set, built only to fetch the
                            // player-level multiplier.
                            var wrapperPack = new CardPack()
                            {
                                pLevelScale = true
                            };
                            value = Mathf.RoundToInt(LandmarkDatabase.GetCasinoCardDropData(rarity).amount * PlayerLevel.GetCardAmountMultiplierForPlayerLevel(wrapperPack));
                        }
                        else
                        {
                            cardData = CardDatabase.GetWeightedRandomCardNotOwn();
                                
                            value = 1;
                        }

                        // If both lookups fail, the slot keeps an empty identification name.
                        if (cardData != null)
                        {
                            identificationName = cardData.identificationName;
                        }

                        break;
                    }
                // The reverse preference: an unowned card with count 1, else a card of a rolled
                // rarity with a level-scaled count.
                case CasinoRewardEnum.NewCard:
                    {
                        var cardData = CardDatabase.GetWeightedRandomCardNotOwn();
                        value = 1;

                        if (cardData == null)
                        {
                            var rarity = GetCasinoRandomRarity();
                            cardData = CardDatabase.GetWeightedRandomCardOfRarity(rarity, tryUseExisting: true);
                            var wrapperPack = new CardPack()
                            {
                                pLevelScale = true
                            };
                            value = Mathf.RoundToInt(LandmarkDatabase.GetCasinoCardDropData(rarity).amount * PlayerLevel.GetCardAmountMultiplierForPlayerLevel(wrapperPack));
                        }

                        if (cardData != null)
                        {
                            identificationName = cardData.identificationName;
                        }

                        break;
                    }
                case CasinoRewardEnum.CardPack:
                    {
                        value = 1;

                        // Regular pack slots always use this fixed shop pack id.
                        identificationName = CardPack199;
                        break;
                    }
                case CasinoRewardEnum.CardPackSpecial:
                    {
                        value = 1;

                        identificationName = GetCasinoRandomSpecialPackName();
                        SpecialPackIdentificationName = identificationName;
                        break;
                    }
            }

            var casinoSlotData = new CasinoSlotInfoData()
            {
                value = value,
                isUsed = false,
                identificationName = identificationName,
                rewardType = slotData.type
            };

            casinoSlotsInfo.Add(casinoSlotData);
            
            // Restores full database weights, undoing the zeroing done for slots used on the
            // previous wheel.
            slotsWeight[i] = slotData.weight;
        }

        SaveCasino();
    }

    /// <summary>
    /// Plays the presentation for the slot at index after GetCasinoRandomReward has already paid
    /// it: currency rewards animate from the captured previous balance to the current one, and card
    /// and pack rewards dispatch an open-pack event for packToOpen.
    /// </summary>
    public void GiveRandomReward(int index, Vector3 position)
    {
        switch (casinoSlotsInfo[index].rewardType)
        {
            case CasinoRewardEnum.Coins:
                StartCoinCeremony(position, previousCoinsAmount, Wallet.Instance.SoftCurrency);
                break;
            case CasinoRewardEnum.Ticket:
                {
                    StartTicketCeremony(position, previousTicketsAmount, Wallet.Instance.HardCurrency);
                    break;
                }
            case CasinoRewardEnum.Heart:
                {
                    StartHeartCeremony(position, previousHeartsAmount, Wallet.Instance.HeartCurrency);
                    break;
                }
            case CasinoRewardEnum.Card:
            case CasinoRewardEnum.NewCard:
                {
                    if (packToOpen != null)
                    {
                        EventSystem.Dispatch(UIEvent.OpenPackPressed, packToOpen, false, false, false);
                    }
                    break;
                }
            case CasinoRewardEnum.CardPack:
            case CasinoRewardEnum.CardPackSpecial:
                {
                    if (packToOpen != null)
                    {
                        EventSystem.Dispatch(UIEvent.OpenPackPressed, packToOpen, false, false, false);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Marks the slot used, zeroes its weight and scales the rest by 100/(100 - removed weight),
    /// which keeps the sum at 100 if it was 100 before. Example: weights 50, 30, 20; using index 0
    /// gives 0, 60, 40; then using index 1 leaves a total of 40 and index 2 becomes 100. An index
    /// beyond slotsWeight is ignored and nothing is counted.
    /// </summary>
    public void BalanceRewardsWeight(int index, bool shouldSave)
    {
        if (index < slotsWeight.Length)
        {
            var casinoSlotData = casinoSlotsInfo[index];
            casinoSlotData.isUsed = true;
            // The struct is a copy, so the changed value has to be written back into the list.
            casinoSlotsInfo[index] = casinoSlotData;

            var weightedRandomOfIndex = slotsWeight[index];
            slotsWeight[index] = 0;
            numberSlotsUsed++;
            var totalWeight = 100f - weightedRandomOfIndex;

            for (int i = 0, c = slotsWeight.Length; i < c; i++)
            {
                if (slotsWeight[i] == 0) continue;

                // When the removed weight was 100 or more, the remaining slots are set to zero
                // rather than divided by zero or a negative.
                if (totalWeight > 0f)
                {
                    slotsWeight[i] = (slotsWeight[i] * 100f) / totalWeight;
                }
                else
                {
                    slotsWeight[i] = 0f;
                }
            }

            if (shouldSave)
            {
                SaveCasino();
            }
        }
    }

    /// <summary>
    /// Draws a slot index with probability proportional to slotsWeight, applies its reward and
    /// returns the index; it does not mark the slot used, which is left to BalanceRewardsWeight.
    /// Example: weights 0, 60, 40 and a draw of 70 passes the bounds 0 and 60 and stops at 100,
    /// giving index 2. If no bound exceeds the draw, index stays 0.
    /// </summary>
    public int GetCasinoRandomReward()
    {
        int index = 0;

        float rangerReward = 0;
        float totalWeight = 0f;

        for (int i = 0, c = slotsWeight.Length; i < c; ++i)
        {
            totalWeight += slotsWeight[i];
        }

        // Zero-weight slots add nothing to the running sum, so a used slot is never the first
        // bound to exceed the draw.
        var randomSpot = RandomNumberGenerator.Instance.Range(0, (float)totalWeight);
        for (int i = 0, c = slotsWeight.Length; i < c; ++i)
        {
            rangerReward += slotsWeight[i];
            if (randomSpot < rangerReward)
            {
                index = i;
                break;
            }
        }

        var casinoSlotInfo = casinoSlotsInfo[index];
        
        // Use this lock to hold when only one reward of FX will be shown per time
        MainHUDView.ceremonyLock = true;

        switch (casinoSlotInfo.rewardType)
        {
            case CasinoRewardEnum.Coins:
                // The balance before payment is kept for the HUD count-up in GiveRandomReward.
                previousCoinsAmount = Wallet.Instance.SoftCurrency;
                Wallet.Instance.AddSoftCurrency((ulong)UnityEngine.Mathf.RoundToInt(casinoSlotInfo.value), true);
                break;
            case CasinoRewardEnum.Ticket:
                {
                    previousTicketsAmount = Wallet.Instance.HardCurrency;
                    Wallet.Instance.AddHardCurrency(Mathf.RoundToInt(casinoSlotInfo.value), true, true);
                    break;
                }
            case CasinoRewardEnum.Heart:
                {
                    previousHeartsAmount = Wallet.Instance.HeartCurrency;
                    Wallet.Instance.AddHeartCurrency(Mathf.RoundToInt(casinoSlotInfo.value), false);
                    break;
                }
            case CasinoRewardEnum.Card:
            case CasinoRewardEnum.NewCard:
                {
                    // Builds a one-card pack with the slot's count and opens it now;
                    // GiveRandomReward shows it later.
                    var cardData = CardDatabase.GetCardByIdentificationName(casinoSlotInfo.identificationName);

                    if (cardData != null)
                    {
                        var cardPack = new CardPack
                        {
                            identificationName = "casino"
                        };

                        cardPack.AddCard(cardData, Mathf.RoundToInt(casinoSlotInfo.value));
                        cardPack.OpenPack(false);

                        packToOpen = cardPack;
                    }

                    break;
                }
            case CasinoRewardEnum.CardPack:
                {
                    // The slot's id names a shop pack whose articlePack gives the card pack data;
                    // a pack is generated and stored only when both lookups succeed.
                    var shopPack = Shop.GetShopPackOfId(casinoSlotInfo.identificationName);
                    if (shopPack != null)
                    {
                        CardPack cardPack = null;

                        var packData = CardPack.GetCardPackOfPackId(shopPack.articlePack);
                        if (packData != null)
                        {
                            cardPack = new CardPack();
                            cardPack.Generate
                            (
                                packData, 
                                false
                            );

                            cardPack.OpenPack(true);
                            packToOpen = cardPack;
                        }
                    }
                    break;
                }
            // Same path as CardPack, using the season-filtered id picked when the wheel was made.
            case CasinoRewardEnum.CardPackSpecial:
                {
                    var shopPack = Shop.GetShopPackOfId(casinoSlotInfo.identificationName);
                    if (shopPack != null)
                    {
                        CardPack cardPack = null;

                        var packData = CardPack.GetCardPackOfPackId(shopPack.articlePack);
                        if (packData != null)
                        {
                            cardPack = new CardPack();
                            cardPack.Generate
                            (
                                packData, 
                                false
                            );

                            cardPack.OpenPack(true);
                            packToOpen = cardPack;
                        }
                    }
                    break;
                }
        }

        return index;
    }

    /// <summary>
    /// Returns the time left until the next local midnight and caches it in wheelRefreshIn, or
    /// returns null when the clock has no time. Once dayEndsInTime has passed, it also asks the HUD
    /// to refresh so the label can change. Example: at 22:30 local it returns 1h30m.
    /// </summary>
    public TimeSpan? GetWheelRefreshIn()
    {
        var now = TimeManager.Instance.GetDateTime();
        if (now != null)
        {
            var next = now.Value.ToLocalTime().Date.AddDays(1);
            var delta = next - now.Value.ToLocalTime();

            if (delta.TotalMinutes >= 0)
            {
                wheelRefreshIn = delta;
            }
            else
            {
                wheelRefreshIn = null;
            }

            //If wheel has refreshed, update label
            if (dayEndsInTime.Value < now.Value.ToLocalTime())
            {
                ViewManager.Instance.UpdateView(ViewEnum.MainHUDView, true);
            }
        
            return wheelRefreshIn;
        }
        return null;
    }

    private TimeSpan? wheelRefreshIn;

    /// <summary>
    /// Next local midnight, or null when the clock has no time; used as the wheel's expiry.
    /// </summary>
    public DateTime? GetWheelRefreshTime()
    {
        var now = TimeManager.Instance.GetDateTime();
        if (now != null)
        {
            return now.Value.ToLocalTime().Date.AddDays(1);
        }
        return null;
    }

    /// <summary>
    /// Weighted pick of a card rarity from CasinoCardDropData, using the same cumulative method as
    /// GetCasinoRandomReward; falls back to Common if no entry is chosen, as with an empty table.
    /// </summary>
    private CardRarityEnum GetCasinoRandomRarity()
    {
        var countWeight = 0f;
        var totalWeight = 0f;

        foreach (var weights in LandmarkDatabase.CasinoCardDropData)
        {
            totalWeight += weights.weight;
        }

        var randomSpot = RandomNumberGenerator.Instance.Range(0, totalWeight);
        foreach (var weights in LandmarkDatabase.CasinoCardDropData)
        {
            countWeight += weights.weight;
            if (randomSpot < countWeight)
            {
                return weights.rarity;
            }
        }

        return CardRarityEnum.Common;
    }

    /// <summary>
    /// Weighted pick of a special pack id among entries with seasonal 0 or matching the current
    /// season. Both passes apply the same filter, so the draw range and the running sum agree.
    /// Returns an empty string if nothing is picked.
    /// </summary>
    private string GetCasinoRandomSpecialPackName()
    {
        var countWeight = 0f;
        var totalWeight = 0f;

        foreach (var weights in LandmarkDatabase.CasinoCardPackData)
        {
            if(weights.seasonal != 0 && weights.seasonal != SeasonalManager.Instance.SeasonEnum) continue;
            totalWeight += weights.weight;
        }

        var randomSpot = RandomNumberGenerator.Instance.Range(0, totalWeight);
        foreach (var weights in LandmarkDatabase.CasinoCardPackData)
        {
            if(weights.seasonal != 0 && weights.seasonal != SeasonalManager.Instance.SeasonEnum) continue;
            countWeight += weights.weight;
            if (randomSpot < countWeight)
            {
                return weights.identificationName;
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Flies the ticket VFX from the given position to the HUD counter and lerps the counter from
    /// the old amount to the new one; nothing happens if the HUD view is not alive.
    /// </summary>
    public void StartTicketCeremony(Vector3 position, ulong lastHardCurrency, ulong newHardCurrency)
    {
        var mainHUDView = ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView);
        if (mainHUDView != null)
        {
            var elementPosition = position;
            var hudPosition = mainHUDView.GetHardCurrencyHUDPos();
            CelebrationManager.celebrationFXManager.PlayCasinoTicketsVFX(elementPosition, hudPosition, mainHUDView);
            mainHUDView.StartRefreshLerpHardCurrency(lastHardCurrency, newHardCurrency, true);
        }
    }

    /// <summary>
    /// Coin counterpart of the ticket ceremony, aimed at the soft currency counter.
    /// </summary>
    public void StartCoinCeremony(Vector3 position, ulong lastSoftCurrency, ulong newSoftCurrency)
    {
        var mainHUDView = ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView);
        if (mainHUDView != null)
        {
            var elementPosition = position;
            var hudPosition = mainHUDView.GetSoftCurrencyHUDPos();
            CelebrationManager.celebrationFXManager.PlayCasinoCoinsVFX(elementPosition, hudPosition, mainHUDView);
            mainHUDView.StartRefreshLerpSoftCurrency(lastSoftCurrency, newSoftCurrency, true);
        }
    }

    /// <summary>
    /// Heart counterpart, using int amounts and the heart counter position.
    /// </summary>
    public void StartHeartCeremony(Vector3 position, int lastHeartCurrency, int newHeartCurrency)
    {
        var mainHUDView = ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView);
        if (mainHUDView != null)
        {
            var elementPosition = position;
            var hudPosition = mainHUDView.GetHeartHUDPos();
            CelebrationManager.celebrationFXManager.PlayCasinoHeartsVFX(elementPosition, hudPosition, mainHUDView);
            mainHUDView.StartRefreshLerpHeartCurrency(lastHeartCurrency, newHeartCurrency, true);
        }
    }
}
