/*
 * Runs one squadron module inside a battle simulation, acting both as a mission-driven entity and
 * as something other entities can target. Ignite reads the squadron definition and descriptors,
 * adds the target descriptor and registers the module with the simulation as a target.
 * PostInitialize builds the prerequisite context that mission checks read. At the first phase,
 * PhaseStart may pick a fighter stance from the group's quota and then starts the stance's initial
 * main mission. Each PhaseUpdate runs MissionLoop, which promotes, cancels or finishes missions
 * held in the current and pending slots. Simulation events can also fill the pending slot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class BattleSimulationModule_Squadron : BattleSimulationModule, IBattleSimulationTarget, ISquadronMatchContender, IBattleSimulationEntity, IEncounterEntity, IEncounterEntityGroup
{
	/// <summary>
	/// Returned by GetTargetType and exposed through the "Type" sorting value.
	/// </summary>
	private static StaticString targetType = new StaticString("Squadron");

	/// <summary>
	/// Descriptor types used in Ignite to read the squadron's size and role names from the module.
	/// </summary>
	private static StaticString squadronSizeDescriptorType = new StaticString("SquadronType");

	private static StaticString squadronRoleDescriptorType = new StaticString("SquadronStance");

	private static StaticString targetDefaultDescriptor = new StaticString("EncounterTarget");

	/// <summary>
	/// Names registered as keys in the interpreter context of missionPrerequisiteContext by
	/// PostInitialize, with 0 for the distances and null for the targets.
	/// </summary>
	public static StaticString MissionPrerequisiteContextTargetDistancePropertyName = new StaticString("TargetDistance");

	public static StaticString MissionPrerequisiteContextTargetPropertyName = new StaticString("Target");

	public static StaticString MissionPrerequisiteContextMainTargetDistancePropertyName = new StaticString("TargetDistance");

	public static StaticString MissionPrerequisiteContextMainTargetPropertyName = new StaticString("Target");

	private StaticString squadronSize;

	private StaticString squadronRole;

	private SquadronMainMission currentMainMission;

	private SquadronMainMission pendingMainMission;

	/// <summary>
	/// Scratch list passed by ref to every GetBestTarget call, so one list is reused across target
	/// searches.
	/// </summary>
	private List<SquadronMissionTargetSelectionMethodDefinition.TargetData> validTargets = new List<SquadronMissionTargetSelectionMethodDefinition.TargetData>();

	private PrerequisiteContext missionPrerequisiteContext;

	/// <summary>
	/// Set to the simulation in Ignite; ComputeNewMission returns null while it is unset.
	/// </summary>
	private IBattleSimulationTargetHolder targetHolder;

	private SquadronMotionIntention currentMotionIntention;

	private BattleSimulation battleSimulation;

	/// <summary>
	/// Handed to GetBestTarget as the sorting multipliers when a mission is built from a
	/// definition.
	/// </summary>
	private List<IWeaponTargetSortingCriterionHolder> targetingSortingCriterionMultipliers = new List<IWeaponTargetSortingCriterionHolder>();

	public BattleSimulationModule_Squadron()
	{
		// Maps each sorting criterion name to the getter that supplies this squadron's value:
		// Type, Size and Role.
		SortingValues = new Dictionary<StaticString, TargetingSortingValue>();
		SortingValues.Add(new StaticString("Type"), new TargetingSortingValue(GetTargetType));
		SortingValues.Add(new StaticString("Size"), new TargetingSortingValue(GetTargetSize));
		SortingValues.Add(new StaticString("Role"), new TargetingSortingValue(GetTargetRole));
	}

	/// <summary>
	/// Built as definition name, "-", group GUID, "|", entity GUID; for example a definition "Wing"
	/// in group g with entity e gives "Wing-g|e".
	/// </summary>
	public override StaticString Name => new StaticString(string.Concat((string)SquadronModuleDefinition.Name, "-", base.GroupEncounterGUID, "|", base.EncounterEntityGUID));

	public override bool AutonomouslyUpdated => true;

	public Dictionary<StaticString, TargetingSortingValue> SortingValues { get; private set; }

	public override Vector3 Position { get; protected set; }

	public override Quaternion Rotation { get; protected set; }

	public Vector3 PositionUsedToCheckTagetingRanges => Position;

	public PrerequisiteContext MissionPrerequisiteContext => missionPrerequisiteContext;

	public SquadronModuleDefinition SquadronModuleDefinition { get; private set; }

	/// <summary>
	/// Prefers the running mission's target over the queued one; other squadrons read this in
	/// GetEntityTags to tag their main target.
	/// </summary>
	public IBattleSimulationTarget MainTarget
	{
		get
		{
			if (currentMainMission != null)
			{
				return currentMainMission.Target;
			}
			if (pendingMainMission != null)
			{
				return pendingMainMission.Target;
			}
			return null;
		}
	}

	public SquadronMotionIntention CurrentMotionIntention
	{
		get
		{
			return currentMotionIntention;
		}
		set
		{
			currentMotionIntention = value;
			// A report instruction is queued only for a non-null intention and only once Ignite
			// has stored the simulation; clearing the intention reports nothing.
			if (currentMotionIntention != null && battleSimulation != null)
			{
				EncounterReportInstruction_SquadronMotionIntention encounterReportInstruction_SquadronMotionIntention = currentMotionIntention.BuildReportInstruction(this);
				if (encounterReportInstruction_SquadronMotionIntention != null)
				{
					battleSimulation.AddInstruction(encounterReportInstruction_SquadronMotionIntention);
				}
			}
		}
	}

	public SquadronStanceDefinition StanceDefinition { get; private set; }

	public void SetPosition(Vector3 position)
	{
		Position = position;
	}

	public void SetRotation(Quaternion rotation)
	{
		Rotation = rotation;
	}

	public override IEnumerator Ignite(BattleSimulation simulation, EncounterModule referenceModule, BattleSimulationShipSection simulationSection)
	{
		// Ignition fails with an exception unless the module is driven by a squadron definition.
		if (referenceModule.Module.Definition is SquadronModuleDefinition)
		{
			SquadronModuleDefinition = (referenceModule.Module.Definition as SquadronModuleDefinition);
		}
		else
		{
			throw new Cyrotor.Diagnostics.Exception("The squadron module {0} is not driven by a SquadronModuleDefinition", new object[1] { referenceModule.Module.Name });
		}
		battleSimulation = simulation;
		squadronSize = referenceModule.Module.GetDescriptorNameFromType(squadronSizeDescriptorType);
		squadronRole = referenceModule.Module.GetDescriptorNameFromType(squadronRoleDescriptorType);
		currentMainMission = null;
		pendingMainMission = null;
		// StanceDefinition is only taken from an EncounterModule_Squadron; PhaseStart, PhaseUpdate
		// and the event code all dereference it.
		if (referenceModule is EncounterModule_Squadron encounterModule_Squadron)
		{
			StanceDefinition = encounterModule_Squadron.StanceDefinition;
		}
		// The target descriptor is added before the module registers itself as a target with the
		// simulation.
		InitTarget();
		targetHolder = simulation;
		simulation.AddTarget(this);
		yield return base.Ignite(simulation, referenceModule, simulationSection);
	}

	public override void PhaseStart(BattleSimulation simulation)
	{
		base.PhaseStart(simulation);
		// Stance selection and the initial mission happen only at the first phase.
		if (simulation.CurrentPhaseIndex == 0)
		{
			// Fighter squadrons draw their stance from the group's remaining quotas, offensive
			// first. For example, with 1 offensive and 2 defensive remaining, the first fighter
			// takes offensive (1 to 0) and the next takes defensive (2 to 1). A quota is only
			// spent when the selector returns a stance of that type.
			if (SquadronModuleDefinition.Type == SquadronModuleDefinition.SquadronType.Fighter && simulation.TryGetValue(base.GroupEncounterGUID, out var value) && value is BattleSimulationGroup battleSimulationGroup)
			{
				SquadronStanceDefinition squadronStanceDefinition = null;
				if (battleSimulationGroup.FightersWithOffensiveStanceRemainingCount > 0)
				{
					squadronStanceDefinition = SquadronModuleDefinition.StanceSelectorDefinition.GetFirstStanceFromType(SquadronStanceDefinition.StanceType.Offensive);
					if (squadronStanceDefinition != null)
					{
						battleSimulationGroup.FightersWithOffensiveStanceRemainingCount--;
					}
				}
				if (squadronStanceDefinition == null && battleSimulationGroup.FightersWithDefensiveStanceRemainingCount > 0)
				{
					squadronStanceDefinition = SquadronModuleDefinition.StanceSelectorDefinition.GetFirstStanceFromType(SquadronStanceDefinition.StanceType.Defensive);
					if (squadronStanceDefinition != null)
					{
						battleSimulationGroup.FightersWithDefensiveStanceRemainingCount--;
					}
				}
				// The module is unregistered before the stance swap and registered again after it,
				// so the new registration happens with the new stance in place.
				if (squadronStanceDefinition != null && StanceDefinition != squadronStanceDefinition)
				{
					simulation.Unregister(this);
					StanceDefinition = squadronStanceDefinition;
					simulation.Register(this);
				}
			}
			// A priority limit of int.MaxValue accepts any priority; the stance chooses which task
			// the initial mission starts at.
			currentMainMission = (BuildMissionFromDefinition(StanceDefinition.InitialMainMission, simulation, int.MaxValue, StanceDefinition.InitialMainMissionTaskIndex) as SquadronMainMission);
			if (currentMainMission != null)
			{
				currentMainMission.Start(true);
			}
		}
	}

	public override void PhaseUpdate(BattleSimulation simulation)
	{
		base.PhaseUpdate(simulation);
		// A destroyed squadron keeps updating while a current mission remains, so that mission can
		// finish; after that, updates stop.
		if (!ignited || (Status == EncounterEntityStatus.Destroyed && currentMainMission == null))
		{
			return;
		}
		if (CurrentMotionIntention != null)
		{
			CurrentMotionIntention.Update(this, simulation.CurrentTime);
		}
		// Locals are needed because MissionLoop takes ref SquadronMission, and a ref argument must
		// match the field's declared type exactly.
		SquadronMission currentMissionCopy = currentMainMission;
		SquadronMission pendingMissionCopy = pendingMainMission;
		// Passing the destroyed status as the lock stops new missions from being computed for a
		// destroyed squadron.
		MissionLoop(StanceDefinition.MainMissions, simulation, newMissionSelfStart: true, Status == EncounterEntityStatus.Destroyed, ref currentMissionCopy, ref pendingMissionCopy, out var currentMissionChanged);
		currentMainMission = (currentMissionCopy as SquadronMainMission);
		pendingMainMission = (pendingMissionCopy as SquadronMainMission);
		// The flag is raised only when MissionLoop promotes the pending mission into the current
		// slot.
		if (currentMissionChanged)
		{
			currentMainMission.Start(false);
		}
	}

	/// <summary>
	/// Adds the shared EncounterTarget descriptor to the simulation object, or logs an error if the
	/// database lacks it; nothing happens without a simulation object.
	/// </summary>
	public void InitTarget()
	{
		if (base.SimulationObject != null)
		{
			IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
			Encounter.AssertNotNull(database);
			if (database.TryGetValue(targetDefaultDescriptor, out var value))
			{
				base.SimulationObject.AddDescriptor(value);
			}
			else
			{
				Encounter.LogError("The descriptor {0} could not be found in the database", new object[1] { targetDefaultDescriptor });
			}
		}
	}

	public void AddTargeter()
	{
		// Adjusts the base value of TargetersCount and refreshes so derived values follow; unlike
		// the removal methods, this does not check for a simulation object.
		SetPropertyBaseValue(SimulationProperties.EncounterTarget.TargetersCount, GetPropertyValue(SimulationProperties.EncounterTarget.TargetersCount) + 1f);
		Refresh(false);
	}

	public void RemoveTargeter()
	{
		if (base.SimulationObject != null)
		{
			SetPropertyBaseValue(SimulationProperties.EncounterTarget.TargetersCount, GetPropertyValue(SimulationProperties.EncounterTarget.TargetersCount) - 1f);
			Refresh(false);
		}
	}

	public void AddTargeters(int targetersCount)
	{
		SetPropertyBaseValue(SimulationProperties.EncounterTarget.TargetersCount, GetPropertyValue(SimulationProperties.EncounterTarget.TargetersCount) + targetersCount);
		Refresh(false);
	}

	/// <summary>
	/// Subtracts the given count with no floor, so removing more targeters than were added drives
	/// the count negative.
	/// </summary>
	public void RemoveTargeters(int targetersCount)
	{
		if (base.SimulationObject != null)
		{
			SetPropertyBaseValue(SimulationProperties.EncounterTarget.TargetersCount, GetPropertyValue(SimulationProperties.EncounterTarget.TargetersCount) - targetersCount);
			Refresh(false);
		}
	}

	public StaticString GetTargetType()
	{
		return targetType;
	}

	public StaticString GetTargetSize()
	{
		return squadronSize;
	}

	public StaticString GetTargetRole()
	{
		return squadronRole;
	}

	/// <summary>
	/// Adds MyMainTarget when the asking entity is a squadron whose main target has this module's
	/// entity GUID.
	/// </summary>
	public override EncounterEntityTags GetEntityTags(IEncounterEntity referenceEntity)
	{
		EncounterEntityTags encounterEntityTags = base.GetEntityTags(referenceEntity);
		if (referenceEntity is BattleSimulationModule_Squadron battleSimulationModule_Squadron)
		{
			IBattleSimulationTarget mainTarget = battleSimulationModule_Squadron.MainTarget;
			if (mainTarget != null && mainTarget.EncounterEntityGUID == EncounterEntityGUID)
			{
				encounterEntityTags |= EncounterEntityTags.MyMainTarget;
			}
		}
		return encounterEntityTags;
	}

	/// <summary>
	/// An idle squadron is available at once; otherwise the wait is how long its current mission
	/// estimates it needs to cancel.
	/// </summary>
	public double GetDelayBeforeBeingAvailable(double currentTime)
	{
		if (currentMainMission != null)
		{
			return currentMainMission.GetEstimatedCancellationDuration(currentTime);
		}
		return 0.0;
	}

	/// <summary>
	/// The squadron is always its own hit entity, whatever the attacker, times or preferred target.
	/// </summary>
	public IBattleSimulationEntity GetEntityToTargetAtTime(BattleSimulationModule_Weapon attacker, double shootStartTime, double hitTime, IBattleSimulationEntity preferredTarget = null)
	{
		return this;
	}

	public void GetPositionAndRotationUsedToCheckTagetingRangesAtTime(double time, out Vector3 position, out Quaternion rotation)
	{
		GetPositionAndRotationAtTime(time, out position, out rotation);
	}

	/// <summary>
	/// Position and rotation do not depend on the requested time; the current values are returned.
	/// </summary>
	public override void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation)
	{
		position = Position;
		rotation = Rotation;
	}

	/// <summary>
	/// Collects the event types every main mission of the current stance wants, on top of the base
	/// list.
	/// </summary>
	public override void GetLinkedEventTypes(ref List<EncounterEventType> eventTypes)
	{
		base.GetLinkedEventTypes(ref eventTypes);
		for (int i = 0; i < StanceDefinition.MainMissions.Count; i++)
		{
			StanceDefinition.MainMissions[i].RegisterLinkedEventTypes(ref eventTypes);
		}
	}

	/// <summary>
	/// A mission built from the event replaces any pending one, which is disposed. Otherwise the
	/// event goes to the pending mission if there is one, and to the current mission only when
	/// nothing is pending.
	/// </summary>
	public override void OnBattleSimulationEventRaised(BattleSimulation battleSimulation, BattleSimulationEvent battleSimulationEvent)
	{
		base.OnBattleSimulationEventRaised(battleSimulation, battleSimulationEvent);
		if (BuildMissionFromEvent(StanceDefinition.MainMissions, battleSimulation, battleSimulationEvent) is SquadronMainMission squadronMainMission)
		{
			if (pendingMainMission != null)
			{
				pendingMainMission.Dispose();
			}
			pendingMainMission = squadronMainMission;
		}
		else if (pendingMainMission != null)
		{
			pendingMainMission.OnBattleSimulationEventRaised(battleSimulationEvent);
		}
		else if (currentMainMission != null)
		{
			currentMainMission.OnBattleSimulationEventRaised(battleSimulationEvent);
		}
	}

	/// <summary>
	/// Returns the first mission in list order whose priority is below the limit, that the event
	/// can activate and that finds a target when one is requested. Lower numbers rank higher: with
	/// a limit of 3, only priorities 0 to 2 are tried. A candidate without a target is skipped, not
	/// treated as failure.
	/// </summary>
	public SquadronMission BuildMissionFromEvent(List<SquadronMissionAffectationDefinition> availableMissions, BattleSimulation simulation, BattleSimulationEvent battleSimulationEvent, int priorityLimit = int.MaxValue)
	{
		for (int i = 0; i < availableMissions.Count; i++)
		{
			if (availableMissions[i].Priority >= priorityLimit)
			{
				continue;
			}
			SquadronMissionDefinition missionDefinition = availableMissions[i].MissionDefinition;
			if (missionDefinition.CanBeActivatedByEvent(battleSimulationEvent, this, missionPrerequisiteContext, simulation.IsBattlePhase))
			{
				IBattleSimulationTarget bestTarget = null;
				if (missionDefinition.TargetIsRequested)
				{
					bestTarget = missionDefinition.GetBestTarget(this, ref validTargets, battleSimulationEvent);
					if (bestTarget == null)
					{
						continue;
					}
				}
				return availableMissions[i].BuildMission(simulation, this, bestTarget);
			}
		}
		return null;
	}

	/// <summary>
	/// Runs one step of the two-slot mission state machine on the caller's references. It discards
	/// an invalid pending mission, may find a better pending one, drives the current mission and
	/// then promotes the pending mission when the current slot is empty.
	/// </summary>
	public void MissionLoop(List<SquadronMissionAffectationDefinition> availableMissions, BattleSimulation simulation, bool newMissionSelfStart, bool lockComputationOfNewMission, ref SquadronMission currentMission, ref SquadronMission pendingMission, out bool currentMissionChanged)
	{
		currentMissionChanged = false;
		if (pendingMission != null && !pendingMission.IsStillValid(missionPrerequisiteContext, simulation.IsBattlePhase))
		{
			pendingMission.Dispose();
			pendingMission = null;
		}
		bool mayComputeNewMission = !lockComputationOfNewMission;
		int priorityLimit = int.MaxValue;
		// A current mission caps new candidates at its priority; if it cannot be interrupted, no
		// new mission is searched for.
		if (currentMission != null)
		{
			priorityLimit = currentMission.MissionAffectationDefinition.Priority;
			mayComputeNewMission &= currentMission.CanBeInterrupted;
		}
		if (mayComputeNewMission)
		{
			if (pendingMission != null)
			{
				// A pending mission tightens the cap to its own priority, so only a strictly
				// better candidate replaces it.
				priorityLimit = pendingMission.MissionAffectationDefinition.Priority;
			}
			SquadronMission squadronMission = ComputeNewMission(availableMissions, simulation, priorityLimit);
			if (squadronMission != null)
			{
				if (pendingMission != null)
				{
					pendingMission.Dispose();
				}
				pendingMission = squadronMission;
			}
		}
		if (currentMission != null)
		{
			// Only one of stop, cancel or restore runs per step. Cancel only starts termination;
			// the pending mission takes over after the current mission reports Finished.
			if (!currentMission.IsStillValid(missionPrerequisiteContext, simulation.IsBattlePhase))
			{
				currentMission.Stop(false);
			}
			else if (currentMission.CanBeInterrupted && pendingMission != null)
			{
				if (currentMission.CanBeTerminated)
				{
					currentMission.Cancel();
				}
			}
			else if (currentMission.CanBeRestored)
			{
				currentMission.Restore();
			}
			currentMission.Update();
			// A finished mission is disposed and cleared here, which frees the slot for promotion
			// below in the same call.
			if (currentMission.State == SquadronMission.MissionState.Finished)
			{
				currentMission.Dispose();
				currentMission = null;
			}
		}
		if (currentMission == null)
		{
			// With no mission queued and computation not locked, a fresh search runs with no
			// priority limit.
			if (pendingMission == null && !lockComputationOfNewMission)
			{
				pendingMission = ComputeNewMission(availableMissions, simulation);
			}
			if (pendingMission != null)
			{
				currentMission = pendingMission;
				currentMissionChanged = true;
				pendingMission = null;
			}
		}
	}

	public override void UpdateStatus(IEncounterReportInstructionsContainer instructionsContainer)
	{
		base.UpdateStatus(instructionsContainer);
		// A squadron dies once health reaches zero, but only if its maximum health exceeds 1E-05;
		// a squadron with zero maximum health is never destroyed here.
		if (Status == EncounterEntityStatus.Alive && GetPropertyValue(SimulationProperties.ShipModule_Squadron.MaximumHealth) > 1E-05f && GetPropertyValue(SimulationProperties.ShipModule_Squadron.Health) <= 0f)
		{
			Destroy(instructionsContainer);
		}
	}

	public override void SetStatus(EncounterEntityStatus status, IEncounterReportInstructionsContainer instructionsContainer, bool raiseEvent)
	{
		base.SetStatus(status, instructionsContainer, raiseEvent);
		// Destruction stops the current mission; PhaseUpdate keeps running that mission until it
		// is cleared.
		if (status == EncounterEntityStatus.Destroyed && currentMainMission != null)
		{
			currentMainMission.Stop(true);
		}
	}

	public void OnSpawned()
	{
		Status = EncounterEntityStatus.Inactive;
	}

	protected override void Initialize(BattleSimulation simulation, EncounterEntity referenceEntity)
	{
		base.Initialize(simulation, referenceEntity);
		Status = EncounterEntityStatus.Inactive;
	}

	protected override void PostInitialize()
	{
		base.PostInitialize();
		if (base.SimulationObject != null)
		{
			// Without a simulation object the context stays null, and mission checks receive null.
			missionPrerequisiteContext = new PrerequisiteContext(base.SimulationObject);
			missionPrerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, base.SimulationObject);
			missionPrerequisiteContext.InterpreterContext.Register(MissionPrerequisiteContextTargetDistancePropertyName, 0f);
			missionPrerequisiteContext.InterpreterContext.Register(MissionPrerequisiteContextTargetPropertyName, null);
			missionPrerequisiteContext.InterpreterContext.Register(MissionPrerequisiteContextMainTargetDistancePropertyName, 0f);
			missionPrerequisiteContext.InterpreterContext.Register(MissionPrerequisiteContextMainTargetPropertyName, null);
		}
	}

	protected override void Dispose(bool disposing)
	{
		// The disposed flag is only set on the disposing path, which also drops the definition,
		// the context and the target holder.
		if (!disposed)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				SquadronModuleDefinition = null;
				if (missionPrerequisiteContext != null)
				{
					missionPrerequisiteContext.InterpreterContext.Clear();
					missionPrerequisiteContext.SimulationObject = null;
					missionPrerequisiteContext = null;
				}
				targetHolder = null;
				disposed = true;
			}
		}
	}

	/// <summary>
	/// Tries each affectation in list order and returns the first that builds, or null when there
	/// is no list, no target holder or no match.
	/// </summary>
	private SquadronMission ComputeNewMission(List<SquadronMissionAffectationDefinition> availableMissions, BattleSimulation simulation, int priorityLimit = int.MaxValue)
	{
		if (availableMissions == null)
		{
			return null;
		}
		if (targetHolder == null)
		{
			return null;
		}
		for (int i = 0; i < availableMissions.Count; i++)
		{
			SquadronMissionAffectationDefinition squadronMissionAffectationDefinition = availableMissions[i];
			SquadronMission squadronMission = BuildMissionFromDefinition(squadronMissionAffectationDefinition, simulation, priorityLimit);
			if (squadronMission != null)
			{
				return squadronMission;
			}
		}
		return null;
	}

	/// <summary>
	/// A definition is rejected if its priority is not below the limit, if its prerequisites fail
	/// or if it requests a target and none is found among the holder's targets.
	/// </summary>
	private SquadronMission BuildMissionFromDefinition(SquadronMissionAffectationDefinition missionAffectationDefinition, BattleSimulation simulation, int priorityLimit = int.MaxValue, int forcedInitialMissionTaskIndex = 0)
	{
		if (missionAffectationDefinition == null)
		{
			return null;
		}
		if (missionAffectationDefinition.Priority >= priorityLimit)
		{
			return null;
		}
		SquadronMissionDefinition missionDefinition = missionAffectationDefinition.MissionDefinition;
		if (!missionDefinition.CanBeActivated(missionPrerequisiteContext, simulation.IsBattlePhase))
		{
			return null;
		}
		IBattleSimulationTarget bestTarget = null;
		if (missionDefinition.TargetIsRequested)
		{
			bestTarget = missionDefinition.GetBestTarget(this, ref validTargets, targetHolder.Targets, targetingSortingCriterionMultipliers);
			if (bestTarget == null)
			{
				return null;
			}
		}
		return missionAffectationDefinition.BuildMission(simulation, this, bestTarget, forcedInitialMissionTaskIndex);
	}
}
