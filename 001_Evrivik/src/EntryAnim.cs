/*
 * Slides HUD elements in from the nearest screen edge, one after another. Play moves each target
 * 1000 units past its closest edge, then eases every target back with a slight overshoot, starting
 * the next one roughly every 0.04 s. Any screen input, or the end of the slide, calls Stop. Stop
 * snaps every target to its final position, unhooks the input handlers and announces that the main
 * HUD animation finished, unless the player is visiting a friend's park. The static currentAnim
 * points at the instance that is playing.
 */
using Evrivik.RCTM.Events;
using Evrivik.RCTM.UI;
using Copper.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Evrivik.RCTM.Debugging;
using Evrivik.RCTM.GameSystem;

/// <summary>
/// Controla a aparição dos objetos na HUD principal.
/// </summary>
public class EntryAnim : MonoBehaviour
{
    /// <summary>
    /// This is the progress added per second to each target's t, so one slide lasts about 1/1.96 ≈
    /// 0.51 s.
    /// </summary>
    const float speed = 1.96f;
    const float delay = 0.04f;
    const float transitionDistance = 1000f;
    /// <summary>
    /// Until the first target reaches this progress, the loop runs without yielding, so those steps
    /// all happen in a single frame. With deltaTime 0.016 each pass adds about 0.031, so roughly
    /// ten passes jump straight to 30%.
    /// </summary>
    const float fastforward = 0.3f;

    public Transform[] targets;

    /// <summary>
    /// Stop loops over this count and endLocalPositions, and both are filled by Play.
    /// </summary>
    int length = 0;
    Vector3[] endLocalPositions = null;

    /// <summary>
    /// Index of the last target allowed to move; it and elapsed keep their values after Stop.
    /// </summary>
    int currentIndex = 0;
    float elapsed = 0;
    bool isRegistered = false;

    /// <summary>
    /// Controla a animação do sistema, só pode existir 1 em cada página
    /// </summary>
    public static EntryAnim currentAnim = null;
    /// <summary>
    /// Non-null only while a play is in progress; Stop checks it, so repeat calls do nothing.
    /// </summary>
    IEnumerator playCoroutine = null;

    void OnDestroy()
    {
        UnregisterInputEvents();
    }

    /// <summary>
    /// The isRegistered flag keeps the handlers from being added twice when Play runs again.
    /// </summary>
    void RegisterInputEvents()
    {
        if (!isRegistered)
        {
            InputSystem.onScreenInput += OnAnyScreenInputHandlerOneParameter;
            InputSystem.onSingleTouchEnded += OnAnyScreenInputHandlerOneParameter;
            InputSystem.onUiSingleTouchEnded += OnAnyScreenInputHandlerOneParameter;
            InputSystem.onTap += OnAnyScreenInputHandlerOneParameter;
            InputSystem.onHoldEnded += OnAnyScreenInputHandlerOneParameter;

            InputSystem.onDrag += OnAnyScreenInputHandlerTwoParameters;
            InputSystem.onUiDrag += OnAnyScreenInputHandlerTwoParameters;

            isRegistered = true;
        }
    }

    void UnregisterInputEvents()
    {
        if (isRegistered)
        {
            InputSystem.onScreenInput -= OnAnyScreenInputHandlerOneParameter;
            InputSystem.onSingleTouchEnded -= OnAnyScreenInputHandlerOneParameter;
            InputSystem.onUiSingleTouchEnded -= OnAnyScreenInputHandlerOneParameter;
            InputSystem.onTap -= OnAnyScreenInputHandlerOneParameter;
            InputSystem.onHoldEnded -= OnAnyScreenInputHandlerOneParameter;

            InputSystem.onDrag -= OnAnyScreenInputHandlerTwoParameters;
            InputSystem.onUiDrag -= OnAnyScreenInputHandlerTwoParameters;

            isRegistered = false;
        }
    }

    /// <summary>
    /// Both handlers ignore their positions, so any tap, touch end, hold end or drag skips the
    /// animation.
    /// </summary>
    private void OnAnyScreenInputHandlerOneParameter(Vector2 position)
    {
        AnyTap();
    }

    private void OnAnyScreenInputHandlerTwoParameters(Vector2 position1, Vector2 position2)
    {
        AnyTap();
    }

    private void AnyTap()
    {
        Stop();
    }

    public void PlayEntryAnimation()
    {
        playCoroutine = Play();
        CoroutineRunner.RunCoroutine(playCoroutine);
    }

