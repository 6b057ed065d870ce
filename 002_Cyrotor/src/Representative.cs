/*
 * A single council seat with an affinity and a politics definition. It is saved as its owner's
 * GUID plus a politics reference resolved through the database. OnLoad re-links Council through
 * the entity repository using the saved GUID whenever the link is missing or points at a different
 * owner.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

public class Representative : ISerializable
{
	public Representative(Council council, StaticString affinity, PoliticsDefinition politicsDefinition)
	{
		this.Council = council;
		this.Affinity = affinity;
		this.Politics = politicsDefinition;
	}

	protected Representative()
	{
	}

	public Council Council { get; private set; }

	public StaticString Affinity { get; set; }

	public PoliticsDefinition Politics { get; private set; }

	public void OnLoad()
	{
		// If the repository lookup fails, Council keeps its current value, which may be null.
		if (this.Council == null || this.Council.Owner.GUID != this.ownerGuid)
		{
			IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
			IGameEntity gameEntity;
			if (gameEntityRepositoryService.TryGetValue(this.ownerGuid, out gameEntity))
			{
				// The found entity is cast to ICouncilOwner, and its council becomes this seat's
				// council.
				this.Council = ((ICouncilOwner)gameEntity).GetCouncil();
			}
		}
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		// Writes the current owner's GUID when a council is linked, otherwise the stored one; the
		// value read back is kept as ownerGuid for OnLoad.
		this.ownerGuid = (GameEntityGUID)serializer.SerializeAttribute<ulong>("Owner", (ulong)((this.Council != null) ? this.Council.Owner.GUID : this.ownerGuid));
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// Politics is saved as a reference into the PoliticsDefinition database and resolved from
		// that database on load.
		DatabaseElementSerializer<PoliticsDefinition> element = new DatabaseElementSerializer<PoliticsDefinition>(this.Politics, Databases.GetDatabase<PoliticsDefinition>(false));
		element = serializer.SerializeElement<DatabaseElementSerializer<PoliticsDefinition>>("Politics", element);
		this.Politics = element.Element;
	}

	private GameEntityGUID ownerGuid;
}
