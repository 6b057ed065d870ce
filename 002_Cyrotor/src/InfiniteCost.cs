/*
 * Represents a cost of one named resource whose amount is unbounded: GetValue returns positive
 * infinity whatever the context, and both instant flags are false. Only the resource name is
 * stored, as an XML attribute and as a single string in the binary form.
 */
using System.IO;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class InfiniteCost : ICost
{
	[XmlIgnore]
	public bool Instant
	{
		get
		{
			return false;
		}
	}

	[XmlIgnore]
	public bool InstantOnCompletion
	{
		get
		{
			return false;
		}
	}

	[XmlIgnore]
	public StaticString ResourceName { get; private set; }

	[XmlAttribute("ResourceName")]
	public string XmlSerializableResourceName
	{
		get
		{
			return this.ResourceName;
		}
		set
		{
			this.ResourceName = value;
		}
	}

	public InfiniteCost()
	{
	}

	public InfiniteCost(StaticString resourceName)
	{
		this.ResourceName = resourceName;
	}

	public ICost Clone()
	{
		return new InfiniteCost(this.ResourceName);
	}

	public float GetValue(InterpreterContext context)
	{
		// Any finite amount compares below this value, and adding finite values to it keeps it
		// infinite.
		return float.PositiveInfinity;
	}

	public void Deserialize(BinaryReader reader)
	{
		this.XmlSerializableResourceName = reader.ReadString();
	}

	public void Serialize(BinaryWriter writer)
	{
		writer.Write(this.XmlSerializableResourceName);
	}
}
