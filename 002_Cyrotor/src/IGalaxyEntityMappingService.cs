/*
 * Service contract that turns a mapping name or a game entity into Unity objects. It instantiates
 * GameObjects, returns prefabs either directly or as a ResourceRequest, fills asset path lists,
 * and remaps existing objects. It also exposes the asset path and name of the last instantiated
 * object.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public interface IGalaxyEntityMappingService : IService
{
    string LastInstanciedObjectAssetPath { get; }
    string LastInstanciedObjectAssetName { get; }

    /// <summary>
    /// This overload requires the mapping name and makes the SimulationObject optional, whereas in
    /// the entity-based overloads below the mapping name itself is optional.
    /// </summary>
    GameObject Instantiate(string mappingName, SimulationObject simulationObject = null, InterpreterContext context = null);

    void FillAssetPath(IGameEntity gameEntity, string mappingName, InterpreterContext context, List<string> pathList);

    /// <summary>
    /// Returns a Unity ResourceRequest, whose asset becomes available only once the request is
    /// done, so callers must wait for completion before using it.
    /// </summary>
    UnityEngine.ResourceRequest GetAsyncPrefab(IGameEntity gameEntity, string mappingName = null, InterpreterContext context = null);

    GameObject Instantiate(IGameEntity gameEntity, string mappingName = null, InterpreterContext context = null);

    GameObject GetPrefab(IGameEntity gameEntity, string mappingName = null, InterpreterContext context = null);

    bool TryRemapObject(GameObject gameObject, string remappingName = null);
}
