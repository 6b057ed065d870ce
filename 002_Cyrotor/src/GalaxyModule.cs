using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;


public class GalaxyModule : MonoBehaviour, IGalaxyModule
{
	public static readonly Int32 EncounterLayerIndex = 11;
	private bool hasUpdateCoroutine;
	private Int32 lastUpdateRenderedFrameCount;
	private bool loaded;
	private bool loadCalled;
	private GalaxyModuleStatusModifier statusModifier;
	public bool Loaded
	{
		get
		{
			return this.loaded;
		}
		protected set
		{
			this.loaded = value;
		}
	}
	protected bool LoadCalled
	{
		get
		{
			return this.loadCalled;
		}
	}

	protected AudioEmitter AudioEmitter
	{
		get;
		set;
	}

	protected GalaxyModuleStatusModifier StatusModifier
	{
		get
		{
			return this.statusModifier;
		}
	}

	#region IGalaxyModule
	/// <summary>
	/// The modifier is stored before OnArriveIn runs so overrides can read StatusModifier.
	/// </summary>
	void IGalaxyModule.ArriveIn(float time, GalaxyModuleStatusModifier modifier)
	{
		this.statusModifier = modifier;
		this.OnArriveIn(time);
	}

	void IGalaxyModule.LeaveIn(float time)
	{
		this.OnLeaveIn(time);
	}

	void IGalaxyModule.DeactivateIn(float time)
	{
		this.OnDeactivateIn(time);
	}

	/// <summary>
	/// Stored before ForceArrivedStatusNow for the same reason as ArriveIn.
	/// </summary>
	void IGalaxyModule.SetInitialStatus(bool arrived, GalaxyModuleStatusModifier modifier)
	{
		this.statusModifier = modifier;
		this.ForceArrivedStatusNow(arrived);
	}
	#endregion

	/// <summary>
	/// Load runs once per load cycle. A later call while Load has run but Loaded is still false
	/// only goes to the retry hook.
	/// </summary>
	public void ForceLoadIFN()
	{
		// It is a bit anoying, but Start can't be accessed outside of class. So I need to have some "logic" in a method to by called in Start but also in this one.
		if (!this.loadCalled)
		{
			this.Load();
			this.loadCalled = true;
		}
		else if ( ! this.loaded )
		{
			this.AttemptToLoadWhileLoadCalledButNotYetLoaded();
		}
	}

	public void ForceUnloadIFN()
	{
		// Clearing loadCalled first lets the next ForceLoadIFN or Start call Load again, even when
		// nothing finished loading and Unload is skipped.
		this.loadCalled = false;
		if (this.loaded)
		{
			this.Unload();
			this.loaded = false;
		}
	}

	protected virtual void Load()
	{
	}
	protected virtual void AttemptToLoadWhileLoadCalledButNotYetLoaded()
	{
	}
	protected virtual void Unload()
	{
	}

	protected virtual void Start()
	{
		// It is a bit anoying, but Start can't be accessed outside of class. So I need to have some "logic" in a method to by called in Start but also in this one.
		if (!this.loadCalled)
		{
			this.Load();
			this.loadCalled = true;
		}
	}

	/// <summary>
	/// Unload depends on a subclass having set Loaded. The flags are not reset here.
	/// </summary>
	protected virtual void OnDestroy()
	{
		if (this.loaded)
		{
			this.Unload();
		}
	}

	protected virtual void OnArriveIn(float time)
	{
	}

	protected virtual void OnLeaveIn(float time)
	{
	}

	protected virtual void OnDeactivateIn(float time)
	{
	}

	protected virtual void ForceArrivedStatusNow(bool arrived)
	{
	}

	protected virtual bool TemporaryUpdate()
	{
		return false;
	}

	protected void PostAudioEmitterEvent(AudioMaterial audioMaterial)
	{
		// A missing emitter or material makes this a no-op.
		if (this.AudioEmitter != null && audioMaterial != null)
		{
			// If the AudioEmitter doesn't have banks loaded (since Unity 5.4) it do not want to 
			if (!this.AudioEmitter.Initialized)
			{
				this.AudioEmitter.Load();
			}

			this.AudioEmitter.PostEvent(audioMaterial);
		}
	}

	protected void StartTemporaryUpdateIFN()
	{
		// At most one coroutine runs. The flag is cleared only when TemporaryUpdate returns false.
		if (!this.hasUpdateCoroutine)
		{
			this.StartCoroutine(this.TemporaryUpdateCoroutine());
			this.hasUpdateCoroutine = true;
		}
	}

	private IEnumerator TemporaryUpdateCoroutine()
	{
		this.lastUpdateRenderedFrameCount = Time.renderedFrameCount;
		yield return null;

		// The callers have just made this frame's check themselves, so TemporaryUpdate runs from the
		// next frame on, once per frame while it returns true.
		while (this.TemporaryUpdate())
		{
			yield return null;
			this.lastUpdateRenderedFrameCount = Time.renderedFrameCount;
		}

		this.hasUpdateCoroutine = false;
	}
}
