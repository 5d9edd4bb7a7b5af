/*
 * Wraps one SoundPlayer, loaded from a Resources prefab, behind a lazily created singleton so game
 * code can play effects, music, ambience and 3D sounds through one entry point. Initialize must
 * run before anything that touches the player, including the mute setters and
 * SetSettingsFromPrefs, because those calls forward to soundPlayer. Unless concurrent playback is
 * allowed, PlaySoundFX arbitrates the shared effects source: menu-close, popup-close and
 * list-scroll cues are dropped or cut off around other sounds, and close cues are delayed and
 * checked against the time of the last open cue. As an event observer it mutes or restores the
 * ambience, 3D, effects and music mixer channels as game states and UI screens change, in most
 * cases skipping channels the player has muted in settings.
 */
using System;
using Copper.Utils;
using Evrivik.RCTM.Debugging;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.UI;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Evrivik.RCTM.Sound
{
    public class SoundManager : IEventObserver
    {
        public static readonly string PrefabName = "SoundManager";

        /// <summary>
        /// Mixer value the music is lowered to while pack and recap screens run. RestoreMusicVolume
        /// later sets it back to the value SoundPlayer read at startup.
        /// </summary>
        private const float CardPackVolume = -20;
        private const bool DefaultAllowMultipleConcurrentSoundsPlaying = false;
        private static readonly string PrefabPath = "Sounds/SoundManager";
        /// <summary>
        /// PlayerPrefs keys; each stores 1 for muted and 0 for unmuted.
        /// </summary>
        private static readonly string SoundPref = "IsSfxMuted";
        private static readonly string MusicPref = "IsMusicMuted";

        private SoundPlayer soundPlayer;

        /// <summary>
        /// When true, PlaySoundFX hands every clip straight to the player and skips all overlap and
        /// close-delay rules.
        /// </summary>
        private bool allowMultipleConcurrentSoundsPlaying;

        private bool isSfxMuted;
        private bool isMusicMuted;

        private static SoundManager instance;

        private SoundManager()
        {
        }

        public bool AllowMultipleConcurrentSoundsPlaying
        {
            set { allowMultipleConcurrentSoundsPlaying = value; }
        }

        public void SetAllowMultipleConcurrentSoundsPlayingToDefaultValue()
        {
            allowMultipleConcurrentSoundsPlaying = DefaultAllowMultipleConcurrentSoundsPlaying;
        }

        /// <summary>
        /// Created on first access with no player attached, so Initialize must follow before any
        /// playback.
        /// </summary>
        public static SoundManager Instance
        {
            get { return instance ?? (instance = new SoundManager()); }
        }

        /// <summary>
        /// Setting either flag saves it to PlayerPrefs and applies it to the mixer at once. It
        /// therefore fails with a null reference if Initialize has not loaded the player yet.
        /// </summary>
        public bool IsSfxMuted
        {
            get { return isSfxMuted; }
            set
            {
                isSfxMuted = value;

                PlayerPrefs.SetInt(SoundPref, isSfxMuted ? 1 : 0);
                soundPlayer.MuteSfx(isSfxMuted);
            }
        }
        public bool IsMusicMuted
        {
            get { return isMusicMuted; }
            set
            {
                isMusicMuted = value;
                PlayerPrefs.SetInt(MusicPref, isMusicMuted ? 1 : 0);
                soundPlayer.MuteMusic(isMusicMuted);
            }
        }

        public SoundBank SoundBank
        {
            get { return soundPlayer.SoundBank; }
        }

        /// <summary>
        /// Runs only while no player exists. After a successful load a second call does nothing,
        /// and after a failed load the next call tries again.
        /// </summary>
        public void Initialize()
        {
            if (soundPlayer == null)
            {
                var prefab = Resources.Load(PrefabPath) as GameObject;
                if (prefab == null)
                {
                    DebugTools.LogError("SoundManager - error loading sound manager.");
                }
                else
                {
                    OnSoundManagerPrefabLoaded(null, prefab);
                }

                allowMultipleConcurrentSoundsPlaying = DefaultAllowMultipleConcurrentSoundsPlaying;
            }
        }

        /// <summary>
        /// Spawns the prefab and keeps it across scene loads. It starts with 3D and ambience muted
        /// until a park-entry or state-exit event unmutes them. Registration for game-state and UI
        /// events happens only on this success path.
        /// </summary>
        public void OnSoundManagerPrefabLoaded(System.Object callbackParameter, GameObject prefab)
        {
            if (prefab != null)
            {
                soundPlayer = UnityEngine.Object.Instantiate(prefab).GetComponent<SoundPlayer>();
                UnityEngine.Object.DontDestroyOnLoad(soundPlayer);
                soundPlayer.Mute3D(true);
                soundPlayer.MuteAmbience(true);

                EventSystem.Register(this, typeof(GameStateEvent), typeof(UIEvent));
            }
            else
            {
                DebugTools.LogError("SoundManager - error loading sound manager.");
            }
        }

        /// <summary>
        /// Reads both saved flags, treating a missing key as unmuted, and pushes them through the
        /// setters so the mixer matches. Call after Initialize.
        /// </summary>
        public void SetSettingsFromPrefs()
        {
            IsMusicMuted = (PlayerPrefs.GetInt(MusicPref, 0) != 0);
            IsSfxMuted = (PlayerPrefs.GetInt(SoundPref, 0) != 0);
        }

        /// <summary>
        /// Picks one clip at random. The integer Random.Range excludes its upper bound, so for 3
        /// clips the index is 0, 1 or 2. The array must not be empty.
        /// </summary>
        public void PlaySoundFX(AudioClip[] clip, float volumeScale = 1.0f)
        {
            PlaySoundFX(clip[Random.Range(0, clip.Length)], volumeScale);
        }

        /// <summary>
        /// Returns the source that played the clip, or null when the clip was dropped or deferred
        /// to the delayed close coroutine.
        /// </summary>
        public AudioSource PlaySoundFX(AudioClip clip, float volumeScale = 1.0f)
        {
            if (allowMultipleConcurrentSoundsPlaying)
            {
                return soundPlayer.PlaySoundFX(clip, volumeScale);
            }

            // Applies when overlap is disallowed and something is already playing. Close and
            // scroll cues are dropped outright, and a repeat of the playing clip is also dropped.
            // If the playing clip is itself a close or scroll cue, it is stopped so the new sound
            // replaces it. Any other playing sound is left to overlap the new one.
            if (soundPlayer.IsSoundFXPlaying())
            {
                if (clip == SoundBank.MenuClose)
                {
                    return null;
                }
                
                if (clip == SoundBank.PopupClose)
                {
                    return null;
                }

                if (clip == SoundBank.ListScroll)
                {
                    return null;
                }

                // Stop currently playing sound, but see if the playing audio it's a "CLOSE" type audio so that we would not interrupt it while
                // opening another layer, bubble or pop-up.
                AudioClip currentlyPlaying = soundPlayer.GetSoundFXPlaying();

                // we never want to interrupt the same clip when it's already being played!
                if (currentlyPlaying == clip)
                {
                    return null;
                }

                if (currentlyPlaying == SoundBank.MenuClose)
                {
                    soundPlayer.StopSoundFXPlaying();
                }

                if (currentlyPlaying == SoundBank.PopupClose)
                {
                    soundPlayer.StopSoundFXPlaying();
                }

                if (currentlyPlaying == SoundBank.ListScroll)
                {
                    soundPlayer.StopSoundFXPlaying();
                }
            }

            // Records when an open cue starts, so PlayClose can skip a close that lands right
            // after an open.
            if (clip == SoundBank.MenuOpen || clip == SoundBank.PopupOpen)
            {
                lastOpenSound = DateTime.Now;
            }

            // when triggering a close popUp sound, we will make it a bit after the open menu sound.
            if (clip == SoundBank.MenuClose || clip == SoundBank.PopupClose)
            {
                // Close cues never play synchronously, so this path falls through to return null.
                CoroutineRunner.RunCoroutine(PlayClose(clip, volumeScale));
            }
            else
            {
                return soundPlayer.PlaySoundFX(clip, volumeScale);
            }

            return null;
        }

        /// <summary>
        /// Waits 0.1 seconds, then plays the close cue only if the effects source is idle and no
        /// open cue started within the last 0.1 seconds. Example: a close is requested at 0.00 s
        /// and checked at 0.10 s. If the bubble was reopened at 0.05 s, only 0.05 s have passed
        /// since that open cue, so the close is skipped.
        /// </summary>
        System.Collections.IEnumerator PlayClose(AudioClip clip, float volumeScale)
        {
            yield return new WaitForSeconds(.1f);

            // similar as above.. make sure the close sound is played only if there's no other sound playing so that we will never interupt the open menu or bubble sounds
            // or if the open menu/popup has actually toggled back off
            if (!soundPlayer.IsSoundFXPlaying() &&
                (lastOpenSound == null || (DateTime.Now - lastOpenSound.Value).TotalSeconds > .1f))
            {
                soundPlayer.PlaySoundFX(clip, volumeScale);
            }
        }

        /// <summary>
        /// Forwards to the player, which reports false when it has no effects source.
        /// </summary>
        public bool IsSoundFXPlaying()
        {
            return soundPlayer.IsSoundFXPlaying();
        }

        /// <summary>
        /// True only when something is playing and the player reports this clip as current.
        /// SoundPlayer.GetSoundFXPlaying decides which clip that is.
        /// </summary>
        public bool IsSoundFXPlaying(AudioClip clip)
        {
            if (IsSoundFXPlaying())
            {
                var currentlyPlaying = soundPlayer.GetSoundFXPlaying();
                return currentlyPlaying == clip;
            }

            return false;
        }

        public void PlaySound3D(AudioClip clip, Vector3 position, int maxDistance = 100, float volume = 1f)
        {
            soundPlayer.PlaySound3D(clip, position, volume, maxDistance);
        }

        public AudioSource AddAmbience(AudioClip clip)
        {
            return soundPlayer.AddAmbience(clip);
        }

        public void StopAmbience()
        {
            soundPlayer.StopAmbience();
        }

        public void PlayBGMusic(AudioClip clip, float volume = 0.8f)
        {
            soundPlayer.PlayBGMusic(clip, volume);
        }

        public void StopBGMusic()
        {
            soundPlayer.StopBGMusic();
        }

        public void PlayLoopingSoundFX(AudioClip clip, float volumeScale = 1.0f)
        {
            soundPlayer.PlayLoopingSoundFX(clip, volumeScale);
        }

        public void StopLoopingSoundFX(AudioClip clip)
        {
            soundPlayer.StopLoopingSoundFX(clip);
        }

        /// <summary>
        /// Returns an id to pass to StopLoopingSound3D; 0 means nothing was started.
        /// </summary>
        public int PlayLoopingSound3D(AudioClip clip, Vector3 position, int maxDistance = 100, float volume = 1f)
        {
            return soundPlayer.PlayLoopingSound3D(clip, position, volume, maxDistance);
        }

        public void StopLoopingSound3D(int soundId)
        {
            soundPlayer.StopLoopingSound3D(soundId);
        }

        /// <summary>
        /// Routes a new or given source to the 3D or 2D effects mixer group, so that group's volume
        /// settings apply to it.
        /// </summary>
        public AudioSource AddSfxObject(bool is3D)
        {
            return soundPlayer.AddSfxObject(is3D);
        }

        public void AddSfxObject(AudioSource source, bool is3D)
        {
            soundPlayer.AddSfxObject(source, is3D);
        }

        /// <summary>
        /// Entering coaster building, heatmaps, park editor or mini game silences ambience and 3D
        /// sounds, and quitting those states restores them. Both steps are skipped while effects
        /// are muted. Park loading and park exit mute them regardless of settings, and park entry
        /// unmutes them regardless of settings.
        /// </summary>
        public void HandleEvent(IComparable gameEvent, object data)
        {
            if (gameEvent is GameStateEvent)
            {
                switch ((GameStateEvent) gameEvent)
                {
                    case GameStateEvent.QuitCoasterBuildingState:
                    case GameStateEvent.QuitHeatmapsState:
                    case GameStateEvent.QuitParkEditorModeState:
                    case GameStateEvent.QuitMiniGameState:
                        if (!this.IsSfxMuted)
                        {
                            soundPlayer.Mute3D(false);
                            soundPlayer.MuteAmbience(false);
                        }

                        break;
                    
                    case GameStateEvent.CoasterBuildingState:
                    case GameStateEvent.HeatmapsState:
                    case GameStateEvent.ParkEditorModeState:
                    case GameStateEvent.MiniGameState:
                        if (!this.IsSfxMuted)
                        {
                            // mute all persistent sounds (ambience)
                            soundPlayer.Mute3D(true);
                            soundPlayer.MuteAmbience(true);
                        }

                        break;
                    
                    case GameStateEvent.ParkLoading:
                    case GameStateEvent.ParkExited:
                        // mute all persistent sounds (ambience)
                        soundPlayer.Mute3D(true);
                        soundPlayer.MuteAmbience(true);
                        break;
                    
                    case GameStateEvent.ParkBeingEntered:
                    case GameStateEvent.ParkEntered:
                        soundPlayer.Mute3D(false);
                        soundPlayer.MuteAmbience(false);
                        break;
                }
            } else if (gameEvent is UIEvent)
            {
                switch ((UIEvent) gameEvent)
                {
                    // Pack opening and recap screens silence ambience and 3D sounds and duck music
                    // to CardPackVolume. OpenPackEnded and PurchaseRecapEnded undo both. Each step
                    // is skipped for a channel the user has muted.
                    case UIEvent.OpenPackPressed:
                        if (!this.IsSfxMuted)
                        {
                            // mute all persistent sounds (ambience)
                            soundPlayer.Mute3D(true);
                            soundPlayer.MuteAmbience(true);
                        }

                        if (!this.IsMusicMuted)
                        {
                            soundPlayer.SetMusicVolume(CardPackVolume);
                        }

                        break;
                    case UIEvent.PurchaseRecapStarted:
                    case UIEvent.GiftRecapStarted:
                    case UIEvent.OpenVisitGiftPack:
                        if (!this.IsSfxMuted)
                        {
                            // mute all persistent sounds (ambience)
                            soundPlayer.Mute3D(true);
                            soundPlayer.MuteAmbience(true);
                        }

                        if (!this.IsMusicMuted)
                        {
                            soundPlayer.SetMusicVolume(CardPackVolume);
                        }

                        break;
                    
                    case UIEvent.OpenPackEnded:
                    case UIEvent.PurchaseRecapEnded:
                        if (!this.IsSfxMuted)
                        {
                            soundPlayer.Mute3D(false);
                            soundPlayer.MuteAmbience(false);
                        }

                        if (!this.IsMusicMuted)
                        {
                            soundPlayer.RestoreMusicVolume();
                        }

                        break;
                    
                    // A video ad silences every channel the user has not muted, including the
                    // effects bus and music. The exit case restores them, with music going through
                    // RestoreMusicVolume, which writes the same startup value that unmuting would.
                    case UIEvent.VideoAdPlacementEntered:
                        
                        if (!IsSfxMuted)
                        {
                            // mute all persistent sounds (ambience)
                            soundPlayer.Mute3D(true);
                            soundPlayer.MuteAmbience(true);
                            soundPlayer.MuteSfx(true); 
                        }

                        if (!IsMusicMuted)
                        {
                            soundPlayer.MuteMusic(true);
                        }
                        break;
                    case UIEvent.VideoAdPlacementExited:
                        if (!IsSfxMuted)
                        {
                            soundPlayer.Mute3D(false);  
                            soundPlayer.MuteAmbience(false); 
                            soundPlayer.MuteSfx(false); 
                        }

                        if (!IsMusicMuted)
                        {
                            soundPlayer.RestoreMusicVolume();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Null until the first open cue is played.
        /// </summary>
        private DateTime? lastOpenSound;
    }
}
