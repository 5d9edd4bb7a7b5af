/*
 * Drives the targets of the water-gun mini-game. Each SwimmingObject takes its score from the
 * mini-games database by its type. ShowSwimmingObject then attaches it to its SwimmingPoint and
 * runs a DOTween animation in a coroutine kept in anim: ducks rise, wait and sink, and a fish
 * swings in an arc. ShowTouchedFeedback stops that coroutine, kills the live tweens and fades the
 * image out. Every path ends by deactivating the object and calling waterGun.RemoveSwimmingObject,
 * and swimmingPoint must be set before any show.
 */
using System.Collections;
using System.Collections.Generic;
using Copper.Utils;
using DG.Tweening;
using Evrivik.RCTM.Sound;
using UnityEngine;
using UnityEngine.UI;

public class SwimmingFx : MonoBehaviour
{
    public Image gunFX;

    public Image splashFX;

    public Text scoreFX;

    public Outline scoreFXOutline;
}

public class SwimmingObject : MonoBehaviour
{
    public WaterGun waterGun;

    public Image image;

    public SwimmingObjectType type;

    public enum SwimmingObjectType
    {
        Duck1,
        Duck2,
        Fish
    }

    [HideInInspector]
    public SwimmingPoint swimmingPoint;

    /// <summary>
    /// True while the object is on screen and can be hit; cleared when it leaves or is hit.
    /// </summary>
    [HideInInspector]
    public bool isTappable;

    [HideInInspector]
    public int score;

    /// <summary>
    /// Handle of the running show coroutine, so a tap can stop it; reset to null when a show ends.
    /// </summary>
    private IEnumerator anim;

    /// <summary>
    /// Tweens still running in the current show, so a tap can kill them mid-move.
    /// </summary>
    private List<Tween> tweens = new List<Tween>();

    /// <summary>
    /// Duck1 and Duck2 read their own score fields, and any other type falls to the fish score.
    /// </summary>
    private void Awake()
    {
        if (this.type == SwimmingObject.SwimmingObjectType.Duck1)
        {
            score = Evrivik.RCTM.Database.MiniGamesDatabase.GetWaterGunGameplayData.duck1Score;
        }
        else if (this.type == SwimmingObjectType.Duck2)
        {
            score = Evrivik.RCTM.Database.MiniGamesDatabase.GetWaterGunGameplayData.duck2Score;
        }
        else
        {
            score = Evrivik.RCTM.Database.MiniGamesDatabase.GetWaterGunGameplayData.fishScore;
        }
    }

    /// <summary>
    /// The chosen coroutine is stored in anim before it starts, so a later tap can stop this exact
    /// run.
    /// </summary>
    public void ShowSwimmingObject()
    {
        if (this.type == SwimmingObject.SwimmingObjectType.Fish)
        {
            anim = ShowFishCoroutine();
        }
        else
        {
            anim = ShowDuckCoroutine();
        }

        CoroutineRunner.RunCoroutine(anim);
    }

