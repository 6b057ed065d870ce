/*
 * Groups several alternative sub-effects under one Name and selects one of them at run time
 * through a ContextualDiplomaticTermDynamicEffectContext. The context's EffectIndex chooses the
 * sub-effect and its Parameter holds the value that sub-effect was given.
 * FillAvailableDynamicContexts lists every possible index and parameter pair. The description,
 * apply and validity methods look up the exchange's chosen context by this effect's Name and pass
 * the call on to the selected sub-effect. The empire that holds the choice always acts as sender
 * and the other empire as receiver.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;

public class ContextualDiplomaticTermDynamicEffect : ContextualDiplomaticTermEffect
{
	/// <summary>
	/// Acts as the key that links this effect to its chosen context in an exchange and in the
	/// context dictionaries.
	/// </summary>
	[XmlIgnore]
	public StaticString Name { get; private set; }

	[XmlAttribute(AttributeName = "Name")]
	public string XmlSerializableName
	{
		get
		{
			return this.Name;
		}
		set
		{
			this.Name = value;
		}
	}

	[XmlElement(ElementName = "Effect_DiplomaticEffect", Type = typeof(ContextualDiplomaticTermEffect_ApplyDiplomaticPressureEffect))]
	[XmlElement(ElementName = "Effect_DiplomaticTerm", Type = typeof(ContextualDiplomaticTermDynamicEffect_DiplomaticTerm))]
	[XmlElement(ElementName = "Effect_DiplomaticTribute", Type = typeof(ContextualDiplomaticTermDynamicEffect_DiplomaticTribute))]
	[XmlElement(ElementName = "Effect_HeroLock", Type = typeof(ContextualDiplomaticTermDynamicEffect_HeroLock))]
	[XmlElement(ElementName = "Effect_MinorFactionTransfer", Type = typeof(ContextualDiplomaticTermDynamicEffect_MinorFactionTransfer))]
	[XmlElement(ElementName = "Effect_PopulationMigration", Type = typeof(ContextualDiplomaticTermDynamicEffect_PopulationMigration))]
	[XmlElement(ElementName = "Effect_TemporaryEffect", Type = typeof(ContextualDiplomaticTermEffect_ApplyTemporaryEffect))]
	public ContextualDiplomaticTermSubDynamicEffect[] Effects { get; set; }

	[XmlAttribute(AttributeName = "ApplicationMethod")]
	public DiplomaticTerm.ApplicationMethod ApplicationMethod { get; set; }

	/// <summary>
	/// Rejects an index outside Effects before indexing it. It then asks the selected sub-effect
	/// whether the stored parameter still holds for this sender and receiver.
	/// </summary>
	public bool CheckContext(Empire firstEmpire, Empire secondEmpire, bool firstEmpireHasChoice, ContextualDiplomaticTermDynamicEffectContext context)
	{
		if (context.EffectIndex < 0 || context.EffectIndex >= this.Effects.Length)
		{
			return false;
		}
		Empire sender = firstEmpireHasChoice ? firstEmpire : secondEmpire;
		Empire receiver = firstEmpireHasChoice ? secondEmpire : firstEmpire;
		ContextualDiplomaticTermSubDynamicEffect contextualDiplomaticTermSubDynamicEffect = this.Effects[context.EffectIndex];
		Game.AssertNotNull(contextualDiplomaticTermSubDynamicEffect);

		return contextualDiplomaticTermSubDynamicEffect.CheckParameter(sender, receiver, context.Parameter);
	}

	public void FillAvailableDynamicContexts(Empire firstEmpire, Empire secondEmpire, bool firstEmpireHasChoice, List<ContextualDiplomaticTermDynamicEffectContext> availableContexts)
	{
		Empire sender = firstEmpireHasChoice ? firstEmpire : secondEmpire;
		Empire receiver = firstEmpireHasChoice ? secondEmpire : firstEmpire;

		List<object> tempParams = new List<object>();
		// Each sub-effect lists its parameters into a reused list, and each parameter becomes one
		// context tagged with the sub-effect's index. Example: if sub-effect 0 gives three
		// parameters and sub-effect 1 gives none, three contexts are added, all with index 0.
		for (int i = 0; i < this.Effects.Length; i++)
		{
			tempParams.Clear();
			Effects[i].FillAvailableParameters(firstEmpire, sender, receiver, tempParams);

			for (int j = 0; j < tempParams.Count; j++)
				availableContexts.Add(new ContextualDiplomaticTermDynamicEffectContext(this.Name, i, tempParams[j], firstEmpireHasChoice));
		}
	}

	public override void FillEffectDescriptions(ContextualDiplomaticExchange exchange, ContextualDiplomaticTermChoice choice, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, List<string> effectDescriptions)
	{
		ContextualDiplomaticTermDynamicEffectContext dynamicEffectContext;
		// If the exchange has no context for this effect's name, the effect contributes no
		// description.
		if (!exchange.TryGetDynamicEffectContext(this.Name, out dynamicEffectContext))
		{
			return;
		}

		Game.Assert(dynamicEffectContext.EffectIndex >= 0 && dynamicEffectContext.EffectIndex < this.Effects.Length, "Invalid index");
		ContextualDiplomaticTermSubDynamicEffect contextualDiplomaticTermSubDynamicEffect = this.Effects[dynamicEffectContext.EffectIndex];
		contextualDiplomaticTermSubDynamicEffect.FillEffectDescriptions(empireWithChoice, otherEmpire, context, dynamicEffectContext.Parameter, effectDescriptions);
	}

	public override void ApplyEffect(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context)
	{
		ContextualDiplomaticTermDynamicEffectContext dynamicEffectContext;
		// If the exchange has no context under this name, nothing is applied. Otherwise the
		// selected sub-effect also receives the exchange's first empire.
		if (!exchange.TryGetDynamicEffectContext(this.Name, out dynamicEffectContext))
		{
			return;
		}
		Game.Assert(dynamicEffectContext.EffectIndex >= 0 && dynamicEffectContext.EffectIndex < this.Effects.Length, "Invalid index");
		ContextualDiplomaticTermSubDynamicEffect contextualDiplomaticTermSubDynamicEffect = this.Effects[dynamicEffectContext.EffectIndex];
		contextualDiplomaticTermSubDynamicEffect.ApplyEffect(exchange.FirstEmpire, empireWithChoice, otherEmpire, context, dynamicEffectContext.Parameter);
	}

	public override void PostDeserialization(ContextualDiplomaticTermDefinition definition)
	{
		base.PostDeserialization(definition);
		// A missing Effects array is only logged and stays null.
		if (this.Effects == null)
		{
			Data.LogError("{0} {1} has a {2} with no effects.", new object[]
			{
				definition.GetType(),
				definition.Name,
				base.GetType()
			});
		}
	}
	public override bool IsValid(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, List<FailureInfo> failureInfos)
	{
		// The base check must pass first. With no chosen context the effect counts as valid, and
		// otherwise the selected sub-effect decides.
		if (base.IsValid(exchange, empireWithChoice, otherEmpire, context, failureInfos))
		{
			ContextualDiplomaticTermDynamicEffectContext dynamicEffectContext;
			if (!exchange.TryGetDynamicEffectContext(this.Name, out dynamicEffectContext))
			{
				return true;
			}
			Game.Assert(dynamicEffectContext.EffectIndex >= 0 && dynamicEffectContext.EffectIndex < this.Effects.Length, "Invalid index");
			ContextualDiplomaticTermSubDynamicEffect contextualDiplomaticTermSubDynamicEffect = this.Effects[dynamicEffectContext.EffectIndex];
			return contextualDiplomaticTermSubDynamicEffect.IsValid(exchange, empireWithChoice, otherEmpire, context, failureInfos, dynamicEffectContext.Parameter);
		}
		else
		{
			return false;
		}
	}
}
