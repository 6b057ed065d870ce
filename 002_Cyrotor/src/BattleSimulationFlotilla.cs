/*
 * Simulates one flotilla of ships in a battle: it builds its ships from a reference encounter
 * flotilla, moves along a trajectory through a motion controller, and derives its own status from
 * its ships' statuses. Ignite is a coroutine that must finish first, because PhaseStart,
 * PhaseUpdate and PhaseEnd return at once until the ignited flag is set at its very end. Each
 * phase it picks targets once, applies a range descriptor for that phase, recomputes position and
 * ship barycenter, and forwards every phase call to each ship. It also moves targets between alive
 * and deactivated lists as their statuses change, and switches play status modifiers on and off
 * with report instructions; Dispose detaches the handlers it attached.
 */
using Cyrotor;
using Cyrotor.Math;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

public class BattleSimulationFlotilla : BattleSimulationEntity, ILocalizedBattleSimulationTargetHolder, IEncounterEntityFlotilla, IBattleSimulationTarget, IBattleSimulationTargetHolder, IEncounterEntityGroup, IBattleSimulationEntity, IEncounterEntity
{
	/// <summary>
	/// Ships stays null until Ignite fills it. Each sorting key maps to a method returning a fixed
	/// string, so "Type", "Size" and "Role" all yield "Flotilla" for this target.
	/// </summary>
	public BattleSimulationFlotilla()
	{
		this.Ships = null;
		this.SortingValues = new Dictionary<StaticString, TargetingSortingValue>();
		this.SortingValues.Add("Type", new TargetingSortingValue(this.GetTargetType));
		this.SortingValues.Add("Size", new TargetingSortingValue(this.GetTargetSize));
		this.SortingValues.Add("Role", new TargetingSortingValue(this.GetTargetRole));
	}

	/// <summary>
	/// The wrapper is built once and stays a live view over aliveTargets, so later adds and removes
	/// show through it without rebuilding.
	/// </summary>
	public ReadOnlyCollection<IBattleSimulationTarget> Targets
	{
		get
		{
			if (this.aliveTargetsAsReadOnly == null)
			{
				this.aliveTargetsAsReadOnly = this.aliveTargets.AsReadOnly();
			}
			return this.aliveTargetsAsReadOnly;
		}
	}

	/// <summary>
	/// Alive or Inactive targets go to the alive list and Deactivated ones to the deactivated list,
	/// each with its own handler; any other status is ignored and gets no handler. Adding the same
	/// target twice stores and subscribes it twice.
	/// </summary>
	public void AddTarget(IBattleSimulationTarget target)
	{
		if (target.Status == EncounterEntityStatus.Alive || target.Status == EncounterEntityStatus.Inactive)
		{
			this.aliveTargets.Add(target);
			target.StatusChanged += this.AliveTarget_StatusChanged;
		}
		else if (target.Status == EncounterEntityStatus.Deactivated)
		{
			this.deactivatedTargets.Add(target);
			target.StatusChanged += this.DeactivatedTarget_StatusChanged;
		}
	}

	private void AliveTarget_StatusChanged(object sender, BattleSimulationEntityStatusChangedEventArgs args)
	{
		IBattleSimulationTarget battleSimulationTarget = null;
		if (args.Entity is IBattleSimulationTarget)
		{
			battleSimulationTarget = (args.Entity as IBattleSimulationTarget);
		}
		if (battleSimulationTarget == null)
		{
			return;
		}
		// A change to Alive or Inactive keeps the target in the alive list. Any other status takes
		// it out; the handler is detached only if the target was actually there.
		if (args.NewStatus == EncounterEntityStatus.Alive || args.NewStatus == EncounterEntityStatus.Inactive)
		{
			return;
		}
		if (this.aliveTargets.Remove(battleSimulationTarget))
		{
			battleSimulationTarget.StatusChanged -= this.AliveTarget_StatusChanged;
		}
		// A move to Deactivated parks the target in the other list under the other handler so it
		// can come back later; any other status just drops it.
		if (args.NewStatus == EncounterEntityStatus.Deactivated)
		{
			this.deactivatedTargets.Add(battleSimulationTarget);
			battleSimulationTarget.StatusChanged += this.DeactivatedTarget_StatusChanged;
		}
	}

