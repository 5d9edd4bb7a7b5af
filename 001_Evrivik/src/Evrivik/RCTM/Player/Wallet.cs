/*
 * Holds the player's four balances (coins, tickets, hearts and fame) in one lazily created
 * instance, and is the one path through which they are spent, granted, read and saved. Each
 * consume method checks the balance first; on a shortfall that check can open a yes/no dialog
 * offering the shop, whose accept and close callbacks open the shop tab and send an analytics
 * event. Every change goes through SaveWallet, which merges all changes made in one frame into a
 * single save that a coroutine runs on the next frame. LoadWallet must run before any change,
 * because SaveWallet closes the game when isLoaded is false; it either reads saved data or seeds
 * the starting balances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Debugging;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Views;
using UnityEngine;

namespace Evrivik.RCTM.Player
{
    /// <summary>
    /// Plain class, not a component: callers reach the single object through Instance, and its
    /// balances live until Dispose drops the static reference.
    /// </summary>
    public class Wallet
    {
        // Singleton Variable
        private static Wallet instance;

        #region Variables

        // Currency
        protected ulong softCurrency;
        /// <summary>
        /// Tickets are stored unsigned, while the ticket add and consume methods take an int and
        /// cast it to ulong.
        /// </summary>
        protected ulong hardCurrency;
        /// <summary>
        /// Hearts are the only signed balance, so GetCurrencyOfType casts them to ulong and
        /// HasEnoughHeartCurrency compares them as float.
        /// </summary>
        protected int heartCurrency;
        // Event System Strings
        private static readonly string HeartReceived = "HeartReceived";

        // Analytics
        private static readonly string typeOfMissingFunds = "typeOfMissingFunds";
        /// <summary>
        /// Keys of the insufficient-funds analytics payload, filled in by GotoShopView and
        /// ClosePopupShopView.
        /// </summary>
        private static readonly string insufficientFundsAnswer = "insufficientFundsAnswer";
        private static readonly string insufficientFundsParkContext = "insufficientFundsParkContext";
        /// <summary>
        /// Answer values for that payload: Yes when the player accepts the shop dialog, No when it
        /// is closed.
        /// </summary>
        private static readonly string Yes = "Yes";
        private static readonly string No = "No";
        /// <summary>
        /// Localization key and context tag that SaveWallet passes to CloseGame when a save is
        /// attempted before the wallet is loaded.
        /// </summary>
        private static readonly string error_save_before_load = "error_save_before_load";
        private static readonly string WalletSaveWallet = "Wallet:SaveWallet";

        /// <summary>
        /// The fame currency
        /// </summary>
        protected ulong fameCurrency;

        /// <summary>
        /// Set by LoadWallet before any data is read; SaveWallet refuses to run while this is
        /// false, and the debug setters load first when it is false.
        /// </summary>
        public bool isLoaded;

        // Helper Variables
        private static readonly string park_expansion__error__not_enough_money_title = "park_expansion__error__not_enough_money_title";
        /// <summary>
        /// Localization keys for the dialog text and title used by GotoShop, one pair per currency.
        /// </summary>
        private static readonly string park_expansion__error__not_enough_money = "park_expansion__error__not_enough_money";
        private static readonly string park_expansion__error__not_enough_ticket_title = "park_expansion__error__not_enough_ticket_title";
        private static readonly string park_expansion__error__not_enough_ticket = "park_expansion__error__not_enough_ticket";
        private static readonly string park_expansion__error__not_enough_card_title = "park_expansion__error__not_enough_card_title";
        private static readonly string park_expansion__error__not_enough_card = "park_expansion__error__not_enough_card";
        /// <summary>
        /// Used only when a card pack is missing during a scenario; that message goes to the shop
        /// popup instead of a yes/no dialog.
        /// </summary>
        private static readonly string card__scenario__error__not_enough_cards = "card__scenario__error__not_enough_cards";

        /// <summary>
        /// The redirect title fame
        /// </summary>
        private static readonly string RedirectTitleFame = "park_expansion__error__not_enough_fame_title";

        /// <summary>
        /// The redirect description fame
        /// </summary>
        private static readonly string RedirectDescriptionFame = "park_expansion__error__not_enough_fame";

        #endregion

        #region Initializers

        // Internal Constructor
        private Wallet()
        {
        }

        #endregion

        #region Methods

        // Load Wallet
        public void Load()
        {
            // Same as LoadWallet; kept as the public entry point, and the debug setters call it
            // when the wallet is not loaded yet.
            LoadWallet();
        }

        #endregion

        #region Getters & Setters

        /// <summary>
        /// The first access creates a wallet with zero balances and isLoaded false; nothing here
        /// loads it, so Load must be called before any add or consume.
        /// </summary>
        public static Wallet Instance
        {
            get
            {
                // Check if Instance is null
                if (instance == null)
                {
                    // Create New Instance
                    instance = new Wallet();
                }

				return instance;			
			}
		}

        #endregion

        #region Specific Methods

        protected void InitializeSpecific()
        {
            // Seeds coins, tickets and fame from the database starting values; hearts are not
            // touched, so they keep their current value, which is zero on a fresh instance.
            softCurrency = (ulong) ParkDatabase.startingSoftCurrency;
            hardCurrency = (ulong) ParkDatabase.startingHardCurrency;
            fameCurrency = (ulong) ParkDatabase.startingFameCurrency;
        }

        #endregion

        #region Soft Currency

        /// <summary>
        /// Gets the amount of soft currency the player has.
        /// </summary>
        /// <value>The soft currency.</value>
        public ulong SoftCurrency
        {
            get { return softCurrency; }
        }

        /// <summary>
        /// Gets the amount of hard currency the player has.
        /// </summary>
        /// <value>The hard currency.</value>
        public ulong HardCurrency
        {
            get { return hardCurrency; }
        }

        /// <summary>
        /// Gets the amount of Heart currency the player has.
        /// </summary>
        /// <value>The heart currency.</value>
        public int HeartCurrency
        {
            get { return heartCurrency; }
        }

        /// <summary>
        /// Gets the amount of Fame currency the player has.
        /// </summary>
        /// <value>The Fame currency.</value>
        public ulong FameCurrency
        {
            get { return fameCurrency; }
        }

        /// <summary>
        /// Consumes the soft currency.
        /// </summary>
        /// <returns><c>true</c>, if soft currency was consumed, <c>false</c> otherwise.</returns>
        /// <param name="amount">Amount.</param>
        public bool ConsumeSoftCurrency(ulong amount)
        {
            // withShop is true, so a shortfall opens the coin shop dialog before this returns
            // false and the balance stays unchanged.
            if (HasEnoughSoftCurrency(amount, true))
            {
                // The old value is kept so the HUD can animate from the old balance to the new
                // one.
                ulong oldSoftCurrency = softCurrency;
                softCurrency -= amount;
                // Only schedules the save; the write happens on the next frame, after the HUD and
                // events below have run.
                SaveWallet();

                // Update HUD
                MainHUDView hud = ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.Views_MainHUDView) as MainHUDView;
                if (hud != null)
                {
                    hud.StartRefreshLerpSoftCurrency(oldSoftCurrency, softCurrency);
                }
                
                // Objective and achievement listeners receive the spent amount, not the new
                // balance.
                EventSystem.Dispatch(ObjectiveEnum.SpendCoins, amount);
                EventSystem.Dispatch(AchievementEvents.AchievementGoal, AchievementGoalEnum.SpendCoins, amount);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Routes a grant by currency type. The flag reaches coins and tickets as the save flag;
        /// for hearts the same value is passed as AddHeartCurrency's second argument, which
        /// controls the heart animation; for fame it is not used at all.
        /// </summary>
        public void AddCurrencyOfType(CurrencyTypeEnum currencyType, ulong amount, bool savePlayerBasicInfo = true)
        {
            switch (currencyType)
            {
                case CurrencyTypeEnum.Coin:
                    AddSoftCurrency(amount, savePlayerBasicInfo);
                    break;
                case CurrencyTypeEnum.Ticket:
                    // The amount is cast to int, and the ticket tutorial check is always triggered
                    // on this path.
                    AddHardCurrency((int) amount, true, savePlayerBasicInfo);
                    break;
                case CurrencyTypeEnum.Heart:
                    AddHeartCurrency((int) amount, savePlayerBasicInfo);
                    break;
                case CurrencyTypeEnum.Fame:
                    // AddFameCurrency takes no flag and always saves without marking player basic
                    // info.
                    AddFameCurrency(amount);
                    break;
                default:
                    // Unknown types only log an error; no balance changes and nothing is saved.
                    DebugTools.LogError("[Wallet] - Currency of type " + currencyType + " could not be added");
                    break;
            }
        }

        /// <summary>
        /// Adds the soft currency.
        /// </summary>
        /// <param name="amount">Amount.</param>
        public void AddSoftCurrency(ulong amount, bool savePlayerBasicInfo = true)
        {
            // Add currency
            softCurrency += amount;

            // Passing false saves the wallet without marking player basic info for its own save.
            SaveWallet(savePlayerBasicInfo);

            // Coin gains feed the GatherCoins objective and achievement with the added amount.
            EventSystem.Dispatch(ObjectiveEnum.GatherCoins, amount);
            EventSystem.Dispatch(AchievementEvents.AchievementGoal, AchievementGoalEnum.GatherCoins, amount);
        }

        /// <summary>
        /// Checks if the player has enough soft currency.
        /// </summary>
        /// <returns><c>true</c>, if player has enough soft currency, <c>false</c> otherwise.</returns>
        /// <param name="amount">Amount.</param>
        public bool HasEnoughSoftCurrency(ulong amount, bool withShop = true)
        {
            // Example: with 50 coins, asking for 80 with withShop true opens the coin dialog and
            // returns false; asking for 50 returns true with no dialog.
            if (amount > softCurrency && withShop)
            {
                GotoShop(ShopCategoryEnum.Coins);
            }

            return amount <= softCurrency;
        }

        /// <summary>
        /// Routes a spend by type; for coins and fame the int amount is cast to ulong before the
        /// call.
        /// </summary>
        public bool ConsumeCurrencyOfType(CurrencyTypeEnum currencyType, int amount)
        {
            switch (currencyType)
            {
                case CurrencyTypeEnum.Coin:
                    return ConsumeSoftCurrency((ulong) amount);
                case CurrencyTypeEnum.Ticket:
                    return ConsumeHardCurrency(amount);
                case CurrencyTypeEnum.Heart:
                    return ConsumeHeartCurrency(amount);
                case CurrencyTypeEnum.Fame:
                    return ConsumeFameCurrency((ulong) amount);
                default:
                    DebugTools.LogError("[Wallet] - Currency of type " + currencyType + " could not be consumed");
                    return false;
            }
        }

        /// <summary>
        /// Hearts are widened to ulong; an unknown type logs and returns 0, which looks the same as
        /// an empty balance to the caller.
        /// </summary>
        public ulong GetCurrencyOfType(CurrencyTypeEnum currencyType)
        {
            switch (currencyType)
            {
                case CurrencyTypeEnum.Coin:
                    return SoftCurrency;
                case CurrencyTypeEnum.Ticket:
                    return HardCurrency;
                case CurrencyTypeEnum.Heart:
                    return (ulong) HeartCurrency;
                case CurrencyTypeEnum.Fame:
                    return FameCurrency;
                default:
                    DebugTools.LogError("[Wallet] - Currency of type " + currencyType + " could not be found");
                    return 0;
            }
        }

        #endregion

        #region Cash

        /// <summary>
        /// Consumes the hard currency.
        /// </summary>
        /// <returns><c>true</c>, if hard currency was consumed, <c>false</c> otherwise.</returns>
        /// <param name="amount">Amount.</param>
        public bool ConsumeHardCurrency(int amount)
        {
            // The int amount is widened to float by HasEnoughHardCurrency, and a shortfall opens
            // the ticket shop dialog.
            if (HasEnoughHardCurrency(amount, true))
            {
                ulong oldHardCurrency = hardCurrency;
                // Cast to ulong so it can be subtracted from the unsigned ticket balance.
                hardCurrency -= (ulong) amount;
                // Unlike coins, ticket spending sends no objective or achievement events.
                SaveWallet();

                // Update HUD
                MainHUDView hud = ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.Views_MainHUDView) as MainHUDView;
                if (hud != null)
                {
                    hud.StartRefreshLerpHardCurrency(oldHardCurrency, hardCurrency);
                }
                
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds the hard currency.
        /// </summary>
        /// <param name="amount">Amount.</param>
        public void AddHardCurrency(int amount, bool triggerTuto = true, bool savePlayerBasicInfo = true)
        {
            // Add currency
            hardCurrency += (ulong) amount;

            // Wallet save is scheduled before the tutorial check runs.
            SaveWallet(savePlayerBasicInfo);

            if (triggerTuto)
            {
                // triggerTuto false skips the tutorial check, for example when a caller grants
                // tickets outside the normal flow.
                TutorialView.CheckOnEnoughTicket();
            }
        }

        /// <summary>
        /// Checks if the player has enough hard currency.
        /// </summary>
        /// <returns><c>true</c>, if player has enough hard currency, <c>false</c> otherwise.</returns>
        /// <param name="amount">Amount.</param>
        public bool HasEnoughHardCurrency(float amount, bool withShop = true)
        {
            // Both sides are compared as float, so the ulong balance is converted to float here
            // and on the return line.
            if (amount > hardCurrency && withShop)
            {
                GotoShop(ShopCategoryEnum.Tickets);
            }

            return amount <= hardCurrency;
        }

        #endregion

        #region Cash2

        /// <summary>
        /// Consumes the hearts.
        /// </summary>
        /// <returns><c>true</c>, if hearts was consumed, <c>false</c> otherwise.</returns>
        /// <param name="amount">Amount.</param>
        public bool ConsumeHeartCurrency(int amount, string message = null)
        {
            // Hearts use a message instead of withShop: a null or empty message means no popup on
            // a shortfall.
            if (HasEnoughHeartCurrency(amount, message))
            {
                int oldHeartCurrency = heartCurrency;
                heartCurrency -= amount;
                // Heart changes never mark player basic info for saving.
                SaveWallet(false);

                // Update HUD
                MainHUDView hud = ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.Views_MainHUDView) as MainHUDView;
                if (hud != null)
                {
                    hud.StartRefreshLerpHeartCurrency(oldHeartCurrency, heartCurrency);
                }
                
                // false tells listeners not to play the heart animation when hearts are spent.
                EventSystem.Dispatch(WalletEvents.HeartCurrencyChanged, false);
                EventSystem.Dispatch(ObjectiveEnum.SpendHearts, amount);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Grants hearts and marks the account as having received its first heart on every call,
        /// whatever the amount.
        /// </summary>
        public void AddHeartCurrency(int amount, bool shouldAnimateHeart = true)
        {
            // Add 
            heartCurrency += amount;
            Account.Instance.HasReceivedFirstHeart = true;
            // Saved without marking player basic info, as with heart spending.
            SaveWallet(false);
            // Listeners receive shouldAnimateHeart, so callers choose whether the HUD plays the
            // gain animation.
            EventSystem.Dispatch(WalletEvents.HeartCurrencyChanged, shouldAnimateHeart);
            // Notifies the tutorial system with the HeartReceived step name.
            EventSystem.Dispatch(TutorialEvent.Tutorial, HeartReceived);
            EventSystem.Dispatch(ObjectiveEnum.GatherHearts, amount);
        }

        /// <summary>
        /// Checks if the player has enough hearts.
        /// </summary>
        /// <returns><c>true</c>, if player has enough amount, <c>false</c> otherwise.</returns>
        /// <param name="amount">Amount.</param>
        public bool HasEnoughHeartCurrency(float amount, string message = null)
        {
            // On a shortfall with a message, any open shop popup is removed first so only one is
            // shown, then it is reopened with the localized message as its data.
            if (amount > heartCurrency && !string.IsNullOrEmpty(message))
            {
                if (ViewManager.Instance.IsActiveView(ViewEnum.Views_PopUpShopView))
                {
                    ViewManager.Instance.RemoveView(ViewEnum.Views_PopUpShopView);
                }

                ViewManager.Instance.AddView(ViewEnum.Views_PopUpShopView, (object) Localization.Instance.GetLocalizedString(message));
            }

            // The float amount is compared with the int balance; the popup does not change this
            // result.
            return amount <= heartCurrency;
        }

        #endregion

        #region Fame Currency

        /// <summary>
        /// Consumes the fame currency.
        /// </summary>
        /// <returns><c>true</c>, if fame currency was consumed, <c>false</c> otherwise.</returns>
        /// <param name="amount">Amount.</param>
        public bool ConsumeFameCurrency(ulong amount)
        {
            // Called with the default withShop, so a fame shortfall always opens the fame shop
            // dialog.
            if (HasEnoughFameCurrency(amount))
            {
                ulong oldFameCurrency = fameCurrency;
                fameCurrency -= amount;
                // Uses the default flag, so fame spending also marks player basic info, unlike
                // fame gains.
                SaveWallet();

                // Update HUD
                MainHUDView hud = ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.Views_MainHUDView) as MainHUDView;
                if (hud != null)
                {
                    hud.StartRefreshLerpFameCurrency(oldFameCurrency, fameCurrency);
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds the fame currency.
        /// </summary>
        /// <param name="amount">Amount.</param>
        public void AddFameCurrency(ulong amount)
        {
            // Add currency
            fameCurrency += amount;
            // Fame gains save without marking player basic info.
            SaveWallet(false);
        }

        /// <summary>
        /// Checks if the player has enough fame currency.
        /// </summary>
        /// <returns><c>true</c>, if player has enough fame currency, <c>false</c> otherwise.</returns>
        /// <param name="amount">Amount.</param>
        public bool HasEnoughFameCurrency(ulong amount, bool withShop = true)
        {
            // Same rule as coins: the dialog opens only when the balance is short and withShop is
            // true.
            if (amount > fameCurrency && withShop)
            {
                GotoShop(ShopCategoryEnum.Fame);
            }

            return amount <= fameCurrency;
        }
        #endregion

        #region Shortcuts to shop

        /// <summary>
        /// Gotoes the shop.
        /// </summary>
        /// <param name="currency">Currency.</param>
        /// <param name="entity">Entity.</param>
        /// <param name="message">Message.</param>
        /// <param name="title">Title.</param>
        /// <param name="localize">If set to <c>true</c> localize.</param>
        public void GotoShop(ShopCategoryEnum currency, BaseCardData entity = null, string message = null, string title = null, bool localize = true)
        {
            // During a scenario a missing card pack shows a fixed message in the shop popup
            // instead of the yes/no dialog, and the tutorial check below is skipped.
            if (currency == ShopCategoryEnum.CardsPack && SystemManager.IsPlayingScenario())
            {
                ViewManager.Instance.RemoveView(ViewEnum.Views_PopUpShopView);
                ViewManager.Instance.AddView(ViewEnum.Views_PopUpShopView, (object) Localization.Instance.GetLocalizedString(card__scenario__error__not_enough_cards));
                return;
            }

            // The tutorial can block the redirect; then no dialog is shown and no analytics event
            // is sent.
            if (!TutorialManager.Instance.CanRedirectToShop())
            {
                return;
            }

            Localization localization = Localization.Instance;

            switch (currency)
            {
                case ShopCategoryEnum.Coins:
                    // string.Format with no arguments still parses braces in the localized text,
                    // so that text must not contain unbalanced braces.
                    GameDialog gameDialog = new GameDialog(string.Format(localization.GetLocalizedString(park_expansion__error__not_enough_money)));
                    gameDialog.viewId = (int)ViewEnum.Views_PopUpYesNoView;
                    gameDialog.title = localization.GetLocalizedString(park_expansion__error__not_enough_money_title);
                    gameDialog.acceptButtonString = localization.GetLocalizedString(ParkConstants.LocalizationKeyYes);
                    // Accepting opens the shop on this category; closing only logs the refusal.
                    // Both callbacks receive the category as their data.
                    gameDialog.acceptButtonCallback = GotoShopView;
                    gameDialog.acceptButtonCallbackData = currency;
                    gameDialog.closeButtonCallback = ClosePopupShopView;
                    gameDialog.closeButtonCallbackData = currency;
                    ViewManager.Instance.AddView(ViewEnum.Views_PopUpYesNoView, gameDialog);
                    break;
                case ShopCategoryEnum.Tickets:

                    gameDialog = new GameDialog(string.Format(localization.GetLocalizedString(park_expansion__error__not_enough_ticket)));
                    gameDialog.viewId = (int)ViewEnum.Views_PopUpYesNoView;
                    gameDialog.title = localization.GetLocalizedString(park_expansion__error__not_enough_ticket_title);
                    gameDialog.acceptButtonString = localization.GetLocalizedString(ParkConstants.LocalizationKeyYes);
                    gameDialog.acceptButtonCallback = GotoShopView;
                    gameDialog.acceptButtonCallbackData = currency;
                    gameDialog.closeButtonCallback = ClosePopupShopView;
                    gameDialog.closeButtonCallbackData = currency;
                    ViewManager.Instance.AddView(ViewEnum.Views_PopUpYesNoView, gameDialog);
                    break;
                case ShopCategoryEnum.Fame:
                    gameDialog = new GameDialog(string.Format(localization.GetLocalizedString(RedirectDescriptionFame)));
                    gameDialog.viewId = (int)ViewEnum.Views_PopUpYesNoView;
                    gameDialog.title = localization.GetLocalizedString(RedirectTitleFame);
                    gameDialog.acceptButtonString = localization.GetLocalizedString(ParkConstants.LocalizationKeyYes);
                    gameDialog.acceptButtonCallback = GotoShopView;
                    gameDialog.acceptButtonCallbackData = currency;
                    gameDialog.closeButtonCallback = ClosePopupShopView;
                    gameDialog.closeButtonCallbackData = currency;
                    ViewManager.Instance.AddView(ViewEnum.Views_PopUpYesNoView, gameDialog);
                    break;
                // Card packs let the caller override the title and message; with localize false
                // they are shown as given, and the defaults are always localized.
                case ShopCategoryEnum.CardsPack:
                    string gameDialogTitle;
                    if (!string.IsNullOrEmpty(title))
                    {
                        if (localize)
                        {
                            gameDialogTitle = localization.GetLocalizedString(title);
                        }
                        else
                        {
                            gameDialogTitle = title;
                        }
                    }
                    else
                    {
                        gameDialogTitle = localization.GetLocalizedString(park_expansion__error__not_enough_card_title);
                    }
                    
                    string gameDialogString;
                    if (!string.IsNullOrEmpty(message))
                    {
                        if (localize)
                        {
                            gameDialogString = localization.GetLocalizedString(message);
                        }
                        else
                        {
                            gameDialogString = message;
                        }
                    }
                    else
                    {
                        gameDialogString = localization.GetLocalizedString(park_expansion__error__not_enough_card);
                    }
                    gameDialog = new GameDialog(gameDialogString);
                    gameDialog.viewId = (int)ViewEnum.Views_PopUpYesNoView;
                    gameDialog.title = gameDialogTitle;
                    gameDialog.acceptButtonString = localization.GetLocalizedString(ParkConstants.LocalizationKeyYes);
                    gameDialog.acceptButtonCallback = GotoShopView;
                    // The accept data is a two-element array so GotoShopView can also pick the
                    // pack related to the missing card; the close data stays the bare category.
                    gameDialog.acceptButtonCallbackData = new object[] { currency, entity };
                    gameDialog.closeButtonCallback = ClosePopupShopView;
                    gameDialog.closeButtonCallbackData = currency;
                    ViewManager.Instance.AddView(ViewEnum.Views_PopUpYesNoView, gameDialog);
                    break;
                // Other categories show nothing and send no analytics.
                default:
                    // Do nothing
                    break;
            }
        }

        /// <summary>
        /// Gotoes the shop view.
        /// </summary>
        /// <param name="data">Data.</param>
        public void GotoShopView(object data)
        {
            // Null data does nothing: no shop opens and no analytics event is sent.
            if (data != null)
            {
                ShopCategoryEnum shopTab;
                BaseCardData entity = null;

                // Data is either a bare category from the coin, ticket or fame dialogs or a
                // category and entity array from the card pack dialog; anything else opens the
                // None tab.
                if (data is ShopCategoryEnum)
                {
                    shopTab = (ShopCategoryEnum) data;
                }
                else if (data is object[])
                {
                    shopTab = (ShopCategoryEnum) ((object[]) data)[0];
                    entity = (BaseCardData) ((object[]) data)[1];
                }
                else
                {
                    shopTab = ShopCategoryEnum.None;
                }

                // The cards popup is removed so the shop is not shown under it.
                ViewManager.Instance.RemoveView(ViewEnum.Views_PopUpCardsView);

                ShopPack entityShop = null;
                // Picks the pack to open: the entity's related pack if the current shop offers it,
                // else that pack's parent if offered, else none. Example: the related pack is not
                // listed but its parent is, so the parent opens.
                if (entity != null && !string.IsNullOrEmpty(entity.relatedShopPack))
                {
                    ShopPack shopPack = Shop.GetShopPackOfId(entity.relatedShopPack);
                    if (shopPack != null)
                    {
                        List<ShopPack> allPacks = Shop.Instance.GetShopPacks();
                        if (allPacks != null)
                        {
                            if (allPacks.Contains(shopPack))
                            {
                                entityShop = shopPack;
                            }
                            else if (!string.IsNullOrEmpty(shopPack.parentPack))
                            {
                                ShopPack parentPack = Shop.GetShopPackOfId(shopPack.parentPack);
                                // The parent lookup result is not null-checked; a missing parent
                                // is simply not found in the list, so no pack is chosen.
                                if (allPacks.Contains(parentPack))
                                {
                                    entityShop = parentPack;
                                }
                            }
                        }
                    }
                }

                // Opens the shop on the tab, with the chosen pack if one was found.
                Shop.Instance.OpenShopUi(shopTab, entityShop);
                
                // Logs acceptance with the missing currency and the current game status.
                AnalyticsWrapper.SendEvent(AnalyticsConstants.InsufficientFundsEventName, new Dictionary<string, object>
                {
                    {typeOfMissingFunds, shopTab.ToString()},
                    {insufficientFundsAnswer, Yes},
                    {insufficientFundsParkContext, SystemManager.Instance.CurrentGameStatus.ToString()}
                });
            }
        }

        /// <summary>
        /// Closes the popup shop view.
        /// </summary>
        /// <param name="data">Data.</param>
        public void ClosePopupShopView(object data)
        {
            if (data != null)
            {
                // Cast directly: every close callback set in GotoShop passes the bare category.
                ShopCategoryEnum shopTab = (ShopCategoryEnum) data;
                
                AnalyticsWrapper.SendEvent(AnalyticsConstants.InsufficientFundsEventName, new Dictionary<string, object>
                {
                    {typeOfMissingFunds, shopTab.ToString()},
                    {insufficientFundsAnswer, No},
                    {insufficientFundsParkContext, SystemManager.Instance.CurrentGameStatus.ToString()}
                });
            }
        }

        #endregion

        #region clean up

        /// <summary>
        /// Removes all references.
        /// </summary>
        public void Dispose()
        {
            // Only clears the static reference; the next Instance access creates a fresh, unloaded
            // wallet with zero balances.
            instance = null;
        }

        /// <summary>
        /// Schedules a save of the wallet data
        /// </summary>
        private void SaveWallet(bool hasPlayerBasicInfoCurrencyChanged = true)
        {
            // A save before loading closes the game with the localized error and context tag, and
            // nothing is written.
            if (!isLoaded)
            {
                SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString(error_save_before_load), WalletSaveWallet);
                return;
            }

            // The basic-info flag is sticky until the late save runs: if any change in the frame
            // sets it, that save includes player basic info even when later calls pass false.
            if (hasPlayerBasicInfoCurrencyChanged)
            {
                needLateSavePlayerBasicInfo = true;
            }

            // Only one coroutine is started per frame. Example: spending coins and then adding
            // tickets in the same frame produces one wallet save and one basic-info save.
            if (!needLateSave)
            {
                needLateSave = true;
                CoroutineRunner.RunCoroutine(LateSave());
            }
        }
        
        private IEnumerator LateSave()
        {
            // Waits one frame so that every change made in the current frame is written in a
            // single save.
            yield return null;
            if (needLateSave)
            {
                needLateSave = false;
                // The save data is built from the fields as they are when the coroutine resumes,
                // so it holds the latest balances.
                SaveData<Wallet, WalletSaveData>.CreateSaveDataObject(this).Save();
                
                if (needLateSavePlayerBasicInfo)
                {
                    needLateSavePlayerBasicInfo = false;
                    // Player basic info is saved only after the wallet and only when some change
                    // asked for it.
                    SocialPlatformsManager.Instance.PlayerBasicInfo.Save();
                }
            }
        }

        /// <summary>
        /// True while a late save is scheduled; blocks a second coroutine and is cleared just
        /// before writing.
        /// </summary>
        private bool needLateSave;
        private bool needLateSavePlayerBasicInfo;

        public void LoadWallet()
        {
            // Set before reading, so any later SaveWallet call passes the load check; the seeding
            // paths below write with ForceSave instead.
            isLoaded = true;
            WalletSaveData data = SaveData<Wallet, WalletSaveData>.LoadSaveData();

            // No save data means a new player: seed the starting balances and write them at once.
            if (data == null)
            {
                InitializeSpecific();
                SaveData<Wallet, WalletSaveData>.CreateSaveDataObject(this).ForceSave();
                return;
            }

            softCurrency = data.GetSoftCurrency();
            hardCurrency = data.GetHardCurrency();
            heartCurrency = data.heartCurrency;
            fameCurrency = data.fameCurrency;

            // A player below level 2 with all four balances at zero is treated as new and
            // reseeded. Example: level 1 with all zeros gets starting values, while level 1 with 5
            // hearts keeps the save.
            if (Account.Instance.PlayerLevel < 2 
                && softCurrency == 0 
                && hardCurrency == 0 
                && heartCurrency == 0 
                && fameCurrency == 0)
            {
                InitializeSpecific();
                SaveData<Wallet, WalletSaveData>.CreateSaveDataObject(this).ForceSave();
                return;
            }
            
            // Backfills fame for saves from the older game version or when WaterParkValue is 0,
            // and only when the saved fame is zero.
            if (GameVersionUtils.IsSavedGameFromUpdate23OrOlderVersion() || SocialPlatformsManager.Instance.PlayerBasicInfo.WaterParkValue == 0)
            {
                if (fameCurrency == 0)
                {
                    // When the cached starting fame is zero, it is read from the first entry of
                    // the main-park GameStartResources list and cached in ParkDatabase.
                    if (ParkDatabase.startingFameCurrency == 0)
                    {
                        List<ParkStartingResources> parkStartingResourcesList = GameDataManager.GetListFromDatabase<ParkStartingResources>("GameStartResources", true, GameStatus.MainPark);

                        ParkDatabase.startingFameCurrency = parkStartingResourcesList[0].fameCurrency;
                    }

                    fameCurrency = (ulong) ParkDatabase.startingFameCurrency;
                    // Forced save, so the backfilled fame is written at once rather than on the
                    // next frame.
                    SaveData<Wallet, WalletSaveData>.CreateSaveDataObject(this).ForceSave();
                }
            }
            
        }

        /// <summary>
        /// Debug setters load first so SaveWallet does not close the game; they send no HUD update
        /// or events and do not mark player basic info.
        /// </summary>
        public void DebugChangeSoftCurrencyAmount(int newAmount)
        {
            if (!isLoaded)
            {
                Load();
            }
            
            // The int is cast straight to ulong.
            softCurrency = (ulong) newAmount;
            SaveWallet(false);
        }
        
        public void DebugChangeHardCurrencyAmount(int newAmount)
        {
            if (!isLoaded)
            {
                Load();
            }
            
            // Same as the coin setter: the int is cast straight to ulong and saved without marking
            // player basic info.
            hardCurrency = (ulong) newAmount;
            SaveWallet(false);
        }
        
        public void DebugChangeHeartCurrencyAmount(int newAmount)
        {
            if (!isLoaded)
            {
                Load();
            }
            
            // Hearts are stored as given; no heart-changed event is sent, so listeners are not
            // told of the new value.
            heartCurrency = newAmount;
            SaveWallet(false);
        }
        #endregion
    }
}
