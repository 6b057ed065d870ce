/*
 * Describes a request to set a colonized star system to a given state. Pack writes the system GUID
 * and then the state as one byte, and Unpack reads a UInt64 and a byte back in that order.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderChangeStarSystemState : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderChangeStarSystemState";

	public override StaticString Path
	{
		get
		{
			return OrderChangeStarSystemState.AuthenticationPath;
		}
	}

	public GameEntityGUID ColonizedStarSystemGUID
	{
		get;
		private set;
	}

	/// <summary>
	/// Publicly settable, so the state can be changed after construction and before Pack.
	/// </summary>
	public StarSystemState StarSystemState
	{
		get;
		set;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ColonizedStarSystemGUID);
		// Stored as one byte, so only enum values 0 to 255 survive the round trip; a larger
		// underlying value would be truncated by the cast.
		writer.Write((byte)this.StarSystemState);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ColonizedStarSystemGUID = reader.ReadUInt64();
		this.StarSystemState = (StarSystemState)reader.ReadByte();
	}

	public override string ToString()
	{
		return string.Format("{0}, ColonizedStarSystemGUID: {1}, StarSystemState: {2}", base.ToString(), this.ColonizedStarSystemGUID, this.StarSystemState);
	}

	public OrderChangeStarSystemState(int empireIndex, GameEntityGUID colonizedStarSystemGuid, StarSystemState starSystemState) : base(empireIndex)
	{
		this.ColonizedStarSystemGUID = colonizedStarSystemGuid;
		this.StarSystemState = starSystemState;
    }


}
