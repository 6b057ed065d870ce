/*
 * Node in an encounter entity tree. Each entity has a GUID, a simulation object, a status, a
 * prerequisite context, a name, a type and a parent. Its sub-entities are exposed both as an
 * enumerable and as a list. Tags and filtered relatives are resolved relative to a reference
 * entity, with time-indexed variants for tags and sub-entities.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public interface IEncounterEntity
{
	GameEntityGUID EncounterEntityGUID { get; }
	SimulationObject SimulationObject { get; }
	EncounterEntityStatus Status { get; }
	PrerequisiteContext PrerequisiteContext { get; }
	Cyrotor.StaticString Name { get; }
	EncounterEntityType Type { get; }
	IEncounterEntity Parent { get; }
	IEnumerable<IEncounterEntity> SubEntities { get; }
	List<IEncounterEntity> SubEntitiesList { get; }
	EncounterEntityTags GetEntityTags(IEncounterEntity referenceEntity);
	EncounterEntityTags GetEntityTagsAtTime(double time, IEncounterEntity referenceEntity);
	IEncounterEntity GetFilteredParent(EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity);
	IEnumerable<IEncounterEntity> GetFilteredSubEntities(IEnumerable<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity);
	/// <summary>
	/// This list overload hands back its output through a ref result list rather than a return
	/// value, so the caller supplies the list.
	/// </summary>
	void GetFilteredSubEntities(List<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity, ref List<IEncounterEntity> result);
	IEnumerable<IEncounterEntity> GetFilteredSubEntitiesAtTime(double time, IEnumerable<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity);
}
