/*
 * Runs a one-card reveal ceremony for a card pack. StartOpenPackCeremony hands the
 * OpenPackCeremony coroutine to CoroutineRunner, and that coroutine creates a card from cardPrefab
 * under cardGroup, darkens the scene and shakes the camera. It then plays a reveal for the pack's
 * first card whose animation, sound and particles depend on its rarity. A second coroutine,
 * DelayRevealCard, runs on this component and fills in the received count, counts the owned amount
 * up and animates any coin conversion, then sets canClick. The main coroutine waits for canClick
 * and for a click or touch before UI_Close tears everything down and runs the tutorial checks for
 * each card id.
 */
using System.Collections;
using System.Collections.Generic;
using Copper;
using Copper.Utils;
using Copper.Module.ViewManagerSystem;
using DG.Tweening;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controller for the pack opening
/// </summary>
public class CardTrade : MonoBehaviour
{
    // Animations
    private static readonly string anim_CameraShake_Big     = "anim_CameraShake_Big";
    /// <summary>
    /// Animator state names for the reveal; the Epic state is also played for Special and Legendary
    /// cards.
    /// </summary>
    private static readonly string anim_cardReveal_Rare     = "anim_cardRevealTrade_Rare";
    private static readonly string anim_cardReveal_Epic     = "anim_cardRevealTrade_Epic";
    private static readonly string anim_cardReveal_Common   = "anim_cardRevealTrade_Common";
    /// <summary>
    /// OpenPackCeremony polls layer 0 of the card animator each frame until this state is current,
    /// and only then disables the animator.
    /// </summary>
    private static readonly string anim_cardRevealTrade_Finish   = "anim_cardRevealTrade_Finish";

    //Localization keys
    private static readonly string view__card_pack__text__received_singular = "view__card_pack__text__received_singular";
    private static readonly string view__card_pack__text__received_plural = "view__card_pack__text__received_plural";
    /// <summary>
    /// Prefix for the received count, so a remainingAmount of 3 is shown as "x3".
    /// </summary>
    private static readonly string string_x = "x";

    /// <summary>
    /// Payload of the tutorial event dispatched from UI_Close.
    /// </summary>
    private static readonly string FinishOpenPackFair = "FinishOpenPackFair";
    /// <summary>
    /// Card ids looked up in the pack in UI_Close; each id that is found triggers its own
    /// TutorialView check.
    /// </summary>
    private static readonly string Utilities_Maintenance        = "Utilities_Maintenance";
    private static readonly string Utilities_Information        = "Utilities_Information";
    private static readonly string Utilities_Janitor            = "Utilities_Janitor";
    private static readonly string Utilities_PhotoBooth         = "Utilities_PhotoBooth";
    private static readonly string Utilities_Entertainer_Panda  = "Utilities_Entertainer_Panda";
    private static readonly string Utilities_Collector          = "Utilities_Collector";

    /// <summary>
    /// Format string with one argument, card.amount minus card.remainingAmount.
    /// </summary>
    private static readonly string view__pack_opening__card_to_gold = "view__pack_opening__card_to_gold";
    /// <summary>
    /// Title format string, filled with pack.GetTotalCards().
    /// </summary>
    private static readonly string view__trading_landmark__opening_ceremony = "view__trading_landmark__opening_ceremony";

    /// <summary>
    /// Instantiated once per ceremony; its serialized counter sprite is also read back to reset the
    /// instance's counter background.
    /// </summary>
    [SerializeField] private GameObject cardPrefab = null;
    [SerializeField] private Transform cardGroup = null;

    /// <summary>
    /// Optional; the title is set only when this is assigned.
    /// </summary>
    [SerializeField] private Text title = null;

    private CardPack pack;
    /// <summary>
    /// Holds every rotation tween, including the endless yoyo loop, so UI_Close can kill them
    /// before destroying the card.
    /// </summary>
    private List<Tween> tweens = new List<Tween>();

