/*
 * Writes every fixed-size primitive in big-endian order, whatever the machine's own byte order.
 * Each numeric Write gets its bytes from BitConverter. InternalWriteBytes then reverses them on
 * little-endian machines into one static buffer shared by all instances, and passes that buffer to
 * the base writer. A string is written as an int byte count followed by its encoded bytes, using
 * the same buffer, which grows in 4096-byte blocks. Byte arrays are not overridden and pass
 * through as is.
 */
using System.IO;
using System.Text;

namespace Cyrotor.Unity.Messaging
{

	public class BinaryWriter : System.IO.BinaryWriter
	{
	    #region Fields

		private const int BufferAllocationBlocSize = 4096;

		/// <summary>
		/// Serves as scratch space for both reversed primitives and encoded strings. Every instance
		/// uses this same array, and each write's bytes leave it before the next call can overwrite
		/// it.
		/// </summary>
		private static byte [] buffer;

		#endregion

		#region Constructors

		static BinaryWriter()
		{
			buffer = new byte [BufferAllocationBlocSize];
		}

		public BinaryWriter(Stream input)
			: base(input)
		{
			// Kept so Write(string) counts and encodes with the same encoding given to the base
			// writer.
			this.Encoding = Encoding.UTF8;
		}

		public BinaryWriter(Stream input, Encoding encoding)
			: base(input, encoding)
		{
			this.Encoding = encoding;
		}

		#endregion

		#region Properties

		public Encoding Encoding
		{
			get;
			private set;
		}

		#endregion

		#region Methods

		public override void Write(bool value)
		{
			byte [] bytes = System.BitConverter.GetBytes(value);
			this.InternalWriteBytes(bytes);
		}

		public override void Write(char value)
		{
			byte [] bytes = System.BitConverter.GetBytes(value);
			this.InternalWriteBytes(bytes);
		}

		public override void Write(double value)
		{
			byte [] bytes = System.BitConverter.GetBytes(value);
			this.InternalWriteBytes(bytes);
		}

		public override void Write(float value)
		{
			byte [] bytes = System.BitConverter.GetBytes(value);
			this.InternalWriteBytes(bytes);
		}

		public override void Write(int value)
		{
			byte [] bytes = System.BitConverter.GetBytes(value);
			this.InternalWriteBytes(bytes);
		}

		public override void Write(long value)
		{
			byte [] bytes = System.BitConverter.GetBytes(value);
			this.InternalWriteBytes(bytes);
		}

		public override void Write(short value)
		{
			byte [] bytes = System.BitConverter.GetBytes(value);
			this.InternalWriteBytes(bytes);
		}

		public override void Write(string value)
		{
			if (string.IsNullOrEmpty(value) == false)
			{
				int byteCount = this.Encoding.GetByteCount(value);
				// The >= test keeps the buffer strictly larger than the encoded text.
				if (byteCount >= BinaryWriter.buffer.Length)
				{
					// Rounds up to the next whole block above byteCount: 5000 gives 4096 + 4096 =
					// 8192, and exactly 4096 also gives 8192.
					int newSize = (byteCount / BinaryWriter.BufferAllocationBlocSize) * BinaryWriter.BufferAllocationBlocSize + BinaryWriter.BufferAllocationBlocSize;
					System.Array.Resize(ref BinaryWriter.buffer, newSize);
				}
				// This order matters: the count goes through the buffer and is written before
				// GetBytes overwrites the buffer with the text.
				this.Write(byteCount);
				this.Encoding.GetBytes(value, 0, value.Length, BinaryWriter.buffer, 0);
				base.Write(BinaryWriter.buffer, 0, byteCount);
			}
			else
			{
				// Null and empty both write a zero count, so a reader cannot tell them apart.
				this.Write(0);
			}
		}

		public override void Write(uint value)
		{
			byte [] bytes = System.BitConverter.GetBytes(value);
			this.InternalWriteBytes(bytes);
		}

		public override void Write(ulong value)
		{
			byte [] bytes = System.BitConverter.GetBytes(value);
			this.InternalWriteBytes(bytes);
		}

		public override void Write(ushort value)
		{
			byte [] bytes = System.BitConverter.GetBytes(value);
			this.InternalWriteBytes(bytes);
		}
		
		private void InternalWriteBytes(byte [] bytes)
		{
			if (System.BitConverter.IsLittleEndian)
			{
				for (int i = 0; i < bytes.Length; i++)
				{
					// Reverses the bytes: int 1 comes from BitConverter as 01 00 00 00 and is
					// written as 00 00 00 01.
					BinaryWriter.buffer[i] = bytes[bytes.Length - i - 1];
				}
				base.Write(BinaryWriter.buffer, 0, bytes.Length);
			}
			else
			{
				base.Write(bytes);
			}
		}

		#endregion

	}

}
