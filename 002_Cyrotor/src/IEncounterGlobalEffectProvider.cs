/*
 * Supplies simulation descriptors for global encounter effects.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Simulation;

public interface IEncounterGlobalEffectProvider
{
	IEnumerable<SimulationDescriptor> GetEncounterGlobalEffectDescriptors();
}
