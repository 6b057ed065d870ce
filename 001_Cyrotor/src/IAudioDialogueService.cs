/*
 * Service posting 2D dynamic dialogue built from audio materials, stopping it by sequence id, and
 * raising Wwise callbacks.
 */
using System;
using Cyrotor.Interop.Wwise;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;

public interface IAudioDialogueService : IService
{
	event Action<AkCallbackType, object, object> OnDynamicDialogueCallback;

	uint Post2DDynamicDialogueEvent(AudioMaterial dialogue, AudioMaterial[] arguments);

	void StopDynamicDialogueEvent(uint sequenceId);
}
