/*
 * Context holding a position in the galaxy, stored in XML as a single "Position" element and in
 * binary as X then Y.
 */
using System.IO;
using Cyrotor.Serialization;

public class EntityActionContext_GalaxyPosition : EntityActionContext
{
	public EntityActionContext_GalaxyPosition(GalaxyPosition destination)
	{
		this.Position = destination;
	}

	public EntityActionContext_GalaxyPosition()
	{
	}

	/// <summary>
	/// The position is saved as an element only, so there are no attributes.
	/// </summary>
	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.Position = serializer.SerializeElement<GalaxyPosition>("Position", this.Position);
	}

	public GalaxyPosition Position { get; private set; }

	public override void Serialize(BinaryWriter writer)
	{
		writer.Write(this.Position.X);
		writer.Write(this.Position.Y);
	}

	public override void Deserialize(BinaryReader reader)
	{
		// C# evaluates arguments left to right, so the first value read becomes X, matching
		// Serialize.
		this.Position = new GalaxyPosition(reader.ReadSingle(), reader.ReadSingle());
	}
}
