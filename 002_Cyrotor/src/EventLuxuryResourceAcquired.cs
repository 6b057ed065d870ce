/*
 * Resource event for an acquired luxury; it only forwards the empire and resource name.
 */
using Cyrotor;

public class EventLuxuryResourceAcquired : EventOnResource
{
	public EventLuxuryResourceAcquired(Empire empire, StaticString resourceName) : base(empire, resourceName)
	{
	}
}
