/*
 * A drop carrying a single integer, stored as the Value attribute or as one Int32 in binary, and
 * shown in the GUI as just the number.
 */
using System.IO;
using System.Xml.Serialization;
using Cyrotor.Serialization;

public class DroppableInteger : Droppable
{
	[XmlAttribute]
	public int Value
	{
		get;
		set;
	}

	public DroppableInteger()
	{
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.Value = serializer.SerializeAttribute<int>("Value", this.Value);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public override void Deserialize(BinaryReader reader)
	{
		this.Value = reader.ReadInt32();
	}

	public override bool Equals(IDroppable other)
	{
		// Equal only to another DroppableInteger holding the same value; any other droppable type
		// compares unequal.
		return other is DroppableInteger && this.Value == (other as DroppableInteger).Value;
	}

	public override void Serialize(BinaryWriter writer)
	{
		writer.Write(this.Value);
	}

	public override string ToString()
	{
		return string.Format("Droppable Integer (Quantity: {0})", this.Value);
	}

	public override string ToGuiString()
	{
		return string.Format("{0}", this.Value);
	}
}
