/*
 * Empire event for a diplomatic ability gained toward another empire. It keeps the ability
 * definition and the other empire. Population consumers get at most one definition, whose name is
 * derived from the ability's name. The other empire is passed as the second context argument, in
 * the slot where the construction events pass the instigator.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventDiplomaticAbilityGained : EmpireEvent, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
	public PopulationEventRaisingContext PopulationEventRaisingContext { get; private set; }

	public Empire EmpireWithWhichTheAbilitychanged { get; private set; }

	public DiplomaticAbilityDefinition DiplomaticAbilityDefinition { get; private set; }

	public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
	{
		get
		{
			// The name is built by appending the ability name to a fixed prefix. For example, an
			// ability named X maps to PopulationPoliticalEventDiplomaticAbilityX.
			StaticString populationEventName = "PopulationPoliticalEventDiplomaticAbility" + DiplomaticAbilityDefinition.Name;
			IDatabase<PopulationEventDefinition> database = Databases.GetDatabase<PopulationEventDefinition>();
			PopulationEventDefinition definition = null;
			// Unlike the other events, a missing definition is not asserted; the sequence is
			// simply empty, so an ability without a population event is treated as normal.
			if (database.TryGetValue(populationEventName, out definition))
			{
				yield return definition;
			}
		}
	}

	public EventDiplomaticAbilityGained(Empire empire, Empire empireWithWhichTheAbilitychanged, DiplomaticAbilityDefinition diplomaticAbilityDefinition)
		: base(empire)
	{
		EmpireWithWhichTheAbilitychanged = empireWithWhichTheAbilitychanged;
		DiplomaticAbilityDefinition = diplomaticAbilityDefinition;
		PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empireWithWhichTheAbilitychanged, empire);
	}
}
