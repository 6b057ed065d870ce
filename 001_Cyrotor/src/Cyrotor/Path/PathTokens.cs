/*
 * Holds one comma-separated path token as an array of tag handles plus three bitsets. For each
 * position, the bitsets flag an inverted '!' prefix, a global '#' prefix and raw text starting
 * with "Class". Parse fills every array, ToString rebuilds the text from them, and the Get*Bit
 * methods read a flag by bit and byte index. Each handle gets one bit, eight handles to a byte.
 */
#define ENABLE_DIAGNOSTICS

using System.Text;
using UnityEngine;

namespace Cyrotor.Path
{
    public class PathTokens
    {
        /// <summary>
        /// The low three bits of a position give its bit inside a byte; ModuloMask + 1 is the eight
        /// positions per byte.
        /// </summary>
        private const int ModuloMask = 7;

        private const char Separator = ',';

        /// <summary>
        /// Tag handles in input order, with the prefixes stripped.
        /// </summary>
        internal int[] InternalPathTokens;
        internal int InternalLength;
        internal byte[] InternalInvertedTokens;
        internal byte[] InternalGlobalTokens;
        internal byte[] InternalClassTokens;
        
        public int Length
        {
            get { return this.InternalLength; }
        }

        public int this[int index]
        {
            get { return this.InternalPathTokens[index]; }
        }

        /// <summary>
        /// Linear scan that compares the tag's handle with each stored handle.
        /// </summary>
        public bool Contains(StaticString tag)
        {
            int found = tag.Handle;
            for (int i = 0; i < this.InternalLength; i++)
            {
                if (this.InternalPathTokens[i] == found)
                {
                    return true;
                }
            }
            return false;
        }

        public bool Contains(int tagHandle)
        {
            for (int i = 0; i < this.InternalLength; i++)
            {
                if (this.InternalPathTokens[i] == tagHandle)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Empty entries are dropped, so "A,,B" yields two handles. Each bitset holds the token
        /// count divided by eight, rounded up: 10 tokens give 2 bytes.
        /// </summary>
        public void Parse(string tokens)
        {
            string[] inputTokens = 
                tokens.Split(
                    new char[] { Separator }, 
                    System.StringSplitOptions.RemoveEmptyEntries);
            this.InternalPathTokens = new int[inputTokens.Length];
            this.InternalLength = this.InternalPathTokens.Length;

            int modolo = Mathf.CeilToInt(inputTokens.Length / (float)(ModuloMask + 1));
            this.InternalInvertedTokens = new byte[modolo];
            this.InternalGlobalTokens = new byte[modolo];
            this.InternalClassTokens = new byte[modolo];

            bool flaged = false;
            int about = 0, byteIndex = 0, bitIndex = 0;
            for (int i = 0; i < this.InternalLength; i++)
            {
                // For example, position 10 uses byte 1, bit 2.
                byteIndex = i >> 3;
                bitIndex = i & ModuloMask;
                about = 0;
                // Leading '!' and '#' may repeat in any order; each one sets its flag and is
                // skipped. A token made only of these characters throws IndexOutOfRangeException.
                do
                {
                    flaged = false;
                    switch (inputTokens[i][about])
                    {
                        case '!':
                            flaged = true;
                            about++;
                            this.SetBit(this.InternalInvertedTokens, true, bitIndex, byteIndex);
                            break;

                        case '#':
                            flaged = true;
                            about++;
                            this.SetBit(this.InternalGlobalTokens, true, bitIndex, byteIndex);
                            break;
                    }
                }
                while (flaged);
                if (about > 0)
                {
                    this.InternalPathTokens[i] = StaticString.GetHandleFromString(inputTokens[i].Substring(about));
                }
                else
                {
                    this.InternalPathTokens[i] = StaticString.GetHandleFromString(inputTokens[i]);
                }

                // Tested on the unstripped token text.
                if (inputTokens[i].StartsWith("Class"))
                {
                    this.SetBit(this.InternalClassTokens, true, bitIndex, byteIndex);
                }
            }
        }

        /// <summary>
        /// Rebuilds the comma-joined form and writes '!' before '#' whatever order the input used.
        /// The class flag adds no text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            int byteIndex = 0, bitIndex = 0;
            for (int i = 0; i < this.InternalLength; i++)
            {
                byteIndex = i >> 3;
                bitIndex = i & ModuloMask;

                if (i > 0)
                {
                    builder.Append(Separator);
                }
                if (this.GetInvertedBit(bitIndex, byteIndex))
                {
                    builder.Append("!");
                }
                if (this.GetGlobalBit(bitIndex, byteIndex))
                {
                    builder.Append("#");
                }
                builder.Append( StaticString.GetStringFromHandle(this.InternalPathTokens[i]));
            }

            return builder.ToString();
        }

        public bool GetGlobalBit(int bitIndex, int byteIndex)
        {
            return this.GetBit(this.InternalGlobalTokens, bitIndex, byteIndex);
        }

        public bool GetInvertedBit(int bitIndex, int byteIndex)
        {
            return this.GetBit(this.InternalInvertedTokens, bitIndex, byteIndex);
        }

        public bool GetClassBit(int bitIndex, int byteIndex)
        {
            return this.GetBit(this.InternalClassTokens, bitIndex, byteIndex);
        }

        /// <summary>
        /// True when bit bitIndex of byte byteIndex is set.
        /// </summary>
        private bool GetBit(byte[] tab, int bitIndex, int byteIndex)
        {
            byte binary = tab[byteIndex];
            return (binary & (1 << bitIndex)) > 0;
        }

        /// <summary>
        /// Parse allocates fresh arrays, so every bit starts cleared before this sets it.
        /// </summary>
        private void SetBit(byte[] tab, bool value, int bitIndex, int byteIndex)
        {
            byte binary = tab[byteIndex];
            tab[byteIndex] = (byte)(binary | (1 << bitIndex));
        }
    }
}
