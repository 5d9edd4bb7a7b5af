/*
 * Runs the shop's horizontal banner carousel: it builds one banner for each purchasable promoted
 * pack, slides between banners by animating the scroll rect's horizontal scrollbar, moves on by
 * itself after an idle delay, and turns a click on the current banner into a purchase prompt or a
 * shop opening. RefreshPromotionPanel decides whether to rebuild and starts
 * DelayRefreshPromotionPanel as a coroutine, which spawns banners a few frames apart and ends by
 * calling SetPromotionIndex. SetPromotionIndex sets the scroll target that Update animates, and it
 * rotates sibling order so stepping past either end keeps going. Dragging pauses Update, and
 * releasing snaps to the nearest banner.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Copper.Utils;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Utils;

namespace Evrivik.RCTM.Views
{
    public class ShopPromo : MonoBehaviour
    {
        /// <summary>
        /// Uniform scale given to the scroll rect when the device helper reports a screen narrower
        /// than 16:9.
        /// </summary>
        private const float MinimumPromoScale = 0.9f;
        
        /// <summary>
        /// Multiplier on the slide timer in Update: at 5 a slide reaches its target after 0.2 s, at
        /// 1 it takes the full second.
        /// </summary>
        private float currentPromotionSpeed = 1.0f;

        [SerializeField]
        private ScrollRect promotionScrollRect;
        [SerializeField]
        private RectTransform promotionContent;
        [SerializeField]
        private Button nextPromotion;
        [SerializeField]
        private Button prevPromotion;
        [SerializeField]
        private ShopBanner shopBannerPrefab;
        [SerializeField]
        private ShopBanner[] shopBannerVipPrefab;

        public ShopView shopView;

        /// <summary>
        /// Position among the active children of promotionContent, not an index into the pack
        /// lists; it is rewritten whenever siblings are rotated.
        /// </summary>
        private int currentPromotionIndex;
        /// <summary>
        /// Scrollbar value when the current slide began.
        /// </summary>
        private float currentPromotionStart;
        /// <summary>
        /// Target scrollbar value, index / sibMax, so always within 0..1.
        /// </summary>
        private float currentPromotionEnd;
        /// <summary>
        /// Seconds since the slide began; Update animates only while this is below 1.
        /// </summary>
        private float currentPromotionLerp;
        /// <summary>
        /// Seconds spent idle after a slide finished; above cyclingWaitTime the carousel advances.
        /// </summary>
        private float currentPromotionCycling;
        /// <summary>
        /// True between drag begin and drag end; while set, Update neither animates nor
        /// auto-advances.
        /// </summary>
        private bool isDragging;

        private const float lerpWaitTime = 1.0f;
        /// <summary>
        /// Idle wait before auto-advance; with the one-second slide phase, each banner stays about
        /// six seconds.
        /// </summary>
        private const float cyclingWaitTime = 5.0f;
        /// <summary>
        /// Speeds: slow for auto-advance, medium for the arrow buttons, high for snapping and for
        /// the end of a rebuild.
        /// </summary>
        private const float slowSpeed = 1.0f;
        private const float mediumSpeed = 3.0f;
        private const float highSpeed = 5.0f;

        /// <summary>
        /// Pack names treated as VIP subscriptions: in the VIP category only these get banners, and
        /// each one is followed by the extra VIP banner prefabs.
        /// </summary>
        private static readonly string Subscription_VIP = "Subscription_VIP";
        private static readonly string Subscription_VIP_599 = "Subscription_VIP_599";

        /// <summary>
        /// Banner i (from 0) is placed at x = -988 + 1976 * (i + 1), y = -310, so the first sits at
        /// 988 and the second at 2964; the content's right offset is -2007 + 1976 * count.
        /// </summary>
        private const float LIST_OFFSET_X = -988.0f;
        private const float LIST_OFFSET_Y = -310.0f;
        private const float LIST_OFFSET_MAX_X = -2007.0f;
        private const float LIST_DELTA = 1976.0f;
        private readonly static Vector3 startingPosition = new Vector3(LIST_OFFSET_X, LIST_OFFSET_Y, 0.0f);
        private readonly static Vector3 deltaPosition = new Vector3(LIST_DELTA, 0.0f, 0.0f);

        /// <summary>
        /// Makes the first IsBannerChanged call report a change whatever the lists hold.
        /// </summary>
        private bool first = true;
        /// <summary>
        /// Packs found by the previous IsBannerChanged call, compared by name in order.
        /// </summary>
        private List<ShopPack> prevBannerPacks = new List<ShopPack>();

        /// <summary>
        /// Handle of the rebuild in progress, so a new refresh can stop it first; null once a
        /// rebuild completes.
        /// </summary>
        public IEnumerator refreshPromotionPanelCoroutine;

        void OnEnable()
        {
            // Screen-ratio scaling is applied only when this carousel belongs to a shop view.
            if (this.shopView)
            {
                this.ResizePromotionByScreenRatio();
            }
        }
        /// <summary>
        /// Does nothing until the banner database is loaded. IsBannerChanged runs even when force
        /// is set, so the cached pack list stays current for the next comparison.
        /// </summary>
        public void RefreshPromotionPanel(ShopCategoryEnum shopCategory = ShopCategoryEnum.None, ShopPack fromPack = null, bool force = false)
        {
            if (Shop.shopShopBannerDatabase == null)
            {
                return;
            }
            bool isChanged = IsBannerChanged();
            if (force || isChanged)
            {
                // Stopping the old rebuild keeps two coroutines from instantiating banners into
                // the same content at once.
                if (this.refreshPromotionPanelCoroutine != null)
                {
                    CoroutineRunner.StopCoroutine(this.refreshPromotionPanelCoroutine);
                }
                this.refreshPromotionPanelCoroutine = this.DelayRefreshPromotionPanel(shopCategory, fromPack, force);
                CoroutineRunner.RunCoroutine(this.refreshPromotionPanelCoroutine);
            }
        }

        /// <summary>
        /// Rebuilds every banner under promotionContent. fromPack picks the banner shown when the
        /// rebuild ends; force also rewinds the index and scrollbar to the start before rebuilding.
        /// </summary>
        private IEnumerator DelayRefreshPromotionPanel(ShopCategoryEnum shopCategory = ShopCategoryEnum.None, ShopPack fromPack = null, bool force = false)
        {
            // Children are removed from the last one down so the remaining indices do not shift,
            // and DestroyImmediate empties childCount before new banners are added and counted.
            for (int i = this.promotionContent.childCount - 1; i >= 0; --i)
            {
                GameObject o = this.promotionContent.GetChild(i).gameObject;
                DestroyImmediate(o);
            }
            if (force)
            {
                this.currentPromotionIndex = 0;
                this.promotionScrollRect.horizontalScrollbar.value = 0;
            }

            int promo = 0;
            int fromIndex = 0;
            if (shopBannerPrefab != null)
            {
                {
                    // Left offset goes back to 0; the right offset is set below from the banner
                    // count.
                    Vector2 offset = this.promotionContent.offsetMin;
                    offset.x = 0f;
                    this.promotionContent.offsetMin = offset;
                }

                List<ShopBannerData> deductShopBannerDataList = new List<ShopBannerData>();
                List<ShopPack> deductShopPackList = new List<ShopPack>();
                // With no shop view, slot 0 is kept for a generic banner; the null entries keep
                // both lists aligned with slot numbers.
                if (this.shopView == null)
                {
                    deductShopBannerDataList.Add(null);
                    deductShopPackList.Add(null);
                    promo++;
                }
                {
                    // A banner is added only if its pack exists, is active, is unlocked at the
                    // player's level, has no season or the current one, and is still listed by
                    // GetShopPacks; in the VIP category only the two VIP subscriptions pass.
                    List<ShopPack> nonAreadyPurchaseOrClaimedPack = Shop.Instance.GetShopPacks();
                    for (int i = 0, cnt = Shop.shopShopBannerDatabase.Count; i < cnt; i++)
                    {
                        ShopBannerData shopBannerData = Shop.shopShopBannerDatabase[i];
                        ShopPack pack = Shop.GetShopPackOfId(shopBannerData.relatedShopItem);
                        if (pack != null && pack.isActive && pack.levelUnlock <= Player.Account.Instance.PlayerLevel)
                        {
                            if (pack.seasonal == FilterEnum.None || pack.seasonal == SeasonalManager.Instance.SeasonEnum)
                            {
                                if (this.shopBannerVipPrefab == null || this.shopView == null || this.shopView.selectedShopCategory != ShopCategoryEnum.VIP || pack.identificationtName == Subscription_VIP || pack.identificationtName == Subscription_VIP_599)
                                {
                                    if (nonAreadyPurchaseOrClaimedPack.Contains(pack))
                                    {
                                        deductShopBannerDataList.Add(shopBannerData);
                                        deductShopPackList.Add(pack);
                                        promo++;
                                    }
                                }
                            }
                        }
                    }
                }

                // Example: 3 banners give offsetMax.x = -2007 + 1976 * 3 = 3921; in the VIP
                // category room for the VIP prefabs is added once, whatever number of VIP packs
                // passed.
                if (this.shopBannerVipPrefab != null && this.shopView != null && this.shopView.selectedShopCategory == ShopCategoryEnum.VIP)
                {
                    this.promotionContent.offsetMax = new Vector2(LIST_OFFSET_MAX_X + LIST_DELTA*(promo + this.shopBannerVipPrefab.Length), 0.0f);
                }
                else
                {
                    this.promotionContent.offsetMax = new Vector2(LIST_OFFSET_MAX_X + LIST_DELTA*promo, 0.0f);
                }

                // pos is advanced before each placement, so the first banner lands one step right
                // of startingPosition.
                Vector3 pos = startingPosition;
                for (int i = 0, promoCount = promo; i < promoCount; ++i)
                {
                    ShopBanner shopBanner;
                    // The placeholder is initialized without banner data and is not renamed after
                    // a pack, while UI_ClickPromotion finds packs by child name.
                    if (this.shopView == null && i == 0)
                    {
                        shopBanner = Object.Instantiate(this.shopBannerPrefab);
                        shopBanner.transform.SetParent(this.promotionContent, false);
                        shopBanner.shopView = this.shopView;
                        shopBanner.shopPromo = this;

                        TapAnim t = shopBanner.GetComponent<TapAnim>();
                        if (t != null)
                        {
                            t.target = new Transform[] { this.transform.parent };
                            t.enabled = true;
                        }

                        shopBanner.Initialize();
                        pos += deltaPosition;
                        shopBanner.transform.localPosition = pos;

                        continue;
                    }

                    ShopBannerData sbd = deductShopBannerDataList[i];
                    ShopPack shopPack = deductShopPackList[i];

                    shopBanner = Object.Instantiate(this.shopBannerPrefab);
                    shopBanner.transform.SetParent(this.promotionContent, false);
                    // UI_ClickPromotion matches the clicked child against pack names through this
                    // GameObject name, so changing it breaks click handling.
                    shopBanner.name = shopPack.identificationtName;
                    shopBanner.shopView = this.shopView;
                    shopBanner.shopPromo = this;

                    {
                        TapAnim t = shopBanner.GetComponent<TapAnim>();
                        if (t != null)
                        {
                            t.target = new Transform[] { this.transform.parent };
                            t.enabled = true;
                        }
                    }

                    shopBanner.Initialize(sbd);
                    pos += deltaPosition;
                    shopBanner.transform.localPosition = pos;
                    // fromIndex is the list slot, which already counts the placeholder when there
                    // is no shop view.
                    if (fromPack != null && fromPack.identificationtName == shopPack.identificationtName)
                    {
                        fromIndex = i;
                    }

                    // Two frames pass between banners, spreading the rebuild over frames; if the
                    // component was destroyed meanwhile, Unity's overloaded check makes !this true
                    // and the coroutine stops before touching fields.
                    yield return null;
                    yield return null;

                    if (!this)
                    {
                        yield break;
                    }

                    // The extra VIP banners are inserted right after their subscription banner in
                    // child order, all sharing that pack's name and data.
                    if (this.shopBannerVipPrefab != null && this.shopView != null && this.shopView.selectedShopCategory == ShopCategoryEnum.VIP)
                    {
                        if (shopPack.identificationtName == Subscription_VIP || shopPack.identificationtName == Subscription_VIP_599)
                        {
                            for (int j = 0; j < this.shopBannerVipPrefab.Length; ++j)
                            {
                                // Each extra VIP banner adds a matching list entry and raises
                                // promo; the outer loop only walks the slots counted before it began.
                                deductShopBannerDataList.Add(sbd);
                                deductShopPackList.Add(shopPack);
                                promo++;

                                shopBanner = Object.Instantiate(this.shopBannerVipPrefab[j]);
                                shopBanner.transform.SetParent(this.promotionContent, false);
                                shopBanner.name = shopPack.identificationtName;
                                shopBanner.shopView = this.shopView;
                                shopBanner.shopPromo = this;

                                shopBanner.Initialize(sbd);
                                pos += deltaPosition;
                                shopBanner.transform.localPosition = pos;

                                yield return null;
                                yield return null;

                                if (!this)
                                {
                                    yield break;
                                }
                            }
                        }
                    }
                }
            }

            // Finishes with a fast slide to fromIndex; force is false, so sibling rotation runs;
            // clearing the handle marks that no rebuild is running.
            this.currentPromotionSpeed = highSpeed;
            this.SetPromotionIndex(fromIndex, false, false);

            this.refreshPromotionPanelCoroutine = null;
        }

        /// <summary>
        /// Gathers the current banner packs with the same filters as the rebuild, leaving out the
        /// VIP rule, and compares them to the previous call's list. It returns true when the counts
        /// differ, any name differs at the same position, no banner prefab is set, or this is the
        /// first call, and it always stores the new list for next time.
        /// </summary>
        private bool IsBannerChanged()
        {
            bool isChanged = true;
            if (this.shopBannerPrefab != null)
            {
                List<ShopPack> curBannerPacks = new List<ShopPack>();
                {
                    List<ShopPack> nonAreadyPurchaseOrClaimedPack = Shop.Instance.GetShopPacks();
                    for (int i = 0, cnt = Shop.shopShopBannerDatabase.Count; i < cnt; i++)
                    {
                        ShopBannerData shopBannerData = Shop.shopShopBannerDatabase[i];
                        ShopPack pack = Shop.GetShopPackOfId(shopBannerData.relatedShopItem);
                        if (pack != null && pack.isActive && pack.levelUnlock <= Player.Account.Instance.PlayerLevel)
                        {
                            if (pack.seasonal == FilterEnum.None || pack.seasonal == SeasonalManager.Instance.SeasonEnum)
                            {
                                if (nonAreadyPurchaseOrClaimedPack.Contains(pack))
                                {
                                    curBannerPacks.Add(pack);
                                }
                            }
                        }
                    }
                }
                // Order matters: previous [A, B] against current [B, A] counts as a change.
                if (curBannerPacks.Count == this.prevBannerPacks.Count)
                {
                    isChanged = false;
                    for (int i = 0, cnt = curBannerPacks.Count; i < cnt; i++)
                    {
                        if (curBannerPacks[i].identificationtName != this.prevBannerPacks[i].identificationtName)
                        {
                            isChanged = true;
                            break;
                        }
                    }
                }
                this.prevBannerPacks = curBannerPacks;
            }
            if (first)
            {
                first = false;
                isChanged = true;
            }
            return isChanged;
        }

        public void UI_BeginDrag(BaseEventData data)
        {
            // Stops Update from pulling the scrollbar while the user scrolls by hand.
            this.isDragging = true;
        }

        public void UI_EndDrag(BaseEventData data)
        {
            // The snap sets a new target before dragging is cleared, so Update resumes toward it
            // and not toward the old target.
            this.SnapToNearest();
            this.isDragging = false;
        }

        /// <summary>
        /// Maps active child j to the scrollbar value j / sibMax and picks the one nearest the
        /// current value. Example: 3 active banners give 0, 0.5 and 1; a value of 0.7 is 0.2 from
        /// 0.5 and 0.3 from 1, so banner 1 wins. Ties keep the earlier banner because the test is
        /// strict. force is true, so no sibling rotation runs.
        /// </summary>
        private void SnapToNearest()
        {
            int sibMax = -1;
            Transform t = this.promotionContent.transform;
            for (int i = 0, cnt = t.childCount; i < cnt; ++i)
            {
                Transform tt = t.GetChild(i);
                if (tt.gameObject.activeSelf)
                {
                    sibMax++;
                }
            }

            if (sibMax != -1)
            {
                int closest = -1;
                float diffClosest = 0;
                int j = 0;
                for (int i = 0, cnt = t.childCount; i < cnt; ++i)
                {
                    Transform tt = t.GetChild(i);
                    if (tt.gameObject.activeSelf)
                    {
                        // With a single active banner its position is 0.
                        float diff = sibMax > 0 ? j / (float)sibMax : 0;
                        float val = Mathf.Abs(diff - this.promotionScrollRect.horizontalScrollbar.value);
                        if (closest == -1 || val < diffClosest)
                        {
                            closest = j;
                            diffClosest = val;
                        }
                        j++;
                    }
                }
                if (closest != -1)
                {
                    this.currentPromotionSpeed = highSpeed;
                    this.SetPromotionIndex(closest, false, true);
                }
            }
        }

        /// <summary>
        /// No wrap is requested here; the sibling rotation in SetPromotionIndex puts a neighbour on
        /// the far side, so repeated steps keep moving.
        /// </summary>
        public void UI_NextPromotion()
        {
            this.currentPromotionSpeed = mediumSpeed;
            this.SetPromotionIndex(this.currentPromotionIndex + 1);
            Sound.SoundManager.Instance.PlaySoundFX(Sound.SoundManager.Instance.SoundBank.ButtonClick, 1f);
        }

        public void UI_PreviousPromotion()
        {
            this.currentPromotionSpeed = mediumSpeed;
            this.SetPromotionIndex(this.currentPromotionIndex - 1);
            Sound.SoundManager.Instance.PlaySoundFX(Sound.SoundManager.Instance.SoundBank.ButtonClick, 1f);
        }

        /// <summary>
        /// Hides both arrows, counts active banners, optionally rotates siblings, then stores the
        /// target slot and resets the slide and idle timers for Update. cycle wraps past either
        /// end; force skips rotation and uses the index as given.
        /// </summary>
        private void SetPromotionIndex(int index, bool cycle = false, bool force = false)
        {
            if (this.prevPromotion)
            {
                this.prevPromotion.gameObject.SetActive(false);
            }
            if (this.nextPromotion)
            {
                this.nextPromotion.gameObject.SetActive(false);
            }
            // sibMax is the active count minus one; it stays -1 for an empty carousel, and then
            // nothing but hiding the arrows happens.
            int sibMax = -1;
            Transform t = this.promotionContent.transform;
            for (int i = 0, cnt = t.childCount; i < cnt; ++i)
            {
                Transform tt = t.GetChild(i);
                if (tt.gameObject.activeSelf)
                {
                    sibMax++;
                }
            }
            if (sibMax != -1)
            {
                // Forward example: current 2, target 3. PutCurrentAsFirst turns [0,1,2,3,4] into
                // [2,3,4,0,1] and sets current to 0, so the index becomes 1, still old banner 3.
                // Backward, current 1 to 0: PutCurrentAsLast gives [2,3,4,0,1], current 4, index
                // 3, which is old banner 0.
                if (!force)
                {
                    int diff = index - this.currentPromotionIndex;
                    if (index < this.currentPromotionIndex)
                    {
                        this.PutCurrentAsLast();
                    }
                    else
                    {
                        this.PutCurrentAsFirst();
                    }
                    index = this.currentPromotionIndex + diff;
                }

                // Used by auto-advance: stepping past the last banner returns to the first, and
                // below 0 goes to the last.
                if (cycle)
                {
                    if (index > sibMax)
                    {
                        index = 0;
                    }
                    else if (index < 0)
                    {
                        index = sibMax;
                    }
                }
                
                index = Mathf.Clamp(index, 0, sibMax);

                this.currentPromotionIndex = index;
                // The slide starts from the scrollbar's present value, which the rotation may just
                // have set to 0 or 1, so the movement spans one slot and not the whole list.
                this.currentPromotionStart = this.promotionScrollRect.horizontalScrollbar.value;
                // Example: sibMax 3 and index 2 give a target of 2/3.
                this.currentPromotionEnd = sibMax > 0 ? index / (float)sibMax : 0;
                this.currentPromotionLerp = 0;
                this.currentPromotionCycling = 0;

                // Arrows reappear only when there are at least two active banners.
                if (this.prevPromotion && sibMax > 0)
                {
                    this.prevPromotion.gameObject.SetActive(true);
                }
                if (this.nextPromotion && sibMax > 0)
                {
                    this.nextPromotion.gameObject.SetActive(true);
                }
            }
        }
        
        /// <summary>
        /// Finds the current banner by counting active children only, then looks up the pack whose
        /// identificationtName or season name equals that child's name. In the shop view it
        /// switches to the pack's category, creates the container's button if needed, and asks for
        /// purchase confirmation; otherwise it opens the shop UI.
        /// </summary>
        public void UI_ClickPromotion()
        {
            Transform promotion = null;
            Transform t = this.promotionContent.transform;
            int j = 0;
            for (int i = 0, cnt = t.childCount; i < cnt; ++i)
            {
                Transform tt = t.GetChild(i);
                if (tt.gameObject.activeSelf)
                {
                    if (this.currentPromotionIndex == j)
                    {
                        promotion = tt;
                        break;
                    }
                    j++;
                }
            }

            if (promotion != null)
            {
                if (this.shopView)
                {
                    ShopContainer sc = null;
                    for (int i = 0, cnt = this.shopView.shopContainers.Count; i < cnt; i++)
                    {
                        if (this.shopView.shopContainers[i].shopPack.identificationtName == promotion.name || this.shopView.shopContainers[i].shopPack.seasonal.ToString() == promotion.name)
                        {
                            sc = this.shopView.shopContainers[i];
                            break;
                        }
                    }
                    if (sc != null)
                    {
                        // Category None leaves the view's current filter unchanged.
                        if (this.shopView != null && sc.shopPack.shopCategory != ShopCategoryEnum.None)
                        {
                            this.shopView.Filter(sc.shopPack.shopCategory, false);
                        }
                        if (sc.shopButton == null)
                        {
                            sc.InitializeShopButton();
                        }
                        sc.shopButton.ConfirmPurchaseUI();
                    }
                }
                else
                {
                    // Without a shop view, the first purchasable pack matching the name opens the
                    // shop at its category.
                    List<ShopPack> nonAreadyPurchaseOrClaimedPack = Shop.Instance.GetShopPacks();
                    for (int i = 0, cnt = nonAreadyPurchaseOrClaimedPack.Count; i < cnt; i++)
                    {
                        ShopPack sp = nonAreadyPurchaseOrClaimedPack[i];
                        if (sp.identificationtName == promotion.name || sp.seasonal.ToString() == promotion.name)
                        {
                            Shop.Instance.OpenShopUi(sp.shopCategory, sp);
                            return;
                        }
                    }
                    // Runs only when no matching pack was opened above.
                    Shop.Instance.OpenShopUi(ShopCategoryEnum.None, null);
                }
            }
        }

        /// <summary>
        /// Moves each child before the current one to the end, keeping their order, then relays
        /// positions and resets index and scrollbar to 0 so the same banner stays in view. No
        /// change when already at 0.
        /// </summary>
        private void PutCurrentAsFirst()
        {
            if (this.currentPromotionIndex > 0)
            {
                for (int i = 0; i < this.currentPromotionIndex; ++i)
                {
                    this.promotionContent.transform.GetChild(0).SetAsLastSibling();
                }
                this.RefreshPromoPosition();
                this.currentPromotionIndex = 0;
                this.promotionScrollRect.horizontalScrollbar.value = 0;
            }
        }

        /// <summary>
        /// Counts every child, active or not. Moves the children after the current one to the front
        /// one at a time from the end, which keeps their order; the current banner becomes last and
        /// the scrollbar goes to 1.
        /// </summary>
        private void PutCurrentAsLast()
        {
            int childCount = this.promotionContent.transform.childCount;
            if (this.currentPromotionIndex < childCount)
            {
                for (int i = childCount - 1; i > this.currentPromotionIndex; --i)
                {
                    this.promotionContent.transform.GetChild(this.promotionContent.transform.childCount - 1).SetAsFirstSibling();
                }
                this.RefreshPromoPosition();
                this.currentPromotionIndex = childCount - 1;
                this.promotionScrollRect.horizontalScrollbar.value = 1;
            }
        }

        /// <summary>
        /// Places all children, inactive ones included, by sibling order using the same layout as
        /// the rebuild.
        /// </summary>
        private void RefreshPromoPosition()
        {
            Vector3 pos = LIST_OFFSET_X*Vector3.right + LIST_OFFSET_Y*Vector3.up;
            for (int i = 0, cnt = this.promotionContent.transform.childCount; i < cnt; ++i)
            {
                Transform t = this.promotionContent.transform.GetChild(i);
                pos += LIST_DELTA*Vector3.right;
                t.localPosition = pos;
            }
        }

        /// <summary>
        /// In the slide phase the timer grows by frame time; Mathf.Lerp clamps its factor at 1, so
        /// with a speed above 1 the banner arrives early but the phase still lasts one second.
        /// After that the idle timer runs until auto-advance.
        /// </summary>
        public void Update()
        {
            if (!this.isDragging)
            {
                if (this.currentPromotionLerp < 1f)
                {
                    this.currentPromotionLerp += Time.deltaTime;
                    this.promotionScrollRect.horizontalScrollbar.value = Mathf.Lerp(this.currentPromotionStart, this.currentPromotionEnd, currentPromotionSpeed*this.currentPromotionLerp);
                }
                else
                {
                    this.currentPromotionCycling += Time.deltaTime;
                    if (this.currentPromotionCycling > cyclingWaitTime)
                    {
                        this.currentPromotionSpeed = slowSpeed;
                        // Auto-advance wraps and, with force false, rotates siblings so the
                        // carousel keeps looping forward.
                        this.SetPromotionIndex(this.currentPromotionIndex + 1, true);
                    }
                }
            }
        }

        /// <summary>
        /// Receives the ratio that the device helper writes out.
        /// </summary>
        private float ratio;
        private void ResizePromotionByScreenRatio()
        {
            // Screens at 16:9 or wider keep the scroll rect's existing scale.
            if (DeviceSpecificUtils.IsRatioSmallerThan16x09(out this.ratio))
            {
                this.promotionScrollRect.transform.localScale = new Vector3(MinimumPromoScale, MinimumPromoScale, MinimumPromoScale);
            }
        }
    }
}
