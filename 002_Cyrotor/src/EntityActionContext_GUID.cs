/*
 * Context that refers to an entity only by its GUID and never resolves it. The GUID is stored as
 * the XML attribute "GUID" and in binary as one 64-bit value.
 */
using System;
using System.IO;
using Cyrotor.Serialization;

public class EntityActionContext_GUID : EntityActionContext
{
	public EntityActionContext_GUID()
	{
	}

	public EntityActionContext_GUID(GameEntityGUID guid)
	{
		// The constructor rejects invalid GUIDs; the parameterless constructor leaves the default
		// value.
		if (!guid.IsValid)
		{
			throw new Cyrotor.Diagnostics.Exception("The given guid is invalid.");
		}
		this.GUID = guid;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public GameEntityGUID GUID { get; private set; }

	public override void Serialize(BinaryWriter writer)
	{
		writer.Write((ulong)this.GUID);
	}

	public override void Deserialize(BinaryReader reader)
	{
		this.GUID = (GameEntityGUID)reader.ReadUInt64();
	}

	public override string ToString()
	{
		return "GUID#" + this.GUID;
	}
}
