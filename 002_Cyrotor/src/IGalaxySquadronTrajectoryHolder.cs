/*
 * Holds an array of squadron trajectories along with a current position and rotation. It returns
 * the position and rotation at a given time, with an offset, through out parameters.
 */
using UnityEngine;

public interface IGalaxySquadronTrajectoryHolder
{
    GalaxySquadronMatchTrajectory[] Trajectories { get; }

    Vector3 Position { get; }

    Quaternion Rotation { get; }

    void GetPositionAndRotationAtTimeWithOffset(double time, Vector3 offset, out Vector3 position, out Quaternion rotation);
}
