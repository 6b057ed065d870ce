using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation.SimulationModifierDescriptors;

namespace Cyrotor.Unity.Simulation
{
	/// <summary>
	/// An element of the SimulationDescriptor datatable: the properties that it gives an object and
	/// the modifiers that it applies through the paths of its modifiers. Added to an object, its name
	/// becomes a tag of the object. In a datatable:
	/// &lt;SimulationDescriptor Name="ClassPlanet" Type="Class"&gt;
	///   &lt;SimulationPropertyDescriptors&gt;&lt;SimulationPropertyDescriptor Name="Food" BaseValue="1"/&gt;&lt;/SimulationPropertyDescriptors&gt;
	///   &lt;SimulationModifierDescriptors&gt;&lt;SingleSimulationModifierDescriptor TargetProperty="Production"
	///     Operation="Addition" Value="$(Food)" Path="../ClassEmpire"/&gt;&lt;/SimulationModifierDescriptors&gt;
	/// &lt;/SimulationDescriptor&gt;
	/// </summary>
	public class SimulationDescriptor : IDatatableElement
	{
		internal StaticString InternalName = StaticString.Empty;

		public SimulationDescriptor()
		{
			this.IsSerializable = true;
			this.Type = StaticString.Empty;
		}

		/// <summary>
		/// Only descriptors marked serializable are written in a save; the others are added back by
		/// the code that owns them.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(true)]
		public bool IsSerializable { get; set; }

		[XmlIgnore]
		public StaticString Name
		{
			get { return this.InternalName; }
		}

		[XmlArray("SimulationModifierDescriptors")]
		[XmlArrayItem("SingleSimulationModifierDescriptor", typeof(SingleSimulationModifierDescriptor))]
		[XmlArrayItem("BinarySimulationModifierDescriptor", typeof(BinarySimulationModifierDescriptor))]
		[XmlArrayItem("CountSimulationModifierDescriptor", typeof(CountSimulationModifierDescriptor))]
		public SimulationModifierDescriptor[] SimulationModifierDescriptors { get; set; }

		[XmlArray("SimulationPropertyDescriptors")]
		[XmlArrayItem("SimulationPropertyDescriptor", typeof(SimulationPropertyDescriptor))]
		[XmlArrayItem("SimulationPropertyDescriptor_Proportional", typeof(SimulationPropertyDescriptor_Proportional))]
		public SimulationPropertyDescriptor[] SimulationPropertyDescriptors { get; set; }

		/// <summary>
		/// The kind of descriptor (Class, StarType, ...), by which objects look their descriptors up.
		/// </summary>
		[XmlIgnore]
		public StaticString Type { get; private set; }

		[XmlAttribute("Name")]
		public string XmlSerializableName
		{
			get { return (string)this.InternalName; }
			set { this.InternalName = (StaticString)value; }
		}

		[XmlAttribute("Type")]
		public string XmlSerializableType
		{
			get { return (string)this.Type; }
			set { this.Type = (StaticString)value; }
		}

		public void PostDeserialization()
		{
		}

		public void SetName(StaticString name)
		{
			this.InternalName = name;
		}

		public void SetType(StaticString type)
		{
			this.Type = type;
		}

		public override string ToString()
		{
			return (string)this.InternalName;
		}
	}
}
