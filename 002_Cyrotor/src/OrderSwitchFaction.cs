/*
 * Carries a request to switch the faction of the empire at a given index, writing that index and
 * the faction name after the base fields.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderSwitchFaction : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderSwitchFaction";

	[Flow(Control.Server)]
	public int EmpireIndex { get; private set; }

	[Flow(Control.Server)]
	public StaticString FactionName { get; private set; }

	public override StaticString Path => AuthenticationPath;

	/// <summary>
	/// There is no base(empireIndex) call here. The index is kept in this class's own EmpireIndex
	/// property, which Pack serializes.
	/// </summary>
	public OrderSwitchFaction(int empireIndex, StaticString factionName)
	{
		EmpireIndex = empireIndex;
		FactionName = factionName;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(EmpireIndex);
		writer.Write((string)FactionName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		EmpireIndex = reader.ReadInt32();
		FactionName = reader.ReadString();
	}
}