	/// <summary>
	/// Any status change takes the target out of the deactivated list, but only a change to Alive
	/// moves it back, so a change to Inactive from here leaves it in neither list.
	/// </summary>
	private void DeactivatedTarget_StatusChanged(object sender, BattleSimulationEntityStatusChangedEventArgs args)
	{
		IBattleSimulationTarget battleSimulationTarget = null;
		if (args.Entity is IBattleSimulationTarget)
		{
			battleSimulationTarget = (args.Entity as IBattleSimulationTarget);
		}
		if (battleSimulationTarget == null)
		{
			return;
		}
		if (this.deactivatedTargets.Remove(battleSimulationTarget))
		{
			battleSimulationTarget.StatusChanged -= this.DeactivatedTarget_StatusChanged;
		}
		if (args.NewStatus == EncounterEntityStatus.Alive)
		{
			this.aliveTargets.Add(battleSimulationTarget);
			battleSimulationTarget.StatusChanged += this.AliveTarget_StatusChanged;
		}
	}

	public GameEntityGUID FlotillaEncounterGUID
	{
		get
		{
			return base.EncounterEntityGUID;
		}
	}

	public EncounterFlotillaDefinition FlotillaDefinition { get; private set; }

	public EncounterFlotillaTrajectory Trajectory { get; private set; }

	public EncounterFlotillaMotionController MotionController { get; private set; }

	public BattleSimulationShip[] Ships { get; private set; }

	public int OrderOfAppearance { get; private set; }

	public int SpawnPhaseIndex { get; private set; }

	public int FlotillaIndex { get; private set; }

	/// <summary>
	/// Set in Ignite; null before that and after Dispose.
	/// </summary>
	public override IEncounterEntity Parent
	{
		get
		{
			return this.group;
		}
	}

	public override IEnumerable<IEncounterEntity> SubEntities
	{
		get
		{
			return this.Ships;
		}
	}

	public Vector3 ShipsPositionBarycenter { get; private set; }

	public EncounterFlotillaMatchTargetingRangeDefinition[] AvailablePreferredTargetingRanges { get; private set; }

	public BattleSimulationFlotilla PreferredTarget
	{
		get;
		set;
	}

	public List<BattleSimulationFlotilla> AlternativeTargets
	{
		get
		{
			return this.alternativeTargets;
		}
	}

	/// <summary>
	/// Range checks by position use the ships' barycenter, not the trajectory pose returned by
	/// GetPositionAndRotationUsedToCheckTagetingRangesAtTime.
	/// </summary>
	public Vector3 PositionUsedToCheckTagetingRanges
	{
		get
		{
			return this.ShipsPositionBarycenter;
		}
	}

	public Dictionary<StaticString, TargetingSortingValue> SortingValues { get; private set; }

	/// <summary>
	/// Order matters here: group, definition and index are set before base.Initialize, the
	/// trajectory before the motion controller is built, and ignited only at the end.
	/// </summary>
	public IEnumerator Ignite(BattleSimulation simulation, EncounterFlotilla referenceFlotilla, BattleSimulationGroup simulationGroup)
	{
		if (referenceFlotilla == null)
		{
			throw new ArgumentNullException("referenceFlotilla");
		}
		this.group = simulationGroup;
		this.FlotillaDefinition = referenceFlotilla.FlotillaDefinition;
		this.FlotillaIndex = referenceFlotilla.Index;
		base.Initialize(simulation, referenceFlotilla);
		this.Trajectory = referenceFlotilla.Trajectory;
		this.OrderOfAppearance = referenceFlotilla.OrderOfAppearance;
		this.SpawnPhaseIndex = referenceFlotilla.GetSpawnPhaseIndex();
		// Throws if the trajectory is missing or invalid, so Ignite fails before any ship is
		// created.
		this.BuildMotionBehaviourController();
		this.AvailablePreferredTargetingRanges = referenceFlotilla.AvailableTargetingRanges;
		this.BattleActions = new List<BattleActionDefinition>();
		foreach (BattleActionDefinition battleAction in referenceFlotilla.GetBattleActions())
		{
			base.AddBattleAction(battleAction);
		}
		// The flotilla lists itself as its own target and registers with the simulation before its
		// ships exist.
		this.AddTarget(this);
		simulation.AddTarget(this);
		this.Ships = new BattleSimulationShip[referenceFlotilla.Ships.Length];
		int i = 0;
		while (i < referenceFlotilla.Ships.Length)
		{
			this.Ships[i] = new BattleSimulationShip();
			// Ships are built one at a time in array order; the ship's Ignite enumerator is handed
			// to whatever drives this coroutine, and registration and event hookup follow only
			// when this one resumes.
			yield return this.Ships[i].Ignite(simulation, referenceFlotilla.Ships[i], this, this.GroupEncounterGUID);
			simulation.Register(this.Ships[i]);
			this.Ships[i].StatusChanged += this.BattleSimulationShip_StatusChanged;
			this.Ships[i].DestructionComplete += this.BattleSimulationShip_DestructionComplete;
			base.AddChild(this.Ships[i]);
			i++;
		}
		// Follower offsets need every ship in place, and the barycenter needs their positions, so
		// these run after the loop.
		this.MotionController.ComputeDistanceOffsetFromFollowers();
		this.RefreshShipsPositionBarycenter();
		this.Refresh(false);
		this.PostInitialize();
		this.ignited = true;
		yield break;
	}