    private GameObject cardButtonInstance;
    private CardParent cardParent;
    private Animator cardAnimator;
    /// <summary>
    /// Set to true only after the reveal animation finishes, so a touch that ends earlier is
    /// overwritten and does not count; cleared by the card's click callback or by any touch end.
    /// </summary>
    private bool waitForClickCallback = false;
    /// <summary>
    /// Set by DelayRevealCard once the count and coin animations are done; OpenPackCeremony closes
    /// only when this is true and a click has also arrived.
    /// </summary>
    private bool canClick;

    /// <summary>
    /// The running ceremony enumerator, cleared after UI_Close returns.
    /// </summary>
    private IEnumerator openPackCeremonyCoroutine;

    private void OnEnable()
    {
        // Input handlers are tied to the enable state, so touches are heard only while this
        // component is enabled.
        RegisterInputEvents();
    }

    private void OnDisable()
    {
        UnregisterInputEvents();
    }

    public void StartOpenPackCeremony(CardPack pack)
    {
        // Paired with EndExperiment at the start of UI_Close.
        QualitySettings.Instance.BeginExperiment(QualitySettings.CARDPACK_OPENING_EXPERIMENT);
        this.openPackCeremonyCoroutine = this.OpenPackCeremony(pack);
        // The main sequence runs on CoroutineRunner, whereas DelayRevealCard is started with this
        // component's own StartCoroutine.
        CoroutineRunner.RunCoroutine(this.openPackCeremonyCoroutine);
    }

    private void RegisterInputEvents()
    {
        InputSystem.onSingleTouchEnded += OnSingleTouchEndedHandler;
        InputSystem.onUiSingleTouchEnded += OnSingleTouchEndedHandler;
    }

    private void UnregisterInputEvents()
    {
        InputSystem.onSingleTouchEnded -= OnSingleTouchEndedHandler;
        InputSystem.onUiSingleTouchEnded -= OnSingleTouchEndedHandler;
    }

    private IEnumerator OpenPackCeremony(CardPack pack)
    {
        // Defers all setup by one frame after StartOpenPackCeremony returns.
        yield return null;

        // Resets the per-ceremony state before building the new card.
        this.pack = pack;
        this.cardButtonInstance = null;
        this.cardParent = null;
        this.canClick = false;
        this.cardAnimator = null;

        if (this.title)
        {
            this.title.text = string.Format(Localization.Instance.GetLocalizedString(view__trading_landmark__opening_ceremony), pack.GetTotalCards()); 
        }

        // UI_Close returns early when the root is inactive, so the root must be active for the
        // close to go through.
        this.transform.root.gameObject.SetActive(true);

        // SetParent without a worldPositionStays argument keeps the instance's world position when
        // it moves under cardGroup.
        GameObject cardButton = Instantiate(this.cardPrefab); 
        cardButton.transform.SetParent(this.cardGroup.transform);

        this.cardParent = cardButton.GetComponent<CardParent>();
        // Stops particles and confetti that may still be running from an earlier reveal before the
        // card is shown.
        this.DisableAllFX();

        this.cardParent.CardBadgeBadgeIcon.gameObject.SetActive(false);
        this.cardParent.CardBadgeBadgeText.gameObject.SetActive(false);
        this.cardParent.Card.gameObject.SetActive(false);

        this.cardButtonInstance = cardButton;
        this.cardAnimator = cardButton.GetComponent<Animator>();

        // Stays hidden during the camera shake and is shown only after the card data has been
        // applied.
        cardButton.SetActive(false);
        
        ParkManager.currentPark.PrepareToGoAwayFromPark();

        RenderSettings.ambientLight = Color.black;

        // Play Sound
        WaitForSeconds waitForSecondsInstance = new WaitForSeconds(0.02f);

        SoundManager.Instance.StopLoopingSoundFX(null);
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PackOpening);
        Animator cameraAnimator = Camera.main.GetComponent<Animator>();
        cameraAnimator.Rebind();
        cameraAnimator.Play(anim_CameraShake_Big);

