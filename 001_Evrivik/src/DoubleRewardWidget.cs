/*
 * Shows the time left in an open double-reward window in a Text, checking at most every five
 * seconds from Update, and hides the text when no window is open or no span is available. Below
 * redWarning hours left it turns on a ColorSwapper on the same object, and it puts the saved color
 * back when the swapper goes off.
 */
using UnityEngine;
using UnityEngine.UI;

using Evrivik.RCTM.L10N;

public class DoubleRewardWidget : MonoBehaviour
{
    [SerializeField]
    private Text endsIn;

    /// <summary>
    /// Text color captured while the swapper is off, restored once it turns off again.
    /// </summary>
    private Color remainingColor;
    
    private float nextTime = 0;

    void Update()
    {
        if (Time.time >= nextTime)
        {
            if (endsIn)
            {
                if (DoubleReward.IsDoubleRewardWeekend())
                {
                    var timeSpan = DoubleReward.GetDoubleRewardWeekendEndsIn();
                    
                    if (timeSpan != null && DoubleReward.doubleXPParameters != null)
                    {
                        endsIn.text = Localization.Instance.StringFormatSeconds(timeSpan.Value.TotalSeconds, false);

                        var colorSwapper = endsIn.GetComponent<ColorSwapper>();
                        if (colorSwapper != null)
                        {
                            if (!colorSwapper.enabled)
                            {
                                remainingColor = endsIn.color;
                            }

                            // redWarning counts hours: with a value of 4, a span of 3.5 hours
                            // enables the swapper.
                            colorSwapper.enabled = timeSpan.Value.TotalHours < DoubleReward.doubleXPParameters.redWarning;

                            if (!colorSwapper.enabled)
                            {
                                endsIn.color = remainingColor;
                            }
                        }

                        endsIn.gameObject.SetActive(true);
                    }
                    else
                    {
                        endsIn.gameObject.SetActive(false);
                    }
                }
                else
                {
                    endsIn.gameObject.SetActive(false);
                }
            }

            // Polls on Time.time; nextTime starts at 0, so the first frame updates.
            nextTime = Time.time + 5f;
        }
    }
}
