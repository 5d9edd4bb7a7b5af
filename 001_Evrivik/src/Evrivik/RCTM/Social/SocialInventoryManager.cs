/*
 * Wraps the PlayFab client calls the social gifting features use: loading and caching the item
 * catalog, reading the player's inventory, sending card-pack gifts through cloud script, and
 * consuming redeemed gifts. One lazily created shared instance holds the cached catalog and the
 * gifting data. GetItemContent and GetItemCost read the cached catalog, so GetCatalog must have
 * succeeded before either is called. Results come back through callbacks. ConsumeGift retries a
 * failed consume by starting a fresh coroutine with one fewer retry.
 */
using System;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Player;
using UnityEngine;
using System.Collections;
using PlayFab;
using PlayFab.ClientModels;
using System.Collections.Generic;
using Copper.Utils;
using FilterEnum = Evrivik.RCTM.GeneratedEnums.FilterEnum;
namespace Evrivik.RCTM.Social
{
    public class SocialInventoryManager
    {
       /// <summary>
       /// Set on the first read of Instance and reused after that, so every caller shares one
       /// catalog cache and one gifting data object.
       /// </summary>
       static SocialInventoryManager instance = null;
        
        /// Our Player information.
        public PlayerGiftingInfo PlayerGiftingInfo = new PlayerGiftingInfo ();
        /// <summary>
        /// Stays null until a GetCatalog request succeeds, and is never cleared after that.
        /// </summary>
        private List<CatalogItem> catalogItems;

        //-- Constant Values --
        private static readonly string CURRENCY_TYPE_COIN = "CO";
        /// <summary>
        /// Keys of a catalog container's VirtualCurrencyContents that GetItemContent maps to its
        /// out values. Any other key is ignored.
        /// </summary>
        private static readonly string CURRENCY_TYPE_TICKET = "TK";
        private static readonly string CURRENCY_TYPE_XP = "XP";
        private static readonly string CURRENCY_TYPE_XP_ADD = "XA";
        private static readonly string CURRENCY_TYPE_HE = "HE";

        /// Gifting Data
        public GiftingData giftingData = new GiftingData();
        
