/*
 * Resource event that passes an empire and a resource name to EventOnResource unchanged.
 */
using Cyrotor;
using Cyrotor.Unity.Game;

public class EventStrategicResourceAcquired : EventOnResource
{
	public EventStrategicResourceAcquired(Empire empire, StaticString resourceName) : base(empire, resourceName)
	{
	}
}
