/*
 * Describes an order that applies a temporary effect, named by its definition, to a target entity
 * for an empire. The definition name and then the target GUID are serialized after the base
 * fields.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderStartTemporaryEffect : Order
{
	public override StaticString Path
	{
		get
		{
			return OrderStartTemporaryEffect.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.ServerAndClientToServer)]
	public StaticString DefinitionName { get; private set; }

	[Order.Flow(Order.Control.ServerAndClientToServer)]
	public GameEntityGUID TargetGUID { get; private set; }

	/// <summary>
	/// The empire index goes to the base order. Both properties have private setters, so after
	/// construction only Unpack changes them.
	/// </summary>
	public OrderStartTemporaryEffect(int empireIndex, StaticString definitionName, GameEntityGUID targetGUID) : base(empireIndex)
	{
		this.DefinitionName = definitionName;
		this.TargetGUID = targetGUID;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.DefinitionName);
		writer.Write((ulong)this.TargetGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		// The read order must match Pack: the name's length-prefixed string first, then the 8-byte
		// GUID.
		base.Unpack(reader);
		this.DefinitionName = reader.ReadString();
		this.TargetGUID = reader.ReadUInt64();
	}

	public static StaticString AuthenticationPath = "DepartmentOfDevelopment/OrderStartTemporaryEffect";
}
