/*
 * Extends the salvo so that it can itself be targeted. After the normal Ignite it registers with
 * the simulation's target list and gains the default encounter-target descriptor. It answers
 * targeting queries with fixed type, size and role strings and counts the weapons aiming at it in
 * the TargetersCount property. Any aim at it resolves to the salvo itself at its own flight
 * position.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using static Cyrotor.Math.BezierPathDetailed;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class BattleSimulationSalvo_Target : BattleSimulationSalvo, IBattleSimulationTarget, IBattleSimulationEntity, IEncounterEntity, IEncounterEntityGroup
{
	public BattleSimulationSalvo_Target(GameEntityGUID encounterEntityGUID) : base(encounterEntityGUID)
	{
		// Exposes the type, size and role lookups under the keys Type, Size and Role; for this
		// class all three return constants.
		this.SortingValues = new Dictionary<StaticString, TargetingSortingValue>();
		this.SortingValues.Add("Type", new TargetingSortingValue(this.GetTargetType));
		this.SortingValues.Add("Size", new TargetingSortingValue(this.GetTargetSize));
		this.SortingValues.Add("Role", new TargetingSortingValue(this.GetTargetRole));
	}

	public Dictionary<StaticString, TargetingSortingValue> SortingValues { get; private set; }

	/// <summary>
	/// Range checks use the salvo's own current position.
	/// </summary>
	public Vector3 PositionUsedToCheckTagetingRanges
	{
		get
		{
			return this.Position;
		}
	}

	/// <summary>
	/// Does nothing before a simulation object exists; a missing descriptor is logged rather than
	/// thrown.
	/// </summary>
	public void InitTarget()
	{
		if (base.SimulationObject == null)
		{
			return;
		}
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		global::Encounter.AssertNotNull(database);
		SimulationDescriptor descriptor = null;
		if (database.TryGetValue(BattleSimulationSalvo_Target.targetDefaultDescriptor, out descriptor))
		{
			base.SimulationObject.AddDescriptor(descriptor);
			return;
		}
		global::Encounter.LogError("The descriptor {0} could not be found in the database", new object[]
		{
			BattleSimulationSalvo_Target.targetDefaultDescriptor
		});
	}

	/// <summary>
	/// Each call adds one to the base value of TargetersCount and refreshes; RemoveTargeter undoes
	/// one call.
	/// </summary>
	public void AddTargeter()
	{
		this.SetPropertyBaseValue(SimulationProperties.EncounterTarget.TargetersCount, this.GetPropertyValue(SimulationProperties.EncounterTarget.TargetersCount) + 1f);
		this.Refresh(false);
	}

	public void RemoveTargeter()
	{
		if (base.SimulationObject == null)
		{
			return;
		}
		this.SetPropertyBaseValue(SimulationProperties.EncounterTarget.TargetersCount, this.GetPropertyValue(SimulationProperties.EncounterTarget.TargetersCount) - 1f);
		this.Refresh(false);
	}

	public StaticString GetTargetType()
	{
		return BattleSimulationSalvo_Target.targetType;
	}

	public StaticString GetTargetSize()
	{
		return BattleSimulationSalvo_Target.targetSize;
	}

	public StaticString GetTargetRole()
	{
		return BattleSimulationSalvo_Target.targetRole;
	}

	public override void Ignite(global::BattleSimulation simulation, BattleSimulationModule_Weapon launcher, IBattleSimulationTarget target, IBattleSimulationEntity estimatedSubTarget)
	{
		// The base call builds the simulation object first, which InitTarget needs; without it,
		// InitTarget would return without adding the descriptor.
		base.Ignite(simulation, launcher, target, estimatedSubTarget);
		simulation.AddTarget(this);
		this.InitTarget();
	}

	/// <summary>
	/// A salvo has no parts, so every attacker aims at the salvo itself, whatever the preferred
	/// target.
	/// </summary>
	public IBattleSimulationEntity GetEntityToTargetAtTime(BattleSimulationModule_Weapon attacker, double shootStartTime, double hitTime, IBattleSimulationEntity preferredTarget = null)
	{
		return this;
	}

	/// <summary>
	/// Time-based range checks follow the salvo's interpolated straight flight path.
	/// </summary>
	public void GetPositionAndRotationUsedToCheckTagetingRangesAtTime(double time, out Vector3 position, out Quaternion rotation)
	{
		base.GetPositionAndRotationAtTime(time, out position, out rotation);
	}

	protected override void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		base.Dispose(disposing);
		if (disposing)
		{
			this.SortingValues.Clear();
			this.disposed = true;
		}
	}

	private static readonly StaticString targetType = "Salvo";

	private static readonly StaticString targetSize = "Salvo";

	private static readonly StaticString targetRole = "Missile";

	private static readonly StaticString targetDefaultDescriptor = "EncounterTarget";
}
