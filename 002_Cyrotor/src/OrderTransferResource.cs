/*
 * Carries a request to transfer an amount of a named resource, optionally tied to a context entity
 * by its GUID.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderTransferResource : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheTreasury/OrderTransferResource";

	/// <summary>
	/// These properties have no Flow attribute. ResourceName is the only one with a public setter.
	/// </summary>
	public GameEntityGUID ContextGUID { get; private set; }

	public StaticString ResourceName { get; set; }

	public float Amount { get; private set; }

	public override StaticString Path => AuthenticationPath;

	public OrderTransferResource(int empireIndex, GameEntityGUID contextGuid, StaticString resourceName, float amount)
		: base(empireIndex)
	{
		ContextGUID = contextGuid;
		ResourceName = resourceName;
		Amount = amount;
	}

	/// <summary>
	/// Without a context the GUID is set to Zero, which is still written and read like any other
	/// GUID.
	/// </summary>
	public OrderTransferResource(int empireIndex, StaticString resourceName, float amount)
		: base(empireIndex)
	{
		ContextGUID = GameEntityGUID.Zero;
		ResourceName = resourceName;
		Amount = amount;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(ContextGUID);
		writer.Write((string)ResourceName);
		// Amount is a float and is sent as a 4-byte single, which Unpack reads back with
		// ReadSingle.
		writer.Write(Amount);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		ContextGUID = reader.ReadUInt64();
		ResourceName = reader.ReadString();
		Amount = reader.ReadSingle();
	}

	public override string ToString()
	{
		return $"{base.ToString()}, ContextGUID: {ContextGUID}, ResourceName: {ResourceName}, Amount: {Amount}";
	}
}
