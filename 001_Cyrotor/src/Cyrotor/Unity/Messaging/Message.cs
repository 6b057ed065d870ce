/*
 * Base type for every message. The header is a short ID followed by a 4-byte marker. Subclasses
 * override the virtual Pack and Unpack, call the base first, and then append or read their own
 * fields in matching order. Pack() serializes into one static MemoryStream, emptied before each
 * message, and returns a copy. Unpack(bytes) wraps the bytes in a reader and runs the virtual
 * Unpack.
 */
using System.IO;

namespace Cyrotor.Unity.Messaging
{
	#region Message

	/// <summary>
	/// Represents a message.
	/// </summary>
	public class Message : IMessage
	{
		#region Fields

		/// <summary>
		/// Created together with memoryStream on the first Pack(), and bound to it for every later
		/// call.
		/// </summary>
		private static BinaryWriter writer;

		private static MemoryStream memoryStream = null;

		private MemoryStream stream;

		#endregion

		#region Constructors And Finalizers

		public Message(short id)
		{
			this.ID = id;
		}

		internal Message()
		{

		}

		#endregion

		#region Properties defined by IMessage

		/// <summary>
		/// Gets the identifier of the message.
		/// </summary>
		public short ID
		{
			get;
			private set;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Any exception from Unpack is swallowed. A truncated buffer, such as one rejected by the
		/// chunk length checks, still returns a message whose fields hold whatever was read before
		/// the failure.
		/// </summary>
		public static T TranslateMessage<T>(ref byte [] buffer)
			where T : Message, new()
		{
			T message = new T();
			try
			{
				message.Unpack(buffer);
			}
			catch
			{
			}
			return message;
		}

		public byte [] Pack()
		{
			if (Message.memoryStream == null)
			{
				// This is only the initial capacity; MemoryStream grows past it if a message needs
				// more.
				Message.memoryStream = new MemoryStream(2097152);
				Message.writer = new BinaryWriter(Message.memoryStream);
			}

			Message.memoryStream.Seek(0, System.IO.SeekOrigin.Begin);
			// Rewinding and truncating keep the previous message's bytes out of this one.
			Message.memoryStream.SetLength(0);

			this.Pack(Message.writer);
			// ToArray copies exactly the written length, so the returned array stays valid after
			// the next Pack() reuses the stream.
			return Message.memoryStream.ToArray();
		}
		public void Unpack(byte [] bytes)
		{
			this.stream = new MemoryStream(bytes);
			using (BinaryReader reader = new BinaryReader(this.stream))
			using (Cyrotor.Unity.Debug.UnityProfilerSample sample = new Cyrotor.Unity.Debug.UnityProfilerSample("Unpack"))
			{
				this.Unpack(reader);
			}
		}
		#endregion

		protected virtual void Pack(BinaryWriter writer)
		{
			writer.Write(this.ID);
			// 0xEFEFEFEF is a uint literal, so the uint overload writes four bytes. Unpack reads
			// them back and discards them.
			writer.Write(0xEFEFEFEF);
		}

		protected virtual void Unpack(BinaryReader reader)
		{
			// ID is overwritten from the data, so the value in the bytes replaces whatever the
			// constructor set.
			this.ID = reader.ReadInt16();
			reader.ReadUInt32();
		}
	}

	#endregion

}
