/*
 * Colonized-star-system event that also feeds score and population consumers. Score uses a fixed
 * key. Population consumers get one definition found by a constant name, raised with the star
 * system as context. Level is read from the system whenever it is asked for.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventColonizedStarSystemLevelChanged : EventOnColonizedStarSystem, IPopulationEventProvider, IScoreProviderEvent, IPopulationEventDefinitionProvider
{
	private static readonly StaticString ReadOnlyPopulationEventDefinitionName = "PopulationPoliticalEventSystemLevelUp";

	/// <summary>
	/// The level passed to the constructor is not stored. Level therefore reports the system's
	/// level at read time, which can differ from the argument if the system changes later.
	/// </summary>
	public int Level => ColonizedStarSystem.Level;

	public StaticString ScoreProviderReferenceName => ScoreProviderEvent.SystemLeveledUp;

	Cyrotor.Unity.Game.Empire IScoreProviderEvent.Empire => base.Empire;

	Cyrotor.Unity.Game.Empire IScoreProviderEvent.Instigator => base.Instigator;

	public PopulationEventRaisingContext PopulationEventRaisingContext { get; private set; }

	public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
	{
		get
		{
			IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>();
			PopulationEventDefinition eventDefinition = null;
			bool result = eventDatabase.TryGetValue(ReadOnlyPopulationEventDefinitionName, out eventDefinition);
			// On a failed lookup the assert reports the name; if execution continues, one element
			// is still yielded.
			Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", ReadOnlyPopulationEventDefinitionName);
			yield return eventDefinition;
		}
	}

	public EventColonizedStarSystemLevelChanged(Empire empire, ColonizedStarSystem colonizedStarSystem, int level)
		: base(empire, colonizedStarSystem)
	{
		// The empire fills the first two arguments and the star system is the third, unlike the
		// battle events, which pass the empire three times.
		PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, colonizedStarSystem);
	}
}
