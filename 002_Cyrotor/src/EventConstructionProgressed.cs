/*
 * Empire event reporting a construction's progress value, its entity, and the constructible
 * element taken from the construction.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventConstructionProgressed : EmpireEvent
{
	public Construction CurrentConstruction { get; private set; }

	public IConstructible ConstructibleElement { get; private set; }

	public IGameEntity Context { get; private set; }

	public float Progress { get; private set; }

	public EventConstructionProgressed(Empire empire, IGameEntity context, Construction currentConstruction, float progress)
		: base(empire)
	{
		CurrentConstruction = currentConstruction;
		Context = context;
		Progress = progress;
		// A null construction is allowed; only ConstructibleElement is then left null, while
		// Progress is still recorded.
		if (currentConstruction != null)
		{
			ConstructibleElement = currentConstruction.ConstructibleElement;
		}
	}
}
