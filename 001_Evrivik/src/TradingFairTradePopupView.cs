/*
 * Runs a popup where the player puts one card into a slot and trades multiples of it, plus hearts,
 * for cards of another rarity. UpdateView fills the slot from a BaseCardData, loads the
 * TradingFairData for that card's rarity and resets the trade count. The plus and minus arrows,
 * tapped or held, step that count through UI_SetCardAmount, which clamps it and refreshes the
 * arrows, count text, mystery-card label and trade button. UI_TradeCard spends the cards and
 * hearts, grants the new cards and closes the popup. While open, the view takes focus from the
 * selection view it found active and listens to two input events, and TransitionOut undoes both.
 */
using System.Collections.Generic;
using UnityEngine;
using Evrivik.RCTM.Views;
using Copper.Module.ViewManagerSystem;
using UnityEngine.UI;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Database;

public class TradingFairTradePopupView : BaseView
{
    /// <summary>
    /// Localization keys. CardAmountToken's text takes two arguments, the cards to give and the
    /// cards owned; the error keys become the trade button's message, and the last two label the
    /// mystery card count.
    /// </summary>
    static readonly string CardAmountToken = "card__collection";
    static readonly string EmptySlotToken = "view__trading_landmark__error__empty_slot";
    static readonly string NotEnoughHeartsToken = "view__trading_landmark__error__no_heart";
    static readonly string NotEnoughCardsToken = "view__trading_landmark__error__no_less";
    static readonly string NoMoreCardsToken = "view__trading_landmark__error__no_card";
    static readonly string NoMoreSpecialCardsToken = "view__trading_landmark__error__no_special";
    static readonly string CopiesToken = "view__trading_landmark__copies_info";
    static readonly string CopyToken = "view__trading_landmark__copy_info";

    /// <summary>
    /// Joined around the count to build the mystery card label, for example "x3 " followed by the
    /// localized copies text.
    /// </summary>
    static readonly string StringX = "x";
    static readonly string StringSpace = " ";

    [Header("Given Card")]
    [SerializeField]
    BuildMenuCardUI currentGivenPEData;

    [Header("Card Amount Group")]
    [SerializeField]
    GameObject cardAmountGameObject;
    [SerializeField]
    Text cardAmountText;
    [SerializeField]
    Image plusButton;
    [SerializeField]
    Image minusButton;

    [Header("Trade Group")]
    [SerializeField]
    ShowTextOnButtonClick tradeButton;
    [SerializeField]
    Text tradeButtonText;

    [Header("Received Card")]
    [SerializeField]
    GameObject mysteryCard;
    [SerializeField]
    Image mysteryCardBackground;
    [SerializeField]
    private GameObject mysteryCardLegendaryBackground;
    [SerializeField]
    Text mysteryCardAmount;
    [SerializeField]
    Sprite[] mysteryCardSprites;

    [SerializeField]
    Material desaturateMaterial;

        /// <summary>
        /// Holds the rules for the slotted card's rarity and stays null until a card is placed,
        /// which UI_SetCardAmount and RefreshTradeButton check for. currentCardAmount counts
        /// trades, not cards, so the cards given are currentCardAmount times amountGiven.
        /// </summary>
        TradingFairData tradingFairData;
        int currentCardAmount;

        /// <summary>
        /// Fetched from the slot's GameObject on the first card placement and cached, so later
        /// placements only replay it.
        /// </summary>
        PopAnim givenCardPopAnim;

        /// <summary>
        /// Hold-to-repeat timing: while the pointer stays down on an arrow, Update steps the count
        /// once every delay seconds, and nextTime is the earliest moment of the next step.
        /// </summary>
        private float delay = 0.5f;
        private float nextTime;

        /// <summary>
        /// Set when a press starts on an arrow and cleared when any single touch ends;
        /// shouldIncreaseAmount records which arrow started it.
        /// </summary>
        bool isPointerDown;
        bool shouldIncreaseAmount;

        /// <summary>
        /// The selection view found active on open; it loses focus here and gets it back on close.
        /// </summary>
        private ParkEntitySelectionView buildMenuView;

        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {

            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuOpen);

            // Each open adds one subscription per event, so the matching removals in TransitionOut
            // keep handlers from stacking when the popup is opened again.
            InputSystem.onUiSingleTouchEnded += OnSingleTouchEndedHandler;
            InputSystem.onScreenInputOnUI += OnScreenInputOnUIHandler;

            // The view with this id is fetched as a ParkEntitySelectionView only when it is
            // active, and is then told it lost focus; TransitionOut gives focus back.
            if (ViewManager.Instance.IsActiveView(313982909))
            {
                buildMenuView = ViewManager.Instance.GetActiveView<ParkEntitySelectionView>(313982909);
                if(buildMenuView != null)
                {
                    buildMenuView.ViewLostFocus();
                }
            }

