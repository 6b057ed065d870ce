/*
 * Empire event for an executed diplomatic action, carrying a score key and a list of population
 * event names. One constructor takes the names as strings; the other converts XML named references
 * into the same string array. The getter resolves each name in order when the sequence is
 * enumerated. The raising context uses the empire for every argument.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Xml;

public class EventDiplomaticActionExecuted : EmpireEvent, IScoreProviderEvent, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
	public string[] PopulationEventReferences { get; private set; }

	public StaticString ScoreProviderReferenceName { get; private set; }

	public PopulationEventRaisingContext PopulationEventRaisingContext { get; private set; }

	public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
	{
		get
		{
			// A null or empty array gives an empty sequence. The XML constructor leaves the array
			// null when it receives null.
			if (PopulationEventReferences == null || PopulationEventReferences.Length == 0)
			{
				yield break;
			}
			IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>();
			PopulationEventDefinition eventDefinition = null;
			int index = 0;
			// Each name yields exactly one element, in array order, so a repeated name gives a
			// repeated definition. A failed lookup is asserted but still yields.
			while (index < PopulationEventReferences.Length)
			{
				bool result = eventDatabase.TryGetValue(PopulationEventReferences[index], out eventDefinition);
				Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", PopulationEventReferences[index]);
				yield return eventDefinition;
				index++;
			}
		}
	}

	Cyrotor.Unity.Game.Empire IScoreProviderEvent.Empire => base.Empire;

	Cyrotor.Unity.Game.Empire IScoreProviderEvent.Instigator => base.Instigator;

	public EventDiplomaticActionExecuted(Empire empire, string[] populationEventReferences, string scoreProviderEventReference)
		: base(empire)
	{
		PopulationEventReferences = populationEventReferences;
		ScoreProviderReferenceName = scoreProviderEventReference;
		PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, empire);
	}

	public EventDiplomaticActionExecuted(Empire empire, XmlNamedReference[] populationEventReferences, string scoreProviderEventReference)
		: base(empire)
	{
		if (populationEventReferences != null)
		{
			// Only each reference's Name is copied into the new array. Example: two references
			// named A and B give the array ["A", "B"].
			PopulationEventReferences = new string[populationEventReferences.Length];
			for (int i = 0; i < populationEventReferences.Length; i++)
			{
				PopulationEventReferences[i] = populationEventReferences[i].Name;
			}
		}
		ScoreProviderReferenceName = scoreProviderEventReference;
		PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, empire);
	}
}
