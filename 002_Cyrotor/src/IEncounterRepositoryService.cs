/*
 * Repository service for encounters, enumerable and looked up by GUID, with change and cleared
 * events. ClearEncounters takes a game turn number, and Encounters exposes the encounters as an
 * enumerable property.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public interface IEncounterRepositoryService : IService, IRepositoryService<Encounter>, IEnumerable<Encounter>, IEnumerable
{
	event EventHandler<EncounterRepositoryChangeEventArgs> EncounterRepositoryChange;
	event EventHandler<EventArgs> EncounterRepositoryCleared;
	IEnumerable<Encounter> Encounters { get; }
	void ClearEncounters(int gameTurn);
	bool TryGetValue(GameEntityGUID guid, out Encounter encounter);
}
