/*
 * Makes a set of star images twinkle while a minigame runs. Start hides every star, and
 * StartBlinking gives each star its own coroutine with a random start delay and fade speed, so the
 * stars blink out of step.
 */
using Copper.Utils;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ArcadeStars : MonoBehaviour
{
    [SerializeField]
    private Image[] stars = null;

    private void Start()
    {
        for (int i = 0, j = stars.Length; i < j; i++)
        {
            var tempColor = stars[i].color;
            // Stars start fully transparent, so each Blink first fades in from zero.
            tempColor.a = 0;
            stars[i].color = tempColor;
        }
    }

    public void StartBlinking()
    {
        for (int i = 0, j = stars.Length; i < j; i++)
        {
            var timer = RandomNumberGenerator.Instance.Range(0f, 2.5f);
            // The speed is in alpha per second: at 2, a star goes from 0 to 1 in about 0.5 s.
            var speed = RandomNumberGenerator.Instance.Range(0.5f, 2f);
            CoroutineRunner.RunCoroutine(Blink(timer, stars[i], speed));
        }
    }

    private IEnumerator Blink(float timer, Image star, float speed)
    {
        yield return new WaitForSeconds(timer);
        float alphaModifier = 1f;
        while (MiniGamesManager.Instance.IsMiniGameInProgress)
        {
            Color color = star.color;
            // The bounds are checked before the step, so alpha can pass slightly beyond 0 or 1 for
            // one frame before it turns.
            if (color.a >= 1f)
            {
                alphaModifier = -1f;
            }
            else if (color.a <= 0f)
            {
                alphaModifier = 1f;
            }

            color.a += alphaModifier * speed * Time.deltaTime;
            star.color = color;
            yield return null;
        }
    }
}
