/*
 * Asset holding an effect's start and stop audio materials and its Doppler settings: read-only
 * properties for runtime use, and a setter through which the audio-material editor swaps in
 * material instances.
 */
using Cyrotor.Unity.Audio;
using UnityEngine;

public class HxFxAudioResource : ScriptableObject, IAudioMaterialEditorInteraction
{
    [SerializeField] private AudioMaterial startAudioMaterial;
    [SerializeField] private AudioMaterial stopAudioMaterial;
    [SerializeField] private bool isDopplerEffectActivated;
    [SerializeField, Range(0.1f, 10.0f)] private float dopplerFactor = 1.0f;

    public AudioMaterial StartAudioMaterial
    {
        get { return startAudioMaterial; }
    }

    public AudioMaterial StopAudioMaterial
    {
        get { return stopAudioMaterial; }
    }

    public bool IsDopplerEffectActivated
    {
        get { return isDopplerEffectActivated; }
    }

    public float DopplerFactor
    {
        get { return dopplerFactor; }
    }

    // IAudioMaterialEditorInteraction interface
    public void SetAudioMaterialInstance(AudioMaterial instance, int index = 0)
    {
        // Index 0 targets the start material and 1 the stop material; any other index is ignored.
        if (index == 0)
        {
            startAudioMaterial = instance;
        }
        else if (index == 1)
        {
            stopAudioMaterial = instance;
        }
    }
}
