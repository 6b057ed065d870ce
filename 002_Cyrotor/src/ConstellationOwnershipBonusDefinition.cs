/*
 * Data-table entry naming the bonus granted to the colonized star systems of a constellation's
 * owner, held as descriptor references that are resolved to simulation descriptors on demand. The
 * custom element serialization stores only descriptor names, and reading turns each name back into
 * a reference.
 */
#region Using Directives

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Simulation;

#endregion

public class ConstellationOwnershipBonusDefinition : DatatableElement, ISerializable
{
	#region Fields

	private SimulationDescriptor[] colonizedStarSystemDescriptors;

	#endregion

	#region Constructors

	public ConstellationOwnershipBonusDefinition()
	{
	}

	#endregion

	#region ISerializable Members

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		Name = serializer.SerializeAttribute<StaticString>("Name", Name);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		if (serializer.Mode == Serializer.SerializationMode.Write)
		{
			// Writing saves only each reference's Name under Descriptors, not the descriptor
			// contents.
			string[] array = new string[this.XmlSerializableColonizedStarSystemDescriptors.Length];
			for (int i = 0; i < this.XmlSerializableColonizedStarSystemDescriptors.Length; i++)
			{
				array[i] = this.XmlSerializableColonizedStarSystemDescriptors[i].Name;
			}
			serializer.SerializeElement<string>("Descriptors", array);
		}
		else if (serializer.Mode == Serializer.SerializationMode.Read)
		{
			string[] value = null;
			value = serializer.SerializeElement<string>("Descriptors", value);
			this.XmlSerializableColonizedStarSystemDescriptors = new SimulationDescriptorReference[value.Length];
			for (int i = 0; i < value.Length; i++)
			{
				this.XmlSerializableColonizedStarSystemDescriptors[i] = new SimulationDescriptorReference(value[i]);
			}
		}
	}

	#endregion

	#region Properties

	[System.Xml.Serialization.XmlIgnore]
	public SimulationDescriptor[] ColonizedStarSystemDescriptors
	{
		// Resolves the references through the shared helper, passing the backing field by
		// reference so the resolved descriptors can be kept there between calls.
		get { return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableColonizedStarSystemDescriptors, ref this.colonizedStarSystemDescriptors); }
	}

	/// <summary>
	/// This XML-mapped reference array is the source the resolved descriptors come from; the
	/// resolved array is excluded from XML serialization.
	/// </summary>
	[System.Xml.Serialization.XmlElement("ColonizedStarSystemDescriptors", typeof(SimulationDescriptorReference))]
	public SimulationDescriptorReference[] XmlSerializableColonizedStarSystemDescriptors { get; set; }

	#endregion
}
