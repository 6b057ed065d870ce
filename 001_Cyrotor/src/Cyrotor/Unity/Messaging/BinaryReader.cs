/*
 * Reads primitive values in big-endian byte order on any host. Each read fills a static buffer
 * shared by every instance, reverses the bytes on little-endian hosts and converts them with
 * BitConverter. A string is a 4-byte length followed by that many bytes, decoded with the reader's
 * Encoding.
 */
using System;
using System.Text;

namespace Cyrotor.Unity.Messaging
{
	public class BinaryReader : System.IO.BinaryReader
	{
		private const int BufferAllocationBlocSize = 4096;

		/// <summary>
		/// Starts at 4096 bytes and only grows, in 4096-byte steps, when a long string needs more
		/// room.
		/// </summary>
		private static byte[] buffer;

		public Encoding Encoding { get; private set; }

		static BinaryReader()
		{
			buffer = new byte[4096];
		}

		public BinaryReader(System.IO.Stream input)
			: base(input)
		{
			Encoding = Encoding.UTF8;
		}

		public BinaryReader(System.IO.Stream input, Encoding encoding)
			: base(input, encoding)
		{
			Encoding = encoding;
		}

		public override bool ReadBoolean()
		{
			InternalReadBytes(1);
			return BitConverter.ToBoolean(buffer, 0);
		}

		public override char ReadChar()
		{
			InternalReadBytes(2);
			return BitConverter.ToChar(buffer, 0);
		}

		public override double ReadDouble()
		{
			InternalReadBytes(8);
			return BitConverter.ToDouble(buffer, 0);
		}

		public override short ReadInt16()
		{
			InternalReadBytes(2);
			return BitConverter.ToInt16(buffer, 0);
		}

		public override int ReadInt32()
		{
			InternalReadBytes(4);
			return BitConverter.ToInt32(buffer, 0);
		}

		public override long ReadInt64()
		{
			InternalReadBytes(8);
			return BitConverter.ToInt64(buffer, 0);
		}

		public override float ReadSingle()
		{
			InternalReadBytes(4);
			return BitConverter.ToSingle(buffer, 0);
		}

		public override string ReadString()
		{
			// The length prefix is also read big-endian through the overridden ReadInt32. A length
			// of zero or less gives an empty string.
			int byteCount = ReadInt32();
			if (byteCount > 0)
			{
				int offset = 0;
				while (offset < byteCount)
				{
					int count = System.Math.Min(byteCount - offset, 4096);
					// For a 5000-byte string the first 4096-byte chunk grows the buffer to 8192,
					// and the remaining 904 bytes then fit.
					if (offset + count >= buffer.Length)
					{
						int newBufferSize = (offset + count) / 4096 * 4096 + 4096;
						Array.Resize(ref buffer, newBufferSize);
					}
					// Read can return fewer bytes than asked for, so the loop continues from the
					// new offset; a return of zero means the stream ended too early.
					int read = Read(buffer, offset, count);
					if (read <= 0)
					{
						throw new System.IO.EndOfStreamException();
					}
					offset += read;
				}
				return Encoding.GetString(buffer, 0, byteCount);
			}
			return string.Empty;
		}

		public override ushort ReadUInt16()
		{
			InternalReadBytes(2);
			return BitConverter.ToUInt16(buffer, 0);
		}

		public override uint ReadUInt32()
		{
			InternalReadBytes(4);
			return BitConverter.ToUInt32(buffer, 0);
		}

		public override ulong ReadUInt64()
		{
			InternalReadBytes(8);
			return BitConverter.ToUInt64(buffer, 0);
		}

		private void InternalReadBytes(int count)
		{
			int offset = 0;
			while (offset < count)
			{
				int read = Read(buffer, offset, count - offset);
				if (read <= 0)
				{
					throw new System.IO.EndOfStreamException();
				}
				offset += read;
			}
			if (BitConverter.IsLittleEndian)
			{
				// For 4 bytes this swaps positions 0 and 3, then 1 and 2; a single byte is left as
				// it is.
				for (int i = 0; i < count >> 1; i++)
				{
					byte b = buffer[i];
					buffer[i] = buffer[count - i - 1];
					buffer[count - i - 1] = b;
				}
			}
		}
	}
}
