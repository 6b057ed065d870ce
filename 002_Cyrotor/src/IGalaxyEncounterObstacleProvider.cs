/*
 * Exposes the obstacles as an IEnumerable, which offers iteration only through this property type.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IGalaxyEncounterObstacleProvider
{
    IEnumerable<IGalaxyEncounterObstacle> Obstacles { get; }
}
