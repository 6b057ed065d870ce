/*
 * Event for a scrapped star system improvement that feeds scoring and population reactions. The
 * constructor derives the raising context from the improvement's context. The population
 * definition is one fixed name, looked up lazily on enumeration. The explicit IScoreProviderEvent
 * members forward the inherited Empire and Instigator.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventStarSystemImprovementScrapped : EmpireEvent, IScoreProviderEvent, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
	/// <summary>
	/// Fixed database key; it must match the PopulationEventDefinition entry name exactly.
	/// </summary>
	private static readonly StaticString ReadOnlyPopulationEventDefinitionName = "PopulationPoliticalEventImprovementScrapped";

	public EventStarSystemImprovementScrapped(Empire empire, StarSystemImprovement improvement) : base(empire)
	{
		// The improvement is dereferenced here, so a null improvement throws before anything is
		// stored. A context that is not a ColonizedStarSystem reaches the raising context as null
		// because of the as cast.
		this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, improvement.Context as ColonizedStarSystem);
		this.Improvement = improvement;
	}

	public StarSystemImprovement Improvement
	{
		get;
		private set;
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
			// The database is fetched and searched on every enumeration, so repeated enumeration
			// repeats the lookup.
			bool result = eventDatabase.TryGetValue(EventStarSystemImprovementScrapped.ReadOnlyPopulationEventDefinitionName, out eventDefinition);
			Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", new object[]
			{
				EventStarSystemImprovementScrapped.ReadOnlyPopulationEventDefinitionName
			});
			yield return eventDefinition;
			yield break;
		}
	}

    public StaticString ScoreProviderReferenceName
    {
        get
        {
            // Static reference name from ScoreProviderEvent that identifies this event to the
            // score system.
            return ScoreProviderEvent.ImprovementScrapped;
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
