/*
 * Plays the engine start sound while the current time lies between a scheduled arrival and
 * departure, and the stop sound once it leaves that span. OnArriveIn, OnLeaveIn and
 * ForceArrivedStatusNow only move the two times. Update compares them with Time.time each frame
 * and calls LaunchEngineSound or StopEngineSound, whose engineSoundLaunched flag keeps each sound
 * from being posted twice in a row.
 */
using System;
using UnityEngine;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;

/// <summary>
/// Class dedicated to engine
/// </summary>
[RequireComponent(typeof(AudioEmitter))]
public class GalaxyModuleEngine : GalaxyModule
{
	private const Single Epsilon = 0.01f;
	[SerializeField]
	private AudioMaterial startEngineAudioMaterial;
	private Boolean engineSoundLaunched;
	[SerializeField]
	private AudioMaterial stopEngineAudioMaterial;
	/// <summary>
	/// Both times start at float.MaxValue, so Update plays nothing until an arrival is scheduled.
	/// </summary>
	private float arriveInTime = float.MaxValue;
	private float leaveInTime = float.MaxValue;

	protected override void ForceArrivedStatusNow(bool arrived)
	{
		base.ForceArrivedStatusNow(arrived);
		if (arrived)
		{
			// An arrival still in the future is pulled to now, and a departure already past is
			// cleared, so the next Update keeps the sound on instead of stopping it.
			if (this.arriveInTime >= this.CurrentTime())
			{
				this.arriveInTime = this.CurrentTime();
			}
			if (this.leaveInTime <= this.CurrentTime())
			{
				this.leaveInTime = float.MaxValue;
			}
			this.LaunchEngineSound();
		}
	}

	protected override void Load()
	{
		base.Load();
		this.AudioEmitter = this.GetComponent<AudioEmitter>();
		this.Loaded = true;
	}

	protected override void Unload()
	{
		base.Unload();
		if (this.engineSoundLaunched)
		{
			this.StopEngineSound();
		}
	}

	protected override void OnArriveIn(float time)
	{
		base.OnArriveIn(time);
		float currentTime = this.CurrentTime();
		this.arriveInTime = currentTime + time;
		if (currentTime > this.arriveInTime && !this.engineSoundLaunched)
		{
			this.LaunchEngineSound();
		}
	}

	protected override void OnLeaveIn(float time)
	{
		base.OnLeaveIn(time);
		float currentTime = this.CurrentTime();
		this.leaveInTime = currentTime + time;
		if (currentTime >= this.leaveInTime && this.engineSoundLaunched)
		{
			this.StopEngineSound();
		}
	}
	protected virtual void Update()
	{
		float currentTime = this.CurrentTime();
		// Example: arrival at 12 and departure at 21 keep the sound on from 12 until 20.99;
		// Epsilon stops it just before the departure time itself.
		if ((currentTime >= this.arriveInTime) && (currentTime <= (this.leaveInTime - Epsilon)))
		{
			if (!this.engineSoundLaunched)
			{
				this.LaunchEngineSound();
			}
		}
		else if (this.engineSoundLaunched)
		{
			this.StopEngineSound();
		}
	}

	#region Engine Sound
	private float CurrentTime()
	{
		return Time.time;
	}

	private void LaunchEngineSound()
	{
		if (!this.engineSoundLaunched && this.AudioEmitter != null && this.startEngineAudioMaterial != null)
		{
			this.PostAudioEmitterEvent(this.startEngineAudioMaterial);
			this.engineSoundLaunched = true;
		}
	}

	private void StopEngineSound()
	{
		// Without a stop material the flag stays set, so the sound still counts as launched.
		if (this.engineSoundLaunched && this.AudioEmitter != null && this.stopEngineAudioMaterial != null)
		{
			this.PostAudioEmitterEvent(this.stopEngineAudioMaterial);
			this.engineSoundLaunched = false;
		}
	}
	#endregion

}