    private IEnumerator ShowDuckCoroutine()
    {
        // Despite its name, this holds the seconds the duck stays up, not a speed.
        float speed;

        if (this.type == SwimmingObject.SwimmingObjectType.Duck1)
        {
            speed = this.waterGun.duck1ScreenTime;
        }
        else
        {
            speed = this.waterGun.duck2ScreenTime;
        }

        // Scale is rebuilt from scaling on every show, so a negative x left by an earlier mirrored
        // show doesn't carry over.
        this.transform.localScale = this.swimmingPoint.scaling * Vector3.one;
        // Restores full alpha, which a tap fades to 0.
        this.image.color = Color.white;
        this.isTappable = true;

        this.transform.SetParent(this.swimmingPoint.transform);
        // Starts 100 units below the point and rises from there.
        this.transform.localPosition = new Vector3(0, -100f, 0);

        bool flip = RandomNumberGenerator.Instance.Range(0, 2) == 0;
        if (flip)
        {
            this.transform.localScale = new Vector3(-this.transform.localScale.x, this.transform.localScale.y, this.transform.localScale.z);
        }
        this.gameObject.SetActive(true);

        // The duck rises to 110 at normal scale, or 90 on any scaled point.
        float ShowPosY = 110f;
        if (this.swimmingPoint.scaling != 1f)
        {
            ShowPosY = 90f;
        }

        var tween = this.transform.DOLocalMoveY(ShowPosY, 0.2f).SetEase(Ease.Linear);
        this.tweens.Add(tween);

        yield return tween.WaitForCompletion();
        // Cleared once the rise ends, so a tap only kills tweens that are still running.
        this.tweens.Clear();
        yield return new WaitForSeconds(speed);
        
        tween = this.transform.DOLocalMoveY(-100f, 0.3f).SetEase(Ease.InCubic);
        this.tweens.Add(tween);

        yield return tween.WaitForCompletion();
        this.tweens.Clear();

        // Untappable before it is hidden, so no hit lands during the removal.
        this.isTappable = false;

        this.gameObject.SetActive(false);
        this.waterGun.RemoveSwimmingObject(this);
        anim = null;
    }

    private IEnumerator ShowFishCoroutine()
    {
        float speed = this.waterGun.fishScreenTime;

        this.transform.localScale = this.swimmingPoint.scaling * Vector3.one;
        this.image.color = Color.white;
        this.isTappable = true;

        // Moving the point to the first sibling makes the fish draw behind the point's UI
        // siblings.
        this.swimmingPoint.transform.SetAsFirstSibling();
        this.transform.SetParent(this.swimmingPoint.transform);

        // The fish sits far below its point and swings about a low pivot; scaled points use -375
        // instead of -475.
        float ShowPosY = -475f;

        if (this.swimmingPoint.scaling != 1f)
        {
            ShowPosY = -375f;
        }

        this.transform.localPosition = new Vector3(0, ShowPosY, 0);

        bool flip = RandomNumberGenerator.Instance.Range(0, 2) == 0;
        if (flip)
        {
            this.transform.localScale = new Vector3(-this.transform.localScale.x, this.transform.localScale.y, this.transform.localScale.z);
        }
        this.gameObject.SetActive(true);

        Tween tween = null;
        // The swing is picked along with the mirroring. A mirrored fish goes from 75 to -89
        // degrees, an unmirrored one from -75 to 89, both over the whole screen time.
        if (flip)
        {
            this.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 75));

            tween = this.transform.DOLocalRotate(new Vector3(0, 0, -89), speed).SetEase(Ease.InOutSine);
            this.tweens.Add(tween);
        }
        else
        {
            this.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -75));

            tween = this.transform.DOLocalRotate(new Vector3(0, 0, 89), speed).SetEase(Ease.InOutSine);
            this.tweens.Add(tween);
        }

        yield return tween.WaitForCompletion();
        this.tweens.Clear();

        this.isTappable = false;

        this.gameObject.SetActive(false);
        this.waterGun.RemoveSwimmingObject(this);
        anim = null;
    }

    public void ShowTouchedFeedback(Vector2 inputPosition, int score)
    {
        CoroutineRunner.RunCoroutine(ShowTouchedFeedbackCoroutine(inputPosition, score));
    }

    private IEnumerator ShowTouchedFeedbackCoroutine(Vector2 inputPosition, int score)
    {
        // Stops the show first, so its own end step can't hide the object or call
        // RemoveSwimmingObject a second time.
        CoroutineRunner.StopCoroutine(anim);
        foreach (var tween in this.tweens)
        {
            tween.Kill();
        }
        this.tweens.Clear();
        
        this.isTappable = false;

        // Fades out over 0.3 s; the next show restores the colour to white.
        var tween2 = this.image.DOFade(0f, 0.3f);
        yield return tween2.WaitForCompletion();
        this.gameObject.SetActive(false);
        this.waterGun.RemoveSwimmingObject(this);
        anim = null;
    }
}
