/*
 * Carries one flag for an empire to block or unblock manpower-empty events. After the base order
 * data, the flag is the only value written and read.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderBlockManpowerEmptyEvents : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderBlockManpowerEmptyEvents";

	public OrderBlockManpowerEmptyEvents(int empireIndex, bool block) : base(empireIndex)
	{
		this.Block = block;
	}

	public override StaticString Path { get { return OrderBlockManpowerEmptyEvents.AuthenticationPath; } }

	[Flow(Control.Default)]
	public bool Block { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(Block);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Block = reader.ReadBoolean();
	}
}