        // Five waits of 0.02 s, so at least about 0.1 s; each wait ends on a frame boundary, so
        // the real delay depends on the frame rate.
        int wait = 0;
        while (wait < 5)
        {
            yield return waitForSecondsInstance;
            wait++;
        }

        // Only the card at index 0 is revealed.
        Card card = pack.GetCardsAt(0);

        // InitializeCardDataButton leaves the button inactive, which is why it is reactivated on
        // the next line.
        InitializeCardDataButton(card);
        cardButton.SetActive(true);
        // As the first sibling the card draws behind the other UI under cardGroup; after 0.4 s it
        // moves to the last sibling and draws in front.
        cardButton.transform.SetAsFirstSibling();

        DisableAllFX();
        yield return new WaitForSeconds(0.4f);
        cardButton.transform.SetAsLastSibling();

        this.cardParent.Card.gameObject.SetActive(true);
        DisableAllFX();
        yield return new WaitForSeconds(0.15f);

        AudioClip sfx = null;
        // Rebind resets the animator to its default pose, so the reveal state starts from a clean
        // state on each ceremony.
        this.cardAnimator.Rebind();

        // Special and Legendary use the Epic animation and the legendary sounds but different
        // fly-out particles; Rare, Epic, Special and Legendary all play confetti or extra effects,
        // and any unlisted rarity falls through to the Common reveal.
        switch(card.entityData.cardRarity)
            {
                case CardRarityEnum.Rare:
                    this.cardAnimator.Play(anim_cardReveal_Rare);
                    // The "New" sound variant plays only when the card has ownedCard data that
                    // reports IsJustReceived.
                    sfx = card.entityData.ownedCard != null && card.entityData.ownedCard.IsJustReceived() ? SoundManager.Instance.SoundBank.FlippedCardRareNew : SoundManager.Instance.SoundBank.FlippedCardRare;
                    this.cardParent.EdgeParticlesFlyOutRare.Play();
                    this.cardParent.GodRays.Play();
                    this.cardParent.CardHighlight.enabled = true;
                    break;

                case CardRarityEnum.Epic:
                    this.cardAnimator.Play(anim_cardReveal_Epic);
                    sfx = card.entityData.ownedCard != null && card.entityData.ownedCard.IsJustReceived() ? SoundManager.Instance.SoundBank.FlippedCardEpicNew : SoundManager.Instance.SoundBank.FlippedCardEpic;
                    this.cardParent.EdgeParticlesParentEdgeParticles.Play();
                    this.cardParent.EdgeParticlesFlyOut.Play();
                    this.cardParent.GodRays.Play();
                    this.cardParent.CardHighlight.enabled = true;
                    this.cardParent.CardConfettiCanvas.SetActive(true);
                    CelebrationManager.celebrationFXManager.PlayConfetti();
                    break;

                case CardRarityEnum.Special:
                    this.cardAnimator.Play(anim_cardReveal_Epic);
                    sfx = card.entityData.ownedCard != null && card.entityData.ownedCard.IsJustReceived() ? SoundManager.Instance.SoundBank.FlippedCardLegendaryNew : SoundManager.Instance.SoundBank.FlippedCardLegendary;
                    this.cardParent.EdgeParticlesParentEdgeParticles.Play();
                    this.cardParent.EdgeParticlesFlyOut.Play();
                    this.cardParent.GodRays.Play();
                    this.cardParent.CardHighlight.enabled = true;
                    this.cardParent.CardConfettiCanvas.SetActive(true);
                    CelebrationManager.celebrationFXManager.PlayConfetti();
                    break;

                case CardRarityEnum.Legendary:
                    this.cardAnimator.Play(anim_cardReveal_Epic);
                    sfx = card.entityData.ownedCard != null && card.entityData.ownedCard.IsJustReceived() ? SoundManager.Instance.SoundBank.FlippedCardLegendaryNew : SoundManager.Instance.SoundBank.FlippedCardLegendary;
                    this.cardParent.EdgeParticlesParentEdgeParticles.Play();
                    this.cardParent.EdgeParticlesFlyOutLegendary.Play();
                    this.cardParent.GodRays.Play();
                    this.cardParent.CardHighlight.enabled = true;
                    this.cardParent.CardConfettiCanvas.SetActive(true);
                    CelebrationManager.celebrationFXManager.PlayConfetti();
                    break;

                case CardRarityEnum.Common:
                default:
                    this.cardAnimator.Play(anim_cardReveal_Common);
                    sfx = card.entityData.ownedCard != null && card.entityData.ownedCard.IsJustReceived() ? SoundManager.Instance.SoundBank.FlippedCardCommonNew : SoundManager.Instance.SoundBank.FlippedCardCommon;
                    this.cardParent.GodRays.Play();
                    this.cardParent.CardHighlight.enabled = true;
                    break;
            }

