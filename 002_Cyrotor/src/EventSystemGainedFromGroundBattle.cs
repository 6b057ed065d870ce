/*
 * Ground battle victory event for a whole colonized system that feeds both scoring and population
 * reactions. The constructor passes the system's node to EventGroundBattleWon and builds a raising
 * context from the winner, the loser and the system. Its definitions are one system-wide entry
 * followed by a per-planet entry repeated once for each planet. Both are looked up lazily each
 * time the sequence is enumerated. The explicit IScoreProviderEvent members forward the inherited
 * Empire and Instigator.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventSystemGainedFromGroundBattle : EventGroundBattleWon, IScoreProviderEvent, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
	/// <summary>
	/// Key of the definition yielded once per capture.
	/// </summary>
	private static readonly StaticString ReadOnlyPopulationEventDefinitionName = "PopulationPoliticalEventSystemGainedFromGroundBattle";

	/// <summary>
	/// Key of the definition yielded once per planet of the captured system.
	/// </summary>
	private static readonly StaticString ReadOnlyPopulationEventPerPlanetDefinitionName = "PopulationPoliticalEventPlanetGainedFromGroundBattle";

	/// <summary>
	/// colonizedStarSystem.Node is read in the base call, so a null system throws before the body
	/// runs.
	/// </summary>
	public EventSystemGainedFromGroundBattle(Empire empire, ColonizedStarSystem colonizedStarSystem, Empire otherEmpire) : base(empire, colonizedStarSystem.Node, otherEmpire)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
		this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, otherEmpire, colonizedStarSystem);
	}

	public ColonizedStarSystem ColonizedStarSystem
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
			bool result = eventDatabase.TryGetValue(EventSystemGainedFromGroundBattle.ReadOnlyPopulationEventDefinitionName, out eventDefinition);
			Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", new object[]
			{
				EventSystemGainedFromGroundBattle.ReadOnlyPopulationEventDefinitionName
			});
			yield return eventDefinition;
			// The same local is reused, so every later yield returns this per-planet definition.
			result = eventDatabase.TryGetValue(EventSystemGainedFromGroundBattle.ReadOnlyPopulationEventPerPlanetDefinitionName, out eventDefinition);
			Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", new object[]
			{
				EventSystemGainedFromGroundBattle.ReadOnlyPopulationEventPerPlanetDefinitionName
			});
			int i = 0;
			// The planet count is re-read on every pass. For a system with 3 planets the sequence
			// is the system definition followed by the same planet definition 3 times, 4 items in
			// all.
			while (i < this.StarSystemNode.Planets.Count)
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
            return ScoreProviderEvent.SystemGainedFromGroundBattle;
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
