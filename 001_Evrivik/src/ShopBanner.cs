/*
 * Fills one shop promotion banner from a ShopBannerData record and keeps its countdown up to date.
 * Initialize(ShopBannerData) looks up the related ShopPack, then sets the background, texts,
 * badge, purchase button and either the coin/ticket/card bundle summary or a grid of card images.
 * It also picks the timer start for the pack. Update then reads that timer start about once a
 * second, through GetDelta, to show the remaining time, and refreshes the owning ShopView or
 * ShopPromo once the time has run out. The parameterless Initialize gives the plain shop-button
 * look and does not load a pack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.Player;
using UnityEngine;
using UnityEngine.UI;

public class ShopBanner : MonoBehaviour
{
    private static readonly string ShopButton = "enum__card_type__shop";
    /// <summary>
    /// Resource folder for item icons; an entity id from the banner data is appended to it before
    /// Resources.Load.
    /// </summary>
    private static readonly string PE_DATA_BUTTON_ICONS_PATH = "Items/ItemImages/";

    private static readonly string shop_button__coins = "shop_button__coins";
    private static readonly string shop_button__tickets = "shop_button__tickets";
    private static readonly string shop_button__cards = "shop_button__cards";

    /// <summary>
    /// Pack ids whose image grid is filled from the card database by a dedicated RefreshImage_
    /// method instead of from the banner's entity list.
    /// </summary>
    private static readonly string CardPack_Levelup = "CardPack_Levelup";
    private static readonly string CardPack_Coasters_50Off = "CardPack_Coasters_50Off";

    private static readonly string Pack_Colors = "Pack_Colors";
    private static readonly string Pack_Colors_50Off = "Pack_Colors_50Off";

    /// <summary>
    /// Either of these pack ids turns on VIPGroup.
    /// </summary>
    private static readonly string Subscription_VIP = "Subscription_VIP";
    private static readonly string Subscription_VIP_599 = "Subscription_VIP_599";
    [SerializeField] private ShopButton cardView;
    [SerializeField] private Image icon;
    [SerializeField] private Image background;
    [SerializeField] private RawImage backgroundEffect;
    [SerializeField] private Text title;
    [SerializeField] private Text titleSmall;
    [SerializeField] private GameObject endsInGroup;
    [SerializeField] private Text endsIn;
    [SerializeField] private Text badge;
    [SerializeField] private Image badgeImage;
    [SerializeField] private GameObject bundleContent;
    [SerializeField] private Text coins;
    [SerializeField] private Text tickets;
    [SerializeField] private Text cards;
    /// <summary>
    /// Parallel slot arrays: img[i] is the main picture of slot i and imgSec[i] its tinted
    /// secondary layer for color cards. Every loop indexes imgSec with img's indices, so imgSec
    /// needs at least img.Length entries.
    /// </summary>
    [SerializeField] private Image[] img;
    [SerializeField] private Image[] imgSec;

    [SerializeField] private GameObject VIPGroup;
    [SerializeField] private Sprite scenarioShopSprite;
    [SerializeField] private Sprite wpShopSprite;

    /// <summary>
    /// Refreshed when the timer expires; shopView is used first, and shopPromo only when shopView
    /// is not set.
    /// </summary>
    public ShopView shopView;
    public ShopPromo shopPromo;

    public ShopPack shopPack;

    /// <summary>
    /// Makes the first Update run the countdown refresh at once, without waiting for nextTime.
    /// </summary>
    private bool firstUpdate = true;

    /// <summary>
    /// Start of the pack's limited-time window; GetDelta adds shopPack.duration minutes to it to
    /// get the end time. Null means the banner shows no timer.
    /// </summary>
    private Nullable<DateTime> timerStart;

    /// <summary>
    /// Time.time at which Update next refreshes the countdown text; Update sets it one second ahead
    /// after each refresh.
    /// </summary>
    private float nextTime;

    /// <summary>
    /// Generic shop-button setup: localized shop title, hidden timer, and the scenario or
    /// water-park icon when that sprite is assigned and the matching mode is running. Scenario is
    /// checked first, and the icon keeps its current sprite if neither applies.
    /// </summary>
    public void Initialize()
    {
        if (this.titleSmall)
        {
            this.titleSmall.text = Localization.Instance.GetLocalizedString(ShopButton);
        }

        if (this.endsInGroup)
        {
            this.endsInGroup.SetActive(false);
        }

        if (this.icon)
        {
            if (this.scenarioShopSprite && SystemManager.IsPlayingScenario())
                this.icon.sprite = this.scenarioShopSprite;
            else if (this.wpShopSprite && SystemManager.IsPlayingWaterPark())
                this.icon.sprite = this.wpShopSprite;

            // The icon's jumping animation is switched off for this plain use.
            JumpingFeedback jF = this.icon.GetComponent<JumpingFeedback>();
            if (jF != null)
                jF.enabled = false;
        }
    }

    /// <summary>
    /// If no ShopPack has the id in relatedShopItem, the method does nothing further: the banner
    /// keeps its earlier look and timerStart is not changed.
    /// </summary>
    public void Initialize(ShopBannerData shopBannerData)
    {
        this.shopPack = Shop.GetShopPackOfId(shopBannerData.relatedShopItem);
        if (this.shopPack != null)
        {
            //..........................................
            //----------- BACKGROUND --------------
            if (this.background)
            {
                this.background.sprite = Resources.Load<Sprite>(shopBannerData.backgroundAsset);
                this.background.color = shopBannerData.GetBackgroundColorCode();
            }

            if (this.backgroundEffect)
            {
                // An empty or null VFX path hides the effect layer; otherwise its material is
                // loaded from Resources.
                if (!string.IsNullOrEmpty(shopBannerData.backgroundVFX))
                {
                    this.backgroundEffect.gameObject.SetActive(true);
                    this.backgroundEffect.material = Resources.Load<Material>(shopBannerData.backgroundVFX);
                }
                else
                {
                    this.backgroundEffect.gameObject.SetActive(false);
                }
            }

            //..........................................
            //----------- TITLE --------------

            if (this.title)
            {
                this.title.text = Localization.Instance.GetLocalizedString(shopBannerData.titleLocId);
                this.title.color = shopBannerData.GetTitleColorCode();
                // The outline colour is only set when the title has an Outline component.
                Outline titleOutline = this.title.GetComponent<Outline>();
                if (titleOutline)
                {
                    titleOutline.effectColor = shopBannerData.GetTitleOutlineColorCode();
                }
            }

            if (this.titleSmall)
            {
                this.titleSmall.text = Localization.Instance.GetLocalizedString(shopBannerData.smallTitleLocId);
            }

            if (this.badge)
            {
                this.badge.text = Localization.Instance.GetLocalizedString(shopBannerData.badgeLocId);
                this.badge.color = shopBannerData.GetBadgeTextColorCode();
            }

            if (this.badgeImage)
            {
                this.badgeImage.sprite = Resources.Load<Sprite>(shopBannerData.badgeAsset);
                this.badgeImage.color = shopBannerData.GetBadgeColorCode();
            }

            if (this.bundleContent)
            {
                // Hidden first; it is shown again further down only for a coin-and-ticket bundle,
                // and its active state decides whether the image grid is filled.
                this.bundleContent.SetActive(false);
            }

            if (this.icon)
            {
                // When the pack image does not load, the icon keeps the sprite it already had.
                Sprite sprite = Resources.Load<Sprite>(this.shopPack.displayedImage);
                if (sprite != null)
                {
                    this.icon.sprite = sprite;
                }
            }

            if (this.cardView)
            {
                // The purchase button is shown only for an active pack whose unlock level the
                // player has reached; otherwise its whole GameObject is hidden.
                if (this.shopPack.isActive &&
                    this.shopPack.levelUnlock <= Account.Instance.PlayerLevel)
                {
                    this.cardView.shopPack = this.shopPack;
                    this.cardView.shopView = this.shopView;
                    this.cardView.Refresh(false);

                    // Only a pack that gives both coins and tickets counts as a bundle and gets
                    // the coins, tickets and cards text rows.
                    if (this.shopPack.articleAmountCoins > 0 &&
                        this.shopPack.articleAmountTickets > 0)
                    {
                        if (this.coins)
                        {
                            ulong articleAmount;
                            this.shopPack.GetArticleAmount(out articleAmount);

                            // The coin count comes from GetArticleAmount (level or park-value
                            // table, then per-category fields). The raw articleAmountCoins is used
                            // only when that lookup gives 0.
                            if (articleAmount <= 0)
                            {
                                articleAmount = this.shopPack.articleAmountCoins;
                            }

                            this.coins.text = Localization.Instance.StringFormatGameCurrency(articleAmount, false) + " " +
                                              Localization.Instance.GetLocalizedString(shop_button__coins);
                        }

                        if (this.tickets)
                        {
                            this.tickets.text = Localization.Instance.StringFormatGameCurrency(this.shopPack.articleAmountTickets, false) + " " +
                                                Localization.Instance.GetLocalizedString(shop_button__tickets);
                        }

                        // The cards row is only filled when the pack names a card pack; an unknown
                        // pack id clears the text.
                        if (this.cards && this.shopPack.articlePack != null && this.shopPack.articlePack != string.Empty)
                        {
                            CardPack cardPack = CardPack.GetCardPackOfPackId(this.shopPack.articlePack);
                            if (cardPack != null)
                            {
                                float cardAmountMultiplier = PlayerLevel.GetCardAmountMultiplierForPlayerLevel(cardPack);
                                // The displayed count is rounded up after scaling by the
                                // player-level multiplier: 10 cards × 1.25 = 12.5, shown as 13.
                                this.cards.text = Localization.Instance.StringFormatGameCurrency(Mathf.CeilToInt(cardPack.total * cardAmountMultiplier), false) + " " +
                                                    Localization.Instance.GetLocalizedString(shop_button__cards);
                            }
                            else
                            {
                                this.cards.text = string.Empty;
                            }
                        }

                        if (this.bundleContent)
                        {
                            this.bundleContent.SetActive(true);
                        }
                    }
                }
                else
                {
                    this.cardView.gameObject.SetActive(false);
                }
            }

            if (this.img != null && this.imgSec != null)
            {
                // Every slot is hidden first, so any slot that the code below does not fill stays
                // hidden.
                for (int i = 0, length = this.img.Length; i < length; ++i)
                {
                    Image image = this.img[i];
                    image.enabled = false;
                    Image imageSec = this.imgSec[i];
                    imageSec.enabled = false;
                }

                // The grid is filled only while bundleContent is hidden. A coin-and-ticket bundle
                // shows its text rows instead, and with no bundleContent assigned the grid is not
                // filled at all.
                if (this.bundleContent && !this.bundleContent.activeSelf)
                {
                    if (shopBannerData.relatedShopItem == CardPack_Levelup)
                    {
                        this.RefreshImage_LevelUpPack();
                    }
                    else if (shopBannerData.relatedShopItem == CardPack_Coasters_50Off)
                    {
                        this.RefreshImage_CoasterPromoPack();
                    }
                    else if (shopBannerData.relatedShopItem == Pack_Colors ||
                             shopBannerData.relatedShopItem == Pack_Colors_50Off)
                    {
                        this.RefreshImage_ColorsPack();
                    }
                    else
                    {
                        // Empty or null entity ids are dropped, so the remaining ids fill slots
                        // with no gaps.
                        List<string> iconList = new List<string>();
                        for (int i = 0, length = shopBannerData.entities.Length; i < length; ++i)
                        {
                            string identificationName = shopBannerData.entities[i];
                            if (!string.IsNullOrEmpty(identificationName))
                            {
                                iconList.Add(identificationName);
                            }
                        }

                        // With more than two icons they are split into two rows. The first
                        // ceil(n/2) icons take slots 0 onward, and the rest are shifted so they
                        // start at slot 5 when secondHalf is below 5. Example: 4 icons give
                        // secondHalf 2, so icons 0,1 go to slots 0,1 and icons 2,3 to slots 5,6.
                        // Slots 2–4 stay hidden, and the loop stops once a shifted index reaches
                        // img.Length.
                        for (int i = 0, length = this.img.Length; i < length; ++i)
                        {
                            int iLast = i;

                            if (iconList.Count > 2)
                            {
                                int secondHalf = Mathf.CeilToInt(iconList.Count / 2f);
                                if (iLast >= secondHalf)
                                {
                                    iLast += Math.Max(0, 5 - secondHalf);

                                    if (iLast >= this.img.Length)
                                    {
                                        break;
                                    }
                                }
                            }

                            Image image = this.img[iLast];
                            image.enabled = false;

                            Image imageSec = this.imgSec[iLast];
                            imageSec.enabled = false;

                            // The icon is chosen by the loop counter i, while iLast only picks the
                            // slot; counters past the icon count leave their slot hidden.
                            if (i < iconList.Count)
                            {
                                string idName = iconList[i];
                                if (idName != null && idName != string.Empty)
                                {
                                    // First tries an item icon. If none loads, the id is looked up
                                    // as a card, and only a ColorData card is drawn, with its main
                                    // image plus a tinted secondary layer. A card without an image
                                    // leaves both layers hidden.
                                    Sprite sprite = Resources.Load<Sprite>(PE_DATA_BUTTON_ICONS_PATH + idName);
                                    if (sprite)
                                    {
                                        image.sprite = sprite;
                                        image.enabled = true;
                                    }
                                    else
                                    {
                                        BaseCardData card = CardDatabase.GetCardByIdentificationName(idName);
                                        ColorData colorData = card as ColorData;
                                        if (colorData != null)
                                        {
                                            Image img = this.img[iLast];
                                            Image imgSec = this.imgSec[iLast];
                                            if (img && imgSec)
                                            {
                                                img.enabled = true;
                                                imgSec.enabled = true;
                                                Sprite sprite1 = card.GetImage();
                                                if (sprite1)
                                                {
                                                    img.sprite = sprite1;
                                                    imgSec.sprite = colorData.GetSecondaryImage();
                                                    imgSec.color = colorData.GetCardColor();
                                                    imgSec.material = null;
                                                    imgSec.gameObject.SetActive(true);
                                                }
                                                else
                                                {
                                                    img.enabled = false;
                                                    imgSec.enabled = false;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The timer stays hidden here until Update finds a valid remaining time.
            if (this.endsInGroup)
            {
                this.endsInGroup.SetActive(false);
            }

            // Chooses which start time in Shop.Instance the countdown runs from; the case strings
            // match the pack-id constants above.
            switch (shopBannerData.relatedShopItem)
            {
                case "CardPack_Levelup":
                    this.timerStart = Shop.Instance.LevelPackStart;
                    break;
                case "CardPack_Coasters_50Off":
                    this.timerStart = Shop.Instance.CoasterPackStart;
                    break;
                case "Pack_Theme_Western":
                case "Pack_Theme_SciFi":
                case "Pack_Theme_Adventure":
                case "Pack_Theme_Foliage":
                case "Pack_Theme_Classic":
                    this.timerStart = Shop.Instance.ThemePackStart;
                    break;
                default:
                    bool assigned = false;
                    // Only the first 10 entries of CARD_PACK_PROGRESSION are searched. The index
                    // of a match picks that progression pack's start time, and a pack with no
                    // match leaves timerStart unchanged.
                    for (int i = 0; i < 10; ++i)
                    {
                        if (shopBannerData.relatedShopItem == Shop.CARD_PACK_PROGRESSION[i])
                        {
                            this.timerStart = Shop.Instance.GetProgressionPackStart(i);
                            assigned = true;
                            break;
                        }
                    }

                    if (!assigned && this.endsInGroup)
                    {
                        this.endsInGroup.SetActive(false);
                    }
                    break;

            }

            //..........................................
            //----------- SPECIAL CONTENT --------------
            if (this.VIPGroup)
            {
                this.VIPGroup.SetActive(this.shopPack.identificationtName == Subscription_VIP || this.shopPack.identificationtName == Subscription_VIP_599);
            }
        }
    }

    /// <summary>
    /// Shows a random spread of cards the player could get from the coaster promo: BaseSet or
    /// SpecialInsert cards at or below the player's level. Seasonal cards only count when they
    /// belong to the current season or are already owned. Cards are taken in database order, and
    /// each one fills the next slot in shuffled order.
    /// </summary>
    public void RefreshImage_CoasterPromoPack()
    {
        // Shuffled slot indices make the cards land in random grid positions while still taking
        // the first eligible cards.
        List<int> indexList = Enumerable.Range(0, this.img.Length).ToList();
        ListTool.Shuffle(indexList);
        int imgIdx = 0;
        for (int i = 0, length = CardDatabase.AllCardDatabase.Count; i < length; ++i)
        {
            BaseCardData card = CardDatabase.AllCardDatabase[i];
            if (card.levelUnlock <= Account.Instance.PlayerLevel)
            {
                // Checked only for cards within the player's level, so the scan ends as soon as
                // every slot is taken.
                if (imgIdx >= this.img.Length)
                {
                    break;
                }

                if (card.cardType != CardTypeEnum.BaseSet && card.cardType != CardTypeEnum.SpecialInsert)
                {
                    continue;
                }

                if (card.seasonal != FilterEnum.None &&
                    card.seasonal != SeasonalManager.Instance.SeasonEnum &&
                    !card.IsCardOwned())
                {
                    continue;
                }

                Image image = this.img[indexList[imgIdx]];
                if (image)
                {
                    image.enabled = true;
                    Sprite sprite = card.GetImage();
                    if (sprite)
                    {
                        image.sprite = sprite;
                    }
                    else
                    {
                        image.enabled = false;
                    }
                }
                // The slot is used up even when the card has no image and the slot ends up hidden.
                imgIdx++;
            }
        }

        // Hides every slot that no card filled, in the same shuffled order.
        for (; imgIdx < this.img.Length; imgIdx++)
        {
            Image image = this.img[indexList[imgIdx]];
            Image imageSec = this.imgSec[indexList[imgIdx]];
            if (image && imageSec)
            {
                image.enabled = false;
                imageSec.enabled = false;
            }
        }
    }

    /// <summary>
    /// Fills the grid with cards unlocked at the player's level and below, from the newest level
    /// downward. It scans offsets 0 to 99 below the current level and leaves out blueprints,
    /// Special rarity, Flag-filtered and seasonal cards. Slots that are still empty are then filled
    /// from up to 10 saved fallback cards, and any slots left over are hidden.
    /// </summary>
    public void RefreshImage_LevelUpPack()
    {
        List<int> indexList = Enumerable.Range(0, this.img.Length).ToList();
        ListTool.Shuffle(indexList);
        int imgIdx = 0;
        // Holds the first 10 eligible cards found, which are the highest-unlock ones. They are
        // recorded before the level-gap check, so they can include cards the gap skips and also
        // cards already placed by the first pass.
        BaseCardData[] defaultCardArray = new BaseCardData[10];
        int defaultCardArrayLength = 0;
        int playerLevel = Account.Instance.PlayerLevel;
        for (int i = 0; i < 100; ++i)
        {
            if (imgIdx >= this.img.Length)
            {
                break;
            }

            for (int j = 0, length = CardDatabase.AllCardDatabase.Count; j < length; ++j)
            {
                if (imgIdx >= this.img.Length)
                {
                    break;
                }

                BaseCardData card = CardDatabase.AllCardDatabase[j];
                // Only cards unlocked exactly at level playerLevel − i match, so each outer pass
                // covers one level, starting with the current one.
                if (card.levelUnlock == playerLevel - i)
                {
                    if (card.cardType == CardTypeEnum.Blueprint ||
                        card.cardRarity == CardRarityEnum.Special ||
                        card.filter == FilterEnum.Flag ||
                        card.seasonal != FilterEnum.None)
                    {
                        continue;
                    }

                    if (defaultCardArrayLength < 10)
                    {
                        defaultCardArray[defaultCardArrayLength] = card;
                        defaultCardArrayLength++;
                    }

                    // A positive gap limits display to the newest levels. Example: player level 20
                    // with gap 3 shows cards unlocked at 20, 19 and 18, and skips 17 and below.
                    int levelGap = LevelUpPack.GetLevelGap();
                    if (levelGap > 0 && card.levelUnlock <= playerLevel - levelGap)
                    {
                        continue;
                    }

                    Image image = this.img[indexList[imgIdx]];
                    Image imageSec = this.imgSec[indexList[imgIdx]];
                    if (image && imageSec)
                    {
                        image.enabled = true;
                        Sprite sprite = card.GetImage();
                        if (sprite)
                        {
                            image.sprite = sprite;

                            // The secondary layer is only touched when the slot has child objects.
                            // Color cards with a secondary sprite get it tinted with the card
                            // colour, and other cards hide it.
                            if (image.transform.childCount > 0)
                            {
                                if (card.cardType == CardTypeEnum.Color)
                                {
                                    Sprite sprite1 = card.GetSecondaryImage();
                                    if (sprite1 != null)
                                    {
                                        imageSec.sprite = sprite1;
                                        ColorData colorData = card as ColorData;
                                        if (colorData != null)
                                        {
                                            imageSec.color = colorData.GetCardColor();
                                        }
                                        imageSec.enabled = true;
                                    }
                                }
                                else
                                {
                                    imageSec.enabled = false;
                                }
                            }
                        }
                        else
                        {
                            image.enabled = false;
                        }
                    }

                    imgIdx++;
                }
            }
        }

        // Second pass: empty slots take the saved fallback cards in the order they were found,
        // using the same image rules as above.
        for (int i = 0; i < defaultCardArrayLength; ++i)
        {
            if (imgIdx >= this.img.Length)
            {
                break;
            }

            BaseCardData card = defaultCardArray[i];

            Image image = this.img[indexList[imgIdx]];
            Image imageSec = this.imgSec[indexList[imgIdx]];
            if (image && imageSec)
            {
                image.enabled = true;
                Sprite sprite = card.GetImage();
                if (sprite)
                {
                    image.sprite = sprite;

                    if (image.transform.childCount > 0)
                    {
                        if (card.cardType == CardTypeEnum.Color)
                        {
                            Sprite sprite1 = card.GetSecondaryImage();
                            if (sprite1 != null)
                            {
                                imageSec.sprite = sprite1;
                                ColorData colorData = card as ColorData;
                                if (colorData != null)
                                {
                                    imageSec.color = colorData.GetCardColor();
                                }
                                imageSec.enabled = true;
                            }
                        }
                        else
                        {
                            imageSec.enabled = false;
                        }
                    }
                }
                else
                {
                    image.enabled = false;
                }
            }

            imgIdx++;
        }

        // Any slots still unused after both passes are hidden.
        for (; imgIdx < this.img.Length; imgIdx++)
        {
            Image image = this.img[indexList[imgIdx]];
            Image imageSec = this.imgSec[indexList[imgIdx]];
            if (image && imageSec)
            {
                image.enabled = false;
                imageSec.enabled = false;
            }
        }
    }

    /// <summary>
    /// Shows color cards the player does not own yet. Seasonal ones are left out unless they belong
    /// to the current season. Both image layers are filled for each shown card, in shuffled slot
    /// order, and unused slots are hidden.
    /// </summary>
    public void RefreshImage_ColorsPack()
    {
        List<int> indexList = Enumerable.Range(0, this.img.Length).ToList();
        ListTool.Shuffle(indexList);
        int imgIdx = 0;
        if (CardDatabase.ColorDatabase != null)
        {
            for (int i = 0, length = CardDatabase.ColorDatabase.Count; i < length; ++i)
            {
                BaseCardData card = CardDatabase.ColorDatabase[i];

                if (imgIdx >= this.img.Length)
                {
                    break;
                }

                // Owned colors are skipped first, so only unowned cards reach the seasonal check
                // below.
                if (card.IsCardOwned())
                {
                    continue;
                }

                if (card.seasonal != FilterEnum.None &&
                    card.seasonal != SeasonalManager.Instance.SeasonEnum &&
                    !card.IsCardOwned())
                {
                    continue;
                }

                Image img = this.img[indexList[imgIdx]];
                Image imgSec = this.imgSec[indexList[imgIdx]];
                if (img && imgSec)
                {
                    img.enabled = true;
                    imgSec.enabled = true;
                    Sprite sprite1 = card.GetImage();
                    if (sprite1)
                    {
                        img.sprite = sprite1;
                        ColorData colorData = card as ColorData;
                        // The cast result is used without a null check, so every entry of
                        // ColorDatabase must be a ColorData.
                        imgSec.sprite = colorData.GetSecondaryImage();
                        imgSec.color = colorData.GetCardColor();
                        imgSec.material = null;
                        imgSec.gameObject.SetActive(true);
                    }
                    else
                    {
                        img.enabled = false;
                        imgSec.enabled = false;
                    }
                }

                imgIdx++;
            }
        }

        for (; imgIdx < this.img.Length; imgIdx++)
        {
            Image img = this.img[indexList[imgIdx]];
            Image imgSec = this.imgSec[indexList[imgIdx]];
            if (img && imgSec)
            {
                img.enabled = false;
                imgSec.enabled = false;
            }
        }
    }

    /// <summary>
    /// Runs on the first frame and then about once a second. A remaining time shows the countdown
    /// and its group; no remaining time clears and hides them.
    /// </summary>
    public void Update()
    {
        if (this.firstUpdate || Time.time >= this.nextTime)
        {
            Nullable<TimeSpan> delta = this.GetDelta();
            if (delta.HasValue)
            {
                if (this.endsIn)
                {
                    this.endsIn.text = Localization.Instance.StringFormatSeconds(delta.Value.TotalSeconds, false);
                }

                if (this.endsInGroup)
                {
                    this.endsInGroup.SetActive(true);
                }

                // TotalMinutes is at most 0 once the end time has passed. From then on the owning
                // view is refreshed on every one-second tick for as long as this banner still has
                // a delta.
                if (delta.Value.TotalMinutes <= 0)
                {
                    if (this.shopView)
                    {
                        this.shopView.Refresh();
                    }
                    else if (this.shopPromo)
                    {
                        this.shopPromo.RefreshPromotionPanel(ShopCategoryEnum.None, null, false);
                    }
                }
            }
            else
            {
                if (this.endsIn)
                {
                    this.endsIn.text = string.Empty;
                }

                if (this.endsInGroup)
                {
                    this.endsInGroup.SetActive(false);
                }
            }

            // Throttles the refresh to one second, which matches the countdown's one-second
            // resolution.
            this.nextTime = Time.time + 1;
        }

        // Cleared on every frame, so only the very first Update skips the throttle.
        this.firstUpdate = false;
    }

    /// <summary>
    /// Remaining time = timerStart + shopPack.duration minutes − current time, so the result is
    /// negative after expiry. Example: start 10:00 with duration 60 ends at 11:00, so at 10:59:30
    /// the result is 30 seconds. It is null when there is no pack, no start or no current time.
    /// </summary>
    private Nullable<TimeSpan> GetDelta()
    {
        Nullable<TimeSpan> delta = null;
        if (this.shopPack != null &&
            this.timerStart != null)
        {
            Nullable<DateTime> currentTime = TimeManager.Instance.GetDateTime();
            if (currentTime != null)
            {
                delta = this.timerStart.Value.AddMinutes((double)this.shopPack.duration).Subtract(currentTime.Value);
            }
        }

        return delta;
    }

    /// <summary>
    /// Passes the banner click to the owning promotion; nothing happens without a shopPromo.
    /// </summary>
    public void UI_ClickPromotion()
    {
        if (this.shopPromo)
        {
            this.shopPromo.UI_ClickPromotion();
        }
    }
}
