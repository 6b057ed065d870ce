/*
 * Context for a wrecked mothership, kept as the node it lies on plus the mothership's GUID. Both
 * values are saved, as XML elements or as binary values. Load rebuilds the node from its position.
 * The wreck itself is looked up on that node by GUID the first time it is read, and then cached.
 */
using System.IO;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

public class EntityActionContext_WreckedMothership : EntityActionContext
{
	private GameEntityGUID mothershipGUID;

	private NodePosition nodePosition;

	/// <summary>
	/// Cache filled by the first read of WreckedMothership.
	/// </summary>
	private WreckedMothership privateWreckedMothership;

	private GameNode privateGameNode;

	public EntityActionContext_WreckedMothership(WreckedMothership wreckedMothership)
	{
		// Assigning through the setter records the node's position, which is the value that gets
		// saved.
		this.GameNode = wreckedMothership.GameNode;
		this.mothershipGUID = wreckedMothership.Mothership.GUID;
	}

	protected EntityActionContext_WreckedMothership()
	{
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.nodePosition = serializer.SerializeElement<NodePosition>("NodePosition", this.nodePosition);
		this.mothershipGUID = serializer.SerializeElement<GameEntityGUID>("MothershipGUID", this.mothershipGUID);
	}

	public GameNode GameNode
	{
		get
		{
			return this.privateGameNode;
		}
		private set
		{
			this.privateGameNode = value;
			this.nodePosition = ((value != null) ? value.NodePosition : NodePosition.Invalid);
		}
	}

	public WreckedMothership WreckedMothership
	{
		get
		{
			if (this.privateWreckedMothership == null)
			{
				// GameNode must already be set, either by the public constructor or by Load,
				// before the first access.
				this.privateWreckedMothership = this.GameNode.GetWreckedMothership(this.mothershipGUID);
			}
			return this.privateWreckedMothership;
		}
	}

	public Mothership Mothership
	{
		get
		{
			return this.WreckedMothership.Mothership;
		}
	}

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		IPositioningService positioningService = Services.GetService<IPositioningService>();
		Game.AssertNotNull(positioningService);
		// Assigns the field directly and skips the setter, so the position that was read stays as
		// it is.
		this.privateGameNode = positioningService.GetGameNode(this.nodePosition);
		Game.AssertNotNull(this.privateGameNode);
		// Reading the property here fills the wreck cache while loading, and the assertions check
		// that both the wreck and its mothership were found.
		Game.AssertNotNull(this.WreckedMothership);
		Game.AssertNotNull(this.Mothership);
		return true;
	}

	public override void Serialize(BinaryWriter writer)
	{
		// Binary order is GUID then position, and Deserialize reads them in the same order.
		writer.Write((ulong)this.mothershipGUID);
		NodePosition.Serialize(writer, this.nodePosition);
	}

	public override void Deserialize(BinaryReader reader)
	{
		this.mothershipGUID = (GameEntityGUID)reader.ReadUInt64();
		this.nodePosition = NodePosition.Deserialize(reader);
	}
}
