/*
 * Contract for an entity taking part in a battle simulation. It exposes position, rotation, battle
 * actions and shield data, and receives PhaseStart, PhaseUpdate and PhaseEnd callbacks with the
 * running BattleSimulation, as well as raised simulation events. Status, property base values,
 * descriptors and empire rewards are changed through methods that each also receive an
 * IEncounterReportInstructionsContainer, and status changes are announced through the
 * StatusChanged event.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using UnityEngine;
public interface IBattleSimulationEntity : IEncounterEntity, IEncounterEntityGroup
{
	event EventHandler<BattleSimulationEntityStatusChangedEventArgs> StatusChanged;

	Vector3 Position { get; }

	Quaternion Rotation { get; }

	List<BattleActionDefinition> BattleActions { get; }

	List<ShieldData> ShieldData { get; }

	void PhaseStart(BattleSimulation simulation);

	void PhaseUpdate(BattleSimulation simulation);

	void PhaseEnd(BattleSimulation simulation);

	/// <summary>
	/// Takes the caller's list by ref; the linked event types come back through that list rather
	/// than as a return value.
	/// </summary>
	void GetLinkedEventTypes(ref List<EncounterEventType> eventTypes);

	void OnBattleSimulationEventRaised(BattleSimulation battleSimulation, BattleSimulationEvent battleSimulationEvent);

	/// <summary>
	/// Gives the pose at a simulation time, expressed as a double, through two out parameters.
	/// </summary>
	void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation);

	/// <summary>
	/// SetStatus takes an explicit status and a raiseEvent switch, while UpdateStatus takes only
	/// the container.
	/// </summary>
	void SetStatus(EncounterEntityStatus status, IEncounterReportInstructionsContainer instructionsContainer, bool raiseEvent);

	void UpdateStatus(IEncounterReportInstructionsContainer instructionsContainer);

	void SetPropertyBaseValue(StaticString propertyName, float value, IEncounterReportInstructionsContainer instructionsContainer);

	void AddDescriptor(SimulationDescriptor descriptor, IEncounterReportInstructionsContainer instructionsContainer);

	void RemoveDescriptor(SimulationDescriptor descriptor, IEncounterReportInstructionsContainer instructionsContainer);

	void AddEmpireReward(EncounterEmpireReward reward, IEncounterReportInstructionsContainer instructionsContainer);
}
