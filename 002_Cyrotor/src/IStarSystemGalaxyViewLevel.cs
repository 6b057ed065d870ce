/*
 * Exposes the galaxy star system for a galaxy view level.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
public interface IStarSystemGalaxyViewLevel
{
  GalaxyStarSystem StarSystem { get; }
}
