/*
 * Star system node event for an abandoned outpost that also supplies population events. The node
 * base gets no instigator, but the raising context records the instigator with the colonized
 * system as context. Its definition list holds one entry, looked up by a fixed name each time it
 * is enumerated.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventOutpostAbandonned : EventOnStarSystemNode, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
    private static readonly StaticString ReadOnlyPopulationEventDefinitionOutpostAbandonned = "PopulationPoliticalEventOutpostAbandonned";

    private readonly PopulationEventRaisingContext raisingContext;

    public EventOutpostAbandonned(Empire empire, Empire instigator, ColonizedStarSystem colonizedStarSystem)
        : base(empire, colonizedStarSystem.Node)
    {
        this.raisingContext = new PopulationEventRaisingContext(empire, instigator, colonizedStarSystem);
    }

    public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
    {
        get
        {
            // Lazy iterator: the database lookup runs on enumeration, not at construction, so the
            // definition must be loaded by then.
            var eventDatabase = Databases.GetDatabase<PopulationEventDefinition>();
            PopulationEventDefinition eventDefinition = null;

            var result = eventDatabase.TryGetValue(ReadOnlyPopulationEventDefinitionOutpostAbandonned, out eventDefinition);
            Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", ReadOnlyPopulationEventDefinitionOutpostAbandonned);
            yield return eventDefinition;
        }
    }

    public PopulationEventRaisingContext PopulationEventRaisingContext
    {
        get { return raisingContext; }
    }
}
