/*
 * Opens the trading fair screen. On entry it switches the main HUD to its info-only mode, clears
 * thought bubbles, removes one view, dispatches a clean-UI game state event, frees memory, fills
 * the rules table and adds the view with id 313982909, the id the trade popup later fetches as a
 * ParkEntitySelectionView. The rules table has four rows, one for each input rarity from Common to
 * Legendary, filled from LandmarkDatabase. UpdateView reacts to the selection view's UI type by
 * collapsing or expanding the rules panel, except on iPad. Closing dispatches the event that
 * leaves the trading fair state.
 */
using UnityEngine;
using Evrivik.RCTM.Views;
using Copper.Module.ViewManagerSystem;
using System;
using Evrivik.RCTM.Cardulum;
using UnityEngine.UI;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GeneratedEnums;
using DG.Tweening;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.MemoryManagement;

public class TradingFairView : BaseView
{
    /// <summary>
    /// Format keys for the rules rows. The rarity key takes an amount and a reward rarity name, and
    /// the amount keys take an amount and the given rarity; the singular one is used only for the
    /// Legendary row.
    /// </summary>
    static readonly string view__trading_landmark__trading__rarity = "view__trading_landmark__trading__rarity";
    static readonly string view__trading_landmark__trading__amount = "view__trading_landmark__trading__amount";
    static readonly string view__trading_landmark__trading__amount_singular = "view__trading_landmark__trading__amount_singular";

    /// <summary>
    /// Singular colored rarity names, used for each row's reward.
    /// </summary>
    static readonly string enum__card_rarity__rare_colored = "enum__card_rarity__rare_colored";
    static readonly string enum__card_rarity__epic_colored = "enum__card_rarity__epic_colored";
    static readonly string enum__card_rarity__legendary_colored = "enum__card_rarity__legendary_colored";
    static readonly string enum__card_rarity__special_colored = "enum__card_rarity__special_colored";

    /// <summary>
    /// Plural colored rarity names, used for the cost of the first three rows.
    /// </summary>
    static readonly string enum__plural__card_rarity__common_colored = "enum__plural__card_rarity__common_colored";
    static readonly string enum__plural__card_rarity__rare_colored = "enum__plural__card_rarity__rare_colored";
    static readonly string enum__plural__card_rarity__epic_colored = "enum__plural__card_rarity__epic_colored";
    static readonly string Pack_Tutorial_Fair = "Pack_Tutorial_Fair";

    /// <summary>
    /// Each numbered group of three texts forms one rules row. Any of them may be left unassigned,
    /// since each is null-checked before use.
    /// </summary>
    [SerializeField]
    private Text rewardCardAmount1;
    [SerializeField]
    private Text heartCost1;
    [SerializeField]
    private Text cardCost1;

    [SerializeField]
    private Text rewardCardAmount2;
    [SerializeField]
    private Text heartCost2;
    [SerializeField]
    private Text cardCost2;

    [SerializeField]
    private Text rewardCardAmount3;
    [SerializeField]
    private Text heartCost3;
    [SerializeField]
    private Text cardCost3;

    [SerializeField]
    private Text rewardCardAmount4;
    [SerializeField]
    private Text heartCost4;
    [SerializeField]
    private Text cardCost4;

    [Space]
    [SerializeField]
    private Transform rulesBackgroundTransform;

    /// <summary>
    /// Reused for each row in turn while the table is filled, so once InitializeCardRules has run
    /// it holds the Legendary rules.
    /// </summary>
    private TradingFairData tradingFairData;

    public override void TransitionIn(ViewTransitionComplete onInComplete)
    {
        // The base transition starts before the sound and the HUD changes.
        base.TransitionIn(onInComplete);

        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuOpen);

        ViewManager.Instance.UpdateView(1092875299, MainHUDView.UpdateViewCommand.ChangeToOnlyInfoUIView);
        PeepsThoughtsDisplayManager.Instance.OnThoughtBubblesViewTapped();
        ViewManager.Instance.RemoveView(-113180429);

        EventSystem.Dispatch(GameStateEvent.CleanUIGameState);

        MemoryCleaner.CleanMemory();

        InitializeCardRules();