    IEnumerator Play()
    {
        currentAnim = this;

        RegisterInputEvents();

        length = targets.Length;
        int last = length - 1;

        if (length > 0)
        {
            Vector3[] beginLocalPositions = new Vector3[length];
            endLocalPositions = new Vector3[length];
            float[] t = new float[length];

            for (int i = 0; i < length; ++i)
            {
                Transform target = targets[i];

                TapAnim tapAnim = target.GetComponent<TapAnim>();
                if (tapAnim)
                {
                    tapAnim.UpdatePosition(false);
                }

                endLocalPositions[i] = target.localPosition;
                t[i] = 0;

                // Positions are compared against Screen.width and Screen.height. Left and right
                // are distances to the side edges, up is the distance to y = 0 and down to the
                // top, so isHorizontal means nearer the left side and isVertical means nearer the
                // bottom.
                float x = target.position.x;
                float left = Mathf.Abs(x);
                float right = Mathf.Abs(Screen.width - x);
                bool isHorizontal = left < right;

                float y = target.position.y;
                float up = Mathf.Abs(y);
                float down = Mathf.Abs(Screen.height - y);
                bool isVertical = up < down;

                // A target closer to a bottom or top edge than to its closer side (with a 5-unit
                // margin) slides vertically; otherwise it slides in from the closer side. Example:
                // at (100, 50) on a 1920x1080 screen, up = 50 is less than left + 5 = 105, so the
                // target starts 1000 below its place.
                if ((isHorizontal && isVertical && up < left + 5) ||
                    (!isHorizontal && isVertical && up < right + 5))
                {
                    target.localPosition = new Vector3(target.localPosition.x, target.localPosition.y - transitionDistance, target.localPosition.z);
                }
                else if ((isHorizontal && !isVertical && down < left + 5) ||
                    (!isHorizontal && !isVertical && down < right + 5))
                {
                    target.localPosition = new Vector3(target.localPosition.x, target.localPosition.y + transitionDistance, target.localPosition.z);
                }
                else if (isHorizontal)
                {
                    target.localPosition = new Vector3(target.localPosition.x - transitionDistance, target.localPosition.y, target.localPosition.z);
                }
                else
                {
                    target.localPosition = new Vector3(target.localPosition.x + transitionDistance, target.localPosition.y, target.localPosition.z);
                }

                beginLocalPositions[i] = target.localPosition;
            }

            // Earlier targets start first and are clamped at 1, so once the last target finishes,
            // all of them have.
            while (t[last] < 1)
            {
                for (int i = 0; i < length; i++)
                {
                    if (i > currentIndex)
                        break;

                    Transform target = targets[i];

                    // Targets moved along y keep their x, so an unchanged x selects vertical
                    // easing.
                    if (beginLocalPositions[i].x == endLocalPositions[i].x)
                    {
                        target.localPosition = new Vector3(endLocalPositions[i].x, EaseOutBack(beginLocalPositions[i].y, endLocalPositions[i].y, t[i], elastic), endLocalPositions[i].z);
                    }
                    else
                    {
                        target.localPosition = new Vector3(EaseOutBack(beginLocalPositions[i].x, endLocalPositions[i].x, t[i], elastic), endLocalPositions[i].y, endLocalPositions[i].z);
                    }

                    t[i] = Mathf.Min(t[i] + speed * Time.deltaTime, 1);
                }

                // Each pass either adds deltaTime or, once elapsed exceeds delay, starts the next
                // target. At 0.016 s per pass, that happens every fourth pass.
                if (elapsed > delay)
                {
                    currentIndex++;
                    elapsed = 0;
                }
                else
                    elapsed += Time.deltaTime;

                if (t[0] >= fastforward)
                {
                    yield return null;
                }
            }
        }

        Stop();
    }

    const float elastic = 1;
    const float threshold = 5;
    /// <summary>
    /// Eases from start to end with an overshoot: value 0 gives start and 1 gives end. With s = 1,
    /// value 0.5 already gives end, and value 0.75 gives start + 1.03125 × (end − start) before
    /// settling.
    /// </summary>
    public static float EaseOutBack(float start, float end, float value, float s = 1.70158f)
    {
        value--;
        return (end - start) * (value * value * ((s + 1) * value + s) + 1) + start;
    }

    /// <summary>
    /// Called from input, from the end of Play, or from outside. Snapping to endLocalPositions
    /// makes an interrupted slide land where a finished one would.
    /// </summary>
    public void Stop()
    {
        if (playCoroutine != null)
        {
            CoroutineRunner.StopCoroutine(playCoroutine);

            for (int i = 0; i < length; i++)
            {
                targets[i].localPosition = endLocalPositions[i];
            }

            UnregisterInputEvents();

            if (!SystemManager.IsVisitingFriendPark())
            {
                EventSystem.Dispatch<UIEvent>(UIEvent.OnMainHudAnimationFinished);
            }

            playCoroutine = null;

            // The static pointer is cleared only if it still refers to this instance.
            if (currentAnim == this)
                currentAnim = null;
        }
    }
}
