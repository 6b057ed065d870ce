/// <summary>
/// Base for events on a curiosity, giving the base the curiosity's node. Both constructors store
/// the curiosity and its definition. Planet is the curiosity's controller cast with as, so it is
/// null when the controller isn't a Planet. Only the instigator argument differs.
/// </summary>
public abstract class EventOnCuriosity : EventOnStarSystemNode, IEventOnPlanet
{
	public EventOnCuriosity(Cyrotor.Unity.Game.Empire empire, Curiosity curiosity) : base(empire, curiosity.GetNode())
	{
		this.Curiosity = curiosity;
        this.Planet = this.Curiosity.CuriosityController as Planet;
		this.CuriosityDefinition = curiosity.CuriosityDefinition;
	}

	public EventOnCuriosity(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire instigator, Curiosity curiosity) : base(empire, instigator, curiosity.GetNode())
	{
		this.Curiosity = curiosity;
        this.Planet = this.Curiosity.CuriosityController as Planet;
        this.CuriosityDefinition = curiosity.CuriosityDefinition;
	}

	public Curiosity Curiosity { get; private set; }

    public Planet Planet { get; private set; }

	public CuriosityDefinition CuriosityDefinition { get; private set; }
}
