/*
 * Runs a hammer-strength mini game: a needle sweeps across a half-circle gauge, and each tap
 * scores by how near vertical it is, plays a timing sound, fades a score label and tilts the
 * hammer lower. Update moves the needle from the accumulated sumTime and allows one tap per half
 * sweep by comparing cycle with prevCycle; the input handler consumes that tap and recomputes
 * needle speed. On OnMiniGameStopped a coroutine swings the hammer down, sends the ding up when
 * the score is positive, then calls FinalizeMiniGame.
 */
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using DG.Tweening;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Sound;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Hammer : MonoBehaviour, IEventObserver
{
    [SerializeField]
    private RectTransform title = null;

    [SerializeField]
    private Image[] leftLights = null;
    [SerializeField]
    private Image[] rightLights = null;

    [SerializeField]
    private Image button = null;
    [SerializeField]
    private Image tapButton = null;
    [SerializeField]
    private RectTransform hammer = null;

    [SerializeField]
    private Image bang = null;
    [SerializeField]
    private RectTransform bangBase = null;
    [SerializeField]
    private RectTransform ding = null;

    [SerializeField]
    private Image[] gaugeLeft = null;
    [SerializeField]
    private Image[] gaugeRight = null;
    [SerializeField]
    private RectTransform arrow = null;

    [SerializeField]
    private RectTransform scoreParent = null;
    [SerializeField]
    private Text scoreTitleText = null;
    [SerializeField]
    private Outline scoreTitleOutline = null;
    [SerializeField]
    private Text scoreText = null;
    [SerializeField]
    private Outline scoreOutline = null;

    //--

    private Vector3 titleLocalScale;

    private Vector3 bangBaseLocalScale;
    private Vector3 dingLocalPosition;

    /// <summary>
    /// Next lamp pair to toggle; it wraps at leftLights.Length and also indexes rightLights, so
    /// both arrays need the same length.
    /// </summary>
    private int lightIdx;
    private bool flash = false;

    /// <summary>
    /// angle is the needle position from 0 to 180; cycle counts half sweeps and prevCycle the last
    /// one tapped, starting at -1 so the first sweep accepts a tap.
    /// </summary>
    private float angle = 0f;
    private int score = 0;
    private int cycle = 0;
    private int prevCycle = -1;
    private float sumTime = 0f;

    /// <summary>
    /// Hammer tilt in degrees, kept within 10 to 90, where 90 is the resting pose.
    /// </summary>
    private float rotation = 90f;
    private float rotationDelta = 1f;

    //--

    private HammerGameplayData gameplayData = null;
    private float needleSpeed = 0f;

    private float nextTime = 0f;

    private static readonly string PlusSign = "+";

    private static readonly Color Yellow = new Color(1f, 0.733f, 0f, 1f);
    private static readonly Color Red = new Color(1f, 0.18f, 0.078f, 1f);

    /// <summary>
    /// Score-label tweens of the latest tap; each removes itself on completion, and a new tap kills
    /// what is left so the fades restart.
    /// </summary>
    private List<Tween> tweens = new List<Tween>();

    //--

    private void Start()
    {
        InputSystem.MultiTouchEnabled = false;
        InputSystem.onScreenInputOnUI += OnScreenInputOnUIHandler;

        gameplayData = MiniGamesDatabase.GetHammerGameplayData;

        UpdateNeedleSpeed();
        RefreshZone();

        // The second-to-last bracket entry, so scoreBracket needs at least two values; each tap's
        // points divide it in the tilt formula.
        rotationDelta = gameplayData.scoreBracket[gameplayData.scoreBracket.Length - 2];

        titleLocalScale = title.localScale;

        bangBaseLocalScale = bangBase.localScale;
        dingLocalPosition = ding.localPosition;

        tapButton.gameObject.SetActive(true);

        bang.enabled = false;

        for (int i = 0, length = leftLights.Length; i < length; i++)
        {
            leftLights[i].enabled = false;
            rightLights[i].enabled = false;
        }

        arrow.rotation = Quaternion.Euler(0f, 0f, 10f);

        scoreTitleText.enabled = false;
        scoreText.enabled = false;
    }

    private void OnDestroy()
    {
        InputSystem.MultiTouchEnabled = true;
        InputSystem.onScreenInputOnUI -= OnScreenInputOnUIHandler;
    }

    private void OnEnable()
    {
        EventSystem.Register(this, typeof(MiniGamesEvents));
    }

    private void OnDisable()
    {
        EventSystem.Unregister(this, typeof(MiniGamesEvents));
    }

    public void HandleEvent(System.IComparable gameEvent, object data)
    {
        if (gameEvent is MiniGamesEvents)
        {
            MiniGamesEvents e = (MiniGamesEvents)gameEvent;
            switch (e)
            {
                case MiniGamesEvents.OnMiniGameStopped:
                    CoroutineRunner.RunCoroutine(OnMiniGameStopped());
                    break;
            }
        }
    }

    private void Update()
    {
        if (MiniGamesManager.Instance.IsMiniGameInProgress)
        {
            // Folds sumTime into a triangle wave that runs 0 to 180 and back, e.g. sumTime 250
            // gives 250 % 360 = 250, then 360 - 250 = 110.
            angle = sumTime % 360f;
            if (angle >= 180f)
            {
                angle = 360f - angle;
            }
            arrow.rotation = Quaternion.Euler(0f, 0f, -angle);

            // Advanced after angle is read, so the angle a tap uses matches the needle as drawn
            // this frame.
            sumTime += needleSpeed * Time.deltaTime;

            // A new cycle begins at each end of the sweep, every 180 degrees of travel; the tap
            // button returns once cycle moves past the tapped one.
            cycle = Mathf.FloorToInt(sumTime / 180f);
            if (cycle != prevCycle)
            {
                tapButton.gameObject.SetActive(true);
            }
        }

        // scale runs from 0 to 2, so the title widens by up to 4% while shortening by up to 8%.
        float scale = Mathf.Sin(1.3f * Time.time) + 1f;
        title.localScale = new Vector3(titleLocalScale.x * (1f + 0.02f * scale), titleLocalScale.y * (1f - 0.04f * scale), titleLocalScale.z);

        if (flash)
        {
            if (Time.time >= nextTime)
            {
                leftLights[lightIdx].enabled = !leftLights[lightIdx].enabled;
                rightLights[lightIdx].enabled = !rightLights[lightIdx].enabled;

                lightIdx = (lightIdx + 1) % leftLights.Length;

                nextTime = Time.time + 0.15f;
            }
        }
    }

    private void OnScreenInputOnUIHandler(GameObject target, Vector2 inputPosition)
    {
        // prevCycle = cycle below blocks further taps until Update reaches the next half sweep.
        if (MiniGamesManager.Instance.IsMiniGameInProgress && cycle != prevCycle)
        {
            foreach(Tween tween in tweens)
            {
                tween.Kill();
            }
            tweens.Clear();

            prevCycle = cycle;

            tapButton.gameObject.SetActive(false);

            int zoneIdx = gameplayData.zone.Length - 1;
            // 0 with the needle vertical and 100 at either end, e.g. angle 81 gives 100 * 9 / 90 =
            // 10.
            float proximity = 100f * Mathf.Abs(angle - 90f) / 90f;
            float progress = 0f;
            // zone holds percentage widths from the centre outward; the first running total that
            // reaches proximity wins, e.g. zone {10, 20, 30, 40} gives zone 0 for proximity 10 and
            // zone 1 for 25, and the last zone is kept if none does.
            for (int i = 0, length = gameplayData.zone.Length; i < length; i++)
            {
                progress += gameplayData.zone[i];

                if (proximity <= progress)
                {
                    zoneIdx = i;
                    break;
                }
            }

            // scoreZone and loc share the zone index, so each needs at least as many entries as
            // zone.
            int scoreData = gameplayData.scoreZone[zoneIdx];
            score += scoreData;

            ViewManager.Instance.UpdateView(Evrivik.RCTM.GeneratedEnums.ViewEnum.HammerMiniGameUpdateScore, scoreData);

            // Zones past the gauge count keep the label's previous colour, which scoreText copies
            // in both branches.
            if (zoneIdx < gaugeLeft.Length)
            {
                scoreTitleText.color = gaugeLeft[zoneIdx].color;
            }

            scoreTitleText.text = Localization.Instance.GetLocalizedString(gameplayData.loc[zoneIdx]);

            if (scoreData > 0)
            {
                scoreText.color = scoreTitleText.color;

                scoreText.text = PlusSign + scoreData.ToString();
            }
            else
            {
                scoreText.color = scoreTitleText.color;

                scoreText.text = scoreData.ToString();
            }

            scoreTitleText.enabled = true;
            scoreText.enabled = true;

            Tween tween1 = scoreTitleText.DOFade(0f, 1f).SetEase(Ease.InOutExpo);
            tweens.Add(tween1);
            tween1.OnComplete(() =>
            {
                tweens.Remove(tween1);
            });

            Tween tween2 = scoreText.DOFade(0f, 1f).SetEase(Ease.InOutExpo);
            tweens.Add(tween2);
            tween2.OnComplete(() =>
            {
                tweens.Remove(tween2);
            });

            // Outlines are reset to opaque white because the killed tweens of an earlier tap may
            // have left them partly faded.
            scoreTitleOutline.effectColor = Color.white;
            Tween tween3 = scoreTitleOutline.DOFade(0f, 1f).SetEase(Ease.InOutExpo);
            tweens.Add(tween3);
            tween3.OnComplete(() =>
            {
                tweens.Remove(tween3);
            });

            scoreOutline.effectColor = Color.white;
            Tween tween4 = scoreOutline.DOFade(0f, 1f).SetEase(Ease.InOutExpo);
            tweens.Add(tween4);
            tween4.OnComplete(() =>
            {
                tweens.Remove(tween4);
            });

            Tween tween5 = scoreParent.DOShakePosition(1f, 5f, 8);
            tweens.Add(tween5);
            tween5.OnComplete(() =>
            {
                tweens.Remove(tween5);
            });

            float previousAngle = rotation;

            // E.g. rotation 90, rotationDelta 50 and 10 points give unit 5, maxBackwardAngle 2 / 5
            // * 80 = 32 and deltaAngle 16, so rotation becomes 90 - (16 + 8) = 66; negative points
            // make both terms negative and raise the hammer, and the clamp holds it within 10 to
            // 90.
            float unit = rotationDelta / scoreData;
            float maxBackwardAngle = 2f / unit * (rotation - 10f);
            float deltaAngle = 80f / unit;

            rotation = Mathf.Clamp(rotation - (0.5f * maxBackwardAngle + 0.5f * deltaAngle), 10f, 90f);

            hammer.rotation = Quaternion.Euler(0f, 0f, rotation);

            // Zones 0 to 2 have their own sounds; every later zone plays the bad-timing one.
            if (zoneIdx == 0)
            {
                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.HammerGreatTiming, 1f);
            }
            else if (zoneIdx == 1)
            {
                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.HammerGoodTiming, 1f);
            }
            else if (zoneIdx == 2)
            {
                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.HammerNormalTiming, 1f);
            }
            else
            {
                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.HammerBadTiming, 1f);
            }

            UpdateNeedleSpeed();
        }
    }

    private void UpdateNeedleSpeed()
    {
        // Starts at minSpeed, grows by speedIncrease per speedScoreDelta of the manager's score,
        // and is capped at maxSpeed.
        needleSpeed = Mathf.Min(gameplayData.maxSpeed, gameplayData.minSpeed + MiniGamesManager.Instance.CurrentMiniGameScore / gameplayData.speedScoreDelta * gameplayData.speedIncrease);
    }

    /// <summary>
    /// Fills are cumulative and halved because each band is split between a left and a right image,
    /// e.g. zone {10, 20} gives 0.05 and 0.15; gauges beyond the zone count are hidden.
    /// </summary>
    private void RefreshZone()
    {
        float progress = 0f;
        for (int i = 0, length = gaugeLeft.Length; i < length; i++)
        {
            if (i < gameplayData.zone.Length)
            {
                progress += gameplayData.zone[i] / 100f;
                gaugeLeft[i].fillAmount = gaugeRight[i].fillAmount = 0.5f * progress;

                gaugeLeft[i].enabled = true;
                gaugeRight[i].enabled = true;
            }
            else
            {
                gaugeLeft[i].enabled = false;
                gaugeRight[i].enabled = false;
            }
        }
    }

    //--

    private IEnumerator OnMiniGameStopped()
    {
        tapButton.gameObject.SetActive(false);

        // The 0.28 s wait lines the impact effects up with this bouncing fall to 90 degrees.
        Tween tween = hammer.DORotate(new Vector3(0f, 0f, 90f), 0.8f, RotateMode.Fast).SetEase(Ease.OutBounce);

        yield return new WaitForSeconds(0.28f);

        if (score > 0)
        {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.HammerHammerBell, 1f);

            transform.DOScale(new Vector3(0.9f, 0.9f, 0.9f), 0.025f).SetEase(Ease.InCubic).OnComplete(() =>
            {
                transform.DOScale(Vector3.one, 0.05f).SetEase(Ease.OutSine);
            });
            transform.DOLocalRotate(new Vector3(0f, 0f, RandomNumberGenerator.Instance.Range(0, 2) == 0 ? 2f : -2f), 0.025f).SetEase(Ease.InBack).OnComplete(() =>
            {
                transform.DOLocalRotate(Vector3.zero, 0.05f, RotateMode.Fast).SetEase(Ease.OutBack);
            });

            // Multiplies the current bang scale by 0.5 + score / 50, e.g. score 25 gives 1.0 and
            // score 50 gives 1.5.
            bang.transform.localScale *= 0.5f + (float)score / 50f;

            bang.enabled = true;

            bangBase.DOScale(new Vector3(bangBaseLocalScale.x * 1.05f, bangBaseLocalScale.y * 0.95f, bangBaseLocalScale.z), 0.25f).SetEase(Ease.OutCirc).OnComplete(() =>
            {
                bangBase.DOScale(new Vector3(bangBaseLocalScale.x, bangBaseLocalScale.y, bangBaseLocalScale.z), 0.25f).SetEase(Ease.InCirc);
            });


            // The loops below poll the rising ding each frame, light lamp pairs 0 to 3 as it
            // passes -250, -125, 2 and 131, then pin it at 212 and kill the rise, so each lamp
            // array needs at least four entries.
            Tween tween2 = ding.DOLocalMove(new Vector3(dingLocalPosition.x, dingLocalPosition.y + 1000f, dingLocalPosition.z), 1.5f).SetEase(Ease.OutQuad);

            while (ding.localPosition.y < -250f)
            {
                yield return null;
            }
            leftLights[0].enabled = true;
            rightLights[0].enabled = true;

            while (ding.localPosition.y < -125f)
            {
                yield return null;
            }
            leftLights[1].enabled = true;
            rightLights[1].enabled = true;

            while (ding.localPosition.y < 2f)
            {
                yield return null;
            }
            leftLights[2].enabled = true;
            rightLights[2].enabled = true;

            while (ding.localPosition.y < 131f)
            {
                yield return null;
            }
            leftLights[3].enabled = true;
            rightLights[3].enabled = true;

            while (ding.localPosition.y < 212f)
            {
                yield return null;
            }
            ding.localPosition = new Vector3(ding.localPosition.x, 212f, ding.localPosition.z);
            tween2.Kill();

            // tween is then reused for the ding's fall, so the shared wait below covers that fall
            // after a score, or only the hammer swing otherwise.
            yield return tween.WaitForCompletion();

            tween = ding.DOLocalMove(dingLocalPosition, 0.8f).SetEase(Ease.InCirc);
        }

        yield return tween.WaitForCompletion();

        //--

        yield return new WaitForSeconds(1.5f);

        if (score > 0)
        {
            for (int i = 0, length = leftLights.Length; i < length; i++)
            {
                leftLights[i].enabled = false;
                rightLights[i].enabled = false;
            }
            // Lamps are cleared first so the flashing in Update starts from all off.
            flash = true;
        }

        for (int i = 0; i < tweens.Count; i++)
        {
            yield return tweens[i].WaitForCompletion();
        }

        MiniGamesManager.Instance.FinalizeMiniGame();
    }

    /// <summary>
    /// Hides the bang after 0.1 s and stops the given audio source 0.3 s later if one was passed.
    /// </summary>
    private IEnumerator StopConcurrentEffect(AudioSource bangSfx)
    {
        yield return new WaitForSeconds(0.1f);

        bang.enabled = false;

        yield return new WaitForSeconds(0.3f);

        if (bangSfx != null)
        {
            bangSfx.Stop();
        }
    }
}
