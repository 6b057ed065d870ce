/*
 * Wraps a law definition for the GUI, together with the ActiveLaw that is set while the law is in
 * force; ActiveLaw is null while the law is inactive. Titles and descriptors come from the
 * definition. Remaining turns, the simulation object and upkeep are read from the active law. Cost
 * text switches between the definition's enactment costs and the senate's cancellation cost,
 * depending on whether the law is active. Descriptor enumeration splits the definition's
 * descriptors into upkeep ones and all others.
 */
#region Using directives

using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

#endregion

public class GuiLaw : GuiUnlock, IDescriptorEffectProviderExtended, IFinalCostsProvider, IStatusProvider, ISimulationObjectProvider, IDurationProvider, IPrerequisiteProvider, IUpkeepProvider, ILawAbrogationDetailsProvider, ILawUpkeepProvider, ILawForcedProvider, IDescriptorEffectProvider
{
	// Fields - Public
	public List<StaticString> ActivationFailureFlags = new List<StaticString>();

	// Fields - Private
	private StaticString shortTitle;
	private Texture2D defaultLawTexture;

	/// <summary>
	/// Resolves the politics wrapper from the name of the definition's politics. The law starts
	/// inactive until a caller assigns ActiveLaw.
	/// </summary>
	public GuiLaw(LawDefinition lawDefinition) : base(lawDefinition)
	{
		this.LawDefinition = lawDefinition;
		this.GuiPolitics = Gui.GuiWrapperProviderService.GetGuiPolitics(lawDefinition.Politics.Name);
		this.ActiveLaw = null;
	}

	public Tags IgnoreContextTags
	{
		get { return this.LawDefinition.IgnoreContextTags; }
	}

	public LawDefinition LawDefinition { get; private set; }
	public GuiPolitics GuiPolitics { get; private set; }
	public ActiveLaw ActiveLaw { get; set; }

	public override string Description
	{
		get { return Gui.GetDescription(this.Name); }
	}

	public override string Title
	{
		get
		{
			// Short title is generated the first time it is requested, and does not change
			if (string.IsNullOrEmpty(this.shortTitle) && this.guiElement != null)
			{
				// Only a LawGuiElement carries a short title. For any other element type, or when
				// the localized short title comes back empty, the lookup is retried on every call
				// and the definition name is returned instead.
				LawGuiElement lawGuiElement = this.guiElement as LawGuiElement;
				if (lawGuiElement != null)
				{
					this.shortTitle = Gui.Localize(lawGuiElement.ShortTitle);
				}
			}

			if (!string.IsNullOrEmpty(this.shortTitle))
			{
				return this.shortTitle;
			}
			return this.LawDefinition.Name;
		}
	}

	/// <summary>
	/// Exposes the base title, bypassing the short-title override above.
	/// </summary>
	public string LongTitle
	{
		get { return base.Title; }
	}

	public bool IsActive
	{
		get { return this.ActiveLaw != null; }
	}

	public string Status
	{
		get { return this.IsActive ? "Active" : "Inactive"; }
	}

	public Prerequisite[] Prerequisites
	{
		get { return this.LawDefinition.Prerequisites; }
	}

	public SimulationObject SimulationObject
	{
		get
		{
			if (!this.IsActive)
			{
				throw new InvalidOperationException("DurationTurns");
			}
			return this.ActiveLaw.SimulationObject;
		}
	}

	public int DurationTurns
	{
		get
		{
			// The duration is computed from the definition for the player's empire, yet this
			// getter still requires an active law and throws otherwise.
			if (!this.IsActive)
			{
				throw new InvalidOperationException("DurationTurns");
			}
			return this.LawDefinition.GetDuration(Gui.PlayerEmpire);
		}
	}

	public int RemainingTurns
	{
		get
		{
			if (!this.IsActive)
			{
				throw new InvalidOperationException("RemainingTurns");
			}
			return this.ActiveLaw.RemainingTurns;
		}
	}

	public StaticString DurationLocalizationKey
	{
		get { return PanelFeatureDuration.DurationLocalization; }
	}

