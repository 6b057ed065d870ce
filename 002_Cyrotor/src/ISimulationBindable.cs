/*
 * Binds to or unbinds from a simulation object wrapper, with an optional auto-unbind flag.
 */
using Cyrotor.Unity.Simulation;
public interface ISimulationBindable
{
    void BindSimulation(SimulationObjectWrapper context, bool autoUnbind = false);

    void UnbindSimulation(SimulationObjectWrapper context);
}
