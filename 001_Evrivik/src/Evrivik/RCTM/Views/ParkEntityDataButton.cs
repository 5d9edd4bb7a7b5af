/*
 * Drives several kinds of park entity card: mall purchase cards, heliport big cards, default
 * colour cards and coaster blueprint cards, plus the upgrade arrow and bar handle on the level
 * bar. A mall card is opened with InitializeMallCard, which starts a spin-and-bounce tween and
 * fills the card with data half a second later. UI_MallPurchase rebuilds the card after each
 * successful purchase. UpdateCoroutine polls RefreshMallPurchaseWeekendTimer twice a second, and
 * that method calls RefreshMallPurchase whenever the double reward weekend starts or ends. The
 * methods share card state such as entity, ownedCard, mallCardIndex, reopenMallOnClose and the
 * weekend flags, so the order of the Initialize calls matters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Evrivik.RCTM.InputManagement;
using UnityEngine;
using UnityEngine.UI;
using Copper.App;
using Copper.Audio;
using Copper.Design;
using Copper.Module.ViewManagerSystem;
using Copper.Nav;
using CopperScript.BYORT;
using Evrivik.RCTM.BYORT;
using Evrivik.RCTM.Level;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Career;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Enums;
using Evrivik.RCTM.Foundation;
using Evrivik.RCTM.General;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.ScriptableObjects;
using Evrivik.RCTM.Audio;
using Evrivik.RCTM.PvP;
using Evrivik.RCTM.Quests;
using Evrivik.RCTM.ViewManagerSystem;
using Evrivik.RCTM.Views.Cards.Interactions;
using Evrivik.RCTM.Views.MessageBox;
using Evrivik.RCTM.Quests.Background;
using Evrivik.RCTM.Views.MessageBox.MessageBoxHandler;
using Evrivik.RCTM.Views.Panels;
using Evrivik.RCTM.PvP.PvPRanking;
using Evrivik.RCTM.PvP.PvPRanking.UI;
using DG.Tweening;
using Object = UnityEngine.Object;
using Evrivik.RCTM.Views.Coasters;
using Evrivik.RCTM.Views.Coasters.Customize;
using Evrivik.RCTM.Views.HUD;
using CarbonCore.Utils.Unity.Vibration;

namespace Evrivik.RCTM.Views
{
    public partial class ParkEntityDataButton : BaseView
    {
        /// <summary>
        /// Coroutine that opens a mall card. It caches the PopAnim component if it has none yet,
        /// starts the tornado tween on it and then fills in the card data. The tween advances about
        /// 0.55 of its length in 0.5 s, close to its peak at the halfway point, so the content is
        /// swapped in while the card is most enlarged and turned.
        /// </summary>
        public IEnumerator InitializeMallCard(BaseCardData entityData)
        {
            if (!popAnim)
            {
                popAnim = GetComponent<PopAnim>();
            }

            // PlayTornadoAnimCoroutine stays non-null while a tween runs. This check keeps a
            // second call from starting an overlapping tween that would record an
            // already-displaced transform as its start pose.
            if (popAnim && PlayTornadoAnimCoroutine == null)
            {
                PlayTornadoAnimCoroutine = PlayTornadoAnim(popAnim.GetComponent<RectTransform>());
                StartCoroutine(PlayTornadoAnimCoroutine);
            }

            // Delays the data refresh so it lands mid-spin rather than before the card starts
            // moving.
            yield return new WaitForSeconds(0.5f);

            InitializePEButtonData(entityData, 0, false, true);
        }

        /// <summary>
        /// Plays a one-shot pop on the given RectTransform. It lifts the card, scales it up and
        /// turns it about Y, then returns it exactly to the pose it had at the start. Elapsed time
        /// grows at 1.1 times real time, so with tMax of 1 the tween lasts about 0.91 s.
        /// </summary>
        private IEnumerator PlayTornadoAnim(RectTransform r)
        {
            if (r)
            {
                // The Animator is switched off for the duration because it would otherwise
                // overwrite the position, scale and rotation set every frame. It is turned back on
                // afterwards.
                var animator = GetComponent<Animator>();

                if (animator)
                {
                    animator.enabled = false;
                }

                var tsum = 0.0f;
                var tMax = 1.0f;

                var startLocalPosition = r.localPosition;
                var startLocalScale = r.localScale;
                var startLocalRotation = r.localRotation;

                while (tsum < tMax)
                {
                    var t = tsum / tMax;

                    // SmoothStep eases t, and PingPong with length 0.5 rises from 0 to 0.5 and
                    // falls back to 0. At t = 0.25 the value is 0.156, at t = 0.5 it peaks at 0.5,
                    // and at t = 1 it returns to 0.
                    float pingpong = Mathf.PingPong(Mathf.SmoothStep(0,1,t), 0.5f);

                    // At the peak the scale grows by 0.1 on each axis, the card rises 10 units and
                    // it turns 180 degrees about Y. All three offsets then shrink back to zero.
                    var lScale = startLocalScale + 0.2f * pingpong * Vector3.one;

                    r.localPosition = new Vector3(startLocalPosition.x, startLocalPosition.y + 20 * pingpong, startLocalPosition.z);
                    r.localScale = lScale;
                    r.localRotation = Quaternion.Euler(startLocalRotation.eulerAngles.x,startLocalRotation.eulerAngles.y + 360 * pingpong,startLocalRotation.eulerAngles.z);

                    yield return null;
                    // Time is added after the yield, so the first frame is drawn at t = 0 exactly.
                    tsum += 1.1f * Time.deltaTime;
                }

                // The final frame can end with a small non-zero offset, so the start pose is
                // written back explicitly.
                r.localPosition = startLocalPosition;
                r.localScale = startLocalScale;
                r.localRotation = startLocalRotation;
                if (animator)
                {
                    animator.enabled = true;
                }
            }
            // Cleared even when the transform was missing, so a later InitializeMallCard can start
            // the tween again.
            PlayTornadoAnimCoroutine = null;
        }

        /// <summary>
        /// Static pulse tween. It first forces the target to unit scale, grows it to 1.3 at speed
        /// 3.5 (about 0.29 s), then shrinks it back to 1 at speed 6 (about 0.17 s). Any scale the
        /// target had before is lost.
        /// </summary>
        public static IEnumerator BigAnim(Transform target)
        {
            target.localScale = Vector3.one;

            float speed = 3.5f;
            float t;
            t = 0;
            while (t < 1)
            {
                var lScale = Mathf.Lerp(1, 1.3f, t / 1) * Vector3.one;
                target.localScale = lScale;
                yield return null;
                t += speed * Time.deltaTime;
            }

            speed = 6f;
            t = 0;
            while (t < 1)
            {
                var lScale = Mathf.Lerp(1.3f, 1, t / 1) * Vector3.one;
                target.localScale = lScale;
                yield return null;
                t += speed * Time.deltaTime;
            }

            target.localScale = Vector3.one;
        }

        /// <summary>
        /// Returns true only when the card is not in the build menu, is not an opening card, was
        /// not opened from the mall and the mall purchase view is not active. Any one of these
        /// keeps the card alive.
        /// </summary>
        private bool CanDestroy(bool isOpeningCard)
        {
            return !inBuildMenu && !isOpeningCard && !reopenMallOnClose && !ViewManager.Instance.IsActiveView(ViewsID.Hud_mall_mallPurchase);
        }

        /// <summary>
        /// Button handler. Purchase reports success as a bool, and only on success is the card
        /// rebuilt from the same entity so that the cost, remaining stock and button state are
        /// refreshed.
        /// </summary>
        public void UI_MallPurchase()
        {
            var mall = LandmarksManager.Instance.Mall;

            if (mall.Purchase(mallCardIndex))
            {
                InitializePEButtonData(entity, 0, false, false);
            }
        }

        /// <summary>
        /// Acts only on cards opened from the mall, which are flagged by reopenMallOnClose. It
        /// hides every other action group, shows the purchase button and then sets its sprite,
        /// price text and currency icon.
        /// </summary>
        void RefreshMallPurchase()
        {
            if (reopenMallOnClose)
            {
                //Define which buttons will be active
                upgradeGroup.SetActive(false);
                buildButtonParent.SetActive(false);
                boxButtonParent.SetActive(false);
                tradeButtonParent.SetActive(false);
                mallPurchaseButtonParent.SetActive(true);

                var loc = Localization.Instance;

                var mall = LandmarksManager.Instance.Mall;

                // For mallCardIndex 4, the weekend highlight layers follow the current double
                // reward weekend state. Other indices leave them as they are.
                if (mallCardIndex == 4)
                {
                    if (DoubleReward.IsDoubleRewardWeekend())
                    {
                        mallPurchaseWeekendYellowLayer.SetActive(true);
                        mallPurchaseWeekendEffectLayer.SetActive(true);
                    }
                    else
                    {
                        mallPurchaseWeekendYellowLayer.SetActive(false);
                        mallPurchaseWeekendEffectLayer.SetActive(false);
                    }
                }

                var img = mallPurchaseCardButton.GetComponent<Image>();
                // Nothing left in stock, or slot 4 outside the weekend, gives the disabled sprite,
                // and every other case gives the enabled one. This method changes only the sprite,
                // not whether the button can be pressed.
                if (entity.GetRemainingStoredSum() <= 0)
                {
                    img.sprite = disabledButton;
                }
                else if (mallCardIndex == 4 && !DoubleReward.IsDoubleRewardWeekend())
                {
                    img.sprite = disabledButton;
                }

                else
                {
                    img.sprite = enabledButton;
                }

                var currentPrice = mall.GetCost(mallCardIndex);

                // A cost of zero or less hides the purchase button completely instead of showing a
                // free price.
                if (currentPrice > 0)
                {
                    this.mallPurchaseCosts.text = loc.StringFormatGameCurrency(currentPrice);

                    // hasPurchase marks that a purchase of this slot happened. It is consumed
                    // here, set back to false and answered with one BigAnim pulse on the cost
                    // group, so the pulse plays once per purchase. The length check keeps an index
                    // beyond the array from throwing.
                    if (mall.hasPurchase != null && mallCardIndex < mall.hasPurchase.Length && mall.hasPurchase[mallCardIndex])
                    {
                        mall.hasPurchase[mallCardIndex] = false;
                        StartCoroutine(BigAnim(mallPurchaseCostGroup.transform));
                    }

                    // Exactly one currency icon is shown for hearts, coins or tickets. Any other
                    // currency type hides the purchase button.
                    var currencyType = mall.GetCostType(mallCardIndex);
                    if (currencyType == CurrencyTypeEnum.Heart)
                    {
                        mallPurchaseCostIconHearts.SetActive(true);
                        mallPurchaseCostIconCoins.SetActive(false);
                        mallPurchaseCostIconTickets.SetActive(false);
                    }
                    else if (currencyType == CurrencyTypeEnum.Coin)
                    {
                        mallPurchaseCostIconHearts.SetActive(false);
                        mallPurchaseCostIconCoins.SetActive(true);
                        mallPurchaseCostIconTickets.SetActive(false);
                    }
                    else if (currencyType == CurrencyTypeEnum.Ticket)
                    {
                        mallPurchaseCostIconHearts.SetActive(false);
                        mallPurchaseCostIconCoins.SetActive(false);
                        mallPurchaseCostIconTickets.SetActive(true);
                    }
                    else
                    {
                        mallPurchaseButtonParent.SetActive(false);
                    }
                }
                else
                {
                    mallPurchaseButtonParent.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Fills the heliport big card from LandmarkDatabase. The card's rarity selects both the
        /// heart cost and the number of cards fetched, and a rarity outside Common, Rare and Epic
        /// leaves both at 0.
        /// </summary>
        void InitializeHeliportBigCard()
        {
            var hData = LandmarkDatabase.HeliportData;

            var cost = 0;
            var cardAmount = 0;

            switch (entity.cardRarity)
            {
                case CardRarityEnum.Common:
                    cost = hData.costCommon;
                    cardAmount = hData.amountOfCommon;
                    break;

                case CardRarityEnum.Epic:
                    cost = hData.costEpic;
                    cardAmount = hData.amountOfEpic;
                    break;

                case CardRarityEnum.Rare:
                    cost = hData.costRare;
                    cardAmount = hData.amountOfRare;
                    break;
            }

            if (heliportCostText)
            {
                heliportCostText.text = cost.ToString();
            }

            // When the wallet lacks the hearts, the button and heart icon get the desaturate
            // material. This method only ever applies that material, it never sets it back to the
            // normal one.
            if (!Wallet.Instance.HasEnoughHeartCurrency(cost))
            {
                if (heliportButtonImage)
                {
                    heliportButtonImage.material = desaturateMaterial;
                }
                if (heliportHeartImage)
                {
                    heliportHeartImage.material = desaturateMaterial;
                }
            }

            var loc = Localization.Instance;
            if (heliportDetailText)
            {
                // The plural message is used only for more than one card, so an amount of 0 or 1
                // both get the singular text. Argument 0 is the card amount and argument 1 is the
                // fetch time formatted as minutes.
                var msgID = cardAmount > 1 ?
                    MessageID.view__helicopter_landmark__fetch__bigcard_info_multiple :
                    MessageID.view__helicopter_landmark__fetch__bigcard_info_single;

                heliportDetailText.text = String.Format(loc.GetLocalizedString(msgID), cardAmount, loc.StringFormatMinutes(hData.fetchTime));
            }
        }

        /// <summary>
        /// Polls the weekend timer every 0.5 s for as long as the component and its GameObject
        /// still exist. The WaitForSeconds object is built once and reused on every iteration.
        /// </summary>
        private IEnumerator UpdateCoroutine()
        {
            var _wait = new WaitForSeconds(0.5f);

            // Uses Unity's overloaded bool test, which turns false once the object has been
            // destroyed.
            while (this && gameObject)
            {
                RefreshMallPurchaseWeekendTimer();

                yield return _wait;
            }

            updateCoroutine = null;
        }

        /// <summary>
        /// Weekend state seen on the previous poll. It starts as null, so the first poll always
        /// counts as a change and runs RefreshMallPurchase.
        /// </summary>
        private bool? previousDoubleRewardWeekend;

        void RefreshMallPurchaseWeekendTimer()
        {
            var mall = LandmarksManager.Instance.Mall;

            TimeSpan? timeSpan = null;

            var thisDoubleRewardWeekend = DoubleReward.IsDoubleRewardWeekend(true);
            // Detects a change in the weekend state. Only a change from true to false sets
            // mallPurchaseWeekendEnded, and the first poll never sets it even if the weekend is
            // off. Nothing in this method clears the flag afterwards.
            if (!previousDoubleRewardWeekend.HasValue || thisDoubleRewardWeekend != previousDoubleRewardWeekend.Value)
            {
                if (previousDoubleRewardWeekend.HasValue && !thisDoubleRewardWeekend)
                {
                    mallPurchaseWeekendEnded = true;
                }
                previousDoubleRewardWeekend = thisDoubleRewardWeekend;

                // Rebuilds the purchase button whenever the weekend starts or ends, so slot 4
                // switches between its enabled and disabled sprite without reopening the card.
                RefreshMallPurchase();
            }

            if (thisDoubleRewardWeekend)
            {
                timeSpan = DoubleReward.GetDoubleRewardWeekendEndsIn(true);
            }
            else
            {
                timeSpan = DoubleReward.GetDoubleRewardWeekendBeginningIn(true);
            }

            // Once the weekend is marked as ended, the countdown is pinned at zero instead of
            // counting toward the next weekend.
            if (mallPurchaseWeekendEnded)
            {
                timeSpan = TimeSpan.Zero;
            }

            // With no time span or no doubleXPParameters the timer label is hidden, and the rest
            // of the method is skipped.
            if (timeSpan.HasValue && DoubleReward.doubleXPParameters != null)
            {
                var loc = Localization.Instance;

                var remaining = timeSpan.Value;

                // A negative span, for example an end time already passed, is shown as zero.
                if (remaining < TimeSpan.Zero)
                {
                    remaining = TimeSpan.Zero;
                }

                // Stores the label's normal colour whenever it is not red. This lets the red
                // warning be undone later, and if the label is already red the stored colour is
                // kept.
                if (mallPurchaseWeekendTimer.color != Color.red)
                {
                    mallPurchaseRemainingColor = mallPurchaseWeekendTimer.color;
                }

                // The "ends in" text is used both during the weekend and after it has been marked
                // ended. Otherwise the "starts in" text counts down to the next weekend.
                if (thisDoubleRewardWeekend || mallPurchaseWeekendEnded)
                {
                    mallPurchaseWeekendTimer.text = string.Format(loc.GetLocalizedString(MessageID.view__mall_landmark__weekend_ends_in__message), loc.StringFormatSeconds(remaining.TotalSeconds));

                    // Compares the unclamped span in hours with redWarning. For example, with
                    // redWarning 2 and 90 minutes left, 1.5 < 2 turns the label red, and with 3
                    // hours left the stored colour is restored.
                    if (timeSpan.Value.TotalHours < DoubleReward.doubleXPParameters.redWarning)
                    {
                        mallPurchaseWeekendTimer.color = Color.red;
                    }
                    else
                    {
                        mallPurchaseWeekendTimer.color = mallPurchaseRemainingColor;
                    }
                }
                else
                {
                    mallPurchaseWeekendTimer.text = string.Format(loc.GetLocalizedString(MessageID.view__mall_landmark__weekend_starts_in__message), loc.StringFormatSeconds(remaining.TotalSeconds));

                    mallPurchaseWeekendTimer.color = mallPurchaseRemainingColor;
                }

                mallPurchaseWeekendTimer.gameObject.SetActive(true);
            }
            else
            {
                mallPurchaseWeekendTimer.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Turns this card into a default colour card for one coaster part. It marks
        /// isDefaultColorCard, sets the name and icon, uses the other-cards back sprite and then
        /// destroys every element that only applies to collectable cards. Because they are
        /// destroyed rather than hidden, this card object cannot be set up as another card type
        /// afterwards.
        /// </summary>
        public void InitializeDefaultColorPEButtonData(ParkEntity entityData, CoasterColorPartFilters coasterPart)
        {
            if (enabled && gameObject.activeSelf)
            {
                // StartCoroutine fails on an inactive GameObject or a disabled component, so the
                // stats reset animation only starts when both are active.
                StartCoroutine(ShowStatsAnimReset());
            }

            isDefaultColorCard = true;

            entity = entityData.parkEntityData;
            cardName.text = entityData.ParkEntityName;
            RefreshDefaultColorIcon(entityData, coasterPart);

            if (placingLimitationLabel)
            {
                // Destroys the label's parent so the whole placing limitation row disappears, not
                // just its text.
                Destroy(placingLimitationLabel.transform.parent.gameObject);
            }

            if (back)
            {
                back.enabled = true;
                back.sprite = backOther;

                SetHeaderFont(blueFontColor);
            }

            if (subCardGroup)
            {
                Destroy(subCardGroup);
            }

            if (seasonMarkers)
            {
                Destroy(seasonMarkers);
            }

            if (lockImage)
            {
                Destroy(lockImage.gameObject);
            }

            if (badge)
            {
                Destroy(badge);
            }

            if (costGroup)
            {
                Destroy(costGroup);
            }

            if (levelGroup)
            {
                Destroy(levelGroup);
            }

            if (gauge)
            {
                Destroy(gauge);
            }

            if (copyText)
            {
                Destroy(copyText.gameObject);
            }

            // Runs only when all four labels exist. The collection label is reused to show the
            // default colour text, and the other three are destroyed.
            if (incomplete && collection && findTheCard && LvlXReq)
            {
                collection.enabled = true;
                collection.text = Localization.Instance.GetLocalizedString(ParkEntityDefaultColor);

                Destroy(incomplete.gameObject);
                Destroy(findTheCard.gameObject);
                Destroy(LvlXReq.gameObject);
            }
        }

        /// <summary>
        /// Picks the icon for a default colour card. For a coaster, the part filter chooses the
        /// track from the base set, or the train or station, where an installed modifier's image
        /// takes priority over the base coaster's one. Entities without a CoasterBrick use their
        /// own image. A part value not handled by the switch leaves the sprite null, and the
        /// current icon is kept.
        /// </summary>
        public void RefreshDefaultColorIcon(ParkEntity entityData, CoasterColorPartFilters coasterPart)
        {
            var brick = entityData.construction.GetBrick<CoasterBrick>();
            Sprite iconSprite = null;

            if (brick != null)
            {
                switch (coasterPart)
                {
                    case CoasterColorPartFilters.Track:
                        iconSprite = brick.baseCoasterData.BaseSet.GetImage("Items/ItemImages/");
                        break;
                    case CoasterColorPartFilters.Train:
                        var trainMod = brick.GetCoasterTrainModifierData();
                        if (trainMod != null)
                        {
                            iconSprite = trainMod.GetImage("Items/ItemImages/");
                        }
                        else
                        {
                            iconSprite = brick.baseCoasterData.Train.GetImage("Items/ItemImages/");
                        }
                        break;
                    case CoasterColorPartFilters.Station:
                        var stationMod = brick.GetCoasterStationModifierData();
                        if (stationMod != null)
                        {
                            iconSprite = stationMod.GetImage("Items/ItemImages/");
                        }
                        else
                        {
                            iconSprite = brick.baseCoasterData.Station.GetImage("Items/ItemImages/");
                        }
                        break;
                }
            }
            else
            {
                iconSprite = entityData.parkEntityData.GetImage("Items/ItemImages/");
            }

            if (iconSprite != null && parkEntityIcon != null)
            {
                parkEntityIcon.sprite = iconSprite;

                // Resets the tint to white, because other card states draw the icon as a black
                // silhouette.
                parkEntityIcon.color = Color.white;
            }
        }

        /// <summary>
        /// Sets up a small coaster blueprint card. If the identification name contains
        /// Localization.string_Custom, it shows the custom build's image and the time since it was
        /// created. Otherwise the card's state is chosen in this order: locked by player level,
        /// track length above the owned base set's level, blueprint not owned, and finally owned.
        /// The cast uses as, so cardData must really be a BlueprintCoasterData.
        /// </summary>
        public void InitializeCoasterBlueprintPEButtonData(ParkEntity entityData, BaseCardData cardData, bool isOpeningCard)
        {
            var bpData = (cardData as BlueprintCoasterData);
            bool isCustomBYO = bpData.identificationName.Contains(Localization.string_Custom);

            var bpCoaster = bpData.CoasterSaveData;
            bool levelRequirementMet = true;
            if (bpCoaster != null)
            {
                if (isCustomBYO)
                {
                    findTheCard.enabled = false;
                    collection.enabled = false;

                    creationTime.enabled = true;

                    // If parsing the stored creation date throws, the current time is used
                    // instead, so the elapsed time shown is close to zero instead of the card
                    // failing to build.
                    DateTime? dt = null;
                    try
                    {
                        dt = bpCoaster.creationDate.String2DateTime();
                    }
                    catch
                    {
                        dt = TimeManager.Instance.GetDateTime();
                    }

                    var elapsedMinutes = TimeManager.Instance.GetDeltaTime(ref dt);
                    // elapsedMinutes is multiplied by 60 because StringFormatSeconds takes
                    // seconds. For example, 90 minutes becomes 5400 s.
                    creationTime.text = string.Format(Localization.Instance.GetLocalizedString(MessageID.blueprint_creation_time), Localization.Instance.StringFormatSeconds(elapsedMinutes * 60));

                    var bpCustomImg = (cardData as BlueprintCoasterData).CoasterBYO.GetImage("Items/ItemImages/");

                    parkEntityIcon.sprite = bpCustomImg;
                    parkEntityIcon.material = null;
                    parkEntityIcon.color = Color.white;
                }
                else
                {
                    var img = entity.GetImage("Items/ItemImages/");
                    if (parkEntityIcon)
                    {
                        if (img)
                        {
                            parkEntityIcon.sprite = img;
                        }
                        parkEntityIcon.material = null;
                        parkEntityIcon.color = Color.white;
                    }

                    // The level required depends on the blueprint's track length compared with the
                    // maximum length. If the player does not own the base set at all,
                    // levelRequirementMet is false.
                    var lvlRequired = bpData.BaseSet.LevelRequiredForLength(bpCoaster.lenght, bpData.MaxLength, bpData.BaseSet.GetLevel());
                    levelRequirementMet = bpData.BaseSet.ownedCard != null ? !(bpData.BaseSet.ownedCard.Level < lvlRequired) : false;

                    // Player-level lock, used when the blueprint unlocks above the player's level
                    // and is not owned. It shows the level requirement label in the collection
                    // label's place, shows the lock, hides the progress bar and draws the icons
                    // black.
                    if (bpData.levelUnlock > Account.Instance.PlayerLevel && !bpData.IsCardOwned())
                    {
                        if (incomplete != null)
                        {
                            incomplete.enabled = false;
                        }

                        if (collection != null)
                        {
                            collection.enabled = false;
                        }

                        if (LvlXReq)
                        {
                            if (collection)
                            {
                                LvlXReq.transform.position = collection.transform.position;
                            }

                            LvlXReq.enabled = true;
                        }

                        if (lockImage)
                        {
                            lockImage.enabled = true;
                        }

                        if (findTheCard)
                        {
                            findTheCard.enabled = false;
                        }

                        if (bar)
                        {
                            bar.gameObject.SetActive(false);
                        }

                        parkEntityIcon.color = Color.black;
                        if (secondaryParkEntityIcon != null)
                        {
                            secondaryParkEntityIcon.color = Color.black;
                        }
                    }
                    else if (!levelRequirementMet)
                    {
                        parkEntityIcon.color = Color.black;

                        if (lockImage != null)
                        {
                            lockImage.enabled = true;
                        }

                        if (collection != null)
                        {
                            collection.enabled = true;
                            collection.text = String.Format(Localization.Instance.GetLocalizedString(CoasterTrackLevelRequiredMessageID), lvlRequired);
                        }

                        if (findTheCard != null)
                        {
                            findTheCard.enabled = false;
                        }
                    }
                    else if (bpData.ownedCard == null)
                    {
                        parkEntityIcon.material = desaturateMaterial;
                        if (secondaryParkEntityIcon != null)
                        {
                            secondaryParkEntityIcon.material = desaturateMaterial;
                        }

                        if (findTheCard != null)
                        {
                            findTheCard.enabled = true;
                        }

                        if (collection != null)
                        {
                            collection.enabled = false;
                        }
                    }
                    else
                    {
                        if (findTheCard != null)
                        {
                            findTheCard.enabled = false;
                        }
                        if (collection != null)
                        {
                            // On an opening card, the blueprint text replaces the collection label
                            // when it exists.
                            if (isOpeningCard && blueprintText != null)
                            {
                                blueprintText.enabled = true;
                                collection.enabled = false;
                            }
                            else
                            {
                                collection.enabled = true;
                            }
                        }
                    }
                }
            }

            bpCoasterData = bpData;
            this.parkEntity = entityData;
            if (costGroup != null)
            {
                costGroup.SetActive(false);
            }
            if (gauge != null)
            {
                gauge.SetActive(false);
            }
            if (incomplete != null)
            {
                incomplete.enabled = false;
            }
            if (lockImage != null)
            {
                lockImage.enabled = false;
            }

            if (placingLimitationLabel != null)
            {
                placingLimitationLabel.transform.parent.gameObject.SetActive(false);
            }

            if (levelGroup != null)
            {
                levelGroup.SetActive(false);
            }
            if (bpData != null)
            {
                cardName.text = Localization.Instance.GetLocalizedString(bpData.locNameId);
            }

            // From here on, entity and ownedCard refer to the blueprint card data instead of the
            // park entity. Later calls such as RefreshUpgradeIcon read the card's state from them.
            entity = cardData;
            ownedCard = entity.ownedCard;

            isBlueprint = true;

            // Exactly one coaster type marker is enabled. The enum value minus one gives the
            // index, so a type value of 1 enables marker 0. A value of 0, or one beyond the array,
            // leaves all markers disabled.
            if (coasterMarkers != null)
            {
                var coasterType = entity.GetCoasterType();
                int index = (int)coasterType - 1;
                for (int i = 0, t = coasterMarkers.Length; i < t; ++i)
                {
                    var marker = coasterMarkers[i];
                    if (marker)
                    {
                        marker.enabled = i == index;
                    }
                }
            }
        }

        /// <summary>
        /// Fills the big detail card for a coaster blueprint. The description comes from the
        /// bpCoasterData field, which InitializeCoasterBlueprintPEButtonData sets, so that method
        /// must have run first on this card. entity is set with an as cast to BaseCoasterData and
        /// is null for any other card type.
        /// </summary>
        public void InitializeCoasterBlueprintBigCard(BaseCardData entityData, ParkEntity parkEntity, BlueprintCoasterData bpData, bool inBuildMenu)
        {
            bool isCustomBYO = bpData.identificationName.Contains(Localization.string_Custom);

            cardTypeText.text = EnumToStringConverter.GetStringValueForCoasterType(entityData.GetCoasterType());
            description.text = Localization.Instance.GetLocalizedString(bpCoasterData.locDescId);

            //Define which buttons will be active
            upgradeGroup.SetActive(false);
            buildButtonParent.SetActive(false);
            this.parkEntity = parkEntity;
            entity = entityData as BaseCoasterData;
            upgradeGroup.SetActive(false);
            buildButton.gameObject.SetActive(false);

            // In the build menu the blueprint action button is hidden and the footer text is shown
            // instead. Elsewhere it is the other way round.
            blueprintButtonParent.SetActive(!inBuildMenu);

            footerBlueprintText.SetActive(inBuildMenu);

            gauge.SetActive(false);
            collection.enabled = true;
            // The collection label always shows, and it says whether the blueprint's coaster set
            // is complete or incomplete.
            if (bpData.IsCoasterIncompleted())
            {
                collection.text = Localization.Instance.GetLocalizedString(MessageID.card__incomple_collection);
            }
            else
            {
                collection.text = Localization.Instance.GetLocalizedString(MessageID.card__completed_collection);
            }

            cardName.text = Localization.Instance.GetLocalizedString(bpData.locNameId);
            placingLimitationLabel.transform.parent.gameObject.SetActive(false);
            placingLimitationAddBack.transform.parent.gameObject.SetActive(false);
            levelGroup.SetActive(false);

            rarityLabel.gameObject.SetActive(false);
            rarityText.gameObject.SetActive(false);
            incomplete.gameObject.SetActive(false);

            AddBlueprintStats(-1, bpData);

            // Standard blueprints use the coaster's own image and hide the blueprint marker.
            // Custom ones show the custom build's image and the marker.
            if (!isCustomBYO)
            {
                var img = entity.GetImage("Items/ItemImages/");
                if (parkEntityIcon)
                {
                    if (img)
                    {
                        parkEntityIcon.sprite = img;
                    }
                    parkEntityIcon.material = null;
                }

                blueprintMarker.gameObject.SetActive(false);
            }
            else
            {
                var bpCustomImg = bpData.CoasterBYO.GetImage("Items/ItemImages/");

                parkEntityIcon.sprite = bpCustomImg;
                parkEntityIcon.material = null;

                blueprintMarker.gameObject.SetActive(true);
            }

            if (magnifyingGlass)
            {
                magnifyingGlass.SetActive(false);
            }

            if (coasterMarkers != null)
            {
                var coasterType = entity.GetCoasterType();
                int index = (int)coasterType-1;
                for (int i=0, t=coasterMarkers.Length; i<t; ++i)
                {
                    var marker = coasterMarkers[i];
                    if (marker)
                    {
                        marker.enabled = i == index;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the upgrade arrow, the max level icon and the bar handle sprite from ownedCard.
        /// A caller can pass cardAmountValue to use instead of ownedCard.amount when deciding
        /// whether a max level card is shown at full colour.
        /// </summary>
        void RefreshUpgradeIcon(float? cardAmountValue = null)
        {
            if (amount)
            {
                if (miniUpgradeIcon)
                {
                    // The arrow starts hidden with its feedback off. It is shown only when the
                    // level bar is visible and the entity has levels.
                    miniUpgradeIcon.enabled = false;
                    SetUpgradeIconVisual(false);

                    if (bar && bar.enabled && bar.gameObject.activeSelf && entity.HasLevel())
                    {
                        miniUpgradeIcon.enabled = true;

                        // The arrow's jump and scale feedback follow whether the ColorSwapper on
                        // the bar handle is enabled.
                        if (barHandle.GetComponent<ColorSwapper>().enabled)
                        {
                            SetUpgradeIconVisual(true);
                        }

                        if (ownedCard != null && ownedCard.IsUpgradable())
                        {
                            miniUpgradeIcon.sprite = arrowGreen;
                        }
                        else
                        {
                            miniUpgradeIcon.sprite = arrowBlack;
                        }

                        // At max level the arrow is replaced by the max level icon. That icon is
                        // drawn in full colour only when the amount reaches the entity's maximum
                        // stored count. For example, with a maximum of 50, an amount of 50 gives
                        // the normal material and 49 gives the desaturated one.
                        if (maxLevelIcon && desaturateMaterial && ownedCard != null && ownedCard.IsMaxLevel())
                        {
                            miniUpgradeIcon.gameObject.SetActive(false);
                            maxLevelIcon.gameObject.SetActive(true);

                            var amountValue = ownedCard.amount;
                            if (cardAmountValue != null)
                            {
                                amountValue = (float)cardAmountValue;
                            }

                            if (amountValue >= ownedCard.entityData.GetMaxStored())
                            {
                                maxLevelIcon.material = null;
                            }
                            else
                            {
                                maxLevelIcon.material = desaturateMaterial;
                            }
                        }
                    }
                }

                // The handle defaults to hidden and blue. When the bar is visible it turns yellow
                // at max level (if a yellow sprite is assigned), green when upgradable and blue
                // otherwise. Max level is checked before upgradable.
                if (barHandle && barHandleGreen && barHandleBlue)
                {
                    barHandle.enabled = false;
                    barHandle.sprite = barHandleBlue;
                    barHandle.color = Color.white;

                    if (bar && bar.enabled && bar.gameObject.activeSelf && entity.HasLevel())
                    {
                        if (barHandleYellow && ownedCard != null && ownedCard.IsMaxLevel())
                        {
                            barHandle.enabled = true;
                            barHandle.sprite = barHandleYellow;
                            barHandle.color = Color.white;
                        }
                        else if (ownedCard != null && ownedCard.IsUpgradable())
                        {
                            barHandle.enabled = true;
                            barHandle.sprite = barHandleGreen;
                            barHandle.color = Color.white;
                        }
                        else
                        {
                            barHandle.enabled = true;
                            barHandle.sprite = barHandleBlue;
                            barHandle.color = Color.white;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns the JumpingFeedback and ScaleFeedback components on the arrow on or off together.
        /// A missing component is skipped.
        /// </summary>
        private void SetUpgradeIconVisual(bool upgradable)
        {
            if (miniUpgradeIcon)
            {
                var jumpingFeedback = miniUpgradeIcon.GetComponent<JumpingFeedback>();

                if (jumpingFeedback != null)
                {
                    jumpingFeedback.enabled = upgradable;
                }


                var scaleFeedback = miniUpgradeIcon.GetComponent<ScaleFeedback>();

                if (scaleFeedback != null)
                {
                    scaleFeedback.enabled = upgradable;
                }
            }
        }
    }
}
