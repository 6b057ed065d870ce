/*
 * Planet destruction event that also records whether the planet was colonized, its former owner's
 * GUID and the gameplay source type. Its population definition is found by a fixed name when
 * enumerated; if the lookup fails, it logs an error and yields nothing.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventPlanetDestroyed : EventOnPlanetDestruction
{
    private static readonly StaticString ReadOnlyPopulationEventDefinitionName = "PopulationPoliticalEventPlanetDestroyedByOwnedFleet";
    
    public EventPlanetDestroyed(Empire empire, Fleet fleet, Planet planet, StaticString sourceType, StaticString sourceGameplayType, bool wasColonized, ulong ownerEmpireGuid)
        : base(empire, fleet, planet, sourceType)
    {
        this.WasColonized = wasColonized;
        this.OwnerEmpireGuid = ownerEmpireGuid;
        this.SourceGameplayType = sourceGameplayType;
    }

    public ulong OwnerEmpireGuid { get; private set; }
    
    public bool WasColonized { get; private set; }

    public StaticString SourceGameplayType { get; private set; }

    public override IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
    {
        get
        {
            var eventDatabase = Databases.GetDatabase<PopulationEventDefinition>();
            PopulationEventDefinition eventDefinition;

            // Ending with yield break makes the sequence empty, so callers see no definition
            // rather than a null entry.
            if (!eventDatabase.TryGetValue(ReadOnlyPopulationEventDefinitionName, out eventDefinition))
            {
                Game.LogError("Could not find PopulationEventDefinition '{0}'", ReadOnlyPopulationEventDefinitionName);
                yield break;
            }

            yield return eventDefinition;
        }
    }
}
