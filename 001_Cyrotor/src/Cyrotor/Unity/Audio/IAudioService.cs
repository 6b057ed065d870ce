/*
 * The main audio service, which also offers IMusicService's music layers. It posts events and acts
 * on them, selected by event id, name or AudioMaterial. Each call works either in 2D with no
 * emitter or on an emitter's AudioEntityGUID. It also sets states, switches and RTPC values.
 */
using Cyrotor.Interop.Wwise;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Audio
{
	public interface IAudioService : IMusicService, IService
	{
		/// <summary>
		/// Both methods take their tags as params, so a call may name any number of tags, including
		/// none.
		/// </summary>
		void IgnoreAudioEntitiesByTag(params string[] tags);
		void AllowAudioEntitiesByTag(params string[] tags);
		/// <summary>
		/// transitionDurationInMilliseconds is an int count of milliseconds, so 500 means half a
		/// second; the result is a Wwise AKRESULT code.
		/// </summary>
		AKRESULT ExecuteActionOn2DEvent(uint eventID, AkActionOnEventType actionOnEventType, int transitionDurationInMilliseconds, AkCurveInterpolation curveInterpolation);
		AKRESULT ExecuteActionOn2DEvent(AudioMaterial audioMaterial, AkActionOnEventType actionOnEventType, int transitionDurationInMilliseconds, AkCurveInterpolation curveInterpolation);
		AKRESULT ExecuteActionOnEvent(uint eventID, AkActionOnEventType actionOnEventType, AudioEntityGUID emmitterAudioEntityGUID, int transitionDurationInMilliseconds, AkCurveInterpolation curveInterpolation);
		AKRESULT ExecuteActionOnEvent(AudioMaterial audioMaterial, AkActionOnEventType actionOnEventType, AudioEntityGUID emmitterAudioEntityGUID, int transitionDurationInMilliseconds, AkCurveInterpolation curveInterpolation);
		uint Post2DEvent(uint eventID);
		uint Post2DEvent(string eventName);
		uint Post2DEvent(AudioMaterial audioMaterial);
		/// <summary>
		/// The callback overloads take an AkCallbackType together with an event callback and a
		/// cookie object.
		/// </summary>
		uint Post2DEvent(uint eventID, AkCallbackType callbackType, AkCallbackManager.EventCallback callback, object cookie);
		uint Post2DEvent(AudioMaterial audioMaterial, AkCallbackType callbackType, AkCallbackManager.EventCallback callback, object cookie);
		uint PostEvent(uint eventID, AudioEntityGUID emmitterAudioEntityGUID);
		uint PostEvent(string eventName, AudioEntityGUID emmitterAudioEntityGUID);
		uint PostEvent(AudioMaterial audioMaterial, AudioEntityGUID emmitterAudioEntityGUID);
		uint PostEvent(uint eventID, AudioEntityGUID emmitterAudioEntityGUID, AkCallbackType callbackType, AkCallbackManager.EventCallback callback, object cookie);
		uint PostEvent(AudioMaterial audioMaterial, AudioEntityGUID emmitterAudioEntityGUID, AkCallbackType callbackType, AkCallbackManager.EventCallback callback, object cookie);
		void SetState(uint stateGroupID, uint stateID);
		/// <summary>
		/// Set2DSwitch and SetSwitch differ only in the emitter GUID that SetSwitch also takes.
		/// </summary>
		void Set2DSwitch(uint switchGroupID, uint switchStateID);
		void SetSwitch(uint switchGroupID, uint switchStateID, AudioEntityGUID emmitterAudioEntityGUID);
		void SetRTPCValue(uint rtpcID, float value);
	}
}
