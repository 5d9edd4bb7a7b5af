/*
 * Runs the card pack opening: the pack's cards are revealed one tap at a time, then shown in a
 * paged recap grid, and finally everything is torn down and the game returns to the park.
 * StartOpenPackCeremony starts the OpenPackCeremony coroutine on CoroutineRunner. That coroutine
 * builds a pool of twelve card buttons, which ReserveCardButton binds to pack cards and
 * ReleaseCardButton frees, while RefreshFan lays the shuffled cards out as fanned piles. Touches
 * from InputSystem and clicks on a card both clear the shared waitForClickCallback flag, and the
 * ceremony's tap waits poll that flag. UI_Skip ends the reveal early, and DelaySkip sorts the
 * cards by rarity for ShowRecapList, which builds pages of eight tiles. UI_Close destroys the
 * ceremony, dispatches end events and tutorial checks, and can chain to the next queued pack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Copper.Module.ViewManagerSystem;
using Copper.Utils;

using DG.Tweening;

using Evrivik.RCTM;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Views;




using UnityEngine;
using UnityEngine.UI;

using UnityStandardAssets.ImageEffects;

using BaseEventData = UnityEngine.EventSystems.BaseEventData;
using PointerEventData = UnityEngine.EventSystems.PointerEventData;

public class CardOpening : MonoBehaviour {
    /// <summary>
    /// Resources folder prefix. The ceremony prefab is loaded from this folder joined with the
    /// pack's ceremonyPack name, or with default_card_opening when the pack names none.
    /// </summary>
    private static readonly string card_opening_path = "CardOpening/";
    private static readonly string default_card_opening = "01_Folder";
    /// <summary>
    /// Localization keys and Animator state names. The text and animations they select are defined
    /// outside this class, so each string must match its asset exactly.
    /// </summary>
    private static readonly string shop_button__confirm_purchase__card_pack__main = "shop_button__confirm_purchase__card_pack__main";
    private static readonly string anim_CameraShake_Small = "anim_CameraShake_Small";
    private static readonly string anim_CameraShake_Big = "anim_CameraShake_Big";
    private static readonly string view__card_pack__text__left = "view__card_pack__text__left";
    private static readonly string view__card_pack__text__left_plural = "view__card_pack__text__left_plural";
    private static readonly string anim_cardLeave = "anim_cardLeave";
    private static readonly string anim_cardReveal_Rare = "anim_cardReveal_Rare";
    private static readonly string anim_cardReveal_Epic = "anim_cardReveal_Epic";
    private static readonly string anim_cardReveal_Common = "anim_cardReveal_Common";
    private static readonly string view__card_pack__text__received_singular = "view__card_pack__text__received_singular";
    private static readonly string view__card_pack__text__received_plural = "view__card_pack__text__received_plural";
    /// <summary>
    /// A formatted description that still contains this character is dropped instead of shown.
    /// </summary>
    private static readonly string open_curly_brace = "{";
    private static readonly char carriage_return = '\r';
    private static readonly char newline = '\n';
    private static readonly char space = ' ';
    /// <summary>
    /// Prefix for the received count on a revealed card, so three copies read as "x3".
    /// </summary>
    private static readonly string string_x = "x";
    /// <summary>
    /// Tutorial event payloads and card identifiers that UI_Close checks once the opening ends
    /// without another chained pack.
    /// </summary>
    private static readonly string FinishOpenPack = "FinishOpenPack";
    private static readonly string Utilities_Maintenance = "Utilities_Maintenance";
    private static readonly string Utilities_Information = "Utilities_Information";
    private static readonly string Utilities_Janitor = "Utilities_Janitor";
    private static readonly string Utilities_PhotoBooth = "Utilities_PhotoBooth";
    private static readonly string Utilities_Entertainer_Panda = "Utilities_Entertainer_Panda";
    private static readonly string Utilities_Collector = "Utilities_Collector";
    private static readonly string ClaimTrophy = "ClaimTrophy";
    /// <summary>
    /// Pack identificationName that, while the trophy view is open, makes UI_Close dispatch the
    /// ClaimTrophy tutorial event.
    /// </summary>
    private static readonly string PackAchievementTrophyName = "achievement";
    private static readonly string view__pack_opening__card_to_gold = "view__pack_opening__card_to_gold";
    /// <summary>
    /// Substrings of the pack name that choose the argument ReopenMissionBubbleAfter passes to the
    /// mission bubble.
    /// </summary>
    private static readonly string Pack_Reward_CoasterSpecial = "Pack_Reward_CoasterSpecial";
    private static readonly string Pack_Seasonal_Reward = "Pack_Seasonal_Reward";


    /// <summary>
    /// Inspector references. cardPrefab is instantiated for the pool and also serves as the
    /// reference for resetting the local positions and counter sprite of reused buttons.
    /// </summary>
    public GameObject cardPrefab;
    public GameObject textParent;
    public Transform cardGroup;
    public Button skipButton;
    public Button okButton;
    public Button previousButton;
    public Button nextButton;
    public Text description;
    public Text title;
    public Text tapToReveal;
    public Image titleBanner;
    [SerializeField]
    private Transform coinsParent;
    [SerializeField]
    private RectTransform coinsCard;
    [SerializeField]
    private Text coinsText;
    [SerializeField]
    private GameObject drag;
    [SerializeField]
    private ScrollRect scroll;
    [SerializeField]
    private RectTransform cardList;
    [SerializeField]
    private PopAnim popAnim;


    /// <summary>
    /// Pack on display. Set when the ceremony starts and cleared at the end of UI_Close, after the
    /// end checks have read it.
    /// </summary>
    private CardPack pack;
    /// <summary>
    /// When true, UI_Close skips the end checks while packs remain queued and starts the next
    /// queued pack instead.
    /// </summary>
    private bool chain;
    /// <summary>
    /// Pack card indexes in recap order (Common, Rare, Epic, Legendary, Special). DelaySkip fills
    /// it, and ShowRecapList uses it in place of the shuffled order.
    /// </summary>
    private List<int> sortedIndexes = new List<int>();
    /// <summary>
    /// Pool bookkeeping parallel to cardButtonInstances. Slot k holds the pack card index bound to
    /// instance k, or -1 when that instance is free.
    /// </summary>
    private List<int> cardButtonsIndexes;
    /// <summary>
    /// Pooled card buttons, created at the start of each ceremony and destroyed in UI_Close.
    /// </summary>
    private List<GameObject> cardButtonInstances;
    /// <summary>
    /// Instance of the ceremony prefab loaded from Resources. UI_Close destroys it immediately.
    /// </summary>
    private GameObject cardOpening;
    /// <summary>
    /// Captured in StartOpenPackCeremony. True when the park event view was open, which makes
    /// UI_Close try to reopen the mission bubble afterwards.
    /// </summary>
    private bool reopenMissionBubbleWhenNoTuto = false;

    /// <summary>
    /// Enumerator of the running ceremony, kept so UI_Skip can stop it on CoroutineRunner. Cleared
    /// once the ceremony is stopped or finished.
    /// </summary>
    private IEnumerator openPackCeremonyCoroutine = null;

    /// <summary>
    /// Tutorial bubble and arrow shown in the recap for a card converted to coins. The arrow is
    /// parented to the coin tile while shown and detached again by UI_CloseTutorialBubble.
    /// </summary>
    [SerializeField]
    private GameObject tutorialBubble = null;
    [SerializeField]
    private Transform tutorialArrowTransform = null;


    /// <summary>
    /// Shared tap flag. The ceremony sets it true before each wait, and any touch end or card click
    /// sets it false, which ends that wait.
    /// </summary>
    private bool waitForClickCallback = false;

    /// <summary>
    /// Scale given to the coin tile and to every recap card.
    /// </summary>
    private const float coinsParentLocalScale = 0.94f;
    /// <summary>
    /// Anchored position of the recap container. Captured when the first page is built and restored
    /// before each page slide.
    /// </summary>
    private Vector3 initialListPos;
    /// <summary>
    /// Zero-based recap page. UI_Previous and UI_Next change it first, then ShowRecapList clamps it
    /// to the valid range.
    /// </summary>
    private int page;
    /// <summary>
    /// Set by the first UI_Close call so that later calls return early.
    /// </summary>
    private bool closed;

    /// <summary>
    /// Subscribes the tap handlers, then moves the page arrows inward by the side distance from
    /// UILayoutUtils. With a distance of 20, the previous button sits at x 20 and the next button
    /// at x -20 from their anchors. A distance of zero or less leaves both where they are.
    /// </summary>
    private void OnEnable() {
        RegisterInputEvents();
        int d;
        bool isAR;
        UILayoutUtils.GetSideDistanceValue(out d, out isAR);
        if (d > 0) {
            RectTransform left = (RectTransform)previousButton.transform;
            left.anchoredPosition = d * Vector3.right;
            RectTransform right = (RectTransform)nextButton.transform;
            right.anchoredPosition = d * Vector3.left;
        }
    }

    /// <summary>
    /// Unsubscribes, so a disabled view stops clearing the tap flag.
    /// </summary>
    private void OnDisable() {
        UnregisterInputEvents();
    }

    /// <summary>
    /// Entry point. A pack flagged delayedOpen is opened here, before the ceremony reads its cards.
    /// The ceremony runs on CoroutineRunner rather than on this component, so StopAllCoroutines
    /// here does not stop it; UI_Skip stops it through the saved enumerator.
    /// </summary>
    public void StartOpenPackCeremony(CardPack pack, bool chain = false) {
        // The experiment begun here is ended at the top of UI_Close.
        QualitySettings.Instance.BeginExperiment(QualitySettings.CARDPACK_OPENING_EXPERIMENT);

        if (pack.delayedOpen) {
            pack.OpenPack(true);
        }
        // Remembered now, because the mission bubble is closed next and the active view may change
        // before UI_Close runs.
        if (ViewManager.Instance.IsActiveView((int)ViewEnum.ParkEventView)) {
            reopenMissionBubbleWhenNoTuto = true;
        } else {
            reopenMissionBubbleWhenNoTuto = false;
        }
        MissionBubble.CloseMissionBubble();
        previousButton.gameObject.SetActive(false);
        nextButton.gameObject.SetActive(false);
        openPackCeremonyCoroutine = OpenPackCeremony(pack, chain);
        CoroutineRunner.RunCoroutine(openPackCeremonyCoroutine);
    }

    /// <summary>
    /// World touches and UI touches both count as a tap.
    /// </summary>
    private void RegisterInputEvents() {
        InputSystem.onSingleTouchEnded += OnSingleTouchEndedHandler;
        InputSystem.onUiSingleTouchEnded += OnSingleTouchEndedHandler;
    }

    private void UnregisterInputEvents() {
        InputSystem.onSingleTouchEnded -= OnSingleTouchEndedHandler;
        InputSystem.onUiSingleTouchEnded -= OnSingleTouchEndedHandler;
    }

    /// <summary>
    /// Reveal sequence. Display position p shows pack card randomIndexes[p]. The top position,
    /// count-1, is revealed first and the sequence counts down to 0. Up to five hidden cards stay
    /// fanned as a stack, and earlier reveals stay fanned behind the current one until they leave
    /// and return to the pool. After the last card, one more tap leads to UI_Close for a
    /// single-card pack or to the recap otherwise.
    /// </summary>
    private IEnumerator OpenPackCeremony(CardPack pack, bool chain = false) {
        EntryAnim entryAnim = EntryAnim.currentAnim;
        if (entryAnim != null) {
            entryAnim.Stop();
        }
        // Waits one frame after stopping the entry animation before building the view.
        yield return null;
        this.pack = pack;
        this.chain = chain;
        // New pool lists for each run. Every slot starts at -1 when the pool is built below.
        cardButtonsIndexes = new List<int>();
        cardButtonInstances = new List<GameObject>();

        textParent.SetActive(true);
        skipButton.gameObject.SetActive(false);
        okButton.gameObject.SetActive(false);
        title.text = string.Empty;
        title.gameObject.SetActive(false);
        description.text = string.Empty;
        description.gameObject.SetActive(false);
        titleBanner.gameObject.SetActive(false);
        tapToReveal.enabled = false;

        Localization loc = Localization.Instance;

        // The title comes from the first shop entry whose articlePack matches the pack's
        // identificationName. Without a match the title stays hidden, and the banner shows only if
        // the description is shown.
        for (int i = 0, totalShopItems = Shop.shopPackDatabase.Count; i < totalShopItems; i++) {
            if (Shop.shopPackDatabase[i].articlePack == pack.identificationName) {
                title.text = loc.GetLocalizedString(Shop.shopPackDatabase[i].displayName);
                title.gameObject.SetActive(true);
                titleBanner.gameObject.SetActive(true);
                break;
            }
        }

        // The localized text receives the total card count as its first format argument. Leading
        // and trailing carriage returns, newlines and spaces are trimmed before the text is
        // appended.
        string message = string.Format(loc.GetLocalizedString(shop_button__confirm_purchase__card_pack__main), pack.GetTotalCards());
        if (!message.Contains(open_curly_brace)) {
            description.text += message.TrimStart(carriage_return, newline, space).TrimEnd(carriage_return, newline, space);
        }
        if (description.text != string.Empty) {
            description.gameObject.SetActive(true);
            titleBanner.gameObject.SetActive(true);
        }
        transform.root.gameObject.SetActive(true);

        // randomIndexes[p] is the pack card index at display position p. Shuffling it randomizes
        // the reveal order.
        List<int> randomIndexes = Enumerable.Range(0, pack.GetCardsCount()).ToList();
        ListTool.Shuffle(randomIndexes);

        // Per-position spread for the initial pose. With 6 cards, each position adds 5° of
        // rotation and -1.667 units on x. ReserveCardButton recomputes the same values when it
        // binds a card.
        float rotationDelta = 30f / pack.GetCardsCount();
        float translatioOffset = 0f / pack.GetCardsCount();
        float translationDelta = -10f / pack.GetCardsCount();
        // Builds a fixed pool of twelve hidden buttons. The loop yields after every fourth
        // instantiation, so creation is spread over several frames.
        for (int i = 0; i < 12; i++) {
            GameObject cardButton = Instantiate(cardPrefab);
            cardButton.transform.SetParent(cardGroup.transform);
            CardParent cardParent = cardButton.GetComponent<CardParent>();

            float rot = i * rotationDelta;
            cardParent.Card.Rotate(Vector3.forward, rot);
            cardParent.CardBackSide.Rotate(Vector3.forward, rot);
            cardParent.CardBackCounter.Rotate(Vector3.forward, rot);
            cardParent.EdgeParticlesParent.Rotate(Vector3.forward, rot);
            cardParent.EdgeParticlesFlyOut.transform.Rotate(Vector3.forward, rot);
            cardParent.EdgeParticlesFlyOutRare.transform.Rotate(Vector3.forward, rot);
            cardParent.EdgeParticlesFlyOutLegendary.transform.Rotate(Vector3.forward, rot);

            float transx = i * translationDelta;
            float transy = i * translatioOffset;
            cardParent.Card.Translate(transx, transy, 0f);
            cardParent.CardBackSide.Translate(transx, transy, 0f);
            cardParent.CardBackCounter.Translate(transx, transy, 0f);
            cardParent.EdgeParticlesParent.Translate(transx, transy, 0f);
            cardParent.EdgeParticlesFlyOut.transform.Translate(transx, transy, 0f);
            cardParent.EdgeParticlesFlyOutRare.transform.Translate(transx, transy, 0f);
            cardParent.EdgeParticlesFlyOutLegendary.transform.Translate(transx, transy, 0f);

            // Every effect starts stopped and the card face hidden, so only the back shows until a
            // card is revealed.
            cardParent.EdgeParticlesParentEdgeParticles.Stop();
            cardParent.EdgeParticlesFlyOut.Stop();
            cardParent.EdgeParticlesFlyOutRare.Stop();
            cardParent.EdgeParticlesFlyOutLegendary.Stop();
            cardParent.GodRays.Stop();
            cardParent.CardHighlight.enabled = false;

            cardParent.CardConfettiCanvas.SetActive(false);
            // Confetti belongs to the shared CelebrationManager, so stopping and clearing it here
            // affects any confetti on screen.
            CelebrationManager.celebrationFXManager.StopConfetti();
            CelebrationManager.celebrationFXManager.ClearConfetti();

            cardParent.CardBadgeBadgeIcon.gameObject.SetActive(false);
            cardParent.CardBadgeBadgeText.gameObject.SetActive(false);

            cardParent.Card.gameObject.SetActive(false);

            cardButtonsIndexes.Add(-1);
            cardButtonInstances.Add(cardButton);
            cardButton.SetActive(false);

            if ((i + 1) % 4 == 0) {
                yield return null;
            }
        }

        // The park is left and ambient light is set to black before the ceremony scene appears.
        ParkManager.currentPark.PrepareToGoAwayFromPark();
        RenderSettings.ambientLight = Color.black;
        {
            GameObject loadedCardOpening = null;
            // The pack's ceremonyPack chooses the prefab under CardOpening/. A null pack data or
            // an empty name falls back to the default prefab.
            if (pack != null && pack.cardPackData != null && !string.IsNullOrEmpty(pack.cardPackData.ceremonyPack)) {
                loadedCardOpening = Resources.Load<GameObject>(Path.Combine(card_opening_path, pack.cardPackData.ceremonyPack));
            } else {
                loadedCardOpening = Resources.Load<GameObject>(Path.Combine(card_opening_path, default_card_opening));
            }
            cardOpening = Instantiate(loadedCardOpening);
            // The prefab is placed under this view's grandparent, at that parent's origin.
            cardOpening.transform.SetParent(transform.parent.parent);
            cardOpening.transform.localPosition = Vector3.zero;
            cardOpening.SetActive(true);

            // First timed beat. The pack sound plays, and the code waits up to 19 ticks of 0.02 s,
            // about 0.38 s, or until a tap. Each tick lasts at least one frame, so the wait is
            // longer at low frame rates.
            waitForClickCallback = true;
            WaitForSeconds waitForSecondsInstance = new WaitForSeconds(0.02f);
            SoundManager.Instance.StopLoopingSoundFX(null);
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PackOpening, 1f);
            int wait = 0;
            while (waitForClickCallback && wait < 19) {
                yield return waitForSecondsInstance;
                wait++;
            }

            // The main camera's Animator is rebound so the big shake restarts from its first
            // frame. Up to five more ticks follow. A tap during the first beat also skips this
            // one, because the flag stays false.
            Animator cameraAnimator = Camera.main.GetComponent<Animator>();
            cameraAnimator.Rebind();
            cameraAnimator.Play(anim_CameraShake_Big);

            wait = 0;
            while (waitForClickCallback && wait < 5) {
                yield return waitForSecondsInstance;
                wait++;
            }
        }
        // ishow is the next display position to add to the hidden stack, counting down from the
        // top.
        int ishow = pack.GetCardsCount() - 1;
        // Poses positions count-5 to count-1 at fan offsets 0 to 4, so the bottom card is straight
        // and the top card is turned 20°. For a pack of fewer than five cards the first position
        // is negative, RefreshFan's loop stops at once, and no card is posed here.
        RefreshFan(randomIndexes, ishow - 5, 6);

        // Shows up to five cards, starting with the top one. SetAsFirstSibling puts each lower
        // card behind the ones already shown. The loop leaves ishow at count-6, or at -1 for a
        // smaller pack.
        for (int end = ishow - 4; ishow >= 0 && ishow >= end; ishow--) {
            GameObject cardButton = ReserveCardButton(randomIndexes, ishow);
            cardButton.SetActive(true);
            cardButton.transform.SetAsFirstSibling();
            CardParent cardParent = cardButton.GetComponent<CardParent>();

            cardParent.EdgeParticlesParentEdgeParticles.Stop();
            cardParent.EdgeParticlesFlyOut.Stop();
            cardParent.EdgeParticlesFlyOutRare.Stop();
            cardParent.EdgeParticlesFlyOutLegendary.Stop();
            cardParent.GodRays.Stop();
            cardParent.CardHighlight.enabled = false;

            cardParent.CardConfettiCanvas.SetActive(false);
            CelebrationManager.celebrationFXManager.StopConfetti();
            CelebrationManager.celebrationFXManager.ClearConfetti();
        }

        // Short pause before the skip button and the tap prompt appear.
        yield return new WaitForSeconds(0.4f);

        // Skip is offered only when the pack holds more than one card.
        skipButton.gameObject.SetActive(pack.GetCardsCount() > 1);
        tapToReveal.enabled = true;

        // The top card's back counter shows every copy in the pack, the sum of amount over
        // positions 0 to top. Three cards with amounts 2, 1 and 4 show "7" with the plural label;
        // only a total of exactly 1 uses the singular label.
        int topCardIndex = pack.GetCardsCount() - 1;
        if (topCardIndex >= 0) {
            int cardInstanceTotal = 0;
            for (int j = 0; j < topCardIndex + 1; j++) {
                cardInstanceTotal += pack.GetCardsAt(randomIndexes[j]).amount;
            }

            GameObject topCardButton = ReserveCardButton(randomIndexes, topCardIndex);
            CardParent topCardParent = topCardButton.GetComponent<CardParent>();

            topCardParent.CardBackCounterCardCounterPackCounter.text = cardInstanceTotal.ToString();
            topCardParent.CardBackCounterCardCounterPackCounterLabel.text = loc.GetLocalizedString(cardInstanceTotal == 1 ? view__card_pack__text__left : view__card_pack__text__left_plural);
        }
        // Arms the wait for the first reveal.
        waitForClickCallback = true;

        // One pass per card, from the top position down. Card i is the card revealed on this pass.
        for (int i = pack.GetCardsCount() - 1; i >= 0; i--) {
            Card card = pack.GetCardsAt(randomIndexes[i]);

            GameObject cardButton = ReserveCardButton(randomIndexes, i);
            CardParent cardParent = cardButton.GetComponent<CardParent>();

            // Before the wait, the card under card i gets the count of copies still hidden,
            // positions 0 to i-1. With amounts 2, 1 and 4 at positions 0, 1 and 2, revealing
            // position 2 leaves "3".
            if (i > 0) {
                int cardInstanceLeft = 0;
                for (int j = 0; j < i; j++) {
                    cardInstanceLeft += pack.GetCardsAt(randomIndexes[j]).amount;
                }

                GameObject nextCardButton = ReserveCardButton(randomIndexes, i - 1);
                CardParent nextCardParent = nextCardButton.GetComponent<CardParent>();

                nextCardParent.CardBackCounterCardCounterPackCounter.text = cardInstanceLeft.ToString();
                nextCardParent.CardBackCounterCardCounterPackCounterLabel.text = loc.GetLocalizedString(cardInstanceLeft == 1 ? view__card_pack__text__left : view__card_pack__text__left_plural);
            }

            // Waits for the tap that reveals card i.
            while (waitForClickCallback) {
                yield return null;
            }

            // Adds the next hidden position to the back of the stack, keeping up to five cards
            // stacked.
            if (ishow >= 0) {
                GameObject newCardButton = ReserveCardButton(randomIndexes, ishow);
                newCardButton.SetActive(true);
                newCardButton.transform.SetAsFirstSibling();
                CardParent newCardParent = newCardButton.GetComponent<CardParent>();

                newCardParent.EdgeParticlesParentEdgeParticles.Stop();
                newCardParent.EdgeParticlesFlyOut.Stop();
                newCardParent.EdgeParticlesFlyOutRare.Stop();
                newCardParent.EdgeParticlesFlyOutLegendary.Stop();
                newCardParent.GodRays.Stop();
                newCardParent.CardHighlight.enabled = false;

                newCardParent.CardConfettiCanvas.SetActive(false);
                CelebrationManager.celebrationFXManager.StopConfetti();
                CelebrationManager.celebrationFXManager.ClearConfetti();
            }

            tapToReveal.enabled = false;

            // The card revealed on the previous pass loses its effects and its counter.
            if (i + 1 <= pack.GetCardsCount() - 1) {
                GameObject oldCardButton = ReserveCardButton(randomIndexes, i + 1);
                CardParent oldCardParent = oldCardButton.GetComponent<CardParent>();
                oldCardParent.EdgeParticlesParentEdgeParticles.Stop();
                oldCardParent.EdgeParticlesFlyOut.Stop();
                oldCardParent.EdgeParticlesFlyOutRare.Stop();
                oldCardParent.EdgeParticlesFlyOutLegendary.Stop();
                oldCardParent.GodRays.Stop();
                oldCardParent.CardHighlight.enabled = false;

                oldCardParent.CardConfettiCanvas.SetActive(false);
                CelebrationManager.celebrationFXManager.StopConfetti();
                CelebrationManager.celebrationFXManager.ClearConfetti();
                oldCardParent.CardBackCounterCardCounter.SetActive(false);
            }
            // Card i moves to the front and turns face up.
            cardButton.transform.SetAsLastSibling();
            cardParent.Card.gameObject.SetActive(true);

            // Position i+5 plays its leave animation, and position i+6 is hidden and returned to
            // the pool. ishow equals i-5 at this point, so at most the twelve positions i-5 to i+6
            // are bound at once, which matches the pool size.
            if (i + 5 <= pack.GetCardsCount() - 1) {
                Animator anim = ReserveCardButton(randomIndexes, i + 5).GetComponent<Animator>();
                anim.Rebind();
                anim.Play(anim_cardLeave);
            }

            if (i + 6 <= pack.GetCardsCount() - 1) {
                ReserveCardButton(randomIndexes, i + 6).SetActive(false);
                ReleaseCardButton(randomIndexes[i + 6]);
            }

            // Rarity chooses the reveal animation, the sound and the effects. Each rarity has a
            // separate sound for a card whose ownedCard reports IsJustReceived. Special uses the
            // Epic animation and particles with the Legendary sound. Legendary uses its own
            // fly-out particles. Any other rarity falls to the Common case.
            AudioClip sfx = null;
            cardButton.GetComponent<Animator>().Rebind();
            switch (card.entityData.cardRarity) {
                case CardRarityEnum.Rare:
                    cardButton.GetComponent<Animator>().Play(anim_cardReveal_Rare);
                    sfx = card.entityData.ownedCard != null && card.entityData.ownedCard.IsJustReceived() ? SoundManager.Instance.SoundBank.FlippedCardRareNew : SoundManager.Instance.SoundBank.FlippedCardRare;
                    cardParent.EdgeParticlesFlyOutRare.Play();
                    cardParent.GodRays.Play();
                    cardParent.CardHighlight.enabled = true;
                    break;
                case CardRarityEnum.Epic:
                    cardButton.GetComponent<Animator>().Play(anim_cardReveal_Epic);
                    sfx = card.entityData.ownedCard != null && card.entityData.ownedCard.IsJustReceived() ? SoundManager.Instance.SoundBank.FlippedCardEpicNew : SoundManager.Instance.SoundBank.FlippedCardEpic;
                    cardParent.EdgeParticlesParentEdgeParticles.Play();
                    cardParent.EdgeParticlesFlyOut.Play();
                    cardParent.GodRays.Play();
                    cardParent.CardHighlight.enabled = true;
                    cardParent.CardConfettiCanvas.SetActive(true);
                    CelebrationManager.celebrationFXManager.PlayConfetti();
                    break;
                case CardRarityEnum.Special:
                    cardButton.GetComponent<Animator>().Play(anim_cardReveal_Epic);
                    sfx = card.entityData.ownedCard != null && card.entityData.ownedCard.IsJustReceived() ? SoundManager.Instance.SoundBank.FlippedCardLegendaryNew : SoundManager.Instance.SoundBank.FlippedCardLegendary;
                    cardParent.EdgeParticlesParentEdgeParticles.Play();
                    cardParent.EdgeParticlesFlyOut.Play();
                    cardParent.GodRays.Play();
                    cardParent.CardHighlight.enabled = true;
                    cardParent.CardConfettiCanvas.SetActive(true);
                    CelebrationManager.celebrationFXManager.PlayConfetti();
                    break;
                case CardRarityEnum.Legendary:
                    cardButton.GetComponent<Animator>().Play(anim_cardReveal_Epic);
                    sfx = card.entityData.ownedCard != null && card.entityData.ownedCard.IsJustReceived() ? SoundManager.Instance.SoundBank.FlippedCardLegendaryNew : SoundManager.Instance.SoundBank.FlippedCardLegendary;
                    cardParent.EdgeParticlesParentEdgeParticles.Play();
                    cardParent.EdgeParticlesFlyOutLegendary.Play();
                    cardParent.GodRays.Play();
                    cardParent.CardHighlight.enabled = true;
                    cardParent.CardConfettiCanvas.SetActive(true);
                    CelebrationManager.celebrationFXManager.PlayConfetti();
                    break;
                case CardRarityEnum.Common:
                default:
                    cardButton.GetComponent<Animator>().Play(anim_cardReveal_Common);
                    sfx = card.entityData.ownedCard != null && card.entityData.ownedCard.IsJustReceived() ? SoundManager.Instance.SoundBank.FlippedCardCommonNew : SoundManager.Instance.SoundBank.FlippedCardCommon;
                    cardParent.GodRays.Play();
                    cardParent.CardHighlight.enabled = true;
                    break;
            }

            SoundManager.Instance.PlaySoundFX(sfx, 1f);

            // Started on this component rather than on CoroutineRunner, so UI_Skip's
            // StopAllCoroutines ends it.
            StartCoroutine(DelayRevealCard(card, cardButton));

            // Snaps the new back-of-stack card and card i to fan offset 0 at once.
            RefreshFan(randomIndexes, ishow - 1, 2);
            RefreshFan(randomIndexes, i - 1, 2);

            // Animates the rest: the stack, ishow to ishow+4, moves toward offsets 0 to 4, and
            // revealed cards i+1 to i+4 move toward offsets 1 to 4, while card i is left to its
            // Animator. Positions outside the pack are skipped.
            bool stackSettled = RefreshFan(randomIndexes, ishow - 1, 6, false);
            bool revealedSettled = RefreshFan(randomIndexes, i - 1, 6, false, true);
            waitForClickCallback = true;
            // Settling ends when both fans have settled or on a tap. A tap here leaves the flag
            // false, so the next pass's wait ends at once and the next card is revealed straight
            // away.
            while (waitForClickCallback && !(stackSettled && revealedSettled)) {
                yield return null;
                stackSettled = RefreshFan(randomIndexes, ishow - 1, 6, false);
                revealedSettled = RefreshFan(randomIndexes, i - 1, 6, false, true);
            }
            // Snaps any distance left after a tap cut the settling short.
            RefreshFan(randomIndexes, ishow - 1, 6, true);
            RefreshFan(randomIndexes, i - 1, 6, true);

            // ishow stops at -1 once no hidden card is left.
            if (ishow >= 0) {
                ishow--;
            }
        }

        // After the last reveal, one more tap ends the sequence. Half a second later, a
        // single-card pack closes and any larger pack goes to the recap.
        skipButton.gameObject.SetActive(false);
        waitForClickCallback = true;
        while (waitForClickCallback) {
            yield return null;
        }

        yield return new WaitForSeconds(0.5f);

        if (pack.GetCardsCount() <= 1) {
            UI_Close();
        } else {
            UI_Skip();
        }

        openPackCeremonyCoroutine = null;
        yield return null;
    }

    // This code contain card button self management
    private GameObject ReserveCardButton(List<int> randomIndexes, int randomIndex) {
        // Returns the pooled button bound to the pack card at randomIndexes[randomIndex], and
        // binds the first free slot if no slot holds that card. A new binding resets the button
        // completely and leaves it inactive for the caller to show. An existing binding is
        // returned untouched. A new binding needs at least one slot still at -1.
        int packCardIndex = randomIndexes[randomIndex];

        Card card = pack.GetCardsAt(packCardIndex);

        int cardButtonIndex = cardButtonsIndexes.IndexOf(packCardIndex);
        if (cardButtonIndex == -1) {
            cardButtonIndex = cardButtonsIndexes.IndexOf(-1);
            cardButtonsIndexes[cardButtonIndex] = packCardIndex;

            GameObject cardButton = cardButtonInstances[cardButtonIndex];

            CardParent cardParent = cardButton.GetComponent<CardParent>();
            OpeningCardUI openingCardUI = cardParent.openingCardUI;

            cardButton.SetActive(true);
            // A click on the card calls OpenPackCeremonyClickCallback, so tapping a card counts
            // like any other tap.
            openingCardUI.InitializeCardOpeningReward(card, OpenPackCeremonyClickCallback);

            cardButton.transform.SetParent(cardGroup.transform);
            // The displayed count starts at the copies owned before this pack. Owning 7 with
            // remainingAmount 3 starts at 4, and DelayRevealCard later counts up to 7. Without an
            // owned card the count starts at 0.
            float amountStart = 0f;
            float amountEnd = 0f;
            if (card.entityData.ownedCard != null) {
                amountEnd = card.entityData.ownedCard.amount;
                amountStart = amountEnd - card.remainingAmount;
            } else {
                amountStart = 0f;
                amountEnd = card.remainingAmount;
            }
            // The start value is truncated to an int before display.
            int amount = (int)amountStart;
            openingCardUI.RefreshCardAmount(amount, false);
            // Same spread as the initial pose, keyed by position. With 6 cards, position 3 gets
            // 15° and x -5.
            float rotationDelta = 30f / pack.GetCardsCount();
            float translatioOffset = 0f / pack.GetCardsCount();
            float translationDelta = -10f / pack.GetCardsCount();

            float rot = randomIndex * rotationDelta;

            // Rotation is set outright, and positions are reset to the prefab's before
            // translating, so reusing a button does not accumulate offsets from earlier bindings.
            Quaternion rotation = Quaternion.Euler(rot * Vector3.forward);
            cardParent.Card.localRotation = rotation;
            cardParent.CardBackSide.localRotation = rotation;
            cardParent.CardBackCounter.localRotation = rotation;
            cardParent.EdgeParticlesParent.localRotation = rotation;
            cardParent.EdgeParticlesFlyOut.transform.localRotation = rotation;
            cardParent.EdgeParticlesFlyOutRare.transform.localRotation = rotation;
            cardParent.EdgeParticlesFlyOutLegendary.transform.localRotation = rotation;

            CardParent r = cardPrefab.GetComponent<CardParent>();

            cardParent.Card.localPosition = r.Card.localPosition;
            cardParent.CardBackSide.localPosition = r.CardBackSide.localPosition;
            cardParent.CardBackCounter.localPosition = r.CardBackCounter.localPosition;
            cardParent.EdgeParticlesParent.localPosition = r.EdgeParticlesParent.localPosition;
            cardParent.EdgeParticlesFlyOut.transform.localPosition = r.EdgeParticlesFlyOut.transform.localPosition;
            cardParent.EdgeParticlesFlyOutRare.transform.localPosition = r.EdgeParticlesFlyOutRare.transform.localPosition;
            cardParent.EdgeParticlesFlyOutLegendary.transform.localPosition = r.EdgeParticlesFlyOutLegendary.transform.localPosition;

            float transx = randomIndex * translationDelta;
            float transy = randomIndex * translatioOffset;

            cardParent.Card.Translate(transx, transy, 0f);
            cardParent.CardBackSide.Translate(transx, transy, 0f);
            cardParent.CardBackCounter.Translate(transx, transy, 0f);
            cardParent.EdgeParticlesParent.Translate(transx, transy, 0f);
            cardParent.EdgeParticlesFlyOut.transform.Translate(transx, transy, 0f);
            cardParent.EdgeParticlesFlyOutRare.transform.Translate(transx, transy, 0f);
            cardParent.EdgeParticlesFlyOutLegendary.transform.Translate(transx, transy, 0f);

            cardParent.EdgeParticlesParentEdgeParticles.Stop();
            cardParent.EdgeParticlesFlyOut.Stop();
            cardParent.EdgeParticlesFlyOutRare.Stop();
            cardParent.EdgeParticlesFlyOutLegendary.Stop();
            cardParent.GodRays.Stop();
            cardParent.CardHighlight.enabled = false;

            cardParent.CardConfettiCanvas.SetActive(false);
            CelebrationManager.celebrationFXManager.StopConfetti();
            CelebrationManager.celebrationFXManager.ClearConfetti();

            cardParent.CardBadgeBadgeIcon.gameObject.SetActive(false);
            cardParent.CardBadgeBadgeText.gameObject.SetActive(false);

            // Leaves the button face down with the pack counter shown and the received counter,
            // mask and coin flag hidden. The counter sprite is copied back from the prefab because
            // ShowConvertedCoinsFlag may have replaced it with the coin sprite.
            cardButton.transform.localScale = Vector3.one;
            cardParent.Card.gameObject.SetActive(false);
            cardButton.SetActive(false);

            cardParent.CardBackCounterCardCounter.SetActive(true);
            cardParent.CardBackCounterCardCounterPackCounter.gameObject.SetActive(true);
            cardParent.CardBackCounterCardCounterPackCounterLabel.gameObject.SetActive(true);
            cardParent.CardBackCounterCardCounterCardCounterParent.SetActive(false);
            cardParent.CardBackCounterCardCounterBackImage.gameObject.SetActive(true);
            cardParent.CardMask.gameObject.SetActive(false);
            cardParent.ConvertedCoinsParent.SetActive(false);
            Text t = cardParent.CardBackCounterCardCounterCardCounter;
            t.gameObject.SetActive(true);
            t.alignment = TextAnchor.MiddleCenter;
            cardParent.CardBackCounterCardCounterCardCounterLabel.gameObject.SetActive(true);
            cardParent.CardBackCounterCardCounterCardCounterParent.GetComponent<Image>().sprite = cardPrefab.GetComponent<CardParent>().CardBackCounterCardCounterCardCounterParent.GetComponent<Image>().sprite;
            // Clears any convert-to-coins display left from an earlier binding.
            openingCardUI.FinishConvertToCoins();


            return cardButton;
        }
        GameObject cardButtonWaiting = cardButtonInstances[cardButtonIndex];

        return cardButtonWaiting;
    }

    /// <summary>
    /// Frees the slot bound to a pack card index. A negative index or a card with no slot is
    /// ignored.
    /// </summary>
    private void ReleaseCardButton(int index) {
        if (index >= 0) {
            int cardButtonIndex = cardButtonsIndexes.IndexOf(index);
            if (cardButtonIndex != -1) {
                cardButtonInstances[cardButtonIndex].SetActive(false);
                cardButtonsIndexes[cardButtonIndex] = -1;
            }
        }
    }

    /// <summary>
    /// Frees every bound slot and hides its instance. Used before each recap page is built.
    /// </summary>
    private void ReleaseAllCardButton() {
        for (int i = 0, iMax = cardButtonsIndexes.Count; i < iMax; i++) {
            if (cardButtonsIndexes[i] != -1) {
                cardButtonInstances[i].SetActive(false);
                cardButtonsIndexes[i] = -1;
            }
        }
    }

    /// <summary>
    /// Poses positions ishow+1 to ishow+n-1 at fan offsets 0, 1, 2 and so on. Each offset adds 5°
    /// of rotation and -1.667 on x, so offset 4 is 20° and x -6.67. With direct the pose is set at
    /// once. Otherwise each call moves at most 20° and 10 units per second toward the target and
    /// returns false while any card is more than 0.1 away. withoutFirst leaves offset 0 alone.
    /// </summary>
    private bool RefreshFan(List<int> randomIndexes, int ishow, int n = 6, bool direct = true, bool withoutFirst = false) {
        bool finish = true;
        // The bounds are part of the loop condition, so a negative starting position or reaching
        // the pack count ends the loop instead of skipping ahead.
        for (int i = ishow + 1, offset = 0; i >= 0 && i < pack.GetCardsCount() && i < ishow+n; i++, offset++) {
            if (withoutFirst && offset == 0) continue;

            GameObject cardButton = ReserveCardButton(randomIndexes, i);
            CardParent cardParent = cardButton.GetComponent<CardParent>();

            float rot = offset * 5.0f;
            Quaternion rotation = Quaternion.Euler(Vector3.forward * rot);
            if (!direct) {
                // Only the Card transform's rotation is read, and every part receives the result,
                // so all parts stay aligned with the card.
                Quaternion current = Quaternion.RotateTowards(cardParent.Card.localRotation, rotation, 20.0f * Time.deltaTime);
                if (Quaternion.Angle(current, rotation) > 0.1f) {
                    finish = false;
                }
                rotation = current;
            }
            cardParent.Card.localRotation = rotation;
            cardParent.CardBackSide.localRotation = rotation;
            cardParent.CardBackCounter.localRotation = rotation;
            cardParent.EdgeParticlesParent.localRotation = rotation;
            cardParent.EdgeParticlesFlyOut.transform.localRotation = rotation;
            cardParent.EdgeParticlesFlyOutRare.transform.localRotation = rotation;
            cardParent.EdgeParticlesFlyOutLegendary.transform.localRotation = rotation;

            float transx = offset * -1.66666666f;
            float transy = offset * 0.0f;
            Vector3 trans = new Vector3(transx, transy, 0);
            if (!direct) {
                // Likewise, only the Card transform's position drives the move. At 10 units per
                // second, offset 4 needs about 0.67 s to travel 6.67 units.
                Vector3 current = Vector3.MoveTowards(cardParent.Card.localPosition, trans, 10.0f * Time.deltaTime);
                if (Vector3.Distance(current, trans) > 0.1f) {
                    finish = false;
                }
                trans = current;
            }

            cardParent.Card.localPosition = trans;
            cardParent.CardBackSide.localPosition = trans;
            cardParent.CardBackCounter.localPosition = trans;
            cardParent.EdgeParticlesParent.localPosition = trans;
            cardParent.EdgeParticlesFlyOut.transform.localPosition = trans;
            cardParent.EdgeParticlesFlyOutRare.transform.localPosition = trans;
            cardParent.EdgeParticlesFlyOutLegendary.transform.localPosition = trans;
        }
        return finish;
    }

    /// <summary>
    /// Finishes a reveal over time. After 0.3 s the back counter switches from the pack count to
    /// the received count, for example "x3" with its singular or plural label, or hides when
    /// nothing was received. The coin flag is applied next. After another 0.25 s the mask hides and
    /// the owned count climbs.
    /// </summary>
    private IEnumerator DelayRevealCard(Card card, GameObject cardButton) {
        yield return new WaitForSeconds(0.3f);

        Localization loc = Localization.Instance;
        CardParent cardParent = cardButton.GetComponent<CardParent>();
        OpeningCardUI openingCardUI = cardParent.openingCardUI;

        cardParent.CardBadgeBadgeIcon.gameObject.SetActive(true);
        cardParent.CardBadgeBadgeText.gameObject.SetActive(true);
        cardParent.CardBackCounterCardCounter.SetActive(true);
        cardParent.CardBackCounterCardCounterPackCounter.gameObject.SetActive(false);
        cardParent.CardBackCounterCardCounterPackCounterLabel.gameObject.SetActive(false);
        if (card.remainingAmount > 0) {
            cardParent.CardBackCounterCardCounterCardCounterParent.SetActive(true);
            cardParent.CardBackCounterCardCounterCardCounter.text = string_x + card.remainingAmount;
            cardParent.CardBackCounterCardCounterCardCounterLabel.text = loc.GetLocalizedString(card.remainingAmount == 1 ? view__card_pack__text__received_singular : view__card_pack__text__received_plural);
        } else {
            cardParent.CardBackCounterCardCounterCardCounterParent.SetActive(false);
        }
        cardParent.CardBackCounterCardCounterBackImage.gameObject.SetActive(false);

        ShowConvertedCoinsFlag(card, cardButton, cardParent);

        yield return new WaitForSeconds(0.25f);

        cardParent.CardMask.gameObject.SetActive(false);
        {
            // Counts from the pre-pack amount to the current one over 0.9 s, or in 0.01 s when
            // nothing was received. Mathf.Lerp clamps its factor, so the last frame shows exactly
            // the end value. Counting from 4 to 7 shows 5.5 at 0.45 s.
            float totalTime = 0.9f;
            if (card.remainingAmount <= 0) {
                totalTime = 0.01f;
            }
            float timeElapsed = 0;
            float amountStart = 0f;
            float amountEnd = 0f;
            if (card.entityData.ownedCard != null) {
                amountEnd = card.entityData.ownedCard.amount;
                amountStart = amountEnd - card.remainingAmount;
            } else {
                amountStart = 0f;
                amountEnd = card.remainingAmount;
            }
            while (timeElapsed < totalTime) {
                timeElapsed += Time.deltaTime;
                float cardAmountvalue = Mathf.Lerp(amountStart, amountEnd, timeElapsed/totalTime);
                openingCardUI.RefreshCardAmount(cardAmountvalue, true);
                yield return null;
            }
        }
        // Then the coin figure counts from 0 up to convertedCoins over another 0.9 s.
        if (card.convertedCoins > 0) {
            openingCardUI.StartConvertToCoins();

            float totalTime = 0.9f;
            float timeElapsed = 0;
            float coinsStart = 0f;
            float coinsEnd = card.convertedCoins;
            while (timeElapsed < totalTime) {
                timeElapsed += Time.deltaTime;
                float coins = Mathf.Lerp(coinsStart, coinsEnd, timeElapsed / totalTime);
                openingCardUI.RefreshConvertToCoins(coins);
                yield return null;
            }
        }
        yield return null;
    }

    /// <summary>
    /// Click callback handed to each card in ReserveCardButton. It releases the current tap wait.
    /// </summary>
    public void OpenPackCeremonyClickCallback() {
        waitForClickCallback = false;
    }

    /// <summary>
    /// The touch position is ignored; any touch end counts as a tap.
    /// </summary>
    private void OnSingleTouchEndedHandler(Vector2 currentPosition) {
        waitForClickCallback = false;
    }

    /// <summary>
    /// Stops DelayRevealCard and any page slide running on this component, and stops the reveal on
    /// CoroutineRunner. The recap then starts one frame later. The ceremony also calls this method
    /// itself after the final tap for packs of more than one card.
    /// </summary>
    public void UI_Skip() {
        StopAllCoroutines();
        if (openPackCeremonyCoroutine != null) {
            CoroutineRunner.StopCoroutine(openPackCeremonyCoroutine);
            openPackCeremonyCoroutine = null;
        }
        StartCoroutine(DelaySkip());
    }

    /// <summary>
    /// Plays the upgrade sound, swaps skip for OK, shakes the camera slightly, and orders the cards
    /// for the recap.
    /// </summary>
    private IEnumerator DelaySkip() {
        yield return null;
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CardUpgrade, 1f);
        textParent.SetActive(false);
        skipButton.gameObject.SetActive(false);
        okButton.gameObject.SetActive(true);

        Animator cameraAnimator = Camera.main.GetComponent<Animator>();
        cameraAnimator.Rebind();
        cameraAnimator.Play(anim_CameraShake_Small);

        // Buckets cards so the recap lists Common, Rare, Epic, Legendary and Special in that
        // order, keeping pack order within each bucket. A card with any other rarity is not added.
        // sortedIndexes is appended to here and is never cleared.
        List<int> sortedIndexesCommon = new List<int>();
        List<int> sortedIndexesRare = new List<int>();
        List<int> sortedIndexesEpic = new List<int>();
        List<int> sortedIndexesLegendary = new List<int>();
        List<int> sortedIndexesSpecial = new List<int>();
        for (int i = 0, count = pack.GetCardsCount(); i < count; i++) {
            Card card = pack.GetCardsAt(i);
            if (card.entityData.cardRarity == CardRarityEnum.Common) {
                sortedIndexesCommon.Add(i);
                continue;
            }
            if (card.entityData.cardRarity == CardRarityEnum.Rare) {
                sortedIndexesRare.Add(i);
                continue;
            }
            if (card.entityData.cardRarity == CardRarityEnum.Epic) {
                sortedIndexesEpic.Add(i);
                continue;
            }
            if (card.entityData.cardRarity == CardRarityEnum.Legendary) {
                sortedIndexesLegendary.Add(i);
                continue;
            }
            if (card.entityData.cardRarity == CardRarityEnum.Special) {
                sortedIndexesSpecial.Add(i);
                continue;
            }
        }
        sortedIndexes.AddRange(sortedIndexesCommon);
        sortedIndexes.AddRange(sortedIndexesRare);
        sortedIndexes.AddRange(sortedIndexesEpic);
        sortedIndexes.AddRange(sortedIndexesLegendary);
        sortedIndexes.AddRange(sortedIndexesSpecial);

        StartCoroutine(ShowRecapList(RecapListState.init));
    }

    private enum RecapListState {
        init,
        previous,
        next
    }

    /// <summary>
    /// Builds one recap page of up to eight tiles. For a page turn it first slides the current page
    /// out, then rebuilds the tiles and slides the new page in from the other side.
    /// </summary>
    private IEnumerator ShowRecapList(RecapListState recapListState) {
        if (recapListState == RecapListState.init) {
            initialListPos = coinsParent.parent.GetComponent<RectTransform>().anchoredPosition;
        }
        // The coin tile counts as a tile when the pack converted any coins. Thirteen cards plus
        // coins make 14 tiles, which gives 2 pages.
        int totalCard = pack.GetCardsCount() + ((pack.totalConvertedCoins > 0 ? 1 : 0));
        int maxPage = Mathf.CeilToInt(totalCard / 8.0f);
        // A page outside the range is clamped back. For a page turn the method then stops without
        // sliding, so pressing an arrow past the end has no visible effect.
        if (page >= maxPage) {
            page = maxPage - 1;
            if (recapListState != RecapListState.init) yield break;
        }
        if (page < 0) {
            page = 0;
            if (recapListState != RecapListState.init) yield break;
        }
        if (recapListState != RecapListState.init) {
            bool soundPlayed = false;
            if (SoundManager.Instance.IsSoundFXPlaying(SoundManager.Instance.SoundBank.ListScroll)) {
                soundPlayed = true;
            }
            // The container's drag offset is reset and carried over into cardList, so the slide
            // continues from where the drag left the page.
            Vector2 lastPos = coinsParent.parent.GetComponent<RectTransform>().anchoredPosition;
            coinsParent.parent.GetComponent<RectTransform>().anchoredPosition = initialListPos;
            Vector2 pos = cardList.anchoredPosition;
            pos.x = lastPos.x - initialListPos.x;
            cardList.anchoredPosition = pos;
            float width = cardList.GetWidth();
            // Speed grows with distance: at x 0 it is 18 units per second, and at x -50 it is
            // 51·18 = 918, capped at 1800. The page leaves by sliding out to two widths of
            // cardList.
            if (recapListState == RecapListState.next) {
                while(pos.x > -2 * width) {
                    pos.x -= Mathf.Min(100, Mathf.Abs(pos.x) + 1) * 18 * Time.deltaTime;
                    if (pos.x < -2 * width) {
                        pos.x = -2 * width;
                    }
                    cardList.anchoredPosition = pos;
                    yield return null;
                    // The scroll sound starts at most once per slide, and only when it was not
                    // already playing and IsSoundFXPlaying reports nothing playing.
                    if (!soundPlayed && !SoundManager.Instance.IsSoundFXPlaying()) {
                        soundPlayed = true;
                        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.ListScroll, 1f);
                    }
                }
                pos.x = -2 * width;
                cardList.anchoredPosition = pos;
            } else if (recapListState == RecapListState.previous) {
                while (pos.x < 2 * width) {
                    pos.x += Mathf.Min(100, Mathf.Abs(pos.x) + 1) * 18 * Time.deltaTime;
                    if (pos.x > 2 * width) {
                        pos.x = 2 * width;
                    }
                    cardList.anchoredPosition = pos;
                    yield return null;
                    if (!soundPlayed && !SoundManager.Instance.IsSoundFXPlaying()) {
                        soundPlayed = true;
                        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.ListScroll, 1f);
                    }
                }
                pos.x = 2 * width;
                cardList.anchoredPosition = pos;
            }
        }
        drag.SetActive(true);

        // Arrows show only where a neighbouring page exists.
        previousButton.gameObject.SetActive(page > 0);
        nextButton.gameObject.SetActive(page < maxPage - 1);
        coinsParent.gameObject.SetActive(false);

        ReleaseAllCardButton();

        Localization loc = Localization.Instance;


        // i is the tile index across all pages, so page p covers tiles 8p to 8p+7.
        int i = page * 8;
        int starti = i;

        int totalCardToDraw = Mathf.Min(i + 8, totalCard);

        // The coin tile takes tile 0, and only on the first page.
        if (page == 0 && pack.totalConvertedCoins > 0) {
            coinsText.text = loc.StringFormatGameCurrency(pack.totalConvertedCoins);
            coinsParent.gameObject.SetActive(true);
            coinsParent.localScale = Vector3.one * coinsParentLocalScale;
            RectTransform r = coinsParent.GetComponent<RectTransform>();
            coinsCard.localPosition = Vector3.zero;
            coinsCard.anchoredPosition = Vector3.zero;

            RecapCardsPositionning(i, totalCardToDraw - starti, r);

            ++i;
        }

        // j indexes sortedIndexes. With a coin tile, card indexes lag the tile index by one: page
        // 1 starts at tile 8 but at card 7.
        for (int j = Mathf.Max(0, starti - ((pack.totalConvertedCoins > 0 ? 1 : 0))); i < totalCardToDraw && j < sortedIndexes.Count; i++, j++) {
            Card card = pack.GetCardsAt(sortedIndexes[j]);

            // The button is bound through sortedIndexes, so the binding follows recap order. The
            // fan pose that ReserveCardButton applies is overwritten below.
            GameObject o = ReserveCardButton(sortedIndexes, j);
            RectTransform r = o.GetComponent<RectTransform>();
            CardParent cardParent = o.GetComponent<CardParent>();
            OpeningCardUI openingCardUI = cardParent.openingCardUI;
            o.SetActive(true);
            cardParent.Card.gameObject.SetActive(true);
            cardParent.Card.localRotation = Quaternion.identity;
            cardParent.CardBackSide.localRotation = Quaternion.identity;
            cardParent.CardBackCounter.localRotation = Quaternion.identity;
            cardParent.EdgeParticlesParent.localRotation = Quaternion.identity;
            cardParent.EdgeParticlesFlyOut.transform.localRotation = Quaternion.identity;
            cardParent.EdgeParticlesFlyOutRare.transform.localRotation = Quaternion.identity;
            cardParent.EdgeParticlesFlyOutLegendary.transform.localRotation = Quaternion.identity;

            CardParent prefabCardParent = cardPrefab.GetComponent<CardParent>();
            cardParent.Card.localPosition = prefabCardParent.Card.localPosition;
            cardParent.CardBackSide.localPosition = prefabCardParent.CardBackSide.localPosition;
            cardParent.CardBackCounter.localPosition = prefabCardParent.CardBackCounter.localPosition;
            cardParent.EdgeParticlesParent.localPosition = prefabCardParent.EdgeParticlesParent.localPosition;
            cardParent.EdgeParticlesFlyOut.transform.localPosition = prefabCardParent.EdgeParticlesFlyOut.transform.localPosition;
            cardParent.EdgeParticlesFlyOutRare.transform.localPosition = prefabCardParent.EdgeParticlesFlyOutRare.transform.localPosition;
            cardParent.EdgeParticlesFlyOutLegendary.transform.localPosition = prefabCardParent.EdgeParticlesFlyOutLegendary.transform.localPosition;
            // The back pieces are reparented under the card face so they move and scale with it in
            // the grid.
            cardParent.CardBackCounter.SetParent(cardParent.Card);
            cardParent.CardBackCounter.localScale = Vector3.one;
            cardParent.CardBackSide.SetParent(cardParent.Card);
            cardParent.CardBackSide.SetAsLastSibling();

            // The Animator is disabled so its reveal states do not override the recap pose.
            Animator animator = o.GetComponent<Animator>();
            if (animator) {
                animator.enabled = false;
            }

            o.transform.SetParent(coinsParent.transform.parent);
            o.transform.localScale = Vector3.one * coinsParentLocalScale;
            o.transform.localRotation = Quaternion.identity;

            Transform t = cardParent.Trail;
            if (t) {
                t.gameObject.SetActive(false);
            }
            t = cardParent.EdgeParticlesParent;
            if (t) {
                t.gameObject.SetActive(false);
            }
            t = cardParent.EdgeParticlesFlyOut.transform;
            if (t) {
                t.gameObject.SetActive(false);
            }
            t = cardParent.GodRays.transform;
            if (t) {
                t.gameObject.SetActive(false);
            }
            t = cardParent.EdgeParticlesFlyOutRare.transform;
            if (t) {
                t.gameObject.SetActive(false);
            }
            t = cardParent.EdgeParticlesFlyOutLegendary.transform;
            if (t) {
                t.gameObject.SetActive(false);
            }
            t = cardParent.CardHighlight.transform;
            if (t) {
                t.gameObject.SetActive(false);
            }
            t = cardParent.CardGlowReveal;
            if (t) {
                t.gameObject.SetActive(false);
            }
            t = cardParent.CardConfettiCanvas.transform;
            if (t) {
                t.gameObject.SetActive(false);
            }
            // Confetti is stopped and cleared after each card because the celebration manager is
            // shared.
            t = cardParent.CardConfettiCanvas.transform;
            if (t) {
                t.gameObject.SetActive(false);
            }
            CelebrationManager.celebrationFXManager.StopConfetti();
            CelebrationManager.celebrationFXManager.ClearConfetti();

            t = cardParent.Card;
            if (t) {
                t.localRotation = Quaternion.identity;
                t.localPosition = Vector3.zero;
                t.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
            }

            cardParent.CardBadgeBadgeIcon.gameObject.SetActive(true);
            cardParent.CardBadgeBadgeText.gameObject.SetActive(true);
            cardParent.CardBackCounterCardCounter.SetActive(true);
            cardParent.CardBackCounterCardCounterPackCounter.gameObject.SetActive(false);
            cardParent.CardBackCounterCardCounterPackCounterLabel.gameObject.SetActive(false);
            if (card.remainingAmount > 0) {
                cardParent.CardBackCounterCardCounterCardCounterParent.SetActive(true);
                cardParent.CardBackCounterCardCounterCardCounter.text = string_x + card.remainingAmount;
                cardParent.CardBackCounterCardCounterCardCounterLabel.text = loc.GetLocalizedString(card.remainingAmount == 1 ? view__card_pack__text__received_singular : view__card_pack__text__received_plural);
            } else {
                cardParent.CardBackCounterCardCounterCardCounterParent.SetActive(false);
            }
            cardParent.CardBackCounterCardCounterBackImage.gameObject.SetActive(false);
            cardParent.CardMask.gameObject.SetActive(false);

            openingCardUI.FinishConvertToCoins();

            // The recap shows the final owned count directly, with no count-up.
            float amount = 0f;
            if (card.entityData.ownedCard != null) {
                amount = card.entityData.ownedCard.amount;
            } else {
                amount = card.remainingAmount;

            }
            openingCardUI.RefreshCardAmount(amount, false);
            ShowConvertedCoinsFlag(card, o, cardParent);

            // Shown for a card with converted coins while neither tutorial sequence 31 nor 32 is
            // complete. Bloom is turned off, the OK button is hidden until UI_CloseTutorialBubble
            // runs, and the arrow is placed on the coin tile's first child, 24.5 units below it.
            if (card.convertedCoins > 0 && !TutorialManager.Instance.IsSequenceCompleted(31)
                && !TutorialManager.Instance.IsSequenceCompleted(32) && tutorialBubble != null) {
                tutorialBubble.SetActive(true);
                if (tutorialArrowTransform != null && coinsParent != null) {
                    BloomOptimized cameraBloomEffect = Camera.main.GetComponent<BloomOptimized>();
                    if (cameraBloomEffect != null) {
                        cameraBloomEffect.enabled = false;
                    }

                    okButton.gameObject.SetActive(false);
                    Transform card2 = coinsParent.GetChild(0);
                    tutorialArrowTransform.SetParent(card2, false);
                    tutorialArrowTransform.position = card2.position;
                    tutorialArrowTransform.position += new Vector3(0, -24.5f, 0);
                }
            }

            // Passes the tile's place within the page, so the coin tile and the cards share one
            // grid.
            RecapCardsPositionning(i - starti, totalCardToDraw - starti, r);
        }

        // For a page turn, x is negated so the new page enters from the opposite side. It
        // overshoots 10 units past center, rebounds to 1 unit on the far side, and settles at 0.
        popAnim.enabled = recapListState == RecapListState.init;
        if (recapListState != RecapListState.init) {
            Vector2 pos = cardList.anchoredPosition;
            pos.x *= -1;
            cardList.anchoredPosition = pos;
            float distance = 10;
            if (recapListState == RecapListState.next) {
                while (pos.x > -distance) {
                    pos.x -= Mathf.Min(100, Mathf.Abs(pos.x + distance) + 3 + 1) * 18 * Time.deltaTime;
                    if (pos.x < -distance) {
                        pos.x = -distance;
                    }
                    cardList.anchoredPosition = pos;
                    yield return null;
                }
                while (pos.x < 1) {
                    pos.x += Mathf.Min(100, Mathf.Abs(pos.x - 1) + 2) * 18 * Time.deltaTime;
                    if (pos.x > 1) {
                        pos.x = 1;
                    }
                    cardList.anchoredPosition = pos;
                    yield return null;
                }
                while (pos.x > 0) {
                    pos.x -= Mathf.Min(100, Mathf.Abs(pos.x) + 1) * 18 * Time.deltaTime;
                    if (pos.x < 0) {
                        pos.x = 0;
                    }
                    cardList.anchoredPosition = pos;
                    yield return null;
                }
            } else if (recapListState == RecapListState.previous) {
                while (pos.x < distance) {
                    pos.x += Mathf.Min(100, Mathf.Abs(pos.x - distance) + 3 + 1) * 18 * Time.deltaTime;
                    if (pos.x > distance) {
                        pos.x = distance;
                    }
                    cardList.anchoredPosition = pos;
                    yield return null;
                }
                while (pos.x > -1) {
                    pos.x -= Mathf.Min(100, Mathf.Abs(pos.x + 1) + 2) * 18 * Time.deltaTime;
                    if (pos.x < -1) {
                        pos.x = -1;
                    }
                    cardList.anchoredPosition = pos;
                    yield return null;
                }
                while (pos.x < 0) {
                    pos.x += Mathf.Min(100, Mathf.Abs(pos.x) + 1) * 18 * Time.deltaTime;
                    if (pos.x > 0) {
                        pos.x = 0;
                    }
                    cardList.anchoredPosition = pos;
                    yield return null;
                }
            }
            pos.x = 0;
            cardList.anchoredPosition = pos;
        }
    }


    /// <summary>
    /// Marks step 1 of sequences 31 and 32 and both sequences as finished, saves the tutorial, and
    /// restores the bloom and the OK button that the bubble had changed.
    /// </summary>
    public void UI_CloseTutorialBubble() {
        TutorialManager.Instance.finishedTutorialSeqStep.Add(new KeyValuePair<int, int>(31, 1));
        TutorialManager.Instance.finishedTutorialSeqStep.Add(new KeyValuePair<int, int>(32, 1));
        TutorialManager.Instance.finishedTutorialSeq.Add(31);
        TutorialManager.Instance.finishedTutorialSeq.Add(32);
        TutorialManager.Instance.SaveTutorial();

        BloomOptimized cameraBloomEffect = Camera.main.GetComponent<BloomOptimized>();
        if (cameraBloomEffect != null) {
            cameraBloomEffect.enabled = true;
        }
        okButton.gameObject.SetActive(true);
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.ButtonClick, 1f);
        tutorialBubble.SetActive(false);
        tutorialArrowTransform.SetParent(null);
    }

    /// <summary>
    /// Converted copies equal amount minus remainingAmount, so 5 received with 2 kept shows 3. When
    /// the received counter is hidden because no copy was kept, that counter slot shows the coin
    /// message on the coin sprite. Otherwise the separate coin flag shows it.
    /// </summary>
    private void ShowConvertedCoinsFlag(Card card, GameObject cardButton, CardParent cardParent) {
        if (card.convertedCoins > 0) {
            Localization loc = Localization.Instance;
            if (!cardParent.CardBackCounterCardCounterCardCounterParent.activeSelf) {
                cardParent.ConvertedCoinsParent.SetActive(false);
                cardParent.CardBackCounterCardCounterCardCounterParent.SetActive(true);
                Text t = cardParent.CardBackCounterCardCounterCardCounter;
                t.gameObject.SetActive(true);
                t.text = string.Format(loc.GetLocalizedString(view__pack_opening__card_to_gold), card.amount - card.remainingAmount);
                t.alignment = TextAnchor.MiddleCenter;
                cardParent.CardBackCounterCardCounterCardCounterLabel.gameObject.SetActive(false);
                cardParent.CardBackCounterCardCounterCardCounterParent.GetComponent<Image>().sprite = cardParent.ConvertedCoinsParent.GetComponent<Image>().sprite;

            } else {
                cardParent.ConvertedCoinsParent.SetActive(true);
                cardParent.ConvertedCoins.text = string.Format(loc.GetLocalizedString(view__pack_opening__card_to_gold), card.amount - card.remainingAmount);
            }
        }
    }


    /// <summary>
    /// Places tile i of a page holding totalCard tiles in a grid with up to 2 rows and 4 columns.
    /// The grid is filled column by column: column i/row and row i%row, with columns 48 apart
    /// starting at x 43 and rows 71 apart starting at y -33. A full page of 8 needs no centering,
    /// so its columns sit at x 43 to 187, around a center of 115.
    /// </summary>
    private void RecapCardsPositionning(int i, int totalCard, RectTransform r) {
        r.transform.localPosition = Vector3.zero;
        float offset = -33f;
        int row = 2;
        float cardEmpty = 0;
        // Partial pages are centered by shifting 24, half a column, for each missing column. A
        // page of 3 or fewer tiles uses a single row, lowered by 35.5. Three tiles shift by 24 and
        // sit at x 67, 115 and 163.
        if (totalCard < 8) {
            if (totalCard <= 3) {
                row = 1;
                offset -= 35.5f;
            }
            if (row == 1) {
                cardEmpty = 24 * (4 - totalCard);
            } else {
                // Even tiles are in the top row and odd tiles in the bottom row, and each row is
                // centered on its own column count. Five tiles give a top row of 3 columns shifted
                // by 24, at x 67, 115 and 163, and a bottom row of 2 shifted by 48, at x 91 and
                // 139, so both rows center on 115.
                if (i % 2 == 0) {
                    int colum;
                    if ((totalCard - 1) % row == 0) {
                        colum = Mathf.FloorToInt((totalCard - 1) / (float)row) + 1;
                    } else {
                        colum = Mathf.FloorToInt((totalCard - 2) / (float)row) + 1;
                    }
                    cardEmpty = 24 * (4 - colum);
                } else {
                    int colum;
                    if ((totalCard - 1) % row == 0) {
                        colum = Mathf.FloorToInt((totalCard - 2) / (float)row) + 1;
                    } else {
                        colum = Mathf.FloorToInt((totalCard - 1) / (float)row) + 1;
                    }
                    cardEmpty = 24 * (4 - colum);
                }
            }
        }
        r.anchoredPosition = new Vector2(Mathf.Floor(i / (float)row) * 48 + cardEmpty + 43, (-(i % row)) * 71 + offset);
    }

    /// <summary>
    /// Tears down the ceremony and returns to the park. The experiment ends before the guards, so
    /// it is ended even when the rest is skipped.
    /// </summary>
    public void UI_Close() {
        QualitySettings.Instance.EndExperiment();
        // A Unity object that has already been destroyed compares equal to null, so this catches a
        // call made after the view is gone.
        if (this == null) {
            return;
        }
        if (!transform.root.gameObject.activeSelf) {
            return;
        }
        if (closed) {
            return;
        }
        // Set before any teardown step, so a second call cannot run the teardown again.
        closed = true;

        // Closing the bubble this way also saves the tutorial steps and restores the bloom.
        if (tutorialBubble != null && tutorialBubble.activeSelf) {
            UI_CloseTutorialBubble();
        }

        textParent.SetActive(true);
        skipButton.gameObject.SetActive(true);
        okButton.gameObject.SetActive(false);
        for (int i = cardButtonInstances.Count - 1; i >= 0; i--) {
            GameObject.Destroy(cardButtonInstances[i]);
        }
        cardButtonInstances = null;
        // The ceremony scene is removed immediately, while Destroy on this object takes effect
        // later in the frame, so the rest of this method can still use transform and the fields.
        DestroyImmediate(cardOpening);
        cardOpening = null;
        GameObject.Destroy(gameObject);
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuClose, 1f);
        transform.root.gameObject.SetActive(false);

        MemoryCleaner.CleanMemory();
        ParkManager.currentPark.GoToPark();
        ViewManager.Instance.UpdateView((int)ViewEnum.ParkEntitySelectionView, ParkEntitySelectionView.SelectionViewUpdateType.RefreshSelectionList);

        // The queue head is removed only when it is this pack.
        if (MainHUDView.triggerOpenPackCeremony.Count > 0) {
            if (MainHUDView.triggerOpenPackCeremony.Peek() == pack) {
                MainHUDView.triggerOpenPackCeremony.Dequeue();
            }
        }

        MainHUDView.triggerOpenPackCeremonyLock = false;
        // The end-of-opening events and tutorial checks run only when no chained pack follows.
        // Each receive check runs only when the pack holds the matching card.
        if (!chain || MainHUDView.triggerOpenPackCeremony.Count == 0) {
            EventSystem.Dispatch<UIEvent>(UIEvent.OpenPackEnded, null);
            EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, FinishOpenPack);
            TutorialView.CheckCanUpgradeMerryGoRound();

            if (pack.GetCardById(Utilities_Maintenance) != null) {
                TutorialView.CheckReceiveMechaBooth();
            }
            if (pack.GetCardById(Utilities_Information) != null) {
                TutorialView.CheckReceiveInfoBooth();
            }
            if (pack.GetCardById(Utilities_Janitor) != null) {
                TutorialView.CheckReceiveJanitorBooth();
            }
            if (pack.GetCardById(Utilities_PhotoBooth) != null) {
                TutorialView.CheckReceivePhotoBooth();
            }
            if (pack.GetCardById(Utilities_Entertainer_Panda) != null) {
                TutorialView.CheckReceiveEntertainerBooth();
            }
            if (pack.GetCardById(Utilities_Collector) != null) {
                TutorialView.CheckReceiveCollector();
            }
            if (ViewManager.Instance.IsActiveView((int)ViewEnum.TrophyView) && pack.identificationName == PackAchievementTrophyName) {
                EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, ClaimTrophy);
                TutorialView.CheckOnEnoughTicket();
            }
            TutorialView.CheckReceiveColor(pack);
            TutorialView.CheckLevelUpForCoaster();

            if (reopenMissionBubbleWhenNoTuto) {
                // Started on CoroutineRunner because this object is being destroyed.
                CoroutineRunner.RunCoroutine(ReopenMissionBubbleAfter(pack.identificationName));
            }
        }
        // Cleared only after the checks above have read it.
        pack = null;
        CardInventory.ceremonyLock = false;
        // Chaining opens the next queued pack through CardInventory, which leaves the pack at the
        // head of the queue.
        if (chain) {
            if (MainHUDView.triggerOpenPackCeremony.Count > 0) {
                CardInventory.Instance.StartOpenPackCeremony(MainHUDView.triggerOpenPackCeremony.Peek(), chain);
            }
        }
    }

    /// <summary>
    /// Reopens the mission bubble only when the player has not touched anything. It waits at least
    /// 0.1 s and until EventSystem has finished processing events, checks one more frame, and gives
    /// up if input appears or a tutorial is running or allowed to start.
    /// </summary>
    private IEnumerator ReopenMissionBubbleAfter(string packIdentificationName) {
        bool haveInput = false;
        float startTime = Time.time;
        while (!haveInput && (Time.time < startTime + 0.1f || EventSystem.IsProcessingEvents())) {
            yield return null;

            bool mouseInput = InputSystem.HaveInput();
            if (mouseInput) {
                haveInput = true;
            }
        }

        if (!haveInput && !TutorialManager.Instance.IsInSequence && !EventSystem.IsProcessingEvents() && PlayerNotificationPopupManager.Instance.CanStartTuto()) {
            yield return null;
            bool mouseInput = InputSystem.HaveInput();
            if (mouseInput) {
                haveInput = true;
            }
            if (!haveInput && !TutorialManager.Instance.IsInSequence && !EventSystem.IsProcessingEvents() && PlayerNotificationPopupManager.Instance.CanStartTuto()) {
                // Passes 1 for a pack whose name contains Pack_Reward_CoasterSpecial, 2 for one
                // containing Pack_Seasonal_Reward, and 0 otherwise. The first match wins.
                int specialMission = 0;
                if (packIdentificationName.Contains(Pack_Reward_CoasterSpecial)) {
                    specialMission = 1;
                } else if (packIdentificationName.Contains(Pack_Seasonal_Reward)) {
                    specialMission = 2;
                }
                MissionBubble.OpenMissionViewBubble(specialMission);
            }
        }
    }

    /// <summary>
    /// The page index changes first, and ShowRecapList clamps it or ignores a page turn that goes
    /// out of range.
    /// </summary>
    public void UI_Previous() {
        page--;
        StartCoroutine(ShowRecapList(RecapListState.previous));
    }

    public void UI_Next() {
        page++;
        StartCoroutine(ShowRecapList(RecapListState.next));
    }

    /// <summary>
    /// A swipe of at least 50 pixels left of the press point turns to the next page, and one of at
    /// least 50 pixels right turns to the previous page. Shorter movements change nothing.
    /// </summary>
    public void OnPointerUp(BaseEventData data) {
        PointerEventData d = (PointerEventData)data;
        if (d.position.x <= (d.pressPosition.x - 50)) {
            UI_Next();
        } else if (d.position.x >= (d.pressPosition.x + 50)) {
            UI_Previous();
        }
    }

    /// <summary>
    /// The drag events are forwarded to the ScrollRect by message, so the recap scrolls with the
    /// finger while OnPointerUp handles the page change.
    /// </summary>
    public void OnBeginDrag(BaseEventData data) {
        scroll.SendMessage("OnBeginDrag", data);
    }

    public void OnDrag(BaseEventData data) {
        scroll.SendMessage("OnDrag", data);
    }

    public void OnEndDrag(BaseEventData data) {
        scroll.SendMessage("OnEndDrag", data);
    }
}
