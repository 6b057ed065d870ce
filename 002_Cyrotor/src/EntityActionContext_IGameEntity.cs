/*
 * Base for contexts that point to one game entity. Only the entity's GUID is saved, as the XML
 * attribute "EntityGUID" or as a 64-bit binary value. Load then fetches the entity from the
 * repository, so for an instance built empty, the typed getters in subclasses return null until
 * Load succeeds.
 */
using System;
using System.IO;
using Cyrotor.Serialization;

public class EntityActionContext_IGameEntity : EntityActionContext
{
	private IGameEntity privateGameEntity;

	public EntityActionContext_IGameEntity()
	{
	}

	public EntityActionContext_IGameEntity(IGameEntity entity)
	{
		if (entity == null)
		{
			throw new Cyrotor.Diagnostics.Exception("The given IGameEntity cannot be null.");
		}
		this.IGameEntity = entity;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.GUID = serializer.SerializeAttribute<GameEntityGUID>("EntityGUID", this.GUID);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public GameEntityGUID GUID { get; private set; }

	public IGameEntity IGameEntity
	{
		get
		{
			return this.privateGameEntity;
		}
		// Setting the entity also sets GUID; null gives GameEntityGUID.Zero, which Load asserts
		// against.
		protected set
		{
			this.privateGameEntity = value;
			this.GUID = ((value != null) ? value.GUID : GameEntityGUID.Zero);
		}
	}

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		Game.Assert(this.GUID != GameEntityGUID.Zero, "{0} has an invalid GameEntityGUID", new object[]
		{
			base.GetType()
		});
		IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
		IGameEntity iGameEntity;
		if (gameEntityRepositoryService.TryGetValue(this.GUID, out iGameEntity))
		{
			this.IGameEntity = iGameEntity;
		}
		else
		{
			// When the GUID is not in the repository, the previous entity is kept and Load reports
			// failure.
			Game.LogWarning("Could not retrieve entity #{0}", new object[]
			{
				this.GUID
			});
			return false;
		}
		return true;
	}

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
		// Prints the entity and its type once resolved, and only the GUID otherwise.
		if (this.IGameEntity != null)
		{
			return string.Format("{0} ({1})", this.IGameEntity, this.IGameEntity.GetType());
		}
		return "Entity #" + this.GUID;
	}

	public override void Dispose()
	{
		base.Dispose();
		// Clears the reference, and through the setter also zeroes the GUID.
		this.IGameEntity = null;
	}
}
