/*
 * Encounter entity for an area with a fixed position, radius and entity filter. It belongs to its
 * parent's group and carries a battle action provider. The constructor builds its simulation
 * object with the ClassEffectArea descriptor.
 */
using System;
using Cyrotor;
using UnityEngine;

public class EncounterEffectArea : EncounterEntity {

	public EncounterEffectArea(GameEntityGUID encounterEntityGUID, float radius, EncounterEntityFilterDefinition entityFilter, Vector3 position, EncounterEntity parent, IBattleActionProvider battleActionProvider)
		: base(encounterEntityGUID, parent) {

		// The parent must not be null. Copying its group GUID makes SameGroup and OtherGroup tags
		// treat the area as part of the parent's group.
		this.GroupEncounterGUID = parent.GroupEncounterGUID;
		this.BattleActionProvider = battleActionProvider;
		this.Radius = radius;
		this.EntityFilter = entityFilter;
		this.Position = position;

		this.BuildSimulationObject("EffectArea#" + this.EncounterEntityGUID);
	}

	public IBattleActionProvider BattleActionProvider { get; private set; }

	public override EncounterEntityType Type {
		get {
			return EncounterEntityType.EffectArea;
		}
	}

	public Vector3 Position { get; private set; }

	public float Radius { get; private set; }

	public EncounterEntityFilterDefinition EntityFilter { get; private set; }

	public override Cyrotor.StaticString SimulationObjectDefaultDescriptor {
		get {
			return defaultSimulationClass;
		}
	}

	/// <summary>
	/// Only references are dropped here; the base class first disposes the backup simulation object
	/// and the prerequisite context.
	/// </summary>
	protected override void Dispose(bool disposing) {
		if (this.disposed) {
			return;
		}

		base.Dispose(disposing);
		if (disposing) {
			this.EntityFilter = null;
			this.BattleActionProvider = null;

			this.disposed = true;
		}
	}

	#region Fields

	private static Cyrotor.StaticString defaultSimulationClass = "ClassEffectArea";

	#endregion
}
