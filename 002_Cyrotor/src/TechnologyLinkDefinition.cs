/*
 * Describes a link in the technology tree: the prerequisites that make it available, the
 * simulation descriptors whose presence marks it researched, and lists of technologies connected
 * to it. InitializeTechnologyReferences fills those lists for every link in the database by
 * matching technology prerequisites against descriptors in both directions. It must run after the
 * ScienceConstructibleElement database is loaded, and before ReferencesTechnology is used.
 * UninitializeTechnologyReferences empties the lists again. Availability first checks the ordinary
 * prerequisites, then combines the link-availability results by AND, OR or XOR, while research
 * state is judged by testing a cached path for each descriptor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

public class TechnologyLinkDefinition : DatatableElement, ICategoryProvider, IPrerequisiteProvider
{
	public enum State
	{
		NotAvailable,
		Available,
		Researched
	}

	/// <summary>
	/// Sets how the link-availability results of Prerequisites are combined in IsAvailable.
	/// </summary>
	public enum PrerequisiteResolutionType
	{
		AND,
		OR,
		XOR
	}

	public static readonly StaticString TechnologyLinkTypeDependency = "TechnologyLinkTypeDependency";

	public static readonly StaticString TechnologyLinkTypeExclusion = "TechnologyLinkTypeExclusion";

	public static readonly StaticString TechnologyLinkTypeCostReduction = "TechnologyLinkTypeCostReduction";

	private static readonly StaticString ReadOnlyCategory = "CategoryTechnologyLink";

	private static readonly StaticString ReadOnlyDefaultClass = "ClassEmpire";

	/// <summary>
	/// One path per descriptor name, built on the first IsResearched call and kept afterwards.
	/// </summary>
	private SimulationPath[] simulationPaths;

	/// <summary>
	/// Lazy cache for Descriptors; stays null until first read.
	/// </summary>
	private SimulationDescriptor[] descriptors;

	[XmlIgnore]
	public virtual StaticString Category
	{
		get
		{
			return TechnologyLinkDefinition.ReadOnlyCategory;
		}
	}

	/// <summary>
	/// XML form of SubCategory, kept as a plain string for the serializer.
	/// </summary>
	[XmlAttribute("Category")]
	public string XmlSerializableSubCategory
	{
		get
		{
			return this.SubCategory;
		}
		set
		{
			this.SubCategory = value;
		}
	}

	[XmlIgnore]
	public StaticString SubCategory
	{
		get;
		private set;
	}

	[DefaultValue(TechnologyLinkDefinition.PrerequisiteResolutionType.AND)]
	[XmlAttribute(AttributeName = "PrerequisiteResolution")]
	public TechnologyLinkDefinition.PrerequisiteResolutionType PrerequisiteResolution
	{
		get;
		set;
	}

	[XmlElement(ElementName = "PathPrerequisite", Type = typeof(PathPrerequisite))]
	[XmlElement(ElementName = "InterpreterPrerequisite", Type = typeof(InterpreterPrerequisite))]
	[XmlElement(ElementName = "TechnologyPrerequisite", Type = typeof(TechnologyPrerequisite))]
	public Prerequisite[] Prerequisites
	{
		get;
		set;
	}

	[XmlIgnore]
	public List<ScienceConstructibleElement> SourceTechnologyReferences
	{
		get;
		private set;
	}

	[XmlIgnore]
	public List<ScienceConstructibleElement> TargetTechnologyReferences
	{
		get;
		private set;
	}

	public StaticString DefaultClass
	{
		get
		{
			return TechnologyLinkDefinition.ReadOnlyDefaultClass;
		}
	}

	/// <summary>
	/// Resolved from the XML references on first access; while the resolved array is null, each
	/// access tries again.
	/// </summary>
	[XmlIgnore]
	public SimulationDescriptor[] Descriptors
	{
		get
		{
			if (this.descriptors == null)
			{
				SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
			}
			return this.descriptors;
		}
	}

	[XmlElement(ElementName = "SimulationDescriptorReference", Type = typeof(SimulationDescriptorReference))]
	public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences
	{
		get;
		set;
	}

	/// <summary>
	/// Calls are made for every link in the database, so all links are rebuilt together against the
	/// current technology list.
	/// </summary>
	public static void InitializeTechnologyReferences()
	{
		foreach (TechnologyLinkDefinition technologyLinkDefinition in Databases.GetDatabase<TechnologyLinkDefinition>(true))
		{
			technologyLinkDefinition.RetrieveTechnologyReferences();
		}
	}

	public static void UninitializeTechnologyReferences()
	{
		foreach (TechnologyLinkDefinition technologyLinkDefinition in Databases.GetDatabase<TechnologyLinkDefinition>(true))
		{
			technologyLinkDefinition.ClearTechnologyReferences();
		}
	}

	/// <summary>
	/// Matches in either direction count; the result depends on a prior
	/// InitializeTechnologyReferences call, because the lists are created only there.
	/// </summary>
	public bool ReferencesTechnology(ScienceConstructibleElement technology)
	{
		return this.SourceTechnologyReferences.Contains(technology) || this.TargetTechnologyReferences.Contains(technology);
	}

	/// <summary>
	/// The link counts as researched only when every descriptor path holds for the given wrapper; a
	/// link with no descriptors is always reported as researched.
	/// </summary>
	public bool IsResearched(SimulationObjectWrapper researchSimulationObjectWrapper)
	{
		bool allPathsValid = true;
		if (this.Descriptors != null)
		{
			// The paths are built once from descriptor names, so later changes to Descriptors do
			// not reach them.
			if (this.simulationPaths == null)
			{
				this.simulationPaths = new SimulationPath[this.Descriptors.Length];
				for (int i = 0; i < this.Descriptors.Length; i++)
				{
					this.simulationPaths[i] = new SimulationPath(this.Descriptors[i].Name);
				}
			}
			for (int j = 0; j < this.simulationPaths.Length; j++)
			{
				// A bitwise AND is used, so every path is evaluated even after one fails.
				allPathsValid &= this.simulationPaths[j].IsSimulationObjectValid(researchSimulationObjectWrapper, PathNavigatorSemantic.Default);
			}
		}
		return allPathsValid;
	}

	/// <summary>
	/// The general prerequisites must pass first; only then is the PrerequisiteResolution rule
	/// applied to the link-availability check.
	/// </summary>
	public bool IsAvailable(Empire empire)
	{
		if (!Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(empire, this, ConstructionFlags.Prerequisite))
		{
			return false;
		}
		switch (this.PrerequisiteResolution)
		{
		case TechnologyLinkDefinition.PrerequisiteResolutionType.AND:
			return Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(empire, this, ConstructionFlags.TechnologyLinkAvailability);
		case TechnologyLinkDefinition.PrerequisiteResolutionType.OR:
		{
			// OR: true if at least one prerequisite passes; with an empty array the result is
			// false.
			bool anyPassed = false;
			for (int i = 0; i < this.Prerequisites.Length; i++)
			{
				anyPassed |= Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisite(empire, this.Prerequisites[i], ConstructionFlags.TechnologyLinkAvailability);
			}
			return anyPassed;
		}
		case TechnologyLinkDefinition.PrerequisiteResolutionType.XOR:
		{
			// XOR flips on each pass, so the result is true when an odd number pass: with three
			// prerequisites, two passing gives false and three passing gives true.
			bool oddCountPassed = false;
			for (int j = 0; j < this.Prerequisites.Length; j++)
			{
				oddCountPassed ^= Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisite(empire, this.Prerequisites[j], ConstructionFlags.TechnologyLinkAvailability);
			}
			return oddCountPassed;
		}
		default:
			throw new ArgumentOutOfRangeException(this.PrerequisiteResolution.ToString());
		}
	}

	/// <summary>
	/// Returns the cached array when present, and otherwise goes through Descriptors to build it.
	/// </summary>
	public virtual IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		return this.descriptors ?? this.Descriptors;
	}

	/// <summary>
	/// Existing lists are cleared and reused, so repeated initialization does not pile up entries.
	/// </summary>
	private void RetrieveTechnologyReferences()
	{
		if (this.SourceTechnologyReferences != null)
		{
			this.SourceTechnologyReferences.Clear();
		}
		else
		{
			this.SourceTechnologyReferences = new List<ScienceConstructibleElement>();
		}
		if (this.TargetTechnologyReferences != null)
		{
			this.TargetTechnologyReferences.Clear();
		}
		else
		{
			this.TargetTechnologyReferences = new List<ScienceConstructibleElement>();
		}
		IDatabase<ScienceConstructibleElement> database = Databases.GetDatabase<ScienceConstructibleElement>(false);
		if (database == null)
		{
			// The technology database must already be loaded; without it initialization stops
			// here.
			throw new NullReferenceException("technologyDatabase");
		}
		ScienceConstructibleElement[] values = database.GetValues();
		for (int i = 0; i < values.Length; i++)
		{
			ScienceConstructibleElement scienceConstructibleElement = values[i];
			if (scienceConstructibleElement.Prerequisites != null)
			{
				// Targets: technologies with a TechnologyPrerequisite that names one of this
				// link's descriptors. A technology is added once for each matching prerequisite,
				// so it can appear more than once.
				Prerequisite[] array = Array.FindAll<Prerequisite>(scienceConstructibleElement.Prerequisites, (Prerequisite p) => p is TechnologyPrerequisite);
				for (int j = 0; j < array.Length; j++)
				{
					TechnologyPrerequisite technologyPrerequisite = array[j] as TechnologyPrerequisite;
					if (Array.Exists<SimulationDescriptor>(this.Descriptors, (SimulationDescriptor d) => d.Name == technologyPrerequisite.SimulationDescriptorReference))
					{
						this.TargetTechnologyReferences.Add(scienceConstructibleElement);
					}
				}
			}
		}
		if (this.Prerequisites != null)
		{
			// Sources: technologies carrying a descriptor that one of this link's
			// TechnologyPrerequisites names, added once per matching prerequisite.
			Prerequisite[] linkPrerequisites = Array.FindAll<Prerequisite>(this.Prerequisites, (Prerequisite p) => p is TechnologyPrerequisite);
			for (int k = 0; k < linkPrerequisites.Length; k++)
			{
				TechnologyPrerequisite technologyPrerequisite = linkPrerequisites[k] as TechnologyPrerequisite;
				for (int l = 0; l < values.Length; l++)
				{
					ScienceConstructibleElement scienceConstructibleElement = values[l];
					if (Array.Exists<SimulationDescriptor>(scienceConstructibleElement.Descriptors, (SimulationDescriptor d) => d.Name == technologyPrerequisite.SimulationDescriptorReference))
					{
						this.SourceTechnologyReferences.Add(scienceConstructibleElement);
					}
				}
			}
		}
	}

	/// <summary>
	/// The lists are emptied but kept; this must follow a RetrieveTechnologyReferences call, since
	/// the lists are created there.
	/// </summary>
	private void ClearTechnologyReferences()
	{
		this.SourceTechnologyReferences.Clear();
		this.TargetTechnologyReferences.Clear();
	}
}
