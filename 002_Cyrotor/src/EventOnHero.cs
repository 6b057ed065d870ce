/*
 * Base empire event that stores the hero it concerns.
 */
using Cyrotor.Unity.Event;

public abstract class EventOnHero : EmpireEvent
{
	public EventOnHero(Cyrotor.Unity.Game.Empire empire, Hero hero):base(empire)
	{
		this.Hero = hero;
	}

	public Hero Hero { get; private set; }
}
