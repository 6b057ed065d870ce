/*
 * Event arguments carrying the construction, the resource name and the amount spent on it. All
 * three are set in the constructor and cannot be set from outside.
 */
using System;
using Cyrotor;

public class ResourceSpentOnConstructionEventArgs : EventArgs
{
	public ResourceSpentOnConstructionEventArgs(Construction construction, StaticString resourceName, float amount)
	{
		this.Construction = construction;
		this.ResourceName = resourceName;
		this.Amount = amount;
	}
	public Construction Construction { get; private set; }
	public StaticString ResourceName { get; private set; }
	public float Amount { get; private set; }
}
