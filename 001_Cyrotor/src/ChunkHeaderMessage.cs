/*
 * Describes a chunked transfer with an inner message type, a total length and an ordered list of
 * Guids. Pack writes the base header, a short, an int, the Guid count and then 16 bytes per Guid.
 * Unpack mirrors that order. Before reading the Guids, it checks the count against the bytes
 * remaining, so a corrupt count cannot make it loop past the data. It reuses the existing list
 * rather than allocating a new one.
 */
using System;
using System.Collections.Generic;

using Cyrotor.Unity.Messaging;

public class ChunkHeaderMessage : Message
{

	#region Constructors

	public ChunkHeaderMessage(short innerMessageType, int length)
		: this()
	{
		this.InnerMessageType = innerMessageType;
		this.Length = length;
	}

	#endregion

	#region Private Constructors

	public ChunkHeaderMessage()
		: base((short)MessageID.ChunkHeader)
	{
		// The list exists from construction, so Pack and ToString work before any Guid is added.
		this.ChunkGuids = new List<Guid>();
	}

	#endregion

	#region Properties

	public short InnerMessageType
	{
		get;
		private set;
	}

	public int Length
	{
		get;
		private set;
	}

	public List<Guid> ChunkGuids
	{
		get;
		private set;
	}

	#endregion

	#region Methods

	public override string ToString()
	{
		string chunkGuids = string.Empty;
		for (int i = 0; i < this.ChunkGuids.Count; i++)
		{
			chunkGuids += (i == 0 ? string.Empty : ",") + this.ChunkGuids[i];
		}

		// Length is placeholder {3}, after the Guid list {2}.
		return string.Format("{0}: InnerMessageType={1}, Length={3} ChunkGuids=({2}).", this.GetType().Name, this.InnerMessageType, chunkGuids, this.Length);
	}

	#endregion

	#region Methods To Override

	protected override void Pack(Cyrotor.Unity.Messaging.BinaryWriter writer)
	{
		base.Pack(writer);

		writer.Write(this.InnerMessageType);
		writer.Write(this.Length);
		// The count comes first so Unpack knows how many 16-byte blocks follow.
		writer.Write(this.ChunkGuids.Count);
		for (int i = 0; i < this.ChunkGuids.Count; i++)
		{
			writer.Write(this.ChunkGuids[i].ToByteArray());
		}
	}

	protected override void Unpack(Cyrotor.Unity.Messaging.BinaryReader reader)
	{
		base.Unpack(reader);

		this.InnerMessageType = reader.ReadInt16();
		this.Length = reader.ReadInt32();

		int chunkGuidsCount = reader.ReadInt32();
		long remainingBytes = reader.BaseStream.Length - reader.BaseStream.Position;
		// Each Guid takes 16 bytes, so with 40 bytes left at most 2 (40 / 16) are allowed, and a
		// count of 3 throws.
		if (chunkGuidsCount < 0 || chunkGuidsCount > remainingBytes / 16)
		{
			throw new System.IO.EndOfStreamException("Chunk guid count exceeds the message data.");
		}
		// Reset the ChunkGuids list, but keep it's allocated size to improve performance (amortized cost is O(1) to add)
		if (this.ChunkGuids == null)
			this.ChunkGuids = new List<Guid>(chunkGuidsCount);
		else
			this.ChunkGuids.Clear();

		// The Guids are appended in the order they were packed, which keeps their sequence
		// meaningful to the receiver.
		for (int i = 0; i < chunkGuidsCount; i++)
		{
			this.ChunkGuids.Add(new Guid(reader.ReadBytes(16)));
		}
		
	}
	#endregion

}
