/*
 * Runs one hole of the whack-a-mole game. SetMoleType picks the visible sprite and score, and it
 * must come before ShowMole, which uses both. ShowMole raises the mole, holds it for moleDuration
 * and lowers it, then frees the hole and dispatches OnMoleAnimationFinished. A tap caught by the
 * handler subscribed in Start stops that run, sends the score to the pop-up view, and plays hit
 * feedback that frees the hole and dispatches OnMoleTapped instead. isHoleBusy stays true from
 * SetMoleType until one of these two paths ends.
 */
using System.Collections;
using System.Collections.Generic;
using Copper.Utils;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Sound;
using UnityEngine;
using UnityEngine.UI;

public class MoleObject : MonoBehaviour
{
    /// <summary>
    /// Local y of the mole when fully up and fully down inside the hole.
    /// </summary>
    private const float ShowPosY = 290f;
    private const float HidePosY = -75f;

    [SerializeField]
    private Transform mole;

    [SerializeField]
    private Image[] moleImages;

    [SerializeField]
    private Image goodFX;

    [SerializeField]
    private Image badFX;

    [SerializeField]
    private Text scoreFX;

    private WhackAMole.MoleType currentType;

    private int score;

    /// <summary>
    /// Non-null while a show runs; ShowMole won't start a second one meanwhile.
    /// </summary>
    private IEnumerator showMoleCoroutine;

    private bool isTappable;

    /// <summary>
    /// Set by SetMoleType and cleared only when a show or the tap feedback finishes.
    /// </summary>
    private bool isHoleBusy;

    public int Score { get { return score; } }

    public bool IsHoleBusy { get { return isHoleBusy; } }

    private void Start()
    {
        // Paired with the removal in OnDestroy, so the static input event doesn't keep calling a
        // destroyed mole.
        InputSystem.onScreenInputOnUI += OnScreenInputOnUIHandler;
    }

    private void OnDestroy()
    {
        InputSystem.onScreenInputOnUI -= OnScreenInputOnUIHandler;
    }

    public void SetMoleType(WhackAMole.MoleType type)
    {
        isHoleBusy = true;

        currentType = type;

        // Only the image whose index equals the enum's int value is shown, so moleImages must be
        // in MoleType order.
        for (int i = 0, len = moleImages.Length; i < len; i++)
        {
            moleImages[i].gameObject.SetActive(i == (int)type);
        }

        // Any unlisted type scores as Good. Bad is made negative: a scoreDownAmount of 5 gives -5.
        switch (currentType)
        {
            case WhackAMole.MoleType.Good:
            default:
                score = Evrivik.RCTM.Database.MiniGamesDatabase.GetWhackAMoleGameplayData.scoreUpAmount;
                break;

            case WhackAMole.MoleType.Bad:
                score = Evrivik.RCTM.Database.MiniGamesDatabase.GetWhackAMoleGameplayData.scoreDownAmount * -1;
                break;

            case WhackAMole.MoleType.Gold:
                score = Evrivik.RCTM.Database.MiniGamesDatabase.GetWhackAMoleGameplayData.goldScoreAmount;
                break;
        }
    }

    /// <summary>
    /// Calls made while a show is running are ignored instead of restarting it.
    /// </summary>
    public void ShowMole(float moleDuration)
    {
        if (showMoleCoroutine != null)
        {
            return;
        }

        showMoleCoroutine = ShowMoleCoroutine(moleDuration);
        CoroutineRunner.RunCoroutine(showMoleCoroutine);
    }
    private IEnumerator ShowMoleCoroutine(float moleDuration)
    {
        isTappable = true;
        switch (currentType)
        {
            case WhackAMole.MoleType.Good:
                Evrivik.RCTM.Sound.SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.WhackAMoleShowGood, 1f);
                break;

            case WhackAMole.MoleType.Bad:
                Evrivik.RCTM.Sound.SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.WhackAMoleShowBad, 1f);
                break;

