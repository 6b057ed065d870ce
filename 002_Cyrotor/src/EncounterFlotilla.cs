/*
 * Flotilla of an encounter group, built from a flotilla definition into a simulation object and a
 * formation. Ships stay null until ParseSetup builds them from a setup. ParseSetup then sorts the
 * ships and assigns each one a free formation slot, and a flotilla with no ships is marked
 * Inactive. Spawn parameters add their own descriptors and can be swapped later. Disposal also
 * disposes the trajectory and each ship.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class EncounterFlotilla : EncounterEntity_Flotilla, IBattleActionProvider, IEncounterFlotillaRequestedData {

	public EncounterFlotilla(GameEntityGUID encounterEntityGUID, EncounterFlotillaDefinition definition, int index, EncounterGroup group, bool reinforcement)
		: base(encounterEntityGUID, group) {

		// The group must also be non-null, since its GUID becomes this flotilla's group GUID.
		if (definition == null) {
			throw new ArgumentNullException("definition");
		}

		this.Index = index;
		this.FlotillaDefinition = definition;
		this.Ships = null;
		this.GroupEncounterGUID = group.EncounterEntityGUID;
		// The flotilla's own GUID is also its flotilla GUID, so SameFlotilla tags match this
		// flotilla and whatever copies this GUID.
		this.FlotillaEncounterGUID = encounterEntityGUID;
		this.Reinforcement = reinforcement;

		// Runs after the fields above are set, because the AddDefaultDescriptor override reads
		// FlotillaDefinition and Reinforcement. The formation is built only afterwards and throws
		// if the definition has none.
		this.BuildSimulationObject(string.Format("{0}#{1}", this.FlotillaDefinition.Name, this.EncounterEntityGUID));
		this.BuildFormation();
	}

	public bool Reinforcement { get; private set; }

	public int Index { get; private set; }

	public EncounterFlotillaDefinition FlotillaDefinition { get; private set; }

	public EncounterFlotillaTrajectoryDefinition TrajectoryDefinition {
		get {
			if (this.Trajectory != null) {
				return this.Trajectory.Definition;
			}

			return null;
		}
	}

	public EncounterFlotillaTrajectory Trajectory { get; set; }

	public EncounterFormation Formation { get; private set; }

	public EncounterFlotillaMatchTargetingRangeDefinition[] AvailableTargetingRanges { get; set; }

	public EncounterShip[] Ships { get; private set; }

	public int OrderOfAppearance {
		get {
			return this.FlotillaDefinition.OrderOfAppearance;
		}
	}

	public EncounterFlotillaSpawnParametersDefinition SpawnParametersDefinition { get; private set; }

	public EncounterPlayStatusTags GroupPlayStatus { get; private set; }

	public override EncounterEntityType Type {
		get {
			return EncounterEntityType.Flotilla;
		}
	}

	public override EncounterEntityType SubEntityType {
		get {
			return EncounterEntityType.Ship;
		}
	}

	/// <summary>
	/// This is null until ParseSetup runs.
	/// </summary>
	public override IEnumerable<IEncounterEntity> SubEntities {
		get {
			return this.Ships;
		}
	}

	public override Cyrotor.StaticString SimulationObjectDefaultDescriptor {
		get {
			return defaultSimulationClass;
		}
	}

	public IEnumerable<IEncounterShipRequestedData> ShipsData {
		get {
			if (this.Ships != null) {
				for (int index = 0; index < this.Ships.Length; index++) {
					yield return this.Ships[index];
				}
			}
		}
	}

	/// <summary>
	/// False before ParseSetup and also when the setup produced no ships.
	/// </summary>
	public bool IsActiveInEncounter {
		get {
			return this.Ships != null && this.Ships.Length > 0;
		}
	}

	public bool IsFlotillaValid {
		get {
			return this.IsActiveInEncounter;
		}
	}

	/// <summary>
	/// Removes the previous spawn descriptors before adding the new ones, so switching does not
	/// stack them. Passing null clears them, and one refresh applies the change.
	/// </summary>
	public void SetSpawnParametersDefinition(EncounterFlotillaSpawnParametersDefinition spawnParameters) {
		if (this.SpawnParametersDefinition != null) {
			foreach (SimulationDescriptor descriptor in this.SpawnParametersDefinition.GetDescriptors()) {
				this.RemoveDescriptor(descriptor);
			}
		}

		this.SpawnParametersDefinition = spawnParameters;
		if (this.SpawnParametersDefinition != null) {
			foreach (SimulationDescriptor descriptor in this.SpawnParametersDefinition.GetDescriptors()) {
				this.AddDescriptor(descriptor, false);
			}
		}

		this.Refresh(false);
	}

	/// <summary>
	/// Defaults to phase 1 when no spawn parameters are set.
	/// </summary>
	public int GetSpawnPhaseIndex() {
		if (this.SpawnParametersDefinition != null) {
			return this.SpawnParametersDefinition.PhaseIndex;
		}

		return 1;
	}

	public void ParseSetup(EncounterFlotillaSetup setup, IEncounterEntityRepository encounterEntityRepository) {
		this.Ships = setup.BuildEncounterShips(encounterEntityRepository, this, this.EncounterEntityGUID, this.GroupEncounterGUID);
		this.Refresh(false);

		// A copy is sorted, so the Ships array keeps the order the setup built.
		List<EncounterShip> sortedShips = new List<EncounterShip>(this.Ships);
		sortedShips.Sort((EncounterShip left, EncounterShip right) => {
			int comparison = this.Formation.Definition.CompareSimulationObject(left.Ship.SimulationObject, right.Ship.SimulationObject);
			if (comparison == 0) {
				// Ties are broken by ship GUID, which makes slot assignment repeatable for equally
				// ranked ships.
				comparison = left.Ship.GUID.CompareTo(right.Ship.GUID);
			}

			return comparison;
		});

		for (int index = 0; index < sortedShips.Count; index++) {
			EncounterShip ship = sortedShips[index];
			// A ship with no free slot of its size keeps its current position and appearance
			// order.
			EncounterFormationSlot slot = this.Formation.GetFreeSlotForShipSize(ship.ShipSize);
			if (slot != null) {
				// Slot positions are scaled to battle space. Example: a slot at (1, 0, 2) with
				// BattleScale 10 gives (10, 0, 20).
				ship.FormationPosition = slot.Position * Encounter.BattleScale;
				ship.OrderOfAppearance = slot.OrderOfAppearance;
				ship.ModuleOrderOfAppearanceOffset = slot.ModuleOrderOfAppearanceOffset;
				slot.IsUsed = true;
			}
		}

		// SetStatus is used here, so OnStatusChanged fires when the flotilla ends up empty.
		if (this.Ships.Length == 0) {
			this.SetStatus(EncounterEntityStatus.Inactive);
		}
	}

	public IEnumerable<BattleActionDefinition> GetBattleActions() {
		yield break;
	}

	protected override void Dispose(bool disposing) {
		if (this.disposed) {
			return;
		}

		base.Dispose(disposing);
		if (disposing) {
			this.FlotillaDefinition = null;

			if (this.Trajectory != null) {
				this.Trajectory.Dispose();
				this.Trajectory = null;
			}

			if (this.Ships != null) {
				for (int index = 0; index < this.Ships.Length; index++) {
					this.Ships[index].Dispose();
				}

				this.Ships = null;
			}

			this.disposed = true;
		}
	}

	/// <summary>
	/// Called from BuildSimulationObject during construction. It adds the base class descriptor,
	/// then every descriptor from the definition, then the main or reinforcement type descriptor if
	/// the database has it.
	/// </summary>
	protected override void AddDefaultDescriptor(bool add = true) {
		base.AddDefaultDescriptor(add);

		foreach (SimulationDescriptor descriptor in this.FlotillaDefinition.GetDescriptors()) {
			this.AddDescriptor(descriptor, false);
		}

		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		Encounter.AssertNotNull(database);

		SimulationDescriptor flotillaTypeDescriptor = null;
		if (this.Reinforcement) {
			database.TryGetValue(reinforcementFlotillaSimulationClass, out flotillaTypeDescriptor);
		} else {
			database.TryGetValue(mainFlotillaSimulationClass, out flotillaTypeDescriptor);
		}

		if (flotillaTypeDescriptor != null) {
			this.AddDescriptor(flotillaTypeDescriptor, false);
		}
	}

	private void BuildFormation() {
		EncounterFormationDefinition formationDefinition = this.FlotillaDefinition.GetFormationDefinition();
		if (formationDefinition == null) {
			throw new NullReferenceException("formationDefinition");
		}

		this.Formation = new EncounterFormation(formationDefinition);
	}

	#region Fields

	/// <summary>
	/// Descriptor names looked up in the SimulationDescriptor database.
	/// </summary>
	private static Cyrotor.StaticString defaultSimulationClass = "ClassFlotilla";

	private static Cyrotor.StaticString mainFlotillaSimulationClass = "FlotillaTypeMain";

	private static Cyrotor.StaticString reinforcementFlotillaSimulationClass = "FlotillaTypeReinforcement";

	#endregion
}
