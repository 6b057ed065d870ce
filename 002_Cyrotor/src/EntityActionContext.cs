/*
 * Base for action contexts. Its XML hooks and Dispose do nothing, and Load reports success. Each
 * subclass must supply its own binary Serialize and Deserialize, reading fields in the order it
 * writes them.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Serialization;

public abstract class EntityActionContext : ISerializable, IDisposable
{
	public EntityActionContext()
	{
	}

	public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public virtual bool Load()
	{
		return true;
	}

	public abstract void Serialize(BinaryWriter writer);

	public abstract void Deserialize(BinaryReader reader);

	public virtual void Dispose()
	{
	}
}