        // Added last, after the memory cleanup and the rules table.
        ViewManager.Instance.AddView(313982909);

    }

    public override void TransitionOut(ViewTransitionComplete onOutComplete)
    {
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuClose);

        // Dispatched before the base transition-out starts.
        EventSystem.Dispatch(GameStateEvent.QuitTradingFairLandmarkState);

        base.TransitionOut(onOutComplete);
    }

    private void Start()
    {
        // Starts the fair tutorial only when the tutorial pack has not been bought. Start runs
        // once per component lifetime, not on each transition.
        if (!Shop.Instance.PurchasedPack.Contains(Pack_Tutorial_Fair))
            EventSystem.Dispatch(TutorialEvent.Tutorial, "OpenFair");
    }

    public override void UpdateView(System.Object data)
    {
        if (data is ParkEntitySelectionView.SelectionViewUIType viewUIType)
        {
            // On iPad, changes to the selection view's UI type are ignored and the rules panel
            // keeps its current scale.
            if (DeviceSpecificUtils.IsiPadDevice())
            {
                return;
            }

            if (viewUIType == ParkEntitySelectionView.SelectionViewUIType.ShowingCards)
            {
                // Showing the cards collapses the rules panel vertically; any other UI
                // type expands it again.
                rulesBackgroundTransform.DOScaleY(0, 0.2f).SetEase(Ease.InOutCubic);
            }
            else
            {
                rulesBackgroundTransform.DOScaleY(1, 0.2f).SetEase(Ease.InOutCubic);
            }
        }
    }

    public void UI_QuestionMark()
    {
        ViewManager.Instance.AddView(1072827408);
    }

    /// <summary>
    /// Each row loads the rules for one input rarity and shows what it yields, its heart cost and
    /// the cards it takes. The reward names are fixed per row, one rarity above the input, rather
    /// than read from rarityOutput. For Common, the row uses amountCreated with the rare name and
    /// amountGiven with the plural common name.
    /// </summary>
    private void InitializeCardRules()
    {
        var localization = Localization.Instance;
        tradingFairData = LandmarkDatabase.GetTradingFairData(CardRarityEnum.Common);
        if (rewardCardAmount1)
        {
            rewardCardAmount1.text = string.Format(localization.GetLocalizedString(view__trading_landmark__trading__rarity), tradingFairData.amountCreated,
                localization.GetLocalizedString(enum__card_rarity__rare_colored));
        }
        if (heartCost1)
        {
            heartCost1.text = tradingFairData.heartCost.ToString();
        }
        if (cardCost1)
        {
            cardCost1.text = string.Format(localization.GetLocalizedString(view__trading_landmark__trading__amount), tradingFairData.amountGiven,
                localization.GetLocalizedString(enum__plural__card_rarity__common_colored));
        }

        tradingFairData = LandmarkDatabase.GetTradingFairData(CardRarityEnum.Rare);
        if (rewardCardAmount2)
        {
            rewardCardAmount2.text = string.Format(localization.GetLocalizedString(view__trading_landmark__trading__rarity), tradingFairData.amountCreated,
                localization.GetLocalizedString(enum__card_rarity__epic_colored));
        }
        if (heartCost2)
        {
            heartCost2.text = tradingFairData.heartCost.ToString();
        }
        if (cardCost2)
        {
            cardCost2.text = string.Format(localization.GetLocalizedString(view__trading_landmark__trading__amount), tradingFairData.amountGiven,
                localization.GetLocalizedString(enum__plural__card_rarity__rare_colored));
        }

        tradingFairData = LandmarkDatabase.GetTradingFairData(CardRarityEnum.Epic);
        if (rewardCardAmount3)
        {
            rewardCardAmount3.text = string.Format(localization.GetLocalizedString(view__trading_landmark__trading__rarity), tradingFairData.amountCreated,
                localization.GetLocalizedString(enum__card_rarity__legendary_colored));
        }
        if (heartCost3)
        {
            heartCost3.text = tradingFairData.heartCost.ToString();
        }
        if (cardCost3)
        {
            cardCost3.text = string.Format(localization.GetLocalizedString(view__trading_landmark__trading__amount), tradingFairData.amountGiven,
                localization.GetLocalizedString(enum__plural__card_rarity__epic_colored));
        }

        tradingFairData = LandmarkDatabase.GetTradingFairData(CardRarityEnum.Legendary);
        if (rewardCardAmount4)
        {
            rewardCardAmount4.text = string.Format(localization.GetLocalizedString(view__trading_landmark__trading__rarity), tradingFairData.amountCreated,
                localization.GetLocalizedString(enum__card_rarity__special_colored));
        }
        if (heartCost4)
        {
            heartCost4.text = tradingFairData.heartCost.ToString();
        }
        if (cardCost4)
        {
            // Only this row uses the singular amount key and a singular rarity name.
            cardCost4.text = string.Format(localization.GetLocalizedString(view__trading_landmark__trading__amount_singular), tradingFairData.amountGiven,
                localization.GetLocalizedString(enum__card_rarity__legendary_colored));
        }
    }
}
