/*
 * Plays a looping arcade demo: each cycle an alien drops toward a destination while a missile
 * flies sideways to meet it, then an explosion grows where they meet. OnEnable resets every sprite
 * and starts Animate on CoroutineRunner. OnDisable stops that coroutine and kills the reactor
 * pulse and the current cycle's tweens. Animate owns the cycle timing, and the tween callbacks
 * flip the alien, missile and explosion visibility. The tweens list is shared state that links the
 * running cycle to OnDisable.
 */
using Copper.Utils;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.Sound;

public class ArcadePopupAnimation : MonoBehaviour
{
    [SerializeField]
    private Sprite[] aliens = null;
    [SerializeField]
    private RectTransform ship = null;
    [SerializeField]
    private RectTransform reactor = null;
    [SerializeField]
    private RectTransform missileT = null;
    [SerializeField]
    private Image missile = null;
    [SerializeField]
    private RectTransform alienSpawner = null;
    [SerializeField]
    private RectTransform alienDestination = null;
    [SerializeField]
    private RectTransform alienT = null;
    [SerializeField]
    private Image alien = null;
    [SerializeField]
    private GameObject explosion= null;

    /// <summary>
    /// Holds the running cycle's tweens so OnDisable can kill them mid-flight. It is cleared at the
    /// top of each cycle because by then the previous cycle's 1 s and 0.5 s tweens have finished
    /// inside the 3.5 s cycle.
    /// </summary>
    private List<Tween> tweens = new List<Tween>();
    private Vector3 missileStart = new Vector3();
    private int alienSpriteIndex = 0;
    private float animationDuration = 1f;
    private float explosionDuration = 0.5f;
    private float waitTime = 2f;

    private Tweener reactorScale = null;
    private IEnumerator arcadeAnimation = null;

    private void Awake()
    {
        // The missile starts at the ship's local position shifted along x by GetWidth of the ship.
        // It is computed once in Awake and reused on every enable and every cycle.
        missileStart = ship.localPosition + new Vector3(ship.GetWidth(), 0);
    }

    private void OnEnable()
    {
        alienT.position = alienSpawner.position;
        // A new enumerator is made on each enable because a stopped one cannot be restarted. It
        // runs on CoroutineRunner rather than this component, so disabling the object does not
        // stop it; OnDisable has to.
        arcadeAnimation = Animate();

        missile.enabled = true;
        missileT.localPosition = missileStart;
        alienT.position = alienSpawner.position;
        alien.enabled = true;
        explosion.SetActive(false);
        alienSpriteIndex = 0;
        reactor.localScale = Vector3.one;
        CoroutineRunner.RunCoroutine(arcadeAnimation);
    }

    private void OnDisable()
    {
        CoroutineRunner.StopCoroutine(arcadeAnimation);

        // Kill(false) stops tweens without snapping them to their end or firing OnComplete, so a
        // half-finished cycle does not show the explosion after disable.
        reactorScale.Kill(false);
        foreach (var tween in tweens)
        {
            tween.Kill(false);
        }
        tweens.Clear();
    }

    private IEnumerator Animate()
    {
        var firstDelay = new WaitForSeconds(animationDuration);
        var finalDelay = new WaitForSeconds(explosionDuration + waitTime);
        // Pulses the reactor between its scale and 0.5 every 0.2 s, forever, through a yoyo loop.
        // Only OnDisable kills it.
        reactorScale = reactor.DOScale(0.5f, 0.2f).SetLoops(-1, LoopType.Yoyo);
        reactorScale.SetEase(Ease.Linear);
        while (isActiveAndEnabled)
        {
            // Cycles through the first four sprites only, so aliens needs at least four entries;
            // on the fifth cycle, for example, index 4 % 4 gives 0.
            alien.sprite = aliens[alienSpriteIndex % 4];
            alienSpriteIndex++;

            tweens.Clear();
            missile.enabled = true;
            missileT.localPosition = missileStart;
            alienT.position = alienSpawner.position;
            alien.enabled = true;
            explosion.SetActive(false);

            // Timeline per cycle: from 0 to 1 s the alien moves in y and the missile in x, both
            // linear. At 1 s the alien hides and the explosion appears at scale zero. It grows to
            // full size by 1.5 s and stays until 3.5 s, when the loop resets everything.
            var moveAlien = alienT.DOLocalMoveY(alienDestination.localPosition.y, animationDuration)
                .OnComplete(() => {
                    alien.enabled = false;
                    explosion.SetActive(true);
                    explosion.transform.localScale = Vector3.zero;
                });
            moveAlien.SetEase(Ease.Linear);
            tweens.Add(moveAlien);

            var moveMissile = missileT.DOLocalMoveX(alienDestination.localPosition.x, animationDuration)
                .OnComplete(() => missile.enabled = false);
            moveMissile.SetEase(Ease.Linear);
            tweens.Add(moveMissile);

            yield return firstDelay;

            var scaleExplosion = explosion.transform.DOScale(Vector3.one, explosionDuration);
            scaleExplosion.SetEase(Ease.Linear);
            tweens.Add(scaleExplosion);

            yield return finalDelay;
        }
    }
}