            base.TransitionIn(onInComplete);
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            InputSystem.onUiSingleTouchEnded -= OnSingleTouchEndedHandler;
            InputSystem.onScreenInputOnUI -= OnScreenInputOnUIHandler;

            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuClose);

            base.TransitionOut(onOutComplete);

            // buildMenuView is not cleared, so it keeps the reference from the last open. Focus
            // returns only after the base transition-out has started.
            if(buildMenuView != null)
            {
                buildMenuView.ViewGainedFocus();
            }
        }

        public override void OnBackButtonPressedCallBack()
        {
            base.OnBackButtonPressedCallBack();
            UI_CloseView();
        }

        public override void UpdateView(object data)
        {
            // A null payload closes the view with the same id that UI_CloseView removes.
            if (data == null)
            {
                ViewManager.Instance.RemoveView(-1498908782);
                return;
            }

            if (data is BaseCardData entity)
            {
                // Nothing changes when there is no slot, the same card is dropped again, or the
                // selection view's static filterUpgrade flag is set, so the current count and
                // rules are kept.
                if (currentGivenPEData == null || currentGivenPEData.entity == entity || ParkEntitySelectionView.filterUpgrade)
                {
                    return;
                }

                // Sets the slot up as a draggable, non-greyed card outside the build menu before
                // Initialize draws it.
                currentGivenPEData.inBuildMenu = false;
                currentGivenPEData.entity = entity;
                currentGivenPEData.isDraggable = true;
                currentGivenPEData.shouldGreyedOutCard = false;
                currentGivenPEData.Initialize(entity);
                currentGivenPEData.gameObject.SetActive(true);

                if (!givenCardPopAnim) { givenCardPopAnim = currentGivenPEData.GetComponent<PopAnim>(); }
                if (givenCardPopAnim) { givenCardPopAnim.Replay(); }

                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.StatsPopIn);

                // The rarity rules must be loaded before the three calls below, since each of them
                // reads tradingFairData. SetCardAmount also resets the count for the new card.
                tradingFairData = LandmarkDatabase.GetTradingFairData(entity.cardRarity);
                SetCardAmount();
                RefreshTradeButton();

                SetMysteryCard();

                // Finishes the tutorial step only while a step is running and its trigger is the
                // fair's drag-and-drop step.
                if (TutorialManager.Instance.IsInStep && TutorialManager.Instance.currentTuto.triggerId == "DragAndDropMGRInFair")
                {
                    TutorialManager.Instance.FinishStep(false);
                }
            }
        }

        private void Update()
        {
            // Repeats the arrow's step every delay seconds while the pointer is held.
            // OnScreenInputOnUIHandler already made the first step and set nextTime one delay
            // ahead.
            if (isPointerDown && Time.time >= nextTime)
            {
                UI_SetCardAmount(shouldIncreaseAmount);
                nextTime = Time.time + delay;
            }
        }

        /// <summary>
        /// Steps the trade count by one and clamps it. The lower bound is checked first, so the
        /// count never drops below 1 here; otherwise it is capped at owned divided by amountGiven,
        /// rounded down. With 10 owned and amountGiven 3, stepping from 3 to 4 gives 12 &gt;= 10,
        /// so the count falls back to 10 / 3 = 3. Does nothing before a card's rules are loaded.
        /// </summary>
        public void UI_SetCardAmount(bool shouldIncrease)
        {
            if (tradingFairData != null)
            {
                if (shouldIncrease)
                {
                    currentCardAmount++;
                }
                else
                {
                    currentCardAmount--;
                }

                if (currentCardAmount <= 1)
                {
                    currentCardAmount = 1;
                }
                else if (currentCardAmount * tradingFairData.amountGiven >= currentGivenPEData.entity.ownedCard.amount)
                {
                    currentCardAmount = currentGivenPEData.entity.ownedCard.amount / tradingFairData.amountGiven;
                }

                // All four refreshes read the new count, so they must run after the clamp.
                RefreshArrows();
                RefreshMysteryCardAmount();
                RefreshCardAmount();
                RefreshTradeButton();
            } 
        }

        /// <summary>
        /// Trades the current count. For a count of 2 and amountGiven 3, six cards and twice
        /// heartCost hearts are spent. The &amp;&amp; chain short-circuits, so hearts are consumed
        /// only after the owned-card and CanTradeCard checks pass; if any check fails, nothing
        /// happens and the popup stays open.
        /// </summary>
        public void UI_TradeCard()
        {
            int cardAmountToDeduct = currentCardAmount * tradingFairData.amountGiven;
            // Read before ConsumeHeartCurrency so the analytics event reports the balance held
            // before the trade.
            int walletHeart = Wallet.Instance.HeartCurrency;
            if (currentGivenPEData.entity.ownedCard != null
                && currentGivenPEData.entity.ownedCard.CanTradeCard(cardAmountToDeduct) 
                && Wallet.Instance.ConsumeHeartCurrency(tradingFairData.heartCost * currentCardAmount))
            {
                var eventAttributes = new Dictionary<string, object>();
                eventAttributes.Add("fairPlayerLevel", Account.Instance.PlayerLevel);
                eventAttributes.Add("fairCost", tradingFairData.heartCost * currentCardAmount);
                eventAttributes.Add("fairCardAmountReceived", currentCardAmount);
                eventAttributes.Add("fairCardRarityReceived", tradingFairData.rarityOutput.ToString());
                eventAttributes.Add("fairGivenCardId", currentGivenPEData.entity.identificationName);
                eventAttributes.Add("fairGivenCardLevel", currentGivenPEData.entity.ownedCard.Level);
                // Logged before TradeCard below, so this is the owned amount before the deduction.
                eventAttributes.Add("fairPreviousGivenCardAmount", currentGivenPEData.entity.ownedCard.amount);
                eventAttributes.Add("fairHeartsWallet", walletHeart);
                AnalyticsWrapper.SendEvent(AnalyticsConstants.TradingFairLandmarkUsedEventName, eventAttributes);

                // The cards leave the slot's stack first. Then currentCardAmount cards of the
                // output rarity are granted, and the objective event fires before the popup
                // closes.
                currentGivenPEData.entity.ownedCard.TradeCard(cardAmountToDeduct);

                CardInventory.Instance.GiveTradingFairCard(tradingFairData.rarityOutput, currentCardAmount);
                EventSystem.Dispatch(ObjectiveEnum.TradingFair);

                ViewManager.Instance.RemoveView(-1498908782);
            }
        }

        public void UI_CloseView()
        {
            ViewManager.Instance.RemoveView(-1498908782);
        }

        /// <summary>
        /// Resets both arrows to their default material. It then greys minus at a count of 1 or
        /// less, and greys plus when another step would go past the owned amount. With 10 owned and
        /// amountGiven 3, a count of 3 gives 9 &gt; 10 - 3, so plus is greyed; at 2, 6 &gt; 7 is
        /// false and plus stays active.
        /// </summary>
        private void RefreshArrows()
        {
            if (minusButton.material != null)
            {
                minusButton.material = null;
            }

            if (plusButton.material != null)
            {
                plusButton.material = null;
            }

            if (currentCardAmount <= 1)
            {
                minusButton.material = desaturateMaterial;
            }

            if (currentCardAmount * tradingFairData.amountGiven >= currentGivenPEData.entity.ownedCard.amount)
            {
                plusButton.material = desaturateMaterial;
            }

            if (currentCardAmount * tradingFairData.amountGiven > currentGivenPEData.entity.ownedCard.amount - tradingFairData.amountGiven)
            {
                plusButton.material = desaturateMaterial;
            }
        }

    private void SetCardAmount()
    {
        // The count group is hidden for Legendary input cards, so those cards show no arrows.
        cardAmountGameObject.SetActive(tradingFairData.rarityInput != CardRarityEnum.Legendary);

        if (tradingFairData != null)
        {
            // Starts at one trade when at least one trade's worth of cards is owned, and otherwise
            // at zero, which RefreshTradeButton treats as not enough cards.
            currentCardAmount = currentGivenPEData.entity.ownedCard.amount >= tradingFairData.amountGiven ? 1 : 0;

            RefreshCardAmount();
            RefreshArrows();
        }
    }

    private void RefreshCardAmount()
    {
        // Formats the count text with the cards the current count would give and the total owned;
        // a count of 2, amountGiven 3 and 10 owned pass 6 and 10.
        if (cardAmountText)
        {
            cardAmountText.text = string.Format(Localization.Instance.GetLocalizedString(CardAmountToken),
                tradingFairData.amountGiven * currentCardAmount,
                currentGivenPEData.entity.ownedCard.amount);
        }
    }

    /// <summary>
    /// Shows the heart cost for the current count and decides whether trading is allowed. The
    /// checks run in order, and the first one that fails sets the button's message: no rules or
    /// slot, too few hearts, a count of 0 or less, fewer cards than one trade needs, then a Special
    /// output whose whole set is already owned.
    /// </summary>
    private void RefreshTradeButton()
    {
            if (tradeButtonText != null)
            {
                var cost = tradingFairData != null ? tradingFairData.heartCost * currentCardAmount : 0;
                tradeButtonText.text = cost.ToString();
            }

            if (tradeButton != null)
            {
                // The button is switched back on at every refresh because the empty-slot case
                // below hides it.
                if (!tradeButton.gameObject.activeSelf)
                {
                    tradeButton.gameObject.SetActive(true);
                }

                bool shouldActivateButton = true;
                bool shouldShowMessage = true;

                if (tradingFairData == null || currentGivenPEData == null)
                {
                    shouldActivateButton = false;
                    tradeButton.Message = EmptySlotToken;
                    // Only this case hides the button entirely; the other failures leave it
                    // visible but inactive, showing their message.
                    shouldShowMessage = false;
                }
                else if (Wallet.Instance.HeartCurrency < tradingFairData.heartCost * currentCardAmount)
                {
                    shouldActivateButton = false;
                    tradeButton.Message = NotEnoughHeartsToken;
                }
                else if (currentCardAmount <= 0)
                {
                    shouldActivateButton = false;
                    tradeButton.Message = NotEnoughCardsToken;
                }
                else if (currentGivenPEData.entity.ownedCard.amount < tradingFairData.amountGiven)
                {
                    shouldActivateButton = false;
                    tradeButton.Message = NoMoreCardsToken;
                }
                else if (tradingFairData.rarityOutput == CardRarityEnum.Special && CardInventory.Instance.IsOwningAllCardsFromRarity(tradingFairData.rarityOutput, true))
                {
                    shouldActivateButton = false;
                    tradeButton.Message = NoMoreSpecialCardsToken;
                }

                // An inactive button is also desaturated, and an active one has its material
                // cleared.
                tradeButton.SwitchButtonEffect(shouldActivateButton);

                if (tradeButton.ButtonToAffect.image != null)
                {
                    tradeButton.ButtonToAffect.image.material = shouldActivateButton ? null : desaturateMaterial;
                }

                if (!shouldShowMessage)
                {
                    tradeButton.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Picks the background sprite by the output rarity's enum value minus one, so the sprite
        /// array follows that order; an enum value of 2 would use index 1. A Legendary output turns
        /// on its own background object and hides the normal one.
        /// </summary>
        private void SetMysteryCard()
        {
            var spriteId = (int)tradingFairData.rarityOutput - 1;
            if (mysteryCardBackground && mysteryCardSprites.Length > spriteId)
            {
                mysteryCardBackground.sprite = mysteryCardSprites[spriteId];
            }

            RefreshMysteryCardAmount();

            // Must run before the next line, which reads this object's activeSelf so that exactly
            // one of the two backgrounds is shown.
            mysteryCardLegendaryBackground.SetActive(tradingFairData.rarityOutput == CardRarityEnum.Legendary);

            mysteryCardBackground.gameObject.SetActive(!mysteryCardLegendaryBackground.activeSelf);

            if (!mysteryCard.activeSelf)
            {
                mysteryCard.SetActive(true);
            }
        }

        private void RefreshMysteryCardAmount()
        {
            if (mysteryCardAmount)
            {
                // Uses the plural key only for counts above 1, so counts of 0 and 1 read as
                // singular; a count of 3 gives "x3 " followed by the plural text.
                var stringCardAmountType = currentCardAmount > 1 ? CopiesToken : CopyToken;
                mysteryCardAmount.text = StringX + currentCardAmount.ToString() + StringSpace + Localization.Instance.GetLocalizedString(stringCardAmountType);
            }

        }

        /// <summary>
        /// Starts a hold on the plus or minus arrow, found by matching the parent GameObject of
        /// each arrow image. Presses elsewhere, and any press while a hold is already running, are
        /// ignored. The first step happens at once and nextTime is set one delay ahead, so the
        /// second step comes after the press has been held for 0.5 seconds.
        /// </summary>
        void OnScreenInputOnUIHandler(GameObject target, Vector2 inputPosition)
        {
            if (isPointerDown)
            {
                return;
            }

            if (target == plusButton.transform.parent.gameObject)
            {
                shouldIncreaseAmount = true;
                nextTime = Time.time + delay;
                isPointerDown = true;
            }
            else if (target == minusButton.transform.parent.gameObject)
            {
                shouldIncreaseAmount = false;
                nextTime = Time.time + delay;
                isPointerDown = true;
            }

            if (isPointerDown)
            {
                UI_SetCardAmount(shouldIncreaseAmount);
            }
        }

        void OnSingleTouchEndedHandler(Vector2 currentPosition)
        {
            // A single touch ending anywhere stops the hold.
            isPointerDown = false;
        }

}
