/*
 * Star system node event for a lost outpost, recording the instigator on both the node base and
 * the raising context, with the colonized system as context. It supplies one population definition
 * by fixed name and a score reference name.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventOutpostLost : EventOnStarSystemNode, IPopulationEventProvider, IScoreProviderEvent, IPopulationEventDefinitionProvider
{
    private static readonly StaticString ReadOnlyPopulationEventDefinitionOutpostLost = "PopulationPoliticalEventOutpostLost";
    /// <summary>
    /// Kept as a local name rather than taken from ScoreProviderEvent like the other outpost score
    /// events.
    /// </summary>
    private static readonly StaticString ReadOnlyPopulationScoreProviderReferenceName = "OutpostLost";

    private readonly PopulationEventRaisingContext raisingContext;

    public EventOutpostLost(Empire empire, Empire instigator, ColonizedStarSystem colonizedStarSystem) : base(empire, instigator, colonizedStarSystem.Node)
    {
        this.raisingContext = new PopulationEventRaisingContext(empire, instigator, colonizedStarSystem);
    }

    public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
    {
        get
        {
            // The lookup runs on each enumeration, so the definition must be in the database by
            // then.
            var eventDatabase = Databases.GetDatabase<PopulationEventDefinition>();
            PopulationEventDefinition eventDefinition = null;

            var result = eventDatabase.TryGetValue(ReadOnlyPopulationEventDefinitionOutpostLost, out eventDefinition);
            Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", ReadOnlyPopulationEventDefinitionOutpostLost);
            yield return eventDefinition;
        }
    }

    public PopulationEventRaisingContext PopulationEventRaisingContext
    {
        get { return raisingContext; }
    }
  
    public StaticString ScoreProviderReferenceName { get { return ReadOnlyPopulationScoreProviderReferenceName; } }
}
