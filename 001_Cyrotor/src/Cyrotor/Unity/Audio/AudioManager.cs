/*
 * Wraps the Wwise sound engine as a Unity manager and provides the framework's audio services:
 * banks, events, music layers, dialogue, listeners and options. BindServices initializes the
 * engine step by step. If the manager is disabled or any step fails, it binds a NullAudioManager
 * for most services instead. Only after reaching the Running state does it register the real
 * services, the manager's own 2D audio entity and the audio modules found under it. Each frame,
 * Update drives the music layers and LateUpdate pumps engine callbacks and renders audio. Banks
 * are reference-counted per AudioBank under a shared mutex. Option setters persist values to the
 * application registry and push them to the engine as RTPC values.
 */
#define ENABLE_DIAGNOSTICS

namespace Cyrotor.Unity.Audio
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using Cyrotor.Interop.Wwise;
    using Cyrotor.Unity;
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.Options;
    using Cyrotor.Utilities;
    using UnityEngine;
    using Application = Cyrotor.Unity.Framework.Application;

    public partial class AudioManager : Manager, IAudioModulesService, IBankService, IAudioDialogueService, IAudioManagmentService, IMusicService, IAudioOptionsService, IAudioService
    {
        #region Settings
        /// <summary>
        /// Relative folder of the sound banks. BindServices appends the platform subdirectory when
        /// there is one, resolves the result to a full path and ends it with a slash before handing
        /// it to the engine.
        /// </summary>
        [SerializeField]
        private string soundBanksBasePath = "Public/Audio/SoundBanks";
        /// <summary>
        /// Each pool size is turned into a byte count by an explicit uint cast in BindServices.
        /// This one becomes the init settings' default pool size.
        /// </summary>
        [SerializeField]
        private AudioPoolSize defaultPoolSize = new AudioPoolSize(4, AudioPoolSize.Unit.MegaByte);
        /// <summary>
        /// Becomes the platform lower-engine default pool size; memoryCutoffThreshold below is
        /// written as that pool's ratio threshold.
        /// </summary>
        [SerializeField]
        private AudioPoolSize lowerPoolSize = new AudioPoolSize(2, AudioPoolSize.Unit.MegaByte);
        /// <summary>
        /// Written to the stream manager settings as its memory size.
        /// </summary>
        [SerializeField]
        private AudioPoolSize streamingPoolSize = new AudioPoolSize(1, AudioPoolSize.Unit.MegaByte);
        /// <summary>
        /// Passed to AkSoundEngine.Init as the prepare pool size in bytes; the default of zero is
        /// passed unchanged.
        /// </summary>
        [SerializeField]
        private AudioPoolSize preparePoolSize = new AudioPoolSize(0, AudioPoolSize.Unit.MegaByte);
        /// <summary>
        /// This and monitorQueuePoolSize fill the two monitor pool fields of the init settings.
        /// </summary>
        [SerializeField]
        private AudioPoolSize monitorPoolSize = new AudioPoolSize(256, AudioPoolSize.Unit.KiloByte);
        [SerializeField]
        private AudioPoolSize monitorQueuePoolSize = new AudioPoolSize(64, AudioPoolSize.Unit.KiloByte);
        /// <summary>
        /// Written unchanged to fLEngineDefaultPoolRatioThreshold of the platform settings.
        /// </summary>
        [SerializeField]
        private float memoryCutoffThreshold = 0.95f;
        /// <summary>
        /// Copied to uMaxNumPools when positive. Zero or a negative value logs an error and falls
        /// back to 20.
        /// </summary>
        [SerializeField]
        private int maximumNumberOfPools = 20;
        /// <summary>
        /// Passed to SetCurrentLanguage right after the sound bank base path is set.
        /// </summary>
        [SerializeField]
        private string language = "English(US)";
        #endregion

        /// <summary>
        /// Invoked by the asynchronous bank methods with the bank and the engine's result. Callers
        /// that only add a reference to a bank already loaded or still in use get AK_Success
        /// immediately.
        /// </summary>
        public delegate void BankCallback(AudioBank audioBank, AKRESULT loadResult);

        /// <summary>
        /// Registry keys for the persisted audio options; each option setter writes its value under
        /// its key. Every key is RegistryPathPrefix followed by the property name, the same form
        /// BindAudioOptionsService builds when it reads the saved values back.
        /// </summary>
        public static class Registers
        {
            public static StaticString Enabled = new StaticString("Settings/Audio/Enabled");
            public static StaticString GUIEnabled = new StaticString("Settings/Audio/GUIEnabled");
            public static StaticString GUIVolume = new StaticString("Settings/Audio/GUIVolume");
            public static StaticString HeadphoneMode = new StaticString("Settings/Audio/HeadphoneMode");
            public static StaticString SpeakerConfiguration = new StaticString("Settings/Audio/SpeakerConfiguration");
            public static StaticString MasterEnabled = new StaticString("Settings/Audio/MasterEnabled");
            public static StaticString MasterVolume = new StaticString("Settings/Audio/MasterVolume");
            public static StaticString MusicEnabled = new StaticString("Settings/Audio/MusicEnabled");
            public static StaticString MusicVolume = new StaticString("Settings/Audio/MusicVolume");
            public static StaticString MuteWhenLostFocus = new StaticString("Settings/Audio/MuteWhenLostFocus");
            public static StaticString SFXEnabled = new StaticString("Settings/Audio/SFXEnabled");
            public static StaticString SFXVolume = new StaticString("Settings/Audio/SFXVolume");
            public static StaticString MusicIntervalDuration = new StaticString("Settings/Audio/MusicIntervalDuration");
        }

        #region Private Fields

        /// <summary>
        /// Maps each AudioBank key to the handle that holds that bank's reference count; lookups
        /// rely on AudioBank's own equality. It is read and written only while bankMutex is held.
        /// </summary>
        private readonly Dictionary<AudioBank, BankHandle> bankHandles = new Dictionary<AudioBank, BankHandle>();
        /// <summary>
        /// A System.Threading.Mutex belongs to the thread that acquired it, so each bank method
        /// releases it in the same call that waited on it.
        /// </summary>
        private readonly Mutex bankMutex = new Mutex();

        /// <summary>
        /// Lifecycle state: None at first, Initializing while BindServices runs, Running once
        /// Init.bnk has loaded, then Releasing and Released in ReleaseWwise. Initialized is true
        /// only in Running, and most engine calls check it first.
        /// </summary>
        [SerializeField]
        private AudioManagerInitializationState wwiseInitialized = new AudioManagerInitializationState(AudioManagerInitializationState.State.None);
        /// <summary>
        /// Incremented by every LoadBankAsync call and decremented in both asynchronous finish
        /// callbacks. While it is above zero, missing-event reports become warnings instead of
        /// errors.
        /// </summary>
        private int loadingBankRefCount;
        /// <summary>
        /// Ids of dynamic dialogue sequences opened by Post2DDynamicDialogueEvent.
        /// StopDynamicDialogueEvent and the end-of-item callback act only on ids still listed here
        /// and remove them, so neither path closes the same sequence twice.
        /// </summary>
        private List<uint> currentOpenedSequences = new List<uint>();
        private const string RegistryPathPrefix = "Settings/Audio/";
        /// <summary>
        /// Next audio entity id to hand out. Starting at 1 means the first GenerateGUID call
        /// returns 1 and 0 is never issued.
        /// </summary>
        private uint nextAvailableAudioEntityGUID = 1;
        private Dictionary<AudioEntityGUID, string[]> tagsByAudioEntityGuid = new Dictionary<AudioEntityGUID, string[]>(); // allow us to ignore audio entity by tags

        #endregion

        #region Private Fields - Audio Receivers

        /// <summary>
        /// One slot per listener flag, Listener0 through Listener7, indexed by
        /// GetIdFromListenerFlag. A null slot means no receiver is registered for that listener.
        /// </summary>
        private AudioReceiver[] audioReceivers = new AudioReceiver[8];

        #endregion

        #region Private Fields - Music Layers

        /// <summary>
        /// Kept sorted by descending Index by GetOrCreateMusicLayer, so an earlier list position
        /// means a higher layer index. The start, stop and per-frame logic treat earlier layers as
        /// taking precedence over later ones.
        /// </summary>
        private List<MusicLayer> musicLayers = new List<MusicLayer>();

        public IEnumerable<MusicLayer> MusicLayers { get { return this.musicLayers; } }

        /// <summary>
        /// Looks the layer up by Index, adds the track as playMode says, then always calls
        /// StartMusicLayer, which decides whether this layer plays or waits behind a higher one.
        /// Queue, Insert and Force map to the matching MusicLayer calls. Discard adds the track
        /// only when the layer has no current material and an empty playlist; otherwise the track
        /// is dropped, but the layer is still started.
        /// </summary>
        public void PlayMusic(int layerIndex, AudioMaterial musicTrack, PlayMode playMode = PlayMode.Insert)
        {
            MusicLayer playList = this.musicLayers.Find(match => match.Index == layerIndex);

            if (playList == null)
            {
                // An unknown layer index is only logged; nothing is queued and no layer is started
                // or paused.
                Diagnostics.LogError(Diagnostics.Flags.Audio, "Can't retrieve music layer '{0}'.", layerIndex);
                return;
            }

            switch (playMode)
            {
                case PlayMode.Queue:
                    {
                        playList.QueueTrackInPlaylist(musicTrack);
                        break;
                    }

                case PlayMode.Discard:
                    {
                        // Discard is the only mode that can leave the playlist untouched.
                        if (playList.CurrentlyPlayingMaterial == null && !playList.Playlist.Any())
                        {
                            playList.InsertTrackInPlaylist(musicTrack);
                        }
                        break;
                    }

                case PlayMode.Insert:
                    {
                        playList.InsertTrackInPlaylist(musicTrack);
                        break;
                    }

                case PlayMode.Force:
                    {
                        playList.ForceTrackInPlaylist(musicTrack);
                        break;
                    }

                default:
                    {
                        // Any value outside the four handled modes throws before StartMusicLayer
                        // runs, so no layer state changes.
                        throw new ArgumentOutOfRangeException("playMode");
                    }
            }

            this.StartMusicLayer(layerIndex);
        }

        /// <summary>
        /// Wraps a bare event name in an AudioMaterial instance created at runtime. The default
        /// mode here is Queue, whereas the AudioMaterial overload defaults to Insert.
        /// </summary>
        public void PlayMusic(int layerIndex, string musicTrackEventName, PlayMode playMode = PlayMode.Queue)
        {
            AudioMaterial audioMaterial = ScriptableObject.CreateInstance<AudioMaterial>();
            audioMaterial.EventName = musicTrackEventName;
            this.PlayMusic(layerIndex, audioMaterial, playMode);
        }

        /// <summary>
        /// Walks the list in order up to the requested layer and notes whether any earlier,
        /// higher-index layer is active. If one is, the requested layer is paused so it waits its
        /// turn. Otherwise every active layer after it is paused and the requested layer plays.
        /// Example: indices [5, 3, 1] with 5 inactive and 1 active; starting 3 finds nothing active
        /// before it, pauses 1 and plays 3.
        /// </summary>
        public void StartMusicLayer(int layerIndex)
        {
            MusicLayer musicLayer = null;
            bool layerPlaying = false;
            int iterator = 0;
            for (; iterator < this.musicLayers.Count; iterator++)
            {
                MusicLayer layer = this.musicLayers[iterator];

                // The loop breaks here, so iterator is left pointing at the requested layer for
                // the second pass below.
                if (layer.Index == layerIndex)
                {
                    musicLayer = layer;
                    break;
                }

                if (layer.IsActive)
                {
                    layerPlaying = true;
                }
            }

            if (musicLayer == null)
            {
                Diagnostics.LogError(Diagnostics.Flags.Audio, "Music layer {0} does not exists.", layerIndex);
                return;
            }

            if (layerPlaying)
            {
                musicLayer.Pause();
            }
            else
            {
                // Steps past the requested layer itself, so only the lower-priority layers after
                // it are paused.
                iterator++;
                for (; iterator < this.musicLayers.Count; iterator++)
                {
                    MusicLayer layer = this.musicLayers[iterator];

                    if (layer.IsActive)
                    {
                        layer.Pause();
                    }
                }

                musicLayer.Play();
            }
        }

        /// <summary>
        /// Stops the requested layer. If no earlier layer is active, playback passes to the first
        /// later layer that is not Stopped, the next one down in priority. If an earlier layer is
        /// active, nothing else changes, because that layer already holds playback.
        /// </summary>
        public void StopMusicLayer(int layerIndex)
        {
            MusicLayer musicLayer = null;
            bool layerPlaying = false;
            int iterator = 0;
            for (; iterator < this.musicLayers.Count; iterator++)
            {
                MusicLayer layer = this.musicLayers[iterator];
                if (layer.Index == layerIndex)
                {
                    musicLayer = layer;
                    break;
                }

                if (layer.IsActive)
                {
                    layerPlaying = true;
                }
            }

            if (musicLayer == null)
            {
                Diagnostics.LogError(Diagnostics.Flags.Audio, "Music layer {0} does not exists.", layerIndex);
                return;
            }

            musicLayer.Stop();

            if (!layerPlaying)
            {
                iterator++;
                for (; iterator < this.musicLayers.Count; iterator++)
                {
                    MusicLayer layer = this.musicLayers[iterator];
                    // Only the first non-stopped layer resumes; any later ones are left as they
                    // are.
                    if (layer.State != MusicLayerState.Stopped)
                    {
                        layer.Play();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Stops every layer but removes none, so their indices and names remain for later
        /// PlayMusic calls.
        /// </summary>
        public void StopAllMusicLayers()
        {
            for (int iterator = 0; iterator < this.musicLayers.Count; iterator++)
            {
                Cyrotor.Unity.Audio.MusicLayer layer = this.musicLayers[iterator];
                layer.Stop();
            }
        }

        /// <summary>
        /// Returns the layer with this index, or creates one at the position that keeps the list in
        /// descending order. The scan stops at the first layer whose index is lower than the one
        /// requested. Example: with [5, 2], asking for 3 stops at 2 (position 1) and gives [5, 3,
        /// 2]; asking for 9 stops at position 0; asking for 1 runs off the end and appends.
        /// layerName is used only when a new layer is created.
        /// </summary>
        public MusicLayer GetOrCreateMusicLayer(int layerIndex, string layerName)
        {
            MusicLayer musicLayer = null;
            int iterator = 0;
            for (; iterator < this.musicLayers.Count; iterator++)
            {
                MusicLayer layer = this.musicLayers[iterator];
                if (layer.Index == layerIndex)
                {
                    musicLayer = layer;
                    break;
                } 
                else 
                {
                    if (layerIndex > layer.Index)
                    {
                        break;
                    }
                }
            }

            if (musicLayer == null)
            {
                // New layers share this manager's random generator.
                musicLayer = new MusicLayer(layerIndex, layerName, this, this.random);
                this.musicLayers.Insert(iterator, musicLayer);
            }

            return musicLayer;
        }

        /// <summary>
        /// Called every frame from Update. It finds the first layer in list order that is not
        /// Stopped, updates it if it is active or calls Play on it otherwise, and then stops, so at
        /// most one layer is touched per frame.
        /// </summary>
        private void UpdateMusicLayers()
        {
            for (int iterator = 0; iterator < this.musicLayers.Count; iterator++)
            {
                MusicLayer layer = this.musicLayers[iterator];

                if (layer.State == MusicLayerState.Stopped)
                {
                    continue;
                }

                if (layer.IsActive)
                {
                    layer.Update();
                } 
                else
                {
                    layer.Play();
                }

                break;
            }
        }
        #endregion

        /// <summary>
        /// Raised by the SpeakerConfiguration setter after a real change, carrying the new
        /// configuration.
        /// </summary>
        public event EventHandler<SpeakerConfigurationChangeEventArgs> OnSpeakerConfigurationChange;

        #region Public API

        /// <summary>
        /// Always true for this class.
        /// </summary>
        public bool IsAudioSettingsServiceAvailable
        {
            get { return true; }
        }

        /// <summary>
        /// A change is stored in the registry and pushed to the Master_Volume RTPC. Disabling sends
        /// 0; enabling sends the stored master volume through VolumeOptionToVolumeParameter, so the
        /// volume is kept across a disable and re-enable. Assigning the current value does nothing.
        /// OnApplicationFocus also sets this property.
        /// </summary>
        public bool MasterEnabled
        {
            get
            {
                return this.masterEnabled;
            }
            set
            {
                if (value != this.masterEnabled)
                {
                    this.masterEnabled = value;
                    Application.Registry.SetValue(Registers.MasterEnabled, this.masterEnabled);
                    AkSoundEngine.SetRTPCValue("Master_Volume", this.masterEnabled ? this.VolumeOptionToVolumeParameter(this.masterVolume) : 0f);
                }
            }
        }

        /// <summary>
        /// The float.Epsilon comparison skips assignments of the same value. While master is
        /// disabled, the new volume is only stored and persisted; the engine receives it when
        /// MasterEnabled is set back to true.
        /// </summary>
        public float MasterVolume
        {
            get
            {
                return this.masterVolume;
            }
            set
            {
                if (Math.Abs(value - this.masterVolume) > float.Epsilon)
                {
                    this.masterVolume = value;
                    Application.Registry.SetValue(Registers.MasterVolume, this.masterVolume);

                    if (this.masterEnabled)
                    {
                        AkSoundEngine.SetRTPCValue("Master_Volume", this.VolumeOptionToVolumeParameter(this.masterVolume));
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as MasterEnabled, applied to the Music_Volume RTPC.
        /// </summary>
        public bool MusicEnabled
        {
            get
            {
                return this.musicEnabled;
            }
            set
            {
                if (value != this.musicEnabled)
                {
                    this.musicEnabled = value;
                    Application.Registry.SetValue(Registers.MusicEnabled, this.musicEnabled);
                    AkSoundEngine.SetRTPCValue("Music_Volume", this.musicEnabled ? this.VolumeOptionToVolumeParameter(this.musicVolume) : 0f);
                }
            }
        }

        /// <summary>
        /// Same pattern as MasterVolume; the engine sees the value only while music is enabled.
        /// </summary>
        public float MusicVolume
        {
            get
            {
                return this.musicVolume;
            }
            set
            {
                if (Math.Abs(value - this.musicVolume) > float.Epsilon)
                {
                    this.musicVolume = value;
                    Application.Registry.SetValue(Registers.MusicVolume, this.musicVolume);

                    if (this.musicEnabled)
                    {
                        AkSoundEngine.SetRTPCValue("Music_Volume", this.VolumeOptionToVolumeParameter(this.musicVolume));
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the other options, this setter has no change check. Every assignment persists the
        /// value and sends ChangeMusicIntervalDuration with it to the audio modules, which does
        /// nothing while the module array is still null.
        /// </summary>
        public float MusicIntervalDuration
        {
            get
            {
                return this.musicIntervalDuration;
            }
            set
            {
                this.musicIntervalDuration = value;
                Application.Registry.SetValue(Registers.MusicIntervalDuration, this.musicIntervalDuration);
                this.SendEventToAudioModules(Audio.ModuleEvents.ChangeMusicIntervalDuration, this.musicIntervalDuration);
            }
        }

        /// <summary>
        /// One switch drives two RTPCs, Ambiance_Volume and SFX_Volume, which always receive the
        /// same value.
        /// </summary>
        public bool SFXEnabled
        {
            get
            {
                return this.sfxEnabled;
            }
            set
            {
                if (value != this.sfxEnabled)
                {
                    this.sfxEnabled = value;
                    Application.Registry.SetValue(Registers.SFXEnabled, this.sfxEnabled);
                    AkSoundEngine.SetRTPCValue("Ambiance_Volume", this.sfxEnabled ? this.VolumeOptionToVolumeParameter(this.sfxVolume) : 0f);
                    AkSoundEngine.SetRTPCValue("SFX_Volume", this.sfxEnabled ? this.VolumeOptionToVolumeParameter(this.sfxVolume) : 0f);
                }
            }
        }

        /// <summary>
        /// Same pattern as MasterVolume, updating both the ambiance and the SFX RTPC, and only
        /// while SFX is enabled.
        /// </summary>
        public float SFXVolume
        {
            get
            {
                return this.sfxVolume;
            }
            set
            {
                if (Math.Abs(value - this.sfxVolume) > float.Epsilon)
                {
                    this.sfxVolume = value;
                    Application.Registry.SetValue(Registers.SFXVolume, this.sfxVolume);

                    if (this.sfxEnabled)
                    {
                        AkSoundEngine.SetRTPCValue("Ambiance_Volume", this.VolumeOptionToVolumeParameter(this.sfxVolume));
                        AkSoundEngine.SetRTPCValue("SFX_Volume", this.VolumeOptionToVolumeParameter(this.sfxVolume));
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as MasterEnabled, applied to the GUI_Volume RTPC.
        /// </summary>
        public bool GUIEnabled
        {
            get
            {
                return this.guiEnabled;
            }
            set
            {
                if (value != this.guiEnabled)
                {
                    this.guiEnabled = value;
                    Application.Registry.SetValue(Registers.GUIEnabled, this.guiEnabled);
                    AkSoundEngine.SetRTPCValue("GUI_Volume", this.guiEnabled ? this.VolumeOptionToVolumeParameter(this.guiVolume) : 0f);
                }
            }
        }

        /// <summary>
        /// Same pattern as MasterVolume; the GUI_Volume RTPC changes only while GUI sound is
        /// enabled.
        /// </summary>
        public float GUIVolume
        {
            get
            {
                return this.guiVolume;
            }
            set
            {
                if (Math.Abs(value - this.guiVolume) > float.Epsilon)
                {
                    this.guiVolume = value;
                    Application.Registry.SetValue(Registers.GUIVolume, this.guiVolume);

                    if (this.guiEnabled)
                    {
                        AkSoundEngine.SetRTPCValue("GUI_Volume", this.VolumeOptionToVolumeParameter(this.guiVolume));
                    }
                }
            }
        }

        /// <summary>
        /// Persists the flag and selects the engine's headphone or speaker panning rule to match;
        /// no RTPC is involved.
        /// </summary>
        public bool HeadphoneMode
        {
            get
            {
                return this.headphoneMode;
            }
            set
            {
                if (value != this.headphoneMode)
                {
                    this.headphoneMode = value;
                    Application.Registry.SetValue(Registers.HeadphoneMode, this.headphoneMode);
                    if (this.headphoneMode)
                    {
                        AkSoundEngine.SetPanningRule(AkPanningRule.AkPanningRule_Headphones);
                    }
                    else
                    {
                        AkSoundEngine.SetPanningRule(AkPanningRule.AkPanningRule_Speakers);
                    }
                }
            }
        }

        /// <summary>
        /// Persists the choice and fetches the engine's current channel configuration. It calls
        /// SetStandard on that configuration with the setup matching Mono, Stereo or FivePointOne;
        /// any other value leaves it untouched. OnSpeakerConfigurationChange subscribers are then
        /// notified with the new value.
        /// </summary>
        public SpeakerConfiguration SpeakerConfiguration
        {
            get
            {
                return this.speakerConfiguration;
            }
            set
            {
                if (value != this.speakerConfiguration)
                {
                    this.speakerConfiguration = value;
                    Application.Registry.SetValue(Registers.SpeakerConfiguration, this.speakerConfiguration);
                    AkChannelConfig channelConfig = AkSoundEngine.GetSpeakerConfiguration();
                    switch (this.speakerConfiguration)
                    {
                        case SpeakerConfiguration.Mono:
                            {
                                channelConfig.SetStandard(AkSpeakerConfig.AK_SPEAKER_SETUP_MONO);
                                break;
                            }

                        case SpeakerConfiguration.Stereo:
                            {
                                channelConfig.SetStandard(AkSpeakerConfig.AK_SPEAKER_SETUP_STEREO);
                                break;
                            }

                        case SpeakerConfiguration.FivePointOne:
                            {
                                channelConfig.SetStandard(AkSpeakerConfig.AK_SPEAKER_SETUP_5POINT1);
                                break;
                            }
                    }

                    if (this.OnSpeakerConfigurationChange != null)
                    {
                        this.OnSpeakerConfigurationChange(this, new SpeakerConfigurationChangeEventArgs(this.speakerConfiguration));
                    }
                }
            }
        }

        /// <summary>
        /// Persists the flag, and switching it off also calls WakeupFromSuspend on the engine. The
        /// muting itself happens in OnApplicationFocus through MasterEnabled.
        /// </summary>
        public bool MuteWhenLostFocus
        {
            get
            {
                return this.muteWhenLostFocus;
            }
            set
            {
                if (value != this.muteWhenLostFocus)
                {
                    this.muteWhenLostFocus = value;
                    Application.Registry.SetValue(Registers.MuteWhenLostFocus, this.muteWhenLostFocus);
                    if (!this.muteWhenLostFocus)
                    {
                        AkSoundEngine.WakeupFromSuspend();
                    }
                }
            }
        }

        #endregion

        #region Private Fields - Options

        /// <summary>
        /// Seeded from the current tick count and passed to every music layer created by
        /// GetOrCreateMusicLayer.
        /// </summary>
        private readonly Utilities.Random random = new Utilities.Random((int)DateTime.Now.Ticks);

        private bool masterEnabled = true;
        private float masterVolume = 1.0f;

        /// <summary>
        /// Set only when losing focus is what turned master off. Regaining focus therefore
        /// re-enables master only in that case, and a user's own disable stays in place.
        /// </summary>
        private bool isMasterDisabledBecauseOfUnfocus = false;

        private bool musicEnabled = true;
        private float musicVolume = 1.0f;

        private bool sfxEnabled = true;
        private float sfxVolume = 1.0f;

        private bool guiEnabled = true;
        private float guiVolume = 1.0f;

        private bool headphoneMode = false;
        private bool muteWhenLostFocus = true;

        private float musicIntervalDuration = 120.0f;

        private SpeakerConfiguration speakerConfiguration = SpeakerConfiguration.Stereo;

        /// <summary>
        /// Maps a 0-to-1 option value to the 0-to-100 RTPC range and clamps it: 0.5 gives 50, 1.3
        /// gives 100 and -0.2 gives 0.
        /// </summary>
        private float VolumeOptionToVolumeParameter(float optionValue)
        {
            return Mathf.Clamp(optionValue * 100, 0, 100);
        }

        /// <summary>
        /// Registers this manager as IAudioOptionsService. For each option of that service, it
        /// reads the saved value from the registry under RegistryPathPrefix plus the option's
        /// property name, falling back to the option's current value, and applies it with SetValue.
        /// Example: the MusicVolume option reads Settings/Audio/MusicVolume, the same key the
        /// MusicVolume setter writes.
        /// </summary>
        private void BindAudioOptionsService()
        {
            Services.AddService<IAudioOptionsService>(this);
            Option[] options = Option.GetOptions<IAudioOptionsService>(false);
            foreach (Option option in options)
            {
                object optionValue = Application.Registry.GetValue<object>((StaticString)(RegistryPathPrefix + option.PropertyName), option.Value);
                option.SetValue(optionValue);
            }
        }

        #endregion

        #region Private Fields - Dialogues

        /// <summary>
        /// Receives every callback that reaches DynamicSequenceCallback, with the callback type,
        /// the engine's info object and the dialogue cookie.
        /// </summary>
        public event Action<AkCallbackType, object, object> OnDynamicDialogueCallback;

        #endregion Private Fields - Dialogues

        #region Private Fields - Position API

        /// <summary>
        /// Emitter entity for every 2D post, 2D action and 2D switch; it is generated and
        /// registered on Listener0 in BindServices.
        /// </summary>
        private AudioEntityGUID audioManagerGUID;

        /// <summary>
        /// Tags whose entities CheckTags filters out; changed through IgnoreAudioEntitiesByTag and
        /// AllowAudioEntitiesByTag.
        /// </summary>
        private HashSet<string> entityTagsToIgnore = new HashSet<string>();
        #endregion

        #region Private Fields - Wwise

        /// <summary>
        /// Created only by BindNullAudioService.
        /// </summary>
        private NullAudioManager nullAudioManager;
        /// <summary>
        /// Filled from child components in InitializeAudioModules and null until then; the module
        /// methods check for that.
        /// </summary>
        private AudioModule[] audioModules;

        #endregion Private Fields - Wwise

        #region Private API

        /// <summary>
        /// Maps a single listener flag to its slot, 0 to 7. A combined or unknown flag returns
        /// uint.MaxValue, which every caller here treats as invalid.
        /// </summary>
        private uint GetIdFromListenerFlag(Listeners listenerFlag)
        {
            switch (listenerFlag)
            {
                case Listeners.Listener0:
                    return 0;
                case Listeners.Listener1:
                    return 1;
                case Listeners.Listener2:
                    return 2;
                case Listeners.Listener3:
                    return 3;
                case Listeners.Listener4:
                    return 4;
                case Listeners.Listener5:
                    return 5;
                case Listeners.Listener6:
                    return 6;
                case Listeners.Listener7:
                    return 7;
                default:
                    return uint.MaxValue;
            }
        }

        /// <summary>
        /// Collects the AudioModule components on this object and its children and loads them in
        /// repeated passes. Each pass yields every module's Load coroutine in array order and ANDs
        /// together their IsLoaded results. The whole pass repeats until all modules report loaded,
        /// so a module can have Load called again in a later pass.
        /// </summary>
        private IEnumerator InitializeAudioModules()
        {
            this.audioModules = this.GetComponentsInChildren<AudioModule>();
            if (this.audioModules != null)
            {
                if (this.audioModules.Length == 0)
                {
                    Audio.Log("No audio modules have been loaded.", this.audioModules.Length);
                }
                else if (this.audioModules.Length == 1)
                {
                    Audio.Log("One audio module has been loaded.", this.audioModules.Length);
                }
                else
                {
                    Audio.Log("{0} audio modules have been loaded.", this.audioModules.Length);
                }

                bool allModulesLoaded = false;
                while (!allModulesLoaded)
                {
                    allModulesLoaded = true;

                    for (int iterator = 0; iterator < this.audioModules.Length; iterator++)
                    {
                        AudioModule audioModule = this.audioModules[iterator];
                        yield return audioModule.Load(this);

                        // One module still unloaded after its Load forces another full pass over
                        // all modules.
                        allModulesLoaded &= audioModule.IsLoaded;
                    }
                }
            }
        }

        /// <summary>
        /// Calls Release on each module in array order; a null or empty array does nothing.
        /// </summary>
        private void ReleaseAudioModules()
        {
            if (this.audioModules == null || this.audioModules.Length == 0)
            {
                return;
            }

            Audio.Log("Releasing all audio modules...");
            for (int audioModuleIndex = 0; audioModuleIndex < this.audioModules.Length; audioModuleIndex++)
            {
                this.audioModules[audioModuleIndex].Release();
            }
        }
        #endregion Private API

        #region Framework.IService

        /// <summary>
        /// Runs as a coroutine. After the base services, it either binds the null services (manager
        /// disabled, or any step failed) or initializes Wwise and registers the real services.
        /// Order matters: engine init, base path and language, callback manager, monitoring
        /// callback, Init.bnk, then the Running state. Only after Running can RegisterAudioEntity
        /// succeed and the bank service be used. IAudioModulesService is added last, once every
        /// module reports loaded.
        /// </summary>
        public override IEnumerator BindServices()
        {
            yield return base.BindServices();

            if (!Application.Preferences.EnableAudioManager)
            {
                Audio.LogWarning("Audio manager is disable.");
                this.BindNullAudioService();
                yield break;
            }

            // Initializing keeps Initialized false, so engine calls keep returning early until
            // Init.bnk has loaded.
            this.wwiseInitialized = new AudioManagerInitializationState(AudioManagerInitializationState.State.Initializing);
            Audio.Log("Initializing the Wwise sound engine...");

            AkMemSettings memSettings = new AkMemSettings();
            if (this.maximumNumberOfPools > 0)
            {
                memSettings.uMaxNumPools = (uint)this.maximumNumberOfPools;
            }
            else
            {
                Diagnostics.LogError(Diagnostics.Flags.Audio, "The maximum number of pools must be a positive value.");
                memSettings.uMaxNumPools = 20;
            }

            AkDeviceSettings deviceSettings = new AkDeviceSettings();
            // Each settings object starts from the engine's defaults; only the sizes configured on
            // this component are overridden.
            AkSoundEngine.GetDefaultDeviceSettings(deviceSettings);

            AkStreamMgrSettings streamSettings = new AkStreamMgrSettings();
            streamSettings.uMemorySize = (uint)this.streamingPoolSize;

            AkInitSettings initSettings = new AkInitSettings();
            AkSoundEngine.GetDefaultInitSettings(initSettings);
            initSettings.uDefaultPoolSize = (uint)this.defaultPoolSize;
            initSettings.uMonitorPoolSize = (uint)this.monitorPoolSize;
            initSettings.uMonitorQueuePoolSize = (uint)this.monitorQueuePoolSize;

            AkPlatformInitSettings platformSettings = new AkPlatformInitSettings();
            AkSoundEngine.GetDefaultPlatformInitSettings(platformSettings);
            platformSettings.uLEngineDefaultPoolSize = (uint)this.lowerPoolSize;
            platformSettings.fLEngineDefaultPoolRatioThreshold = this.memoryCutoffThreshold;

            AkAudioFormat audioFormat = new AkAudioFormat();
            audioFormat.uSampleRate = 0;

            uint preparePoolSizeInBytes = (uint)this.preparePoolSize;

            AkMusicSettings musicSettings = new AkMusicSettings();
            AkSoundEngine.GetDefaultMusicSettings(musicSettings);

            // The engine is not running if Init fails, so only error 1 is recorded and the null
            // services are bound.
            AKRESULT akresult = AkSoundEngine.Init(memSettings, streamSettings, deviceSettings, initSettings, platformSettings, musicSettings, preparePoolSizeInBytes);
            if (akresult != AKRESULT.AK_Success)
            {
                this.SetLastError(1, "Failed to initialize the sound engine ({0}).", akresult.ToString());
                this.BindNullAudioService();
                yield break;
            }

            string platformSubDirectory = Cyrotor.Wwise.PathHelpers.GetPlatformSubDirectory();
            // Example: with base path Public/Audio/SoundBanks and platform subdirectory P, this
            // gives Public/Audio/SoundBanks/P; an empty subdirectory leaves the base path
            // unchanged.
            string soundBanksPath = !string.IsNullOrEmpty(platformSubDirectory) ? this.soundBanksBasePath + "/" + platformSubDirectory : this.soundBanksBasePath;
            string basePath = Cyrotor.Unity.Framework.Path.GetFullPath(soundBanksPath) + "/";
            // The engine is already running at this point, so a missing folder terminates it
            // before the null services are bound.
            if (!System.IO.Directory.Exists(basePath))
            {
                Audio.LogWarning("Cannot locate the soundbank folder: '{0}'; terminating the Wwise sound engine...", basePath);
                AkSoundEngine.Term();
                Audio.LogWarning("Aborting, binding the 'null' audio service.", basePath);
                this.BindNullAudioService();
                yield break;
            }

            AkSoundEngine.SetBasePath(basePath);
            AkSoundEngine.SetCurrentLanguage(this.language);

            // From here on, each failure calls Term before falling back, recording error 2 or 3.
            akresult = AkCallbackManager.Init();
            if (akresult != AKRESULT.AK_Success)
            {
                this.SetLastError(2, "Failed to initialize the callback manager.terminating the Wwise sound engine...");
                AkSoundEngine.Term();
                Audio.LogWarning("Aborting, binding the 'null' audio service.", basePath);
                this.BindNullAudioService();
                yield break;
            }

            Audio.Log("Sound engine initialized.");
            // Every engine message at any level goes through LogWwiseMessage, which picks the log
            // severity.
            AkCallbackManager.SetMonitoringCallback(ErrorLevel.ErrorLevel_All, this.LogWwiseMessage);

            uint initBankID;
            // Init.bnk is loaded synchronously before any other bank; failure records error 3,
            // terminates the engine and binds the null services.
            akresult = AkSoundEngine.LoadBank("Init.bnk", -1, out initBankID);
            if (akresult != AKRESULT.AK_Success)
            {
                this.SetLastError(3, "Failed load 'Init.bnk' with result: {0}.", akresult.ToString());
                AkSoundEngine.Term();
                Audio.LogError("Failed load 'Init.bnk' with result: {0}.", akresult.ToString());
                this.BindNullAudioService();
                yield break;
            }

            // Running from here on, so Initialized is true for everything that follows, including
            // the entity registration below; IBankService becomes available at the same point.
            this.wwiseInitialized = new AudioManagerInitializationState(AudioManagerInitializationState.State.Running);
            Services.AddService<IBankService>(this);

            // Waits for each AudioBankLoader in the scene to finish its own initialization, one
            // frame at a time. Engine callbacks are pumped after each frame so asynchronous bank
            // loads can complete meanwhile. Banks still loading or failed are only logged as
            // warnings and do not stop startup.
            AudioBankLoader[] audioBankLoaders = UnityEngine.Object.FindObjectsOfType<AudioBankLoader>();
            if (audioBankLoaders != null)
            {
                for (int index = 0; index < audioBankLoaders.Length; index++)
                {
                    AudioBankLoader audioBankLoader = audioBankLoaders[index];
                    while (!audioBankLoader.Initialized)
                    {
                        yield return null;
                        AkCallbackManager.PostCallbacks();
                    }

                    if (!audioBankLoader.IsBankLoaded)
                    {
                        if (audioBankLoader.IsBankLoading)
                        {
                            Audio.LogWarning("Asynchronously loading the audio bank (bank name: '{0}') on game object (name: '{1}')...", audioBankLoader.BankName, audioBankLoader.name);
                        }
                        else
                        {
                            Audio.LogWarning("Failed to load the audio bank (bank name: '{0}') on game object (name: '{1}').", audioBankLoader.BankName, audioBankLoader.name);
                        }
                    }
                }
            }

            // The manager's own entity is the emitter for every 2D call. It is registered without
            // tags, so CheckTags never filters it.
            this.audioManagerGUID = this.GenerateGUID();
            this.RegisterAudioEntity(this.audioManagerGUID, "[AudioManager]", Listeners.Listener0);

            // Preferences can only turn master or music off here; a true preference leaves the
            // current value alone.
            if (!Application.Preferences.EnableMaster)
            {
                this.MasterEnabled = Application.Preferences.EnableMaster;
            }

            if (!Application.Preferences.EnableMusic)
            {
                this.MusicEnabled = Application.Preferences.EnableMusic;
            }

            Services.AddService<IAudioManagmentService>(this);
            Services.AddService<IAudioService>(this);
            Services.AddService<IMusicService>(this);
            Services.AddService<IAudioDialogueService>(this);
            this.BindAudioOptionsService();

            // IAudioModulesService is added only after this coroutine has seen every module report
            // loaded.
            yield return this.InitializeAudioModules();

            Services.AddService<IAudioModulesService>(this);
            Audio.Log("The audio manager is ready.");
        }

        #endregion Framework.IService

        #region Binding

        /// <summary>
        /// Registers NullAudioManager for every audio service except IAudioDialogueService, which
        /// stays bound to this manager.
        /// </summary>
        protected void BindNullAudioService()
        {
            Audio.Log("Binding the 'Null' audio service.");

            this.nullAudioManager = new NullAudioManager();
            Services.AddService((IBankService)this.nullAudioManager);
            Services.AddService((IAudioManagmentService)this.nullAudioManager);
            Services.AddService((IAudioService)this.nullAudioManager);
            Services.AddService((IMusicService)this.nullAudioManager);
            Services.AddService((IAudioDialogueService)this);
            Services.AddService((IAudioOptionsService)this.nullAudioManager);
            Services.AddService((IAudioModulesService)this.nullAudioManager);
        }
        #endregion

        #region Unity

        /// <summary>
        /// Runs every frame whether or not the engine is initialized.
        /// </summary>
        protected virtual void Update()
        {
            this.UpdateMusicLayers();
        }

        /// <summary>
        /// Once the engine is running, dispatches queued engine callbacks, bank and dialogue
        /// callbacks among them, on this thread, then asks the engine to render the frame's audio.
        /// </summary>
        protected virtual void LateUpdate()
        {
            if (!this.Initialized)
            {
                return;
            }

            AkCallbackManager.PostCallbacks();
            AkSoundEngine.RenderAudio();
        }

        /// <summary>
        /// With MuteWhenLostFocus on, losing focus disables master only if it was enabled, and
        /// records that it did so. Regaining focus re-enables master only when that record is set,
        /// then clears it. Nothing happens before the engine is running.
        /// </summary>
        protected virtual void OnApplicationFocus(bool focus)
        {
            if (!this.Initialized)
            {
                return;
            }

            if (this.MuteWhenLostFocus)
            {
                if (focus)
                {
                    if (this.isMasterDisabledBecauseOfUnfocus)
                    {
                        this.MasterEnabled = true;
                        this.isMasterDisabledBecauseOfUnfocus = false;
                    }
                }
                else
                {
                    if (this.MasterEnabled)
                    {
                        this.MasterEnabled = false;
                        this.isMasterDisabledBecauseOfUnfocus = true;
                    }
                }
            }
        }

        /// <summary>
        /// Modules are released before the engine is terminated.
        /// </summary>
        protected override void Releasing()
        {
            base.Releasing();
            this.ReleaseAudioModules();
            this.ReleaseWwise();
            Audio.Log("The audio manager has been released.");
        }
        #endregion Unity

        #region Wwise


        protected bool Initialized
        {
            get { return this.wwiseInitialized == AudioManagerInitializationState.State.Running; }
        }

        /// <summary>
        /// Errors become warnings in two cases: an event id not found while an asynchronous bank
        /// load is pending, and voice starvation. Every other error is logged as an error and every
        /// non-error level as a plain log, all under the Audio and Wwise flags.
        /// </summary>
        private void LogWwiseMessage(ErrorCode errorCode, ErrorLevel errorLevel, uint playingID, IntPtr gameObjectPtr, string message)
        {
            const Diagnostics.Flags Flags = Diagnostics.Flags.Audio | Diagnostics.Flags.Wwise;

            if (errorLevel == ErrorLevel.ErrorLevel_Error)
            {
                if (errorCode == ErrorCode.ErrorCode_EventIDNotFound &&
                    this.loadingBankRefCount > 0)
                {
                    Diagnostics.LogWarning(Flags, message);
                }
                else if (errorCode == ErrorCode.ErrorCode_VoiceStarving)
                {
                    Diagnostics.LogWarning(Flags, message);
                }
                else
                {
                    Diagnostics.LogError(Flags, message);
                }
            }
            else
            {
                Diagnostics.Log(Flags, message);
            }
        }

        /// <summary>
        /// ReleaseWwise checks the Running state, so whichever of quitting and Releasing comes
        /// second returns at once.
        /// </summary>
        private void OnApplicationQuit()
        {
            this.ReleaseWwise();
        }

        /// <summary>
        /// Runs only from the Running state with a live engine. It stops all sounds and renders
        /// once, then pumps callbacks 50 times with a 1 ms wait after each, at least 50 ms in
        /// total, before calling Term. The callback manager is terminated after the engine, and the
        /// monitoring callback is cleared last.
        /// </summary>
        private void ReleaseWwise()
        {
            if (!this.Initialized || !AkSoundEngine.IsInitialized())
            {
                return;
            }

            // Leaving Running first makes Initialized false, so engine calls from other code
            // return early during shutdown.
            this.wwiseInitialized = new AudioManagerInitializationState(AudioManagerInitializationState.State.Releasing);

            AkSoundEngine.StopAll();
            AkSoundEngine.RenderAudio();

            for (uint attemptCounter = 0; attemptCounter < 50; attemptCounter++)
            {
                AkCallbackManager.PostCallbacks();

                using (EventWaitHandle handle = new ManualResetEvent(false))
                {
                    handle.WaitOne(TimeSpan.FromMilliseconds(1));
                }
            }

            AkSoundEngine.Term();
            this.wwiseInitialized = new AudioManagerInitializationState(AudioManagerInitializationState.State.Released);

            Audio.Log("The Wwise sound engine has been released.");

            AkCallbackManager.Term();
            AkCallbackManager.SetMonitoringCallback(default(ErrorLevel), null);
        }
        #endregion Wwise

        private partial class BankHandle
        {
            /// <summary>
            /// Id the engine returned when this handle loaded the bank; reset to 0 on the final
            /// unload.
            /// </summary>
            private uint bankID;
            /// <summary>
            /// Number of outstanding loads. Only the step from 0 to 1 loads from the engine, and
            /// only the step from 1 to 0 unloads.
            /// </summary>
            private int referenceCount;

            public BankHandle(AudioBank audioBank)
            {
                this.AudioBank = audioBank;
                this.BankCallback = null;
            }

            public AudioBank AudioBank { get; private set; }
            public string BankName { get { return this.AudioBank.BankName; } }
            /// <summary>
            /// Prefers the id stored on the AudioBank when it is valid; otherwise uses the one the
            /// engine returned at load.
            /// </summary>
            public uint BankID
            {
                get
                {
                    return this.AudioBank.IsIDValid ? this.AudioBank.BankID : this.bankID;
                }
            }

            /// <summary>
            /// Callback of the first asynchronous load or of the final asynchronous unload; the
            /// finish handlers read it through the cookie.
            /// </summary>
            public AudioManager.BankCallback BankCallback { get; private set; }

            /// <summary>
            /// Blocking load on the first reference; later calls only count. A failed load is
            /// logged but still counted, so it needs a matching unload to reach zero.
            /// </summary>
            public void LoadBank()
            {
                if (this.referenceCount == 0)
                {
                    AKRESULT akresult = AKRESULT.AK_InvalidID;
                    akresult = AkSoundEngine.LoadBank(this.BankName, -1, out this.bankID);

                    if (akresult != AKRESULT.AK_Success)
                    {
                        Diagnostics.LogWarning(Diagnostics.Flags.Audio, "Wwise: Bank {0} failed to load ({1})", this.AudioBank.BankName, akresult.ToString());
                    }
                }

                this.referenceCount++;
            }

            /// <summary>
            /// On the first reference, stores the callback and starts the engine load with this
            /// handle as the cookie, so OnLoadBankAsyncFinished can find it. Later references call
            /// their callback at once with AK_Success, without waiting for a pending load. Both
            /// paths increase the count.
            /// </summary>
            public void LoadBankAsync(AkCallbackManager.BankCallback bankManagerCallback, AudioManager.BankCallback callback = null)
            {
                if (this.referenceCount == 0)
                {
                    this.BankCallback = callback;

                    AKRESULT akresult = AKRESULT.AK_InvalidID;
                    akresult = AkSoundEngine.LoadBank(this.BankName, bankManagerCallback, this, -1, out this.bankID);
                    if (akresult != AKRESULT.AK_Success)
                    {
                        Diagnostics.LogWarning(Diagnostics.Flags.Audio, "Wwise: Bank {0} failed to load ({1})", this.BankName, akresult.ToString());
                    }
                }
                else if (callback != null)
                {
                    callback(this.AudioBank, AKRESULT.AK_Success);
                }

                this.referenceCount++;
            }

            /// <summary>
            /// Decrements the count and, at zero, unloads synchronously by bankID and resets it.
            /// The handle stays in the dictionary, so a later load reuses it.
            /// </summary>
            public void UnloadBank()
            {
                this.referenceCount--;
                if (this.referenceCount == 0)
                {
                    IntPtr memPtr = IntPtr.Zero;
                    AKRESULT akResult = AkSoundEngine.UnloadBank(this.bankID, memPtr);
                    if (akResult != AKRESULT.AK_Success)
                    {
                        Diagnostics.LogWarning(Diagnostics.Flags.Audio, "Wwise: Fail to unload bank {0} ({1})", this.BankName, akResult.ToString());
                    }
                    else
                    {
                        Diagnostics.Log(Diagnostics.Flags.Audio, "Audio bank {0} has correctly been released.", this.BankName);
                    }

                    this.bankID = 0;
                }
            }

            /// <summary>
            /// The last reference unloads through the engine, which calls bankManagerCallback with
            /// this handle as cookie; earlier callers are called back at once with AK_Success.
            /// </summary>
            public void UnloadBankAsync(AkCallbackManager.BankCallback bankManagerCallback, AudioManager.BankCallback callback = null)
            {
                this.referenceCount--;
                if (this.referenceCount == 0)
                {
                    this.BankCallback = callback;
                    AKRESULT akResult = AkSoundEngine.UnloadBank(this.bankID, IntPtr.Zero, bankManagerCallback, this);
                    if (akResult != AKRESULT.AK_Success)
                    {
                        Diagnostics.LogWarning(Diagnostics.Flags.Audio, "Wwise: Fail to unload bank {0} ({1})", this.BankName, akResult.ToString());
                    }

                    // bankID is cleared at once, even though the engine reports the end of the
                    // unload later through the callback.
                    this.bankID = 0;
                }
                else if (callback != null)
                {
                    callback(this.AudioBank, AKRESULT.AK_Success);
                }
            }
        }

        /// <summary>
        /// Event ids already reported by LogInvalidEventIdError. They are kept for the manager's
        /// lifetime, so each id is logged only once.
        /// </summary>
        private readonly HashSet<uint> loggedErrorId = new HashSet<uint>();

        #region IBank

        /// <summary>
        /// Wraps the name in a new AudioBank instance. Whether it reaches an existing handle
        /// depends on AudioBank's equality.
        /// </summary>
        public void LoadBank(string bankName)
        {
            if (string.IsNullOrEmpty(bankName))
            {
                throw new ArgumentNullException("bankName");
            }

            AudioBank bank = ScriptableObject.CreateInstance<AudioBank>();
            bank.BankName = bankName;
            this.LoadBank(bank);
        }

        /// <summary>
        /// Blocking operation, wait until the audio bank memory has been allocated.
        /// </summary>
        public void LoadBank(AudioBank audioBank)
        {
            if (audioBank == null)
            {
                throw new System.ArgumentNullException("audioBank");
            }

            if (!audioBank.IsValid)
            {
                throw new Diagnostics.Exception("Invalid audio bank.");
            }

            // The handle is found or created and the load counted while the mutex is held, so
            // concurrent callers see one handle per bank.
            this.bankMutex.WaitOne();

            BankHandle bankHandle = null;
            if (!this.bankHandles.TryGetValue(audioBank, out bankHandle))
            {
                bankHandle = new BankHandle(audioBank);
                this.bankHandles.Add(audioBank, bankHandle);
            }

            bankHandle.LoadBank();
            this.bankMutex.ReleaseMutex();
        }

        /// <summary>
        /// Load the audio bank asynchronously. If not null, callback will be invoked when bank has been loaded.
        /// </summary>
        public void LoadBankAsync(string bankName, BankCallback callback = null)
        {
            if (string.IsNullOrEmpty(bankName))
            {
                throw new System.ArgumentNullException("bankName");
            }

            AudioBank bank = ScriptableObject.CreateInstance<AudioBank>();
            bank.BankName = bankName;
            this.LoadBankAsync(bank, callback);
        }

        public void LoadBankAsync(AudioBank audioBank, BankCallback callback = null)
        {
            if (audioBank == null)
            {
                throw new System.ArgumentNullException("audioBank");
            }

            this.bankMutex.WaitOne();

            // Counted before the handle decides whether the engine is involved at all.
            this.loadingBankRefCount++;

            BankHandle bankHandle = null;
            if (!this.bankHandles.TryGetValue(audioBank, out bankHandle))
            {
                bankHandle = new BankHandle(audioBank);
                this.bankHandles.Add(audioBank, bankHandle);
            }

            // OnLoadBankAsyncFinished is passed as the engine callback; it is reached only when
            // this call is the bank's first reference.
            bankHandle.LoadBankAsync(this.OnLoadBankAsyncFinished, callback);

            this.bankMutex.ReleaseMutex();
        }

        public void UnloadBank(string bankName)
        {
            if (string.IsNullOrEmpty(bankName))
            {
                throw new System.ArgumentNullException("bankName");
            }

            AudioBank bank = ScriptableObject.CreateInstance<AudioBank>();
            bank.BankName = bankName;
            this.UnloadBank(bank);
        }

        /// <summary>
        /// Blocking unload; a bank with no handle is ignored.
        /// </summary>
        public void UnloadBank(AudioBank audioBank)
        {
            if (audioBank == null)
            {
                throw new System.ArgumentNullException("audioBank");
            }

            this.bankMutex.WaitOne();

            BankHandle bankHandle = null;
            if (this.bankHandles.TryGetValue(audioBank, out bankHandle))
            {
                bankHandle.UnloadBank();
            }

            this.bankMutex.ReleaseMutex();
        }

        public void UnloadBankAsync(string bankName, BankCallback callback = null)
        {
            if (string.IsNullOrEmpty(bankName))
            {
                throw new System.ArgumentNullException("bankName");
            }

            AudioBank bank = ScriptableObject.CreateInstance<AudioBank>();
            bank.BankName = bankName;
            this.UnloadBankAsync(bank, callback);
        }

        /// <summary>
        /// A bank with no handle is ignored, and its callback is then never called.
        /// </summary>
        public void UnloadBankAsync(AudioBank audioBank, BankCallback callback = null)
        {
            if (audioBank == null)
            {
                throw new System.ArgumentNullException("audioBank");
            }

            this.bankMutex.WaitOne();

            BankHandle bankHandle = null;
            if (this.bankHandles.TryGetValue(audioBank, out bankHandle))
            {
                bankHandle.UnloadBankAsync(this.OnUnloadBankAsyncFinished, callback);
            }

            this.bankMutex.ReleaseMutex();
        }

        /// <summary>
        /// Engine callback for an asynchronous load, delivered through
        /// AkCallbackManager.PostCallbacks. It recovers the handle from the cookie. On failure, it
        /// removes the handle from the dictionary so a later load starts from a fresh handle. The
        /// stored callback runs only after the mutex is released.
        /// </summary>
        private void OnLoadBankAsyncFinished(uint bankID, IntPtr memoryBankPtr, AKRESULT loadResult, uint memoryPoolID, object cookie)
        {
            this.bankMutex.WaitOne();
            BankHandle bankHandle = cookie as BankHandle;
            Audio.AssertNotNull(bankHandle);

            BankCallback bankCallback = bankHandle.BankCallback;

            if (loadResult != AKRESULT.AK_Success)
            {
                Diagnostics.LogWarning(Diagnostics.Flags.Audio, "Wwise: Bank {0} failed to load ({1})", bankHandle.BankName, loadResult.ToString());
                this.bankHandles.Remove(bankHandle.AudioBank);
            }

            this.loadingBankRefCount--;
            this.bankMutex.ReleaseMutex();

            if (bankCallback != null)
            {
                bankCallback(bankHandle.AudioBank, loadResult);
            }
        }

        /// <summary>
        /// Mirror of OnLoadBankAsyncFinished for unloads; a failed unload also removes the handle
        /// from the dictionary.
        /// </summary>
        private void OnUnloadBankAsyncFinished(uint bankID, IntPtr memoryBankPtr, AKRESULT unloadResult, uint memoryPoolID, object cookie)
        {
            this.bankMutex.WaitOne();
            BankHandle bankHandle = cookie as BankHandle;
            Audio.AssertNotNull(bankHandle);

            BankCallback bankCallback = bankHandle.BankCallback;

            if (unloadResult != AKRESULT.AK_Success)
            {
                Diagnostics.LogWarning(Diagnostics.Flags.Audio, "Wwise: Bank {0} failed to unload ({1})", bankHandle.BankName, unloadResult.ToString());
                this.bankHandles.Remove(bankHandle.AudioBank);
            }

            this.loadingBankRefCount--;
            this.bankMutex.ReleaseMutex();

            if (bankCallback != null)
            {
                bankCallback(bankHandle.AudioBank, unloadResult);
            }
        }

        #endregion

        #region Dialogues

        /// <summary>
        /// Builds a dynamic sequence on the manager's 2D entity holding one resolved dialogue item,
        /// starts it and returns its id. The argument materials' event ids are passed in order to
        /// ResolveDialogueEvent. The callback package may change the flag mask by reference, and
        /// its hash code is the cookie value the engine receives. A null arguments array throws at
        /// Length.
        /// </summary>
        public uint Post2DDynamicDialogueEvent(AudioMaterial dialogue, AudioMaterial[] arguments)
        {
            uint numberOfArguments = Convert.ToUInt32(arguments.Length);
            uint[] eventArray = new uint[arguments.Length];
            for (int i = 0; i < arguments.Length; i++)
            {
                eventArray[i] = arguments[i].EventID;
            }


            uint callbackFlags = (uint)(AkCallbackType.AK_EndOfDynamicSequenceItem | AkCallbackType.AK_Marker);
            DialogueCallbackCookie dialogueCookie = new DialogueCallbackCookie(this);
            object cookie = AkCallbackManager.EventCallbackPackage.Create(this.DynamicSequenceCallback, dialogueCookie, ref callbackFlags);

            uint sequenceId = AkSoundEngine.DynamicSequenceOpen((uint)this.audioManagerGUID, callbackFlags, callbackFlags != 0 ? 1 : 0, (cookie != null) ? cookie.GetHashCode() : 0);
            // Stored after opening so DynamicSequenceCallback can match later callbacks to this
            // sequence.
            dialogueCookie.SequenceId = sequenceId;

            // Register dialogue & Sync events
            uint playingId = AkSoundEngine.ResolveDialogueEvent(dialogue.EventID, eventArray, numberOfArguments);
            // A failed resolve only logs a warning that lists the arguments as 'A' (1), 'B' (2);
            // the result is still enqueued below.
            if (playingId == AkSoundEngine.AK_INVALID_UNIQUE_ID)
            {
                StringBuilder stringBuilder = new StringBuilder();
                if (arguments.Length > 0)
                {
                    stringBuilder.AppendFormat("'{0}' ({1})", arguments[0].EventName, arguments[0].EventID);
                    for (int i = 1; i < arguments.Length; i++)
                    {
                        stringBuilder.AppendFormat(", '{0}' ({1})", arguments[i].EventName, arguments[i].EventID);
                    }
                }
                Diagnostics.LogWarning(Diagnostics.Flags.Audio, "Failed to resolve dialogue event for '{0}' ({1}) with parameters {2}. Some required parameters might be missing, or the bank is not loaded.", dialogue.EventName, dialogue.EventID, stringBuilder.ToString());
            }


            // The playlist is edited between lock and unlock, then the sequence is played. A
            // failure at any step is logged and the remaining steps still run.
            IntPtr playlist = AkSoundEngine.DynamicSequenceLockPlaylist(sequenceId);
            AKRESULT akresult = AkSoundEngine.Playlist_Enqueue(playlist, playingId);
            if (akresult != AKRESULT.AK_Success)
            {
                Diagnostics.LogWarning(Diagnostics.Flags.Audio, "Error while enqueuing dialogue to sequence: '{0}'", akresult);
            }


            akresult = AkSoundEngine.DynamicSequenceUnlockPlaylist(sequenceId);
            if (akresult != AKRESULT.AK_Success)
            {
                Diagnostics.LogWarning(Diagnostics.Flags.Audio, "Error while unlocking sequence: '{0}'", akresult);
            }

            akresult = AkSoundEngine.DynamicSequencePlay(sequenceId);
            if (akresult != AKRESULT.AK_Success)
            {
                Diagnostics.LogWarning(Diagnostics.Flags.Audio, "Error while playing sequence: '{0}'", akresult);
            }

            // Tracked so that StopDynamicDialogueEvent and the end-of-item callback can close the
            // sequence.
            this.currentOpenedSequences.Add(sequenceId);
            return sequenceId;
        }

        /// <summary>
        /// Acts only on a sequence still tracked: removes it from tracking first, then stops and
        /// closes it, logging failures. Unknown or already closed ids are ignored.
        /// </summary>
        public void StopDynamicDialogueEvent(uint sequenceId)
        {
            if (this.currentOpenedSequences.Remove(sequenceId))
            {
                AKRESULT akresult = AkSoundEngine.DynamicSequenceStop(sequenceId);
                if (akresult != AKRESULT.AK_Success)
                {
                    Diagnostics.LogWarning(Diagnostics.Flags.Audio, "Error while stoping sequence: '{0}'", akresult);
                }

                akresult = AkSoundEngine.DynamicSequenceClose(sequenceId);
                if (akresult != AKRESULT.AK_Success)
                {
                    Diagnostics.LogWarning(Diagnostics.Flags.Audio, "Error while closing sequence: '{0}'", akresult);
                }
            }
        }

        /// <summary>
        /// At the end of a sequence item, closes the sequence if it is still tracked and stops
        /// tracking it. Every callback, markers included, is then forwarded to
        /// OnDynamicDialogueCallback.
        /// </summary>
        private void DynamicSequenceCallback(object cookie, AkCallbackType callbackType, object info)
        {
            if (callbackType == AkCallbackType.AK_EndOfDynamicSequenceItem)
            {
                DialogueCallbackCookie playInfo = cookie as DialogueCallbackCookie;
                if (playInfo != null)
                {
                    if (this.currentOpenedSequences.Contains(playInfo.SequenceId))
                    {
                        AkCallbackManager.AkDynamicSequenceItemCallbackInfo dynamicSequenceItemInfo = (AkCallbackManager.AkDynamicSequenceItemCallbackInfo)info;

                        AKRESULT akresult = AkSoundEngine.DynamicSequenceClose(playInfo.SequenceId);
                        if (akresult != AKRESULT.AK_Success)
                        {
                            Diagnostics.LogWarning(Diagnostics.Flags.Audio, "Error while closing sequence: '{0}'", akresult);
                        }

                        this.currentOpenedSequences.Remove(playInfo.SequenceId);
                    }
                }
            }

            if (this.OnDynamicDialogueCallback != null)
            {
                this.OnDynamicDialogueCallback(callbackType, info, cookie);
            }
        }

        #endregion Dialogues

        #region AudioManagment API

        /// <summary>
        /// First non-null receiver in slot order, which is the lowest registered listener id; null
        /// when none is registered.
        /// </summary>
        public AudioReceiver MainListener
        {
            get
            {
                return Array.Find<AudioReceiver>(audioReceivers, delegate (AudioReceiver match)
                {
                    return match != null;
                });
            }
        }

        /// <summary>
        /// Returns null for an invalid flag or an empty slot.
        /// </summary>
        public AudioReceiver GetAudioReceiver(Listeners listener)
        {
            uint listenerId =  this.GetIdFromListenerFlag(listener);
            if (listenerId == uint.MaxValue)
            {
                return null;
            }
            Audio.AssertNotNull(this.audioReceivers);
            return this.audioReceivers[(int)listenerId];
        }

        /// <summary>
        /// Post-increment: returns the current counter value and then advances it, so ids run 1, 2,
        /// 3 and so on.
        /// </summary>
        public AudioEntityGUID GenerateGUID()
        {
            return (AudioEntityGUID)this.nextAvailableAudioEntityGUID++;
        }

        /// <summary>
        /// Claims the slot of the receiver's listener flag and returns its id. An invalid flag or
        /// an occupied slot logs an error and returns uint.MaxValue without changing anything.
        /// </summary>
        public uint RegisterListener(AudioReceiver audioReceiver)
        {
            if (audioReceiver == null)
            {
                throw new ArgumentNullException("audioReceiver");
            }

            uint idFromListenerFlag = this.GetIdFromListenerFlag(audioReceiver.Listener);
            if (idFromListenerFlag == uint.MaxValue)
            {
                Audio.LogError("Failed to register listener {0}, invalid listener index.", audioReceiver.name);
                return uint.MaxValue;
            }

            Audio.AssertNotNull(audioReceivers);
            if (audioReceivers[idFromListenerFlag] != null)
            {
                Audio.LogError("Failed to register listener {0}, audio listener {1} is already registered.", audioReceiver.name, idFromListenerFlag);
                return uint.MaxValue;
            }
            audioReceivers[idFromListenerFlag] = audioReceiver;
            return idFromListenerFlag;
        }

        /// <summary>
        /// Clears the slot at the receiver's ListenerId; a receiver that is not Initialized is
        /// rejected with a warning.
        /// </summary>
        public void UnRegisterListener(AudioReceiver audioReceiver)
        {
            if (audioReceiver == null)
            {
                throw new ArgumentNullException("audioReceiver");
            }
            if (!audioReceiver.Initialized)
            {
                Audio.LogWarning("Can't unregister a non-initialized listener.");
                return;
            }
            audioReceivers[audioReceiver.ListenerId] = null;
        }
        #endregion

        #region AudioManagment Wwise

        /// <summary>
        /// The engine call takes forward, then up, then position, then the listener id, which is a
        /// different order from this method's parameters.
        /// </summary>
        public void SetListenerPosition(uint listenerId, Vector3 position, Vector3 forward, Vector3 up)
        {
            if (!this.Initialized)
            {
                return;
            }

            AkSoundEngine.SetListenerPosition(forward.x, forward.y, forward.z, up.x, up.y, up.z, position.x, position.y, position.z, listenerId);
        }

        /// <summary>
        /// Tags are stored only for a non-empty tag array and only while the engine runs.
        /// Dictionary.Add throws if tags are stored twice for the same GUID. The listener mask is
        /// passed as a byte, one bit per listener.
        /// </summary>
        public AKRESULT RegisterAudioEntity(AudioEntityGUID audioEntityGUID, string audioEntityName, Listeners listenerMask, params string[] tags)
        {
            if (!this.Initialized)
            {
                return AKRESULT.AK_Fail;
            }

            if (tags != null && tags.Length > 0)
            {
                this.tagsByAudioEntityGuid.Add(audioEntityGUID, tags);
            }

            AKRESULT akresult = AkSoundEngine.RegisterGameObjInternal_WithName_WithMask((uint)audioEntityGUID, audioEntityName, (byte)listenerMask);
            return akresult;
        }

        /// <summary>
        /// Returns AK_Fail before the engine runs; otherwise returns the engine's result for the
        /// new position and orientation.
        /// </summary>
        public AKRESULT SetAudioEntityPosition(AudioEntityGUID audioEntityGUID, UnityEngine.Vector3 position, UnityEngine.Vector3 forward, UnityEngine.Vector3 top)
        {
            if (!this.Initialized)
            {
                return AKRESULT.AK_Fail;
            }

            return AkSoundEngine.SetObjectPosition((uint)audioEntityGUID, position.x, position.y, position.z, forward.x, forward.y, forward.z, top.x, top.y, top.z);
        }

        public AKRESULT UnregisterAudioEntity(AudioEntityGUID audioEntityGUID)
        {
            if (!this.Initialized)
            {
                return AKRESULT.AK_Fail;
            }

            return AkSoundEngine.UnregisterGameObjInternal((uint)audioEntityGUID);
        }

        public void SetObjectObstructionAndOcclusion(AudioEntityGUID audioEntityGUID, uint listenerID, float obstructionLevel, float occlusionLevel)
        {
            AkSoundEngine.SetObjectObstructionAndOcclusion((uint)audioEntityGUID, listenerID, obstructionLevel, occlusionLevel);
        }

        /// <summary>
        /// When the engine is not running, both outputs are NaN and AK_Fail is returned.
        /// </summary>
        public AKRESULT GetObjectObstructionAndOcclusion(AudioEntityGUID audioEntityGUID, uint listenerID, out float obstructionLevel, out float occlusionLevel)
        {
            if (!this.Initialized)
            {
                obstructionLevel = float.NaN;
                occlusionLevel = float.NaN;

                return AKRESULT.AK_Fail;
            }

            return AkSoundEngine.GetObjectObstructionAndOcclusion((uint)audioEntityGUID, listenerID, out obstructionLevel, out occlusionLevel);
        }

        /// <summary>
        /// This and the per-entity RTPC setters below return silently when the engine is not
        /// running. Each sets a named RTPC scoped to the entity's id.
        /// </summary>
        public void SetDopplerFactor(AudioEntityGUID audioEntityGUID, float dopplerFactorValue)
        {
            if (!this.Initialized)
            {
                return;
            }

            AkSoundEngine.SetRTPCValue("DopplerFactor", dopplerFactorValue, (uint)audioEntityGUID);
        }

        public void SetAzimuthValue(AudioEntityGUID audioEntityGUID, float azimuthValue)
        {
            if (!this.Initialized)
            {
                return;
            }

            AkSoundEngine.SetRTPCValue("Azimuth", azimuthValue, (uint)audioEntityGUID);
        }

        public void SetSpeedValue(AudioEntityGUID audioEntityGUID, float speedValue)
        {
            if (!this.Initialized)
            {
                return;
            }

            AkSoundEngine.SetRTPCValue("Speed", speedValue, (uint)audioEntityGUID);
        }

        public void SetAccelerationValue(AudioEntityGUID audioEntityGUID, float accelerationValue)
        {
            if (!this.Initialized)
            {
                return;
            }
            AkSoundEngine.SetRTPCValue("Acceleration", accelerationValue, (uint)audioEntityGUID);
        }

        public void SetVisibilityValue(AudioEntityGUID audioEntityGUID, bool visibilityValue)
        {
            if (!this.Initialized)
            {
                return;
            }

            // Visibility is sent as 1 or 0.
            AkSoundEngine.SetRTPCValue("Visibility", visibilityValue ? 1f : 0f, (uint)audioEntityGUID);
        }

        #endregion

        #region AudioService

        /// <summary>
        /// Acts on the manager's 2D entity. Returns AK_Cancelled when the engine is not running or
        /// the entity is filtered out by tags.
        /// </summary>
        public AKRESULT ExecuteActionOn2DEvent(uint eventID, AkActionOnEventType actionOnEventType, int transitionDurationInMilliseconds, AkCurveInterpolation curveInterpolation)
        {
            if (this.Initialized && this.CheckTags(this.audioManagerGUID))
            {
                return AkSoundEngine.ExecuteActionOnEvent(eventID, (int)actionOnEventType, (uint)audioManagerGUID, transitionDurationInMilliseconds, (int)curveInterpolation);
            }
            return AKRESULT.AK_Cancelled;
        }

        /// <summary>
        /// Uses the material's event id first, then its name. If neither is valid, logs an error
        /// and returns AK_Fail.
        /// </summary>
        public AKRESULT ExecuteActionOn2DEvent(AudioMaterial audioMaterial, AkActionOnEventType actionOnEventType, int transitionDurationInMilliseconds, AkCurveInterpolation curveInterpolation)
        {
            if (audioMaterial == null)
            {
                throw new System.ArgumentNullException("audioMaterial");
            }

            if (!this.Initialized || !this.CheckTags(this.audioManagerGUID))
            {
                return AKRESULT.AK_Cancelled;
            }

            if (audioMaterial.IsIDValid)
            {
                return AkSoundEngine.ExecuteActionOnEvent(audioMaterial.EventID, (int)actionOnEventType, (uint)audioManagerGUID, transitionDurationInMilliseconds, (int)curveInterpolation);
            }
            else if (audioMaterial.IsNameValid)
            {
                return AkSoundEngine.ExecuteActionOnEvent(audioMaterial.EventName, (int)actionOnEventType, (uint)audioManagerGUID, transitionDurationInMilliseconds, (int)curveInterpolation);
            }
            else
            {
                Diagnostics.LogError(Diagnostics.Flags.Audio, "Invalid audio material.");
                return AKRESULT.AK_Fail;
            }
        }

        /// <summary>
        /// Same gating as the 2D form, applied to the given emitter.
        /// </summary>
        public AKRESULT ExecuteActionOnEvent(uint eventID, AkActionOnEventType actionOnEventType, AudioEntityGUID emmitterAudioEntityGUID, int transitionDurationInMilliseconds, AkCurveInterpolation curveInterpolation)
        {
            if (this.Initialized && this.CheckTags(emmitterAudioEntityGUID))
            {
                return AkSoundEngine.ExecuteActionOnEvent(eventID, (int)actionOnEventType, (uint)emmitterAudioEntityGUID, transitionDurationInMilliseconds, (int)curveInterpolation);
            }
            return AKRESULT.AK_Cancelled;
        }

        public AKRESULT ExecuteActionOnEvent(AudioMaterial audioMaterial, AkActionOnEventType actionOnEventType, AudioEntityGUID emmitterAudioEntityGUID, int transitionDurationInMilliseconds, AkCurveInterpolation curveInterpolation)
        {
            if (audioMaterial == null)
            {
                throw new System.ArgumentNullException("audioMaterial");
            }

            if (!this.Initialized || !this.CheckTags(emmitterAudioEntityGUID))
            {
                return AKRESULT.AK_Cancelled;
            }

            if (audioMaterial.IsIDValid)
            {
                return AkSoundEngine.ExecuteActionOnEvent(audioMaterial.EventID, (int)actionOnEventType, (uint)emmitterAudioEntityGUID, transitionDurationInMilliseconds, (int)curveInterpolation);
            }
            else if (audioMaterial.IsNameValid)
            {
                return AkSoundEngine.ExecuteActionOnEvent(audioMaterial.EventName, (int)actionOnEventType, (uint)emmitterAudioEntityGUID, transitionDurationInMilliseconds, (int)curveInterpolation);
            }
            else
            {
                Diagnostics.LogError(Diagnostics.Flags.Audio, "Invalid audio material.");
                return AKRESULT.AK_Fail;
            }
        }

        /// <summary>
        /// Returns 0 when the engine is not running or the entity is filtered; PostEvent then
        /// repeats the same checks.
        /// </summary>
        public uint Post2DEvent(uint eventID)
        {
            if (!this.Initialized || !this.CheckTags(this.audioManagerGUID))
            {
                return 0u;
            }

            return this.PostEvent(eventID, this.audioManagerGUID);
        }

        public uint Post2DEvent(string eventName)
        {
            if (!this.Initialized || !this.CheckTags(this.audioManagerGUID))
            {
                return 0u;
            }

            return this.PostEvent(eventName, this.audioManagerGUID);
        }

        public uint Post2DEvent(AudioMaterial audioMaterial)
        {
            if (!this.Initialized || !this.CheckTags(this.audioManagerGUID))
            {
                return 0u;
            }

            return this.PostEvent(audioMaterial, this.audioManagerGUID);
        }

        /// <summary>
        /// Posts on the emitter. An invalid playing id goes to LogInvalidEventIdError, which
        /// reports each event id only once.
        /// </summary>
        public uint PostEvent(uint eventID, AudioEntityGUID emmitterAudioEntityGUID)
        {
            if (!this.Initialized || !this.CheckTags(emmitterAudioEntityGUID))
            {
                return 0u;
            }

            uint playingId = AkSoundEngine.PostEvent(eventID, (uint)emmitterAudioEntityGUID);
            if (playingId == AkSoundEngine.AK_INVALID_UNIQUE_ID)
            {
                this.LogInvalidEventIdError(eventID);
            }

            return playingId;
        }

        /// <summary>
        /// The name form logs every failure itself rather than through LogInvalidEventIdError, so
        /// repeated failures are not suppressed.
        /// </summary>
        public uint PostEvent(string eventName, AudioEntityGUID emmitterAudioEntityGUID)
        {
            if (!this.Initialized || !this.CheckTags(emmitterAudioEntityGUID))
            {
                return 0u;
            }

            uint playingId = AkSoundEngine.PostEvent(eventName, (uint)emmitterAudioEntityGUID);
            if (playingId == AkSoundEngine.AK_INVALID_UNIQUE_ID)
            {
                if (this.loadingBankRefCount > 0)
                {
                    Diagnostics.LogWarning(Diagnostics.Flags.Audio, "Invalid event id: {0} (A bank is currently loading, you may want to load it synchronously or delay your event call)", eventName);
                }
                else
                {
                    Diagnostics.LogError(Diagnostics.Flags.Audio, "Invalid event id: {0} (Maybe the event bank is not loaded)", eventName);
                }
            }

            return playingId;
        }

        /// <summary>
        /// Posts by event id first, then by name. An invalid material logs an error and returns 0.
        /// </summary>
        public uint PostEvent(AudioMaterial audioMaterial, AudioEntityGUID emmitterAudioEntityGUID)
        {
            if (audioMaterial == null)
            {
                throw new System.ArgumentNullException("audioMaterial");
            }

            if (!this.Initialized || !this.CheckTags(emmitterAudioEntityGUID))
            {
                return 0u;
            }

            uint playingId = 0u;
            if (audioMaterial.IsIDValid)
            {
                playingId = AkSoundEngine.PostEvent(audioMaterial.EventID, (uint)emmitterAudioEntityGUID);
            }
            else if (audioMaterial.IsNameValid)
            {
                playingId = AkSoundEngine.PostEvent(audioMaterial.EventName, (uint)emmitterAudioEntityGUID);
            }
            else
            {
                Diagnostics.LogError(Diagnostics.Flags.Audio, "Invalid audio material.");
                return playingId;
            }

            if (playingId == AkSoundEngine.AK_INVALID_UNIQUE_ID)
            {
                this.LogInvalidEventIdError(audioMaterial.EventID, audioMaterial.EventName);
            }

            return playingId;
        }

        /// <summary>
        /// Wraps the callback and cookie in an engine callback package, which may change the flag
        /// mask by reference. The engine receives 1 in the next argument when flags remain, and the
        /// package's hash code as the cookie. SetLastAddedPlayingID is called with the result even
        /// when the post failed.
        /// </summary>
        public uint PostEvent(uint eventID, AudioEntityGUID emmitterAudioEntityGUID, AkCallbackType callbackType, AkCallbackManager.EventCallback callback, object cookie)
        {
            if (!this.Initialized || !this.CheckTags(emmitterAudioEntityGUID))
            {
                return AkSoundEngine.AK_INVALID_UNIQUE_ID;
            }

            uint akCallbackType = (uint)callbackType;
            cookie = AkCallbackManager.EventCallbackPackage.Create(callback, cookie, ref akCallbackType);

            uint playingId = AkSoundEngine.PostEvent(eventID, (uint)emmitterAudioEntityGUID, akCallbackType, akCallbackType != 0 ? 1 : 0, (cookie != null) ? cookie.GetHashCode() : 0);
            AkCallbackManager.SetLastAddedPlayingID(playingId);

            if (playingId == AkSoundEngine.AK_INVALID_UNIQUE_ID)
            {
                this.LogInvalidEventIdError(eventID);
            }

            return playingId;
        }

        /// <summary>
        /// Same flow as the event id version, choosing the material's event id first and then its
        /// name.
        /// </summary>
        public uint PostEvent(AudioMaterial audioMaterial, AudioEntityGUID emmitterAudioEntityGUID, AkCallbackType callbackType, AkCallbackManager.EventCallback callback, object cookie)
        {
            if (!this.Initialized || !this.CheckTags(emmitterAudioEntityGUID))
            {
                return AkSoundEngine.AK_INVALID_UNIQUE_ID;
            }

            uint akCallbackType = (uint)callbackType;
            cookie = AkCallbackManager.EventCallbackPackage.Create(callback, cookie, ref akCallbackType);

            uint playingId = AkSoundEngine.AK_INVALID_UNIQUE_ID;
            if (audioMaterial.IsIDValid)
            {
                playingId = AkSoundEngine.PostEvent(audioMaterial.EventID, (uint)emmitterAudioEntityGUID, akCallbackType, akCallbackType != 0 ? 1 : 0, (cookie != null) ? cookie.GetHashCode() : 0);
            }
            else if (audioMaterial.IsNameValid)
            {
                playingId = AkSoundEngine.PostEvent(audioMaterial.EventName, (uint)emmitterAudioEntityGUID, akCallbackType, akCallbackType != 0 ? 1 : 0, (cookie != null) ? cookie.GetHashCode() : 0);
            }
            else
            {
                Diagnostics.LogError(Diagnostics.Flags.Audio, "Invalid audio material.");
                return playingId;
            }

            AkCallbackManager.SetLastAddedPlayingID(playingId);

            if (playingId == AkSoundEngine.AK_INVALID_UNIQUE_ID)
            {
                this.LogInvalidEventIdError(audioMaterial.EventID, audioMaterial.EventName);
            }

            return playingId;
        }

        /// <summary>
        /// Both 2D callback forms return AK_INVALID_UNIQUE_ID when the engine is not running or the
        /// manager's entity is filtered, then delegate with the manager's entity as emitter.
        /// </summary>
        public uint Post2DEvent(uint eventID, AkCallbackType callbackType, AkCallbackManager.EventCallback callback, object cookie)
        {
            if (!this.Initialized || !this.CheckTags(this.audioManagerGUID))
            {
                return AkSoundEngine.AK_INVALID_UNIQUE_ID;
            }

            return this.PostEvent(eventID, this.audioManagerGUID, callbackType, callback, cookie);
        }

        public uint Post2DEvent(AudioMaterial audioMaterial, AkCallbackType callbackType, AkCallbackManager.EventCallback callback, object cookie)
        {
            if (!this.Initialized || !this.CheckTags(this.audioManagerGUID))
            {
                return AkSoundEngine.AK_INVALID_UNIQUE_ID;
            }

            return this.PostEvent(audioMaterial, this.audioManagerGUID, callbackType, callback, cookie);
        }

        /// <summary>
        /// Sets a global RTPC, not scoped to any entity.
        /// </summary>
        public void SetRTPCValue(uint rtpcID, float value)
        {
            if (!this.Initialized)
            {
                return;
            }

            AkSoundEngine.SetRTPCValue(rtpcID, value);
        }

        /// <summary>
        /// Sets a global state group value.
        /// </summary>
        public void SetState(uint stateGroupID, uint stateID)
        {
            if (!this.Initialized)
            {
                return;
            }

            AkSoundEngine.SetState(stateGroupID, stateID);
        }

        /// <summary>
        /// Sets the switch on the manager's 2D entity.
        /// </summary>
        public void Set2DSwitch(uint switchGroupID, uint switchStateID)
        {
            this.SetSwitch(switchGroupID, switchStateID, this.audioManagerGUID);
        }

        public void SetSwitch(uint switchGroupID, uint switchStateID, AudioEntityGUID emmitterAudioEntityGUID)
        {
            if (!this.Initialized)
            {
                return;
            }

            AkSoundEngine.SetSwitch(switchGroupID, switchStateID, (uint)emmitterAudioEntityGUID);
        }

        /// <summary>
        /// Reports each event id at most once in the manager's lifetime: as a warning while an
        /// asynchronous bank load is pending, otherwise as a non-blocking error. When an event name
        /// is given, it is appended to the message.
        /// </summary>
        private void LogInvalidEventIdError(uint eventId, string eventName = null)
        {
            if (!this.loggedErrorId.Contains(eventId))
            {
                this.loggedErrorId.Add(eventId);

                string eventNameLog = (eventName != null) ? string.Format(" - event name: {0}", eventName) : string.Empty;
                if (this.loadingBankRefCount > 0)
                {
                    Diagnostics.LogWarning(Diagnostics.Flags.Audio, "Invalid event id: {0} (A bank is currently loading, you may want to load it synchronously or delay your event call){1}", eventId, eventNameLog);
                }
                else
                {
                    Diagnostics.LogErrorNonBlocking(Diagnostics.Flags.Audio, "Invalid event id: {0} (Maybe the event bank is not loaded){1}", eventId, eventNameLog);
                }
            }
        }

        /// <summary>
        /// Adds each tag to the ignore set, skipping tags already present; from then on CheckTags
        /// blocks posts and actions on entities carrying any of them.
        /// </summary>
        public void IgnoreAudioEntitiesByTag(params string[] tags)
        {
            if (tags == null)
            {
                throw new ArgumentNullException("tags");
            }

            foreach (string tag in tags)
            {
                if (!this.entityTagsToIgnore.Contains(tag))
                {
                    this.entityTagsToIgnore.Add(tag);
                }
            }
        }

        /// <summary>
        /// Removes each tag from the ignore set; tags not in the set are skipped.
        /// </summary>
        public void AllowAudioEntitiesByTag(params string[] tags)
        {
            if (tags == null)
            {
                throw new ArgumentNullException("tags");
            }

            foreach (string tag in tags)
            {
                this.entityTagsToIgnore.Remove(tag);
            }
        }

        /// <summary>
        /// Returns false only when the entity was registered with at least one tag that is
        /// currently ignored. Example: tags {A, B} with ignored {B} gives false. Entities
        /// registered without tags, the manager's 2D entity included, always pass.
        /// </summary>
        private bool CheckTags(AudioEntityGUID entityGuid)
        {
            // An empty ignore set passes every entity without a dictionary lookup.
            if (this.entityTagsToIgnore.Count == 0)
            {
                return true;
            }

            string[] tags;
            if (!this.tagsByAudioEntityGuid.TryGetValue(entityGuid, out tags))
            {
                return true;
            }

            for (int i = 0; i < tags.Length; i++)
            {
                if (this.entityTagsToIgnore.Contains(tags[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Here, active means not filtered out by tags; engine state is not checked.
        /// </summary>
        public bool IsEntityActive(AudioEntityGUID audioEntityGUID)
        {
            return this.CheckTags(audioEntityGUID);
        }

        #endregion AudioService

        #region IAudioModules

        /// <summary>
        /// Does nothing while modules are null; otherwise every module receives the event with null
        /// parameters.
        /// </summary>
        public void SendEventToAudioModules(StaticString eventName)
        {
            if (this.audioModules == null)
            {
                return;
            }

            for (int audioModuleIndex = 0; audioModuleIndex < this.audioModules.Length; audioModuleIndex++)
            {
                this.audioModules[audioModuleIndex].OnEventReceived(eventName, null);
            }
        }

        /// <summary>
        /// Passes the same parameters array to every module in order; does nothing while modules
        /// are null.
        /// </summary>
        public void SendEventToAudioModules(StaticString eventName, params object[] parameters)
        {
            if (this.audioModules == null)
            {
                return;
            }

            for (int audioModuleIndex = 0; audioModuleIndex < this.audioModules.Length; audioModuleIndex++)
            {
                this.audioModules[audioModuleIndex].OnEventReceived(eventName, parameters);
            }
        }

        #endregion
    }
}
