/*
 * Service that runs the pirate side: its empire, a phantom garrison, lairs, fleet data by GUID,
 * power-point and reinforcement stocks, relation points for each empire, and pirate marks. Turn
 * handling is split into server begin, end and ended calls and one client begin call. Fleet
 * spawning comes in two steps: ServerGenerateFleetSpawnData fills GUID, descriptor and mission
 * outputs, and ClientSpawnFleets takes those same values in the same order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using AI;

public interface IPiratesManagementService : IService
{
	event EventHandler OnRelationPointsChanged;

	event System.ComponentModel.CollectionChangeEventHandler MarksByEmpireCollectionChanged;

	PirateEmpire PirateEmpire { get; }

	Garrison PiratePhantomGarrison { get; }

	ReadOnlyCollection<PirateLair> Lairs { get; }

	Dictionary<GameEntityGUID, PirateFleetData> FleetDataByGUID { get; }

	float PowerPointsStock { get; }

	PiratePowerLevelDefinition PowerLevel { get; }

	int MaximumLairsByEmpire { get; }

	int TurnsBeforeFleetSpawn { get; }

	float PirateReinforcementsStock { get; }

	PiratePowerLevelDefinition SelectedPowerLevelDefinition { get; }

	PirateFleetSpawn SelectedPirateFleetSpawn { get; }

	PirateRelationThresholdDefinition[] RelationThresholds { get; }

	/// <summary>
	/// Estimates a spawn from the given reinforcements stock. It fills ship amounts keyed by
	/// StaticString name, descriptor names and a total ship count, and returns a bool.
	/// </summary>
	bool TryGetEstimatedSpawn(float reinforcementsStock, out Dictionary<StaticString, int> shipAmountsByName, out StaticString[] descriptorNames, out int totalShipCount);

	float GetNextPowerPointsThreshold();

	void SpawnPirateLair(GameEntityGUID lairGUID, GameEntityGUID hangarGUID, int targetEmpireIndex, StarSystemNode node);

	void ServerBeginTurn(PlayerController serverPlayerController);

	void ServerEndTurn(PlayerController serverPlayerController);

	void ServerTurnEnded(PlayerController serverPlayerController);

	void ClientBeginTurn();

	float GetRelationPoints(Empire empire);

	/// <summary>
	/// Takes an empire and a relation-point gain; UpdateRelationState and GetRelationPoints act on
	/// the same empire key.
	/// </summary>
	void TransferRelationPoints(Empire empire, float relationPointsGain);

	void UpdateRelationState(Empire empire);

	void Eliminate();

	/// <summary>
	/// Client side of the phantom garrison, given ship amounts by name, a fleet GUID, ship GUIDs
	/// and descriptor names.
	/// </summary>
	void ClientUpdatePiratePhantomGarrison(Dictionary<StaticString, int> shipAmountsByName, GameEntityGUID fleetGUID, GameEntityGUID[] shipGUIDs, StaticString[] descriptorNames);

	/// <summary>
	/// Here the ship amounts dictionary is keyed by GameEntityGUID, while the estimate and garrison
	/// calls key it by StaticString.
	/// </summary>
	bool ServerGenerateFleetSpawnData(out Dictionary<GameEntityGUID, int> shipAmountsByName, out GameEntityGUID[] lairGUIDs, out GameEntityGUID[] fleetGUIDs, out GameEntityGUID[] missionGUIDs, out GameEntityGUID[] shipGUIDs, out StaticString[] descriptorNames, out StaticString missionName, out StaticString nextFleetSpawnPowerLevelName, out int nextFleetSpawnIndex);

	void ClientSpawnFleets(Dictionary<GameEntityGUID, int> shipAmountsByName, GameEntityGUID[] lairGUIDs, GameEntityGUID[] fleetGUIDs, GameEntityGUID[] missionGUIDs, GameEntityGUID[] shipGUIDs, StaticString[] descriptorNames, StaticString missionName, StaticString nextFleetSpawnPowerLevelName, int nextFleetSpawnIndex);

	/// <summary>
	/// Attack helpers for one target empire and star system: the fleets used for the attack and the
	/// node they spawn from.
	/// </summary>
	IEnumerable<Fleet> GetFleetsForAttack(Empire targetEmpire, StarSystemNode starSystemNode);

	GameNode GetAttackFleetSpawnPoint(Empire targetEmpire, StarSystemNode starSystemNode);

	/// <summary>
	/// Marks are registered and unregistered as AttackSystemPirateDiplomaticAction objects, and
	/// GetActivePirateMark looks one up by empire index.
	/// </summary>
	void RegisterPirateMark(AttackSystemPirateDiplomaticAction mark);

	void UnregisterPirateMark(AttackSystemPirateDiplomaticAction mark);

	AttackSystemPirateDiplomaticAction GetActivePirateMark(int empireIndex);

	int GetPirateMarksFleetRecruitmentRange(Empire empire);

	/// <summary>
	/// Receives the ship outcomes of a simplified encounter, split into damaged and destroyed lists
	/// for attacker and defender.
	/// </summary>
	void NotifySimplifiedEncounterApplied(Encounter encounter, List<Ship> attackerDamagedShips, List<Ship> attackerDestroyedShips, List<Ship> defenderDamagedShips, List<Ship> defenderDestroyedShips);

	ShipDesign GetCamouflagedDesign(Ship ship);

	void NotifyLairInvaded(Empire empire);
}
