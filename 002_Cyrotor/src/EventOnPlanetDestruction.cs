/*
 * Base for planet destruction events: it records the destroying fleet and the source type. It
 * builds a raising context that names the empire as owner, instigator and context, while
 * subclasses supply the population event definitions.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;

public abstract class EventOnPlanetDestruction : EventOnPlanet, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
    public EventOnPlanetDestruction(Empire empire, Fleet fleet, Planet planet, StaticString sourceType) : base(empire, planet)
    {
        this.Destroyer = fleet;
        this.SourceType = sourceType;
        this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, empire);
    }

    public Fleet Destroyer { get; private set; }

    public abstract IEnumerable<PopulationEventDefinition> PopulationEventDefinitions { get; }

    public PopulationEventRaisingContext PopulationEventRaisingContext { get; private set; }

    public StaticString SourceType { get; private set; }
}
