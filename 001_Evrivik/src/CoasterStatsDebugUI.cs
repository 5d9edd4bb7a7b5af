/*
 * Shows a coaster's layout stats and ratings in debug text fields, and lets the caller attach a
 * handler to the recalculate button.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class CoasterStatsDebugUI : MonoBehaviour
{
    [SerializeField]
    private Text averageSpeedValue;

    [SerializeField]
    private Text durationValue;

    [SerializeField]
    private Text nauseaValue;

    [SerializeField]
    private Text intensityValue;

    [SerializeField]
    private Text excitementValue;

    [SerializeField]
    private Text airTimeCountValue;

    [SerializeField]
    private Text dropCountValue;

    [SerializeField]
    private Text averageBankingValue;

    [SerializeField]
    private Text averageHeightValue;

    [SerializeField]
    private Button recalculate;

    /// <summary>
    /// Duration, speed, banking and height are rounded to whole numbers before they are shown. Air
    /// time, drops and the three ratings are shown as they are passed in.
    /// </summary>
    public void UpdateStats(Train.TrackLayoutParameters stats, int excitement, int intensity, int nausea)
    {
        durationValue.text = Mathf.RoundToInt(stats.duration).ToString();
        averageSpeedValue.text = Mathf.RoundToInt(stats.averageSpeed).ToString();
        airTimeCountValue.text = stats.airTime.ToString();
        dropCountValue.text = stats.drops.ToString();
        averageBankingValue.text = Mathf.RoundToInt(stats.averageBanking).ToString();
        averageHeightValue.text = Mathf.RoundToInt(stats.averageHeight).ToString();
        excitementValue.text = excitement.ToString();
        intensityValue.text = intensity.ToString();
        nauseaValue.text = nausea.ToString();
    }

    /// <summary>
    /// This adds a listener and does not replace one, so calling it twice makes one click run both
    /// handlers.
    /// </summary>
    public void SetButtonOnClickEvent(UnityAction clickEvent)
    {
        recalculate.onClick.AddListener(clickEvent);
    }
}
