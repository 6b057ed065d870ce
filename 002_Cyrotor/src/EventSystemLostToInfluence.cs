/*
 * Event for a system lost to influence that feeds scoring and population reactions. It yields one
 * system-wide population definition and then a per-planet one for each element of the inherited
 * planetTypes collection, looking both up lazily on each enumeration. The explicit
 * IScoreProviderEvent members forward the inherited Empire and Instigator.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventSystemLostToInfluence : EventOnSystemInfluenceCapture, IScoreProviderEvent, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
	/// <summary>
	/// Key of the definition yielded once per loss.
	/// </summary>
	private static readonly StaticString ReadOnlyPopulationEventDefinitionName = "PopulationPoliticalEventSystemLostToInfluence";

	/// <summary>
	/// Key of the definition repeated once per planetTypes element.
	/// </summary>
	private static readonly StaticString ReadOnlyPopulationEventPerPlanetDefinitionName = "PopulationPoliticalEventPlanetLostToInfluence";

	public EventSystemLostToInfluence(Empire empire, ColonizedStarSystem colonizedStarSystem, Empire otherEmpire) : base(empire, colonizedStarSystem, otherEmpire)
	{
		// The third argument is the losing empire rather than the system, matching
		// EventSystemLostToGroundBattle.
		this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, otherEmpire, empire);
	}

	public PopulationEventRaisingContext PopulationEventRaisingContext
	{
		get;
		private set;
	}

	public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
	{
		get
		{
			IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
			PopulationEventDefinition eventDefinition = null;
			bool result = eventDatabase.TryGetValue(EventSystemLostToInfluence.ReadOnlyPopulationEventDefinitionName, out eventDefinition);
			Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", new object[]
			{
				EventSystemLostToInfluence.ReadOnlyPopulationEventDefinitionName
			});
			yield return eventDefinition;
			result = eventDatabase.TryGetValue(EventSystemLostToInfluence.ReadOnlyPopulationEventPerPlanetDefinitionName, out eventDefinition);
			Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", new object[]
			{
				EventSystemLostToInfluence.ReadOnlyPopulationEventPerPlanetDefinitionName
			});
			int i = 0;
			// With one planetTypes entry the sequence holds two items; with none, only the system
			// definition is yielded.
			while (i < this.planetTypes.Count)
			{
				yield return eventDefinition;
				i++;
			}
			yield break;
		}
	}

    public StaticString ScoreProviderReferenceName
    {
        get
        {
            // Static reference name from ScoreProviderEvent that identifies this event to the
            // score system.
            return ScoreProviderEvent.SystemLostToInfluence;
        }
    }

    Cyrotor.Unity.Game.Empire IScoreProviderEvent.Empire
    {
        get
        {
            return this.Empire;
        }
    }

    Cyrotor.Unity.Game.Empire IScoreProviderEvent.Instigator
    {
        get
        {
            return this.Instigator;
        }
    }
}
