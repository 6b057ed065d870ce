/*
 * Provides a default class name and the simulation descriptors used for assimilation.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;
public interface IAssimilationEffectsProvider
{
	StaticString DefaultClass { get; }

	IEnumerable<SimulationDescriptor> GetAssimilationDescriptors();
}
