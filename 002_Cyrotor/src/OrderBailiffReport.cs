/*
 * Carries a list of auction instructions for one empire. Pack writes a count followed by each
 * instruction's own packed form. Unpack reads the count and rebuilds each entry through
 * AuctionInstruction.Unpack, so the instruction's own format must match on both sides.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderBailiffReport : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheTreasury/OrderBailiffReport";

	public OrderBailiffReport(int empireIndex, List<AuctionInstruction> instructions) : base(empireIndex)
	{
		Instructions = instructions;
	}

	public override StaticString Path { get { return OrderBailiffReport.AuthenticationPath; } }

	[Flow(Control.Input)]
	public List<AuctionInstruction> Instructions { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// Instructions must be non-null here, since its Count is read directly.
		writer.Write(Instructions.Count);
		for (int i = 0; i < Instructions.Count; i++)
		{
			Instructions[i].Pack(writer);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		int numberOfInstructions = reader.ReadInt32();
		// The list is presized from the count read; a count of zero gives an empty list.
		Instructions = new List<AuctionInstruction>(numberOfInstructions);
		for (int i = 0; i < numberOfInstructions; i++)
		{
			Instructions.Add(AuctionInstruction.Unpack(reader));
		}
	}
}
