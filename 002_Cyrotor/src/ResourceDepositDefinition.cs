/*
 * Datatable entry for a resource deposit. It holds a constant category and default class, a rarity
 * and family, simulation descriptors resolved lazily from XML references, and a link to the
 * ResourceDefinition it produces. After deserialization it checks that the link is present, and
 * the linked definition is looked up on first access.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
public class ResourceDepositDefinition : DatatableElement, ICategoryProvider, IDescriptorEffectProvider
{
	private static readonly StaticString ReadOnlyDefaultClass = new StaticString("ClassResourceDeposit");

	private static readonly StaticString ReadOnlyCategory = new StaticString("ResourceDeposit");

	/// <summary>
	/// Cache filled on the first read of Descriptors through the ref argument.
	/// </summary>
	private SimulationDescriptor[] descriptors;

	/// <summary>
	/// Stays null while the lookup fails, so every read retries the lookup and logs again.
	/// </summary>
	private ResourceDefinition privateRelatedResourceDefinition;

	public ResourceDepositDefinition()
	{
	}

	[XmlIgnore]
	public StaticString Category
	{
		get
		{
			return ResourceDepositDefinition.ReadOnlyCategory;
		}
	}

	[XmlIgnore]
	public StaticString SubCategory { get; private set; }

	[XmlAttribute("SubCategory")]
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

	[XmlAttribute("Indestructible")]
	[DefaultValue(false)]
	public bool Indestructible { get; set; }

	[XmlIgnore]
	public StaticString DefaultClass
	{
		get
		{
			return ResourceDepositDefinition.ReadOnlyDefaultClass;
		}
	}

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

	[XmlIgnore]
	public SimulationDescriptor[] Descriptors
	{
		get
		{
			// The first read resolves the XML references into descriptors and stores them in the
			// cache; later reads return the cache.
			return this.descriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
		}
	}

	[XmlAttribute]
	public ResourceDepositDefinition.ResourceRarity Rarity { get; set; }

	[XmlAttribute]
	[DefaultValue(ResourceDepositDefinition.ResourceFamily.None)]
	public ResourceDepositDefinition.ResourceFamily Family { get; set; }

	[XmlIgnore]
	public ResourceDefinition RelatedResourceDefinition
	{
		get
		{
			if (this.privateRelatedResourceDefinition == null)
			{
				IDatabase<ResourceDefinition> database = Databases.GetDatabase<ResourceDefinition>(false);
				Game.AssertNotNull(database);
				// TryGetValue writes to the cache field directly, so a successful lookup is kept
				// for later reads.
				if (!database.TryGetValue(this.XmlSerializableRelatedResourceDefinitionReference, out this.privateRelatedResourceDefinition))
				{
					Data.LogError("Could not retrieve ResourceDefinition '{0}'", new object[]
					{
						this.XmlSerializableRelatedResourceDefinitionReference
					});
				}
			}
			return this.privateRelatedResourceDefinition;
		}
	}

	[XmlAttribute("LinkedResource")]
	public string XmlSerializableRelatedResourceDefinitionReference { get; set; }

	/// <summary>
	/// Returns the cached descriptors when they exist, otherwise resolves them through Descriptors.
	/// </summary>
	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		return this.descriptors ?? this.Descriptors;
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		// Only logs the problem. Loading continues, and RelatedResourceDefinition will later fail
		// its lookup.
		if (string.IsNullOrEmpty(this.XmlSerializableRelatedResourceDefinitionReference))
		{
			Data.LogError("{0} {1} has an invalid LinkedResource", new object[]
			{
				base.GetType(),
				this.Name
			});
		}
	}

	public enum ResourceFamily
	{
		None,
		Happiness,
		Economy,
		Science,
		Growth,
		Production,
		Prestige,
		Defense,
		GroundBattle
	}

	public enum ResourceRarity
	{
		Common,
		Uncommon,
		Rare,
		Legendary
	}
}
