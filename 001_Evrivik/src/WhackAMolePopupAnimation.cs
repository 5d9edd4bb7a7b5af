/*
 * Loops a three-step demonstration while the object is active: the good mole and its effect, then
 * the bad mole, then the gold mole, with 1.5 s between steps. Each step snaps a mole down and its
 * effect image to full alpha with zero-length tweens. Their completion callbacks then start slower
 * tweens that raise the mole and fade the image out. OnEnable starts the loop through
 * CoroutineRunner, and OnDisable stops it and kills every tween recorded in the list.
 */
using Copper.Utils;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WhackAMolePopupAnimation : MonoBehaviour
{
    [SerializeField] Image goodFX;
    [SerializeField] Image badFX;
    [SerializeField] Image goodFXGold;

    [SerializeField] Transform goodMole;
    [SerializeField] Transform badMole;
    [SerializeField] Transform goodGoldMole;

    private const float MoleStartPosY = -5.0f;
    private const float MoleEndPosY = -213.0f;
    private const float SmallFXTime = 0.5f;
    private const float FXTime = 1.0f;
    /// <summary>
    /// Static, so all instances share this one wait object instead of creating a new one for each
    /// wait.
    /// </summary>
    private static readonly WaitForSeconds WaitTime = new WaitForSeconds(1.5f);

    /// <summary>
    /// Kept so OnDisable stops the same enumerator that OnEnable started.
    /// </summary>
    IEnumerator moleAnimation;
    /// <summary>
    /// Holds both the instant tweens and the follow-up tweens from the callbacks so OnDisable can
    /// kill them. The list is cleared at the start of each cycle.
    /// </summary>
    List<Tween> tweens = new List<Tween>();

    #region ANIMATION

    void OnEnable()
    {
        moleAnimation = MoleAnimation();
        CoroutineRunner.RunCoroutine(moleAnimation);
    }

    void OnDisable()
    {
        CoroutineRunner.StopCoroutine(moleAnimation);

        foreach (var tween in tweens)
            tween.Kill();
        tweens.Clear();
    }

    IEnumerator MoleAnimation()
    {
        while (isActiveAndEnabled)
        {
            tweens.Clear();

            if (goodMole != null)
            {
                // The zero duration moves the mole to MoleEndPosY at once. The callback then adds
                // a 1 s rise back to MoleStartPosY that starts 0.5 s later, so the mole is back up
                // by 1.5 s, just as the next step begins.
                Tweener tween = goodMole.DOLocalMoveY(MoleEndPosY, 0).OnComplete(() =>
                {
                    var tweener = goodMole.DOLocalMoveY(MoleStartPosY, FXTime).SetDelay(SmallFXTime);
                    tweens.Add(tweener);
                });
                tweens.Add(tween);
            }
            if (goodFX != null)
            {
                Tweener tween = goodFX.DOFade(1, 0).OnComplete(() =>
                {
                    var tweener = goodFX.DOFade(0, FXTime).SetDelay(SmallFXTime);
                    tweens.Add(tweener);
                });
                tweens.Add(tween);
            }

            // Each wait of 1.5 s equals SmallFXTime plus FXTime, so one step's tweens end as the
            // next step starts.
            yield return WaitTime;

            if (badMole != null)
            {
                Tweener tween = badMole.DOLocalMoveY(MoleEndPosY, 0).OnComplete(() =>
                {
                    var tweener = badMole.DOLocalMoveY(MoleStartPosY, FXTime).SetDelay(SmallFXTime);
                    tweens.Add(tweener);
                });
                tweens.Add(tween);
            }
            if (badFX != null)
            {
                Tweener tween = badFX.DOFade(1, 0).OnComplete(() =>
                {
                    var tweener = badFX.DOFade(0, FXTime).SetDelay(SmallFXTime);
                    tweens.Add(tweener);
                });
                tweens.Add(tween);
            }

            yield return WaitTime;

            if (goodGoldMole != null)
            {
                Tweener tween = goodGoldMole.DOLocalMoveY(MoleEndPosY, 0).OnComplete(() =>
                {
                    var tweener = goodGoldMole.DOLocalMoveY(MoleStartPosY, FXTime).SetDelay(SmallFXTime);
                    tweens.Add(tweener);
                });
                tweens.Add(tween);
            }
            if (goodFXGold != null)
            {
                Tweener tween = goodFXGold.DOFade(1, 0).OnComplete(() =>
                {
                    var tweener = goodFXGold.DOFade(0, FXTime).SetDelay(SmallFXTime);
                    tweens.Add(tweener);
                });
                tweens.Add(tween);
            }

            // isActiveAndEnabled is checked only here, after all three steps, so an early stop
            // depends on OnDisable halting the coroutine.
            yield return WaitTime;
        }
    }

    #endregion //ANIMATION
}
