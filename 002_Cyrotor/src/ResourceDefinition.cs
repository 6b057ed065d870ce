/*
 * Datatable entry describing a resource: its category type, where its stock lives and conditional
 * descriptor groups. The static lookup logs an error and returns null on failure rather than
 * throwing.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
public class ResourceDefinition : DatatableElement
{
	public ResourceDefinition()
	{
	}

	[XmlElement(ElementName = "ResourceLocation", Type = typeof(ResourceLocationDefinition))]
	public ResourceLocationDefinition[] ResourceLocationDefinitions { get; set; }

	[XmlAttribute("Type")]
	public ResourceDefinition.Type ResourceType { get; set; }

	[XmlElement(Type = typeof(ResourceDefinition.ResourceConditionalDescriptorGroup), ElementName = "ConditionalDescriptorsGroup")]
	public ResourceDefinition.ResourceConditionalDescriptorGroup[] ConditionalDescriptorsGroups { get; set; }

	/// <summary>
	/// Returns null after logging if either the database or the named entry cannot be found, so
	/// callers have to check for null.
	/// </summary>
	public static ResourceDefinition GetResourceDefinition(StaticString resourceName)
	{
		IDatabase<ResourceDefinition> database = Databases.GetDatabase<ResourceDefinition>(false);
		if (database == null)
		{
			Diagnostics.LogError("Cannot retrieve the resource definition database.");
			return null;
		}
		ResourceDefinition result;
		if (!database.TryGetValue(resourceName, out result))
		{
			Diagnostics.LogError("Cannot retrieve the resource definition {0}.", new object[]
			{
				resourceName
			});
			return null;
		}
		return result;
	}

	/// <summary>
	/// For an Alias resource, returns the name of the first location whose path finds at least one
	/// object from the context, in declaration order. If none matches, or the resource is not an
	/// alias, its own Name is returned.
	/// </summary>
	public StaticString GetName(SimulationObject context)
	{
		if (this.ResourceType == ResourceDefinition.Type.Alias)
		{
			for (int i = 0; i < this.ResourceLocationDefinitions.Length; i++)
			{
				ResourceLocationDefinition resourceLocationDefinition = this.ResourceLocationDefinitions[i];
				SimulationObject[] validatedObjects = resourceLocationDefinition.LocationPath.GetValidatedObjects(context);
				if (validatedObjects.Length > 0)
				{
					return resourceLocationDefinition.Name;
				}
			}
		}
		return this.Name;
	}

	/// <summary>
	/// Group of conditional descriptors that is gated by its own prerequisites, besides the
	/// prerequisites on each descriptor.
	/// </summary>
	public class ResourceConditionalDescriptorGroup : IPrerequisiteProvider
	{
		public ResourceConditionalDescriptorGroup()
		{
		}

		[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
		[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
		[XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
		public Prerequisite[] Prerequisites { get; set; }

		[XmlElement(Type = typeof(ResourceDefinition.ResourceConditionalDescriptorDefinition), ElementName = "ConditionalDescriptor")]
		public ResourceDefinition.ResourceConditionalDescriptorDefinition[] ConditionalDescriptors { get; set; }
	}

	/// <summary>
	/// Named set of simulation descriptor references, gated by path, interpreter or technology
	/// prerequisites.
	/// </summary>
	public class ResourceConditionalDescriptorDefinition : IPrerequisiteProvider
	{
		public ResourceConditionalDescriptorDefinition()
		{
		}

		[XmlAttribute("Name")]
		public string Name { get; set; }

		[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
		[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
		[XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
		public Prerequisite[] Prerequisites { get; set; }

		[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
		public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }
	}

	/// <summary>
	/// Kinds of per-resource property. Most of them match the property names generated in
	/// ResourceLocationDefinition.
	/// </summary>
	public enum ResourceProperty
	{
		Net,
		Stock,
		Minimum,
		Maximum,
		Count,
		Accumulator
	}

	public enum Type
	{
		Common,
		Strategic,
		Luxury,
		/// <summary>
		/// Alias is the only type that GetName treats differently: its name is resolved through the
		/// resource locations.
		/// </summary>
		Alias,
		Gameplay,
		LateCollect,
		SystemStrategic,
		SystemLuxury
	}
}
