/*
 * Clears the other empire's recorded turn of its last fleet attack, its last neighbour
 * colonization, or both, toward the choosing empire, as two XML flags select. It adds no
 * description.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

public class ContextualDiplomaticTermEffect_ResetEmpireHistory : ContextualDiplomaticTermEffect
{
	[DefaultValue(false)]
	[XmlAttribute]
	public bool ResetAttack
	{
		get;
		set;
	}

	[DefaultValue(false)]
	[XmlAttribute]
	public bool ResetColonization
	{
		get;
		set;
	}

	public override void FillEffectDescriptions(ContextualDiplomaticExchange exchange, ContextualDiplomaticTermChoice choice, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, List<string> effectDescriptions)
	{
	}

	public override void ApplyEffect(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context)
	{
		IContextualDiplomacyService contextualDiplomacyService = Services.GetService<IContextualDiplomacyService>();
		Game.AssertNotNull(contextualDiplomacyService);
		// In both calls the other empire comes first and the choosing empire second.
		if (ResetAttack)
		{
			contextualDiplomacyService.ResetTurnOfLastFleetAttack(otherEmpire, empireWithChoice);
		}
		if (ResetColonization)
		{
			contextualDiplomacyService.ResetTurnOfLastNeighbourColonization(otherEmpire, empireWithChoice);
		}
	}

	/// <summary>
	/// Runs after loading. A definition with both flags false is logged as an error because
	/// ApplyEffect would then change nothing.
	/// </summary>
	public override void PostDeserialization(ContextualDiplomaticTermDefinition definition)
	{
		base.PostDeserialization(definition);
		if (!ResetAttack && !ResetColonization)
		{
			Data.LogError("{0} {1} has a {2} with no effects.", new object[] {
				definition.GetType(),
				definition.Name,
				base.GetType()
			});
		}
	}
}
