/// <summary>
/// Reports a mothership attached to an exploited star system, and passes the system's node to the
/// base. The three-argument constructor leaves IsInDecay false. The four-argument constructor sets
/// IsInDecay and stores the guid of the empire that caused the decay; otherwise that guid stays 0.
/// ExploiterEmpire reads the mothership's own empire, not the event's.
/// </summary>
public class EventMothershipAttached : EventOnMothership
{
	public EventMothershipAttached(Cyrotor.Unity.Game.Empire empire, ExploitedStarSystem starSystem, Mothership mothership) : base(empire, starSystem.Node, mothership)
	{
        this.ExploitedStarSystem = starSystem;
        this.IsInDecay = false;
	}

    public EventMothershipAttached(Cyrotor.Unity.Game.Empire empire, ExploitedStarSystem starSystem, Mothership mothership, ulong empireWhoCausedDecayGuid) : base(empire, starSystem.Node, mothership)
    {
        this.ExploitedStarSystem = starSystem;
        this.IsInDecay = true;
        this.EmpireWhoCausedDecayGuid = empireWhoCausedDecayGuid;
    }

    public ulong EmpireWhoCausedDecayGuid { get; private set; }

    public ExploitedStarSystem ExploitedStarSystem { get; protected set; }

    public Empire ExploiterEmpire
    {
        get
        {
            return this.Mothership.Empire;
        }
    }

    public bool IsInDecay
    {
        get;
        private set;
    }
}
