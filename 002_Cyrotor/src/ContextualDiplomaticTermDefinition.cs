/*
 * Defines a diplomatic term that is loaded from XML and offered between two empires, along with
 * its choices and its rules for when it applies. Once the term is deserialized,
 * PostDeserialization checks it and replaces null arrays with empty ones, and the other methods
 * rely on that. FillAvailableContexts decides which game entities the term can be offered on. The
 * dynamic-context methods walk every choice and recurse into any follow-up term that a choice
 * produces. Each step of that recursion swaps which empire holds the choice, so the two sides take
 * turns down a chain of terms.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class ContextualDiplomaticTermDefinition : DatatableElement, IPrerequisiteProvider, IMetaPrerequisiteProvider
{
	public static readonly StaticString OtherEmpireContextName = "OtherEmpire";

	/// <summary>
	/// Sets the default to Both so that it matches the DefaultValue attribute. When the XML has no
	/// CancelOnWarDeclaration attribute, the value stays Both.
	/// </summary>
	public ContextualDiplomaticTermDefinition()
	{
		this.CancelOnWarDeclaration = ContextualDiplomaticTermDefinition.WarDeclarationType.Both;
	}

	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	[XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
	public Prerequisite[] XmlSerializablePrerequisites { get; set; }

	[XmlIgnore]
	public virtual Prerequisite[] Prerequisites
	{
		get
		{
			return this.XmlSerializablePrerequisites;
		}
	}

	[XmlElement(ElementName = "MetaPrerequisite", Type = typeof(MetaPrerequisite))]
	public MetaPrerequisite[] MetaPrerequisites { get; set; }

	[XmlIgnore]
	public ISimpleDiplomaticPrerequisite[] DiplomaticPrerequisites { get; set; }

	[XmlElement(Type = typeof(SimpleDiplomaticMetaPrerequisite), ElementName = "DiplomaticMetaPrerequisite")]
	[XmlElement(Type = typeof(DiplomaticRelationStatePrerequisite), ElementName = "DiplomaticRelationStatePrerequisite")]
	[XmlElement(Type = typeof(DiplomaticAbilityPrerequisite), ElementName = "DiplomaticAbilityPrerequisite")]
	public object[] XmlSerializableDiplomaticPrerequisiteElements { get { return this.DiplomaticPrerequisites; } set { this.DiplomaticPrerequisites = value?.Cast<ISimpleDiplomaticPrerequisite>().ToArray(); } }

	[XmlIgnore]
	public ContextualDiplomaticTermCondition Condition
	{
		// Only the first serialized condition is used. PostDeserialization logs an error when more
		// than one is present.
		get
		{
			if (this.XmlSerializableConditions != null && this.XmlSerializableConditions.Length > 0)
			{
				return this.XmlSerializableConditions[0];
			}
			return null;
		}
	}

	[XmlElement(Type = typeof(ContextualDiplomaticTermCondition_FleetsInInfluence), ElementName = "Condition_FleetsInInfluence")]
	[XmlElement(Type = typeof(ContextualDiplomaticTermCondition_Pressure), ElementName = "Condition_Pressure")]
	[XmlElement(Type = typeof(ContextualDiplomaticTermCondition_SystemsLeeched), ElementName = "Condition_SystemsLeeched")]
	[XmlElement(Type = typeof(ContextualDiplomaticTermCondition_SystemsRooted), ElementName = "Condition_SystemsRooted")]
	[XmlElement(Type = typeof(ContextualDiplomaticTermCondition_SystemsUnderConversion), ElementName = "Condition_SystemsUnderConversion")]
	[XmlElement(Type = typeof(ContextualDiplomaticTermCondition_TimeBubblesOnSystems), ElementName = "Condition_TimeBubblesOnSystems")]
	[XmlElement(Type = typeof(ContextualDiplomaticTermConditionTimer_FleetsDestroyed), ElementName = "Condition_FleetsDestroyed")]
	[XmlElement(Type = typeof(ContextualDiplomaticTermConditionTimer_NeighboursColonized), ElementName = "Condition_NeighboursColonized")]
	[XmlElement(Type = typeof(ContextualDiplomaticTermConditionTimer_NeighboursExploited), ElementName = "Condition_NeighboursExploited")]
	public ContextualDiplomaticTermCondition[] XmlSerializableConditions { get; set; }

	[XmlElement(ElementName = "Choice")]
	public ContextualDiplomaticTermChoice[] Choices { get; set; }

	[XmlAttribute(AttributeName = "IsSubterm")]
	public bool IsSubterm { get; set; }

	[XmlIgnore]
	public StaticString AutoSelectedProviderDynamicEffect { get; private set; }

	[XmlAttribute(AttributeName = "AutoSelectedProviderDynamicEffect")]
	[DefaultValue(null)]
	public string XmlSerializableAutoSelectedProviderDynamicEffect
	{
		get
		{
			return this.AutoSelectedProviderDynamicEffect;
		}
		set
		{
			this.AutoSelectedProviderDynamicEffect = value;
		}
	}

	[XmlIgnore]
	public StaticString DefaultChoiceName { get; private set; }

	[XmlAttribute(AttributeName = "DefaultChoiceName")]
	[DefaultValue(null)]
	public string XmlSerializableDefaultChoiceName
	{
		get
		{
			return this.DefaultChoiceName;
		}
		set
		{
			this.DefaultChoiceName = value;
		}
	}

	[XmlAttribute(AttributeName = "Cooldown")]
	[DefaultValue(0)]
	public int Cooldown { get; set; }

	[XmlAttribute(AttributeName = "CancelOnWarDeclaration")]
	[DefaultValue(ContextualDiplomaticTermDefinition.WarDeclarationType.Both)]
	public ContextualDiplomaticTermDefinition.WarDeclarationType CancelOnWarDeclaration { get; set; }

	[XmlElement(ElementName = "DiplomaticAbilityWhenActive")]
	public ContextualDiplomaticTermDefinition.DiplomaticAbilityWhenActive[] DiplomaticAbilitiesWhenActive { get; set; }

	public bool RequiresDynamicContexts
	{
		// Searches depth first through each choice's effects and then its follow-up term. It
		// returns true as soon as any level holds a dynamic effect. It relies on Choices and
		// Effects being non-null.
		get
		{
			for (int i = 0; i < this.Choices.Length; i++)
			{
				ContextualDiplomaticTermChoice contextualDiplomaticTermChoice = this.Choices[i];
				for (int j = 0; j < contextualDiplomaticTermChoice.Effects.Length; j++)
					if (contextualDiplomaticTermChoice.Effects[j] is ContextualDiplomaticTermDynamicEffect) return true;
				if (contextualDiplomaticTermChoice.ResultingTermDefinition != null && contextualDiplomaticTermChoice.ResultingTermDefinition.RequiresDynamicContexts) return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Fills availableContexts with the entities the term can be offered on and records failures in
	/// failureInfos. Every early return leaves the list as it was, except a failed condition, which
	/// clears it.
	/// </summary>
	public void FillAvailableContexts(Empire firstEmpire, Empire secondEmpire, PrerequisiteContext prerequisiteContext, List<GameEntityGUID> availableContexts, List<FailureInfo> failureInfos)
	{
		if (firstEmpire.HasBeenEliminated || secondEmpire.HasBeenEliminated)
		{
			return;
		}
		// A subterm is reached only through a parent's choice, so it never produces contexts of
		// its own.
		if (this.IsSubterm)
		{
			return;
		}
		// A failed prerequisite stops the method only when the failures carry the discard flag.
		// Other failures are recorded and the method keeps going.
		if (!PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(prerequisiteContext, this, this, failureInfos, new string[0]) && FailureInfo.ContainsFlag(FailureInfo.DiscardFlag, failureInfos))
		{
			return;
		}
		// Only the first failing diplomatic prerequisite adds its flags, because the loop breaks
		// there.
		for (int i = 0; i < this.DiplomaticPrerequisites.Length; i++)
		{
			if (!this.DiplomaticPrerequisites[i].Check(firstEmpire, secondEmpire))
			{
				FailureInfo.AddFlags(this.DiplomaticPrerequisites[i].Flags, failureInfos, null);
				break;
			}
		}
		if (FailureInfo.ContainsFlag(FailureInfo.DiscardFlag, failureInfos))
		{
			return;
		}
		if (this.Condition != null)
		{
			if (!this.Condition.Check(firstEmpire, secondEmpire, availableContexts))
			{
				availableContexts.Clear();
				return;
			}
		}
		else
		{
			// With no condition, the term is offered once, on GameEntityGUID.Zero rather than on a
			// specific entity.
			availableContexts.Add(GameEntityGUID.Zero);
		}
		bool hasValidContext = false;
		bool keptInvalid = false;
		// Keeps the first invalid entry and removes any further invalid entries until a valid one
		// appears. Example: [inv, inv, valid, inv] becomes [inv, valid, inv]. Removing at j and
		// then decrementing j makes the loop look at the same index again.
		for (int j = 0; j < availableContexts.Count; j++)
		{
			if (availableContexts[j].IsValid)
			{
				hasValidContext = true;
				break;
			}
			if (keptInvalid)
			{
				availableContexts.RemoveAt(j);
				j--;
			}
			else
			{
				keptInvalid = true;
			}
		}
		if (hasValidContext)
		{
			// Once a valid entry exists, only the first invalid entry is removed. Continuing the
			// example, [inv, valid, inv] becomes [valid, inv].
			for (int k = 0; k < availableContexts.Count; k++)
			{
				if (!availableContexts[k].IsValid)
				{
					availableContexts.RemoveAt(k);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Collects every parameter set that the dynamic effects offer, for this term and for all
	/// follow-up terms, into one flat list. The follow-up term is called with firstEmpireActive
	/// negated.
	/// </summary>
	public void FillAvailableDynamicContexts(Empire firstEmpire, Empire secondEmpire, bool firstEmpireActive, List<ContextualDiplomaticTermDynamicEffectContext> availableContexts)
	{
		if (firstEmpire.HasBeenEliminated || secondEmpire.HasBeenEliminated)
		{
			return;
		}
		for (int i = 0; i < this.Choices.Length; i++)
		{
			ContextualDiplomaticTermChoice contextualDiplomaticTermChoice = this.Choices[i];
			for (int j = 0; j < contextualDiplomaticTermChoice.Effects.Length; j++)
			{
				ContextualDiplomaticTermDynamicEffect contextualDiplomaticTermDynamicEffect = contextualDiplomaticTermChoice.Effects[j] as ContextualDiplomaticTermDynamicEffect;
				if (contextualDiplomaticTermDynamicEffect != null)
				{
					contextualDiplomaticTermDynamicEffect.FillAvailableDynamicContexts(firstEmpire, secondEmpire, firstEmpireActive, availableContexts);
				}
			}
			if (contextualDiplomaticTermChoice.ResultingTermDefinition != null)
			{
				contextualDiplomaticTermChoice.ResultingTermDefinition.FillAvailableDynamicContexts(firstEmpire, secondEmpire, !firstEmpireActive, availableContexts);
			}
		}
	}

	/// <summary>
	/// Works like the list overload, but stores a fresh list for each dynamic effect name. If two
	/// effects share a name, the one visited later replaces the earlier entry.
	/// </summary>
	public void FillAvailableDynamicContexts(Empire firstEmpire, Empire secondEmpire, bool firstEmpireActive, Dictionary<StaticString, List<ContextualDiplomaticTermDynamicEffectContext>> availableContextsByEffectName)
	{
		if (firstEmpire.HasBeenEliminated || secondEmpire.HasBeenEliminated)
		{
			return;
		}
		for (int i = 0; i < this.Choices.Length; i++)
		{
			ContextualDiplomaticTermChoice contextualDiplomaticTermChoice = this.Choices[i];
			for (int j = 0; j < contextualDiplomaticTermChoice.Effects.Length; j++)
			{
				ContextualDiplomaticTermDynamicEffect contextualDiplomaticTermDynamicEffect = contextualDiplomaticTermChoice.Effects[j] as ContextualDiplomaticTermDynamicEffect;
				if (contextualDiplomaticTermDynamicEffect != null)
				{
					List<ContextualDiplomaticTermDynamicEffectContext> list = new List<ContextualDiplomaticTermDynamicEffectContext>();
					contextualDiplomaticTermDynamicEffect.FillAvailableDynamicContexts(firstEmpire, secondEmpire, firstEmpireActive, list);
					availableContextsByEffectName[contextualDiplomaticTermDynamicEffect.Name] = list;
				}
			}
			if (contextualDiplomaticTermChoice.ResultingTermDefinition != null)
			{
				contextualDiplomaticTermChoice.ResultingTermDefinition.FillAvailableDynamicContexts(firstEmpire, secondEmpire, !firstEmpireActive, availableContextsByEffectName);
			}
		}
	}

	/// <summary>
	/// Checks whether a chosen context, and optionally the chosen dynamic parameters, still hold
	/// for this term and every follow-up term. It returns false at the first check that fails.
	/// </summary>
	public bool CheckContext(Empire firstEmpire, Empire secondEmpire, bool firstEmpireActive, IGameEntity context, Dictionary<StaticString, ContextualDiplomaticTermDynamicEffectContext> dynamicContexts)
	{
		if (firstEmpire.HasBeenEliminated || secondEmpire.HasBeenEliminated)
		{
			return false;
		}
		// Prerequisites are evaluated against the first empire's simulation object only.
		PrerequisiteContext prerequisiteContext = new PrerequisiteContext(firstEmpire.SimulationObject);
		prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, firstEmpire.SimulationObject);
		if (!PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(prerequisiteContext, this, this, ConstructionFlags.PrerequisiteAsArray))
		{
			return false;
		}
		int i = 0;
		while (i < this.DiplomaticPrerequisites.Length)
		{
			if (!this.DiplomaticPrerequisites[i].Check(firstEmpire, secondEmpire))
			{
				return false;
			}
			i++;
		}
		if (this.Condition != null && !this.Condition.CheckContext(firstEmpire, secondEmpire, context))
		{
			return false;
		}
		for (int j = 0; j < this.Choices.Length; j++)
		{
			ContextualDiplomaticTermChoice contextualDiplomaticTermChoice = this.Choices[j];
			// When dynamic contexts are given, a choice that has dynamic effects needs at least
			// one of them present in the dictionary, and every one that is present must pass.
			// Effects with no entry are skipped as long as another effect matched.
			if (dynamicContexts != null)
			{
				bool hasDynamicEffect = false;
				bool matchedDynamicEffect = false;
				for (int k = 0; k < contextualDiplomaticTermChoice.Effects.Length; k++)
				{
					ContextualDiplomaticTermDynamicEffect contextualDiplomaticTermDynamicEffect = contextualDiplomaticTermChoice.Effects[k] as ContextualDiplomaticTermDynamicEffect;
					if (contextualDiplomaticTermDynamicEffect != null)
					{
						hasDynamicEffect = true;
						ContextualDiplomaticTermDynamicEffectContext effectContext;
						if (dynamicContexts.TryGetValue(contextualDiplomaticTermDynamicEffect.Name, out effectContext))
						{
							if (!contextualDiplomaticTermDynamicEffect.CheckContext(firstEmpire, secondEmpire, firstEmpireActive, effectContext))
							{
								return false;
							}
							matchedDynamicEffect = true;
						}
					}
				}
				if (hasDynamicEffect && !matchedDynamicEffect)
				{
					return false;
				}
			}
			// The follow-up term is checked with the roles swapped, and the same entity context
			// and dictionary are passed down.
			if (contextualDiplomaticTermChoice.ResultingTermDefinition != null && !contextualDiplomaticTermChoice.ResultingTermDefinition.CheckContext(firstEmpire, secondEmpire, !firstEmpireActive, context, dynamicContexts))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Finds a sub-effect by dynamic effect name and index, searching depth first into follow-up
	/// terms. If the name matches but the index is out of range, the search continues rather than
	/// stopping. A negative index returns null at once.
	/// </summary>
	public ContextualDiplomaticTermSubDynamicEffect GetDynamicEffect(StaticString effectName, int effectIndex)
	{
		if (effectIndex < 0)
		{
			return null;
		}
		for (int i = 0; i < this.Choices.Length; i++)
		{
			ContextualDiplomaticTermChoice contextualDiplomaticTermChoice = this.Choices[i];
			for (int j = 0; j < contextualDiplomaticTermChoice.Effects.Length; j++)
			{
				ContextualDiplomaticTermDynamicEffect contextualDiplomaticTermDynamicEffect = contextualDiplomaticTermChoice.Effects[j] as ContextualDiplomaticTermDynamicEffect;
				if (contextualDiplomaticTermDynamicEffect != null)
				{
					if (contextualDiplomaticTermDynamicEffect.Name == effectName && effectIndex < contextualDiplomaticTermDynamicEffect.Effects.Length)
					{
						return contextualDiplomaticTermDynamicEffect.Effects[effectIndex];
					}
				}
			}
			if (contextualDiplomaticTermChoice.ResultingTermDefinition != null)
			{
				ContextualDiplomaticTermSubDynamicEffect dynamicEffect = contextualDiplomaticTermChoice.ResultingTermDefinition.GetDynamicEffect(effectName, effectIndex);
				if (dynamicEffect != null)
				{
					return dynamicEffect;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Does a linear search by name and returns the first match, or null when no choice has that
	/// name.
	/// </summary>
	public ContextualDiplomaticTermChoice GetChoice(StaticString choiceName)
	{
		for (int i = 0; i < this.Choices.Length; i++)
		{
			if (this.Choices[i].Name == choiceName)
			{
				return this.Choices[i];
			}
		}
		return null;
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();

		// Subterms never pass through FillAvailableContexts, so prerequisites or conditions on
		// them are never evaluated. The code only logs a warning about this.
		if (IsSubterm && (Condition != null || Prerequisites != null || MetaPrerequisites != null))
		{
			Data.LogWarning("{0} {1} is a subterm but has prerequisites or conditions. This is useless as it will not be considered in Negociation screen.", new object[]
			{
				base.GetType(),
				this.Name
			});
		}
		if (this.XmlSerializableConditions != null && this.XmlSerializableConditions.Length > 1)
		{
			Data.LogError("{0} {1} has more than one condition.", new object[]
			{
				base.GetType(),
				this.Name
			});
		}
		// Missing choices become an empty array so that the loops elsewhere run zero times. In
		// that case DefaultChoiceName is left as it is.
		if (this.Choices == null)
		{
			this.Choices = new ContextualDiplomaticTermChoice[0];
		}
		else
		{
			Data.Assert(this.Choices.Length > 0, "No choices in ContextualDiplomaticTermDefinition, that's weird", new object[0]);
			for (int i = 0; i < this.Choices.Length; i++)
			{
				this.Choices[i].PostDeserialization(this);
			}
			if (StaticString.IsNullOrEmpty(this.DefaultChoiceName))
			{
				// Without an explicit default, the last choice becomes the default.
				this.DefaultChoiceName = this.Choices[this.Choices.Length - 1].Name;
			}
			else
			{
				bool defaultChoiceFound = false;
				for (int j = 0; j < this.Choices.Length; j++)
				{
					if (this.Choices[j].Name == this.DefaultChoiceName)
					{
						defaultChoiceFound = true;
						break;
					}
				}
				if (!defaultChoiceFound)
				{
					Data.LogError("{0} {1}'s default choice is not amongst its choices...", new object[]
					{
						base.GetType(),
						this.Name
					});
				}
			}
			// Logs an error when every choice has non-null Costs. When at least one choice has
			// null Costs, nothing is logged.
			bool allChoicesHaveCosts = true;
			for (int k = 0; k < this.Choices.Length; k++)
			{
				if (this.Choices[k].Costs == null)
				{
					allChoicesHaveCosts = false;
					break;
				}
			}
			if (allChoicesHaveCosts)
			{
				Data.LogError("{0} {1} has only choices with costs. This may result in a stuck situation.", new object[]
				{
					base.GetType(),
					this.Name
				});
			}
		}
		// Normalises the remaining optional arrays to empty ones, so that callers can index them
		// without null checks.
		if (this.DiplomaticPrerequisites == null)
		{
			this.DiplomaticPrerequisites = new ISimpleDiplomaticPrerequisite[0];
		}
		if (this.DiplomaticAbilitiesWhenActive == null)
		{
			this.DiplomaticAbilitiesWhenActive = new ContextualDiplomaticTermDefinition.DiplomaticAbilityWhenActive[0];
		}
	}

	/// <summary>
	/// Names a diplomatic ability that is tied to the term while it is active, and the direction
	/// between the two empires in which it applies.
	/// </summary>
	public class DiplomaticAbilityWhenActive
	{
		public enum ApplicationMode
		{
			Symmetrical,
			FirstEmpireTowardsSecondEmpire,
			SecondEmpireTowardsFirstEmpire
		}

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

		[XmlAttribute]
		public ContextualDiplomaticTermDefinition.DiplomaticAbilityWhenActive.ApplicationMode ApplyOn { get; set; }
	}

	/// <summary>
	/// Selects which side of the term is affected when war is declared. Both is the default.
	/// </summary>
	public enum WarDeclarationType
	{
		Disabled,
		SenderOnly,
		Both,
		ReceiverOnly
	}
}
