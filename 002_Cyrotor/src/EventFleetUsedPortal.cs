/*
 * Fleet event for a portal jump, holding the NodePosition the fleet left from and the one it
 * arrived at.
 */
using Cyrotor.Unity.Event;

public class EventFleetUsedPortal : EventOnFleet
{
	#region Constructors and Destructor

	public EventFleetUsedPortal(Empire empire, Fleet fleet, NodePosition startPosition, NodePosition goalPosition)
		: base(empire, fleet)
	{
		this.StartPosition = startPosition;
		this.GoalPosition = goalPosition;
	}

	#endregion

	#region Public Properties

	public NodePosition StartPosition { get; private set; }

	public NodePosition GoalPosition { get; private set; }

	#endregion
}
