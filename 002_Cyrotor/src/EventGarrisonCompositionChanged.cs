/*
 * Garrison event for a change in composition, with a Discreet flag fixed at construction.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventGarrisonCompositionChanged : EventOnGarrison
{
	#region Constructors and Destructor

	public EventGarrisonCompositionChanged(Cyrotor.Unity.Game.Empire empire, Garrison garrison, bool discreet)
		: base(empire, garrison)
	{
		this.Discreet = discreet;
	}
	#endregion

	#region Public Properties

	public bool Discreet { get; private set; }
	#endregion
}
