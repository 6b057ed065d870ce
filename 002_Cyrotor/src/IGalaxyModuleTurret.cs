/*
 * Turret contract that queues and clears shoot orders, deploys after a given time or sheathes,
 * swaps its prefab with a bool result, and reports whether it is activated and what its last
 * target was.
 */
using UnityEngine;

public interface IGalaxyModuleTurret
{
    int OrderOfAppearance { get; }

    void AddTurretShootOrder(TurretShootOrder turretShootOrder);

    bool ChangeTurretPrefabIFN(GameObject turretPrefab);

    bool Activated();

    void DeployIn(float time);

    void Sheathe();

    void ClearAllShootOrder();

    IGalaxyTarget GetLastTarget();
}
