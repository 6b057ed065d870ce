/*
 * Asks to bind an encounter play to a deck slot for one empire, carrying the slot index and the
 * play's name. The two-argument constructor passes -1 as the slot index. DeckSlotIndex has a
 * public setter and is marked input-output. Pack and Unpack keep the order slot index, then name.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderBindPlayToDeckSlot : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderBindPlayToDeckSlot";

	public OrderBindPlayToDeckSlot(int empireIndex, EncounterPlayDefinition playDefinition) : this(empireIndex, playDefinition, -1)
	{
	}

	public OrderBindPlayToDeckSlot(int empireIndex, EncounterPlayDefinition playDefinition, int deckSlotIndex) : base(empireIndex)
	{
		// A null play definition is rejected before any field is set, because its Name is read
		// below.
		if (playDefinition == null)
		{
			throw new ArgumentNullException("playDefinition");
		}

		this.DeckSlotIndex = deckSlotIndex;
		this.PlayName = (string)playDefinition.Name;
	}

	public override StaticString Path { get { return OrderBindPlayToDeckSlot.AuthenticationPath; } }

	[Flow(Control.InputOutput)]
	public int DeckSlotIndex { get; set; }

	[Flow(Control.Input)]
	public string PlayName { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.DeckSlotIndex);
		writer.Write(this.PlayName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.DeckSlotIndex = reader.ReadInt32();
		this.PlayName = reader.ReadString();
	}

	public override string ToString()
	{
		return string.Format("{0}, BindPlayToDeckSlot: {1}, SlotIndex: {2}", base.ToString(), this.PlayName, this.DeckSlotIndex);
	}
}
