using System.Collections;
using UnityEngine;

/// <summary>
/// Flashes the colour of a track node (or a specialty piece selector) back and forth between its own colour and
/// a tint while it is highlighted, like FlashingAnimationUIText does for texts. The track's end node flashes in
/// its own tint.
/// </summary>
public class FlashingAnimation : MonoBehaviour
{
    // The prefab sets the tints; yellow and green are chosen here for a node without them.
    [SerializeField]
    private Color tintColor = Color.yellow;
    [SerializeField]
    private Color lastNodeTintColor = Color.green;

    private Renderer nodeRenderer;
    private Color originalColor;
    private IEnumerator highlightAnimationCoroutine = null;

    private IEnumerator HighlightGameObject(Color tint)
    {
        const float totalTime = 0.5f;
        float timeElapsed = 0.0f;
        Color startColor = originalColor;
        Color endColor = tint;

        // Every half second the two colours swap, so the colour runs back and forth without jumping.
        while (true)
        {
            timeElapsed += Time.deltaTime;
            if (timeElapsed >= totalTime)
            {
                timeElapsed = 0;
                Color temp = startColor;
                startColor = endColor;
                endColor = temp;
            }

            SetTintColor(Color.Lerp(startColor, endColor, timeElapsed / totalTime));
            yield return null;
        }
    }

    /// <summary>Stops any running flash first, so only one changes the colour at a time.</summary>
    public void StartHighlightAnimation(bool isLastNode)
    {
        StopHighlightAnimation();

        nodeRenderer = GetComponent<Renderer>();
        if (nodeRenderer == null)
        {
            return;
        }
        originalColor = nodeRenderer.material.color;
        highlightAnimationCoroutine = HighlightGameObject(isLastNode ? lastNodeTintColor : tintColor);
        StartCoroutine(highlightAnimationCoroutine);
    }

    public void StopHighlightAnimation()
    {
        if (highlightAnimationCoroutine != null)
        {
            StopCoroutine(highlightAnimationCoroutine);
            highlightAnimationCoroutine = null;
            SetTintColor(originalColor);
        }
    }

    private void SetTintColor(Color color)
    {
        if (nodeRenderer != null)
        {
            nodeRenderer.material.color = color;
        }
    }
}
