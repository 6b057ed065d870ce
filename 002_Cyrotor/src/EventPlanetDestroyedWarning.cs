/*
 * Planet destruction warning event that uses the base's destroyer and source type unchanged and is
 * tied to the enemy-fleet population definition.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventPlanetDestroyedWarning : EventOnPlanetDestruction
{
    private static readonly StaticString ReadOnlyPopulationEventDefinitionName = "PopulationPoliticalEventPlanetDestroyedByEnemyFleet";

    public EventPlanetDestroyedWarning(Empire empire, Fleet fleet, Planet planet, StaticString sourceType)
        : base(empire, fleet, planet, sourceType)
    {
    }

    public override IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
    {
        get
        {
            var eventDatabase = Databases.GetDatabase<PopulationEventDefinition>();
            PopulationEventDefinition eventDefinition;

            // A missing definition is logged and the sequence ends empty, so consumers get no
            // entries instead of a null one; the lookup repeats on every enumeration.
            if (!eventDatabase.TryGetValue(ReadOnlyPopulationEventDefinitionName, out eventDefinition))
            {
                Game.LogError("Could not find PopulationEventDefinition '{0}'", ReadOnlyPopulationEventDefinitionName);
                yield break;
            }

            yield return eventDefinition;
        }
    }
}