            case WhackAMole.MoleType.Gold:
                Evrivik.RCTM.Sound.SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.WhackAMoleShowGold, 1f);
                break;

        }
        // Moves the mole by hand, stepping about every 0.01 s and adding the real time that
        // passed. Over 0.2 s, after 0.1 s y = -75 + 0.5 × 365 = 107.5. The first pass adds 0, so
        // it writes the start position.
        Vector3 molePosition = mole.localPosition;
        float startValue = MoleObject.HidePosY;
        float endValue = MoleObject.ShowPosY;
        float duration = 0.2f;
        float timeElapsed = 0f;
        float deltaTime = 0.0f;

        while(timeElapsed < duration)
        {
            timeElapsed += deltaTime;
            float value = Mathf.Lerp(startValue, endValue, timeElapsed / duration);
            if (startValue < endValue)
            {
                value = Mathf.Min(value, endValue);
            }
            else
            {
                value = Mathf.Max(value, endValue);
            }
            molePosition.y = value;
            mole.localPosition = molePosition;

            deltaTime = Time.time;
            yield return new WaitForSeconds(0.01f);
            deltaTime = Time.time - deltaTime;
        }

        // The loop exits right after a wait without writing again, so the last value may fall
        // short of the top; this pins it.
        molePosition.y = MoleObject.ShowPosY;
        mole.localPosition = molePosition;

        yield return new WaitForSeconds(moleDuration);

        // Both counters reset so the lowering starts from the top at time 0.
        timeElapsed = 0f;
        deltaTime = 0f;
        while (timeElapsed < duration)
        {
            timeElapsed += deltaTime;
            float value = Mathf.Lerp(endValue, startValue, timeElapsed / duration);
            if (startValue < endValue)
            {
                value = Mathf.Min(value, endValue);
            }
            else
            {
                value = Mathf.Max(value, endValue);
            }
            molePosition.y = value;
            mole.localPosition = molePosition;

            deltaTime = Time.time;
            yield return new WaitForSeconds(0.01f);
            deltaTime = Time.time - deltaTime;
        }

        isTappable = false;

        // Same pin as on the way up, so the mole ends exactly at the bottom.
        molePosition.y = MoleObject.HidePosY;
        mole.localPosition = molePosition;
        // Frees the hole, reports the finish, and clears the handle so ShowMole can run again.
        isHoleBusy = false;

        EventSystem.Dispatch(MiniGamesEvents.OnMoleAnimationFinished, this);
        showMoleCoroutine = null;
    }

    private void OnScreenInputOnUIHandler(GameObject target, Vector2 inputPosition)
    {
        if (target != mole.gameObject)
        {
            return;
        }

        // Taps count only while the mole is up and a mini-game is in progress.
        if (!isTappable || !MiniGamesManager.Instance.IsMiniGameInProgress)
        {
            return;
        }

        // Cleared right away, so a second tap on the same showing can't score again.
        isTappable = false;

        // sound feedback
        switch (currentType)
        {
            case WhackAMole.MoleType.Good:
                Evrivik.RCTM.Sound.SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.WhackAMoleHitGood, 1f);
                break;

            case WhackAMole.MoleType.Bad:
                Evrivik.RCTM.Sound.SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.WhackAMoleHitBad, 1f);
                break;

            case WhackAMole.MoleType.Gold:
                Evrivik.RCTM.Sound.SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.WhackAMoleHitGold, 1f);
                break;

        }

        // update score text on viewmanager
        const int MiniGamesPopUpView = -975915441;
        if (Copper.Module.ViewManagerSystem.ViewManager.Instance.IsActiveView(MiniGamesPopUpView))
        {
            // The score is sent only while the mini-game's view is open; otherwise the tap still
            // plays feedback but the score goes nowhere.
            Copper.Module.ViewManagerSystem.ViewManager.Instance.UpdateView(MiniGamesPopUpView, score);
        }

        // Stopping the show keeps it from moving the mole or dispatching OnMoleAnimationFinished
        // after a hit. The hole stays busy until the feedback ends.
        if (showMoleCoroutine != null)
        {
            CoroutineRunner.StopCoroutine(showMoleCoroutine);
            showMoleCoroutine = null;
        }

        CoroutineRunner.RunCoroutine(ShowTouchedFeedback());
    }

    private IEnumerator ShowTouchedFeedback()
    {
        // Good and Gold count as positive and get a "+" prefix. Bad's score already carries the
        // minus, so 10 shows "+10" and -5 shows "-5".
        bool isPositive = currentType != WhackAMole.MoleType.Bad;
        badFX.enabled = !isPositive;
        goodFX.enabled = isPositive;

        if (isPositive)
        {
            scoreFX.text = MoleObject.PositiveSign + score.ToString();
            scoreFX.color = MoleObject.goodColor;
        }
        else
        {
            scoreFX.text = score.ToString();
            scoreFX.color = MoleObject.badColor;
        }

        scoreFX.gameObject.SetActive(true);

        // Waits one frame before dropping the mole to the bottom.
        yield return null;

        Vector3 molePosition = mole.localPosition;
        molePosition.y = MoleObject.HidePosY;
        mole.localPosition = molePosition;

        yield return new WaitForSeconds(0.5F);
        // Resets x and z to 0 as well as y.
        mole.localPosition = new Vector3(0, HidePosY, 0);

        badFX.enabled = false;
        goodFX.enabled = false;
        scoreFX.gameObject.SetActive(false);
        // Frees the hole and reports a hit with OnMoleTapped rather than OnMoleAnimationFinished.
        isHoleBusy = false;
        EventSystem.Dispatch(MiniGamesEvents.OnMoleTapped, this);
    }

    /// <summary>
    /// Score text colours for positive and negative hits.
    /// </summary>
    private static readonly Color goodColor = new Color(0.968f, 0.576f, 0.117f);

    private static readonly Color badColor = Color.red;

    private static readonly string PositiveSign = "+";
}
