/*
 * Carries a request to move an amount of population of one affinity within a star system,
 * optionally onto one specific planet. Path returns the planet-to-planet order's authentication
 * path, so both order types report the same path. Fields are packed as system GUID, planet GUID,
 * affinity and amount.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderTransferPopulationOnSystem : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderTransferPopulationOnSystem";

	[Flow(Control.Server)]
	public GameEntityGUID TargetSystemGUID { get; private set; }

	[Flow(Control.Server)]
	public GameEntityGUID TargetPlanetGUID { get; private set; }

	[Flow(Control.Server)]
	public StaticString Affinity { get; private set; }

	[Flow(Control.Server)]
	public int Amount { get; private set; }

	public override StaticString Path => OrderTransferPopulationFromPlanetToPlanet.AuthenticationPath;

	public OrderTransferPopulationOnSystem(int empireIndex, GameEntityGUID targetSystemGUID, StaticString affinity, int amount)
		: base(empireIndex)
	{
		// Only the system GUID is validated. Neither constructor checks the planet GUID.
		if (!targetSystemGUID.IsValid)
		{
			throw new System.ArgumentException("targetSystemGUID: game entity guid is not valid.");
		}
		TargetSystemGUID = targetSystemGUID;
		Affinity = affinity;
		Amount = amount;
		// Zero marks that no specific planet was given. The five-argument constructor overwrites
		// it after chaining to this one.
		TargetPlanetGUID = GameEntityGUID.Zero;
	}

	public OrderTransferPopulationOnSystem(int empireIndex, GameEntityGUID targetSystemGUID, StaticString affinity, int amount, GameEntityGUID targetPlanetGUID)
		: this(empireIndex, targetSystemGUID, affinity, amount)
	{
		TargetPlanetGUID = targetPlanetGUID;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(TargetSystemGUID);
		writer.Write(TargetPlanetGUID);
		writer.Write((string)Affinity);
		writer.Write(Amount);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		TargetSystemGUID = reader.ReadUInt64();
		TargetPlanetGUID = reader.ReadUInt64();
		Affinity = reader.ReadString();
		Amount = reader.ReadInt32();
	}
}
