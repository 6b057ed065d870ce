using Cyrotor.Test;
using System;
using System.Runtime;
using System.Text;

namespace Cyrotor {
// Warning, Resize is not thread safe

	public class BitField {
		private byte[] bits;
		private StringBuilder stringBuilder;


		public BitField() {
			bits = new byte[4];
			Clear();
		}

		public BitField(uint numberOfBits) {
			// Rounds up to whole bytes: 16 bits gives 2 bytes, 17 gives 3.
			uint bytes = ((numberOfBits - 1) / 8) + 1;
			bits = new byte[bytes];
			Clear();
		}

		[UnitTestMethod("Framework", TestMethodAttribute.Scope.Global)]
		static public void UnitTest_BitFieldIsOn() {
			BitField bf = new BitField(16);
			Assert.IsFalse(bf.IsOn(1));
			bf.SetOn(1);
			bf.SetOn(8);

			Assert.IsTrue(bf.IsOn(1));
			Assert.IsTrue(bf.IsOn(8));
			Assert.IsFalse(bf.IsOn(4));
			Assert.IsFalse(bf.IsOn(150));
		}

		[UnitTestMethod("Framework", TestMethodAttribute.Scope.Global)]
		static public void UnitTest_BitFieldResizing() {
			BitField bf = new BitField(16);
			bf.SetOn(4);

			Assert.AreEqual(16u, bf.Size);
			bf.Size = 17;
			Assert.AreEqual(24u, bf.Size);
			bf.SetOn(20);

			bf.Size = 8;
			Assert.AreEqual(8u, bf.Size);
		}

		[UnitTestMethod("Framework", TestMethodAttribute.Scope.Global)]
		static public void UnitTest_BitFieldSetOn() {
			// being tested: Set, SetOff, ToHexString
			BitField bitField = new BitField(32);

			bitField.SetOn(0);
			bitField.SetOn(8);

			bitField.SetOn(9);
			bitField.SetOn(10);
			bitField.SetOn(11);
			bitField.SetOn(12);
			bitField.SetOn(13);
			bitField.SetOn(14);
			bitField.SetOn(15);
			bitField.SetOn(16);

			bitField.SetOn(31);

			bitField.SetOn(30);
			bitField.SetOff(30);

			Assert.AreEqual("8001 FF01", bitField.ToHexString());
		}

		/// <summary> 
		/// Get the max size of the field
		/// </summary>
		public uint Size {
			get {
				return (uint)(bits.Length*8);
			}
			set {
				// Same rounding as the constructor, so Size reads back in multiples of 8: setting
				// 17 yields 24. Shrinking drops the high bytes and their bits.
				uint bytes = ((value - 1) / 8) + 1;
				System.Array.Resize(ref bits, (int)bytes);
			}
		}

		/// <summary>
		/// Turn off all the bits of the bitfield that are currently on
		/// </summary>
		public void Clear() {
			// for now the easiest way to do this is iterate over the entire array
			for(int i = 0; i < bits.Length; i++) {
				bits[i] = 0x00;
			}
		}

		public void Fill() {
			// for now the easiest way to do this is iterate over the entire array
			for(int i = 0; i < bits.Length; i++) {
				bits[i] = 0xFF;
			}
		}

		/// <summary>
		/// Return true of the bit corresponding to the given index is ON
		/// </summary>
		/// <param name="bitIndex">index of the bit to check for</param>
		public bool IsOn(int bitIndex) {
			int byteIndex = bitIndex/8;
			// Indexes past the array read as off without growing it, unlike SetOn and SetOff.
			if(byteIndex >= bits.Length)
				return false;
			// Bit position within the byte; bit 0 is the low bit of byte 0, e.g. index 10 is byte
			// 1, mask 0x04.
			byte bitMask = (byte)(bitIndex-byteIndex*8);
			byte mask = (byte)(0x01 << bitMask);
			return (byte)(bits[byteIndex]&mask) == mask;
		}

		/// <summary>
		/// Turn off the bit corresponding to the given index
		/// </summary>
		public void SetOff(int bitIndex) {
			int byteIndex = bitIndex/8;
			if(byteIndex >= bits.Length) {
				// Grows to exactly the needed byte, so clearing a bit can still enlarge the field.
				Array.Resize(ref bits, byteIndex+1);
			}
			byte bitMask = (byte)(bitIndex-byteIndex*8);
			byte mask = (byte)(0x01 << bitMask);

			bits[byteIndex] = (byte)(bits[byteIndex] & ~mask);
		}

		/// <summary>
		/// Turn on the bit corresponding to the given index
		/// </summary>
		public void SetOn(int bitIndex) {
			int byteIndex = bitIndex/8;
			if(byteIndex >= bits.Length) {
				Array.Resize(ref bits, byteIndex+1);
			}
			byte bitMask = (byte)(bitIndex-byteIndex*8);
			byte mask = (byte)(0x01 << bitMask);

			bits[byteIndex] = (byte)(bits[byteIndex] | mask);
		}

		/// <summary>
		/// For debugging mainly,
		/// Return a string that describes the state of each byte of the bitField in hexadecimal
		/// </summary>
		public string ToHexString() {
			if(stringBuilder==null)
				stringBuilder = new StringBuilder(bits.Length*8);
			// The builder is cached between calls, so it is emptied before each use.
			stringBuilder.Remove(0, stringBuilder.Length);

			// Highest byte first, with a space after each even-indexed byte except byte 0; the
			// test's bits 0, 8 to 16 and 31 give "8001 FF01".
			for(int i = bits.Length-1; i >= 0; --i) {
				byte x = bits[i];
				stringBuilder.Append(x.ToString("X2"));
				if(i>0 && i%2==0)
					stringBuilder.Append(' ');
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// For debugging mainly,
		/// Return a string that describes the state of each bits of the bitField
		/// </summary>
		/// <remarks>
		/// First four bytes (32 bits) would look something like this
		/// 11110000 10101111 00000000 00001010
		/// bit  32 can be found on the far left
		/// bit  25 to 32 are in the first group
		/// bit  17 to 24,
		/// bit  9 to 16
		/// bit  1 to 8 is on the far right.
		/// </remarks>
		public override string ToString() {
			if(stringBuilder==null)
				stringBuilder = new StringBuilder(bits.Length*8);
			stringBuilder.Remove(0, stringBuilder.Length);

			// Highest byte on the left, eight binary digits per byte, one space between bytes.
			for(int i = bits.Length-1; i >= 0; --i) {
				byte x = bits[i];
				stringBuilder.Append(Convert.ToString(x, 2).PadLeft(8, '0'));
				if(i>0)
					stringBuilder.Append(' ');
			}
			return stringBuilder.ToString();
		}
	}
}
