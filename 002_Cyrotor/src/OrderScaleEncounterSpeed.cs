/*
 * Carries an encounter GUID and a speed scale factor. Pack writes the GUID as a ulong and then the
 * factor as a 4-byte float, and Unpack reads them back in that order. The constructor is marked
 * Obsolete, so any call to it triggers a compiler warning.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderScaleEncounterSpeed : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderScaleEncounterSpeed";

    public override StaticString Path
    {
        get
        {
            return AuthenticationPath;
        }
    }

	[Order.Flow(Order.Control.Serialization)]
	public GameEntityGUID EncounterGUID { get; private set; }

	[Order.Flow(Order.Control.Serialization)]
	public float SpeedScaleFactor { get; private set; }
	
    /// <summary>
    /// The factor is stored without any range check.
    /// </summary>
    [Obsolete("Encounter speed change should be client side")]
    public OrderScaleEncounterSpeed(GameEntityGUID encounterGUID, float speedScaleFactor)
    {
        this.EncounterGUID = encounterGUID;
        this.SpeedScaleFactor = speedScaleFactor;
    }

	
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.EncounterGUID);
		// The float follows the GUID, so Unpack must read it second.
		writer.Write(this.SpeedScaleFactor);
	}

	
	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = reader.ReadUInt64();
		this.SpeedScaleFactor = reader.ReadSingle();
	}
}
