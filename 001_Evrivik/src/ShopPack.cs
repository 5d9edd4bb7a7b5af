/*
 * Serializable data record for one shop pack: id, availability (active flag, unlock level, season,
 * duration in minutes), display fields, price and the amounts of coins, tickets, hearts, fame and
 * card pack it grants. The copy constructor copies every field. GetArticleAmount works out the
 * amount the pack grants now: Fame packs use a table keyed on park value, other packs a table
 * keyed on player level, and when no table row matches it falls back to the pack's own amount
 * fields.
 */
using System;
using System.Collections.Generic;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using UnityEngine;

[System.Serializable]
public class ShopPack
{
    public string identificationtName;
    public bool isActive = false;
    public ShopParkContextEnum parkContext;
    public int levelUnlock = 0;
    public FilterEnum seasonal;
    public bool oneTime = false;
    /// <summary>
    /// ShopBanner adds this many minutes to the pack's start time to get the end of its countdown.
    /// </summary>
    public int duration = 0; // Minutes

    public string displayName = string.Empty;
    public string infoLocId = string.Empty;
    public string infoLocId2 = string.Empty;

    public ShopCategoryEnum shopCategory;
    public string displayedImage = string.Empty;
    public string badge = string.Empty;
    public string parentPack = string.Empty;
    public bool popularBadge = false;
    public string sticker = string.Empty;
    public string stickerColor = string.Empty;

    public CurrencyTypeEnum priceType;
    public float pastPrice = 0;
    public float price = 0;

    public ulong articleAmountCoins = 0;
    public int articleAmountTickets = 0;
    public int articleAmountHearts = 0;
    public ulong articleAmountFame = 0;
    public string articlePack = string.Empty;

    public ShopPack()
    {
    }

    public ShopPack(ShopPack shopPack)
    {
        this.identificationtName = shopPack.identificationtName;
        this.isActive = shopPack.isActive;
        this.parkContext = shopPack.parkContext;
        this.levelUnlock = shopPack.levelUnlock;
        this.seasonal = shopPack.seasonal;
        this.oneTime = shopPack.oneTime;
        this.duration = shopPack.duration;

        this.displayName = shopPack.displayName;
        this.infoLocId = shopPack.infoLocId;
        this.infoLocId2 = shopPack.infoLocId2;

        this.shopCategory = shopPack.shopCategory;
        this.displayedImage = shopPack.displayedImage;
        this.badge = shopPack.badge;
        this.parentPack = shopPack.parentPack;
        this.popularBadge = shopPack.popularBadge;
        this.sticker = shopPack.sticker;
        this.stickerColor = shopPack.stickerColor;

        this.priceType = shopPack.priceType;
        this.pastPrice = shopPack.pastPrice;
        this.price = shopPack.price;

        this.articleAmountCoins = shopPack.articleAmountCoins;
        this.articleAmountTickets = shopPack.articleAmountTickets;
        this.articlePack = shopPack.articlePack;
        this.articleAmountHearts = shopPack.articleAmountHearts;
        this.articleAmountFame = shopPack.articleAmountFame;
    }

    /// <summary>
    /// Returns true only when a table row matched. On false, Coins, Tickets, Hearts and Fame packs
    /// give their first nonzero amount in the order tickets, coins, hearts, fame (coins 500 with
    /// tickets 0 gives 500), and every other category gives 0.
    /// </summary>
    public bool GetArticleAmount(out ulong articleAmount)
    {
        if (this.shopCategory == ShopCategoryEnum.Fame)
        {
            List<ShopPackArticleByParkValue> shopPackArticleByParByValueList;
            // The Fame table is keyed by the id's hash code, not by the id string itself.
            if (Shop.shopPackArticleByParkValueDatabase.TryGetValue(this.identificationtName.GetHashCode(), out shopPackArticleByParByValueList))
            {
                // The value compared against the tiers depends on the mode: the upgraded-card
                // total when playing the water park, and the player's reported WaterParkValue
                // otherwise.
                ulong parkValue = (SystemManager.IsPlayingWaterPark()) ? CardInventory.Instance.UpgradedCardsTotalValue : SocialPlatformsManager.Instance.PlayerBasicInfo.WaterParkValue;
                // Scans from the last tier back and takes the first whose threshold the park value
                // reaches, so tiers must be listed in ascending threshold order. Example:
                // thresholds 0, 5M and 20M with a park value of 7M skip 20M and take the 5M tier.
                for (int i = shopPackArticleByParByValueList.Count - 1; i >= 0; --i)
                {
                    ShopPackArticleByParkValue shopPackArticleByParkValue = shopPackArticleByParByValueList[i];
                    if (shopPackArticleByParkValue.GetMinParkValue() <= parkValue)
                    {
                        articleAmount = shopPackArticleByParkValue.articleAmount;
                        return true;
                    }
                }
            }
        }
        else
        {
            List<ShopPackArticleByLevel> shopPackArticleByLevelList;
            if (Shop.shopPackArticleByLevelDatabase.TryGetValue(this.identificationtName, out shopPackArticleByLevelList))
            {
                // Takes the first row whose inclusive level range contains the player's level; a
                // later overlapping row is never used.
                for (int i = 0, length = shopPackArticleByLevelList.Count; i < length; ++i)
                {
                    ShopPackArticleByLevel shopPackArticleByLevel = shopPackArticleByLevelList[i];
                    if (shopPackArticleByLevel.minLevel <= Account.Instance.PlayerLevel &&
                        Account.Instance.PlayerLevel <= shopPackArticleByLevel.maxLevel)
                    {
                        articleAmount = shopPackArticleByLevel.articleAmount;
                        return true;
                    }
                }
            }
        }

        if (this.shopCategory == ShopCategoryEnum.Coins ||
            this.shopCategory == ShopCategoryEnum.Tickets ||
            this.shopCategory == ShopCategoryEnum.Hearts ||
            this.shopCategory == ShopCategoryEnum.Fame)
        {
            if (this.articleAmountTickets > 0)
            {
                articleAmount = (ulong)this.articleAmountTickets;
            }
            else if (this.articleAmountCoins > 0)
            {
                articleAmount = this.articleAmountCoins;
            }
            else if (this.articleAmountHearts > 0)
            {
                articleAmount = (ulong)this.articleAmountHearts;
            }
            else if (this.articleAmountFame > 0)
            {
                articleAmount = this.articleAmountFame;
            }
            else
            {
                articleAmount = 0;
            }
        }
        else
        {
            articleAmount = 0;
        }

        return false;
    }
}
