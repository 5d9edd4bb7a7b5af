/*
 * Owns the audio sources and the mixer behind SoundManager. These are a shared source for 2D
 * one-shot effects, one for a looping 2D effect, ambience and music sources, a round-robin pool
 * for positional one-shots, and template-spawned objects for positional loops tracked by integer
 * id. Channel volume is controlled through four exposed mixer parameters. Their authored values
 * are read in Awake and serve as the targets for unmuting, while muting writes MutedVolume.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evrivik.RCTM.Sound
{
    public class SoundPlayer : MonoBehaviour
    {
        /// <summary>
        /// Mixer value written to any muted channel.
        /// </summary>
        private const float MutedVolume = -80f;

        private const string AmbienceVolumeParamName = "ambienceVolume";
        private const string MusicVolumeParamName = "musicVolume";
        private const string SfxVolumeParamName = "sfxVolume";
        private const string Sfx3DVolumeParamName = "sfx3DVolume";

        [SerializeField] private SoundBank soundBank;
        [SerializeField] private AudioSource sfxPlayer;
        [SerializeField] private AudioSource sfxLooper;
        [SerializeField] private AudioSource ambiencePlayer;
        [SerializeField] private AudioSource musicPlayer;
        [SerializeField] private AudioSource[] sfx3DPlayerPool;
        [SerializeField] private GameObject looping3DSoundTemplate;

        [SerializeField] private UnityEngine.Audio.AudioMixer mixer;
        [SerializeField] private UnityEngine.Audio.AudioMixerGroup sfx3DMixer;

        private int currentIndexInPool;
        /// <summary>
        /// Static, so ids keep increasing across instances for the whole run. Because of the
        /// pre-increment, the first id handed out is 1.
        /// </summary>
        private static int loopingSoundIdGenerator;

        private Dictionary<int, AudioSource> loopingSoundCache = new Dictionary<int, AudioSource>();

        private float musicVolume;
        private float ambienceVolume;
        private float sfxVolume;
        private float sfx3DVolume;

        /// <summary>
        /// PlayOneShot leaves sfxPlayer.clip unchanged, so GetSoundFXPlaying falls back to this
        /// field when that clip is null.
        /// </summary>
        private AudioClip lastSoundFXPlayed;

        public SoundBank SoundBank
        {
            get { return soundBank; }
        }

        /// <summary>
        /// Caches the mixer's startup values. Every unmute and RestoreMusicVolume writes these
        /// back, so a value set later through SetMusicVolume is not remembered.
        /// </summary>
        private void Awake()
        {
            mixer.GetFloat(MusicVolumeParamName, out musicVolume);
            mixer.GetFloat(AmbienceVolumeParamName, out ambienceVolume);
            mixer.GetFloat(SfxVolumeParamName, out sfxVolume);
            mixer.GetFloat(Sfx3DVolumeParamName, out sfx3DVolume);
        }

        public AudioSource PlaySoundFX(AudioClip clip, float volumeScale)
        {
            // `this != null` uses Unity's destroyed-object check, so calls made after the player
            // object is destroyed return null instead of playing.
            if (this != null && sfxPlayer != null && clip != null)
            {
                lastSoundFXPlayed = clip;
                // PlayOneShot layers the clip over whatever this source is already playing.
                sfxPlayer.PlayOneShot(clip, volumeScale);
                return sfxPlayer;
            }
            return null;
        }

        
        /// <summary>
        /// Returns null when nothing plays. Otherwise it returns the source's assigned clip, or the
        /// last one-shot when no clip is assigned. With several overlapping one-shots, that may not
        /// be the sound still audible.
        /// </summary>
        public AudioClip GetSoundFXPlaying()
        {
            if (IsSoundFXPlaying())
            {
                AudioClip currentPlayingSound = sfxPlayer.clip;
                if (currentPlayingSound != null)
                {
                    return currentPlayingSound;
                }
                else
                {
                    return lastSoundFXPlayed;
                }
            }

            return null;
        }

        public void StopSoundFXPlaying()
        {
            if (IsSoundFXPlaying())
            {
                sfxPlayer.Stop();
            }
        }
        
        public bool IsSoundFXPlaying()
        {
            if (sfxPlayer != null)
            {
                return sfxPlayer.isPlaying;
            }

            return false;
        }

        public void PlaySound3D(AudioClip clip, Vector3 position, float volume, int maxDistance)
        {
            if (clip != null)
            {
                PlayClipAtPoint(clip, position, volume, maxDistance);
            }
        }

        public int PlayLoopingSound3D(AudioClip clip, Vector3 position, float volume, int maxDistance)
        {
            if (clip != null)
            {
                return PlayLoopingClipAtPoint(clip, position, volume, maxDistance);
            }

            return 0;
        }

        public AudioSource AddAmbience(AudioClip clip)
        {
            if (clip != null)
            {
                // Each call adds another looping AudioSource on the ambience object, routed to the
                // same mixer group. StopAmbience stops only ambiencePlayer, so the returned source
                // is the handle for stopping or removing this one.
                AudioSource source = ambiencePlayer.gameObject.AddComponent<AudioSource>();
                source.outputAudioMixerGroup = ambiencePlayer.outputAudioMixerGroup;
                source.loop = true;
                source.clip = clip;
                source.Play();
                return source;
            }

            return null;
        }

        public void StopAmbience()
        {
            ambiencePlayer.Stop();
        }


        public void PlayBGMusic(AudioClip clip, float volume)
        {
            if (clip != null)
            {
                musicPlayer.clip = clip;
                // Volume is clamped to the range 0 to 1, so 1.5 plays at 1 and -0.2 plays at 0.
                musicPlayer.volume = Mathf.Clamp(volume, 0f, 1f);
                musicPlayer.Play();
            }
        }

        public void StopBGMusic()
        {
            musicPlayer.Stop();
        }


        public void PlayLoopingSoundFX(AudioClip clip, float volume)
        {
            if (clip != null)
            {
                sfxLooper.clip = clip;
                sfxLooper.volume = Mathf.Clamp(volume, 0f, 1f);
                sfxLooper.Play();
            }
        }

        public void StopLoopingSoundFX(AudioClip clip)
        {
            // A null clip stops the looper unconditionally. Otherwise it stops only if this clip
            // is still the one loaded, so a stop for a replaced clip leaves the newer loop
            // running.
            if (clip == null || sfxLooper.clip == clip)
            {
                sfxLooper.Stop();
            }
        }

        public void StopLoopingSound3D(int soundId)
        {
            AudioSource source;
            // On a miss, source stays null, so unknown ids, including 0, are ignored.
            loopingSoundCache.TryGetValue(soundId, out source);
            if (source != null)
            {
                source.Stop();
                loopingSoundCache.Remove(soundId);
                Destroy(source.gameObject);
            }
        }

        /// <summary>
        /// Writes the music parameter directly and leaves the cached musicVolume unchanged.
        /// </summary>
        public void SetMusicVolume(float volume)
        {
            mixer.SetFloat(MusicVolumeParamName, volume);
        }

        public void RestoreMusicVolume()
        {
            mixer.SetFloat(MusicVolumeParamName, musicVolume);
        }

        public void MuteMusic(bool mute)
        {
            mixer.SetFloat(MusicVolumeParamName, mute ? MutedVolume : musicVolume);
        }

        public void MuteSfx(bool mute)
        {
            mixer.SetFloat(SfxVolumeParamName, mute ? MutedVolume : sfxVolume);
        }

        public void MuteAmbience(bool mute)
        {
            mixer.SetFloat(AmbienceVolumeParamName, mute ? MutedVolume : ambienceVolume);
        }

        public void Mute3D(bool mute)
        {
            mixer.SetFloat(Sfx3DVolumeParamName, mute ? MutedVolume : sfx3DVolume);
        }


        /// <summary>
        /// Creates a bare object with a source that does not play on awake, then routes it like the
        /// overload below.
        /// </summary>
        public AudioSource AddSfxObject(bool is3D)
        {
            AudioSource source = new GameObject("New AudioSource").AddComponent<AudioSource>();
            source.playOnAwake = false;
            AddSfxObject(source, is3D);
            return source;
        }

        public void AddSfxObject(AudioSource source, bool is3D)
        {
            // 3D sources go to the dedicated 3D group; all others share the group of the 2D
            // effects source.
            source.outputAudioMixerGroup = is3D ? sfx3DMixer : sfxPlayer.outputAudioMixerGroup;
        }

        private void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume, int maxDistance)
        {
            // Reuses pool entries in turn. With 4 sources, index 3 wraps to (3 + 1) % 4 = 0, and
            // Stop cuts off whatever that source was still playing. The pool must not be empty.
            AudioSource source = this.sfx3DPlayerPool[currentIndexInPool];

            source.Stop();
            source.clip = clip;
            source.transform.position = position;
            source.volume = volume;
            source.maxDistance = maxDistance;
            source.Play();

            currentIndexInPool = (currentIndexInPool + 1) % this.sfx3DPlayerPool.Length;
        }

        private int PlayLoopingClipAtPoint(AudioClip clip, Vector3 position, float volume, int maxDistance)
        {
            // Each loop gets its own instantiated copy, which StopLoopingSound3D later stops and
            // destroys.
            GameObject soundGO = GameObject.Instantiate(looping3DSoundTemplate) as GameObject;
            AudioSource source = soundGO.GetComponent<AudioSource>();
            source.clip = clip;
            source.transform.position = position;
            source.volume = volume;
            source.maxDistance = maxDistance;
            source.loop = true;

            // The id keys the cache so StopLoopingSound3D can find this object later.
            int soundId = ++loopingSoundIdGenerator;
            loopingSoundCache[soundId] = source;

            source.Play();

            return soundId;
        }
    }
}
