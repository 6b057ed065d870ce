/*
 * Starts the population event modifiers of a population event definition on the senate's empire,
 * looked up by PopulationEventDefinitionName. The definition is resolved on the first Execute and
 * cached on this action instance, so later name changes are ignored.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Xml.Serialization;

public class GovernmentAction_TriggerPoliticalPopulationEvent : GovernmentAction
{
	private PopulationEventDefinition politicalEventDefinition;

	[XmlAttribute("Name")]
	public string PopulationEventDefinitionName { get; set; }

	public override void Execute(Senate senate, ActiveGovernment activeGovernment)
	{
		if (senate == null)
		{
			throw new ArgumentNullException("senate");
		}
		if (politicalEventDefinition == null)
		{
			IDatabase<PopulationEventDefinition> database = Databases.GetDatabase<PopulationEventDefinition>(false);
			politicalEventDefinition = database.GetValue(PopulationEventDefinitionName);
		}
		// The senate's empire fills all three roles of the raising context.
		PopulationEventRaisingContext raisingContext = new PopulationEventRaisingContext(senate.Empire, senate.Empire, senate.Empire);
		var modifiers = politicalEventDefinition.CreatePopulationEventModifiers(raisingContext);
		DepartmentOfDomesticAffairs departmentOfDomesticAffairs = senate.Empire.GetAgency<DepartmentOfDomesticAffairs>();
		departmentOfDomesticAffairs.StartPopulationEventModifiers(modifiers);
	}
}
