/*
 * Ground battle loss event for a colonized system that feeds scoring and population reactions. Its
 * population definitions are one system-wide entry followed by a per-planet entry for each element
 * of the inherited planetTypes collection. Both are looked up on every enumeration. The explicit
 * IScoreProviderEvent members forward the inherited Empire and Instigator.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventSystemLostToGroundBattle : EventOnColonizedStarSystem, IScoreProviderEvent, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
	/// <summary>
	/// Key of the definition yielded once per loss.
	/// </summary>
	private static readonly StaticString ReadOnlyPopulationEventDefinitionName = "PopulationPoliticalEventSystemLostToGroundBattle";

	/// <summary>
	/// Key of the definition repeated once per planetTypes element.
	/// </summary>
	private static readonly StaticString ReadOnlyPopulationEventPerPlanetDefinitionName = "PopulationPoliticalEventPlanetLostToGroundBattle";

	public EventSystemLostToGroundBattle(Empire empire, ColonizedStarSystem colonizedStarSystem, Empire otherEmpire) : base(empire, otherEmpire, colonizedStarSystem)
	{
		// The raising context's third argument is the losing empire rather than the system, unlike
		// EventSystemGainedFromGroundBattle, which passes the system.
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
			bool result = eventDatabase.TryGetValue(EventSystemLostToGroundBattle.ReadOnlyPopulationEventDefinitionName, out eventDefinition);
			Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", new object[]
			{
				EventSystemLostToGroundBattle.ReadOnlyPopulationEventDefinitionName
			});
			yield return eventDefinition;
			result = eventDatabase.TryGetValue(EventSystemLostToGroundBattle.ReadOnlyPopulationEventPerPlanetDefinitionName, out eventDefinition);
			Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", new object[]
			{
				EventSystemLostToGroundBattle.ReadOnlyPopulationEventPerPlanetDefinitionName
			});
			int i = 0;
			// The count is re-read each pass. Three planetTypes entries give four yields: the
			// system definition, then the same planet definition three times.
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
            return ScoreProviderEvent.SystemLostToGroundBattle;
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
