/*
 * Star system node event for an outpost contested by another empire. The instigator goes both to
 * its node base and to the raising context, whose context is the colonized system. It supplies a
 * single population event definition under a fixed name.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventOutpostConcurrenced : EventOnStarSystemNode, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
    private static readonly StaticString ReadOnlyPopulationEventDefinitionOutpostConcurrence = "PopulationPoliticalEventOutpostConcurrenced";

    private readonly PopulationEventRaisingContext raisingContext;

    public EventOutpostConcurrenced(Empire empire, Empire instigator, ColonizedStarSystem colonizedStarSystem)
        : base(empire, instigator, colonizedStarSystem.Node)
    {
        this.raisingContext = new PopulationEventRaisingContext(empire, instigator, colonizedStarSystem);
    }

    public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
    {
        get
        {
            // The lookup happens on every enumeration rather than once at construction, so each
            // pass reads the current database.
            var eventDatabase = Databases.GetDatabase<PopulationEventDefinition>();
            PopulationEventDefinition eventDefinition = null;

            var result = eventDatabase.TryGetValue(ReadOnlyPopulationEventDefinitionOutpostConcurrence, out eventDefinition);
            Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", ReadOnlyPopulationEventDefinitionOutpostConcurrence);
            yield return eventDefinition;
        }
    }

    public PopulationEventRaisingContext PopulationEventRaisingContext
    {
        get { return raisingContext; }
    }
}
