/*
 * Galaxy-path context that also points to a colonized star system. Only the system's GUID is
 * saved: as an XML attribute, and in binary as a 64-bit value after the base path data. Load turns
 * the GUID back into the entity through the entity repository, so for an instance built empty,
 * Load must run after reading before ColonizedStarSystem is used.
 */
using System.IO;

public class EntityActionContext_GalaxyPathAndSystem : EntityActionContext_GalaxyPath
{
	private ColonizedStarSystem colonizedStarSystem;

	public EntityActionContext_GalaxyPathAndSystem(ColonizedStarSystem colonizedStarSystem, GalaxyPath path) : base(path, true)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
	}

	public EntityActionContext_GalaxyPathAndSystem()
	{
	}

	public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.ColonizedStarSystemGUID = serializer.SerializeAttribute<GameEntityGUID>("ColonizedStarSystemGUID", this.ColonizedStarSystemGUID);
	}

	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		// Nothing is added here, because the GUID is saved as an attribute.
		base.SerializeElements(serializer, versionProvider);
	}

	public GameEntityGUID ColonizedStarSystemGUID { get; private set; }

	public ColonizedStarSystem ColonizedStarSystem
	{
		get
		{
			return this.colonizedStarSystem;
		}
		// Keeps the GUID in step with the entity. Null maps to GameEntityGUID.Zero, which Load
		// asserts against.
		private set
		{
			this.colonizedStarSystem = value;
			this.ColonizedStarSystemGUID = ((value == null) ? GameEntityGUID.Zero : value.GUID);
		}
	}

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		Game.Assert(this.ColonizedStarSystemGUID != GameEntityGUID.Zero, "{0} has an invalid GameEntityGUID", new object[]
		{
			base.GetType()
		});
		IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
		ColonizedStarSystem colonizedStarSystem;
		if (gameEntityRepositoryService.TryGetValue<ColonizedStarSystem>(this.ColonizedStarSystemGUID, out colonizedStarSystem))
		{
			this.ColonizedStarSystem = colonizedStarSystem;
		}
		else
		{
			// When the GUID is not in the repository, the previous reference is kept and Load logs
			// a warning and reports failure.
			Game.LogWarning("Could not retrieve entity #{0}", new object[]
			{
				this.ColonizedStarSystemGUID
			});
			return false;
		}
		return true;
	}

	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);
		writer.Write((ulong)this.ColonizedStarSystemGUID);
	}

	public override void Deserialize(BinaryReader reader)
	{
		// The base path and flag come first, matching the write order in Serialize.
		base.Deserialize(reader);
		this.ColonizedStarSystemGUID = (GameEntityGUID)reader.ReadUInt64();
	}

	public override void Dispose()
	{
		base.Dispose();
		// Assigning through the setter zeroes the stored GUID as well.
		this.ColonizedStarSystem = null;
	}
}
