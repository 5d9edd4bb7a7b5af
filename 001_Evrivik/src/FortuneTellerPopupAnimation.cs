/*
 * Loops a card-reading demonstration for a popup while the object is enabled. OnEnable switches
 * every card on and starts the coroutine through CoroutineRunner; OnDisable kills both scale
 * tweens and stops that coroutine, so the tween fields and the coroutine handle are state shared
 * between the two callbacks. Each pass flips the first pair face up and back, then flips,
 * highlights and shrinks away the second pair before bringing it back.
 */
using Copper.Utils;
using DG.Tweening;
using System.Collections;
using UnityEngine;

public class FortuneTellerPopupAnimation : MonoBehaviour
{
    /// <summary>
    /// The loop indexes cards 0 to 3, so at least four must be assigned.
    /// </summary>
    [SerializeField]
    private FortuneTellerCardObject[] cards = null;

    //--

    private Tween scaleFirstTween = null;
    private Tween scaleSecondTween = null;

    //--

    private IEnumerator animCoroutine = null;

    //--

    private void OnEnable()
    {
        foreach (FortuneTellerCardObject card in cards)
        {
            card.SetCardEnabled(true);
        }

        animCoroutine = AnimCoroutine();
        CoroutineRunner.RunCoroutine(animCoroutine);
    }

    private void OnDisable()
    {
        if (scaleFirstTween != null)
        {
            scaleFirstTween.Kill();
            scaleFirstTween = null;
        }
        if (scaleSecondTween != null)
        {
            scaleSecondTween.Kill();
            scaleSecondTween = null;
        }

        CoroutineRunner.StopCoroutine(animCoroutine);
        animCoroutine = null;
    }

    //--

    private IEnumerator AnimCoroutine()
    {
        WaitForSeconds wait025 = new WaitForSeconds(0.25f);
        float scaleDuration = 0.5f;
        WaitForSeconds wait1 = new WaitForSeconds(1f);

        yield return new WaitForEndOfFrame();

        // One pass lasts 0.25 + 1 + 0.25 + 0.25 + 0.25 + 1 + 1 + 0.25 = 4.25 seconds, and the loop
        // repeats until the component is disabled.
        while (isActiveAndEnabled)
        {
            cards[0].SetFrontEnabled(true);
            yield return wait025;

            cards[1].SetFrontEnabled(true);
            yield return wait1;

            cards[0].SetFrontEnabled(false);
            cards[1].SetFrontEnabled(false);
            yield return wait025;

            cards[2].SetFrontEnabled(true);
            yield return wait025;

            cards[3].SetFrontEnabled(true);
            yield return wait025;

            cards[2].SetHighlightEnabled();
            cards[3].SetHighlightEnabled();
            yield return wait1;

            // Each card shrinks to zero over 0.5 s, then its completion hides it and resets its
            // scale to one so the next pass starts at full size; the 1 s wait below outlasts the
            // tween.
            scaleFirstTween = cards[2].transform.DOScale(0f, scaleDuration).SetEase(Ease.Linear).OnComplete(() => { cards[2].SetCardEnabled(false); cards[2].transform.localScale = Vector3.one; });
            scaleSecondTween = cards[3].transform.DOScale(0f, scaleDuration).SetEase(Ease.Linear).OnComplete(() => { cards[3].SetCardEnabled(false); cards[3].transform.localScale = Vector3.one; });
            yield return wait1;

            cards[2].SetCardEnabled(true);
            cards[3].SetCardEnabled(true);
            yield return wait025;
        }

        animCoroutine = null;
    }
}
