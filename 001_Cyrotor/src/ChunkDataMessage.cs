/*
 * Carries one slice of raw bytes tagged with a Guid that each sized or byte-array constructor
 * generates. Pack writes the base header, then the 16 Guid bytes, an int length and the bytes
 * themselves. Unpack reads the same fields in the same order. It rejects a negative length, or one
 * larger than the bytes left in the stream, before it allocates anything.
 */
using System;

using Cyrotor.Unity.Messaging;

public class ChunkDataMessage : Message
{

	#region Constructors

	public ChunkDataMessage(int length)
		: this()
	{
		this.Binary = new byte [length];
		this.Guid = Guid.NewGuid();
	}

	public ChunkDataMessage(byte [] binary)
		: this()
	{
		this.Binary = binary;
		this.Guid = Guid.NewGuid();
	}

	#endregion

	#region Private Constructors

	/// <summary>
	/// TranslateMessage's new() constraint needs this parameterless constructor. Unpack then fills
	/// Guid and Binary.
	/// </summary>
	public ChunkDataMessage()
		: base((short)MessageID.ChunkData)
	{

	}

	#endregion

	#region Properties

	public Guid Guid
	{
		get;
		private set;
	}

	public byte[] Binary
	{
		get;
		private set;
	}

	#endregion

	#region Methods

	public override string ToString()
	{
		// The placeholders are out of order: {1} is the Guid and {2} is the byte count.
		return string.Format("{0}: Binary.Length={2}, Guid={1}.", this.GetType().Name, this.Guid, this.Binary.Length);
	}

	#endregion

	#region Methods To Override

	protected override void Pack(Cyrotor.Unity.Messaging.BinaryWriter writer)
	{
		base.Pack(writer);

		writer.Write(this.Guid.ToByteArray());
		writer.Write(this.Binary.Length);
		// Write(byte[]) is not overridden by the custom writer, so the payload goes out unchanged
		// after its length prefix.
		writer.Write(this.Binary);
	}

	protected override void Unpack(Cyrotor.Unity.Messaging.BinaryReader reader)
	{
		base.Unpack(reader);

		this.Guid = new Guid(reader.ReadBytes(16));
		int length = reader.ReadInt32();
		long remainingBytes = reader.BaseStream.Length - reader.BaseStream.Position;
		// For example, a length of 500 with only 300 bytes left throws here.
		if (length < 0 || length > remainingBytes)
		{
			throw new System.IO.EndOfStreamException("Chunk length exceeds the message data.");
		}
		this.Binary = reader.ReadBytes(length);
	}

	#endregion

}
