/*
 * Resource event for a discovered luxury; it only forwards the empire and resource name.
 */
using Cyrotor;

public class EventLuxuryDiscovered : EventOnResource
{
	public EventLuxuryDiscovered(Empire empire, StaticString resourceName) : base(empire, resourceName)
	{
	}
}
