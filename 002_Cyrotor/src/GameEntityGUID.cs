/*
 * Wraps a 64-bit unsigned id as a value type that converts implicitly to and from ulong. Equality,
 * ordering and hashing all use that number. It round-trips through decimal strings for
 * serialization and the type converter. The id 0 (Zero) marks an invalid id. Most IConvertible
 * members return the id cast to the requested type, but ToBoolean and ToDateTime return fixed
 * values.
 */
using System;
using System.ComponentModel;
using Cyrotor.Serialization;

[TypeConverter(typeof(GameEntityGuidTypeConverter))]
public struct GameEntityGUID : IConvertible, IStringConvertible<GameEntityGUID>, IComparable<GameEntityGUID>
{
  private readonly ulong guid;

  public GameEntityGUID(ulong guid)
  {
    this.guid = guid;
  }

  public GameEntityGUID(GameEntityGUID guid)
  {
    this.guid = guid.guid;
  }

  public TypeCode GetTypeCode()
  {
    return TypeCode.Object;
  }

  public bool ToBoolean(IFormatProvider provider)
  {
    // Returns false for every id, including valid ones.
    return false;
  }

  public byte ToByte(IFormatProvider provider)
  {
    return (byte)guid;
  }

  public char ToChar(IFormatProvider provider)
  {
    return (char)guid;
  }

  public DateTime ToDateTime(IFormatProvider provider)
  {
    // Returns DateTime.MaxValue whatever the id.
    return DateTime.MaxValue;
  }

  public decimal ToDecimal(IFormatProvider provider)
  {
    return guid;
  }

  public double ToDouble(IFormatProvider provider)
  {
    return guid;
  }

  public short ToInt16(IFormatProvider provider)
  {
    return (short)guid;
  }

  public int ToInt32(IFormatProvider provider)
  {
    // In an unchecked context only the low 32 bits survive, so the id 4294967297 gives 1.
    return (int)guid;
  }

  public long ToInt64(IFormatProvider provider)
  {
    return (long)guid;
  }

  public sbyte ToSByte(IFormatProvider provider)
  {
    return (sbyte)guid;
  }

  public float ToSingle(IFormatProvider provider)
  {
    return guid;
  }

  public string ToString(IFormatProvider provider)
  {
    return guid.ToString();
  }

  public object ToType(Type conversionType, IFormatProvider provider)
  {
    // Ignores conversionType and returns the boxed ulong.
    return guid;
  }

  public ushort ToUInt16(IFormatProvider provider)
  {
    return (ushort)guid;
  }

  public uint ToUInt32(IFormatProvider provider)
  {
    return (uint)guid;
  }

  public ulong ToUInt64(IFormatProvider provider)
  {
    return guid;
  }

  public string ConvertToString()
  {
    return Convert.ToString(guid);
  }

  public GameEntityGUID ConvertFromString(string value)
  {
    // Convert.ToUInt64 throws on non-numeric text and maps null to 0, which gives an invalid id.
    return new GameEntityGUID(Convert.ToUInt64(value));
  }

  public bool IsValid
  {
    get
    {
      // An id is valid exactly when it differs from 0.
      return guid != Zero.guid;
    }
  }

  public static implicit operator ulong(GameEntityGUID guid)
  {
    return guid.guid;
  }

  public static implicit operator GameEntityGUID(ulong x)
  {
    return new GameEntityGUID(x);
  }

  public static bool operator ==(GameEntityGUID x, GameEntityGUID y)
  {
    return x.guid == y.guid;
  }

  public static bool operator !=(GameEntityGUID x, GameEntityGUID y)
  {
    return x.guid != y.guid;
  }

  public int CompareTo(GameEntityGUID x)
  {
    return guid.CompareTo(x.guid);
  }

  public override bool Equals(object x)
  {
    if(object.ReferenceEquals(x, null))
    {
      return false;
    }

    // Exact type checks mean a boxed ulong with the same value compares equal, but a boxed int or
    // long never does.
    if(x.GetType() == typeof(GameEntityGUID))
    {
      return ((GameEntityGUID)x).guid == guid;
    }

    if(x.GetType() == typeof(ulong))
    {
      return (ulong)x == guid;
    }

    return false;
  }

  public override int GetHashCode()
  {
    return guid.GetHashCode();
  }

  public override string ToString()
  {
    return guid.ToString();
  }

  /// <summary>
  /// The invalid id that IsValid compares against.
  /// </summary>
  public static GameEntityGUID Zero = (GameEntityGUID)0uL;
}
