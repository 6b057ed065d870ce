/*
 * Models one salvo fired by a weapon module. The salvo flies in a straight line from the launcher
 * toward a predicted target point and resolves a hit or a miss when its scheduled hit time
 * arrives. Ignite must run first: it copies the launcher's group, flotilla, ship and module GUIDs
 * and its event controller, then builds the salvo's simulation object from the launcher's salvo
 * definition. Launch then fixes the start point, heading, distance and timing. Each PhaseUpdate
 * moves the salvo by the share of flight time elapsed, raising shield-hit events as it crosses
 * shield radii, until it hits and destroys itself.
 */
using System;
using Cyrotor;
using static Cyrotor.Math.BezierPathDetailed;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class BattleSimulationSalvo : BattleSimulationEntity, IEncounterEntityModule, IEncounterEntityShip, IEncounterEntityFlotilla, IEncounterEntityGroup
{
	public BattleSimulationSalvo(GameEntityGUID encounterEntityGUID)
	{
		this.EncounterEntityGUID = encounterEntityGUID;
	}

	public override EncounterEntityType Type
	{
		get
		{
			return EncounterEntityType.Salvo;
		}
	}

	public GameEntityGUID FlotillaEncounterGUID { get; protected set; }

	public GameEntityGUID ShipEncounterGUID { get; protected set; }

	public GameEntityGUID ModuleEncounterGUID { get; protected set; }

	/// <summary>
	/// Set by the caller of Launch; when true, HitTarget raises only a miss event and creates no
	/// hit instruction.
	/// </summary>
	public bool Miss { get; protected set; }

	public BattleSimulationModule_Weapon Launcher { get; protected set; }

	public IBattleSimulationTarget Target { get; protected set; }

	public IBattleSimulationEntity SubTarget { get; protected set; }

	public int ProjectilesCount { get; protected set; }

	public double LaunchTime { get; protected set; }

	public double HitTime { get; protected set; }

	public float DistanceToTravel { get; protected set; }

	public float DistanceTravelled { get; protected set; }

	public Vector3 StartingPosition { get; protected set; }

	public override IEncounterEntity Parent
	{
		get
		{
			return this.Launcher;
		}
	}

	public virtual void Ignite(global::BattleSimulation simulation, BattleSimulationModule_Weapon launcher, IBattleSimulationTarget target, IBattleSimulationEntity estimatedSubTarget)
	{
		// Shots per salvo is read as a float property and rounded to the nearest integer, so 2.6
		// becomes 3.
		this.ProjectilesCount = Mathf.RoundToInt(launcher.GetPropertyValue(SimulationProperties.ShipModule_Weapon.ShotsCountPerSalvo));
		this.Launcher = launcher;
		this.Target = target;
		this.SubTarget = estimatedSubTarget;
		this.GroupEncounterGUID = this.Launcher.GroupEncounterGUID;
		this.FlotillaEncounterGUID = this.Launcher.FlotillaEncounterGUID;
		this.ShipEncounterGUID = this.Launcher.ShipEncounterGUID;
		this.ModuleEncounterGUID = this.Launcher.ModuleEncounterGUID;
		this.BattleSimulationEventController = this.Launcher.BattleSimulationEventController;
		// Runs last because BuildSimulationObject reads the weapon module definition through
		// Launcher, which must already be set.
		this.BuildSimulationObject();
	}

	/// <summary>
	/// Expects Ignite to have run. The salvo covers the straight distance from the launcher's
	/// current position to targetPredictedPosition over hitTime minus currentTime; a launch at 10
	/// with a hit at 14 gives a flight of 4.
	/// </summary>
	public void Launch(bool miss, Vector3 targetPredictedPosition, double currentTime, double hitTime)
	{
		this.StartingPosition = this.Launcher.Position;
		this.Position = this.StartingPosition;
		Vector3 heading = Vector3.Normalize(targetPredictedPosition - this.Launcher.Position);
		this.Rotation = Quaternion.LookRotation(heading);
		this.Miss = miss;
		this.LaunchTime = currentTime;
		this.DistanceToTravel = Vector3.Distance(targetPredictedPosition, this.Launcher.Position);
		this.HitTime = hitTime;
		this.DistanceTravelled = 0f;
		this.flightDuration = hitTime - currentTime;
	}

	public override void PhaseStart(global::BattleSimulation simulation)
	{
	}

	public override void PhaseUpdate(global::BattleSimulation simulation)
	{
		if (this.Status == EncounterEntityStatus.Destroyed)
		{
			this.UpdateDestruction(simulation);
		}
		if (!simulation.IsBattlePhase)
		{
			return;
		}
		// A salvo whose target is gone or no longer alive reports the lost target and is destroyed
		// without dealing damage.
		if (this.Status == EncounterEntityStatus.Alive && (this.Target == null || this.Target.Status != EncounterEntityStatus.Alive))
		{
			simulation.RaiseBattleSimulationEvent(EncounterEventType.Attack_TargetLost, this, null, null, false, 0U);
			this.Destroy(simulation);
			return;
		}
		// Travel is linear in time: with DistanceToTravel 100, flightDuration 4 and 2 seconds
		// elapsed, d is 0.5 and the salvo has covered 50.
		double elapsed = simulation.CurrentTime - this.LaunchTime;
		float d = (float)(elapsed / this.flightDuration);
		float newDistanceTravelled = this.DistanceToTravel * d;
		// remainingBefore is the distance remaining before this tick and remainingAfter the distance remaining after
		// it.
		float remainingBefore = this.DistanceToTravel - this.DistanceTravelled;
		float remainingAfter = this.DistanceToTravel - newDistanceTravelled;
		// A shield hit is reported on the tick where the remaining distance crosses the shield
		// radius, tested as remainingAfter <= radius < remainingBefore. Continuing the example, if
		// 25 had been covered before this tick (75 remaining) and 50 is covered now, a radius of
		// 60 triggers on this tick. Consecutive ticks test adjacent half-open ranges, so while
		// distance grows each radius matches on one tick. Inactive shields and owners with no
		// maximum shield are skipped.
		for (int i = 0; i < this.Target.ShieldData.Count; i++)
		{
			if (this.Target.ShieldData[i].IsActive)
			{
				if (this.Target.ShieldData[i].ShieldOwner.SimulationObject.GetPropertyValue(SimulationProperties.Ship.MaximumShield) > float.Epsilon)
				{
					float shieldRadius = this.Target.ShieldData[i].ShieldRadius;
					if (remainingAfter <= shieldRadius && shieldRadius < remainingBefore)
					{
						simulation.RaiseBattleSimulationEvent(this.Target.ShieldData[i].HitAssociatedEvent, this, this.Target.ShieldData[i].ShieldOwner, null, false, 0U);
					}
				}
			}
		}
		this.DistanceTravelled = newDistanceTravelled;
		// Position is recomputed from the start point along the launch heading rather than
		// accumulated, so it does not drift between ticks.
		this.Position = this.StartingPosition + this.Rotation * Vector3.forward * this.DistanceTravelled;
		// The hit or miss is resolved on the first tick at or after HitTime, and the salvo is then
		// destroyed in either case.
		if (simulation.CurrentTime >= this.HitTime)
		{
			this.HitTarget(simulation);
			this.Destroy(simulation);
		}
	}

	public override void PhaseEnd(global::BattleSimulation simulation)
	{
	}

	/// <summary>
	/// Uses the same linear interpolation as PhaseUpdate, so any time can be projected without
	/// changing state; the rotation stays the same for the whole flight.
	/// </summary>
	public override void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation)
	{
		double elapsed = time - this.LaunchTime;
		float d = (float)(elapsed / this.flightDuration);
		float distance = this.DistanceToTravel * d;
		position = this.StartingPosition + this.Rotation * Vector3.forward * distance;
		rotation = this.Rotation;
	}

	public override void UpdateStatus(IEncounterReportInstructionsContainer instructionsContainer)
	{
		base.UpdateStatus(instructionsContainer);
		// Health only destroys the salvo when its maximum health is positive; a salvo whose
		// maximum health is 0 is never destroyed by this check.
		if (this.Status == EncounterEntityStatus.Alive && this.GetPropertyValue(SimulationProperties.Salvo.MaximumHealth) > 1E-05f && this.GetPropertyValue(SimulationProperties.Salvo.Health) <= 0f)
		{
			this.Destroy(instructionsContainer);
		}
	}

	public override EncounterEntityTags GetEntityTags(IEncounterEntity referenceEntity)
	{
		// Tags relative to referenceEntity are taken from the launcher; with no launcher, as after
		// Dispose, the salvo has none.
		if (this.Launcher != null)
		{
			return global::EncounterEntity.GetEntityTags(this.Launcher, referenceEntity);
		}
		return EncounterEntityTags.None;
	}

	protected override void Dispose(bool disposing)
	{
		// Disposal runs once, and later calls return at once.
		if (this.disposed)
		{
			return;
		}
		base.Dispose(disposing);
		if (disposing)
		{
			this.Launcher = null;
			this.Target = null;
			this.disposed = true;
		}
	}

	private void BuildSimulationObject()
	{
		// The object is named after this entity's GUID. It receives the default salvo class
		// descriptor if the database has one, then every descriptor of the launcher's salvo
		// definition.
		base.SimulationObject = new SimulationObject("Projectile#" + this.EncounterEntityGUID);
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		global::Encounter.AssertNotNull(database);
		SimulationDescriptor descriptor = null;
		if (database.TryGetValue(BattleSimulationSalvo.defaultSimulationClass, out descriptor))
		{
			base.AddDescriptor(descriptor, false);
		}
		SalvoDefinition salvoDefinition = this.Launcher.WeaponModuleDefinition.GetSalvoDefinition();
		if (salvoDefinition == null)
		{
			throw new Cyrotor.Diagnostics.Exception("The salvo's launcher does not have any salvo definition.");
		}
		foreach (SimulationDescriptor salvoDescriptor in salvoDefinition.GetDescriptors())
		{
			base.AddDescriptor(salvoDescriptor, false);
		}
		// The first Refresh computes properties from the added descriptors, so MaximumHealth is
		// known before Health is set to it; the second Refresh propagates the new base value, and
		// the salvo starts at full health.
		this.Refresh(true);
		this.SetPropertyBaseValue(SimulationProperties.Salvo.Health, this.GetPropertyValue(SimulationProperties.Salvo.MaximumHealth));
		this.Refresh(false);
	}

	private void HitTarget(global::BattleSimulation simulation)
	{
		// The sub-target given to Ignite is only an estimate. The target picks the final one from
		// the launch and hit times and receives the estimate as the preferred choice.
		this.SubTarget = this.Target.GetEntityToTargetAtTime(this.Launcher, this.LaunchTime, this.HitTime, this.SubTarget);
		if (this.Miss)
		{
			simulation.RaiseBattleSimulationEvent(EncounterEventType.Attack_Miss, this, this.SubTarget, null, false, 0U);
			return;
		}
		// A hit raises the prepare, hit and post-hit events in that order. The last two share the
		// hit instruction carrying the salvo's EffectiveDamage, and that instruction is added to
		// the simulation before they are raised.
		simulation.RaiseBattleSimulationEvent(EncounterEventType.Attack_PrepareHitTarget, this, this.SubTarget, null, false, 0U);
		EncounterReportInstruction_Hit encounterReportInstruction_Hit = new EncounterReportInstruction_Hit(simulation.CurrentTime, this, this.Launcher, this.SubTarget, this.GetPropertyValue(SimulationProperties.Salvo.EffectiveDamage));
		simulation.AddInstruction(encounterReportInstruction_Hit);
		simulation.RaiseBattleSimulationEvent(EncounterEventType.Attack_HitTarget, this, this.SubTarget, encounterReportInstruction_Hit, false, 0U);
		simulation.RaiseBattleSimulationEvent(EncounterEventType.Attack_PostHitTarget, this, this.SubTarget, encounterReportInstruction_Hit, false, 0U);
	}

	private static readonly StaticString defaultSimulationClass = "ClassSalvo";

	/// <summary>
	/// Set in Launch as hitTime minus the launch time and used as the divisor for the fraction of
	/// flight completed.
	/// </summary>
	protected double flightDuration;
}
