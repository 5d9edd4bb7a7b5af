/*
 * Hides every target, then after a short wait reactivates them one at a time at fixed intervals,
 * replaying any PopAnim found on each, which gives a staggered entry. The coroutine runs through
 * CoroutineRunner, and Stop ends it early, forcing all targets active. A static field tracks the
 * instance currently playing.
 */
using System.Collections;
using UnityEngine;
using Copper.Utils;
using UnityEngine.UI;

public class CascadeAnim : MonoBehaviour
{
    /// <summary>
    /// Set when Play starts and cleared by Stop only while it still refers to this instance.
    /// </summary>
    public static CascadeAnim currentAnim = null; 
    private const float delay = 0.1f;
    public Transform[] targets;
    public bool playOnEnable;
    private int length;
    private IEnumerator playCoroutine;

    private void OnEnable()
    {
        if (playOnEnable)
        {
            PlayEntryAnimation();
        }
    }

    public void PlayEntryAnimation()
    {
        playCoroutine = Play();
        CoroutineRunner.RunCoroutine(playCoroutine);
    }

    private IEnumerator Play()
    {
        currentAnim = this;
        length = targets.Length;

        if (length > 0)
        {
            foreach (Transform target in targets)
            {
                target.gameObject.SetActive(false);
            }

            yield return new WaitForSeconds(delay);

            for (var i = 0; i < length; i++)
            {
                var popAnim = targets[i].GetComponent<PopAnim>();
                targets[i].gameObject.SetActive(true);

                if (popAnim != null)
                {
                    popAnim.Replay(); 
                }
								
                yield return new WaitForSeconds(delay);
            }
        }

        // Clears the stored coroutine and the static reference once the cascade finishes.
        Stop();
    }

    public void Stop()
    {
        if (playCoroutine != null)
        {
            CoroutineRunner.StopCoroutine(playCoroutine);

            // Activating every target means an interrupted cascade leaves nothing hidden.
            for (var i = 0; i < length; i++)
            {
                targets[i].gameObject.SetActive(true);
            }

            playCoroutine = null;

            if (currentAnim == this)
            {
                currentAnim = null; 
            }
        }
    }
}
