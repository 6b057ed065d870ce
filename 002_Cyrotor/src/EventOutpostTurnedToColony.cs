/*
 * Colonized star system event for an outpost becoming a colony, feeding scoring under the
 * system-colonized name and population events with the owner as its own instigator. Its definition
 * sequence yields the general turned-to-colony entry first. It then yields one colonization entry
 * per planet type and one deposit entry per deposit counted at construction.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public partial class EventOutpostTurnedToColony : EventOnColonizedStarSystem, IPopulationEventProvider, IScoreProviderEvent, IPopulationEventDefinitionProvider
{
    private static readonly StaticString ReadOnlyPopulationPoliticalEventDefinitionName = "PopulationPoliticalEventOutpostTurnedToColony";
    private static readonly StaticString ReadOnlyPopulationPlanetPrefix = "PopulationPoliticalEventColonization";
    private static readonly StaticString ReadOnlyPopulationPlanetWithDeposit = "PopulationPoliticalEventColonizationWithDeposit";

    /// <summary>
    /// Total deposits over all colonized planets, summed once in the constructor; later changes to
    /// the planets are not reflected.
    /// </summary>
    private int depositCount = 0;

    public EventOutpostTurnedToColony(Empire empire, ColonizedStarSystem colonizedStarSystem)
        : base(empire, colonizedStarSystem)
    {
        this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, colonizedStarSystem);

        // Example: colonized planets holding 1, 0 and 2 deposits give depositCount 3, so the
        // deposit definition is yielded three times.
        for (var index = 0; index < colonizedStarSystem.PlanetsColonized.Count; index++)
        {
            var colonizedPlanet = colonizedStarSystem.PlanetsColonized[index];
            depositCount += colonizedPlanet.ColonizedResourceDeposits.Count;
        }
    }

    public StaticString ScoreProviderReferenceName
    {
        get { return ScoreProviderEvent.SystemColonized; }
    }

    public PopulationEventRaisingContext PopulationEventRaisingContext { get; private set; }

    public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
    {
        get
        {
            var eventDatabase = Databases.GetDatabase<PopulationEventDefinition>();
            PopulationEventDefinition eventDefinition = null;

            var result = eventDatabase.TryGetValue(ReadOnlyPopulationPoliticalEventDefinitionName, out eventDefinition);
            Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", ReadOnlyPopulationPoliticalEventDefinitionName);
            yield return eventDefinition;

            for (var index = 0; index < planetTypes.Count; ++index)
            {
                // The event name is the colonization prefix followed by the planet type, so each
                // type needs its own definition in the database.
                StaticString eventName = ReadOnlyPopulationPlanetPrefix + planetTypes[index];
                result = eventDatabase.TryGetValue(eventName, out eventDefinition);
                Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", eventName);
                yield return eventDefinition;
            }

            // Yields the same deposit definition once per deposit, so a system with none adds
            // nothing here.
            for (var index = 0; index < depositCount; index++)
            {
                result = eventDatabase.TryGetValue(ReadOnlyPopulationPlanetWithDeposit, out eventDefinition);
                Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", ReadOnlyPopulationPlanetWithDeposit);
                yield return eventDefinition;
            }
        }
    }
}
