/*
 * Fleet event that feeds two systems: scoring, through the
 * ScoreProviderEvent.FleetGotAttackedByAnEnemy key, and population events, through one fixed
 * definition name. PopulationEventDefinitions is an iterator, so its database lookup runs each
 * time a caller enumerates it, not when the event is built.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;


public class EventFleetGotAttackedByAnEnemy : EventOnFleet, IScoreProviderEvent, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
	#region Static Fields
	private static readonly StaticString ReadOnlyPopulationEventDefinitionName = "PopulationPoliticalEventFleetGotAttackedByAnEnemy";
	#endregion

	#region Constructors and Destructor

	public EventFleetGotAttackedByAnEnemy(Empire empire, Fleet fleet)
		: base(empire, fleet)
	{
		// The same empire fills all three context arguments.
		this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, empire);
	}
	#endregion

	#region IScoreProviderEvent Members

	public StaticString ScoreProviderReferenceName
	{
		get
		{
			return ScoreProviderEvent.FleetGotAttackedByAnEnemy;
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
	#endregion

	#region IPopulationEventProvider Members

	public PopulationEventRaisingContext PopulationEventRaisingContext { get; private set; }

	#endregion

	#region IPopulationEventDefinitionProvider Members

	public System.Collections.Generic.IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
	{
		get
		{
			IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
			PopulationEventDefinition eventDefinition = null;
			// If the name is absent, Game.Assert reports it with the name in the message; the
			// single element is yielded only after that check.
			bool result = eventDatabase.TryGetValue(EventFleetGotAttackedByAnEnemy.ReadOnlyPopulationEventDefinitionName, out eventDefinition);
			Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", new object[] { EventFleetGotAttackedByAnEnemy.ReadOnlyPopulationEventDefinitionName });
			yield return eventDefinition;
		}
	}
	#endregion
}
