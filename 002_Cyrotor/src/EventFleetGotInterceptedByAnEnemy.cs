/*
 * Event for a fleet intercepted by an enemy guard action, used both for scoring and for raising
 * one fixed population event. Fleets and GameNode are not stored: they are read from the
 * GuardEmpireLocalAction on every access, so they follow the action's current state. The
 * population definition is looked up lazily, again on each enumeration of
 * PopulationEventDefinitions, and the raising context repeats the empire in all three slots.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;


public class EventFleetGotInterceptedByAnEnemy : EventOnFleet, IPopulationEventProvider, IScoreProviderEvent, IPopulationEventDefinitionProvider
{
	#region Static Fields
	private static readonly StaticString ReadOnlyPopulationEventDefinitionName = "PopulationPoliticalEventFleetGotInterceptedByAnEnemy";
	#endregion

	#region Constructors and Destructor

	public EventFleetGotInterceptedByAnEnemy(Empire empire, Fleet fleet, GuardEmpireLocalAction action)
		: base(empire, fleet)
	{
		this.Action = action;
		this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, empire);
	}
	#endregion

	#region Public Properties

	public GuardEmpireLocalAction Action { get; private set; }

	/// <summary>
	/// Forwards to Action.Fleets, so reading this with a null action throws NullReferenceException.
	/// </summary>
	public System.Collections.Generic.IEnumerable<Fleet> Fleets
	{
		get
		{
			return this.Action.Fleets;
		}
	}

	/// <summary>
	/// Replaces the base node with the action's node, whatever node the base itself may hold.
	/// </summary>
	public override GameNode GameNode
	{
		get
		{
			return this.Action.GameNode;
		}
	}
	#endregion

	#region IScoreProviderEvent Members

	public StaticString ScoreProviderReferenceName
	{
		get
		{
			return ScoreProviderEvent.FleetGotInterceptedByAnEnemy;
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
			// An absent name makes Game.Assert report it; the one element is yielded after that
			// check.
			bool result = eventDatabase.TryGetValue(EventFleetGotInterceptedByAnEnemy.ReadOnlyPopulationEventDefinitionName, out eventDefinition);
			Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", new object[] { EventFleetGotInterceptedByAnEnemy.ReadOnlyPopulationEventDefinitionName });
			yield return eventDefinition;
		}
	}
	#endregion
}
