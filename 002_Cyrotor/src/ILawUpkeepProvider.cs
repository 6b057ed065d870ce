/*
 * Reports a default class name and a sequence of upkeep simulation descriptors.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public interface ILawUpkeepProvider
{
	StaticString DefaultClass { get; }

	IEnumerable<SimulationDescriptor> GetUpkeepDescriptors();
}
