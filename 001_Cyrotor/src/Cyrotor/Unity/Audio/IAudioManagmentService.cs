/*
 * Tracks listeners and audio entities and sets their spatial and acoustic values. A listener is
 * registered for a uint id, which is the type SetListenerPosition takes. Entities are keyed by
 * AudioEntityGUID, the type GenerateGUID returns, and are registered with a name, a listener mask
 * and tags.
 */
using Cyrotor.Interop.Wwise;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Audio
{
	public interface IAudioManagmentService : IService
	{
		AudioReceiver GetAudioReceiver(Listeners listener);
		AudioEntityGUID GenerateGUID();
		uint RegisterListener(AudioReceiver audioReceiver);
		void UnRegisterListener(AudioReceiver audioReceiver);
		void SetListenerPosition(uint listenerId, UnityEngine.Vector3 position, UnityEngine.Vector3 forward, UnityEngine.Vector3 up);
		Cyrotor.Interop.Wwise.AKRESULT SetAudioEntityPosition(AudioEntityGUID audioEntityGUID, UnityEngine.Vector3 position, UnityEngine.Vector3 forward, UnityEngine.Vector3 top);
		/// <summary>
		/// listenerMask is a Listeners flag set, so Listener0 | Battle is 1 | 2 = 3 and names two
		/// listeners at once.
		/// </summary>
		Cyrotor.Interop.Wwise.AKRESULT RegisterAudioEntity(AudioEntityGUID audioEntityGUID, string audioEntityName, Listeners listenerMask, params string[] tags);
		Cyrotor.Interop.Wwise.AKRESULT UnregisterAudioEntity(AudioEntityGUID audioEntityGUID);
		/// <summary>
		/// Returns both levels through out parameters and the outcome as an AKRESULT; the matching
		/// setter below returns nothing.
		/// </summary>
		Cyrotor.Interop.Wwise.AKRESULT GetObjectObstructionAndOcclusion(AudioEntityGUID audioEntityGUID, uint listenerID, out float obstructionLevel, out float occlusionLevel);
		void SetObjectObstructionAndOcclusion(AudioEntityGUID audioEntityGUID, uint listenerID, float obstructionLevel, float occlusionLevel);
		void SetDopplerFactor(AudioEntityGUID audioEntityGUID, float dopplerFactorValue);
		void SetAzimuthValue(AudioEntityGUID audioEntityGUID, float azimuthValue);
		void SetSpeedValue(AudioEntityGUID audioEntityGUID, float speedValue);
		void SetAccelerationValue(AudioEntityGUID audioEntityGUID, float accelerationValue);
		void SetVisibilityValue(AudioEntityGUID audioEntityGUID, bool visibilityValue);
		bool IsEntityActive(AudioEntityGUID audioEntityGUID);
	}
}
