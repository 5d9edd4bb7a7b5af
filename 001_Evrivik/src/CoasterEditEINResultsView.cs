/*
 * Plays the animated results screen for a coaster test run. A ribbon and a title pop in, then
 * excitement, intensity and nausea count up through a base stage, an optional special-insert stage
 * and a design-bonus stage, and finally the total and its rating words appear. ShowResults stores
 * the run data and resets the widgets. Animate builds one main title sequence plus parallel
 * per-stat sequences, and their completion callbacks retitle the panel and start count-up
 * coroutines. OpenPreviousResults can add a comparison with the prior run. Main tweens collect in
 * deathNote and comparison tweens in previousDeathList so each group can be killed at once; the
 * UI_ methods toggle a detailed stats panel, the comparison panel and a slide that hides the top
 * and bottom panels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Evrivik.RCTM.AI.Peeps;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Sound;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Most serialized references below are used directly without checks, so each must be assigned in
/// the inspector.
/// </summary>
public class CoasterEditEINResultsView : MonoBehaviour
{
    /// <summary>
    /// Prefixed only to positive differences; negative numbers already carry their minus sign from
    /// ToString.
    /// </summary>
    private readonly string EIN_DIFF_PLUS_SIGN = "+";
    /// <summary>
    /// Text each main number shows before its first count-up, matching the zeroed current values.
    /// </summary>
    private readonly string EIN_RESULTS_EIN_VALUE_ZERO = "0";
    /// <summary>
    /// Marks an improvement: a rise in excitement or intensity, or a fall in nausea (see
    /// SetEINDifferencesText).
    /// </summary>
    private readonly Color EIN_DIFF_POSITIVE_COLOR = new Color(0.000784f, 0.82353f, 0.000784f);
    /// <summary>
    /// Marks a drop in excitement or intensity, or a rise in nausea.
    /// </summary>
    private readonly Color EIN_DIFF_NEGATIVE_COLOR = new Color(0.92157f, 0.15686f, 0.1137255f);

    /// <summary>
    /// Length in seconds of each LerpValueText count-up; within each stage Animate starts the three
    /// stats 0.6 to 0.7 s apart, so their counts never overlap.
    /// </summary>
    private const float EIN_VALUES_TOTAL_LERP_TIME = 0.3f;

    /// <summary>
    /// Last value handed to each count-up, so it matches what the main number shows or is counting
    /// toward; DesignBonusStep subtracts these from the run totals.
    /// </summary>
    private int currentExcitementValue = 0;
    private int currentIntensityValue = 0;
    private int currentNauseaValue = 0;

    /// <summary>
    /// True while that stat's LerpValueText coroutine runs; a second count-up on the same Text
    /// can't start until the first one ends.
    /// </summary>
    private bool currentlyLerpingExcitementValue = false;
    private bool currentlyLerpingIntensityValue = false;
    private bool currentlyLerpingNauseaValue = false;

    /// <summary>
    /// Kept so StopEINResultsAnimation can stop a running count-up; non-null means one is in
    /// flight.
    /// </summary>
    private IEnumerator excitementValueLerpingCoroutine;
    private IEnumerator intensityValueLerpingCoroutine;
    private IEnumerator nauseaValueLerpingCoroutine;

    /// <summary>
    /// Run data for the current reveal; tween callbacks read it when they fire, so it has to stay
    /// set until the sequences finish.
    /// </summary>
    private CoasterEditEINResultsInfo coasterTestRunResults;

    /// <summary>
    /// Whether the comparison panel is open or opening; UI_OpenPreviousResultsPanel reads it to
    /// choose between opening and closing.
    /// </summary>
    private bool isShowingPreviousResults = false;
    /// <summary>
    /// True when any previous value is non-zero; a previous run that is all zeros counts as having
    /// no earlier results.
    /// </summary>
    private bool hasPreviousresults = false;
    
    private Tween resultTitleTween = null;

    /// <summary>
    /// Snapshot of one test run, passed to ShowResults and also handed whole to the detailed stats
    /// panel. The display runs from base values to base plus insert, and then to these totals.
    /// </summary>
    public struct CoasterEditEINResultsInfo
    {
        public BaseCoasterData baseCoasterData;
        /// <summary>
        /// Amounts the special insert adds on top of the base values; the special stage runs only
        /// if at least one of them is positive.
        /// </summary>
        public int specialInsertExcitementValue;
        public int specialInsertIntensityValue;
        public int specialInsertNauseaValue;
        /// <summary>
        /// Final scores. The design-bonus stage shows the gap between these and the value counted
        /// so far.
        /// </summary>
        public int excitementValue;
        public int intensityValue;
        public int nauseaValue;
        /// <summary>
        /// Not read by this view itself; they reach the detailed stats panel through the whole
        /// struct.
        /// </summary>
        public int coasterLength;
        public float coasterDuration;
        public float averageSpeed;
        public float averageBanking;
        public int dropCount;
        public float airtimeCount;
        public int inversionCount;
        public float averageHigh;
        public float capacity;
        /// <summary>
        /// Scores from the previous run. If all three are zero, no comparison is shown.
        /// </summary>
        public int previousIntensity;
        public int previousExcitement;
        public int previousNausea;

        /// <summary>
        /// The parameter order differs from the field order: the totals come after the ride stats,
        /// and the previous values run excitement, intensity, nausea. Callers have to follow this
        /// signature rather than the field list.
        /// </summary>
        public CoasterEditEINResultsInfo(BaseCoasterData baseCoasterData, int specialInsertExcitementValue, int specialInsertIntensityValue, int specialInsertNauseaValue, 
            int coasterLength, float coasterDuration, float averageSpeed, float averageBanking, int dropCount, float airtimeCount, int inversionCount, float averageHigh, float capacity, int excitementValue,
            int intensityValue, int nauseaValue, int previousExcitement, int previousIntensity, int previousNausea)
        {
            this.baseCoasterData = baseCoasterData;
            this.specialInsertExcitementValue = specialInsertExcitementValue;
            this.specialInsertIntensityValue = specialInsertIntensityValue;
            this.specialInsertNauseaValue = specialInsertNauseaValue;

            this.excitementValue = excitementValue;
            this.intensityValue = intensityValue;
            this.nauseaValue = nauseaValue;

            this.coasterLength = coasterLength;
            this.coasterDuration = coasterDuration;
            this.averageSpeed = averageSpeed;
            this.averageBanking = averageBanking;
            this.dropCount = dropCount;
            this.airtimeCount = airtimeCount;
            this.inversionCount = inversionCount;
            this.averageHigh = averageHigh;
            this.capacity = capacity;

            this.previousIntensity = previousIntensity;
            this.previousExcitement = previousExcitement;
            this.previousNausea = previousNausea;
        }
    }

    [SerializeField] private Text testResultsTitle;
    [SerializeField] private Text previousResultsTitle;
    [SerializeField] private RectTransform ribbon;
    [SerializeField] private RectTransform intensityTitle;
    [SerializeField] private RectTransform excitementTitle;
    [SerializeField] private RectTransform nauseaTitle;
    [SerializeField] private RectTransform intensityRating;
    [SerializeField] private RectTransform excitementRating;
    [SerializeField] private RectTransform nauseaRating;
    /// <summary>
    /// Containers for the main numbers; each one scales up from zero when its stat first pops in.
    /// </summary>
    [SerializeField] private RectTransform intensityNumber;
    [SerializeField] private RectTransform excitementNumber;
    [SerializeField] private RectTransform nauseaNumber;

    [SerializeField] private RectTransform testResultsButtonsPanel;
    [SerializeField] private RectTransform testResultsEINStatsPanel;

    /// <summary>
    /// The running main numbers, animated by LerpValueText.
    /// </summary>
    [SerializeField] private Text excitementValueText;
    [SerializeField] private Text intensityValueText;
    [SerializeField] private Text nauseaValueText;

    /// <summary>
    /// Small per-stage badges that show what each stage adds; Animate pops them in and out again at
    /// every stage.
    /// </summary>
    [SerializeField] private RectTransform excitementAddedValueRectTransform;
    [SerializeField] private RectTransform intensityAddedValueRectTransform;
    [SerializeField] private RectTransform nauseaAddedValueRectTransform;

    [SerializeField] private Text excitementAddedValueText;
    [SerializeField] private Text intensityAddedValueText;
    [SerializeField] private Text nauseaAddedValueText;

    /// <summary>
    /// Rating words for the totals. ShowResults fills them, but they stay inactive until the
    /// total-score title lands.
    /// </summary>
    [SerializeField] private Text excitementRatingText;
    [SerializeField] private Text intensityRatingText;
    [SerializeField] private Text nauseaRatingText;

    /// <summary>
    /// Comparison panel for the previous run. Its parts start at zero scale, so activating it shows
    /// nothing until OpenPreviousResults animates them.
    /// </summary>
    [SerializeField] private RectTransform previousResultsTransform;
    [SerializeField] private RectTransform openClosePreviousResultsArrowImage;
    [SerializeField] private RectTransform openClosePreviousResultsArrowObject;

    [SerializeField] private Text previousResultsExcitementText;
    [SerializeField] private Text previousResultsIntensityText;
    [SerializeField] private Text previousResultsNauseaText;

    [SerializeField] private Text previousResultsExcitementRatingText;
    [SerializeField] private Text previousResultsIntensityRatingText;
    [SerializeField] private Text previousResultsNauseaRatingText;

    /// <summary>
    /// Change against the previous run for each stat, filled by SetEINDifferencesText.
    /// </summary>
    [SerializeField] private Text previousResultsExcitementDifferenceText;
    [SerializeField] private Text previousResultsIntensityDifferenceText;
    [SerializeField] private Text previousResultsNauseaDifferenceText;
    [SerializeField] private RectTransform previousBackground;

    [Space]
    [SerializeField] private Transform detailedStatsPanelAnchor;
    [SerializeField] private GameObject detailedStatsPanelPrefab;

    [Space]
    [SerializeField] private Transform hideShowPanelsButton;
    [SerializeField] private GameObject titleAreaValidateButton;
    [SerializeField] private Transform topPanelTransform;
    [SerializeField] private Transform bottomPanelTransform;
    /// <summary>
    /// Active during the hide/show rotation and switched off when the rotation completes.
    /// </summary>
    [SerializeField] private GameObject blockingPanel;

    private bool areResultPanelsHidden = false;
    /// <summary>
    /// Rotation of the hide/show button while the panels are hidden.
    /// </summary>
    private Vector3 hideShowPanelsButtonRotation = new Vector3(0.0f, 0.0f, 180.0f);

    /// <summary>
    /// -1 marks a position not yet captured. The first hide reads the panel's current local y as
    /// its on-screen value and offsets it by the delta.
    /// </summary>
    private float topOffScreenPosition = -1f;
    private float topOnScreenPosition = -1f;
    /// <summary>
    /// To hide, the top panel moves up by this amount and the bottom panel moves down by
    /// bottomPositionDelta.
    /// </summary>
    private float topPositionDelta = 600f;

    private float bottomOffScreenPosition = -1f;
    private float bottomOnScreenPosition = -1f;
    private float bottomPositionDelta = 250f;

    /// <summary>
    /// Duration of both the slides and the button rotation; the ease applies only to the slides.
    /// </summary>
    private const float hideShowAnimationTime = 0.5f;
    private const Ease hideShowAnimationEase = Ease.OutCubic;

    /// <summary>
    /// Stages of the reveal; SetTitleAndValues picks the title and badge values for each one.
    /// </summary>
    public enum EIN_RESULTS_STEP
    {
        BaseSetStep,
        SpecialInsertStep,
        DesignBonusStep,
        TotalScoreStep,
        None
    }

    /// <summary>
    /// Created by the first More Info press and reused after that.
    /// </summary>
    private InfoPanelStatsPanel statsPanel;
    /// <summary>
    /// True while a comparison open or close sequence plays, so the next toggle kills that sequence
    /// first.
    /// </summary>
    private bool isChangingPreviousState = false;

    /// <summary>
    /// Base timing units in seconds for Animate; most intervals are sums of these, e.g. bigDelay +
    /// smallDelay * delayMultiplier = 1 + 0.2 * 3 = 1.6 s.
    /// </summary>
    private float bigDelay = 1f;
    private float smallDelay = .2f;
    /// <summary>
    /// Wait before the comparison panel opens on its own. The main title sequence lasts about 11.7
    /// s without a special insert and about 15.4 s with one, so these values start the opening near
    /// its end.
    /// </summary>
    private float previousResultDelay = 11.5f;
    private float previousResultDelaySpecial = 15.3f;
    /// <summary>
    /// Overshoot amount passed to the Back eases.
    /// </summary>
    private float elasticity = 1.5f;
    private float delayMultiplier = 3f;
    /// <summary>
    /// Pop-ins overshoot on the way in and pull back before shrinking out.
    /// </summary>
    private Ease entryEase = Ease.OutBack;
    private Ease exitEase = Ease.InBack;
    /// <summary>
    /// Each pop-in first snaps to this small scale over fragmentedDelay, and the pop sound plays
    /// when that tween completes; a second tween then grows the element to full size.
    /// </summary>
    private Vector3 fragmentedScale = Vector3.one * 0.1f;
    private float fragmentedDelay = .02f;

    /// <summary>
    /// Holds every tween of the main reveal, so ResetEverything can kill them together.
    /// </summary>
    List<Tween> deathNote = new List<Tween>();
    /// <summary>
    /// Holds the comparison panel's tweens, killed by ResetPreviousResults.
    /// </summary>
    List<Tween> previousDeathList = new List<Tween>();


    /// <summary>
    /// Entry point for a new reveal. It resets counters, texts and scales so each widget starts
    /// hidden, stores the run data, and fills the rating and comparison texts from the totals. It
    /// then calls Animate.
    /// </summary>
    public void ShowResults(CoasterEditEINResultsInfo coasterEditEINResultsInfo)
    {
        //reset result vars
        currentExcitementValue = 0;
        currentIntensityValue = 0;
        currentNauseaValue = 0;
        excitementValueText.text = EIN_RESULTS_EIN_VALUE_ZERO;
        intensityValueText.text = EIN_RESULTS_EIN_VALUE_ZERO;
        nauseaValueText.text = EIN_RESULTS_EIN_VALUE_ZERO;

        // Cleared so that the first UpdateXValueText call of this reveal starts a count-up from
        // zero.
        currentlyLerpingExcitementValue = false;
        currentlyLerpingIntensityValue = false;
        currentlyLerpingNauseaValue = false;

        excitementValueLerpingCoroutine = null;
        intensityValueLerpingCoroutine = null;
        nauseaValueLerpingCoroutine = null;

        //prepare for animation
        previousBackground.localScale = new Vector3(1f, 0f, 1f);

        // Ratings are worked out from the totals now; the final stage reveals them later.
        SetIntensityRatingText(coasterEditEINResultsInfo.intensityValue);
        SetExcitementRatingText(coasterEditEINResultsInfo.excitementValue);
        SetNauseaRatingText(coasterEditEINResultsInfo.nauseaValue);

        excitementRatingText.gameObject.SetActive(false);
        intensityRatingText.gameObject.SetActive(false);
        nauseaRatingText.gameObject.SetActive(false);

        previousResultsIntensityRatingText.transform.localScale = Vector3.zero;
        previousResultsExcitementRatingText.transform.localScale = Vector3.zero;
        previousResultsNauseaRatingText.transform.localScale = Vector3.zero;
        previousResultsIntensityText.transform.localScale = Vector3.zero;
        previousResultsExcitementText.transform.localScale = Vector3.zero;
        previousResultsNauseaText.transform.localScale = Vector3.zero;

        // Has to be stored before Animate runs, because Animate's callbacks read it when they
        // fire.
        coasterTestRunResults = coasterEditEINResultsInfo;

        //set panel
        testResultsTitle.text = Localization.Instance.GetLocalizedString("view__coaster_result__base_set");
        // Badges start with the base-set contribution; later stages rewrite them through
        // SetTitleAndValues.
        intensityAddedValueText.text = coasterTestRunResults.baseCoasterData.Intensity.ToString();
        excitementAddedValueText.text = coasterTestRunResults.baseCoasterData.Excitement.ToString();
        nauseaAddedValueText.text = coasterTestRunResults.baseCoasterData.Nausea.ToString();

        SetPreviousIntensityValueAndRatingText(coasterEditEINResultsInfo.previousIntensity);
        SetPreviousExcitementValueAndRatingText(coasterEditEINResultsInfo.previousExcitement);
        SetPreviousNauseaValueAndRatingText(coasterEditEINResultsInfo.previousNausea);
        // Each difference is total minus previous; e.g. excitement 52 after 47 gives +5.
        SetEINDifferencesText(coasterEditEINResultsInfo.excitementValue - coasterEditEINResultsInfo.previousExcitement,
            coasterEditEINResultsInfo.intensityValue - coasterEditEINResultsInfo.previousIntensity,
            coasterEditEINResultsInfo.nauseaValue - coasterEditEINResultsInfo.previousNausea);

        // Example: previous values (0, 0, 0) make this false, so neither the comparison panel nor
        // its arrow appears.
        hasPreviousresults = (coasterEditEINResultsInfo.previousExcitement != 0 || coasterEditEINResultsInfo.previousIntensity != 0 ||
                              coasterEditEINResultsInfo.previousNausea != 0);

        testResultsTitle.gameObject.SetActive(true);
        // A stats panel left open from an earlier run is hidden here.
        if (statsPanel != null)
        {
            statsPanel.gameObject.SetActive(false);
        }

        // Stays hidden until OpenPreviousResults activates it. The arrow object stays off until
        // the last rating pops in.
        previousResultsTransform.gameObject.SetActive(false);
        SetArrowRotation(false);
        openClosePreviousResultsArrowObject.gameObject.SetActive(false);

        // Restores panels that CloseResultsScreen deactivated.
        testResultsEINStatsPanel.gameObject.SetActive(true);
        testResultsButtonsPanel.gameObject.SetActive(true);
        // StopEINResultsAnimation may have deactivated the badges during an earlier run, so they
        // are enabled again at full scale.
        excitementAddedValueRectTransform.gameObject.SetActive(true);
        excitementAddedValueRectTransform.transform.localScale = Vector3.one;
        intensityAddedValueRectTransform.gameObject.SetActive(true);
        intensityAddedValueRectTransform.transform.localScale = Vector3.one;
        nauseaAddedValueRectTransform.gameObject.SetActive(true);
        nauseaAddedValueRectTransform.transform.localScale = Vector3.one;

        // The view has to be active before Animate, because its callbacks call StartCoroutine,
        // which Unity refuses on an inactive object.
        gameObject.SetActive(true);

        // Everything that pops in starts at zero scale.
        testResultsTitle.gameObject.transform.localScale = Vector3.zero;
        ribbon.localScale = Vector3.zero;
        intensityTitle.localScale = Vector3.zero;
        excitementTitle.localScale = Vector3.zero;
        nauseaTitle.localScale = Vector3.zero;
        intensityNumber.localScale = Vector3.zero;
        excitementNumber.localScale = Vector3.zero;
        nauseaNumber.localScale = Vector3.zero;
        previousResultsTitle.transform.localScale = Vector3.zero;

        // The ribbon grows from a tenth of its size; this replaces the zero set just above.
        ribbon.localScale = new Vector3(.1f, .1f, .1f);
        testResultsTitle.transform.localScale = Vector3.zero;
        intensityTitle.transform.localScale = Vector3.zero;

        Animate();
    }

    /// <summary>
    /// Builds and plays the reveal. T1 drives the title; T2C, T3C and T4C run in parallel and
    /// handle the intensity, excitement and nausea numbers and badges, while T2A, T3A and T4A pop
    /// their labels. The sequences are coordinated only by timing. Each badge exit must finish
    /// before T1's title exit, whose callback rewrites the badges, and each number callback must
    /// have stored its value before the design stage subtracts it. Changing any delay below can
    /// break that order.
    /// </summary>
    private void Animate()
    {
        bool hasSpecial = false;
        // The ribbon scales on each axis with its own tween, outside any sequence; Y finishes 0.15
        // s before X and Z.
        Tweener a = ribbon.DOScaleY(1f, bigDelay - .15f).SetEase(Ease.InOutBack, elasticity);
        deathNote.Add(a);
        Tweener f = ribbon.DOScaleX(1f, bigDelay).SetEase(Ease.InOutBack, elasticity);
        deathNote.Add(f);
        Tweener g = ribbon.DOScaleZ(1f, bigDelay).SetEase(Ease.InOutBack, elasticity);
        deathNote.Add(g);

        // Title: waits 0.2 s, then grows to full size by 1.2 s.
        Sequence T1 = DOTween.Sequence();
        deathNote.Add(T1);
        Tweener T1B = testResultsTitle.transform.DOScale(Vector3.one, bigDelay).SetEase(entryEase, elasticity);
        deathNote.Add(T1B);
        T1.AppendInterval(smallDelay).Append(T1B);

        Sequence T2A = DOTween.Sequence();
        deathNote.Add(T2A);
        Tweener T2B = intensityTitle.transform.DOScale(Vector3.one, smallDelay).SetEase(entryEase, elasticity);
        deathNote.Add(T2B);
        T2A.AppendInterval(bigDelay).Append(T2B);

        // Intensity number: after 1 s it snaps to a small scale with a sound, then grows, and at
        // 1.22 s starts counting up to the base intensity.
        Sequence T2C = DOTween.Sequence();
        deathNote.Add(T2C);
        T2C.AppendInterval(bigDelay);
        Tweener T2D1 = intensityNumber.DOScale(fragmentedScale, fragmentedDelay).SetEase(entryEase).OnComplete(() =>
        {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.StatsPopIn);
        });
        Tweener T2D2 = intensityNumber.DOScale(Vector3.one, smallDelay).SetEase(entryEase).OnComplete(() =>
        {
            // Stores the base value in currentIntensityValue, which the later stages build on.
            UpdateIntensityValueText(coasterTestRunResults.baseCoasterData.Intensity);
        });
        deathNote.Add(T2D2);
        deathNote.Add(T2D1);
        T2C.Append(T2D1).Append(T2D2);

        Sequence T3A = DOTween.Sequence();
        deathNote.Add(T3A);
        Tweener T3B = excitementTitle.transform.DOScale(Vector3.one, smallDelay).SetEase(entryEase, elasticity);
        deathNote.Add(T3B);
        // Excitement label and number start 0.6 s after intensity, at 1 + 0.2 * 3 = 1.6 s.
        T3A.AppendInterval(bigDelay + smallDelay * delayMultiplier).Append(T3B);

        Sequence T3C = DOTween.Sequence();
        deathNote.Add(T3C);
        T3C.AppendInterval(bigDelay + smallDelay * delayMultiplier);
        Tweener T3D1 = excitementNumber.DOScale(fragmentedScale, fragmentedDelay).SetEase(entryEase).OnComplete(() =>
        {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.StatsPopIn);
        });
        Tweener T3D2 = excitementNumber.DOScale(Vector3.one, smallDelay).SetEase(entryEase).OnComplete(() =>
        {
            UpdateExcitementValueText(coasterTestRunResults.baseCoasterData.Excitement);
        });
        deathNote.Add(T3D1);
        deathNote.Add(T3D2);
        T3C.Append(T3D1).Append(T3D2);

        Sequence T4A = DOTween.Sequence();
        deathNote.Add(T4A);
        Tweener T4B = nauseaTitle.transform.DOScale(Vector3.one, smallDelay).SetEase(entryEase, elasticity);
        deathNote.Add(T4B);
        // Here T4 is 1.6 s and T5 is 2.2 s; both are reassigned before the design-bonus stage.
        float T4 = (smallDelay * delayMultiplier + bigDelay);
        float T5 = (bigDelay + smallDelay * delayMultiplier * 2f);
        // Nausea starts another 0.6 s later, at 2.2 s.
        T4A.AppendInterval(T5).Append(T4B);

        Sequence T4C = DOTween.Sequence();
        deathNote.Add(T4C);
        T4C.AppendInterval(T5);
        Tweener T4D1 = nauseaNumber.DOScale(fragmentedScale, fragmentedDelay).SetEase(entryEase).OnComplete(() =>
        {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.StatsPopIn);
        });
        Tweener T4D2 = nauseaNumber.DOScale(Vector3.one, smallDelay).SetEase(entryEase).OnComplete(() =>
        {
            UpdateNauseaValueText(coasterTestRunResults.baseCoasterData.Nausea);
        });
        deathNote.Add(T4D1);
        deathNote.Add(T4D2);
        T4C.Append(T4D1).Append(T4D2);

        //delays
        T2C.AppendInterval(T5); 
        // These gaps bring all three base-stage sequences to 3.42 s, so their badge exits below
        // all end at 3.62 s, before the title exit ends at 3.9 s.
        T3C.AppendInterval(bigDelay + smallDelay * delayMultiplier);
        T4C.AppendInterval(bigDelay);

        // Only positive insert values count; if every insert value is zero or negative, the
        // special stage is skipped.
        hasSpecial = coasterTestRunResults.specialInsertExcitementValue > 0 || coasterTestRunResults.specialInsertIntensityValue > 0 ||
                     coasterTestRunResults.specialInsertNauseaValue > 0;

        // The title shrinks from 3.4 s to 3.9 s. When it completes, it switches to the next
        // stage's title and badge values while the badges are still hidden.
        Tweener T6Ar1 = testResultsTitle.transform.DOScale(Vector3.zero, bigDelay * .5f).SetEase(exitEase, elasticity).OnComplete(
            () =>
            {
                if (hasSpecial)
                {
                    SetTitleAndValues(EIN_RESULTS_STEP.SpecialInsertStep);
                }
                else
                {
                    SetTitleAndValues(EIN_RESULTS_STEP.DesignBonusStep);
                }
            }
        );

        deathNote.Add(T6Ar1);

        T1.AppendInterval(T5).Append(T6Ar1);

        //exits from step 1
        Tweener T6B = intensityAddedValueRectTransform.transform.DOScale(Vector3.zero, smallDelay).SetEase(exitEase, elasticity);
        deathNote.Add(T6B);
        Tweener T6C = excitementAddedValueRectTransform.transform.DOScale(Vector3.zero, smallDelay).SetEase(exitEase, elasticity);
        deathNote.Add(T6C);
        Tweener T6D = nauseaAddedValueRectTransform.transform.DOScale(Vector3.zero, smallDelay).SetEase(exitEase, elasticity);
        deathNote.Add(T6D);
        // The badges shrink away so the next stage's values can be written while they are
        // invisible.
        T2C.Append(T6B);
        T3C.Append(T6C);
        T4C.Append(T6D);

        // Special stage: the title pops back between 4.2 and 5.2 s, and the numbers count from
        // base to base plus insert; e.g. base 40 and insert 5 make intensity count from 40 to 45.
        if (hasSpecial)
        {
            T1.AppendInterval(smallDelay);

            Tweener T7Ar0 = testResultsTitle.transform.DOScale(fragmentedScale, bigDelay * .1f).SetEase(entryEase, elasticity).OnComplete(
                () => { SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen); });
            deathNote.Add(T7Ar0);
            T1.Append(T7Ar0);
            
            Tweener T7Ar1 = testResultsTitle.transform.DOScale(Vector3.one, bigDelay).SetEase(entryEase, elasticity);
            deathNote.Add(T7Ar1);
            T1.Append(T7Ar1);

            Tweener T7B1 = intensityAddedValueRectTransform.transform.DOScale(fragmentedScale, fragmentedDelay).SetEase(entryEase).OnComplete(
                    () =>
                    {
                        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.StatsPopIn);
                    });
            Tweener T7B2 = intensityAddedValueRectTransform.transform.DOScale(Vector3.one, smallDelay).SetEase(entryEase).OnComplete(
                () =>
                {
                    UpdateIntensityValueText(coasterTestRunResults.baseCoasterData.Intensity + coasterTestRunResults.specialInsertIntensityValue);
                });
            deathNote.Add(T7B1);
            deathNote.Add(T7B2);

            Tweener T7C1 = excitementAddedValueRectTransform.transform.DOScale(fragmentedScale, fragmentedDelay).SetEase(entryEase).OnComplete(
                    () =>
                    {
                        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.StatsPopIn);
                    });
            Tweener T7C2 = excitementAddedValueRectTransform.transform.DOScale(Vector3.one, smallDelay).SetEase(entryEase).OnComplete(
                () =>
                {
                    UpdateExcitementValueText(coasterTestRunResults.baseCoasterData.Excitement + coasterTestRunResults.specialInsertExcitementValue);
                });
            deathNote.Add(T7C1);
            deathNote.Add(T7C2);

            Tweener T7D1 = nauseaAddedValueRectTransform.transform.DOScale(fragmentedScale, fragmentedDelay).SetEase(entryEase).OnComplete(
                    () =>
                    {
                        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.StatsPopIn);
                    });
            Tweener T7D2 = nauseaAddedValueRectTransform.transform.DOScale(Vector3.one, smallDelay).SetEase(entryEase).OnComplete(
                () =>
                {
                    UpdateNauseaValueText(coasterTestRunResults.baseCoasterData.Nausea + coasterTestRunResults.specialInsertNauseaValue);
                });
            deathNote.Add(T7D1);
            deathNote.Add(T7D2);

            // The intensity badge returns at 4.84 s (3.62 + 1 + 0.22); excitement follows at 5.44
            // s and nausea at 6.04 s, using T4 = 1.6 and T5 = 2.2.
            T2C.AppendInterval(bigDelay).Append(T7B1).Append(T7B2);
            T3C.AppendInterval(T4).Append(T7C1).Append(T7C2);
            T4C.AppendInterval(T5).Append(T7D1).Append(T7D2);

            Tweener T9Ar0 = intensityAddedValueRectTransform.transform.DOScale(Vector3.zero, smallDelay).SetEase(exitEase, elasticity);
            deathNote.Add(T9Ar0);
            Tweener T9Br0 = excitementAddedValueRectTransform.transform.DOScale(Vector3.zero, smallDelay).SetEase(exitEase, elasticity);
            deathNote.Add(T9Br0);
            Tweener T9Cr0 = nauseaAddedValueRectTransform.transform.DOScale(Vector3.zero, smallDelay).SetEase(exitEase, elasticity);
            deathNote.Add(T9Cr0);

            // All three badges are gone by 7.24 s, before T9Ar1 below finishes at 7.6 s and
            // rewrites them for the design stage.
            T2C.AppendInterval(T5).Append(T9Ar0);
            T3C.AppendInterval(T4).Append(T9Br0);
            T4C.AppendInterval(bigDelay).Append(T9Cr0);

            Tweener T9Ar1 = testResultsTitle.transform.DOScale(Vector3.zero, bigDelay * .5f).SetEase(exitEase, elasticity).OnComplete(
                () =>
                {
                    SetTitleAndValues(EIN_RESULTS_STEP.DesignBonusStep);
                }
            );

            deathNote.Add(T9Ar1);
            // Waits 1.9 s (1 + 0.2 * 3 * 1.5) after the title lands at 5.2 s.
            T1.AppendInterval(bigDelay + smallDelay * delayMultiplier * 1.5f).Append(T9Ar1);
        }

        // Design-bonus stage, reached whether or not the special stage ran; the times given below
        // are for the run without it.
        T1.AppendInterval(smallDelay);

        Tweener T10Ar0 = testResultsTitle.transform.DOScale(fragmentedScale, bigDelay * .1f).SetEase(entryEase, elasticity).OnComplete(
            () => { SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen); });
        deathNote.Add(T10Ar0);
        Tweener T10Ar1 = testResultsTitle.transform.DOScale(Vector3.one, bigDelay).SetEase(entryEase, elasticity);
        deathNote.Add(T10Ar1);
        T1.Append(T10Ar0);
        T1.Append(T10Ar1);

        Tweener T10B1 = intensityAddedValueRectTransform.transform.DOScale(fragmentedScale, fragmentedDelay).SetEase(entryEase).OnComplete(
                () =>
                {
                    SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.StatsPopIn);
                });
        // Counts to the run total. SetTitleAndValues has already shown the total minus the current
        // value, so the badge equals exactly what this count-up adds.
        Tweener T10B2 = intensityAddedValueRectTransform.transform.DOScale(Vector3.one, smallDelay).SetEase(entryEase).OnComplete(
            () =>
            {
                UpdateIntensityValueText(coasterTestRunResults.intensityValue);
            });        
        deathNote.Add(T10B1);
        deathNote.Add(T10B2);

        Tweener T10C1 = excitementAddedValueRectTransform.transform.DOScale(fragmentedScale, fragmentedDelay).SetEase(entryEase).OnComplete(
                () =>
                {
                    SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.StatsPopIn);
                });
        Tweener T10C2 = excitementAddedValueRectTransform.transform.DOScale(Vector3.one, smallDelay).SetEase(entryEase).OnComplete(
            () =>
            {
                UpdateExcitementValueText(coasterTestRunResults.excitementValue);
            });
        deathNote.Add(T10C1);
        deathNote.Add(T10C2);

        Tweener T10D1 = nauseaAddedValueRectTransform.transform.DOScale(fragmentedScale, fragmentedDelay).SetEase(entryEase).OnComplete(
                () =>
                {
                    SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.StatsPopIn);
                });
        Tweener T10D2 = nauseaAddedValueRectTransform.transform.DOScale(Vector3.one, smallDelay).SetEase(entryEase).OnComplete(
            () =>
            {
                UpdateNauseaValueText(coasterTestRunResults.nauseaValue);
            });
        deathNote.Add(T10D1);
        deathNote.Add(T10D2);

        // The intensity badge returns at 5.04 s (3.62 + 1.2 + 0.22).
        T2C.AppendInterval(smallDelay + bigDelay).Append(T10B1).Append(T10B2);

        // From here on T4 is 1.9 s and T5 is 2.5 s, which puts excitement 0.7 s and nausea 1.3 s
        // behind intensity, at 5.74 s and 6.34 s.
        T4 = (smallDelay * delayMultiplier * 1.5f + bigDelay);
        T5 = (smallDelay * delayMultiplier * 2.5f + bigDelay);
        T3C.AppendInterval(T4).Append(T10C1).Append(T10C2);
        T4C.AppendInterval(T5).Append(T10D1).Append(T10D2);

        Tweener T11Ar0 = intensityAddedValueRectTransform.transform.DOScale(Vector3.zero, smallDelay * 2f).SetEase(exitEase, elasticity);
        deathNote.Add(T11Ar0);
        Tweener T11Br0 = excitementAddedValueRectTransform.transform.DOScale(Vector3.zero, smallDelay * 2f).SetEase(exitEase, elasticity);
        deathNote.Add(T11Br0);
        Tweener T11Cr0 = nauseaAddedValueRectTransform.transform.DOScale(Vector3.zero, smallDelay * 2f).SetEase(exitEase, elasticity);
        deathNote.Add(T11Cr0);
        
        // The badges leave for good, all gone by about 8.04 s, before the title exit below reaches
        // the total-score stage at 8.6 s.
        T2C.AppendInterval(T5).Append(T11Ar0);
        T3C.AppendInterval(T4).Append(T11Br0);
        T4C.AppendInterval(bigDelay + smallDelay).Append(T11Cr0);

        Tweener T11Ar1 = testResultsTitle.transform.DOScale(Vector3.zero, bigDelay * .5f).SetEase(exitEase, elasticity).OnComplete
                                                     (
                                                                                 () =>
                                                                                 {
                                                                                     SetTitleAndValues(EIN_RESULTS_STEP.TotalScoreStep);
                                                                                 }
                                                     );
        
        deathNote.Add(T11Ar1);
        // The title waits 2.9 s after landing at 5.2 s, then shrinks. Its completion switches to
        // the total-score title, which leaves the badges as they are.
        T1.AppendInterval(bigDelay * 2f + smallDelay * delayMultiplier * 1.5f).Append(T11Ar1);

        T1.AppendInterval(smallDelay);

        Tweener T12Ar0 = testResultsTitle.transform.DOScale(fragmentedScale, bigDelay * .1f).SetEase(entryEase, elasticity).OnComplete(
                                                                                            () => { SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen); });
        // When the total title finishes growing (9.9 s without the special stage), the rating
        // words are enabled at zero scale, ready for the pops appended at the end of T1.
        Tweener T12Ar1 = testResultsTitle.transform.DOScale(Vector3.one, bigDelay).SetEase(entryEase, elasticity).OnComplete
                                                     (
                                                                                 () =>
                                                                                 {
                                                                                     intensityRatingText.gameObject.SetActive(true);
                                                                                     intensityRatingText.transform.localScale = Vector3.zero;

                                                                                     excitementRatingText.gameObject.SetActive(true);
                                                                                     excitementRatingText.transform.localScale = Vector3.zero;

                                                                                     nauseaRatingText.gameObject.SetActive(true);
                                                                                     nauseaRatingText.transform.localScale = Vector3.zero;
                                                                                 }
                                                     );
        deathNote.Add(T12Ar0);
        T1.Append(T12Ar0);
        deathNote.Add(T12Ar1);
        T1.Append(T12Ar1);

        Tweener T12C = intensityRatingText.transform.DOScale(Vector3.one, smallDelay * 2f).SetEase(entryEase, elasticity).OnStart(
                () =>
                {
                    SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.StatsPopIn);
                });
        deathNote.Add(T12C);
        Tweener T12B = excitementRatingText.transform.DOScale(Vector3.one, smallDelay * 2f).SetEase(entryEase, elasticity).OnStart(
            () =>
            {
                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.StatsPopIn);
            });
        deathNote.Add(T12B);
        // Last rating pop. When it completes, the arrow appears only if previous results exist,
        // and the comparison is marked as open even when it doesn't, matching the automatic
        // opening started below.
        Tweener T12D = nauseaRatingText.transform.DOScale(Vector3.one, smallDelay * 2f).SetEase(entryEase, elasticity).OnComplete(
                                                                                                                                                                                     () =>
                                                                                                                                                                                     {
                                                                                                                                                                                         openClosePreviousResultsArrowObject.gameObject.SetActive(hasPreviousresults);
                                                                                                                                                                                         isShowingPreviousResults = true;
                                                                                                                                                                                         SetArrowRotation(true);
                                                                                                                                                                                         
                                                                                                                                                                                     }    
                                                                                                                                                                );
        T12D.OnStart(()=>
        {
                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.StatsPopIn);
            });

        deathNote.Add(T12D);

        // The comparison sequence starts now but begins with a long interval, so it runs alongside
        // T1 and opens near T1's end.
        if (hasPreviousresults)
        {
            if (hasSpecial)
            {
                OpenPreviousResults(smallDelay, previousResultDelaySpecial);
            }
            else
            {
                OpenPreviousResults(smallDelay, previousResultDelay);
            }
        }

        // Each rating pops 0.2 s after the one before finishes, so T1 ends about 11.7 s in, or
        // 15.4 s with the special stage.
        T1.AppendInterval(smallDelay).Append(T12C);
        T1.AppendInterval(smallDelay).Append(T12B);
        T1.AppendInterval(smallDelay).Append(T12D);
        
        T2A.Play();
        T2C.Play();
        T3A.Play();
        T3C.Play();
        T4A.Play();
        T4C.Play();

        // T1 is the longest chain: the stat sequences end by about 8 s, or 11.6 s with the special
        // stage. So when T1 completes, ResetEverything only kills and clears finished tweens; the
        // comparison tweens are in their own list and aren't touched.
        T1.Play().OnComplete(ResetEverything);
    }

    /// <summary>
    /// Grows the comparison panel. The background opens, the title pops, then each stat's previous
    /// value appears followed by its rating word, starting with intensity. previousDelay is the
    /// wait before anything moves, and delay is both the length of each value pop and the gap
    /// between stats. From the button (0.2 and 0.2) the whole opening takes about 3.77 s, and
    /// isChangingPreviousState stays true until it completes.
    /// </summary>
    private void OpenPreviousResults(float delay, float previousDelay)
    {
        // Quarter-second gap between the title and the first stat.
        float delay2 = bigDelay * .25f;

        isChangingPreviousState = true;

        Sequence T1 = DOTween.Sequence();
        T1.AppendInterval(previousDelay);
        previousDeathList.Add(T1);

        // Activated at once. Nothing appears yet because ShowResults left the background flat and
        // every text at zero scale.
        previousResultsTransform.gameObject.SetActive(true);

        // The background snaps to 0.1 height with the open sound, then unfolds to full height over
        // 0.5 s.
        Tweener T2A1 = previousBackground.DOScaleY(fragmentedScale.y, fragmentedDelay).SetEase(entryEase, elasticity).OnComplete
                                                    (
                                                                                () =>
                                                                                {
                                                                                    SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);
                                                                                }
                                                    );
        Tweener T2A2 = previousBackground.DOScaleY(1f, bigDelay * .5f).SetEase(entryEase, elasticity);

        previousDeathList.Add(T2A1);
        T1.Append(T2A1);
        previousDeathList.Add(T2A2);
        T1.Append(T2A2);

        T1.AppendInterval(delay);

        // titles
        Tweener T2A = previousResultsTitle.transform.DOScale(Vector3.one, bigDelay).SetEase(entryEase, elasticity).OnStart(
                () =>
                {
                    SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.StatsPopIn);
                });
        T1.Append(T2A);
        previousDeathList.Add(T2A);

        T1.AppendInterval(delay2);

        Tweener T2B = previousResultsIntensityText.transform.DOScale(Vector3.one, delay).SetEase(entryEase, elasticity).OnStart(
            () =>
            {
                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.StatsPopIn);
            });
        Tweener T2B1 = previousResultsIntensityRatingText.transform.DOScale(Vector3.one, delay).SetEase(entryEase, elasticity);
        previousDeathList.Add(T2B);
        T1.Append(T2B);
        previousDeathList.Add(T2B1);
        T1.Append(T2B1);

        T1.AppendInterval(delay);

        Tweener T2C = previousResultsExcitementText.transform.DOScale(Vector3.one, delay).SetEase(entryEase, elasticity).OnStart(
            () =>
            {
                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.StatsPopIn);
            });
        Tweener T2C1 = previousResultsExcitementRatingText.transform.DOScale(Vector3.one, delay).SetEase(entryEase, elasticity);
        previousDeathList.Add(T2C);
        T1.Append(T2C);
        previousDeathList.Add(T2C1);
        T1.Append(T2C1);

        T1.AppendInterval(delay);

        Tweener T2D = previousResultsNauseaText.transform.DOScale(Vector3.one, delay).SetEase(entryEase, elasticity).OnStart(
            () =>
            {
                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.StatsPopIn);
            });
        Tweener T2D1 = previousResultsNauseaRatingText.transform.DOScale(Vector3.one, delay).SetEase(entryEase, elasticity);
        previousDeathList.Add(T2D);
        T1.Append(T2D);
        previousDeathList.Add(T2D1);
        T1.Append(T2D1);

        // When it completes, the finished tweens are killed and the list is cleared, so the next
        // toggle starts with an empty list.
        T1.Play().OnComplete(() =>
        {
            ResetPreviousResults();
            isChangingPreviousState = false;
        });
    }

    /// <summary>
    /// Plays OpenPreviousResults in reverse order: nausea, excitement, intensity, the title, then
    /// the background folds. The parameter hides the field of the same name. The toggle passes
    /// fragmentedDelay, so each of the seven text shrinks lasts 0.02 s and the whole close about
    /// 0.18 s.
    /// </summary>
    private void ClosePreviousResults(float smallDelay)
    {
        isChangingPreviousState = true;

        Sequence T1 = DOTween.Sequence();

        previousDeathList.Add(T1);

        // titles
        Tweener T2D = previousResultsNauseaText.transform.DOScale(Vector3.zero, smallDelay).SetEase(exitEase, elasticity);
        Tweener T2D1 = previousResultsNauseaRatingText.transform.DOScale(Vector3.zero, smallDelay).SetEase(exitEase, elasticity);
        previousDeathList.Add(T2D);
        T1.Append(T2D);
        previousDeathList.Add(T2D1);
        T1.Append(T2D1);

        Tweener T2C = previousResultsExcitementText.transform.DOScale(Vector3.zero, smallDelay).SetEase(exitEase, elasticity);
        Tweener T2C1 = previousResultsExcitementRatingText.transform.DOScale(Vector3.zero, smallDelay).SetEase(exitEase, elasticity);
        previousDeathList.Add(T2C);
        T1.Append(T2C);
        previousDeathList.Add(T2C1);
        T1.Append(T2C1);

        Tweener T2B = previousResultsIntensityText.transform.DOScale(Vector3.zero, smallDelay).SetEase(exitEase, elasticity);
        Tweener T2B1 = previousResultsIntensityRatingText.transform.DOScale(Vector3.zero, smallDelay).SetEase(exitEase, elasticity);
        previousDeathList.Add(T2B);
        T1.Append(T2B);
        previousDeathList.Add(T2B1);
        T1.Append(T2B1);

        Tweener T2A = previousResultsTitle.transform.DOScale(Vector3.zero, smallDelay).SetEase(exitEase, elasticity);
        T1.Append(T2A);
        previousDeathList.Add(T2A);

        // The background first shrinks to 0.9 height with the close sound, then collapses to zero.
        Tweener T1C1 = previousBackground.DOScaleY(1f - fragmentedScale.y, fragmentedDelay).SetEase(entryEase, elasticity).OnComplete
                                                    (
                                                                                () =>
                                                                                {
                                                                                    SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose);
                                                                                }
                                                    );
        Tweener T1C2 = previousBackground.DOScaleY(0f, smallDelay).SetEase(exitEase, elasticity);

        previousDeathList.Add(T1C1);
        T1.Append(T1C1);
        previousDeathList.Add(T1C2);
        T1.Append(T1C2);

        T1.Play().OnComplete(() =>
        {
            ResetPreviousResults();
            isChangingPreviousState = false;
        });
    }

    /// <summary>
    /// Called from title-exit callbacks while the title and badges are shrunk, so the text swap
    /// can't be seen. TotalScoreStep only changes the title, because the badges have already left
    /// by then.
    /// </summary>
    private void SetTitleAndValues(EIN_RESULTS_STEP currentStep)
    {
        switch (currentStep)
        {
            case EIN_RESULTS_STEP.BaseSetStep:
                testResultsTitle.text = Localization.Instance.GetLocalizedString("view__coaster_result__base_set");

                intensityAddedValueText.text = coasterTestRunResults.baseCoasterData.Intensity.ToString();
                excitementAddedValueText.text = coasterTestRunResults.baseCoasterData.Excitement.ToString();
                nauseaAddedValueText.text = coasterTestRunResults.baseCoasterData.Nausea.ToString();
                break;
            case EIN_RESULTS_STEP.SpecialInsertStep:
                testResultsTitle.text = Localization.Instance.GetLocalizedString("view__coaster_result__special_insert");

                intensityAddedValueText.text = coasterTestRunResults.specialInsertIntensityValue.ToString();
                excitementAddedValueText.text = coasterTestRunResults.specialInsertExcitementValue.ToString();
                nauseaAddedValueText.text = coasterTestRunResults.specialInsertNauseaValue.ToString();
                break;
            case EIN_RESULTS_STEP.DesignBonusStep:
                testResultsTitle.text = Localization.Instance.GetLocalizedString("view__coaster_result__design");

                // Shows what remains to be added. currentXValue holds the target of the last
                // count-up (base, or base plus insert); e.g. a total intensity of 60 with 45
                // already counted shows 15.
                intensityAddedValueText.text = (coasterTestRunResults.intensityValue - currentIntensityValue).ToString();
                excitementAddedValueText.text = (coasterTestRunResults.excitementValue - currentExcitementValue).ToString();
                nauseaAddedValueText.text = (coasterTestRunResults.nauseaValue - currentNauseaValue).ToString();
                break;
            case EIN_RESULTS_STEP.TotalScoreStep:
                testResultsTitle.text = Localization.Instance.GetLocalizedString("view__coaster_result__total_score");
                break;
        }
    }

    /// <summary>
    /// Kills every main reveal tween. Killed tweens don't run their completion callbacks, so no
    /// stage change or count-up fires after this.
    /// </summary>
    private void ResetEverything()
    {
        foreach (var bullet in deathNote)
        {
            bullet.Kill();
        }
        
        deathNote.Clear();
    }

    /// <summary>
    /// Same for the comparison tweens. After a kill mid-animation, each element keeps the scale it
    /// had reached.
    /// </summary>
    private void ResetPreviousResults()
    {
        foreach (var bullet in previousDeathList)
        {
            bullet.Kill();
        }

        previousDeathList.Clear();
    }

    /// <summary>
    /// Starts a count-up of the main excitement number from the last recorded value to newValue,
    /// then records newValue. If a count-up is still running, no new one starts, but the value is
    /// still recorded, so the next call counts from it. The Text check uses Unity's object
    /// truthiness, which is false for a destroyed component.
    /// </summary>
    public void UpdateExcitementValueText(int newValue)
    {

        if (excitementValueText && !currentlyLerpingExcitementValue)
        {
            currentlyLerpingExcitementValue = true;

            excitementValueLerpingCoroutine = LerpValueText(excitementValueText, currentExcitementValue, newValue);
            StartCoroutine(excitementValueLerpingCoroutine);
        }

        currentExcitementValue = newValue;
    }

    /// <summary>
    /// Same pattern for intensity, driven by the intensity number and badge callbacks in Animate.
    /// </summary>
    public void UpdateIntensityValueText(int newValue)
    {
        if (intensityValueText && !currentlyLerpingIntensityValue)
        {
            currentlyLerpingIntensityValue = true;

            intensityValueLerpingCoroutine = LerpValueText(intensityValueText, currentIntensityValue, newValue);
            StartCoroutine(intensityValueLerpingCoroutine);
        }

        currentIntensityValue = newValue;
    }

    /// <summary>
    /// Same pattern for nausea.
    /// </summary>
    public void UpdateNauseaValueText(int newValue)
    {
        if (nauseaValueText && !currentlyLerpingNauseaValue)
        {
            currentlyLerpingNauseaValue = true;

            nauseaValueLerpingCoroutine = LerpValueText(nauseaValueText, currentNauseaValue, newValue);
            StartCoroutine(nauseaValueLerpingCoroutine);
        }

        currentNauseaValue = newValue;
    }

    /// <summary>
    /// Coroutine that counts a Text from beforeLerpValue to postLerpValue over 0.3 s while the
    /// looping progress sound plays. Mathf.Lerp clamps its factor at 1, and the loop's last pass
    /// runs after the elapsed time has reached 0.3 s, so the final frame shows the exact target.
    /// Intermediate values are truncated toward zero: counting from 0 to 45, the text shows 22 at
    /// 0.15 s.
    /// </summary>
    public IEnumerator LerpValueText(Text valueText, int beforeLerpValue, int postLerpValue)
    {
        float startValue = beforeLerpValue;
        float endValue = postLerpValue;
        float timeElapsed = 0f;

        SoundManager.Instance.PlayLoopingSoundFX(SoundManager.Instance.SoundBank.ProgressBar);

        while (timeElapsed < EIN_VALUES_TOTAL_LERP_TIME)
        {
            timeElapsed += Time.deltaTime;

            int value = (int)Mathf.Lerp(startValue, endValue, (timeElapsed / EIN_VALUES_TOTAL_LERP_TIME));
            valueText.text = value.ToString();

            yield return null;
        }

        // Stops the loop sound when this count-up ends; the flag and reference for the matching
        // stat are then cleared so the next update can start a new count-up.
        SoundManager.Instance.StopLoopingSoundFX(SoundManager.Instance.SoundBank.ProgressBar);
        
        //Reset bool
        if (valueText == excitementValueText)
        {
            currentlyLerpingExcitementValue = false;
            excitementValueLerpingCoroutine = null;
        }
        else if (valueText == intensityValueText)
        {
            currentlyLerpingIntensityValue = false;
            intensityValueLerpingCoroutine = null;
        }
        else if (valueText == nauseaValueText)
        {
            currentlyLerpingNauseaValue = false;
            nauseaValueLerpingCoroutine = null;
        }
    }


    /// <summary>
    /// Snaps any running count-up to the totals, kills both tween lists so no pending callback
    /// changes the screen afterwards, then hides the stats panel, the buttons and the title.
    /// </summary>
    public void CloseResultsScreen()
    {
        StopEINResultsAnimation();
        ResetEverything();
        ResetPreviousResults();

        if (statsPanel != null)
        {
            statsPanel.gameObject.SetActive(false);
        }

        testResultsEINStatsPanel.gameObject.SetActive(false);
        testResultsButtonsPanel.gameObject.SetActive(false);

        testResultsTitle.gameObject.SetActive(false);
    }

    /// <summary>
    /// Stops any running count-up coroutine and its loop sound. Only if at least one was running
    /// does it jump to the final state: total-score title, total numbers, rating words shown and
    /// badges hidden. Between count-ups nothing is snapped, and the tween sequences themselves keep
    /// running.
    /// </summary>
    private void StopEINResultsAnimation()
    {
        bool wasCoroutineCanceled = false;

        //Stop lerps
        if (excitementValueLerpingCoroutine != null)
        {
            StopCoroutine(excitementValueLerpingCoroutine);
            excitementValueLerpingCoroutine = null;
            wasCoroutineCanceled = true;
            
            SoundManager.Instance.StopLoopingSoundFX(SoundManager.Instance.SoundBank.ProgressBar);
        }

        if (intensityValueLerpingCoroutine != null)
        {
            StopCoroutine(intensityValueLerpingCoroutine);
            intensityValueLerpingCoroutine = null;
            wasCoroutineCanceled = true;
            
            SoundManager.Instance.StopLoopingSoundFX(SoundManager.Instance.SoundBank.ProgressBar);
        }

        if (nauseaValueLerpingCoroutine != null)
        {
            StopCoroutine(nauseaValueLerpingCoroutine);
            nauseaValueLerpingCoroutine = null;
            wasCoroutineCanceled = true;
            
            SoundManager.Instance.StopLoopingSoundFX(SoundManager.Instance.SoundBank.ProgressBar);
        }

        //If was any running, assign final value, and show total
        if (wasCoroutineCanceled)
        {
            testResultsTitle.text = Localization.Instance.GetLocalizedString("view__coaster_result__total_score");

            SetIntensityValueText(coasterTestRunResults.intensityValue);
            SetExcitementValueText(coasterTestRunResults.excitementValue);
            SetNauseaValueText(coasterTestRunResults.nauseaValue);

            excitementRatingText.gameObject.SetActive(true);
            intensityRatingText.gameObject.SetActive(true);
            nauseaRatingText.gameObject.SetActive(true);

            // The badges are deactivated rather than scaled down; ShowResults enables them again
            // for the next run.
            excitementAddedValueRectTransform.gameObject.SetActive(false);
            intensityAddedValueRectTransform.gameObject.SetActive(false);
            nauseaAddedValueRectTransform.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The arrow sits at 90 degrees while the comparison panel is shown and at -90 while it is
    /// hidden.
    /// </summary>
    private void SetArrowRotation(bool previousResultsPanelVisible)
    {
        if (previousResultsPanelVisible)
        {
            openClosePreviousResultsArrowImage.gameObject.transform.rotation = Quaternion.Euler(0, 0, 90);
        }
        else
        {
            openClosePreviousResultsArrowImage.gameObject.transform.rotation = Quaternion.Euler(0, 0, -90);
        }
    }

    /// <summary>
    /// Toggles the detailed stats panel. The first press spawns it and fills it from the current
    /// run; later presses show or hide the same instance and refresh its values when showing it.
    /// wasPanelOpened is true only when the panel has just been hidden, and then the results view
    /// comes back. In every other case the results view is hidden and its count-ups are stopped.
    /// </summary>
    public void UI_EINResultsMoreInfoButton()
    {
        bool wasPanelOpened = false;
        if (statsPanel != null)
        {
            if (!statsPanel.gameObject.activeSelf)
            {
                statsPanel.coasterResultsInfo = coasterTestRunResults;
                statsPanel.RefreshDetailedStatsValues();
                statsPanel.gameObject.SetActive(true);
            }
            else
            {
                statsPanel.gameObject.SetActive(false);
                wasPanelOpened = true;
            }
        }
        else
        {
            // worldPositionStays false keeps the prefab's local layout under the anchor.
            InfoPanelStatsPanel spawnedStatsPanel = Instantiate(detailedStatsPanelPrefab, detailedStatsPanelAnchor, false).GetComponent<InfoPanelStatsPanel>();
            spawnedStatsPanel.coasterResultsInfo = coasterTestRunResults;
            spawnedStatsPanel.InitializeBars();
            statsPanel = spawnedStatsPanel;
            spawnedStatsPanel.RefreshDetailedStatsValues();
        }

        ShowEINResults(wasPanelOpened);
    }

    /// <summary>
    /// Closes the detailed panel only if it exists and is visible, then shows the results view
    /// again.
    /// </summary>
    public void UI_CloseEINResultsMoreInfoButton()
    {
        if (statsPanel != null)
        {
            if (statsPanel.gameObject.activeSelf)
            {
                statsPanel.gameObject.SetActive(false);

                ShowEINResults(true);
            }
        }
    }

    /// <summary>
    /// Switches between the results view and the detailed stats. Showing resets the arrow to -90,
    /// shows the comparison panel whenever previous results exist and sets isShowingPreviousResults
    /// to match. Hiding stops any running count-ups and snaps to the totals if one was mid-count.
    /// </summary>
    public void ShowEINResults(bool show)
    {
        testResultsEINStatsPanel.gameObject.SetActive(show);
        testResultsTitle.gameObject.SetActive(show);

        if (show)
        {
            isShowingPreviousResults = hasPreviousresults;
            SetArrowRotation(false);
            previousResultsTransform.gameObject.SetActive(hasPreviousresults);
        }
        else
        {
            StopEINResultsAnimation();
        }
    }

    /// <summary>
    /// Arrow button that toggles the comparison panel. A sequence still playing is killed first,
    /// leaving each element at its current scale, and the opposite animation starts from there.
    /// Opening from here uses 0.2 s for both the initial wait and each pop.
    /// </summary>
    public void UI_OpenPreviousResultsPanel()
    {
        if (isChangingPreviousState)
        {
            ResetPreviousResults();
        }

        if (isShowingPreviousResults)
        {
            ClosePreviousResults(fragmentedDelay);
            isShowingPreviousResults = false;
        }
        else
        {
            OpenPreviousResults(smallDelay, smallDelay);
            isShowingPreviousResults = true;
        }

        SetArrowRotation(isShowingPreviousResults);
    }

    /// <summary>
    /// Slides the top panel up and the bottom panel down off screen, or back again, over 0.5 s,
    /// while the toggle button turns to 180 degrees or back to 0 with the blocking panel active.
    /// Example: a top panel at local y 120 hides at 720, and a bottom panel at -300 hides at -550.
    /// </summary>
    public void UI_HideShowPanels()
    {
        if (areResultPanelsHidden)
        {
            // When the panels come back, the title-area validate button goes away at once; when
            // they hide, it appears only after the rotation completes.
            titleAreaValidateButton.SetActive(false);
            blockingPanel.SetActive(true);

            hideShowPanelsButton.DORotate(Vector3.zero, hideShowAnimationTime).OnComplete(
                                                                  () =>
                                                                  {
                                                                      blockingPanel.SetActive(false);
                                                                  });
            topPanelTransform.DOLocalMoveY(topOnScreenPosition, hideShowAnimationTime).SetEase(hideShowAnimationEase);
            bottomPanelTransform.DOLocalMoveY(bottomOnScreenPosition, hideShowAnimationTime).SetEase(hideShowAnimationEase);

            areResultPanelsHidden = false;
        }
        else
        {
            blockingPanel.SetActive(true);

            hideShowPanelsButton.DORotate(hideShowPanelsButtonRotation, hideShowAnimationTime).OnComplete(
                                                    () =>
                                                    {
                                                        blockingPanel.SetActive(false);
                                                        
                                                        titleAreaValidateButton.SetActive(true);
                                                    });

            //Set position on first time
            if (topOnScreenPosition == -1)
            {
                // Captured only on the first hide, so later hides and shows reuse this on-screen
                // position.
                topOnScreenPosition = topPanelTransform.localPosition.y;
                topOffScreenPosition = topOnScreenPosition + topPositionDelta;
            }

            topPanelTransform.DOLocalMoveY(topOffScreenPosition, hideShowAnimationTime).SetEase(hideShowAnimationEase);

            //Set position on first time
            if (bottomOnScreenPosition == -1)
            {
                bottomOnScreenPosition = bottomPanelTransform.localPosition.y;
                bottomOffScreenPosition = bottomOnScreenPosition - bottomPositionDelta;
            }

            bottomPanelTransform.DOLocalMoveY(bottomOffScreenPosition, hideShowAnimationTime).SetEase(hideShowAnimationEase);

            areResultPanelsHidden = true;
        }
    }

    /// <summary>
    /// Writes the number directly with no count-up; StopEINResultsAnimation uses it to snap to the
    /// totals.
    /// </summary>
    private void SetExcitementValueText(int excitementValue)
    {
        excitementValueText.text = excitementValue.ToString();
    }

    private void SetIntensityValueText(int intensityValue)
    {
        intensityValueText.text = intensityValue.ToString();
    }

    private void SetNauseaValueText(int nauseaValue)
    {
        nauseaValueText.text = nauseaValue.ToString();
    }

    /// <summary>
    /// Maps a score to a rating word. Water-park mode uses an excitement-specific classifier; other
    /// modes use one classifier shared by all three stats.
    /// </summary>
    private void SetExcitementRatingText(int excitementValue)
    {
        PeepCategory.RidePreference ridePref;

        if (SystemManager.IsPlayingWaterPark())
        {
            ridePref = SimulationParameters.GetRideExcitementType(excitementValue);
        }
        else
        {
            ridePref = SimulationParameters.GetRideStatType(excitementValue);
        }

        excitementRatingText.text = EnumToStringConverter.GetStringForRideIntensity(ridePref);
    }

    /// <summary>
    /// Same mapping for intensity, with the intensity classifier in water-park mode.
    /// </summary>
    private void SetIntensityRatingText(int intensityValue)
    {
        PeepCategory.RidePreference ridePref;

        if (SystemManager.IsPlayingWaterPark())
        {
            ridePref = SimulationParameters.GetRideIntensityType(intensityValue);
        }
        else
        {
            ridePref = SimulationParameters.GetRideStatType(intensityValue);
        }

        intensityRatingText.text = EnumToStringConverter.GetStringForRideIntensity(ridePref);
    }

    /// <summary>
    /// Same mapping for nausea, with the nausea classifier in water-park mode.
    /// </summary>
    private void SetNauseaRatingText(int nauseaValue)
    {
        PeepCategory.RidePreference ridePref;

        if (SystemManager.IsPlayingWaterPark())
        {
            ridePref = SimulationParameters.GetRideNauseaType(nauseaValue);
        }
        else
        {
            ridePref = SimulationParameters.GetRideStatType(nauseaValue);
        }

        nauseaRatingText.text = EnumToStringConverter.GetStringForRideIntensity(ridePref);
    }

    /// <summary>
    /// Fills the comparison row with the previous value and its rating, classified the same way as
    /// the current excitement rating.
    /// </summary>
    private void SetPreviousExcitementValueAndRatingText(int previousExcitementValue)
    {
        previousResultsExcitementText.text = previousExcitementValue.ToString();
        
        PeepCategory.RidePreference ridePref;

        if (SystemManager.IsPlayingWaterPark())
        {
            ridePref = SimulationParameters.GetRideExcitementType(previousExcitementValue);
        }
        else
        {
            ridePref = SimulationParameters.GetRideStatType(previousExcitementValue);
        }

		previousResultsExcitementRatingText.text = EnumToStringConverter.GetStringForRideIntensity(ridePref);
    }

    /// <summary>
    /// Same for the previous intensity, using the intensity classifier in water-park mode.
    /// </summary>
    private void SetPreviousIntensityValueAndRatingText(int previousIntensityValue)
    {
        previousResultsIntensityText.text = previousIntensityValue.ToString();
      
        PeepCategory.RidePreference ridePref;

        if (SystemManager.IsPlayingWaterPark())
        {
            ridePref = SimulationParameters.GetRideIntensityType(previousIntensityValue);
        }
        else
        {
            ridePref = SimulationParameters.GetRideStatType(previousIntensityValue);
        }

		previousResultsIntensityRatingText.text = EnumToStringConverter.GetStringForRideIntensity(ridePref);
    }

    /// <summary>
    /// Same for the previous nausea, using the nausea classifier in water-park mode.
    /// </summary>
    private void SetPreviousNauseaValueAndRatingText(int previousNauseaValue)
    {
        previousResultsNauseaText.text = previousNauseaValue.ToString();

        PeepCategory.RidePreference ridePref;

        if (SystemManager.IsPlayingWaterPark())
        {
            ridePref = SimulationParameters.GetRideNauseaType(previousNauseaValue);
        }
        else
        {
            ridePref = SimulationParameters.GetRideStatType(previousNauseaValue);
        }

		previousResultsNauseaRatingText.text = EnumToStringConverter.GetStringForRideIntensity(ridePref);
    }

    /// <summary>
    /// Shows each stat's change against the previous run and hides the label when the change is
    /// zero. Positive changes get an explicit plus sign. For excitement and intensity a rise uses
    /// the positive color; for nausea the colors swap, so +4 nausea shows in the negative color and
    /// -4 in the positive one.
    /// </summary>
    private void SetEINDifferencesText(int diffInExcitement, int diffInIntensity, int diffInNausea)
    {
        // Show excitement diff
        if (diffInExcitement > 0)
        {
            // Builds the text as the plus sign followed by the number, e.g. 5 becomes +5.
            previousResultsExcitementDifferenceText.text = String.Format(EIN_DIFF_PLUS_SIGN + diffInExcitement.ToString());
            previousResultsExcitementDifferenceText.color = EIN_DIFF_POSITIVE_COLOR;
            previousResultsExcitementDifferenceText.gameObject.SetActive(true);
        }
        else if(diffInExcitement == 0)
        {
            previousResultsExcitementDifferenceText.gameObject.SetActive(false);
        }
        else
        {
            previousResultsExcitementDifferenceText.text = diffInExcitement.ToString();
            previousResultsExcitementDifferenceText.color = EIN_DIFF_NEGATIVE_COLOR;
            previousResultsExcitementDifferenceText.gameObject.SetActive(true);
        }

        // Show intensity diff
        if (diffInIntensity > 0)
        {
            previousResultsIntensityDifferenceText.text = String.Format(EIN_DIFF_PLUS_SIGN + diffInIntensity.ToString());
            previousResultsIntensityDifferenceText.color = EIN_DIFF_POSITIVE_COLOR;
            previousResultsIntensityDifferenceText.gameObject.SetActive(true);
        }
        else if(diffInIntensity == 0)
        {
            previousResultsIntensityDifferenceText.gameObject.SetActive(false);
        }
        else
        {
            previousResultsIntensityDifferenceText.text = diffInIntensity.ToString();
            previousResultsIntensityDifferenceText.color = EIN_DIFF_NEGATIVE_COLOR;
            previousResultsIntensityDifferenceText.gameObject.SetActive(true);
        }

        // Show nausea diff
        if (diffInNausea > 0)
        {
            // A rise in nausea is shown in the negative color.
            previousResultsNauseaDifferenceText.text = String.Format(EIN_DIFF_PLUS_SIGN + diffInNausea.ToString());
            previousResultsNauseaDifferenceText.color = EIN_DIFF_NEGATIVE_COLOR;
            previousResultsNauseaDifferenceText.gameObject.SetActive(true);
        }
        else if(diffInNausea == 0)
        {
            previousResultsNauseaDifferenceText.gameObject.SetActive(false);
        }
        else
        {
            previousResultsNauseaDifferenceText.text = diffInNausea.ToString();
            // A drop in nausea is shown in the positive color.
            previousResultsNauseaDifferenceText.color = EIN_DIFF_POSITIVE_COLOR;
            previousResultsNauseaDifferenceText.gameObject.SetActive(true);
        }

    }
}