	/// <summary>
	/// Adds the default target descriptor only when a simulation object exists; a missing
	/// descriptor is logged rather than thrown.
	/// </summary>
	public void InitTarget()
	{
		if (base.SimulationObject != null)
		{
			IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
			Encounter.AssertNotNull(database);
			SimulationDescriptor descriptor;
			if (database.TryGetValue(BattleSimulationFlotilla.targetDefaultDescriptor, out descriptor))
			{
				base.SimulationObject.AddDescriptor(descriptor);
			}
			else
			{
				Encounter.LogError("The descriptor {0} could not be found in the database", new object[]
				{
					BattleSimulationFlotilla.targetDefaultDescriptor
				});
			}
		}
	}

	/// <summary>
	/// Raises the base value by one and refreshes so derived values follow, e.g. 2 becomes 3.
	/// </summary>
	public void AddTargeter()
	{
		base.SetPropertyBaseValue(SimulationProperties.EncounterTarget.TargetersCount, base.GetPropertyValue(SimulationProperties.EncounterTarget.TargetersCount) + 1f);
		base.Refresh(false);
	}

	/// <summary>
	/// Lowers the base value by one and refreshes, e.g. 3 becomes 2.
	/// </summary>
	public void RemoveTargeter()
	{
		base.SetPropertyBaseValue(SimulationProperties.EncounterTarget.TargetersCount, base.GetPropertyValue(SimulationProperties.EncounterTarget.TargetersCount) - 1f);
		base.Refresh(false);
	}

	public StaticString GetTargetType()
	{
		return BattleSimulationFlotilla.targetType;
	}

	public StaticString GetTargetSize()
	{
		return BattleSimulationFlotilla.targetSize;
	}

	public StaticString GetTargetRole()
	{
		return BattleSimulationFlotilla.targetRole;
	}

	/// <summary>
	/// Whatever the attacker, times or preferred target, the flotilla itself is what gets hit.
	/// </summary>
	public IBattleSimulationEntity GetEntityToTargetAtTime(BattleSimulationModule_Weapon attacker, double shootStartTime, double hitTime, IBattleSimulationEntity preferredTarget = null)
	{
		return this;
	}

	/// <summary>
	/// Uses the trajectory pose at the given time, not the ships' barycenter.
	/// </summary>
	public void GetPositionAndRotationUsedToCheckTagetingRangesAtTime(double time, out Vector3 position, out Quaternion rotation)
	{
		this.GetPositionAndRotationAtTime(time, out position, out rotation);
	}

