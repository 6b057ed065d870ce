/*
 * Plays the warp particle systems and warp sound arrivalDuration seconds before a scheduled
 * arrival, polling once per frame through the base class's temporary update until that moment.
 */
using UnityEngine;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;

public class GalaxyModuleFTLUnity : GalaxyModule
{
	private float arriveInTime;
    [SerializeField]
	private float arrivalDuration;

    [SerializeField]
    private GameObject warpGameObject;

    [SerializeField]
    private AudioMaterial warpAudioMaterial;

    private ParticleSystem[] particleSystems;

	protected override void OnArriveIn(float time)
	{
		base.OnArriveIn(time);
        var currentTime = Time.time;
        this.arriveInTime = currentTime + time;

        // Example: at time 10 with time 5 and duration 2, arrival is 15 and the effect waits until
        // Time.time passes 13; with time 1 the start is already past, so particles play at once
        // without the sound.
        if (currentTime + this.arrivalDuration > this.arriveInTime)
        {
            // we are in a debug mode and the object was activated mid game not normally
            this.LaunchArrivalFX();
        }
        else
        {
            this.StartTemporaryUpdateIFN();
        }
	}

    protected override bool TemporaryUpdate()
	{
        var currentTime = Time.time;
        if (currentTime + this.arrivalDuration > this.arriveInTime)
        {
            this.LaunchArrivalFX();
            this.PostAudioEmitterEvent(this.warpAudioMaterial);
            return false;
        }

        return true;
	}

    private void Awake()
    {
        if (this.warpGameObject != null)
        {
            // Includes inactive children, cached once.
            this.particleSystems = this.warpGameObject.GetComponentsInChildren<ParticleSystem>(true);
        }
    }

    private void LaunchArrivalFX()
	{
        if (this.particleSystems != null)
        {
            for (int i = 0; i < this.particleSystems.Length; i++)
            {
                // Systems already playing are left alone so they aren't restarted.
                if (!this.particleSystems[i].isPlaying)
                {
                    this.particleSystems[i].Play();
                }
            }
        }
	}

}