        /// <summary>
        /// Get the singleton instance of the SocialInventoryManager.
        /// </summary>
        public static SocialInventoryManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SocialInventoryManager ();
                }
                return instance;
            }
        }
        
        /// <summary> 
        /// Initializes a new instance of the <see cref="SocialInventoryManager"/> class. 
        /// </summary>
        private SocialInventoryManager ()
        {
            // Replaces the object built by the field initializer with the "Gifting" entry loaded
            // for GameStatus.MainPark.
            giftingData = GameDataManager.GetInstanceFromDatabase<GiftingData>("Gifting", GameStatus.MainPark);
        }
        
        ~SocialInventoryManager()
        {
        }

        public void Initialize()
        {
            // Construction does not load the player's gifting info. It is loaded only here.
            PlayerGiftingInfo.Load ();
        }

        public void GetCatalog(Action OnSuccessAction = null, Action OnFailAction = null)
        {
            // The catalog is cached. Once one request has succeeded, later calls report success at
            // once and make no new request.
            if (this.catalogItems != null)
            { 
                if (OnSuccessAction != null)
                {
                    OnSuccessAction ();
                }
                return; 
            }

            // Always asks for the fixed catalog version "0.1".
            GetCatalogItemsRequest getCatalogItemsRequest = new GetCatalogItemsRequest () {
                CatalogVersion = "0.1",
            };

            PlayFabClientAPI.GetCatalogItems (getCatalogItemsRequest,
                (GetCatalogItemsResult result) => 
            {
                // On failure nothing is stored, so the next GetCatalog call sends the request
                // again.
                this.catalogItems = result.Catalog;

                if (OnSuccessAction != null)
                {
                    OnSuccessAction ();
                }
            },
                (PlayFabError error) => 
            {
                if (OnFailAction != null)
                {
                    OnFailAction ();
                }
            });
        }

        public bool GetItemContent(ItemInstance itemInstance, out string giftCardPack, out int giftTicketAmount, out uint giftCoinAmount, out int giftXpAmount, out int giftXpAddAmount, out int giftHeartAmount, out bool giftVIP)
        {
            // Turns true as soon as any out value receives content. The caller uses it to tell
            // whether the item held anything recognised.
            bool GetItemContentComplete = false;

            // Every out value gets a default first, so all of them are assigned even when no
            // catalog entry matches.
            giftCardPack = null;
            giftTicketAmount = 0;
            giftCoinAmount = 0;
            giftXpAmount = 0;
            giftXpAddAmount = 0;
            giftHeartAmount = 0;
            giftVIP = false;

            for (int catalogIndex = 0; catalogIndex < this.catalogItems.Count; catalogIndex++)
            {
                // Entries are matched by ItemId. The break further down means only the first
                // matching entry is read.
                if (this.catalogItems [catalogIndex].ItemId == itemInstance.ItemId)
                {
                    List<string> itemList = this.catalogItems [catalogIndex].Container != null ? this.catalogItems [catalogIndex].Container.ItemContents : null;
                    // The item counts as a card pack only when the container's first content entry
                    // is non-empty. The entry's DisplayName, not its id, is returned as the pack.
                    if (itemList != null && itemList.Count > 0 && itemList [0] != null && itemList [0] != "")
                    {
                        giftCardPack = this.catalogItems [catalogIndex].DisplayName;
                        GetItemContentComplete = true;
                    }
    
                    Dictionary<string, uint> virtualItemlist = this.catalogItems [catalogIndex].Container != null ? this.catalogItems [catalogIndex].Container.VirtualCurrencyContents : null;
                    if (virtualItemlist != null)
                    { 
                        foreach (KeyValuePair<string, uint> item in virtualItemlist) {
					    if (item.Key == SocialInventoryManager.CURRENCY_TYPE_TICKET)
					    { 
                                giftTicketAmount = (int)item.Value;
                                GetItemContentComplete = true;
                        }
					    else if (item.Key == SocialInventoryManager.CURRENCY_TYPE_COIN)
					    { 
                            giftCoinAmount = item.Value;
                            GetItemContentComplete = true;
                        }
					    else if (item.Key == SocialInventoryManager.CURRENCY_TYPE_XP)
					    {
                            // This value is compared with the player's level, not with XP, and is
                            // then turned into an XP amount.
                            int xpRequired = (int) item.Value;
                            Account account = Account.Instance;

                            // XP is granted only when the gift's level is above the player's
                            // current level. Otherwise giftXpAmount stays 0 and this entry does
                            // not set the result flag.
                            if (xpRequired > account.PlayerLevel)
                            {
                                int playerXP = account.PlayerXP;
                                // The amount is the XP needed for the gift's level minus the
                                // player's current XP, with both measured from
                                // GetPreviousXpNeeded(0) as the base.
                                giftXpAmount = PlayerLevel.GetPreviousXpNeeded((int)item.Value) - (PlayerLevel.GetPreviousXpNeeded(0) + playerXP);
                                GetItemContentComplete = true;
                            }
    				    }
					    else if (item.Key == SocialInventoryManager.CURRENCY_TYPE_XP_ADD)
					    { 
                            giftXpAddAmount = (int)item.Value;
                            GetItemContentComplete = true;
					    }
					    else if (item.Key == SocialInventoryManager.CURRENCY_TYPE_HE)
					    { 
                            giftHeartAmount = (int)item.Value;
                            GetItemContentComplete = true;
					    }
				    }
                    }
                    // VIP is found by a case-insensitive substring check on the item id, not from
                    // the catalog contents. For example, "gift_vip_pack" matches.
                    if (itemInstance.ItemId.ToUpper ().Contains ("VIP"))
                    {
                        giftVIP = true;
                        GetItemContentComplete = true;
                    }
                    break;
                }
            }

            // This id is reported as a card pack whether or not the catalog contains it. The id
            // itself becomes giftCardPack.
            if (itemInstance.ItemId == "Gift_Admin_Cards")
            {
                giftCardPack = itemInstance.ItemId;
                GetItemContentComplete = true;
            }
            return GetItemContentComplete;
        }

        public bool GetItemCost(string itemID, out int price)
        {
            // Stays 1 when the item is missing or has no coin or ticket price.
            price = 1;

            for (int i = 0; i < this.catalogItems.Count; i++)
            {
                if (this.catalogItems [i].ItemId == itemID)
                {
                    Dictionary<string, uint> virtualItemlist = this.catalogItems [i].VirtualCurrencyPrices;
                    if (virtualItemlist != null)
                    { 
                        // The bool tells which currency the price is in: true for the "CO" price,
                        // false for the "TK" price. Whichever of the two keys the enumeration
                        // reaches first decides the result. For example, an item priced {"TK": 5}
                        // gives price 5 and returns false.
                        foreach (KeyValuePair<string, uint> item in virtualItemlist) {
                            if (item.Key == "CO")
                            {
                                price = (int)item.Value;
                                return true;
                            }
                            if (item.Key == "TK")
                            {
                                price = (int)item.Value;
                                return false;
                            }
                        }
                    }
                }
            }
            // An unknown item, or one without a coin or ticket price, returns true with price 1.
            return true;
        }
        
        public void GetUserInventory(Action<List<ItemInstance>> OnSuccessAction = null, Action OnFailAction = null)
        {
            GetUserInventoryRequest getUserInventoryRequest = new GetUserInventoryRequest () { };
			
            PlayFabClientAPI.GetUserInventory (getUserInventoryRequest,
                (GetUserInventoryResult result) => 
            {
                if (OnSuccessAction != null)
                {
                    // The inventory list is handed straight to the caller and is not stored on
                    // this object.
                    OnSuccessAction (result.Inventory);
                }
            },
                (PlayFabError error) => 
            {
                if (OnFailAction != null)
                {
                    OnFailAction ();
                }
            });
        }

        public void GiftCardPack(string targetPlayerID, Action onSuccessAction = null)
        {
			// The seasonal filter picks which cloud script function is run and which pinned
			// revision of it.
			bool isXmas = SeasonalManager.Instance.SeasonEnum == FilterEnum.Xmas;
            try
            {
                // The target player's id is passed as the script parameter "targetPlayer".
                var cloudScriptRequest = new ExecuteCloudScriptRequest
                {
                    FunctionName = isXmas ? "XmasGiftCardPack" : "GiftCardPack",
                    FunctionParameter = new { targetPlayer = targetPlayerID },
                    SpecificRevision = isXmas ? 128 : 20,
                };

                Action<ExecuteCloudScriptResult> onDownloadSuccess = result =>
                {
                    if (onSuccessAction != null)
                    {
                        onSuccessAction();
                    }
                };
                // PlayFab errors go to GiftCardPackError, which does not call onSuccessAction. An
                // exception thrown while building or sending the request is caught and dropped, so
                // no callback runs in that case either.
                PlayFabClientAPI.ExecuteCloudScript(cloudScriptRequest, onDownloadSuccess, GiftCardPackError);
            }
            catch (Exception)
            {

            }
        }

        //-----------------------------------------------------------------
        private void GiftCardPackError(PlayFabError error)
        {
            string errorMessage = error.ErrorMessage;
            if(error.ErrorDetails != null)
            {
                foreach(KeyValuePair<string, List<string>> kvp in error.ErrorDetails)
                {
                    foreach (string errorBody in kvp.Value)
                    {
                        errorMessage += ("\n" + kvp.Key + ": " + errorBody);
                    }
                }
            }
        }
        //-----------------------------------------------------------------

        /// <summary>
        /// Consumes a Gift from the PlayFab player's inventory, so the Gift can no longer be used.
        /// </summary>
        /// <param name="itemInstanceID">The instance ID of the item the player purchased.  NB: This was returned by the Client_GetUserInventory() function.</param>
        /// <param name="numberOfRetries">In the event the request fails with an exception, this is the amount of times the request will be retried.</param>
        public void ConsumeGift(string itemInstanceID, int numberOfRetries, Action OnFailAction = null)
        {
            // The request is started from a coroutine. Each retry goes through this method again,
            // so every attempt runs in its own coroutine.
            CoroutineRunner.RunCoroutine (ConsumeGiftCoroutine (itemInstanceID, numberOfRetries, OnFailAction));
        }

        /// <summary>
        /// A Unity Coroutine used to process the consume a Gift.
        /// </summary>
        /// <returns>Unity expects us to return an IEnumerator, even if we don't use it.</returns>
        /// <param name="itemInstanceID">The instance ID of the item the player purchased.  NB: This was returned by the Client_GetUserInventory() function.</param>
        /// <param name="numberOfRetries">In the event the request fails with an exception, this is the amount of times the request will be retried.</param>
        public IEnumerator ConsumeGiftCoroutine (string itemInstanceID, int numberOfRetries, Action OnFailAction = null)
        {
            // Waits one resume before building the request, so the call returns before any network
            // work starts.
            yield return null;

            //-----------------------------------------------------------------
            //-- Consume the Gift after redeeming it --
            ConsumeItemRequest consumeItemRequest = new ConsumeItemRequest () {
                ItemInstanceId = itemInstanceID,
                ConsumeCount = 1,
            };
						
            // A count of zero or less makes no request. It goes straight to logging and the fail
            // callback.
            if(numberOfRetries > 0)
            {
                try
                {
                    PlayFabClientAPI.ConsumeItem(consumeItemRequest, 
                        (ConsumeItemResult result) => 
                        {
                        }, 
                        (PlayFabError error) => 
                        {
                            // Each failure starts a new attempt with one fewer retry. For example,
                            // numberOfRetries 2 allows two requests, and a third coroutine with 0
                            // reports the failure.
                            ConsumeGift(itemInstanceID, --numberOfRetries, OnFailAction);
                        }
                    );
                }
                catch(Exception)
                {
                    // A synchronous exception is retried in the same way as a PlayFab error.
                    ConsumeGift(itemInstanceID, --numberOfRetries, OnFailAction);
                }
            }
            else
            {
                // OnFailAction is passed to every retry, so it runs only once, when the retries
                // are used up.
                Evrivik.RCTM.Debugging.DebugTools.LogError("Playfab Error: Failed ConfirmPurchase after all retries");

                if(OnFailAction != null)
                {
                    OnFailAction();
                }
            }
        }
    }
}