	public override void PhaseStart(BattleSimulation simulation)
	{
		if (!this.ignited)
		{
			return;
		}
		// Preferred and alternative targets are asked for once, on the first phase start after
		// ignition, and kept for later phases.
		if (!this.targetsHaveBeenInitialized)
		{
			this.PreferredTarget = simulation.GetFlotillaPreferredTarget(this);
			simulation.GetFlotillaAlternativeTargets(this, ref this.alternativeTargets);
			this.targetsHaveBeenInitialized = true;
		}
		// Step durations are reapplied every phase in case the simulation's phase durations
		// differ.
		this.MotionController.SetPathStepDurations(simulation.PhasesDuration);
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		if (database != null)
		{
			string value = null;
			// The first range entry whose PhaseIndex matches the current phase wins; with none, no
			// range descriptor is added this phase.
			for (int i = 0; i < this.AvailablePreferredTargetingRanges.Length; i++)
			{
				if (this.AvailablePreferredTargetingRanges[i].PhaseIndex == simulation.CurrentPhaseIndex)
				{
					value = this.AvailablePreferredTargetingRanges[i].RangeName;
					break;
				}
			}
			if (value != null)
			{
				SimulationDescriptor descriptor = null;
				// The descriptor name is the type prefix plus the range name, e.g. "FlotillaRange"
				// + "X" gives "FlotillaRangeX"; PhaseEnd later finds it by the prefix type alone.
				if (database.TryGetValue(BattleSimulationFlotilla.FlotillaRangeDescriptorType + value, out descriptor))
				{
					this.AddDescriptor(descriptor, simulation);
				}
			}
		}
		// Ships start their phase after the flotilla has applied its own range descriptor.
		for (int j = 0; j < this.Ships.Length; j++)
		{
			this.Ships[j].PhaseStart(simulation);
		}
	}

	public override void PhaseUpdate(BattleSimulation simulation)
	{
		if (!this.ignited)
		{
			return;
		}
		// The controller is advanced to the current time and its pose copied before the barycenter
		// is recomputed, which happens before the ships update, so it reflects their positions
		// from the previous update.
		this.MotionController.Update(simulation.CurrentTime);
		this.Position = this.MotionController.Position;
		this.Rotation = this.MotionController.Rotation;
		this.RefreshShipsPositionBarycenter();
		for (int i = 0; i < this.Ships.Length; i++)
		{
			this.Ships[i].PhaseUpdate(simulation);
		}
		// Once fully destroyed, the flotilla clears ignited and every later phase call, PhaseEnd
		// included, returns early.
		if (this.HasBeenFullyDestroyed)
		{
			this.ignited = false;
		}
	}

	public override void PhaseEnd(BattleSimulation simulation)
	{
		if (!this.ignited)
		{
			return;
		}
		// Removes the per-phase range descriptor added in PhaseStart, found by type rather than by
		// full name.
		SimulationDescriptor descriptorFromType = base.GetDescriptorFromType(BattleSimulationFlotilla.FlotillaRangeDescriptorType);
		if (descriptorFromType != null)
		{
			this.RemoveDescriptor(descriptorFromType, simulation);
		}
		for (int i = 0; i < this.Ships.Length; i++)
		{
			this.Ships[i].PhaseEnd(simulation);
		}
	}

	/// <summary>
	/// Averages the predicted positions of alive ships at the given time, e.g. ships at (0,0,0) and
	/// (4,0,2) give (2,0,1); with no alive ship it falls back to the flotilla's trajectory position
	/// at that time.
	/// </summary>
	public Vector3 GetShipsPositionBarycenterAtTime(double time)
	{
		int aliveCount = 0;
		Vector3 barycenter = Vector3.zero;
		for (int i = 0; i < this.Ships.Length; i++)
		{
			if (this.Ships[i].Status == EncounterEntityStatus.Alive)
			{
				Vector3 shipPosition;
				Quaternion quaternion;
				this.Ships[i].GetPositionAndRotationAtTime(time, out shipPosition, out quaternion);
				barycenter += shipPosition;
				aliveCount++;
			}
		}
		if (aliveCount > 0)
		{
			barycenter /= aliveCount;
		}
		else
		{
			Quaternion flotillaRotation;
			this.GetPositionAndRotationAtTime(time, out barycenter, out flotillaRotation);
		}
		return barycenter;
	}

