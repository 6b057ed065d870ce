/*
 * Stands in for every audio interface without an audio engine. Each method does nothing and
 * returns a fixed success, zero, false or null value, and each setter discards its value, so a
 * getter never reflects what was assigned. These fixed results steer callers in this namespace:
 * RegisterListener's uint.MaxValue leaves an AudioReceiver uninitialized, and a posted event id of
 * 0 makes a MusicLayer stop as soon as it tries to play a track.
 */
using Cyrotor.Interop.Wwise;
using Cyrotor.Unity.Framework;
using System;
using UnityEngine;

namespace Cyrotor.Unity.Audio
{
	public class NullAudioManager : IAudioService, IAudioManagmentService, IBankService, IAudioOptionsService, IMusicService, IAudioModulesService, IAudioDialogueService, IService
	{
		/// <summary>
		/// Neither event is raised by this class, so subscribers are never notified.
		/// </summary>
		public event Action<AkCallbackType, object, object> OnDynamicDialogueCallback;
		public event EventHandler<SpeakerConfigurationChangeEventArgs> OnSpeakerConfigurationChange;
		/// <summary>
		/// Reports that no settings backend is present.
		/// </summary>
		public bool IsAudioSettingsServiceAvailable
		{
			get
			{
				return false;
			}
		}
		/// <summary>
		/// Every channel reports enabled with zero volume, whatever is assigned.
		/// </summary>
		public bool MasterEnabled
		{
			get
			{
				return true;
			}
			set
			{
			}
		}
		public float MasterVolume
		{
			get
			{
				return 0f;
			}
			set
			{
			}
		}
		public bool MusicEnabled
		{
			get
			{
				return true;
			}
			set
			{
			}
		}
		public float MusicVolume
		{
			get
			{
				return 0f;
			}
			set
			{
			}
		}
		public bool SFXEnabled
		{
			get
			{
				return true;
			}
			set
			{
			}
		}
		public float SFXVolume
		{
			get
			{
				return 0f;
			}
			set
			{
			}
		}
		public bool GUIEnabled
		{
			get
			{
				return true;
			}
			set
			{
			}
		}
		public float GUIVolume
		{
			get
			{
				return 0f;
			}
			set
			{
			}
		}
		public bool HeadphoneMode
		{
			get
			{
				return false;
			}
			set
			{
			}
		}
		/// <summary>
		/// Always reports Stereo regardless of assignment.
		/// </summary>
		public SpeakerConfiguration SpeakerConfiguration
		{
			get
			{
				return SpeakerConfiguration.Stereo;
			}
			set
			{
			}
		}
		public float MusicIntervalDuration
		{
			get
			{
				return 0f;
			}
			set
			{
			}
		}
		/// <summary>
		/// Headphone mode and mute-on-focus-loss read as off, and the music interval reads as 0.
		/// </summary>
		public bool MuteWhenLostFocus
		{
			get
			{
				return false;
			}
			set
			{
			}
		}
		/// <summary>
		/// Tag filtering has no effect.
		/// </summary>
		public void IgnoreAudioEntitiesByTag(params string[] tags)
		{
		}
		public void AllowAudioEntitiesByTag(params string[] tags)
		{
		}
		/// <summary>
		/// Every action reports AK_Success even though nothing runs, so callers such as
		/// MusicLayer.Pause log no error.
		/// </summary>
		public AKRESULT ExecuteActionOn2DEvent(uint eventID, AkActionOnEventType actionOnEventType, int transitionDurationInMilliseconds, AkCurveInterpolation curveInterpolation)
		{
			return AKRESULT.AK_Success;
		}
		public AKRESULT ExecuteActionOn2DEvent(AudioMaterial audioMaterial, AkActionOnEventType actionOnEventType, int transitionDurationInMilliseconds, AkCurveInterpolation curveInterpolation)
		{
			return AKRESULT.AK_Success;
		}
		public AKRESULT ExecuteActionOnEvent(uint eventID, AkActionOnEventType actionOnEventType, AudioEntityGUID emmitterAudioEntityGUID, int transitionDurationInMilliseconds, AkCurveInterpolation curveInterpolation)
		{
			return AKRESULT.AK_Success;
		}
		public AKRESULT ExecuteActionOnEvent(AudioMaterial audioMaterial, AkActionOnEventType actionOnEventType, AudioEntityGUID emmitterAudioEntityGUID, int transitionDurationInMilliseconds, AkCurveInterpolation curveInterpolation)
		{
			return AKRESULT.AK_Success;
		}
		/// <summary>
		/// All post overloads return 0 as their playing id.
		/// </summary>
		public uint Post2DEvent(uint eventID)
		{
			return 0u;
		}
		public uint Post2DEvent(string eventName)
		{
			return 0u;
		}
		public uint Post2DEvent(AudioMaterial audioMaterial)
		{
			return 0u;
		}
		/// <summary>
		/// The callback is dropped, so MusicLayer.OnEventEnded never fires through this manager.
		/// </summary>
		public uint Post2DEvent(uint eventID, AkCallbackType callbackType, AkCallbackManager.EventCallback callback, object cookie)
		{
			return 0u;
		}
		public uint Post2DEvent(AudioMaterial audioMaterial, AkCallbackType callbackType, AkCallbackManager.EventCallback callback, object cookie)
		{
			return 0u;
		}
		public uint PostEvent(uint eventID, AudioEntityGUID emmitterAudioEntityGUID)
		{
			return 0u;
		}
		public uint PostEvent(string eventName, AudioEntityGUID emmitterAudioEntityGUID)
		{
			return 0u;
		}
		public uint PostEvent(AudioMaterial audioMaterial, AudioEntityGUID emmitterAudioEntityGUID)
		{
			return 0u;
		}
		public uint PostEvent(uint eventID, AudioEntityGUID emmitterAudioEntityGUID, AkCallbackType callbackType, AkCallbackManager.EventCallback callback, object cookie)
		{
			return 0u;
		}
		public uint PostEvent(AudioMaterial audioMaterial, AudioEntityGUID emmitterAudioEntityGUID, AkCallbackType callbackType, AkCallbackManager.EventCallback callback, object cookie)
		{
			return 0u;
		}
		/// <summary>
		/// Returns sequence id 0, and StopDynamicDialogueEvent ignores any id it is given.
		/// </summary>
		public uint Post2DDynamicDialogueEvent(AudioMaterial dialogue, AudioMaterial[] arguments)
		{
			return 0u;
		}
		public void StopDynamicDialogueEvent(uint sequenceId)
		{
		}
		/// <summary>
		/// State, switch and RTPC calls have no effect, so an AudioState triggered against this
		/// manager changes nothing.
		/// </summary>
		public void SetState(uint stateGroupID, uint stateID)
		{
		}
		public void Set2DSwitch(uint switchGroupID, uint switchStateID)
		{
		}
		public void SetSwitch(uint switchGroupID, uint switchStateID, AudioEntityGUID emmitterAudioEntityGUID)
		{
		}
		public void SetRTPCValue(uint rtpcID, float value)
		{
		}
		/// <summary>
		/// Returns null for every listener, so callers must handle a missing receiver.
		/// </summary>
		public AudioReceiver GetAudioReceiver(Listeners listener)
		{
			return null;
		}
		/// <summary>
		/// Returns AudioEntityGUID.Zero on every call, so generated GUIDs never differ.
		/// </summary>
		public AudioEntityGUID GenerateGUID()
		{
			return AudioEntityGUID.Zero;
		}
		/// <summary>
		/// uint.MaxValue is the value AudioReceiver.Start checks before giving up on registration.
		/// </summary>
		public uint RegisterListener(AudioReceiver audioReceiver)
		{
			return uint.MaxValue;
		}
		public void UnRegisterListener(AudioReceiver audioReceiver)
		{
		}
		/// <summary>
		/// Position updates are discarded, though AudioReceiver still calls this whenever its
		/// transform moves.
		/// </summary>
		public void SetListenerPosition(uint listenerId, Vector3 position, Vector3 forward, Vector3 up)
		{
		}
		public AKRESULT SetAudioEntityPosition(AudioEntityGUID audioEntityGUID, Vector3 position, Vector3 forward, Vector3 top)
		{
			return AKRESULT.AK_Success;
		}
		/// <summary>
		/// Registration and unregistration succeed without tracking anything, and IsEntityActive
		/// stays false.
		/// </summary>
		public AKRESULT RegisterAudioEntity(AudioEntityGUID audioEntityGUID, string audioEntityName, Listeners listenerMask, params string[] tags)
		{
			return AKRESULT.AK_Success;
		}
		public AKRESULT RegisterAudioEntity(AudioEntityGUID audioEntityGUID, string audioEntityName, Listeners listenerMask)
		{
			return AKRESULT.AK_Success;
		}
		public AKRESULT UnregisterAudioEntity(AudioEntityGUID audioEntityGUID)
		{
			return AKRESULT.AK_Success;
		}
		/// <summary>
		/// The out parameters are set to 0, as C# requires, before returning success.
		/// </summary>
		public AKRESULT GetObjectObstructionAndOcclusion(AudioEntityGUID audioEntityGUID, uint listenerID, out float obstructionLevel, out float occlusionLevel)
		{
			obstructionLevel = 0f;
			occlusionLevel = 0f;
			return AKRESULT.AK_Success;
		}
		/// <summary>
		/// Obstruction, occlusion, Doppler, visibility, azimuth, speed and acceleration values are
		/// all discarded.
		/// </summary>
		public void SetObjectObstructionAndOcclusion(AudioEntityGUID audioEntityGUID, uint listenerID, float obstructionLevel, float occlusionLevel)
		{
		}
		public void SetDopplerFactor(AudioEntityGUID audioEntityGUID, float dopplerFactorValue)
		{
		}
		public void SetVisibilityValue(AudioEntityGUID audioEntityGUID, bool visibilityValue)
		{
		}
		public void SetAzimuthValue(AudioEntityGUID audioEntityGUID, float azimuthValue)
		{
		}
		public void SetSpeedValue(AudioEntityGUID audioEntityGUID, float speedValue)
		{
		}
		public void SetAccelerationValue(AudioEntityGUID audioEntityGUID, float accelerationValue)
		{
		}
		public bool IsEntityActive(AudioEntityGUID audioEntityGUID)
		{
			return false;
		}
		/// <summary>
		/// Bank operations do nothing, and the async variants never call the callback, so code
		/// waiting on it is never notified.
		/// </summary>
		public void LoadBank(string bankName)
		{
		}
		public void LoadBank(AudioBank audioBank)
		{
		}
		public void LoadBankAsync(string bankName, AudioManager.BankCallback callback = null)
		{
		}
		public void LoadBankAsync(AudioBank audioBank, AudioManager.BankCallback callback = null)
		{
		}
		public void UnloadBank(string bankName)
		{
		}
		public void UnloadBank(AudioBank audioBank)
		{
		}
		public void UnloadBankAsync(string bankName, AudioManager.BankCallback callback = null)
		{
		}
		public void UnloadBankAsync(AudioBank audioBank, AudioManager.BankCallback callback = null)
		{
		}
		/// <summary>
		/// Returns null rather than a layer, and the music control methods below do nothing.
		/// </summary>
		public MusicLayer GetOrCreateMusicLayer(int layerIndex, string layerName)
		{
			return null;
		}
		/// <summary>
		/// The PlayMusic overloads ignore the track and the play mode.
		/// </summary>
		public void PlayMusic(int layerIndex, AudioMaterial musicTrack, PlayMode playMode)
		{
		}
		public void PlayMusic(int layerIndex, string musicTrackEventName, PlayMode playMode)
		{
		}
		public void StartMusicLayer(int layerIndex)
		{
		}
		public void StopMusicLayer(int layerIndex)
		{
		}
		public void StopAllMusicLayers()
		{
		}
		/// <summary>
		/// Module events are dropped.
		/// </summary>
		public void SendEventToAudioModules(StaticString eventName, params object[] parameters)
		{
		}
		public void SendEventToAudioModules(StaticString eventName)
		{
		}
	}
}
