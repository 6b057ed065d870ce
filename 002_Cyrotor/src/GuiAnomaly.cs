/*
 * Wraps an anomaly definition for display, giving its category, a quality-based subcategory and
 * color, its descriptors, and a technology-requirement text. Either constructor fixes
 * AnomalyDefinition once, from a given definition or by a name lookup in the anomaly database.
 * GetTechRequirement scans the reduction definitions whose source anomaly matches this wrapper's
 * name and checks their prerequisites against a context. It returns text only when a technology
 * prerequisite failed and no affinity-exclusion prerequisite failed.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GuiAnomaly : GuiWrapper, IDescriptorEffectProviderExtended, IRequiredTechProvider, IDescriptorEffectProvider
{
	/// <summary>
	/// One static Tags object shared by every instance through IgnoreContextTags, so anything that
	/// changes it affects all anomalies.
	/// </summary>
	public static readonly Tags ReadOnlyIgnoreContextTags = new Tags(new object[]
	{
		"ClassPlanet",
		"ClassColonizedPlanet"
	});

	 
	public GuiAnomaly(AnomalyDefinition anomalyDefinition) : base(anomalyDefinition.Name)
	{
		Gui.AssertNotNull(anomalyDefinition);
		this.AnomalyDefinition = anomalyDefinition;
	}

	 
	/// <summary>
	/// A name missing from the database is logged as an error before the null assertion runs, so
	/// the lookup failure is reported first.
	/// </summary>
	public GuiAnomaly(StaticString anomalyDefinitionName) : base(anomalyDefinitionName)
	{
		IDatabase<AnomalyDefinition> database = Databases.GetDatabase<AnomalyDefinition>(false);
		Gui.AssertNotNull(database);

		AnomalyDefinition anomalyDefinition;
		if (!database.TryGetValue(anomalyDefinitionName, out anomalyDefinition))
		{
			Gui.LogError("Could not retrieve AnomalyDefinition '{0}'", new object[]
			{
				anomalyDefinitionName
			});
		}
		Gui.AssertNotNull(anomalyDefinition);
		this.AnomalyDefinition = anomalyDefinition;
	}

		public AnomalyDefinition AnomalyDefinition { get; private set; }

		public override Color Color
	{
		get
		{
			return Gui.GetColor(SubCategory, false);
		}
	}

		public override string Category
	{
		get
		{
			return "CategoryAnomaly";
		}
	}

		/// <summary>
		/// Appends the definition's Quality to the prefix, e.g. Quality 2 gives
		/// "CategoryAnomalyQuality2"; Color looks up this same string.
		/// </summary>
		public override string SubCategory
	{
		get
		{
			return "CategoryAnomalyQuality" + this.AnomalyDefinition.Quality;
		}
	}

		public override string TooltipClass
	{
		get
		{
			return "Anomaly";
		}
	}

		public StaticString DefaultClass
	{
		get
		{
			return "ClassPlanet";
		}
	}

		public Tags IgnoreContextTags
	{
		get
		{
			return ReadOnlyIgnoreContextTags;
		}
	}

	 
	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		return this.AnomalyDefinition.Descriptors;
	}

	 
	/// <summary>
	/// Returns an empty string when nothing applies. Every prerequisite of every matching reduction
	/// is checked, so the last failing technology prerequisite found is the one reported.
	/// </summary>
	public string GetTechRequirement(SimulationObject context)
	{
		string techRequirement = string.Empty;
		IDatabase<AnomalyReductionDefinition> databaseAnomalyReduction = Databases.GetDatabase<AnomalyReductionDefinition>(false);
		Prerequisite missingTechnology = null;
		bool hasUninstallRequirement = false;
		
		foreach (AnomalyReductionDefinition anomalyReductionDefinition in databaseAnomalyReduction)
		{
			if ((StaticString)anomalyReductionDefinition.SourceAnomalyReference == this.Name)
			{
				for (int i = 0; i < anomalyReductionDefinition.Prerequisites.Length; i++)
				{
					Prerequisite prerequisite = anomalyReductionDefinition.Prerequisites[i];
					if (!Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisite(context, prerequisite, ConstructionFlags.Discard))
					{
						// Once any failed prerequisite carries MustntHaveAffinity, the flag stays
						// set for the rest of the scan and suppresses the message.
						hasUninstallRequirement |= prerequisite.HasFlag(FailureFlags.MustntHaveAffinity);
						if (prerequisite.HasFlag(FailureFlags.MustHaveTechnology))
						{
							missingTechnology = prerequisite;
						}
					}
				}
			}
		}

		// For example, a failed technology prerequisite alone yields the formatted failure plus a
		// newline and the localized click hint; adding a failed affinity one yields "".
		if (!hasUninstallRequirement && missingTechnology != null)
		{
			techRequirement = Gui.FormatFailure(string.Empty, FailureFlags.MustHaveTechnology, missingTechnology.PrerequisiteContent);
			techRequirement = techRequirement + "\n" + Gui.Localize("%MissingTechnologyClickDescription");
		}

		return techRequirement;
	}
}
