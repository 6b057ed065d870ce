/*
 * Base empire event that stores the planet it concerns, as given.
 */
using Cyrotor.Unity.Event;

public abstract class EventOnPlanet : EmpireEvent, IEventOnPlanet
{
	public EventOnPlanet(Cyrotor.Unity.Game.Empire empire, Planet planet) : base(empire)
	{
		this.Planet = planet;
	}

    public Planet Planet { get; private set; }
}