        SoundManager.Instance.PlaySoundFX(sfx);
        // Runs at the same time as the rest of this coroutine, filling in counts while the reveal
        // animation is still playing.
        StartCoroutine(this.DelayRevealCard(card, cardButton));
        
        // Polls once per frame; if the animator never reaches the finish state, the ceremony stays
        // here.
        while(!this.cardAnimator.GetCurrentAnimatorStateInfo(0).IsName(anim_cardRevealTrade_Finish))
        {
            yield return null;
        }
        
        // Wait for animation ends
        this.cardAnimator.enabled = false;
        // Rotation
        Tween doRotateOnce = cardButtonInstance.transform.DORotate(new Vector3(10, 0, 2), 1, RotateMode.Fast).OnComplete(this.RotateLoopAnimation);
        // OnComplete chains into RotateLoopAnimation, which adds the looping tween to the same
        // list.
        this.tweens.Add(doRotateOnce);
        // Arms the click wait, so a click counts only from this point on.
        this.waitForClickCallback = true;
        
        // Both are needed: a click before canClick is remembered, and the loop exits as soon as
        // the count animations have finished.
        while (this.waitForClickCallback || !canClick)
        {
            yield return null;
        }

        // A short pause after the click before teardown.
        yield return new WaitForSeconds(0.5f);
        this.UI_Close();
        this.openPackCeremonyCoroutine = null;

