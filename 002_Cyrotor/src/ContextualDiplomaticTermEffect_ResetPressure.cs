/*
 * Resets diplomatic pressure in both directions: first the choosing empire's toward the other,
 * then the other's toward the choosing empire.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;

public class ContextualDiplomaticTermEffect_ResetPressure : ContextualDiplomaticTermEffect
{
	public override void FillEffectDescriptions(ContextualDiplomaticExchange exchange, ContextualDiplomaticTermChoice choice, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, List<string> effectDescriptions)
	{
		effectDescriptions.Add(this.effectDescription);
	}

	public override void ApplyEffect(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context)
	{
		DepartmentOfForeignAffairs foreignAffairs = empireWithChoice.GetAgency<DepartmentOfForeignAffairs>();
		Game.AssertNotNull(foreignAffairs);
		// Each side's value lives in its own foreign affairs agency, so both agencies must be
		// reset to clear the pair.
		foreignAffairs.ResetDiplomaticPressureValueTowardEmpire(otherEmpire);

		DepartmentOfForeignAffairs otherForeignAffairs = otherEmpire.GetAgency<DepartmentOfForeignAffairs>();
		Game.AssertNotNull(otherForeignAffairs);
		otherForeignAffairs.ResetDiplomaticPressureValueTowardEmpire(empireWithChoice);
	}

	private StaticString effectDescription = "%ContextualDiplomacyResetPressureEffectTitle";
}
