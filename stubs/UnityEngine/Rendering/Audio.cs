// Stand-in for UnityEngine audio (AudioSource, AudioMixer, AudioMixerGroup): values are kept and play state follows the
// stand-in clock and the clip length; nothing is heard.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear }

    public class AudioBehaviour : Behaviour { }

    public sealed class AudioSource : AudioBehaviour
    {
        float startedAt = -1;
        public AudioClip clip { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public bool isPlaying => startedAt >= 0 && clip != null && (loop || Time.unscaledTime - startedAt <= clip.length);
        public void Play() => startedAt = Time.unscaledTime;
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Stop() => startedAt = -1;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        /// <summary>
        /// Unity returns false for a name that is not an exposed parameter; here any name is stored
        /// and true is always returned.
        /// </summary>
        public bool SetFloat(string name, float value) { parameters[name] = value; return true; }
        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }
    public class AudioMixerGroup : Object { }
}
