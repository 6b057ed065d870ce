/*
 * Service contract that instantiates a GameObject from a prefab at a given position and rotation,
 * optionally under a parent, and takes objects back through Recycle.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public interface IGameObjectPoolService : IService
{
    GameObject Instantiate(GameObject prefab, Vector3 position, Quaternion rotation, Transform parentTfm = null, bool logNewGO = true);

    void Recycle(GameObject poolGO);
}
