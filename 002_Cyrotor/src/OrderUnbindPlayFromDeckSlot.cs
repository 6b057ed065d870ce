/*
 * Asks to clear one deck slot, identified by its index, for an empire. The index is written as an
 * Int32 after the base fields, and it appears in ToString for logging.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderUnbindPlayFromDeckSlot : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfDefense/OrderUnbindPlayFromDeckSlot");
	
	public override StaticString Path
	{
		get
		{
			return AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.ClientReadOnly)]
	public int DeckSlotIndex { get; set; }

	public OrderUnbindPlayFromDeckSlot(int empireIndex, int deckSlotIndex) : base(empireIndex)
	{
		this.DeckSlotIndex = deckSlotIndex;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(DeckSlotIndex);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		DeckSlotIndex = reader.ReadInt32();
	}

	/// <summary>
	/// Appends the slot index to the base order's text, so log lines show which slot was cleared.
	/// </summary>
	public override string ToString()
	{
		return string.Format("{0}, UnbindPlayFromDeckSlot: {1}", base.ToString(), DeckSlotIndex);
	}
}
