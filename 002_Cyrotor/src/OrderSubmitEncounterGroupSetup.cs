/*
 * An order that submits an encounter group's setup, identified by encounter GUID and group index,
 * with a flag marking an initial setup. The group setup is optional on the wire: Pack writes a
 * presence flag and only then the setup's own data. Unpack reads the flag to decide whether to
 * build a setup.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using Newtonsoft.Json;

public class OrderSubmitEncounterGroupSetup : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameClient/OrderSubmitEncounterGroupSetup";

	public OrderSubmitEncounterGroupSetup(GameEntityGUID encounterGUID, int groupIndex, EncounterGroupSetup groupSetup, bool isInitialSetup = false)
	{
		this.EncounterGUID = encounterGUID;
		this.GroupIndex = groupIndex;
		this.GroupSetup = groupSetup;
		this.IsInitialSetup = isInitialSetup;
	}

	public override StaticString Path
	{
		get
		{
			return OrderSubmitEncounterGroupSetup.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Both)]
	public GameEntityGUID EncounterGUID { get; private set; }

	[Order.Flow(Order.Control.Both)]
	public int GroupIndex { get; private set; }

	[Order.Flow(Order.Control.Both)]
	public bool IsInitialSetup { get; private set; }

	/// <summary>
	/// JsonIgnore keeps this property out of Newtonsoft.Json serialization, while the binary Pack
	/// and Unpack still carry it.
	/// </summary>
	[JsonIgnore]
	[Order.Flow(Order.Control.Both)]
	public EncounterGroupSetup GroupSetup { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EncounterGUID);
		writer.Write(this.GroupIndex);
		writer.Write(this.IsInitialSetup);
		writer.Write(this.GroupSetup != null);
		if (this.GroupSetup != null)
		{
			this.GroupSetup.Pack(writer);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = reader.ReadUInt64();
		this.GroupIndex = reader.ReadInt32();
		this.IsInitialSetup = reader.ReadBoolean();
		bool hasGroupSetup = reader.ReadBoolean();
		// When the flag is false nothing more is read, and GroundSetup keeps whatever value it
		// already had.
		if (hasGroupSetup)
		{
			this.GroupSetup = new EncounterGroupSetup();
			this.GroupSetup.Unpack(reader);
		}
	}
}
