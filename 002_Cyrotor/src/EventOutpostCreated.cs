/*
 * Colonized planet event for a new outpost that also feeds scoring and population events, with the
 * owner empire as its own instigator and the star system as context. Its one population definition
 * depends on how many outposts share the node when the list is enumerated: a lone outpost or a
 * shared one.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventOutpostCreated : EventOnColonizedPlanet, IScoreProviderEvent, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
    private static readonly StaticString ReadOnlyPopulationEventDefinitionLoneOutpost = "PopulationPoliticalEventLoneOutpostCreated";
    private static readonly StaticString ReadOnlyPopulationEventDefinitionSharedOutpost = "PopulationPoliticalEventSharedOutpostCreated";

    public EventOutpostCreated(Empire empire, ColonizedStarSystem colonizedStarSystem, ColonizedPlanet colonizedPlanet)
        : base(empire, colonizedStarSystem, colonizedPlanet)
    {
        this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, colonizedStarSystem);
    }

    public StaticString ScoreProviderReferenceName
    {
        get { return ScoreProviderEvent.OutpostCreated; }
    }

    public PopulationEventRaisingContext PopulationEventRaisingContext { get; private set; }

    public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
    {
        get
        {
            var eventDatabase = Databases.GetDatabase<PopulationEventDefinition>();
            PopulationEventDefinition eventDefinition = null;

            // The count is queried when enumerated, not stored at construction, so it reflects the
            // outposts on the node at that moment. Example: a count of 1 picks the lone
            // definition; any other count, such as 0 or 3, picks the shared one.
            var colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
            if (colonizedStarSystemRepositoryService.GetNumberOfOutpostOnNode(ColonizedStarSystem.NodePosition) == 1)
            {
                var result = eventDatabase.TryGetValue(ReadOnlyPopulationEventDefinitionLoneOutpost, out eventDefinition);
                Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", ReadOnlyPopulationEventDefinitionLoneOutpost);
            }
            else
            {
                var result = eventDatabase.TryGetValue(ReadOnlyPopulationEventDefinitionSharedOutpost, out eventDefinition);
                Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", ReadOnlyPopulationEventDefinitionSharedOutpost);
            }

            yield return eventDefinition;
        }
    }
}
