/*
 * Lists an empire's starting ships to retrofit, each pairing a ship GUID with the GUID of its new
 * design. The array is written as a count followed by two GUIDs per ship, and read back in the
 * same order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderUpgradeStartingShips : Order
{
    public struct ShipRetrofitData
    {
        public GameEntityGUID ShipGUID;
        public GameEntityGUID NewShipDesignGUID;
		
        /// <summary>
        /// A ship given on its own gets Zero as its new design GUID.
        /// </summary>
        public ShipRetrofitData(GameEntityGUID shipGUID)
            : this(shipGUID, GameEntityGUID.Zero)
		{ }
        
        public ShipRetrofitData(GameEntityGUID shipGUID, GameEntityGUID newShipDesignGUID)
        {
            this.ShipGUID = shipGUID;
            this.NewShipDesignGUID = newShipDesignGUID;
        }
    }

    public static new StaticString AuthenticationPath = "DepartmentOfDefense/OrderUpgradeStartingShips";

    public OrderUpgradeStartingShips(int empireIndex)
        : base(empireIndex)
    {
        // Starts as an empty array, so Pack can write a count of zero without a null check.
        ShipsToRetrofit = new ShipRetrofitData[0];
    }

    public override StaticString Path
    {
        get { return OrderUpgradeStartingShips.AuthenticationPath; }
    }

    [Order.Flow(Order.Control.Optional)]
    public ShipRetrofitData[] ShipsToRetrofit { get; set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write(ShipsToRetrofit.Length);

        for (int i = 0; i < ShipsToRetrofit.Length; i++)
        {
            writer.Write((ulong)ShipsToRetrofit[i].ShipGUID);
            writer.Write((ulong)ShipsToRetrofit[i].NewShipDesignGUID);
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        int count = reader.ReadInt32();
        // Unpack always replaces the array with a new one sized from the count it reads.
        ShipsToRetrofit = new ShipRetrofitData[count];
        for (int i = 0; i < ShipsToRetrofit.Length; i++)
        {
            GameEntityGUID shipGUID = (GameEntityGUID)reader.ReadUInt64();
            GameEntityGUID newShipDesignGUID = (GameEntityGUID)reader.ReadUInt64();

            this.ShipsToRetrofit[i] = new ShipRetrofitData(shipGUID, newShipDesignGUID);
        }
    }
}
