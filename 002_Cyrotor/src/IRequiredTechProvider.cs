/*
 * Returns the technology requirement text for a given simulation object.
 */
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using UnityEngine;
public interface IRequiredTechProvider
{
    string GetTechRequirement(SimulationObject simulationObject);
}
