/*
 * Asks to switch on privateer behaviour for one fleet of an empire. The fleet is identified by a
 * raw UInt64 rather than a GameEntityGUID, so it is written and read without any cast.
 */
using System;
using System.IO;

using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class OrderTurnOnPrivateers : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfDomesticAffairs/OrderTurnOnPrivateers");

	public override StaticString Path
	{
		get
		{
			return AuthenticationPath;
		}
	}

    [Flow(Order.Control.ClientReadOnly)]
    public UInt64 FleetGuid {get; private set;}

    /// <summary>
    /// The GUID is stored as given. Nothing here checks that it names a fleet.
    /// </summary>
    public OrderTurnOnPrivateers(int empireIndex, UInt64 fleetGuid)
        : base(empireIndex)
    {
        this.FleetGuid = fleetGuid;
    }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.FleetGuid);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.FleetGuid = reader.ReadUInt64();
	}
}
