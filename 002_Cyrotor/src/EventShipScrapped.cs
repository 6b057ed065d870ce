/*
 * Ship-scrapped event that feeds both scoring and population reactions. Its raising context uses
 * the empire in all three roles. The population definition comes from one fixed name, looked up
 * lazily each time the sequence is enumerated. The explicit IScoreProviderEvent members forward
 * the inherited Empire and Instigator.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventShipScrapped : EventOnShip, IScoreProviderEvent, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
	/// <summary>
	/// Fixed key into the PopulationEventDefinition database; the database entry and this string
	/// must match.
	/// </summary>
	private static readonly StaticString ReadOnlyPopulationEventDefinitionName = "PopulationPoliticalEventShipScrapped";

	public EventShipScrapped(Empire empire, Ship ship) : base(empire, ship)
	{
		this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, empire);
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
			// The lookup result is checked with Game.Assert instead of an early exit, so the
			// sequence has no empty branch here.
			bool result = eventDatabase.TryGetValue(EventShipScrapped.ReadOnlyPopulationEventDefinitionName, out eventDefinition);
			Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", new object[]
			{
				EventShipScrapped.ReadOnlyPopulationEventDefinitionName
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
            return ScoreProviderEvent.ShipScrapped;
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
