/*
 * Fixed-size property block: eight floats stored in two Vector4s and two uints that hold
 * bit-packed integers and bools. Float offsets 0 to 7 map to Vector0.xyzw, then Vector1.xyzw.
 * Instance members choose UInt0 or UInt1 by index and forward to the static pack and unpack
 * helpers, which work on one bit field at a time. An out-of-range index logs an error, and reads
 * then return a zero value.
 */
using System;

using UnityEngine;

public struct AgeSmallPropertyBlock
{
    /// <summary>
    /// Capacity counts used by the range asserts: 8 floats equal 2 vectors of 4 components.
    /// </summary>
    public static readonly int FloatCount  = 8;
    public static readonly int VectorCount = 2;

    public Vector4 Vector0;
    public Vector4 Vector1;

    public uint UInt0;
    public uint UInt1;

    public static AgeSmallPropertyBlock DefaultValue()
    {
        // All four fields are set before return, since the local is used without a constructor.
        AgeSmallPropertyBlock block;

        block.Vector0 = Vector4.zero;
        block.Vector1 = Vector4.zero;

        block.UInt0   = 0;
        block.UInt1   = 0;

        return block;
    }

    public static void PackInteger(ref uint packedUint, uint value, int bitIndex, int bitLength)
    {
        Age.Assert(bitIndex >= 0);
        Age.Assert(bitLength > 0);

        // Builds a mask of bitLength ones. With bitLength 3 the mask is 7, which is binary 111.
        uint mask   = (1u << (bitLength)) - 1u;
        // Clears the field first, then writes the masked value. With bitIndex 4, bitLength 3 and
        // value 10, the bits kept are 10 & 7 = 2, stored as 2 << 4 = 32. Other bits are untouched.
        packedUint  = (packedUint & ~(mask << bitIndex)) | ((value & mask) << bitIndex);
    }

    public static int UnpackInteger(uint packedUint, int bitIndex, int bitLength)
    {
        Age.Assert(bitIndex >= 0);
        Age.Assert(bitLength > 0);

        uint mask = (1u << (bitLength)) - 1u;
        // Shifts the field down to bit 0 and masks it. With the example above, (32 >> 4) & 7
        // returns 2.
        return (int)((packedUint >> bitIndex) & mask);
    }

    public float GetFloat(int floatOffset)
    {
        Age.Assert((floatOffset >= 0 && floatOffset < FloatCount));

        // Offset 5 gives vector 5 / 4 = 1 and component 5 % 4 = 1, so Vector1.y.
        int vectorOffset = floatOffset / 4;
        int floatIndex   = floatOffset % 4;

        switch (vectorOffset)
        {
            case 0 : return Vector0[floatIndex];
            case 1 : return Vector1[floatIndex];

            default :
                Age.LogError("Invalid Offset");
            return 0.0f;
        }
    }

    public Vector4 GetVector4(int vectorOffset)
    {
        Age.Assert((vectorOffset >= 0 && vectorOffset < VectorCount));

        switch (vectorOffset)
        {
            case 0 : return Vector0;
            case 1 : return Vector1;
            default: Age.LogError("Invalid Offset"); return Vector4.zero;
        }
    }

    public void SetFloat(int floatOffset, float value)
    {
        Age.Assert( floatOffset >= 0 && floatOffset < FloatCount );

        int vectorOffset = floatOffset / 4;
        int floatIndex   = floatOffset % 4;

        switch (vectorOffset)
        {
            // Writes through the Vector4 indexer straight into the struct's own field, since the
            // method runs on this instance.
            case 0 : Vector0[floatIndex] = value; break;
            case 1 : Vector1[floatIndex] = value; break;
            default: Age.LogError("Invalid Offset"); break;
        }
    }

    public void SetVector4(int vectorOffset, Vector4 value)
    {
        Age.Assert( vectorOffset >= 0 && vectorOffset < VectorCount );

        switch (vectorOffset)
        {
            case 0: Vector0 = value; break;
            case 1: Vector1 = value; break;
            default: Age.LogError("Invalid Offset"); break;
        }
    }

    /// <summary>
    /// Passes the field by ref, so the packed bits change in this block.
    /// </summary>
    public void PackInteger(int integerIndex, uint value, int bitIndex, int bitLength)
    {
        switch(integerIndex)
        {
            case 0: PackInteger(ref UInt0, value, bitIndex, bitLength); break;
            case 1: PackInteger(ref UInt1, value, bitIndex, bitLength); break;

            default: Age.LogError("Invalid Integer Index"); break;
        }
    }

    public void PackBool(int integerIndex, bool value, int bitIndex)
    {
        switch(integerIndex)
        {
            // A bool takes one bit: true stores 1 and false clears the bit.
            case 0: PackInteger(ref UInt0, (value ? 1U : 0U), bitIndex, 1); break;
            case 1: PackInteger(ref UInt1, (value ? 1U : 0U), bitIndex, 1); break;

            default: Age.LogError("Invalid Integer Index"); break;
        }
    }

    public int UnpackInteger(int integerIndex, int bitIndex, int bitLength)
    {
        switch(integerIndex)
        {
            case 0: return UnpackInteger(UInt0, bitIndex, bitLength);
            case 1: return UnpackInteger(UInt1, bitIndex, bitLength);

            default: Age.LogError("Invalid Integer Index"); return 0;
        }
    }

    public bool UnpackBool(int integerIndex, int bitIndex)
    {
        switch(integerIndex)
        {
            // Any bit other than 1 reads as false, so fields that were never written read as
            // false.
            case 0: return UnpackInteger(UInt0, bitIndex, 1) == 1;
            case 1: return UnpackInteger(UInt1, bitIndex, 1) == 1;

            default: Age.LogError("Invalid Integer Index"); return false;
        }
    }

    public void Clean()
    {
        // Zeroes only the two vectors; UInt0 and UInt1 keep their packed bits.
        Vector0 = Vector4.zero;
        Vector1 = Vector4.zero;
    }

}
