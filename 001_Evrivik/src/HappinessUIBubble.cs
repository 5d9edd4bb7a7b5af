/*
 * Shows three guest stats (fun, hygiene and satiety) as sliders, percentage text and colored
 * gauges, reading the values from the main HUD view fetched in Awake. Update refreshes them about
 * once a second, and each stat is redrawn only when its value differs from the one last shown.
 */
using UnityEngine;
using UnityEngine.UI;

using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Views;

public class HappinessUIBubble : BasicUIBubble 
{
    [SerializeField] Slider funStat;
    [SerializeField] Image funStatGauge;
    [SerializeField] Text funStatNumber;

    [SerializeField] Slider satietyStat;
    [SerializeField] Image satietyStatGauge;
    [SerializeField] Text satietyStatNumber;

    [SerializeField] Slider hygieneStat;
    [SerializeField] Image hygieneStatGauge;
    [SerializeField] Text hygieneStatNumber;

    [SerializeField] Sprite[] gaugeColor;

    MainHUDView m_mainHUDView;
    /// <summary>
    /// Seconds accumulated since the last refresh; the counter is reset to zero rather than
    /// reduced, so any overshoot past one second is dropped.
    /// </summary>
    private float updateTime = 0f;

    /// <summary>
    /// Starting at -1 means a first reading of 0 still counts as a change and gets drawn.
    /// </summary>
    private float lastFun = -1f;
    private float lastSatiety = -1f;
    private float lastHygiene = -1f;

    public void Awake()
    {
        m_mainHUDView = ViewManager.Instance.GetStayAliveView<MainHUDView>((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.MAIN_HUD);
        UpdateValues();
    }

    public void Update()
    {
        updateTime += Time.deltaTime;
        if (updateTime >= 1f)
        {
            UpdateValues();
            updateTime = 0f;
        }
    }

    private void UpdateValues()
    {
        var l10N = Localization.Instance;
        int index;

        float fun = m_mainHUDView.GetPreviousPeepFun();
        // The text uses the floored raw value and the slider uses the value divided by 100; for
        // example, 73.6 shows as 73 and sets the slider to 0.736.
        int funINT = Mathf.FloorToInt(fun);
        fun = fun / 100f;
        if (fun != lastFun)
        {
            funStat.normalizedValue = fun;
            funStatNumber.text = l10N.StringFormatIntPercentage(funINT);
            // The satisfaction index picks a gauge sprite; an index outside the sprite array
            // leaves the current sprite unchanged.
            index = SimulationParameters.GetPeepOverallSatisfactionIndex(fun);
            if (index >= 0 && index < gaugeColor.Length)
            {
                funStatGauge.sprite = gaugeColor[index];
            }
            lastFun = fun;
        }

        float hygiene = m_mainHUDView.GetPreviousPeepHygiene();
        int hygieneINT = Mathf.FloorToInt(hygiene);
        hygiene = hygiene / 100f;
        if (hygiene != lastHygiene)
        {
            hygieneStat.normalizedValue = hygiene;
            hygieneStatNumber.text = l10N.StringFormatIntPercentage(hygieneINT);
            index = SimulationParameters.GetPeepOverallSatisfactionIndex(hygiene);
            if (index >= 0 && index < gaugeColor.Length)
            {
                hygieneStatGauge.sprite = gaugeColor[index];
            }
            lastHygiene = hygiene;
        }

        // Satiety is fed by the HUD's food value.
        float food = m_mainHUDView.GetPreviousPeepFood();
        int foodINT = Mathf.FloorToInt(food);
        food = food / 100f;
        if (food != lastSatiety)
        {
            satietyStat.normalizedValue = food;
            satietyStatNumber.text = l10N.StringFormatIntPercentage(foodINT);
            index = SimulationParameters.GetPeepOverallSatisfactionIndex(food);
            if (index >= 0 && index < gaugeColor.Length)
            {
                satietyStatGauge.sprite = gaugeColor[index];
            }
            lastSatiety = food;
        }
    }
}
