/*
 * Fleet event that holds a Link alongside the empire and fleet given to the base.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventFleetMovementRefilledByTimeBubble : EventOnFleet
{
	#region Constructors and Destructor

	public EventFleetMovementRefilledByTimeBubble(Empire empire, Fleet fleet, Link link)
		: base(empire, fleet)
	{
		this.Link = link;
	}
	#endregion

	#region Public Properties

	public Link Link { get; private set; }

	#endregion
}
