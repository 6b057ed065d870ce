/*
 * Spawns effect particles into a renderer-side FX system at scheduled arrival and departure times,
 * measured on that system's own clock. Load looks the system up as a service and, if it isn't
 * available yet, a coroutine retries each frame until it is or the module is unloaded. OnArriveIn
 * and OnLeaveIn store absolute times. TemporaryUpdate checks each frame's time window against
 * every event's time plus delay, fires those inside it, and keeps the base class's per-frame
 * coroutine running while any event is still ahead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;

/// <summary>
/// Class dedicated to FTL
/// </summary>
public class GalaxyModuleFTL : GalaxyModule
{
	/// <summary>
	/// One effect fired relative to an arrival or departure: Delay shifts it later (negative means
	/// earlier), Offset is in the module's local space, and LookForParticleShooter enables the
	/// particle shooter on this object instead of spawning Fx.
	/// </summary>
	[Serializable]
	public class FTLEvent
	{
		[SerializeField]
		private HxFxEvolverMaterial fx;
		[SerializeField]
		private bool lookForParticleShooter;
		[SerializeField]
		private float delay;
		[SerializeField]
		private Vector3 offset;

		public HxFxEvolverMaterial Fx { get { return this.fx; } }
		public bool LookForParticleShooter { get { return this.lookForParticleShooter; } }
		public float Delay { get { return this.delay; } }
		public Vector3 Offset { get { return this.offset; } }

		public void LegacySet(HxFxEvolverMaterial fx, float delay, Vector3 offset)
		{
			this.fx = fx;
			this.delay = delay;
			this.offset = offset;
		}
	}
	#region LegacyToSerialzeField
	[FormerlySerializedAs("ftlArriveHxFx")]
	[SerializeField, HideInInspector]
	private HxFxEvolverMaterial legacyFTLArriveHxFx;
	[FormerlySerializedAs("ftlArriveHxFxDuration")]
	[SerializeField, HideInInspector]
	private float legacyFTLArriveHxFxDuration;
	[FormerlySerializedAs("ftlLeaveHxFx")]
	[SerializeField, HideInInspector]
	private HxFxEvolverMaterial legacyFTLLeaveHxFx;
	#endregion

	/// <summary>
	/// Context key passed to the FX system service lookup and shown in the wait warning.
	/// </summary>
	[SerializeField, HideInInspector]
	private Int32 rendererContextIndex = 1;
	public Int32 RendererContextIndex
	{
		get
		{
			return this.rendererContextIndex;
		}
	}

	[FormerlySerializedAs("offset")]
	[SerializeField, HideInInspector]
	private Vector3 legacyOffset = Vector3.zero;
	[SerializeField]
	private FTLEvent[] ftlArriveEvents;

	[SerializeField]
	private FTLEvent[] ftlLeaveEvents;

	private HxFxSystemComponentShurikenNewParticle particleAdder;
	private HxFxSystemAbstractTimeParameter hxFxSystemTimeParameter;
	private HxFxCollider fxSystemCollider;
	/// <summary>
	/// -1000 puts both times far in the past until something is scheduled.
	/// </summary>
	private float arriveInTime = -1000f;
	private float leaveInTime = -1000f;

	protected override void Load()
	{
		if (!TryToGetServiceThenLoad())
		{
			StartCoroutine(WaitForRendererService());
		}

		base.Load();
	}

	protected override void AttemptToLoadWhileLoadCalledButNotYetLoaded()
	{
		TryToGetServiceThenLoad();
	}

	protected override void ForceArrivedStatusNow(bool arrived)
	{
		base.ForceArrivedStatusNow(arrived);
		if (arrived)
		{
			// Arrived: arrival moved into the past and departure cleared, so no departure event is
			// pending; not arrived: both set in the past.
			this.arriveInTime = -1;
			this.leaveInTime = float.MaxValue;
		}
		else
		{
			this.arriveInTime = -2;
			this.leaveInTime = -1;
		}
	}

	protected override void OnArriveIn(float time)
	{
		base.OnArriveIn(time);
		// Before the time parameter is found CurrentTime returns 0, so this holds only the
		// relative delay; Load(IHxFxSystem) later adds the FX clock's time to it.
		this.arriveInTime = this.CurrentTime(false) + time;
		// A departure earlier than the new arrival is dropped so no departure event stays pending.
		if (this.leaveInTime < this.arriveInTime)
		{
			this.leaveInTime = float.MaxValue;
		}
		// This call fires any event due in the current frame; the coroutine is started only if
		// some event is still ahead.
		if (this.Loaded && TemporaryUpdate())
		{
			StartTemporaryUpdateIFN();
		}
	}
	protected override void OnLeaveIn(float time)
	{
		base.OnLeaveIn(time);
		this.leaveInTime = this.CurrentTime(false) + time;
		// A departure before the pending arrival moves the arrival into the past, cancelling
		// arrival events not yet fired.
		if (this.leaveInTime < this.arriveInTime)
		{
			this.arriveInTime = -1;
		}
		if (this.Loaded && TemporaryUpdate())
		{
			StartTemporaryUpdateIFN();
		}
	}

	protected override bool TemporaryUpdate()
	{
		float started = this.CurrentTime(true);
		float ended = started + this.CurrentDeltaTime();

		bool needUpdate = LaunchEventIFNAndReturnIfNeedUpdate(this.arriveInTime, this.ftlArriveEvents , started , ended);
		needUpdate |= LaunchEventIFNAndReturnIfNeedUpdate( this.leaveInTime , this.ftlLeaveEvents , started , ended);

		return needUpdate;
	}

	protected bool TryToGetServiceThenLoad()
	{
		IHxFxSystem fxSystem = Cyrotor.Unity.Graphics.Services.GetService<IHxFxSystem>(this.rendererContextIndex);
		if (fxSystem != null)
		{
			this.Load(fxSystem);
			return true;
		}
		return false;
	}

	protected IEnumerator WaitForRendererService()
	{
		Int32 warnIndex = 0;
		Int32 warnLoopWarning = 100;
		// Ends once a lookup succeeds, since Load(IHxFxSystem) sets Loaded, or once ForceUnloadIFN
		// clears LoadCalled.
		while (!this.Loaded && this.LoadCalled)
		{
			if (!TryToGetServiceThenLoad())
			{
				warnIndex++;
				// The threshold doubles after each warning, so warnings come at 100, 200, 400, 800
				// iterations and so on.
				if (warnIndex % warnLoopWarning == 0)
				{
					warnLoopWarning *= 2;
					Cyrotor.Diagnostics.LogWarning(
						"Still waiting service {0} with context {1} by component {2} in {3} for {4} iterations.",
						typeof(IHxFxSystem).ToString(),
						RendererContext.ToString(this.RendererContextIndex),
						this.GetType().ToString(),
						this.gameObject.name,
						warnIndex
						);
				}
				yield return null;
			}
		}
	}

	private float CurrentTime(bool checkHxFxSystemTimeParameter = true)
	{
		return this.hxFxSystemTimeParameter != null ? (float)this.hxFxSystemTimeParameter.CurrentTime : 0.0f;
	}
	private float CurrentDeltaTime()
	{
		return this.hxFxSystemTimeParameter != null ? this.hxFxSystemTimeParameter.CurrentDeltaTime : 0.0f;
	}

	private Boolean LaunchEventIFNAndReturnIfNeedUpdate(float eventTime , FTLEvent[] events , float beginOfFrameTime , float endOfFrameTime)
	{
		Boolean needUpdate = false;
		Int32 eventLength = (events != null) ? events.Length : 0;
		for (Int32 index = 0; index < eventLength; index++)
		{
			// An event fires when its time plus Delay is in [begin, end). Example: event at 5,
			// Delay 0.5, frame 5.4 to 5.6 gives 4.9 <= 5 and 5.1 > 5, so it fires with
			// fxRelativeTime 0.1 and the particle starts 0.1 s into its evolution.
			if ((beginOfFrameTime - events[index].Delay <= eventTime) && (endOfFrameTime - events[index].Delay > eventTime))
			{
				float fxRelativeTime = endOfFrameTime - events[index].Delay - eventTime;

				if (events[index].LookForParticleShooter)
				{
					HxFxAbstractParticleShooter particle = this.GetComponent<HxFxAbstractParticleShooter>();
					if (particle != null)
					{
						particle.enabled = true;
						particle.ForceUpdateNow();
					}
					else
					{
						Cyrotor.Unity.Graphics.Diagnostics.LogWarning("A GalaxyModuleFTL [{0}] want to use a ParticleShooter to launch a Fx, but no particle shooter found", base.name);
					}
				}
				else
				{
					LaunchFx(events[index].Fx, events[index].Offset, fxRelativeTime);
				}
			}
			// Still needed while this event's time plus Delay is after the frame's end.
			needUpdate = needUpdate || (endOfFrameTime - events[index].Delay < eventTime);
		}
		return needUpdate;
	}

	private void LaunchFx(HxFxEvolverMaterial fxMaterial, Vector3 offset, float evolveTime)
	{
		if (this.particleAdder != null && fxMaterial != null)
		{
			HxShurikenNewParticle particle = HxShurikenNewParticle.CreateDefaultHxShurikenNewParticle();
			particle.Direction = this.transform.forward;
			// Placed at the offset point in world space with zero speed, oriented along the
			// module's forward and up.
			particle.Pos = this.transform.TransformPoint(offset);
			particle.Up = this.transform.up;
			particle.Speed = 0.0f;
			particle.LifetimeMultiplier = 1.0f;
			particle.EvolverMaterialIndex = fxMaterial.Index;
			particle.UniqueId = this.particleAdder.GetNewParticleUniqueId();
			// The collider link is set only when a parent collider was found and is loaded.
			if (this.fxSystemCollider != null && this.fxSystemCollider.Loaded)
			{
				particle.CentroidId = this.fxSystemCollider.ParameterIndex;
			}
			// evolveTime advances the new particle so an event that fell partway through the frame
			// catches up.
			this.particleAdder.AddParticle(particle, evolveTime, fxMaterial.Evolver);
		}
	}

	private void Load(IHxFxSystem fxSystem)
	{
		this.fxSystemCollider = this.transform.GetComponentInParent<HxFxCollider>();
		if (this.fxSystemCollider == null)
		{
			Cyrotor.Diagnostics.LogWarning("No HxFxCollider found by component {0} in {1} (with a search in parent).", this.GetType().ToString(), this.gameObject.name);
		}
		// Read before the assignment below: false on the first load, when stored times were still
		// relative because CurrentTime returned 0; they are then shifted onto the FX clock,
		// leaving float.MaxValue untouched.
		bool timesOnFxClock = this.hxFxSystemTimeParameter != null;
		this.hxFxSystemTimeParameter = fxSystem.GetHxFxSystemComponent<HxFxSystemAbstractTimeParameter>();
		if (this.hxFxSystemTimeParameter == null)
		{
			Cyrotor.Diagnostics.LogError("In {0}, Unable to find component {1} in fxSystem {2}", this.name, typeof(HxFxSystemAbstractTimeParameter).ToString(), fxSystem.FxSystemName);
		}
		if (!timesOnFxClock && this.arriveInTime != float.MaxValue){
			this.arriveInTime += this.CurrentTime();
		}
		if (!timesOnFxClock && this.leaveInTime != float.MaxValue){
			this.leaveInTime += this.CurrentTime();
		}

		this.particleAdder = fxSystem.GetHxFxSystemComponent<HxFxSystemComponentShurikenNewParticle>();
		if (this.particleAdder == null)
		{
			Cyrotor.Diagnostics.LogError("In {0}, Unable to find component {1} in fxSystem {2}", this.name, typeof(HxFxSystemComponentShurikenNewParticle).ToString(), fxSystem.FxSystemName);
		}
		// Set even when a component lookup failed; LaunchFx then spawns nothing without the
		// particle adder.
		this.Loaded = true;

		// Need to launch update just in case it is already "arrived" / "leave" ( in editor )
		if (this.TemporaryUpdate())
		{
			this.StartTemporaryUpdateIFN();
		}

	}

	/// <summary>
	/// Turns the old single-effect fields into one-element event arrays, only where the new array
	/// is empty; returns true if either was filled.
	/// </summary>
	private Boolean BuildLegacyEventIFN()
	{
		Boolean hasMigrated = false;
		if ((this.ftlArriveEvents == null || this.ftlArriveEvents.Length == 0))
		{
			if (this.legacyFTLArriveHxFx != null)
			{
				this.ftlArriveEvents = new FTLEvent[1];
				this.ftlArriveEvents[0] = new FTLEvent();
				// The old arrival duration becomes a negative delay, so the effect starts that
				// many seconds before arrival.
				this.ftlArriveEvents[0].LegacySet(this.legacyFTLArriveHxFx, -this.legacyFTLArriveHxFxDuration, this.legacyOffset);
				hasMigrated = true;
			}
		}
		if ((this.ftlLeaveEvents == null || this.ftlLeaveEvents.Length == 0))
		{
			if (this.legacyFTLLeaveHxFx != null)
			{
				this.ftlLeaveEvents = new FTLEvent[1];
				this.ftlLeaveEvents[0] = new FTLEvent();
				this.ftlLeaveEvents[0].LegacySet(this.legacyFTLLeaveHxFx, 0.0f, this.legacyOffset);
				hasMigrated = true;
			}
		}
		return hasMigrated;
	}
}
