/*
 * Event payload for a resource property change: the resource definition, the property name, the
 * simulation object where the change happened, and the amount. All values are set once in the
 * constructor and are read-only from outside.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public class ResourcePropertyChangeEventArgs : EventArgs
{
	public ResourcePropertyChangeEventArgs(ResourceDefinition resourceDefinition, StaticString resourcePropertyName, SimulationObject location, float amount)
	{
		this.Location = location;
		this.ResourceDefinition = resourceDefinition;
		this.ResourcePropertyName = resourcePropertyName;
		this.Amount = amount;
	}

	public SimulationObject Location { get; private set; }

	public ResourceDefinition ResourceDefinition { get; private set; }

	public StaticString ResourcePropertyName { get; private set; }

	public float Amount { get; private set; }
}
