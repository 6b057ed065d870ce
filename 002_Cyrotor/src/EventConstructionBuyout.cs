/*
 * Empire event for buying out a construction, carrying the construction and the game entity it
 * belongs to. Population consumers receive one definition found by a constant name. The raising
 * context pairs the empire with the base event's instigator and the given entity.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventConstructionBuyout : EmpireEvent, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
	private readonly PopulationEventRaisingContext raisingContext;

	private static readonly StaticString ReadOnlyPopulationEventDefinitionName = "PopulationPoliticalEventConstructionBuyout";

	public Construction Construction { get; private set; }

	public IGameEntity Context { get; private set; }

	public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
	{
		get
		{
			IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>();
			PopulationEventDefinition eventDefinition = null;
			bool result = eventDatabase.TryGetValue(ReadOnlyPopulationEventDefinitionName, out eventDefinition);
			// If the lookup fails, the assert reports the name; if execution continues, one
			// element is still yielded.
			Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", ReadOnlyPopulationEventDefinitionName);
			yield return eventDefinition;
		}
	}

	public PopulationEventRaisingContext PopulationEventRaisingContext => raisingContext;

	public EventConstructionBuyout(Empire empire, Construction construction, IGameEntity context)
		: base(empire)
	{
		Construction = construction;
		Context = context;
		// base.Instigator is read here, after the base constructor has run. The cast requires the
		// instigator to be an Empire or null; a null instigator passes through as null.
		raisingContext = new PopulationEventRaisingContext(empire, (Empire)base.Instigator, context);
	}
}
