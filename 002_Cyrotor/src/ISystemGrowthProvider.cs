/*
 * Exposes relative growth stock and maximum, net growth, turns before the next change, population
 * count, the next changing population and that change.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;
using UnityEngine;
public interface ISystemGrowthProvider
{
    float RelativeSystemGrowthStock { get; }

    float RelativeSystemGrowthMax { get; }

    float NetSystemGrowth { get; }

    int TurnsBeforeChange { get; }

    int PopulationCount { get; }

    Population NextChangingPopulation { get; }

    ColonizedStarSystem ColonizedStarSystem { get; }

    PopulationChange NextChange { get; }
}
