/// <summary>
/// Base for events on one colonized planet within a colonized system. Planet returns the colonized
/// planet's Planet, or null when no colonized planet was given.
/// </summary>
public abstract class EventOnColonizedPlanet : EventOnColonizedStarSystem, IEventOnPlanet
{
	public EventOnColonizedPlanet(Cyrotor.Unity.Game.Empire empire, ColonizedStarSystem colonizedStarSystem, ColonizedPlanet colonizedPlanet) : base(empire, colonizedStarSystem)
	{
		this.ColonizedPlanet = colonizedPlanet;
	}

	public ColonizedPlanet ColonizedPlanet { get; private set; }

    public Planet Planet
    {
        get
        {
            if (this.ColonizedPlanet != null)
            {
                return this.ColonizedPlanet.Planet;
            }

            return null;
        }
    }
}
