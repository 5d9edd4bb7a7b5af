/*
 * Shows the rewards of a purchase or gift one at a time, then waits for the player to close.
 * StartPurchaseRecapCeremony stores the rewards and a callback, prepares to leave the park and
 * starts the outer coroutine. The outer coroutine sets the title, hides every reward widget, can
 * move xp, heart and fame into a second row, and creates a hidden layout anchor for each reward it
 * received; Update moves each widget to its anchor once that anchor is active. The inner coroutine
 * reveals rewards in a fixed order, waiting up to two seconds each unless a touch or skip clears
 * the shared wait flag. After an OK touch, UI_Close tears the recap down, returns to the park and
 * calls the callback.
 */
using Copper.Utils;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Views;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PurchaseRecap : MonoBehaviour
{
    #region Consts

    /// <summary>
    /// Localization keys for the title; which one is used depends on isGiftRecap.
    /// </summary>
    static readonly string PURCHASE_RECAP_TITLE = "shop_purchase_recap_title";
    static readonly string GIFT_RECAP_TITLE = "gift_recap_title";

    #endregion

    public Text title;

    public Button skipButton;
    public Button okButton;

    [SerializeField]
    GameObject content1;
    [SerializeField]
    GameObject content2;

    [SerializeField]
    Animator cardsParent;
    [SerializeField]
    Text cardsText;

    [SerializeField]
    Animator coinsParent;
    [SerializeField]
    Text coinsText;

    [SerializeField]
    Animator ticketsParent;
    [SerializeField]
    Text ticketsText;

    [SerializeField]
    Animator xpParent;
    [SerializeField]
    Text xpText;

    [SerializeField]
    Animator heartParent;
    [SerializeField]
    Text heartText;

    [SerializeField]
    Animator fameParent;
    [SerializeField]
    Text fameText;

    /// <summary>
    /// Created by the outer coroutine only for rewards that were received; the others stay null and
    /// Update leaves their widgets alone.
    /// </summary>
    GameObject cardsAnchor = null;
    GameObject coinsAnchor = null;
    GameObject ticketsAnchor = null;
    GameObject xpAnchor = null;
    GameObject heartAnchor = null;
    GameObject fameAnchor = null;

    /// <summary>
    /// False means the next Update with an active anchor snaps the widget to it instead of gliding.
    /// </summary>
    bool cardsMove = false;
    bool coinsMove = false;
    bool ticketsMove = false;
    bool xpMove = false;
    bool heartMove = false;
    bool fameMove = false;
    /// <summary>
    /// One cached wait object reused by WaitForClickCallback; its 0.02 s matches the step that loop
    /// adds to its counter.
    /// </summary>
    WaitForSeconds waitForSecondsInstance = new WaitForSeconds(0.02f);

    IEnumerator purchaseRecapCeremonyCoroutine = null;

    /// <summary>
    /// Receives only the pack, coins and tickets; xp, heart and fame are not passed back.
    /// </summary>
    Action<CardPack, ulong, int> callback = null;
    CardPack pack = null;
    ulong coins = 0;
    int tickets = 0;
    int xp = 0;
    int heart = 0;
    ulong fame = 0;
    bool isGiftRecap = false;

    /// <summary>
    /// One flag shared by every wait. The inner coroutine sets it once, so a single tap during any
    /// reveal ends that wait and lets all later reveals in the same run pass without waiting.
    /// </summary>
    bool waitForClickCallback = false;

    /// <summary>
    /// Makes UI_Close run its teardown at most once.
    /// </summary>
    bool closed = false;

    /// <summary>
    /// Touch handlers are attached only while the component is enabled, so they are removed again
    /// when it is disabled or destroyed.
    /// </summary>
    void OnEnable ()
    {
        RegisterInputEvents();
    }

	void OnDisable ()
    {
        UnregisterInputEvents();
    }

    /// <summary>
    /// Fields are stored before the coroutine starts because the coroutine reads them.
    /// PrepareToGoAwayFromPark here is paired with GoToPark in UI_Close.
    /// </summary>
    public void StartPurchaseRecapCeremony(Action<CardPack, ulong, int> callback, CardPack pack, ulong coins, int tickets, int xp, int heart, ulong fame, bool isGiftRecap)
    {
        this.callback = callback;
        this.pack = pack;
        this.coins = coins;
        this.tickets = tickets;
        this.xp = xp;
        this.heart = heart;
        this.fame = fame;
        this.isGiftRecap = isGiftRecap;

        ParkManager.currentPark.PrepareToGoAwayFromPark();

        purchaseRecapCeremonyCoroutine = PurchaseRecapCeremony();
        // The outer coroutine runs on CoroutineRunner, but the waits inside it use this
        // component's StartCoroutine, which needs the object active; the root is activated before
        // those calls.
        CoroutineRunner.RunCoroutine(purchaseRecapCeremonyCoroutine);
    }

    void RegisterInputEvents()
    {
        // Touches on the world and on the UI both go to the same handler, so either one counts as
        // a tap.
        InputSystem.onSingleTouchEnded += OnSingleTouchEndedHandler;
        InputSystem.onUiSingleTouchEnded += OnSingleTouchEndedHandler;
    }

    void UnregisterInputEvents()
    {
        InputSystem.onSingleTouchEnded -= OnSingleTouchEndedHandler;
        InputSystem.onUiSingleTouchEnded -= OnSingleTouchEndedHandler;
    }

    /// <summary>
    /// The same steps repeat for each reward. On the first frame its anchor is active the widget
    /// snaps to it; after that it moves at most 1 unit per frame toward the anchor's current
    /// position, so a widget 3 units away arrives in 3 frames. An inactive or missing anchor resets
    /// the flag.
    /// </summary>
    void Update()
    {
        if ((cardsAnchor != null) && (cardsAnchor.activeSelf))
        {
            if (cardsMove)
            {
                cardsParent.transform.position = Vector3.MoveTowards(cardsParent.transform.position, cardsAnchor.transform.position, 1f);
            }
            else
            {
                cardsMove = true;
                cardsParent.transform.position = cardsAnchor.transform.position;
            }
        }
        else
        {
            cardsMove = false;
        }

        if ((coinsAnchor != null) && (coinsAnchor.activeSelf))
        {
            if (coinsMove)
            {
                coinsParent.transform.position = Vector3.MoveTowards(coinsParent.transform.position, coinsAnchor.transform.position, 1f);
            }
            else
            {
                coinsMove = true;
                coinsParent.transform.position = coinsAnchor.transform.position;
            }
        }
        else
        {
            coinsMove = false;
        }

        if ((ticketsAnchor != null) && (ticketsAnchor.activeSelf))
        {
            if (ticketsMove)
            {
                ticketsParent.transform.position = Vector3.MoveTowards(ticketsParent.transform.position, ticketsAnchor.transform.position, 1f);
            }
            else
            {
                ticketsMove = true;
                ticketsParent.transform.position = ticketsAnchor.transform.position;
            }
        }
        else
        {
            ticketsMove = false;
        }

        if ((xpAnchor != null) && (xpAnchor.activeSelf))
        {
            if (xpMove)
            {
                xpParent.transform.position = Vector3.MoveTowards(xpParent.transform.position, xpAnchor.transform.position, 1f);
            }
            else
            {
                xpMove = true;
                xpParent.transform.position = xpAnchor.transform.position;
            }
        }
        else
        {
            xpMove = false;
        }

        if ((heartAnchor != null) && (heartAnchor.activeSelf))
        {
            if (heartMove)
            {
                heartParent.transform.position = Vector3.MoveTowards(heartParent.transform.position, heartAnchor.transform.position, 1f);
            }
            else
            {
                heartMove = true;
                heartParent.transform.position = heartAnchor.transform.position;
            }
        }
        else
        {
            heartMove = false;
        }

        if ((fameAnchor != null) && (fameAnchor.activeSelf))
        {
            if (fameMove)
            {
                fameParent.transform.position = Vector3.MoveTowards(fameParent.transform.position, fameAnchor.transform.position, 1f);
            }
            else
            {
                fameMove = true;
                fameParent.transform.position = fameAnchor.transform.position;
            }
        }
        else
        {
            fameMove = false;
        }
    }

    IEnumerator PurchaseRecapCeremony()
    {
        Localization loc = Localization.Instance;

        if (isGiftRecap)
        {
            title.text = loc.GetLocalizedString(GIFT_RECAP_TITLE);
        }
        else
        {
            title.text = loc.GetLocalizedString(PURCHASE_RECAP_TITLE);
        }

        title.gameObject.SetActive(true);

        skipButton.gameObject.SetActive(true);
        okButton.gameObject.SetActive(false);

        // The ambient light is set to black while the recap is shown.
        RenderSettings.ambientLight = Color.black;

        // The whole root is activated, which the later StartCoroutine calls need.
        transform.root.gameObject.SetActive(true);

        // All widgets start hidden; the inner coroutine shows only those with a reward.
        cardsParent.gameObject.SetActive(false);
        coinsParent.gameObject.SetActive(false);
        ticketsParent.gameObject.SetActive(false);
        xpParent.gameObject.SetActive(false);
        heartParent.gameObject.SetActive(false);
        fameParent.gameObject.SetActive(false);

        if (pack != null & coins > 0 && tickets > 0 && xp > 0)
        {
            if (heart > 0 || fame > 0)
            {
                content2.SetActive(true);

                // The reparenting happens before the anchors are made, so anchors for xp, heart
                // and fame are created in the second row as well.
                xpParent.transform.SetParent(content2.transform, false);
                heartParent.transform.SetParent(content2.transform, false);
                fameParent.transform.SetParent(content2.transform, false);

                content1.transform.localScale = 0.75f * Vector3.one;
                content2.transform.localScale = 0.75f * Vector3.one;
            }
        }

        #region Anchors creation

        // Each anchor is an empty child of its widget's parent with a LayoutElement, so the layout
        // reserves a slot for it; it stays hidden until that reward is revealed.
        if (pack != null)
        {
            cardsAnchor = new GameObject();
            cardsAnchor.transform.SetParent(cardsParent.transform.parent, false);
            cardsAnchor.AddComponent<LayoutElement>();
            cardsAnchor.SetActive(false);
        }
        if (coins > 0)
        {
            coinsAnchor = new GameObject();
            coinsAnchor.transform.SetParent(coinsParent.transform.parent, false);
            coinsAnchor.AddComponent<LayoutElement>();
            coinsAnchor.SetActive(false);
        }
        if (tickets > 0)
        {
            ticketsAnchor = new GameObject();
            ticketsAnchor.transform.SetParent(ticketsParent.transform.parent, false);
            ticketsAnchor.AddComponent<LayoutElement>();
            ticketsAnchor.SetActive(false);
        }
        if (xp > 0)
        {
            xpAnchor = new GameObject();
            xpAnchor.transform.SetParent(xpParent.transform.parent, false);
            xpAnchor.AddComponent<LayoutElement>();
            xpAnchor.SetActive(false);
        }
        if (heart > 0)
        {
            heartAnchor = new GameObject();
            heartAnchor.transform.SetParent(heartParent.transform.parent, false);
            heartAnchor.AddComponent<LayoutElement>();
            heartAnchor.SetActive(false);
        }
        if (fame > 0)
        {
            fameAnchor = new GameObject();
            fameAnchor.transform.SetParent(fameParent.transform.parent, false);
            fameAnchor.AddComponent<LayoutElement>();
            fameAnchor.SetActive(false);
        }

        #endregion
        #region LayoutElement

        // Widgets ignore the layout so it does not place them; Update moves them to their anchors
        // instead.
        if (cardsParent.GetComponent<LayoutElement>() == null)
        {
            cardsParent.gameObject.AddComponent<LayoutElement>();
        }
        cardsParent.GetComponent<LayoutElement>().ignoreLayout = true;
        if (coinsParent.GetComponent<LayoutElement>() == null)
        {
            coinsParent.gameObject.AddComponent<LayoutElement>();
        }
        coinsParent.GetComponent<LayoutElement>().ignoreLayout = true;
        if (ticketsParent.GetComponent<LayoutElement>() == null)
        {
            ticketsParent.gameObject.AddComponent<LayoutElement>();
        }
        ticketsParent.GetComponent<LayoutElement>().ignoreLayout = true;
        if (xpParent.GetComponent<LayoutElement>() == null)
        {
            xpParent.gameObject.AddComponent<LayoutElement>();
        }
        xpParent.GetComponent<LayoutElement>().ignoreLayout = true;
        if (heartParent.GetComponent<LayoutElement>() == null)
        {
            heartParent.gameObject.AddComponent<LayoutElement>();
        }
        heartParent.GetComponent<LayoutElement>().ignoreLayout = true;
        if (fameParent.GetComponent<LayoutElement>() == null)
        {
            fameParent.gameObject.AddComponent<LayoutElement>();
        }
        fameParent.GetComponent<LayoutElement>().ignoreLayout = true;

        #endregion

        // Waits one frame after the anchors are built before the reveal starts.
        yield return null;

        yield return StartCoroutine(PurchaseRecapCeremonyInner());

        skipButton.gameObject.SetActive(false);
        okButton.gameObject.SetActive(true);

        // Set again because a tap during the reveal leaves it false; the loop below now waits for
        // a new tap or skip.
        waitForClickCallback = true;

        while (waitForClickCallback)
        {
            yield return null;
        }

        // UI_Close destroys this object; the lines after it still run in this frame because the
        // coroutine belongs to CoroutineRunner.
        UI_Close();

        purchaseRecapCeremonyCoroutine = null;

        yield return null;
    }

    public IEnumerator PurchaseRecapCeremonyInner()
    {
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CardUpgrade);

        yield return null;

        // Set once here, not before each reward, which is why one tap lets all later rewards in
        // this run pass.
        waitForClickCallback = true;

        #region Pack

        if (pack != null)
        {
            cardsText.text = Localization.Instance.StringFormatGameCurrency((float)pack.GetTotalCards());

            cardsParent.gameObject.SetActive(true);

            // Showing the anchor makes the next Update snap the widget into the anchor's layout
            // slot.
            cardsAnchor.gameObject.SetActive(true);

            yield return StartCoroutine(WaitForClickCallback(2f));

            // The flag is false only if a tap or skip ended the wait early; the Animator is then
            // jumped to the end of its current state, once now and once on the next frame.
            if (!waitForClickCallback)
            {
                cardsParent.Play(0, 0, 1.0f);
                yield return null;
                cardsParent.Play(0, 0, 1.0f);
            }
        }

        #endregion
        #region Coins

        if (coins > 0)
        {
            // Coins are an unsigned long and are formatted without the float cast used for the
            // other counts.
            string text = Localization.Instance.StringFormatGameCurrency(coins);

            coinsText.text = text;

            coinsParent.gameObject.SetActive(true);

            coinsAnchor.gameObject.SetActive(true);

            yield return StartCoroutine(WaitForClickCallback(2f));

            if (!waitForClickCallback)
            {
                coinsParent.Play(0, 0, 1.0f);
                yield return null;
                coinsParent.Play(0, 0, 1.0f);
            }
        }

        #endregion
        #region tickets

        if (tickets > 0)
        {
            string text = Localization.Instance.StringFormatGameCurrency((float)tickets);

            ticketsText.text = text;

            ticketsParent.gameObject.SetActive(true);

            ticketsAnchor.gameObject.SetActive(true);

            yield return StartCoroutine(WaitForClickCallback(2f));

            if (!waitForClickCallback)
            {
                ticketsParent.Play(0, 0, 1.0f);
                yield return null;
                ticketsParent.Play(0, 0, 1.0f);
            }
        }

        #endregion
        #region XP

        if (xp > 0)
        {
            xpText.text = Localization.Instance.StringFormatGameCurrency((float)xp);

            xpParent.gameObject.SetActive(true);

            xpAnchor.gameObject.SetActive(true);

            yield return StartCoroutine(WaitForClickCallback(2f));

            if (!waitForClickCallback)
            {
                xpParent.Play(0, 0, 1.0f);
                yield return null;
                xpParent.Play(0, 0, 1.0f);
            }
        }
        #endregion
        #region heart

        if (heart > 0)
        {
            heartText.text = Localization.Instance.StringFormatGameCurrency((float)heart);

            heartParent.gameObject.SetActive(true);

            heartAnchor.gameObject.SetActive(true);

            yield return StartCoroutine(WaitForClickCallback(2f));

            if (!waitForClickCallback)
            {
                heartParent.Play(0, 0, 1.0f);
                yield return null;
                heartParent.Play(0, 0, 1.0f);
            }
        }
        #endregion
        #region fame

        if (fame > 0)
        {
            fameText.text = Localization.Instance.StringFormatGameCurrency(fame);

            fameParent.gameObject.SetActive(true);

            fameAnchor.gameObject.SetActive(true);

            yield return StartCoroutine(WaitForClickCallback(2f));

            if (!waitForClickCallback)
            {
                fameParent.Play(0, 0, 1.0f);
                yield return null;
                fameParent.Play(0, 0, 1.0f);
            }
        }

        #endregion
    }

    /// <summary>
    /// The counter adds the nominal 0.02 per step, so a 2 second delay is about 100 steps and the
    /// default 0.06 is about three. It returns at once if the flag is already false.
    /// </summary>
    IEnumerator WaitForClickCallback(float delay = 0.06f)
    {
        float wait = 0;

        while (waitForClickCallback && wait < delay)
        {
            yield return waitForSecondsInstance;
            wait += 0.02f;
        }
    }

    /// <summary>
    /// The touch position is ignored; any finished touch ends the current wait.
    /// </summary>
    void OnSingleTouchEndedHandler(Vector2 currentPosition)
    {
        waitForClickCallback = false;
    }

    /// <summary>
    /// Ends the current wait the same way a tap does.
    /// </summary>
    public void UI_Skip()
    {
        waitForClickCallback = false;
    }

    /// <summary>
    /// The first check uses Unity's null test, which is true for a destroyed component. The
    /// function returns early when the root is already hidden or the recap has already closed.
    /// </summary>
    public void UI_Close()
    {
        if (this == null)
        {
            return;
        }

        if (!transform.root.gameObject.activeSelf)
        {
            return;
        }

        if (closed)
        {
            return;
        }

        closed = true;

        transform.root.gameObject.SetActive(false);

        // Destroy takes effect at the end of the frame, so the rest of this method still runs.
        Destroy(gameObject);

        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuClose);

        MemoryCleaner.CleanMemory();

        ParkManager.currentPark.GoToPark();

        EventSystem.Dispatch(UIEvent.PurchaseRecapEnded);

        // This lock is released only when no pack was given.
        if (pack == null)
        {
            MainHUDView.triggerOpenPackCeremonyLock = false;
        }

        // The callback runs once, before the fields are cleared, so it still receives the stored
        // pack, coins and tickets.
        if (callback != null)
        {
            callback(pack, coins, tickets);
        }

        callback = null;
        pack = null;

        CardInventory.ceremonyLock = false;
    }
}