	public StaticString RemainingTurnsLocalizationKey
	{
		get { return PanelFeatureDuration.RemainingTurnsLocalization; }
	}

	public string Upkeep
	{
		get
		{
			// Money 5 and empire points 2 give "5 [upkeepColored] 2 [prestigeColored]", with the
			// bracketed tags kept verbatim. Money is written only when non-zero; empire points are
			// written whenever their entry exists. "-" is returned when nothing was appended.
			string upkeepText = string.Empty;
			Dictionary<StaticString, float> upkeepValues = this.UpkeepValues;
			if (upkeepValues == null || upkeepValues.Count == 0)
			{
				return "-";
			}
			foreach (KeyValuePair<StaticString, float> pair in upkeepValues)
			{
				if (pair.Key == SimulationProperties.Law.EmpireMoneyUpkeep)
				{
					float moneyUpkeep = pair.Value;
					if (moneyUpkeep != 0f)
					{
						upkeepText += string.Format("{0} [upkeepColored]", moneyUpkeep.ToString(0));
					}
					continue;
				}
				if (pair.Key == SimulationProperties.Law.EmpireEmpirePointUpkeep)
				{
					float empirePointUpkeep = pair.Value;
					upkeepText += string.Format(" {0} [prestigeColored]", empirePointUpkeep.ToString(0));
				}
			}
			return (string.IsNullOrEmpty(upkeepText) ? "-" : upkeepText);
		}
	}

	public float UpkeepTotalValue
	{
		get
		{
			// Plain sum of all entries regardless of resource, so money 5 and points 2 give 7.
			float total = 0f;
			Dictionary<StaticString, float> upkeepValues = this.UpkeepValues;
			foreach (KeyValuePair<StaticString, float> pair in upkeepValues)
			{
				total += pair.Value;
			}
			return total;
		}
	}

	public Dictionary<StaticString, float> UpkeepValues
	{
		get
		{
			// Zero upkeeps are left out, so the dictionary holds zero, one or two entries. Upkeep
			// and UpkeepTotalValue both rebuild it through this getter on each access.
			var result = new Dictionary<StaticString, float>(2);

			var upkeep = this.ActiveLaw.MoneyUpkeep;
			if (upkeep != 0.0f)
				result.Add(SimulationProperties.Law.EmpireMoneyUpkeep, upkeep);

			upkeep = this.ActiveLaw.EmpirePointUpkeep;
			if (upkeep != 0.0f)
				result.Add(SimulationProperties.Law.EmpireEmpirePointUpkeep, upkeep);

			return result;
		}
	}

	public StaticString DefaultClass
	{
		get { return "ClassEmpire"; }
	}

	public override string Category { get { return "CategoryLaw"; } }

	public override string SubCategory
	{
		get { return this.GuiPolitics.Name; }
	}

	public override string TooltipClass { get { return "Law"; } }
	bool ILawAbrogationDetailsProvider.CanBeAbrogated
	{
		// Reads IsForced from the active law. The public IsForced below reads it from the
		// definition instead.
		get { return !this.ActiveLaw.IsForced; }
	}

	float ILawAbrogationDetailsProvider.AbrogationCost
	{
		get
		{
			// Returns 0 when the player's empire has no domestic affairs agency.
			DepartmentOfDomesticAffairs departmentOfDomesticAffairs = Gui.PlayerEmpire.GetAgency<DepartmentOfDomesticAffairs>();
			if (departmentOfDomesticAffairs != null)
			{
				Senate senate = departmentOfDomesticAffairs.Senate;
				return Senate.ComputeLawCancellationCost(senate, this.ActiveLaw);
			}
			return 0f;
		}
	}

	int ILawAbrogationDetailsProvider.AbrogationDelay
	{
		get { return this.RemainingTurns; }
	}

	public bool IsForced
	{
		get
		{
			return this.LawDefinition.IsForced;
		}
	}

	// Methods

