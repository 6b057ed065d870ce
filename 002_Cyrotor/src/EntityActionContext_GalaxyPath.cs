/*
 * Context carrying a galaxy path and a flag for whether moving along it starts by itself. XML
 * keeps the flag as an attribute and the path as an element. Binary writes the path first and the
 * flag after it.
 */
using System;
using System.IO;
using Cyrotor.Serialization;

public class EntityActionContext_GalaxyPath : EntityActionContext
{
	public EntityActionContext_GalaxyPath()
	{
		// An instance built empty starts with the flag set, the same default as the other
		// constructor.
		this.StartAutomatically = true;
	}

	public EntityActionContext_GalaxyPath(GalaxyPath path, bool startAutomatically = true)
	{
		if (path == null)
		{
			throw new Cyrotor.Diagnostics.Exception("The given path cannot be null.");
		}
		this.Path = path;
		this.StartAutomatically = startAutomatically;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.StartAutomatically = serializer.SerializeAttribute<bool>("StartAutomatically", this.StartAutomatically);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.Path = serializer.SerializeElement<GalaxyPath>("Path", this.Path);
	}

	public GalaxyPath Path { get; private set; }

	public bool StartAutomatically { get; private set; }

	public override void Serialize(BinaryWriter writer)
	{
		this.Path.Serialize(writer);
		writer.Write(this.StartAutomatically);
	}

	public override void Deserialize(BinaryReader reader)
	{
		// An existing path object is reused and filled in; a new one is created only when none is
		// set.
		if (this.Path == null)
		{
			this.Path = new GalaxyPath();
		}
		this.Path.Deserialize(reader);
		this.StartAutomatically = reader.ReadBoolean();
	}

	public override string ToString()
	{
		return this.Path.ToString();
	}
}
