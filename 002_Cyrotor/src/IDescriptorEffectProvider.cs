/*
 * Base provider of simulation descriptors plus a default class name; the dynamic-title, extended
 * and duration variants build on it.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public interface IDescriptorEffectProvider
{
	StaticString DefaultClass { get; }
	IEnumerable<SimulationDescriptor> GetDescriptors();
}
