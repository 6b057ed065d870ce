/*
 * Switches the azimuth update mode of this object's audio emitters depending on the current galaxy
 * view. Start fetches the view service and collects AudioEmitter components, either on this object
 * or on it and its children. After that, Update runs each frame and asks IsInEncounter whether an
 * encounter level is showing. It then pushes ForceZero or Compute to every emitter through
 * SetAzimuthUpdateState, which writes to the emitters only when the mode changes.
 */
using System.Collections;
using UnityEngine;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Audio;

public class AudioAzimuthController : Cyrotor.Unity.Framework.Behaviour
{
    [SerializeField]
    private bool findAudioEmitterInChildren;

	/// <summary>
	/// If no emitters are found, Start logs a warning and stops. Unity's GetComponents returns an
	/// empty array, so Update still runs, but SetAzimuthUpdateState loops over nothing.
	/// </summary>
	protected override IEnumerator Start()
	{
        this.viewService = Services.GetService<IViewService>();

        if (this.findAudioEmitterInChildren)
            this.audioEmitters = GetComponentsInChildren<AudioEmitter>();
        else
            this.audioEmitters = GetComponents<AudioEmitter>();

        if (this.audioEmitters == null || this.audioEmitters.Length == 0)
        {
            Audio.LogWarning("AudioAzimuthController did not find any audio emitter.");
            yield break;
        }

        this.SetAzimuthUpdateState(RTPCUpdateState.Compute);

        yield break;
	}

    void Update()
    {
        // Update can run before the Start coroutine has assigned the emitters; this check skips
        // those frames.
        if (this.audioEmitters == null)
            return;

        bool inEncounter = this.IsInEncounter();
        if (inEncounter)
        {
            this.SetAzimuthUpdateState(RTPCUpdateState.ForceZero);
        }
        else
        {
            this.SetAzimuthUpdateState(RTPCUpdateState.Compute);
        }
    }

    void SetAzimuthUpdateState(RTPCUpdateState state)
    {
        // Caching the last state means each emitter is written only on a transition, not on every
        // frame.
        if (this.currentState == state)
            return;

        this.currentState = state;
        for (int i = 0; i < this.audioEmitters.Length; i++)
        {
            this.audioEmitters[i].AzimuthUpdate = state;
        }
    }

    bool IsInEncounter()
    {
        // With no view service the controller reports an encounter, so emitters get ForceZero. Any
        // view that is not a GalaxyView counts as no encounter.
        if (this.viewService == null)
            return true;

        GalaxyView galaxyView = this.viewService.CurrentView as GalaxyView;
        if (galaxyView == null)
            return false;

        GalaxyViewLevel_Encounter encounterView = galaxyView.GalaxyViewLevelCurrent as GalaxyViewLevel_Encounter;
        return encounterView != null;
    }

    AudioEmitter[] audioEmitters;
    RTPCUpdateState currentState;
	private IViewService viewService;
}
