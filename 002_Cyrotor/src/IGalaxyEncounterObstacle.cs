/*
 * Describes an obstacle by position, last move, rotation, local Bounds and a CapsuleCollider, with
 * a flag saying whether avoidance considers it.
 */
using UnityEngine;

public interface IGalaxyEncounterObstacle
{
    Vector3 Position { get; }

    Vector3 LastMove { get; }

    Quaternion Rotation { get; }

    Bounds LocalBounds { get; }

    CapsuleCollider AvoidanceCollider { get; }

    bool ConsiderForAvoidance { get; }
}
