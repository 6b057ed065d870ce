/*
 * Service contract that indexes GameObject instances by GUID. Contains accepts either a
 * GameEntityGUID or a raw ulong, and the contract also offers enumeration, a count and TryGetValue
 * lookup.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using UnityEngine;

public interface IGalaxyEntityFactoryService : IService
{
    int Count { get; }
    GameObject this[ulong guid] { get; }
    bool Contains(GameEntityGUID guid);
    bool Contains(ulong guid);
    IEnumerable<GameObject> Enumerate();

    /// <summary>
    /// Marked with System.Obsolete, so any caller of Register gets a build warning.
    /// </summary>
    [System.Obsolete]
    void Register(GameEntityGUID guid, UnityEngine.GameObject gameObject);

    bool TryGetValue(GameEntityGUID guid, out GameObject gameObject);
}
