/*
 * Siege event on a colonized system that feeds the population system. The instigator goes to the
 * base inside a one-element parameter array and also into the raising context with the empire and
 * system. The population definition comes from one fixed name.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventSystemBesieged : EmpireEvent, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
	private static readonly StaticString ReadOnlyPopulationEventName = "PopulationPoliticalEventSystemBesieged";

	/// <summary>
	/// The instigator is the only element of the base parameter array, so the base receives exactly
	/// one extra argument.
	/// </summary>
	public EventSystemBesieged(Empire empire, Empire instigator, ColonizedStarSystem colonizedStarSystem) : base(empire, new object[]
	{
		instigator
	})
	{
		this.ColonizedStarSystem = colonizedStarSystem;
		this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, instigator, colonizedStarSystem);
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
			IDatabase<PopulationEventDefinition> database = Databases.GetDatabase<PopulationEventDefinition>(false);
			PopulationEventDefinition definition = null;
			// A missing entry logs a warning and yields an empty sequence; nothing is yielded as
			// null.
			if (!database.TryGetValue(EventSystemBesieged.ReadOnlyPopulationEventName, out definition))
			{
				Diagnostics.LogWarning("Could not find element '{0}' in database.", new object[]
				{
					EventSystemBesieged.ReadOnlyPopulationEventName
				});
				yield break;
			}
			yield return definition;
			yield break;
		}
	}
}