	public override Texture2D GetImage(StaticString size)
	{
		// Only small images get the fallback. The default law texture is looked up once, cached in
		// the field, and passed to Gui.GetTexture as the fallback for the element.
		if (this.guiElement != null && size == Gui.ImageSize.Small)
		{
			if (this.defaultLawTexture == null)
			{
				this.defaultLawTexture = AgeManager.Instance.FindDynamicTexture("LAWDEFAULTSMALL");
			}
			return Gui.GetTexture(this.guiElement, size, this.defaultLawTexture);
		}
		return base.GetImage(size);
	}

	public float ComputeCancellationCost(Senate senate)
	{
		if (this.IsActive)
		{
			return Senate.ComputeLawCancellationCost(senate, this.ActiveLaw);
		}
		return 0f;
	}

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		// Effect descriptors come first, then the definition's own descriptors minus the upkeep
		// type. GetUpkeepDescriptors yields exactly the excluded ones, so the two together cover
		// every definition descriptor. Effects that are not descriptor providers are skipped.
		if (this.LawDefinition.LawEffects != null)
		{
			foreach (LawEffect effect in this.LawDefinition.LawEffects)
			{
				IDescriptorEffectProvider provider = effect as IDescriptorEffectProvider;
				if (provider != null)
				{
					foreach (SimulationDescriptor descriptor in provider.GetDescriptors())
					{
						yield return descriptor;
					}
				}
			}
		}
		if (this.LawDefinition.Descriptors != null)
		{
			foreach (SimulationDescriptor lawDescriptor in this.LawDefinition.Descriptors)
			{
				// Avoid displaying law upkeep descriptors
				if (lawDescriptor.Type != LawDefinition.LawUpkeepDescriptorType)
					yield return lawDescriptor;
			}
		}
	}

	public IEnumerable<SimulationDescriptor> GetUpkeepDescriptors()
	{
		if (this.LawDefinition.Descriptors != null)
			foreach (SimulationDescriptor descriptor in this.LawDefinition.Descriptors)
				if (descriptor.Type == LawDefinition.LawUpkeepDescriptorType)
					yield return descriptor;
	}

	public string GetFinalCostsString(ICostResolutionContext costResolutionContext)
	{
		// The context is used as the senate if it is one; otherwise the player empire's senate is
		// taken. The global context exposes the senate's simulation object under "Senate" and is
		// used only for the enactment costs of an inactive law.
		Senate senate = costResolutionContext as Senate;
		if (senate == null)
		{
			senate = Gui.PlayerEmpire.GetSenat();
		}
		Gui.AssertNotNull(senate);
		KeyValuePair<StaticString, object>[] globalContext = new KeyValuePair<StaticString, object>[]
		{
			new KeyValuePair<StaticString, object>("Senate", senate.SimulationObject)
		};
		if (this.IsActive)
		{
			float cancellationCost = Senate.ComputeLawCancellationCost(senate, this.ActiveLaw);
			// Costs within float.Epsilon of zero are shown as free. Otherwise the cancellation
			// cost is formatted as an empire-point cost against the senate.
			if (Math.Abs(cancellationCost) < float.Epsilon)
			{
				return "%FreeCost";
			}
			return Gui.FormatCost(new ConstructionCost(DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, cancellationCost, true, false), senate, null, true);
		}
		return Gui.FormatCosts(this.LawDefinition, costResolutionContext, globalContext, null, 1f);
	}

	public float GetPrestigeCost(InterpreterContext interpreterContext)
	{
		// Adds up every cost entry in the empire-point resource, evaluated in the given context;
		// entries of 10 and 5 give 15, and no costs give 0.
		float prestigeCost = 0f;
		if (this.LawDefinition.Costs != null && this.LawDefinition.Costs.Length > 0)
		{
			for (int i = 0; i < this.LawDefinition.Costs.Length; i++)
			{
				if (this.LawDefinition.Costs[i].ResourceName == DepartmentOfTheTreasury.Resources.EmpireEmpirePoint)
				{
					prestigeCost += this.LawDefinition.Costs[i].GetValue(interpreterContext);
				}
			}
		}
		return prestigeCost;
	}
}
