/*
 * Loops a hammer strike for a popup: the hammer eases from 90 to 75 degrees over two seconds,
 * drops back with a bounce, and the bang image shows for 0.1 s starting 0.28 s into the drop,
 * followed by a one-second pause. OnEnable starts the coroutine through CoroutineRunner, and
 * OnDisable stops it, kills the current tween and restores the resting pose that Start also sets.
 */
using Copper.Utils;
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class HammerPopupAnimation : MonoBehaviour
{
    [SerializeField]
    private RectTransform hammer = null;

    [SerializeField]
    private Image bang = null;

    //--

    private IEnumerator animCoroutine = null;
    private Tween tween = null;

    //--

    private void Start()
    {
        bang.enabled = false;
        hammer.rotation = Quaternion.Euler(0f, 0f, 90f);
    }

    private void OnEnable()
    {
        animCoroutine = AnimCoroutine();
        CoroutineRunner.RunCoroutine(animCoroutine);
    }

    private void OnDisable()
    {
        if (animCoroutine != null)
        {
            CoroutineRunner.StopCoroutine(animCoroutine);
        }

        if (tween != null)
        {
            tween.Kill();
        }

        animCoroutine = null;
        tween = null;

        // Reset here as well as in Start because disabling can cut the swing off at any angle with
        // the bang showing.
        bang.enabled = false;
        hammer.rotation = Quaternion.Euler(0f, 0f, 90f);
    }

    //--

    private IEnumerator AnimCoroutine()
    {
        WaitForSeconds wait028 = new WaitForSeconds(0.28f);
        WaitForSeconds wait01 = new WaitForSeconds(0.1f);
        WaitForSeconds wait1 = new WaitForSeconds(1f);

        while (isActiveAndEnabled)
        {
            tween = hammer.DORotate(new Vector3(0f, 0f, 75f), 2f, RotateMode.Fast).SetEase(Ease.InOutSine);

            yield return tween.WaitForCompletion();

            tween = hammer.DORotate(new Vector3(0f, 0f, 90f), 0.8f, RotateMode.Fast).SetEase(Ease.OutBounce);

            yield return wait028;

            bang.enabled = true;

            yield return wait01;

            bang.enabled = false;

            yield return tween.WaitForCompletion();

            yield return wait1;
        }

        animCoroutine = null;
    }
}
