/*
 * Supplies a default class name and the simulation descriptors for effects in a queue.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public interface IDescriptorEffectInQueueProvider
{
	StaticString DefaultClassInQueue { get; }
	IEnumerable<SimulationDescriptor> GetDescriptorsInQueue();
}
