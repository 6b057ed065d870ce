/*
 * Declares a server encounter repository with total and active counts, lookup by GUID and a method
 * that clears all server encounters.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
public interface IServerEncounterRepositoryService 
  : IService, IRepositoryService<ServerEncounter>, IEnumerable<ServerEncounter>, IEnumerable
{
  int ServerEncountersCount { get; }

  int ActiveServerEncountersCount { get; }

  bool TryGetValue(GameEntityGUID guid, out ServerEncounter serverEncounter);

  void ClearServerEncounters();
}
