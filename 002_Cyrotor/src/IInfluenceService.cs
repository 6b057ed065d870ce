/*
 * Declares a service that answers which ColonizedStarSystem influences a game node or galaxy
 * position, and the influence radius at a node position. Each lookup uses the try pattern: a bool
 * result plus out values. UpdateInfluence and the InfluenceUpdated event come with it, and the
 * GalaxyPosition lookup can skip roots through ignoreRoots, which is false by default.
 */
using System;
using Cyrotor.Unity.Framework;

public interface IInfluenceService : IService
{
    event EventHandler InfluenceUpdated;

    float InfluenceStrenghtPower { get; }

    void UpdateInfluence();

    bool TryGetInfluence(GameNode node, out ColonizedStarSystem systemWhichInfluences);

    bool TryGetInfluence(GalaxyPosition position, out ColonizedStarSystem systemWhichInfluences, bool ignoreRoots = false);

    bool TryGetInfluenceRadius(NodePosition nodePosition, out ColonizedStarSystem systemWhichInfluences, out float maximumInfluenceRadius);

    /// <summary>
    /// This overload adds nextInfluenceRadiusEstimation as one more out value.
    /// </summary>
    bool TryGetInfluenceRadius(NodePosition nodePosition, out ColonizedStarSystem systemWhichInfluences, out float maximumInfluenceRadius, out float nextInfluenceRadiusEstimation);
}
