/*
 * Crossfades two ambience sources by the park camera's zoom: Start creates crowd and wind sources
 * through SoundManager and finds ParkCamera on the main camera, then each frame sets the volumes
 * from the camera's zoom ratio.
 */
using UnityEngine;

namespace Evrivik.RCTM.Sound
{
    public class AmbiencePlayer : MonoBehaviour
    {
        private AudioSource parkAmbience;
        private AudioSource windAmbience;

        ParkCamera parkCamera;
        private void Start()
        {
            parkAmbience    = SoundManager.Instance.AddAmbience( SoundManager.Instance.SoundBank.ParkCrowdAmbience);
            windAmbience    = SoundManager.Instance.AddAmbience( SoundManager.Instance.SoundBank.WindAmbience);
            parkCamera      = Camera.main.GetComponent<ParkCamera>();
            SetVolume();
        }

        private void Update()
        {
            SetVolume();
        }


        private void SetVolume()
        {
            if(parkAmbience!=null && windAmbience!=null)
            {
                float ZOOM_RATIO_TO_FULL_VOLUME = parkCamera.ZoomRatio;

                // E.g. a zoom ratio of 0.25 gives crowd 0.75 and wind 0.25, so the two volumes sum
                // to 1.
                parkAmbience.volume = 1- ZOOM_RATIO_TO_FULL_VOLUME;
                windAmbience.volume =    ZOOM_RATIO_TO_FULL_VOLUME;
            }
        }
    }
}