        yield return null;
    }

    private void RotateLoopAnimation()
    {
        // A loop count of -1 repeats forever, yoyoing between a z tilt of -2 and +2 over 2 s each
        // way, and the tween is stored so UI_Close can stop it.
        Tween doRotateInfinity = cardButtonInstance.transform.DORotate(new Vector3(10, 0, -2), 2, RotateMode.Fast).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);
        this.tweens.Add(doRotateInfinity);
    }

    /// <summary>
    /// Binds the card and its click callback to the card UI, sets the counter to the amount before
    /// this pack, and returns the view to its card-back state, with the button inactive.
    /// </summary>
    private void InitializeCardDataButton(Card card)
    {
        OpeningCardUI cardUI = this.cardParent.openingCardUI;

        this.cardButtonInstance.SetActive(true);
        cardUI.InitializeCardOpeningReward(card, this.OpenPackCeremonyClickCallback);

        this.cardButtonInstance.transform.SetParent(this.cardGroup.transform);

        float startAmountValue = 0f;
        float endAmountValue = 0f;

        // For example, an owned amount of 5 with remainingAmount 2 starts at 3 and ends at 5; a
        // card with no ownedCard counts from 0 up to remainingAmount.
        if (card.entityData.ownedCard != null)
        {
            endAmountValue = card.entityData.ownedCard.amount;
            startAmountValue = endAmountValue - card.remainingAmount;
        }
        else
        {
            startAmountValue = 0;
            endAmountValue = card.remainingAmount;
        }

        // The cast truncates toward zero.
        int roundedStartAmountValue = (int)startAmountValue;
        cardUI.RefreshCardAmount(roundedStartAmountValue, playTick: false);

        this.DisableAllFX();

        this.cardParent.CardBadgeBadgeIcon.gameObject.SetActive(false);
        this.cardParent.CardBadgeBadgeText.gameObject.SetActive(false);
        this.cardButtonInstance.transform.localScale = Vector3.one;

        this.cardParent.Card.gameObject.SetActive(false);
        // Left inactive on purpose; OpenPackCeremony activates it again once the data is set.
        this.cardButtonInstance.SetActive(false);

        this.cardParent.CardBackCounterCardCounter.SetActive(true);
        this.cardParent.CardBackCounterCardCounterPackCounter.gameObject.SetActive(true);
        this.cardParent.CardBackCounterCardCounterPackCounterLabel.gameObject.SetActive(true);
        this.cardParent.CardBackCounterCardCounterCardCounterParent.SetActive(false);
        this.cardParent.CardBackCounterCardCounterBackImage.gameObject.SetActive(true);
        this.cardParent.CardMask.gameObject.SetActive(false);
        this.cardParent.ConvertedCoinsParent.SetActive(false);

        Text CardBackCounterCardCounterCardCounter = this.cardParent.CardBackCounterCardCounterCardCounter;
        CardBackCounterCardCounterCardCounter.gameObject.SetActive(true);
        CardBackCounterCardCounterCardCounter.alignment = TextAnchor.MiddleCenter;
        this.cardParent.CardBackCounterCardCounterCardCounterLabel.gameObject.SetActive(true);
        // Resets the counter background to the prefab's sprite, undoing the coin sprite that
        // ShowConvertedCoinsFlag may assign.
        this.cardParent.CardBackCounterCardCounterCardCounterParent.GetComponent<Image>().sprite = this.cardPrefab.GetComponent<CardParent>().CardBackCounterCardCounterCardCounterParent.GetComponent<Image>().sprite;

        cardUI.FinishConvertToCoins();
    }

    /// <summary>
    /// Timeline: waits 0.3 s, shows the badge and count, waits 0.25 s, counts the amount up, then
    /// the coins, and finally sets canClick.
    /// </summary>
    private IEnumerator DelayRevealCard(Card card, GameObject cardButton)
    {
        yield return new WaitForSeconds(0.3f);

        Localization loc = Localization.Instance;
        OpeningCardUI cardUI = this.cardParent.openingCardUI;

        this.cardParent.CardBadgeBadgeIcon.gameObject.SetActive(true);
        this.cardParent.CardBadgeBadgeText.gameObject.SetActive(true);
        this.cardParent.CardBackCounterCardCounter.SetActive(true);
        this.cardParent.CardBackCounterCardCounterPackCounter.gameObject.SetActive(false);
        this.cardParent.CardBackCounterCardCounterPackCounterLabel.gameObject.SetActive(false);

        // With no cards received the counter is hidden, and ShowConvertedCoinsFlag then uses that
        // hidden slot for the coin text.
        if (card.remainingAmount > 0)
        {
            this.cardParent.CardBackCounterCardCounterCardCounterParent.SetActive(true);
            this.cardParent.CardBackCounterCardCounterCardCounter.text = string_x + card.remainingAmount;
            this.cardParent.CardBackCounterCardCounterCardCounterLabel.text = loc.GetLocalizedString(card.remainingAmount == 1 ? view__card_pack__text__received_singular : view__card_pack__text__received_plural);
        }
        else
        {
            this.cardParent.CardBackCounterCardCounterCardCounterParent.SetActive(false);
        }

        this.cardParent.CardBackCounterCardCounterBackImage.gameObject.SetActive(false);

        // Must run after the counter's visibility has been set above, because it branches on
        // whether the counter is active.
        ShowConvertedCoinsFlag(card, cardButton, this.cardParent);

        yield return new WaitForSeconds(0.25f);

        this.cardParent.CardMask.gameObject.SetActive(false);

        // Animate card amount increase
        float totalTime = 0.9f;
        // With nothing received the loop lasts about one frame and jumps straight to the end
        // value.
        if (card.remainingAmount <= 0)
        {
            totalTime = 0.01f;
        }
        float timeElapsed = 0f;

        float startAmountValue = 0f;
        float endAmountValue = 0f;

        // The same start and end values as in InitializeCardDataButton, so the count continues
        // from the value shown there.
        if (card.entityData.ownedCard != null)
        {
            endAmountValue = card.entityData.ownedCard.amount;
            startAmountValue = endAmountValue - card.remainingAmount;
        }
        else
        {
            startAmountValue = 0;
            endAmountValue = card.remainingAmount;
        }

        // Mathf.Lerp clamps t to 0..1, so a last frame that overshoots totalTime still lands
        // exactly on endAmountValue.
        while (timeElapsed < totalTime)
        {
            timeElapsed += Time.deltaTime;

            float cardAmountvalue = Mathf.Lerp(startAmountValue, endAmountValue, timeElapsed / totalTime);
            // The float is passed through without rounding, and a tick sound is requested on each
            // frame.
            cardUI.RefreshCardAmount(cardAmountvalue, playTick: true);

            yield return null;
        }
        
        // Animate coin increase
        if(card.convertedCoins > 0)
        {
            cardUI.StartConvertToCoins();

            totalTime = 0.9f;
            timeElapsed = 0f;
            startAmountValue = 0f;
            endAmountValue = card.convertedCoins;

            while (timeElapsed < totalTime)
            {
                timeElapsed += Time.deltaTime;
                float coins = Mathf.Lerp(startAmountValue, endAmountValue, timeElapsed / totalTime);
                cardUI.RefreshConvertToCoins(coins);
                yield return null;
            }

        }

        // Opens the way for the wait loop in OpenPackCeremony to close the ceremony.
        this.canClick = true;
        yield return null;
    }

    /// <summary>
    /// Passed to the card UI in InitializeCardDataButton as its click callback.
    /// </summary>
    public void OpenPackCeremonyClickCallback()
    {
        waitForClickCallback = false;
    }

    /// <summary>
    /// Any finished touch counts, wherever it lands; the position is ignored.
    /// </summary>
    private void OnSingleTouchEndedHandler(Vector2 currentPosition)
    {
        waitForClickCallback = false;
    }

    /// <summary>
    /// Does nothing unless coins were converted. If the counter slot is hidden, the coin text takes
    /// its place with the coin sprite; otherwise the separate coin flag is shown. For amount 4 and
    /// remainingAmount 1, the value shown is 3.
    /// </summary>
    private void ShowConvertedCoinsFlag(Card card, GameObject cardButton, CardParent cardParent)
    {
        if (card.convertedCoins > 0)
        {
            Localization loc = Localization.Instance;

            if (!cardParent.CardBackCounterCardCounterCardCounterParent.activeSelf)
            {
                cardParent.ConvertedCoinsParent.SetActive(false);
                cardParent.CardBackCounterCardCounterCardCounterParent.SetActive(true);
                Text CardBackCounterCardCounterCardCounter = cardParent.CardBackCounterCardCounterCardCounter;
                CardBackCounterCardCounterCardCounter.gameObject.SetActive(true);
                CardBackCounterCardCounterCardCounter.text = string.Format(loc.GetLocalizedString(view__pack_opening__card_to_gold), (card.amount - card.remainingAmount));
                CardBackCounterCardCounterCardCounter.alignment = TextAnchor.MiddleCenter;
                cardParent.CardBackCounterCardCounterCardCounterLabel.gameObject.SetActive(false);
                cardParent.CardBackCounterCardCounterCardCounterParent.GetComponent<Image>().sprite = cardParent.ConvertedCoinsParent.GetComponent<Image>().sprite;
            }
            else
            {
                cardParent.ConvertedCoinsParent.SetActive(true);
                cardParent.ConvertedCoins.text = string.Format(loc.GetLocalizedString(view__pack_opening__card_to_gold), (card.amount - card.remainingAmount));
            }
        }
    }

    /// <summary>
    /// Keeps a second UI_Close call from running the teardown again.
    /// </summary>
    private bool closed = false;
    public void UI_Close()
    {
        // Runs before the guards, so the experiment is ended on every call, including repeated
        // ones.
        QualitySettings.Instance.EndExperiment();
        // Unity's overloaded equality makes this true once the component has been destroyed.
        if (this == null)
            return;

        if (!this.transform.root.gameObject.activeSelf)
            return;

        if (this.closed)
            return;

        this.closed = true;

        foreach (Tween tween in tweens)
        {
            // Kill(false) stops each tween without jumping it to its end value.
            tween.Kill(false);
        }
        tweens.Clear();

        GameObject.Destroy(this.cardButtonInstance);
        this.cardButtonInstance = null;
        // Unity defers Destroy to the end of the frame, so the lines below still run on this
        // object.
        GameObject.Destroy(this.gameObject);

        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuClose);

        this.transform.root.gameObject.SetActive(false);

        MemoryCleaner.CleanMemory();
        
        ParkManager.currentPark.GoToPark();

        EventSystem.Dispatch<UIEvent>(UIEvent.OpenTradingFairPackEnded);

        ViewManager.Instance.UpdateView(ViewEnum.ParkEntitySelectionView, ParkEntitySelectionView.SelectionViewUpdateType.RefreshSelectionList);

        // Clears the HUD's ceremony lock; CardInventory's lock is cleared at the very end.
        MainHUDView.triggerOpenPackCeremonyLock = false;

        EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, FinishOpenPackFair);

        // Each utility id found in the pack triggers its own tutorial check; several checks can
        // run for one pack.
        if(this.pack.GetCardById(Utilities_Maintenance) != null)
        {
            TutorialView.CheckReceiveMechaBooth();
        }
        if(this.pack.GetCardById(Utilities_Information) != null)
        {
            TutorialView.CheckReceiveInfoBooth();
        }
        if(this.pack.GetCardById(Utilities_Janitor) != null)
        {
            TutorialView.CheckReceiveJanitorBooth();
        }
        if(this.pack.GetCardById(Utilities_PhotoBooth) != null)
        {
            TutorialView.CheckReceivePhotoBooth();
        }
        if(this.pack.GetCardById(Utilities_Entertainer_Panda) != null)
        {
            TutorialView.CheckReceiveEntertainerBooth();
        }
        if(this.pack.GetCardById(Utilities_Collector) != null)
        {
            TutorialView.CheckReceiveCollector();
        }
        // Given the whole pack, unlike the per-id checks above.
        TutorialView.CheckReceiveColor(this.pack);

        // Cleared only after every check that reads the pack has run.
        this.pack = null;
        CardInventory.ceremonyLock = false;
    }

    /// <summary>
    /// Stops every particle system, highlight and confetti effect on the card and clears the
    /// confetti, so that only the effects chosen for the current rarity can appear.
    /// </summary>
    private void DisableAllFX()
    {
        this.cardParent.EdgeParticlesParentEdgeParticles.Stop();
        this.cardParent.EdgeParticlesFlyOut.Stop();
        this.cardParent.EdgeParticlesFlyOutRare.Stop();
        this.cardParent.EdgeParticlesFlyOutLegendary.Stop();
        this.cardParent.GodRays.Stop();
        this.cardParent.CardHighlight.enabled = false;
        this.cardParent.CardConfettiCanvas.SetActive(false);
        CelebrationManager.celebrationFXManager.StopConfetti();
        CelebrationManager.celebrationFXManager.ClearConfetti();
    }
}
