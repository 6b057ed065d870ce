/*
 * Empire event for a cancelled construction, holding the construction, its entity, and the
 * constructible element taken from the construction.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventConstructionCancelled : EmpireEvent
{
	public Construction CurrentConstruction { get; private set; }

	public IConstructible ConstructibleElement { get; private set; }

	public IGameEntity Context { get; private set; }

	public EventConstructionCancelled(Empire empire, IGameEntity context, Construction currentConstruction)
		: base(empire)
	{
		CurrentConstruction = currentConstruction;
		Context = context;
		// A null construction is accepted, and ConstructibleElement then stays null.
		if (currentConstruction != null)
		{
			ConstructibleElement = currentConstruction.ConstructibleElement;
		}
	}
}
