/*
 * Offers, checks, describes and applies a diplomatic term as one sub-effect of a contextual
 * exchange. FillAvailableParameters builds a scratch contract between the two empires, seeds it
 * with the terms of the required "PressureReductionDemand" definition, and then collects every
 * term that the referenced definitions can produce on that contract as candidate parameters.
 * CheckParameter rebuilds the same seeded contract to test one candidate, while IsValid tests
 * against an unseeded contract and records failures. GetLocalizedTitle builds a display string for
 * the chosen term according to its category, and ApplyEffect runs the term's effects on a fresh
 * contract. Both term lists are resolved on first read and then cached.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class ContextualDiplomaticTermDynamicEffect_DiplomaticTerm : ContextualDiplomaticTermSubDynamicEffect
{
	/// <summary>
	/// Database key read by RequiredTerm; the terms of that definition are added to every scratch
	/// contract built in CheckParameter and FillAvailableParameters.
	/// </summary>
	private static readonly StaticString ReadOnlyRequiredTermName = "PressureReductionDemand";

	/// <summary>
	/// Localization keys that GetLocalizedTitle uses for resource, technology and star-system
	/// terms; each one receives the arguments listed at its Localize call.
	/// </summary>
	private static readonly StaticString ResourceExchangeFormat = "%ContextualDiplomacyTermResourceExchangeFormat";

	private static readonly StaticString TechnologyExchangeFormat = "%ContextualDiplomacyTermTechnologyExchangeFormat";

	private static readonly StaticString SystemExchangeFormat = "%ContextualDiplomacyTermSystemExchangeFormat";

	/// <summary>
	/// Cache behind AvailableTerms; it is null until the first read resolves the XML references.
	/// </summary>
	private ForeignAffairsConstructibleElement[] availableTerms;

	/// <summary>
	/// Cache behind RequiredTerm; it stays null if the lookup fails or the entry is not a
	/// DiplomaticTermDefinition, so the lookup is tried again on the next read.
	/// </summary>
	private DiplomaticTermDefinition requiredTerm;

	public ForeignAffairsConstructibleElement[] AvailableTerms
	{
		get
		{
			// Locks on the reference array so that concurrent first reads resolve the references
			// one at a time; PostDeserialization is where a null reference array gets reported.
			lock (this.AvailableTermReferences)
			{
				// A cached array is returned as is; otherwise the field is passed by reference so
				// the helper can fill the cache, and this first read returns the helper's result.
				return this.availableTerms ?? XmlNamedReference.GetInstancesFromXmlReferences<ForeignAffairsConstructibleElement>(this.AvailableTermReferences, ref this.availableTerms);
			}
		}
	}

	[XmlElement("DiplomaticTermReference")]
	public XmlNamedReference[] AvailableTermReferences { get; set; }

	private DiplomaticTermDefinition RequiredTerm
	{
		get
		{
			if (this.requiredTerm == null)
			{
				IDatabase<ForeignAffairsConstructibleElement> database = Databases.GetDatabase<ForeignAffairsConstructibleElement>(false);
				Game.AssertNotNull(database);
				ForeignAffairsConstructibleElement foreignAffairsConstructibleElement;
				// On a missing entry the error is logged and the out variable is null, so
				// requiredTerm stays null.
				if (!database.TryGetValue(ContextualDiplomaticTermDynamicEffect_DiplomaticTerm.ReadOnlyRequiredTermName, out foreignAffairsConstructibleElement))
				{
					Data.LogError("Could not retrieve ForeignAffairsConstructibleElement '{0}'", new object[]
					{
						ContextualDiplomaticTermDynamicEffect_DiplomaticTerm.ReadOnlyRequiredTermName
					});
				}
				// The "as" cast also yields null when the entry exists but is of another type.
				this.requiredTerm = (foreignAffairsConstructibleElement as DiplomaticTermDefinition);
			}
			return this.requiredTerm;
		}
	}

	/// <summary>
	/// Accepts only a DiplomaticTerm parameter; any other value is logged and rejected.
	/// </summary>
	public override bool CheckParameter(Empire empireWithChoice, Empire otherEmpire, object parameter)
	{
		DiplomaticTerm diplomaticTerm = parameter as DiplomaticTerm;
		if (diplomaticTerm == null)
		{
			Game.LogError("Cannot execute a {0} without a DiplomaticTerm as parameter", new object[]
			{
				base.GetType()
			});
			return false;
		}
		// The second party is the empire that provides the term, unless the proposer is also the
		// provider, in which case it is the receiver. For example, if A proposes and A provides to
		// B, the contract is A with B. Only the contract's first option is used below.
		DiplomaticContract diplomaticContract = new DiplomaticContract(GameEntityGUID.Zero, diplomaticTerm.EmpireWhichProposes, (diplomaticTerm.EmpireWhichProposes != diplomaticTerm.EmpireWhichProvides) ? diplomaticTerm.EmpireWhichProvides : diplomaticTerm.EmpireWhichReceives, 1);
		// The required terms are added before the candidate is tested, so it is judged in the same
		// context FillAvailableParameters used when it offered the term.
		foreach (DiplomaticTerm requiredDiplomaticTerm in this.RequiredTerm.GetTerms(diplomaticContract, diplomaticContract.Options[0], empireWithChoice, otherEmpire, true))
		{
			diplomaticContract.ApplyDiplomaticTermChange(DiplomaticTermChange.Add(requiredDiplomaticTerm, 0));
		}
		// Passing null means no failure details are gathered here; IsValid is the path that
		// reports them.
		return diplomaticTerm.CanApply(diplomaticContract, diplomaticContract.Options[0], null);
	}

	public override void FillAvailableParameters(Empire firstEmpire, Empire empireWithChoice, Empire otherEmpire, List<object> parameters)
	{
		// The partner is empireWithChoice, unless firstEmpire is the choosing empire, in which
		// case it is otherEmpire. For example, if first and choosing are both A and other is B,
		// the contract is A with B.
		DiplomaticContract diplomaticContract = new DiplomaticContract(GameEntityGUID.Zero, firstEmpire, (firstEmpire != empireWithChoice) ? empireWithChoice : otherEmpire, 1);
		foreach (DiplomaticTerm diplomaticTerm in this.RequiredTerm.GetTerms(diplomaticContract, diplomaticContract.Options[0], empireWithChoice, otherEmpire, true))
		{
			diplomaticContract.ApplyDiplomaticTermChange(DiplomaticTermChange.Add(diplomaticTerm, 0));
		}
		List<DiplomaticTerm> diplomaticTerms = new List<DiplomaticTerm>();
		// Reading AvailableTerms here also triggers its resolution; the lock is taken on the
		// resulting array.
		lock (this.AvailableTerms)
		{
			for (int i = 0; i < this.AvailableTerms.Length; i++)
			{
				// A definition that is not a DiplomaticTermDefinition becomes null and is passed
				// to the helper as it stands.
				DiplomaticTermDefinition termDefinition = this.AvailableTerms[i] as DiplomaticTermDefinition;
				// The helper receives the same list by reference for every definition, so the
				// terms of all definitions gather in one list.
				DepartmentOfForeignAffairs.GetDiplomaticTerms(termDefinition, diplomaticContract, diplomaticContract.Options[0], empireWithChoice, otherEmpire, ref diplomaticTerms);
			}
		}
		// Each generated term becomes its own parameter; duplicates are not filtered at this
		// point.
		for (int j = 0; j < diplomaticTerms.Count; j++)
		{
			parameters.Add(diplomaticTerms[j]);
		}
	}

	public override void FillEffectDescriptions(Empire empireWithChoice, Empire otherEmpire, IGameEntity context, object parameter, List<string> effectDescriptions)
	{
		// Exactly one description is added, and it is the same string as the title.
		effectDescriptions.Add(this.GetLocalizedTitle(empireWithChoice, otherEmpire, parameter, context));
	}

	public override void ApplyEffect(Empire firstEmpire, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, object parameter)
	{
		// Only IDiplomaticTermManagement is required here, which is a wider type than the
		// DiplomaticTerm checked elsewhere.
		IDiplomaticTermManagement diplomaticTermManagement = parameter as IDiplomaticTermManagement;
		if (diplomaticTermManagement == null)
		{
			Game.LogError("Cannot execute a {0} without an IDiplomaticTermManagement as parameter", new object[]
			{
				base.GetType()
			});
			return;
		}
		// The contract is rebuilt with the same partner rule as FillAvailableParameters, but
		// without the required terms.
		DiplomaticContract diplomaticContract = new DiplomaticContract(GameEntityGUID.Zero, firstEmpire, (firstEmpire != empireWithChoice) ? empireWithChoice : otherEmpire, 1);
		diplomaticTermManagement.ApplyEffects(diplomaticContract, diplomaticContract.Options[0]);
	}

	public override string GetLocalizedTitle(Empire empireWithChoice, Empire otherEmpire, object parameter, IGameEntity context)
	{
		// A parameter that is not a DiplomaticTerm yields an empty title without logging.
		DiplomaticTerm diplomaticTerm = parameter as DiplomaticTerm;
		if (diplomaticTerm == null)
		{
			return string.Empty;
		}
		if (diplomaticTerm.Definition.Category == GuiDiplomaticTerm.TermCategoryTreaty)
		{
			// For treaties, the localized title of the definition itself serves as a format
			// string.
			string termTitle = Gui.GetLocalizedTitle(diplomaticTerm.Definition.Name);
			if (diplomaticTerm is DiplomaticTermBreakAlliance)
			{
				IAllianceRepositoryService allianceRepositoryService = Services.GetService<IAllianceRepositoryService>();
				Gui.AssertNotNull(allianceRepositoryService);
				// Fills {0} with the name of the alliance that empireWithChoice belongs to, or
				// with an empty string when it has none.
				Alliance alliance = allianceRepositoryService.FindAllianceOf(empireWithChoice);
				if (alliance != null)
				{
					termTitle = string.Format(termTitle, alliance.LocalizedName);
				}
				else
				{
					termTitle = string.Format(termTitle, string.Empty);
				}
			}
			else if (diplomaticTerm is DiplomaticTermProposal)
			{
				Empire chosenEmpire = ((DiplomaticTermProposal)diplomaticTerm).ChosenEmpire;
				GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(chosenEmpire);
				// Fills {0} with the chosen empire's leader name as seen by empireWithChoice; the
				// key "%EmpireYouTitle" is passed along to that call.
				termTitle = string.Format(termTitle, guiEmpire.GetLeaderName(empireWithChoice, false, true, true, false, "%EmpireYouTitle"));
			}
			// Treaty terms of any other type return their localized title unformatted.
			return termTitle;
		}
		if (diplomaticTerm.Definition.Category == GuiDiplomaticTerm.TermCategoryResource)
		{
			DiplomaticTermResourceExchange diplomaticTermResourceExchange = diplomaticTerm as DiplomaticTermResourceExchange;
			Gui.AssertNotNull(diplomaticTermResourceExchange);
			// The amount is rounded up before display; for example, 12.3 is shown as 13.
			return Gui.Localize(ContextualDiplomaticTermDynamicEffect_DiplomaticTerm.ResourceExchangeFormat, new object[]
			{
				Math.Ceiling((double)diplomaticTermResourceExchange.Amount),
				Gui.GetSymbolString(diplomaticTermResourceExchange.ResourceName, true, false),
				Gui.GetLocalizedTitle(diplomaticTermResourceExchange.ResourceName)
			});
		}
		if (diplomaticTerm.Definition.Category == GuiDiplomaticTerm.TermCategoryTechnology)
		{
			DiplomaticTermTechnologyExchange diplomaticTermTechnologyExchange = diplomaticTerm as DiplomaticTermTechnologyExchange;
			Gui.AssertNotNull(diplomaticTermTechnologyExchange);
			return Gui.Localize(ContextualDiplomaticTermDynamicEffect_DiplomaticTerm.TechnologyExchangeFormat, new object[]
			{
				Gui.GetLocalizedTitle(diplomaticTermTechnologyExchange.TechnologyDefinition.Name)
			});
		}
		if (diplomaticTerm.Definition.Category == GuiDiplomaticTerm.TermCategoryStarSystem)
		{
			DiplomaticTermStarSystemExchange diplomaticTermStarSystemExchange = diplomaticTerm as DiplomaticTermStarSystemExchange;
			Gui.AssertNotNull(diplomaticTermStarSystemExchange);
			IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
			Gui.AssertNotNull(gameEntityRepositoryService);
			ColonizedStarSystem colonizedStarSystem;
			// If the star system GUID does not resolve, the error is logged and an empty title is
			// returned.
			if (!gameEntityRepositoryService.TryGetValue<ColonizedStarSystem>(diplomaticTermStarSystemExchange.ColonizedStarSystemGUID, out colonizedStarSystem))
			{
				Gui.LogError("Could not retrieve entity #{0}", new object[]
				{
					diplomaticTermStarSystemExchange.ColonizedStarSystemGUID
				});
				return string.Empty;
			}
			return Gui.Localize(ContextualDiplomaticTermDynamicEffect_DiplomaticTerm.SystemExchangeFormat, new object[]
			{
				colonizedStarSystem.LocalizedName
			});
		}
		// Any other category throws, and because FillEffectDescriptions calls this method, it
		// throws as well.
		throw new NotImplementedException(string.Format("DiplomaticTerm.Category = {0}", diplomaticTerm.Definition.Category));
	}

	/// <summary>
	/// Only logs when no term references were deserialized; loading continues either way.
	/// </summary>
	public override void PostDeserialization(ContextualDiplomaticTermDefinition definition)
	{
		base.PostDeserialization(definition);
		if (this.AvailableTermReferences == null)
		{
			Game.LogError("{0} in {1} '{2}' has no AvailableTerms", new object[]
			{
				base.GetType(),
				definition.GetType(),
				definition.Name
			});
		}
	}

	public override bool IsValid(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, List<FailureInfo> failureInfos, object parameter)
	{
		// The base checks run first, and their failures stop the check before the term is tested.
		if (!base.IsValid(exchange, empireWithChoice, otherEmpire, context, failureInfos, parameter))
		{
			return false;
		}
		DiplomaticTerm diplomaticTerm = parameter as DiplomaticTerm;
		if (diplomaticTerm == null)
		{
			return false;
		}
		// The contract here is not seeded with the required terms, and failureInfos is passed
		// through so that the reasons for rejection are collected.
		DiplomaticContract diplomaticContract = new DiplomaticContract(GameEntityGUID.Zero, exchange.FirstEmpire, (exchange.FirstEmpire != empireWithChoice) ? empireWithChoice : otherEmpire, 1);
		return diplomaticTerm.CanApply(diplomaticContract, diplomaticContract.Options[0], failureInfos);
	}
}
