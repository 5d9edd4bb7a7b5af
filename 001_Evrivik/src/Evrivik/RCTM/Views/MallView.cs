/*
 * Shows the mall landmark's card slots, reroll price and countdowns, redrawing them from the mall
 * object held by LandmarksManager. Update polls Refresh every half second. Refresh asks the mall
 * whether its state changed and, when it has or a caller forces it, rewrites each slot's card,
 * sticker, button sprite, price and currency icon, then the reroll button. Each poll also advances
 * the reroll and double-reward weekend countdowns, each throttled by its own next-time field, and
 * a weekend start or end forces a redraw. Purchases, successful rerolls and UpdateView with data
 * also redraw, and TransitionIn and TransitionOut add and remove the orientation handler that
 * shifts the view sideways.
 */
using System;
using System.Collections;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
    public class MallView : BaseView
    {
        private static readonly string view__mall_landmark__refresh_in = "view__mall_landmark__refresh_in";
        private static readonly string view__mall_landmark__weekend_ends_in__message = "view__mall_landmark__wee"
                                                                                     + "k-end_ends_in__message";
        private static readonly string view__mall_landmark__weekend_starts_in__message = "view__mall_landmark__"
                                                                                       + "week-end_starts_in__me"
                                                                                       + "ssage";
        private static readonly string achievement__title__maxed_cards_count_03 = "achievement__title__maxed_cards_cou"
                                                                                + "nt_03";
        private static readonly string view__mall_landmark__weekend_unavailable__error = "view__mall_landmark__week-e"
                                                                                       + "nd_unavailable__error";
        
        [SerializeField]
        private GameObject panel;
        [SerializeField]
        private Text rerollTimer;
        [SerializeField]
        private Text rerollCost;
        [SerializeField]
        private Button rerollButton;
        [SerializeField]
        private GameObject rerollCostGroup;
        [SerializeField]
        private Text weekendTimer;
        [SerializeField]
        private GameObject yellowLayer;
        [SerializeField]
        private GameObject effectLayer;
        [SerializeField]
        private GameObject grayedLayer;

        /// <summary>
        /// Slot arrays run in parallel, indexed by mall slot: Refresh loops over cards.Length and
        /// reads the same index from every array below and from mall.cards, so each must be at
        /// least as long as cards.
        /// </summary>
        [SerializeField]
        private MallCardUI[] cards;
        [SerializeField]
        private Image[] cardBacks;
        [SerializeField]
        private Text[] costs;
        [SerializeField]
        private GameObject[] costIconHearts;
        [SerializeField]
        private GameObject[] costIconCoins;
        [SerializeField]
        private GameObject[] costIconTickets;
        [SerializeField]
        private GameObject[] stickers;
        [SerializeField]
        private Text[] stickerTexts;
        [SerializeField]
        private GameObject[] cardButtons;
        [SerializeField]
        private GameObject[] costGroup;
        [SerializeField]
        private Sprite enabledButton;
        [SerializeField]
        private Sprite disabledButton;

        /// <summary>
        /// Filled by UILayoutUtils.GetSideDistanceValue in OnOrientationChange, together with
        /// isLeftSide.
        /// </summary>
        private int distanceValue;
        /// <summary>
        /// Time.time at which Update may start the next Refresh; Refresh sets it half a second
        /// ahead.
        /// </summary>
        private float nextTime;
        private float nextRerollTimerTime;
        /// <summary>
        /// Last non-red colour of the reroll timer, kept so the text can go back to it once it
        /// leaves the red-warning range.
        /// </summary>
        private Color rerollColor;
        private float nextWeekendTimerTime;
        private Color remainingColor;
        /// <summary>
        /// Weekend state seen on the previous weekend-timer tick; a change forces a redraw. It
        /// starts false, so a weekend already running at the first tick also triggers one.
        /// </summary>
        private bool previousDoubleRewardWeekend;
        private bool isLeftSide = true;

        private void Start()
        {
            // Forced and without per-slot frame delays, so every slot is filled in the first frame
            // instead of one slot per frame.
            CoroutineRunner.RunCoroutine(Refresh(true, true));
        }

        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            MainHUDView mainHud = ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView);

            mainHud.ViewLostFocus();

            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuOpen, 1f);
            // Applies the sideways offset at once, because the subscription below only reacts to
            // later orientation changes.
            OnOrientationChange();

            EventSystem.Dispatch(TutorialEvent.Tutorial, "OpenMall");
            // Paired with the unsubscribe in TransitionOut; otherwise the closed view would keep
            // receiving orientation events.
            UILayoutUtils.OnOrientationChange += OnOrientationChange;

            base.TransitionIn(onInComplete);
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            UILayoutUtils.OnOrientationChange -= OnOrientationChange;

            MemoryCleaner.CleanMemory();

            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuClose, 1f);

            base.TransitionOut(onOutComplete);
        }

        public override void OnBackButtonPressedCallBack()
        {
            base.OnBackButtonPressedCallBack();
            CloseUi();
        }

        public override void UpdateView(object data)
        {
            // Any non-null payload forces a full redraw; the payload itself is not read, and null
            // does nothing.
            if (data != null)
            {
                CoroutineRunner.RunCoroutine(Refresh(true));
            }
        }

        private void Update()
        {
            // Polls the mall at most every half second, because Refresh moves nextTime forward as
            // its first step.
            if (Time.time >= nextTime)
            {
                CoroutineRunner.RunCoroutine(Refresh());
            }
        }

        /// <summary>
        /// With withoutDelay false the coroutine yields after each slot, spreading the redraw over
        /// one frame per slot; force redraws even when the mall reports no change. The timers and
        /// panel visibility are updated on every call, whether or not slots were redrawn.
        /// </summary>
        public IEnumerator Refresh(bool force = false, bool withoutDelay = false)
        {
            nextTime = Time.time + 0.5f;
            Mall mall = LandmarksManager.Instance.Mall;

            // mall.Refresh() comes before force, so the mall is asked to update on every poll even
            // when a redraw is already forced.
            if (mall.Refresh() || force)
            {
                Localization loc = Localization.Instance;

                if (mall.cards != null)
                {
                    for (int i = 0, n = cards.Length; i < n; i++)
                    {
                        string id = mall.cards[i];

                        // handle yellow layer
                        if (i == 4)
                        {
                            // if no card, set it to grayed
                            if (string.IsNullOrEmpty(id))
                            {
                                yellowLayer.SetActive(false);
                                effectLayer.SetActive(false);
                                grayedLayer.SetActive(true);
                            }
                            else
                            {
                                // if card, set it yellow only during double xp weekend
                                if (DoubleReward.IsDoubleRewardWeekend())
                                {
                                    yellowLayer.SetActive(true);
                                    effectLayer.SetActive(true);
                                    grayedLayer.SetActive(false);
                                }
                                else
                                {
                                    yellowLayer.SetActive(false);
                                    effectLayer.SetActive(false);
                                    grayedLayer.SetActive(false);
                                }
                            }
                        }

                        // An empty slot hides the card, shows its back with an unavailable sticker
                        // and hides its buy button.
                        if (string.IsNullOrEmpty(id))
                        {
                            cards[i].gameObject.SetActive(false);
                            cardBacks[i].enabled = true;

                            stickers[i].SetActive(true);
                            stickerTexts[i].text = loc.GetLocalizedString(view__mall_landmark__weekend_unavailable__error);

                            cardButtons[i].SetActive(false);
                        }
                        else
                        {
                            BaseCardData cardData = CardDatabase.GetCardByIdentificationName(id);

                            cards[i].gameObject.SetActive(true);
                            cardBacks[i].enabled = false;
                            // Stores the slot index on the card UI before Initialize runs.
                            cards[i].mallCardIndex = i;

                            cards[i].Initialize(cardData);

                            cardButtons[i].SetActive(true);
                            Button button = cardButtons[i].GetComponent<Button>();
                            Image image = cardButtons[i].GetComponent<Image>();

                            // A card with no remaining stored sum gets the disabled sprite and a
                            // maxed sticker; the button stays interactable in every branch, and
                            // only the sprite, its visibility and the sticker differ.
                            if (cardData.GetRemainingStoredSum() <= 0) // card is already maxed
                            {
                                button.interactable = true;
                                image.sprite = disabledButton;
                                image.enabled = true;

                                stickers[i].SetActive(true);
                                stickerTexts[i].text = loc.GetLocalizedString(achievement__title__maxed_cards_count_03);
                            }
                            // fifth card is special outside the double reward weekend
                            else if (i == 4 && !DoubleReward.IsDoubleRewardWeekend())
                            {
                                button.interactable = true;
                                image.sprite = disabledButton;
                                image.enabled = false;

                                stickers[i].SetActive(false);
                            }
                            else
                            {
                                button.interactable = true;
                                image.sprite = enabledButton;
                                image.enabled = true;

                                stickers[i].SetActive(false);
                            }

                            int cost = mall.GetCost(i);

                            // A zero or negative price hides the buy button, and so does a
                            // currency type other than heart, coin or ticket.
                            if (cost > 0)
                            {
                                costs[i].text = loc.StringFormatGameCurrency(cost);

                                // hasPurchase is a per-slot flag that is cleared here, so the
                                // price pop animation plays once after a purchase; the length
                                // check protects against a flag array shorter than the slot count.
                                if (mall.hasPurchase != null && i < mall.hasPurchase.Length && mall.hasPurchase[i])
                                {
                                    mall.hasPurchase[i] = false;
                                    StartCoroutine(MainCardUI.BigAnim(costGroup[i].transform));
                                }
                                else if (mall.hasReroll && i < 4)
                                {
                                    StartCoroutine(MainCardUI.BigAnim(costGroup[i].transform));
                                }

                                CurrencyTypeEnum currType = mall.GetCostType(i);

                                if (currType == CurrencyTypeEnum.Heart)
                                {
                                    costIconHearts[i].SetActive(true);
                                    costIconCoins[i].SetActive(false);
                                    costIconTickets[i].SetActive(false);
                                }
                                else if (currType == CurrencyTypeEnum.Coin)
                                {
                                    costIconHearts[i].SetActive(false);
                                    costIconCoins[i].SetActive(true);
                                    costIconTickets[i].SetActive(false);
                                }
                                else if (currType == CurrencyTypeEnum.Ticket)
                                {
                                    costIconHearts[i].SetActive(false);
                                    costIconCoins[i].SetActive(false);
                                    costIconTickets[i].SetActive(true);
                                }
                                else
                                {
                                    cardButtons[i].SetActive(false);
                                }
                            }
                            else
                            {
                                cardButtons[i].SetActive(false);
                            }
                        }

                        // Yields one frame per slot unless withoutDelay is set.
                        if (!withoutDelay)
                        {
                            yield return null;
                        }
                    }

                    int rerollCostValue = mall.GetRerollCost();

                    // No reroll price hides the reroll button, and hasReroll is then left as it
                    // is.
                    if (rerollCostValue > 0)
                    {
                        rerollButton.gameObject.SetActive(true);
                        rerollCost.text = loc.StringFormatGameCurrency(rerollCostValue);

                        if (mall.hasReroll)
                        {
                            mall.hasReroll = false;
                            StartCoroutine(MainCardUI.BigAnim(rerollCostGroup.transform));
                        }
                    }
                    else
                    {
                        rerollButton.gameObject.SetActive(false);
                    }
                }
            }

            RefreshRerollTimer();
            RefreshWeekendTimer();

            // The whole panel is shown only while the mall reports itself ready, checked on every
            // call.
            panel.SetActive(mall.IsMallReady());
        }

        private void RefreshRerollTimer()
        {
            // Runs only when its own throttle time has passed, independently of the Refresh poll.
            if (Time.time >= nextRerollTimerTime)
            {
                Mall mall = LandmarksManager.Instance.Mall;
                TimeSpan? remaining = mall.GetRerollEndsIn(true);

                // Without a reroll end time or without the double-XP parameters, the timer is
                // hidden and checked again in half a second.
                if (remaining.HasValue && DoubleReward.doubleXPParameters != null)
                {
                    Localization loc = Localization.Instance;
                    TimeSpan rem = remaining.Value;

                    // Negative time left is shown as zero, but the red-warning test below uses the
                    // unclamped value.
                    if (rem < TimeSpan.Zero)
                    {
                        rem = TimeSpan.Zero;
                    }

                    rerollTimer.text = string.Format(loc.GetLocalizedString(view__mall_landmark__refresh_in),
                                                     loc.StringFormatSeconds(rem.TotalSeconds));

                    // The colour is cached only while it is not red, so once the text turns red
                    // the earlier colour is still stored for restoring.
                    if (rerollTimer.color != Color.red)
                    {
                        rerollColor = rerollTimer.color;
                    }

                    if (remaining.Value.TotalHours < DoubleReward.doubleXPParameters.redWarning)
                    {
                        rerollTimer.color = Color.red;
                    }
                    else
                    {
                        rerollTimer.color = rerollColor;
                    }

                    rerollTimer.gameObject.SetActive(true);

                    // Coarse updates while at least an hour remains, fine updates in the final
                    // hour: 2 h 10 min left gives h = 2 and a 30 s delay, while 45 min left gives
                    // d = h = 0 and a 0.5 s delay.
                    float delay = 0.5f;
                    TimeSpan span = TimeSpan.FromSeconds(rem.TotalSeconds);
                    int d = span.Days;
                    int h = span.Hours;

                    if (d > 0 || h > 0)
                    {
                        delay = 30;
                    }

                    nextRerollTimerTime = Time.time + delay;
                }
                else
                {
                    rerollTimer.gameObject.SetActive(false);
                    nextRerollTimerTime = Time.time + 0.5f;
                }
            }
        }

        private void RefreshWeekendTimer()
        {
            if (Time.time >= nextWeekendTimerTime)
            {
                TimeSpan? remaining = null;
                // Compares this tick's weekend state with the previous one to redraw slots whose
                // look depends on the weekend, such as the fifth slot's layers.
                bool doubleRewardWeekend = DoubleReward.IsDoubleRewardWeekend(true);

                if (doubleRewardWeekend != previousDoubleRewardWeekend)
                {
                    previousDoubleRewardWeekend = doubleRewardWeekend;
                    CoroutineRunner.RunCoroutine(Refresh());
                }

                // During the weekend the countdown is to its end; otherwise it is to its start.
                if (doubleRewardWeekend)
                {
                    remaining = DoubleReward.GetDoubleRewardWeekendEndsIn(true);
                }
                else
                {
                    remaining = DoubleReward.GetDoubleRewardWeekendBeginningIn(true);
                }

                if (remaining.HasValue && DoubleReward.doubleXPParameters != null)
                {
                    Localization loc = Localization.Instance;
                    TimeSpan rem = remaining.Value;

                    if (rem < TimeSpan.Zero)
                    {
                        rem = TimeSpan.Zero;
                    }

                    // Caches the non-red colour before either branch, so the starts-in branch can
                    // always restore it.
                    if (weekendTimer.color != Color.red)
                    {
                        remainingColor = weekendTimer.color;
                    }
                
                    if (doubleRewardWeekend)
                    {
                        weekendTimer.text = string.Format(loc.GetLocalizedString(view__mall_landmark__weekend_ends_in__message),
                                                          loc.StringFormatSeconds(rem.TotalSeconds));

                        // Only the ends-in countdown can turn red; the starts-in countdown always
                        // uses the cached colour.
                        if (remaining.Value.TotalHours < DoubleReward.doubleXPParameters.redWarning)
                        {
                            weekendTimer.color = Color.red;
                        }
                        else
                        {
                            weekendTimer.color = remainingColor;
                        }
                    }
                    else
                    {
                        weekendTimer.text = string.Format(loc.GetLocalizedString(view__mall_landmark__weekend_starts_in__message),
                                     loc.StringFormatSeconds(rem.TotalSeconds));

                        weekendTimer.color = remainingColor;
                    }

                    weekendTimer.gameObject.SetActive(true);

                    // Same throttle as the reroll timer: 30 s while days or hours remain, 0.5 s in
                    // the last hour.
                    float delay = 0.5f;
                    TimeSpan span = TimeSpan.FromSeconds(rem.TotalSeconds);
                    int d = span.Days;
                    int h = span.Hours;

                    if (d > 0 || h > 0)
                    {
                        delay = 30;
                    }

                    nextWeekendTimerTime = Time.time + delay;
                }
                else
                {
                    weekendTimer.gameObject.SetActive(false);
                    nextWeekendTimerTime = Time.time + 0.5f;
                }
            }
        }

        /// <summary>
        /// Leaving the mall removes the GameWorld view, adds the Tiki, GameUI and MainHUDView
        /// views, then dispatches the normal game-state event.
        /// </summary>
        public void CloseUi()
        {
            ViewManager viewManager = ViewManager.Instance;
            viewManager.RemoveView(ViewEnum.GameWorld);
            viewManager.AddView(ViewEnum.Tiki);
            viewManager.AddView(ViewEnum.GameUI);
            viewManager.AddView(ViewEnum.MainHUDView);
            EventSystem.Dispatch(GameStateEvent.NormalGameState);
        }

        public void UI_Reroll()
        {
            Mall mall = LandmarksManager.Instance.Mall;
            // The mall asks for confirmation and reports the outcome through RerollCallback.
            mall.RerollConfirmation(RerollCallback);
        }

        public void
            RerollCallback(bool success)
        {
            // Only a successful reroll forces a redraw, which also plays the reroll price
            // animations driven by hasReroll.
            if (success)
            {
                CoroutineRunner.RunCoroutine(Refresh(true));
            }
        }

        public void UI_Purchase(int pos)
        {
            Mall mall = LandmarksManager.Instance.Mall;

            // The slots are redrawn only when the mall accepts the purchase at this slot index.
            if (mall.Purchase(pos))
            {
                CoroutineRunner.RunCoroutine(Refresh(true));
            }
        }

        private void OnOrientationChange()
        {
            UILayoutUtils.GetSideDistanceValue(out distanceValue, out isLeftSide);

            // A zero or negative distance leaves the current position as it is. Otherwise x
            // becomes half the distance, positive for the left side and negative for the right;
            // with integer division, 101 gives 50 or -50.
            if (distanceValue > 0)
            {
                Vector2 pos = transform.localPosition;
                pos.x = isLeftSide ? distanceValue / 2 : -distanceValue / 2;
                transform.localPosition = pos;
            }
        }
    }
}
