/*
 * Defines a planet terraformation constructible that, when applied, strips descriptors of the
 * listed types from a target and then adds its own descriptors. The removed types are read from
 * XML as plain strings and converted to StaticString on the first read of RemovedTypes.
 * PostDeserialization logs an error when that conversion leaves null, which happens when no
 * RemovedType element was read. GetDescriptorsToRemoveFromPlanet collects, for a planet, the
 * descriptors that the same list of types would match.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public class PlanetTerraformationDefinition : IndustryConstructibleElement
{
	public PlanetTerraformationDefinition()
	{
		base.Category = PlanetTerraformationDefinition.ReadOnlyCategory;
		this.DefaultClass = PlanetTerraformationDefinition.ReadOnlyDefaultClass;
	}
	public override Tags IgnoreContextTags
	{
		get
		{
			return PlanetTerraformationDefinition.ReadOnlyIgnoreContextTags;
		}
	}
	[XmlElement("RemovedType")]
	public string[] XmlSerializableRemovedTypes { get; set; }
	[XmlIgnore]
	public StaticString[] RemovedTypes
	{
		get
		{
			// Conversion runs once and is cached. If no RemovedType elements were read, the result
			// stays null, and PostDeserialization reports that case.
			if (this.removedTypes == null && this.XmlSerializableRemovedTypes != null)
			{
				this.removedTypes = new StaticString[this.XmlSerializableRemovedTypes.Length];
				for (int i = 0; i < this.XmlSerializableRemovedTypes.Length; i++)
				{
					this.removedTypes[i] = this.XmlSerializableRemovedTypes[i];
				}
			}
			return this.removedTypes;
		}
	}
	public List<SimulationDescriptor> GetDescriptorsToRemoveFromPlanet(Planet planet)
	{
		List<SimulationDescriptor> descriptorsToRemove = new List<SimulationDescriptor>();
		for (int i = 0; i < this.RemovedTypes.Length; i++)
		{
			StaticString type = this.RemovedTypes[i];
			// The shared working list is cleared for each type, so only that type's descriptors
			// are merged. The Contains check keeps a descriptor once even if two removed types
			// return it.
			this.descriptorWorkingList.Clear();
			planet.FillDescriptorListFromType(type, ref this.descriptorWorkingList);
			for (int j = 0; j < this.descriptorWorkingList.Count; j++)
			{
				if (!descriptorsToRemove.Contains(this.descriptorWorkingList[j]))
				{
					descriptorsToRemove.Add(this.descriptorWorkingList[j]);
				}
			}
		}
		return descriptorsToRemove;
	}
	/// <summary>
	/// Removal runs before adding, so descriptors of a removed type that this definition supplies
	/// itself survive. Refresh is called once, after all the changes.
	/// </summary>
	public void Apply(SimulationObjectWrapper target)
	{
		for (int i = 0; i < this.RemovedTypes.Length; i++)
		{
			target.RemoveDescriptorByType(this.RemovedTypes[i]);
		}
		foreach (SimulationDescriptor element in base.GetDescriptors())
		{
			target.AddDescriptor(element, false);
		}
		target.Refresh(false);
	}
	public override void PostDeserialization()
	{
		base.PostDeserialization();
		if (this.RemovedTypes == null)
		{
			Data.LogError("{0} {1} has no RemovedTypes", new object[]
			{
				base.GetType(),
				this.Name
			});
		}
	}
	public static readonly string ReadOnlyCategory = "CategoryPlanetTerraformation";
	public static readonly string ReadOnlyDefaultClass = "ClassPlanet";
	public static readonly Tags ReadOnlyIgnoreContextTags = new Tags(new object[]
	{
		"ClassPlanet",
		"ClassColonizedPlanet"
	});
	private StaticString[] removedTypes;
	private List<SimulationDescriptor> descriptorWorkingList = new List<SimulationDescriptor>();
}
