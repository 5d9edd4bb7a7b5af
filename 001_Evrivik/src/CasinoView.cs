/*
 * Runs the casino landmark screen, a wheel of reward slots built from
 * LandmarksManager.Instance.Casino data. TransitionIn builds one CasinoSlot per slot entry, and
 * TransitionOut kills every tracked tween and destroys those slots. A spin flows UI_SpinWheel →
 * AnimateWheel → WheelBounce → AnimateSlot → GiveRandomReward, with all buttons disabled from the
 * start. When an OpenPackEnded or OnCasinoVFXDone event arrives, HandleEvent fades out the won
 * slot and re-enables the buttons. It then either refreshes the spin cost or, once the wheel is
 * cleared, shows a dialog whose OK regenerates the wheel in place through RefreshCasino.
 */
using System;
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Views;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CasinoView : BaseView, IEventObserver
{
    private static readonly string view__casino_landmark__refresh = "view__casino_landmark__refresh";
    private static readonly string view__casino_landmark__popup__title = "view__casino_landmark__popup__title";
    private static readonly string view__casino_landmark__popup__body = "view__casino_landmark__popup__body";
    private static readonly string view__casino_landmark__wheel_cleared = "view__casino_landmark__wheel_cleared";
    private static readonly string view__casino_landmark__name = "view__casino_landmark__name";
    private static readonly string generic__ok = "generic__ok";
    private static readonly string shop_button__confirm_purchase__card_pack__main = "shop_button__confirm_purchase__card_pack__main";

    /// <summary>
    /// Alternating fallback tints for slots that get no rarity colour: even indices use the dark
    /// blue, odd indices the light blue.
    /// </summary>
    private static readonly Color DarkBlueColor = new Color(0.19f, 0.64f, 0.77f);
    private static readonly Color LightBlueColor = new Color(0.576f, 0.87f, 1f);

    /// <summary>
    /// Slot tints chosen by card rarity for Card and NewCard rewards. Any other rarity falls back
    /// to the alternating blues.
    /// </summary>
    private static readonly Color CommonColor = new Color(0.07f, 0.545f, 1f);
    private static readonly Color RareColor = new Color(1f, 0.55f, 0.21f);
    private static readonly Color EpicColor = new Color(0.976f, 0.16f, 1f);
    private static readonly Color LegendaryColor = new Color(1f, 1f, 0.14f);


    /// <summary>
    /// Lower bound on the wheel scale set by ResizeWheelByScreenRatio.
    /// </summary>
    private const float MinimumWheelScale = 0.8f;
    /// <summary>
    /// Full extra turns added to every spin, i.e. 3 × 360 = 1080 degrees on top of the offset to
    /// the reward.
    /// </summary>
    private const int NumberOfWheelTurn = 3;
    private const float WheelRotationDuration = 5f;
    private const float TimeScaleDuration = 2f;
    private const float FadeDuration = 1f;

    /// <summary>
    /// The spin overshoots by this many degrees, and WheelBounce then rotates back by the same
    /// amount.
    /// </summary>
    private const int WheelBounceRotation = 2;

    [Space]
    [SerializeField] private RectTransform centerObject = null;
    [SerializeField] private CasinoSlot casinoSlotPrefab = null;
    [SerializeField] private RectTransform casinoSlotContent = null;
    [SerializeField] private RectTransform arrow = null;

    [Space]
    [SerializeField] private Text spinAmount = null;
    [SerializeField] private Image spinHeart = null;
    [SerializeField] private Image spinTicket = null;
    [SerializeField] private Button spinButton = null;

    [Space]
    [SerializeField] private RectTransform timerBanner = null;
    [SerializeField] private Text timerText = null;
    [SerializeField] private Text timerStoppedText = null;

    [Space]
    [SerializeField] private RectTransform rewardBanner = null;

    [Space]
    [SerializeField] private GameObject fireworksCanvas = null;

    [Space]
    [SerializeField] private Button closeButton = null;

    [Space]
    [SerializeField] private Sprite[] iconSprites = null;

    /// <summary>
    /// Filled by OnOrientationChange from UILayoutUtils. A value of 0 leaves both banners where
    /// they are.
    /// </summary>
    private int distanceValue = 0;
    /// <summary>
    /// Time.time after which Update next rewrites the refresh timer. This throttles the text update
    /// to every 0.5 s or 30 s.
    /// </summary>
    private float nextTime = 0;
    /// <summary>
    /// Slot index the wheel last stopped on. AnimateWheel measures the next spin relative to it.
    /// </summary>
    private int previousIndex = 0;
    private List<CasinoSlot> casinoSlots = new List<CasinoSlot>();
    /// <summary>
    /// Every tween started by this view, kept so that TransitionOut can kill any still running when
    /// the view closes.
    /// </summary>
    private List<Tween> tweens = new List<Tween>();
    /// <summary>
    /// Static, so it outlives this instance. HandleEvent reads it to find which slot to fade after
    /// the reward ceremony.
    /// </summary>
    private static int rewardIndex = 0;
    private bool isLeftSide = true;

    public override void TransitionIn(ViewTransitionComplete onInComplete)
    {
        base.TransitionIn(onInComplete);

        ViewManager viewManager = ViewManager.Instance;

        MainHUDView stayAliveMainHUD = ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView);
        stayAliveMainHUD.ViewLostFocus();

        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuOpen);

        viewManager.UpdateView(ViewEnum.MainHUDView, MainHUDView.UpdateViewCommand.ChangeToOnlyInfoUIView);

        PeepsThoughtsDisplayManager.Instance.OnThoughtBubblesViewTapped();

        viewManager.RemoveView(ViewEnum.TransitionView);

        EventSystem.Dispatch(GameStateEvent.CleanUIGameState);
        MemoryCleaner.CleanMemory();

        // Positions the banners for the current layout before the slots are created. The same
        // handler is subscribed below for later orientation changes.
        OnOrientationChange();
        ResizeWheelByScreenRatio();
        EventSystem.Register(this, typeof(UIEvent), typeof(LandmarksEvents));

        fireworksCanvas.SetActive(false);

        // Instantiates fresh slot objects on every opening. TransitionOut destroys them so that
        // reopening does not stack duplicates.
        InitializeCasino();

        EventSystem.Dispatch(TutorialEvent.Tutorial, "OpenCasino");

        UILayoutUtils.OnOrientationChange += OnOrientationChange;
    }

    public override void TransitionOut(ViewTransitionComplete onOutComplete)
    {
        // Unsubscribes first, so no orientation callback touches banners on a view that is
        // closing.
        UILayoutUtils.OnOrientationChange -= OnOrientationChange;
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuClose);
        EventSystem.Unregister(this, typeof(UIEvent), typeof(LandmarksEvents));

        ViewManager viewManager = ViewManager.Instance;

        viewManager.AddView(ViewEnum.MissionView);
        viewManager.AddView(ViewEnum.TransitionView);
        viewManager.AddView(ViewEnum.TutorialDialogView);

        // Killing the tweens stops any pending OnComplete callbacks, such as GiveRandomReward or
        // the fade completion, from firing after the view is gone. Killing the arrow tween also
        // runs its OnKill, which resets the arrow.
        foreach (Tween tween in tweens)
        {
            tween.Kill();
        }
        tweens.Clear();

        foreach (CasinoSlot casinoSlot in casinoSlots)
        {
            Destroy(casinoSlot.gameObject);
        }
        casinoSlots.Clear();

        // Releases the HUD ceremony lock in case the view closes before HandleEvent has cleared
        // it.
        MainHUDView.ceremonyLock = false;
        EventSystem.Dispatch(GameStateEvent.QuitCasinoLandmarkState);
        EventSystem.Dispatch(GameStateEvent.NormalGameState);
        base.TransitionOut(onOutComplete);
    }

    public override void OnBackButtonPressedCallBack()
    {
        base.OnBackButtonPressedCallBack();

        // The close button is non-interactable while a spin or slot fade is running, so the back
        // button is ignored then too.
        if (!closeButton.interactable)
        {
            return;
        }

        UI_CloseCasinoView();
    }

    public override void UpdateView(object data)
    {
        // Only a bool payload is handled: true shows the stopped-timer text, false shows the live
        // countdown. Any other payload is ignored.
        if (data is bool)
        {
            RefreshTimerVisibility((bool)data);
        }
    }

    private void Update()
    {
        // Throttled countdown: the timer text is rewritten only once Time.time reaches nextTime,
        // not every frame.
        if (Time.time >= nextTime)
        {
            TimeSpan? wheelRefreshTimeSpan = LandmarksManager.Instance.Casino.GetWheelRefreshIn();
            if (wheelRefreshTimeSpan != null)
            {
                Localization localization = Localization.Instance;
                TimeSpan timeSpan = (TimeSpan)wheelRefreshTimeSpan;

                // A refresh time already in the past is shown as zero rather than a negative
                // duration.
                if (timeSpan < TimeSpan.Zero)
                {
                    timeSpan = TimeSpan.Zero;
                }

                timerText.text = string.Format(localization.GetLocalizedString(view__casino_landmark__refresh),
                    localization.StringFormatSeconds(timeSpan.TotalSeconds, false));

                // The update interval is 0.5 s, or 30 s once an hour or more remains. Example: 2 h
                // 10 min left refreshes every 30 s, and 59 min left refreshes every 0.5 s.
                float timeTillNextUpdate = 0.5f;
                TimeSpan roundedTimeSpan = TimeSpan.FromSeconds(timeSpan.TotalSeconds);
                if (roundedTimeSpan.Days > 0 || roundedTimeSpan.Hours > 0)
                {
                    timeTillNextUpdate = 30f;
                }

                nextTime = Time.time + timeTillNextUpdate;
            }
            else
            {
                // With no refresh time available, the countdown is hidden and checked again every
                // 0.5 s.
                timerText.gameObject.SetActive(false);
                nextTime = Time.time + 0.5f;
            }
        }
    }

    #region IEventObserver implementation

    public void HandleEvent(IComparable gameEvent, object data)
    {
        // Both events mark the end of the reward ceremony for the slot at rewardIndex, which was
        // set by the last UI_SpinWheel.
        if ((gameEvent is UIEvent && (UIEvent)gameEvent == UIEvent.OpenPackEnded) ||
            (gameEvent is LandmarksEvents && (LandmarksEvents)gameEvent == LandmarksEvents.OnCasinoVFXDone))
        {
            // Update slot visibility
            CasinoSlot slot = casinoSlots[rewardIndex];
            // The three fades run together over FadeDuration. Only the background fade carries the
            // completion logic.
            Tweener lightOnTween = slot.LightOnImage.DOFade(0, FadeDuration);
            Tweener lightOffTween = slot.LightOffImage.DOFade(1, FadeDuration);
            Tweener tween = slot.SlotOffBackgroundImage.DOFade(1, FadeDuration).OnComplete(() =>
            {
                slot.SetSlotVisibility(false);
                EnableAllButtons(true);

                // If every slot has been used, a dialog without a close button is shown, so OK is
                // the only way out. OK reaches CompleteWheelCallback, which stops the fireworks
                // and regenerates the wheel.
                if (LandmarksManager.Instance.Casino.IsWheelCompleted())
                {
                    Localization localization = Localization.Instance;
                    GameDialog dialog = new GameDialog(localization.GetLocalizedString(view__casino_landmark__wheel_cleared));
                    dialog.title = localization.GetLocalizedString(view__casino_landmark__name);
                    dialog.acceptButtonString = localization.GetLocalizedString(generic__ok);
                    dialog.acceptButtonCallback = CompleteWheelCallback;
                    dialog.closeButtonEnabled = false;
                    ViewManager.Instance.AddView(ViewEnum.GameDialogView, dialog);

                    fireworksCanvas.SetActive(true);
                    CelebrationManager.celebrationFXManager.PlayFireworks();

                    SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CasinoNewWheel);
                }
                else
                {
                    RefreshSpinAmount();
                }
            });

            tweens.Add(lightOnTween);
            tweens.Add(lightOffTween);
            tweens.Add(tween);

            // Cleared straight away rather than in the fade completion, so the HUD lock lifts
            // while the slot is still fading.
            MainHUDView.ceremonyLock = false;
        }
    }

    #endregion

    public void UI_CloseCasinoView()
    {
        ViewManager viewManager = ViewManager.Instance;
        viewManager.RemoveView(ViewEnum.CasinoView);
    }

    public void UI_SpinWheel()
    {
        Casino casino = LandmarksManager.Instance.Casino;

        // Wallet balances are read before CanSpinWheel and the reward calls run. The analytics
        // event therefore reports these values.
        int heartWallet = Wallet.Instance.HeartCurrency;
        ulong ticketWallet = Wallet.Instance.HardCurrency;

        if (casino.CanSpinWheel())
        {
            // Buttons stay disabled for the whole spin and reward ceremony. HandleEvent re-enables
            // them after the slot fade completes.
            EnableAllButtons(false);

            rewardIndex = casino.GetCasinoRandomReward();
            // Adjusts the reward weights around the chosen index before the animation starts.
            casino.BalanceRewardsWeight(rewardIndex, true);
            AnimateWheel(rewardIndex);

            EventSystem.Dispatch(ObjectiveEnum.Casino, null);

            string eventName = AnalyticsConstants.CasinoLandmarkUsedEventName;
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                { "casinoPlayerLevel", Account.Instance.PlayerLevel },
                { "casinoLaunchNumber", casino.NumberSlotsUsed },
                { "casinoRewardType", casino.CasinoSlotsInfo[rewardIndex].rewardType.ToString() },
                { "casinoRewardSlot", rewardIndex + 1 },
                { "casinoSpecialPack", casino.SpecialPackIdentificationName },
                { "casinoHeartsWallet", heartWallet },
                { "casinoTicketsWallet", ticketWallet }
            };
            AnalyticsWrapper.SendEvent(eventName, data);
        }
    }

    public void UI_QuestionMarkPressed()
    {
        GameDialog dialog = new GameDialog(Localization.Instance.GetLocalizedString(view__casino_landmark__popup__body));
        dialog.title = Localization.Instance.GetLocalizedString(view__casino_landmark__popup__title);
        dialog.alignement = TextAnchor.MiddleLeft;
        ViewManager.Instance.AddView(ViewEnum.GameDialogView, dialog);
    }

    private void InitializeCasino()
    {
        if (casinoSlotPrefab != null)
        {
            Casino casino = LandmarksManager.Instance.Casino;

            if (casino.ShouldGenerateDailyWheel())
            {
                casino.GenerateWheel();
            }

            // Each slot is rotated by a negative multiple of 360 / slotsCount using integer
            // division. Example: 8 slots gives −45° per step, so slot 3 sits at −135°. A count of
            // 0 would throw DivideByZeroException.
            int slotsCount = casino.CasinoSlotsInfo.Count;
            int slotRotationAngle = -(360 / slotsCount);
            for (int i = 0, n = slotsCount; i < n; i++)
            {
                CasinoSlot slot = Instantiate(casinoSlotPrefab, casinoSlotContent);
                slot.transform.localPosition = Vector3.zero;
                slot.transform.rotation = Quaternion.Euler(0, 0, i * slotRotationAngle);

                Casino.CasinoSlotInfoData slotInfo = casino.CasinoSlotsInfo[i];

                Sprite sprite = null;
                Color? slotOnImageColor = null;
                switch (slotInfo.rewardType)
                {
                    // iconSprites must hold at least three sprites: index 0 for coins, 1 for
                    // tickets, 2 for hearts.
                    case CasinoRewardEnum.Coins:
                        sprite = iconSprites[0];
                        break;

                    case CasinoRewardEnum.Ticket:
                        sprite = iconSprites[1];
                        break;

                    case CasinoRewardEnum.Heart:
                        sprite = iconSprites[2];
                        break;

                    case CasinoRewardEnum.Card:
                    case CasinoRewardEnum.NewCard:
                        // If the card lookup returns null, the slot gets no sprite, no click
                        // listener and a blue fallback tint.
                        BaseCardData card = CardDatabase.GetCardByIdentificationName(slotInfo.identificationName);
                        if (card != null)
                        {
                            sprite = card.GetImage();
                            slot.CardButton.onClick.AddListener(() => OpenBigCard(card));
                            switch (card.cardRarity)
                            {
                                case CardRarityEnum.Common:
                                    slotOnImageColor = CommonColor;
                                    break;

                                case CardRarityEnum.Epic:
                                    slotOnImageColor = EpicColor;
                                    break;

                                case CardRarityEnum.Legendary:
                                    slotOnImageColor = LegendaryColor;
                                    break;

                                case CardRarityEnum.Rare:
                                    slotOnImageColor = RareColor;
                                    break;

                                default:
                                    break;
                            }

                        }
                        break;

                    case CasinoRewardEnum.CardPack:
                    case CasinoRewardEnum.CardPackSpecial:
                        ShopPack shopPack = Shop.GetShopPackOfId(slotInfo.identificationName);
                        if (shopPack != null)
                        {
                            // The pack's displayedImage is used as a Resources path. A pack lookup
                            // that returns null leaves the slot without a sprite or a click
                            // action.
                            sprite = Resources.Load<Sprite>(shopPack.displayedImage);
                            slot.CardButton.onClick.AddListener(() => OpenShopDialog(shopPack));
                        }
                        break;

                    default:
                        break;
                }

                slot.InitializeSlot(slotInfo.rewardType, slotInfo.value, sprite);

                if (slotOnImageColor == null)
                {
                    slotOnImageColor = i % 2 == 0 ? DarkBlueColor : LightBlueColor;
                }

                slot.SetSlotOnImageColor(slotOnImageColor.Value);
                // Slots already used stay hidden, so reopening the view mid-wheel shows only the
                // remaining rewards.
                slot.SetSlotVisibility(!slotInfo.isUsed);

                casinoSlots.Add(slot);
            }

            // The countdown starts in its running state. UpdateView(true) can switch it to the
            // stopped text.
            RefreshSpinAmount();
            RefreshTimerVisibility(false);
        }
    }

    /// <summary>
    /// Rebuilds the wheel in place after it has been cleared. It reuses the existing slot objects
    /// instead of instantiating new ones, which assumes the new wheel has no more entries than
    /// casinoSlots.
    /// </summary>
    private void RefreshCasino()
    {
        if (casinoSlots != null && casinoSlots.Count > 0)
        {
            Casino casino = LandmarksManager.Instance.Casino;

            // Called unconditionally here, unlike InitializeCasino, which generates only when
            // ShouldGenerateDailyWheel is true.
            casino.GenerateWheel();

            int n = casino.CasinoSlotsInfo.Count;
            for (int i = 0; i < n; i++)
            {
                CasinoSlot slot = casinoSlots[i];
                Casino.CasinoSlotInfoData slotInfo = casino.CasinoSlotsInfo[i];

                // Drops the old card or pack listener before the new one is added. Otherwise taps
                // would open both the old and the new reward.
                slot.CardButton.onClick.RemoveAllListeners();

                Sprite sprite = null;
                Color? slotOnImageColor = null;
                switch (slotInfo.rewardType)
                {
                    case CasinoRewardEnum.Coins:
                        sprite = iconSprites[0];
                        break;

                    case CasinoRewardEnum.Ticket:
                        sprite = iconSprites[1];
                        break;

                    case CasinoRewardEnum.Heart:
                        sprite = iconSprites[2];
                        break;

                    case CasinoRewardEnum.Card:
                    case CasinoRewardEnum.NewCard:
                        BaseCardData card = CardDatabase.GetCardByIdentificationName(slotInfo.identificationName);
                        if (card != null)
                        {
                            sprite = card.GetImage();
                            slot.CardButton.onClick.AddListener(() => OpenBigCard(card));
                            switch (card.cardRarity)
                            {
                                case CardRarityEnum.Common:
                                    slotOnImageColor = CommonColor;
                                    break;

                                case CardRarityEnum.Epic:
                                    slotOnImageColor = EpicColor;
                                    break;

                                case CardRarityEnum.Legendary:
                                    slotOnImageColor = LegendaryColor;
                                    break;

                                case CardRarityEnum.Rare:
                                    slotOnImageColor = RareColor;
                                    break;

                                default:
                                    break;
                            }

                        }
                        break;

                    case CasinoRewardEnum.CardPack:
                    case CasinoRewardEnum.CardPackSpecial:
                        ShopPack shopPack = Shop.GetShopPackOfId(slotInfo.identificationName);
                        if (shopPack != null)
                        {
                            sprite = Resources.Load<Sprite>(shopPack.displayedImage);
                            slot.CardButton.onClick.AddListener(() => OpenShopDialog(shopPack));
                        }
                        break;

                    default:
                        break;
                }

                slot.InitializeSlot(slotInfo.rewardType, slotInfo.value, sprite);

                if (slotOnImageColor == null)
                {
                    slotOnImageColor = i % 2 == 0 ? DarkBlueColor : LightBlueColor;
                }

                slot.SetSlotOnImageColor(slotOnImageColor.Value);
                slot.SetSlotVisibility(!slotInfo.isUsed);
            }

            RefreshSpinAmount();
        }
    }


    private void RefreshSpinAmount()
    {
        Casino casino = LandmarksManager.Instance.Casino;

        // The cost is recalculated before display. The first spin shows the heart icon; once any
        // slot is used, the ticket icon replaces it.
        casino.RefreshSpinCost();

        spinAmount.text = casino.SpinCost.ToString();
        spinHeart.gameObject.SetActive(casino.NumberSlotsUsed == 0);
        spinTicket.gameObject.SetActive(casino.NumberSlotsUsed > 0);
    }

    private void RefreshTimerVisibility(bool isStopped)
    {
        timerStoppedText.gameObject.SetActive(isStopped);
        timerText.gameObject.SetActive(!isStopped);
    }

    private void CompleteWheelCallback(object data)
    {
        CelebrationManager.celebrationFXManager.StopFireworks();
        RefreshCasino();
    }

    private void GiveRandomReward(int index)
    {
        Casino casino = LandmarksManager.Instance.Casino;
        CasinoSlot slot = casinoSlots[index];

        // Hands the slot's CeremonyTargetPosition to the casino as the reward's on-screen target.
        casino.GiveRandomReward(index, slot.CeremonyTargetPosition);
    }

    private void OpenBigCard(BaseCardData cardData)
    {
        ParkEntityInfoView.ParkEntityDataInitializeInfo data = new ParkEntityInfoView.ParkEntityDataInitializeInfo
            { cardData = cardData };
        ViewManager.Instance.AddView(ViewEnum.BigCardView, data);
    }

    private void OpenShopDialog(ShopPack shopPack)
    {
        // Focus is removed here and restored only by CloseShopDialog, which is wired as the
        // dialog's close callback.
        ViewLostFocus();

        ShopButton shopButton = new ShopButton { shopPack = shopPack };
        ShopDialog dialog = new ShopDialog(string.Empty, shopButton);
        dialog.shouldHidePrice = true;
        dialog.closeButtonCallback = CloseShopDialog;

        if (shopPack.articlePack != string.Empty)
        {
            CardPack cardPack = CardPack.GetCardPackOfPackId(shopPack.articlePack);
            if (cardPack != null)
            {
                float cardMultiplier = PlayerLevel.GetCardAmountMultiplierForPlayerLevel(cardPack);
                // The displayed card count is the pack total scaled by the player-level multiplier
                // and rounded up. Example: 5 cards × 1.5 = 7.5, shown as 8.
                int nbCardAmount = Mathf.CeilToInt(cardPack.total * cardMultiplier);
                dialog.message = string.Format(Localization.Instance.GetLocalizedString(shop_button__confirm_purchase__card_pack__main), nbCardAmount);
            }
        }

        ViewManager.Instance.AddView(ViewEnum.ConfirmShopButtonCasinoDialogView, dialog);
    }

    private void CloseShopDialog(object data)
    {
        ViewGainedFocus();
    }

    /// <summary>
    /// Spins the wheel from previousIndex to index, measured in slot steps that wrap around.
    /// Example: 8 slots (45° each), previous 6 and target 2 give 8 − 6 + 2 = 4 steps, so
    /// rewardRotation is 180°.
    /// </summary>
    private void AnimateWheel(int index)
    {
        int slotsCount = LandmarksManager.Instance.Casino.CasinoSlotsInfo.Count;
        int rotationAngle = 360 / slotsCount;
        int slotPosition = 0;

        if (previousIndex > index)
        {
            slotPosition = slotsCount - previousIndex + index;
        }
        else
        {
            slotPosition = index - previousIndex;
        }

        int rewardRotation = rotationAngle * slotPosition;
        float rotationModulo = casinoSlotContent.transform.rotation.eulerAngles.z;
        // rotationModulo is the extra angle from the current z to rewardRotation, taken forward
        // through 360. Example: z = 200 and reward 180 give 360 − 20 = 340, while z = 90 gives 180
        // − 90 = 90.
        if (rotationModulo > rewardRotation)
        {
            rotationModulo = 360 - (casinoSlotContent.transform.rotation.eulerAngles.z - rewardRotation);
        }
        else
        {
            rotationModulo = rewardRotation - casinoSlotContent.transform.rotation.eulerAngles.z;
        }

        previousIndex = index;

        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CasinoSpinning);

        // The arrow swings between its current angle and −50° every 0.1 s with no end. Its OnKill
        // resets it to 0° through ReplaceArrow.
        Tweener rotateArrow = arrow.transform.DORotate(new Vector3(0, 0, -50), 0.1f).SetLoops(-1, LoopType.Yoyo).OnKill(ReplaceArrow);
        tweens.Add(rotateArrow);

        // After 3 s the arrow's swing slows to a quarter speed over TimeScaleDuration, easing out
        // alongside the wheel.
        Tweener timeScaleTween = rotateArrow.DOTimeScale(0.25f, TimeScaleDuration).SetDelay(3).SetEase(Ease.OutQuad);
        tweens.Add(timeScaleTween);

        // Rotation is added in local space: the current z plus the 2° overshoot, 1080° of full
        // turns and rotationModulo, all over WheelRotationDuration. On completion the arrow is
        // killed and the bounce-back starts.
        Tweener rewardTween = casinoSlotContent.transform.DORotate(new Vector3(0, 0, casinoSlotContent.transform.rotation.eulerAngles.z + WheelBounceRotation + NumberOfWheelTurn * 360 + rotationModulo), WheelRotationDuration, RotateMode.LocalAxisAdd).SetEase(Ease.OutQuad).OnComplete(() =>
        {
            // Passing true completes the arrow tween before killing it, and the kill triggers
            // ReplaceArrow.
            rotateArrow.Kill(true);
            WheelBounce(index);
        });
        tweens.Add(rewardTween);
    }

    private void WheelBounce(int index)
    {
        // Rotates back to the current z minus the overshoot over one second, then plays the slot
        // animation.
        Tweener tween = casinoSlotContent.transform.DORotate(new Vector3(0, 0, casinoSlotContent.transform.rotation.eulerAngles.z - WheelBounceRotation), 1f).OnComplete(() =>
        {
            AnimateSlot(index);
        });
        tweens.Add(tween);
    }

    private void AnimateSlot(int index)
    {
        // Punches whichever icon is active: the image icon if shown, otherwise the card icon. When
        // the punch finishes, the reward is given.
        Transform newTransform = casinoSlots[index].ImageIcon.transform;
        if (!newTransform.gameObject.activeSelf)
        {
            newTransform = casinoSlots[index].CardIcon.transform;
        }
        Tweener tween = newTransform.DOPunchScale(new Vector3(0.5f, 0.5f, 0.5f), 0.5f, 5, 1f).OnComplete(() =>
        {
            GiveRandomReward(index);
        });
        tweens.Add(tween);

        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CasinoReward);
    }

    private void ReplaceArrow()
    {
        arrow.transform.rotation = Quaternion.Euler(0, 0, 0);
    }

    /// <summary>
    /// Closing, spinning and card or pack previews are all switched together. This stops the player
    /// leaving or opening dialogs mid-spin.
    /// </summary>
    private void EnableAllButtons(bool isOn)
    {
        closeButton.interactable = isOn;
        spinButton.interactable = isOn;
        foreach (CasinoSlot casinoSlot in casinoSlots)
        {
            casinoSlot.CardButton.interactable = isOn;
        }
    }

    private void ResizeWheelByScreenRatio()
    {
        float screenRatio;
        // Scaling applies only when the helper reports a ratio below 16:9. The scale is (16/9) /
        // ratio, floored at MinimumWheelScale. Example: a reported ratio of 2.0 gives 0.889, and
        // 2.5 gives 0.711, which is raised to 0.8.
        if (DeviceSpecificUtils.IsRatioSmallerThan16x09(out screenRatio))
        {
            float scalingRatio = (16f / 9f) / screenRatio;

            if (scalingRatio < MinimumWheelScale)
            {
                scalingRatio = MinimumWheelScale;
            }

            centerObject.localScale = new Vector3(scalingRatio, scalingRatio, scalingRatio);
        }
    }

    private void OnOrientationChange()
    {
        UILayoutUtils.GetSideDistanceValue(out distanceValue, out isLeftSide);

        if (distanceValue > 0)
        {
            Vector2 anchoredPosition = timerBanner.anchoredPosition;
            // Example: a distance of 40 on the left side moves the timer banner to x = 40 and the
            // reward banner to x = 0. On the right side the timer goes to 0 and the reward banner
            // to −40.
            anchoredPosition.x = isLeftSide ? distanceValue : 0;
            timerBanner.anchoredPosition = anchoredPosition;

            anchoredPosition = rewardBanner.anchoredPosition;
            anchoredPosition.x = isLeftSide ? 0 : -distanceValue;
            rewardBanner.anchoredPosition = anchoredPosition;
        }
    }
}
