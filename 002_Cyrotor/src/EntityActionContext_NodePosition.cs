/*
 * Context holding a single node position, stored as the XML element "Position" and in binary
 * through NodePosition's own helpers.
 */
using System.IO;
using Cyrotor.Serialization;

public class EntityActionContext_NodePosition : EntityActionContext
{
	public EntityActionContext_NodePosition()
	{
	}

	public EntityActionContext_NodePosition(NodePosition position)
	{
		this.Position = position;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.Position = serializer.SerializeElement<NodePosition>("Position", this.Position);
	}

	public NodePosition Position { get; private set; }

	public override void Serialize(BinaryWriter writer)
	{
		NodePosition.Serialize(writer, this.Position);
	}

	public override void Deserialize(BinaryReader reader)
	{
		this.Position = NodePosition.Deserialize(reader);
	}

	public override string ToString()
	{
		// EntityActionContext does not override ToString, so the base call gives the type name,
		// and the position follows it.
		return string.Format("{0}, NodePosition: {1}", base.ToString(), this.Position);
	}
}
