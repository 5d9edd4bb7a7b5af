/*
 * Shows or hides a target object, and plays or stops the audio sources beneath this object, for
 * one season named in the inspector. Start compares the active season's enum name with that string
 * and destroys the whole object on a mismatch before it can register for events. Otherwise it
 * registers for SeasonalEvent, and HandleEvent turns EnableSeasonal and DisableSeasonal events
 * into showing or hiding target and its sounds.
 */
using System;

using UnityEngine;

using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;

public class SeasonalDesactivator : MonoBehaviour, IEventObserver
{
    #region Inspector

    /// <summary>
    /// Compared with the season enum's ToString, so it must match the enum member's name exactly,
    /// including case.
    /// </summary>
    public string seasonal;
    public GameObject target;

    #endregion

    #region Fields

    /// <summary>
    /// Filled on the first event and reused afterwards, so audio sources added later are not picked
    /// up.
    /// </summary>
    private AudioSource[] sounds;

    #endregion

    #region MonoBehaviour
    private void Start()
    {
        if (SeasonalManager.Instance.SeasonEnum.ToString() != seasonal)
        {
            Destroy(this.gameObject); 
            return;
        }

        // Reached only when the season matches, as the mismatch branch returns first.
        EventSystem.Register(this, typeof(SeasonalEvent));
    }

    private void OnDestroy()
    {
        EventSystem.Unregister(this, typeof(SeasonalEvent));
    }

    #endregion

    #region IEventObserver

    public void HandleEvent(IComparable gameEvent, object data)
    {
        if(sounds == null)
        {
            // This covers AudioSources on this object and all of its children.
            sounds = GetComponentsInChildren<AudioSource>();
        }

        if (gameEvent is SeasonalEvent)
        {
            switch ((SeasonalEvent)gameEvent)
            {
                case SeasonalEvent.DisableSeasonal:
                    DisableSeasonal();
                    break;
                case SeasonalEvent.EnableSeasonal:
                    EnableSeasonal();
                    break;
                default:
                    break;
            }
        }
    }

    #endregion

    #region Methods

    private void EnableSeasonal()
    {
        // Unity's bool check is false for a null or destroyed target, so nothing happens then.
        if (target)
        {
            if (SeasonalManager.Instance.SeasonEnum.ToString() != seasonal )
            {
                // Unity destroys the object at the end of the frame, so the lines below still run
                // during this call.
                Destroy(this.gameObject);
            } 
            
            // Target and sounds stay off when the season is None or seasonal effects are switched
            // off, even on an enable event.
            if (SeasonalManager.Instance.SeasonEnum != Evrivik.RCTM.GeneratedEnums.FilterEnum.None && !SeasonalManager.Instance.IsSeasonalFXDisabled)
            {
                target.SetActive(true);
                EnableSounds();
            }
            else
            {
                target.SetActive(false);
                DisableSounds();
            }
        }
    }

    private void DisableSeasonal()
    {
        if (target)
        {
            target.SetActive(false);
            DisableSounds();
        }
    }

    private void EnableSounds()
    {
        if( sounds != null)
        {
            for (int i = 0; i < sounds.Length; i++)
            {
                var sound = sounds[i];
                sound.Play();
            }
        }
    }

    private void DisableSounds()
    {
        if(sounds != null)
        {
            for (int i = 0; i < sounds.Length; i++)
            {
                var sound = sounds[i];
                sound.Stop();
            }
        }
    }

    #endregion
}
