/*
 * Represents a fixed amount of one named resource, loaded from XML or from a binary stream. The
 * resource name and the two flags are XML attributes, and the amount is the element text. GetValue
 * ignores the interpreter context, and Clone copies all four fields into a new instance.
 */
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using Cyrotor;

public class ConstructionCost : ICost
{
	[XmlAttribute]
	[DefaultValue(false)]
	public bool Instant { get; set; }

	[XmlAttribute]
	[DefaultValue(false)]
	public bool InstantOnCompletion { get; set; }

	[XmlIgnore]
	public StaticString ResourceName { get; private set; }

	/// <summary>
	/// The element's text content is parsed as the amount, so the number sits in the element body
	/// rather than in an attribute.
	/// </summary>
	[XmlText]
	public float Value { get; set; }

	/// <summary>
	/// Maps the XmlIgnore'd StaticString to a plain string attribute through the implicit
	/// conversions between the two types.
	/// </summary>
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

	public ConstructionCost()
	{
		this.Instant = false;
		this.InstantOnCompletion = false;
	}

	public ConstructionCost(StaticString resourceName, float value, bool instant, bool instantOnCompletion)
	{
		this.ResourceName = resourceName;
		this.Value = value;
		this.Instant = instant;
		this.InstantOnCompletion = instantOnCompletion;
	}

	public ICost Clone()
	{
		return new ConstructionCost(this.ResourceName, this.Value, this.Instant, this.InstantOnCompletion);
	}

	public float GetValue(Cyrotor.Unity.Framework.InterpreterContext context)
	{
		return this.Value;
	}

	/// <summary>
	/// Fields must be read in the order Serialize writes them: Instant, InstantOnCompletion,
	/// resource name, then value.
	/// </summary>
	public void Deserialize(BinaryReader reader)
	{
		this.Instant = reader.ReadBoolean();
		this.InstantOnCompletion = reader.ReadBoolean();
		this.XmlSerializableResourceName = reader.ReadString();
		this.Value = reader.ReadSingle();
	}

	/// <summary>
	/// Writes two booleans, then the resource name string, then a 32-bit float; Deserialize must
	/// keep this exact order.
	/// </summary>
	public void Serialize(BinaryWriter writer)
	{
		writer.Write(this.Instant);
		writer.Write(this.InstantOnCompletion);
		writer.Write(this.XmlSerializableResourceName);
		writer.Write(this.Value);
	}
}