	/// <summary>
	/// The result is whatever the motion controller reports for the given time, called with false
	/// as its last argument.
	/// </summary>
	public override void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation)
	{
		position = this.Position;
		rotation = this.Rotation;
		this.MotionController.GetPositionAndRotationAtTime(time, out position, out rotation, false);
	}

	/// <summary>
	/// Only inactive ships count. Example: OrderOfAppearance 2, DelayBetweenShips 0.5 and
	/// ShipArrivalDuration 3 give an arrival time of 4, which the ship turns into its full
	/// duration; the longest wins, and 0 is returned when no ship is inactive.
	/// </summary>
	public double GetSpawningDuration(BattleSimulation.ShipSpawnParameters shipSpawnParameters)
	{
		double longestDuration = 0.0;
		for (int i = 0; i < this.Ships.Length; i++)
		{
			if (this.Ships[i].State == BattleSimulationShip.ShipState.Inactive)
			{
				double appearanceDelay = this.Ships[i].OrderOfAppearance * shipSpawnParameters.DelayBetweenShips;
				double arrivalTime = appearanceDelay + shipSpawnParameters.ShipArrivalDuration;
				double spawningDuration = this.Ships[i].GetSpawningDuration(arrivalTime, shipSpawnParameters.DelayBeforeModuleDeployment, shipSpawnParameters.ModuleDeploymentDuration);
				if (spawningDuration > longestDuration)
				{
					longestDuration = spawningDuration;
				}
			}
		}
		return longestDuration;
	}

	public void SpawnShips(BattleSimulation simulation, double flotillaSpawningDelay, BattleSimulation.ShipSpawnParameters shipSpawnParameters, double spawnEndTime, bool alreadyVisible)
	{
		double spawnStartTime = simulation.CurrentTime;
		// A negative spawnEndTime means spawn now; otherwise the start is moved back so the
		// longest ship finishes on time, e.g. delay 1, end 10 and duration 6 give a start of 5.
		if (spawnEndTime >= 0.0)
		{
			double spawningDuration = this.GetSpawningDuration(shipSpawnParameters);
			spawnStartTime = flotillaSpawningDelay + spawnEndTime - spawningDuration;
		}
		for (int i = 0; i < this.Ships.Length; i++)
		{
			if (this.Ships[i].State == BattleSimulationShip.ShipState.Inactive)
			{
				double appearanceDelay = this.Ships[i].OrderOfAppearance * shipSpawnParameters.DelayBetweenShips;
				// Unlike GetSpawningDuration, the arrival time here adds flotillaSpawningDelay on
				// top of the ship's own delay.
				double arrivalTime = appearanceDelay + shipSpawnParameters.ShipArrivalDuration + flotillaSpawningDelay;
				double delayBeforeHullDeployment = shipSpawnParameters.DelayBeforeHullDeployment;
				this.Ships[i].Spawn(simulation, spawnStartTime, arrivalTime, delayBeforeHullDeployment, shipSpawnParameters.DelayBeforeModuleDeployment, shipSpawnParameters.ModuleDeploymentDuration, spawnEndTime, alreadyVisible);
			}
		}
	}

	/// <summary>
	/// Only modifiers for the given play status that must start at this phase are activated, and
	/// Refresh runs once after all of them; nothing happens without a flotilla definition.
	/// </summary>
	public void ActivatePlayStatusModifierForPhase(BattleSimulation simulation, int phaseIndex, EncounterPlayStatusTags playStatus)
	{
		if (this.FlotillaDefinition != null)
		{
			foreach (EncounterPlayStatusModifierDefinition encounterPlayStatusModifierDefinition in this.FlotillaDefinition.GetModifiersByStatus(playStatus))
			{
				if (encounterPlayStatusModifierDefinition.MustBeStartedAtPhase(phaseIndex))
				{
					this.ActivatePlayStatusModifier(simulation, encounterPlayStatusModifierDefinition);
				}
			}
			this.Refresh(false);
		}
	}

	public void DeactivatePlayStatusModifierAfterPhase(BattleSimulation simulation, int phaseIndex)
	{
		// Walks backward because deactivating removes the entry from this same list.
		for (int i = this.activePlayStatusModifiers.Count - 1; i >= 0; i--)
		{
			if (this.activePlayStatusModifiers[i].MustBeEndedAfterPhase(phaseIndex))
			{
				this.DeactivatePlayStatusModifier(simulation, this.activePlayStatusModifiers[i]);
			}
		}
		this.Refresh(false);
	}

	/// <summary>
	/// The destruction instruction starts at the container's last instruction time, and that time
	/// is also kept as the destruction start.
	/// </summary>
	protected override void Destroy(IEncounterReportInstructionsContainer instructionsContainer)
	{
		EncounterReportInstruction encounterReportInstruction = new EncounterReportInstruction_Destruction(instructionsContainer.LastInstructionStartTime, this, this.DestructionDuration);
		instructionsContainer.AddInstruction(encounterReportInstruction);
		this.destructionStartTime = instructionsContainer.LastInstructionStartTime;
		this.SetStatus(EncounterEntityStatus.Destroyed, encounterReportInstruction, true);
	}

	/// <summary>
	/// Nothing to do per update; completion comes from the ships' DestructionComplete events.
	/// </summary>
	protected override void UpdateDestruction(BattleSimulation simulation)
	{
	}

	protected override void Dispose(bool disposing)
	{
		// Repeat calls return at once, but the flag is set only when disposing is true.
		if (this.disposed)
		{
			return;
		}
		base.Dispose(disposing);
		if (disposing)
		{
			this.group = null;
			this.FlotillaDefinition = null;
			this.activePlayStatusModifiers.Clear();
			if (this.Ships != null)
			{
				for (int i = 0; i < this.Ships.Length; i++)
				{
					// Handlers are detached before each ship is disposed, so disposal cannot call
					// back into this flotilla.
					this.Ships[i].StatusChanged -= this.BattleSimulationShip_StatusChanged;
					this.Ships[i].DestructionComplete -= this.BattleSimulationShip_DestructionComplete;
					this.Ships[i].Dispose();
					this.Ships[i] = null;
				}
				this.Ships = null;
			}
			this.Trajectory = null;
			this.AvailablePreferredTargetingRanges = null;
			// Both target lists have their handlers removed before being cleared, matching the
			// subscriptions made in AddTarget and the status handlers.
			for (int j = 0; j < this.aliveTargets.Count; j++)
			{
				this.aliveTargets[j].StatusChanged -= this.AliveTarget_StatusChanged;
			}
			this.PreferredTarget = null;
			this.alternativeTargets.Clear();
			this.aliveTargets.Clear();
			for (int k = 0; k < this.deactivatedTargets.Count; k++)
			{
				this.deactivatedTargets[k].StatusChanged -= this.DeactivatedTarget_StatusChanged;
			}
			this.deactivatedTargets.Clear();
			this.disposed = true;
		}
	}

	private void BuildMotionBehaviourController()
	{
		// A missing trajectory, a missing Bezier path or an invalid path all raise the same
		// exception.
		if (this.Trajectory == null || this.Trajectory.BezierPath == null || !this.Trajectory.BezierPath.IsValid)
		{
			throw new Cyrotor.Diagnostics.Exception("The flotilla is not linked to a valid trajectory.");
		}
		this.MotionController = new EncounterFlotillaMotionController(this.Trajectory.BezierPath);
	}

	/// <summary>
	/// Activating a modifier that is already active does nothing. Its descriptors are tied to a
	/// report instruction stamped with the current time, and its battle actions are registered with
	/// the simulation.
	/// </summary>
	private void ActivatePlayStatusModifier(BattleSimulation simulation, EncounterPlayStatusModifierDefinition playModifier)
	{
		if (this.activePlayStatusModifiers.Contains(playModifier))
		{
			return;
		}
		this.activePlayStatusModifiers.Add(playModifier);
		EncounterReportInstruction_PlayStatusModifier encounterReportInstruction_PlayStatusModifier = new EncounterReportInstruction_PlayStatusModifier(simulation.CurrentTime, this, playModifier.StatusTags, EncounterReportInstruction_PlayStatusModifier.ModifierAction.Add);
		simulation.AddInstruction(encounterReportInstruction_PlayStatusModifier);
		foreach (SimulationDescriptor descriptor in playModifier.GetDescriptors())
		{
			this.AddDescriptor(descriptor, encounterReportInstruction_PlayStatusModifier);
		}
		foreach (BattleActionDefinition battleAction in playModifier.GetBattleActions())
		{
			simulation.RegisterBattleActionForEntity(this, battleAction);
		}
	}

	/// <summary>
	/// Undoes activation in the same order, but only if the modifier was actually active.
	/// </summary>
	private void DeactivatePlayStatusModifier(BattleSimulation simulation, EncounterPlayStatusModifierDefinition playModifier)
	{
		if (!this.activePlayStatusModifiers.Remove(playModifier))
		{
			return;
		}
		EncounterReportInstruction_PlayStatusModifier encounterReportInstruction_PlayStatusModifier = new EncounterReportInstruction_PlayStatusModifier(simulation.CurrentTime, this, playModifier.StatusTags, EncounterReportInstruction_PlayStatusModifier.ModifierAction.Remove);
		simulation.AddInstruction(encounterReportInstruction_PlayStatusModifier);
		foreach (SimulationDescriptor descriptor in playModifier.GetDescriptors())
		{
			this.RemoveDescriptor(descriptor, encounterReportInstruction_PlayStatusModifier);
		}
		foreach (BattleActionDefinition battleAction in playModifier.GetBattleActions())
		{
			simulation.UnregisterBattleActionForEntity(this, battleAction);
		}
	}

	/// <summary>
	/// Averages the current positions of alive ships, e.g. (2,0,0) and (4,0,0) give (3,0,0); with
	/// no alive ship the flotilla's own position is used.
	/// </summary>
	private void RefreshShipsPositionBarycenter()
	{
		if (this.Status != EncounterEntityStatus.Alive)
		{
			this.ShipsPositionBarycenter = this.Position;
		}
		int aliveCount = 0;
		this.ShipsPositionBarycenter = Vector3.zero;
		for (int i = 0; i < this.Ships.Length; i++)
		{
			if (this.Ships[i].Status == EncounterEntityStatus.Alive)
			{
				this.ShipsPositionBarycenter += this.Ships[i].Position;
				aliveCount++;
			}
		}
		if (aliveCount > 0)
		{
			this.ShipsPositionBarycenter /= aliveCount;
		}
		else
		{
			this.ShipsPositionBarycenter = this.Position;
		}
	}

	/// <summary>
	/// The flotilla takes the lowest status value held by any ship, starting from Destroyed as the
	/// ceiling. If every ship is Destroyed it goes through Destroy, which records a destruction
	/// instruction, instead of a plain status change.
	/// </summary>
	private void BattleSimulationShip_StatusChanged(object sender, BattleSimulationEntityStatusChangedEventArgs args)
	{
		EncounterEntityStatus encounterEntityStatus = EncounterEntityStatus.Destroyed;
		for (int i = 0; i < this.Ships.Length; i++)
		{
			if (this.Ships[i].Status < encounterEntityStatus)
			{
				encounterEntityStatus = this.Ships[i].Status;
			}
		}
		if (encounterEntityStatus == EncounterEntityStatus.Destroyed)
		{
			this.Destroy(args.InstructionsContainer);
		}
		else
		{
			this.SetStatus(encounterEntityStatus, args.InstructionsContainer, args.RaisedEvent);
		}
		this.RefreshShipsPositionBarycenter();
	}

	/// <summary>
	/// Destruction completes for the flotilla only once every ship reports full destruction.
	/// </summary>
	private void BattleSimulationShip_DestructionComplete(object sender, BattleSimulationEntityDestructionCompleteEventArgs args)
	{
		bool anyShipLeft = false;
		for (int i = 0; i < this.Ships.Length; i++)
		{
			if (!this.Ships[i].HasBeenFullyDestroyed)
			{
				anyShipLeft = true;
				break;
			}
		}
		if (!anyShipLeft)
		{
			base.OnDestructionComplete(args.InstructionsContainer);
		}
	}

	/// <summary>
	/// Used both as the name prefix in PhaseStart and as the type lookup in PhaseEnd.
	/// </summary>
	private static readonly StaticString FlotillaRangeDescriptorType = "FlotillaRange";

	private static readonly StaticString targetDefaultDescriptor = "EncounterTarget";

	private static readonly StaticString targetType = "Flotilla";

	private static readonly StaticString targetSize = "Flotilla";

	private static readonly StaticString targetRole = "Flotilla";

	/// <summary>
	/// Built lazily by Targets and then reused.
	/// </summary>
	private ReadOnlyCollection<IBattleSimulationTarget> aliveTargetsAsReadOnly;

	/// <summary>
	/// Set at the end of Ignite and cleared once the flotilla is fully destroyed; gates all three
	/// phase methods.
	/// </summary>
	private bool ignited;

	private BattleSimulationGroup group;

	private List<IBattleSimulationTarget> aliveTargets = new List<IBattleSimulationTarget>();

	private List<IBattleSimulationTarget> deactivatedTargets = new List<IBattleSimulationTarget>();

	/// <summary>
	/// Ensures targets are fetched from the simulation only on the first PhaseStart.
	/// </summary>
	private bool targetsHaveBeenInitialized;

	private List<EncounterPlayStatusModifierDefinition> activePlayStatusModifiers = new List<EncounterPlayStatusModifierDefinition>();

	/// <summary>
	/// Filled by the simulation through a ref argument in PhaseStart; exposed as
	/// AlternativeTargets.
	/// </summary>
	private List<BattleSimulationFlotilla> alternativeTargets = new List<BattleSimulationFlotilla>();
}
