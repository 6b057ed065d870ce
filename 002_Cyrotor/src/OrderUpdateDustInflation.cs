/*
 * Carries a single server-set float, the global dust production. It is written after the base
 * order fields and read back as a Single.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderUpdateDustInflation : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderUpdateDustInflation");

	public override StaticString Path
	{
		get
		{
			return AuthenticationPath;
		}
	}

	/// <summary>
	/// This property is never set by a constructor. It must be assigned before Pack, or the default
	/// 0 is sent.
	/// </summary>
	[Order.Flow(Order.Control.ServerReadWrite)]
	public float DustGlobalProduction { get; set; }

	public OrderUpdateDustInflation()
	{
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(DustGlobalProduction);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		DustGlobalProduction = reader.ReadSingle();
	}

	public override string ToString()
	{
		return string.Format("{0}; DustGlobalProduction: {1}", base.ToString(), DustGlobalProduction);
	}
}
