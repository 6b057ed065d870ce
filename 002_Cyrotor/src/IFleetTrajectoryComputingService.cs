/*
 * Service contract that returns a list of Vector3 control points for an arc around a node. It
 * takes start and end positions and orientations, plus limits for turn angle, turn radius and
 * angle precision.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using UnityEngine;

public interface IFleetTrajectoryComputingService : IService
{
    List<Vector3> ComputeControlPointsForArcAroundNode(
        Vector3 nodePosition, Vector3 startPosition, Vector3 endPosition,
        Quaternion startOrientation, Quaternion endOrientation,
        float uTurnMaxAngle, float uTurnRadius, float angleMinPrecision);
}
