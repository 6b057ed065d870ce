/*
 * Raised on a star system node for an empire, and it also supplies population events. The raising
 * context uses the same empire for all three of its roles. The definitions sequence yields the
 * single population event definition named by ReadOnlyPopulationEventName.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Collections.Generic;

public class EventAcademyColonized : EventOnStarSystemNode, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
	public EventAcademyColonized(Empire empire, StarSystemNode starSystemNode) : base(empire, starSystemNode)
	{
		this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, empire);
	}

	public PopulationEventRaisingContext PopulationEventRaisingContext { get; private set; }

	public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
	{
		get
		{
			IDatabase<PopulationEventDefinition> database = Databases.GetDatabase<PopulationEventDefinition>(false);
			PopulationEventDefinition populationEventDefinition = null;
			// If the database lacks that definition, a warning is logged and the sequence comes
			// out empty rather than holding a null. Because this is an iterator, the lookup runs
			// again on every enumeration.
			if (!database.TryGetValue(EventAcademyColonized.ReadOnlyPopulationEventName, out populationEventDefinition))
			{
				Cyrotor.Diagnostics.LogWarning(Cyrotor.Diagnostics.Flags.Event, "Could not find element '{0}' in database.", new object[]
				{
					EventAcademyColonized.ReadOnlyPopulationEventName
				});
				yield break;
			}
			yield return populationEventDefinition;
			yield break;
		}
	}

	private static readonly StaticString ReadOnlyPopulationEventName = "PopulationPoliticalEventAcademyColonized";
}
