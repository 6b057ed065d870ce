/*
 * Raises a caller-supplied set of population event definitions for an empire. The empire fills the
 * first two context slots and the given entity fills the third.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventTriggerPopulationEvent : EmpireEvent, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
	public EventTriggerPopulationEvent(Empire empire, IGameEntity context, IEnumerable<PopulationEventDefinition> populationEvents) : base(empire)
	{
		this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, context);
		// The sequence reference is kept as passed and is not copied.
		PopulationEventDefinitions = populationEvents;
	}

	#region IPopulationEventDefinitionProvider

	public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions { get; private set; }

	#endregion

	#region IPopulationEventProvider

	public PopulationEventRaisingContext PopulationEventRaisingContext { get; private set; }

	#endregion
}
