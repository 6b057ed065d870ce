/*
 * Describes a request to rename an alliance, carrying the alliance GUID and the new name. Pack
 * writes the GUID and then the name as a length-prefixed string, and Unpack reads them back in
 * that order.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderChangeAllianceName : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderChangeAllianceName";

	public override StaticString Path
	{
		get
		{
			return OrderChangeAllianceName.AuthenticationPath;
		}
	}

	public GameEntityGUID AllianceGUID
	{
		get;
		private set;
	}

	[Flow(Order.Control.Serialize)]
	public string LocalizedName
	{
		get;
		private set;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.AllianceGUID);
		writer.Write(this.LocalizedName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.AllianceGUID = reader.ReadUInt64();
		this.LocalizedName = reader.ReadString();
	}

	/// <summary>
	/// Uses the parameterless base constructor, so this order sets no empire index of its own.
	/// </summary>
	public OrderChangeAllianceName(GameEntityGUID allianceGuid, string localizedName)
	{
		this.AllianceGUID = allianceGuid;
		this.LocalizedName = localizedName;
	}

	public override string ToString()
	{
		return string.Format("{0}: {1} {2}", base.ToString(), this.AllianceGUID, this.LocalizedName);
	}
}
