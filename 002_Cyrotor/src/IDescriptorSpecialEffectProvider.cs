/*
 * Supplies special simulation descriptors together with a default class name.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public interface IDescriptorSpecialEffectProvider
{
	StaticString DefaultClass { get; }
	IEnumerable<SimulationDescriptor> GetSpecialDescriptors();
}
