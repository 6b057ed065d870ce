/*
 * Holds one evolver's material parameters in a fixed, 4-byte-packed layout: a packed int carrying
 * an evolver index and flag bits, four floats, three Vector4 values and ten uint slots.
 * Index-based setters and getters map a slot number onto the matching named field through switch
 * statements. Out-of-range indices are ignored when setting and read back as zero. SetShort
 * rewrites one 16-bit half of a uint slot by reading it with GetInt, masking it, and writing it
 * back with SetInt. EvolverIndex and DebugMode are bit ranges inside EvolverIndexAndFlags, read
 * and written through GetFlagValue and SetFlagValue.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace Cyrotor.Unity.Graphics
{
    /// <summary>
    /// Sequential layout with Pack = 4 makes field order and byte offsets follow the declarations,
    /// so reordering or inserting a field moves the offset of every field after it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct HxFxEvolverMaterialParameter
    {
        /// <summary>
        /// Bits 0-15 hold EvolverIndex and bits 16-17 hold DebugMode. The accessors shown never
        /// touch the higher bits.
        /// </summary>
        public int EvolverIndexAndFlags;

        public float FloatPropertyValue0;
        public float FloatPropertyValue1;
        public float FloatPropertyValue2;
        public float FloatPropertyValue3;

        public Vector4 VectorPropertyValue0;
        public Vector4 VectorPropertyValue1;
        public Vector4 VectorPropertyValue2;

        #region IntPropertyIndex 0-9

        /// <summary>
        /// Matches the highest case in SetInt and GetInt, but those switches do not read this
        /// value, so the two must be kept in step by hand.
        /// </summary>
        public readonly static int MaxIntIndex = 9;

        public uint IntPropertyValue0;
        public uint IntPropertyValue1;
        public uint IntPropertyValue2;
        public uint IntPropertyValue3;
        public uint IntPropertyValue4;
        public uint IntPropertyValue5;
        public uint IntPropertyValue6;
        public uint IntPropertyValue7;
        public uint IntPropertyValue8;
        public uint IntPropertyValue9;

        #endregion

        /// <summary>
        /// Highest slot handled by SetFloat/GetFloat (0-3) and by the vector accessors (0-2)
        /// respectively.
        /// </summary>
        public readonly static int MaxFloatIndex = 3;
        public readonly static int MaxVectorIndex = 2;

        /// <summary>
        /// A two-bit field at bit 16, so reads give 0-3. Setting 5 stores 5 &amp; 3 = 1.
        /// </summary>
        public int DebugMode
        {
            get
            {
                return GetFlagValue(16, 2);
            }
            set
            {
                SetFlagValue(value, 16, 2);
            }
        }

        /// <summary>
        /// Low 16 bits, so reads give 0-65535. Setting 70000 stores 70000 &amp; 0xFFFF = 4464, and
        /// setting -1 stores 65535.
        /// </summary>
        public int EvolverIndex
        {
            get
            {
                return GetFlagValue(0, 16);
            }
            set
            {
                SetFlagValue(value, 0, 16);
            }
        }

        /// <summary>
        /// Every field is zero, which is the same result as default(HxFxEvolverMaterialParameter).
        /// </summary>
        public static HxFxEvolverMaterialParameter DefaultValue()
        {
            return new HxFxEvolverMaterialParameter()
            {
                EvolverIndexAndFlags = default(int),

                FloatPropertyValue0 = default(float),
                FloatPropertyValue1 = default(float),
                FloatPropertyValue2 = default(float),
                FloatPropertyValue3 = default(float),

                VectorPropertyValue0 = Vector4.zero,
                VectorPropertyValue1 = Vector4.zero,
                VectorPropertyValue2 = Vector4.zero,

                IntPropertyValue0 = default(uint),
                IntPropertyValue1 = default(uint),
                IntPropertyValue2 = default(uint),
                IntPropertyValue3 = default(uint),
                IntPropertyValue4 = default(uint),
                IntPropertyValue5 = default(uint),
                IntPropertyValue6 = default(uint),
                IntPropertyValue7 = default(uint),
                IntPropertyValue8 = default(uint),
                IntPropertyValue9 = default(uint)
            };
        }

        /// <summary>
        /// Indices outside 0-3 fall through the switch and change nothing.
        /// </summary>
        public void SetFloat(int propertyIndex, float value)
        {
            switch (propertyIndex) {
                case 0:
                    FloatPropertyValue0 = value;
                    break;
                case 1:
                    FloatPropertyValue1 = value;
                    break;
                case 2:
                    FloatPropertyValue2 = value;
                    break;
                case 3:
                    FloatPropertyValue3 = value;
                    break;
            }
        }

        public void SetVector(int propertyIndex, Vector4 value)
        {
            switch (propertyIndex) {
                case 0:
                    VectorPropertyValue0 = value;
                    break;
                case 1:
                    VectorPropertyValue1 = value;
                    break;
                case 2:
                    VectorPropertyValue2 = value;
                    break;
            }
        }

        /// <summary>
        /// Indices outside 0-9 are silently ignored.
        /// </summary>
        public void SetInt(int propertyIndex, uint value)
        {
            switch (propertyIndex) {
                case 0:
                    IntPropertyValue0 = value;
                    break;
                case 1:
                    IntPropertyValue1 = value;
                    break;
                case 2:
                    IntPropertyValue2 = value;
                    break;
                case 3:
                    IntPropertyValue3 = value;
                    break;
                case 4:
                    IntPropertyValue4 = value;
                    break;
                case 5:
                    IntPropertyValue5 = value;
                    break;
                case 6:
                    IntPropertyValue6 = value;
                    break;
                case 7:
                    IntPropertyValue7 = value;
                    break;
                case 8:
                    IntPropertyValue8 = value;
                    break;
                case 9:
                    IntPropertyValue9 = value;
                    break;
            }
        }

        /// <summary>
        /// Replaces one 16-bit half of int slot propertyIndex and keeps the other half. Only the
        /// low 16 bits of value are used. Example: the slot holds 0x00001234, and SetShort(i, true,
        /// 0xABCD) gives 0xABCD1234. With an invalid index, GetInt returns 0 and SetInt ignores the
        /// write, so nothing changes.
        /// </summary>
        public void SetShort(int propertyIndex, bool highBits, uint value)
        {
            uint valueAsInt = this.GetInt(propertyIndex);
            uint clearMask = (ushort.MaxValue);
            // Clears either the upper half (mask shifted by 16) or the lower half before the new
            // bits are ORed in.
            valueAsInt &= ~(highBits ? (clearMask) << 16 : clearMask);
            valueAsInt |= highBits ? (value & clearMask) << 16 : value & clearMask;
            this.SetInt(propertyIndex, valueAsInt);
        }

        /// <summary>
        /// Returns 0f for indices outside 0-3, so a zero result cannot tell a bad index from a
        /// stored zero.
        /// </summary>
        public float GetFloat(int propertyIndex)
        {
            switch (propertyIndex) {
                case 0: 
                    return FloatPropertyValue0;
                case 1:
                    return FloatPropertyValue1;
                case 2:
                    return FloatPropertyValue2;
                case 3:
                    return FloatPropertyValue3;
                default:
                    return 0f;
            }
        }

        /// <summary>
        /// Reads rather than writes: it returns the vector in slot 0-2, or Vector4.zero otherwise.
        /// It overloads SetVector by parameter count.
        /// </summary>
        public Vector4 SetVector(int propertyIndex)
        {
            switch (propertyIndex) {
                case 0:
                    return VectorPropertyValue0;
                case 1:
                    return VectorPropertyValue1;
                case 2:
                    return VectorPropertyValue2;
                default:
                    return Vector4.zero;
            }
            
        }

        /// <summary>
        /// Returns 0 for indices outside 0-9. SetShort relies on this read-modify-write pair.
        /// </summary>
        public uint GetInt(int propertyIndex)
        {
            switch (propertyIndex) {
                case 0:
                    return IntPropertyValue0;
                case 1:
                    return IntPropertyValue1;
                case 2:
                    return IntPropertyValue2;
                case 3:
                    return IntPropertyValue3;
                case 4:
                    return IntPropertyValue4;
                case 5:
                    return IntPropertyValue5;
                case 6:
                    return IntPropertyValue6;
                case 7:
                    return IntPropertyValue7;
                case 8:
                    return IntPropertyValue8;
                case 9:
					return IntPropertyValue9;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Shifts the packed int right by bitIndex, then keeps the low bitCount bits. Example: with
        /// EvolverIndexAndFlags = 0x00030005, (0, 16) gives 5 and (16, 2) gives 3. bitCount must
        /// stay below 32, because C# masks the shift count and 1 &lt;&lt; 32 yields 1, which would
        /// make the mask 0.
        /// </summary>
        public int GetFlagValue(int bitIndex, int bitCount)
        {
            int value = (this.EvolverIndexAndFlags >> bitIndex) & ((1 << bitCount) - 1);
            return value;
        }

        /// <summary>
        /// Trims value to bitCount bits, clears that bit range in the packed int, and ORs the
        /// trimmed value in. Every bit outside the range is preserved.
        /// </summary>
        public void SetFlagValue(int value, int bitIndex, int bitCount)
        {
            int mask = (1 << bitCount) - 1;
            int clearMask = ~(mask << bitIndex);
            int finalValue = (value & mask) << bitIndex;
            EvolverIndexAndFlags = (EvolverIndexAndFlags & clearMask) | finalValue;
        }
    }
}
