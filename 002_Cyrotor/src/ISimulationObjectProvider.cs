/*
 * Exposes a single simulation object through a read-only property.
 */
using Cyrotor.Unity.Simulation;
public interface ISimulationObjectProvider
{
  SimulationObject SimulationObject { get; }
}
