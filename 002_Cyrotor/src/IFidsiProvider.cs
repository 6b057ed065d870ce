/*
 * Exposes one SimulationObjectWrapper through a read-only property.
 */
using Cyrotor.Unity.Simulation;

public interface IFidsiProvider
{
    SimulationObjectWrapper SimulationObjectWrapper { get; }
}
