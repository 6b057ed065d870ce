/// <summary>
/// Datatable entry that groups happiness status definitions under a class name read from the XML
/// Class attribute. After deserialization it stamps each definition with its array position as
/// Index, so the first listed definition gets 0, the second 1, and so on.
/// </summary>
public class HappinessStatusSetDefinition : DatatableElement
{
	[global::System.Xml.Serialization.XmlIgnore]
	public global::Cyrotor.StaticString DefaultClass { get; private set; }

	[global::System.Xml.Serialization.XmlAttribute("Class")]
	public string XmlSerializableDefaultClass
	{
		get
		{
			return this.DefaultClass;
		}
		set
		{
			this.DefaultClass = value;
		}
	}

	[global::System.Xml.Serialization.XmlElement("HappinessStatusDefinition")]
	public HappinessStatusDefinition[] HappinessStatusDefinitions { get; set; }

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		for (int i = 0; i < this.HappinessStatusDefinitions.Length; i++)
		{
			this.HappinessStatusDefinitions[i].Index = i;
		}
	}
}
