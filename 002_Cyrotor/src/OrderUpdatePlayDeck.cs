/*
 * Replaces an empire's play deck with a list of slot-to-play bindings. Pack writes a count and
 * then, for each binding, its slot index and play name. A null name is sent as an empty string,
 * and Unpack turns an empty string back into null. Unpack reuses the existing list when one is
 * present.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderUpdatePlayDeck : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfDefense/OrderUpdatePlayDeck");
	
	public override StaticString Path
	{
		get
		{
			return AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.ClientReadOnly)]
	public List<PlayDeckSlotBindings> SlotBindings { get; private set; }

	/// <summary>
	/// One binding pairs a deck slot index with a play name. A null name means no play.
	/// </summary>
	public struct PlayDeckSlotBindings
	{
		public int SlotIndex;
		public StaticString PlayName;

		public PlayDeckSlotBindings(int slotIndex, StaticString playName)
		{
			SlotIndex = slotIndex;
			PlayName = playName;
		}
	}

	/// <summary>
	/// Rejects a null list, because Pack reads its Count. The list is kept by reference.
	/// </summary>
	public OrderUpdatePlayDeck(int empireIndex, List<PlayDeckSlotBindings> slotBindings) : base(empireIndex)
	{
		if (slotBindings == null)
		{
			throw new ArgumentNullException("slotBindings");
		}
		SlotBindings = slotBindings;
	}

	/// <summary>
	/// Uses the array index as the slot number and skips null or empty names. For example, {"A",
	/// "", "B"} gives the bindings (0, A) and (2, B).
	/// </summary>
	private OrderUpdatePlayDeck(int empireIndex, string[] plays) : base(empireIndex)
	{
		this.SlotBindings = new List<PlayDeckSlotBindings>();
		for (int slotIndex = 0; slotIndex < plays.Length; slotIndex++)
		{
			string playName = plays[slotIndex];
			if (!string.IsNullOrEmpty(playName))
			{
				PlayDeckSlotBindings slotBinding = new PlayDeckSlotBindings
				{
					PlayName = playName,
					SlotIndex = slotIndex
				};
				SlotBindings.Add(slotBinding);
			}
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(SlotBindings.Count);
		for (int i = 0; i < SlotBindings.Count; i++)
		{
			writer.Write(SlotBindings[i].SlotIndex);
			// A null name is written as an empty string, because BinaryWriter.Write rejects null.
			string text = (SlotBindings[i].PlayName != null) ? SlotBindings[i].PlayName.ToString() : string.Empty;
			writer.Write(text);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		int count = ReadCount(reader);
		// An existing list is cleared and refilled rather than replaced, so any holder of that
		// list sees the new bindings.
		if (SlotBindings == null)
		{
			SlotBindings = new List<PlayDeckSlotBindings>(count);
		}
		else
		{
			SlotBindings.Clear();
		}
		for (int i = 0; i < count; i++)
		{
			int slotIndex = reader.ReadInt32();
			string playName = reader.ReadString();
			// This reverses the empty-string encoding from Pack, so a null name round-trips as
			// null.
			StaticString playNameStaticString = (!string.IsNullOrEmpty(playName)) ? playName : null;
			SlotBindings.Add(new PlayDeckSlotBindings(slotIndex, playNameStaticString));
		}
	}

	private static int ReadCount(BinaryReader reader)
	{
		int count = reader.ReadInt32();
		Stream stream = reader.BaseStream;
		if (stream.CanSeek && count > stream.Length - stream.Position)
		{
			throw new EndOfStreamException();
		}
		return count;
	}

	public override string ToString()
	{
		return string.Format("{0}, UpdatePlayDeck", base.ToString());
	}
} 
