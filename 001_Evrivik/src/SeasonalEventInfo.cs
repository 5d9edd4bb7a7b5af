/*
 * Runs the seasonal event panel. On Start it reads the boost data and bracket rewards from
 * SeasonalManager, then fills in the texts and icons. It builds one reward card per upgrade
 * bracket and sets up an optional shop pack card and a random legendary preview. A claim gathers
 * the rewards of brackets that are reached but not yet claimed into one pack and a ticket total.
 * It then dispatches the recap and park-changed events and refreshes the cards. Separately, a
 * banner carousel is animated in Update from the currentBanner* fields, which SetBannerIndex sets
 * after drags or auto-advance.
 */
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Views;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SeasonalEventInfo : MonoBehaviour
{
    [SerializeField]
    private Text eventTitle;
    [SerializeField]
    private Text eventDescription;
    [SerializeField]
    private Image[] eventIcons;

    [Space]
    [SerializeField]
    private SeasonalEventCard seasonalBoostPrefab;
    [SerializeField]
    private Transform cardsContent;
    [SerializeField]
    private Scrollbar scrollbar;

    [Space]
    [SerializeField]
    private Sprite ticketSprite;
    [SerializeField]
    private Sprite cardPackSprite;

    [Space]
    [SerializeField]
    private ScrollRect bannerScrollRect;
    [SerializeField]
    private RectTransform bannerContent;

    [Space]
    [SerializeField]
    private ShopButton shopCard;
    [SerializeField]
    private RawImage shopCardFX;
    [SerializeField]
    private Image shopCardBackground;

    [Space]
    [SerializeField]
    private Image legendaryCardImage;
    [SerializeField]
    private Slider legendarySlider;
    [SerializeField]
    private Text legendaryBracketText;

    /// <summary>
    /// Localization keys for the panel title and description; the season name is passed to both as
    /// the format argument.
    /// </summary>
    private static readonly string view__seasonal_event__title = "view__seasonal_event__title";
    private static readonly string view__seasonal_event__description = "view__seasonal_event__description";
    private static readonly string Pack_Seasonal_Reward = "Pack_Seasonal_Reward";

    private static readonly string view__seasonal_event__popup__title = "view__seasonal_event__popup__title";
    private static readonly string view__seasonal_event__popup__body = "view__seasonal_event__popup__body";

    /// <summary>
    /// Used for the legendary progress text, e.g. current bracket 3 of 5 brackets gives "3/5".
    /// </summary>
    private static readonly string BracketCounterFormat = "{0}/{1}";

    private SeasonalBoostData boostData;
    private List<SeasonalBracketRewardsData> seasonalBracketRewards;
    private ShopPack shopPack;
    private List<SeasonalEventCard> boostCards = new List<SeasonalEventCard>();
    /// <summary>
    /// Set while a claim is running so repeated button presses are ignored; cleared in
    /// RefreshCardsState.
    /// </summary>
    private bool isClaiming;

    private const float LerpWaitTime = 1f;
    /// <summary>
    /// Seconds the carousel rests on a banner, after its lerp finishes, before auto-advancing.
    /// </summary>
    private const float CyclingWaitTime = 5f;
    /// <summary>
    /// Multiplies lerp progress. At HighSpeed (5) the scrollbar reaches its target after 0.2 s,
    /// while currentBannerLerp keeps counting to 1 before the rest period starts.
    /// </summary>
    private const float SlowSpeed = 1f;
    private const float HighSpeed = 5f;

    private int currentBannerIndex;
    private float currentBannerStart;
    private float currentBannerEnd;
    private float currentBannerLerp;
    private float currentBannerCycling;
    private float currentBannerSpeed = SlowSpeed;
    /// <summary>
    /// Width of the banner content captured at Start, used as the spacing between banners when they
    /// are laid out again.
    /// </summary>
    private float bannerListDelta;
    private bool isDragging;

    // Start is called before the first frame update
    private void Start()
    {
        // Opening this panel clears the seasonal red badge.
        SeasonalManager.Instance.ShouldShowSeasonalRedBadge = false;

        bannerListDelta = bannerContent.sizeDelta.x;

        Initialize();
    }

    public void OnEnable()
    {
        // The scrollbar is optional; the reset is skipped when none is assigned.
        if (scrollbar != null)
            CoroutineRunner.RunCoroutine(ResetScrollbar());
    }

    private IEnumerator ResetScrollbar()
    {
        // The reset waits three frames before setting the value instead of applying it during
        // OnEnable.
        yield return null;
        yield return null;
        yield return null;

        scrollbar.value = 0f;
    }

    private void Initialize()
    {
        SeasonalManager manager = SeasonalManager.Instance;
        boostData = manager.SeasonalBoostData;
        seasonalBracketRewards = manager.SeasonalBracketRewards;

        var localization = Localization.Instance;
        string seasonName = EnumToStringConverter.GetStringForSeasonType(manager.SeasonEnum);
        eventTitle.text = string.Format(localization.GetLocalizedString(view__seasonal_event__title), seasonName);
        eventDescription.text = string.Format(localization.GetLocalizedString(view__seasonal_event__description), seasonName);

        // One themed sprite is loaded and shared by every event icon; the same variable is reused
        // below for the reward and shop sprites.
        string seasonalThemePath = CardDatabase.GetSeasonalThemeIconPath(FilterEnum.None, manager.SeasonEnum);
        Sprite seasonalThemeSprite = Resources.Load<Sprite>(seasonalThemePath);
        foreach (Image image in eventIcons)
            image.sprite = seasonalThemeSprite;

        // Creates one card per upgrade bracket; seasonalBracketRewards must hold at least as many
        // entries as upgradeCountBracket.
        for (int i = 0, length = boostData.upgradeCountBracket.Length; i < length; ++i)
        {
            SeasonalEventCard card = Instantiate(seasonalBoostPrefab);
            card.transform.SetParent(cardsContent);
            card.transform.localScale = Vector3.one;

            // The sprite is only replaced for ticket or card pack rewards; any other reward type
            // keeps the previous card's sprite, or the theme icon for the first card.
            if (seasonalBracketRewards[i].rewardType == CasinoRewardEnum.Ticket)
                seasonalThemeSprite = ticketSprite;
            else if (seasonalBracketRewards[i].rewardType == CasinoRewardEnum.CardPack)
                seasonalThemeSprite = cardPackSprite;

            // Boosts grow linearly with the bracket, e.g. a peep boost of 5 per bracket shows 15
            // on the third card (i = 2).
            card.SetValues(boostData.peepBoostPercentagePerBracket * (i + 1),
                boostData.revenueBoostPercentagePerBracket * (i + 1),
                seasonalBracketRewards[i].value,
                seasonalThemeSprite);

            // With claimed bracket 1 and current bracket 3, card 0 shows claimed, cards 1 and 2
            // show reached but unclaimed, and later cards show locked.
            card.Initialize(i < manager.GetSeasonalClaimedBracket(), i < manager.CurrentBoostBracket);
            // Each card's slider runs from 0 to that bracket's upgrade count, with the current
            // seasonal level as its value.
            card.SetSliderValue(manager.CurrentSeasonalLevel, 0, boostData.upgradeCountBracket[i]);
            card.SetClaimButtonListener(ClaimRewards);

            boostCards.Add(card);
        }

        if (shopCard != null)
        {
            // shopPack stays null when there is no shop card, so UI_OpenShop then passes null.
            shopPack = Shop.GetShopPackOfSeason(manager.SeasonEnum);

            if (shopPack != null)
            {
                shopCard.shopPack = shopPack;
                shopCard.Refresh(false);

                ShopBannerData shopBannerData = Shop.GetShopBannerDataByShopPack(shopPack.identificationtName);

                if (shopBannerData != null)
                {
                    shopCardFX.material = Resources.Load<Material>(shopBannerData.backgroundVFX);

                    // The square background is preferred; the full background asset is loaded only
                    // if the square one is missing.
                    seasonalThemeSprite = Resources.Load<Sprite>(shopBannerData.backgroundSquareAsset);

                    if (seasonalThemeSprite == null)
                        seasonalThemeSprite = Resources.Load<Sprite>(shopBannerData.backgroundAsset);

                    shopCardBackground.sprite = seasonalThemeSprite;
                    shopCardBackground.color = shopBannerData.GetBackgroundColorCode();
                }
            }
        }

        // A random legendary of this season is previewed; the image, slider and counter are left
        // untouched when the season has none.
        List<BaseCardData> legendaryCardsBySeason = CardDatabase.GetCardsByRarityBySeason(CardRarityEnum.Legendary, manager.SeasonEnum);

        if (legendaryCardsBySeason != null && legendaryCardsBySeason.Count > 0)
        {
            int randIndex = RandomNumberGenerator.Instance.Range(0, legendaryCardsBySeason.Count);
			BaseCardData randLegendaryCard = legendaryCardsBySeason[randIndex];

            legendaryCardImage.sprite = randLegendaryCard.GetImage();
            legendarySlider.value = manager.CurrentBoostBracket;
            legendaryBracketText.text = string.Format(BracketCounterFormat, manager.CurrentBoostBracket, boostData.upgradeCountBracket.Length);
        }
    }

    private void ClaimRewards()
    {
        if (isClaiming)
            return;

        isClaiming = true;

        SeasonalManager manager = SeasonalManager.Instance;

        int ticketsRewarded = 0;
        List<string> cardPackGiven = new List<string>();
        for (int i = 0, length = seasonalBracketRewards.Count; i < length; ++i)
        {
            // Only brackets from the claimed one (inclusive) up to the current boost bracket
            // (exclusive) pay out; with claimed 1 and current 3, brackets 1 and 2 are collected.
            if (i < manager.CurrentBoostBracket && manager.GetSeasonalClaimedBracket() <= i)
            {
                if (seasonalBracketRewards[i].rewardType == CasinoRewardEnum.Ticket)
                    ticketsRewarded += seasonalBracketRewards[i].value;
                else if (seasonalBracketRewards[i].rewardType == CasinoRewardEnum.CardPack)
                    cardPackGiven.Add(seasonalBracketRewards[i].packID);
            }
        }

        CardPack mergedPack = new CardPack();
        if (ticketsRewarded > 0 || cardPackGiven.Count > 0)
        {
            // Each pack id is generated on its own and its cards, with their converted coins, are
            // copied into the merged pack. Without any card pack, mergedPack becomes null and the
            // recap carries tickets only.
            if (cardPackGiven.Count > 0)
            {
                CardPack nextPackToOpen = null;
                for (int i = 0, length = cardPackGiven.Count; i < length; ++i)
                {
                    CardPack giftPack = new CardPack();
                    nextPackToOpen = CardPack.GetCardPackOfPackId(cardPackGiven[i]);
                    giftPack.Generate(nextPackToOpen, false);

                    for (int j = 0, cardsCount = giftPack.GetCardsCount(); j < cardsCount; ++j)
                    {
                        Card giftCard = giftPack.GetCardsAt(j);
                        mergedPack.AddCard(giftCard.entityData, giftCard.amount);
                        mergedPack.totalConvertedCoins += (ulong)giftCard.convertedCoins;
                    }
                }

                // Once every bracket is reached, one random seasonal legendary is added. This only
                // happens within a claim that also grants card packs.
                if (manager.CurrentBoostBracket >= seasonalBracketRewards.Count)
                {
                    List<BaseCardData> legendaryCardsBySeason = CardDatabase.GetCardsByRarityBySeason(CardRarityEnum.Legendary, manager.SeasonEnum);

                    if (legendaryCardsBySeason != null && legendaryCardsBySeason.Count > 0)
                    {
                        int randIndex = RandomNumberGenerator.Instance.Range(0, legendaryCardsBySeason.Count);
                        Card legendaryGiftCard = new Card(legendaryCardsBySeason[randIndex], 1);
                        mergedPack.AddCard(legendaryGiftCard.entityData, legendaryGiftCard.amount);
                        mergedPack.totalConvertedCoins += (ulong)legendaryGiftCard.convertedCoins;
                    }
                }

                // The merged pack is opened first; only afterwards is its identification name set
                // to the seasonal reward key.
                mergedPack.OpenPack(true);
                mergedPack.identificationName = Pack_Seasonal_Reward;
            }
            else mergedPack = null;

            if (ticketsRewarded > 0)
            {
                // Ticket rewards are credited as hard currency.
                Wallet.Instance.AddHardCurrency(ticketsRewarded, true, true);
            }

            // The lock is set before the recap event is dispatched.
            MainHUDView.triggerOpenPackCeremonyLock = true;

            CardInventory.RecapCeremonyParameters rewardParams = new CardInventory.RecapCeremonyParameters
            {
                cardPack = mergedPack,
                tickets = ticketsRewarded
            };

            EventSystem.Dispatch(UIEvent.GiftRecapStarted, rewardParams);

            // Stores the current boost bracket on the account as the claimed bracket.
            Account.Instance.SeasonalClaimedBracket = manager.CurrentBoostBracket;

            // Announces a park change with no changed entity and with both server and world saves
            // turned off.
            ParkChangedEventParameter parameter = new ParkChangedEventParameter();
            parameter.parkEntiyChanged = null;
            parameter.shouldCauseServerSave = false;
            parameter.shouldSaveWorld = false;
            EventSystem.Dispatch(ParkEditorEvent.ParkChanged, parameter);
            // Redraws every card from the manager's state and clears isClaiming.
            RefreshCardsState();
        }
    }

    public void UI_OpenShop()
    {
        // Opens the card pack category with this season's pack, which may be null.
        Shop.Instance.OpenShopUi(ShopCategoryEnum.CardsPack, shopPack);
    }

    public void UI_MoreInfo()
    {
        var localization = Localization.Instance;
        // The info dialog shows left-aligned localized text under the seasonal more-info view id.
        var dialogInfoParams = new GameDialog(localization.GetLocalizedString(view__seasonal_event__popup__body))
        {
            title = localization.GetLocalizedString(view__seasonal_event__popup__title),
            alignement = TextAnchor.MiddleLeft,
            viewId = (int)ViewEnum.Gameplay_Seasonal_More_Info
        };

        ViewManager.Instance.AddView((int)ViewEnum.Gameplay_Seasonal_More_Info, dialogInfoParams);
    }

    private void RefreshCardsState()
    {
        for (int i = 0, count = boostCards.Count; i < count; ++i)
        {
            boostCards[i].Initialize(i < SeasonalManager.Instance.GetSeasonalClaimedBracket(), i < SeasonalManager.Instance.CurrentBoostBracket);
        }

        isClaiming = false;
    }

    public void UI_BeginDrag(UnityEngine.EventSystems.BaseEventData data)
    {
        // While dragging, Update stops writing to the scrollbar so the user's scroll is not
        // overridden.
        isDragging = true;
    }

    public void UI_EndDrag(UnityEngine.EventSystems.BaseEventData data)
    {
        // Snapping runs before isDragging is cleared, so the next Update already animates toward
        // the snapped banner.
        SnapToNearest();
        isDragging = false;
    }

    private void SnapToNearest()
    {
        // Ends as the highest index among active banners (active count minus one), or -1 when none
        // is active.
        int leftMost = -1;
        Transform contentTransform = bannerContent.transform;
        for (int i = 0, length = contentTransform.childCount; i < length; ++i)
        {
            Transform model = contentTransform.GetChild(i);
            if (model.gameObject.activeSelf)
            {
                ++leftMost;
            }
        }

        if (leftMost != -1)
        {
            int nearest = -1;
            float minValue = 0f;
            int index = 0;

            for (int i = 0, length = contentTransform.childCount; i < length; ++i)
            {
                Transform model = contentTransform.GetChild(i);
                if (model.gameObject.activeSelf)
                {
                    // Active banner n sits at n / leftMost on the scrollbar, e.g. four active
                    // banners sit at 0, 0.333, 0.667 and 1. The one closest to the scrollbar value
                    // wins, and ties keep the first.
                    float value = leftMost > 0 ? (float)index / leftMost : 0f;
                    float result = Mathf.Abs(value - bannerScrollRect.horizontalScrollbar.value);
                    if (nearest == -1 || result < minValue)
                    {
                        nearest = index;
                        minValue = result;
                    }

                    ++index;
                }
            }

            if (nearest != -1)
            {
                // Snapping uses the fast speed and force, so the children are not reordered and
                // the scrollbar glides to the nearest banner.
                currentBannerSpeed = HighSpeed;
                SetBannerIndex(nearest, false, true);
            }
        }
    }

    /// <summary>
    /// Without force, the children are first rotated so the current banner is first (moving
    /// forward) or last (moving back), and the target is reapplied as the same offset. E.g. five
    /// banners, current 2, target 3: the rotation makes current 0 and the target becomes 1. Cycle
    /// wraps past either end; the index is then clamped to the active range.
    /// </summary>
    private void SetBannerIndex(int index, bool cycle = false, bool force = false)
    {
        int leftMost = -1;
        Transform contentTransform = bannerContent.transform;
        for (int i = 0, length = contentTransform.childCount; i < length; ++i)
        {
            Transform model = contentTransform.GetChild(i);
            if (model.gameObject.activeSelf)
            {
                ++leftMost;
            }
        }

        if (leftMost != -1)
        {
            if (!force)
            {
                int difference = index - currentBannerIndex;
                if (index < currentBannerIndex)
                {
                    PutCurrentAsLast();
                }
                else
                {
                    PutCurrentAsFirst();
                }

                index = currentBannerIndex + difference;
            }

            if (cycle)
            {
                if (index > leftMost)
                {
                    index = 0;
                }
                else if (index < 0)
                {
                    index = leftMost;
                }
            }

            index = Mathf.Clamp(index, 0, leftMost);
            currentBannerIndex = index;

            // The animation starts from the live scrollbar value and aims at the normalized
            // target, with the lerp and rest timers reset for Update.
            currentBannerStart = bannerScrollRect.horizontalScrollbar.value;
            currentBannerEnd = leftMost > 0 ? (float)index / leftMost : 0f;
            currentBannerLerp = 0f;
            currentBannerCycling = 0f;
        }
    }

    /// <summary>
    /// Moves the first currentBannerIndex children to the end, keeping their cyclic order. The
    /// scrollbar is set to 0 so the same banner stays in view as index 0.
    /// </summary>
    private void PutCurrentAsFirst()
    {
        if (currentBannerIndex > 0)
        {
            for (int i = 0; i < currentBannerIndex; ++i)
            {
                bannerContent.transform.GetChild(0).SetAsLastSibling();
            }

            RefreshBannerPosition();
            currentBannerIndex = 0;
            bannerScrollRect.horizontalScrollbar.value = 0f;
        }
    }

    /// <summary>
    /// Moves trailing children to the front until the current banner is last. E.g. five children
    /// with current 1: three moves, current becomes 4 and the scrollbar is set to 1.
    /// </summary>
    private void PutCurrentAsLast()
    {
        int childCount = bannerContent.transform.childCount;
        if (currentBannerIndex < childCount)
        {
            for (int i = childCount - 1; i > currentBannerIndex; --i)
            {
                bannerContent.transform.GetChild(bannerContent.transform.childCount - 1).SetAsFirstSibling();
            }

            RefreshBannerPosition();
            currentBannerIndex = childCount - 1;
            bannerScrollRect.horizontalScrollbar.value = 1f;
        }
    }

    /// <summary>
    /// Lays out children left to right one bannerListDelta apart, starting at one delta rather than
    /// zero. E.g. with a delta of 300 the children sit at 300, 600 and 900.
    /// </summary>
    private void RefreshBannerPosition()
    {
        Vector3 start = Vector3.zero;
        for (int i = 0, length = bannerContent.transform.childCount; i < length; ++i)
        {
            Transform model = bannerContent.transform.GetChild(i);
            start += bannerListDelta * Vector3.right;
            model.localPosition = start;
        }
    }

    // Update is called once per frame
    public void Update()
    {
        if (!isDragging)
        {
            if (currentBannerLerp < 1f)
            {
                // The lerp factor is speed times elapsed time, clamped by Mathf.Lerp, so at
                // SlowSpeed the move takes one second.
                currentBannerLerp += Time.deltaTime;
                bannerScrollRect.horizontalScrollbar.value = Mathf.Lerp(currentBannerStart, currentBannerEnd, currentBannerSpeed * currentBannerLerp);
            }
            else
            {
                currentBannerCycling += Time.deltaTime;
                // After the rest period the carousel advances one banner, wrapping to the start.
                // Without force, the current banner is rotated to index 0 first, so each
                // auto-advance runs from 0 to 1 / leftMost.
                if (currentBannerCycling > CyclingWaitTime)
                {
                    currentBannerSpeed = SlowSpeed;
                    SetBannerIndex(currentBannerIndex + 1, true);
                }
            }
        }
    }
}
