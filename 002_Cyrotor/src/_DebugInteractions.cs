/*
 * For every senator in an empire's senate, logs the first cost of each senator interaction
 * definition, evaluated for that senator, and marks the interactions whose prerequisites fail.
 */
using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public static class _DebugInteractions
{
	private static InterpreterContext interactionCostInterpretercontext;

	public static void PrintInteractionCosts(Empire empire)
	{
		IDatabase<SenatorInteractionDefinition> database = Databases.GetDatabase<SenatorInteractionDefinition>(false);
		DepartmentOfDomesticAffairs departmentOfDomesticAffairs = empire.GetAgency<DepartmentOfDomesticAffairs>();
		Senate senate = departmentOfDomesticAffairs.Senate;
		foreach (Senator senator in senate.Senators)
		{
			// A new context per senator makes the name "Senator" resolve to the current senator
			// when each cost formula is evaluated.
			_DebugInteractions.interactionCostInterpretercontext = new InterpreterContext();
            _DebugInteractions.interactionCostInterpretercontext.Register("Senator", senator.SimulationObject);
			foreach (SenatorInteractionDefinition interaction in database.GetValues())
			{
				bool prerequisitesMet = PrerequisiteHelper.CheckPrerequisites(senator, interaction);
				float visibleCostValue = interaction.Costs[0].GetValue(_DebugInteractions.interactionCostInterpretercontext);
                // Only Costs[0] is read. A failed prerequisite only adds a marker at the start of
                // the line, and the cost is logged either way.
                Diagnostics.Log("[Interaction][Cost] {4} '{1}' costs {2} {3} for senator '{0}'.", new object[]
				{
					senator.GUID,
					interaction.Name,
					visibleCostValue,
					interaction.Costs[0].ResourceName,
					prerequisitesMet ? string.Empty : "<PrerequisiteFailure>"
				});
			}
		}
	}
}
