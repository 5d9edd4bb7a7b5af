/*
 * Keeps the player's owned cards, a "box" of stored park entities, and the upgrade and
 * placing-cost totals, and starts the card ceremonies that show packs, trades, upgrades and
 * purchase recaps. Load builds the inventory from save data or per-mode defaults, AddCard indexes
 * each card in a list and a lookup by identification name, and SaveCardInventory writes everything
 * back at most once per frame. UI and park-editor events arrive through HandleEvent and lead to
 * pack openings, recaps or upgrade-value updates. Every ceremony start goes through the static
 * ceremonyLock: it runs at once when free, or a coroutine polls each frame until it is. Boxed
 * entities are grouped per owned card, and each add or remove also adjusts the running placing
 * cost, saves, and refreshes the container view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Debugging;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.IAP;
using Evrivik.RCTM.Views;
using Copper.Utils;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Social;

namespace Evrivik.RCTM.Cardulum
{
    /// <summary>
    /// Singleton reached through Instance; registers itself for UI and park-editor events on
    /// construction and must have Load called before cards or the box are used.
    /// </summary>
    public class CardInventory : IEventObserver
    {
        /// <summary>
        /// Identification name of the card given on Facebook connection, also excluded from the
        /// "available" check in IsOwningAllCardsFromRarity.
        /// </summary>
        private static readonly string ParkEntityPhotoBoothId = "Utilities_PhotoBooth";
        /// <summary>
        /// Card that default loading grants only to VIP players.
        /// </summary>
        private static readonly string Utilities_Collector = "Utilities_Collector";

        /// <summary>
        /// Name of the scene root whose child Canvas hosts every ceremony prefab instantiated here.
        /// </summary>
        private static readonly string CardCeremonyParentName = "CardCeremonyParent";
        private static readonly string PurchaseRecapResourcePath = "Ceremony/PurchaseRecap";
        private static readonly string TradeCeremonyResourcePath = "Ceremony/CardTrade";
        private static readonly string CardOpeningResourcePath = "Ceremony/CardOpening";
        private static readonly string CardUpgradeResourcePath = "Ceremony/CardUpgrade";

        /// <summary>
        /// Pack id generated for the monthly VIP reward.
        /// </summary>
        private static readonly string Pack_VIP_Collector = "Pack_VIP_Collector";
        /// <summary>
        /// PlayerPrefs key deleted when the monthly VIP pack is given.
        /// </summary>
        private static readonly string VIPPopupKey = "VIPPopup";

        /// <summary>
        /// Ceremony pack id set on the skin pack so its opening uses that ceremony.
        /// </summary>
        private static readonly string SkinCeremonyPack = "03_Scientist_Box";

        /// <summary>
        /// Owned cards in insertion order; kept in step with cardById by AddCard and both reset
        /// together by Load, LoadCardInventory, LoadAbstractCardInventory and Dispose.
        /// </summary>
        private List<OwnedCard> cards;
        private Dictionary<string, OwnedCard> cardById;
        /// <summary>
        /// Stored (boxed) entity snapshots per owned card; a key is removed when its list becomes
        /// empty, so IsBoxEmpty can test the key count.
        /// </summary>
        private Dictionary<OwnedCard, List<ParkEntitySaveData>> boxedCardsMap;
        /// <summary>
        /// Sum of upgrade costs, converted to the water park currency when a converter is set;
        /// restored from save data and grown by CardUpgraded events.
        /// </summary>
        private ulong upgradedCardsTotalValue;

        /// <summary>
        /// Running sum of placing costs of everything in the box, rebuilt from zero on load and
        /// adjusted by ChangeTotalPlacingCostInTheBox.
        /// </summary>
        public ulong totalPlacingCostInTheBox = 0;

        /// <summary>
        /// Set once the main HUD reports its animation finished; the gift coroutines wait on it and
        /// nothing in this class resets it.
        /// </summary>
        private bool isMainHudAnimationFinished = false;
        /// <summary>
        /// True while the photo booth gift coroutine is waiting, so ShouldGivePhotoBoothCard does
        /// not start a second one.
        /// </summary>
        private bool isGivingPhotoBoothCard = false;

        private WaitForSeconds waitForOneSecond = new WaitForSeconds(1);

        /// <summary>
        /// Only set in water park mode; when null, costs are used unconverted.
        /// </summary>
        private CurrencyConverterData currencyConverter = null;

        /// <summary>
        /// Static guard so the monthly VIP pack is handed out at most once until something else
        /// resets it; this class only sets it.
        /// </summary>
        public static bool VIPGiven = false;

        public List<OwnedCard> Cards
        {
            get { return this.cards; }
        }

        public ulong UpgradedCardsTotalValue
        {
            get { return upgradedCardsTotalValue; }
        }

        /// <summary>
        /// Adds or subtracts a placing cost, converting it first when a converter is set.
        /// Multiplication runs before the integer division to keep precision: with output 1 and
        /// input 10, an amount of 255 becomes 255 * 1 / 10 = 25, the remainder truncated.
        /// </summary>
        private void ChangeTotalPlacingCostInTheBox(ulong amount, bool isAdding)
        {
            if (currencyConverter != null)
            {
                amount = amount * currencyConverter.outputValue / currencyConverter.inputValue;
            }

            if (isAdding)
            {
                totalPlacingCostInTheBox += amount;
            }
            else
            {
                totalPlacingCostInTheBox -= amount;
            }
        }

        /// <summary>
        /// Set by TestForThrillOrFamily when a matching ride card is added; cleared at the start of
        /// Load.
        /// </summary>
        private bool ownsFamilyRides;
        public bool OwnsFamilyRides
        {
            get
            {
                return ownsFamilyRides;
            }
        }
        private bool ownsThrillRides;
        public bool OwnsThrillRides
        {
            get
            {
                return ownsThrillRides;
            }
        }

        /// <summary>
        /// Private so the only instance comes from Instance; registration here is undone in
        /// Dispose.
        /// </summary>
        private CardInventory()
        {
            EventSystem.Register(this, new Type[] { typeof(UI.UIEvent), typeof(ParkEditorEvent) });
        }

        private static CardInventory instance;

        /// <summary>
        /// Initializes the card database before creating the instance, so the constructor and later
        /// Load calls can rely on CardDatabase.AllCardDatabase being filled. After Dispose clears
        /// the instance, the next access builds and registers a fresh one.
        /// </summary>
        public static CardInventory Instance
        {
            get
            {
                if (CardDatabase.AllCardDatabase == null)
                {
                    CardDatabase.InitializeDatabase();
                }

                if (instance == null)
                {
                    instance = new CardInventory();
                }

                return instance;
            }
        }

        /// <summary>
        /// Shared by all ceremony kinds: each Inner start method sets it and this class never
        /// clears it, so the ceremony object that was started is left to release it before queued
        /// starts can proceed.
        /// </summary>
        public static bool ceremonyLock = false;

        /// <summary>
        /// Resets all collections and ride flags, then loads the inventory; the converter must be
        /// chosen before LoadCardInventory because loading boxed entities already adds converted
        /// placing costs.
        /// </summary>
        public void Load()
        {
            ownsThrillRides = false;
            ownsFamilyRides = false;
            cards = new List<OwnedCard>();
            cardById = new Dictionary<string, OwnedCard>();
            boxedCardsMap = new Dictionary<OwnedCard, List<ParkEntitySaveData>>();

            // Marks the selection view to recompute card ordering and red badges, since the card
            // set is about to change.
            ParkEntitySelectionView.SetNeedCardsReorderingNextTime();
            ParkEntitySelectionView.SetNeedRedBadgesComputationNextTime();

            if (SystemManager.IsPlayingWaterPark())
            {
                currencyConverter = SimulationParameters.GetCurrencyConverterData(CurrencyTypeEnum.Fame);
            }

            this.LoadCardInventory();

            // Grants BYO cards that are not yet owned, walking the database in order; the loop
            // stops entirely at the first BYO card already owned, so later BYO entries are not
            // examined.
            for (int i = 0, length = CardDatabase.AllCardDatabase.Count; i < length; i++)
            {
                BaseCardData card = CardDatabase.AllCardDatabase[i];
                if (card.cardType == CardTypeEnum.BYO)
                {
                    if (!card.IsCardOwned())
                    {
                        OwnedCard ownedCard = new OwnedCard(card, 1);
                        this.AddCard(ownedCard);
                    }
                    else
                    {
                        break;
                    }
                }
            }

            // Subscribes for Facebook status changes so the photo booth card can be granted;
            // Dispose removes this handler.
            SocialEventManager.OnFacebookStatusChangeInitiated += this.OnFacebookStatusChangeInitiated;
        }

        /// <summary>
        /// Entry point for registered events; gameEvent is matched by enum type first, then by
        /// value, and data is cast according to the event.
        /// </summary>
        public void HandleEvent(IComparable gameEvent, object data)
        {
            switch (gameEvent)
            {
                case UIEvent e1:
                    switch (e1)
                    {
                        case UIEvent.BuildButtonPressed:
                            // A null payload counts as true, so only an explicit false suppresses
                            // opening the selection view.
                            if (data == null || (bool)data)
                                ViewManager.Instance.AddView(ViewEnum.ParkEntitySelectionView, null);
                            break;

                        // Payload is an object array: the pack, then optional flags
                        // waitOnLevelUpPopup, applyPackOpen and hasXpGain, each defaulting to true
                        // when the array is shorter. For example GiveMonthlyVIPPack sends { pack,
                        // true, false }: the pack is not opened again, and it is queued on the
                        // HUD.
                        case UIEvent.OpenPackPressed:
                            CardPack pack = (CardPack)((object[])data)[0];
                            bool waitOnLevelUpPopup = true;
                            if (((object[])data).Length > 1)
                                waitOnLevelUpPopup = (bool)((object[])data)[1];
                            bool applyPackOpen = true;
                            if (((object[])data).Length > 2)
                                applyPackOpen = (bool)((object[])data)[2];
                            bool hasXpGain = true;
                            if (((object[])data).Length > 3)
                                hasXpGain = (bool)((object[])data)[3];

                            // Applying the open before the ceremony means the cards are granted
                            // even if the ceremony is queued; callers that already opened the pack
                            // pass false here.
                            if (applyPackOpen)
                                pack.OpenPack(hasXpGain);
                            // Queued packs are left to MainHUDView to start later, which avoids
                            // starting a pack ceremony over a level-up ceremony.
                            if (waitOnLevelUpPopup || CelebrationManager.levelUpCeremonyOngoing)
                            {
                                MainHUDView.triggerOpenPackCeremony.Enqueue(pack);
                            }
                            else
                            {
                                this.StartOpenPackCeremony(pack);
                            }
                            break;

                        case UIEvent.PurchaseRecapStarted:
                            // Ignores payloads of any other type; the recap's finish callback
                            // opens the bought pack afterwards.
                            if (data is CardInventory.RecapCeremonyParameters)
                            {
                                CardInventory.RecapCeremonyParameters rcp = (CardInventory.RecapCeremonyParameters)data;
                                CardPack recapCardPack = rcp.cardPack;
                                ulong recapCoins = rcp.coins;
                                int recapTickets = rcp.tickets;
                                int recapHearts = rcp.hearts;
                                ulong recapFame = rcp.fame;

                                this.StartPurchaseRecapCeremony(PurchaseRecapCeremonyFinish, recapCardPack, recapCoins, recapTickets, recapHearts, recapFame);
                            }
                            break;
                        case UIEvent.GiftRecapStarted:
                            // Same as the purchase recap but passes the XP amount and marks the
                            // recap as a gift.
                            if (data is CardInventory.RecapCeremonyParameters)
                            {
                                CardInventory.RecapCeremonyParameters rcp = (CardInventory.RecapCeremonyParameters)data;
                                CardPack recapCardPack = rcp.cardPack;
                                ulong recapCoins = rcp.coins;
                                int recapTickets = rcp.tickets;
                                int recapXP = rcp.xp;
                                int recapHearts = rcp.hearts;
                                ulong recapFame = rcp.fame;

                                this.StartGiftRecapCeremony(PurchaseRecapCeremonyFinish, recapCardPack, recapCoins, recapTickets, recapXP, recapHearts, recapFame);
                            }

                            break;

                        case UIEvent.OnMainHudAnimationFinished:
                            isMainHudAnimationFinished = true;
                            break;
                    }
                    break;

                case ParkEditorEvent e2:
                    switch (e2)
                    {
                        case ParkEditorEvent.CardUpgraded:
                            // Upgrade cost is converted like placing costs, added to the running
                            // total and saved (the save is deferred one frame).
                            if (data is OwnedCard.CardUpgradedEventCommandStruct)
                            {
                                ulong cost = ((OwnedCard.CardUpgradedEventCommandStruct)data).upgradeCost;

                                if (currencyConverter != null)
                                {
                                    cost = cost * currencyConverter.outputValue / currencyConverter.inputValue;
                                }
                                upgradedCardsTotalValue += cost;
                                this.SaveCardInventory();
                            }
                            break;

                        default:
                            break;
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Starts a pack-opening ceremony now, or defers it until ceremonyLock is released; chain
        /// is passed through to the ceremony.
        /// </summary>
        public void StartOpenPackCeremony(CardPack pack, bool chain = false)
        {
            if (!ceremonyLock)
            {
                this.StartOpenPackCeremonyInner(pack, chain);
            }
            else
            {
                CoroutineRunner.RunCoroutine(this.StartOpenPackCeremonyDelayed(pack, chain));
            }
        }
        /// <summary>
        /// Polls once per frame until the lock is free, then starts the ceremony.
        /// </summary>
        private IEnumerator StartOpenPackCeremonyDelayed(CardPack pack, bool chain = false)
        {
            while (ceremonyLock)
            {
                yield return null;
            }

            this.StartOpenPackCeremonyInner(pack, chain);
        }
        /// <summary>
        /// Takes the lock, finds the ceremony root among the active scene's root objects,
        /// instantiates the opening prefab from Resources and parents it to the root's first child
        /// Canvas without keeping world position; only the first matching root is used.
        /// </summary>
        private void StartOpenPackCeremonyInner(CardPack pack, bool chain = false)
        {
            ceremonyLock = true;

            GameObject[] rootObjects = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects();

            for (int i = 0, length = rootObjects.Length; i < length; i++)
            {
                GameObject rootGameObject = rootObjects[i];
                if (rootGameObject.name == CardCeremonyParentName)
                {
                    CardOpening cardOpeningCeremony = MonoBehaviour.Instantiate(Resources.Load<CardOpening>(CardOpeningResourcePath));
                    cardOpeningCeremony.transform.SetParent(rootGameObject.GetComponentInChildren<Canvas>().transform, false);

                    cardOpeningCeremony.StartOpenPackCeremony(pack, chain);

                    break;
                }
            }
        }

        /// <summary>
        /// Upgrade ceremony with the same immediate-or-deferred pattern; callback is handed to the
        /// ceremony object.
        /// </summary>
        public void StartUpgradeCardCeremony(OwnedCard card, Action<OwnedCard> callback)
        {
            if (!ceremonyLock)
            {
                this.StartUpgradeCardCeremonyInner(card, callback);
            }
            else
            {
                CoroutineRunner.RunCoroutine(this.StartUpgradeCardCeremonyDelayed(card, callback));
            }
        }
        private IEnumerator StartUpgradeCardCeremonyDelayed(OwnedCard card, Action<OwnedCard> callback)
        {
            while (ceremonyLock)
            {
                yield return null;
            }

            this.StartUpgradeCardCeremonyInner(card, callback);
        }
        /// <summary>
        /// Same lookup and parenting as the pack ceremony, with the upgrade prefab.
        /// </summary>
        private void StartUpgradeCardCeremonyInner(OwnedCard card, Action<OwnedCard> callback)
        {
            ceremonyLock = true;

            GameObject[] rootObjects = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects();

            for (int i = 0, length = rootObjects.Length; i < length; i++)
            {
                GameObject rootGameObject = rootObjects[i];
                if (rootGameObject.name == CardCeremonyParentName)
                {
                    CardUpgrade cardUpgradeCeremony = MonoBehaviour.Instantiate(Resources.Load<CardUpgrade>(CardUpgradeResourcePath));
                    cardUpgradeCeremony.transform.SetParent(rootGameObject.GetComponentInChildren<Canvas>().transform, false);

                    cardUpgradeCeremony.StartUpgradeCardCeremony(card, callback);

                    break;
                }
            }
        }

        /// <summary>
        /// Trade ceremony with the same immediate-or-deferred pattern, used for trading fair cards.
        /// </summary>
        public void StartTradeCardCeremony(CardPack pack)
        {
            if (!ceremonyLock)
            {
                this.StartTradeCardCeremonyInner(pack);
            }
            else
            {
                CoroutineRunner.RunCoroutine(this.StartTradeCardCeremonyDelayed(pack));
            }
        }
        private IEnumerator StartTradeCardCeremonyDelayed(CardPack pack)
        {
            while (ceremonyLock)
            {
                yield return null;
            }

            this.StartTradeCardCeremonyInner(pack);
        }
        /// <summary>
        /// Same lookup and parenting, with the trade prefab; the trade object is started through
        /// its StartOpenPackCeremony method.
        /// </summary>
        private void StartTradeCardCeremonyInner(CardPack pack)
        {
            ceremonyLock = true;

            GameObject[] rootObjects = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects();

            for (int i = 0, length = rootObjects.Length; i < length; i++)
            {
                GameObject rootGameObject = rootObjects[i];
                if (rootGameObject.name == CardCeremonyParentName)
                {
                    CardTrade cardTradeCeremony = MonoBehaviour.Instantiate(Resources.Load<CardTrade>(TradeCeremonyResourcePath));
                    cardTradeCeremony.transform.SetParent(rootGameObject.GetComponentInChildren<Canvas>().transform, false);

                    cardTradeCeremony.StartOpenPackCeremony(pack);

                    break;
                }
            }
        }

        /// <summary>
        /// Purchase recap start; purchases carry no XP, so 0 is passed and the gift flag is false.
        /// </summary>
        public void StartPurchaseRecapCeremony(Action<CardPack, ulong, int> callback, CardPack pack, ulong coins, int tickets, int hearts, ulong fame)
        {
            if (!ceremonyLock)
            {
                this.StartPurchaseRecapCeremonyInner(callback, pack, coins, tickets, 0, hearts, fame, false);
            }
            else
            {
                CoroutineRunner.RunCoroutine(this.StartPurchaseRecapCeremonyDelayed(callback, pack, coins, tickets, hearts, fame));
            }
        }
        private IEnumerator StartPurchaseRecapCeremonyDelayed(Action<CardPack, ulong, int> callback, CardPack pack, ulong coins, int tickets, int hearts, ulong fame)
        {
            while (ceremonyLock)
            {
                yield return null;
            }

            this.StartPurchaseRecapCeremonyInner(callback, pack, coins, tickets, 0, hearts, fame, false);
        }

        /// <summary>
        /// Gift recap start; shares the recap prefab with purchases and differs only in XP and the
        /// gift flag.
        /// </summary>
        private void StartGiftRecapCeremony(Action<CardPack, ulong, int> callback, CardPack pack, ulong coins, int tickets, int xp, int heart, ulong fame)
        {
            if (!ceremonyLock)
            {
                this.StartPurchaseRecapCeremonyInner(callback, pack, coins, tickets, xp, heart, fame, true);
            }
            else
            {
                CoroutineRunner.RunCoroutine(this.StartGiftRecapCeremonyDelayed(callback, pack, coins, tickets, xp, heart, fame));
            }
        }
        private IEnumerator StartGiftRecapCeremonyDelayed(Action<CardPack, ulong, int> callback, CardPack pack, ulong coins, int tickets, int xp, int heart, ulong fame)
        {
            while (ceremonyLock)
            {
                yield return null;
            }

            this.StartPurchaseRecapCeremonyInner(callback, pack, coins, tickets, xp, heart, fame, true);
        }

        /// <summary>
        /// Single implementation for purchase and gift recaps; instantiates the recap prefab under
        /// the ceremony Canvas and passes all amounts plus the callback run when the recap
        /// finishes.
        /// </summary>
        private void StartPurchaseRecapCeremonyInner(Action<CardPack, ulong, int> callback, CardPack pack, ulong coins, int tickets, int xp = 0, int heart = 0, ulong fame = 0, bool isGiftRecap = false)
        {
            ceremonyLock = true;

            GameObject[] rootObjects = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects();

            for (int i = 0, length = rootObjects.Length; i < length; i++)
            {
                GameObject rootGameObject = rootObjects[i];
                if (rootGameObject.name == CardCeremonyParentName)
                {
                    PurchaseRecap recap = MonoBehaviour.Instantiate(Resources.Load<PurchaseRecap>(PurchaseRecapResourcePath));
                    recap.transform.SetParent(rootGameObject.GetComponentInChildren<Canvas>().transform, false);

                    recap.StartPurchaseRecapCeremony(callback, pack, coins, tickets, xp, heart, fame, isGiftRecap);

                    break;
                }
            }
        }
        /// <summary>
        /// Recap finish callback: when the recap included a pack, its opening ceremony follows
        /// (queued behind ceremonyLock if needed); coins and tickets are not used here.
        /// </summary>
        private void PurchaseRecapCeremonyFinish(CardPack pack, ulong coins, int tickets)
        {
            if (pack != null)
            {
                this.StartOpenPackCeremony(pack);
            }
        }

        /// <summary>
        /// Returns the owned card for an identification name, or null when the inventory is not
        /// loaded or disposed, the name is unknown, or the card has no entity data.
        /// </summary>
        public OwnedCard GetOwnedCardById(string identificationName)
        {
            OwnedCard ret;
            if (cards != null && cardById.TryGetValue(identificationName, out ret))
            {
                if (ret != null && ret.entityData != null)
                {
                    return ret;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns if all card of the provided pack are owned by the player
        /// </summary>
        public bool IsOwnedCardsOfPack(string packId)
        {
            // Builds a temporary pack from the pack id (the false argument is passed to Generate)
            // only to read its cards; a pack with no cards returns true.
            CardPack pack = new CardPack();
            pack.Generate(CardPack.GetCardPackOfPackId(packId), false);
            for (int i = 0, length = pack.GetCardsCount(); i < length; i++)
            {
                if (!pack.GetCardsAt(i).entityData.IsCardOwned())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Lazily built map from achievement id to the prop card it unlocks.
        /// </summary>
        private Dictionary<string, BaseCardData> cardOfAchievementUnlock;

        /// <summary>
        /// Builds the map on first call from the prop database; entries with a null or empty
        /// achievement are skipped and, when two props name the same achievement, the first keeps
        /// the slot. The map is built only once, so if the prop database is null on that first call
        /// it stays empty. Returns null for unknown ids.
        /// </summary>
        public BaseCardData GetCardOfAchievementUnlock(string achievementId)
        {
            if (cardOfAchievementUnlock == null)
            {
                cardOfAchievementUnlock = new Dictionary<string, BaseCardData>();

                if (CardDatabase.PropDatabase != null)
                {
                    for (int i = 0, length = CardDatabase.PropDatabase.Count; i < length; i++)
                    {
                        PropData propData = CardDatabase.PropDatabase[i];
                        string achievementUnlock = propData.achievementUnlock;

                        if (achievementUnlock != null && achievementUnlock != string.Empty && !cardOfAchievementUnlock.ContainsKey(propData.achievementUnlock))
                        {
                            cardOfAchievementUnlock.Add(propData.achievementUnlock, propData);
                        }
                    }
                }
            }

            BaseCardData card;
            cardOfAchievementUnlock.TryGetValue(achievementId, out card);

            return card;
        }

        /// <summary>
        /// Cached ownership of the photo booth card; null until first queried, then set true when
        /// the gift pack is built.
        /// </summary>
        bool? bufferedIsPhotoBoothCardOwned;

        /// <summary>
        /// Requires a Facebook connection, no photo booth card yet, and no gift already waiting in
        /// the coroutine.
        /// </summary>
        public bool ShouldGivePhotoBoothCard()
        {
            return SocialPlatformsManager.Instance.IsFacebookConnected() && !IsPhotoBoothCardOwned() && !isGivingPhotoBoothCard;
        }

        public bool IsPhotoBoothCardOwned()
        {
            if (bufferedIsPhotoBoothCardOwned == null)
            {
                this.bufferedIsPhotoBoothCardOwned = (GetOwnedCardById(ParkEntityPhotoBoothId) != null);
            }

            return bufferedIsPhotoBoothCardOwned.Value;
        }

        /// <summary>
        /// Acts only when the status change has completed (started is false), then gives the card
        /// if the conditions hold.
        /// </summary>
        private void OnFacebookStatusChangeInitiated(bool started)
        {
            if (!started && ShouldGivePhotoBoothCard())
            {
                this.GivePhotoBoothCard();
            }
        }

        public void GivePhotoBoothCard()
        {
            CoroutineRunner.RunCoroutine(GivePhotoBoothCardCoroutine());
        }

        /// <summary>
        /// Marks a gift as in progress, waits briefly, then waits for seven quiet frames in a row
        /// before giving the card.
        /// </summary>
        public IEnumerator GivePhotoBoothCardCoroutine()
        {
            isGivingPhotoBoothCard = true;
            yield return new WaitForSeconds(0.1f);

            // wait until the main hud has ended its anims and nothing else is going on for a few frames.
            int i = 0;
            // Each outer pass counts one quiet frame; if any busy condition holds, the inner loop
            // yields until it clears and resets the count to zero, so the seven frames must be
            // consecutive.
            while (i < 7)
            {
                while (InputSystem.HaveInput(false) ||
                       EventSystem.IsProcessingEvents() ||
                       !isMainHudAnimationFinished ||
                       MainHUDView.triggerOpenPackCeremonyLock ||
                       CelebrationManager.levelUpCeremonyOngoing ||
                       !PlayerNotificationPopupManager.Instance.CanStartTuto())
                {
                    i = 0;
                    yield return null;
                }
                yield return null;
                i++;
            }

            // Claims the HUD pack-ceremony flag before opening, so the HUD's own queued packs hold
            // back while this ceremony starts.
            MainHUDView.triggerOpenPackCeremonyLock = true;
            CardPack pack = null;
            BaseCardData photoBoot = CardDatabase.GetCardByIdentificationName(ParkEntityPhotoBoothId);
            if (photoBoot != null)
            {
                pack = new CardPack();
                pack.identificationName = "photo_booth";
                pack.AddCard(photoBoot, 1);
                // Cache is set true here, before OpenPack, so repeated checks stop offering the
                // card.
                bufferedIsPhotoBoothCardOwned = true;
            }

            if (pack != null)
            {
                // Opened without XP gain, as with the false hasXpGain flag in HandleEvent, then
                // shown through the normal pack ceremony.
                pack.OpenPack(false);
                this.StartOpenPackCeremony(pack);
            }

            isGivingPhotoBoothCard = false;
        }

        /// <summary>
        /// Picks one weighted random card of the rarity and wraps amount copies of it in a pack;
        /// when no card is found no pack is opened.
        /// </summary>
        public void GiveTradingFairCard(CardRarityEnum cardRarity, int amount)
        {
            MainHUDView.triggerOpenPackCeremonyLock = true;
            CardPack pack = null;
            BaseCardData card = CardDatabase.GetWeightedRandomCardOfRarity(cardRarity);
            if (card != null)
            {
                pack = new CardPack();
                pack.identificationName = "tradingFair";
                pack.AddCard(card, amount);
            }

            if (pack != null)
            {
                // The pack is opened, then the UI is notified, and the trade ceremony displays it
                // rather than the normal opening.
                pack.OpenPack(false);

                EventSystem.Dispatch(UIEvent.OpenTradingFairPack, null);
                this.StartTradeCardCeremony(pack);
            }
        }

        public void GiveSkinCards()
        {
            CoroutineRunner.RunCoroutine(GiveSkinCardsCoroutine());
        }

        /// <summary>
        /// Waits for the same seven consecutive quiet frames as the photo booth gift, then gives
        /// the scenario's pending skin cards in one pack.
        /// </summary>
        public IEnumerator GiveSkinCardsCoroutine()
        {
            yield return new WaitForSeconds(0.1f);

            // wait until the main hud has ended its anims and nothing else is going on for a few frames.
            int i = 0;
            while (i < 7)
            {
                while (InputSystem.HaveInput(false) ||
                       EventSystem.IsProcessingEvents() ||
                       !isMainHudAnimationFinished ||
                       MainHUDView.triggerOpenPackCeremonyLock ||
                       CelebrationManager.levelUpCeremonyOngoing ||
                       !PlayerNotificationPopupManager.Instance.CanStartTuto())
                {
                    i = 0;
                    yield return null;
                }
                yield return null;
                i++;
            }

            MainHUDView.triggerOpenPackCeremonyLock = true;
            CardPack pack = null;

            //create box thats containing all the needed cards
            pack = new CardPack();
            // A nested pack object is created only to carry the ceremony pack id used for display.
            pack.cardPackData = new CardPack();

            pack.identificationName = "skin";

            pack.cardPackData.ceremonyPack = SkinCeremonyPack;

            //add the cards present in Account's scenarioCardsToGive list
            foreach (string identification in Account.Instance.ScenarioCardsToGive)
            {
                BaseCardData card = CardDatabase.GetCardByIdentificationName(identification);
                // Cards unknown to the database or already owned are skipped, so only new cards
                // reach the pack.
                if (card != null && card.ownedCard == null)
                {
                    pack.AddCard(card, 1);
                }
            }

            // Nothing left to give means no ceremony; the pending list is still cleared below.
            if (pack.GetTotalCards() <= 0)
            {
                pack = null;
            }

            if (pack != null)
            {
                pack.OpenPack(false);

                this.StartOpenPackCeremony(pack);
            }

            // Clears the pending list in every case, including when no pack was opened.
            Account.Instance.ClearScenarioCardsToGive();
        }

        /// <summary>
        /// Set while a deferred save is pending; further save requests in the same frame are merged
        /// into that one.
        /// </summary>
        bool needLateSave = false;

        /// <summary>
        /// Requests a save; calling before LoadCardInventory closes the game with a localized
        /// error. Otherwise the first call in a frame schedules LateSave and later calls in that
        /// frame do nothing, so several changes cost one write.
        /// </summary>
        public void SaveCardInventory()
        {
            if (!isLoaded)
            {
                SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString("error_save_before_load"), "CardInventory:SaveCardInventory");
                return;
            }

            if (!needLateSave)
            {
                needLateSave = true;
                CoroutineRunner.RunCoroutine(LateSave());
            }
        }

        /// <summary>
        /// Waits one frame, then writes a save object built from this inventory and clears the
        /// pending flag.
        /// </summary>
        IEnumerator LateSave()
        {
            yield return null;

            if (needLateSave)
            {
                needLateSave = false;
                SaveData<CardInventory, CardInventorySaveData>.CreateSaveDataObject(this).Save();
            }
        }

        /// <summary>
        /// Set at the start of LoadCardInventory and checked by SaveCardInventory.
        /// </summary>
        private bool isLoaded = false;

        /// <summary>
        /// Grants every card marked available on start, except the collector card, which only VIP
        /// players receive.
        /// </summary>
        private void LoadScenarioDefaultCards()
        {
            BaseCardData card;
            for (int i = 0, length = CardDatabase.AllCardDatabase.Count; i < length; i++)
            {
                card = CardDatabase.AllCardDatabase[i];
                if (card.availableOnStart)
                {
                    if (card.identificationName != Utilities_Collector || IAP.InAppPurchaseManager.Instance.isVIP)
                    {
                        OwnedCard ownedCard = new OwnedCard(card, 1);
                        this.AddCard(ownedCard);
                    }
                }
            }
        }

        /// <summary>
        /// Grants every non-color card not already owned, so a water park inventory holds the whole
        /// non-color database.
        /// </summary>
        private void LoadWaterParkDefaultCards()
        {
            OwnedCard ownedCard;
            foreach (BaseCardData card in CardDatabase.AllCardDatabase)
            {
                if (card.cardType != CardTypeEnum.Color)
                {
                    if (card.ownedCard == null)
                    {
                        ownedCard = new OwnedCard(card, 1);
                        this.AddCard(ownedCard);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the save; without one, grants mode defaults and saves. With one, rebuilds owned
        /// cards, the box and the upgrade total. isLoaded is set first so the SaveCardInventory
        /// calls made during loading pass its guard.
        /// </summary>
        public void LoadCardInventory()
        {
            isLoaded = true;
            CardInventorySaveData saveData = SaveData<CardInventory, CardInventorySaveData>.LoadSaveData(false, null);

            if (saveData == null)
            {
                // Only scenario and water park modes get defaults; any other mode returns with an
                // empty inventory and no save.
                if (SystemManager.IsPlayingScenario())
                {
                    LoadScenarioDefaultCards();
                    SaveCardInventory();
                }
                else if (SystemManager.IsPlayingWaterPark())
                {
                    LoadWaterParkDefaultCards();
                    SaveCardInventory();
                }

                return;
            }

            // Cleared again here because the method is public and can run without Load having just
            // reset the collections.
            this.cards.Clear();
            this.cardById.Clear();

            ParkEntitySelectionView.SetNeedCardsReorderingNextTime();
            ParkEntitySelectionView.SetNeedRedBadgesComputationNextTime();

            // parkIDs, amounts and levels are parallel lists read by the same index; cards whose
            // entity data cannot be resolved are dropped.
            for (int i = 0, length = saveData.parkIDs.Count; i < length; i++)
            {
                OwnedCard ownedCard = new OwnedCard(saveData.parkIDs[i], saveData.amounts[i], saveData.levels[i]);

                if (ownedCard.entityData != null)
                {
                    this.AddCard(ownedCard);
                }
            }

            // Tops up water park inventories saved with fewer cards than the database now holds,
            // then saves the grown inventory.
            if (SystemManager.IsPlayingWaterPark() && this.cards.Count < CardDatabase.AllCardDatabase.Count)
            {
                LoadWaterParkDefaultCards();
                SaveCardInventory();
            }

            // Reset before summing so the box cost reflects only the entities read below.
            totalPlacingCostInTheBox = 0;

            // Boxed entities are stored as parallel lists, with identificationName driving the
            // count. Lists shorter than it fill missing fields with defaults: null ids, the
            // not-assigned instance number, false flags and price 0. For example, with 3 ids but 2
            // prices, the third entity gets price 0.
            if (saveData.identificationName != null)
            {
                int parkEntityNamesCount = saveData.parkEntityNames.Count;
                int parkEntityInstanceNumbersCount = saveData.parkEntityInstanceNumbers.Count;
                int identificationNameCount = saveData.identificationName.Count;
                int hasPathTextureBaseCount = saveData.hasPathTextureBase.Count;
                int isOpenCount = saveData.isOpen.Count;
                int currentPriceCount = saveData.currentPrice.Count;
                int mainColorCardCount = saveData.mainColorCardIds.Count;
                int secondaryColorCardCount = saveData.secondaryColorCardIds.Count;
                int detailColorCardCount = saveData.detailColorCardIds.Count;
                int mainTrackColorCardCount = saveData.mainTrackColorCardIds.Count;
                int secondaryTrackColorCardCount = saveData.secondaryTrackColorCardIds.Count;
                int detailTrackColorCardCount = saveData.detailTrackColorCardIds.Count;
                int mainTrainColorCardCount = saveData.mainTrainColorCardIds.Count;
                int secondaryTrainColorCardCount = saveData.secondaryTrainColorCardIds.Count;
                int detailTrainColorCardCount = saveData.detailTrainColorCardIds.Count;
                int appliedSkinIdCount = saveData.appliedSkinIds.Count;
                // Each entry is loaded in its own try block, so one bad entry (for example a name
                // that is no longer an owned card, giving a null key) is logged and skipped
                // without stopping the rest.
                for (int i = 0; i < identificationNameCount; i++)
                {
                    try
                    {
                        ParkEntitySaveData data = new ParkEntitySaveData();
                        data.parkEntityName = (i < parkEntityNamesCount) ? saveData.parkEntityNames[i] : null;
                        data.parkEntityInstanceNumber = (i < parkEntityInstanceNumbersCount) ? saveData.parkEntityInstanceNumbers[i] : ParkEntityNamingManager.PARK_ENTITY_INSTANCE_NUMBER_NOT_ASSIGNED;
                        data.identificationName = saveData.identificationName[i];
                        data.hasPathTextureBase = (i < hasPathTextureBaseCount) ? saveData.hasPathTextureBase[i] : false;
                        data.isOpen = (i < isOpenCount) ? saveData.isOpen[i] : false;
                        data.currentPrice = (i < currentPriceCount) ? saveData.currentPrice[i] : 0;
                        data.mainColorCardId = (i < mainColorCardCount) ? saveData.mainColorCardIds[i] : null;
                        data.secondaryColorCardId = (i < secondaryColorCardCount) ? saveData.secondaryColorCardIds[i] : null;
                        data.detailColorCardId = (i < detailColorCardCount) ? saveData.detailColorCardIds[i] : null;

                        data.mainTrackColorCardId = (i < mainTrackColorCardCount) ? saveData.mainTrackColorCardIds[i] : null;
                        data.secondaryTrackColorCardId = (i < secondaryTrackColorCardCount) ? saveData.secondaryTrackColorCardIds[i] : null;
                        data.detailTrackColorCardId = (i < detailTrackColorCardCount) ? saveData.detailTrackColorCardIds[i] : null;

                        data.mainTrainColorCardId = (i < mainTrainColorCardCount) ? saveData.mainTrainColorCardIds[i] : null;
                        data.secondaryTrainColorCardId = (i < secondaryTrainColorCardCount) ? saveData.secondaryTrainColorCardIds[i] : null;
                        data.detailTrainColorCardId = (i < detailTrainColorCardCount) ? saveData.detailTrainColorCardIds[i] : null;
                        data.appliedSkinId = (i < appliedSkinIdCount) ? saveData.appliedSkinIds[i] : null;

                        OwnedCard ownedCard = GetOwnedCardById(data.identificationName);

                        List<ParkEntitySaveData> dataList;
                        // Groups snapshots under their owned card, creating the list on first use.
                        if (!boxedCardsMap.TryGetValue(ownedCard, out dataList))
                        {
                            dataList = new List<ParkEntitySaveData>();
                            dataList.Add(data);
                            boxedCardsMap.Add(ownedCard, dataList);
                        }
                        else
                        {
                            dataList.Add(data);
                            boxedCardsMap[ownedCard] = dataList;
                        }

                        // Each loaded entity adds its card's placing cost, converted when a
                        // converter is set.
                        ChangeTotalPlacingCostInTheBox(ownedCard.entityData.GetPlacingCost(), true);
                    }
                    catch (Exception)
                    {
                        DebugTools.LogError("Error loading items from card inventory box! Won't prevent loading but some boxed item may be missing.");
                    }
                }
            }

            // Handles a save with no ulong total and a negative float total: the value is read as
            // having wrapped past int.MaxValue. For example -2147483000 gives quantity -2147483000
            // - (-2147483648) = 648, and the new total is about 2147483647 + 648, subject to float
            // rounding. The corrected save is written straight away.
            if (saveData.upgradedCardsTotalValueUL == 0 && saveData.upgradedCardsTotalValue < 0)
            {
                float quantity = saveData.upgradedCardsTotalValue - (float)int.MinValue;
                saveData.upgradedCardsTotalValue = (float)int.MaxValue + quantity;

                upgradedCardsTotalValue = saveData.GetUpgradedCardsTotalValue();

                saveData.ForceSave();
            }
            // Taken from the save data in every case, after any correction above.
            upgradedCardsTotalValue = saveData.GetUpgradedCardsTotalValue();

            // Check vip status for the collector card
            if (SystemManager.IsPlayingScenario() && IAP.InAppPurchaseManager.Instance.isVIP && GetOwnedCardById(Utilities_Collector) == null)
            {
                BaseCardData card = CardDatabase.GetCardByIdentificationName(Utilities_Collector);
                if (card != null && card.availableOnStart)
                {
                    this.AddCard(new OwnedCard(card, 1));
                }
            }
        }

        /// <summary>
        /// Replaces the card database with the abstract one for the given game status, then loads
        /// cards from the save at path, or scenario defaults when there is none. The box, upgrade
        /// total and isLoaded flag are not changed here.
        /// </summary>
        public void LoadAbstractCardInventory(string path, GameStatus gameStatusToLoad)
        {
            CardDatabase.Dispose();
            CardDatabase.LoadAbstractCardDatabase(gameStatusToLoad);

            this.cards = new List<OwnedCard>();
            this.cardById = new Dictionary<string, OwnedCard>();
            CardInventorySaveData saveData = SaveData<CardInventory, CardInventorySaveData>.LoadSaveData(false, path);

            // this is not a save, which means abstract data database is a tutorial or a buildMode, which means we just need to restore the defaults.
            if (saveData == null)
            {
                LoadScenarioDefaultCards();
                return;
            }

            // this is a SaveData loading, which means we are loading a park for a building. In this case, previous data was disposed, now we reload to generate the cards/entities
            // from the saved data.
            this.cards.Clear();
            this.cardById.Clear();

            for (int i = 0, length = saveData.parkIDs.Count; i < length; i++)
            {
                OwnedCard ownedCard = new OwnedCard(saveData.parkIDs[i], saveData.amounts[i], saveData.levels[i]);

                if (ownedCard.entityData != null)
                {
                    this.AddCard(ownedCard);
                }
            }
        }

        /// <summary>
        /// Adds a card not yet owned: updates the ride flags, stores it in the list and name
        /// lookup, and links the card data back to it through ownedCard. Null cards, cards without
        /// data and already owned cards are only logged.
        /// </summary>
        public void AddCard(OwnedCard cardToAdd)
        {
            if (cardToAdd != null && cardToAdd.entityData != null && !cardToAdd.entityData.IsCardOwned())
            {
                this.TestForThrillOrFamily(cardToAdd);
                this.cards.Add(cardToAdd);
                this.cardById.Add(cardToAdd.entityData.identificationName, cardToAdd);
                cardToAdd.entityData.ownedCard = cardToAdd;
            }
            else
            {
                DebugTools.LogError("Can't add card, no card data or the card is already added to the inventory");
            }
        }

        /// <summary>
        /// Updates the ride ownership flags. Only Flat family cards get past the first check. A
        /// Flat card filtered Family sets the family flag if unset; otherwise a Thrill-filtered
        /// card sets the thrill flag if unset. Once set, a flag is cleared only by Load.
        /// </summary>
        public void TestForThrillOrFamily(OwnedCard cardToAdd)
        {
            if (cardToAdd.entityData.cardFamily != CardFamilyEnum.Flat ||
                (cardToAdd.entityData.cardFamily == CardFamilyEnum.BYO && !this.ownsThrillRides))
            {
                return;
            }

            if (!ownsFamilyRides &&
                cardToAdd.entityData.cardFamily == CardFamilyEnum.Flat &&
                cardToAdd.entityData.filter == FilterEnum.Family)
            {
                ownsFamilyRides = true;
                return;
            }
            else if (!ownsThrillRides &&
                     cardToAdd.entityData.filter == FilterEnum.Thrill)
            {
                ownsThrillRides = true;
                return;
            }
        }

        /// <summary>
        /// Unregisters events and the Facebook handler, drops the card collections and clears the
        /// singleton, so the next Instance access creates and registers a new inventory that needs
        /// Load again; the box map is left as it is.
        /// </summary>
        public void Dispose()
        {
            EventSystem.Unregister(this, new Type[] { typeof(UI.UIEvent), typeof(ParkEditorEvent) });
            SocialEventManager.OnFacebookStatusChangeInitiated -= this.OnFacebookStatusChangeInitiated;

            cards = null;
            cardById = null;
            ParkEntitySelectionView.SetNeedCardsReorderingNextTime();
            ParkEntitySelectionView.SetNeedRedBadgesComputationNextTime();
            instance = null;
        }

        #region Container handling

        /// <summary>
        /// Flattens every card's stored snapshots into one new list; order follows the dictionary's
        /// enumeration.
        /// </summary>
        public List<ParkEntitySaveData> GetAllBoxedParkEntities()
        {
            List<ParkEntitySaveData> boxedParkEntities = new List<ParkEntitySaveData>();
            var dictionaryEnumerator = boxedCardsMap.GetEnumerator();

            while (dictionaryEnumerator.MoveNext())
            {
                List<ParkEntitySaveData> cardsList = dictionaryEnumerator.Current.Value;

                if (cardsList != null && cardsList.Count > 0)
                {
                    boxedParkEntities.AddRange(cardsList);
                }
            }

            return boxedParkEntities;
        }

        /// <summary>
        /// Snapshots a placed entity into the box: name, instance number, open state, skin, the
        /// nine color ids and the collectable price. Entities without an owned card are refused.
        /// Returns false without changes when the same instance number is already boxed for that
        /// card.
        /// </summary>
        public bool AddParkEntityInBox(ParkEntity parkEntityToBox)
        {
            OwnedCard ownedCard = parkEntityToBox.parkEntityData.ownedCard;
            if (ownedCard != null)
            {
                ParkEntitySaveData data = new ParkEntitySaveData();
                data.parkEntityName = parkEntityToBox.ParkEntityName;
                data.parkEntityInstanceNumber = parkEntityToBox.instanceNumber;
                data.identificationName = parkEntityToBox.parkEntityData.identificationName;
                data.hasPathTextureBase = parkEntityToBox.hasPathTextureBase;
                data.isOpen = parkEntityToBox.IsOpen;
                data.appliedSkinId = parkEntityToBox.AppliedSkinId;

                ParkEntityComponent parkEntityComp = parkEntityToBox.ParkEntityComponentInstance;

                // Colors come from the live component when one exists, otherwise from the ids
                // stored on the entity.
                if (parkEntityComp != null)
                {
                    data.mainColorCardId = parkEntityComp.GetCustomColorId(EntityColorParts.Main, CoasterColorPartFilters.None);
                    data.secondaryColorCardId = parkEntityComp.GetCustomColorId(EntityColorParts.Secondary, CoasterColorPartFilters.None);
                    data.detailColorCardId = parkEntityComp.GetCustomColorId(EntityColorParts.Detail, CoasterColorPartFilters.None);

                    data.mainTrainColorCardId = parkEntityComp.GetCustomColorId(EntityColorParts.Main, CoasterColorPartFilters.Train);
                    data.secondaryTrainColorCardId = parkEntityComp.GetCustomColorId(EntityColorParts.Secondary, CoasterColorPartFilters.Train);
                    data.detailTrainColorCardId = parkEntityComp.GetCustomColorId(EntityColorParts.Detail, CoasterColorPartFilters.Train);

                    data.mainTrackColorCardId = parkEntityComp.GetCustomColorId(EntityColorParts.Main, CoasterColorPartFilters.Track);
                    data.secondaryTrackColorCardId = parkEntityComp.GetCustomColorId(EntityColorParts.Secondary, CoasterColorPartFilters.Track);
                    data.detailTrackColorCardId = parkEntityComp.GetCustomColorId(EntityColorParts.Detail, CoasterColorPartFilters.Track);
                }
                else
                {
                    data.mainColorCardId = parkEntityToBox.MainColorCardId;
                    data.secondaryColorCardId = parkEntityToBox.SecondaryColorCardId;
                    data.detailColorCardId = parkEntityToBox.DetailColorCardId;

                    data.mainTrainColorCardId = parkEntityToBox.MainTrainColorCardId;
                    data.secondaryTrainColorCardId = parkEntityToBox.SecondaryTrainColorCardId;
                    data.detailTrainColorCardId = parkEntityToBox.DetailTrainColorCardId;

                    data.mainTrackColorCardId = parkEntityToBox.MainTrackColorCardId;
                    data.secondaryTrackColorCardId = parkEntityToBox.SecondaryTrackColorCardId;
                    data.detailTrackColorCardId = parkEntityToBox.DetailTrackColorCardId;
                }

                // Entities without a collectable brick are stored with price -1.
                CollectableBrick collectableBrick = parkEntityToBox.construction.GetBrick<CollectableBrick>();
                if (collectableBrick != null)
                {
                    data.currentPrice = collectableBrick.CurrentPrice;
                }
                else
                {
                    data.currentPrice = -1;
                }

                List<ParkEntitySaveData> cardsList;
                if (boxedCardsMap.TryGetValue(ownedCard, out cardsList))
                {
                    for (int i = 0, length = cardsList.Count; i < length; i++)
                    {
                        if (cardsList[i].parkEntityInstanceNumber == data.parkEntityInstanceNumber)
                        {
                            return false;
                        }
                    }

                    cardsList.Add(data);
                    boxedCardsMap[ownedCard] = cardsList;
                }
                else
                {
                    cardsList = new List<ParkEntitySaveData>();
                    cardsList.Add(data);
                    boxedCardsMap.Add(ownedCard, cardsList);
                }

                // Success adds the placing cost, schedules a save and refreshes the container
                // view.
                ChangeTotalPlacingCostInTheBox(ownedCard.entityData.GetPlacingCost(), true);
                CardInventory.Instance.SaveCardInventory();
                ViewManager.Instance.UpdateView(ViewEnum.CardContainerView, null);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Counts the snapshots boxed for a card and returns the owned card through ownedCard; 0
        /// when the card is not owned or nothing is boxed.
        /// </summary>
        public int GetOwnedParkEntityCardAndAmountAvailableFromBox(string identificationName, out OwnedCard ownedCard)
        {
            ownedCard = GetOwnedCardById(identificationName);
            if (ownedCard != null)
            {
                List<ParkEntitySaveData> storedEntities;
                if (!boxedCardsMap.TryGetValue(ownedCard, out storedEntities) || storedEntities == null)
                {
                    return 0;
                }
                return storedEntities.Count;
            }
            else
            {
                return 0;
            }
        }

        public int GetParkEntityAmountAvailableFromBox(string identificationName)
        {
            OwnedCard card;
            return GetOwnedParkEntityCardAndAmountAvailableFromBox(identificationName, out card);
        }

        /// <summary>
        /// Returns the oldest snapshot for a card without removing it, or null when the card is not
        /// owned or none is boxed; RemoveParkEntityFromBox does the removal.
        /// </summary>
        public ParkEntitySaveData PeekParkEntityDataFromBox(string identificationName, out OwnedCard ownedCard)
        {
            ownedCard = GetOwnedCardById(identificationName);
            if (ownedCard != null)
            {
                List<ParkEntitySaveData> storedEntities;
                if (!boxedCardsMap.TryGetValue(ownedCard, out storedEntities) || storedEntities == null || storedEntities.Count == 0)
                {
                    return null;
                }

                ParkEntitySaveData data = storedEntities[0];
                return data;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Removes by the entity's identification name and instance number.
        /// </summary>
        public void RemoveParkEntityFromBox(ParkEntity boxedParkEntity)
        {
            this.RemoveParkEntityFromBox(boxedParkEntity.parkEntityData.identificationName, boxedParkEntity.instanceNumber);
        }

        /// <summary>
        /// Removes the first snapshot with the matching instance number, removes the card's key
        /// when its list empties, subtracts the placing cost, saves and refreshes the view. Does
        /// nothing when the card is not owned or has no boxed snapshots.
        /// </summary>
        private void RemoveParkEntityFromBox(string identificationName, int instanceNumber)
        {
            OwnedCard ownedCard = GetOwnedCardById(identificationName);
            if (ownedCard != null)
            {
                List<ParkEntitySaveData> storedEntities;
                if (!boxedCardsMap.TryGetValue(ownedCard, out storedEntities) ||
                    storedEntities == null ||
                    storedEntities.Count == 0)
                {
                    return;
                }

                for (int i = 0, length = storedEntities.Count; i < length; i++)
                {
                    if (instanceNumber == storedEntities[i].parkEntityInstanceNumber)
                    {
                        storedEntities.RemoveAt(i);
                        break;
                    }
                }

                // Dropping empty lists keeps IsBoxEmpty, which only counts keys, accurate.
                if (storedEntities.Count == 0)
                    boxedCardsMap.Remove(ownedCard);

                ChangeTotalPlacingCostInTheBox(ownedCard.entityData.GetPlacingCost(), false);
                CardInventory.Instance.SaveCardInventory();
                ViewManager.Instance.UpdateView(ViewEnum.CardContainerView, null);
            }
        }

        /// <summary>
        /// Relies on empty lists being removed from the map.
        /// </summary>
        public bool IsBoxEmpty()
        {
            return boxedCardsMap.Count == 0;
        }

        /// <summary>
        /// Sum of snapshot counts over all cards.
        /// </summary>
        public int GetTotalBoxCount()
        {
            int total = 0;
            var dictionaryEnumerator = boxedCardsMap.GetEnumerator();

            while (dictionaryEnumerator.MoveNext())
            {
                List<ParkEntitySaveData> cardsList = dictionaryEnumerator.Current.Value;

                if (cardsList != null && cardsList.Count > 0)
                {
                    total += cardsList.Count;
                }
            }

            return total;
        }

        /// <summary>
        /// Finds box entries whose instance number matches an entity currently placed in the park
        /// with the same identification name, then removes them from the box.
        /// </summary>
        public void CheckBoxConsistency()
        {
            List<ParkEntitySaveData> staleBoxedEntitiesData = null;
            var dictionaryEnumerator = boxedCardsMap.GetEnumerator();

            while (dictionaryEnumerator.MoveNext())
            {
                KeyValuePair<OwnedCard, List<ParkEntitySaveData>> pair = dictionaryEnumerator.Current;
                List<ParkEntity> associatedWidgets = ParkManager.currentPark.GetParkEntitiesById(pair.Key.entityData.identificationName);

                if (associatedWidgets != null)
                {
                    int widgetsCount = associatedWidgets.Count;

                    if (widgetsCount > 0)
                    {
                        List<ParkEntitySaveData> storedEntitiesDatas = pair.Value;

                        for (int i = 0, length = storedEntitiesDatas.Count; i < length; i++)
                        {
                            for (int j = 0; j < widgetsCount; j++)
                            {
                                if (storedEntitiesDatas[i].parkEntityInstanceNumber == associatedWidgets[j].instanceNumber)
                                {
                                    if (staleBoxedEntitiesData == null)
                                        staleBoxedEntitiesData = new List<ParkEntitySaveData>();

                                    staleBoxedEntitiesData.Add(storedEntitiesDatas[i]);
                                }
                            }
                        }
                    }
                }
            }

            // Removal happens after the enumeration ends because it can remove keys from
            // boxedCardsMap, and changing a dictionary while enumerating it throws
            // InvalidOperationException.
            if (staleBoxedEntitiesData != null)
            {
                for (int i = 0, length = staleBoxedEntitiesData.Count; i < length; i++)
                {
                    ParkEntitySaveData data = staleBoxedEntitiesData[i];
                    this.RemoveParkEntityFromBox(data.identificationName, data.parkEntityInstanceNumber);
                }
            }
        }

        #endregion

        #region Hints handlers

        /// <summary>
        /// True only when at least one prop has this season and every such prop is owned; returns
        /// false on the first unowned one.
        /// </summary>
        public bool IsOwningAllSeasonalProps(FilterEnum season)
        {
            int totalPropsOfType = 0;

            if (CardDatabase.PropDatabase != null)
            {
                foreach (PropData card in CardDatabase.PropDatabase)
                {
                    if (card.seasonal == season)
                    {
                        if (!card.IsCardOwned())
                        {
                            return false;
                        }

                        totalPropsOfType++;
                    }
                }
            }

            return (totalPropsOfType > 0);
        }

        /// <summary>
        /// Checks non-seasonal, non-compound menu props with the filter. With
        /// exceptHiddenAchievements, an unowned card tied to an achievement that is missing or not
        /// visible does not fail the check and is still counted. True only when at least one card
        /// was counted.
        /// </summary>
        public bool IsOwningAllFilterProps(FilterEnum filter, bool exceptHiddenAchievements=false)
        {
            int totalPropsOfType = 0;

            if (CardDatabase.PropMenuDatabase != null)
            {
                foreach (BaseCardData card in CardDatabase.PropMenuDatabase)
                {
                    if (card.subCategory == SubCategoryEnum.Compound)
                    {
                        continue;
                    }

                    if (card.filter == filter && card.seasonal == FilterEnum.None)
                    {
                        if (!card.IsCardOwned())
                        {
                            if(exceptHiddenAchievements && !String.IsNullOrEmpty(card.achievementUnlock))
                            {
                                AchievementData achiData = AchievementDatabase.GetAchievementData(card.achievementUnlock);
                                if(achiData != null && achiData.visible)
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                            
                        }

                        totalPropsOfType++;
                    }
                }
            }

            return (totalPropsOfType > 0);
        }

        /// <summary>
        /// Compares owned colors of any kind with the count of non-seasonal colors. Example: 30
        /// colors with 5 seasonal gives 25 normal; owning any 25 colors, seasonal ones included,
        /// returns true.
        /// </summary>
        public bool IsOwningEnoughColors()
        {
            int totalAmountOfColorsInDatabase = CardDatabase.ColorDatabase.Count;
            int totalAmountOfColorsOwned = 0;
            int totalAmountOfEventColors = 0;

            for (int i = 0; i < totalAmountOfColorsInDatabase; i++)
            {
                BaseCardData card = CardDatabase.ColorDatabase[i];
                if (card.seasonal != FilterEnum.None)
                {
                    totalAmountOfEventColors++;
                }

                if (card.IsCardOwned())
                {
                    totalAmountOfColorsOwned++;
                }
            }

            int totalOfNormalColors = totalAmountOfColorsInDatabase - totalAmountOfEventColors;

            return (totalOfNormalColors > 0 && totalAmountOfColorsOwned >= totalOfNormalColors);
        }

        /// <summary>
        /// True when any owned card has the given season value.
        /// </summary>
        public bool IsOwningSeasonalItems(FilterEnum season)
        {
            for (int i = 0, length = cards.Count; i < length; i++)
            {
                BaseCardData card = cards[i].entityData;
                if (card.seasonal == season)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Without onlyAvailableCards, every card of the rarity must be owned. With it, an unowned
        /// card fails the check only if it is unlocked at the player's level, is not the photo
        /// booth card or a skin, is non-seasonal or of the current season, and is either not a
        /// blueprint or a premade blueprint that can drop. A rarity with no cards returns false.
        /// </summary>
        public bool IsOwningAllCardsFromRarity(CardRarityEnum rarity, bool onlyAvailableCards)
        {
            List<BaseCardData> cardsOfRarity = CardDatabase.GetCardsByRarity(rarity);
            int totalCardsOfRarity = cardsOfRarity.Count;
            BlueprintCoasterData blueprint = null;

            foreach (BaseCardData card in cardsOfRarity)
            {
                blueprint = card as BlueprintCoasterData;

                if (!onlyAvailableCards && !card.IsCardOwned())
                {
                    return false;
                }

                if (onlyAvailableCards && 
                    !card.IsCardOwned() && 
                    card.levelUnlock <= Account.Instance.PlayerLevel && 
                    !card.identificationName.Contains(ParkEntityPhotoBoothId) && 
                    card.cardType != CardTypeEnum.Skin &&
                    (card.seasonal == FilterEnum.None || card.seasonal == SeasonalManager.Instance.SeasonEnum) &&
                    (blueprint == null || (blueprint.IsPremadeCoaster() && blueprint.CanDropBlueprintCard())))
                {
                    return false;
                }
            }

            return (totalCardsOfRarity > 0);
        }

        #endregion

        /// <summary>
        /// Gives the VIP collector pack when TimeManager provides a time and either force is set,
        /// no VIP card date exists, or the IsDateTimeInTheFuture check passes for now against that
        /// date shifted by one subscription step. VIPGiven limits this to one pack until it is
        /// reset.
        /// </summary>
        public static void GiveMonthlyVIPPack(bool delayed = true, bool force = false)
        {
            DateTime? now = TimeManager.Instance.GetDateTime();
            if (now != null)
            {
                // Converted to local time before use; this value is stored as both the popup and
                // the refill date.
                DateTime nowValue = ((DateTime)now).ToLocalTime();
                bool givePack = false;

                if (!force)
                {
                    DateTime? vipCard = Account.Instance.VipCard;
                    bool givePackCondition = (vipCard == null ||
                                              TimeManager.Instance.IsDateTimeInTheFuture(nowValue, IAP.InAppPurchaseManager.AddSubscriptionDeltaDateTime(vipCard, 1)));
                    if (givePackCondition)
                    {
                        givePack = true;
                    }
                }
                else
                {
                    givePack = true;
                }

                if (givePack && !VIPGiven)
                {
                    VIPGiven = true;
                    Account.Instance.VipPopup = nowValue;
                    PlayerPrefs.DeleteKey(VIPPopupKey);

                    Account.Instance.VipCard = nowValue;  //update date for the next month refill

                    CardPack pack = new CardPack(); //we fetch the cards only as the ceremony needs to be opened through the pack trigger.
                    pack.Generate(CardPack.GetCardPackOfPackId(Pack_VIP_Collector));
                    // The pack is opened here with XP gain, so the delayed event sends
                    // applyPackOpen false to keep it from being opened twice.
                    pack.OpenPack(true);

                    if (delayed)
                    {
                        // The delayed path goes through HandleEvent with waitOnLevelUpPopup true,
                        // so the pack is queued on the main HUD rather than started immediately.
                        EventSystem.Dispatch(UIEvent.OpenPackPressed, new object[] { pack, true, false }); //delayed event
                    }
                    else
                    {
                        Instance.StartOpenPackCeremony(pack);
                    }
                }
            }
        }

        /// <summary>
        /// True when any entertainer card in the database is owned.
        /// </summary>
        public bool IsOwningEntertainerItem()
        {
            List<EntertainerData> entertainerList = CardDatabase.EntertainerDatabase;
            if (entertainerList != null)
            {
                foreach (EntertainerData entertainer in entertainerList)
                {
                    if (GetOwnedCardById(entertainer.identificationName) != null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Payload of the purchase and gift recap events; the purchase path does not read xp.
        /// </summary>
        public struct RecapCeremonyParameters
        {
            public CardPack cardPack;
            public ulong coins;
            public int tickets;
            public int xp;
            public int hearts;
            public ulong fame;
        }
    }
}
