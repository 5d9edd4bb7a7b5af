/*
 * Makes a Text blink between originalColor and tintColor in half-second fades, run through
 * CoroutineRunner rather than this object's own coroutines. Stopping restores originalColor.
 * Starting always stops any running flash first, so a component runs at most one flash at a time.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Copper.Utils;

[RequireComponent(typeof(Text))]
public class FlashingAnimationUIText : MonoBehaviour
{
    [SerializeField]
    private Color tintColor;
    [SerializeField]
    private Color originalColor;

    private Text textObject;
    private IEnumerator highlightAnimationCoroutine = null;

    public void Awake()
    {
        textObject = gameObject.GetComponent<Text>();
    }
	
    /// <summary>
    /// Loops until stopped. Every 0.5 s it swaps the start and end RGB values so the fade reverses,
    /// and alpha is always forced to 1. Example: fading from black to white, each channel is 0.5 at
    /// 0.25 s.
    /// </summary>
    private IEnumerator HightlightGameObject()
    {
        float totalTime = 0.5f;
        float timeElapsed = 0.0f;

        float redStartValue = originalColor.r;
        float redEndValue = tintColor.r;
        float greenStartValue = originalColor.g;
        float greenEndValue = tintColor.g;
        float blueStartValue = originalColor.b;
        float blueEndValue = tintColor.b;



        while (true)
        {
            timeElapsed += Time.deltaTime;

            // Resetting to 0 drops any time past 0.5 s, so each leg restarts exactly at its new
            // start color.
            if (timeElapsed >= totalTime)
            {
                timeElapsed = 0;

                float tempValue = redStartValue;
                redStartValue = redEndValue;
                redEndValue = tempValue;

                tempValue = blueStartValue;
                blueStartValue = blueEndValue;
                blueEndValue = tempValue;

                tempValue = greenStartValue;
                greenStartValue = greenEndValue;
                greenEndValue = tempValue;
            }

            float timeRatio = timeElapsed / totalTime;

            float redCurrentValue = Mathf.Lerp(redStartValue, redEndValue, timeRatio);
            float greenCurrentValue = Mathf.Lerp(greenStartValue, greenEndValue, timeRatio);
            float blueCurrentValue = Mathf.Lerp(blueStartValue, blueEndValue, timeRatio);

            SetTintColor(new Color(redCurrentValue, greenCurrentValue, blueCurrentValue, 1.0f));

            yield return null;
        }
    }

    public void StartHighlightAnimation()
    {
        // Stopping first keeps two coroutines from fighting over the same color.
        StopHighlightAnimation();

        highlightAnimationCoroutine = HightlightGameObject();
        CoroutineRunner.RunCoroutine(highlightAnimationCoroutine);
    }

    public void StopHighlightAnimation()
    {
        if (highlightAnimationCoroutine != null)
        {
            CoroutineRunner.StopCoroutine(highlightAnimationCoroutine);
            highlightAnimationCoroutine = null;

            SetTintColor(originalColor);
        }
    }

    /// <summary>
    /// Unlike StopHighlightAnimation, this leaves a running flash going, so the next frame
    /// overwrites the color.
    /// </summary>
    public void RemoveTint()
    {
        SetTintColor(originalColor);
    }

    private void SetTintColor(Color colorToTint)
    {
        // textObject is set only in Awake, so this check skips tinting before Awake has run.
        if (textObject)
        {
            textObject.color = colorToTint;
        }
    }
}
