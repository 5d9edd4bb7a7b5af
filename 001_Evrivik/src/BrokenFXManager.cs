/*
 * Plays and stops the particle systems of broken entities in timed waves, holding at most ten
 * groups active at once. The first access to Instance creates the manager on a new GameObject and
 * starts a one-second wait before the first wave. SwitchFXWave then moves the active groups back
 * to the waiting queue, dropping any group with a destroyed entry, and promotes up to ten waiting
 * groups. Each wave plays for five seconds and stops for five before the next switch. When both
 * queues are empty, the manager destroys itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class responsible for starting all FXs of all broken ParkEntities.
/// </summary>
public class BrokenFXManager : MonoBehaviour
{
    #region Private Attributes
    /// <summary>
    /// Upper bound on how many groups SwitchFXWave moves into the playing queue per wave.
    /// </summary>
    private const int maxSimultaneousPlaiyinVFX = 10;
    private static BrokenFXManager instance;
    /// <summary>
    /// Groups in the current wave. PlayBrokenVFXs and StopPlayingVFXs dequeue and re-enqueue each
    /// entry, so the order is kept between the two.
    /// </summary>
    private Queue<ParticleSystem[]> playingVFXEntities = new Queue<ParticleSystem[]>();
    private Queue<ParticleSystem[]> waitingVFXEntities = new Queue<ParticleSystem[]>();
    /// <summary>
    /// The same five-second delay separates play from stop and stop from the next switch, so a full
    /// cycle lasts ten seconds.
    /// </summary>
    private WaitForSeconds delayBetweenVFXWaves = new WaitForSeconds(5f);
    private WaitForSeconds delayFirstVFXWaves = new WaitForSeconds(1f);
    #endregion
    
    #region Lifecycle    
    private BrokenFXManager() { }
    #endregion
    
    #region Public Methods
    /// <summary>
    /// Singleton Access to BrokenFXManager
    /// </summary>
    public static BrokenFXManager Instance
    {
        get
        {
            // Creation happens only when no instance exists: on first access, or after
            // AutoDestruction has cleared the field, in which case the whole cycle starts again.
            if (instance == null)
            {
                var newGo = new GameObject();
                newGo.name = "BrokenFXManager";
                instance = newGo.AddComponent<BrokenFXManager>();

                // The first wave is queued only when the instance is created; later waves come
                // from the self-repeating chain of coroutines.
                Copper.Utils.CoroutineRunner.RunCoroutine(instance.WaitForFirstVFXWave());
            }

            return instance;
        }
    }

    /// <summary>
    /// Groups are only queued here; they wait until the next SwitchFXWave, which can be up to a
    /// full ten-second cycle away.
    /// </summary>
    public void AddBrokenEntity(ParticleSystem[] newSystem)
    {
        waitingVFXEntities.Enqueue(newSystem);
    }
    #endregion
    
    #region Private Methods
    private void PlayBrokenVFXs()
    {
        { //continue playing not destroyed yet
            // The count is taken before the loop because each group is re-enqueued, so the loop
            // visits each group exactly once.
            int count = playingVFXEntities.Count;
            ParticleSystem[] blm;
            for (int i = 0; i < count; i++)
            {
                blm = playingVFXEntities.Dequeue();
                // A null array is dequeued and not re-enqueued, so it leaves the wave.
                if (blm != null)
                {
                    for (int j = 0, jLen = blm.Length; j < jLen; j++)
                    {
                        if (blm[j] != null)
                        {
                            blm[j].Play();
                        }
                        else
                        {
                            continue;
                        }
                    }
                    playingVFXEntities.Enqueue(blm);
                }
            }
        }

        // Schedules the stop five seconds after playback starts.
        Copper.Utils.CoroutineRunner.RunCoroutine(WaitForWaveStop());
    }

    private void StopPlayingVFXs()
    {
        { //Stop playing FXs
            int count = playingVFXEntities.Count;
            ParticleSystem[] blme;
            for (int i = 0; i < count; i++)
            {
                blme = playingVFXEntities.Dequeue();
                if (blme != null)
                {
                    for (int j = 0, jLen = blme.Length; j < jLen; j++)
                    {
                        if (blme[j] != null)
                        {
                            blme[j].Stop();
                        }
                        else
                        {
                            continue;
                        }
                    }
                    playingVFXEntities.Enqueue(blme);
                }
            }
        }
        // Closes the loop: stop, wait five seconds, then switch to the next wave.
        Copper.Utils.CoroutineRunner.RunCoroutine(WaitForNextVFXWave());//Do it again
    }

    private IEnumerator WaitForNextVFXWave()
    {
        yield return delayBetweenVFXWaves;
        SwitchFXWave();
    }

    private IEnumerator WaitForFirstVFXWave()
    {
        yield return delayFirstVFXWaves;
        SwitchFXWave();
    }

    private IEnumerator WaitForWaveStop()
    {
        yield return delayBetweenVFXWaves;
        StopPlayingVFXs();
    }

    private void SwitchFXWave()
    {
        //get old (be sure that is not destroyed)
        while (playingVFXEntities.Count > 0)
        {
            // A group containing any destroyed system is discarded as a whole rather than
            // re-queued.
            bool add = true;
            var check = playingVFXEntities.Dequeue();
            for (int i = 0; i < check.Length; i++)
            {
                if (check[i] == null)
                {
                    add = false;
                }
            }
            if (add)
            {
                // Played groups go behind those already waiting, so groups rotate. With 15 groups,
                // wave one plays 1 to 10 and wave two plays 11 to 15 followed by 1 to 5.
                waitingVFXEntities.Enqueue(check);
            }
        }

        //put new ones
        for (int i = 0; i < maxSimultaneousPlaiyinVFX; i++)
        {
            if (waitingVFXEntities.Count > 0)
            {
                playingVFXEntities.Enqueue(waitingVFXEntities.Dequeue());
            }
            else
            {
                break;
            }
        }

        //check if it's ok
        if (playingVFXEntities.Count + waitingVFXEntities.Count == 0)
        {
            // Ends the cycle once no groups remain in either queue.
            AutoDestruction();
        }
        else
        {
            PlayBrokenVFXs();
        }

    }

    private static void AutoDestruction()
    {
        if (instance != null)
        {
            Destroy(instance.gameObject);
            // The field is cleared explicitly so the next Instance access builds a fresh manager.
            instance = null;
        }
    }
    #endregion
}
